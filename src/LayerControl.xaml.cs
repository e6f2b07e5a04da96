/*
 * A WPF user control for choosing a layer of the current project. It wraps a layer picker that is
 * obtained at run time through a reflection shim, and adds a filterable combo box beside it. On
 * Loaded it subscribes to static model events, puts the picker into the grid, wires the picker's
 * ValueChanged by reflection, and builds a filter menu from recent, category and stored options.
 * The chosen layer lives in the SerialNumber dependency property: the picker, the combo and the
 * Layer property all write into it, and its change callback pushes the value back to the picker
 * and raises ValueChanged. The cached layer list is cleared by the model event handlers, so the
 * next LoadLayerList call rereads the project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;


namespace ZaltaLix.Controls
{
    /// <summary>
    /// Interaction logic for LayerControl.xaml
    /// </summary>
    public partial class LayerControl : UserControl, IDisposable
    {
        /// <summary>
        /// Current project, obtained through the shim on the first Loaded. The new-layer dialog,
        /// the layer list and the filter menu all use it, so they depend on Loaded having run.
        /// </summary>
        private dynamic m_Project;
        /// <summary>
        /// The layer found under the fixed "LayerZero" key. LoadLayerList leaves it out of the
        /// cached list and always puts it at the head of the list it returns.
        /// </summary>
        private dynamic m_Layer0;
        private bool m_IsInitialised;
        /// <summary>
        /// True only while LoadLayerList replaces the combo's items and selection, so the selection
        /// handler can tell a change made in code from a pick by the user.
        /// </summary>
        private bool m_IgnoreChange;
        private string m_LocalFolder = string.Empty;

        public LayerControl()
        {
            InitializeComponent();
            this.Loaded += LayerControl_Loaded;
            this.Unloaded += LayerControl_Unloaded;
            // Closes the filter whenever keyboard focus leaves the control as a whole.
            this.IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
        }

        // This event handler will be called when the IsKeyboardFocusWithin property changes
        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A false value means focus has left every part of the control. The click handler is
            // called directly because setting IsChecked in code does not raise Click, and that
            // handler is what collapses the combo.
            if (e.NewValue is bool b)
            {
                if (!b)
                {
                    btnFilter.IsChecked = false;
                    btnFilter_Click(btnFilter, null);
                }
            }
        }


        /// <summary>
        /// Gives reflected access to the host application's types, events and enum values; it is
        /// set at the start of every Loaded.
        /// </summary>
        private TrimbleShim? TrimbleShim;
        private void LayerControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception during setup is caught and ignored, so the steps after the throwing
            // one do not run.
            try
            {
                TrimbleShim = new TrimbleShim();
                if (TrimbleShim is null) return;

                // Model events are subscribed on every Loaded, before the once-only guard. A
                // control that was unloaded (which removed the handlers in Dispose) and then
                // loaded again gets them back.
                EntityEdited_EventInfo = TrimbleShim.ModelEventsType.GetEvent("EntityEdited");
                EntityDeleting_EventInfo = TrimbleShim.ModelEventsType.GetEvent("EntityDeleting");
                EntityEditedHandler = ModelEventsAddHandler(EntityEdited_EventInfo, nameof(ModelEvents_EntityEdited));
                EntityDeletedHandler = ModelEventsAddHandler(EntityDeleting_EventInfo, nameof(ModelEvents_EntityDeleting));

                // A repeated Loaded stops here once the picker exists, so the picker already in
                // the grid is kept and the stored filters are not read again.
                if (m_IsInitialised && TBCLayerControl != null) return;

                m_IsInitialised = true;

                m_LocalFolder = FileUtilities.GetLocalFolder();
                m_Project = TrimbleShim.GetCurrentProject();
                m_Layer0 = m_Project.Concordance.Lookup(TrimbleShim.FixedSerial("LayerZero"));
                dynamic picker = TrimbleShim.LayerPickerControl();
                picker.AllowAddNew = false;
                TBCLayerControl = picker;
                TBCLayerControl.SetValue(Grid.ColumnProperty, 0);
                TBCLayerControl.SetValue(Grid.RowProperty, 1);
                // The picker is placed by its attached Grid properties; index 1 only sets its
                // position among the grid's children.
                ctrlMainGrid.Children.Insert(1, TBCLayerControl);// Add at Column 0, Row 1
                // If SerialNumber was set before loading (for example by a binding), the picker is
                // moved to it. Otherwise the property takes the picker's initial selection, and
                // its change callback then writes that same value back to the picker and raises
                // ValueChanged.
                if (SerialNumber != 0)
                {
                    TBCLayerControl.SelectedSerialNumber = SerialNumber;
                }
                else
                {
                    SerialNumber = TBCLayerControl.SelectedSerialNumber;
                }

                // The handler type is only known at run time, so the delegate is created for that
                // type over the private TBCLayerControl_ValueChanged method and added through the
                // event's add method on the picker instance.
                EventInfo el = TrimbleShim.LineStylePickerControlType.GetEvent("ValueChanged");
                Type? handlerType = el.EventHandlerType;
                MethodInfo? eventMethod = typeof(LayerControl).GetMethod(nameof(TBCLayerControl_ValueChanged), BindingFlags.Instance | BindingFlags.NonPublic);
                Delegate? d = Delegate.CreateDelegate(handlerType, this, eventMethod);
                MethodInfo? addHandler = el.GetAddMethod();
                Object[] addHandlerArgs = { d };
                addHandler.Invoke(TBCLayerControl, addHandlerArgs);

                // Clears all four margins of the first ComboBox inside the picker's content grid;
                // the loop stops after that one.
                var contentControl = TBCLayerControl as System.Windows.Controls.ContentControl;
                if (contentControl is not null)
                {
                    var gr = contentControl.Content as System.Windows.Controls.Grid;
                    foreach (var child in gr.Children)
                    {
                        if (child is System.Windows.Controls.ComboBox cb)
                        {
                            var margin = cb.Margin;
                            margin.Left = 0.0d;
                            margin.Right = 0.0d;
                            margin.Top = 0.0d;
                            margin.Bottom = 0.0d;
                            cb.Margin = margin;
                            break;
                        }
                    }
                }
                // The category options pair each surface-category enum value (read by name through
                // the shim) with a display text; "Existing" is shown as "Original". The list is
                // static, so every instance shares it, and each first load replaces it.
                var items = new List<CBItem>();
                items.Add(new CBItem()
                {
                    Value = (uint)TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "NotAssigned"),
                    Text = "<None>"
                });
                items.Add(new CBItem()
                {
                    Value = (uint)TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Design"),
                    Text = "Design"
                });
                items.Add(new CBItem()
                {
                    Value = (uint)TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Existing"),
                    Text = "Original"
                });
                items.Add(new CBItem()
                {
                    Value = (uint)TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Other"),
                    Text = "Other"
                });
                items.Add(new CBItem()
                {
                    Value = (uint)TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Unknown"),
                    Text = "Unknown"
                });
                items.Add(new CBItem()
                {
                    Value = (uint)TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Unused"),
                    Text = "Unused"
                });
                items.Add(new CBItem()
                {
                    Value = (uint)TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Utilities"),
                    Text = "Utilities"
                });
                s_TakeoffFilterOptions = items;

                // Each line of the stored-filter file is split on commas, trimmed and stripped of
                // empty entries, then the whole list is sorted. For example, the line "Road,
                // Kerb,,Drain" yields Drain, Kerb, Road. Duplicates are kept. If the folder or the
                // file is missing, the list stays empty.
                var folder = FileUtilities.GetLocalFolder();
                if (Directory.Exists(folder))
                {
                    var filePath = Path.Combine(folder, "LayerFilters.valmemex");
                    if (File.Exists(filePath))
                    {
                        var lines = File.ReadAllLines(filePath);
                        foreach (var line in lines)
                        {
                            var parts = line.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var part in parts)
                            {
                                var np = part.Trim();
                                if (!string.IsNullOrEmpty(np))
                                {
                                    m_StoredFilterOptions.Add(np);
                                }
                            }
                        }
                        if (m_StoredFilterOptions.Count > 1)
                        {
                            m_StoredFilterOptions.Sort();
                        }
                    }
                }
                // Must run after m_Project and s_TakeoffFilterOptions are set, because the menu is
                // built from both.
                BuildContextFilter();
            }
            catch { }
        }

        /// <summary>
        /// Unloaded removes the static model event handlers, so an unloaded control is not kept
        /// alive by them.
        /// </summary>
        private void LayerControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// The event infos and the exact delegates that were added are kept so Dispose can remove
        /// those same delegates.
        /// </summary>
        private EventInfo? EntityEdited_EventInfo { get; set; }
        private EventInfo? EntityDeleting_EventInfo { get; set; }
        private Delegate? EntityEditedHandler { get; set; }
        private Delegate? EntityDeletedHandler { get; set; }

        /// <summary>
        /// Finds the private instance method by name, binds it to this control as a delegate of the
        /// event's handler type, and adds it with a null target, as AddEventHandler requires for a
        /// static event. The delegate is returned so it can be removed later.
        /// </summary>
        private Delegate ModelEventsAddHandler(EventInfo eventInfo, string method)
        {
            MethodInfo? handleEntityMethod = typeof(LayerControl).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
            Delegate? d = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handleEntityMethod);
            eventInfo.AddEventHandler(null, d);
            return d;
        }

        /// <summary>
        /// An edit to any layer entity empties the cache, so the next LoadLayerList rereads names
        /// and categories. Edits to other entities are ignored.
        /// </summary>
        private void ModelEvents_EntityEdited(object sender, dynamic e)
        {
            var project = e.Project;
            if (project == null) return;

            var entity = project.Concordance.Lookup(e.EntitySerialNumber);
            if (entity == null) return;

            if (!TrimbleShim.MyIs(entity, TrimbleShim.LayerType)) return;

            m_AllLayers.Clear();
        }

        /// <summary>
        /// Runs while the entity can still be looked up, so its type can be checked before the
        /// layer cache is dropped.
        /// </summary>
        private void ModelEvents_EntityDeleting(object sender, dynamic e)
        {
            var entity = e.Project.Concordance.Lookup(e.EntitySerialNumber);
            if (entity == null) return;

            if (!TrimbleShim.MyIs(entity, TrimbleShim.LayerType)) return;

            m_AllLayers.Clear();
        }



        /// <summary>
        /// Closes the filter unless focus moves to the filter box, the combo or a context menu. The
        /// context-menu exception keeps the filter open while the filter menu is used.
        /// </summary>
        private void LayerControl_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus != ctrlFilter && e.NewFocus != ctrlLayerCombo && e.NewFocus is not System.Windows.Controls.ContextMenu)
            {
                btnFilter.IsChecked = false;
                btnFilter_Click(btnFilter, null);
            }
        }


        /// <summary>
        /// The null checks let Dispose run even when Loaded failed before subscribing.
        /// </summary>
        public void Dispose()
        {
            if (EntityEdited_EventInfo != null && EntityEditedHandler != null)
                EntityEdited_EventInfo.RemoveEventHandler(null, EntityEditedHandler);
            if (EntityDeleting_EventInfo != null && EntityDeletedHandler != null)
                EntityDeleting_EventInfo.RemoveEventHandler(null, EntityDeletedHandler);
        }

        /// <summary>
        /// Raised from both dependency-property callbacks with the old and new layer serial
        /// numbers.
        /// </summary>
        public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);
        public event ValueChangedEventHandler ValueChanged;
        public void OnValueChanged(ValueChangedEventArgs e)
        {
            ValueChanged?.Invoke(this, e); // Fire the event
        }

        /// <summary>
        /// A pick in the picker is copied into SerialNumber. Its callback then writes the same
        /// value back to the picker, which the picker already holds.
        /// </summary>
        private void TBCLayerControl_ValueChanged(dynamic sender, dynamic e)
        {
            SerialNumber = TBCLayerControl.SelectedSerialNumber;
        }

        /// <summary>
        /// On OK the picker is moved to the layer the dialog returns.
        /// </summary>
        private void btnNewLayer_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new NewLayer(m_Project);

            dialog.ShowDialog();
            if (dialog.DialogResult is true)
            {
                TBCLayerControl.SelectedSerialNumber = dialog.Layer.SerialNumber;
            }
        }



        /// <summary>
        /// The wrapped picker; it is null until the first Loaded has created it.
        /// </summary>
        public dynamic TBCLayerControl { get; private set; }
        /// <summary>
        /// The getter returns the picker's selected object, or null before load. The setter only
        /// copies the given object's serial into SerialNumber; this CLR wrapper neither reads nor
        /// writes LayerProperty.
        /// </summary>
        public dynamic Layer
        {
            get
            {
                if (TBCLayerControl == null) return null;

                return TBCLayerControl.SelectedSnapIn;
            }
            set
            {
                SerialNumber = value.SerialNumber;
            }
        }

        /// <summary>
        /// Reached only by bindings or SetValue. Its callback moves the picker to the new layer's
        /// serial and raises ValueChanged, using 0 for a null layer on either side.
        /// </summary>
        public static readonly DependencyProperty LayerProperty = DependencyProperty.Register("Layer", typeof(object), typeof(LayerControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (o, args) =>
            {
                if (o is LayerControl lc)
                {
                    if (lc.TBCLayerControl != null)
                    {
                        lc.TBCLayerControl.SelectedSerialNumber = args.NewValue is null ? 0 : (uint)((dynamic)args.NewValue).SerialNumber;
                    }

                    // The event carries the old and new layers' serial numbers, 0 for no layer.
                    lc.OnValueChanged(new ValueChangedEventArgs(args.OldValue is null ? 0 : (uint)((dynamic)args.OldValue).SerialNumber,
                        args.NewValue is null ? 0 : (uint)((dynamic)args.NewValue).SerialNumber));
                }
            }));

        /// <summary>
        /// The single source of the selected layer; 0 means none.
        /// </summary>
        public uint SerialNumber
        {
            get { return (uint)GetValue(SerialNumberProperty); }
            set { SetValue(SerialNumberProperty, value); }
        }

        /// <summary>
        /// WPF calls this callback only when the value actually changes. That stops the loop picker
        /// → SerialNumber → picker after one pass.
        /// </summary>
        public static readonly DependencyProperty SerialNumberProperty = DependencyProperty.Register("SerialNumber", typeof(uint), typeof(LayerControl),
            new FrameworkPropertyMetadata((uint)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (o, args) =>
            {
                if (o is LayerControl lc)
                {
                    if (lc.TBCLayerControl != null)
                    {
                        lc.TBCLayerControl.SelectedSerialNumber = (uint)args.NewValue;
                    }
                    lc.OnValueChanged(new ValueChangedEventArgs(Convert.ToUInt32(args.OldValue), Convert.ToUInt32(args.NewValue)));
                }
            }));

        public class ValueChangedEventArgs : EventArgs
        {
            public uint OldValue;
            public uint NewValue;
            public ValueChangedEventArgs(uint oldValue, uint newValue)
            {
                OldValue = oldValue;
                NewValue = newValue;
            }
        }

        /// <summary>
        /// The case toggle only changes the list while the filter is open; the reload keeps the
        /// current layer selected.
        /// </summary>
        private void btnCase_Click(object sender, RoutedEventArgs e)
        {
            if (btnFilter.IsChecked == true)
            {
                LoadLayerList(SerialNumber);
            }
        }

        /// <summary>
        /// Same rule as the case toggle: the list is rebuilt only while the filter is open, keeping
        /// the current selection.
        /// </summary>
        private void btnVisible_Click(object sender, RoutedEventArgs e)
        {
            if (btnFilter.IsChecked == true)
            {
                LoadLayerList(SerialNumber);
            }
        }

        /// <summary>
        /// Combines a text or category filter with the active view's visibility, puts layer zero
        /// first, makes the result the combo's items and selects selectMe. If selectMe is not in
        /// the list, the combo ends up with no selection.
        /// </summary>
        private List<CBItem> LoadLayerList(uint selectMe = 0)
        {
            var result = new List<CBItem>();

            bool filter = false;
            if (btnFilter.IsChecked == true)
                filter = true;

            // Unless the case toggle is on, the search text is lowercased so it can be matched
            // against each item's TextLower.
            var findText = string.Empty;
            var filterText = ctrlFilter.Text.Trim();
            if (!string.IsNullOrEmpty(filterText))
            {
                if (btnCase.IsChecked != true)
                {
                    filterText = filterText.ToLower();
                }
                findText = filterText;
            }

            // When the filter box still shows exactly the text of a category picked from the menu
            // (held in its Tag), the text search is replaced by a match on that category.
            CBItem needThis = null;
            if (filter && ctrlFilter.Tag is not null && ctrlFilter.Tag is CBItem item0 && item0.Text == ctrlFilter.Text.Trim())
            {
                // no need for filter because the text is not modified from last time
                filter = false;
                needThis = ctrlFilter.Tag as CBItem;
            }

            if (filter && string.IsNullOrEmpty(findText))
            {
                // no need for filter because the text is empty
                filter = false;
            }
            var vis = btnVisible.IsChecked == true;

            var onlyThese = new List<uint>();
            var minusThese = new List<uint>();

            // From the active view's filter: for an inclusion list, visible overrides go to
            // onlyThese; otherwise hidden overrides go to minusThese.
            if (vis)
            {
                var activeView = TrimbleShim.TBCMainWindow.AppViewManager.ActiveView;
                if (activeView != null)
                {
                    var project = m_Project;
                    var viewFilter = project.Concordance.Lookup(activeView.ViewFilter);
                    if (viewFilter != null)
                    {
                        var ghostType = TrimbleShim.GetTBCEnum(TrimbleShim.GhostTreatmentType, "IsInclusionList");
                        var isInclusionList = viewFilter.GhostTreatment == ghostType;
                        foreach (var layerOverride in viewFilter.LayerOverrides)
                        {
                            var visible = layerOverride.GetType().GetProperty("Visible").GetValue(layerOverride, null);
                            var serial = layerOverride.GetType().GetProperty("LayerSerial").GetValue(layerOverride, null);
                            project.Concordance.Lookup(serial);
                            if (isInclusionList)
                            {
                                // the filter is a specified list of layers - only these are shown
                                if (visible)
                                {
                                    onlyThese.Add(serial);
                                }
                            }
                            else
                            {
                                if (visible == false)
                                {
                                    minusThese.Add(serial);
                                }
                            }
                        }
                    }
                }
            }

            // The cache is filled only when empty. Each layer's category comes from the user
            // attribute named by the static LayerAttributeKey field, or stays null. Layer zero is
            // skipped, and the rest are sorted by lowercase name.
            if (m_AllLayers.Count == 0)
            {
                // first time load the whole project
                string attKey = (string)TrimbleShim.LayerSurfaceType.GetField("LayerAttributeKey", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                var layersContainer = m_Project.GetMemberContainer(TrimbleShim.GetTBCEnum(TrimbleShim.MandatoryContainersType, "LayerCollection"));
                foreach (var layer in layersContainer)
                {
                    uint? layerCategory = null;
                    IDictionary<string, object> ua = TrimbleShim.GetUserAttributes(layer);
                    if (ua is not null && ua.ContainsKey(attKey))
                    {
                        layerCategory = (uint)ua[attKey];
                    }

                    var n = layer.Name.Trim();
                    var newItem = new CBItem();
                    newItem.Text = n;
                    newItem.TextLower = n.ToLower();
                    newItem.Value = layer.SerialNumber;
                    newItem.Tag = layerCategory;

                    if (layer.SerialNumber != m_Layer0.SerialNumber)
                    {
                        m_AllLayers.Add(newItem);
                    }
                }
                m_AllLayers.Sort((a, b) => string.Compare(a.TextLower, b.TextLower));
            }

            // Text search is a substring test. For example, "ro" without case sensitivity keeps
            // "Road" and "Drop" and drops "Kerb". A category filter keeps only layers whose
            // category equals the chosen value, so layers without a category are dropped.
            foreach (var item in m_AllLayers)
            {
                bool canUse = true;
                if (filter)
                {
                    if (btnCase.IsChecked == true)
                    {
                        canUse = item.Text.Contains(findText);
                    }
                    else
                    {
                        canUse = item.TextLower.Contains(findText);
                    }
                }
                else if (needThis != null)
                {
                    canUse = item.Tag is not null && needThis.Value == (uint)item.Tag;
                }

                // A non-empty onlyThese list wins over minusThese. If both lists are empty,
                // visibility removes nothing.
                if (canUse && vis)
                {
                    if (onlyThese.Count > 0)
                    {
                        if (!onlyThese.Contains(item.Value))
                        {
                            canUse = false;
                        }
                    }
                    else
                    {
                        if (minusThese.Count > 0 && minusThese.Contains(item.Value))
                        {
                            canUse = false;
                        }
                    }
                }

                if (canUse)
                {
                    result.Add(item);
                }
            }

            // Layer zero always heads the list whatever the filters are. The combo is then pointed
            // at selectMe, so a reload keeps the caller's layer.
            if (m_Layer0 != null)
            {
                var item = new CBItem();
                var n = m_Layer0.Name.Trim();
                item.Text = n;
                item.TextLower = n.ToLower();
                item.Value = m_Layer0.SerialNumber;
                result.Insert(0, item);
            }

            // Brackets the changes to the combo so the selection handler only updates SerialNumber
            // and leaves the filter state alone.
            m_IgnoreChange = true;
            ctrlLayerCombo.ItemsSource = result;
            ctrlLayerCombo.SelectedValue = selectMe;
            m_IgnoreChange = false;
            return result;
        }

        /// <summary>
        /// SerialNumber follows every selection, including one made by LoadLayerList. Only a pick
        /// by the user also saves the typed text as a recent filter (unless a category is active)
        /// and closes the filter.
        /// </summary>
        private void ctrlLayerCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is not null)
            {
                var cb = sender as ComboBox;
                if (cb.SelectedValue is not null)
                {
                    SerialNumber = (uint)cb.SelectedValue;
                    if (!m_IgnoreChange)
                    {
                        var txt = ctrlFilter.Text;
                        if (ctrlFilter.Tag == null)
                            UpdateFilter(txt);
                        cb.Tag = false;
                        btnFilter.IsChecked = false;
                        btnFilter_Click(btnFilter, null);
                    }
                }
            }
        }

        /// <summary>
        /// Empty text and text equal to a stored filter are ignored. Otherwise the text moves to
        /// the front and the list is trimmed to five. For example, a,b,c,d,e plus f gives
        /// f,a,b,c,d, while c gives c,a,b,d,e. The list is static, but only this instance's menu is
        /// rebuilt.
        /// </summary>
        private void UpdateFilter(string newFilter)
        {
            if (string.IsNullOrEmpty(newFilter))
                return;

            foreach (var e in m_StoredFilterOptions)
            {
                if (e == newFilter)
                {
                    // static filter that doesn't need saving
                    return;
                }
            }

            var idx = -1;
            foreach (var item in s_RecentFilterOptions)
            {
                if (item == newFilter)
                {
                    idx = s_RecentFilterOptions.IndexOf(item);
                    break;
                }
            }
            if (idx > -1)
            {
                s_RecentFilterOptions.RemoveAt(idx);
            }
            while (s_RecentFilterOptions.Count > 4)
            {
                s_RecentFilterOptions.RemoveAt(s_RecentFilterOptions.Count - 1);
            }
            s_RecentFilterOptions.Insert(0, newFilter);
            BuildContextFilter();
        }

        /// <summary>
        /// The menu has three sections in this order: recent filters, categories used in the
        /// project, and stored filters. A separator goes between non-empty sections, and the menu
        /// stays collapsed when it has no items.
        /// </summary>
        private void BuildContextFilter()
        {
            mnuFilter.Visibility = Visibility.Collapsed;
            mnuFilter.Items.Clear();

            // add recently used
            if (s_RecentFilterOptions.Count > 0)
            {
                foreach (var item in s_RecentFilterOptions)
                {
                    var newMenuItem = new MenuItem() { Header = item, Tag = item };
                    newMenuItem.Click += MenuItem_Click;
                    mnuFilter.Items.Add(newMenuItem);
                }
            }

            // The Visibility of the shared category items marks "used by some layer", so every
            // item is reset before the project's layers are scanned.
            foreach (var item in s_TakeoffFilterOptions)
            {
                item.Visibility = Visibility.Collapsed;
            }
            string attKey = (string)TrimbleShim.LayerSurfaceType.GetField("LayerAttributeKey", BindingFlags.Static | BindingFlags.Public).GetValue(null);

            bool hasOne = false;
            var layersContainer = m_Project.GetMemberContainer(TrimbleShim.GetTBCEnum(TrimbleShim.MandatoryContainersType, "LayerCollection"));
            foreach (var layer in layersContainer)
            {
                IDictionary<string, object> ua = TrimbleShim.GetUserAttributes(layer);
                if (ua is not null && ua.ContainsKey(attKey))
                {
                    uint layerCategory = (uint)ua[attKey];
                    foreach (var item in s_TakeoffFilterOptions)
                    {
                        if (item.Value == layerCategory)
                        {
                            item.Visibility = Visibility.Visible;
                            hasOne = true;
                        }
                    }
                }
            }

            if (hasOne)
            {
                if (mnuFilter.Items.Count > 0)
                {
                    var separator = new Separator();
                    mnuFilter.Items.Add(separator);
                }

                foreach (var item in s_TakeoffFilterOptions)
                {
                    if (item.Visibility == Visibility.Visible)
                    {
                        var newMenuItem = new MenuItem() { Header = item.Text, Tag = item };
                        newMenuItem.Click += MenuItem_Click;
                        mnuFilter.Items.Add(newMenuItem);
                    }
                }
            }

            if (m_StoredFilterOptions.Count > 0)
            {
                if (mnuFilter.Items.Count > 0)
                {
                    var separator = new Separator();
                    mnuFilter.Items.Add(separator);
                }
                foreach (var item in m_StoredFilterOptions)
                {
                    var newMenuItem = new MenuItem() { Header = item, Tag = item };
                    newMenuItem.Click += MenuItem_Click;
                    mnuFilter.Items.Add(newMenuItem);
                }
            }

            if (mnuFilter.Items.Count > 0)
            {
                mnuFilter.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Typing anything other than the chosen category's text drops the category, so the text
        /// search takes over. The list is then reloaded, keeping the combo's current selection.
        /// </summary>
        private void ctrlFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ctrlFilter.Tag is not null && ctrlFilter.Tag is CBItem item)
            {
                if (ctrlFilter.Text.Trim() != item.Text)
                {
                    ctrlFilter.Tag = null;
                }
            }
            uint curValue = 0;
            if (ctrlLayerCombo.SelectedValue is not null)
            {
                curValue = (uint)ctrlLayerCombo.SelectedValue;
            }
            LoadLayerList(curValue);
        }

        /// <summary>
        /// Checked means the filter is open: reload the list, show the combo, focus the filter box
        /// and select its text. Unchecked only hides the combo, and the combo's Tag mirrors the
        /// state.
        /// </summary>
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            uint curValue = 0;
            if (ctrlLayerCombo.SelectedValue is not null)
            {
                curValue = (uint)ctrlLayerCombo.SelectedValue;
            }
            bool hide = btnFilter.IsChecked == true;
            if (hide)
            {
                LoadLayerList(curValue);
            }
            ctrlLayerCombo.Tag = hide;
            ctrlLayerCombo.Visibility = hide ? Visibility.Visible : Visibility.Collapsed;
            if (hide)
            {
                Keyboard.Focus(ctrlFilter);
                ctrlFilter.Select(0, ctrlFilter.Text.Length);
            }
        }

        /// <summary>
        /// A string tag fills the filter box with its text; a category item also becomes the box's
        /// Tag. The Tag is set before Text so the TextChanged handler sees matching text and keeps
        /// the category.
        /// </summary>
        void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var chosen = e.Source as MenuItem;
            object newTag = null;
            var newValue = ctrlFilter.Text;
            if (chosen.Tag is string str)
            {
                newValue = str;
            }
            else if (chosen.Tag is CBItem item)
            {
                newValue = item.Text;
                newTag = item;
            }
            ctrlFilter.Tag = newTag;
            ctrlFilter.Text = newValue;
            if (btnFilter.IsChecked != true)
            {
                btnFilter.IsChecked = true;
                btnFilter_Click(btnFilter, null);
            }
        }

        /// <summary>
        /// Return, Escape and Tab close the filter and send focus back to the picker. Marking the
        /// key handled stops its normal action in the filter box.
        /// </summary>
        private void ctrlFilter_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Escape || e.Key == Key.Tab)
            {
                e.Handled = true;
                btnFilter.IsChecked = false;
                btnFilter_Click(btnFilter, null);
                Keyboard.Focus(TBCLayerControl);
            }
        }

        /// <summary>
        /// The category options and recent filters are static and shared by all instances; the
        /// layer cache and the stored filters belong to each instance.
        /// </summary>
        private static List<CBItem> s_TakeoffFilterOptions = new List<CBItem>();
        private List<CBItem> m_AllLayers = new List<CBItem>();
        private static List<string> s_RecentFilterOptions = new List<string>();
        private List<string> m_StoredFilterOptions = new List<string>();

        /// <summary>
        /// Serves both as a combo row (Value holds a serial, Tag a layer's category or null) and as
        /// a category option (Value holds the enum value, Visibility marks presence in the
        /// project). TextLower is computed once for searching and sorting.
        /// </summary>
        private class CBItem : INotifyPropertyChanged
        {
            public uint Value { get; set; }
            public string Text { get; set; }
            public string TextLower { get; set; }
            public object Tag { get; set; }
            public Visibility Visibility { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

/*
 * Shows the current project's layer groups in a combo box with a leading "<None>" entry (value 0),
 * and keeps the chosen group's serial number in the two-way bindable SerialNumber property,
 * raising ValueChanged on each change. LoadLayerGroupList is the one place the list is rebuilt: on
 * load, on filter text, case or filter-button changes, on project edit and delete events, and
 * after a new group is created. Filter mode narrows the list by name. It is turned on by the
 * filter button and ends on a user pick, on Enter, Escape or Tab, or when focus leaves the
 * control's parts. Project model events are hooked by reflection when the control loads and
 * unhooked in Dispose, which Unloaded calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZaltaLix.Controls
{
    /// <summary>
    /// Interaction logic for LayerGroupControl.xaml
    /// </summary>
    public partial class LayerGroupControl : UserControl, IDisposable
    {
        // Implements a dependency property to allow binding, which is required for MVP.
        public static readonly DependencyProperty SerialNumberProperty =
            DependencyProperty.Register("SerialNumber", typeof(uint), typeof(LayerGroupControl), new FrameworkPropertyMetadata(0U, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(
                            delegate (DependencyObject obj, DependencyPropertyChangedEventArgs args)
                            {
                                LayerGroupControl ctrl = obj as LayerGroupControl;
                                if (ctrl != null)
                                {
                                    uint newValue = (uint)args.NewValue;

                                    // The combo is only written when it differs from the new
                                    // value. When the change came from the combo's own
                                    // SelectionChanged, the values already match, so the two
                                    // handlers do not feed each other in a loop.
                                    if ((ctrl.ctrlLayerGroups.SelectedValue == null) || ((uint)ctrl.ctrlLayerGroups.SelectedValue != newValue))
                                    {
                                        ctrl.ctrlLayerGroups.SelectedValue = newValue;
                                    }
                                    // ValueChanged is raised for every change, also one that
                                    // started from the combo's own selection.
                                    ctrl.OnValueChanged(new ValueChangedEventArgs(Convert.ToUInt32(args.OldValue), Convert.ToUInt32(args.NewValue)));
                                }
                            }
                        ), new CoerceValueCallback(
                            delegate (DependencyObject obj, object value)
                            {
                                LayerGroupControl ctrl = obj as LayerGroupControl;
                                if (ctrl != null)
                                {
                                    uint serialNumber = (uint)value;

                                    // Zero is always accepted because it is the "<None>" entry.
                                    // Any other serial number that the project concordance cannot
                                    // resolve is coerced to 0, so the property never holds a
                                    // serial of a missing entity.
                                    if (serialNumber > 0)
                                    {
                                        if (ctrl.m_Project.Concordance.Lookup(serialNumber) == null)
                                            return (uint)0;
                                    }
                                }

                                // Return the un-adulterated value.
                                return value;
                            }
                        )
                    )
                );

        public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);
        public event ValueChangedEventHandler ValueChanged;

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

        public uint SerialNumber
        {
            get { return (uint)GetValue(SerialNumberProperty); }
            set { SetValue(SerialNumberProperty, value); }
        }

        private static bool ValidateLayerGroupSerialNumber(object value)
        {
            return (false);
        }


        public void OnValueChanged(ValueChangedEventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        private class CBItem : System.ComponentModel.INotifyPropertyChanged
        {
            public uint Value { get; set; }
            public string Text { get; set; }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Unused by the code shown.
        /// </summary>
        private List<object> m_List = new List<object>();
        private dynamic m_Project;
        private TrimbleShim TrimbleShim;

        public LayerGroupControl()
        {
            InitializeComponent();

            // The project is fetched once here and kept for the control's lifetime. Both the
            // coerce callback and LoadLayerGroupList read m_Project.
            TrimbleShim = new TrimbleShim();
            m_Project = TrimbleShim.GetCurrentProject();

            // The combo's XAML style is stored and cleared, so the plain look is used by default.
            // btnFilter_Click restores the stored style only while filter mode is on.
            m_StyleHack = ctrlLayerGroups.Style;
            ctrlLayerGroups.Style = null;

            this.Loaded += new RoutedEventHandler(LayerGroupControl_Loaded);
            this.Unloaded += new RoutedEventHandler(LayerGroupControl_Unloaded);

            // The preview event fires before focus actually moves. Focus moving into the filter
            // box, the combo, one of its drop-down items, or the case or Filter button keeps
            // filter mode on; focus going anywhere else switches it off and reloads the full list.
            PreviewLostKeyboardFocus += LayerGroupControl_LostFocus;
        }

        private Style m_StyleHack;

        private void LayerGroupControl_LostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Leaving filter mode unchecks the button and reuses its click handler, which rebuilds
            // the unfiltered list and clears the style.
            if ((e.NewFocus != this.ctrlFilter) && (e.NewFocus != this.ctrlLayerGroups) && !(e.NewFocus is ComboBoxItem)
                && (e.NewFocus != this.btnCase) && (e.NewFocus != this.btnFilter))
            {
                this.btnFilter.IsChecked = false;
                this.btnFilter_Click(this.btnFilter, null);
            }
        }

        private void LayerGroupControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Dispose();
        }

        private System.Reflection.EventInfo EntityEdited_EventInfo { get; set; }
        private System.Reflection.EventInfo EntityDeleting_EventInfo { get; set; }

        private System.Delegate EntityEditedHandler { get; set; }
        private System.Delegate EntityDeletedHandler { get; set; }

        /// <summary>
        /// Looks up a private instance method of this class by name, wraps it in a delegate of the
        /// event's handler type, and attaches it with a null target, i.e. to a static event. The
        /// delegate is returned so Dispose can later detach the same instance.
        /// </summary>
        private System.Delegate ModelEventsAddHandler(System.Reflection.EventInfo eventInfo, string method)
        {
            System.Reflection.MethodInfo invoke_methodInfo = typeof(LayerGroupControl).GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            System.Delegate @delegate = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, invoke_methodInfo);

            eventInfo.AddEventHandler(null, @delegate);

            return @delegate;
        }

        // Triggers when the project model is edited.
        private void ModelEvents_EntityEdited(object sender, dynamic e)
        {
            dynamic project = e.Project;
            // With no project on the event there is nothing to look the entity up in.
            if (project == null)
                return;

            // Edits to entities that are not layer groups are ignored. A layer-group edit reloads
            // the list and keeps the current selection.
            dynamic lookup = project.Concordance.Lookup(e.EntitySerialNumber);
            if (lookup == null)
                return;

            if (!this.TrimbleShim.MyIs(lookup, this.TrimbleShim.LayerGroupType))
                return;

            // Rebuilds with the current SerialNumber selected. A renamed group therefore shows its
            // new name and moves to its new sorted position.
            LoadLayerGroupList(SerialNumber);
        }

        // Triggers when the project model has an entity deleted.
        private void ModelEvents_EntityDeleting(object sender, dynamic e)
        {
            // This runs before the deletion completes, while the entity can still be looked up and
            // its type checked. The reload leaves the group out and keeps the selection; only when
            // the selected group is deleted does the combo fall back to "<None>" (0).
            dynamic lookup = e.Project.Concordance.Lookup(e.EntitySerialNumber);
            if (lookup == null)
                return;

            if (!this.TrimbleShim.MyIs(lookup, this.TrimbleShim.LayerGroupType))
                return;

            // Example: with group 12 selected, deleting group 7 rebuilds with selectMe 12 and
            // leaveOut 7. Deleting group 12 itself rebuilds with selectMe 0 and leaveOut 12, which
            // selects "<None>".
            uint deleted = lookup.SerialNumber;
            LoadLayerGroupList(SerialNumber == deleted ? 0 : SerialNumber, deleted);
        }

        private void LayerGroupControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing null for the sender and e arguments allows us to hook up to the model events of a non-docking panel.
                EntityEdited_EventInfo = TrimbleShim.ModelEventsType.GetEvent("EntityEdited");
                EntityDeleting_EventInfo = TrimbleShim.ModelEventsType.GetEvent("EntityDeleting");

                EntityEditedHandler = ModelEventsAddHandler(EntityEdited_EventInfo, "ModelEvents_EntityEdited");
                EntityDeletedHandler = ModelEventsAddHandler(EntityDeleting_EventInfo, "ModelEvents_EntityDeleting");

                LoadLayerGroupList(SerialNumber);
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            // Each handler is removed only if it was attached, so Dispose is harmless when Loaded
            // failed or never ran.
            if (EntityEdited_EventInfo != null && EntityEditedHandler != null)
                EntityEdited_EventInfo.RemoveEventHandler(null, EntityEditedHandler);
            if (EntityDeleting_EventInfo != null && EntityDeletedHandler != null)
                EntityDeleting_EventInfo.RemoveEventHandler(null, EntityDeletedHandler);
        }

        /// <summary>
        /// selectMe is the serial number to select after rebuilding, and leaveOut is a serial
        /// number to omit. Both default to 0. Since "&lt;None&gt;" is added separately, leaveOut 0
        /// omits nothing from the collection.
        /// </summary>
        private List<CBItem> LoadLayerGroupList(uint selectMe = 0, uint leaveOut = 0)
        {
            List<CBItem> ret = new List<CBItem>();
            bool boolFilters = false;

            if (this.btnFilter.IsChecked == true)
                boolFilters = true;

            string strFilter = string.Empty;

            // Filtering applies only when the filter button is checked and the trimmed text is
            // non-empty. Otherwise every group is listed, even if the box still holds text.
            string strRawFilter = this.ctrlFilter.Text.Trim();

            if (!string.IsNullOrEmpty(strRawFilter))
            {
                // For case-insensitive matching, both the filter and each name are lower-cased.
                // Example: filter "Road" becomes "road" and matches "Main ROAD" via "main road".
                if (this.btnCase.IsChecked != true)
                    strRawFilter = strRawFilter.ToLower();

                strFilter = strRawFilter;
            }


            if ((boolFilters == true) && (string.IsNullOrEmpty(strFilter)))
                boolFilters = false;

            var layerGroupCollection = this.TrimbleShim.LayerGroupCollection(m_Project, true);

            foreach (var item in layerGroupCollection)
            {
                bool boolContains = true;

                if (boolFilters == true)
                {
                    if (this.btnCase.IsChecked == true)
                        boolContains = item.Name.Contains(strFilter);
                    else
                        boolContains = item.Name.ToLower().Contains(strFilter);
                }


                if (boolContains == true && item.SerialNumber != leaveOut)
                {
                    ret.Add(new CBItem
                    {
                        Text = item.Name,
                        Value = item.SerialNumber
                    });
                }
            }

            // Sorting happens before "<None>" is inserted, so "<None>" always stays first
            // regardless of how names compare.
            ret.Sort(delegate (CBItem a, CBItem b) { return string.Compare(a.Text, b.Text); });
            ret.Insert(0, new CBItem { Text = "<None>", Value = 0 });

            // ignoreChange marks the SelectionChanged events raised by swapping ItemsSource and
            // setting SelectedValue as programmatic, so they do not end filter mode. SerialNumber
            // is still updated from them.
            ignoreChange = true;
            ctrlLayerGroups.ItemsSource = ret;
            // If the filter or leaveOut hides selectMe, no item matches. SelectionChanged ignores
            // a null SelectedValue, so SerialNumber keeps its value through a narrowed list.
            ctrlLayerGroups.SelectedValue = selectMe;
            ignoreChange = false;

            return (ret);
        }

        private bool ignoreChange = false;

        private void ctrlLayerGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender != null)
            {
                ComboBox combo = (sender as ComboBox);
                if (combo.SelectedValue != null)
                {
                    // The selection is pushed into SerialNumber on every non-null change,
                    // programmatic or not. That path raises ValueChanged through the property
                    // callback.
                    this.SerialNumber = (uint)combo.SelectedValue;

                    // Only a user pick ends filter mode. It clears the combo's Tag and reloads the
                    // full list with the picked value selected.
                    if (ignoreChange != true)
                    {
                        combo.Tag = false;

                        this.btnFilter.IsChecked = false;
                        this.btnFilter_Click(this.btnFilter, null);
                    }
                }
            }
        }


        private void btnCase_Click(object sender, RoutedEventArgs e)
        {
            // Case sensitivity only affects a filtered list, so nothing is reloaded while filter
            // mode is off.
            if (this.btnFilter.IsChecked == true)
            {
                uint selected = 0;

                if (this.ctrlLayerGroups.SelectedValue != null)
                    selected = (uint)this.ctrlLayerGroups.SelectedValue;

                LoadLayerGroupList(selected);
            }
        }

        /// <summary>
        /// Reloads on every keystroke and keeps the current selection. Outside filter mode,
        /// LoadLayerGroupList ignores the text, so the list just rebuilds unchanged.
        /// </summary>
        private void ctrlFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            uint selected = 0;

            if (this.ctrlLayerGroups.SelectedValue != null)
                selected = (uint)this.ctrlLayerGroups.SelectedValue;

            LoadLayerGroupList(selected);
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            uint selected = 0;

            if (this.ctrlLayerGroups.SelectedValue != null)
                selected = (uint)this.ctrlLayerGroups.SelectedValue;

            bool boolFilter = (this.btnFilter.IsChecked == true);

            // The combo's Tag mirrors the filter state. The other handlers that turn filter mode
            // off go through this method, so the Tag stays in step with the button.
            this.ctrlLayerGroups.Tag = boolFilter;

            LoadLayerGroupList(selected);

            // On entering filter mode, focus moves to the filter box with its text fully selected,
            // so typing replaces the previous filter.
            if (boolFilter == true)
            {
                Keyboard.Focus(this.ctrlFilter);
                this.ctrlFilter.Select(0, this.ctrlFilter.Text.Length);
            }

            ctrlLayerGroups.Style = boolFilter ? m_StyleHack : null;


        }



        private void ctrlFilter_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // These keys are marked handled so they do not act further. A Tab, for example, does
            // not move focus, and only filter mode is left.
            if ((e.Key == System.Windows.Input.Key.Return) || (e.Key == System.Windows.Input.Key.Escape) || (e.Key == System.Windows.Input.Key.Tab))
            {
                e.Handled = true;

                this.btnFilter.IsChecked = false;
                this.btnFilter_Click(this.btnFilter, null);
            }
        }

        private readonly List<char> m_IllegalChars = new List<char> { '<', '>', '/', ':', ';', '?', '*', ',', '=', '\'', '’', '\"' };

        /// <summary>
        /// Returns an error message when the name is invalid and an empty string when it is
        /// acceptable. The illegal-character check runs first, then the uniqueness check against
        /// the project's layer-group collection.
        /// </summary>
        private string ValidateLayerGroupName(string name)
        {
            if (m_IllegalChars.Any(illegalCh =>
            {
                return name.Contains(illegalCh);
            }))
            {
                return "The specified layer group name contains one or more of the following illegal characters:\r\n\n\t<>/:;?*,=’\r\n\nPlease remove the illegal characters and try again";
            }

            dynamic layerGroupCollection = TrimbleShim.LayerGroupCollection(m_Project, false);
            if (!layerGroupCollection.isUniqueName(name))
            {
                return "The specified layer group name has already been used.";
            }

            return string.Empty;
        }


        private void NewLayerGroup_Click(object sender, RoutedEventArgs e)
        {
            var frm = new NameDialog(null, false);
            frm.Title = "New Layer Group";
            frm.Label = "Layer group name:";
            frm.IllegalChars = m_IllegalChars;
            // The dialog gets both the character list and this validator, so names are checked
            // before the dialog can return true.
            frm.ValidateName = new NameDialog.ValidateNameDelegate(this.ValidateLayerGroupName);
            frm.DuplicateNameErrorMessage = "The specified layer group name has already been used.";

            bool? dialogResult = frm.ShowDialog();

            if (dialogResult == true)
            {
                dynamic layerGroupCollection = TrimbleShim.LayerGroupCollection(m_Project, false);

                dynamic newObj = null;

                {
                    // The creation is bracketed by begin and end marks labelled "New Layer Group"
                    // at SubStep granularity. Inside them, a transaction is committed after the
                    // group is added and named.
                    dynamic TransactionManager = this.m_Project.TransactionManager;
                    Type commandGranularityType = TrimbleShim.CommandGranularityType;
                    object commandGranSubStep = TrimbleShim.GetTBCEnum(commandGranularityType, "SubStep");

                    TrimbleShim.AddBeginMark(m_Project, commandGranSubStep, "New Layer Group");

                    using (IDisposable transactionMark = (IDisposable)TrimbleShim.TransactMethodCall(TransactionManager))
                    {
                        newObj = layerGroupCollection.Add(TrimbleShim.LayerGroupType);
                        newObj.Name = frm.Name;

                        ((dynamic)transactionMark).Commit();
                    }
                    TrimbleShim.AddEndMark(m_Project, commandGranSubStep);

                    // After the commit, the list is rebuilt with the new group selected, which
                    // also sets SerialNumber to its serial number.
                    LoadLayerGroupList(newObj.SerialNumber);
                }
            }
        }
    }
}

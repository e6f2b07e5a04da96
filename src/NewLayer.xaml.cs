/*
 * A dialog that gathers settings for a new layer and, on OK, validates the name and creates the
 * layer in the project inside a transaction. The settings are a name, a line style, a lineweight,
 * a display priority, a surface category and takeoff flags. The constructor fills the combo boxes
 * and swaps a layout placeholder for a run-time line style picker. It also attaches model event
 * handlers by reflection and makes the host main window the owner. Keystrokes in the name box are
 * checked against the same illegal-character list that validation uses. Layer stays null unless OK
 * creates a layer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.Windows.Interop;
using DevExpress.Xpf.LayoutControl;

namespace ZaltaLix.Controls
{
    /// <summary>
    /// Interaction logic for NewLayer.xaml
    /// </summary>
    public partial class NewLayer : Window, IDisposable
    {
        /// <summary>
        /// Fills a 256-byte array with the current state of every virtual key, which lets ToUnicode
        /// account for Shift or Caps Lock.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetKeyboardState")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        /// <summary>
        /// Converts a virtual-key code into the scan code that ToUnicode takes as its second
        /// argument.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MapVirtualKey")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /// <summary>
        /// Writes the characters a key would produce into the buffer and returns how many there
        /// are; it returns zero when the key types nothing and a negative value for a dead key.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ToUnicode")]
        public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags);

        private string m_helpURL = "https://community.dalmevik.example/t/new-layer-command/669"; //moved global for future use, url may change or be translated

        //Illegal characters, use this to check if a character passed in is allowed
        private readonly List<char> m_IllegalChars = new List<char> { '<', '>', '/', ':', ';', '?', '*', ',', '=', '\'', '’', '"' };

        /// <summary>
        /// Assigned only after the OK path has committed and added the end mark, so a caller
        /// reading it after a cancelled dialog gets null.
        /// </summary>
        public dynamic Layer { get; private set; }
        /// <summary>
        /// Holds the new layer while the transaction is open; it is copied to Layer once the end
        /// mark is added.
        /// </summary>
        private object m_Layer;

        /// <summary>
        /// Dynamic because the picker comes from the shim at run time; OK_Click reads its
        /// SelectedSerialNumber.
        /// </summary>
        private dynamic ctrlLinestyle;

        /// <summary>
        /// The project passed to the constructor; LayerCollection, the begin and end marks and the
        /// transaction all go through it.
        /// </summary>
        private dynamic m_Project { get; set; }

        private TrimbleShim TrimbleShim { get; set; }

        /// <summary>
        /// If Layer is Null and Project is not Null, we're adding a new layer.  If Layer is Not Null, we're editing a layer.
        /// </summary>
        /// <param name="currentProject">The current Trimble Project</param>
        public NewLayer(object currentProject)
        {
            Layer = null;
            this.TrimbleShim = new TrimbleShim();

            // The named controls (ctrlName, the combos, the placeholder) exist only after
            // InitializeComponent has run, so every step below depends on this call.
            this.InitializeComponent();

            // The whole default name is selected, so the first keystroke replaces it.
            ctrlName.Text = "New layer";
            ctrlName.Select(0, ctrlName.Text.Length);

            Version vsSurfaceCategoryMinRequirement = new Version("5.70"); // SF-26982 - SCOMP-Add a Surface Category to the File>New dialog Version that supports Surfaces
            Version vsActive = TrimbleShim.TBCVersion();

            ctrlContainsSurfaceBoundaries.Visibility = Visibility.Collapsed; //default to collapsed
            // 5.70 is the first version that supports it, so it is shown from 5.70 on.
            if (vsActive >= vsSurfaceCategoryMinRequirement) ctrlContainsSurfaceBoundaries.Visibility = Visibility.Visible;

            //Let's make and style a custom LineStyle control to make this window look better, and actually work
            dynamic lineStylePicker = TrimbleShim.LineStylePickerControl();

            lineStylePicker.Name = "ctrlLinestyle";

            // Only explicit line styles are offered; the by-layer and by-block choices are
            // switched off.
            lineStylePicker.IncludeByLayerLineStyle = false;
            lineStylePicker.IncludeByBlockLineStyle = false;

            lineStylePicker.SetValue(Grid.ColumnProperty, 1);
            lineStylePicker.SetValue(Grid.RowProperty, 2);
            lineStylePicker.SetValue(FrameworkElement.MarginProperty, new Thickness(-3, 3, -3, 0));  //nudge ColumnSpan control left and slightly higher to make it sit proper

            // Replace ctrlPlaceHolder2 with ctrlLinestyle
            LayoutItem ctrlPlaceHolder2Parent = ctrlPlaceHolder2.Parent as LayoutItem;
            ctrlPlaceHolder2 = null;

            // The picker takes the placeholder's slot in its LayoutItem, so it appears where the
            // placeholder was laid out.
            ctrlPlaceHolder2Parent.Content = lineStylePicker; // Replace ctrlLinestyle

            ctrlLinestyle = lineStylePicker;
            m_Project = currentProject;

            // Defaults to the solid line style, whose serial number the shim looks up by name.
            ctrlLinestyle.SelectedSerialNumber = TrimbleShim.FixedSerial("SolidLineStyle");

            //mm (was converted to the compatible uint)
            List<CBItem> lineWidths = new List<CBItem>
            {
                new CBItem() {Value = 0, Text = "0.00 mm"},
                new CBItem() {Value = 5, Text = "0.05 mm"},
                new CBItem() {Value = 9, Text = "0.09 mm"},
                new CBItem() {Value = 13, Text = "0.13 mm"},
                new CBItem() {Value = 15, Text = "0.15 mm"},
                new CBItem() {Value = 18, Text = "0.18 mm"},
                new CBItem() {Value = 20, Text = "0.20 mm"},
                new CBItem() {Value = 25, Text = "0.25 mm"},
                new CBItem() {Value = 30, Text = "0.30 mm"},
                new CBItem() {Value = 35, Text = "0.35 mm"},
                new CBItem() {Value = 40, Text = "0.40 mm"},
                new CBItem() {Value = 50, Text = "0.50 mm"},
                new CBItem() {Value = 53, Text = "0.53 mm"},
                new CBItem() {Value = 60, Text = "0.60 mm"},
                new CBItem() {Value = 70, Text = "0.70 mm"},
                new CBItem() {Value = 80, Text = "0.80 mm"},
                new CBItem() {Value = 90, Text = "0.90 mm"},
                new CBItem() {Value = 100, Text = "1.00 mm"},
                new CBItem() {Value = 106, Text = "1.06 mm"},
                new CBItem() {Value = 120, Text = "1.20 mm"},
                new CBItem() {Value = 140, Text = "1.40 mm"},
                new CBItem() {Value = 158, Text = "1.58 mm"},
                new CBItem() {Value = 200, Text = "2.00 mm"},
                new CBItem() {Value = 211, Text = "2.11 mm"}
            };

            // Each Value is the width in hundredths of a millimetre: 0.25 mm is 25 and 2.11 mm is
            // 211. OK_Click stores it on the layer as a uint.
            ctrlCBLineweight.ItemsSource = lineWidths;
            ctrlCBLineweight.DisplayMemberPath = "Text";
            ctrlCBLineweight.SelectedValuePath = "Value";
            ctrlCBLineweight.SelectedValue = 0; //Default

            // Each Value is the host's display priority enum member, found by name and cast to
            // byte; OK_Click maps the selected byte back to the enum.
            List<DisplayPriortyItem> displayPriortyItems = new List<DisplayPriortyItem>
            {
                new DisplayPriortyItem() {Value = (byte) TrimbleShim.GetTBCEnum(TrimbleShim.DisplayPriorityType, "Background"),  Text = "Background"},
                new DisplayPriortyItem() {Value = (byte) TrimbleShim.GetTBCEnum(TrimbleShim.DisplayPriorityType, "Foreground"),  Text = "Foreground"},
                new DisplayPriortyItem() {Value = (byte) TrimbleShim.GetTBCEnum(TrimbleShim.DisplayPriorityType, "Normal"),      Text = "Normal"}
            };

            ctrlDisplayPriority.ItemsSource = displayPriortyItems;
            ctrlDisplayPriority.DisplayMemberPath = "Text";
            ctrlDisplayPriority.SelectedValuePath = "Value";
            // Normal is preselected; it matches because both this value and the item Values are
            // boxed bytes.
            ctrlDisplayPriority.SelectedValue = (byte)TrimbleShim.GetTBCEnum(TrimbleShim.DisplayPriorityType, "Normal");

            //Layer surfaces defaults
            List<CBItem> categoryItems = new List<CBItem>
            {
                new CBItem() {Value = (uint) TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "NotAssigned"),     Text = "<None>"},
                new CBItem() {Value = (uint) TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Design"),          Text = "Design"},
                new CBItem() {Value = (uint) TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Existing"),        Text = "Original"},
                new CBItem() {Value = (uint) TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Other"),           Text = "Other"},
                new CBItem() {Value = (uint) TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Unknown"),         Text = "Unknown"},
                new CBItem() {Value = (uint) TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Unused"),          Text = "Unused"},
                new CBItem() {Value = (uint) TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Utilities"),       Text = "Utilities"}
            };

            // Values are surface category enum members as uint; the member named Existing is shown
            // to the user as Original.
            ctrlCBCategory.ItemsSource = categoryItems;
            ctrlCBCategory.DisplayMemberPath = "Text";
            ctrlCBCategory.SelectedValuePath = "Value";
            // <None> is the default, and while it stays selected OK_Click writes no category
            // attribute.
            ctrlCBCategory.SelectedValue = (uint)TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "NotAssigned");

            this.Closed += NewLayer_Closed;

            this.Loaded += NewLayer_Loaded;

            // The events are found by name on the model events type, and the handler methods are
            // named as strings, so renaming those methods breaks the lookup.
            EntityEdited_EventInfo = TrimbleShim.ModelEventsType.GetEvent("EntityEdited");
            EntityDeleting_EventInfo = TrimbleShim.ModelEventsType.GetEvent("EntityDeleting");

            EntityEditedHandler =   ModelEventsAddHandler(EntityEdited_EventInfo, "ModelEvents_EntityEdited");
            EntityDeletedHandler =  ModelEventsAddHandler(EntityDeleting_EventInfo, "ModelEvents_EntityDeleting");

            // The handle must exist before the owner can be set; making the host form's Win32
            // handle the owner keeps this dialog above that window.
            dynamic TBCShellForm = TrimbleShim.TBCMainWindow.Form;
            WindowInteropHelper windowHandle = new WindowInteropHelper(this);
            windowHandle.EnsureHandle();
            windowHandle.Owner = TBCShellForm.Handle;
        }

        private void ctrlName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key becomes the character it would type, so an illegal one is refused before it
            // reaches the name.
            uint virtualKey = (uint)KeyInterop.VirtualKeyFromKey(e.Key);
            // GetKeyboardState requires exactly 256 bytes; if the call fails the key is let
            // through unchecked.
            byte[] keyState = new byte[256];
            if (!GetKeyboardState(keyState)) return;

            StringBuilder typed = new StringBuilder(4);
            // Only the first produced character is tested. On a layout where Shift plus semicolon
            // types a colon, both that key combination and the plain semicolon are swallowed.
            if (ToUnicode(virtualKey, MapVirtualKey(virtualKey, MapType.MAPVK_VK_TO_VSC), keyState, typed, typed.Capacity, 0) > 0
                && m_IllegalChars.Contains(typed[0]))
            {
                e.Handled = true;
            }
        }

        private dynamic LayerCollection
        {
            // Looked up from the project on every access rather than cached.
            get { return m_Project.GetMemberContainer(TrimbleShim.GetTBCEnum(TrimbleShim.MandatoryContainersType, "LayerCollection")); }
        }

        /// <summary>
        /// Returns the first failing message or an empty string, checking in this order: empty
        /// name, illegal characters, then duplicates. The caller passes a trimmed name.
        /// </summary>
        private string ValidateLayerName(string name)
        {
            if (name.Length == 0)
            {
                return "Please enter a name for the layer.";
            }

            if (m_IllegalChars.Any(illegalCh => name.Contains(illegalCh)))
            {
                return "The specified layer name contains one or more of the following illegal characters:\r\n\n\t<>/:;?*,=’\r\n\nPlease remove the illegal characters and try again";
            }

            foreach (var layer in LayerCollection)
            {
                // Existing names are trimmed and case is ignored, so an existing layer named "Road
                // " rejects the name "road".
                if (string.Equals(((string)layer.Name).Trim(), name, StringComparison.OrdinalIgnoreCase))
                {
                    return "The specified layer name has already been used.";
                }
            }

            // An empty string means the name is valid; OK_Click tests for it with IsNullOrEmpty.
            return string.Empty;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Trimming means a name of only spaces becomes empty and gets the enter-a-name
            // message, and padded copies of existing names are caught as duplicates.
            string name = ctrlName.Text.Trim();
            string error = ValidateLayerName(name);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(this, error, Title);
                return;
            }

            // Validation returns before this point, so a rejected name adds no begin mark; the
            // begin and end marks bracket the transaction below.
            object commandGranSubStep = TrimbleShim.GetTBCEnum(TrimbleShim.CommandGranularityType, "SubStep");
            TrimbleShim.AddBeginMark(m_Project, commandGranSubStep, "New Layer");

            // Commit is reached only after every assignment in the block succeeds; if one throws,
            // the mark is disposed without Commit.
            using (IDisposable transactionMark = (IDisposable)TrimbleShim.TransactMethodCall(m_Project.TransactionManager))
            {
                // The layer is added to the collection first so it has a serial number before the
                // takeoff record is fetched for it.
                dynamic layer = LayerCollection.Add(TrimbleShim.LayerType);
                layer.Name = name;
                layer.LineStyle = (uint)ctrlLinestyle.SelectedSerialNumber;
                // Hundredths of a millimetre, as the lineweight items hold them.
                layer.LineWeight = Convert.ToUInt32(ctrlCBLineweight.SelectedValue);
                // The selected byte is widened to int and mapped back to the display priority enum
                // member.
                layer.DisplayPriority = TrimbleShim.GetTBCEnum(TrimbleShim.DisplayPriorityType, Convert.ToInt32(ctrlDisplayPriority.SelectedValue));

                // LayerControl's category filter reads the category as a uint under this key.
                uint category = Convert.ToUInt32(ctrlCBCategory.SelectedValue);
                if (category != (uint)TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "NotAssigned"))
                {
                    // The attribute key is read by reflection from a public static field on the
                    // layer surface type.
                    string attKey = (string)TrimbleShim.LayerSurfaceType.GetField("LayerAttributeKey", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                    TrimbleShim.GetUserAttributes(layer)[attKey] = category;
                }

                dynamic takeoff = TrimbleShim.TakeoffLayerMaterials_GetLayerMaterial(m_Project, (uint)layer.SerialNumber, true);
                takeoff.SiteMaterial = Convert.ToUInt32(ctrlCBSiteMaterial.SelectedValue);
                // IsChecked is a nullable bool, so comparing to true treats an indeterminate box
                // as false.
                takeoff.ContainsBoundary = ctrlContainsBoundary.IsChecked == true;
                takeoff.ContainsSurfaceBoundaries = ctrlContainsSurfaceBoundaries.IsChecked == true;

                m_Layer = layer;
                ((dynamic)transactionMark).Commit();
            }
            TrimbleShim.AddEndMark(m_Project, commandGranSubStep);

            Layer = m_Layer;
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>
        /// Set in the constructor from the model events type; the delegates returned when the
        /// handlers are attached are kept alongside them.
        /// </summary>
        private EventInfo EntityEdited_EventInfo { get; set; }
        private EventInfo EntityDeleting_EventInfo { get; set; }
        private Delegate EntityEditedHandler { get; set; }
        private Delegate EntityDeletedHandler { get; set; }

        /// <summary>
        /// Value is an object so that each combo's default, an int for the lineweight and a uint
        /// for the category, equals the boxed value of its item.
        /// </summary>
        private class CBItem
        {
            public object Value { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Value is a byte so that the byte-cast default in the constructor equals the boxed value
        /// of an item.
        /// </summary>
        private class DisplayPriortyItem
        {
            public byte Value { get; set; }
            public string Text { get; set; }
        }
    }
}

// Stand-in for the CAD host's assembly Trimble.Vce.UI.Controls: the layer and line-style pickers that
// RenteMex creates through TrimbleShim. Each lists the current project's entities in a ComboBox.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Trimble.Vce.Core.Components;
using Trimble.Vce.Interfaces.Client;
using Trimble.Vce.Interfaces.SnapIn;
using Trimble.Vce.UI.UIManager;

namespace Trimble.Vce.UI.Controls.Wpf
{
    /// <summary>
    /// The picker's Content is a Grid holding its ComboBox. ValueChanged is raised whenever the
    /// selection changes, by code or by the user, but not while the list is refreshed.
    /// </summary>
    public abstract class SnapInPicker : ContentControl
    {
        private readonly ComboBox m_Combo = new ComboBox { DisplayMemberPath = "Name", SelectedValuePath = "SerialNumber", Margin = new Thickness(3) };
        private bool m_Refreshing;

        protected SnapInPicker()
        {
            Grid grid = new Grid();
            grid.Children.Add(m_Combo);
            Content = grid;
            m_Combo.DropDownOpened += (s, e) => Refresh();
            m_Combo.SelectionChanged += (s, e) =>
            {
                if (!m_Refreshing)
                    ValueChanged?.Invoke(this, EventArgs.Empty);
            };
            Refresh();
        }

        public event EventHandler ValueChanged;

        public uint SelectedSerialNumber
        {
            get { return m_Combo.SelectedValue is uint serial ? serial : 0; }
            set
            {
                // A member added since the last listing can be selected at once.
                Refresh();
                m_Combo.SelectedValue = value;
            }
        }

        public object SelectedSnapIn
        {
            get { return m_Combo.SelectedItem; }
        }

        protected Project CurrentProject
        {
            get { return TrimbleOffice.TheOffice.VceCoreProject.CurrentProject; }
        }

        protected abstract IEnumerable<ISnapIn> Members { get; }

        // Lists the members again, keeping the selection.
        private void Refresh()
        {
            m_Refreshing = true;
            object selected = m_Combo.SelectedValue;
            m_Combo.ItemsSource = Members.ToList();
            m_Combo.SelectedValue = selected;
            m_Refreshing = false;
        }
    }

    public class LayerPicker : SnapInPicker
    {
        public bool AllowAddNew { get; set; }

        protected override IEnumerable<ISnapIn> Members
        {
            get { return (IEnumerable<ISnapIn>)CurrentProject.GetMemberContainer(MandatoryContainers.LayerCollection); }
        }
    }

    public class LineStylePicker : SnapInPicker
    {
        public bool IncludeByLayerLineStyle { get; set; }
        public bool IncludeByBlockLineStyle { get; set; }

        protected override IEnumerable<ISnapIn> Members
        {
            get { return (IEnumerable<ISnapIn>)CurrentProject.GetMemberContainer(MandatoryContainers.LineStyleCollection); }
        }
    }
}

// Stand-in for the DevExpress WPF controls that RenteMex uses: SimpleButton, LayoutItem and
// PopupColorEdit with their helper types. Written from RenteMex's callers; only their members.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/layoutcontrol", "DevExpress.Xpf.LayoutControl")]

namespace DevExpress.Xpf.Core
{
    public enum ButtonKind
    {
        Simple,
        Toggle
    }

    /// <summary>
    /// A button whose IsChecked flips on click only when ButtonKind is Toggle.
    /// </summary>
    public class SimpleButton : ToggleButton
    {
        public ButtonKind ButtonKind { get; set; }

        protected override void OnToggle()
        {
            if (ButtonKind == ButtonKind.Toggle)
                base.OnToggle();
        }
    }
}

namespace DevExpress.Xpf.LayoutControl
{
    /// <summary>
    /// Holds one Content, which becomes its logical child.
    /// </summary>
    public class LayoutItem : ContentControl
    {
    }
}

namespace DevExpress.Xpf.Editors
{
    public class CustomPalette
    {
        public CustomPalette(string name, IList<Color> colors)
        {
            Name = name;
            Colors = colors;
        }

        public string Name { get; private set; }
        public IList<Color> Colors { get; private set; }
    }

    public class GetColorNameEventArgs : EventArgs
    {
        public GetColorNameEventArgs(Color color)
        {
            Color = color;
        }

        public Color Color { get; private set; }
        public string ColorName { get; set; }
    }

    /// <summary>
    /// Shows the name of its Color: GetColorName is raised for each new colour, and its answer,
    /// or the colour's code when no handler names it, becomes the content.
    /// </summary>
    public class PopupColorEdit : ContentControl
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(PopupColorEdit),
            new FrameworkPropertyMetadata(Colors.Transparent, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (o, args) => ((PopupColorEdit)o).ShowColorName((Color)args.NewValue)));

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public event EventHandler<GetColorNameEventArgs> GetColorName;

        public List<CustomPalette> Palettes { get; private set; }
        public int ColumnCount { get; set; }
        public bool ShowDefaultColorButton { get; set; }
        public bool ShowNoColorButton { get; set; }
        public bool ShowMoreColorsButton { get; set; }
        public bool ShowAlphaChannel { get; set; }

        protected void InitializePaletteCollection()
        {
            Palettes = new List<CustomPalette>();
        }

        private void ShowColorName(Color color)
        {
            GetColorNameEventArgs e = new GetColorNameEventArgs(color);
            GetColorName?.Invoke(this, e);
            Content = e.ColorName ?? color.ToString();
        }
    }
}

/*
 * Lists the ways a value change can come about and declares the handler delegate for value
 * changes.
 */
using System.Windows.Controls;
using System.Windows;

namespace ZaltaLix.Controls
{
    public enum InputMethod
    {
        None,
        Keyboard,
        Mouse,
        Programmatically,
        Snap,
    }

    public delegate void ValueChangedEventHandler( object sender , ValueChangedEventArgs e );
}

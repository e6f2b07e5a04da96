/*
 * Delegate signature for file name change handlers, taking the sender and
 * FileNameChangedEventArgs.
 */
using System.Windows.Controls;
using System.Windows;

namespace ZaltaLix.Controls
{
    public delegate void FileNameChangedEventHandler( object sender , FileNameChangedEventArgs e );
}

/*
 * Names a slider limit: none, the upper one or the lower one.
 */
using System.Windows.Controls;
using System.Windows;

namespace ZaltaLix.Controls
{
    public enum SliderLimit
    {
        None,
        Upper,
        Lower
    }
}

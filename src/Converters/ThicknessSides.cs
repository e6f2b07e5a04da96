/*
 * Bit flags for the sides of a Thickness, one bit per side, so sides combine with bitwise OR.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZaltaLix.Controls.Converters
{
    internal enum ThicknessSides
    {
        Left    = ( 1 << 0 ),
        Right   = ( 1 << 1 ),
        Top     = ( 1 << 2 ),
        Bottom  = ( 1 << 3 ),

        // Others
        LRT     = ( Left | Right | Top ),
        /// <summary>
        /// Left, Right and Bottom combine as 1 | 2 | 8 = 11.
        /// </summary>
        LRB     = ( Left | Right | Bottom ),
        /// <summary>
        /// All four bits set gives 15.
        /// </summary>
        All     = ( Left | Right | Top | Bottom ),
    }
}

using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ZaltaLix.Controls.Converters
{
    /// <summary>
    /// Shows the target when at least one bound value converts to true. HiddenVisibility is
    /// Collapsed by default; set it to Hidden to keep the element's space in the layout.
    /// </summary>
    public class BooleanOrVisibilityConverter : IMultiValueConverter
    {
        public BooleanOrVisibilityConverter()
        {
            HiddenVisibility = Visibility.Collapsed;
            IsInverted = false;
        }

        public Visibility HiddenVisibility { get; set; }

        public bool IsInverted { get; set; }

        #region Implementation of IMultiValueConverter

        /// <summary>
        /// Converts source values to a value for the binding target. The data binding engine calls this method when it propagates the values from source bindings to the binding target.
        /// </summary>
        ///
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.A return value of <see cref="T:System.Windows.DependencyProperty"/>.<see cref="F:System.Windows.DependencyProperty.UnsetValue"/> indicates that the converter did not produce a value, and that the binding will use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue"/> if it is available, or else will use the default value.A return value of <see cref="T:System.Windows.Data.Binding"/>.<see cref="F:System.Windows.Data.Binding.DoNothing"/> indicates that the binding does not transfer the value or use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue"/> or the default value.
        /// </returns>
        ///
        /// <param name="values">The array of values that the source bindings in the <see cref="T:System.Windows.Data.MultiBinding"/> produces. The value <see cref="F:System.Windows.DependencyProperty.UnsetValue"/> indicates that the source binding has no value to provide for conversion.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not IConvertible, including null, are skipped, so if none are left
            // the result is false. A string must read "True" or "False", or Convert.ToBoolean
            // throws. Numbers count as true when non-zero.
            var result = values.OfType<IConvertible>().Any(System.Convert.ToBoolean);
            // Inverting after Any makes the target visible only when no value is true.
            if (IsInverted)
            {
                result = !result;
            }

            return result
                ? Visibility.Visible
                : HiddenVisibility;
        }

        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        ///
        /// <returns>
        /// An array of values that have been converted from the target value back to the source values.
        /// </returns>
        ///
        /// <param name="value">The value that the binding target produces.</param><param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotImplementedException();
        }
        #endregion
    }
}

/*
 * Converts a bound double into a height by adding an optional offset from the converter parameter.
 * It returns the largest result seen so far, so the bound height can grow but never shrinks.
 */
using System;
using System.Windows.Data;   // IValueConverter
using System.Globalization;

namespace ZaltaLix.Controls.Converters 
{
    [ValueConversion(typeof(object), typeof(int))]
    public class AdjustHeightConverter : IValueConverter
    {
        /// <summary>
        /// Running maximum, starting at 0 and kept per converter instance, so every binding that
        /// shares one instance shares this value.
        /// </summary>
        public double maxHeight;
        public AdjustHeightConverter() { }
        #region Convert
        public object Convert(
            object value,      // View model value
            Type targetType,   // View value type
            object parameter,
            CultureInfo culture)
        {
            double addValue = 0;
            // The offset may be an int, a double or a numeric string; a parameter of any other
            // type adds nothing.
            if (parameter != null)
            {
                if (parameter is int) 
                {
                    addValue = (int)parameter;
                }
                else if (parameter is double)
                {
                    addValue = (double)parameter;
                }
                else if (parameter is string)
                {
                    addValue = double.Parse((string)parameter);
                }
            }
            // Value must be a boxed double. For example, 120 with parameter "10" gives 130; a
            // later 100 gives 110, and 130 is still returned.
            double newValue = (double)value + addValue;
            if (newValue > maxHeight)
            {
                maxHeight = newValue;
            }
            return maxHeight;
        }
        #endregion Convert
        #region ConvertBack
        // Convert the view value to the view model value
        public object ConvertBack(
            object value,      // View value
            Type targetType,   // View model value type
            object parameter,
            CultureInfo culture)
        {
            // The conversion is one-way only.
            throw new NotSupportedException();
        }
        #endregion ConvertBack
    }
}

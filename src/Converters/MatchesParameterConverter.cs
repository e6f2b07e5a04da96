using System;
using System.Windows.Data;   // IValueConverter
using System.Globalization;

namespace ZaltaLix.Controls.Converters 
{
    /// <summary>
    /// Compares the bound value with ConverterParameter. Together with ConvertBack, this lets a
    /// check box or radio button select that parameter.
    /// </summary>
    [ValueConversion(typeof(object), typeof(bool))]
    public class MatchesParameterConverter : IValueConverter
    {
        #region Convert

        public object Convert(
            object value,      // View model value
            Type targetType,   // View value type
            object parameter,
            CultureInfo culture)
        {
            // The parameter, often a XAML string, is first converted to the value's type. A string
            // that does not parse throws.
            if (value is bool)
            {
                return (value as bool?)?.Equals(System.Convert.ToBoolean(parameter));
            }
            else if (value is int)
            {
                return (value as int?)?.Equals(System.Convert.ToInt32(parameter));
            }
            else if (value is uint)
            {
                return (value as uint?)?.Equals(System.Convert.ToUInt32(parameter));
            }
            else if (value is double)
            {
                return (value as double?)?.Equals(System.Convert.ToDouble(parameter));
            }
            else if (value?.GetType().IsEnum == true)
            {
                // Enums match by name, case-sensitive, so the parameter must be the name as a
                // string.
                return value != null && value.ToString().Equals(parameter);
            }
            else
            {
                // A null value never matches.
                return value != null && value.Equals(parameter);
            }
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
            // Unchecking writes nothing back, so only the checked control sets the source, and it
            // sets it to the parameter converted to the source's type, an enum by its name.
            return (value != null && value.Equals(true))
                ? (targetType.IsEnum ? Enum.Parse(targetType, parameter.ToString()) : System.Convert.ChangeType(parameter, targetType))
                : Binding.DoNothing;
        }
        #endregion ConvertBack
    }
}

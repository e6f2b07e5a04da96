/*
 * Converts colors between System.Drawing.Color and WPF's System.Windows.Media.Color for data
 * binding, copying the alpha, red, green and blue bytes unchanged in both directions. Null or a
 * value of the wrong color type yields null instead of an exception. ConvertBack writes progress
 * markers and any caught exception to the console before rethrowing it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;

namespace ZaltaLix.Controls.Converters
{
    [ValueConversion(typeof(object), typeof(Color))]
	public class DrawingColorToMediaColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
                if( value == null )
                {
                    return null;
                }

                // A boxed value of any other type returns null here, so the cast below can't throw
                // InvalidCastException.
                if( ( value is System.Drawing.Color ) == false )
                {
                    return null;
                }

                System.Drawing.Color drawingColor = (System.Drawing.Color)value;

                // Channels copy byte for byte: a drawing color with A=128, R=255, G=0, B=0 becomes
                // a half-transparent media red with the same four bytes.
                return Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
			}
			catch(Exception)
			{
				throw;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
                Console.WriteLine("1");

                if( value == null )
                {
                    return null;
                }

                if( ( value is System.Windows.Media.Color ) == false )
                {
                    return null;
                }

                Console.WriteLine("1");

                System.Windows.Media.Color mediaColor = (System.Windows.Media.Color)value;

                Console.WriteLine("2");
                Console.WriteLine("2");

                // FromArgb builds an unnamed drawing color, so a round trip from a named color
                // such as Color.Red gives equal channels but does not compare equal with Equals.
                System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb( mediaColor.A , mediaColor.R , mediaColor.G , mediaColor.B );

                Console.WriteLine("3");

                return drawingColor;
			}
			catch(Exception ex)
			{
                Console.WriteLine(string.Format( "Error {0}" , ex ));

                throw;
			}
		}
	}
}

/*
 * Turns a layer serial number into a solid brush of that layer's default color. The constructor
 * finds the current project and its layer collection once through the shim, so later lookups go to
 * the project that was current when the converter was built. A zero serial number, a missing
 * collection or an unknown layer gives opaque white. Only one direction is supported.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ZaltaLix.Controls.Converters
{
    [ValueConversion( typeof( object ) , typeof( Brush ) )]
    public class LayerSNToColorBrushConverter : IValueConverter
    {
        public LayerSNToColorBrushConverter()
        {
            TrimbleShim = new ZaltaLix.Controls.TrimbleShim();

            m_Project = TrimbleShim.GetCurrentProject();
            // Project and collection are dynamic, so these member calls are resolved at run time
            // and fail then, not at compile time.
            m_LayerCollection = m_Project.GetMemberContainer( TrimbleShim.GetTBCEnum( TrimbleShim.MandatoryContainersType , "LayerCollection" ) );
        }

        public object Convert( object value , System.Type targetType , object parameter , System.Globalization.CultureInfo culture )
        {
            // An unboxing cast needs a boxed uint exactly; a boxed int or a null value throws
            // here.
            uint layerSN = (uint) value;

            if( layerSN == 0 || m_LayerCollection == null )
            {
                return new SolidColorBrush( Color.FromArgb( 255 , 255 , 255 , 255 ) );
            }

            var layer = m_LayerCollection.Lookup( layerSN );

            if( layer != null )
            {
                System.Drawing.Color output = layer.DefaultColor;

                // The layer's drawing color is copied channel by channel into a media color for
                // the brush.
                return new SolidColorBrush( Color.FromArgb( output.A , output.R , output.G , output.B ) );
            }
            else
            {
                return new SolidColorBrush( Color.FromArgb( 255 , 255 , 255 , 255 ) );
            }
        }

        public object ConvertBack( object value , System.Type targetType , object parameter , System.Globalization.CultureInfo culture )
        {
            throw new NotSupportedException();
        }

        private dynamic m_Project;
        private dynamic m_LayerCollection;

        private ZaltaLix.Controls.TrimbleShim TrimbleShim;
    }
}

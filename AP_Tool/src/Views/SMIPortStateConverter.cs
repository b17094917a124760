/*
 * Maps a port state byte to its state name. Values 0x00 to 0x06, 0xFD and 0xFE have their own
 * names. 0xFF and every other byte give NOT_AVAILABLE, as does null or a value that cannot be
 * unboxed as a byte. Conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AP_Tool.Views
{
    [ValueConversion(typeof(byte), typeof(string))]
    public sealed class SMIPortStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Unboxing needs exactly a boxed byte. A boxed int such as 4 throws, is caught,
                // and yields NOT_AVAILABLE instead of OPERATE.
                switch ((Byte)value)
                {
                    case 0x00:
                        return "NO_DEVICE";
                    case 0x01:
                        return "DEACTIVATED";
                    case 0x02:
                        return "VALIDATION_ERROR";
                    case 0x03:
                        return "PREOPERATE";
                    case 0x04:
                        return "OPERATE";
                    case 0x05:
                        return "SIO_IN";
                    case 0x06:
                        return "SIO_OUT";
                    case 0xFD:
                        return "PORT_ERROR";
                    case 0xFE:
                        return "POWER_OFF";
                    // Sharing the default branch means 0x07 to 0xFC also report NOT_AVAILABLE.
                    case 0xFF:
                    default:
                        return "NOT_AVAILABLE";
                }
            }
            catch
            {
            }
            return "NOT_AVAILABLE";
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            throw new NotSupportedException("Unable to convert an PQI to a string path.");
        }
    }
}

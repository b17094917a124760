/*
 * Converts in both directions between a UInt32 binding value and an IPAddress, and falls back to
 * zero when a conversion fails.
 */
using System;
using System.Windows.Data;
using System.Net;

namespace AP_Tool
{

    [ValueConversion(typeof(UInt32), typeof(IPAddress))]
    public class UINT32ToIpConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The first octet comes from the low-order byte. For example, 16777343
                // (0x0100007F) becomes 127.0.0.1.
                return new IPAddress(System.Convert.ToUInt32(value));
            }
            catch { }
            return new IPAddress(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                return BitConverter.ToUInt32(((IPAddress)value).GetAddressBytes(), 0);
            }
            catch { }
            return 0;
        }
    }
}

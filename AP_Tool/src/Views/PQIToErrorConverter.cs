/*
 * Turns a port qualifier byte into status text. If bit 0x40 is set, it returns "Error active!". If
 * the bit is clear, or the value is null or not a boxed byte, it returns "-". Conversion runs one
 * way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AP_Tool.Views
{
    [ValueConversion(typeof(byte), typeof(string))]
    public sealed class PQIToErrorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Example: 0x41 has bit 0x40 set and reports an error; 0x3F does not.
                if ((((Byte)value)& 0x40) > 0)
                {
                    return "Error active!";
                }
            }
            catch
            {
            }
            return "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Unable to convert an PQI to a string path.");
        }
    }
}

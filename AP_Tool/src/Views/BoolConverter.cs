/*
 * WPF binding converters for one view. IOLARToBooleanConverter maps an IOLAccessRights value to a
 * read or write check. UINTStrToIPConverter converts in both directions between a decimal string
 * holding a uint and an IPAddress. VisibilityConverter and InverseVisibilityConverter turn two or
 * three bound flags into a Visibility. Every converter except UINTStrToIPConverter is one-way, and
 * its ConvertBack throws NotImplementedException.
 */
using System;
using System.Globalization;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.ViewModels;
using Json_Handling.APDD_Basic;

namespace AP_Tool.Views
{
    public class IOLARToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // num stays 0 when no convertible parameter is given, and 0 selects the write check
            // below.
            byte num = 0;
            if (parameter is IConvertible convertible)
            {
                num = convertible.ToByte(culture);
            }
            try
            {
                if (!(value is IOLAccessRights))
                {
                    // Null, or any value that is not an IOLAccessRights, counts as no right.
                    return false;
                }

                // Parameter 1 checks for the read right: both ro and rw count.
                if (num == 1)
                {
                    if (value is IOLAccessRights iol)
                    {
                        switch (iol)
                        {
                            case IOLAccessRights.ro:
                            case IOLAccessRights.rw:
                                return true;
                        }
                    }

                    return false;
                }

                // Every other parameter checks for the write right: both wo and rw count.
                if (value is IOLAccessRights iol2 && (iol2 == IOLAccessRights.wo || iol2 == IOLAccessRights.rw))
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Round trip on a little-endian machine: "16777343" is 0x0100007F, and IPAddress(long) makes
    /// its low byte the first octet, giving 127.0.0.1. ConvertBack reads the bytes [127,0,0,1] back
    /// as 0x0100007F, which is "16777343".
    /// </summary>
    public class UINTStrToIPConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is string strInput)
                {
                    // A non-numeric or negative string, or one above uint.MaxValue, fails TryParse
                    // and shows as 0.0.0.0.
                    if (uint.TryParse(strInput, out var result))
                    {
                        return new IPAddress(result);
                    }
                    return new IPAddress(0L);
                }
            }
            catch (Exception) { }
            // Reached for null and for any value that is not a string.
            return new IPAddress(0L);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IPAddress input)
            {
                // GetAddressBytes returns the octets in address order, and BitConverter rebuilds
                // the uint in machine byte order, which mirrors Convert on little-endian hardware.
                return BitConverter.ToUInt32(input.GetAddressBytes()).ToString();
            }
            // Anything that is not an IPAddress writes back "0".
            return "0";
        }
    }

    /// <summary>
    /// Shows the element only when exactly two or three values are given and each of them equals a
    /// boxed false. A non-bool value, such as an unset binding, never equals false and so gives
    /// Hidden.
    /// </summary>
    public class VisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                return Visibility.Hidden;
            }

            var valueCount = values.Length;
            try
            {
                if (valueCount == 2)
                {
                    if (values[0].Equals(false) && values[1].Equals(false))
                    {
                        return Visibility.Visible;
                    }
                }
                else if (valueCount == 3)
                {
                    if (values[0].Equals(false) && values[1].Equals(false) && values[2].Equals(false))
                    {
                        return Visibility.Visible;
                    }
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                // A null element makes Equals throw, and this case returns Visible.
                return Visibility.Visible;
            }
            return Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Reverses VisibilityConverter only for two or three values: all false gives Hidden, and any
    /// other combination gives Visible. A null array, any other count and any exception all give
    /// Hidden, so those cases are not reversed.
    /// </summary>
    public class InverseVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values == null)
                {
                    return Visibility.Hidden;
                }

                var valueCount = values.Length;
                try
                {
                    if (valueCount == 2)
                    {
                        if (values[0].Equals(false) && values[1].Equals(false))
                        {
                            return Visibility.Hidden;
                        }
                        return Visibility.Visible;
                    }

                    if (valueCount == 3)
                    {
                        if (values[0].Equals(false) && values[1].Equals(false) && values[2].Equals(false))
                        {
                            return Visibility.Hidden;
                        }
                        return Visibility.Visible;
                    }

                    return Visibility.Hidden;
                }
                catch (Exception ex)
                {
                    return Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                return Visibility.Hidden;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

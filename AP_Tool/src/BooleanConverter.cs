/*
 * Picks one of two values of T, fixed at construction, for a WPF binding, depending on whether the
 * bound value is true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AP_Tool
{
    /// <summary>
    /// Converts a bool to one of two values of T.
    /// </summary>
    public class BooleanConverter<T> : IValueConverter
    {
        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public T True { get; }
        public T False { get; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a boxed true, including null or a non-bool value, yields False.
            return value is bool b && b ? True : False;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

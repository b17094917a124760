/*
 * One-way WPF value converters for views. One turns a byte cycle-time code into display text
 * through IOLCycleTimes, returning "NOT_AVAILABLE" when that fails. The other maps a boolean
 * online state to a link or unlink icon, choosing the unlink icon for false, null or anything that
 * is not a bool. Both throw NotSupportedException when converting back.
 */
using System;
using Zallevia.Theme.Icons;
using System.Windows.Data;
using System.Globalization;
using System.ComponentModel.DataAnnotations;
using AP_Tool.IOLink;
using System.Windows.Controls;
using System.Windows;

namespace AP_Tool.Views
{
    /// <summary>
    /// Convert cycle time value to readable string
    /// </summary>
    [ValueConversion(typeof(byte), typeof(string))]
    public sealed class SMIMasterCycleTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The unboxing cast needs a boxed byte; null, an int or any other type throws and
                // falls to the handler, as does any exception from the cycle-time conversion.
                return IOLCycleTimes.ConvertByteToCycleTime((byte)value);
            }
            catch
            {
                return "NOT_AVAILABLE";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings using this converter must be one-way, since any write back throws.
            throw new NotSupportedException("Unable to convert an PQI to a string path.");
        }
    }

    /// <summary>
    /// Convert PCHS state to Online icon
    /// </summary>
    [ValueConversion(typeof(object), typeof(string))]
    public sealed class Bool2OnlineIcon : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Only a boxed true reaches the link icon; null returns here and false takes the
                // else branch.
                if (value == null)
                    return ControlIcons.GetIcon("unlink5");
                // A value that is not a bool makes the cast throw, and the handler below returns
                // the unlink icon.
                if ((bool)value)
                    return ControlIcons.GetIcon("link5");
                else
                    return ControlIcons.GetIcon("unlink5");

            }
            catch
            {
                return ControlIcons.GetIcon("unlink5");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // As with the cycle-time converter, this converter only supports one-way bindings.
            throw new NotSupportedException();
        }
    }
}

/*
 * Hides an element while grouping is on (values[0], a bool) and the number in values[1] is below
 * 250, and shows it otherwise. A parameter that parses as "True" swaps both results. Wrong counts,
 * wrong types and exceptions fall back to the non-grouped result.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AP_Tool.Views
{
    public class GroupingVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var invert = false;
            try
            {
                if (parameter != null)
                {
                    // A parameter that fails to parse leaves invert false.
                    bool.TryParse(parameter.ToString(), out invert);
                }
                if (values != null && values.Length == 2)
                {
                    if (values[1] is IConvertible convertible)
                    {
                        // A non-bool here throws, and the catch then leads to the default result
                        // below.
                        var groupState = (bool)values[0];

                        if (groupState) // groupState == true
                        {
                            // All three cases return the same value, so grouping on with 130 gives
                            // Hidden, and grouping on with 300 falls through to Visible (without
                            // invert).
                            switch (convertible.ToInt32(culture))
                            {
                                case <= 120: return invert ? Visibility.Visible : Visibility.Hidden;
                                case <= 150: return invert ? Visibility.Visible : Visibility.Hidden;
                                case < 250: return invert ? Visibility.Visible : Visibility.Hidden;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return invert ? Visibility.Hidden : Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Two tab colour converters. BackgroundColorConverter looks up a TabItem's header text in the
 * configured TabColors pairs and paints the tab with the first matching colour, or with
 * "#FFEDEFF2" when there is no match. BackgroundTabColorConverter takes a Grid whose templated
 * parent is a TabItem and returns that tab's background. It replaces the default "#FFEDEFF2" with
 * white and falls back to "#FFEDEFF2" for anything else.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using Microsoft.Win32;

namespace AP_Tool.Views
{
    [ValueConversion(typeof(string), typeof(System.Drawing.Color))]
    public class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var tabItem = value as TabItem;
                if (tabItem != null)
                {
                    // Headers are compared by their ToString text, so a non-string header matches
                    // its string form. If several pairs share the header, the first one wins.
                    var tuples = GenericHelpers.ColorSettings_I.TabColors.Where(e => e.Item1 == tabItem.Header?.ToString());
                    var tuple = tuples.FirstOrDefault();
                    if (tuple != null)
                    {
                        return new SolidColorBrush(tuple.Item2);
                    }
                }
            }
            catch { }
            // Used for null, non-TabItem values, unmatched headers and any exception.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFEDEFF2"));
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    [ValueConversion(typeof(string), typeof(System.Drawing.Color))]
    public class BackgroundTabColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var el = value as Grid;
            try
            {
                if (el != null)
                {
                    var tabItem = el.TemplatedParent as TabItem;
                    if (tabItem != null)
                    {
                        // SolidColorBrush.ToString yields the "#AARRGGBB" form, so this matches
                        // the default brush produced by BackgroundColorConverter. A null
                        // Background throws and is caught, giving the default below.
                        if (tabItem.Background.ToString() == "#FFEDEFF2")
                        {
                            return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                        }
                        else
                        {
                            return tabItem.Background;
                        }
                    }
                }
            }
            catch { }
            // Returned when the value is not a Grid, its templated parent is not a TabItem, or an
            // exception occurs.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFEDEFF2"));
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

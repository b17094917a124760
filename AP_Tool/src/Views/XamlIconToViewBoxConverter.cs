/*
 * Ignores the bound value and builds a Viewbox from the XAML resource named by the converter
 * parameter, which must be an absolute URI. Each call parses the resource again, so every binding
 * gets its own Viewbox instance.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;


namespace AP_Tool.Views
{
    public class XamlIconToViewBoxConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                                CultureInfo culture)
        {
            var xaml = Application.GetResourceStream(new Uri((string)parameter, UriKind.Absolute)).Stream;
            Viewbox icon = XamlReader.Load(xaml) as Viewbox;
            // NaN means automatic size, so the icon takes its size from the surrounding layout
            // instead of the values stored in the resource.
            icon.Height = double.NaN;
            icon.Width = double.NaN;
            return icon;
        }

        public object ConvertBack(object value, Type targetType,
                                    object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

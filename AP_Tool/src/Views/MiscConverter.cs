/*
 * Value converters for XAML bindings: a width scaled down from a size, an image loaded from a path
 * or pack URI, a label chosen by a flag, and a UInt16 shown divided by 1000. Most of them turn a
 * bad input into a fixed fallback instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using AP_Tool.ObjectModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ICSharpCode.AvalonEdit;
using AP_Tool.ViewModels;
using Zallevia.CustomControls;
using Microsoft.Xaml.Behaviors;
using AP_Tool.Views;



namespace AP_Tool.Views  
{
    [ValueConversion(typeof(double), typeof(double))]
    public class ImageIOLWidthConverter : IValueConverter
    {
        // Convert from double to double
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The unboxing cast accepts only a boxed double, e.g. 70.0 gives 40. Any other
                // input, such as a boxed int or null, throws and falls through to 50.
                double size = (double)value;
                return (size / 1.75);
            }
            catch { }

            return 50;
        }

        // not used
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(string), typeof(ImageSource))]
    public class StringToImageSourceConverter : IValueConverter
    {
        // Convert from string to loaded Image (ImageSource)
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string stValue = value as string;
            // A "-" value means no image, and so does null or a value that is not a string.
            if (stValue == null || (string)value == "-") return null;
            try
            {
                ImageSource s = null;
                if (stValue.Contains("pack://"))
                {
                    // Pack URIs, which point to resources inside the application, are loaded
                    // through a BitmapImage.
                    Image img = new Image
                    {
                        Source = new BitmapImage(new Uri((string)value))
                    };
                    s = img.Source;
                }
                else
                {
                    // Other URIs are loaded fully when the frame is created (OnLoad), and the
                    // image cache is bypassed, so a changed file at the same path is read again.
                    s = BitmapFrame.Create(new Uri((string)value), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                }
                return s;
            }
            catch { }

            return null;
        }

        // not used
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(string))]
    public class CRCNameConverter : IValueConverter
    {
        // Convert from bool to string
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Convert.ToBoolean also accepts strings such as "True" and numbers, where
                // non-zero means true. Values it cannot convert throw and fall back to the plain
                // label.
                bool errorDecode = System.Convert.ToBoolean(value);
                if (errorDecode) return "CRC/Decode/Protocol errors:";
                else return "CRC errors:";
            }
            catch { }
            return "CRC errors:";
        }

        // not used
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(bool))]
    public class DivideBy1000ToFloat : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed UInt16, e.g. 2500 gives 2.5f.
            return System.Convert.ToSingle(((UInt16)value)) / 1000.0f;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack ignores its input and always returns true.
            return true;
        }
    }
}

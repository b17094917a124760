/*
 * Maps an IO-Link port status to a background brush for binding. A DEACTIVATED port gets an opaque
 * grey brush. Every other value gets a transparent brush, including null or a value that is not an
 * IOLPortStatus. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using AP_Tool.ObjectModels;
using AP_Tool.ViewModels;
using ICSharpCode.AvalonEdit.Document;


namespace AP_Tool.Views
{
    [ValueConversion(typeof(IOLPortStatus), typeof(SolidColorBrush))]
    public sealed class IOLStatusBackgroundConverter : IValueConverter
    {
        private Color cTextDisabled = Color.FromArgb(255, 160, 160, 160);
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SolidColorBrush solidColorBrush = new SolidColorBrush(Colors.Transparent);
            try
            {
                // Unboxing null or a value of another type throws; the empty catch swallows it and
                // the transparent brush is returned.
                if ((IOLPortStatus)value == IOLPortStatus.DEACTIVATED)
                {
                    solidColorBrush = new SolidColorBrush(cTextDisabled);
                }
            }
            catch { }
            return solidColorBrush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

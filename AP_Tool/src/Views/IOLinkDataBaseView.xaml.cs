/*
 * Builds the IO Link device grid view and supplies a converter that turns a vendor ID and an image
 * file name into a bitmap loaded from the user's application data folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace AP_Tool.Views
{
    /// <summary>
    /// this view shows some IO Link Devices in a grid
    /// </summary>
    public partial class IOLinkDataBaseView
    {
        public IOLinkDataBaseView() 
        {
            InitializeComponent();
        }
    }

    public class StringToIOLImageSourceConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both bound values must be strings; a null, short or non-string array yields null, so
            // the image stays empty.
            if (value == null || value.Length < 2 || value[0] is not string iolDeviceVendorID || value[1] is not string iolDeviceSelectedImageFileName) return null;
            try
            {
                // Example: vendor "42" and "dev.png" resolve to
                // ApplicationData\AP_Tool\IODDs\42\dev.png; OnLoad reads the whole file at
                // creation.
                return BitmapFrame.Create(new Uri(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AP_Tool\\IODDs\\" + iolDeviceVendorID + "\\" + iolDeviceSelectedImageFileName)), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
            }
            catch
            {
                // A missing or unreadable file ends here, giving no image instead of a binding
                // error.
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

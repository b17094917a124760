/*
 * Maps a number and a parameter (0 or 1) to an ARGB colour string. Value 254 gives "#FFA0A0A0" for
 * both parameters. Any other value gives "#FFEDEFF2" for 0 and "#FF333333" for 1. An unknown
 * parameter, or a failed conversion, gives "#FFFFFFFF".
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.ViewModels;
using Json_Handling.APDD_Basic;

namespace AP_Tool.Views
{
    public class IntToOmronVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The -1 defaults send a non-convertible value to the default branch, and a
            // non-convertible parameter to the white fallback.
            var intValue = -1;
            var intParameter = -1;
            try
            {
                if (value is IConvertible)
                {
                    // A non-numeric string throws here, and the empty catch leads to the white
                    // fallback.
                    intValue = (value as IConvertible).ToInt32(culture);
                }
                if (parameter is IConvertible)
                {
                    intParameter = (parameter as IConvertible).ToInt32(culture);
                }

                switch (intValue)
                {
                    case 254:
                        switch (intParameter)
                        {
                            case 0: return "#FFA0A0A0";
                            case 1: return "#FFA0A0A0";
                        }
                        // A parameter other than 0 or 1 breaks out and returns white.
                        break;
                    default:
                        switch (intParameter)
                        {
                            case 0: return "#FFEDEFF2";
                            case 1: return "#FF333333";
                        }
                        break;
                }

            }
            catch (Exception e)
            {
            }

            return "#FFFFFFFF";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

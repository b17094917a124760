/*
 * Formats an APModule's process-data placement for the column chosen by a numeric parameter.
 * Parameters 1 and 2 give input or output register numbers, or ranges, derived from the module's
 * offsets. Parameters 3 and 4 give the raw offsets, and 10 and 11 the process-data lengths in
 * bytes. The result is "-" when that direction has no data, the value is not an APModule, the
 * parameter is unknown, or an exception occurs.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using AP_Tool.ObjectModels;

namespace AP_Tool.Views
{
    public class PDOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var intParameter = 0;
            try
            {
                if (value is APModule)
                {
                    var module = value as APModule;
                    if (parameter is IConvertible)
                    {
                        // A non-numeric parameter throws here and is caught as "-".
                        intParameter = (parameter as IConvertible).ToInt32(culture);
                        switch (intParameter)
                        {
                            case 1: // Input Byte Values
                                if (module.ProcessDataIn != null && module.ProcessDataIn.Length != 0)
                                {
                                    // More than two bytes need more than one 16-bit register.
                                    // InOffsetWord 6 with 5 bytes gives 3..3+ceil(2.5)-1, so
                                    // "3..5".
                                    if (module.ProcessDataIn.Length > 2)
                                    {
                                        return $"{module.InOffsetWord / 2}..{module.InOffsetWord / 2 + Math.Ceiling(module.ProcessDataIn.Length / 2.0) - 1}";
                                    }
                                    else
                                    {
                                        // One or two bytes fit in the single register at half the
                                        // offset.
                                        return $"{module.InOffsetWord / 2}";
                                    }
                                }
                                return "-";
                            case 2: // Output Byte Values
                                if (module.ProcessDataOut != null && module.ProcessDataOut.Length != 0)
                                {
                                    if (module.ProcessDataOut.Length > 2)
                                    {
                                        // Same range rule for outputs: OutOffsetWord 4 with 4
                                        // bytes gives "2..3".
                                        return $"{module.OutOffsetWord / 2}..{module.OutOffsetWord / 2 + Math.Ceiling(module.ProcessDataOut.Length / 2.0) - 1}";
                                    }
                                    else
                                    {
                                        return $"{module.OutOffsetWord / 2}";
                                    }
                                }
                                return "-";
                            case 3: // Input Offset
                                if (module.ProcessDataIn != null && module.ProcessDataIn.Length != 0)
                                {
                                    // Raw offset, not halved, unlike the register columns 1 and 2.
                                    return $"{module.InOffsetWord}";
                                }
                                return "-";
                            case 4: // Output Offset
                                if (module.ProcessDataOut != null && module.ProcessDataOut.Length != 0)
                                {
                                    return $"{module.OutOffsetWord}";
                                }
                                return "-";
                            case 10: // Input Length
                                if (module.ProcessDataIn != null && module.ProcessDataIn.Length != 0)
                                {
                                    // Length is the array's byte count, shown only when it is
                                    // non-zero.
                                    return $"{module.ProcessDataIn.Length}";
                                }
                                return "-";
                            case 11: // Output Length
                                if (module.ProcessDataOut != null && module.ProcessDataOut.Length != 0)
                                {
                                    return $"{module.ProcessDataOut.Length}";
                                }
                                return "-";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return "-";
            }
            return "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

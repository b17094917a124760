/*
 * Formats process-data mapping cells as text. PDMappingChannel shows a bit offset, or a channel
 * width, for the column named by the parameter. It shows "-" when the data's direction does not
 * include that column. PDMappingRegister combines a byte offset (values[0]) with a Channel
 * (values[1]) to give the 16-bit register number, or the range of registers, that the channel
 * occupies. "-" is the result for every unmatched case and every exception.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using AP_Tool.ObjectModels;
using AP_Tool.ViewModels;
using Json_Handling.APDD_Basic;

namespace AP_Tool.Views
{
    public class PDMappingChannel : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With no convertible parameter, param stays empty and every branch returns "-".
            var param = "";
            if (parameter is IConvertible)
            {
                param = (parameter as IConvertible).ToString(culture);
            }
            try
            {
                if (value is IOData)
                {
                    var ioData = value as IOData;
                    switch (param)
                    {
                        case "input_bit_offset":
                            if (ioData.Direction == ChannelsDirection.In ||
                                ioData.Direction == ChannelsDirection.Inout)
                            {
                                // IOData offsets are shown unchanged, unlike Channel offsets
                                // below, which are reduced to a position within a register.
                                return $"{ioData.BitOffset}";
                            }
                            return "-";

                        case "output_bit_offset":
                            if (ioData.Direction == ChannelsDirection.Out ||
                                ioData.Direction == ChannelsDirection.Inout)
                            {
                                return $"{ioData.BitOffset}";
                            }
                            return "-";
                        default:
                            return "-";
                    }
                }
                else if (value is Channel)
                {
                    var channel = value as Channel;
                    // A null parameter makes this line throw, and the catch returns "-".
                    param = (parameter as IConvertible).ToString(culture);
                    switch (param)
                    {
                        case "input_bit_offset":
                            if (channel.Direction == ChannelsDirection.In ||
                                channel.Direction == ChannelsDirection.Inout)
                            {
                                // Position inside the 16-bit register: BitOffset 20 shows as "4".
                                return $"{channel.BitOffset % 16}";
                            }
                            return "-";

                        case "output_bit_offset":
                            if (channel.Direction == ChannelsDirection.Out ||
                                channel.Direction == ChannelsDirection.Inout)
                            {
                                return $"{channel.BitOffset % 16}";
                            }
                            return "-";

                        // Width columns exist only for Channel; IOData with these parameters
                        // reaches the default "-".
                        case "input_width":
                            if (channel.Direction == ChannelsDirection.In ||
                                channel.Direction == ChannelsDirection.Inout)
                            {
                                return $"{channel.ChannelWidth}";
                            }
                            return "-";

                        case "output_width":
                            if (channel.Direction == ChannelsDirection.Out ||
                                channel.Direction == ChannelsDirection.Inout)
                            {
                                return $"{channel.ChannelWidth}";
                            }
                            return "-";
                        default:
                            return "-";
                    }
                }
            }
            catch
            {

            }
            return "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class PDMappingRegister : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            var param = "";
            // values[0] is a byte offset; halving it with uint division gives the first register,
            // so byte offset 5 becomes register 2.
            uint registerOffset = 0;
            int channelOverall = 0;
            if (parameter is IConvertible)
            {
                param = (parameter as IConvertible).ToString(culture);
            }
            try
            {
                var valueVar = value[0] as IConvertible;
                // A non-Channel second value, or a non-convertible first value, skips to "-". An
                // array with fewer than two elements throws, and the catch also gives "-".
                if (value[1] is Channel && valueVar != null)
                {
                    var ch = value[1] as Channel;
                    registerOffset = valueVar.ToUInt32(culture);
                    //ch.ChannelWidth sind immer Bits
                    switch (ch.ChannelWidth)
                    {
                        case 1:
                            // Total bits = width × number of elements in the collection for that
                            // width: for example, 8-bit with 4 Bytes gives 32. Widths not listed
                            // leave 0, which always takes the single-register branch.
                            channelOverall = ch.ChannelWidth * ch.Bools.Count();
                            break;

                        case 4 or 8:
                            channelOverall = ch.ChannelWidth * ch.Bytes.Count();
                            break;

                        case 16:
                            channelOverall = ch.ChannelWidth * ch.Words.Count();
                            break;
                    }
                    // Parameters other than the two register columns fall through to "-".
                    switch (param)
                    {
                        case "input_register":
                            if (ch.Direction == ChannelsDirection.Out)
                            {
                                return "-";
                            }
                            // Spans more registers when the channel's bits exceed what is left of
                            // its starting register after BitOffset % 16.
                            if (channelOverall > 16 - ch.BitOffset % 16)
                            {
                                // Example: offset 4, BitOffset 20, 32 bits: the start is 2+1=3,
                                // the first register holds 12 bits, the other 20 need 2 more
                                // registers, so "3..5".
                                return $"{registerOffset / 2 + Math.Floor(ch.BitOffset / 16.0)}..{registerOffset / 2 + Math.Floor(ch.BitOffset / 16.0) + Math.Ceiling((channelOverall + (ch.BitOffset % 16)) / 16.0) - 1}";
                            }
                            // Single register: offset 4, BitOffset 3 gives 2 + 0 = "2". The sum is
                            // a double, and a whole double formats without decimals.
                            return $"{registerOffset / 2 + Math.Floor(ch.BitOffset / 16.0)}";

                        case "output_register":
                            // Inout channels appear in both register columns; only pure In is
                            // hidden here.
                            if (ch.Direction == ChannelsDirection.In)
                            {
                                return "-";
                            }
                            if (channelOverall > 16 - ch.BitOffset % 16)
                            {
                                // Same range formula as the input case: offset 0, BitOffset 8, 16
                                // bits gives 0 + 0 to 0 + ceil(24/16) - 1, so "0..1".
                                return $"{registerOffset / 2 + Math.Floor(ch.BitOffset / 16.0)}..{registerOffset / 2 + Math.Floor(ch.BitOffset / 16.0) + Math.Ceiling((channelOverall + (ch.BitOffset % 16)) / 16.0) - 1}";
                            }
                            return $"{registerOffset / 2 + Math.Floor(ch.BitOffset / 16.0)}";
                    }
                }
            }
            catch
            {

            }
            return "-";
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Splits a byte array into 4-byte records of identifier and length, in host byte order, and gives
 * each the sum of the lengths before it as its offset; e.g. lengths 4 then 6 give offsets 0 and 4.
 * A trailing partial record is ignored.
 */
using System;
using System.Collections.Generic;

namespace AP_Tool.ObjectModels.APTL
{
    /// <summary>
    /// Class to parse Option items. 
    /// </summary>
    public static class OptionParser
    {
        public static void Parse(byte[] data, ushort length, out List<OptionItem> elements)
        {
            elements = new List<OptionItem>();
            ushort offset = 0;
            for (int i = 0; i < data.Length; i += 4)
            {
                if (i + 4 <= data.Length)
                {
                    elements.Add(new OptionItem(BitConverter.ToUInt16(data, i), BitConverter.ToUInt16(data, i + 2), offset));
                    offset += BitConverter.ToUInt16(data, i + 2);
                }

            }
        }
    }
}

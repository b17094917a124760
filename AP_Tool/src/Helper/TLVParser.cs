using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Provides methods for parsing and converting Type-Length-Value (TLV) data.
/// </summary>
namespace AP_Tool.Helper
{
    /// <summary>
    /// One tag-length-value record; on the wire the tag takes 4 bytes and the length 2 bytes.
    /// </summary>
    public class TLV
    {
        public string Tag { get; set; }
        public UInt32 Length { get; set; }
        public byte[]  Value { get; set; }

        public TLV(string _tag, UInt16 _length, byte[] _value)
        {
            Tag = _tag;
            // The constructor takes a 16 bit length, so a 4 byte length field is narrowed when
            // parsed.
            Length = _length;

            Value = new byte[_value != null ? _value.Length : 0];
            if (_value != null && _value.Length > 0)
            {
                Array.Copy(_value, Value, _value.Length);
            }
        }

        /// <summary>
        /// Converts the TLV entries to an byte array.
        /// </summary>
        public byte[] ConvertToArray()
        {
            // Tag must encode to at least 4 UTF-8 bytes and Value must fit in Length, else
            // Array.Copy throws.
            byte[] converted = new byte[6 + Length];

            // tag with tag Length 4
            Array.Copy(Encoding.UTF8.GetBytes(Tag), converted, 4);
            // len with len Length 2
            Array.Copy(BitConverter.GetBytes(Length), 0, converted, 4, 2);
            // copy the search value
            Array.Copy(Value, 0, converted, 6, Value.Length);

            return converted;
        }
    }
    /// <summary>
    /// Handles parsing of TLV element with defined length of TLV Tags and the TLV length
    /// </summary>
    public static class TLVParser
    {
        /// <summary>
        /// Parsing the ap_table_state array into a list of TLV elements
        /// </summary>
        public static void ParseTLVArray(ref byte[] data, in UInt32 offset, in UInt32 data_length, in UInt16 tlv_byte_length, in UInt16 tlv_tag_length, in List<string> TagValues, out List<TLV> elements)
        {
            elements = new List<TLV>();

            string actual_tag;
            UInt32 pos = offset;
            UInt32 vLen = 0;

            // iterate through the data
            actual_tag = "";
            // Scans byte by byte for known tags; bytes that do not start a listed tag are skipped
            // one at a time.
            while ((pos + tlv_tag_length + tlv_byte_length) <= (data.Length))
            {
                // Stops once data_length bytes after offset are consumed, even if the array is
                // longer.
                if (pos >= data_length + offset)
                    break; // max data reached

                actual_tag = Encoding.UTF8.GetString(data, (Int32)pos, tlv_tag_length);

                // check if the actual tag contains any tag element from the list
                
                var query = from e in TagValues.AsEnumerable() where e.Equals(actual_tag) select e;
                if (query != null && query.Count() > 0)
                {
                    vLen = GetTLVLength(ref data, (Int32)pos + tlv_tag_length, tlv_byte_length);

                    // A length running past the array end is treated as a false match and scanning
                    // resumes one byte later.
                    if ((pos + tlv_tag_length + tlv_byte_length + vLen) <= data.Length)
                    {
                        elements.Add(new TLV(actual_tag, (UInt16)vLen, new ArraySegment<byte>(data, (int)pos + tlv_tag_length + tlv_byte_length, (int)vLen).ToArray()));

                        // increase the position
                        pos += (UInt32)tlv_tag_length + tlv_byte_length + vLen;
                    }
                    else
                    {
                        pos++;
                    }
                }
                else
                {
                    pos++;
                }
            }
        }

        /// <summary>
        /// Gets the length of the given TLV element
        /// </summary>
        /// <param name="data">the TLV array</param>
        /// <param name="offset">position of the TLV element</param>
        /// <param name="tlv_byte_length">length of the TLV field</param>
        /// <returns>the length of TLV</returns>
        private static UInt32 GetTLVLength(ref byte[] data, Int32 offset, UInt16 tlv_byte_length)
        {
            UInt32 length = 0;

            // Only 2 or 4 byte length fields are read; any other size gives length 0.
            switch (tlv_byte_length)
            {
                case 2:
                    length = BitConverter.ToUInt16(data, offset);
                    break;
                case 4:
                    length = BitConverter.ToUInt32(data, offset);
                    break;
            }

            return length;
        }
    }
}

/*
 * Holds one option entry: its 16-bit identifier, its data length, and the offset where its data
 * starts, which OptionParser sums from the earlier lengths.
 */
namespace AP_Tool.ObjectModels.APTL
{
    /// <summary>
    /// To save Option items TLV.
    /// </summary>
    public struct OptionItem
    {
        public ushort Identifier { get; set; }
        public ushort Length { get; set; }
        public ushort Offset { get; set; }

        public OptionItem(ushort _id,  ushort _length, ushort _offset) 
        {
            Identifier = _id;
            Length = _length;
            Offset = _offset;
        }
    }
}

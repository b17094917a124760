namespace libFFWP
{
    /// <summary>
    /// A type-length-value entry of the container or an image header; strType is four ASCII
    /// characters (ILVS holds text).
    /// </summary>
    public class cTLV_Value
    {
        public string strType { get; set; }

        public uint iLen { get; set; }

        public byte[] pData { get; set; }
    }
}

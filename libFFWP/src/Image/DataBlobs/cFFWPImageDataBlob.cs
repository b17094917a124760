namespace libFFWP.Image.DataBlobs
{
    /// <summary>
    /// A named data block of an image; iLenOfDataBlob is the whole block with its header,
    /// iLenOfData the data alone.
    /// </summary>
    public class cFFWPImageDataBlob
    {
        public string strPreamble { get; set; } = "";

        public uint iLenOfDataBlob { get; set; }

        public string strName { get; set; } = "";

        public uint iLenOfData { get; set; }
    }
}

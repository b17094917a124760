/*
 * Holds one parsed image of a firmware package. cFFWPContainer.ReadImage fills a cFFWPImageMeta in
 * file order and wraps it in a cFFWPImage, which the container adds to pImages.
 */
using System.Collections.Generic;
using libFFWP.Image.Compatibility;
using libFFWP.Image.DataBlobs;

namespace libFFWP.Image
{
    public class cFFWPImage
    {
        public cFFWPImageMeta pImageMeta { get; set; } = new cFFWPImageMeta();
    }

    /// <summary>
    /// An image's header; iImageOffset is where the image starts in the package file.
    /// </summary>
    public class cFFWPImageMeta
    {
        public uint iImageOffset { get; set; }

        public string strPreamble { get; set; } = "";

        /// <summary>
        /// Offset from the image start where the compatibility list begins; any bytes between the
        /// history text and it are skipped.
        /// </summary>
        public uint iCommonHeaderLength { get; set; }

        /// <summary>
        /// TLV values are read from the end of the compatibility list up to this offset from the
        /// image start.
        /// </summary>
        public uint iImageHeaderTotalLength { get; set; }

        /// <summary>
        /// The container adds this to the image's offset to find the next image.
        /// </summary>
        public uint iImageTotalLength { get; set; }

        public uint iUpdateProcedure { get; set; }

        public uint iNumberOfDataBlobs { get; set; }

        public string strVersionString { get; set; } = "";

        public string strDescription { get; set; } = "";

        public string strHistory { get; set; } = "";

        public cFFWPImageCompatibilityList pCompatibilityList { get; set; } = new cFFWPImageCompatibilityList();

        public List<cTLV_Value> pTLV_Values { get; set; } = new List<cTLV_Value>();

        /// <summary>
        /// Holds each blob's name and lengths only; its data bytes are skipped.
        /// </summary>
        public List<cFFWPImageDataBlob> pDataBlobs { get; set; } = new List<cFFWPImageDataBlob>();
    }
}

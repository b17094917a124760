using System.Collections.Generic;

namespace libFFWP.Container
{
    /// <summary>
    /// The container's own header; strMD5 is the stored hash of the images and pSignature the
    /// stored signature, both in lower-case hex; pSignature is null when the package is not signed.
    /// </summary>
    public class cFFWPContainerMeta
    {
        public string strPreamble { get; set; } = "";

        public uint iTotalLengthContainerMeta { get; set; }

        public uint iContainerLength { get; set; }

        public uint iCRC32 { get; set; }

        public string strMD5 { get; set; } = "";

        public string strFFWPVersion { get; set; } = "";

        public string strPublisher { get; set; } = "";

        public string strDescription { get; set; } = "";

        public string strHistory { get; set; } = "";

        public ulong iReleaseTimestamp { get; set; }

        public string pSignature { get; set; }

        public uint iImagesCount { get; set; }

        public List<cTLV_Value> pTLV_Values { get; set; } = new List<cTLV_Value>();
    }
}

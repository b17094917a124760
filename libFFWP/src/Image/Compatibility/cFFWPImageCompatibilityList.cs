using System.Collections.Generic;

namespace libFFWP.Image.Compatibility
{
    /// <summary>
    /// The modules an image fits; iLengthOfCompatibilityList counts the bytes of its entries.
    /// </summary>
    public class cFFWPImageCompatibilityList
    {
        public uint iLengthOfCompatibilityList { get; set; }

        public List<IFFWPImageCompatibilityListEntry> pCompatibilityList { get; set; } = new List<IFFWPImageCompatibilityListEntry>();
    }

    public interface IFFWPImageCompatibilityListEntry
    {
    }

    /// <summary>
    /// Entry by module code and hardware revision; a revision of 0xFFFF stands for every
    /// revision. iEntryNr counts the list's entries from 1.
    /// </summary>
    public class cFFWPImageCompatibilityListEntryMCHV : IFFWPImageCompatibilityListEntry
    {
        public uint iEntryNr { get; set; }

        public uint iEntryLength { get; set; }

        public uint cModuleCode { get; set; }

        public ushort cHWRev { get; set; }

        public string strDetailledCompatString { get; set; } = "";
    }
}

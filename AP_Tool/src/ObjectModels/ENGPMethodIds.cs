/*
 * Builds a fixed lookup table of numeric method IDs paired with readable names. The constructor
 * adds every entry, so each new ENGPMethodIds starts with the same twenty entries in the same
 * order.
 */
using System.Collections.Generic;


namespace AP_Tool.ObjectModels
{
    public class ENGPMethodIds
    {

        public List<ENGPMethodId> ENGPMethods;

        public ENGPMethodIds()
        {
            // Entries are only appended, with no duplicate check and no sorting. A lookup by ID
            // must scan the list, and if a duplicate ID were added, a scan would return whichever
            // match it reaches first.
            ENGPMethods = new List<ENGPMethodId>();
            ENGPMethods.Add(new ENGPMethodId(1000, "getBufferSize"));
            ENGPMethods.Add(new ENGPMethodId(0x4e27, "getParameter"));
            ENGPMethods.Add(new ENGPMethodId(0x4e28, "setParameter"));
            ENGPMethods.Add(new ENGPMethodId(0x4e35, "restartSystem"));
            ENGPMethods.Add(new ENGPMethodId(0x4e3b, "getFullDiagnosticImage"));
            ENGPMethods.Add(new ENGPMethodId(0x4e34, "resetDevice"));
            ENGPMethods.Add(new ENGPMethodId(0x4e3f, "setIdentifyMode"));
            ENGPMethods.Add(new ENGPMethodId(0x4e48, "getApSystemState"));
            ENGPMethods.Add(new ENGPMethodId(0x4e49, "setApSystemState"));
            ENGPMethods.Add(new ENGPMethodId(0x4e4a, "getFirmwareFileDataRequest"));
            ENGPMethods.Add(new ENGPMethodId(0x4e4b, "writeFirmwareFileData"));
            ENGPMethods.Add(new ENGPMethodId(0x4e4c, "updateFirmware"));
            ENGPMethods.Add(new ENGPMethodId(0x4e4d, "resetFirmwareUpdateState"));
            ENGPMethods.Add(new ENGPMethodId(0x4e5b, "getFileSize"));
            ENGPMethods.Add(new ENGPMethodId(0x4e5c, "fileOpen"));
            ENGPMethods.Add(new ENGPMethodId(0x4e5d, "fileRead"));
            ENGPMethods.Add(new ENGPMethodId(0x4e5e,  "fileWrite"));
            ENGPMethods.Add(new ENGPMethodId(0x4e5f,  "fileClose"));
            ENGPMethods.Add(new ENGPMethodId(0x4e84,   "startEngtTopologyScan"));
            ENGPMethods.Add(new ENGPMethodId(0x4e86,   "getFileServiceType"));
        }
    }
    /// <summary>
    /// An ID and name pair. Both values can be changed through the properties, and the name can
    /// also be written directly through the public _description field, which backs Description.
    /// </summary>
    public class ENGPMethodId
    {
        private uint _id;
        public string _description;

        public ENGPMethodId(uint  id, string description)
        {
            this._id = id;
            this._description = description;
        }

        public uint ID
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
            }
        }

        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
            }
        }
    }
}

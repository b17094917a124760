/*
 * Bundles one parsed APDD with its module code, firmware version string and raw bytes, as a plain
 * container with read-write properties.
 */
using Json_Handling;

namespace AP_Tool.ObjectModels
{
    public class APDD_t
    {
        private APDD apdd_data;
        private int module_code;
        private string fw_version;
        private byte[] raw_data;
        public APDD_t(APDD data, int mod_code, string fw, byte[] _raw_data)
        {
            this.APDDData = data;
            this.ModuleCode = mod_code;
            this.FWVersion = fw;
            if (_raw_data != null)
            {
                // The constructor copies the bytes into a new array, so later changes to the
                // caller's array do not show here; a null array leaves RawData null. The RawData
                // setter keeps the given array itself.
                this.RawData = new byte[_raw_data.Length];
                Array.Copy(_raw_data, this.RawData, _raw_data.Length);
            }
        }

        public APDD APDDData { get => apdd_data; set => apdd_data = value; }
        public int ModuleCode { get => module_code; set => module_code = value; }
        public string FWVersion { get => fw_version; set => fw_version = value; }
        public byte[] RawData { get => raw_data; set => raw_data = value; }
    }
}

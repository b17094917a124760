/*
 * Fixed lookup lists for device files. APFileIds pairs numbered file IDs with short names in
 * APFileId entries; the IDs run 1 to 9, then 99 and 20123. APFileNames holds path strings. The two
 * lists are not linked by index or ID.
 */
using System.Collections.Generic;

namespace AP_Tool.ObjectModels
{
    public class APFileIds
    {
        public List<APFileId> APFiles;

        public APFileIds()
        {
            // The IDs are unique and ascending, so a search by ID finds at most one entry.
            APFiles = new List<APFileId>();
            APFiles.Add(new APFileId(1, "asic_memory"));
            APFiles.Add(new APFileId(2, "startup_device_description"));
            APFiles.Add(new APFileId(3, "ext_mcu_fw_file"));
            APFiles.Add(new APFileId(4, "current_topology_json"));
            APFiles.Add(new APFileId(5, "target_topology_json"));
            APFiles.Add(new APFileId(6, "device_description"));
            APFiles.Add(new APFileId(7, "topology_svg"));
            APFiles.Add(new APFileId(8, "stored_parameter_nv"));
            APFiles.Add(new APFileId(9, "device_svg"));
            APFiles.Add(new APFileId(99, "syslog"));
            APFiles.Add(new APFileId(20123, "test_file"));
        }
    }

    public class APFileNames
    {
        public List<string> APFiles;

        public APFileNames()
        {
            // The first entry is a template with a placeholder segment in angle brackets; the rest
            // are absolute paths.
            APFiles = new List<string>();
            APFiles.Add("/apfile/<ap-filenumber>");
            APFiles.Add("/config/ap_topology.json");
            APFiles.Add("/config/apdd.json");
            APFiles.Add("/config/startup_apdd.json");
            APFiles.Add("/var/tmp/engt_topology.json");
            APFiles.Add("/var/tmp/ffwp_log.json");
        }
    }
    public class APFileId
    {
        public APFileId(uint id, string description)
        {
            _id = id;
            _description = description;
        }
        private uint _id;
        public uint ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string _description;
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}

using System.Net;

namespace Zallevia.Scan.Protocol.WAY
{
    /// <summary>
    /// A scanned device as listed in the settings; IP address, mask and project are edited there
    /// before they are sent back with SetIP and SetStationName.
    /// </summary>
    public class WAYDevice
    {
        public string MacAddress { get; set; }
        public string Name { get; set; }
        public IPAddress IPAddress { get; set; }
        public IPAddress NetMask { get; set; }
        public string Project { get; set; }

        public WAYDevice(string mac, string name, IPAddress ip, IPAddress mask, string project)
        {
            MacAddress = mac;
            Name = name;
            IPAddress = ip;
            NetMask = mask;
            Project = project;
        }
    }
}

using System;

namespace Zallevia.Scan.Protocol.WAY
{
    /// <summary>
    /// A device as it answered a WAY scan: MAC address (colon separated), station name, IP address and mask
    /// </summary>
    public class ScannedDevice
    {
        public string MACAddress { get; set; }
        public string Project { get; set; }
        public string IPAddress { get; set; }
        public string IPMask { get; set; }
    }

    public class ScannedDeviceEventArgs : EventArgs
    {
        public ScannedDevice Device { get; }

        public ScannedDeviceEventArgs(ScannedDevice device)
        {
            Device = device;
        }
    }
}

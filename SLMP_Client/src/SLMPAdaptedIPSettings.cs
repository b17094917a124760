using System.Net;

namespace SLMP_Client
{
    /// <summary>
    /// IP address and subnet mask that are to be set on an SLMP node with SLMPClient.SetIPAddress
    /// </summary>
    public class SLMPAdaptedIPSettings
    {
        public IPAddress IPAddress { get; set; }
        public IPAddress SubnetMask { get; set; }

        public SLMPAdaptedIPSettings(IPAddress ip, IPAddress mask)
        {
            IPAddress = ip;
            SubnetMask = mask;
        }
    }
}

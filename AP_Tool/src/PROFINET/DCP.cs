/*
 * Discovers and configures network devices through calls into the native pn-services.dll.
 * DCPHandling registers the source MAC once at construction. ScanNetwork fills a fixed array of
 * marshaled PNDevice structs and turns each reported entry into a PNDeviceItem with IPAddress
 * objects. SetIPAddress and SetStationName first select the target MAC and then call the matching
 * native setter. Exceptions from these calls are caught and reported as return code 10. NIC
 * formats an adapter's MAC bytes for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;

namespace AP_Tool.PROFINET
{
    /// <summary>
    /// The layout is shared with the native library. Strings are stored inline as fixed-size
    /// character buffers of 20, 50 and 50, so longer values are cut to fit when marshaled.
    /// </summary>
    public struct PNDevice
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string MacAddress;

        /// <summary>
        /// Addresses travel as 32-bit integers and become IPAddress objects in ScanNetwork.
        /// </summary>
        public uint IPAddress;
        public uint SubnetMask;
        public uint Gateway;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string DeviceVendorValue;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string StationName;

        public PNDevice(string mac, uint ip, uint subnet, uint gateway, string devicevendorvalue, string stationname)
        {
            MacAddress = mac;
            IPAddress = ip;
            DeviceVendorValue = devicevendorvalue;
            StationName = stationname;
            SubnetMask = subnet;
            Gateway = gateway;
        }
    }

    public class DCPHandling
    {
        [DllImport("pn-services.dll")]
        static extern int setSrcMacAddress([MarshalAs(UnmanagedType.LPStr)] string srcMacAddress);
        [DllImport("pn-services.dll")]
        static extern int setDstMacAddress([MarshalAs(UnmanagedType.LPStr)] string dstMacAddress);

        [DllImport("pn-services.dll")]
        static extern int setPNIPAddress([MarshalAs(UnmanagedType.LPStr)] string dstMacAddress, uint dstIPAddress, uint dstsubnetMask);

        [DllImport("pn-services.dll")]
        static extern int setPNIPAddressGateway([MarshalAs(UnmanagedType.LPStr)] string dstMacAddress, uint dstIPAddress, uint dstsubnetMask, uint dstGateway);

        [DllImport("pn-services.dll")]
        static extern int setPNStationName([MarshalAs(UnmanagedType.LPStr)] string dstMacAddress, [MarshalAs(UnmanagedType.LPStr)] string stationName);

        [DllImport("pn-services.dll", CharSet = CharSet.Auto)]
        static extern int getPNDevices([Out, MarshalAs(UnmanagedType.LPArray)] PNDevice[] devices, ref int maxEntries);

        /// <summary>
        /// Exceptions from the native call, such as the library failing to load, are caught, so
        /// construction never throws. The native return code is not checked.
        /// </summary>
        public DCPHandling(string srcMacAddress)
        {
            try
            {
                setSrcMacAddress(srcMacAddress);
            }
            catch
            {
                srcMacAddress = "00:00:00:00:00:00";
            }
        }

        public int ScanNetwork(out List<PNDeviceItem> devices, out string msg)
        {
            msg = "";
            try
            {
                devices = null;
                // maxEntries goes in as the array capacity of 50. After the call, it is used as
                // the number of valid entries to read.
                int maxEntries = 50;
                PNDevice[] deviceList = new PNDevice[50];
                for (int i = 0; i < 10; i++)
                {
                    deviceList[i] = new PNDevice("", 0, 0, 0, "", "");
                }
                int result = getPNDevices(deviceList, ref maxEntries);
                // A nonzero result leaves devices null while the method still returns 0. Callers
                // must check devices, not the return value, to tell whether a scan produced a
                // list.
                if (result == 0)
                {
                    devices = new List<PNDeviceItem>();
                    for (int cnt = 0; cnt < maxEntries; cnt++)
                    {
                        // Description joins the vendor value and station name with " - ". new
                        // IPAddress(long) reads the integer in network byte order, so on a
                        // little-endian host the lowest byte becomes the first octet: 0x0A00A8C0
                        // becomes 192.168.0.10.
                        devices.Add(new PNDeviceItem(deviceList[cnt].MacAddress, deviceList[cnt].DeviceVendorValue + " - " + deviceList[cnt].StationName, new IPAddress(deviceList[cnt].IPAddress), new IPAddress(deviceList[cnt].SubnetMask), new IPAddress(deviceList[cnt].Gateway), deviceList[cnt].StationName));
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                // Return code 10 marks a caught exception, the same code the two setters use.
                msg = "Exception occured: "+e.Message;
                devices = null;
                return 10;
            }
        }

        /// <summary>
        /// Selects the destination MAC in the native library, then passes that MAC with the
        /// address, mask and gateway to the native setter. The setter's code is returned unchanged,
        /// and any exception yields 10.
        /// </summary>
        public int SetIPAddress(string dstMacAddress, uint dstIPAddress, uint dstsubnetMask, uint dstGateway)
        {
            try
            {
                setDstMacAddress(dstMacAddress);
                return setPNIPAddressGateway(dstMacAddress, dstIPAddress, dstsubnetMask, dstGateway);
            }
            catch
            {
                return 10;
            }
        }

        /// <summary>
        /// Same order as SetIPAddress: the destination MAC is selected first, then the station name
        /// call is made and its code returned.
        /// </summary>
        public int SetStationName(string dstMacAddress, string stationName)
        {
            try
            {
                setDstMacAddress(dstMacAddress);
                return setPNStationName(dstMacAddress, stationName);
            }
            catch
            {
                return 10;
            }
        }
    }

    public class PNDeviceItem
    {
        private string _macAddress;
        private string _stationName;
        private string _description;
        private IPAddress _ipAddress;
        private IPAddress subNetMask;
        private IPAddress gateway;

        /// <summary>
        /// Constructor for PNDevice
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="description"></param>
        /// <param name="ip"></param>
        public PNDeviceItem(string mac, string description, IPAddress ip, IPAddress subnet, IPAddress _gateway, string stationname)
        {
            _macAddress = mac;
            _description = description;
            _ipAddress = ip;
            _stationName = stationname;
            subNetMask = subnet;
            gateway = _gateway;
        }

        #region accessors

        public string MacAddress
        {
            get { return _macAddress; }
            set { _macAddress = value; }
        }
        #endregion

        public string StationName
        {
            get { return _stationName; }
            set { _stationName = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public IPAddress IPAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }
        public IPAddress SubNetMask
        {
            get { return subNetMask; }
            set { subNetMask = value; }
        }
        public IPAddress Gateway
        {
            get { return gateway; }
            set { gateway = value; }
        }
        #region Overrides
        public override string ToString()
        {
            string displayName = string.Empty;
            displayName = displayName + Description + "(" + MacAddress + " - " + IPAddress.ToString() + ")";

            return displayName;
        }
        #endregion


    }


    public class NIC
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string IPv4 { get; set; }
        public string Mask { get; set; }
        public string MAC { get; set; }
        public byte[] MACBytes { get; set; }

        /// <summary>
        /// mac must be non-null. Each byte becomes two uppercase hex digits and the pairs are
        /// joined by colons, so {0x00, 0x1A, 0xFF} gives 00:1A:FF.
        /// </summary>
        public NIC(string id, string name, string ipv4, byte[] mac, string mask)
        {
            ID = id;
            Name = name;
            IPv4 = ipv4;
            MACBytes = mac;
            MAC = string.Join(":", MACBytes.Select(z => z.ToString("X2")).ToArray());
            Mask = mask;
        }

        public override string ToString()
        {
            return Name+"("+MAC+" - "+IPv4+")";
        }
    }
}

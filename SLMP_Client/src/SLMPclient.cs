/*
 * Wraps a native SLMP client library. Init opens a native session on one local interface,
 * ScanNodes starts a node search, and GetNodeCount and GetNode read the servers it found back as
 * SLMPServer structures. SetIPAddress sends new address settings to one of those servers. The
 * interface IP and MAC from the last successful Init are kept, so a repeat call with the same
 * values is skipped and an earlier session is closed before a new one opens.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;


namespace SLMP_Client
{
    public class SLMPClient
    {
        #region Imports

        /// <summary>
        /// Every entry point uses the C calling convention of the native library.
        /// </summary>
        [DllImport("libslmpClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int slmp_client_init(uint ip_addr_interface, byte[] mac_addr_interface);

        [DllImport("libslmpClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void slmp_client_close();

        [DllImport("libslmpClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void slmp_client_node_search();

        [DllImport("libslmpClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern ushort slmp_client_node_search_count();

        [DllImport("libslmpClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr slmp_client_node_search_entry(ushort index);

        [DllImport("libslmpClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int slmp_client_set_ip_addr(IntPtr server);

        #endregion

        private IPAddress ipAddrInterface = new IPAddress(0);
        private byte[] macAddr = new byte[6];

        public SLMPClient()
        {

        }

        public int Init(IPAddress ip_addr_iface, byte[] mac_addr)
        {
            int ret;
            // A null interface, or a MAC that is not exactly 6 bytes, is rejected with code 2
            // before any native call.
            if ((mac_addr == null || mac_addr.Length != 6) || ip_addr_iface == null)
            {
                return 2;
            }

            // Same interface and MAC as the open session, so there is nothing to do and success is
            // reported.
            if (ip_addr_iface.Equals(ipAddrInterface) && mac_addr.SequenceEqual(macAddr))
            {
                return 0;
            }

            // A different interface while a session is open: it is closed and the recorded values
            // are cleared first, so a failing init below leaves the wrapper marked closed.
            if (!ipAddrInterface.Equals(new IPAddress(0)))
            {
                slmp_client_close();
                ipAddrInterface = new IPAddress(0);
                macAddr = new byte[6];
            }

            // The four address bytes are packed into a uint in host byte order by BitConverter,
            // and any nonzero native result is returned unchanged.
            if ((ret = slmp_client_init(BitConverter.ToUInt32(ip_addr_iface.GetAddressBytes(), 0), mac_addr)) != 0)
            {
                return ret;
            }

            // Copies are stored so later changes to the caller's array cannot alter the comparison
            // in the next Init.
            ipAddrInterface = new IPAddress(ip_addr_iface.GetAddressBytes());
            Array.Copy(mac_addr, macAddr, 6);

            return 0;
        }

        public void Close()
        {
            slmp_client_close();
            ipAddrInterface = new IPAddress(0);
            macAddr = new byte[6];

        }

        public void ScanNodes()
        {
            slmp_client_node_search();
        }

        public ushort GetNodeCount()
        {
            return slmp_client_node_search_count();
        }

        public int GetNode(ushort index, out SLMPServer node)
        {
            node = new SLMPServer();

            // An out-of-range index returns code 1 with a default node whose arrays are null.
            if (index >= slmp_client_node_search_count())
            {
                return 1;
            }

            IntPtr ptr = slmp_client_node_search_entry(index);
            // Copies the native entry into a managed struct using the layout declared on
            // SLMPServer.
            node = (SLMPServer)Marshal.PtrToStructure(ptr, typeof(SLMPServer));

            return 0;
        }

        public int SetIPAddress(SLMPServer server, IPAddress new_ip, IPAddress new_subnet_mask)
        {
            // server is a struct passed by value, so these changes reach only the copy handed to
            // native code and not the caller's variable.
            server.ip_addr = BitConverter.ToUInt32(new_ip.GetAddressBytes(),0);
            server.subnet_mask = BitConverter.ToUInt32(new_subnet_mask.GetAddressBytes(), 0);

            // The struct is marshalled into unmanaged memory because the native call takes a
            // pointer.
            IntPtr serverPtr = Marshal.AllocHGlobal(Marshal.SizeOf(server));
            Marshal.StructureToPtr(server, serverPtr, false);

            return slmp_client_set_ip_addr(serverPtr);
        }

        public void PrintServer(SLMPServer server)
        {
            Console.WriteLine("Server");
            Console.WriteLine($"  MAC={server.mac_addr[0]:X2}-{server.mac_addr[1]:X2}-{server.mac_addr[2]:X2}-{server.mac_addr[3]:X2}-{server.mac_addr[4]:X2}-{server.mac_addr[5]:X2}");
            // The uint fields are turned back into addresses using the same byte packing as Init
            // and SetIPAddress.
            Console.WriteLine($"  IP={new IPAddress(server.ip_addr).ToString()}");
            Console.WriteLine($"  Mask={new IPAddress(server.subnet_mask).ToString()}");
            Console.WriteLine($"  GW={new IPAddress(server.gateway_addr).ToString()}");
            Console.WriteLine($"  VendorCode={server.vendor_code:X4}");
            Console.WriteLine($"  ModelCode={server.model_name_code:X8}");
            Console.WriteLine($"  MachineVersion={server.machine_version:X2}");
            Console.WriteLine($"  IP(target)={new IPAddress(server.ip_addr_target_unit).ToString()}");
            Console.WriteLine($"  Port(target)={server.comm_port_target_unit}");
            Console.WriteLine($"  Status={server.status}");
            Console.WriteLine($"  Port={server.comm_port}");
            Console.WriteLine($"  Prot.Sett={server.comm_prot_settings}");
        }
    }
}

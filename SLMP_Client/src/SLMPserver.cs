/*
 * Lays out a server record from the node search byte for byte, so that it can be copied to and
 * from unmanaged memory, and gives it a short text form.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SLMP_Client
{
    /// <summary>
    /// Pack = 1 leaves no padding, so ip_addr starts at byte 8, right after the 6-byte MAC and the
    /// 2-byte ip_format.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SLMPServer
    {
        /// <summary>
        /// Fixed-size arrays are marshalled inline: 6 bytes here and 64 for hostname.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] mac_addr;
        public UInt16 ip_format;
        public UInt32 ip_addr;
        public UInt32 subnet_mask;
        public UInt32 gateway_addr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] hostname;
        public UInt16 vendor_code;
        public UInt32 model_name_code;
        public UInt16 machine_version;

        public UInt16 ip_format_target_unit;
        public UInt32 ip_addr_target_unit;
        public UInt16 comm_port_target_unit;

        public UInt16 status;
        public UInt16 comm_port;
        public byte comm_prot_settings;

        public override string ToString()
        {
            // Shows vendor and model codes in hex, the IP, and the MAC as colon-separated hex
            // pairs.
            return string.Empty + string.Format("0x{0:X2}-0x{1:X4} ({2} - {3})", vendor_code, model_name_code, new System.Net.IPAddress(ip_addr).ToString(), string.Join(":", mac_addr.Select(z => z.ToString("X2")).ToArray()));
        }

    }
}

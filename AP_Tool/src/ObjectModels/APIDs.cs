/*
 * Byte-packed layout of a module's identification record, with the byte-sized module class codes
 * it uses. Pack = 1 removes padding, so the fields are marshaled back to back in declared order,
 * and the two strings become fixed buffers of 12 and 34 characters.
 */
using System;
using System.Runtime.InteropServices;
namespace AP_Tool.ObjectModels

{
    public enum ap_module_class_t : byte
    {
        AP_MODULE_CLASS_INVALID = 0x00,
        AP_MODULE_CLASS_CEC = 0x32,
        AP_MODULE_CLASS_IE = 0x64,
        AP_MODULE_CLASS_FB = 0x96,
        AP_MODULE_CLASS_SLAVE = 0xC8,
        AP_MODULE_CLASS_PROXIED_SLAVE = 0XE1
    }

    /// <summary>
    /// With the default Ansi charset the marshaled size is 4+1+1+2+2+2+4+2+2+1+1+1+1+4+12+4+34 = 78
    /// bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct APModuleIdentification
    {
        public uint module_code;
        public ap_module_class_t module_class;
        public byte reserved_1;
        public UInt16 advanced_communication_profile;
        public UInt16 input_size;
        public UInt16 output_size;
        public uint startup_parameter_size;
        public UInt16 input_channel_count;
        public UInt16 output_channel_count;

        /* hw & fw */
        public byte hardware_version;
        public byte firmware_version_major;
        public byte firmware_version_minor;
        public byte firmware_version_patch;
        public uint fieldbus_serial_number;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public String product_key;
        public uint zallevia_part_number_device;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
        public String order_text;
    };
}

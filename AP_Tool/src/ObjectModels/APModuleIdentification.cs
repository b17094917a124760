/*
 * Packed basic-information record of a module, nested as a tree: a two-byte header, the hardware
 * and software constants, and the identification. ModuleIdentification splits the fields of
 * APModuleIdentification into General, ProcessData and RevisionData groups. It keeps their order
 * and types, except that module_class is a raw byte here. Every struct uses Pack = 1, so nested
 * structs are laid inline without padding and each outer size is the sum of its parts.
 */
using System;
using System.Runtime.InteropServices;
namespace AP_Tool.ObjectModels

{
    namespace APBasicInformation
    {

        /* Basic Information Structures */

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct APBasicInformation
        {
            /// <summary>
            /// These two bytes come before the module header. With the nested structs, the whole
            /// record marshals to 2 + 24 + 78 = 104 bytes.
            /// </summary>
            public byte additional_instances;
            public byte version;

            /* Module header */
            public ModuleHwSwConstants moduleHwSwConstants;

            /* Module identification */
            public ModuleIdentification moduleIdentification;
        };

        /* Hw sw constants */

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ModuleHwSwConstants
        {
            /* Physical HW constants */
            public PhyHwConstants phyHwConstants;

            /* Synch SW constants */
            public SyncSwConstants syncSwConstants;

            /* Optional features */
            public OptionalFeatures optionalFeatures;
        };

        /// <summary>
        /// Four port bytes plus four 16-bit words give 12 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PhyHwConstants
        {
            public byte number_of_ports;

            public byte in_port;
            public byte out_port;
            public byte t_port;

            public UInt16 in_port_wire_length;
            public UInt16 out_port_wire_length;
            public UInt16 t_port_wire_length;

            public UInt16 reserved;
        };

        /// <summary>
        /// Two 32-bit processing times, 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SyncSwConstants
        {
            public uint input_processing_time;
            public uint output_processing_time;
        };

        /// <summary>
        /// 1 + 1 + 2 = 4 bytes, which brings ModuleHwSwConstants to 12 + 8 + 4 = 24 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct OptionalFeatures
        {
            public byte options;
            public byte number_of_proxied_modules;
            public UInt16 preferred_koka;
        };

        /* Module identification */

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ModuleIdentification
        {
            /// <summary>
            /// 8 + 12 + 58 = 78 bytes, the same size as APModuleIdentification.
            /// </summary>
            public General general;
            public ProcessData processData;
            public RevisionData revisionData;
        }

        /// <summary>
        /// 4 + 1 + 1 + 2 = 8 bytes. module_class is a plain byte, so comparing it with
        /// ap_module_class_t needs a cast.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct General
        {
            public uint module_code;

            public byte module_class;
            public byte res1;

            public UInt16 advanced_communication_profile;
        }

        /// <summary>
        /// 2 + 2 + 4 + 2 + 2 = 12 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ProcessData
        {
            public UInt16 input_size;
            public UInt16 output_size;
            public UInt32 startup_parameter_size;
            public UInt16 input_channel_count;
            public UInt16 output_channel_count;
        }

        /// <summary>
        /// Four version bytes, two 32-bit words and string buffers of 12 and 34 give 58 bytes under
        /// the default Ansi charset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RevisionData
        {
            public byte hardware_version;
            public byte firmware_version_major;
            public byte firmware_version_minor;
            public byte firmware_version_patch;
            public UInt32 fieldbus_serial_number;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public String product_key;
            public UInt32 zallevia_part_number_device;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
            public String order_text;
        }
    }
}

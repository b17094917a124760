/*
 * Declares the nested types of APNetworkViewModel: two enums that each name a display mode, and a
 * value struct that groups one module's readings, its counter arrays and its link information
 * behind a valid flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using AP_Tool.ObjectModels;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        public enum APAxisView
        {
            Linear,
            Logarithmic
        }
        
        public enum APErrorView
        {
            PU_Based_Error_View,
            Module_Based_Error_View
        }

        /// <summary>
        /// Because this is a struct, assigning one instance to another copies the array references,
        /// so both copies share the same elements.
        /// </summary>
        struct ap_module_update_values
        {
            public string uptime;
            public ushort uelsen;
            public ushort uload;
            public short asic_temp;

            public UInt16[] crc_error;
            public UInt16[] decode_error;
            public UInt16[] protocol_error;

            public UInt16[] inv_slot_counter;
            public UInt32[] slot_counter;
            public LinkInformation[] link_info;

            /// <summary>
            /// In a default instance, valid starts false and every array field starts null until it
            /// is assigned.
            /// </summary>
            public bool valid;
        }
    }
}

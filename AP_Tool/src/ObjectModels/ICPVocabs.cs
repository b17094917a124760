using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Lookup table of notification type IDs to their symbolic names; each entry's ID matches its
    /// position in the list, 0 through 10.
    /// </summary>
    public class ICPNotificationTypes
    {
        public List<ICPNotificationType> ICPNotificationTypeList;

        public ICPNotificationTypes()
        {
            ICPNotificationTypeList = new List<ICPNotificationType>();
            ICPNotificationTypeList.Add(new ICPNotificationType(0, "ICP_NOTIFICATION_TYPE_INFORM"));
            ICPNotificationTypeList.Add(new ICPNotificationType(1, "ICP_NOTIFICATION_TYPE_RAISE"));
            ICPNotificationTypeList.Add(new ICPNotificationType(2, "ICP_NOTIFICATION_TYPE_RESOLVE"));
            ICPNotificationTypeList.Add(new ICPNotificationType(3, "ICP_NOTIFICATION_TYPE_WAIT_FOR_ACKNOWLEDGE"));
            ICPNotificationTypeList.Add(new ICPNotificationType(4, "ICP_NOTIFICATION_TYPE_ACKNOWLEDGE"));
            ICPNotificationTypeList.Add(new ICPNotificationType(5, "ICP_NOTIFICATION_TYPE_COLLECTIVE_ACKNOWLEDGE"));
            ICPNotificationTypeList.Add(new ICPNotificationType(6, "ICP_NOTIFICATION_TYPE_STATUS_CHANGE"));
            ICPNotificationTypeList.Add(new ICPNotificationType(7, "ICP_NOTIFICATION_TYPE_REFRESH_NOTIFICATION"));
            ICPNotificationTypeList.Add(new ICPNotificationType(8, "ICP_NOTIFICATION_TYPE_REFRESH_REQUEST"));
            ICPNotificationTypeList.Add(new ICPNotificationType(9, "ICP_NOTIFICATION_TYPE_REFRESH_START"));
            ICPNotificationTypeList.Add(new ICPNotificationType(10, "ICP_NOTIFICATION_TYPE_REFRESH_END"));
        }
    }
    /// <summary>
    /// Pairs a notification type ID with its name. ToString yields the form
    /// "ICP_NOTIFICATION_TYPE_RAISE (1)".
    /// </summary>
    public class ICPNotificationType
    {
        private byte _id;
        public string _description;

        public ICPNotificationType(byte id, string description)
        {
            _id = id;
            _description = description;
        }

        public byte ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public override string ToString()
        {
            return this.Description + " (" + this.ID.ToString() + ")";
        }
    }

    /// <summary>
    /// Lookup table of origin type IDs to their symbolic names; each entry's ID matches its
    /// position in the list, 0 through 6.
    /// </summary>
    public class ICPOriginTypes
    {
        public List<ICPOriginType> ICPOriginTypeList;

        public ICPOriginTypes()
        {
            ICPOriginTypeList = new List<ICPOriginType>();
            ICPOriginTypeList.Add(new ICPOriginType(0, "ICP_ORIGIN_TYPE_UNUSED"));
            ICPOriginTypeList.Add(new ICPOriginType(1, "ICP_ORIGIN_TYPE_SYSTEM"));
            ICPOriginTypeList.Add(new ICPOriginType(2, "ICP_ORIGIN_TYPE_MODULE"));
            ICPOriginTypeList.Add(new ICPOriginType(3, "ICP_ORIGIN_TYPE_SUBMODULE"));
            ICPOriginTypeList.Add(new ICPOriginType(4, "ICP_ORIGIN_TYPE_CHANNEL_IN"));
            ICPOriginTypeList.Add(new ICPOriginType(5, "ICP_ORIGIN_TYPE_CHANNEL_OUT"));
            ICPOriginTypeList.Add(new ICPOriginType(6, "ICP_ORIGIN_TYPE_CHANNEL_INOUT"));
        }
    }
    /// <summary>
    /// Same shape as ICPNotificationType but with a 16-bit ID.
    /// </summary>
    public class ICPOriginType
    {
        private UInt16 _id;
        public string _description;

        public ICPOriginType(UInt16 id, string description)
        {
            _id = id;
            _description = description;
        }

        public UInt16 ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public override string ToString()
        {
            return this.Description + " (" + this.ID.ToString() + ")";
        }
    }


    /// <summary>
    /// Splits a flat byte buffer into type-length-value records. ICP and AP arguments differ only
    /// in the width of the length field.
    /// </summary>
    public static class ICP_Arguments
    {
        /// <summary>
        /// Function to parse the byte array containg the ICP arguments into a list of ICP arguments including 
        /// their datatype, length and value.
        /// </summary>
        /// <param name="data">ICP arguments byte array as returned from calling the ICP_GetStructuredArgs function</param>
        /// <param name="arguments">output of parsed ICP arguments. The list may be incomplete in case of an error.</param>
        /// <param name="msg">error or parsing details in case an error occured</param>
        /// <returns>error code</returns>
        public static int ParseICPArguments(byte[] data, out List<ICP_Argument> arguments, out string msg)
        {
            arguments = new List<ICP_Argument>();
            // init output
            msg = "";
            // Each record is a 2-byte datatype id, a 4-byte length, then that many value bytes,
            // read in machine byte order. Example: 01 00 02 00 00 00 AA BB gives datatype 1 with
            // value {AA, BB}, ending at position 8.
            int current_pos = 0;
            while (current_pos < data.Length)
            {
                // error if no more space for ICP argument meta data (datatype id and data length field)
                if (current_pos + 2 + 4 > data.Length)
                {
                    // Return code 1 means a record header or body runs past the end of the buffer.
                    // Records parsed before that point stay in the output list.
                    msg += "Parsing of ICP Arguments failed. Inconsistent argument length during parsing of arguments.";
                    return 0x01;
                }
                // error if no more space for data content
                if (current_pos + 6 + BitConverter.ToUInt32(data, current_pos + 2) > data.Length)
                {
                    msg += "Parsing of ICP Arguments failed. Inconsistent argument length during parsing of arguments.";
                    return 0x01;
                }
                // everything fine, so parse an ICP argument at current pos into an ICP_Argument object.
                ICP_Argument icp_arg = new ICP_Argument();
                // The length is read from the same offset that the bounds check above already
                // validated.
                icp_arg.datatype_id = BitConverter.ToInt16(data, current_pos);
                icp_arg.data_length = BitConverter.ToUInt32(data, current_pos + 2);
                icp_arg.value = new byte[icp_arg.data_length];
                Array.Copy(data, current_pos + 6, icp_arg.value, 0, icp_arg.data_length);
                // add it to a list
                arguments.Add(icp_arg);
                // update current pos by adding datatype id field, the data length field and the length of the data content
                current_pos += 2 + 4 + (int)icp_arg.data_length;
            }
            // now current pos must be equal to data length of whole field
            if (current_pos != data.Length)
            {
                // The bounds checks keep current_pos from passing data.Length, so in practice the
                // loop only ends when current_pos equals it. An empty buffer returns 0 with an
                // empty list.
                msg += "Parsing of ICP Arguments failed. Inconsistent argument length after parsing of arguments.";
                return 0x02;
            }

            // everything fine, no error occured
            return 0;
        }

        /// <summary>
        /// Function to parse the byte array containg application specific (not ICP specific!) arguments into a list of AP ICP arguments including 
        /// their datatype, length and value.
        /// </summary>
        /// <param name="data">ICP arguments byte array as returned from calling the ICP_GetStructuredArgs function</param>
        /// <param name="arguments">output of parsed AP ICP arguments. The list may be incomplete in case of an error.</param>
        /// <param name="msg">error or parsing details in case an error occured</param>
        /// <returns>error code</returns>
        public static int ParseAPArguments(byte[] data, out List<AP_ICP_Argument> arguments, out string msg)
        {
            arguments = new List<AP_ICP_Argument>();
            // init output
            msg = "";
            // AP records use a 2-byte length after the 2-byte datatype id, so the header is 4
            // bytes and a value holds at most 65535 bytes. Example: 05 00 01 00 7F gives datatype
            // 5 with value {7F}.
            int current_pos = 0;
            while (current_pos < data.Length)
            {
                // error if no more space for AP ICP argument meta data (datatype id and data length field)
                if (current_pos + 2 + 2 > data.Length)
                {
                    // Return code 1 here has the same meaning as in ParseICPArguments: a header or
                    // value overruns the buffer.
                    msg += "Parsing of AP ICP Arguments failed. Inconsistent argument length during parsing of arguments.";
                    return 0x01;
                }
                // error if no more space for data content
                if (current_pos + 4 + BitConverter.ToUInt16(data, current_pos + 2) > data.Length)
                {
                    msg += "Parsing of AP ICP Arguments failed. Inconsistent argument length during parsing of arguments.";
                    return 0x01;
                }
                // everything fine, so parse a AP ICP argument at current pos into an AP_ICP_Argument object.
                AP_ICP_Argument apicp_arg = new AP_ICP_Argument();
                apicp_arg.datatype_id = BitConverter.ToInt16(data, current_pos);
                apicp_arg.data_length = BitConverter.ToUInt16(data, current_pos + 2);
                apicp_arg.value = new byte[apicp_arg.data_length];
                Array.Copy(data, current_pos + 4, apicp_arg.value, 0, apicp_arg.data_length);
                // add it to a list
                arguments.Add(apicp_arg);
                // update current pos by adding datatype id field, the data length field and the length of the data content
                current_pos += 2 + 2 + apicp_arg.data_length;
            }
            // now current pos must be equal to data length of whole field
            if (current_pos != data.Length)
            {
                msg += "Parsing of AP ICP Arguments failed. Inconsistent argument length after parsing of arguments.";
                return 0x02;
            }

            // everything fine, no error occured
            return 0;
        }

    }

    /// <summary>
    /// Turns raw argument bytes into display text based on the ICP datatype id.
    /// </summary>
    public static class ICP_Datatypes
    {
        /// <summary>
        /// Converts a data field of given data type into a proper string.
        /// </summary>
        /// <param name="val_data">data as byte array</param>
        /// <param name="val_string">converted data as string</param>
        /// <param name="data_type">data type id as in ICP specification used in cpxlib_cbus_icp.h</param>
        /// <returns>error code</returns>
        public static int ICP_Datatype_2_String(byte[] val_data, Int16 data_type, out string val_string, out string str_data_type)
        {
            // output variable
            val_string = "";

            // remove advanced base types
            UInt16 advanced_type = Convert.ToUInt16(data_type & 0xFF00);
            // The high byte selects the advanced type, such as array, list or string. The low byte
            // selects the base element type. Example: an array type ORed with INT16 takes the
            // array branch, and each element is then formatted as INT16.
            switch (advanced_type)
            {
                // handle the base types
                case (UInt16)(ICP_Advanced_Data_Types.BASE_TYPE):

                    // For base types the whole id is cast to the base enum, so the high byte must
                    // be zero for the name to resolve.
                    str_data_type = ((ICP_Base_Data_Types)data_type).ToString();
                    // we don't wan't to include the datatype bits in switch, so remove it
                    int datatype_bits = (Int32)(data_type & 0xFF);
                    switch (datatype_bits)
                    {
                        case (int)(ICP_Base_Data_Types.UNDEFINED):
                            val_string = "undefined datatype";
                            break;
                        case (int)(ICP_Base_Data_Types.BOOL):
                            // Each base case reads only as many bytes as its type needs, starting
                            // at offset 0. val_data must be at least that long, or BitConverter
                            // throws.
                            val_string = BitConverter.ToBoolean(val_data, 0).ToString();
                            break;
                        case (int)(ICP_Base_Data_Types.INT8):
                            val_string = ((sbyte)(val_data[0])).ToString();
                            break;
                        case (int)(ICP_Base_Data_Types.INT16):
                            val_string = BitConverter.ToInt16(val_data, 0).ToString();
                            break;
                        case (int)(ICP_Base_Data_Types.INT32):
                            val_string = BitConverter.ToInt32(val_data, 0).ToString();
                            break;
                        case (int)(ICP_Base_Data_Types.INT64):
                            val_string = BitConverter.ToInt64(val_data, 0).ToString();
                            break;
                        case (int)(ICP_Base_Data_Types.UINT8):
                            val_string = val_data[0].ToString();
                            break;
                        case (int)(ICP_Base_Data_Types.UINT16):
                        case (int)(ICP_Base_Data_Types.ENUM_ID):
                            val_string = BitConverter.ToUInt16(val_data, 0).ToString();
                            break;
                        case (int)(ICP_Base_Data_Types.UINT32):
                        case (int)(ICP_Base_Data_Types.ICP_DIAGNOSIS_ID):
                            val_string = BitConverter.ToUInt32(val_data, 0).ToString();
                            break;
                        case (int)(ICP_Base_Data_Types.UINT64):
                            val_string = BitConverter.ToUInt64(val_data, 0).ToString();
                            break;
                        case (int)(ICP_Base_Data_Types.REAL32):
                            val_string = BitConverter.ToSingle(val_data, 0).ToString();
                            break;
                        case (int)(ICP_Base_Data_Types.REAL64):
                            val_string = BitConverter.ToDouble(val_data, 0).ToString();
                            break;
                        case (int)(ICP_Base_Data_Types.BIT8):
                            val_string = "0b" + Convert.ToString(val_data[0], 2).PadLeft(8, '0');
                            break;
                        case (int)(ICP_Base_Data_Types.BIT16):
                            val_string = "0b" + Convert.ToString(BitConverter.ToUInt16(val_data, 0), 2).PadLeft(16, '0');
                            break;
                        case (int)(ICP_Base_Data_Types.BIT32):
                            val_string = "0b" + Convert.ToString(BitConverter.ToUInt32(val_data, 0), 2).PadLeft(32, '0');
                            break;
                        case (int)(ICP_Base_Data_Types.BIT64):
                            // The upper 32 bits, at offset 4, are printed first, so the
                            // 64-character binary string reads most significant bit first on a
                            // little-endian buffer.
                            val_string = "0b" + Convert.ToString(BitConverter.ToUInt32(val_data, 4), 2).PadLeft(32, '0') + Convert.ToString(BitConverter.ToUInt32(val_data, 0), 2).PadLeft(32, '0');
                            break;
                        case (int)(ICP_Base_Data_Types.CHAR):
                            val_string = Encoding.UTF8.GetString(val_data, 0, 1);
                            break;
                        case (int)(ICP_Base_Data_Types.TIMESPAN):
                        case (int)(ICP_Base_Data_Types.ICP_TIMESTAMP):
                            // Returns 1 and leaves val_string empty; str_data_type has already
                            // been set.
                            return 1;    // datatype not known
                        case (int)(ICP_Base_Data_Types.TIMESPAN_NS):
                            val_string = BitConverter.ToUInt64(val_data, 0).ToString() + " ns";
                            break;
                        case (int)(ICP_Base_Data_Types.DATATYPE_ID):
                        case (int)(ICP_Base_Data_Types.FBIE_DIAGNOSIS_ID_16):
                            val_string = "0x" + BitConverter.ToUInt16(val_data, 0).ToString("X4");
                            break;
                        case (int)(ICP_Base_Data_Types.FBIE_DEVICE_ID):
                        case (int)(ICP_Base_Data_Types.FBIE_DIAGNOSIS_ID_32):
                            val_string = "0x" + BitConverter.ToUInt32(val_data, 0).ToString("X8");
                            break;
                        case (int)(ICP_Base_Data_Types.FBIE_ID):
                            val_string = ToFriendly_FBIE_ID((FBIE_ID)BitConverter.ToUInt16(val_data, 0));
                            break;
                        case (int)(ICP_Base_Data_Types.IPV4_ADDR):
                        case (int)(ICP_Base_Data_Types.SUBNETMASK):
                            // The bytes are reversed before building the address. Example: stored
                            // bytes 01 00 A8 C0 print as 192.168.0.1.
                            val_string = new System.Net.IPAddress(val_data.Reverse().ToArray()).ToString();
                            break;
                        case (int)(ICP_Base_Data_Types.MAC_ADDR):
                            // All bytes are joined, so the MAC text uses whatever length the
                            // buffer has. Example: six bytes give 00-1A-2B-3C-4D-5E.
                            val_string = string.Join("-", val_data.Select(b => string.Format("{0:X2}", b)));
                            break;
                        case (int)(ICP_Base_Data_Types.IPV6_ADDR):
                            val_string = new System.Net.IPAddress(val_data).ToString();
                            break;
                        default:
                            break;
                    }
                    break;

                // handle the advanced array types
                case (UInt16)(ICP_Advanced_Data_Types.ETG_ARRAY):
                case (UInt16)(ICP_Advanced_Data_Types.ICP_ARRAY):
                    {
                        string datatype_base = "";
                        str_data_type = ((ICP_Advanced_Data_Types)(data_type & 0xFF00)).ToString() + " of ";
                        // The element length comes from the low byte. A base type with no fixed
                        // size returns 0 and is rejected by the check below, which also prevents a
                        // modulo by zero.
                        int element_length = GetBaseDataTypeLength((ICP_Base_Data_Types)((int)data_type & 0xFF));
                        if(element_length == 0 || val_data.Length % element_length != 0)
                        {
                            val_string = "Array length is not a multiple of given data type.";
                            return 1;
                        }
                        else
                        {
                            val_string = "{";
                            // Each element is formatted recursively as its base type. Example: an
                            // INT16 array of 6 bytes gives three values, shown as "{1, 2, 3}".
                            for (int array_pos = 0; array_pos < val_data.Length; array_pos += element_length)
                            {
                                string temp_val_string = "";
                                ICP_Datatype_2_String(val_data.Skip(array_pos).Take(element_length).ToArray(), (short)(((int)data_type) & 0xFF), out temp_val_string, out datatype_base);
                                val_string += temp_val_string + ", ";
                            }
                            // Removes the trailing ", " left after the last element. An empty
                            // buffer yields "{}", and datatype_base stays empty in that case.
                            val_string = val_string.TrimEnd(',', ' ');
                            val_string += "}";

                            str_data_type += datatype_base;
                        }
                        break;
                    }
                case (UInt16)(ICP_Advanced_Data_Types.STRUCT):
                case (UInt16)(ICP_Advanced_Data_Types.UNION):
                case (UInt16)(ICP_Advanced_Data_Types.CONTAINER):
                    // These types are not decoded; callers receive code 10 together with the type
                    // name.
                    str_data_type = ((ICP_Advanced_Data_Types)(data_type)).ToString();
                    val_string = "Datatype not yet implemented!";
                    return 10;

                case (UInt16)(ICP_Advanced_Data_Types.ASCIISTRING):
                    str_data_type = ICP_Advanced_Data_Types.ASCIISTRING.ToString();
                    val_string = Encoding.ASCII.GetString(val_data);
                    break;
                case (UInt16)(ICP_Advanced_Data_Types.UTF8STRING):
                    str_data_type = ICP_Advanced_Data_Types.UTF8STRING.ToString();
                    val_string = Encoding.UTF8.GetString(val_data);
                    break;

                default:
                    // Unknown high bytes are reported as UNDEFINED and still return 0, with an
                    // empty value.
                    str_data_type = ICP_Base_Data_Types.UNDEFINED.ToString();
                    break;  // undefined datatype --> nothing to do
            }

            // everything went well
            return 0;
        }

        /// <summary>
        /// Function to return the length of a given ICP base datatype
        /// </summary>
        /// <param name="data_type">Base datatype</param>
        /// <returns>length in bytes of given datatype</returns>
        public static UInt16 GetBaseDataTypeLength(ICP_Base_Data_Types data_type)
        {
            switch (data_type)
            {
                case (ICP_Base_Data_Types.BOOL):
                case (ICP_Base_Data_Types.INT8):
                case (ICP_Base_Data_Types.UINT8):
                case (ICP_Base_Data_Types.BIT8):
                case (ICP_Base_Data_Types.CHAR):
                    return 1;
                case (ICP_Base_Data_Types.INT16):
                case (ICP_Base_Data_Types.UINT16):
                case (ICP_Base_Data_Types.BIT16):
                case (ICP_Base_Data_Types.DATATYPE_ID):
                case (ICP_Base_Data_Types.FBIE_ID):
                case (ICP_Base_Data_Types.FBIE_DIAGNOSIS_ID_16):
                case (ICP_Base_Data_Types.FBIE_VENDOR_ID):
                    return 2;
                case (ICP_Base_Data_Types.INT32):
                case (ICP_Base_Data_Types.UINT32):
                case (ICP_Base_Data_Types.REAL32):
                case (ICP_Base_Data_Types.BIT32):
                case (ICP_Base_Data_Types.ENUM_ID):
                case (ICP_Base_Data_Types.ICP_DIAGNOSIS_ID):
                case (ICP_Base_Data_Types.FBIE_DIAGNOSIS_ID_32):
                case (ICP_Base_Data_Types.FBIE_DEVICE_ID):
                case (ICP_Base_Data_Types.IPV4_ADDR):
                case (ICP_Base_Data_Types.SUBNETMASK):
                    return 4;
                case (ICP_Base_Data_Types.MAC_ADDR):
                    return 6;
                case (ICP_Base_Data_Types.BIT64):
                case (ICP_Base_Data_Types.REAL64):
                case (ICP_Base_Data_Types.INT64):
                case (ICP_Base_Data_Types.UINT64):
                case (ICP_Base_Data_Types.ICP_TIMESTAMP):
                    return 8;
                case (ICP_Base_Data_Types.IEEE1588_80BIT_TIMESTAMP):
                    return 12;
                case (ICP_Base_Data_Types.IPV6_ADDR):
                    return 16;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Display names for fieldbus interface IDs; any ID not listed here falls back to the enum
        /// name.
        /// </summary>
        public static string ToFriendly_FBIE_ID(FBIE_ID fbie_id)
        {
            switch (fbie_id)
            {
                case FBIE_ID.EtherNet_IP: return "EtherNet/IP";
                case FBIE_ID.Sercos_III: return "Sercos III";
                case FBIE_ID.CC_Link: return "CC-Link";
                case FBIE_ID.CC_IE: return "CC-IE";
                case FBIE_ID.ZalleviaCPXCBUS: return "Zallevia CPX Classic";
                case FBIE_ID.HARTProtocol: return "HART Protocol";
                case FBIE_ID.IO_Link: return "IO-Link";
                case FBIE_ID.OPCUA: return "OPC UA";
                case FBIE_ID.AS_i: return "AS-i";
                case FBIE_ID.I_Port: return "I-Port";
                case FBIE_ID.ZalleviaAP: return "Zallevia AP";
                case FBIE_ID.ZalleviaMPASCBUS: return "Zallevia MPA-S CBUS";
                case FBIE_ID.ZalleviaVTSACBUS: return "Zallevia VTSA CBUS";
                case FBIE_ID.ZalleviaVTUXAP: return "Zallevia VTUX AP";
                default: return fbie_id.ToString();
            }
        }
    }
}

/*
 * Holds one device parameter for a view: its metadata, its value as text or as an enum entry, and
 * per-instance copies of that value, and moves the value to and from a module over the ENGP
 * client. The instance arrays RawDataInstances and SelectedValueInstances are indexed by the
 * position of SelectedInstance within Instances. Choosing an instance copies that slot into
 * RawData and SelectedValue, and editing either property writes back into the same slot.
 * ReadAPParam fetches bytes and decodes them by ParamType into RawData, SelectedValue or
 * IPAddress, while WriteParam and GetRawData run the reverse encoding. Both commands need the
 * network view model given to the second constructor, open the client with Init before a transfer
 * and Close it once the transfer has been tried, and report 0, 1 or 2 through their status
 * properties.
 */
using AP_Tool.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Xml.Serialization;

namespace AP_Tool.ObjectModels
{
    public partial class ParameterApdd : ObservableObject
    {
        /// <summary>
        /// Supplies the client, the connection options, the selected module index and the log sink.
        /// It stays null with the parameterless constructor, which makes both commands return at
        /// once and sends log messages to the console.
        /// </summary>
        private APNetworkViewModel ap_network_model = null;
        public ParameterApdd()
        {
        }

        /// <summary>
        /// Binds the parameter to the network view model that every read, write and non-console log
        /// entry goes through.
        /// </summary>
        public ParameterApdd(APNetworkViewModel model)
        {
            this.ap_network_model = model;
        }

		/// <summary>
		/// Unlike the other setters in this class, IsVisible raises PropertyChanged only when the
		/// value really changes; the rest notify on every assignment, even with an equal value.
		/// </summary>
		private bool _is_visible = false;

		public bool IsVisible
		{
			get { return _is_visible; }
			set { if (value != this._is_visible) { _is_visible = value; OnPropertyChanged(nameof(this.IsVisible)); } }
		}

		private String _param_name = "";

		public String ParamName
		{
			get { return _param_name; }
			set { _param_name = value; OnPropertyChanged(nameof(this.ParamName)); }
		}

		/// <summary>
		/// Chooses the encoding in GetRawData, WriteParam and ReadAPParam. APDD_ENUM hands the
		/// width to EnumParamType, and any type without its own case falls to the hex text format.
		/// </summary>
		private APDDParamDataType _param_type = APDDParamDataType.APDD_UNKNOWN;

		public APDDParamDataType ParamType
		{
			get { return _param_type; }
			set { _param_type = value; OnPropertyChanged(nameof(this.ParamType)); }
		}

		private bool _is_startup_parameter = false;

		public bool IsStartupParameter
		{
			get { return _is_startup_parameter; }
			set { _is_startup_parameter = value; OnPropertyChanged(nameof(this.IsStartupParameter)); }
		}

		private bool _is_fieldbus_parameter = false;

		public bool IsFieldbusParameter
		{
			get { return _is_fieldbus_parameter; }
			set { _is_fieldbus_parameter = value; OnPropertyChanged(nameof(this.IsFieldbusParameter)); }
		}

        /// <summary>
        /// Read only when ParamType is APDD_ENUM; it sets the byte width and signedness of the enum
        /// number on the wire, so APDD_UINT16 means two bytes and APDD_INT64 eight.
        /// </summary>
        private APDDParamDataType _enum_param_type = APDDParamDataType.APDD_UNKNOWN;

        public APDDParamDataType EnumParamType
		{
			get { return _enum_param_type; }
			set { _enum_param_type = value; OnPropertyChanged(nameof(this.EnumParamType)); }
		}

        /// <summary>
        /// Candidate enum entries. ReadAPParam picks the entry whose Value equals the decoded
        /// number, so a device value with no entry here ends up as a null selection.
        /// </summary>
        private ObservableCollection<ParameterTuple> _param_values = null;

        public ObservableCollection<ParameterTuple> ParamValues
		{
			get { return _param_values; }
			set { _param_values = value; OnPropertyChanged(nameof(this.ParamValues)); }
		}

        private ParameterTuple _selected_value = null;

        public ParameterTuple SelectedValue
        {
			get { return _selected_value; }
			set
			{
                // Besides storing the value, the setter mirrors it into SelectedValueInstances at
                // the slot of the current instance, found by its position in Instances rather than
                // by its number. With Instances {5, 7} and SelectedInstance 7 the value lands in
                // slot 1; if the instance is not listed or the array is too short, only the field
                // changes.
                _selected_value = value;
                if (this.Instances != null)
                {
                    int idx = this.Instances.IndexOf(this._selected_instance);
                    if ((this.SelectedValueInstances != null) && (idx != -1) && (this.SelectedValueInstances.Count() > idx))
                    {
                        this.SelectedValueInstances[this.Instances.IndexOf(this._selected_instance)] = this._selected_value;
                    }
                }
                OnPropertyChanged(nameof(this.SelectedValue));

            }
        }

        /// <summary>
        /// One entry per position in Instances. A null entry is left alone when its instance is
        /// chosen, so SelectedValue keeps the value of the previously chosen instance.
        /// </summary>
        private ParameterTuple[] _selected_value_instances = null;

        public ParameterTuple[] SelectedValueInstances
		{
			get { return _selected_value_instances; }
			set { _selected_value_instances = value; OnPropertyChanged(nameof(this.SelectedValueInstances)); }
		}

		private bool _is_writable = false;

		public bool IsWritable
		{
			get { return _is_writable; }
			set { _is_writable = value; OnPropertyChanged(nameof(this.IsWritable)); }
		}

		/// <summary>
		/// Element count. Above 1, every type except APDD_CHAR is handled as a byte array in hex
		/// text; for APDD_CHAR it is the fixed byte size of the string buffer.
		/// </summary>
		private uint _array_length = 0;

		public uint ArrayLength
		{
			get { return _array_length; }
			set { _array_length = value; OnPropertyChanged(nameof(this.ArrayLength)); }
		}

		/// <summary>
		/// Instance numbers the parameter exposes; the order of this list defines the slot index
		/// used in RawDataInstances and SelectedValueInstances.
		/// </summary>
		private ObservableCollection<ushort> _instances = null;

		public ObservableCollection<ushort> Instances
		{
			get { return _instances; }
			set { _instances = value; OnPropertyChanged(nameof(this.Instances)); }
		}

		private ushort _selected_instance = 0;

		public ushort SelectedInstance
        {
			get { return _selected_instance; }
			set
			{
                // The field is assigned first so that the RawData and SelectedValue setters called
                // below look up the slot of the new instance; with Instances {5, 7} and value 7,
                // slot 1 of both arrays is loaded.
                _selected_instance = value;
                if (this.Instances != null)
                {
                    int idx = this.Instances.IndexOf(this._selected_instance);
                    if (idx != -1)
                    {
                        if ((this.RawDataInstances != null) && (this.RawDataInstances.Count() > idx)
                            && (this.RawDataInstances[idx] != null))
                        {
                            // Going through the RawData setter also writes the same string back
                            // into slot idx and notifies the view. A null slot is skipped, leaving
                            // the text of the previous instance on screen.
                            this.RawData = this.RawDataInstances[idx];
                        }

                        if ((this.SelectedValueInstances != null) && (this.SelectedValueInstances.Count() > idx)
                            && (this.SelectedValueInstances[idx] != null))
                        {
                            // Loaded after RawData; its setter likewise writes the same entry back
                            // into slot idx.
                            this.SelectedValue = this.SelectedValueInstances[idx];
                        }
                    }
                    else
                    {
                        // An instance number missing from Instances still replaces the field but
                        // skips the change notification, so bound views keep showing the old
                        // instance.
                        return;
                    }
                }
                // Also reached when Instances is null; the number is then stored and announced
                // with nothing loaded.
                OnPropertyChanged(nameof(this.SelectedInstance));

            }
        }

        /// <summary>
        /// Text form of each instance's value in the same formats RawData uses. GetRawData encodes
        /// one slot of this array without touching RawData.
        /// </summary>
        private String[] _raw_data_instances = null;

        public String[] RawDataInstances
		{
			get { return _raw_data_instances; }
			set { _raw_data_instances = value; OnPropertyChanged(nameof(this.RawDataInstances)); }
		}

		/// <summary>
		/// Placeholder text until a read or an edit replaces it. WriteParam cannot encode it as a
		/// number, a boolean or hex tokens ("no" is too short for Substring(2, 2)), so such a write
		/// ends with status 2.
		/// </summary>
		private String _raw_data = "no data yet available";

    	public String RawData
		{
			get { return _raw_data; }
			set
			{
				// Same write-back as SelectedValue: the text is copied into RawDataInstances at
				// the slot of the current instance when that slot exists.
				_raw_data = value;
                if (this.Instances != null)
                {
                    int idx = this.Instances.IndexOf(this._selected_instance);
                    if ((this.RawDataInstances != null) && (idx != -1) && (this.RawDataInstances.Count() > idx))
                    {
                        this.RawDataInstances[this.Instances.IndexOf(this._selected_instance)] = this._raw_data;
                    }
                }
                OnPropertyChanged(nameof(this.RawData));

            }
        }

        private IPAddress _ip_address = null;

        /// <summary>
        /// Carries the value of APDD_IP_ADDR parameters instead of RawData. XmlIgnore keeps it out
        /// of XML serialization, so it is only filled by ReadAPParam or by code that sets it
        /// directly.
        /// </summary>
        [XmlIgnore]
        public IPAddress IPAddress
        {
            get { return _ip_address; }
            set { _ip_address = value; OnPropertyChanged(nameof(this.IPAddress)); }
        }

		/// <summary>
		/// Encodes the stored text of one instance slot into device bytes without any I/O. Instance
		/// is a position in RawDataInstances and SelectedValueInstances, not an instance number.
		/// Any exception, from bad text, an out-of-range position or a null array, makes it return
		/// null, and an enum width without a converter also leaves the result null.
		/// </summary>
		public byte[] GetRawData(int Instance)
        {
			byte[] tmpArray = null;
            try
            {
                // Multi-element values are parsed from text such as "0x0a 0xff": TrimEnd drops
                // trailing blanks, the text is split on single spaces, and characters 2 and 3 of
                // each token are read as hex, giving [10, 255].
                if ((this.ArrayLength > 1) && (this.ParamType != APDDParamDataType.APDD_CHAR))
                {
                   String[] tmpString = this.RawDataInstances[Instance].TrimEnd().Split(' ');
                   tmpArray = new byte[tmpString.Length];
                    for (int i = 0; i < tmpString.Length; i++)
                    {
                        // Two hex digits are at most 255, so the byte cast keeps the value. A
                        // token shorter than four characters, or the empty token left by a double
                        // space, makes Substring throw and the method returns null.
                        tmpArray[i] = (byte)Convert.ToUInt16(tmpString[i].Substring(2, 2), 16);
                    }
                }
                else
                {
                    switch (this.ParamType)
                    {
                        case APDDParamDataType.APDD_CHAR:
                            //Process String input
                            byte[] charBytes = System.Text.Encoding.ASCII.GetBytes(this.RawDataInstances[Instance]);
                            // The result is always ArrayLength bytes. Shorter text is zero-padded,
                            // so ArrayLength 4 and "AB" give [65, 66, 0, 0]; longer text is cut to
                            // ArrayLength with a warning. Encoding.ASCII turns characters above
                            // 127 into '?'.
                            tmpArray = new byte[this.ArrayLength];
                            if (tmpArray.Length >= charBytes.Length)
                            {
                                Array.Copy(charBytes, tmpArray, charBytes.Length);
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Warning, "Size of char array exceeds length for parameter id " + this.ParamId.ToString() + ". Trim array length to " + tmpArray.Length.ToString() + ".");
                                Array.Copy(charBytes, tmpArray, tmpArray.Length);
                            }
                            break;
                        // Enum numbers come from SelectedValueInstances[Instance].Value in the
                        // width that EnumParamType gives. A missing or null slot is logged as a
                        // warning, and the module index in that message falls back to 0 when there
                        // is no network model.
                        case APDDParamDataType.APDD_ENUM:
                            switch (this.EnumParamType)
                            {
                                case APDDParamDataType.APDD_UINT8:
                                    // Only the UINT8 case allocates before the check, so a missing
                                    // slot yields one zero byte here, while the other widths
                                    // return null.
                                    tmpArray = new byte[1];
                                    // Count() on a null SelectedValueInstances throws, and the
                                    // outer catch turns that into a null result.
                                    if ((this.SelectedValueInstances.Count() > Instance) && (this.SelectedValueInstances[Instance] != null))
                                    {
                                        tmpArray[0] = (byte)this.SelectedValueInstances[Instance].Value;
                                    }
                                    else
                                    {
                                        CreateLogEntry(LogLevel.Warning, "Instance for ENUM parameter not available or null for parameter " + this.ParamId.ToString() 
                                            + " with ENUM type " 
                                            + this.EnumParamType.ToString() 
                                            + " for module with index " 
                                            + (this.ap_network_model?.SelectedItem.APIndex ?? 0).ToString());
                                    }
                                    break;
                                // In the cases below the cast fixes which GetBytes overload runs
                                // and so the byte count: 2 bytes for Int16, 4 for Int32 and
                                // UInt32, 8 for Int64 and UInt64.
                                case APDDParamDataType.APDD_INT16:
                                    if ((this.SelectedValueInstances.Count() > Instance) && (this.SelectedValueInstances[Instance] != null))
                                    {
                                        // BitConverter writes in the host's byte order, so on a
                                        // little-endian host the value 300 becomes [0x2C, 0x01].
                                        tmpArray = BitConverter.GetBytes((Int16)this.SelectedValueInstances[Instance].Value); //Create Byte array/string collection from value
                                    }
                                    else
                                    {
                                        CreateLogEntry(LogLevel.Warning, "Instance for ENUM parameter not available or null for parameter " + this.ParamId.ToString()
                                            + " with ENUM type "
                                            + this.EnumParamType.ToString()
                                            + " for module with index "
                                            + (this.ap_network_model?.SelectedItem.APIndex ?? 0).ToString());
                                    }
                                    break;
                                case APDDParamDataType.APDD_UINT16:
                                    if ((this.SelectedValueInstances.Count() > Instance) && (this.SelectedValueInstances[Instance] != null))
                                    {
                                        tmpArray = BitConverter.GetBytes(this.SelectedValueInstances[Instance].Value); //Create Byte array/string collection from value
                                    }
                                    else
                                    {
                                        CreateLogEntry(LogLevel.Warning, "Instance for ENUM parameter not available or null for parameter " + this.ParamId.ToString()
                                            + " with ENUM type "
                                            + this.EnumParamType.ToString()
                                            + " for module with index "
                                            + (this.ap_network_model?.SelectedItem.APIndex ?? 0).ToString());
                                    }
                                    break;
                                case APDDParamDataType.APDD_INT32:
                                    if ((this.SelectedValueInstances.Count() > Instance) && (this.SelectedValueInstances[Instance] != null))
                                    {
                                        tmpArray = BitConverter.GetBytes((Int32)this.SelectedValueInstances[Instance].Value); //Create Byte array/string collection from value
                                    }
                                    else
                                    {
                                        CreateLogEntry(LogLevel.Warning, "Instance for ENUM parameter not available or null for parameter " + this.ParamId.ToString()
                                            + " with ENUM type "
                                            + this.EnumParamType.ToString()
                                            + " for module with index "
                                            + (this.ap_network_model?.SelectedItem.APIndex ?? 0).ToString());
                                    }
                                    break;
                                case APDDParamDataType.APDD_UINT32:
                                    if ((this.SelectedValueInstances.Count() > Instance) && (this.SelectedValueInstances[Instance] != null))
                                    {
                                        tmpArray = BitConverter.GetBytes((UInt32)this.SelectedValueInstances[Instance].Value); //Create Byte array/string collection from value
                                    }
                                    else
                                    {
                                        CreateLogEntry(LogLevel.Warning, "Instance for ENUM parameter not available or null for parameter " + this.ParamId.ToString()
                                            + " with ENUM type "
                                            + this.EnumParamType.ToString()
                                            + " for module with index "
                                            + (this.ap_network_model?.SelectedItem.APIndex ?? 0).ToString());
                                    }
                                    break;
                                case APDDParamDataType.APDD_UINT64:
                                    if ((this.SelectedValueInstances.Count() > Instance) && (this.SelectedValueInstances[Instance] != null))
                                    {
                                        tmpArray = BitConverter.GetBytes((UInt64)this.SelectedValueInstances[Instance].Value); //Create Byte array/string collection from value
                                    }
                                    else
                                    {
                                        CreateLogEntry(LogLevel.Warning, "Instance for ENUM parameter not available or null for parameter " + this.ParamId.ToString()
                                            + " with ENUM type "
                                            + this.EnumParamType.ToString()
                                            + " for module with index "
                                            + (this.ap_network_model?.SelectedItem.APIndex ?? 0).ToString());
                                    }
                                    break;
                                case APDDParamDataType.APDD_INT64:
                                    if ((this.SelectedValueInstances.Count() > Instance) && (this.SelectedValueInstances[Instance] != null))
                                    {
                                        tmpArray = BitConverter.GetBytes((Int64)this.SelectedValueInstances[Instance].Value); //Create Byte array/string collection from value
                                    }
                                    else
                                    {
                                        CreateLogEntry(LogLevel.Warning, "Instance for ENUM parameter not available or null for parameter " + this.ParamId.ToString()
                                            + " with ENUM type "
                                            + this.EnumParamType.ToString()
                                            + " for module with index "
                                            + (this.ap_network_model?.SelectedItem.APIndex ?? 0).ToString());
                                    }
                                    break;
                                // Any other EnumParamType is logged as an error and leaves the
                                // result null.
                                default:
                                    //Missing parameter type
                                    CreateLogEntry(LogLevel.Error, "Missing convert function for ENUM parameter " + this.ParamId.ToString() + " with ENUM type " + this.EnumParamType.ToString() + " for module with index " + (this.ap_network_model?.SelectedItem.APIndex ?? 0).ToString());
                                    break;
                            }
                            break;
                        case APDDParamDataType.APDD_BOOL:
                            tmpArray = new byte[1];
                            // Boolean.Parse accepts "true" or "false" in any letter case with
                            // surrounding blanks, giving 1 or 0; other text throws and the method
                            // returns null.
                            tmpArray[0] = Convert.ToByte(Boolean.Parse(this.RawDataInstances[Instance]));
                            break;
                        case APDDParamDataType.APDD_INT16:
                            // Int16.Parse throws on text outside -32768..32767 or on non-numeric
                            // text, which makes the method return null; the other numeric cases
                            // behave the same within their own ranges.
                            tmpArray = BitConverter.GetBytes(Int16.Parse(this.RawDataInstances[Instance]));
                            if (tmpArray.Length > 2)
                            {
                                Array.Resize(ref tmpArray, 2);
                            }                           
                            break;
                        case APDDParamDataType.APDD_INT32:
                            tmpArray = BitConverter.GetBytes(Int32.Parse(this.RawDataInstances[Instance]));
                            if (tmpArray.Length > 4)
                            {
                                Array.Resize(ref tmpArray, 4);
                            }
                            break;
                        case APDDParamDataType.APDD_UINT8:
                            tmpArray = new byte[1];
                            // Byte.Parse accepts 0..255, and the value is stored directly as the
                            // single byte.
                            tmpArray[0] = Byte.Parse(this.RawDataInstances[Instance]);
                            if (tmpArray.Length > 1)
                            {
                                Array.Resize(ref tmpArray, 1);
                            }
                            break;
                        case APDDParamDataType.APDD_UINT16:
                            tmpArray = BitConverter.GetBytes(UInt16.Parse(this.RawDataInstances[Instance]));
                            if (tmpArray.Length > 2)
                            {
                                Array.Resize(ref tmpArray, 2);
                            }
                            break;
                        case APDDParamDataType.APDD_UINT32:
                            tmpArray = BitConverter.GetBytes(UInt32.Parse(this.RawDataInstances[Instance]));
                            if (tmpArray.Length > 4)
                            {
                                Array.Resize(ref tmpArray, 4);
                            }
                            break;
                        case APDDParamDataType.APDD_UINT64:
                            // UInt64 values take eight bytes in host byte order.
                            tmpArray = BitConverter.GetBytes(UInt64.Parse(this.RawDataInstances[Instance]));
                            if (tmpArray.Length > 8)
                            {
                                Array.Resize(ref tmpArray, 8);
                            }
                            break;
                        // Every other type, including APDD_IP_ADDR and APDD_UNKNOWN, is read as
                        // space-separated hex tokens in the same format as multi-element arrays.
                        default:
                            //default will handle output as HEX
                            string[] tmpString = this.RawDataInstances[Instance].TrimEnd().Split(' ');
                            tmpArray = new byte[tmpString.Length];
                            for (int i = 0; i < tmpString.Length; i++)
                            {
                                tmpArray[i] = (byte)Convert.ToUInt16(tmpString[i].Substring(2, 2), 16);
                            }
                            break;
                    }
                }
            }
            catch
            {
                // Every failure in the conversion above surfaces to the caller only as this null,
                // with no log entry of its own.
                tmpArray = null;
            }

			return tmpArray;
        }

        /// <summary>
        /// Sent to the device with every read and write and quoted in every log message about this
        /// parameter.
        /// </summary>
        private UInt32 _param_id = 0;

        public UInt32 ParamId
        {
            get { return _param_id; }
            set { _param_id = value; OnPropertyChanged(nameof(this.ParamId)); }
        }

        /// <summary>
        /// Write outcome for the view: 0 before the first write and while a write starts, 1 after
        /// success or when there was nothing to send, 2 after a failed Init, a rejected write or
        /// any exception.
        /// </summary>
        private int _paramwritestatus = 0;

        public int ParamWriteStatus
        {
            get { return _paramwritestatus; }
            set { _paramwritestatus = value; OnPropertyChanged(nameof(this.ParamWriteStatus)); }
        }

        [RelayCommand]
        public void WriteParam()
        {
            ENGPv2_Handling.CertificationInfo certInfo = default(ENGPv2_Handling.CertificationInfo);
            // Without a model or client the command returns at once and leaves ParamWriteStatus
            // unchanged.
            if ((this.ap_network_model == null) || (this.ap_network_model.ENGPClient == null))
            {
                return;
            }

            // Reset before any I/O so bindings see the status drop to 0 and then move to the
            // outcome.
            ParamWriteStatus = 0;
            
            byte[] tmpArray = null;
            String retString = "";

            //Write parameter
			try
			{
                // Init must return 0 before any transfer; otherwise retString carries its reason
                // into the log entry below.
                if (this.ap_network_model.ENGPClient.Init(this.ap_network_model.DevMode, ref retString, this.ap_network_model.ENGTOption, ref certInfo)== 0)
                {
                    // Same decision as in GetRawData, applied to the current RawData text; the hex
                    // format matches the text ReadAPParam produces, so a read value can be written
                    // back unchanged.
                    if ((this.ArrayLength > 1) && (this.ParamType != APDDParamDataType.APDD_CHAR))
                    {
                        String[] tmpString = this.RawData.TrimEnd().Split(' ');
                        tmpArray = new byte[tmpString.Length];
                        for (int i = 0; i < tmpString.Length; i++)
                        {
                            tmpArray[i] = (byte)Convert.ToUInt16(tmpString[i].Substring(2, 2), 16);
                        }
                    }
                    else
                    {
                        switch (this.ParamType)
                        {
                            case APDDParamDataType.APDD_CHAR:
                                //Process String input
                                tmpArray = System.Text.Encoding.ASCII.GetBytes(this.RawData);
                                // The buffer is ArrayLength bytes, zero-padded or cut with a
                                // warning as in GetRawData. With ArrayLength 0 the buffer is
                                // empty, so the write below is skipped.
                                tmpArray = new byte[this.ArrayLength];
                                if (tmpArray.Length >= System.Text.Encoding.ASCII.GetBytes(this.RawData).Length)
                                {
                                    Array.Copy(System.Text.Encoding.ASCII.GetBytes(this.RawData), tmpArray, System.Text.Encoding.ASCII.GetBytes(this.RawData).Length);
                                }
                                else
                                {
                                    CreateLogEntry(LogLevel.Warning, "Size of char array exceeds length for parameter id " + this.ParamId.ToString() + ". Trim array length to " + tmpArray.Length.ToString() + ".");
                                    Array.Copy(System.Text.Encoding.ASCII.GetBytes(this.RawData), tmpArray, tmpArray.Length);
                                }
                                break;
                            case APDDParamDataType.APDD_ENUM:
                                // Encodes SelectedValue in the width EnumParamType gives; a null
                                // SelectedValue throws and ends with status 2.
                                switch (this.EnumParamType)
                                {
                                    case APDDParamDataType.APDD_UINT8:
                                        tmpArray = new byte[1];
                                        tmpArray[0] = (byte)this.SelectedValue.Value;
                                        break;
                                    case APDDParamDataType.APDD_INT16:
                                        tmpArray = BitConverter.GetBytes((Int16)this.SelectedValue.Value); //Create Byte array/string collection from value
                                        break;
                                    case APDDParamDataType.APDD_UINT16:
                                        tmpArray = BitConverter.GetBytes((UInt16)this.SelectedValue.Value); //Create Byte array/string collection from value
                                        break;
                                    case APDDParamDataType.APDD_INT32:
                                        tmpArray = BitConverter.GetBytes((Int32)this.SelectedValue.Value); //Create Byte array/string collection from value
                                        break;
                                    case APDDParamDataType.APDD_UINT32:
                                        tmpArray = BitConverter.GetBytes((UInt32)this.SelectedValue.Value); //Create Byte array/string collection from value
                                        break;
                                    case APDDParamDataType.APDD_UINT64:
                                        tmpArray = BitConverter.GetBytes((UInt64)this.SelectedValue.Value); //Create Byte array/string collection from value
                                        break;
                                    case APDDParamDataType.APDD_INT64:
                                        tmpArray = BitConverter.GetBytes((Int64)this.SelectedValue.Value); //Create Byte array/string collection from value
                                        break;
                                    default:
                                        // An unsupported enum width leaves tmpArray null, which
                                        // skips the write below.
                                        CreateLogEntry(LogLevel.Error, "Missing convert function for ENUM parameter " + this.ParamId.ToString() + " with ENUM type " + this.EnumParamType.ToString() + " for module with index " + this.ap_network_model.SelectedItem.APIndex.ToString());
                                        break;
                                }
                                break;
                            case APDDParamDataType.APDD_BOOL:
                                tmpArray = new byte[1];
                                tmpArray[0] = Convert.ToByte(Boolean.Parse(this.RawData));
                                break;
                            case APDDParamDataType.APDD_INT16:
                                tmpArray = BitConverter.GetBytes(Int16.Parse(this.RawData));
                                if (tmpArray.Length > 2)
                                {
                                    Array.Resize(ref tmpArray, 2);
                                }
                                break;
                            case APDDParamDataType.APDD_INT32:
                                tmpArray = BitConverter.GetBytes(Int32.Parse(this.RawData));
                                if (tmpArray.Length > 4)
                                {
                                    Array.Resize(ref tmpArray, 4);
                                }
                                break;
                            case APDDParamDataType.APDD_UINT8:
                                tmpArray = new byte[1];
                                tmpArray[0] = Byte.Parse(this.RawData);
                                if (tmpArray.Length > 1)
                                {
                                    Array.Resize(ref tmpArray, 1);
                                }
                                break;
                            case APDDParamDataType.APDD_UINT16:
                                tmpArray = BitConverter.GetBytes(UInt16.Parse(this.RawData));
                                if (tmpArray.Length > 2)
                                {
                                    Array.Resize(ref tmpArray, 2);
                                }
                                break;
                            case APDDParamDataType.APDD_UINT32:
                                tmpArray = BitConverter.GetBytes(UInt32.Parse(this.RawData));
                                if (tmpArray.Length > 4)
                                {
                                    Array.Resize(ref tmpArray, 4);
                                }
                                break;
                            case APDDParamDataType.APDD_IP_ADDR:
                                tmpArray = System.Linq.Enumerable.Reverse(BitConverter.GetBytes((BitConverter.ToUInt32(this.IPAddress.GetAddressBytes(), 0)))).ToArray();
                                if (tmpArray.Length > 4)
                                {
                                    Array.Resize(ref tmpArray, 4);
                                }
                                break;
                            case APDDParamDataType.APDD_UINT64:
                                tmpArray = BitConverter.GetBytes(UInt64.Parse(this.RawData));
                                if (tmpArray.Length > 8)
                                {
                                    Array.Resize(ref tmpArray, 8);
                                }
                                break;
                            default:
                                //default will handle output as HEX
                                string[] tmpString = this.RawData.TrimEnd().Split(' ');
                                tmpArray = new byte[tmpString.Length];
                                for (int i = 0; i < tmpString.Length; i++)
                                {
                                    tmpArray[i] = (byte)Convert.ToUInt16(tmpString[i].Substring(2, 2), 16);
                                }
                                break;
                        }
                    }

                    // Only a non-empty encoding is sent. SelectedInstance goes to the device as
                    // the instance number itself, not as a slot index.
                    if (tmpArray != null && tmpArray.Length > 0)
                    {
                        if (this.ap_network_model.ENGPClient.WriteAPParameter(this.ap_network_model.SelectedItem.APIndex, this.ParamId, this.SelectedInstance, tmpArray, out retString) != 0)
                        {
                            ParamWriteStatus = 2;
                            // retString holds the client's reason for rejecting the write and is
                            // appended to the message.
                            CreateLogEntry(LogLevel.Error, "Failed to write parameter " + this.ParamId.ToString() + " for module with index " + this.ap_network_model.SelectedItem.APIndex.ToString() + ". " + retString);
                        }
                        else
                        {
                            ParamWriteStatus = 1;
                        }
                    }
                    else
                    {
                        // Nothing to send, as with an unsupported enum width, still reports status
                        // 1.
                        ParamWriteStatus = 1;
                    }
                }
                else
                {
                    // retString here comes from Init and holds its reason for failing.
                    CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + retString);
                    ParamWriteStatus = 2;
                    return;
                }
            }
			catch
			{
				// Parse, encoding and transfer exceptions end here without a log entry; the client
				// is still closed below.
				ParamWriteStatus = 2;
            }

            // Reached after every transfer attempt, successful or not, so each write opens and
            // closes its own connection.
            this.ap_network_model.ENGPClient.Close();
        }

		/// <summary>
		/// 0: no update, 1: update ok, 2: parameter not available
		/// </summary>
		private int _paramreadstatus = 0;

        /// <summary>
        /// Besides an unavailable parameter, 2 also follows a failed Init or an exception while
        /// decoding; decode problems that are only logged still finish with 1.
        /// </summary>
        public int ParamReadStatus
		{
			get { return _paramreadstatus; }
			set { _paramreadstatus = value; OnPropertyChanged(nameof(this.ParamReadStatus)); }
		}

		[RelayCommand]
        public void ReadAPParam()
        {
            ENGPv2_Handling.CertificationInfo certInfo = default(ENGPv2_Handling.CertificationInfo);
            if ((this.ap_network_model == null) || (this.ap_network_model.ENGPClient == null))
            {
                return;
            }
            string retString = "";
            ParamReadStatus = 0;
            //Read parameters
            try
            {
                if (this.ap_network_model.ENGPClient.Init(this.ap_network_model.DevMode, ref retString, this.ap_network_model.ENGTOption, ref certInfo) == 0)
                {
                    byte[] tmpArray = null;

                    // tmpArray is filled by reference. The decoders below expect it to be non-null
                    // and long enough, and a null or too-short array throws into the catch, giving
                    // status 2.
                    if (this.ap_network_model.ENGPClient.ReadAPParameter(this.ap_network_model.SelectedItem.APIndex, this.ParamId, this.SelectedInstance, ref tmpArray, ref retString) != 0)
                    {
                        ParamReadStatus = 2;
                        CreateLogEntry(LogLevel.Error, "Failed to read parameter " + this.ParamId.ToString() + " for module with index " + this.ap_network_model.SelectedItem.APIndex.ToString() + ". " + retString);
                    }
                    else
                    {


                        // Multi-element values become lower-case hex tokens separated by single
                        // spaces, so [10, 255] gives "0x0a 0xff", the format GetRawData and
                        // WriteParam parse back.
                        if ((ArrayLength > 1) && (this.ParamType != APDDParamDataType.APDD_CHAR))
                        {
                            StringBuilder hex = new StringBuilder(tmpArray.Length * 2);
                            foreach (byte b in tmpArray)
                            {
                                hex.AppendFormat("0x{0:x2} ", b);
                            }
                            this.RawData = hex.ToString().TrimEnd();
                        }
                        else
                        {
                            switch (this.ParamType)
                            {
                                case APDDParamDataType.APDD_ENUM:
                                    switch (this.EnumParamType)
                                    {
                                        case APDDParamDataType.APDD_UINT8:
                                            if (tmpArray != null && tmpArray.Length == 1)
                                            {
                                                // FirstOrDefault yields null when no entry matches,
                                                // so an unknown device value clears SelectedValue
                                                // and the current slot of SelectedValueInstances.
                                                this.SelectedValue = this.ParamValues.Where(delegate (ParameterTuple e) { return (Byte)e.Value == tmpArray[0]; }).FirstOrDefault();
                                            }
                                            else
                                            {
                                                // A wrong byte count is only logged: SelectedValue
                                                // keeps its old value and the read still ends with
                                                // status 1.
                                                CreateLogEntry(LogLevel.Error, "Failed convert raw data from parameter " + this.ParamId.ToString() + " for module with index " + this.ap_network_model.SelectedItem.APIndex.ToString());
                                            }
                                            break;
                                        case APDDParamDataType.APDD_INT16:
                                            if (tmpArray != null && tmpArray.Length == 2)
                                            {
                                                // BitConverter reads the bytes in host order, the
                                                // same order WriteParam used to encode them.
                                                Int16 tmpValue = BitConverter.ToInt16(tmpArray, 0);
                                                this.SelectedValue = this.ParamValues.Where(delegate (ParameterTuple e) { return (Int16)e.Value == tmpValue; }).FirstOrDefault();
                                            }
                                            else
                                            {
                                                CreateLogEntry(LogLevel.Error, "Failed to convert raw data from parameter " + this.ParamId.ToString() + " for module with index " + this.ap_network_model.SelectedItem.APIndex.ToString());
                                            }
                                            break;
                                        case APDDParamDataType.APDD_UINT16:
                                            if (tmpArray != null && tmpArray.Length == 2)
                                            {
                                                UInt16 tmpValue = BitConverter.ToUInt16(tmpArray, 0);
                                                this.SelectedValue = this.ParamValues.Where(delegate (ParameterTuple e) { return (UInt16)e.Value == tmpValue; }).FirstOrDefault();
                                            }
                                            else
                                            {
                                                CreateLogEntry(LogLevel.Error, "Failed to convert raw data from parameter " + this.ParamId.ToString() + " for module with index " + this.ap_network_model.SelectedItem.APIndex.ToString());
                                            }
                                            break;
                                        case APDDParamDataType.APDD_INT32:
                                            if (tmpArray != null && tmpArray.Length == 4)
                                            {
                                                Int32 tmpValue = BitConverter.ToInt32(tmpArray, 0);
                                                this.SelectedValue = this.ParamValues.Where(delegate (ParameterTuple e) { return (Int32)e.Value == tmpValue; }).FirstOrDefault();
                                            }
                                            else
                                            {
                                                CreateLogEntry(LogLevel.Error, "Failed to convert raw data from parameter " + this.ParamId.ToString() + " for module with index " + this.ap_network_model.SelectedItem.APIndex.ToString());
                                            }
                                            break;
                                        case APDDParamDataType.APDD_UINT32:
                                            if (tmpArray != null && tmpArray.Length == 4)
                                            {
                                                UInt32 tmpValue = BitConverter.ToUInt32(tmpArray, 0);
                                                this.SelectedValue = this.ParamValues.Where(delegate (ParameterTuple e) { return (UInt32)e.Value == tmpValue; }).FirstOrDefault();
                                            }
                                            else
                                            {
                                                CreateLogEntry(LogLevel.Error, "Failed to convert raw data from parameter " + this.ParamId.ToString() + " for module with index " + this.ap_network_model.SelectedItem.APIndex.ToString());
                                            }
                                            break;
                                        case APDDParamDataType.APDD_UINT64:
                                            if (tmpArray != null && tmpArray.Length == 8)
                                            {
                                                UInt64 tmpValue = BitConverter.ToUInt64(tmpArray, 0);
                                                this.SelectedValue = this.ParamValues.Where(delegate (ParameterTuple e) { return (UInt64)e.Value == tmpValue; }).FirstOrDefault();
                                            }
                                            else
                                            {
                                                CreateLogEntry(LogLevel.Error, "Failed to convert raw data from parameter " + this.ParamId.ToString() + " for module with index " + this.ap_network_model.SelectedItem.APIndex.ToString());
                                            }
                                            break;
                                        case APDDParamDataType.APDD_INT64:
                                            if (tmpArray != null && tmpArray.Length == 8)
                                            {
                                                Int64 tmpValue = BitConverter.ToInt64(tmpArray, 0);
                                                // Each entry's Value goes through UInt64 to Int64
                                                // before the comparison; in an unchecked context
                                                // 18446744073709551615 becomes -1 and so matches a
                                                // device value of -1.
                                                this.SelectedValue = this.ParamValues.Where(delegate (ParameterTuple e) { return (Int64)((UInt64)e.Value) == tmpValue; }).FirstOrDefault();
                                            }
                                            else
                                            {
                                                CreateLogEntry(LogLevel.Error, "Failed to convert raw data from parameter " + this.ParamId.ToString() + " for module with index " + this.ap_network_model.SelectedItem.APIndex.ToString());
                                            }
                                            break;
                                        default:
                                            //Missing parameter type
                                            CreateLogEntry(LogLevel.Error, "Missing convert function for ENUM parameter " + this.ParamId.ToString() + " with ENUM type " + this.EnumParamType.ToString() + " for module with index " + this.ap_network_model.SelectedItem.APIndex.ToString());
                                            break;
                                    }
                                    break;
                                case APDDParamDataType.APDD_CHAR:
                                    // Decodes the whole buffer as ASCII and strips trailing NUL
                                    // bytes, so the zero padding written by WriteParam does not
                                    // show up in the text; bytes above 127 become '?'.
                                    this.RawData = new System.Text.ASCIIEncoding().GetString(tmpArray).TrimEnd('\0');
                                    break;
                                case APDDParamDataType.APDD_BOOL:
                                    // ToBoolean looks only at the first byte: 0 gives "False" and
                                    // anything else "True", text that Boolean.Parse accepts on the
                                    // write side.
                                    this.RawData = BitConverter.ToBoolean(tmpArray, 0).ToString();
                                    break;
                                case APDDParamDataType.APDD_INT16:
                                    this.RawData = BitConverter.ToInt16(tmpArray, 0).ToString();
                                    break;
                                case APDDParamDataType.APDD_INT32:
                                    Int32 int32Value = BitConverter.ToInt32(tmpArray, 0);
                                    this.RawData = int32Value.ToString();
                                    break;
                                case APDDParamDataType.APDD_UINT8:
                                    // An empty array throws here and ends with status 2.
                                    this.RawData = tmpArray[0].ToString();
                                    break;
                                case APDDParamDataType.APDD_UINT16:
                                    this.RawData = BitConverter.ToUInt16(tmpArray, 0).ToString();
                                    break;
                                case APDDParamDataType.APDD_UINT32:
                                    this.RawData = BitConverter.ToUInt32(tmpArray, 0).ToString();
                                    break;
                                case APDDParamDataType.APDD_IP_ADDR:
                                    // This should be a special case as it references an IP address and that is not in the same order as the bytes are ordered                              
                                    this.IPAddress = new System.Net.IPAddress(BitConverter.ToUInt32(tmpArray.Reverse().ToArray(), 0));
                                    break;
                                case APDDParamDataType.APDD_UINT64:
                                    this.RawData = BitConverter.ToUInt64(tmpArray, 0).ToString();
                                    break;
                                default:
                                    //default will handle output as HEX
                                    StringBuilder hex = new StringBuilder(tmpArray.Length * 2);
                                    foreach (byte b in tmpArray)
                                    {
                                        hex.AppendFormat("0x{0:x2} ", b);
                                    }
                                    this.RawData = hex.ToString().TrimEnd();
                                    break;
                            }
                        }
                        // Only raises 0 to 1; nothing in this branch sets 2, so every read that
                        // reaches this point reports success.
                        if (ParamReadStatus == 0)
                        {
                            ParamReadStatus = 1;
                        }
                    }
                   
                }
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + retString);
                    ParamReadStatus = 2;
                    return;
                }
            }
            catch (Exception ex)
            {
                ParamReadStatus = 2;
                // Any exception from the transfer or the decoding lands here with its message, the
                // parameter id and its type. The log line itself reads SelectedItem from the
                // model.
                CreateLogEntry(LogLevel.Error, "Failed to convert parameter to right type. Parameter: " + this.ParamId.ToString() + ", type: " + this.ParamType.ToString() + " module with index: " + this.ap_network_model.SelectedItem.APIndex.ToString() + ". Exception: " + ex.Message);
            }
            // Reached after a read attempt, successful or not, so each read opens and closes its
            // own connection.
            this.ap_network_model.ENGPClient.Close();
        }

        /// <summary>
        /// Forwards the message to the parent model's log, tagged with this network's
        /// InstanceNumber. Without a network model or parent it prints a timestamped line in the
        /// form "time - Warning: text" to the console instead.
        /// </summary>
        public void CreateLogEntry(LogLevel type, String msg)
        {
            if (this.ap_network_model == null || this.ap_network_model.ParentModel == null)
            {
                Console.WriteLine(DateTime.Now.ToString() + " - " + type.ToString() + ": " + msg);
                return;
            }
            this.ap_network_model.ParentModel.CreateLogEntry(this.ap_network_model.InstanceNumber, type, msg);
        }
    }
}

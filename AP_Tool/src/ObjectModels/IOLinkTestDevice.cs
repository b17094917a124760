/*
 * Models one IO-Link test device slot on an AP master as a bindable view model, reading and
 * writing that slot's AP parameters through the shared ENG_Interface client, addressed by ap_index
 * and Port. Parameter 0x512C holds the device configuration, 0x512E the input data, 0x512D the
 * outputs, 0x5129 the status and 0x5130 an event record, while 0x5131 takes ISDU entries. Most
 * device actions run Init, then their reads or writes, then Close, and log failures through
 * ParentModel. Setters keep paired values in step. ParseIODD imports an IODD file, sends its data
 * as ISDU entries and then calls WriteValues.
 */
using AP_Tool.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ENGPv2_Handling;
using IODD_Parser;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;

namespace AP_Tool.ObjectModels
{
    [Serializable]
    public partial class IOLinkTestDevice : ObservableObject
    {
        /// <summary>
        /// Backing fields for the configuration record in parameter 0x512C. They keep these
        /// defaults until the constructor's read or an IODD import replaces them. WriteValues
        /// copies them back into the record byte by byte.
        /// </summary>
        private ushort vendor_id = 0;
        private uint device_id = 0;
        private bool enabled = true;
        private string iodd_directory = "C:\\";
        /// <summary>
        /// 0x4B0 is 1200, which is 12 × 100. It uses the same scale as the constructor, which
        /// multiplies the device word by 100, and WriteValues, which divides by 100 before writing.
        /// </summary>
        private ushort min_cycle_time = (ushort)0x4B0;
        private ushort pdin_length_bits = 0;
        private ushort pdout_length_bits = 0;
        /// <summary>
        /// Numeric COM code, 1 to 3. It is paired with the SelectedIOLinkCom text, and each setter
        /// updates the other.
        /// </summary>
        private byte io_link_comm = 1;
        /// <summary>
        /// Revision byte: 0x10 is shown as "V1.0" and any other value as "V1.1" (see IOLinkRev).
        /// </summary>
        private byte io_link_rev = 0x10;
        private bool sio_supported = false;
        private byte od_length_preoperate = 1;
        private byte od_length_operate = 1;
        private bool isdu_supported = true;
        private bool active = true;
        /// <summary>
        /// Replaced by the constructor argument. It is passed as the first argument of every
        /// ReadAPParameter and WriteAPParameter call in this class, together with Port as the
        /// instance.
        /// </summary>
        private ushort ap_index = 500;

        /// <summary>
        /// Client shared by all device operations of this object. Each operation calls Init before
        /// touching parameters and Close afterwards. When Init fails, the method returns before
        /// Close is reached.
        /// </summary>
        private ENG_Interface engx_client;
        /// <summary>
        /// Supplies the ENGTOption used for Init and receives log entries. Error paths call
        /// CreateLogEntry on it directly.
        /// </summary>
        private APNetworkViewModel parentModel;

        public APNetworkViewModel ParentModel
        {
            get => parentModel;
            set => parentModel = value;
        }

        /// <summary>
        /// Stores the client, parameter index and instance, then either marks odd instances as
        /// deactivated or loads the current state of an even instance from the device. Only the
        /// even path fills the input list and the ISDU comboboxes, so for odd instances ISDU_Type
        /// and ISDUIndexCollection stay unset.
        /// </summary>
        public IOLinkTestDevice(ENG_Interface engx_client_, ushort ap_index_, ushort ap_instance_, APNetworkViewModel parent)
        {
            engx_client = engx_client_;
            ap_index = ap_index_;
            Port = ap_instance_;
            ParentModel = parent;

            // Odd instance numbers get fixed placeholder values and no device access. Setting
            // Active to false also sets Mode to 0 through the Active setter.
            if (ap_instance_ % 2 != 0)
            {
                Enabled = false;
                Active = false;
                VendorIDString = "0";
                DeviceIDString = "0";
                Status = MTUStatus.DEACTIVATED;
            }
            else
            {
                // read connected device configuration and set control view
                byte[] values = null;
                string err = "";
                // Reads the configuration record. Its layout is: byte 0 COM code; bytes 1–2 vendor
                // id; bytes 3–5 device id; byte 7 SIO flag; bytes 8–9 cycle time word; byte 10
                // revision; bytes 11–12 and 13–14 PD in/out bit lengths; bytes 15–16 OD lengths;
                // byte 17 ISDU flag; byte 18 active flag. Multi-byte fields are little-endian, and
                // byte 6 is not interpreted.
                if (engx_client.ReadAPParameter(ap_index, 0x512C, Port, ref values, ref err) == 0)
                {
                    // A shorter record leaves every configuration property at its default. The
                    // parse is skipped rather than reading past the end.
                    if (values.Length >= 19)
                    {
                        SelectedIOLinkCom = $"COM{values[0]}";
                        // Little-endian example: values[1] = 0x34 and values[2] = 0x12 give
                        // 0x1234.
                        VendorId = (ushort)(values[1] | (values[2] << 8));
                        // Three bytes form a 24-bit device id. For example, 0x01, 0x02, 0x03 give
                        // 0x030201.
                        DeviceId = (uint)(values[3] | (values[4] << 8) | values[5] << 16);
                        SIOSupported = Convert.ToBoolean(values[7]);
                        // The device stores the cycle time divided by 100. For example, bytes
                        // 0x0C, 0x00 give 12 × 100 = 1200, and WriteValues divides by 100 again
                        // when writing.
                        MinCycleTime = (ushort)((values[8] | (values[9] << 8)) * 100);
                        // The rev text goes through SelectedIOLinkRev, which also sets IOLinkRev.
                        // Any byte other than 0x10 becomes "V1.1" and therefore 0x11.
                        SelectedIOLinkRev = (values[10] == 0x10) ? "V1.0" : "V1.1";
                        PDINLengthBits = (ushort)(values[11] | (values[12] << 8));
                        PDOUTLengthBits = (ushort)(values[13] | (values[14] << 8));
                        ODLengthPreoperate = values[15];
                        ODLengthOperate = values[16];
                        ISDUSupported = Convert.ToBoolean(values[17]);
                        Active = Convert.ToBoolean(values[18]);
                    }
                }
                // read input value parameter
                if (engx_client.ReadAPParameter(ap_index, 0x512E, Port, ref values, ref err) == 0)
                {
                    if (values != null && values.Length >= (1))
                    {
                        // Both flags start from the device value, so the checkbox and the "last
                        // written" flag agree after loading.
                        InputsPDValid = InputsPDValidSet = Convert.ToBoolean(values[0]);
                        List<byte> inputsTmp = new List<byte>();
                        // One selectable index per input byte. For example, a 5-byte record gives
                        // indices 0 to 3 for its 4 input bytes. A 1-byte record gives none, and
                        // the copy below is skipped.
                        for (int i = 0; i < values.Length - 1; i++)
                        {
                            inputsTmp.Add((byte)i);
                        }
                        if (inputsTmp.Count > 0)
                        {
                            // AvailableInputs must be set first, because its setter allocates
                            // _availableInputValues with the matching length. The Array.Copy after
                            // it then fills that fresh array with bytes 1..n-1.
                            AvailableInputs = inputsTmp;
                            Array.Copy(values, 1, _availableInputValues, 0, values.Length - 1);
                            // Shows the byte at the current selection, which is 0 unless
                            // SelectedInput was changed earlier, as two hex digits such as "0x7F".
                            InputValue = "0x" + _availableInputValues[_selectedInput].ToString("X2");
                        }
                    }
                }
                // read status
                if (engx_client.ReadAPParameter(ap_index, 0x5129, Port, ref values, ref err) == 0)
                {
                    if (values != null && values.Length >= (2))
                    {
                        Status = (MTUStatus)values[1];
                    }
                }
                // update output value text
                RefreshOutputs();
                UpdateInputs();

                // initialize ISDU type combobox
                ISDU_Type = new ObservableCollection<string>();
                ISDU_Type.Add("byte array");
                ISDU_Type.Add("string");
                ISDU_Type.Add("decimal");
                s_ISDU_Type = "byte array";

                // populate IOLink ISDU combobox
                IOLinkISDUIds isduIds = new IOLinkISDUIds();
                ISDUIndexCollection = new ObservableCollection<string>();
                foreach (var isdu in isduIds.IOLISDUs)
                {
                    ISDUIndexCollection.Add(String.Concat($"{isdu.Description} (", $"0x{isdu.ID.ToString("X4")}", ")"));
                }
            }
        }

        /// <summary>
        /// List of input indices offered for selection. Its length defines the size of
        /// _availableInputValues.
        /// </summary>
        private List<byte> _availableInputs = new List<byte>()
        { };

        /// <summary>
        /// Local copy of the input bytes without the valid flag. It stays null until
        /// AvailableInputs is first assigned, and SetInputs sends it to the device.
        /// </summary>
        private byte[] _availableInputValues;

        private string _input_values_text = "";

        private string _output_values_text = "";

        /// <summary>
        /// COM choices offered in the UI. Each must map to a case in the SelectedIOLinkCom setter,
        /// or it falls through to code 3.
        /// </summary>
        private List<string> _iolinkcoms = new List<string>()
        { "COM1", "COM2", "COM3" };

        private List<string> _iolinkrevs = new List<string>()
        { "V1.1", "V1.0" };

        private string _selected_iolinkcom = "";

        private string _selected_iolinkrev = "";

        /// <summary>
        /// The option strings in this list and the two lists below must equal the case labels in
        /// the matching Selected… setters. A string with no matching case leaves EventQualifier
        /// unchanged.
        /// </summary>
        private List<string> _diag_instance = new List<string>()
        { "Unknown", "Application" };

        private string _selected_diag_instance = "Application";

        private List<string> _diag_type = new List<string>()
        { "Notification", "Warning", "Error" };

        private string _selected_diag_type = "Error";

        private List<string> _diag_mode = new List<string>()
        { "Event Single Shot", "Event Disappears", "Event Appears" };

        private string _selected_diag_mode = "Event Appears";

        private string _diag_event_code = "";

        /// <summary>
        /// Fixed trigger byte sent as byte 0 of the event record in SendIOLEvent. Within this file,
        /// it is only read through EventTrigger.
        /// </summary>
        private byte _event_trigger = 0x81;
        /// <summary>
        /// Bit layout of the qualifier: bits 6–7 hold the mode, bits 4–5 the type and bits 0–2 the
        /// instance. 0xF4 is 0b1111_0100, which is mode 0xC0 + type 0x30 + instance 0x04.
        /// </summary>
        private byte _event_qualifier = 0xf4; // Error | Appears | Application
        /// <summary>
        /// Sent high byte first in SendIOLEvent, unlike the little-endian fields of the
        /// configuration record.
        /// </summary>
        private ushort _event_code = 0;

        /// <summary>
        /// Raises change notification on every assignment, even when the value is unchanged.
        /// </summary>
        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        private MTUStatus _status = new MTUStatus();

        public MTUStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        private MTUMode _mode = new MTUMode();

        public MTUMode Mode
        {
            get => _mode;
            set
            {
                _mode = value;
                OnPropertyChanged("Mode");
            }
        }

        private ushort _port = 0;

        /// <summary>
        /// Instance number that addresses this device in every AP parameter call. The constructor
        /// sets it from ap_instance_, and its parity decides whether the instance is deactivated.
        /// </summary>
        public ushort Port
        {
            get => _port;
            set
            {
                _port = value;
                OnPropertyChanged("Port");
            }
        }

        private byte _selectedInput = 0;

        /// <summary>
        /// Moving the selection reloads InputValue from the local byte array. The InputValue setter
        /// then parses that text and stores the same byte back, so the array is not altered.
        /// </summary>
        public byte SelectedInput
        {
            get => _selectedInput;
            set
            {
                _selectedInput = value;
                if (_availableInputValues != null && _availableInputValues.Count() > _selectedInput)
                {
                    InputValue = "0x" + _availableInputValues[_selectedInput].ToString("X2");
                }
                OnPropertyChanged("SelectedInput");
            }
        }

        private string _inputValue = "";

        /// <summary>
        /// Accepts "0x" followed by hex digits, or plain decimal, and stores the byte at the
        /// selected index. The text is stored before parsing, so unparsable text is kept but raises
        /// no notification and leaves the byte unchanged.
        /// </summary>
        public string InputValue
        {
            get => _inputValue;
            set
            {
                if (!Object.Equals(_inputValue, value))
                {
                    _inputValue = value;
                    if (_availableInputValues != null && _availableInputValues.Count() > _selectedInput)
                    {
                        byte tmpValue = 0;
                        // Examples: "0x7F" stores 127 and "200" stores 200. "300" overflows a byte
                        // and "0X10" goes to the decimal branch (the prefix check is
                        // case-sensitive); both fail.
                        if (value.StartsWith("0x"))
                        {
                            if (!byte.TryParse(value.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out tmpValue))
                            {
                                return;
                            }
                        }
                        else
                        {
                            if (!byte.TryParse(value, out tmpValue)) { return; }
                        }
                        // Only the local copy changes here. The device sees the new value after
                        // SetInputs.
                        _availableInputValues[_selectedInput] = tmpValue;
                    }
                    OnPropertyChanged("InputValue");
                }
            }
        }

        /// <summary>
        /// Assigning a list replaces _availableInputValues with a zero-filled array of the same
        /// length. Any values held before are dropped, so callers copy device data in after this
        /// call.
        /// </summary>
        public List<byte> AvailableInputs
        {
            get => _availableInputs;
            set
            {
                _availableInputs = value;
                _availableInputValues = new byte[value.Count];
                OnPropertyChanged("AvailableInputs");
            }
        }

        private bool _inputs_pd_valid = false;

        /// <summary>
        /// Checkbox value for the input valid flag. SetInputs sends it as byte 0 of parameter
        /// 0x512E.
        /// </summary>
        public bool InputsPDValid
        {
            get => _inputs_pd_valid;
            set
            {
                if (!Object.Equals(_inputs_pd_valid, value))
                {
                    _inputs_pd_valid = value;
                    OnPropertyChanged("InputsPDValid");
                }
            }
        }

        private bool _inputs_pd_valid_set = false;

        /// <summary>
        /// Valid flag as last read from or successfully written to the device. SetInputs copies
        /// InputsPDValid into it only after a successful write.
        /// </summary>
        public bool InputsPDValidSet
        {
            get => _inputs_pd_valid_set;
            set
            {
                if (!Object.Equals(_inputs_pd_valid_set, value))
                {
                    _inputs_pd_valid_set = value;
                    OnPropertyChanged("InputsPDValidSet");
                }
            }
        }

        /// <summary>
        /// Multi-line hex view of the input bytes, 8 per line. It is rebuilt by UpdateInputs,
        /// SetInputs and WriteValues.
        /// </summary>
        public string InputValuesText
        {
            get => _input_values_text;
            set
            {
                if (!Object.Equals(_input_values_text, value))
                {
                    _input_values_text = value;
                    OnPropertyChanged("InputValuesText");
                }
            }
        }

        public string OutputValuesText
        {
            get => _output_values_text;
            set
            {
                if (!Object.Equals(_output_values_text, value))
                {
                    _output_values_text = value;
                    OnPropertyChanged("OutputValuesText");
                }
            }
        }

        private bool _outputs_enable = false;

        /// <summary>
        /// Mirrors byte 0 of output parameter 0x512D. It is set only by RefreshOutputs.
        /// </summary>
        public bool OutputsEnable
        {
            get => _outputs_enable;
            set
            {
                if (!Object.Equals(_outputs_enable, value))
                {
                    _outputs_enable = value;
                    OnPropertyChanged("OutputsEnable");
                }
            }
        }

        public List<string> IOLinkComs
        {
            get => _iolinkcoms;
            set
            {
                _iolinkcoms = value;
                OnPropertyChanged("IOLinkComs");
            }
        }

        public List<string> IOLinkRevs
        {
            get => _iolinkrevs;
            set
            {
                _iolinkrevs = value;
                OnPropertyChanged("IOLinkRevs");
            }
        }

        /// <summary>
        /// Maps the text to IOLinkComm, whose setter writes the text back. The recursion ends
        /// because both setters return when the value is equal. Example: unknown text "X" with a
        /// previous code of 1 gives code 3, whose setter rewrites the text to "COM3". If the code
        /// was already 3, "X" stays as the text.
        /// </summary>
        public string SelectedIOLinkCom
        {
            get => _selected_iolinkcom;
            set
            {
                if (!Object.Equals(_selected_iolinkcom, value))
                {
                    _selected_iolinkcom = value;
                    switch (_selected_iolinkcom)
                    {
                        case "COM1":
                            IOLinkComm = 1;
                            break;
                        case "COM2":
                            IOLinkComm = 2;
                            break;
                        case "COM3":
                        default:
                            IOLinkComm = 3;
                            break;
                    }
                    OnPropertyChanged("SelectedIOLinkCom");
                }
            }
        }

        /// <summary>
        /// Only "V1.0" gives 0x10. Any other text gives 0x11, and IOLinkRev's setter writes "V1.0"
        /// or "V1.1" back through the same equality guards.
        /// </summary>
        public string SelectedIOLinkRev
        {
            get => _selected_iolinkrev;
            set
            {
                if (!Object.Equals(_selected_iolinkrev, value))
                {
                    _selected_iolinkrev = value;
                    switch (_selected_iolinkrev)
                    {
                        case "V1.0":
                            IOLinkRev = 0x10;
                            break;
                        case "V1.1":
                        default:
                            IOLinkRev = 0x11;
                            break;
                    }
                    OnPropertyChanged("SelectedIOLinkRev");
                }
            }
        }

        public List<string> DiagInstance
        {
            get => _diag_instance;
            set
            {
                _diag_instance = value;
                OnPropertyChanged("DiagInstance");
            }
        }

        /// <summary>
        /// Replaces bits 0–2 of EventQualifier and keeps bits 3–7. "Unknown" clears them and
        /// "Application" sets 0x04. For example, 0xF4 with "Unknown" becomes 0xF0.
        /// </summary>
        public string SelectedDiagInstance
        {
            get => _selected_diag_instance;
            set
            {
                if (!Object.Equals(_selected_diag_instance, value))
                {
                    _selected_diag_instance = value;
                    switch (_selected_diag_instance)
                    {
                        case "Unknown":
                            EventQualifier = (byte)(EventQualifier & 0b11111000);
                            break;
                        case "Application":
                            EventQualifier = (byte)((EventQualifier & 0b11111000) | 0x04);
                            break;
                    }
                }
            }
        }

        public List<string> DiagType
        {
            get => _diag_type;
            set
            {
                _diag_type = value;
                OnPropertyChanged("DiagType");
            }
        }

        /// <summary>
        /// Replaces bits 4–5 of EventQualifier. For example, 0xF4 with "Warning" gives (0xF4 &amp;
        /// 0xCF) | 0x20 = 0xC4 | 0x20 = 0xE4.
        /// </summary>
        public string SelectedDiagType
        {
            get => _selected_diag_type;
            set
            {
                if (!Object.Equals(_selected_diag_type, value))
                {
                    _selected_diag_type = value;
                    switch (_selected_diag_type)
                    {
                        case "Notification":
                            EventQualifier = (byte)((EventQualifier & 0b11001111) | 0x10);
                            break;
                        case "Warning":
                            EventQualifier = (byte)((EventQualifier & 0b11001111) | 0x20);
                            break;
                        case "Error":
                            EventQualifier = (byte)((EventQualifier & 0b11001111) | 0x30);
                            break;
                    }
                }
            }
        }

        public List<string> DiagMode
        {
            get => _diag_mode;
            set
            {
                _diag_mode = value;
                OnPropertyChanged("DiagMode");
            }
        }

        /// <summary>
        /// Replaces bits 6–7 of EventQualifier. For example, 0xF4 with "Event Single Shot" gives
        /// (0xF4 &amp; 0x3F) | 0x40 = 0x34 | 0x40 = 0x74.
        /// </summary>
        public string SelectedDiagMode
        {
            get => _selected_diag_mode;
            set
            {
                if (!Object.Equals(_selected_diag_mode, value))
                {
                    _selected_diag_mode = value;
                    switch (_selected_diag_mode)
                    {
                        case "Event Single Shot":
                            EventQualifier = (byte)((EventQualifier & 0b00111111) | 0x40);
                            break;
                        case "Event Disappears":
                            EventQualifier = (byte)((EventQualifier & 0b00111111) | 0x80);
                            break;
                        case "Event Appears":
                            EventQualifier = (byte)((EventQualifier & 0b00111111) | 0xC0);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Parses "0x" followed by hex, or decimal, into EventCode. Convert throws on bad format or
        /// on values above 0xFFFF; the catch swallows that, so EventCode keeps its old value while
        /// the text still changes.
        /// </summary>
        public string DiagEventCode
        {
            get => _diag_event_code;
            set
            {
                if (!Object.Equals(_diag_event_code, value))
                {
                    _diag_event_code = value;
                    try
                    {
                        if (value.StartsWith("0x"))
                        {
                            EventCode = Convert.ToUInt16(value.Remove(0, 2), 16);
                        }
                        else
                        {
                            EventCode = Convert.ToUInt16(value);
                        }
                    }
                    catch
                    {
                        // user has not entered a hex number without 0x in frond
                    }
                    OnPropertyChanged("DiagEventCode");
                }
            }
        }

        /// <summary>
        /// XmlIgnore keeps this and the following configuration properties out of XmlSerializer
        /// output. Properties without the attribute, such as Enabled and Port, are not excluded by
        /// it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ushort VendorId
        {
            get => vendor_id;
            set
            {
                if (!Object.Equals(vendor_id, value))
                {
                    vendor_id = value;
                    OnPropertyChanged("VendorId");
                    OnPropertyChanged("VendorIDString");
                }
            }
        }

        /// <summary>
        /// Shows four hex digits, e.g. 0x0012. Parsing uses Convert, so malformed or too-large text
        /// throws out of this setter instead of being ignored.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string VendorIDString
        {
            get => "0x" + vendor_id.ToString("X4");
            set
            {
                ushort tmp = 0;
                if (value.StartsWith("0x"))
                {
                    tmp = Convert.ToUInt16(value.Remove(0, 2), 16);
                }
                else
                {
                    tmp = Convert.ToUInt16(value);
                }
                if (!Object.Equals(tmp, VendorId)) // triggers setter
                {
                    VendorId = tmp;
                    OnPropertyChanged("VendorIDString");
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string DeviceIDString
        {
            // Six hex digits match the 24-bit id held in bytes 3–5 of the configuration record.
            // Parsing uses Convert, so bad text throws out of this setter.
            get => "0x" + device_id.ToString("X6");
            set
            {
                uint tmp = 0;
                if (value.StartsWith("0x"))
                {
                    tmp = Convert.ToUInt32(value.Remove(0, 2), 16);
                }
                else
                {
                    tmp = Convert.ToUInt32(value);
                }
                if (!Object.Equals(tmp, DeviceId)) // triggers setter
                {
                    DeviceId = tmp;
                    OnPropertyChanged("DeviceIDString");
                }
            }
        }

        /// <summary>
        /// Stored as uint, but WriteValues sends only the low 24 bits (bytes 3–5).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public uint DeviceId
        {
            get => device_id;
            set
            {
                if (!device_id.Equals(value))
                {
                    device_id = value;
                    OnPropertyChanged("DeviceId");
                    OnPropertyChanged("DeviceIDString");
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ushort MinCycleTime
        {
            get => min_cycle_time;
            set
            {
                min_cycle_time = value;
                OnPropertyChanged("MinCycleTime");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ushort PDINLengthBits
        {
            get => pdin_length_bits;
            set
            {
                pdin_length_bits = value;
                OnPropertyChanged("PDINLengthBits");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ushort PDOUTLengthBits
        {
            get => pdout_length_bits;
            set
            {
                pdout_length_bits = value;
                OnPropertyChanged("PDOUTLengthBits");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public byte IOLinkComm
        {
            get => io_link_comm;
            set
            {
                if (!Object.Equals(io_link_comm, value))
                {
                    io_link_comm = value;
                    SelectedIOLinkCom = $"COM{io_link_comm}";
                    OnPropertyChanged("IOLinkComm");
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public byte IOLinkRev
        {
            get => io_link_rev;
            set
            {
                if (!Object.Equals(io_link_rev, value))
                {
                    io_link_rev = value;
                    SelectedIOLinkRev = (io_link_rev == 0x10) ? "V1.0" : "V1.1";
                    OnPropertyChanged("IOLinkRev");
                }
            }
        }

        /// <summary>
        /// The two OD lengths are bytes 15 and 16 of the configuration record. The 1.1 IODD import
        /// derives them from the M-sequence capability.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public byte ODLengthPreoperate
        {
            get => od_length_preoperate;
            set
            {
                od_length_preoperate = value;
                OnPropertyChanged("ODLengthPreoperate");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public byte ODLengthOperate
        {
            get => od_length_operate;
            set
            {
                od_length_operate = value;
                OnPropertyChanged("ODLengthOperate");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool SIOSupported
        {
            get => sio_supported;
            set
            {
                sio_supported = value;
                OnPropertyChanged("SIOSupported");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool ISDUSupported
        {
            get => isdu_supported;
            set
            {
                isdu_supported = value;
                OnPropertyChanged("ISDUSupported");
            }
        }

        /// <summary>
        /// Also sets Mode by casting 0 or 1 to MTUMode. Byte 18 of the configuration record carries
        /// this flag.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool Active
        {
            get => active;
            set
            {
                active = value;
                Mode = (MTUMode)(Convert.ToByte(active));
                OnPropertyChanged("Active");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public byte EventTrigger => _event_trigger;

        [System.Xml.Serialization.XmlIgnore]
        public byte EventQualifier
        {
            get => _event_qualifier;
            set
            {
                _event_qualifier = value;
                OnPropertyChanged("EventQualifier");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ushort EventCode
        {
            get => _event_code;
            set
            {
                _event_code = value;
                OnPropertyChanged("EventCode");
            }
        }

        // ISDU Parameters
        private ObservableCollection<string> _isdu_index_collection;
        /// <summary>
        /// Combobox entries built in the constructor from IOLinkISDUIds.
        /// </summary>
        public ObservableCollection<string> ISDUIndexCollection
        {
            get { return _isdu_index_collection; }
            set
            {
                _isdu_index_collection = value;
                OnPropertyChanged("ISDUIndexCollection");
            }
        }

        private string _s_isdu_index;
        /// <summary>
        /// Takes the text after the first "(" and trims ")" and spaces. For example, "Name
        /// (0x0012)" passes "0x0012" to IOL_ISDUIndexString. Text without "(" has no second part
        /// and throws.
        /// </summary>
        public string s_ISDUIndex
        {
            get { return _s_isdu_index; }
            set
            {
                _s_isdu_index = value;
                IOL_ISDUIndexString = _s_isdu_index.Split(new char[] { '(' })[1].TrimEnd(new char[] { ')', ' ' });
            }
        }

        private string _iol_isdu_index_string = "0x0000";
        /// <summary>
        /// Keeps the typed text and parses it into _iol_isdu_index_id, either as hex after a
        /// case-insensitive "0x" or as decimal. A failed TryParse stores 0. For example, "0x0012"
        /// gives 18 and "abc" gives 0.
        /// </summary>
        public string IOL_ISDUIndexString
        {
            get { return _iol_isdu_index_string; }
            set
            {
                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    UInt16.TryParse(value.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out _iol_isdu_index_id);
                    _iol_isdu_index_string = value;
                }
                else
                {
                    UInt16.TryParse(value, out _iol_isdu_index_id);
                    _iol_isdu_index_string = value;
                }
                OnPropertyChanged("IOL_ISDUIndexString");
            }
        }

        /// <summary>
        /// Parsed index that the ISDUAdd command sends.
        /// </summary>
        private ushort _iol_isdu_index_id = 0;

        private string _iol_isdu_subindex_string = "0x00";
        /// <summary>
        /// Same parsing as the index, into a byte. For example, "0x1FF" does not fit and stores 0.
        /// </summary>
        public string IOL_ISDUSubIndexString
        {
            get { return _iol_isdu_subindex_string; }
            set
            {
                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    Byte.TryParse(value.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out _iol_isdu_subindex_id);
                    _iol_isdu_subindex_string = value;
                }
                else
                {
                    Byte.TryParse(value, out _iol_isdu_subindex_id);
                    _iol_isdu_subindex_string = value;
                }
                OnPropertyChanged("IOL_ISDUSubIndexString");
            }
        }
        private byte _iol_isdu_subindex_id = 0;

        private string _iol_isdu_readerrorcode_string = "0x0000";
        /// <summary>
        /// Read error code for a new ISDU entry, parsed like the index. 0 is stored when parsing
        /// fails.
        /// </summary>
        public string IOL_ISDUReadErrorCodeString
        {
            get { return _iol_isdu_readerrorcode_string; }
            set
            {
                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    UInt16.TryParse(value.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out _iol_isdu_readerrorcode);
                    _iol_isdu_readerrorcode_string = value;
                }
                else
                {
                    UInt16.TryParse(value, out _iol_isdu_readerrorcode);
                    _iol_isdu_readerrorcode_string = value;
                }
                OnPropertyChanged("IOL_ISDUReadErrorCodeString");
            }
        }
        private ushort _iol_isdu_readerrorcode;

        private string _iol_isdu_writeerrorcode_string = "0x0000";
        /// <summary>
        /// Write error code for a new ISDU entry, parsed like the index. 0 is stored when parsing
        /// fails.
        /// </summary>
        public string IOL_ISDUWriteErrorCodeString
        {
            get { return _iol_isdu_writeerrorcode_string; }
            set
            {
                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    UInt16.TryParse(value.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out _iol_isdu_writeerrorcode);
                    _iol_isdu_writeerrorcode_string = value;
                }
                else
                {
                    UInt16.TryParse(value, out _iol_isdu_writeerrorcode);
                    _iol_isdu_writeerrorcode_string = value;
                }
                OnPropertyChanged("IOL_ISDUWriteErrorCodeString");
            }
        }
        private ushort _iol_isdu_writeerrorcode;

        // ISDU Parameter Value Representation

        private ObservableCollection<string> _isdu_type;
        /// <summary>
        /// Display types for ISDU_Data. The strings must equal the case labels and value checks in
        /// s_ISDU_Type.
        /// </summary>
        public ObservableCollection<string> ISDU_Type
        {
            get { return _isdu_type; }
            set
            {
                _isdu_type = value;
                OnPropertyChanged("ISDU_Type");
            }
        }

        private string _s_isdu_type;
        /// <summary>
        /// Converting the view: the current ISDU_Data text is decoded with the old type into
        /// _isdu_data_raw, then re-rendered in the new type. Conversion errors are logged through
        /// ParentModel, and the new type is still stored.
        /// </summary>
        public string s_ISDU_Type
        {
            get
            {
                return _s_isdu_type;
            }
            set
            {
                // The switch uses the old type, because _s_isdu_type is replaced only after it.
                // When the old type is null, as on the first assignment, no conversion runs.
                switch (_s_isdu_type)
                {
                    case "byte array":
                        try
                        {
                            // Strips every "0x" and space before pairing hex digits. For example,
                            // "0x34 0x12" becomes "3412", which becomes [0x34, 0x12]. An odd digit
                            // count throws and is logged.
                            _isdu_data_raw = StringToByteArray(ISDU_Data.Replace("0x", "").Replace(" ", ""));
                            if (value == "string")
                            {
                                // Only 7-bit bytes are accepted for text. A byte above 127 empties
                                // ISDU_Data.
                                foreach (var b in _isdu_data_raw)
                                {
                                    if (b > 127)
                                    {
                                        ISDU_Data = "";
                                        _isdu_data_raw = null;
                                        break;
                                    }
                                }
                                // Trailing NUL bytes are trimmed, so the terminator added when
                                // converting from "string" does not show.
                                ISDU_Data = System.Text.Encoding.UTF8.GetString(_isdu_data_raw).TrimEnd('\0');
                            }
                            else if (value == "decimal")
                            {
                                // Only 1, 2, 4 or 8 bytes form a number; other lengths give empty
                                // text. For example, [0x34, 0x12] gives 4660 as a UInt16 and shows
                                // "4660\n0x1234".
                                switch (_isdu_data_raw.Length)
                                {
                                    case 1:
                                        ISDU_Data = _isdu_data_raw[0].ToString() + "\n0x" + _isdu_data_raw[0].ToString("X2");
                                        break;
                                    case 2:
                                        ISDU_Data = BitConverter.ToUInt16(_isdu_data_raw, 0).ToString() + "\n0x" + BitConverter
                                            .ToUInt16(_isdu_data_raw, 0).ToString("X4");
                                        break;
                                    case 4:
                                        ISDU_Data = BitConverter.ToUInt32(_isdu_data_raw, 0).ToString() + "\n0x" + BitConverter
                                            .ToUInt32(_isdu_data_raw, 0).ToString("X8");
                                        break;
                                    case 8:
                                        ISDU_Data = BitConverter.ToUInt64(_isdu_data_raw, 0).ToString() + "\n0x" + BitConverter
                                            .ToUInt64(_isdu_data_raw, 0).ToString("X16");
                                        break;
                                    default:
                                        ISDU_Data = "";
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to convert data: {ex.Message}");
                        }
                        break;
                    case "string":
                        try
                        {
                            // A NUL terminator is appended. For example, "AB" encodes as 0x41 0x42
                            // 0x00, three bytes.
                            _isdu_data_raw = System.Text.Encoding.UTF8.GetBytes(ISDU_Data + '\0');
                            if (value == "byte array")
                            {
                                // Each byte is written as lower-case "0xhh " and the trailing
                                // space is trimmed. This is the format that the ISDUAdd command
                                // parses.
                                var sb = new System.Text.StringBuilder(_isdu_data_raw.Length * 2);
                                foreach (byte b in _isdu_data_raw)
                                {
                                    sb.AppendFormat("0x{0:x2} ", b);
                                }
                                ISDU_Data = sb.ToString().TrimEnd();
                            }
                            else if (value == "decimal")
                            {
                                // The length includes the terminator. For example, "A" gives
                                // [0x41, 0x00], which is read as a UInt16 and shows "65\n0x0041".
                                // "ABC" gives 4 bytes.
                                switch (_isdu_data_raw.Length)
                                {
                                    case 1:
                                        ISDU_Data = _isdu_data_raw[0].ToString() + "\n0x" + _isdu_data_raw[0].ToString("X2");
                                        break;
                                    case 2:
                                        ISDU_Data = BitConverter.ToUInt16(_isdu_data_raw, 0).ToString() + "\n0x" + BitConverter
                                            .ToUInt16(_isdu_data_raw, 0).ToString("X4");
                                        break;
                                    case 4:
                                        ISDU_Data = BitConverter.ToUInt32(_isdu_data_raw, 0).ToString() + "\n0x" + BitConverter
                                            .ToUInt32(_isdu_data_raw, 0).ToString("X8");
                                        break;
                                    case 8:
                                        ISDU_Data = BitConverter.ToUInt64(_isdu_data_raw, 0).ToString() + "\n0x" + BitConverter
                                            .ToUInt64(_isdu_data_raw, 0).ToString("X16");
                                        break;
                                    default:
                                        ISDU_Data = "";
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to convert data: {ex.Message}");
                        }
                        break;
                    case "decimal":
                        try
                        {
                            // Decimal text is "value\n0xHEX". Only the hex line is parsed, so it
                            // comes back in big-endian order. It is reversed to restore the
                            // little-endian order used for decimal conversion, e.g. "0x1234"
                            // becomes "0x34 0x12".
                            _isdu_data_raw = StringToByteArray(ISDU_Data.Split('\n')[1].Replace("0x", ""));
                            Array.Reverse(_isdu_data_raw);
                            if (value == "byte array")
                            {
                                var sb = new System.Text.StringBuilder(_isdu_data_raw.Length * 2);
                                foreach (byte b in _isdu_data_raw)
                                {
                                    sb.AppendFormat("0x{0:x2} ", b);
                                }
                                ISDU_Data = sb.ToString().TrimEnd();
                            }
                            else if (value == "string")
                            {
                                // Same 7-bit check as the byte-array path. The decoding below uses
                                // ASCII.
                                foreach (var b in _isdu_data_raw)
                                {
                                    if (b > 127)
                                    {
                                        ISDU_Data = "";
                                        _isdu_data_raw = null;
                                        break;
                                    }
                                }
                                // Trailing NULs from the number's upper bytes are trimmed. For
                                // example, "65\n0x0041" becomes "A".
                                ISDU_Data = new System.Text.ASCIIEncoding().GetString(_isdu_data_raw).TrimEnd('\0');
                            }
                        }
                        catch (Exception ex)
                        {
                            ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to convert data: {ex.Message}");
                        }
                        break;
                }
                // Stored after conversion so that the switch above could still see the previous
                // type.
                _s_isdu_type = value;
                OnPropertyChanged("s_ISDU_Type");
            }
        }

        private byte[] _isdu_data_raw;
        /// <summary>
        /// Raw bytes from the last type conversion. The type switch assigns the field directly, so
        /// this property's notification is not raised then.
        /// </summary>
        public byte[] ISDUDataRaw
        {
            get { return _isdu_data_raw; }
            set
            {
                _isdu_data_raw = value;
                OnPropertyChanged("ISDUDataRaw");
            }
        }

        private string _isdu_data = "";
        /// <summary>
        /// User-edited ISDU value text, whose format depends on s_ISDU_Type.
        /// </summary>
        public string ISDU_Data
        {
            get { return _isdu_data; }
            set
            {
                _isdu_data = value;
                OnPropertyChanged("ISDU_Data");
            }
        }

        /// <summary>
        /// Sends one ISDU entry (index, subindex, read and write error codes, data) to the AP
        /// through parameter 0x5131, in its own Init/Close cycle.
        /// </summary>
        private void ISDUAdd(ushort isdu_index, ushort isdu_subindex, ushort error_code_read, ushort error_code_write, byte[] isdu_data)
        {
            if (engx_client == null)
            {
                return;
            }

            // check if we are connected to USB adapter and AP master
            string err = "";
            CertificationInfo cert = new CertificationInfo();
            // Init is called here even when a caller such as ParseIODD has already called it, and
            // each call ends with its own Close.
            if (engx_client.Init(false, ref err, ParentModel.ENGTOption, ref cert) != 0)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to connect to USB adapter/AP master: {err}");
                return;
            }

            // write values to AP via Parameter 0x5131
            // index 2, subindex 2, read error code 2, write error code 2, access control 1, data size 1, data max. 232
            // total: Amount of bytes - 10, bytes 10 to Amount of bytes -1 = data

            byte[] set_values = new byte[isdu_data.Length + 10];
            // Header example: index 0x0012, subindex 0, read code 0, write code 0x8023 and 4 data
            // bytes give 12 00 00 00 00 00 23 80 00 04, followed by the data. All fields are
            // little-endian.
            set_values[0] = (byte)((isdu_index) & 0xFF);
            set_values[1] = (byte)((isdu_index >> 8) & 0xFF);
            set_values[2] = (byte)((isdu_subindex) & 0xFF);
            set_values[3] = (byte)((isdu_subindex >> 8) & 0xFF);
            set_values[4] = (byte)((error_code_read) & 0xFF);
            set_values[5] = (byte)((error_code_read >> 8) & 0xFF);
            set_values[6] = (byte)((error_code_write) & 0xFF);
            set_values[7] = (byte)((error_code_write >> 8) & 0xFF);
            set_values[8] = 0; // access control unused
            // The length field is a single byte, so the cast keeps only the low 8 bits of the data
            // length.
            set_values[9] = (byte)(isdu_data.Length);
            Array.Copy(isdu_data, 0, set_values, 10, isdu_data.Length);

            // 20785 in the log text is 0x5131 in decimal.
            if (engx_client.WriteAPParameter(ap_index, 0x5131, Port, set_values, out err) != 0)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to write parameter 20785: {err}");
            }

            engx_client.Close();
        }

        /// <summary>
        /// Command behind the ISDU write button; the toolkit generates ISDUAddCommand from it. It
        /// accepts only the byte-array view, parses it into bytes and forwards the parsed index,
        /// subindex and error codes.
        /// </summary>
        [RelayCommand]
        private void ISDUAdd()
        {
            byte[] data = null;
            if (s_ISDU_Type == "byte array")
            {
                try
                {
                    // Each space-separated token must start with two prefix characters followed by
                    // two hex digits. For example, "0x12 0xAB" gives [0x12, 0xAB]. "0x5" or a
                    // double space throws and is caught; "0xABC" yields 0xAB because only two
                    // digits are read.
                    var strings = ISDU_Data.TrimEnd().Split(' ');
                    data = new byte[strings.Length];
                    for (int i = 0; i < strings.Length; i++)
                    {
                        data[i] = (byte)(Convert.ToInt16(strings[i].Substring(2, 2), 16));
                    }
                }
                catch (Exception ex)
                {
                    ISDU_Data = "Write failed. Failed to convert byte array.";
                    ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to convert byte array: {ex.Message}");
                    ISDU_Data = "Conversion failed. Please provide byte array with format '0xAA 0xBB 0xCC ...'.";
                    return;
                }
            }
            else
            {
                // String and decimal views are refused, and nothing is sent.
                ISDU_Data = "Write failed. Please user byte array for write access.";
                ParentModel.CreateLogEntry(LogLevel.Info, $"Please provide data of type byte array for parameter write access.");
                return;
            }

            // The byte subindex is widened to ushort to fill the two-byte subindex field.
            ISDUAdd(_iol_isdu_index_id, (ushort)_iol_isdu_subindex_id, _iol_isdu_readerrorcode, _iol_isdu_writeerrorcode, data);
        }

        /// <summary>
        /// Sends the valid flag and the local input bytes as parameter 0x512E. After a successful
        /// write it rebuilds the hex text and records the sent flag in InputsPDValidSet.
        /// </summary>
        [RelayCommand]
        private void SetInputs()
        {
            string err = "";
            // Layout matches the read: byte 0 is the valid flag (0 or 1), followed by the input
            // bytes.
            byte[] input_value = new byte[_availableInputValues.Length + 1];
            input_value[0] = Convert.ToByte(InputsPDValid);
            Array.Copy(_availableInputValues, 0, input_value, 1, _availableInputValues.Length);

            if (engx_client == null)
            {
                return;
            }

            // check if we are connected to USB adapter and AP master
            CertificationInfo cert = new CertificationInfo();
            if (engx_client.Init(false, ref err, ParentModel.ENGTOption, ref cert) != 0)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to connect to USB adapter/AP master: {err}");
                return;
            }

            if (engx_client.WriteAPParameter(ap_index, 0x512E, Port, input_value, out err) == 0)
            {
                // regenerate input values text
                InputValuesText = "";
                // Builds lines of up to 8 bytes starting after the flag. For example, 20 bytes
                // give lines for bytes 1–8, 9–16 and 17–19. The step is at least 1 while i is
                // below the length, so the loop ends.
                for (int i = 1; i < input_value.Length; i += Math.Min(8, input_value.Length - i))
                {
                    InputValuesText += "0x" + string.Join(" 0x", input_value.Skip(i)
                        .Take(Math.Min(8, input_value.Length - i)).Select(x => x.ToString("X2"))) + "\n";
                }
                InputValuesText = InputValuesText.TrimEnd('\n');
                // Done only after the write succeeds.
                InputsPDValidSet = InputsPDValid;
            }

            engx_client.Close();
        }

        /// <summary>
        /// Reads parameter 0x512E and updates both valid flags and the hex text. The local byte
        /// array used by SetInputs is not touched.
        /// </summary>
        private void UpdateInputs()
        {
            byte[] input_value = null;
            string err = "";

            if (engx_client == null)
            {
                return;
            }

            // Cleared before connecting, so a failed Init or read leaves the text empty.
            InputValuesText = "";

            // check if we are connected to USB adapter and AP master
            CertificationInfo cert = new CertificationInfo();
            if (engx_client.Init(false, ref err, ParentModel.ENGTOption, ref cert) != 0)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to connect to USB adapter/AP master: {err}");
                return;
            }

            if (engx_client.ReadAPParameter(ap_index, 0x512E, Port, ref input_value, ref err) == 0)
            {
                if (input_value != null && input_value.Length > 0)
                {
                    InputsPDValid = InputsPDValidSet = Convert.ToBoolean(input_value[0]);
                    // regenerate input values text
                    for (int i = 1; i < input_value.Length; i += Math.Min(8, input_value.Length - i))
                    {
                        InputValuesText += "0x" + string.Join(" 0x", input_value.Skip(i)
                            .Take(Math.Min(8, input_value.Length - i)).Select(x => x.ToString("X2"))) + "\n";
                    }
                    InputValuesText = InputValuesText.TrimEnd('\n');
                }
            }

            engx_client.Close();
        }

        /// <summary>
        /// Reads output parameter 0x512D: byte 0 sets OutputsEnable and the remaining bytes become
        /// 8-per-line hex text.
        /// </summary>
        [RelayCommand]
        private void RefreshOutputs()
        {
            string err = "";
            byte[] output_value = null;
            if (engx_client == null)
            {
                return;
            }
            OutputValuesText = "";

            // check if we are connected to USB adapter and AP master
            CertificationInfo cert = new CertificationInfo();
            // Without a parent the USBMASTER option is used.
            if (engx_client.Init(false, ref err, ParentModel == null ? ENGTOption.USBMASTER : ParentModel.ENGTOption, ref cert) != 0)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to connect to USB adapter/AP master: {err}");
                return;
            }

            // read output values parameter
            if (engx_client.ReadAPParameter(ap_index, 0x512D, Port, ref output_value, ref err) == 0)
            {
                if (output_value != null && output_value.Length > 0)
                {
                    // The output text is rebuilt with the same 8-byte chunking as the inputs.
                    OutputsEnable = Convert.ToBoolean(output_value[0]);
                    // generate output values text
                    for (int i = 1; i < output_value.Length; i += Math.Min(8, output_value.Length - i))
                    {
                        OutputValuesText += "0x" + string.Join(" 0x", output_value.Skip(i)
                            .Take(Math.Min(8, output_value.Length - i)).Select(x => x.ToString("X2"))) + "\n";
                    }
                    OutputValuesText = OutputValuesText.TrimEnd('\n');
                }
            }

            engx_client.Close();
        }

        /// <summary>
        /// Lets the user pick an IODD XML file and parses it with the 1.0.1 or the 1.1 parser. It
        /// writes vendor, identification and variable entries as ISDUs and fills the configuration
        /// properties, then calls WriteValues. A failed parse is logged and nothing more is
        /// written.
        /// </summary>
        [RelayCommand]
        public void ParseIODD()
        {
            CertificationInfo cert = new CertificationInfo();
            string err;
            string path;

            // select File via FileDialog
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Title = "Select .xml file for IO-Link Test-Device...";
            dlg.DefaultExt = "IODD files|*.xml";
            // The last used folder is offered again, starting from "C:\\".
            if (Directory.Exists(iodd_directory))
            {
                dlg.InitialDirectory = iodd_directory;
            }
            dlg.Filter = dlg.DefaultExt;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Remembered only in this object, for the next dialog.
                iodd_directory = System.IO.Path.GetDirectoryName(dlg.FileName);
                path = dlg.FileName;
            }
            else
            {
                return;
            }

            // A cancelled dialog or a missing client ends the import before any device access.
            if (engx_client == null)
            {
                return;
            }

            // check if we are connected to USB adapter and AP master
            err = "";
            if (engx_client.Init(false, ref err, ParentModel == null ? ENGTOption.USBMASTER : ParentModel.ENGTOption, ref cert) != 0)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to connect to USB adapter/AP master: {err}");
                return;
            }

            try
            {
                // Only files whose names end in "IODD1.0.1.xml" take the 1.0.1 parser. Every other
                // file name is parsed as 1.1.
                if (path.EndsWith("IODD1.0.1.xml"))
                {
                    IODD_Parser.IODD1_0_1.IODevice ioDevice;
                    IODD_Parser.IODD_Parser.Parse_IODD_101(path, out ioDevice);

                    // set device Id, vendor Id
                    DeviceId = ioDevice.ProfileBody.DeviceIdentity.deviceId;
                    VendorId = ioDevice.ProfileBody.DeviceIdentity.vendorId;

                    // Vendor Name
                    if (ioDevice.ProfileBody.DeviceIdentity.vendorName != null && ioDevice.ProfileBody.DeviceIdentity.vendorName != "")
                    {
                        // Vendor name goes to ISDU index 0x0010 with read code 0 and write code
                        // 0x8023.
                        ISDUAdd(0x0010, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(ioDevice.ProfileBody.DeviceIdentity.vendorName));
                    }

                    // Vendor Text
                    // A text id missing from the primary language is skipped like an empty one.
                    if (ioDevice.ProfileBody.DeviceIdentity.VendorText != null && ioDevice.ProfileBody.DeviceIdentity.VendorText.textId != null
                        && ioDevice.ProfileBody.DeviceIdentity.VendorText.textId != ""
                        && ioDevice.ExternalTextCollection.PrimaryLanguage.Text.Any(e => e.id == ioDevice.ProfileBody.DeviceIdentity.VendorText.textId))
                    {
                        // Vendor text is resolved through the primary-language text table and sent
                        // to index 0x0011.
                        ISDUAdd(0x0011, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(ioDevice.ExternalTextCollection.PrimaryLanguage.Text.Where(e => e.id == ioDevice.ProfileBody.DeviceIdentity.VendorText.textId).FirstOrDefault().value));
                    }

                    // get variables
                    IODD_Parser.IODD_Common_101.VariableCollectionT variables = ioDevice.ProfileBody.DeviceFunction.VariableCollection as IODD_Parser.IODD_Common_101.VariableCollectionT;
                    // get UI
                    IODD_Parser.IODD_Common_101.MenuT[] userinterface = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu;
                    // get observer identification menu
                    string observerIdentificationMenuId = ioDevice.ProfileBody.DeviceFunction.UserInterface.ObserverRoleMenuSet.IdentificationMenu.menuId;
                    // Only the first menu whose id matches the observer identification menu is
                    // processed; the break below ends the search.
                    foreach (IODD_Parser.IODD_Common_101.MenuT menu in userinterface)
                    {
                        if (menu.id == observerIdentificationMenuId)
                        {
                            // Items other than variable references are ignored.
                            foreach (var item in (object[])menu.Items)
                            {
                                if (item is IODD_Parser.IODD_Common_101.UIVariableRefT tmpVariable)
                                {
                                    string value = "";
                                    try
                                    {
                                        // The default value comes from the matching standard
                                        // variable reference. If the lookup throws, for example
                                        // because the collection is missing, the item is skipped
                                        // through continue.
                                        var tmp = (IODD_Parser.IODD_Common_101.StdVariableRefT)variables.StdVariableRef.Where(e => e.id == tmpVariable.variableId).FirstOrDefault();
                                        if (tmp != null) { value = tmp.defaultValue; }
                                    }
                                    catch { continue; }
                                    // Maps identification variables to indexes: name 0x0012, ID
                                    // 0x0013, text 0x0014, serial number 0x0015, hardware revision
                                    // 0x0016 and firmware revision 0x0017. Other variable ids are
                                    // not sent.
                                    switch (tmpVariable.variableId)
                                    {
                                        case "V_ProductName":
                                            if (value == null || value == "")
                                            {
                                                // An empty default is sent as one zero byte with
                                                // error code 0x8011 for both read and write. A
                                                // non-empty one is sent as UTF-8 with codes 0 and
                                                // 0x8023.
                                                ISDUAdd(0x0012, 0x0000, 0x8011, 0x8011, new byte[1]);
                                            }
                                            else
                                            {
                                                ISDUAdd(0x0012, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(value));
                                            }
                                            break;
                                        case "V_ProductText":
                                            if (value == null || value == "")
                                            {
                                                ISDUAdd(0x0014, 0x0000, 0x8011, 0x8011, new byte[1]);
                                            }
                                            else
                                            {
                                                ISDUAdd(0x0014, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(value));
                                            }
                                            break;
                                        case "V_ProductID":
                                            if (value == null || value == "")
                                            {
                                                ISDUAdd(0x0013, 0x0000, 0x8011, 0x8011, new byte[1]);
                                            }
                                            else
                                            {
                                                ISDUAdd(0x0013, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(value));
                                            }
                                            break;
                                        case "V_SerialNumber":
                                            if (value == null || value == "")
                                            {
                                                ISDUAdd(0x0015, 0x0000, 0x8011, 0x8011, new byte[1]);
                                            }
                                            else
                                            {
                                                ISDUAdd(0x0015, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(value));
                                            }
                                            break;
                                        case "V_HardwareRevision":
                                            if (value == null || value == "")
                                            {
                                                ISDUAdd(0x0016, 0x0000, 0x8011, 0x8011, new byte[1]);
                                            }
                                            else
                                            {
                                                ISDUAdd(0x0016, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(value));
                                            }
                                            break;
                                        case "V_FirmwareRevision":
                                            if (value == null || value == "")
                                            {
                                                ISDUAdd(0x0017, 0x0000, 0x8011, 0x8011, new byte[1]);
                                            }
                                            else
                                            {
                                                ISDUAdd(0x0017, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(value));
                                            }
                                            break;
                                    }
                                }
                            }
                            break;
                        }
                    }

                    // process device variables as parameter
                    if (ioDevice.ProfileBody.DeviceFunction.VariableCollection.Variable != null)
                    {
                        foreach (var variable in ioDevice.ProfileBody.DeviceFunction.VariableCollection.Variable)
                        {
                            // Each declared variable becomes an ISDU entry at its own index with
                            // subindex 0 and zero-filled data. IOLParameter is used here to obtain
                            // the bit length.
                            IOLParameter para = new IOLParameter(null, variable.id,
                                variable.Name != null ? variable.Name.textId : "", variable.index, 0,
                                variable.Item, variable.accessRights, ioDevice.ProfileBody.DeviceFunction.DatatypeCollection,
                                ioDevice.ExternalTextCollection, variable.defaultValue);
                            // The length is rounded up to whole bytes. For example, 12 bits give
                            // ceil(1.5) = 2 bytes and 8 bits give 1.
                            byte[] data = new byte[(int)Math.Ceiling(para.BitLength / 8.0)];
                            // A write-only variable gets read code 0x8023, a read-only one gets
                            // write code 0x8023, and any other access gets 0 for both.
                            ISDUAdd(variable.index, 0x00, variable.accessRights == IODD_Parser.IODD_Common_101.AccessRightsT.wo ? (ushort)0x8023 : (ushort)0, variable.accessRights == IODD_Parser.IODD_Common_101.AccessRightsT.ro ? (ushort)0x8023 : (ushort)0, data);
                        }
                    }

                    IODD_Parser.IODD1_0_1.IOLinkCommNetworkProfileT commProfile = ioDevice.CommNetworkProfile as IODD_Parser.IODD1_0_1.IOLinkCommNetworkProfileT;
                    IODD_Parser.IODD1_0_1.IOLinkInterfaceTBaudrate baudrate = commProfile.TransportLayers.PhysicalLayer.baudrate;
                    // An unknown baud rate value falls back to code 3.
                    switch (baudrate)
                    {
                        case IODD_Parser.IODD1_0_1.IOLinkInterfaceTBaudrate.COM1:
                            IOLinkComm = 1;
                            break;
                        case IODD_Parser.IODD1_0_1.IOLinkInterfaceTBaudrate.COM2:
                            IOLinkComm = 2;
                            break;
                        case IODD_Parser.IODD1_0_1.IOLinkInterfaceTBaudrate.COM3:
                            IOLinkComm = 3;
                            break;
                        default:
                            IOLinkComm = 3;
                            break;
                    }
                    // Assigns the field directly, so SelectedIOLinkRev and change notifications
                    // are not updated here. WriteValues sends the value as byte 10.
                    switch (commProfile.iolinkRevision)
                    {
                        case "V1.1":
                        case "v1.1":
                            io_link_rev = 0x11;
                            break;
                        case "V1.0":
                        default:
                            io_link_rev = 0x10;
                            break;
                    }
                    // Taken as given in the IODD. WriteValues later divides it by 100.
                    MinCycleTime = (ushort)commProfile.TransportLayers.PhysicalLayer.minCycleTime;
                    SIOSupported = commProfile.TransportLayers.PhysicalLayer.sioSupported;

                    PDINLengthBits = (ushort)0;
                    PDOUTLengthBits = (ushort)0;
                    // Each length grows only while it is still 0, so the first non-zero entry
                    // wins. For example, input lengths 0, 16 and 32 give 16.
                    foreach (var pd in ioDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData)
                    {
                        if (pd.ProcessDataIn != null && PDINLengthBits == 0)
                        {
                            PDINLengthBits += pd.ProcessDataIn.bitLength;
                        }
                        if (pd.ProcessDataOut != null && PDOUTLengthBits == 0)
                        {
                            PDOUTLengthBits += pd.ProcessDataOut.bitLength;
                        }
                    }
                }
                else
                {
                    // Same import steps for the 1.1 schema types. This branch additionally derives
                    // the two OD lengths from the M-sequence capability.
                    IODD_Parser.IODD1_1.IODevice ioDevice;
                    IODD_Parser.IODD_Parser.Parse_IODD(path, out ioDevice);

                    // set device Id, vendor Id
                    DeviceId = ioDevice.ProfileBody.DeviceIdentity.deviceId;
                    VendorId = ioDevice.ProfileBody.DeviceIdentity.vendorId;

                    // Vendor Name
                    if (ioDevice.ProfileBody.DeviceIdentity.vendorName != null && ioDevice.ProfileBody.DeviceIdentity.vendorName != "")
                    {
                        ISDUAdd(0x0010, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(ioDevice.ProfileBody.DeviceIdentity.vendorName));
                    }

                    // Vendor Text
                    if (ioDevice.ProfileBody.DeviceIdentity.VendorText != null && ioDevice.ProfileBody.DeviceIdentity.VendorText.textId != null
                        && ioDevice.ProfileBody.DeviceIdentity.VendorText.textId != ""
                        && ioDevice.ExternalTextCollection.PrimaryLanguage.Items.Any(e => e.id == ioDevice.ProfileBody.DeviceIdentity.VendorText.textId))
                    {
                        // Looks up the vendor text in the Items collection of the 1.1 text table.
                        ISDUAdd(0x0011, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(ioDevice.ExternalTextCollection.PrimaryLanguage.Items.Where(e => e.id == ioDevice.ProfileBody.DeviceIdentity.VendorText.textId).FirstOrDefault().value));
                    }

                    // get variables
                    IODD_Parser.IODD_Common.VariableCollectionT variables = ioDevice.ProfileBody.DeviceFunction.VariableCollection as IODD_Parser.IODD_Common.VariableCollectionT;
                    // get UI
                    IODD_Parser.IODD_Common.MenuT[] userinterface = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu;
                    // get observer identification menu
                    string observerIdentificationMenuId = ioDevice.ProfileBody.DeviceFunction.UserInterface.ObserverRoleMenuSet.IdentificationMenu.menuId;
                    // Same single-menu identification walk as in the 1.0.1 branch.
                    foreach (IODD_Parser.IODD_Common.MenuT menu in userinterface)
                    {
                        if (menu.id == observerIdentificationMenuId)
                        {
                            foreach (var item in (object[])menu.Items)
                            {
                                if (item is IODD_Parser.IODD_Common.UIVariableRefT tmpVariable)
                                {
                                    string value = "";
                                    try
                                    {
                                        var tmp = (IODD_Parser.IODD_Common.StdVariableRefT)variables.StdVariableRef.Where(e => e.id == tmpVariable.variableId).FirstOrDefault();
                                        if (tmp != null) { value = tmp.defaultValue; }
                                    }
                                    catch { continue; }
                                    switch (tmpVariable.variableId)
                                    {
                                        case "V_ProductName":
                                            if (value == null || value == "")
                                            {
                                                ISDUAdd(0x0012, 0x0000, 0x8011, 0x8011, new byte[1]);
                                            }
                                            else
                                            {
                                                ISDUAdd(0x0012, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(value));
                                            }
                                            break;
                                        case "V_ProductText":
                                            if (value == null || value == "")
                                            {
                                                ISDUAdd(0x0014, 0x0000, 0x8011, 0x8011, new byte[1]);
                                            }
                                            else
                                            {
                                                ISDUAdd(0x0014, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(value));
                                            }
                                            break;
                                        case "V_ProductID":
                                            if (value == null || value == "")
                                            {
                                                ISDUAdd(0x0013, 0x0000, 0x8011, 0x8011, new byte[1]);
                                            }
                                            else
                                            {
                                                ISDUAdd(0x0013, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(value));
                                            }
                                            break;
                                        case "V_SerialNumber":
                                            if (value == null || value == "")
                                            {
                                                ISDUAdd(0x0015, 0x0000, 0x8011, 0x8011, new byte[1]);
                                            }
                                            else
                                            {
                                                ISDUAdd(0x0015, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(value));
                                            }
                                            break;
                                        case "V_HardwareRevision":
                                            if (value == null || value == "")
                                            {
                                                ISDUAdd(0x0016, 0x0000, 0x8011, 0x8011, new byte[1]);
                                            }
                                            else
                                            {
                                                ISDUAdd(0x0016, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(value));
                                            }
                                            break;
                                        case "V_FirmwareRevision":
                                            if (value == null || value == "")
                                            {
                                                ISDUAdd(0x0017, 0x0000, 0x8011, 0x8011, new byte[1]);
                                            }
                                            else
                                            {
                                                ISDUAdd(0x0017, 0x0000, 0x0000, 0x8023, System.Text.Encoding.UTF8.GetBytes(value));
                                            }
                                            break;
                                    }
                                }
                            }
                            break;
                        }
                    }

                    // process device variables as parameter
                    if (ioDevice.ProfileBody.DeviceFunction.VariableCollection.Variable != null)
                    {
                        foreach (var variable in ioDevice.ProfileBody.DeviceFunction.VariableCollection.Variable)
                        {
                            IOLParameter para = new IOLParameter(null, variable.id,
                                variable.Name != null ? variable.Name.textId : "", variable.index, 0,
                                variable.Item, variable.accessRights, ioDevice.ProfileBody.DeviceFunction.DatatypeCollection,
                                ioDevice.ExternalTextCollection, variable.defaultValue);
                            byte[] data = new byte[(int)Math.Ceiling(para.BitLength / 8.0)];
                            ISDUAdd(variable.index, 0x00, variable.accessRights == IODD_Parser.IODD_Common.AccessRightsT.wo ? (ushort)0x8023 : (ushort)0, variable.accessRights == IODD_Parser.IODD_Common.AccessRightsT.ro ? (ushort)0x8023 : (ushort)0, data);
                        }
                    }

                    IODD_Parser.IODD1_1.IOLinkCommNetworkProfileT commProfile = ioDevice.CommNetworkProfile as IODD_Parser.IODD1_1.IOLinkCommNetworkProfileT;
                    // The 1.1 schema names the field bitrate. It is mapped to the same COM codes,
                    // and unknown values become 3.
                    IODD_Parser.IODD1_1.IOLinkPhysicalLayerTBitrate baudrate = commProfile.TransportLayers.PhysicalLayer.bitrate;
                    switch (baudrate)
                    {
                        case IODD_Parser.IODD1_1.IOLinkPhysicalLayerTBitrate.COM1:
                            IOLinkComm = 1;
                            break;
                        case IODD_Parser.IODD1_1.IOLinkPhysicalLayerTBitrate.COM2:
                            IOLinkComm = 2;
                            break;
                        case IODD_Parser.IODD1_1.IOLinkPhysicalLayerTBitrate.COM3:
                            IOLinkComm = 3;
                            break;
                        default:
                            IOLinkComm = 3;
                            break;
                    }
                    // Direct field assignment, as in the 1.0.1 branch.
                    switch (commProfile.iolinkRevision)
                    {
                        case "V1.1":
                        case "v1.1":
                            io_link_rev = 0x11;
                            break;
                        case "V1.0":
                        default:
                            io_link_rev = 0x10;
                            break;
                    }
                    MinCycleTime = (ushort)commProfile.TransportLayers.PhysicalLayer.minCycleTime;
                    SIOSupported = commProfile.TransportLayers.PhysicalLayer.sioSupported;

                    PDINLengthBits = (ushort)0;
                    PDOUTLengthBits = (ushort)0;
                    foreach (var pd in ioDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData)
                    {
                        if (pd.ProcessDataIn != null && PDINLengthBits == 0)
                        {
                            PDINLengthBits += pd.ProcessDataIn.bitLength;
                        }
                        if (pd.ProcessDataOut != null && PDOUTLengthBits == 0)
                        {
                            PDOUTLengthBits += pd.ProcessDataOut.bitLength;
                        }
                    }
                    // Bits 4..5 of the M-sequence capability select the preoperate OD length: 0
                    // gives 1, 1 gives 2, 2 gives 8 and 3 gives 32. Bits 1..3 select the operate
                    // OD length. The 1.0.1 branch leaves the OD lengths unchanged.
                    byte mSequenceType = (byte)((commProfile.TransportLayers.PhysicalLayer.mSequenceCapability & 0b110000) >> 4);
                    // Example: capability 0x1A gives (0x1A & 0x30) >> 4 = 1, so preoperate length
                    // 2, and (0x1A & 0x0E) >> 1 = 5, so operate length 2.
                    byte mSequenceTypeOperate = (byte)((commProfile.TransportLayers.PhysicalLayer.mSequenceCapability & 0b1110) >> 1);
                    switch (mSequenceType)
                    {
                        case 0:
                            ODLengthPreoperate = 1;
                            break;
                        case 1:
                            ODLengthPreoperate = 2;
                            break;
                        case 2:
                            ODLengthPreoperate = 8;
                            break;
                        case 3:
                            ODLengthPreoperate = 32;
                            break;
                    }
                    // The operate code comes from three bits: 0 and 4 give 1, 1 and 5 give 2, 2 and
                    // 6 give 8, and 7 gives 32.
                    switch (mSequenceTypeOperate)
                    {
                        case 0:
                        case 4:
                            ODLengthOperate = 1;
                            break;
                        case 1:
                        case 5:
                            ODLengthOperate = 2;
                            break;
                        case 2:
                        case 6:
                            ODLengthOperate = 8;
                            break;
                        // Operate code 3 has no case, so it leaves ODLengthOperate as it was.
                        case 7:
                            ODLengthOperate = 32;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // A failed import is logged and its partly set values are not written.
                ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to import IODD: {e.Message}");
                engx_client.Close();
                return;
            }

            // write data to AP
            WriteValues();

            // Closes the client after WriteValues, which also calls Init and Close itself.
            engx_client.Close();
        }

        /// <summary>
        /// Read-modify-write of configuration record 0x512C. Byte 6 and any bytes after 18 keep the
        /// device's values. After a successful write it waits 500 ms, then reloads the inputs and
        /// outputs, whose lengths may have changed.
        /// </summary>
        [RelayCommand]
        public void WriteValues()
        {
            byte[] values = null;
            string err = "";

            // check if we are connected to USB adapter and AP master
            CertificationInfo cert = new CertificationInfo();
            // The write path has its own Init, so it works both as a standalone command and after
            // ParseIODD.
            if (engx_client.Init(false, ref err, ParentModel == null ? ENGTOption.USBMASTER : ParentModel.ENGTOption, ref cert) != 0)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to connect to USB adapter/AP master: {err}");
                return;
            }

            // get original status array
            if (engx_client.ReadAPParameter(ap_index, 0x512C, Port, ref values, ref err) != 0)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to read parameter 20780: {err}");
            }
            else if (values.Length < 19)
            {
                // 20780 in the log texts is 0x512C in decimal. Records shorter than 19 bytes are
                // not written.
                ParentModel.CreateLogEntry(LogLevel.Error, $"Parameter 20780 contains less than 19 bytes.");
            }
            else
            {
                // set new values
                values[0] = IOLinkComm;
                // The vendor id is split little-endian: 0x1234 is stored as 0x34, 0x12.
                values[1] = (byte)((VendorId) & 0xFF);
                values[2] = (byte)((VendorId >> 8) & 0xFF);
                values[3] = (byte)((DeviceId) & 0xFF);
                values[4] = (byte)((DeviceId >> 8) & 0xFF);
                values[5] = (byte)((DeviceId >> 16) & 0xFF);
                values[7] = Convert.ToByte(SIOSupported);
                // Division binds tighter than the shift, so byte 9 is (MinCycleTime / 100) >> 8.
                // For example, 1200 gives 12, so bytes 0x0C and 0x00.
                values[8] = (byte)((MinCycleTime / 100) & 0xFF);
                values[9] = (byte)((MinCycleTime / 100 >> 8) & 0xFF);
                values[10] = IOLinkRev;
                values[11] = (byte)((PDINLengthBits) & 0xFF);
                values[12] = (byte)((PDINLengthBits >> 8) & 0xFF);
                values[13] = (byte)((PDOUTLengthBits) & 0xFF);
                values[14] = (byte)((PDOUTLengthBits >> 8) & 0xFF);
                values[15] = ODLengthPreoperate;
                values[16] = ODLengthOperate;
                values[17] = Convert.ToByte(ISDUSupported);
                values[18] = Convert.ToByte(Active);
                // write back to AP
                if (engx_client.WriteAPParameter(ap_index, 0x512C, Port, values, out err) != 0)
                {
                    ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to write parameter 20780: {err}");
                }
                else
                {
                    // wait a little bit before reading required values
                    System.Threading.Thread.Sleep(500);

                    // read input value parameter
                    if (engx_client.ReadAPParameter(ap_index, 0x512E, Port, ref values, ref err) == 0)
                    {
                        // regenerate available inputs
                        List<byte> inputsTmp = new List<byte>();
                        // The input record is read again because the PD lengths just written can
                        // change its size. The index list and local bytes are rebuilt in the same
                        // order as in the constructor.
                        for (int i = 0; i < values.Length - 1; i++)
                        {
                            inputsTmp.Add((byte)i);
                        }
                        // This must come before the Array.Copy below, because the setter allocates
                        // the destination array.
                        AvailableInputs = inputsTmp;
                        // regenerate input values value text
                        Array.Copy(values, 1, _availableInputValues, 0, values.Length - 1);
                        InputsPDValid = InputsPDValidSet = Convert.ToBoolean(values[0]);
                        InputValuesText = "";
                        for (int i = 1; i < values.Length; i += Math.Min(8, values.Length - i))
                        {
                            InputValuesText += "0x" + string.Join(" 0x", values.Skip(i)
                                .Take(Math.Min(8, values.Length - i)).Select(x => x.ToString("X2"))) + "\n";
                        }
                        InputValuesText = InputValuesText.TrimEnd('\n');
                    }

                    // update output value text
                    RefreshOutputs();
                }
            }

            engx_client.Close();
        }

        /// <summary>
        /// Read-modify-write of event record 0x5130. The first four bytes are replaced with
        /// trigger, qualifier and code, and the rest of the device's record is kept.
        /// </summary>
        [RelayCommand]
        public void SendIOLEvent()
        {
            if (engx_client == null)
            {
                return;
            }

            byte[] values = null;
            string err = "";

            // check if we are connected to USB adapter and AP master
            CertificationInfo cert = new CertificationInfo();
            // The nested conditional selects USBMASTER without a parent and the parent's option
            // otherwise.
            if (engx_client.Init(false, ref err, ParentModel == null ? ENGTOption.USBMASTER : ParentModel == null ? ENGTOption.USBMASTER
                : ParentModel.ENGTOption, ref cert) != 0)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to connect to USB adapter/AP master: {err}");
                return;
            }

            // get original event array
            if (engx_client.ReadAPParameter(ap_index, 0x5130, Port, ref values, ref err) != 0)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to read parameter 20784: {err}");
            }
            else if (values.Length < 19)
            {
                // 20784 is 0x5130 in decimal. Records shorter than 19 bytes are not written.
                ParentModel.CreateLogEntry(LogLevel.Error, $"Parameter 20784 contains less than 19 bytes.");
            }
            else
            {
                // set new values
                values[0] = EventTrigger;
                values[1] = EventQualifier;
                // The event code is sent high byte first. For example, 0x1234 gives values[2] =
                // 0x12 and values[3] = 0x34.
                values[2] = (byte)((EventCode >> 8) & 0xFF);
                values[3] = (byte)((EventCode) & 0xFF);

                // write back to AP
                if (engx_client.WriteAPParameter(ap_index, 0x5130, Port, values, out err) != 0)
                {
                    ParentModel.CreateLogEntry(LogLevel.Error, $"Failed to write parameter 20784: {err}");
                }
            }

            engx_client.Close();
        }

        /// <summary>
        /// Converts a hex digit string to bytes two digits at a time, after removing one leading
        /// "0x".
        /// </summary>
        private byte[] StringToByteArray(string hex)
        {
            string tmpHex = hex;
            if (hex.StartsWith("0x"))
            {
                tmpHex = hex.Substring(2);
            }
            // Only even positions start a pair. For example, "3412" gives [0x34, 0x12]. An odd
            // digit count makes the last Substring run past the end and throw.
            return (from x in Enumerable.Range(0, tmpHex.Length)
                    where x % 2 == 0
                    select Convert.ToByte(tmpHex.Substring(x, 2), 16)).ToArray();
        }

        /// <summary>
        /// Like StringToByteArray, but emits the pairs from last to first.
        /// </summary>
        private byte[] StringToByteArrayReverse(string hex)
        {
            string tmpHex = hex;
            if (hex.StartsWith("0x"))
            {
                tmpHex = hex.Substring(2);
            }
            // Even positions are visited in descending order. For example, "1234" visits 2 and
            // then 0, giving [0x34, 0x12].
            return (from x in Enumerable.Range(0, tmpHex.Length).Reverse()
                    where x % 2 == 0
                    select Convert.ToByte(tmpHex.Substring(x, 2), 16)).ToArray();
        }
    }
}

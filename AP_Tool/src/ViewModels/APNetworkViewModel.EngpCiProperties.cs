/*
 * Keeps the view model's I&M CI, ENGP and AP system state in bindable properties, and rebuilds
 * dependent state whenever a selection changes. Picking an entry from a combo box is parsed into
 * numeric IDs. Switching the ENGP data type re-renders the current data text through a raw byte
 * buffer. Changing the master or dongle address rebuilds the ENGP and SMI clients for the active
 * IP. The AP module list is kept indexed, and OrderSubSystem walks each module's Neighbors links
 * to give every module a subsystem number; any Add or Remove marks that ordering stale.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using CommunityToolkit.Mvvm.ComponentModel;
using ENGPv2_Handling;
using IODD_Parser;
using Json_Handling;
using Microsoft.Win32;
using SMITCP_Handling;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        #region I&M CI commands

        /// <summary>
        /// Backing type for the ENGP data editor. The setter converts ENGP_Data from the previously
        /// stored type (_s_engp_type) into the newly selected one, using _engp_data_raw as the
        /// common byte form. Only then does it store the new type, so the switch must run before
        /// _s_engp_type is overwritten. Decimal and float text holds two lines: the value, then
        /// "0x" and its hex digits.
        /// </summary>
        public string s_ENGP_Type
        {
            get => _s_engp_type;
            set
            {
                // Disable ENGP writes for decimal or float type, because this does not work correctly right now
                if (value == "decimal" || value == "float")
                {
                    // Decimal and float selections turn off ENGP writes. Every other type,
                    // including a repeated selection of the same type, turns them back on.
                    ENGPWriteEnabled = false;
                }
                else
                {
                    ENGPWriteEnabled = true;
                }

                // Switches on the old type, not the new one. When no type has been stored yet, or
                // the old type is not listed, nothing is converted. When old and new types are
                // equal, the raw buffer is rebuilt but the text is left unchanged.
                switch (_s_engp_type)
                {
                    // Byte array text such as "0x02 0x01" has its "0x" prefixes and spaces
                    // removed, and the remaining hex digits are turned into bytes in the order
                    // they are written.
                    case "byte array":
                    {
                        try
                        {
                            // Convert & Store new Raw Data
                            _engp_data_raw = GenericHelpers.StringToByteArray(ENGP_Data.Replace("0x", "").Replace(" ", ""));

                            // Convert data string from byte array to selected format
                            if (value == "string")
                            {
                                // Every byte must be 127 or less before the buffer is decoded as
                                // text. The first byte above that clears both the text and the raw
                                // buffer and stops the scan.
                                foreach (byte b in _engp_data_raw)
                                {
                                    if (b > 127) // Not printable character
                                    {
                                        ENGP_Data = "";
                                        _engp_data_raw = null;
                                        break;
                                    }
                                }
                                // Trailing NUL bytes are trimmed, so a terminator added by the
                                // string branch does not show up in the editor.
                                ENGP_Data = System.Text.Encoding.UTF8.GetString(_engp_data_raw).TrimEnd('\0');
                            }
                            else if (value == "decimal")
                            {
                                // Only the lengths 1, 2, 4 and 8 map to an unsigned integer; any
                                // other length leaves an empty field. BitConverter reads in
                                // machine byte order, so {02 01} becomes 258 and "0x0102".
                                switch (_engp_data_raw.Length)
                                {
                                    case 1:
                                        ENGP_Data = _engp_data_raw[0] + "\n0x" + _engp_data_raw[0].ToString("X2");
                                        break;
                                    case 2:
                                        ENGP_Data = BitConverter.ToUInt16(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt16(_engp_data_raw, 0).ToString("X4");
                                        break;
                                    case 4:
                                        ENGP_Data = BitConverter.ToUInt32(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt32(_engp_data_raw, 0).ToString("X8");
                                        break;
                                    case 8:
                                        ENGP_Data = BitConverter.ToUInt64(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt64(_engp_data_raw, 0).ToString("X16");
                                        break;
                                    default:
                                        ENGP_Data = "";
                                        break;
                                }

                            }
                            else if (value == "float")
                            {
                                // Only 4 or 8 bytes form a float or double. The hex line shows the
                                // same bits as an unsigned integer, so bytes {00 00 80 3F} give 1
                                // and 0x3F800000.
                                switch (_engp_data_raw.Length)
                                {
                                    case 4:
                                        ENGP_Data = BitConverter.ToSingle(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt32(_engp_data_raw, 0).ToString("X8");
                                        break;
                                    case 8:
                                        ENGP_Data = BitConverter.ToDouble(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt64(_engp_data_raw, 0).ToString("X16");
                                        break;
                                    default:
                                        ENGP_Data = "";
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A conversion failure is logged, the text keeps whatever value it
                            // reached, and the new type is still stored below.
                            CreateLogEntry(LogLevel.Error, "Failed to convert data: " + ex.Message);
                        }
                        break;
                    }
                    // String text is encoded as UTF-8 with a NUL terminator added. "AB" therefore
                    // becomes three bytes {41 42 00}, and "ABC" becomes four.
                    case "string":
                    {
                        try
                        {
                            // Convert & Store new Raw Data
                            _engp_data_raw = System.Text.Encoding.UTF8.GetBytes(ENGP_Data + '\0');

                            // Convert data string from string to selected format
                            if (value == "byte array")
                            {
                                // Each byte is written as lowercase "0x" plus two hex digits
                                // followed by a space, and the last space is trimmed. {41 00}
                                // becomes "0x41 0x00".
                                var sb = new System.Text.StringBuilder(_engp_data_raw.Length * 2);
                                foreach (byte b in _engp_data_raw)
                                    sb.AppendFormat("0x{0:x2} ", b);
                                ENGP_Data = (sb.ToString()).TrimEnd();
                            }
                            else if (value == "decimal")
                            {
                                switch (_engp_data_raw.Length)
                                {
                                    case 1:
                                        ENGP_Data = _engp_data_raw[0] + "\n0x" + _engp_data_raw[0].ToString("X2");
                                        break;
                                    case 2:
                                        ENGP_Data = BitConverter.ToUInt16(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt16(_engp_data_raw, 0).ToString("X4");
                                        break;
                                    case 4:
                                        ENGP_Data = BitConverter.ToUInt32(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt32(_engp_data_raw, 0).ToString("X8");
                                        break;
                                    case 8:
                                        ENGP_Data = BitConverter.ToUInt64(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt64(_engp_data_raw, 0).ToString("X16");
                                        break;
                                    default:
                                        ENGP_Data = "";
                                        break;
                                }
                            }
                            else if (value == "float")
                            {
                                switch (_engp_data_raw.Length)
                                {
                                    case 4:
                                        ENGP_Data = BitConverter.ToSingle(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt32(_engp_data_raw, 0).ToString("X8");
                                        break;
                                    case 8:
                                        ENGP_Data = BitConverter.ToDouble(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt64(_engp_data_raw, 0).ToString("X16");
                                        break;
                                    default:
                                        ENGP_Data = "";
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to convert data: " + ex.Message);
                        }
                        break;
                    }
                    // Decimal text is read back from its second line only, so the numeric first
                    // line is ignored and any hand edit to it is lost.
                    case "decimal":
                    {
                        try
                        {
                            // Convert & Store new Raw Data
                            _engp_data_raw = GenericHelpers.StringToByteArray(ENGP_Data.Split('\n')[1].Replace("0x", ""));
                            // The hex line is written most-significant byte first, so it is
                            // reversed into BitConverter order. "0x0102" gives {01 02}, which
                            // becomes {02 01}; converting back to decimal then reproduces 258.
                            Array.Reverse(_engp_data_raw);

                            // Convert data string from decimal to selected format
                            if (value == "byte array")
                            {
                                var sb = new System.Text.StringBuilder(_engp_data_raw.Length * 2);
                                foreach (byte b in _engp_data_raw)
                                    sb.AppendFormat("0x{0:x2} ", b);
                                ENGP_Data = (sb.ToString()).TrimEnd();
                            }
                            else if (value == "string")
                            {
                                foreach (byte b in _engp_data_raw)
                                {
                                    if (b > 127) // Not printable character
                                    {
                                        ENGP_Data = "";
                                        _engp_data_raw = null;
                                        break;
                                    }
                                }
                                // This branch, and the matching float-to-string branch, decode
                                // with ASCII rather than UTF-8. That gives the same result here
                                // because every byte has already been checked to be 127 or less.
                                ENGP_Data = new System.Text.ASCIIEncoding().GetString(_engp_data_raw).TrimEnd('\0');
                            }
                            else if (value == "float")
                            {
                                switch (_engp_data_raw.Length)
                                {
                                    case 4:
                                        ENGP_Data = BitConverter.ToSingle(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt32(_engp_data_raw, 0).ToString("X8");
                                        break;
                                    case 8:
                                        ENGP_Data = BitConverter.ToDouble(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt64(_engp_data_raw, 0).ToString("X16");
                                        break;
                                    default:
                                        ENGP_Data = "";
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to convert data: " + ex.Message);
                        }
                        break;
                    }
                    // Float text is parsed the same way as decimal text: the second line holds the
                    // hex bit pattern, which is reversed into machine order.
                    case "float":
                    {
                        try
                        {
                            // Convert & Store new Raw Data
                            _engp_data_raw = GenericHelpers.StringToByteArray(ENGP_Data.Split('\n')[1].Replace("0x", ""));
                            Array.Reverse(_engp_data_raw);

                            // Convert data string from float to selected format
                            if (value == "byte array")
                            {
                                var sb = new System.Text.StringBuilder(_engp_data_raw.Length * 2);
                                foreach (byte b in _engp_data_raw)
                                    sb.AppendFormat("0x{0:x2} ", b);
                                ENGP_Data = (sb.ToString()).TrimEnd();
                            }
                            else if (value == "string")
                            {
                                foreach (byte b in _engp_data_raw)
                                {
                                    if (b > 127) // Not printable character
                                    {
                                        ENGP_Data = "";
                                        _engp_data_raw = null;
                                        break;
                                    }
                                }
                                ENGP_Data = new System.Text.ASCIIEncoding().GetString(_engp_data_raw).TrimEnd('\0');
                            }
                            else if (value == "decimal")
                            {
                                // A 4-byte float pattern turns into an unsigned integer of the
                                // same bits. 1.0f, {00 00 80 3F}, becomes 1065353216 and
                                // "0x3F800000".
                                switch (_engp_data_raw.Length)
                                {
                                    case 1:
                                        ENGP_Data = _engp_data_raw[0] + "\n0x" + _engp_data_raw[0].ToString("X2");
                                        break;
                                    case 2:
                                        ENGP_Data = BitConverter.ToUInt16(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt16(_engp_data_raw, 0).ToString("X4");
                                        break;
                                    case 4:
                                        ENGP_Data = BitConverter.ToUInt32(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt32(_engp_data_raw, 0).ToString("X8");
                                        break;
                                    case 8:
                                        ENGP_Data = BitConverter.ToUInt64(_engp_data_raw, 0) + "\n0x" + BitConverter.ToUInt64(_engp_data_raw, 0).ToString("X16");
                                        break;
                                    default:
                                        ENGP_Data = "";
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to convert data: " + ex.Message);
                        }
                        break;
                    }
                }

                // The new type is stored and announced only after the conversion, so the next type
                // change converts from this one.
                _s_engp_type = value;
                OnPropertyChanged(nameof(s_ENGP_Type));
            }
        }

        /// <summary>
        /// Bound enable flag for ENGP writes. It is set by the s_ENGP_Type setter on every type
        /// change.
        /// </summary>
        public bool ENGPWriteEnabled
        {
            get => eNGPWriteEnabled;
            set
            {
                eNGPWriteEnabled = value;
                OnPropertyChanged(nameof(ENGPWriteEnabled));
            }
        }

        public ObservableCollection<string> CiCmdCollection
        {
            get => _cicmdcollection;
            set
            {
                _cicmdcollection = value;
                OnPropertyChanged(nameof(CiCmdCollection));
            }
        }

        /// <summary>
        /// Selecting a catalog entry copies the text before the first '|' into CICommand, with
        /// trailing spaces trimmed. "ABC | description" gives "ABC". The setter raises no change
        /// notification for s_CiCmd itself.
        /// </summary>
        public string s_CiCmd
        {
            get => _s_cicmd;
            set
            {
                _s_cicmd = value;
                // Text without a '|' is copied whole, because Split then returns the entire string
                // as element 0.
                CICommand = _s_cicmd.Split('|')[0].TrimEnd();
            }
        }

        public ObservableCollection<string> CiHistoryCollection
        {
            get => _cihistorycollection;
            set
            {
                _cihistorycollection = value;
                OnPropertyChanged(nameof(CiHistoryCollection));
            }
        }

        /// <summary>
        /// Picking a history entry copies it unchanged into CICommand, so it can be edited or sent
        /// again.
        /// </summary>
        public string s_CiHistory
        {
            get => _s_cihistory;
            set
            {
                _s_cihistory = value;
                CICommand = _s_cihistory;
            }
        }

        public ObservableCollection<string> ENGPParamIDCollection
        {
            get => _engpparamidcollection;
            set
            {
                _engpparamidcollection = value;
                OnPropertyChanged(nameof(ENGPParamIDCollection));
            }
        }
        /// <summary>
        /// Parameter entries carry their numeric ID in the last parenthesis pair. "Name (42)" gives
        /// ENGP_ParameterID 42 and the string "42".
        /// </summary>
        public string s_ENGPParamID
        {
            get => _s_engpparamid;
            set
            {
                try
                {
                    // A null selection skips parsing but is still stored, so clearing the combo
                    // box keeps the previous numeric ID.
                    if (value != null)
                    {
                        // Both the numeric and the string form come from the same last "("
                        // segment. Because Convert.ToUInt32 runs first, a non-numeric ID throws
                        // before either ID or the selection changes.
                        ENGP_ParameterID = Convert.ToUInt32(value.Split('(').Last().TrimEnd(')', ' '));
                        ENGP_ParameterIDString = value.Split('(').Last().TrimEnd(')', ' ');
                    }
                    _s_engpparamid = value;
                }
                catch (Exception e)
                {
                    // On failure only a log entry is written; _s_engpparamid keeps its previous
                    // selection.
                    CreateLogEntry(LogLevel.Error, "Failed to set Parameter ID " + value + ". Exception:" + e.Message);
                }
            }
        }

        /// <summary>
        /// Replacing this collection raises no change notification, so bindings only pick up
        /// changes to its items.
        /// </summary>
        public ObservableCollection<string> ENGPFileIDCollection
        {
            get => _engpfileidcollection;    
            set => _engpfileidcollection = value; 
        }

        /// <summary>
        /// File IDs are parsed the same way as parameter IDs. The selection field is updated only
        /// when parsing succeeds.
        /// </summary>
        public string s_ENGPFileID
        {
            get => _s_engpfileid;
            set
            {
                try
                {
                    ENGP_FileID = Convert.ToUInt32(value.Split('(').Last().TrimEnd(')', ' '));
                    ENGP_FileIDString = value.Split('(').Last().TrimEnd(')', ' ');
                    _s_engpfileid = value;
                }
                catch (Exception e)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to set File ID " + value + ". Exception:" + e.Message);
                }
            }
        }

        public ObservableCollection<string> ENGPFileNameCollection
        {
            get => _engpfilenamecollection;
            set => _engpfilenamecollection = value;
        }

        /// <summary>
        /// The selected file name is mirrored unchanged into ENGP_FileNameString.
        /// </summary>
        public string s_ENGPFileName
        {
            get => _s_engpfilename;
            set
            {
                _s_engpfilename = value;
                ENGP_FileNameString = _s_engpfilename;
            }
        }

        public ObservableCollection<string> APSystemStateCollection
        {
            get => _apsystemstatecollection;
            set => _apsystemstatecollection = value;
        }

        /// <summary>
        /// The system state is parsed as a 16-bit value from the last parenthesis pair. A number
        /// outside 0 to 65535 throws an OverflowException, which is logged, and the previous
        /// selection is kept.
        /// </summary>
        public string s_ENGPSystemState
        {
            get => _s_engpsystemstate;
            set
            {
                try
                {
                    ENGP_SystemState = Convert.ToUInt16(value.Split('(').Last().TrimEnd(')', ' '));
                    _s_engpsystemstate = value;
                }
                catch (Exception e)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to set File ID " + value + ". Exception:" + e.Message);
                }
            }
        }

        public ObservableCollection<string> ENGPMethodIDCollection
        {
            get => _engpmethodidcollection;
            set
            {
                _engpmethodidcollection = value;
                OnPropertyChanged(nameof(ENGPMethodIDCollection));
            }
        }
        /// <summary>
        /// Method IDs follow the same "(id)" parsing as parameter and file IDs. The selection is
        /// stored only after both ID forms have been set.
        /// </summary>
        public string s_ENGPMethodID
        {
            get => _s_engpmethodid;
            set
            {
                try
                {
                    ENGP_MethodID = Convert.ToUInt32(value.Split('(').Last().TrimEnd(')', ' '));
                    ENGP_MethodIDString = value.Split('(').Last().TrimEnd(')', ' ');  
                    _s_engpmethodid = value;
                }
                catch (Exception e)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to set ENGP Method ID " + value + ". Exception:" + e.Message);
                }
            }
        }

        public bool Customer_Release
        {
            get => _customer_release;
            set
            {
                _customer_release = value;
                OnPropertyChanged(nameof(Customer_Release));
            }
        }

        public ENG_Interface ENGPClient
        {
            get => _engpclient;
            set => _engpclient = value;
        }

        public SMIClient SMIClient
        {
            get => _smiClient;
            set => _smiClient = value;
        }

        /// <summary>
        /// The equality check skips the notification when the text has not changed. The same guard
        /// is used on most of the properties below.
        /// </summary>
        public string CICommand
        {
            get => _cicommand;
            set
            {
                if (Equals(value, _cicommand)) return;
                _cicommand = value;
                OnPropertyChanged(nameof(CICommand));
            }
        }

        public string CIResponse
        {
            get => _ciresponse;
            set
            {
                if (Equals(value, _ciresponse)) return;
                _ciresponse = value;
                OnPropertyChanged(nameof(CIResponse));
            }
        }

        /// <summary>
        /// A change of the tunnel flag is written into the parent's app settings and saved right
        /// away, when a parent model is attached.
        /// </summary>
        public bool CIAPTunnel
        {
            get => _ciaptunnel;
            set
            {
                if (Equals(value, _ciaptunnel)) return;
                _ciaptunnel = value;
                if (ParentModel != null)
                {
                    ParentModel.AppSettings_I.UseAPTunnel = _ciaptunnel;
                    ParentModel.WriteAppSettings();
                }
                OnPropertyChanged(nameof(CIAPTunnel));
            }
        }

        /// <summary>
        /// Turning device use on forces the AP tunnel on as well, which also saves the settings.
        /// Turning it off leaves the tunnel flag as it is.
        /// </summary>
        public bool CIUseDevice
        {
            get => _ciusedevice;
            set
            {
                if (Equals(value, _ciusedevice)) return;
                _ciusedevice = value;
                if (value)
                    CIAPTunnel = true;
                OnPropertyChanged(nameof(CIUseDevice));
            }
        }

        public bool CIUseMethod
        {
            get => _ciusemethod;
            set
            {
                if (Equals(value, _ciusemethod)) return;
                _ciusemethod = value;
                OnPropertyChanged(nameof(CIUseMethod));
            }
        }

        public bool SyslogUseDevice
        {
            get => syslogUseDevice;
            set
            {
                if (Equals(value, syslogUseDevice)) return;
                syslogUseDevice = value;
                OnPropertyChanged(nameof(SyslogUseDevice));
            }
        }

        /// <summary>
        /// Switches between the AP master address and the dongle address. The connection is taken
        /// offline before the address changes.
        /// </summary>
        public bool UseAPMaster
        {
            get => _useapmaster;
            set
            {
                if (Equals(value, _useapmaster)) return;
                // Going offline before UsedIPAddress is set lets the status text show Offline,
                // unless logging or health analysis is running.
                Online = false;
                _useapmaster = value;
                OnPropertyChanged(nameof(UseAPMaster));
                // UsedIPAddress must be set before the clients are built, because both
                // constructors read _usedipaddress.
                if (_useapmaster)
                    UsedIPAddress = _apmasteraddress;
                else
                    UsedIPAddress = _apdongleaddress;
                // When UseEngt is 2, a new ENGT v2 client is created for the address and enabled
                // with a fixed key. For other values the current client object stays in place.
                switch (UseEngt)
                {
                    case 2:
                        _engpclient = new ENGT_Handling.ENGTClientv2(_usedipaddress.ToString());
                        _engpclient.EnableENGx("<ENGX_ENABLE_KEY>");
                        break;
                    default:
                        break;
                }
                // The trace handler is subscribed and a fresh SMI client is created for the chosen
                // address, whatever the UseEngt value.
                _engpclient.OnTrace += ENGxOnTrace;
                _smiClient = new SMITCP_Handling.SMIClient(_usedipaddress.ToString());
            }
        }
        /// <summary>
        /// Setting the address also rebuilds the window title and model status. The order of the
        /// checks sets the priority: Online, then CRC logging, then health analysis, then Offline.
        /// If Online and CRCLog are both true, the title reads "Online".
        /// </summary>
        public IPAddress UsedIPAddress
        {
            get => _usedipaddress;
            set
            {
                _usedipaddress = value;
                if (Online)
                {
                    // UsedIPAddress.ToString() needs a non-null address; a null value would throw
                    // here before the notification is raised.
                    ToolStatus = "AP_Tool " + AssemblyVersion + " - [Online - IP: " + UsedIPAddress.ToString() + "]";
                    ModelStatus = "Online";
                }
                else if (CRCLog)
                {
                    ToolStatus = "AP_Tool " + AssemblyVersion + " - [Logging - IP: " + UsedIPAddress.ToString() + "]";
                    ModelStatus = "Logging";
                }
                else if (HealthAnalysisStatus)
                {
                    ToolStatus = "AP_Tool " + AssemblyVersion + " - [Health Analysis - IP: " + UsedIPAddress.ToString() + "]";
                    ModelStatus = "Health Analysis";
                }
                else
                {
                    ToolStatus = "AP_Tool " + AssemblyVersion + " - [Offline - IP: " + UsedIPAddress.ToString() + "]";
                    ModelStatus = "Offline";
                }
                OnPropertyChanged(nameof(UsedIPAddress));
            }
        }

        public int APModuleCount
        {
            get => _apmodulecount;
            set
            {
                if (Equals(value, _apmodulecount)) return;
                _apmodulecount = value;
                OnPropertyChanged(nameof(APModuleCount));
            }
        }

        public ushort APModuleOffset
        {
            get => _apmoduleoffset;
            set
            {
                if (Equals(value, _apmoduleoffset)) return;
                _apmoduleoffset = value;
                OnPropertyChanged(nameof(APModuleOffset));
            }
        }

        /// <summary>
        /// Used only to show module names while the network is being scanned.
        /// </summary>
        public string BlueBoxName // This is a dirty workaround for the BlueBoxBrowser....Don't ask! This is only used to display the names of modules when scanning the network
        {
            get => _blueboxname;
            set
            {
                if (Equals(value, _blueboxname)) return;
                _blueboxname = value;
                OnPropertyChanged(nameof(BlueBoxName));
            }
        }

        /// <summary>
        /// Excluded from XML serialization, so the window handle is never saved with the model.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int BackLogHandle // Variable that is used to put the background log dialogue back on top of the application....
        {
            get => _back_log_handle;
            set => _back_log_handle = value;
        }

        public string APAnalysisStartButton
        {
            get => aPAnalysisStartButton;
            set
            {
                if (Equals(value, aPAnalysisStartButton)) return;
                aPAnalysisStartButton = value;
                OnPropertyChanged(nameof(APAnalysisStartButton));
            }
        }

        public bool APWriteEnabled
        {
            get => _ap_write_enabled;
            set
            {
                if (Equals(value, _ap_write_enabled)) return;
                _ap_write_enabled = value;
                OnPropertyChanged(nameof(APWriteEnabled));
            }
        }

        /// <summary>
        /// A new dongle address always takes the connection offline. It becomes the active address
        /// only when it is non-null and master mode is off; in master mode it is just remembered
        /// for a later switch.
        /// </summary>
        public IPAddress APDongleAddress
        {
            get => _apdongleaddress;
            set
            {
                if (Equals(value, _apdongleaddress)) return;
                _apdongleaddress = value;
                Online = false;
                if (_apdongleaddress != null && !_useapmaster)
                {
                    UsedIPAddress = _apdongleaddress;
                    // Only the ENGP client is rebuilt for the dongle address here; the SMI client
                    // keeps its previous address.
                    switch (UseEngt)
                    {
                        case 2:
                            _engpclient = new ENGT_Handling.ENGTClientv2(_apdongleaddress.ToString());
                            _engpclient.EnableENGx("<ENGX_ENABLE_KEY>");
                            break;
                        default:
                            break;
                    }
                    _engpclient.OnTrace += ENGxOnTrace;
                }
                OnPropertyChanged(nameof(APDongleAddress));
            }
        }

        /// <summary>
        /// A new master address drops a live connection first. The 300 ms pause happens only when
        /// the connection was online, giving it time to shut down before the client is closed and
        /// rebuilt.
        /// </summary>
        public IPAddress APMasterAddress
        {
            get => _apmasteraddress;
            set
            {
                if (Equals(value, _apmasteraddress)) return;
                _apmasteraddress = value;
                if (Online)
                {
                    Online = false;
                    Thread.Sleep(300);
                }
                // The rest of the rebuild happens only in master mode with a non-null address: new
                // active IP, debug page link, client rebuild and an empty module list.
                if (_apmasteraddress != null && _useapmaster)
                {
                    UsedIPAddress = _apmasteraddress;
                    DebugPage = "http://" + _apmasteraddress.ToString() + "/debug.htm";
                    // The old client is closed before it is replaced, so its connection does not
                    // stay open alongside the new one.
                    _engpclient.Close();
                    // Clearing the list fires CollectionChanged with a Reset action, which marks
                    // the subsystem order stale. It does not renumber anything, but the list is
                    // empty afterwards anyway.
                    APList.Clear();//I am not sure, if this is really the right place to do this for all APs, but it is for the APIP4xDMX-IL4 for sure.
                    switch (UseEngt)
                    {
                        case 2:
                            _engpclient = new ENGT_Handling.ENGTClientv2(_apmasteraddress.ToString());
                            _engpclient.EnableENGx("<ENGX_ENABLE_KEY>");
                            break;
                        default:
                            break;
                    }
                    _engpclient.OnTrace += ENGxOnTrace;
                    // Unlike the dongle path, the master path also creates a new SMI client for
                    // the new address.
                    _smiClient = new SMIClient(_apmasteraddress.ToString());
                }
                OnPropertyChanged(nameof(APMasterAddress));
            }
        }

        public bool WaitingFWUpdate
        {
            get => _waiting_fw_update;
            set
            {
                if (Equals(value, _waiting_fw_update)) return;
                _waiting_fw_update = value;
                OnPropertyChanged(nameof(WaitingFWUpdate));
            }
        }

        public bool Waiting
        {
            get => _waiting;
            set
            {
                if (Equals(value, _waiting)) return;
                _waiting = value;
                OnPropertyChanged(nameof(Waiting));
            }
        }

        public bool WaitingSystem
        {
            get => _waitingsystem;
            set
            {
                if (Equals(value, _waitingsystem)) return;
                _waitingsystem = value;
                OnPropertyChanged(nameof(WaitingSystem));
            }
        }

        /// <summary>
        /// Before the view mode flag changes, the IOLinkSupport getter of each module that is not
        /// an IO-Link module is read. The value itself is thrown away.
        /// </summary>
        public bool APListView
        {
            get => _aplistview;
            set
            {
                if (Equals(value, _aplistview)) return;

                foreach (APModule apModule in APList)
                {
                    if (!APHelpers.IsIOLModule(apModule.ModuleCode))
                    {
                        var supportState = apModule.IOLinkSupport;// Hack to drigger complete update of the List - FHEX-1341
                    }
                }
                _aplistview = value;
                OnPropertyChanged(nameof(APListView));
            }
        }

        /// <summary>
        /// Marks whether APSubSystem values match the current APList. Any Add or Remove on the list
        /// resets it to false, and OrderSubSystem sets it to true.
        /// </summary>
        public bool SubSystemOrdered
        {
            get => subSystemOrdered;
            set
            {
                if (value != subSystemOrdered)
                {
                    subSystemOrdered = value;
                    OnPropertyChanged(nameof(SubSystemOrdered));
                }
            }
        }

        /// <summary>
        /// Gives each module a subsystem number by walking the neighbor links out from the first AP
        /// master module found in APList. Neighbors[0] and Neighbors[1] lead to chains that stay in
        /// subsystem 0. Neighbors[2] opens a new subsystem, except on IMaster bases.
        /// </summary>
        public void OrderSubSystem()
        {
            // This method is used to structure the APModules into SubSystems. It needs to be called since the introducation of the CommandGateway module.
            // Without this structure parts of the configurator code will not work as exptected 

            // Do not call this method more than one
            if (SubSystemOrdered)
            {
                return;
            }

            // The counter restarts at zero, and each new branch pre-increments it. So the first
            // branch off the master gets 1, and a branch off that chain gets 2.
            APSubSystems = 0; // Reset SubSystems

            // Get Master
            APModule masterModule = null;
            // Only the first matching master is used. Without a master no module is touched, but
            // the list is still marked as ordered below.
            foreach (var apModule in APList)
            {
                if (APHelpers.IsAPMasterModule(apModule.ModuleCode))
                {
                    masterModule = apModule;
                    break;
                }
            }

            // Call set subsystem recursive method 
            if (masterModule != null)
            {
                // Neighbors holds APIndex values, not list positions, so each neighbor is looked
                // up by APIndex. The master's Neighbors needs at least three entries, or these
                // lookups throw.
                APModule tempModule = APList.FirstOrDefault(e => e.APIndex == masterModule.Neighbors[0]); // ComGWY-IDC
                if (tempModule != null)
                {
                    // The chain on Neighbors[0] is walked with DirectionIn true, so it follows
                    // each module's Neighbors[0]. The chain on Neighbors[1] below follows
                    // Neighbors[1].
                    SetSubSystem(0, ref tempModule, true);
                }

                tempModule = APList.FirstOrDefault(e => e.APIndex == masterModule.Neighbors[1]); // Left IO-Link or RSV
                if (tempModule != null)
                {
                    SetSubSystem(0, ref tempModule, false);
                }

                tempModule = APList.FirstOrDefault(e => e.APIndex == masterModule.Neighbors[2]); // GWY or RSV or IDC
                if (tempModule != null)
                {
                    if (APHelpers.IsAPIMasterModule(masterModule.ModuleCode))
                    {
                        SetSubSystem(0, ref tempModule, false); // This is a special case for the old AP4Ax IMasters. The base module does not have a communication module and uses the SubSystem connector for internal IP communication. 
                    }
                    else
                    {
                        SetSubSystem(++APSubSystems, ref tempModule, false);
                    }
                }
            }

            //Ready
            SubSystemOrdered = true;
        }

        /// <summary>
        /// Assigns sub_system to apModule and to every module along one direction: Neighbors[0]
        /// when DirectionIn is true, otherwise Neighbors[1]. Any module reachable through a
        /// module's Neighbors[2] starts its own subsystem through a recursive call. The loop ends
        /// only when no module in APList has the next APIndex, so the neighbor links must not form
        /// a cycle.
        /// </summary>
        private void SetSubSystem(byte sub_system, ref APModule apModule, bool DirectionIn)
        {
            APModule nextModule = apModule;


            // Set SubSystem ID for the current AP Module an resolve branched SubSystems , repeat for all modules in the row
            APModule otherModule;
            do
            {
                // A module visited twice, such as one reached from two chains, keeps the value
                // from the last visit.
                nextModule.APSubSystem = sub_system; // Set SubSystem

                // Handle branched SubSystem
                otherModule = APList.FirstOrDefault(e => e.APIndex == nextModule.Neighbors[2]); // Check and handle the right hand neigbour
                // Each right-hand branch takes the next free number before the walk continues
                // along the row. With two branches on one row they get n+1 and n+2 in row order,
                // and deeper branches of the first one are numbered before the second.
                // APSubSystems is a byte, so counting past 255 wraps back to 0 under C#'s default
                // unchecked arithmetic.
                if (otherModule != null)
                {
                    SetSubSystem(++APSubSystems, ref otherModule, false);
                }

                // Update the last module
                nextModule = APList.FirstOrDefault(e => e.APIndex == (DirectionIn ? nextModule.Neighbors[0] : nextModule.Neighbors[1])); // Next module to apply new SubSystem
            } while (nextModule != null);
        }

        /// <summary>
        /// Replacing the list renumbers ListIndex to match each module's position, subscribes the
        /// renumbering handler, and enables WPF collection synchronization on _lock. It then
        /// recomputes the CRC.
        /// </summary>
        public ObservableCollection<APModule> APList
        {
            get => _aplist;
            set
            {
                // Assigning the same instance again does nothing, so the event handler is not
                // subscribed a second time for an unchanged list.
                if (_aplist != value)
                {
                    _aplist = value;
                    // Update Index
                    try
                    {
                        // Errors while renumbering are swallowed, so the rest of the setup still
                        // runs.
                        if (_aplist != null)
                        {
                            for (int i = 0; i < _aplist.Count; i++)
                            {
                                _aplist[i].ListIndex = i;
                            }
                        }
                    }
                    catch
                    {
                    }
                    _aplist.CollectionChanged += APCollectionChangedMethod;
                    // With synchronization enabled, WPF bindings can take collection changes from
                    // other threads, provided those threads lock _lock when they change the list.
                    System.Windows.Data.BindingOperations.EnableCollectionSynchronization(_aplist, _lock);
                    OnPropertyChanged(nameof(APList));
                    UpdateCRC();

                }
            }
        }

        /// <summary>
        /// Every change marks the subsystem order stale. Only Add and Remove renumber ListIndex.
        /// Removing the module at position 1 of three leaves positions 0 and 1, and the modules are
        /// renumbered 0 and 1. Move, Replace and Reset leave the indexes as they were.
        /// </summary>
        private void APCollectionChangedMethod(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SubSystemOrdered = false;
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                try
                {
                    if (sender is ObservableCollection<APModule> myCol)
                    {
                        for (int i = 0; i < myCol.Count; i++)
                        {
                            myCol[i].ListIndex = i;
                        }
                    }
                }
                catch
                {
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                try
                {
                    if (sender is ObservableCollection<APModule> myCol)
                    {
                        for (int i = 0; i < myCol.Count; i++)
                        {
                            myCol[i].ListIndex = i;
                        }
                    }
                }
                catch
                {
                }

            }
        }

        /// <summary>
        /// Number of the last subsystem given out by OrderSubSystem. It is also the counter that
        /// SetSubSystem pre-increments for each new branch.
        /// </summary>
        public byte APSubSystems
        {
            get => aPSubSystems;
            set
            {
                aPSubSystems = value;
                OnPropertyChanged(nameof(APSubSystems));
            }
        }

        public int SubSystemHeight
        {
            get => subSystemHeight;
            set
            {
                if (Equals(value, subSystemHeight)) return;
                subSystemHeight = value;
                OnPropertyChanged(nameof(SubSystemHeight));
            }
        }

        /// <summary>
        /// Setting a comparison list also sets CompareSystemAvailable: true for any non-null list,
        /// even an empty one, and false for null.
        /// </summary>
        public ObservableCollection<APModule> APListCompare
        {
            get => _aplistcompare;
            set
            {
                _aplistcompare = value;
                if (_aplistcompare != null)
                    CompareSystemAvailable = true;
                else
                    CompareSystemAvailable = false;
                OnPropertyChanged(nameof(APListCompare));
            }
        }

        /// <summary>
        /// Replacing the analysis module list raises a change notification; changes to its items
        /// are reported by the collection itself.
        /// </summary>
        public ObservableCollection<CRCModule> APAnalysisModelList
        {
            get => aPAnalysisModelList;
            set
            {
                aPAnalysisModelList = value;
                OnPropertyChanged(nameof(APAnalysisModelList));
            }
        }

        #endregion
    }
}

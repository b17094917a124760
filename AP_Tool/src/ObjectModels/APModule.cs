/*
 * Models one AP module of a network as an observable object that WPF views bind to and that XML
 * serialization stores. Most members are properties that raise change notifications through
 * CommunityToolkit's ObservableObject, and [XmlIgnore] keeps live or device-only state out of the
 * saved file. The commands (diagnosis trace show, close, clear and read, plus variant change)
 * share the ENGx client held in _engx_client and the network view model set through
 * SetAPNetworkModel. Each command that talks to the device opens the client with Init, checks for
 * a zero return, sends its request and then calls Close. The golden-device handle is rebuilt from
 * a stored address or from the ENGx client, depending on the tunnel flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Data;
using System.Xml.Serialization;
using static AP_Tool.ObjectModels.APModule;

namespace AP_Tool.ObjectModels
{
    //IOLink AP Module
    [Serializable]
    public partial class APModule : ObservableObject
    {
        /// <summary>
        /// Read-only: the only way to set it is SetAPNetworkModel, and it is kept out of XML so a
        /// loaded module must be attached to its network again.
        /// </summary>
        [XmlIgnore]
        public AP_Tool.ViewModels.APNetworkViewModel ApNetworkModelRef { get => apNetworkModelRef; }
        [XmlIgnore]
        public CPXClassicInfos CPXAdditionalInfos
        {
            get => cpx_additional_infos;
            set
            {
                cpx_additional_infos = value;
                // With ModuleCode 157 the module takes its code, type text and image from the
                // given info. For any other code only the info is stored. After the first such
                // assignment ModuleCode holds value.Code, so a later assignment copies again only
                // if that code is 157 as well. value must not be null on this path because its
                // members are read.
                if (ModuleCode == 157) //ModuleCode has already been read out, only classic-info module is affected by this
                {
                    ModuleCode = value.Code;
                    Type = value.OrderText;
                    ImagePath = value.Bitmap;
                }

                OnPropertyChanged("CPXAdditionalInfos");
            }
        }

        [XmlIgnore]
        public byte[] APDD_Raw_Data { get => _apdd_raw_data; set => _apdd_raw_data = value; }

        /// <summary>
        /// Constant block size of 256. It is not read anywhere else in this part of the class.
        /// </summary>
        const ushort _engp_data_block_size = 256;
        ushort _apindex;

        public bool VariantChangeSupport
        {
            get => variantChangeSupport;
            set
            {
                variantChangeSupport = value;
                OnPropertyChanged("VariantChangeSupport");
            }
        }
        /// <summary>
        /// Display text of the chosen variant. The setter also derives the numeric variant that
        /// VariantChange writes to the device.
        /// </summary>
        public string SelectedVariant
        {
            get
            {
                return selectedVariant;
            }

            set
            {

                // A null value is ignored: neither the text nor the numeric variant changes, and
                // no notification is raised.
                if (value == null) return;

                try
                {
                    // An empty string selects numeric variant 0.
                    if (value == "")
                    {
                        selectedVariantRaw = (uint)0;
                    }
                    else
                    {
                        // Takes the text after the last '(' and trims ')' and spaces. For example
                        // "Variant A (1234)" gives "1234)", then "1234", then 1234. Text with no
                        // '(' is parsed whole, so "42" gives 42.
                        selectedVariantRaw = (uint)Convert.ToUInt32(value.Split('(').Last().TrimEnd(')', ' '));
                    }

                    // Stored only after the conversion succeeds, so text and number stay
                    // consistent.
                    selectedVariant = value;

                    OnPropertyChanged("SelectedVariant");
                }
                catch (Exception ex)
                {
                    // On a format or overflow error the old text and number both stay in place and
                    // only a log entry is made.
                    CreateLogEntry(LogLevel.Error, "Failed to set AP module variant " + value + ". Exception:" + ex.Message);
                }
            }
        }
        public ObservableCollection<string> Variants
        {
            get => variants;
            set
            {
                variants = value;
                OnPropertyChanged("Variants");
            }
        }
        /// <summary>
        /// Must be called before any command or setter that reads apNetworkModelRef: the trace
        /// commands, VariantChange, turning GDCITunnel off, and setting SerializableGoldenDevice.
        /// </summary>
        public void SetAPNetworkModel(AP_Tool.ViewModels.APNetworkViewModel model)
        {
            apNetworkModelRef = model;
        }
        /// <summary>
        /// WPF pack URIs of images embedded in the application. They are exposed read-only through
        /// ImageRecoveryPath and EmergencyOperationPath.
        /// </summary>
        const string _imagerecoverypath = "pack://application:,,,/Images/Recovery.png";
        const string _emergency_operation_path = "pack://application:,,,/Images/Emergency.png";

        uint _serialnumber;
        int _modulecode;
        byte[] processdatain;
        byte[] processdataout;
        byte _hwversion;
        string _apstackversion;
        short _asictemperature;
        string _uptime;
        ushort _uelsen;
        ushort _uload;
        ushort _inoffset;
        ushort _outoffset;
        ushort _inoffsetword;
        ushort _outoffsetword;
        bool _extended_crc;

        // Current:
        ushort _pu0_id;
        ushort _pu1_id;
        double _pu_wzw_id;
        double _pu0_id_replacement;

        // Logging:
        ushort[,] _log_data_crc_error_counter;
        ushort[,] _log_data_decode_error_counter;
        ushort[,] _log_data_protocol_error_counter;
        ushort[,] _log_data_invalid_slot_counter;
        byte[,] _log_data_pu_alignment;
        ushort[,] _log_data_max_evm;
        ushort[,] _log_data_port_mode_changes;
        ushort[,] _log_data_link_mode_changes;
        byte[,] _log_data_port_mode;
        byte[,] _log_data_link_mode;
        ushort[,] _log_data_soft_reset_counter;
        ushort[,] _log_data_hard_reset_counter;
        ushort[] _log_data_uload;
        ushort[] _log_data_uelsen;
        byte[] _log_data_temperature;
        byte[] _log_data_diag_state;
        uint[] _log_data_uptime;
        uint[] _log_data_time;

        bool _enable_force_mode;

        bool iOLinkSupport;
        bool safetySupport;

        CPXClassicInfos cpx_additional_infos;
        bool _gd_ci_tunnel;
        IPAddress _gd_ip_address;

        ENGPv2_Handling.ENG_Interface _engx_client;

        byte[] _apdd_raw_data;

        AP_Tool.ViewModels.APNetworkViewModel apNetworkModelRef;

        private bool variantChangeSupport;
        uint selectedVariantRaw;

        ObservableCollection<string> variants;

        ObservableCollection<ParameterGroup> _parameters;
        public ObservableCollection<ParameterGroup> Parameters { get => _parameters; set { _parameters = value; OnPropertyChanged("Parameters"); } }
        ParameterGroup _selected_parameter_group;
        public ParameterGroup SelectedParameterGroup { get => _selected_parameter_group; set { _selected_parameter_group = value; OnPropertyChanged("SelectedParameterGroup"); } }

        ObservableCollection<IOData> _io_data_out;
        ObservableCollection<IOData> _io_data_plc;
        ObservableCollection<IOData> _io_data_in;

        [XmlIgnore]
        public ObservableCollection<IOData> IODataOut { get => _io_data_out; set { _io_data_out = value; OnPropertyChanged("IODataOut"); } }
        [XmlIgnore]
        public ObservableCollection<IOData> IODataOutPLC { get => _io_data_plc; set { _io_data_plc = value; OnPropertyChanged("IODataOutPLC"); } }
        [XmlIgnore]
        public ObservableCollection<IOData> IODataIn { get => _io_data_in; set { _io_data_in = value; OnPropertyChanged("IODataIn"); } }
        /// <summary>
        /// Builds a new list with the input entries first and the output entries after them.
        /// IODataOutPLC is not included. If both collections are null the result is null, and an
        /// empty input collection with a null output collection gives an empty list. The list is
        /// new, but the IOData items in it are the same objects as in the collections.
        /// </summary>
        public List<IOData> IODataAll
        {
            get
            {

                if (IODataIn != null)
                    return IODataIn.Concat(IODataOut ?? Enumerable.Empty<IOData>()).ToList();
                else
                {
                    if (IODataOut != null)
                        return IODataOut.ToList();
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Chooses how the golden device is reached: through the ENGx client when true, or directly
        /// by IP address when false.
        /// </summary>
        [XmlIgnore]
        public bool GDCITunnel { get => _gd_ci_tunnel; 
            set 
            { 
                _gd_ci_tunnel = value;
                if (_gd_ci_tunnel == true)
                {
                    // The current handle's address is saved before the handle is replaced, so that
                    // turning the tunnel off later can rebuild a direct handle to the same
                    // address.
                    if (GDHandle != null)
                        _gd_ip_address = GDHandle.GDIPAddress;
                    // The tunnel handle is bound to this module's APIndex at creation time, so a
                    // later APIndex change does not reach it.
                    GDHandle = new GoldenDeviceAP(_engx_client, APIndex);
                }
                else
                {
                    // Uses whatever address was last saved. If the tunnel was never on, that is
                    // the field's current value, which may still be null.
                    GDHandle = new GoldenDevice(_gd_ip_address, ApNetworkModelRef);
                }
                OnPropertyChanged("GDCITunnel"); 
            } 
        }

        IGoldenDevice _gdhandle;
        [XmlIgnore]
        public IGoldenDevice GDHandle { get => _gdhandle; set { _gdhandle = value; OnPropertyChanged("GDHandle"); } }
        public string SerializableGoldenDevice
        {
            get
            {
                if (GDHandle != null)
                    return GDHandle.GDIPAddress.ToString();
                else
                    return "0";
            }
            set
            {
                // null and "0" leave GDHandle unchanged. Any other text builds a direct golden
                // device with the ApNetworkModelRef current at that moment.
                if ((value != null) && value != "0")
                    GDHandle = new GoldenDevice(value, ApNetworkModelRef);
            }
        }
        bool _simulated;
        public bool Simulated { get => _simulated; set 
            { 
                _simulated = value;
                OnPropertyChanged("Simulated"); 
            } 
        }

        [XmlIgnore]
        public List<IOLinkTestDevice> MTUHandles { get => _mtuhandles; set { _mtuhandles = value; OnPropertyChanged("MTUHandles"); } }

        IOLinkTestDevice _selected_mtu_handle;
        [XmlIgnore]
        public IOLinkTestDevice SelectedMTUHandle { get => _selected_mtu_handle; set { _selected_mtu_handle = value; OnPropertyChanged("SelectedMTUHandle"); } }

        
        bool _iol_test_device;       
        /// <summary>
        /// Always reads false and drops assignments. It therefore serializes as false, and any
        /// stored value is ignored on load.
        /// </summary>
        public bool IOLTestDevice { get => false; 
            set { }
        }

        private ushort proxy_koka_address;
        public ushort ProxyKokaAddress { get => proxy_koka_address; 
            set 
                { 
                    proxy_koka_address = value; 
                    OnPropertyChanged("ProxyKokaAddress"); 
                } 
        }

        /// <summary>
        /// Only hides the trace view; the entries already read stay in DiagnosisTrace.
        /// </summary>
        [RelayCommand]
        public void CloseDiagTrace()
        {
            xShowDiagTrace = false;
        }
        /// <summary>
        /// Does nothing without an ENGx client. The local list is cleared before connecting, so it
        /// is empty even if the device command then fails.
        /// </summary>
        [RelayCommand]
        public void ClearDiagTrace()
        {
            if (_engx_client != null)
            {
                if (DiagnosisTrace != null)
                    DiagnosisTrace.Clear();
                // IP_adr is passed by ref and is filled by the client calls; after a failure it
                // holds the text that gets logged.
                string IP_adr = "";
                String return_str = "";
                ENGPv2_Handling.CertificationInfo certificationInfo = new ENGPv2_Handling.CertificationInfo();
                // A zero return from Init means connected. Close is called only on this branch, so
                // a failed Init leaves nothing to close.
                if (_engx_client.Init(false, ref IP_adr, apNetworkModelRef.ENGTOption, ref certificationInfo) == 0)
                {
                    if (_engx_client.CISend(APIndex, "TC", ref return_str, 300, false, ref IP_adr) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to clear diag trace: " + IP_adr);
                    }
                    _engx_client.Close();
                }
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + IP_adr);
                }
            }
        }

        /// <summary>
        /// Entries read from the module, plus a default collection view over them that the setter
        /// below rebuilds each time a new list is assigned.
        /// </summary>
        private ObservableCollection<APDiagnosticTraceEntry> _diagnosisTrace;
        private ICollectionView _diagnosisTraceWrapper;
        /// <summary>
        /// Reads the module's whole diagnosis trace in two requests: first the entry count, then
        /// all entries in one batched command.
        /// </summary>
        [RelayCommand]
        public void UpdateDiagTrace()
        {
            if (_engx_client == null)
            {
                CreateLogEntry(LogLevel.Error, "No ENGx connection available.");
                return;
            }

            string IP_adr = "";
            String return_str = "";
            ENGPv2_Handling.CertificationInfo certificationInfo = new ENGPv2_Handling.CertificationInfo();
            if (_engx_client.Init(false, ref IP_adr, apNetworkModelRef.ENGTOption, ref certificationInfo) == 0)
            {
                if (_engx_client.CISend(APIndex, "TE", ref return_str, 300, false, ref IP_adr) != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to get number of diag trace entries: " + IP_adr);
                }
                else
                {
                    try
                    {
                        // The count reply has the form "=N", so the leading '=' is stripped before
                        // parsing. A non-numeric reply throws, and the catch below logs it.
                        var numberOfEntries = Convert.ToInt32(return_str.TrimStart('='));
                        string commandlist = "";
                        // With a count of 0 nothing more is sent, and DiagnosisTrace keeps its
                        // previous contents.
                        if (numberOfEntries > 0)
                        {
                            // One request per entry, joined into one string. A count of 3 gives
                            // "T0;T1;T2;".
                            for (int i = 0; i < numberOfEntries; i++)
                            {
                                commandlist += "T" + i + ";";
                            }
                            if (_engx_client.CISend(APIndex, commandlist, ref return_str, 300, false, ref IP_adr) != 0)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to get diag trace entries: " + IP_adr);
                            }
                            else
                            {
                                // The list is replaced before parsing. If parsing throws partway,
                                // the entries added up to that point stay visible.
                                DiagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>();
                                return_str = return_str.TrimStart('=');
                                // The reply holds one '='-separated record per entry. Each record
                                // is a comma-separated list of at least ten fields.
                                var traceentries = return_str.Split('=');
                                for (int i = 0; i < traceentries.Length; i++)
                                {
                                    var info = traceentries[i].Split(',');
                                    // Records with fewer than ten fields are skipped, but i still
                                    // counts them, so Entry numbers follow the record's position
                                    // in the reply.
                                    if (info.Length >= 10)
                                    {
                                        var entry = new APDiagnosticTraceEntry();
                                        entry.Entry = i + 1;
                                        // Fields 0 to 4 give days, hours, minutes, seconds and
                                        // tens of milliseconds; bit 7 of field 4 is masked off.
                                        // Fields "1,2,3,4,5" give "1d 02h:03m:04s.050ms". Any
                                        // field above 255 makes Convert.ToByte throw.
                                        entry.Timestamp = String.Format("{0}d {1:D2}h:{2:D2}m:{3:D2}s.{4:D3}ms", Convert.ToByte(info[0]), Convert.ToByte(info[1]), Convert.ToByte(info[2]), Convert.ToByte(info[3]), (Convert.ToByte(info[4]) & 0x7F) * 10);
                                        var severity = Convert.ToInt32(info[8]);
                                        // Severity bands from field 8: 200 and up is Info, 128 to
                                        // 199 is Error, 1 to 127 is Warning, and 0 or below is
                                        // "-". For example, 150 is shown as Error.
                                        if (severity >= 200)
                                        {
                                            entry.Severity = "Info";
                                        }
                                        else if (severity >= 128)
                                        {
                                            entry.Severity = "Error";
                                        }
                                        else if (severity >= 1)
                                        {
                                            entry.Severity = "Warning";
                                        }
                                        else
                                        {
                                            entry.Severity = "-";
                                        }
                                        entry.Module = Convert.ToUInt16(info[6]);
                                        entry.Diagnosis = severity.ToString() + " - " + apNetworkModelRef.GetCPXErrorText(severity);
                                        // Field 5 equal to "0" marks a system entry. Its raw
                                        // fields 7 and 9 are appended to the text in brackets, and
                                        // Channels_Submodules is left unset.
                                        if (info[5] == "0")
                                        {
                                            entry.Type = "System";
                                            entry.Diagnosis += "[" + info[7] + ", " + info[9] + "]";
                                        }
                                        else
                                        {
                                            // Field 7 is a bit field: bit 6 set means a
                                            // whole-module entry. Otherwise the low six bits give
                                            // the first channel and bit 7 gives the direction.
                                            if ((Convert.ToByte(info[7]) & 0x40) == 0)
                                            {
                                                entry.Channels_Submodules = (Convert.ToByte(info[7]) & 0x3F).ToString();
                                                if (Convert.ToByte(info[9]) > 0)
                                                {
                                                    // A non-zero field 9 turns the single channel into a
                                                    // range. Field 7 = 133 (bits 6 clear, 7 set, low
                                                    // bits 5) with field 9 = 3 gives "5-8", typed
                                                    // Channel (In).
                                                    entry.Channels_Submodules += "-" + (Convert.ToByte(info[9]) + (Convert.ToByte(info[7]) & 0x3F)).ToString();
                                                }
                                                if ((Convert.ToByte(info[7]) & 0x80) == 0)
                                                {
                                                    entry.Type = "Channel (Out)";
                                                }
                                                else
                                                {
                                                    entry.Type = "Channel (In)";
                                                }
                                            }
                                            else
                                            {
                                                entry.Type = "Module";
                                                entry.Channels_Submodules = "-";
                                            }
                                        }
                                        DiagnosisTrace.Add(entry);
                                    }
                                }
                            }
                        }
                    }
                    catch(Exception ex) 
                    {
                        CreateLogEntry(LogLevel.Error, "Exception: " + ex.Message);
                    }
                }
                // Reached after both success and failure of the requests, because exceptions are
                // caught inside, so a successful Init is always matched by Close.
                _engx_client.Close();
            }
            else
            {
                CreateLogEntry(LogLevel.Error, "Failed to connect to AP master: " + IP_adr);
            }
        }
        public ObservableCollection<APDiagnosticTraceEntry> DiagnosisTrace
        {
            get => _diagnosisTrace;
            set
            {
                _diagnosisTrace = value;
                // The view is rebuilt for every new list so that bound views follow the current
                // collection rather than the old one.
                DiagnosisTraceWrapper = CollectionViewSource.GetDefaultView(_diagnosisTrace);
                OnPropertyChanged("DiagnosisTrace");
            }
        }

        [XmlIgnore]
        public ICollectionView DiagnosisTraceWrapper
        {
            get => _diagnosisTraceWrapper;
            set
            {
                _diagnosisTraceWrapper = value;
                OnPropertyChanged("DiagnosisTraceWrapper");
            }
        }

        bool _xshowdiagtrace;
        /// <summary>
        /// Marks this module as the network's selected item, then toggles the trace view. The trace
        /// is read from the device only when the view opens, not when it closes.
        /// </summary>
        [RelayCommand]
        public void ShowDiagTrace()
        {
            apNetworkModelRef.SelectedItem = this;
            xShowDiagTrace = !xShowDiagTrace;
            if (xShowDiagTrace == true)
            {
                UpdateDiagTrace();
            }
        }

        public bool xShowDiagTrace { get => _xshowdiagtrace; set { _xshowdiagtrace = value; this.OnPropertyChanged("xShowDiagTrace"); } }

        /// <summary>
        /// Notifies only on a real change, unlike most setters here, which notify on every
        /// assignment.
        /// </summary>
        public bool ModuleReachable
        {
            get => _module_reachable;
            set
            {
                if (object.Equals(value, _module_reachable))
                {
                    return;
                }
                _module_reachable = value;
                OnPropertyChanged("ModuleReachable");
            }
        }

        System.Threading.Thread identifyThread;
        public bool IdentifyOn;
        
        bool _isselected;
        public bool IsSelected { get => _isselected; set { _isselected = value; OnPropertyChanged("IsSelected"); } }

        /// <summary>
        /// Set on the modules behind an Ethernet AP switch; the scan gives the modules at index 1
        /// and 2 the flag of the module at index 500.
        /// </summary>
        public bool IsEthernetSwitch { get; set; }

        bool _iol_details_visible;
        public bool IOLDetailsVisible { get => _iol_details_visible; set { _iol_details_visible = value; OnPropertyChanged("IOLDetailsVisible"); } }

        bool _recoverymode;
        public bool RecoveryMode
        {
            get => _recoverymode;
            set
            {
                _recoverymode = value; OnPropertyChanged("RecoveryMode");
            }
        }

        bool emergency_operation;
        public bool EmergencyOperation
        {
            get { return emergency_operation; }
            set
            {
                // Same change-only notification as ModuleReachable.
                if (object.Equals(value, emergency_operation))
                { return; }
                emergency_operation = value;
                OnPropertyChanged("EmergencyOperation");
            }
        }

        [XmlIgnore]
        public double[,] ImagePortOffset { get => image_port_offset; set { image_port_offset = value; OnPropertyChanged("ImagePortOffset"); } }

        public bool[] APPortAvailability { get => ap_port_availability; set { ap_port_availability = value; OnPropertyChanged("APPortAvailability"); } }

        public string[] APPortName { get => ap_port_name; set { ap_port_name = value; OnPropertyChanged("APPortName"); } }

        public double[] APPortFieldbusType { get => aPPortFieldbusType; set { aPPortFieldbusType = value; OnPropertyChanged("APPortFieldbusType"); } }

        public double[] APPortConnectorType { get => aPPortConnectorType; set { aPPortConnectorType = value; OnPropertyChanged("APPortConnectorType"); } }

        [XmlIgnore]
        public double[,] ImageIOLPortOffset { get => imageIOLPortOffset; set { imageIOLPortOffset = value; OnPropertyChanged("ImageIOLPortOffset"); } }

        public List<IOLDevice> IOLDeviceList { get => iOLDeviceList; set { iOLDeviceList = value; OnPropertyChanged("IOLDeviceList"); } }


        IOLDevice _selectedIOLDevice;
        public IOLDevice SelectedIOLDevice { get => _selectedIOLDevice; set { _selectedIOLDevice = value; OnPropertyChanged("SelectedIOLDevice"); } }

        const byte constAPSubSystem = 0;
        byte aPSubSystem;
        /// <summary>
        /// Exposes the constant subsystem value 0 for binding, next to the settable APSubSystem.
        /// </summary>
        public byte ConstAPSubSystem { get => constAPSubSystem; }
        public byte APSubSystem { get => aPSubSystem; set { aPSubSystem = value; OnPropertyChanged("APSubSystem"); } }

        int listIndex;
        public int ListIndex { get => listIndex; set { listIndex = value; OnPropertyChanged("ListIndex"); } }

        int subSystemOffset;
        public int SubSystemOffset { get => subSystemOffset; set { subSystemOffset = value; OnPropertyChanged("SubSystemOffset"); } }

        public ushort APIndex { get => _apindex; set { _apindex = value; OnPropertyChanged("APIndex"); } }

        public ushort PU0ID { get => _pu0_id; set { _pu0_id = value; OnPropertyChanged("PU0ID"); } }
        public double PU0IDReplacement { get => _pu0_id_replacement; set { _pu0_id_replacement = value; OnPropertyChanged("PU0IDReplacement"); } }
        public ushort PU1ID { get => _pu1_id; set { _pu1_id = value; OnPropertyChanged("PU1ID"); } }
        public double PUWZWID { get => _pu_wzw_id; set { _pu_wzw_id = value; OnPropertyChanged("PUWZWID"); } }
        public ushort MankaID { get => _manka_id; set { _manka_id = value; OnPropertyChanged("MankaID"); } }
        public string Name { get => _name; set { _name = value; OnPropertyChanged("Name"); } }
        public int ModuleCode { get => _modulecode; set { _modulecode = value; OnPropertyChanged("ModuleCode"); } }
        public string ProductKey { get => _productkey; set { _productkey = value; OnPropertyChanged("ProductKey"); } }
        public string APStackVersion { get => _apstackversion; set { _apstackversion = value; OnPropertyChanged("APStackVersion"); } }
        public byte HWVersion { get => _hwversion; set { _hwversion = value; OnPropertyChanged("HWVersion"); } }
        public string OrderText { get => _order_text; set { _order_text = value; OnPropertyChanged("OrderText"); } }
        public uint ZalleviaPartNumberDevice { get => _zallevia_part_number_device; set { _zallevia_part_number_device = value; OnPropertyChanged("ZalleviaPartNumberDevice"); } }
        public string ImagePath { get => _imagepath; set { _imagepath = value; OnPropertyChanged("ImagePath"); } }
        public string ImageRecoveryPath { get => _imagerecoverypath; }
        public string EmergencyOperationPath { get => _emergency_operation_path; }
        public string Type { get => _type; set { _type = value; OnPropertyChanged("Type"); } }
        public bool Visible { get => _visible; set { _visible = value; OnPropertyChanged("Visible"); } }
        public bool SubVisible { get => _sub_visible; set { _sub_visible = value; OnPropertyChanged("SubVisible"); } }
        public bool Virtual { get => _virtual; set { _virtual = value; OnPropertyChanged("Virtual"); } }

        public uint StartupParameterSize { get => _startup_parameter_size; set { _startup_parameter_size = value; OnPropertyChanged("StartupParameterSize"); } }
        public short AsicTemperature { get => _asictemperature; set { _asictemperature = value; OnPropertyChanged("AsicTemperature"); } }

        public ObservableCollection<LinkInformation> LinkInformation { get => _linkinformation; set { _linkinformation = value; OnPropertyChanged("LinkInformation"); } }

        public APModule.DebounceTimeEnum DebounceTime { get => _debouncetime; set { _debouncetime = value; OnPropertyChanged("DebounceTime"); } }
        public string Uptime { get => _uptime; set { _uptime = value; OnPropertyChanged("Uptime"); } }

        /// <summary>
        /// DiagnosisText and DiagnosisTextExt raise a notification only when the text actually
        /// differs, so repeated updates with the same text cause no UI refresh.
        /// </summary>
        public string DiagnosisText { get => _diagnosistext; set { if (_diagnosistext != value) { _diagnosistext = value; OnPropertyChanged("DiagnosisText"); } } }
        public string DiagnosisTextExt { get => _diagnosistextext; set { if (_diagnosistextext != value) { _diagnosistextext = value; OnPropertyChanged("DiagnosisTextExt"); } } }
        // Number of the diagnosis the module reports now, as the diagnosis image gives it.
        public uint CurrentDiagnosis { get; set; }
        public string ProcessDataInText { get => _processdataintext; set { _processdataintext = value; OnPropertyChanged("ProcessDataInText"); } }
        public string ProcessDataOutText { get => _processdataouttext; set { _processdataouttext = value; OnPropertyChanged("ProcessDataOutText"); } }
        public string SWRevision { get => _swversion; set { _swversion = value; OnPropertyChanged("SWRevision"); } }
        public uint SerialNumber { get => _serialnumber; set { _serialnumber = value; OnPropertyChanged("SerialNumber"); } }
        bool _optional;
        public bool Optional { get => _optional; set { _optional = value; OnPropertyChanged("Optional"); } }
        bool _junction;
        public bool Junction { get => _junction; set { _junction = value; OnPropertyChanged("Junction"); } }
        public string JunctionText { get => _junctiontext; set { _junctiontext = value; OnPropertyChanged("JunctionText"); } }
        ushort _junction_neighbor;
        public ushort JunctionNeighbor { get => _junction_neighbor; set { _junction_neighbor = value; OnPropertyChanged("JunctionNeighbor"); } }

        [XmlIgnore]
        public int FirmwareUpdateStatus { get => _firmwareUpdateStatus; set { _firmwareUpdateStatus = value; OnPropertyChanged("FirmwareUpdateStatus"); } }
        [XmlIgnore]
        public bool JunctionVisible { get => _junction_visible; set { _junction_visible = value; OnPropertyChanged("JunctionVisible"); } }

        public double[] DistancesLogic { get => _distancesLogic; set { _distancesLogic = value; OnPropertyChanged("DistancesLogic"); } }


        ushort channel_length_in;
        ushort channel_length_out;

        ushort[,] _log_data_agc;
        ushort[,] _log_data_dc_gain;
        ushort[,] _log_data_ac_gain;
        ushort[,] _log_data_agc_min;
        ushort[,] _log_data_agc_max;
        ushort[,] _log_data_input;
        ushort[,] _log_data_output;
        ushort[,] _pd_data_input;
        ushort[,] _pd_data_output;
        bool _pd_logging;
        /// <summary>
        /// Each array element is written to XML as an "Instance" element.
        /// </summary>
        [XmlArrayItem("Instance")]
        public ushort[] CRCFailures { get => _crc_error_counter; set { _crc_error_counter = value; OnPropertyChanged("CRCFailures"); } }

        uint _zallevia_part_number_device;
        bool _sub_visible;

        bool _virtual;

        uint _startup_parameter_size;

        /// <summary>
        /// Starts as true, and because JunctionVisible is not serialized, every module loaded from
        /// XML also starts with the junction shown.
        /// </summary>
        bool _junction_visible = true;

        /// <summary>
        /// Result of the last variant change: 0 while running, 1 on success, 2 on any failure.
        /// </summary>
        int variantChangeStatus;

        /// <summary>
        /// Writes the numeric variant derived by SelectedVariant to the module, then flags the
        /// network as changed.
        /// </summary>
        [RelayCommand]
        private void VariantChange()
        {

            // Reset first so a bound view does not show the previous run's result while this one
            // is in progress.
            VariantChangeStatus = 0;

            String IP_adr = "";
            ENGPv2_Handling.CertificationInfo certificationInfo = new ENGPv2_Handling.CertificationInfo();
            if (_engx_client == null)
            {
                CreateLogEntry(LogLevel.Error, "No ENGx connection available.");
                VariantChangeStatus = 2;
                return;
            }
            else
            {
                try
                {
                    // Unlike the trace commands, this Init passes the network's DevMode flag as
                    // its first argument.
                    if (_engx_client.Init(apNetworkModelRef.DevMode, ref IP_adr, apNetworkModelRef.ENGTOption, ref certificationInfo) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + IP_adr);
                        VariantChangeStatus = 2;
                        return;
                    }
                    else
                    {
                        // Sends the 32-bit variant as four bytes in the machine's byte order, to
                        // parameter 20090 with subindex 0.
                        if (_engx_client.WriteAPParameter(APIndex, 20090u, (ushort)0, BitConverter.GetBytes(selectedVariantRaw), out IP_adr) != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Variant change failed. " + IP_adr);
                            VariantChangeStatus = 2;
                        }
                        else
                        {
                            VariantChangeStatus = 1;
                            // ModuleCode still holds the code read before the change, so the log
                            // shows the old and new values.
                            CreateLogEntry(LogLevel.Info, "Variant change for module " + Type + " (AP-ID " + APIndex + ") from " + ModuleCode + " to " + selectedVariantRaw + " successful. System probably changed... ");
                            // Blocks the calling thread for one second before the network is
                            // marked changed. A RelayCommand invoked from the UI runs on the UI
                            // thread, so the UI pauses for that time.
                            Thread.Sleep(1000);
                            apNetworkModelRef.xSystemChanged = true;
                        }
                    }
                }
                catch
                {
                    // Any exception, including one from Init, ends as status 2 without a log
                    // entry.
                    VariantChangeStatus = 2;
                }
                // Runs after a write failure, after success and after a caught exception, but not
                // after a failed Init, which returns earlier.
                _engx_client?.Close();
            }
        }

    }
}

/*
 * Declares the state of a partial view model built on the toolkit's ObservableObject: static
 * native callback delegates, private per-minute constants, a large set of instance fields, Cdecl
 * entry points in ENG_Wrapper_v2.dll, and a group of bindable properties. Most of the properties
 * compare the new value with the stored one through Object.Equals and call OnPropertyChanged with
 * their own name only when it differs, so WPF bindings refresh only on real changes. ClearHistory
 * notifies on every set, while ParentModel, xHealthAnalysisWindowOpen and InstanceNumber store the
 * value without any notification. ParentModel and PDDataUptime carry XmlIgnore, so XmlSerializer
 * leaves them out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using AP_Tool.ObjectModels;
using AP_Tool.ObjectModels.APTL;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ENGPv2_Handling;
using Zallevia.CustomWindow;
using InstanceIDLogManager;
using System.Text.Json;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows.Threading;
using SMITCP_Handling;
using System.Runtime;
using OxyPlot;
using System.Diagnostics;
using System.ComponentModel.DataAnnotations;
using Microsoft.Win32;
using System.CodeDom.Compiler;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        // dll wrapper calls need only be made once per start of the application,
        // as callbacks work per assembly instance
        static ParameterValueCallback dCbParameterValue;
        /// <summary>
        /// A delegate handed to native code as a function pointer must stay referenced for as long
        /// as the native side may call it; holding it in a static field keeps it reachable for the
        /// life of the process, whatever happens to a single view model instance.
        /// </summary>
        static APDDRawDataCallback dCbApddRawData;
        #region constants
        /// <summary>
        /// These limits are private constants, so only code of this class reads them, and each is a
        /// double so a per-minute rate can be compared without integer truncation.
        /// </summary>
        private const double crc_errors_per_min = 10.0;
        private const double decode_errors_per_min = 50.0;
        private const double protocol_errors_per_min = 10.0;
        private const double decode_sys_errors_per_min = 100.0;
        private const double protocol_sys_errors_per_min = 30.0;
        private const double inv_slot_sys_errors_per_min = 30.0;
        #endregion
        #region member
        /// <summary>
        /// Public field that also backs HighPrivilege; writing it directly skips the equality check
        /// and raises no PropertyChanged, so bound controls keep showing the old value.
        /// </summary>
        public bool _highPrivilege;
        /// <summary>
        /// A public const is compiled into every assembly that references it, so changing the value
        /// means rebuilding those assemblies as well.
        /// </summary>
        public const int _apmodulesmax = 420;
        int reductionRatio;
        Thread pdDiagThread;
        private byte _useENGT;
        private ushort _oldModuleCount;
        private ushort _pd_counter;
        private uint _engp_address;
        private uint _engp_parameterid;
        private uint _engp_fileid;
        private uint _engp_fileid_raw;
        private uint _engp_filestart_raw;
        private uint _engp_filelength_raw;
        private uint _engp_blockfilelength_raw;
        private uint _engp_eraseblocklength_raw;
        private ushort _engp_systemstate;
        private uint _engp_parameterinst;
        private bool _slow_mode;
        byte[] _engp_data_raw;
        private ObservableCollection<string> _engp_type;
        private string _s_engp_type;
        private ObservableCollection<string> _cicmdcollection;
        private string _s_cicmd;
        private ObservableCollection<string> _cihistorycollection;
        private string _s_cihistory;
        private ObservableCollection<string> _engpparamidcollection;
        private string _s_engpparamid;
        private ObservableCollection<string> _engpfileidcollection;
        private ObservableCollection<string> _engpfilenamecollection;
        private ObservableCollection<string> _apsystemstatecollection;
        private string _s_engpfileid;
        private string _s_engpfilename;
        private string _s_engpsystemstate;
        private ENGPv2_Handling.ENG_Interface _engpclient;
        private SMIClient _smiClient;
        private bool _ciusedevice;
        private bool syslogUseDevice;
        
        private bool _online;
        private bool _crclog;
        private Thread updateAPSystemThread;
        private ushort _apmoduleoffset;
        private IPAddress _usedipaddress;
        private bool _waiting;
        private bool _waiting_fw_update;
        private bool _waitingsystem;
        private ObservableCollection<APModule> _aplist;
        private ObservableCollection<APModule> _aplistcompare;

        /// <summary>
        /// Created together with the instance, so readers of these two collections need no null
        /// check unless something assigns null later.
        /// </summary>
        private ObservableCollection<APDiagnosticTraceEntry> _diagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>();
        private ObservableCollection<APDiagnosticTraceEntry> _diagnosis_history_trace = new ObservableCollection<APDiagnosticTraceEntry>();
        private ICollectionView _diagnosisTraceWrapper;
        private APModule _selectedItem;
        private bool _cableLengthActive;
        private bool _debugpageselected;
        private bool _xshowdiagtrace;
        private bool _xsystemchanged;
        private float _fwupdateprogress;
        private float _fwtransferprogress;
        private float _systemupdateprogress;
        private int _crclogerrorcounter;
        private bool _xSysInformationAvailable;
        private bool _xEnableForceModeWarning;
        private DateTime dateStartTime;
        private bool xAPAnalysisRunning;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so a
        /// handler that touches WPF objects or bound collections has to go through the Dispatcher.
        /// </summary>
        private System.Timers.Timer evmTimer;
        private bool _x_show_disable_check_popup;
        private bool _x_disable_fw_check;
        private bool _ap_write_enabled;
        /// <summary>
        /// Each WaitOne on this System.Threading.Semaphore needs a matching Release, otherwise
        /// later waiters block once the count reaches zero.
        /// </summary>
        private Semaphore _evm_measurement_semaphore;
        private bool _dev_mode;
        private bool _customer_release;
        private ushort _outbytes;
        private ushort _inbytes;
        private ushort _outwordbytes;
        private ushort _inwordbytes;
        private bool _engt_logging;
        private bool _log_available;
        private bool _debug_system_analysis;
        /// <summary>
        /// FlowDocument is a DispatcherObject, so these documents can only be created and changed
        /// on the thread that owns them.
        /// </summary>
        private FlowDocument myFlowDoc;
        private FlowDocument syslogFlowDoc;
        private FlowDocument apFlowDoc;
        private bool _xForceModeConfirmed;
        private bool _xCompareSystemAvailable;
        /// <summary>
        /// Public field with no property wrapper: other classes can read and write it directly, and
        /// a change raises no notification.
        /// </summary>
        public bool zalvator_ea_calculation_done;
        private bool _engx_parallel;
        private bool _emergency_operation;
        private bool _x_health_analysis_window_open;
        private bool clearHistory;
        private MainWindowViewModel parentModel;
        ushort _instance_number;
        uint[] _pd_data_uptime;
        private FlowDocument _l5x_log_flow_doc;
        private FlowDocument _ap_health_flow_doc;
        private bool _show_history_trace;
        private bool _ap_error_settings_open;
        private bool _ap_import_settings_open;
        private bool aPAnalysisSettingsOpen;
        private bool activateKeylog;
        private bool _activate_io_link;
        private string _tool_status;
        private string _model_status;
        private bool _popup_l5x_open;
        private bool xOmron;
        private XmlDocument _topologysvgcontent;
        #endregion

        #region syslog filter
        /// <summary>
        /// Starts as true, so the filtered path stays inactive until something sets this flag to
        /// false.
        /// </summary>
        private bool skip_filter_syslog = true;
        private ObservableCollection<SyslogModule> syslog_modules;
        private ObservableCollection<SyslogModule> syslog_loglevel;
        #endregion

        #region engt structure
        private ushort _ap_systemstate;
        /// <summary>
        /// Explicitly false at start; the fields after it hold no value until assigned, so the list
        /// and handler are null before first use.
        /// </summary>
        private bool is_parse_apdd = false;
        private List<string> selected_apdd_parse_variant_list;
        private APDDHandling apdd_parse_handling;
        private bool _engp_file_erase_raw;
        private bool _engp_verifywrite_raw;
        private bool _engp_writelength_raw;
        private bool _engp_ap_reset_factory;
        private uint _engp_methodid;
        // for setsystemstate
        private int _setsystemstatestatus;
        private int _getsystemstatestatus;
        private int _restartsystemstatus;
        private int _ap_restartsystemstatus;
        private int _ap_reset_error_status;
        private int _resetdevicestatus;
        private int _filereadstatus;
        private int _fileread2status;
        private int _filewrite2status;
        private int _filewritestatus;
        private int _filereadrawstatus;
        private int _filewriterawstatus;
        private int _paramreadstatus;
        private int _paramwritestatus;
        private ushort _safety_src_adr;
        private ushort _safety_dst_adr;
        private int _safety_type2_status;
        #endregion
        #region collections
        private ObservableCollection<string> _engpmethodidcollection;
        private string _s_engpmethodid;
        #endregion
        #region list
        private bool subSystemOrdered;
        private byte aPSubSystems;
        private APErrorView _selected_ap_error_view;

        [XmlIgnore]
        private bool _show_decode_error = false;


        private APAxisView selectedAPAnalysisModuleAxisView;

        [XmlIgnore]
        private bool analysisDCGain = false;
        [XmlIgnore]
        private bool analysisACGain = false;
        [XmlIgnore]
        private bool analysisAGC = false;
        [XmlIgnore]
        private bool analysisAGCMin = false;
        [XmlIgnore]
        private bool analysisAGCMax = false;
        [XmlIgnore]
        private bool analysisDecodeError = false;
        [XmlIgnore]
        private bool analysisProtocolError = false;
        [XmlIgnore]
        private bool analysisInvSlotCounter = false;
        [XmlIgnore]
        private bool analysisPhyReset = false;
        [XmlIgnore]
        private bool analysisPortModeLinkState = false;
        [XmlIgnore]
        private bool analysisDiagStatus = false;
        private APAxisView _selected_ap_axis_view;
        private APAxisView _selected_ap_module_axis_view;


        [XmlIgnore]
        private uint _log_time_offset;
        [XmlIgnore]
        private bool _log_time_ref;
        [XmlIgnore]
        private uint _log_time_duration;
        [XmlIgnore]
        private uint _log_time_min_offset;
        [XmlIgnore]
        private uint _log_time_max_offset;
        [XmlIgnore]
        private uint _log_time_max_duration;
        [XmlIgnore]
        private bool _log_time_adaption;
        [XmlIgnore]
        private bool _log_time_master;
        [XmlIgnore]
        private bool _log_decode_error;
        [XmlIgnore]
        private bool _log_protocol_error;
        [XmlIgnore]
        // the time delta parameters (value/median/min/max) did not match
        private bool _log_pu_alignment;

        private PDRepresentation _pd_representation;
        private bool _x_offline_mode;
        private bool _x_cmd_line;
        private CertificationInfo certificationInfo;
        private bool tLSVerificationPending;
        /// <summary>
        /// A CancellationToken is a struct taken from its source; if onlineTokenSource is replaced,
        /// onlineToken keeps pointing at the old source until it is assigned again.
        /// </summary>
        private CancellationTokenSource onlineTokenSource;
        private CancellationToken onlineToken;
        private int background_analysis_counter;
        private ulong background_analysis_calls;
        private bool first_background_analysis_done;
        private bool first_health_analysis_done;
        private bool isGrouped;
        /// <summary>
        /// Static, so one list is shared by every instance of this view model rather than held per
        /// window.
        /// </summary>
        private static List<OptionItem> log_options;
        private Thread offlineAnalysisThread;
        private uint _old_freeze_status;
        private bool _health_analysis_status;
        private uint _actual_analysis_count;
        private bool _x_l5x_export_open;
        private bool cCLinkMappingOpen;
        private bool _x_safety_info_collapsed;
        private uint _online_error_counter;
        private bool zalvator_ids_visible;
        private Thread engt_restart_system_thread;
        private List<APDD_t> tmp_apdds;
        private bool testLEDsRunning;
        private Thread testLEDsRunningThread;
        private ushort testLEDsModule;
        private ushort testLEDsState;
        private byte[] syslog_raw_buffer;
        private CancellationTokenSource engt_restart_system_thread_token;
        private List<Task<int>> tasks_module_infos;
        private List<Task> tasks_diag_trace;
        private List<Task> tasks_ea_data;
        private Task t_apdd;
        private Task t_files;
        /// <summary>
        /// The topology files of the master that ReadApTopologyFilesAsync reads for the scan.
        /// </summary>
        private byte[] topology_json_data;
        private byte[] topology_svg_data;
        /// <summary>
        /// State shared by the ReadTraceDiagnosis calls of one trace read: the entries, the first
        /// restart position and the semaphore each call releases.
        /// </summary>
        private APDiagnosticTraceEntry[] tmpDiagArray = null;
        private int xPosHistory;
        /// <summary>
        /// Starts null, so it has to be created before any call waits on it or releases it.
        /// </summary>
        private Semaphore concurrencySemaphore = null;
        private Task t_module_infos;
        private bool xENGTviaGD;
        /// <summary>
        /// Not created here; it stays null until assigned, so Start or Elapsed on it before that
        /// throws.
        /// </summary>
        private Stopwatch sw_update_ap_system;
        #endregion

        #region wrapper
        /// <summary>
        /// The response StringBuilder is marshaled as a writable character buffer sized by its
        /// Capacity, so the caller must give it enough capacity for whatever the native side
        /// writes.
        /// </summary>
        [DllImport("ENG_Wrapper_v2.dll", EntryPoint = "cmd_generate_l5x", CallingConvention = CallingConvention.Cdecl)]
        private static extern int cmd_generate_l5x(arg_t[] args, StringBuilder response, string filePath);

        /// <summary>
        /// The native side cannot learn an array's length from the pointer alone, so the counts
        /// travel as separate arguments and must match the module_list passed; both callbacks are
        /// marshaled as function pointers.
        /// </summary>
        [DllImport("ENG_Wrapper_v2.dll", EntryPoint = "EP_Export_SetExchangeValues", CallingConvention = CallingConvention.Cdecl)]
        private static extern int EP_Export_SetExchangeValues(APModuleIdentification[] module_list, uint visible_device_count, uint module_count, APDDRawDataCallback apddRawDataCallback, ParameterValueCallback parameterValueCallback);

        /// <summary>
        /// With no CharSet given, DllImport marshals these string arguments as ANSI, so characters
        /// outside the active code page do not reach the native side intact.
        /// </summary>
        [DllImport("ENG_Wrapper_v2.dll", EntryPoint = "export_omron", CallingConvention = CallingConvention.Cdecl)]
        private static extern int export_omron(string name, string filenname);

        [DllImport("ENG_Wrapper_v2.dll", EntryPoint = "export_deltav", CallingConvention = CallingConvention.Cdecl)]
        private static extern int export_deltav(string name, string ip, string filenname);

        /// <summary>
        /// Declared as IntPtr rather than string, so the marshaler leaves the returned memory alone
        /// instead of freeing it as it would for a string return; the caller has to turn the
        /// pointer into text itself.
        /// </summary>
        [DllImport("ENG_Wrapper_v2.dll", EntryPoint = "export_omron_get_result_str", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr export_omron_get_result_str();
        #endregion

        #region propertys
        /// <summary>
        /// XmlIgnore keeps XmlSerializer from descending into the parent view model when this one
        /// is serialized.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public MainWindowViewModel ParentModel
        {
            get => parentModel;
            // Stores the reference without calling OnPropertyChanged, so a binding to ParentModel
            // does not see later assignments.
            set
            {
                parentModel = value;
            }
        }
        public bool ClearHistory
        {
            get => clearHistory;
            set
            {
                clearHistory = value;
                // Raised on every set, even when the value is unchanged, unlike the properties
                // below that compare first.
                OnPropertyChanged("ClearHistory");
            }
        }
        /// <summary>
        /// Set without notification; a control bound to this flag will not update when it changes.
        /// </summary>
        public bool xHealthAnalysisWindowOpen
        {
            get => _x_health_analysis_window_open;
            set
            {
                _x_health_analysis_window_open = value;
            }
        }
        /// <summary>
        /// Also silent on set, so any binding reads the value only when it first evaluates.
        /// </summary>
        public ushort InstanceNumber
        {
            get => _instance_number;
            set 
            { 
                _instance_number = value;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public uint[] PDDataUptime
        {
            get => _pd_data_uptime;
            set
            {
                // Object.Equals on two arrays compares references: changing elements in place and
                // assigning the same array back raises nothing, while a new array with equal
                // contents still raises PDDataUptime.
                if (!Object.Equals(_pd_data_uptime, value))
                {
                    _pd_data_uptime = value;
                    OnPropertyChanged("PDDataUptime");
                }
            }
        }
        public bool HighPrivilege
        {
            get => _highPrivilege;
            set
            {
                // Both bools are boxed for Object.Equals, which then compares their values, so
                // setting true when already true raises no event.
                if (!Object.Equals(value, _highPrivilege))
                {
                    _highPrivilege = value;
                    OnPropertyChanged("HighPrivilege");
                }
            }
        }
        public bool DevMode
        {
            get => _dev_mode;
            set
            {
                if (!Object.Equals(value, _dev_mode))
                {
                    _dev_mode = value;
                    // The string passed must match the property name exactly; a misspelled name
                    // raises an event that no binding listens for.
                    OnPropertyChanged("DevMode");
                }

            }
        }
        public bool EmergencyOperation
        {
            get => _emergency_operation;
            set
            {
                if (!Object.Equals(value, _emergency_operation))
                {
                    _emergency_operation = value;
                    OnPropertyChanged("EmergencyOperation");
                }
            }
        }

        public FlowDocument LogFlowDoc
        {
            get => myFlowDoc;
            set
            {
                // FlowDocument derives from DependencyObject, whose Equals is reference equality,
                // so only assigning a different document raises LogFlowDoc; editing the current
                // document's blocks raises nothing here.
                if (!Object.Equals(value, myFlowDoc))
                {
                    myFlowDoc = value;
                    OnPropertyChanged("LogFlowDoc");
                }
            }
        }
        public FlowDocument SysLogFlowDoc
        {
            get => syslogFlowDoc;
            set
            {
                if (!Object.Equals(value, syslogFlowDoc))
                {
                    syslogFlowDoc = value;
                    OnPropertyChanged("SysLogFlowDoc");
                }
            }
        }
        public FlowDocument APLogFlowDoc
        {
            get => apFlowDoc;
            set
            {
                if (!Object.Equals(value, apFlowDoc))
                {
                    apFlowDoc = value;
                    OnPropertyChanged("APLogFlowDoc");
                }
            }
        }
        public FlowDocument l5xLogFlowDoc
        {
            get => _l5x_log_flow_doc;
            set
            {
                if (!Object.Equals(value, _l5x_log_flow_doc))
                {
                    _l5x_log_flow_doc = value;
                    // The notified name keeps the property's lowercase first letter, so XAML
                    // bindings must use l5xLogFlowDoc with the same casing.
                    OnPropertyChanged("l5xLogFlowDoc");
                }
            }
        }
        #endregion
    }
}

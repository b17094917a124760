/*
 * Builds the per-instance state of an AP network view model and switches it between offline and
 * online. The constructor fills the syslog, ENGP type, parameter, file, method and system-state
 * lists. It then chooses the master or dongle address and creates the ENGx and SMI clients for
 * that address. The Online setter opens the ENGx client and re-reads the module count. It sizes
 * the process-data history buffers and starts a cancellable diagnostics thread; going offline
 * cancels that thread and closes the client. Most fields are backing stores for bindable
 * properties declared elsewhere in the partial class.
 */
using AP_Tool.ObjectModels;
using CommunityToolkit.Mvvm.ComponentModel;
using Zallevia.CustomControls;
using Zallevia.CustomWindow;
using Zallevia.DialogService;
using Zallevia.Theme;
using ENGPv2_Handling;
using Json_Handling;
using log4net;
using Newtonsoft.Json;
using OxyPlot;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Documents;
using System.Xml.Serialization;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using Microsoft.Win32;
using System.Printing;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using Zallevia.Parameter.Views;

namespace AP_Tool.ViewModels
{
  public partial class APNetworkViewModel : ObservableObject
  {
    /// <summary>
    /// Windows Forms timers raise Tick on the thread that runs the message loop, and Interval is in
    /// milliseconds, so this one ticks every 10 seconds.
    /// </summary>
    private System.Windows.Forms.Timer crcLogTimer = new System.Windows.Forms.Timer { Interval = 10000 };
    private System.Diagnostics.Stopwatch crcStopWatch = new System.Diagnostics.Stopwatch();

    /* Health Analysis */
    private System.Windows.Forms.Timer healthAnalysisTimer = new System.Windows.Forms.Timer { Interval = 10000 };
    private System.Windows.Forms.Timer healthAnalysisTimerGui = new System.Windows.Forms.Timer { Interval = 1000 };
    private System.Diagnostics.Stopwatch healthAnalysisStopWatch = new System.Diagnostics.Stopwatch();

    /* Firmware Update */
    public Mutex firmwareUpdateMutex = new Mutex();
    private CancellationTokenSource tokenSourceUpdateAPSystem = new CancellationTokenSource();

    /* Testleds */
    private CancellationTokenSource tokenSourcetestLEDs = new CancellationTokenSource();


    /// <summary>
    /// The process-data diagnostics timer ticks every second and the parameter timer every 4
    /// seconds.
    /// </summary>
    private  System.Windows.Forms.Timer pdDiagTimer = new  System.Windows.Forms.Timer { Interval = 1000 };
    private  System.Windows.Forms.Timer parameterTimer = new  System.Windows.Forms.Timer { Interval = 4000 };
    
    /*********** Instance Variables **********/

    private bool _xEnableSysInfo = true;
    private string _output = "";
    private string _parse_meta_data = "";
    private uint _engp_iolinkvariant = 8201u;
    private string _engp_data = "";

    private string _engtsystemstate = "";
    /// <summary>
    /// Default index of the AP master. The Online setter and UnlockTestcommands pass it as the
    /// target of every parameter read and write.
    /// </summary>
    private ushort _apindexmaster = 500;
    private string _cicommand = "";
    private string _ciresponse = "";
    private bool _ciaptunnel = true;
    private bool _ciusemethod = true;
    /// <summary>
    /// The constructor reads this flag once: true selects _apmasteraddress as UsedIPAddress, false
    /// selects _apdongleaddress. Changing it later does not move clients that already exist.
    /// </summary>
    private bool _useapmaster = true;
    private int _apmodulecount = -1;
    private string _blueboxname = "";
    private IPAddress _apdongleaddress = IPAddress.Parse("172.16.1.1");
    private IPAddress _apmasteraddress = IPAddress.Parse("192.168.1.1");
    private string _debugpage = "";
    private string _fwtransfer_actual_state = "";
    private string _fwtransfer_actual_module = "";
    /// <summary>
    /// Semaphore with an initial count of 1, so at most one holder at a time; whoever calls Wait
    /// must call Release.
    /// </summary>
    private SemaphoreSlim xBlocked = new SemaphoreSlim(1);
    private double _crclogtime = 5;
    private int _crclogduration = 1;
    private int _analysis_duration = 10;
    private int _pdtime = 2500;
    private ushort _maxEVMLimit = 85;



    /* GUI */
    private string _strSysInformationText = "";
    private string _moduleListHeaderInfo = "AP module list";
    private string _readable_text = "";

    /* System Information */
    private Semaphore _ci_semaphore = new Semaphore(1, 1);
    private string actual_zip_file_path = "";
    private string _actual_log_folder = "";
    private Random rnd = new Random();
    private int _back_log_handle = -1;
    private string _configurator_code = "";

    /// <summary>
    /// The ASIC information memory image and a separate write-bits object of the same area are kept
    /// side by side.
    /// </summary>
    private AP_ASIC_Information_Memory _ap_info_memory = new AP_ASIC_Information_Memory();
    private AP_ASIC_Information_Memory_WriteBits _ap_info_memory_write_bits = new AP_ASIC_Information_Memory_WriteBits();

    //APAnalysis
    private string aPAnalysisStartButton = "Start Analysis";
    private bool _aplistview = true;
   
    private bool _system_reachable = true;

    private ObservableCollection<CRCModule> aPAnalysisModelList = new ObservableCollection<CRCModule>();

    /// <summary>
    /// Pairs a module index with its APAnalysis object, so one list holds the selection together
    /// with its analysis state.
    /// </summary>
    private List<Tuple<ushort, APAnalysis>> APAnalysisSelectedModules = new List<Tuple<ushort, APAnalysis>>();

    private int subSystemHeight = 300;


    //CRCStatistics
    private double analysisLogInterval = 5.0;

    /// <summary>
    /// Both error-view choices are listed for the selector, PU-based first.
    /// </summary>
    private ObservableCollection<APErrorView> _ap_error_view_collection = new ObservableCollection<APErrorView> { APErrorView.PU_Based_Error_View, APErrorView.Module_Based_Error_View };

    [XmlIgnore]
    private bool _show_crc_error = true;


    [XmlIgnore]
    private bool _show_protocol_error = true;

    private ObservableCollection<APAxisView> aPAnalysisModuleAxisViewCollection = new ObservableCollection<APAxisView> { APAxisView.Linear, APAxisView.Logarithmic };

    [XmlIgnore]
    private int analysisPlotHeight = 350;

    [XmlIgnore]
    private bool analysisShowLegend = true;

    [XmlIgnore]
    private bool analysisInPort = true;

    [XmlIgnore]
    private bool analysisOutPort = true;

    [XmlIgnore]
    private bool analysisTPort = true;

    [XmlIgnore]
    private bool analysisMaxEVM = true;

    [XmlIgnore]
    private bool analysisCRCError = true;

    [XmlIgnore]
    private bool analysisVoltage = true;

    [XmlIgnore]
    private bool analysisTemperature = true;

    private ObservableCollection<APAxisView> _ap_axis_view_collection = new ObservableCollection<APAxisView> { APAxisView.Linear, APAxisView.Logarithmic };

    private ObservableCollection<APAxisView> _ap_module_axis_view_collection = new ObservableCollection<APAxisView> { APAxisView.Linear, APAxisView.Logarithmic };

    private int _ap_errors_plot_height = 350;

    private bool aPErrorsShowLegend = true;

    private bool logImportShowLegend = true;

    private int _log_plot_height = 350;

    [XmlIgnore]
    private bool _log_in_port = true;

    [XmlIgnore]
    private bool _log_out_port = true;

    [XmlIgnore]
    private bool _log_t_port = true;

    [XmlIgnore]
    private bool _log_max_evm = true;

    [XmlIgnore]
    private bool _log_dc_gain = true;

    [XmlIgnore]
    private bool _log_ac_gain = true;

    [XmlIgnore]
    private bool _log_agc = true;

    [XmlIgnore]
    private bool _log_agc_min = true;

    [XmlIgnore]
    private bool _log_agc_max = true;

    [XmlIgnore]
    private bool _log_crc_error = true;

    [XmlIgnore]
    private bool _log_inv_slot_counter = true;

    /// <summary>
    /// Two separate CRC collections exist, one with a module-based counterpart. Binding code must
    /// target the right one.
    /// </summary>
    private ObservableCollection<CRCModule> _crcModelList = new ObservableCollection<CRCModule>();
    private ObservableCollection<CRCModule> _crcModuleModelList = new ObservableCollection<CRCModule>();

    public bool _startup_parameter_view = true;

    private bool _show_neighborhood = true;

    private string _pd_logging = "";

    private ushort _limit_error_system_analysis = 100;

    

    private BlueBoxVariant blueBoxVariant = BlueBoxVariant.White_Vesperbrettle;

    private LogLevel logLevelCmdLine = LogLevel.Info;

    private ENGPv2_Handling.ENGTOption eNGTOption = ENGPv2_Handling.ENGTOption.Ethernet;

    /// <summary>
    /// Returns the list instance itself, so the bound selector always sees the three transport
    /// choices declared in availableENGTOptions.
    /// </summary>
    public List<ENGPv2_Handling.ENGTOption> AvailableENGTOptions { get { return availableENGTOptions; } }


    /// <summary>
    /// The selected transport is passed to every Init call on the ENGx client in this file. A new
    /// value takes effect at the next Init, not on a connection that is already open.
    /// </summary>
    public ENGPv2_Handling.ENGTOption ENGTOption
    {
        get
        {
            return eNGTOption;
        }
        set
        {
            // Leaves unchanged values alone, so setting the same option again raises no
            // PropertyChanged event.
            if (Equals(value, eNGTOption)) return;
            eNGTOption = value;
            OnPropertyChanged();
        }
    }


    /// <summary>
    /// Field initializers run before any constructor body, so this list is filled before
    /// AvailableENGTOptions can be read, even though it is declared below the property.
    /// </summary>
    private List<ENGPv2_Handling.ENGTOption> availableENGTOptions = new List<ENGPv2_Handling.ENGTOption>() { ENGPv2_Handling.ENGTOption.Ethernet, ENGPv2_Handling.ENGTOption.USB, ENGPv2_Handling.ENGTOption.UsbAndEthernet };


    /// <summary>
    /// Same guard pattern as ENGTOption. Equals uses the type's own equality, so a new object that
    /// compares equal does not replace the stored one.
    /// </summary>
    public X509CertificationData X509Information
    {
        get
        {
            return x509Information;
        }
        set
        {
            if (Equals(value, x509Information)) return;
            x509Information = value;
            OnPropertyChanged();
        }
    }

    private X509CertificationData x509Information = new X509CertificationData();

    /// <summary>
    /// Bindable flag with an equality guard, like the other properties here.
    /// </summary>
    public bool TLSVerificationPending
    {
        get
        {
            return tLSVerificationPending;
        }
        set
        {
            if (Equals(value, tLSVerificationPending)) return;
            tLSVerificationPending = value;
            OnPropertyChanged();
        }
    }

    /* Health Analysis */
    private ap_module_update_values[] temp_update_values_old = new ap_module_update_values[0];
    /// <summary>
    /// One duration slot for each of sixteen entries, fixed at construction.
    /// </summary>
    private long[] background_analysis_duration = new long[16];
    private CancellationTokenSource tokenSourceBackgroundSystemAnalysis = new CancellationTokenSource();
    private CancellationTokenSource tokenSourceHealthSystemAnalysis = new CancellationTokenSource();
    private List<APHealthErrorOccured> occuredErrors = new List<APHealthErrorOccured>();
    private int healthCheckPerMin = 12;
    private bool _health_analysis_offline_status = true;


    /* Exportinformation */
    private string _actual_zip_file_path = "";
    private string _actual_ep_export_file_path = "";
    private L5XExportConfiguration _l5x_export_config = new L5XExportConfiguration("");
    private OmronExportConfiguration _omron_export_config = new OmronExportConfiguration("");
    private OmronExportConnection _omron_export_connection = new OmronExportConnection();
    private DeltaVExportConfiguration deltaVExportConfiguration = new DeltaVExportConfiguration("");

    /* Toggle */
    private bool _x_health_analysis_info_collapsed = true;
    private bool _x_data_analysis_info_collapsed = true;

    /* Topology */
    private Uri _topologysvgpage = new Uri("about:blank");
    private string _topologysvgcontentstring = "";
    private int _buttonWidth = 35;


    /* Dataanalysis */
    private string selected_apdd_parse_variant = "";

    /* Parameter-View */
    private string _engp_parameteridstring = "";
    private string _engp_fileidstring = "";
    private string _engp_filenamestring = "";
    private string _engp_fileidstring_raw = "";
    private string _engp_filestartstring_raw = "";
    private string _engp_filelengthstring_raw = "";
    private string _engp_blockfilelengthstring_raw = "";
    private string _engp_file_erase_block_size_raw = "";
    private ushort _engp_apresetdelay = 100;
    private string _engp_ap_reset_delay_string = "100";
    private string _engp_methodidstring = "";
    private string _engp_request_rawdata = "";
    private string _engp_response_rawdata = "";
    private bool eNGPWriteEnabled = true;

    /* DebugInfo */
    private string _engp_fulldiagimage_data = "";
    private string _engp_fulldiagimage_data_encoded = "";

    private string _engp_ap_basic_info_data = "";
    private string _engp_ap_basic_info_data_encoded = "";

    private string _engp_ap_info_mem_data = "";
    private string _engp_ap_info_mem_data_encoded = "";

    /// <summary>
    /// Order matters. Each CollectionChanged handler is attached before the "All" entry is added,
    /// so the handler sees that first item. The client setup runs inside try/catch: if it throws,
    /// the error is logged and construction still finishes. In that case _engpclient may stay null,
    /// and the Online setter checks for null before using it.
    /// </summary>
    public APNetworkViewModel(ushort instance, MainWindowViewModel parent_model)
    {

      ParentModel = parent_model;
      SyslogModules = new ObservableCollection<SyslogModule>();
      SyslogModules.CollectionChanged += SyslogModules_CollectionChanged;
      SyslogModules.Add(new SyslogModule("All", true));

      SyslogLevel = new ObservableCollection<SyslogModule>();
      SyslogLevel.CollectionChanged += SyslogLevel_CollectionChanged;
      SyslogLevel.Add(new SyslogModule("All", true));

      InstanceNumber = instance;

      // A null parent (as with the parameterless constructor) gives false, so ENGT logging stays
      // off.
      ENGT_Logging = ParentModel?.LogStartup ?? false;

      LogFlowDoc = new System.Windows.Documents.FlowDocument();
      // A FlowDocument with a huge ColumnWidth lays out as one column across the full page width
      // instead of splitting into several columns.
      LogFlowDoc.ColumnWidth = double.MaxValue;
      LogFlowDoc.TextAlignment = System.Windows.TextAlignment.Left;

      Customer_Release = true;
      HighPrivilege = false;

      ENGP_Type = new ObservableCollection<string>();
      ENGP_Type.Add("byte array");
      ENGP_Type.Add("string");
      ENGP_Type.Add("decimal");
      ENGP_Type.Add("float");
      // The default type is the first entry, "byte array". Reordering the Add calls above changes
      // that default.
      s_ENGP_Type = ENGP_Type[0];

      APFileIds f_ids = new APFileIds();
      APFileNames f_names = new APFileNames();

      ENGPMethodIds m_ids = new ENGPMethodIds();
      IOLVariants v_ids = new IOLVariants();

      // The parameter list depends on DevMode at construction. UpdateParameterList rebuilds it the
      // same way when DevMode changes.
      APParameterIds parameterIds = new APParameterIds(DevMode);
      tmp_apdds = new List<APDD_t>();
      // Each entry reads "Description (ID)". Code that parses the selection must expect the ID in
      // the trailing parentheses.
      ENGPParamIDCollection = new ObservableCollection<string>(parameterIds.APParameters.Select(item => $"{item.Description} ({item.ID})"));

      ENGPFileIDCollection = new ObservableCollection<string>();
      foreach (APFileId id in f_ids.APFiles)
      {
        ENGPFileIDCollection.Add(id.Description + " (" + id.ID.ToString() + ")");
      }

      ENGPFileNameCollection = new ObservableCollection<string>();
      foreach (string id in f_names.APFiles)
      {
        ENGPFileNameCollection.Add(id);
      }

      APSystemStateCollection = new ObservableCollection<string>();
      foreach (APSystemState s in Enum.GetValues(typeof(APSystemState)))
      {
        // Each enum member becomes "Name (value)", in the order Enum.GetValues returns, which is
        // ascending by numeric value.
        APSystemStateCollection.Add(s.ToString() + " (" + ((int)s).ToString() + ")");
      }

      ENGPMethodIDCollection = new ObservableCollection<string>();
      foreach (ENGPMethodId id in m_ids.ENGPMethods)
      {
        ENGPMethodIDCollection.Add(id.Description + " (" + id.ID.ToString() + ")");
      }

      try
      {
        APList = new ObservableCollection<APModule>();
        // The list starts with one module bound to this model. The Online setter needs
        // APList.Count > 0, so that check already passes before any scan.
        APList.Add(new APModule(this));

        if(_useapmaster)
        {
          UsedIPAddress = _apmasteraddress;
        }
        else
        {
          UsedIPAddress = _apdongleaddress;
        }
        
        // Initialize ENGx handlers
        _engpclient = new ENGT_Handling.ENGTClientv2(UsedIPAddress.ToString(), ENGT_Logging);
        _engpclient.OnTrace += ENGxOnTrace;

        _smiClient = new SMITCP_Handling.SMIClient(UsedIPAddress.ToString());
      }
      catch (Exception ex)
      {
        CreateLogEntry(LogLevel.Error, "Failed to initialize APNetworkViewModel: " + ex.Message);
      }

      DiagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>();
      xSysInformationAvailable = false;
      APListView = false;

      xDataAnalysisInfoCollapsed = true;
    }



    /// <summary>
    /// The instance number comes from a random non-negative int cut down to 16 bits. For example,
    /// Next() returning 70000 gives (ushort)70000 = 4464, so two instances can share a number.
    /// </summary>
    public APNetworkViewModel() : this((ushort)new Random().Next(), null)
    {
    }

    public APNetworkViewModel(MainWindowViewModel parent_model) : this((ushort)new Random().Next(), parent_model)
    {
    }

    /// <summary>
    /// Converts the trace's LogType by casting it straight to LogLevel, so both enums must keep
    /// matching numeric values. Null event args are ignored.
    /// </summary>
    private void ENGxOnTrace(object? sender, ENGPv2_Handling.ENGxTraceEventArgs e)
    {
      if (e != null)
      {
        CreateLogEntry((LogLevel)e.LogType, "[ENGx] " + e.Message);
      }
    }

    /* UTILS */

    public void UpdateParameterList()
    {
      // Assigns a new collection instead of clearing the old one, so bindings pick up the change
      // through the property setter.
      APParameterIds parameterIds = new APParameterIds(DevMode);
      ENGPParamIDCollection = new ObservableCollection<string>(parameterIds.APParameters.Select(item => $"{item.Description} ({item.ID})"));
    }



    /// <summary>
    /// Runs a read, write and verify sequence on parameter 20099 of the master. It writes only when
    /// the first byte read back is 0, and logs success only when the verifying read returns 1 in
    /// the first byte. The client is closed at the end whether or not the write happened. The early
    /// return after a failed Init skips Close.
    /// </summary>
    public void UnlockTestcommands()
    {
      if (ENGPClient == null)
      {
        return;
      }

      string err = "";
      // This buffer is passed by ref, so the read replaces it with the returned data before
      // value[0] is tested.
      byte[] value = new byte[2] { 0x9F, 0xA5 };

      if (ENGPClient.Init(DevMode, ref err, ENGTOption, ref certificationInfo) != 0)
      {
        CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + err);
        return;
      }

      //Lesen
      if (_engpclient.ReadAPParameter(_apindexmaster, (ushort)AP_IID.I_20099, (ushort)AP_SIID.S_00, ref value, ref err) != 0)
      {
        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20099: " + err);
      }
      else
      {
        if (value != null)
        {
          if (value[0] == 0)
          {
            //Schreiben
            value = new byte[2] { 0x9F, 0xA5 };
            if (_engpclient.WriteAPParameter(_apindexmaster, (ushort)AP_IID.I_20099, (ushort)AP_SIID.S_00, value, out err) != 0)
            {
              CreateLogEntry(LogLevel.Error, "Failed to write AP Parameter 20099: " + err);
            }
            //Überprüfen
            if (_engpclient.ReadAPParameter(_apindexmaster, (ushort)AP_IID.I_20099, (ushort)AP_SIID.S_00, ref value, ref err) == 0)
            {
              if (value != null)
              {
                if (value[0] == 1)
                {
                  CreateLogEntry(LogLevel.Info, "Testcommands unlocked!");
                }
              }
            }
          }
        }
      }
      ENGPClient.Close();
    }



    /// <summary>
    /// Setting the current value again re-raises PropertyChanged and returns, so bound controls
    /// re-read the real state. Going online needs a client and a non-empty APList. If Init fails,
    /// the model is missing, or an exception is thrown, _online is forced back to false.
    /// </summary>
    public bool Online
    {
      get
      {
        return _online;
      }
      set
      {
        if (value.Equals(_online))
        {
          OnPropertyChanged();
          return;
        }
        _online = value;
        if (_online)
        {
          try
          {
            if (_engpclient != null && APList != null && APList.Count > 0)
            {
              string errorString = "";
              byte[] value2 = null;
              if (_engpclient.Init(DevMode, ref errorString, ENGTOption, ref certificationInfo) != 0)
              {
                CreateLogEntry(LogLevel.Error, "Failed to go online: " + errorString);
                _online = false;
                return;
              }
              // The module count is accepted only when the read succeeds with exactly two bytes.
              // BitConverter uses machine byte order, so on a little-endian PC the bytes {0x05,
              // 0x00} become 5. xSystemChanged is set only when that count differs from the last
              // one seen.
              if (_engpclient.ReadAPParameter(_apindexmaster, (ushort)AP_IID.I_20001, (ushort)AP_SIID.S_00, ref value2, ref errorString) == 0 && value2 != null && value2.Count() == 2 && _oldModuleCount != BitConverter.ToUInt16(value2, 0))
              {
                xSystemChanged = true;
                _oldModuleCount = BitConverter.ToUInt16(value2, 0);
              }

              // PdTime is only ever raised, never lowered. With 70 modules, 1800 becomes 2500;
              // with 40 modules, 1000 becomes 1500; with 20 modules it stays as it is.
              if (APModuleCount > 64)
              {
                if (PdTime < 2500)
                {
                  PdTime = 2500;
                }
              }
              else if (APModuleCount > 32)
              {
                if (PdTime < 1500)
                {
                  PdTime = 1500;
                }
              }


              // Each history buffer has 2000 columns, the same length as PDDataUptime. _pd_counter
              // is reset to 0 with them, so recording starts over on each new online session.
              PDDataUptime = new uint[2000];

              foreach (APModule aPModule in APList)
              {
                // Modules with no input or output data get null buffers, so any reader of
                // PDDataInput or PDDataOutput must check for null.
                if ((aPModule.ProcessDataIn != null) && (aPModule.ProcessDataIn.Length != 0))
                  aPModule.PDDataInput = new ushort[aPModule.ProcessDataIn.Length, 2000];
                else
                  aPModule.PDDataInput = null;

                if ((aPModule.ProcessDataOut != null) && (aPModule.ProcessDataOut.Length != 0))
                  aPModule.PDDataOutput = new ushort[aPModule.ProcessDataOut.Length, 2000];
                else
                  aPModule.PDDataOutput = null;
              }
              _pd_counter = 0;

              // A fresh token source for each session, so cancelling the previous session cannot
              // stop the new thread.
              onlineTokenSource = new CancellationTokenSource();
              onlineToken = onlineTokenSource.Token;

              // Use a lambda to create a delegate with the parameter
              pdDiagThread = new Thread(() => threadPDDiag(onlineToken));
              pdDiagThread.Name = "PDDiagOnline";
              pdDiagThread.Start();
            }
            else
            {
              CreateLogEntry(LogLevel.Error, "No ENGx client/AP system specified. Do a system scan first...");
              _online = false;
              return;
            }
          }
          catch (Exception ex)
          {
            CreateLogEntry(LogLevel.Error, "Failed to go online: " + ex.Message);
            _online = false;
            // The token is cancelled only if the thread is still running, since the exception may
            // have been thrown before or after it started.
            if (pdDiagThread != null && pdDiagThread.IsAlive)
            {
              onlineTokenSource.Cancel();
            }
          }
        }
        else
        {
          // Blocks the calling thread for half a second before cancelling the diagnostics thread
          // and closing the client.
          Thread.Sleep(500);
          if (pdDiagThread != null && pdDiagThread.IsAlive)
          {
            onlineTokenSource.Cancel();
          }
          if (_engpclient != null)
          {
            _engpclient.Close();
          }
        }
        // The status line and model status follow the final _online value, so a failed attempt
        // still ends up shown as Offline.
        if (_online)
        {
          ToolStatus = "AP_Tool " + AssemblyVersion + " - [Online - IP: " + UsedIPAddress.ToString() + "]";
          ModelStatus = "Online";
        }
        else
        {
          ToolStatus = "AP_Tool " + AssemblyVersion + " - [Offline - IP: " + UsedIPAddress.ToString() + "]";
          ModelStatus = "Offline";
        }
        OnPropertyChanged();
      }
    }
  }
}

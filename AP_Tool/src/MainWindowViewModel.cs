/*
 * Acts as the main window's view model: it holds the AP system models, with one selected at a
 * time, saves their connection settings to config.xml in the user's application-data folder, and
 * hosts network tools for DHCP serving, PROFINET, SLMP and WAY device scans and address changes,
 * and an EtherCAT variant broadcast. Log text from any thread goes through CreateLogEntry into a
 * queue that a background thread drains, writing each entry to the logger and, on the UI thread,
 * to the matching model's flow document. Health-analysis lines take a second queue-and-thread path
 * of the same shape. The constructor has to run in order: start both consumer threads, load
 * settings, restore or create the system models, then build the backstage model, the DHCP server
 * and the IO-Link database view. Several setters write through to the selected model and to the
 * settings object, so both must exist before those setters run, and Shutdown saves the settings,
 * stops logging and closes each model's library connection.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.ObjectModels.APIODD;
using AP_Tool.PROFINET;
using AP_Tool.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ENGPv2_Handling;
using Zallevia.CPX.IniParser;
using Zallevia.CustomWindow.BackstageViewModels;
using Zallevia.DHCPServer;
using InstanceIDLogManager;
using Microsoft.Win32;
using SLMP_Client;
using System;
using System.Reflection;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DialogResult = Zallevia.DialogService.DialogResult;

namespace AP_Tool
{
    public partial class MainWindowViewModel : ObservableObject
    {
        #region Static Variables

        /// <summary>
        /// Instance number of the entry the log thread handled last. LogMessages sets it just
        /// before each logger call, and SaveSettings and WriteAppSettings pass it when they log
        /// straight to the logger, outside the queue.
        /// </summary>
        public ushort actualLogInstance = 0;

        #endregion Static Variables

        #region Static Variables
        /// <summary>
        /// Pending log entries, each shaped as ((instance, thread name), (level, text)).
        /// CreateLogEntry fills the queue from any thread and only LogMessages empties it.
        /// log_msg_sema counts the queued entries, so every Enqueue is paired with exactly one
        /// Release.
        /// </summary>
        private ConcurrentQueue<Tuple<Tuple<ushort, string>, Tuple<LogLevel, string>>> log_msg_queue;
        private SemaphoreSlim log_msg_sema;
        private Thread log_msg_thread;

        /// <summary>
        /// Health-analysis lines waiting for FlowDocMessages. flow_doc_sema counts them the same
        /// way the log semaphore counts log entries, and AddFlowDocumentEntries is the only
        /// producer.
        /// </summary>
        private ConcurrentQueue<HealthAnalysisLogEntry> flow_doc_queue;
        private SemaphoreSlim flow_doc_sema;
        private Thread flow_doc_thread;
        #endregion Static Variables

        #region Private Attributes
        /// <summary>
        /// DCP handler created by the latest PNScan. PNSetIP and PNSetName return without doing
        /// anything while it is null, so a scan has to run first.
        /// </summary>
        private DCPHandling pnHandler;
        private ObservableCollection<ViewTabItem> _tabItems = new ObservableCollection<ViewTabItem>();
        /// <summary>
        /// Names offered for the fieldbus selection. SetVariantEC switches on these exact strings
        /// to fill the frame, so renaming an entry here means renaming its case there too.
        /// </summary>
        private List<string> fieldbusProtocolCollection = new List<string>
        {
            "PROFINET", "EtherCAT", "EtherNet/IP", "Modbus/TCP", "CC-Link IEFB", "No Fieldbus"
        };
        /// <summary>
        /// _dhcp_server_status is also the DHCP button caption. StartStopDHCPServer and
        /// DHCPServerOnStatusChange switch it between the start and stop texts.
        /// </summary>
        private string selectedFieldbusProtocol = "No Fieldbus", _dhcp_server_status = "Start DHCP Server";
        /// <summary>
        /// Folder last chosen in IODDParse. It becomes the dialog's start folder only once it names
        /// a directory that exists.
        /// </summary>
        private string last_iodd_path = "c";
        private bool _hiddenFeature = false;
        private bool _log_startup = false;
        private CancellationTokenSource toolCancellationTokenSource, cancellationTokenSourceApp;
        private bool startupAccepted = false;
        private CPXIniParser cPXIniParser = null;
        private ViewTabItem selectedTab;

        // DI-Link Channel configuration
        private AdditionalModuleConfiguration additionalModuleConfiguration = new AdditionalModuleConfiguration(1);

        // IO-Link values
        private ObservableCollection<IODDItem> iOLinkDataBaseItems = null;
        private byte iOLinkDataBaseVersion = 0;
        private bool _hiddenFeature1 = false, _hiddenFeature2 = false, _hiddenFeature3 = false;
        /// <summary>
        /// Serves as a lock around APDiagnostics in AddAPDiagnosticIds: a count of one admits a
        /// single caller at a time.
        /// </summary>
        private SemaphoreSlim diagnostic_sema = new SemaphoreSlim(1);
        private InstanceIDLogManager.IInstanceIDLog _logger;
        private APNetworkViewModel _apnetworkmodel;
        private ColorSettings colorSettings;
        private AppSettings appSettings;
        private APDiagnosticIds ap_diagnostic_ids = null;
        private ObservableCollection<APNetworkViewModel> _apnetworkmodels;
        /// <summary>
        /// Next free system instance number. It is post-incremented when a model is created and
        /// raised past the highest saved number on restore.
        /// </summary>
        private ushort _ap_network_model_instances = 0;
        private bool _newversionavailable, _popupsettingsopen = false;
        private CancellationToken cancellationTokenApp;
        /// <summary>
        /// Keeping the delegate in a static field keeps it reachable for as long as the native ENGx
        /// library may call it back. ENGxGuiLogMode replaces it on every change.
        /// </summary>
        private static LogCallback dbLogCallback;
        private bool _devmode = false;
        private SLMPAdaptedIPSettings adaptedSLMPSettings;
        private SLMPServer selectedSLMPServer;
        private ObservableCollection<SLMPServer> sLMPServerCollection = null;
        private SLMPClient slmp_client;
        private ObservableCollection<PNDeviceItem> _pndevicecollection;
        private PNDeviceItem s_pndevice;
        private ObservableCollection<NIC> _nics;

        private ObservableCollection<Zallevia.Scan.Protocol.WAY.WAYDevice> _waydevicecollection;
        private Zallevia.Scan.Protocol.WAY.WAYDevice s_waydevice = null;
        private bool wayResetZallevia = false;
        private DHCPServer dhcpServer;
        /// <summary>
        /// Only ENGT is offered. The constructor and CreateNewInstance set UseEngt to 2, the value
        /// the s_ENGx setter pairs with ENGT.
        /// </summary>
        private ObservableCollection<ENGx> _engxcollection = new ObservableCollection<ENGx>() { ENGx.ENGT };
        private ENGx s_engx;
        private ObservableCollection<PDRepresentation> _representationcollection = new ObservableCollection<PDRepresentation>() { PDRepresentation.Decimal, PDRepresentation.Hexadecimal };
        private PDRepresentation s_representation;
        private ObservableCollection<BlueBoxVariant> blueBoxCollection = new ObservableCollection<BlueBoxVariant>() { BlueBoxVariant.Blue, BlueBoxVariant.White_Vesperbrettle };
        private BlueBoxVariant sBlueBoxVariant = BlueBoxVariant.White_Vesperbrettle;
        private bool _engx_log_mode = false;
        private bool _engx_gui_log_mode = false;
        private LogLevel s_log_level = LogLevel.Debug;
        private ObservableCollection<LogLevel> _log_level_collection = new ObservableCollection<LogLevel> {LogLevel.Debug, LogLevel.Info, LogLevel.Warning, LogLevel.Error };
        #endregion Private Attributes

        #region Public Attributes
        #region General Attributes
        /// <summary>
        /// Token of the application-wide source that Shutdown cancels. The log thread watches it to
        /// know when to stop.
        /// </summary>
        public CancellationToken ToolCancellationToken => cancellationTokenApp;

        /// <summary>
        /// Plain notifying flag. Nothing in this class reads it.
        /// </summary>
        public bool StartupAccepted
        {
            get => startupAccepted;
            set
            {
                startupAccepted = value;
                OnPropertyChanged("StartupAccepted");
            }
        }

        public CPXIniParser CPXIniParser => cPXIniParser;

        public ViewTabItem SelectedTab
        {
            get => selectedTab;
            set
            {
                if (selectedTab == value)
                    return;

                selectedTab = value;
                OnPropertyChanged("SelectedTab");
            }
        }
        public ObservableCollection<ViewTabItem> TabItems
        {
            get { return _tabItems; }
            set
            {
                if (_tabItems == value)
                    return;
                _tabItems = value;
                OnPropertyChanged("TabItems");
            }
        }

        [RelayCommand]
        private void AddNewTab()
        {
            // Adds a placeholder tab. The [RelayCommand] attribute makes the toolkit generate an
            // AddNewTabCommand property, and every other attributed method here gets a command the
            // same way.
            TabItems.Add(new ViewTabItem() { Header = "NewTab", Content = "NewContent" });
        }

        public void CloseTab(ViewTabItem tabItem)
        {
            if(tabItem!= null)
            {
                // Tabs showing an APView are never closed. For an IOLinkView, every device in its
                // view model's complete list is set offline before removal, and any failure while
                // doing so is ignored, so the tab is still removed.
                if (tabItem.Content.GetType() == typeof(Views.APView))
                    return;

                if (tabItem.Content.GetType() == typeof(Views.IOLinkView))
                {
                    try
                    {
                        foreach (var dev in ((ViewModels.IOLinkViewModel)((Views.IOLinkView)tabItem.Content).DataContext).CompleteIOLDeviceList)
                            dev.Online = false;
                    }
                    catch { }
                }
                TabItems.Remove(tabItem);
            }
        }

        /// <summary>
        /// The setter raises no change notification, so bindings keep the old object until
        /// something else refreshes them.
        /// </summary>
        public AdditionalModuleConfiguration AdditionalModuleConfiguration
        {
            get => additionalModuleConfiguration;
            set
            {
                additionalModuleConfiguration = value;
            }
        }

        // IO-Link values
        public ObservableCollection<IODDItem> IOLinkDataBaseItems
        {
            get => iOLinkDataBaseItems;
            set
            {
                iOLinkDataBaseItems = value;
                OnPropertyChanged("IOLinkDataBaseItems");
            }
        }

        public byte IOLinkDataBaseVersion
        {
            get => iOLinkDataBaseVersion;
            set
            {
                iOLinkDataBaseVersion = value;
                OnPropertyChanged("IOLinkDataBaseVersion");
            }
        }

        /// <summary>
        /// Backstage model created at the start of the constructor, before logging or settings
        /// exist.
        /// </summary>
        public Zallevia.CustomWindow.BackstageViewModels.BackstageViewModel TabControlViewModelInstance { get; set; }


        #endregion General Attributes

        #region Configuration Attributes
        public bool LogStartup
        {
            get { return _log_startup; }
            set
            {
                _log_startup = value;
                OnPropertyChanged("LogStartup");
            }
        }

        public bool HiddenFeature
        {
            get { return _hiddenFeature; }
            set
            {
                _hiddenFeature = value;
                OnPropertyChanged("HiddenFeature");
            }
        }

        public bool HiddenFeature1
        {
            get { return _hiddenFeature1; }
            set
            {
                _hiddenFeature1 = value;
                OnPropertyChanged("HiddenFeature1");
            }
        }
        public bool HiddenFeature2
        {
            get { return _hiddenFeature2; }
            set
            {
                _hiddenFeature2 = value;
                OnPropertyChanged("HiddenFeature2");
            }
        }
        public bool HiddenFeature3
        {
            get { return _hiddenFeature3; }
            set
            {
                _hiddenFeature3 = value;
                OnPropertyChanged("HiddenFeature3");
            }
        }
        /// <summary>
        /// Color settings of the application
        /// </summary>
        public ColorSettings ColorSettings_I
        {
            get { return colorSettings; }
            set
            {
                colorSettings = value;
                // The value is also published to a static in GenericHelpers, so code with no
                // reference to this view model reads the same colors.
                Helper.GenericHelpers.ColorSettings_I = colorSettings;
                OnPropertyChanged("ColorSettings_I");
            }
        }

        /// <summary>
        /// App settings of the application
        /// </summary>
        public AppSettings AppSettings_I
        {
            get { return appSettings; }
            set
            {
                appSettings = value;
                OnPropertyChanged("AppSettings_I");
            }
        }
        #endregion Configuration Attributes

        #region Generic Attributes

        /// <summary>
        /// Gets the str description of the log level.
        /// </summary>
        /// <param name="log_level">The log level.</param>
        /// <returns>String description</returns>
        public string LogLevelToText(LogLevel log_level)
        {
            // Maps the four known levels to their names. Any other value, for example a raw number
            // cast to LogLevel, returns "Unknown".
            switch (log_level)
            {
                case LogLevel.Error:
                    return "Error";

                case LogLevel.Warning:
                    return "Warning";

                case LogLevel.Info:
                    return "Info";

                case LogLevel.Debug:
                    return "Debug";

                default:
                    return "Unknown";
            }
        }

        public APDiagnosticIds APDiagnosticIds
        {
            get { return ap_diagnostic_ids; }
            set
            {
                ap_diagnostic_ids = value;
                OnPropertyChanged("APDiagnosticids");
            }
        }

        // add new diagnostic ids
        public void AddAPDiagnosticIds(List<APDiagnosticId> ap_diagnostic_ids_add)
        {
            // An ID already in APDiagnostics is skipped. Each input item is checked against the
            // list as it grows, so duplicates inside the input keep only the first one. For
            // example, input IDs 5, 7, 5 against an existing 7 add one entry, 5.
            diagnostic_sema.Wait();
            foreach (var diag in ap_diagnostic_ids_add)
            {
                // check for new IDs
                if (ap_diagnostic_ids.APDiagnostics.FindIndex(item => item.ID == diag.ID) < 0)
                {
                    ap_diagnostic_ids.APDiagnostics.Add(diag);
                }
            }
            diagnostic_sema.Release();
        }

        public APNetworkViewModel GetActualModel()
        {
            // Returns the collection element equal to APNetworkModel. The selected model has to be
            // in APNetworkModels; otherwise IndexOf gives -1 and the indexer throws.
            return APNetworkModels[APNetworkModels.IndexOf(APNetworkModel)];
        }

        /// <summary>
        /// Gets or sets the AP network model.
        /// </summary>
        /// <value>
        /// The AP network model.
        /// </value>
        public APNetworkViewModel APNetworkModel
        {
            get
            {
                return _apnetworkmodel;
            }
            set
            {
                // Assigning the same model again does nothing. Otherwise the old model's
                // neighborhood and ID overlays are switched off, and the ActiveInstance flag in
                // the saved system list moves from the old instance to the new one, which records
                // the selection in config.xml on the next write. A model with no settings entry
                // yet gets no flag.
                if (Equals(value, _apnetworkmodel))
                    return;
                // update system flags
                if (AppSettings_I.APSystems != null)
                {
                    if (_apnetworkmodel != null)
                    {
                        _apnetworkmodel.ShowNeighborhood = false;
                        _apnetworkmodel.MankaIdsVisible = false;

                        SystemSettings actual = AppSettings_I.APSystems.Where(i => i.InstanceNumber == _apnetworkmodel.InstanceNumber).FirstOrDefault<SystemSettings>();
                        if (actual != null)
                            actual.ActiveInstance = false;
                    }
                    if (value != null)
                    {
                        SystemSettings new_active = AppSettings_I.APSystems.Where(i => i.InstanceNumber == value.InstanceNumber).FirstOrDefault<SystemSettings>();
                        if (new_active != null)
                            new_active.ActiveInstance = true;
                    }
                }
                _apnetworkmodel = value;
                OnPropertyChanged("APNetworkModel");
            }
        }

        public ObservableCollection<APNetworkViewModel> APNetworkModels
        {
            get { return _apnetworkmodels; }
            set
            {
                _apnetworkmodels = value;
                OnPropertyChanged("APNetworkModels");
            }
        }

        /// <summary>
        /// Counter only; it raises no change notification. The constructor and CreateNewInstance
        /// post-increment it when they create models.
        /// </summary>
        public ushort APNetworkModelInstanceNumber
        {
            get { return _ap_network_model_instances; }
            set
            {
                _ap_network_model_instances = value;
            }
        }

        public bool NewVersionAvailable
        {
            get
            {
                return _newversionavailable;
            }
            set
            {
                _newversionavailable = value;
                OnPropertyChanged("NewVersionAvailable");
            }
        }

        public bool PopupSettingsOpen
        {
            get
            {
                return _popupsettingsopen;
            }
            set
            {
                _popupsettingsopen = value;
                OnPropertyChanged("PopupSettingsOpen");
            }
        }

        public IInstanceIDLog Logger
        {
            get
            {
                return _logger;
            }
            set
            {
                _logger = value;
            }
        }

        /// <summary>
        /// Add flow document entries for the Health Analysis and App Notes
        /// </summary>
        /// <param name="instance">The instance number of the AP system (first instance immediately after application start is 0, the instance number increases with system importing during runtime)</param>
        /// <param name="msg">The message to add</param>
        /// <param name="brush">The background color for the health analysis report line</param>
        public void AddFlowDocumentEntries(ushort instance, string msg, Brush brush)
        {
            // Only queues the line, so the caller returns at once on any thread. FlowDocMessages
            // later adds it to the matching model on the UI thread.
            flow_doc_queue.Enqueue(new HealthAnalysisLogEntry(instance, msg, brush));
            flow_doc_sema.Release(1);
        }

        private void FlowDocMessages()
        {
            try
            {
                do
                {
                    HealthAnalysisLogEntry flow_msg;
                    // Blocks until a line is queued. A line whose instance matches no model, or
                    // that arrives before APNetworkModels exists, is dropped. Dispatcher.Invoke
                    // waits for the UI thread, so lines are added one at a time in queue order.
                    // The loop has no exit of its own; as a background thread it ends with the
                    // process.
                    flow_doc_sema.Wait();
                    if (flow_doc_queue.TryDequeue(out flow_msg))
                    {
                        if (APNetworkModels != null)
                        {
                            var tmp_model = APNetworkModels.Where(i => i.InstanceNumber == flow_msg.Instance).FirstOrDefault();
                            if (tmp_model != null)
                            {
                                Application.Current.Dispatcher.Invoke(() => { if (tmp_model != null) tmp_model.AddToHealthAnalysisFlowDocument(flow_msg.Text, DateTime.Now, flow_msg.Brush); });
                            }
                        }
                    }
                }
                while (true);
            }
            catch (ThreadAbortException ex)
            {
                CreateLogEntry(0, LogLevel.Error, string.Format("{0} is aborted. {1}", Thread.CurrentThread.Name, ex.Message));
            }
        }

        /// <summary>
        /// Write Log Messages
        /// </summary>
        /// <param name="instance">The instance number of the AP system (first instance immediately after application start is 0, the instance number increases with system importing during runtime)</param>
        /// <param name="type">The LogLevel Type</param>
        /// <param name="msg">The message to log</param> 
        /// <param name="thread_name">The name of the thread that issued the log entry</param> 
        public void CreateLogEntry(ushort instance, LogLevel type, string msg, String thread_name = null)
        {
            // An entry is queued only when the selected level's enum value is at least the
            // entry's, so the numeric order of LogLevel decides which levels pass. When no thread
            // name is passed, the caller's thread name is captured here, before the hand-off to
            // the log thread, which has its own name.
            if (s_LogLevel >= type)
            {
                log_msg_queue.Enqueue(new Tuple<Tuple<ushort, string>, Tuple<LogLevel, string>>(new Tuple<ushort, string>(instance, (thread_name != null) ? thread_name : Thread.CurrentThread.Name), new Tuple<LogLevel, string>(type, msg)));
                log_msg_sema.Release(1);
            }
        }

        /// <summary>
        /// Function to write log entries
        /// </summary>
        private void LogMessages(CancellationToken cancellationToken)
        {
            try
            {
                do
                {
                    try
                    {
                        // Cancellation makes Wait throw. The exception is swallowed, one more
                        // dequeue is tried, and then the loop test sees the cancelled token and
                        // ends.
                        log_msg_sema.Wait(cancellationToken);
                    }
                    catch (OperationCanceledException) { }

                    Tuple<Tuple<ushort, string>, Tuple<LogLevel, string>> msg_entry;
                    if (log_msg_queue.TryDequeue(out msg_entry))
                    {
                        LogLevel type = msg_entry.Item2.Item1;
                        string msg = msg_entry.Item2.Item2;
                        ushort instance = msg_entry.Item1.Item1;
                        string threadname = msg_entry.Item1.Item2;

                        // The entry goes to the flow document of the model whose instance matches.
                        // The code uses instance 65535 for messages tied to no system; such an
                        // entry normally matches no model and goes to the selected model instead.
                        // Both updates run on the UI thread and block this thread until done.
                        if (APNetworkModels != null)
                        {
                            var tmp_model = APNetworkModels.Where(i => i.InstanceNumber == instance).FirstOrDefault();
                            if (tmp_model != null)
                                Application.Current.Dispatcher.Invoke(() => { if (tmp_model != null) tmp_model.AddToFlowDocument(DateTime.Now.ToString() + " - " + type.ToString() + ": " + msg); });
                            else if (APNetworkModel != null)
                                Application.Current.Dispatcher.Invoke(() => { if (APNetworkModel != null) APNetworkModel.AddToFlowDocument(DateTime.Now.ToString() + " - " + type.ToString() + ": " + msg); });
                        }

                        // Set before the logger call so the logger receives the entry's own
                        // instance. Any level outside the four cases is logged as Info.
                        actualLogInstance = instance;

                        switch (type)
                        {
                            case LogLevel.Error:
                                Logger.Error(actualLogInstance, threadname, msg);
                                break;

                            case LogLevel.Info:
                                Logger.Info(actualLogInstance, threadname, msg);
                                break;

                            case LogLevel.Warning:
                                Logger.Warn(actualLogInstance, threadname, msg);
                                break;

                            case LogLevel.Debug:
                                Logger.Debug(actualLogInstance, threadname, msg);
                                break;

                            default:
                                Logger.Info(actualLogInstance, threadname, msg);
                                break;
                        }
                    }
                }
                while (!cancellationToken.IsCancellationRequested);
            }
            catch (ThreadAbortException )
            {
                CreateLogEntry(0, LogLevel.Error, string.Format("{0} is aborted", Thread.CurrentThread.Name));
            }
        }
        #endregion

        #endregion Public Attributes

        #region Constructor
        public MainWindowViewModel()
        {
            TabControlViewModelInstance = new BackstageViewModel();

            // The startup-logging flag is read from the application properties when present. It
            // also seeds the ENGx log-mode field directly, bypassing the ENGxLogMode setter and
            // its library call.
            if (Application.Current.Properties.Contains("LogStartup"))
            {
                LogStartup = (bool)Application.Current.Properties["LogStartup"];
                _engx_log_mode = LogStartup; // copy settings to actual log setting for engx
            }


            // The logger has to exist before the log thread handles its first entry, because
            // LogMessages calls it for every entry.
            Logger = InstanceIDLogManager.InstanceIDLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            // Initialise CurrentMethod logging handler
            log_msg_queue = new ConcurrentQueue<Tuple<Tuple<ushort, string>, Tuple<LogLevel, string>>>();
            // The queue, semaphore and token are created before the thread starts because
            // LogMessages uses all three from its first line.
            log_msg_sema = new SemaphoreSlim(0);
            // cancel token source
            cancellationTokenSourceApp = new CancellationTokenSource();
            cancellationTokenApp = cancellationTokenSourceApp.Token;

            log_msg_thread = new Thread(() => LogMessages(cancellationTokenApp));
            log_msg_thread.Name = "LogMessages";
            log_msg_thread.Priority = ThreadPriority.BelowNormal;
            log_msg_thread.IsBackground = true;
            log_msg_thread.Start();

            //create flow document string queue
            flow_doc_queue = new ConcurrentQueue<HealthAnalysisLogEntry>();
            // Same pattern for health-analysis lines. This thread gets no token and runs until the
            // process ends.
            flow_doc_sema = new SemaphoreSlim(0);

            flow_doc_thread = new Thread(FlowDocMessages);
            flow_doc_thread.Priority = ThreadPriority.BelowNormal;
            flow_doc_thread.IsBackground = true;
            flow_doc_thread.Name = "FlowDocMessages";
            flow_doc_thread.Start();

            // 65535 marks entries tied to no system. IntPtr.Size tells a 32-bit process from a
            // 64-bit one, and the version is cut to three parts, for example 2.4.1.
            CreateLogEntry(65535, LogLevel.Info, string.Format("AP_Tool ({0}) v{1}", (IntPtr.Size == 4) ? "32-bit" : "64-bit", Assembly.GetExecutingAssembly().GetName().Version.ToString(3)));
            CreateLogEntry(65535, LogLevel.Info, "Startup. Try to read configuration file...");

            // Initialise Appllication configuration from file
            try
            {
                // Settings live in AP_Tool\config.xml under the roaming application-data folder,
                // the same path WriteAppSettings writes.
                var configFile = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    string.Format("{0}\\{1}", "AP_Tool", "config.xml"));
                System.Xml.Serialization.XmlSerializer xsSubmit = new System.Xml.Serialization.XmlSerializer(typeof(AppSettings));
                using (TextReader reader = new StreamReader(configFile))
                {
                    AppSettings_I = (AppSettings)xsSubmit.Deserialize(reader);

                    // If a version of the FFT is installed and no path was saved, use it when opening a project
                    if ((AppSettings_I.FFTPath == "" || AppSettings_I.FFTPath == "C:\\") && File.Exists(@"C:\Program Files (x86)\Zallevia\FFT\ZalleviaFieldDeviceTool.exe"))
                    {
                        AppSettings_I.FFTPath = @"C:\Program Files (x86)\Zallevia\FFT";
                        WriteAppSettings();
                    }
                    CreateLogEntry(65535, LogLevel.Info, "Configuration file successfully read.");
                }

                // parse color csv settings
                ColorSettings_I = new ColorSettings();
                try
                {
                    // Each line of colors.csv is read as name,color, and the color text goes
                    // through WPF's ColorConverter. For example, Main,#FF0000 adds the pair (Main,
                    // red). Lines with fewer than two fields are skipped, and a line that fails to
                    // convert ends the parse silently, keeping the colors read so far.
                    var colorConfigFile = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        string.Format("{0}\\{1}", "AP_Tool", "colors.csv"));
                    if (File.Exists(colorConfigFile))
                    {
                        ColorSettings_I = new ColorSettings();

                        foreach (var line in File.ReadLines(colorConfigFile).ToList())
                        {
                            var text_color = line.Split(',');
                            if (text_color != null && text_color.Length >= 2)
                            {
                                Color col = (Color)ColorConverter.ConvertFromString(text_color[1]);
                                ColorSettings_I.TabColors.Add(new Tuple<string, Color>(text_color[0], col));
                            }
                        }
                    }
                }
                catch
                {
                }

            }
            catch (Exception)
            {
                // Any failure while reading or deserializing config.xml falls back to default
                // settings; in that case the color settings stay unset.
                CreateLogEntry(65535, LogLevel.Info, "Failed to read configuration file. Use default settings.");
                AppSettings_I = new AppSettings();
            }

            // parse cpx ini file
            try
            {
                // CPX.INI is read from the executable's folder. When it is missing, cPXIniParser
                // stays null and the CPXIniParser property returns null.
                if (File.Exists(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\CPX.INI"))
                {
                    using (System.IO.FileStream fileStream =
                        File.OpenRead(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\CPX.INI"))
                    {
                        cPXIniParser = new CPXIniParser(fileStream, false);
                    }
                }
            }
            catch (Exception ex)
            {
                CreateLogEntry(65535, LogLevel.Error, "Failed to parse CPX.ini. Reduced functionality. " + ex.Message);
            }

            // Clear appsettings to only save systems on application exit
            try
            {
                if (AppSettings_I != null)
                {
                    // Systems whose description starts with "Import " are dropped here, so
                    // imported systems are not restored at the next start.
                    AppSettings_I.APSystems.RemoveAll(i => i.Description.StartsWith("Import "));
                }

                // In case no system was saved before, create a new one
                if (AppSettings_I.APSystems == null || AppSettings_I.APSystems.Count <= 0)
                {
                    // With no saved system, one model is built from the global defaults and gets
                    // instance 0, because the counter starts at 0 and is post-incremented to 1. It
                    // is selected before the s_ENGx, s_LogLevel, s_Representation and
                    // SBlueBoxVariant setters run, which matters because those setters write to
                    // APNetworkModel.
                    APNetworkModel = new APNetworkViewModel(APNetworkModelInstanceNumber++, this);
                    APNetworkModel.APDongleAddress = IPAddress.Parse(AppSettings_I.APDongleAddress);
                    APNetworkModel.APModuleCount = AppSettings_I.ModuleCount;
                    APNetworkModel.APMasterAddress = IPAddress.Parse(AppSettings_I.APMasterAddress);
                    APNetworkModel.UseAPMaster = AppSettings_I.UseAPMaster;
                    APNetworkModel.APModuleOffset = AppSettings_I.ModuleOffset;
                    APNetworkModel.BlueBoxName = AppSettings_I.BlueBoxName;
                    APNetworkModel.CIAPTunnel = AppSettings_I.UseAPTunnel;
                    APNetworkModel.UseEngt = 2; s_ENGx = ENGx.ENGT;
                    APNetworkModel.xEnableSysInformation = !AppSettings_I.DisableSysInfo;
                    APNetworkModel.ENGxParallel = AppSettings_I.ENGTParallel;
                    s_LogLevel = (LogLevel)AppSettings_I.LoggingLevel;
                    APNetworkModel.PdTime = AppSettings_I.PDInterval;
                    APNetworkModel.CrcLogtime = AppSettings_I.CRCLogInterval;
                    APNetworkModel.CrcLogDuration = AppSettings_I.CRCLogDuration;
                    APNetworkModel.ActivateIOLink = AppSettings_I.ActivateIOLink;
                    APNetworkModel.PDRepresentation = (PDRepresentation)AppSettings_I.PDRepresentation;
                    APNetworkModel.BlueBoxVariant = (BlueBoxVariant)AppSettings_I.BlueBoxVariant;
                    if (AppSettings_I.CiHistory != null && AppSettings_I.CiHistory.Length > 0)
                        APNetworkModel.CiHistoryCollection = new ObservableCollection<string>(AppSettings_I.CiHistory);
                    else
                        APNetworkModel.CiHistoryCollection = new ObservableCollection<string>();
                    s_Representation = (PDRepresentation)AppSettings_I.PDRepresentation;
                    SBlueBoxVariant = (BlueBoxVariant)AppSettings_I.BlueBoxVariant;
                    // save system information
                    if (AppSettings_I.APSystems == null)
                        AppSettings_I.APSystems = new List<SystemSettings>();
                    // The new system is stored with its active flag set. ReadableText and
                    // UsedIPAddress come from the model as its constructor built them.
                    AppSettings_I.APSystems.Add(new SystemSettings(APNetworkModel.InstanceNumber, APNetworkModel.ReadableText, APNetworkModel.APDongleAddress.ToString(), APNetworkModel.UsedIPAddress.ToString(), APNetworkModel.UseAPMaster, APNetworkModel.CIAPTunnel, true));
                    APNetworkModels = new ObservableCollection<APNetworkViewModel>();
                    APNetworkModels.Add(APNetworkModel);
                }
                else
                {
                    // Holds the number of the system saved as active. If no system is flagged, it
                    // stays 0.
                    uint active_instance = 0;

                    /// restore all systems, without importing (xml load may be triggered after creating all system models)
                    APNetworkModels = new ObservableCollection<APNetworkViewModel>();
                    foreach (var sys in AppSettings_I.APSystems)
                    {
                        // increase istance number
                        if (sys.InstanceNumber >= APNetworkModelInstanceNumber)
                            APNetworkModelInstanceNumber = (ushort)(sys.InstanceNumber + 1);

                        // The flag is read before this iteration's APNetworkModel assignment,
                        // whose setter changes only the flags of the previous and current systems,
                        // so the value seen is still the one loaded from the file.
                        if (sys.ActiveInstance)
                            active_instance = sys.InstanceNumber;

                        // Each restored model becomes the selected one in turn because the setters
                        // below write to APNetworkModel. Address, master and tunnel settings come
                        // from the saved entry; everything else comes from the global settings.
                        APNetworkModel = new APNetworkViewModel(sys.InstanceNumber, this);
                        APNetworkModel.APDongleAddress = IPAddress.Parse(sys.APDongleAddress);
                        APNetworkModel.APModuleCount = AppSettings_I.ModuleCount;
                        APNetworkModel.APMasterAddress = IPAddress.Parse(sys.APMasterAddress);
                        APNetworkModel.UseAPMaster = sys.UseAPMaster;
                        APNetworkModel.APModuleOffset = AppSettings_I.ModuleOffset;
                        APNetworkModel.BlueBoxName = AppSettings_I.BlueBoxName;
                        APNetworkModel.CIAPTunnel = sys.UseAPTunnel;
                        APNetworkModel.UseEngt = 2; s_ENGx = ENGx.ENGT;
                        APNetworkModel.xEnableSysInformation = !AppSettings_I.DisableSysInfo;
                        APNetworkModel.ENGxParallel = AppSettings_I.ENGTParallel;
                        s_LogLevel = (LogLevel)AppSettings_I.LoggingLevel;
                        APNetworkModel.PdTime = AppSettings_I.PDInterval;
                        APNetworkModel.CrcLogtime = AppSettings_I.CRCLogInterval;
                        APNetworkModel.CrcLogDuration = AppSettings_I.CRCLogDuration;
                        APNetworkModel.ActivateIOLink = AppSettings_I.ActivateIOLink;
                        APNetworkModel.PDRepresentation = (PDRepresentation)AppSettings_I.PDRepresentation;
                        APNetworkModel.BlueBoxVariant = (BlueBoxVariant)AppSettings_I.BlueBoxVariant;
                        if (AppSettings_I.CiHistory != null && AppSettings_I.CiHistory.Length > 0)
                            APNetworkModel.CiHistoryCollection = new ObservableCollection<string>(AppSettings_I.CiHistory);
                        else
                            APNetworkModel.CiHistoryCollection = new ObservableCollection<string>();
                        s_Representation = (PDRepresentation)AppSettings_I.PDRepresentation;

                        SBlueBoxVariant = (BlueBoxVariant)AppSettings_I.BlueBoxVariant;
                        APNetworkModel.ReadableText = sys.Description;

                        APNetworkModels.Add(APNetworkModel);
                    }

                    // Selecting the saved active system rewrites the flags, because the loop left
                    // the last restored system flagged. For example, with systems 0, 1 and 2 and
                    // system 1 saved as active, the loop ends with 2 selected and flagged, and
                    // this assignment moves both to 1. If no model has active_instance, the last
                    // restored model stays selected.
                    var s_ActNetworkModel = APNetworkModels.Where(i => i.InstanceNumber == active_instance).FirstOrDefault();
                    if (s_ActNetworkModel != null)
                        APNetworkModel = s_ActNetworkModel;

                    // Only the restore path pushes the saved log level to the selected model's
                    // ENGx client and logs the library version.
                    if (APNetworkModel != null && APNetworkModel.ENGPClient != null)
                    {
                        APNetworkModel.ENGPClient.ENGxLogLevel((ushort)s_LogLevel);
                        string version = APNetworkModel.ENGPClient.GetVersion();
                        CreateLogEntry(65535, LogLevel.Info, "libENGT version: " + version);
                    }
                }
            }
            catch (Exception e)
            {
                if (e is ReflectionTypeLoadException)
                {
                    var typeLoadException = e as ReflectionTypeLoadException;
                    var loaderExceptions = typeLoadException.LoaderExceptions;
                }
                // Any failure while creating or restoring models is logged. Models added before
                // the failure stay in the collection.
                CreateLogEntry(65535, LogLevel.Error, "Failed to initialize MainViewModel correctly (missing parameters in config file?):" + e.Message);
            }

            // The backstage model gets this view model and, when one was saved, the last export
            // folder.
            BackstageViewModel = new ViewModels.APBackstageViewModel(this);
            if (AppSettings_I.ExportPath != null)
                BackstageViewModel.lastPath = AppSettings_I.ExportPath;

            // load AP Diagnostic Ids
            try
            {
                // Any failure here leaves APDiagnosticIds null.
                APDiagnosticIds = new APDiagnosticIds(true);
            }
            catch { }

            // The DHCP server's client configuration file sits next to config.xml, and offers
            // expire after 60 s. Here the server is only configured: StartStopDHCPServer binds and
            // starts it, and the SelectedNICDHCP setter sets its address pool.
            DHCPServer =
                new DHCPServer(
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        string.Format("{0}\\{1}", "AP_Tool", "dhcp_client_config.xml")));
            DHCPServer.OfferExpirationTime = TimeSpan.FromSeconds(60);
            DHCPServer.MinimumPacketSize = 100;
            DHCPServer.OnStatusChange += DHCPServerOnStatusChange;
            DHCPServer.OnTrace += DHCPServerOnTrace;

            // The IO-Link database view is filled last, from the file in the IODD database folder.
            RefreshIODDDatabase();
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Settings are written first, before any model is torn down. The log thread then gets up
        /// to one second to end after its token is cancelled. For each model, the connection is
        /// cleared and the ENGx log callback is removed before the client is closed.
        /// </summary>
        public void Shutdown()
        {
            // always write app settings
            WriteAppSettings();
            // shutdown log thread
            cancellationTokenSourceApp.Cancel();
            log_msg_thread.Join(1000);

            // free loaded libraies
            if (APNetworkModels != null)
            {
                foreach (var model in APNetworkModels)
                {
                    model.ClearConnection();
                    if (model.ENGPClient != null)
                    {
                        model.ENGPClient.ENGxRemLogCallback();
                        model.ENGPClient.Close(true);
                    }
                }
            }
        }
        #endregion Methods

        #region SLMPRegion
        public bool DevMode
        {
            get => false;
            set { }
        }
        /// <summary>
        /// Editable copy of the selected SLMP server's address and mask. SLMPSetIP sends its
        /// values.
        /// </summary>
        public SLMPAdaptedIPSettings AdaptedSLMPSettings
        {
            get => adaptedSLMPSettings;
            set
            {
                adaptedSLMPSettings = value;
                OnPropertyChanged("AdaptedSLMPSettings");
            }
        }
        public SLMPServer SelectedSLMPServer
        {
            get => selectedSLMPServer;
            set
            {
                selectedSLMPServer = value;
                // Selecting a server rebuilds the editable address and mask from the server's
                // stored uint fields, so edits to AdaptedSLMPSettings are replaced on every
                // selection.
                AdaptedSLMPSettings = new SLMPAdaptedIPSettings(new IPAddress(selectedSLMPServer.ip_addr), new IPAddress(selectedSLMPServer.subnet_mask));
                OnPropertyChanged("SelectedSLMPServer");
            }
        }
        public ObservableCollection<SLMPServer> SLMPServerCollection
        {
            get => sLMPServerCollection;
            set
            {
                sLMPServerCollection = value;
                OnPropertyChanged("SLMPServerCollection");
            }
        }
        public ObservableCollection<PNDeviceItem> PNDeviceCollection
        {
            get { return _pndevicecollection; }
            set
            {
                _pndevicecollection = value;
                OnPropertyChanged("PNDeviceCollection");
            }
        }
        public List<string> FieldbusProtocolCollection
        {
            get => fieldbusProtocolCollection;
        }
        public string SelectedFieldbusProtocol
        {
            get => selectedFieldbusProtocol;
            set
            {
                selectedFieldbusProtocol = value;
                OnPropertyChanged("SelectedFieldbusProtocol");
            }
        }

        /// <summary>
        /// PROFINET device chosen in the scan list. PNSetIP, PNSetName and PNUseIP act on it.
        /// </summary>
        public PNDeviceItem s_PNDevice
        {
            get { return s_pndevice; }
            set
            {
                s_pndevice = value;
                OnPropertyChanged("s_PNDevice");
            }
        }

        public ObservableCollection<Zallevia.Scan.Protocol.WAY.WAYDevice> WayDeviceCollection
        {
            get { return _waydevicecollection; }
            set
            {
                _waydevicecollection = value;
                OnPropertyChanged("WayDeviceCollection");
            }
        }
        public Zallevia.Scan.Protocol.WAY.WAYDevice s_WayDevice
        {
            get { return s_waydevice; }
            set
            {
                s_waydevice = value;
                OnPropertyChanged("s_WayDevice");
            }
        }
        public bool WayResetZallevia
        {
            get { return wayResetZallevia; }
            set
            {
                wayResetZallevia = value;
                OnPropertyChanged("WayResetZallevia");
            }
        }

        public DHCPServer DHCPServer
        {
            get => dhcpServer;
            set
            {
                dhcpServer = value;
                OnPropertyChanged("DHCPServer");
            }
        }

        public double DHCPLeaseTime
        {
            get
            {
                // Exposed in seconds and reads 0 while no server exists. The setter writes
                // straight to the server that the constructor creates.
                if (dhcpServer != null)
                    return dhcpServer.LeaseTime.TotalSeconds;
                return 0;
            }
            set
            {
                dhcpServer.LeaseTime = TimeSpan.FromSeconds(value);
                OnPropertyChanged("DHCPLeaseTime");
            }
        }

        public string DHCPServerStatus
        {
            get
            {
                return _dhcp_server_status;
            }
            set
            {
                _dhcp_server_status = value;
                OnPropertyChanged("DHCPServerStatus");
            }
        }

        [RelayCommand]
        private void StartStopDHCPServer()
        {
            try
            {
                // A running server is stopped. Otherwise the DHCP interface is checked: "-.-.-.-"
                // is the placeholder UpdateNetworkInterfaces uses for an interface with no IPv4
                // address, and a 169.254.x.x link-local address is refused.
                if (dhcpServer != null && dhcpServer.Active)
                {
                    dhcpServer.Stop();
                    DHCPServerStatus = "Start DHCP Server";
                }
                else
                {
                    // check for a valid interface without APIPA address assignment
                    if (SelectedNICDHCP == null || string.IsNullOrEmpty(SelectedNICDHCP.IPv4) || SelectedNICDHCP.IPv4 == "-.-.-.-")
                    {
                        CreateLogEntry(65535, LogLevel.Error, "No valid network interface selected for DHCP server.");
                        return;
                    }
                    if (SelectedNICDHCP.IPv4.StartsWith("169.254."))
                    {
                        CreateLogEntry(65535, LogLevel.Error, $"The selected network interface is using an APIPA address ({SelectedNICDHCP.IPv4}). Please configure a valid IP address.");
                        return;
                    }
                    // The server listens on the interface's own address at UDP port 67, the
                    // standard DHCP server port, and uses the interface's mask.
                    dhcpServer.EndPoint = new IPEndPoint(IPAddress.Parse(SelectedNICDHCP.IPv4), 67);
                    dhcpServer.SubnetMask = IPAddress.Parse(SelectedNICDHCP.Mask);
                    dhcpServer.Start();
                    DHCPServerStatus = "Stop DHCP Server";
                }
            }
            catch (Exception ex)
            {
                CreateLogEntry(65535, LogLevel.Error, "Failed to start/stop DHCP server: " + ex.Message);
            }
        }

        private void DHCPServerOnTrace(object sender, DHCPTraceEventArgs e)
        {
            if (e != null)
            {
                // Every trace message from the DHCP server is written as an Info entry tied to no
                // system.
                CreateLogEntry(65535, LogLevel.Info, "[DHCP] " + e.Message);
            }
        }

        private void DHCPServerOnStatusChange(object sender, DHCPStopEventArgs e)
        {
            DHCPServer dhCpServer = (DHCPServer)sender;
            // Acts only when the server reports itself inactive and gives a reason. It then stops
            // the server and restores the start caption so the button matches the state.
            if (dhCpServer == null || !dhCpServer.Active)
            {
                if (e.Reason != null)
                {
                    CreateLogEntry(65535, LogLevel.Info, $"[DHCP] Stopped, reason: {e.Reason}");
                    DHCPServer.Stop();
                    DHCPServerStatus = "Start DHCP Server";
                }
            }
        }

        public static IPAddress[] GetIpRange(IPAddress ip, IPAddress subnet)
        {
            uint ipnum = BitConverter.ToUInt32(ip.GetAddressBytes(), 0);
            uint subnetmask = BitConverter.ToUInt32(subnet.GetAddressBytes(), 0);
            uint network = ipnum & subnetmask;
            uint broadcast = network | ~subnetmask;

            return new IPAddress[] { new IPAddress(network), new IPAddress(broadcast) };
        }

        public void RefreshIODDDatabase()
        {
            List<IODDItem> tmp_IODD;
            // Writes the version into the backing field directly, so no change notification is
            // raised for IOLinkDataBaseVersion. A null item list becomes an empty collection.
            ParseIODDDatabase(out tmp_IODD, out iOLinkDataBaseVersion);
            if (tmp_IODD != null)
                IOLinkDataBaseItems = new ObservableCollection<IODDItem>(tmp_IODD);
            else
                IOLinkDataBaseItems = new ObservableCollection<IODDItem>();
        }

        public void ParseIODDDatabase(out List<IODDItem> iol_database_items, out byte version)
        {
            // The outputs start as null and 0, and the outer catch leaves whatever had been set
            // when an error occurred.
            iol_database_items = null;
            version = 0;

            try
            {
                // Creates the IODD database folder on first use, so a missing folder simply means
                // an empty database.
                if (!Directory.Exists(IOLinkHelpers.GetIODDDBDirectory()))
                    Directory.CreateDirectory(IOLinkHelpers.GetIODDDBDirectory());

                var file = Path.Combine(
                    IOLinkHelpers.GetIODDDBDirectory(), "iodd_db.apiodd");
                if (File.Exists(file))
                {
                    // After the database file is parsed, each item's IODD file is parsed again to
                    // add names. Each item has its own try, so one unreadable file leaves only
                    // that item without names.
                    IODDDBFile.ParseIODDDB(File.ReadAllBytes(file), out iol_database_items, out version);

                    // add vendor names to the items
                    for (int i = 0; i < iol_database_items.Count; i++)
                    {
                        try
                        {
                            var iodd_item = iol_database_items[i];

                            // The file-name suffix picks the parser: IODD 1.1 files fill both the
                            // device name and the vendor name.
                            if (iodd_item.FileName.EndsWith(@"IODD1.1.xml"))
                            {
                                IODD_Parser.IODD1_1.IODevice io_device_1_1;
                                IODD_Parser.IODD_Parser.Parse_IODD(IOLinkHelpers.GetIODDDBDirectory() + iol_database_items[i].FolderName + "\\" + iol_database_items[i].FileName, out io_device_1_1);

                                // get device name
                                var tmp_item = io_device_1_1?.ExternalTextCollection?.PrimaryLanguage?.Items?.FirstOrDefault(e => e.id == io_device_1_1.ProfileBody.DeviceIdentity.DeviceName.textId);
                                // The device name is the primary-language text whose id equals the
                                // device identity's DeviceName textId. A missing link in that
                                // chain leaves DeviceName null instead of throwing.
                                iodd_item.DeviceName = tmp_item?.value;

                                // get vendor name
                                iodd_item.VendorName = io_device_1_1?.ProfileBody?.DeviceIdentity?.vendorName;

                                iol_database_items[i] = iodd_item;
                            }
                            else if (iodd_item.FileName.EndsWith(@"IODD1.0.1.xml"))
                            {
                                IODD_Parser.IODD1_0_1.IODevice io_device_1_0_1;
                                // For IODD 1.0.1 files only the vendor name is set on the item
                                // before it is written back to its list slot.
                                IODD_Parser.IODD_Parser.Parse_IODD_101(IOLinkHelpers.GetIODDDBDirectory() + iol_database_items[i].FolderName + "\\" + iol_database_items[i].FileName, out io_device_1_0_1);

                                // get device name
                                var tmp_device_variant_0 = io_device_1_0_1.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant.FirstOrDefault();
                                if (tmp_device_variant_0 != null)
                                {
                                    var tmp_product_name = tmp_device_variant_0.productId;
                                }

                                // get vendor name
                                iodd_item.VendorName = io_device_1_0_1?.ProfileBody?.DeviceIdentity?.vendorName;

                                iol_database_items[i] = iodd_item;
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        [RelayCommand]
        private async void IODDParse()
        {
            // Async void command: the method returns to its caller at the first await, and
            // exceptions after that are handled only by its own catch.
            Zallevia.DialogService.IDialogService fileDialogService = new Zallevia.CustomWindow.ZalleviaDialogService();
            try
            {
                // ask for input folder
                Zallevia.DialogService.FolderBrowserDialogViewModel folderBrowserDialogViewModel = new Zallevia.DialogService.FolderBrowserDialogViewModel();
                folderBrowserDialogViewModel.Title = "Select IODD folder";
                folderBrowserDialogViewModel.InitialDirectory = "c";
                // "c" is kept as the start folder unless the last chosen path exists.
                if (Directory.Exists(last_iodd_path))
                    folderBrowserDialogViewModel.InitialDirectory = last_iodd_path;

                if (await fileDialogService.ShowFolderBrowserDialogAsync(folderBrowserDialogViewModel) != DialogResult.OK)
                    return;
                // The chosen folder is stored, and that folder is what gets searched
                // recursively below.
                last_iodd_path = folderBrowserDialogViewModel.SelectedPath;

                // parse all iodd io-link version 1.1 files in the given input folder
                foreach (string fileName in Directory.GetFiles(last_iodd_path, @"*IODD1.1.xml", SearchOption.AllDirectories))
                {
                    var output_file = "";
                    IOLinkProcessData tmp_process_data;
                    List<IOLParameter> tmp_device_parameters;
                    List<IOLParameter> tmp_other_parameters;
                    List<IOLMenu> tmp_user_parameter_menu_ids;
                    List<IOLMenu> tmp_observer_parameter_menu_ids;
                    List<IOLMenu> tmp_service_parameter_menu_ids;
                    IODDItem IOLiODDItem;

                    // Each file matching the 1.1 suffix in any subfolder is passed to the helper
                    // with a null first argument and two true flags. Its out values are not used
                    // here.
                    IOLinkHelpers.ParseIODDFile(null, fileName, true, true, out output_file, out tmp_process_data, out tmp_device_parameters, out tmp_other_parameters, out tmp_user_parameter_menu_ids,
                        out tmp_observer_parameter_menu_ids, out tmp_service_parameter_menu_ids, out IOLiODDItem);
                }

                // parse all iodd io-link version 1.0 files in the given input folder
                foreach (string fileName in Directory.GetFiles(last_iodd_path, @"*IODD1.0.1.xml", SearchOption.AllDirectories))
                {
                    var output_file = "";
                    IOLinkProcessData tmp_process_data;
                    List<IOLParameter> tmp_device_parameters;
                    List<IOLParameter> tmp_other_parameters;
                    List<IOLMenu> tmp_user_parameter_menu_ids;
                    List<IOLMenu> tmp_observer_parameter_menu_ids;
                    List<IOLMenu> tmp_service_parameter_menu_ids;
                    IODDItem IOLiODDItem;

                    // Same call for files matching the 1.0.1 suffix, through the 1.0.1 helper.
                    IOLinkHelpers.ParseIODD101File(null, fileName, true, true, out output_file, out tmp_process_data, out tmp_device_parameters, out tmp_other_parameters, out tmp_user_parameter_menu_ids,
                        out tmp_observer_parameter_menu_ids, out tmp_service_parameter_menu_ids, out IOLiODDItem);
                }

                // refresh IODD Database View
                RefreshIODDDatabase();
            }
            catch (Exception) { return; }
        }

        public ObservableCollection<ENGx> ENGxCollection
        {
            get => _engxcollection;
            set
            {
                _engxcollection = value;
                OnPropertyChanged("ENGxCollection");
            }
        }
        public ENGx s_ENGx
        {
            get => s_engx;
            set
            {
                s_engx = value;
                // Requires APNetworkModel to be set. ENGP maps to UseEngt 0 and ENGT to 2, and
                // only the ENGT choice is written back to the settings.
                switch (s_engx)
                {
                    case ENGx.ENGP:
                        APNetworkModel.UseEngt = 0;
                        break;

                    case ENGx.ENGT:
                        APNetworkModel.UseEngt = 2;
                        AppSettings_I.ENGx = 2; //save ENGx version to config file on change
                        break;
                }
                OnPropertyChanged("s_ENGx");
            }
        }
        public ObservableCollection<PDRepresentation> RepresentationCollection
        {
            get => _representationcollection;
            set
            {
                _representationcollection = value;
                OnPropertyChanged("RepresentationCollection");
            }
        }
        public PDRepresentation s_Representation
        {
            get => s_representation;
            set
            {
                s_representation = value;

                // Writes 0 for decimal or 1 for hexadecimal into the settings and passes the
                // choice to the selected model only; the other systems keep theirs.
                switch (s_representation)
                {
                    case PDRepresentation.Decimal:
                        AppSettings_I.PDRepresentation = 0; //save Representation version to config file on change
                        APNetworkModel.PDRepresentation = PDRepresentation.Decimal;
                        break;
                    case PDRepresentation.Hexadecimal:
                        AppSettings_I.PDRepresentation = 1; //save Representation version to config file on change
                        APNetworkModel.PDRepresentation = PDRepresentation.Hexadecimal;
                        break;
                }
                OnPropertyChanged("s_Representation");
            }
        }

        public ObservableCollection<BlueBoxVariant> BlueBoxCollection
        {
            get => blueBoxCollection;
            set
            {
                blueBoxCollection = value;
                OnPropertyChanged("BlueBoxCollection");
            }
        }

        public BlueBoxVariant SBlueBoxVariant
        {
            get => sBlueBoxVariant;
            set
            {
                sBlueBoxVariant = value;

                // Writes 0 for Blue or 1 for the white variant into the settings and passes the
                // choice to the selected model only.
                switch (sBlueBoxVariant)
                {
                    case BlueBoxVariant.Blue:
                        AppSettings_I.BlueBoxVariant = 0; //save blue box variant to config file on change
                        APNetworkModel.BlueBoxVariant = BlueBoxVariant.Blue;
                        break;
                    case BlueBoxVariant.White_Vesperbrettle:
                        AppSettings_I.BlueBoxVariant = 1; //save blue box variant to config file on change
                        APNetworkModel.BlueBoxVariant = BlueBoxVariant.White_Vesperbrettle;
                        break;
                }
                OnPropertyChanged("s_Representation");
                OnPropertyChanged("SBlueBoxVariant");
            }
        }

        public bool ENGxLogMode
        {
            get
            {
                return _engx_log_mode;
            }
            set
            {
                // Only a real change goes on. The new mode is mirrored into the selected model's
                // DebugSystemAnalysis and sent to its ENGx client; a return of 0 is success, and
                // otherwise the returned hash text is logged. Other systems' clients are not
                // touched.
                if (Equals(value, _engx_log_mode))
                    return;
                _engx_log_mode = value;
                OnPropertyChanged("ENGxLogMode");

                if (APNetworkModel != null && APNetworkModel.ENGPClient != null)
                {
                    APNetworkModel.DebugSystemAnalysis = _engx_log_mode;

                    string hash;
                    if (APNetworkModel.ENGPClient.ENGxLogging(_engx_log_mode, out hash) == 0)
                        CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Info, "ENGx logging state: " + _engx_log_mode.ToString());
                    else
                        CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, "Failed to set ENGx logging state: " + hash);
                }
            }
        }

        public bool ENGxGuiLogMode
        {
            get
            {
                return _engx_gui_log_mode;
            }
            set
            {
                // Only a real change goes on. A new delegate is stored in the static field on
                // every change, both when enabling and when disabling. Enabling registers
                // LogCallbackMethod with the selected model's client, disabling removes it, and a
                // return of 0 means success.
                if (Equals(value, _engx_gui_log_mode))
                    return;
                _engx_gui_log_mode = value;
                OnPropertyChanged("ENGxGuiLogMode");

                if (APNetworkModel != null && APNetworkModel.ENGPClient != null)
                {
                    int res = -1;

                    //create callback object
                    dbLogCallback = new LogCallback(LogCallbackMethod);

                    if(_engx_gui_log_mode)
                        res = APNetworkModel.ENGPClient.ENGxLogCallback(ref dbLogCallback);
                    else
                        res = APNetworkModel.ENGPClient.ENGxRemLogCallback();

                    if (res == 0)
                        CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Info, "ENGx GUI logging state: " + _engx_gui_log_mode.ToString());
                    else
                        CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, "Failed to set ENGx GUI logging state.");
                }
            }
        }


        public LogLevel s_LogLevel
        {
            get => s_log_level;
            set
            {
                // Besides filtering CreateLogEntry, the level goes to the selected model's ENGx
                // client. A return of 0 is logged as success, 1 is passed over silently, and any
                // other value logs an error.
                if (value.Equals(s_log_level)) return;
                s_log_level = value;
                OnPropertyChanged("s_LogLevel");

                if (APNetworkModel != null && APNetworkModel.ENGPClient != null)
                {
                    var res = APNetworkModel.ENGPClient.ENGxLogLevel((ushort)s_LogLevel);
                    if (res == 0)
                        CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Info, "ENGx log level set to " + LogLevelToText(s_log_level));
                    else if (res != 1)
                        CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, "Failed to set ENGx log level.");
                }
            }
        }

        public ObservableCollection<LogLevel> LogLevelCollection
        {
            get => _log_level_collection;
            set
            {
                _log_level_collection = value;
                OnPropertyChanged("LogLevelCollection");
            }
        }

        /// <summary>
        /// Callback to get log outputs from the ENGx dll
        /// </summary>
        private void LogCallbackMethod(uint handle, ushort log_level, IntPtr data, ushort data_length)
        {
            try
            {
                byte[] arrByte;
                if (data_length > 0)
                {
                    arrByte = new byte[data_length];
                    Marshal.Copy(data, arrByte, 0, data_length);
                }
                else
                {
                    arrByte = new byte[1];
                    arrByte[0] = 0;
                }

                if (APNetworkModels != null)
                {
                    // get instance number for actual network model
                    foreach (var model in APNetworkModels)
                    {
                        if (model.ENGPClient != null && handle.Equals(model.ENGPClient.GetENGxHandle()))
                        {
                            CreateLogEntry(model.InstanceNumber, (LogLevel)log_level, string.Format($"{System.Text.Encoding.ASCII.GetString(arrByte)}"), string.Format($"ENGx|{handle}"));
                            return;
                        }
                    }
                }
                // only reach after error to find instance!
                CreateLogEntry(65535, (LogLevel)log_level, string.Format($"{System.Text.Encoding.ASCII.GetString(arrByte)}"), string.Format($"ENGx|{handle}"));
            }
            catch { }
        }
        #endregion SLMPRegion

        [RelayCommand]
        private void RescanInstances()
        {
            // Update Status in each instance
            foreach (var model in APNetworkModels)
            {
                if (model.xOfflineMode)
                    continue;
                // Models in offline mode are skipped.
                // The scan runs off the UI thread, as its file task and its waits need.
                Task.Run(() => model.UpdateAPSystem(false, model.ENGxParallel));
                // This reset is queued on the UI thread right after the task is started; it does
                // not wait for UpdateAPSystem to finish.
                if (Application.Current != null) Application.Current.Dispatcher.BeginInvoke(() => { model.WaitingSystem = false; });
            }
        }

        [RelayCommand]
        public void LoadInstance()
        {
            // Hands over to the backstage model's load routine with a null argument.
            BackstageViewModel.OnLoad(null);
        }

        [RelayCommand]
        public void CreateNewInstance()
        {
            // create new instance in view model
            var LocalAPNetworkModel = new APNetworkViewModel(APNetworkModelInstanceNumber++, this);
            LocalAPNetworkModel.APDongleAddress = IPAddress.Parse(AppSettings_I.APDongleAddress);
            LocalAPNetworkModel.APModuleCount = AppSettings_I.ModuleCount;
            LocalAPNetworkModel.APMasterAddress = IPAddress.Parse(AppSettings_I.APMasterAddress);
            LocalAPNetworkModel.UseAPMaster = AppSettings_I.UseAPMaster;
            LocalAPNetworkModel.APModuleOffset = AppSettings_I.ModuleOffset;
            LocalAPNetworkModel.BlueBoxName = AppSettings_I.BlueBoxName;
            LocalAPNetworkModel.CIAPTunnel = AppSettings_I.UseAPTunnel;
            LocalAPNetworkModel.UseEngt = 2;
            LocalAPNetworkModel.ENGxParallel = AppSettings_I.ENGTParallel;
            LocalAPNetworkModel.xEnableSysInformation = !AppSettings_I.DisableSysInfo;
            LocalAPNetworkModel.PdTime = AppSettings_I.PDInterval;
            LocalAPNetworkModel.CrcLogtime = AppSettings_I.CRCLogInterval;
            LocalAPNetworkModel.CrcLogDuration = AppSettings_I.CRCLogDuration;
            LocalAPNetworkModel.ActivateIOLink = AppSettings_I.ActivateIOLink;
            LocalAPNetworkModel.PDRepresentation = (PDRepresentation)AppSettings_I.PDRepresentation;
            LocalAPNetworkModel.BlueBoxVariant = (BlueBoxVariant)AppSettings_I.BlueBoxVariant;
            if (AppSettings_I.CiHistory != null && AppSettings_I.CiHistory.Length > 0)
                LocalAPNetworkModel.CiHistoryCollection = new ObservableCollection<string>(AppSettings_I.CiHistory);
            else
                LocalAPNetworkModel.CiHistoryCollection = new ObservableCollection<string>();
            APNetworkModels.Add(LocalAPNetworkModel);
            APNetworkModel = LocalAPNetworkModel;

            // save system information
            if (AppSettings_I.APSystems == null)
                AppSettings_I.APSystems = new List<SystemSettings>();
            // This entry is added after the selection change above, so the setter found no entry
            // to flag for the new instance and only cleared the previous system's flag. The entry
            // is therefore created with its active flag already true.
            AppSettings_I.APSystems.Add(new SystemSettings(LocalAPNetworkModel.InstanceNumber, LocalAPNetworkModel.ReadableText, LocalAPNetworkModel.APDongleAddress.ToString(), LocalAPNetworkModel.UsedIPAddress.ToString(), LocalAPNetworkModel.UseAPMaster, LocalAPNetworkModel.CIAPTunnel, true));
        }

        [RelayCommand]
        public void DeleteInstance()
        {
            // The selected system is cleared first. It is removed, together with its saved entry,
            // only while another system remains, and the first remaining model is then selected.
            // The last system is cleared but kept.
            if (APNetworkModel != null)
            {
                // cleanup instance
                if (APNetworkModel.APList != null)
                    APNetworkModel.Clear();

                // select other instance active and close actual one
                if (APNetworkModels != null && APNetworkModels.Count > 1)
                {
                    // remove instance info from the config file
                    if (AppSettings_I.APSystems != null)
                    {
                        var remove_instance = AppSettings_I.APSystems.Where(i => i.InstanceNumber == APNetworkModel.InstanceNumber).FirstOrDefault<SystemSettings>();
                        if (remove_instance != null)
                            AppSettings_I.APSystems.Remove(remove_instance);
                    }
                    APNetworkModels.Remove(APNetworkModel);
                    APNetworkModel = APNetworkModels.FirstOrDefault();
                }
                else
                {
                    APNetworkModel.Clear();
                }
            }
        }

        [RelayCommand]
        private void SwitchPrevInstance()
        {
            // At the first model nothing happens; there is no wrap-around.
            var index = APNetworkModels.IndexOf(APNetworkModel);
            if (index > 0)
            {
                APNetworkModel = APNetworkModels.ElementAt(index - 1);
            }
        }

        [RelayCommand]
        private void SwitchNextInstance()
        {
            // If the selected model is not in the list, IndexOf gives -1 and the first model is
            // selected. At the last model nothing happens.
            var index = APNetworkModels.IndexOf(APNetworkModel);
            if (APNetworkModels.Count > (index + 1))
            {
                APNetworkModel = APNetworkModels.ElementAt(index + 1);
            }
        }

        public void UpdateSystemSetting()
        {
            // Copies the selected model's description, addresses, and master and tunnel flags into
            // its saved entry. Nothing reaches disk until WriteAppSettings runs, and APSystems
            // must not be null.
            var system_setting = AppSettings_I.APSystems.Where(i => i.InstanceNumber == APNetworkModel.InstanceNumber).FirstOrDefault();
            if (system_setting != null)
            {
                system_setting.Description = APNetworkModel.ReadableText;
                system_setting.APMasterAddress = APNetworkModel.APMasterAddress.ToString();
                system_setting.APDongleAddress = APNetworkModel.APDongleAddress.ToString();
                system_setting.UseAPMaster = APNetworkModel.UseAPMaster;
                system_setting.UseAPTunnel = APNetworkModel.CIAPTunnel;
            }
        }

        public ViewModels.APBackstageViewModel BackstageViewModel { get; set; }

        [RelayCommand]
        private void NewVersion(bool change)
        {
            // Clears the new-version flag in every case. Only when change is true is a file-share
            // folder opened in Explorer, and a failure to start it is ignored.
            NewVersionAvailable = false;
            if (change)
            {
                try
                {
                    System.Diagnostics.Process.Start("explorer.exe", @"\\fileserver.example\firmware\AP_Tool");
                }
                catch { }
            }
        }

        [RelayCommand]
        private void SLMPScan()
        {
            try
            {
                // The selected SLMP interface is looked up again by name in NICs. An interface
                // with no address or a 169.254.x.x address is refused.
                var selectedNICSLMP = NICs.Where(i => i.Name == SelectedNICSLMP.Name).FirstOrDefault();
                if (selectedNICSLMP == null || string.IsNullOrEmpty(selectedNICSLMP.IPv4) || selectedNICSLMP.IPv4.StartsWith("169.254."))
                {
                    CreateLogEntry(0, LogLevel.Error, $"Use a valid network interface.");
                    return;
                }
                if (slmp_client == null)
                    slmp_client = new SLMPClient();
                // init with selected interface
                slmp_client.Init(System.Net.IPAddress.Parse(SelectedNICSLMP.IPv4), SelectedNICSLMP.MACBytes);
                // The scan is followed by a fixed one-second sleep on the calling thread. Only
                // nodes the client knows after that second are read out, by index from 0 to the
                // node count.
                slmp_client.ScanNodes();
                List<SLMPServer> slmpServers = new List<SLMPServer>();
                System.Threading.Thread.Sleep(1000);
                for (ushort i = 0; i < slmp_client.GetNodeCount(); i++)
                {
                    SLMPServer srv = new SLMPServer();
                    slmp_client.GetNode(i, out srv);
                    slmpServers.Add(srv);
                }
                // The list is replaced as a whole and the client is closed. The client object is
                // kept for the next scan or for SLMPSetIP, both of which call Init again.
                SLMPServerCollection = new ObservableCollection<SLMPServer>(slmpServers);
                slmp_client.Close();
            }
            catch (Exception ex)
            {
                CreateLogEntry(0, LogLevel.Error, $"Exception occurred at SLMPScan: {ex.Message}");
            }
        }

        [RelayCommand]
        private void SLMPSetIP()
        {
            // Same interface checks as the DHCP start, logged against the selected system.
            if (SelectedNICSLMP == null || string.IsNullOrEmpty(SelectedNICSLMP.IPv4) || SelectedNICSLMP.IPv4 == "-.-.-.-")
            {
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"No valid network interface selected for SLMP.");
                return;
            }
            if (SelectedNICSLMP.IPv4.StartsWith("169.254."))
            {
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"The selected network interface is using an APIPA address ({SelectedNICSLMP.IPv4}). Please configure a valid IP address.");
                return;
            }
            if (slmp_client == null)
                slmp_client = new SLMPClient();
            try
            {
                // init with selected interface
                slmp_client.Init(System.Net.IPAddress.Parse(SelectedNICSLMP.IPv4), SelectedNICSLMP.MACBytes);
                // A return of 0 is success. On success the selected server's address and mask are
                // set to the applied values and reassigned, so its setter rebuilds
                // AdaptedSLMPSettings. The values are converted with BitConverter, the same byte
                // order the setter's IPAddress constructor reads back.
                var res = slmp_client.SetIPAddress(SelectedSLMPServer, AdaptedSLMPSettings.IPAddress, AdaptedSLMPSettings.SubnetMask);
                if (res != 0)
                {
                    CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"Failed to set IP address. Ret={res}");
                    return;
                }
                else
                {
                    CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Info, $"Successfully set IP address to {SelectedSLMPServer.ip_addr}");

                    SLMPServer tmp_server = SelectedSLMPServer;
                    tmp_server.ip_addr = BitConverter.ToUInt32(AdaptedSLMPSettings.IPAddress.GetAddressBytes().ToArray(), 0);
                    tmp_server.subnet_mask = BitConverter.ToUInt32(AdaptedSLMPSettings.SubnetMask.GetAddressBytes().ToArray(), 0);
                    SelectedSLMPServer = tmp_server;
                }
            }
            catch (Exception ex)
            {
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"Exception occurred at SLMPSetIP: {ex.Message}");
            }
            finally
            {
                // The client is closed whether the call succeeded, failed or threw.
                slmp_client.Close();
            }
        }

        [RelayCommand]
        private void SLMPUseIP()
        {
            try
            {
                // Makes the selected system use the chosen device as its master address. Any
                // exception, for example with no server chosen, is ignored.
                APNetworkModel.UseAPMaster = true;
                APNetworkModel.APMasterAddress = new System.Net.IPAddress(SelectedSLMPServer.ip_addr);
            }
            catch { }
        }

        [RelayCommand]
        private void PNScan()
        {
            if (SelectedNIC == null || string.IsNullOrEmpty(SelectedNIC.IPv4) || SelectedNIC.IPv4 == "-.-.-.-")
            {
                CreateLogEntry(65535, LogLevel.Error, $"No valid network interface selected for PROFINET scan.");
                return;
            }
            if (SelectedNIC.IPv4.StartsWith("169.254."))
            {
                CreateLogEntry(65535, LogLevel.Error, $"The selected network interface is using an APIPA address ({SelectedNIC.IPv4}). Please configure a valid IP address.");
                return;
            }
            string out_ret_string = "";
            List<PNDeviceItem> node_items = null;
            try
            {
                // A new handler is built on each scan for the selected NIC's MAC and kept in
                // pnHandler. The later set commands therefore go through the NIC used for the last
                // scan, even if the selection has changed since.
                pnHandler = new DCPHandling(SelectedNIC.MAC);
                if (pnHandler.ScanNetwork(out node_items, out out_ret_string) != 0)
                {
                    CreateLogEntry(65535, LogLevel.Error, $"Failed to scan networks. {out_ret_string}");
                    return;
                }
                // A null result leaves the previous device list on screen.
                if (node_items != null)
                    PNDeviceCollection = new ObservableCollection<PNDeviceItem>(node_items);
            }
            catch (Exception ex)
            {
                CreateLogEntry(65535, LogLevel.Error, $"Exception occurred at ScanDeviceFunction: {ex.Message}");
            }
        }

        [RelayCommand]
        private void PNSetIP()
        {
            if (pnHandler == null || s_PNDevice == null)
                return;
            try
            {
                // Addresses are passed as uint values built from their bytes with BitConverter. A
                // nonzero return is logged as a failure; success is not logged.
                if (pnHandler.SetIPAddress(s_PNDevice.MacAddress,
                                              BitConverter.ToUInt32(s_PNDevice.IPAddress.GetAddressBytes().ToArray(), 0),
                                              BitConverter.ToUInt32(s_PNDevice.SubNetMask.GetAddressBytes().ToArray(), 0),
                                              BitConverter.ToUInt32(s_PNDevice.Gateway.GetAddressBytes().ToArray(), 0)) != 0)
                {
                    CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"Failed to set ip configuration.");
                }
            }
            catch (Exception ex)
            {
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"Exception occured at SetIPFunction: {ex.Message}");
            }
        }

        [RelayCommand]
        private void PNUseIP()
        {
            try
            {
                APNetworkModel.UseAPMaster = true;
                // Copies the selected PROFINET device's address into the selected system as its
                // master address. Any exception, for example with no device chosen, is ignored.
                APNetworkModel.APMasterAddress = s_PNDevice.IPAddress;
            }
            catch { }
        }

        [RelayCommand]
        private void PNSetName()
        {
            if (pnHandler == null || s_PNDevice == null)
                return;
            try
            {
                // Sends the station name edited in the selected device item. A nonzero return is
                // logged as a failure.
                if (pnHandler.SetStationName(s_PNDevice.MacAddress, s_PNDevice.StationName) != 0)
                {
                    CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"Failed to set StationName.");
                }
            }
            catch (Exception ex)
            {
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"Exception occured at SetStationNameFunction: {ex.Message}");
            }
        }

        [RelayCommand]
        private void SetVariantEC()
        {
            // The EtherCAT interface goes through the same checks as the other tools before any
            // socket is opened.
            if (SelectedNICEC == null || string.IsNullOrEmpty(SelectedNICEC.IPv4) || SelectedNICEC.IPv4 == "-.-.-.-")
            {
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"No valid network interface selected.");
                return;
            }
            if (SelectedNICEC.IPv4.StartsWith("169.254."))
            {
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"The selected network interface is using an APIPA address ({SelectedNICEC.IPv4}). Please configure a valid IP address.");
                return;
            }

            int port = 34980; // 0x88A4

            System.Net.Sockets.UdpClient udpClient = null;
            try
            {
                // broadcast address of the selected interface
                uint ip = BitConverter.ToUInt32(IPAddress.Parse(SelectedNICEC.IPv4).GetAddressBytes(), 0);
                uint mask = BitConverter.ToUInt32(IPAddress.Parse(SelectedNICEC.Mask).GetAddressBytes(), 0);
                IPAddress broadcast = new IPAddress(BitConverter.GetBytes(ip | ~mask));

                udpClient = new System.Net.Sockets.UdpClient();
                udpClient.EnableBroadcast = true;
                // The socket is bound to the chosen interface's address on the same port it sends
                // to, and the listener below reads replies from this socket.
                udpClient.Client.Bind(new IPEndPoint(IPAddress.Parse(SelectedNICEC.IPv4), port));
                var data = new byte[]
                    {
                        0x10, 0x10, 0x08, 0x91, 0x00, 0x00, 0xF0, 0x0F, 0x04,
                        0x00, 0x00, 0x00, 0x50, 0x65, 0x72, 0x00, 0x00, 0x00
                    };
                var from = new IPEndPoint(IPAddress.Any, port);

                // wait for the returned frame and evaluate the working counter
                Task receiveTask = Task.Run(() =>
                {
                    while (udpClient != null)
                    {
                        try
                        {
                            if (udpClient != null && udpClient.Available > 0)
                            {
                                byte[] received = udpClient.Receive(ref from);
                                if (received != null && received.Length == data.Length)
                                {
                                    bool match = true;
                                    for (int p = 12; p < 16; p++)
                                    {
                                        if (received[p] != data[p])
                                        {
                                            match = false;
                                            break;
                                        }
                                    }
                                    if (!match)
                                        continue;

                                    // The working counter is read little-endian from bytes 16 and
                                    // 17, so 0x03, 0x00 gives 3. A counter of 0 keeps the loop
                                    // polling, and a positive one is logged and ends it.
                                    int workingCounter = received[16] + (received[17] << 8);
                                    if (workingCounter > 0)
                                    {
                                        CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Info, string.Format("Variant change succeeded. Received EtherCAT frame with working counter {0}. {0} device(s) probably changed fieldbus protocol from EtherCAT to {1}", workingCounter, SelectedFieldbusProtocol));
                                        break;
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // When no matching reply comes within the one-second wait, the finally
                            // block closes the socket, and the next poll on it can throw into this
                            // catch, which writes the warning. Once udpClient is null, the loop
                            // ends.
                            CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Warning, "Variant change failed. No EtherCAT package received, probably no device changed.");
                        }
                        Thread.Sleep(10);
                    }
                });

                // The selected protocol name sets data[15]. A name not listed leaves that byte as
                // it was built above.
                switch (SelectedFieldbusProtocol)
                {
                    case "PROFINET": // 0x0001
                        data[15] = 0x01; // PN
                        break;

                    case "EtherCAT": // 0x0002
                        data[15] = 0x02; // EC
                        break;

                    case "EtherNet/IP": // 0x0003
                        data[15] = 0x03; // EN
                        break;

                    case "Modbus/TCP": // 0x0004
                        data[15] = 0x04; // MT
                        break;

                    case "CC-Link IEFB": // 0x0005
                        data[15] = 0x05; // CC
                        break;

                    case "No Fieldbus": // 0x00FF
                        data[15] = 0xFF; // NO
                        break;
                }
                udpClient.Send(data, data.Length, broadcast.ToString(), port);
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Info, $"Sent EtherCAT variant change broadcast to {broadcast}:{port}");
                // Waits at most one second for the listener. The finally block then closes the
                // socket whether or not a reply came.
                receiveTask.Wait(1000);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"Socket error: {ex.Message}. Error code: {ex.ErrorCode}. Please check network interface '{SelectedNICEC.Name}' (IP: {SelectedNICEC.IPv4}) and verify that port {port} (0x{port:X}) is available.");
            }
            catch (FormatException ex)
            {
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, "Invalid IP address format: " + ex.Message);
            }
            catch (Exception ex)
            {
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, "Error setting EtherCAT variant: " + ex.Message);
            }
            finally
            {
                udpClient.Close();
                udpClient = null;
            }
        }

        private ObservableCollection<NIC> UpdateNetworkInterfaces()
        {
            // Only Ethernet-type interfaces are listed first. An interface with no IPv4 address
            // keeps "-.-.-.-" for both address and mask, the placeholder the command checks look
            // for.
            ObservableCollection<NIC> _nics = new ObservableCollection<NIC>();
            try
            {
                foreach (var netif in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (netif.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet)
                    {
                        byte[] MACAddress_dec = netif.GetPhysicalAddress().GetAddressBytes();
                        string ip = "-.-.-.-";
                        string mask = "-.-.-.-";

                        foreach (var ip_conf in netif.GetIPProperties().UnicastAddresses)
                        {
                            // If an interface has several IPv4 addresses, the last one listed is
                            // kept.
                            if (ip_conf.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                ip = ip_conf.Address.ToString();
                                mask = ip_conf.IPv4Mask.ToString();
                            }
                        }

                        _nics.Add(new NIC(netif.Id, netif.Name, ip, MACAddress_dec, mask));
                    }
                }
            }
            catch (Exception)
            {
                // After any error, one retry follows half a second later. It lists every interface
                // type and takes the first unicast address of any family, and a failure there is
                // logged and returns whatever was built.
                Thread.Sleep(500);
                try
                {
                    _nics = new ObservableCollection<NIC>();
                    foreach (var netif in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    {
                        byte[] MACAddress_dec = netif.GetPhysicalAddress().GetAddressBytes();

                        _nics.Add(new NIC(netif.Id, netif.Name,
                                netif.GetIPProperties().UnicastAddresses.FirstOrDefault().Address.ToString(), MACAddress_dec,
                                netif.GetIPProperties().UnicastAddresses.FirstOrDefault().IPv4Mask.ToString()));
                    }
                }
                catch (Exception e2)
                {
                    CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"Exception occured at network adapter identification: {e2.Message}");
                }
            }
            return _nics;
        }

        public ObservableCollection<NIC> NICs
        {
            get
            {
                // On first read the list is built, and the interface whose MAC equals the saved
                // ethInterfaceMac becomes the selection for all four tools. Later reads return the
                // same list until the setter replaces it.
                if (_nics == null)
                {
                    try
                    {
                        _nics = UpdateNetworkInterfaces();
                        foreach (var nic in _nics)
                        {
                            if (nic.MAC == AppSettings_I.ethInterfaceMac)
                            {
                                SelectedNIC = nic;
                                SelectedNICDHCP = nic;
                                SelectedNICEC = nic;
                                SelectedNICSLMP = nic;
                            }
                        }
                    }
                    catch (Exception) { }
                }
                return _nics;
            }
            set
            {
                _nics = value;
                // Each tool's selection is kept by matching interface name in the new list, or
                // takes the first interface when none was selected. A name no longer present sets
                // that selection to null.
                if (SelectedNIC == null)
                    SelectedNIC = _nics.FirstOrDefault();
                else
                    SelectedNIC = _nics.Where(e => e.Name == SelectedNIC.Name).FirstOrDefault();

                if (SelectedNICDHCP == null)
                    SelectedNICDHCP = _nics.FirstOrDefault();
                else
                    SelectedNICDHCP = _nics.Where(e => e.Name == SelectedNICDHCP.Name).FirstOrDefault();

                if (SelectedNICEC == null)
                    SelectedNICEC = _nics.FirstOrDefault();
                else
                    SelectedNICEC = _nics.Where(e => e.Name == SelectedNICEC.Name).FirstOrDefault();

                if (SelectedNICSLMP == null)
                    SelectedNICSLMP = _nics.FirstOrDefault();
                else
                    SelectedNICSLMP = _nics.Where(e => e.Name == SelectedNICSLMP.Name).FirstOrDefault();

                OnPropertyChanged("NICs");
            }
        }

        // region DHCP Server

        private NIC _selectedNIC, _selectedNICDHCP;

        public NIC SelectedNIC
        {
            get
            {
                return _selectedNIC;
            }
            set
            {
                _selectedNIC = value;
                OnPropertyChanged("SelectedNIC");
            }
        }

        public NIC SelectedNICDHCP
        {
            get
            {
                return _selectedNICDHCP;
            }
            set
            {
                try
                {
                    _selectedNICDHCP = value;
                    // The pool is set only for an interface with a usable, non-link-local IPv4
                    // address; failures are logged as warnings and the selection is still stored.
                    if (SelectedNICDHCP != null && !string.IsNullOrEmpty(SelectedNICDHCP.IPv4) && SelectedNICDHCP.IPv4 != "-.-.-.-" && !SelectedNICDHCP.IPv4.StartsWith("169.254."))
                    {
                        IPAddress[] ipAddresses = GetIpRange(IPAddress.Parse(_selectedNICDHCP.IPv4), IPAddress.Parse(_selectedNICDHCP.Mask));

                        if (ipAddresses != null && ipAddresses.Length == 2)
                        {
                            DHCPServer.PoolStart = new IPAddress(BitConverter.ToUInt32(ipAddresses[0].GetAddressBytes(), 0) + 0x1000000);
                            DHCPServer.PoolEnd = new IPAddress(BitConverter.ToUInt32(ipAddresses[1].GetAddressBytes(), 0) - 0x1000000);
                            OnPropertyChanged("DHCPServer");
                        }
                    }
                }
                catch (Exception ex)
                {
                    CreateLogEntry(65535, LogLevel.Warning, "Failed to configure DHCP pool range: " + ex.Message);
                }

                OnPropertyChanged("SelectedNICDHCP");
            }
        }

        private NIC selectedNICEC;
        private NIC selectedNICSLMP;

        public NIC SelectedNICEC
        {
            get
            {
                return selectedNICEC;
            }
            set
            {
                selectedNICEC = value;
                OnPropertyChanged("SelectedNICEC");
            }
        }

        public NIC SelectedNICSLMP
        {
            get
            {
                return selectedNICSLMP;
            }
            set
            {
                selectedNICSLMP = value;
                OnPropertyChanged("SelectedNICSLMP");
            }
        }

        // Zallevia Protocol WhereAreYou

        [RelayCommand]
        private void WaySetIP()
        {
            // Needs a chosen device and a wrapper from an earlier WayScan. Colons are stripped
            // from the MAC, so 00:11:22:33:44:55 is sent as 001122334455.
            if (s_WayDevice == null)
                return;
            try
            {
                if (whereAreYouWrapper == null)
                {
                    CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, "An initial WAY scan has to be executed!");
                    return;
                }
                whereAreYouWrapper.SetIP(s_WayDevice.MacAddress.Replace(@":", ""), s_WayDevice.IPAddress.ToString(), s_WayDevice.NetMask.ToString());
            }
            catch (Exception ex)
            {
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"Exception occured at WaySetIP: {ex.Message}");
            }
        }

        [RelayCommand]
        private void WayUseIP()
        {
            try
            {
                APNetworkModel.UseAPMaster = true;
                // Copies the chosen WAY device's address into the selected system as its master
                // address. Any exception is ignored.
                APNetworkModel.APMasterAddress = s_WayDevice.IPAddress;
            }
            catch { }
        }

        [RelayCommand]
        private void WaySetName()
        {
            if (s_WayDevice == null)
                return;
            try
            {
                if (whereAreYouWrapper == null)
                {
                    CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, "An initial WAY scan has to be executed!");
                    return;
                }
                // Sends the device's Project text as the station name.
                whereAreYouWrapper.SetStationName(s_WayDevice.MacAddress.Replace(":", ""), s_WayDevice.Project);
            }
            catch (Exception ex)
            {
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"Exception occured at WaySetProject: {ex.Message}");
            }
        }

        [RelayCommand]
        private void WayReset()
        {
            if (s_WayDevice == null)
                return;
            try
            {
                if (whereAreYouWrapper == null)
                {
                    CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, "An initial WAY scan has to be executed!");
                    return;
                }
                // A reset sends one of two fixed station names, chosen by WayResetZallevia.
                whereAreYouWrapper.SetStationName(s_WayDevice.MacAddress.Replace(":", ""), WayResetZallevia ? "zallevia-default" : "factory-default");
            }
            catch (Exception ex)
            {
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"Exception occured at WaySetProject: {ex.Message}");
            }
        }

        /// <summary>
        /// Set by WayScan. The set and reset commands refuse to run while it is null.
        /// </summary>
        private Zallevia.Scan.Protocol.WAY.Native.WhereAreYouWrapper whereAreYouWrapper = null;
        [RelayCommand]
        private void WayScan()
        {
            try
            {
                // Each scan clears the selection and the list and builds a new wrapper, whose
                // DeviceScanned event fills the list as devices answer.
                s_WayDevice = null;
                WayDeviceCollection = new ObservableCollection<Zallevia.Scan.Protocol.WAY.WAYDevice>();
                whereAreYouWrapper = new Zallevia.Scan.Protocol.WAY.Native.WhereAreYouWrapper();
                whereAreYouWrapper.DeviceScanned += this.WAYWrapperDeviceScanned;
                whereAreYouWrapper.Start(2000);
            }
            catch (Exception ex)
            {
                CreateLogEntry(APNetworkModel.InstanceNumber, LogLevel.Error, $"Exception occured at WayScanNetwork: {ex.Message}");
            }
        }

        protected void WAYWrapperDeviceScanned(object sender, Zallevia.Scan.Protocol.WAY.ScannedDeviceEventArgs e)
        {
            // Scan events arrive off the UI thread, so the list update is posted to the
            // dispatcher. The first device added becomes the selection when nothing is selected.
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    WayDeviceCollection.Add(
                        new Zallevia.Scan.Protocol.WAY.WAYDevice(e.Device.MACAddress,
                            e.Device.Project,
                            IPAddress.Parse(e.Device.IPAddress),
                            IPAddress.Parse(e.Device.IPMask),
                            e.Device.Project));
                    if (s_WayDevice == null && WayDeviceCollection != null)
                        s_WayDevice = WayDeviceCollection.First();
                }));
        }

        [RelayCommand]
        private void SaveSettings()
        {
            try
            {
                // The popup is closed first. The selected system's values and the NIC and
                // log-level choices are then copied into the global settings and written to disk.
                PopupSettingsOpen = false;
                AppSettings_I.APDongleAddress = APNetworkModel.APDongleAddress.ToString();
                AppSettings_I.ModuleCount = APNetworkModel.APModuleCount;
                AppSettings_I.APMasterAddress = APNetworkModel.APMasterAddress.ToString();
                AppSettings_I.UseAPMaster = APNetworkModel.UseAPMaster;
                AppSettings_I.BlueBoxName = APNetworkModel.BlueBoxName;
                AppSettings_I.ModuleOffset = APNetworkModel.APModuleOffset;
                AppSettings_I.UseAPTunnel = APNetworkModel.CIAPTunnel;
                // The interface MAC is saved so the NICs getter can reselect the same interface at
                // the next start.
                AppSettings_I.ethInterfaceMac = SelectedNIC.MAC;
                AppSettings_I.PDInterval = APNetworkModel.PdTime;
                AppSettings_I.LoggingLevel = (ushort)s_LogLevel;
                AppSettings_I.CRCLogInterval = APNetworkModel.CrcLogtime;
                AppSettings_I.ENGTParallel = APNetworkModel.ENGxParallel;
                AppSettings_I.CRCLogDuration = APNetworkModel.CrcLogDuration;
                AppSettings_I.DisableSysInfo = !APNetworkModel.xEnableSysInformation;
                AppSettings_I.ActivateIOLink = APNetworkModel.ActivateIOLink;
                WriteAppSettings();
            }
            catch (Exception ex)
            {
                // Logged straight to the logger with the last log instance, outside the queue and
                // its level filter.
                Logger.Error(actualLogInstance, Thread.CurrentThread.Name, "Failed to save app settings: " + ex.Message);
            }
        }

        public void WriteAppSettings()
        {
            try
            {
                var file = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    string.Format("{0}\\{1}", "AP_Tool", "config.xml"));

                // The folder is created first because StreamWriter needs it; CreateDirectory does
                // nothing if the folder exists. The file is then overwritten with the whole
                // settings object, including APSystems.
                Directory.CreateDirectory(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    string.Format("{0}", "AP_Tool")));

                System.Xml.Serialization.XmlSerializer xsSubmit = new System.Xml.Serialization.XmlSerializer(typeof(AppSettings));
                using (TextWriter writer = new StreamWriter(file))
                {
                    xsSubmit.Serialize(writer, AppSettings_I);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(actualLogInstance, Thread.CurrentThread.Name, "Failed to write application settings. Exception: " + ex.Message);
            }
        }

        [RelayCommand]
        public void Close()
        {
            // Closes only the selected system's ENGx client, and only while it reports a
            // connection.
            if (APNetworkModel.ENGPClient != null && APNetworkModel.ENGPClient.Connected())
                APNetworkModel.ENGPClient.Close();
        }

        [RelayCommand]
        private void OpenTmpFolder()
        {
            // Opens the AP_Tool temp folder in Explorer, but only when the folder exists.
            if (Directory.Exists(Path.GetTempPath() + "AP_Tool\\"))
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = "explorer.exe";
                p.StartInfo.Arguments = Path.GetTempPath() + "AP_Tool\\";
                p.Start();
            }
        }

        [RelayCommand]
        private void Settings()
        {
            // A second call closes the popup. Opening it reloads the interface list through the
            // NICs setter, so each tool keeps its interface by name.
            if (PopupSettingsOpen) { PopupSettingsOpen = false; return; }

            NICs = UpdateNetworkInterfaces();

            PopupSettingsOpen = true;
        }
    }
}

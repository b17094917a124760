/*
 * Exposes the view-model state that the WPF views bind to, plus helpers that write into the log
 * flow documents and keep the syslog filter lists consistent. Most properties store a backing
 * field and raise a change notification, but several setters start real work: ShowHistoryTrace
 * rebuilds a trace collection and swaps the view the UI binds to, UseEngt creates a new
 * ENGTClientv2 client, ActivateKeylog resets the temp keylog file, and TopologySvgPage loads an
 * SVG file and rewrites it through AdaptTopologySvgContent. The syslog handlers share the
 * skip_filter_syslog flag, so one "All" checkbox change cascades through the list without
 * rerunning the filter for every item.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Numerics;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using ConfiguratorCode_Handling;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zallevia.CustomControls;
using Zallevia.CustomWindow;
using Zallevia.DialogService;
using Zallevia.Theme.Infrastructure;
using InstanceIDLogManager;
using IODD_Parser;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SLMP_Client;
using SMITCP_Handling;
using ENGT_Handling;
using System.Xml;
using System.Net.Http;
using System.Dynamic;

using System.Windows;
using Json_Handling;
using System.IO.Compression;
using System.Windows.Markup;




namespace AP_Tool.ViewModels;
public partial class APNetworkViewModel : ObservableObject
{
    #region Notify Properties

    /// <summary>
    /// Health-analysis log document. The Equals check skips the notification when the same
    /// reference is assigned again. AddToHealthAnalysisFlowDocument creates it on demand, and
    /// OnHealthAnalysisWindowClosing sets it back to null.
    /// </summary>
    public FlowDocument APHealthFlowDoc
    {
        get { return _ap_health_flow_doc; }
        set
        {
            if (Equals(value, _ap_health_flow_doc))
                return;

            _ap_health_flow_doc = value;
            OnPropertyChanged("APHealthFlowDoc");
        }
    }
    #region l5x

    /// <summary>
    /// Notifies only when the new string differs by value, so assigning identical text does not
    /// refresh bindings.
    /// </summary>
    public string ConfiguratorCode
    {
        get
        {
            return _configurator_code;
        }
        set
        {
            if (Equals(value, _configurator_code))
                return;

            _configurator_code = value;
            OnPropertyChanged("ConfiguratorCode");
        }
    }

    /// <summary>
    /// Read-only and fixed to false, so bindings to it never see true and never receive a change
    /// notification.
    /// </summary>
    public bool MagicMode
    {
        get
        {
            return false;
        }

    }

    #endregion
    #region EditMemory

    /// <summary>
    /// Notifies on every assignment, even of the same instance, so assigning the current object
    /// again forces bound views to re-read it.
    /// </summary>
    public AP_ASIC_Information_Memory APInfoMemory
    {
        get
        {
            return _ap_info_memory;
        }
        set
        {
            _ap_info_memory = value;
            OnPropertyChanged("APInfoMemory");
        }
    }

    /// <summary>
    /// Like APInfoMemory, there is no equality guard, so each assignment notifies.
    /// </summary>
    public AP_ASIC_Information_Memory_WriteBits APInfoMemoryWriteBits
    {
        get
        {
            return _ap_info_memory_write_bits;
        }
        set
        {
            _ap_info_memory_write_bits = value;
            OnPropertyChanged("APInfoMemoryWriteBits");
        }
    }

    /// <summary>
    /// Notifies on every assignment, including unchanged text.
    /// </summary>
    public string ModuleListHeaderInfo
    {
        get
        {
            return _moduleListHeaderInfo;
        }
        set
        {
            _moduleListHeaderInfo = value;
            OnPropertyChanged("ModuleListHeaderInfo");
        }
    }
    #endregion
    #region DigSim

    #region FirmwareUpdate
    /// <summary>
    /// Has no setter and raises no notification here; bindings read whatever _x_disable_fw_check
    /// holds when they evaluate.
    /// </summary>
    public bool xDisableFwCheck
    {
        get
        {
            return _x_disable_fw_check;
        }
    }
    #endregion
    #endregion

    #region Settings
    /// <summary>
    /// The view the diagnosis trace list binds to. ShowHistoryTrace points it at the default view
    /// of either DiagnosisHistoryTrace or DiagnosisTrace. The setter notifies only when a different
    /// view object is assigned.
    /// </summary>
    public ICollectionView DiagnosisTraceWrapper
    {
        get
        {
            return _diagnosisTraceWrapper;
        }
        set
        {
            if (!object.Equals(value, _diagnosisTraceWrapper))
            {
                _diagnosisTraceWrapper = value;
                OnPropertyChanged("DiagnosisTraceWrapper");
            }
        }
    }


    /// <summary>
    /// Switches the diagnosis display between the history trace and the current trace. When online,
    /// it first refreshes the chosen collection from UpdateDiagTrace. Offline, it only rebinds
    /// whatever collection already exists.
    /// </summary>
    public bool ShowHistoryTrace
    {
        get
        {
            return _show_history_trace;
        }
        set
        {
            if (!object.Equals(value, _show_history_trace))
            {
                _show_history_trace = value;
                // Both out results are declared once so that either branch can call
                // UpdateDiagTrace. Each branch uses only one of them: p3 for history and p2 for
                // the current trace.
                List<APDiagnosticTraceEntry> p2;
                List<APDiagnosticTraceEntry> p3;
                if (_show_history_trace)
                {
                    if (!xOfflineMode)
                    {

                        // The final argument is true only on this branch, and the history
                        // collection is rebuilt from the p3 output.
                        UpdateDiagTrace(false, out p2, out p3, true);
                        DiagnosisHistoryTrace = new ObservableCollection<APDiagnosticTraceEntry>(p3);
                    }

                    // CollectionViewSource.GetDefaultView returns the shared default view of the
                    // collection. Sorting or filtering applied to it is therefore seen by every
                    // binding to that collection.
                    DiagnosisTraceWrapper = CollectionViewSource.GetDefaultView((object)DiagnosisHistoryTrace);
                }
                else
                {
                    if (!xOfflineMode)
                    {

                    // Same call with false as the last argument; the current trace is rebuilt from
                    // the p2 output.
                    UpdateDiagTrace(false, out p2, out p3, false);

                    DiagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>(p2);
                    }
                    // Runs even in offline mode, so the wrapper falls back to the existing
                    // DiagnosisTrace collection without refreshing it.
                    DiagnosisTraceWrapper = CollectionViewSource.GetDefaultView((object)DiagnosisTrace);
                }

            }
        }
    }
    #endregion
    #region Diagnosis

    /// <summary>
    /// Notifies only on an actual change of the reachability flag.
    /// </summary>
    public bool SystemReachable
    {
		get
		{
			return _system_reachable;
		}
		set
		{
			if (Equals(value, _system_reachable))
				return;

			_system_reachable = value;
			OnPropertyChanged("SystemReachable");
		}
	}
    #endregion
    #region "Header data"
    /// <summary>
    /// This value is passed to the ENGTClientv2 constructor when UseEngt creates a client. A change
    /// made after that client exists is not handed to it from here.
    /// </summary>
    public bool ENGT_Logging { get { return _engt_logging; } set 
        { 
            if (Equals(value, _engt_logging))
                return;

            _engt_logging = value;
            OnPropertyChanged("ENGT_Logging");
        } }
    /// <summary>
    /// UpdateCRCModule runs only when the flag changes to true, and it runs before the notification
    /// is raised. Repeating true returns early, so the module update is not rerun.
    /// </summary>
    public bool LogAvailable { get { return _log_available; } set { 
            if (Equals(value, _log_available))
                return;

            _log_available = value;
            if (_log_available)
              UpdateCRCModule();
            OnPropertyChanged("LogAvailable");
        } }
    /// <summary>
    /// The three popup flags that follow all return early when the value is unchanged, so repeated
    /// assignments do not notify.
    /// </summary>
    public bool APErrorSettingsOpen
    {
        get
        {
            return _ap_error_settings_open;
        }
        set
        {
            if (Equals(value, _ap_error_settings_open))
                return;

            _ap_error_settings_open = value;
            OnPropertyChanged("APErrorSettingsOpen");
        }
    }
    public bool APImportSettingsOpen
    {
        get
        {
            return _ap_import_settings_open;
        }
        set
        {
            if (Equals(value, _ap_import_settings_open))
                return;

            _ap_import_settings_open = value;
            OnPropertyChanged("APImportSettingsOpen");
        }
    }
    public bool APAnalysisSettingsOpen
    {
        get
        {
            return aPAnalysisSettingsOpen;
        }
        set
        {
            if (Equals(value, aPAnalysisSettingsOpen))
                return;

            aPAnalysisSettingsOpen = value;
            OnPropertyChanged("APAnalysisSettingsOpen");
        }
    }


    /// <summary>
    /// Selects the ENGT mode and may create a new client. Outside DevMode, any changed value, 0
    /// included, builds a fresh ENGTClientv2. In DevMode, only value 2 does. Assigning the current
    /// value returns before any client work.
    /// </summary>
    public byte UseEngt
    {
        get { return _useENGT; }
        set
        {
            if (Equals(value, _useENGT))
                return;
            _useENGT = value;
            if (!DevMode)
            {
                // When no address has been chosen yet, it falls back to the master address through
                // the UsedIPAddress property. The following line reads _usedipaddress directly.
                if (_usedipaddress == null)
                {
                    UsedIPAddress = APMasterAddress;
                }
                // Replaces any previous client in _engpclient. The logging flag is read at this
                // moment.
                _engpclient = new ENGTClientv2(_usedipaddress.ToString(), ENGT_Logging);

                // The trace handler is attached before EnableENGx is called, so trace events
                // raised during enabling reach ENGxOnTrace.
                _engpclient.OnTrace += ENGxOnTrace;
                _engpclient.EnableENGx("ENGX_ENABLE_KEY_PLACEHOLDER");
            }
            else
            {
                // In DevMode, values 0, 1 and any value other than 2 only store the mode and
                // create no client.
                switch (_useENGT)
                {
                    case 0:
                        break;
                    case 1:
                        break;
                    case 2:
                        if (_usedipaddress == null)
                        {
                            UsedIPAddress = APMasterAddress;
                        }
                        _engpclient = new ENGTClientv2(_usedipaddress.ToString(), ENGT_Logging);

                        _engpclient.OnTrace += ENGxOnTrace;
                        _engpclient.EnableENGx("ENGX_ENABLE_KEY_PLACEHOLDER");
                        break;
                    default:
                        break;
                }

            }
        }
    }
    #endregion
    #region l5x

    /// <summary>
    /// The getter always returns false even after true is stored, so a bound popup never opens from
    /// this property. XmlIgnore keeps it out of XmlSerializer output.
    /// </summary>
    [XmlIgnore]
    public bool xShowDisableCheckPopup
    {
        get
        {
            return false;
        }
        set
        {
            _x_show_disable_check_popup = value;
            OnPropertyChanged("xShowDisableCheckPopup");
        }
    }



    /// <summary>
    /// Notifies on every assignment, without an equality check.
    /// </summary>
    public bool xEnableSysInformation
    {
        get
        {
            return _xEnableSysInfo;
        }
        set
        {
            _xEnableSysInfo = value;
            OnPropertyChanged("xEnableSysInformation");
        }
    }
    #endregion
    #region "Analysis"
    /// <summary>
    /// Uses double.Equals, which treats NaN as equal to NaN, so assigning NaN twice raises only one
    /// notification.
    /// </summary>
    public double AnalysisLogInterval
    {
        get
        {
            return analysisLogInterval;
        }
        set
        {
            if (!analysisLogInterval.Equals(value))
            {
                analysisLogInterval = value;
                OnPropertyChanged("AnalysisLogInterval");
            }
        }
    }


    /// <summary>
    /// Notifies on every assignment, even when the duration is unchanged.
    /// </summary>
    public int AnalysisDuration
    {
        get { return _analysis_duration; }
        set
        {
            _analysis_duration = value;
            OnPropertyChanged("AnalysisDuration");
        }
    }

    /// <summary>
    /// Uses the same double.Equals guard as AnalysisLogInterval.
    /// </summary>
    public double CrcLogtime
    {
        get { return _crclogtime; }
        set
        {
            if (!_crclogtime.Equals(value))
            {
                _crclogtime = value;
                OnPropertyChanged("CrcLogtime");
            }            
        }
    }

    /// <summary>
    /// CrcLogDuration and PdTime notify on every assignment.
    /// </summary>
    public int CrcLogDuration
    {
        get { return _crclogduration; }
        set
        {
            _crclogduration = value;
            OnPropertyChanged("CrcLogDuration");
        }
    }
    public int PdTime
    {
        get { return _pdtime; }
        set
        {
            _pdtime = value;
            OnPropertyChanged("PdTime");
        }
    }
    /// <summary>
    /// Turning the keylog on first deletes any old keylog file in the AP_Tool temp folder, then
    /// tells the client to write to that path. Turning it off only stores the flag and notifies.
    /// </summary>
    public bool ActivateKeylog
    {
        get { return activateKeylog; }
        set
        {
            if (activateKeylog != value)
            {
                activateKeylog = value;
                if (activateKeylog)
                {
                    try
                    {
                        // Path.GetTempPath ends with a separator, so the path becomes, for
                        // example, %TEMP%\AP_Tool\keylog.txt.
                        if (File.Exists(Path.GetTempPath() + "AP_Tool\\keylog.txt"))
                        {
                            File.Delete(Path.GetTempPath() + "AP_Tool\\keylog.txt");
                        }
                    }
                    catch
                    {

                    }
                    // Any failure to delete the file is swallowed above, so EnableKeylog is still
                    // called with the same path.
                    ENGPClient.EnableKeylog(Path.GetTempPath() + "AP_Tool\\keylog.txt");
                }
                OnPropertyChanged("ActivateKeylog");
            }
        }
    }
    /// <summary>
    /// Notifies on every assignment.
    /// </summary>
    public bool ActivateIOLink
    {
        get { return _activate_io_link; }
        set
        {
            _activate_io_link = value;
            OnPropertyChanged("ActivateIOLink");
        }
    }
    #endregion
    #region "Update processes"
    /// <summary>
    /// The progress and state setters below have no equality guard, so every progress tick notifies
    /// the bound bars and labels.
    /// </summary>
    public float FWUpdateProgress {
        get { return _fwupdateprogress; }
        set
        {
            _fwupdateprogress = value;
            OnPropertyChanged("FWUpdateProgress");
        }
    }

    public float FWTransferProgress
    {
        get { return _fwtransferprogress; }
        set
        {
            _fwtransferprogress = value;
            OnPropertyChanged("FWTransferProgress");
        }
    }

    /// <summary>
    /// Text describing the current firmware transfer step; notifies on every assignment.
    /// </summary>
    public string FWTransferActualState
    {
        get { return _fwtransfer_actual_state; }
        set
        {
            _fwtransfer_actual_state = value;
            OnPropertyChanged("FWTransferActualState");
        }
    }

    public string FWTransferActualModule
    {
        get { return _fwtransfer_actual_module; }
        set
        {
            _fwtransfer_actual_module = value;
            OnPropertyChanged("FWTransferActualModule");
        }
    }

    public float SystemUpdateProgress {
        get { return _systemupdateprogress; }
        set
        {
            _systemupdateprogress = value;
            OnPropertyChanged("SystemUpdateProgress");
        }
    }

    #endregion
    #region Diagnosis

    /// <summary>
    /// Notifies on every assignment.
    /// </summary>
    public bool xShowDiagTrace
    {
        get { return _xshowdiagtrace; }
        set
        {
            _xshowdiagtrace = value;
            OnPropertyChanged("xShowDiagTrace");
        }
    }

    #endregion
    #region "L5X Import"
    /// <summary>
    /// Notifies on every assignment.
    /// </summary>
    public bool xSystemChanged
    {
		get
		{
			return _xsystemchanged;
		}
		set
		{
			_xsystemchanged = value;
            OnPropertyChanged("xSystemChanged");
        }
	}
    #endregion
    #region "Notifications"


    public string AssemblyVersion { get { return Assembly.GetExecutingAssembly().GetName().Version!.ToString(3); } }

    /// <summary>
    /// ToolStatus and ModelStatus notify on every assignment, so the same message assigned again
    /// still refreshes the status display.
    /// </summary>
    public string ToolStatus
    {
        get { return _tool_status; }
        set
        {
            _tool_status = value;
            OnPropertyChanged("ToolStatus");
        }
    }

    public string ModelStatus {
        get { return _model_status; }
        set 
        {             
            _model_status = value; 
            OnPropertyChanged("ModelStatus"); 
        } 
    }
    #endregion
    #region Popup Properties
    /// <summary>
    /// The XmlIgnore properties below are kept out of XmlSerializer output and notify on every
    /// assignment.
    /// </summary>
    [XmlIgnore]
    public bool PopupL5xOpen
    {
        get
        {
            return _popup_l5x_open;
        }
        set
        {
            _popup_l5x_open = value;
            OnPropertyChanged("PopupL5xOpen");
        }
    }

    [XmlIgnore]
    public bool XOmron
    {
        get
        {
            return xOmron;
        }
        set
        {
            xOmron = value;
            OnPropertyChanged("XOmron");
        }
    }

    [XmlIgnore]
    public L5XExportConfiguration L5XExportConfiguration
    {
        get
        {
            return _l5x_export_config;
        }
        set
        {
            _l5x_export_config = value;
            OnPropertyChanged("L5XExportConfiguration");
        }
    }

    [XmlIgnore]
    public OmronExportConfiguration OmronExportConfiguration
    {
        get
        {
            return _omron_export_config;
        }
        set
        {
            _omron_export_config = value;
            OnPropertyChanged("OmronExportConfiguration");
        }
    }

    [XmlIgnore]
    public OmronExportConnection OmronExportConnection
    {
        get
        {
            return _omron_export_connection;
        }
        set
        {
            _omron_export_connection = value;
            OnPropertyChanged("OmronExportConnection");
        }
    }

    [XmlIgnore]
    public DeltaVExportConfiguration DeltaVExportConfiguration
    {
        get
        {
            return deltaVExportConfiguration;
        }
        set
        {
            deltaVExportConfiguration = value;
            OnPropertyChanged("DeltaVExportConfiguration");
        }
    }
    #endregion
    #region DebugPage
    public bool DebugPageSelected
    {
        get { return _debugpageselected; }
        set
        {
            _debugpageselected = value;
            if (_debugpageselected)
            {
                // DebugPage raises its own notification here, before the DebugPageSelected
                // notification below.
                if (!xOfflineMode)
                    DebugPage = "http://" + _apmasteraddress.ToString() + "/debug.htm";
            }

            OnPropertyChanged("DebugPageSelected");
        }
    }

    /// <summary>
    /// Notifies on every assignment.
    /// </summary>
    public string DebugPage
    {
        get { return _debugpage; }
        set
         {
            _debugpage = value;
            OnPropertyChanged("DebugPage");
         }
    }
    #endregion

    #region TopologySvgPage
    /// <summary>
    /// Uri of the local topology SVG. The getter substitutes about:blank whenever the file is
    /// absent, so a bound browser shows an empty page instead of a missing file.
    /// </summary>
    public Uri TopologySvgPage
    {
        get {
            if (File.Exists(_topologysvgpage.LocalPath))
            {
                return _topologysvgpage;
            }
            else
            {
                return new Uri("about:blank");
            }
        }
        set {
            // Acts only when the Uri changes. It reads and adapts the file, then publishes the
            // resulting XML as TopologySvgPageContentString. A missing file or empty content
            // publishes "" instead. The content string notifies before TopologySvgPage does.
            if (!object.Equals(value, _topologysvgpage))
            {
                _topologysvgpage = value;
                if (File.Exists(_topologysvgpage.LocalPath))
                {
                    // AdaptTopologySvgContent parses with LoadXml, so malformed SVG throws out of
                    // this setter before _topologysvgpage is notified.
                    _topologysvgcontent = AdaptTopologySvgContent(File.ReadAllText(_topologysvgpage.LocalPath)); 
                    if (_topologysvgcontent != null && _topologysvgcontent.OuterXml != null) {
                        TopologySvgPageContentString = _topologysvgcontent.OuterXml;
                    }
                    else
                    {
                        TopologySvgPageContentString = "";
                    }
                }
                else
                {
                    _topologysvgcontent = null;
                    TopologySvgPageContentString = "";
                }
                OnPropertyChanged("TopologySvgPage");
            }
        }
    }

    /// <summary>
    /// Prepares SVG text for display. It sizes the device images, points their href at the AP_Tool
    /// temp folder, and appends a rounded blue rectangle at the position of the selected device. It
    /// returns null for null or empty input, otherwise the modified XmlDocument.
    /// </summary>
    private XmlDocument AdaptTopologySvgContent(string content)
    {
        if (content == null || content == "")
        {
            return null;
        }
        // Check if the content is missing the xml-Header
        if (!content.StartsWith("<?xml version="))
        {        
            // A declaration is prepended only when the text does not already start with one.
            content = "<?xml version=\"1.0\" standalone=\"yes\"?>\n" + content;
        }

        XmlDocument doc = new();
        doc.LoadXml(content);

        var nsmgr = new XmlNamespaceManager(doc.NameTable);
        // XPath cannot match elements in the default SVG namespace without a prefix, so "ns" is
        // bound to that namespace. "ns:svg" evaluated on the document node selects only the root
        // svg element.
        nsmgr.AddNamespace("ns", "http://www.w3.org/2000/svg");

        // Get the SVG element
        XmlNodeList svg_nodes = doc.SelectNodes("ns:svg", nsmgr);
        foreach (XmlNode svg_node in svg_nodes)
        {
            // Defaults used for image sizes and for the highlight rectangle when no CSS rule
            // overrides them. selected_x and selected_y stay "0" when no image matches the
            // selection.
            string width = "150px";
            string height = "450px";
            string selected_x = "0";
            string selected_y = "0";

            XmlNodeList image_nodes = svg_node.SelectNodes("ns:image", nsmgr);
            XmlNodeList style_nodes = svg_node.SelectNodes("ns:style", nsmgr);    
            // If a style attribut is set we should take care about the global svg size
            if (style_nodes != null && style_nodes.Count > 0)
            {
                // iterate through the css styles
                var style = AP_Tool.Helper.GenHelpers.ReadCSSStyle(style_nodes[0].InnerXml).Where(e => e.Key.Equals("image", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (style.Key != null)
                {
                    // Only the first style element is parsed, and only its rule keyed "image"
                    // (case-insensitive) is used. FirstOrDefault on key-value pairs yields a
                    // default pair with a null Key, which is why the code checks Key != null.
                    var style_height = style.Value.FirstOrDefault(e => e.Key.Equals("height", StringComparison.OrdinalIgnoreCase));
                    if (style_height.Key != null)
                    {
                        height = style_height.Value;
                    }
                    var style_width = style.Value.FirstOrDefault(e => e.Key.Equals("width", StringComparison.OrdinalIgnoreCase));
                    if (style_width.Key != null)
                    {
                        width = style_width.Value;
                    }
                }
                // iterate through the image nodes
                foreach (XmlNode node in image_nodes)
                {
                    // In the styled branch, every image also receives explicit width and height
                    // attributes taken from the CSS values or the defaults.
                    var attribute_id = node.Attributes["id"];
                    if (SelectedItem != null && attribute_id != null)
                    {
                        // Matches the image id against "dev_" plus the selected APIndex, ignoring
                        // case; for example, APIndex 3 matches "dev_3". A missing x or y attribute
                        // throws inside the try and is swallowed, leaving the earlier coordinates
                        // in place.
                        if (attribute_id.Value.Equals("dev_" + SelectedItem.APIndex, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                var x = node.Attributes["x"].Value;
                                var y = node.Attributes["y"].Value;
                                selected_x = x;
                                selected_y = y;
                            }
                            catch
                            {

                            }

                        }
                    }
                    XmlAttribute xmlAttribute = doc.CreateAttribute("width");
                    xmlAttribute.Value = width;
                    node.Attributes.SetNamedItem(xmlAttribute);
                    xmlAttribute = doc.CreateAttribute("height");
                    xmlAttribute.Value = height;
                    node.Attributes.SetNamedItem(xmlAttribute);
                    var attribute_href = node.Attributes["href"];
                    // Relative image names are resolved against the temp folder, so "dev.png"
                    // becomes %TEMP%\AP_Tool\dev.png. The StartsWith check prevents the prefix
                    // from being added twice to an href that was already adapted.
                    if (attribute_href != null && !attribute_href.Value.StartsWith(Path.GetTempPath() + "AP_Tool\\"))
                    {
                        attribute_href.Value = Path.GetTempPath() + "AP_Tool\\" + attribute_href.Value;
                        node.Attributes.SetNamedItem(attribute_href);
                    }
                }
            }
            else
            {
                // Without a style element, images keep their own size attributes. Only the
                // selection lookup and the href rewrite are applied, while the rectangle below
                // still uses the 150px by 450px defaults.
                foreach (XmlNode node in image_nodes)
                {
                    XmlAttribute attribute_id = node.Attributes["id"];
                    if (SelectedItem != null && attribute_id != null)
                    {
                        if (attribute_id.Value.Equals("dev_" + SelectedItem.APIndex, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                var x = node.Attributes["x"].Value;
                                var y = node.Attributes["y"].Value;
                                selected_x = x;
                                selected_y = y;
                            }
                            catch
                            {

                            }

                        }
                    }
                    XmlAttribute attribute_href = node.Attributes["href"];
                    if (attribute_href != null && !attribute_href.Value.StartsWith(Path.GetTempPath() + "AP_Tool\\"))
                    {
                        attribute_href.Value = Path.GetTempPath() + "AP_Tool\\" + attribute_href.Value;
                        node.Attributes.SetNamedItem(attribute_href);
                    }
                }
            }

            //add a new xmlelement for tagging the selected item
            XmlElement element = doc.CreateElement("rect", "http://www.w3.org/2000/svg");

            // The element is created in the SVG namespace so that it renders as SVG. It has
            // rounded corners of 20 and a blue stroke with no fill, and it is sized like the
            // images. Because it is appended after them, it is drawn on top of the selected
            // device.
            List < KeyValuePair<string, string >> attributes = new List<KeyValuePair<string, string>>();
            attributes.Add(new KeyValuePair<string, string>("id", "selected_module"));
            attributes.Add(new KeyValuePair<string, string>("x", selected_x));
            attributes.Add(new KeyValuePair<string, string>("y", selected_y));
            attributes.Add(new KeyValuePair<string, string>("rx", "20"));
            attributes.Add(new KeyValuePair<string, string>("ry", "20"));
            attributes.Add(new KeyValuePair<string, string>("width", width));
            attributes.Add(new KeyValuePair<string, string>("height", height));
            attributes.Add(new KeyValuePair<string, string>("style", "fill:none;stroke:blue;stroke-width:2"));
            foreach (var item in attributes)
            {
                XmlAttribute attribute = doc.CreateAttribute(item.Key);
                attribute.Value = item.Value;
                element.Attributes.SetNamedItem(attribute);
            }
            svg_node.AppendChild(element);
        }              
        return doc;
    }

    /// <summary>
    /// Serialized, adapted SVG that TopologySvgPage publishes; notifies on every assignment.
    /// </summary>
    public string TopologySvgPageContentString
    {
        get { 
            return _topologysvgcontentstring; 
        }
        set
        {
            _topologysvgcontentstring = value;
            OnPropertyChanged("TopologySvgPageContentString");
        }
    }
    #endregion

    /// <summary>
    /// The three properties below notify on every assignment, without an equality check.
    /// </summary>
    public int buttonWidth
    { 
        get { return _buttonWidth;}
        set 
        {
            _buttonWidth = value;
            OnPropertyChanged("buttonWidth");
        }
    }

    public ushort APIndexMaster
    {
        get { return _apindexmaster; }
        set
        {
            _apindexmaster = value;
            OnPropertyChanged("APIndexMaster");
        }
    }

    public string Output
    {
        get { return _output; }
        set
        {
            _output = value;
            OnPropertyChanged("Output");
        }
    }
    #endregion
    #region Methods
    /// <summary>
    /// A TextRange spanning the whole of myFlowDoc gives its plain text, with all formatting
    /// dropped.
    /// </summary>
    public string GetTextFlowDocument()
    {
        return new TextRange(myFlowDoc.ContentStart, myFlowDoc.ContentEnd).Text;        
    }
    /// <summary>
    /// Appends a timestamped paragraph to the health document, creating the document first through
    /// the property so the view is notified. A null brush falls back to black. Exceptions are
    /// written to the console and not rethrown.
    /// </summary>
    public void AddToHealthAnalysisFlowDocument(string text, DateTime time, Brush brush)
    {
        try
        {
            if (APHealthFlowDoc == null)
            {
                APHealthFlowDoc = new FlowDocument();
            }

            Paragraph paragraph = new();
            // The left margin of 20 combined with a TextIndent of -20 makes a hanging indent: the
            // first line starts flush left and wrapped lines are indented by 20. The other log
            // helpers use the same layout.
            paragraph.Margin = new Thickness(20, 0, 0, 0);
            paragraph.FontFamily = new FontFamily("Segoe UI");
            paragraph.FontSize = 12;
            paragraph.Foreground = brush == null ? Brushes.Black : brush;
            paragraph.Padding = new Thickness(0);
            paragraph.TextAlignment = TextAlignment.Left;
            paragraph.TextIndent = -20;
            paragraph.IsHyphenationEnabled = true;
            // The timestamp is day.month.two-digit-year followed by 24-hour time.
            // CreateParagraphWithLinks fills the paragraph passed by ref.
            CreateParagraphWithLinks(string.Format("{0:dd.MM.yy HH:mm:ss} - {1}", time, text), ref paragraph);
            APHealthFlowDoc.Blocks.Add(paragraph);
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }
    }    
    /// <summary>
    /// Replaces APLogFlowDoc with a new document holding one paragraph. This must run before
    /// AddToAnalysisFlowDocument, which does nothing while the document is null. Exceptions are
    /// swallowed.
    /// </summary>
    public void CreateAnalysisFlowDocument(string text)
    {
        try
        {
            APLogFlowDoc = new FlowDocument();            
            Paragraph paragraph = new();
            paragraph.Margin = new Thickness(20, 0, 0, 0);
            paragraph.FontFamily = new FontFamily("Segoe UI");
            paragraph.FontSize = 12;
            paragraph.Padding = new Thickness(0);
            paragraph.TextAlignment = TextAlignment.Left;
            paragraph.TextIndent = -20;
            paragraph.IsHyphenationEnabled = true;
            CreateParagraphWithLinks(text, ref paragraph);
            APLogFlowDoc.Blocks.Add(paragraph);
        }
        catch
        {

        }
    }

    /// <summary>
    /// Appends a paragraph to the existing analysis document, returning silently when none exists.
    /// Any exception is swallowed.
    /// </summary>
    public void AddToAnalysisFlowDocument(string text)
    {
        try
        {
            if (APLogFlowDoc == null)
            {
                return;
            }

            Paragraph paragraph = new();
            paragraph.Margin = new Thickness(20, 0, 0, 0);
            paragraph.FontFamily = new FontFamily("Segoe UI");
            paragraph.FontSize = 12;
            paragraph.Padding = new Thickness(0);
            paragraph.TextAlignment = TextAlignment.Left;
            paragraph.TextIndent = -20;
            paragraph.IsHyphenationEnabled = true;
            CreateParagraphWithLinks(text, ref paragraph);
            APLogFlowDoc.Blocks.Add(paragraph);
        }
        catch
        {
        
        }
    }

    /// <summary>
    /// Same pattern as AddToAnalysisFlowDocument, but it writes to l5xLogFlowDoc, which none of
    /// these methods create.
    /// </summary>
    public void AddToL5XFlowDocument(string text) 
    {     

        try
        {
            if (l5xLogFlowDoc == null)
            {
                return;
            }

            Paragraph paragraph = new();
            paragraph.Margin = new Thickness(20, 0, 0, 0);
            paragraph.FontFamily = new FontFamily("Segoe UI");
            paragraph.FontSize = 12;
            paragraph.Padding = new Thickness(0);
            paragraph.TextAlignment = TextAlignment.Left;
            paragraph.TextIndent = -20;
            paragraph.IsHyphenationEnabled = true;
            CreateParagraphWithLinks(text, ref paragraph);
            l5xLogFlowDoc.Blocks.Add(paragraph);
        }
        catch
        {

        }
    }

    /// <summary>
    /// Clearing the document here means the next AddToHealthAnalysisFlowDocument call starts a new
    /// document. The close is not cancelled.
    /// </summary>
    public void OnHealthAnalysisWindowClosing(object sender, CancelEventArgs e)
    {
        xHealthAnalysisWindowOpen = false;
        APHealthFlowDoc = null;
    }
    /// <summary>
    /// Appends to LogFlowDoc only if it already exists. Errors are swallowed.
    /// </summary>
    public void AddToFlowDocument(string text)
    {
        try
        {
            if (LogFlowDoc == null)
            {
                return;
            }

            Paragraph paragraph = new();
            paragraph.Margin = new Thickness(20, 0, 0, 0);
            paragraph.FontFamily = new FontFamily("Segoe UI");
            paragraph.FontSize = 12;
            paragraph.Padding = new Thickness(0);
            paragraph.TextAlignment = TextAlignment.Left;
            paragraph.TextIndent = -20;
            paragraph.IsHyphenationEnabled = true;
            CreateParagraphWithLinks(text, ref paragraph);
            LogFlowDoc.Blocks.Add(paragraph);
        }
        catch
        {

        }
    }

    /// <summary>
    /// Assigning a new collection only notifies. Item handlers are attached only when
    /// SyslogModules_CollectionChanged is subscribed to that collection.
    /// </summary>
    public ObservableCollection<SyslogModule> SyslogModules
    {
        get
        {
            return syslog_modules;
        }
        set
        {
            syslog_modules = value;
            OnPropertyChanged("SyslogModules");
        }
    }
    // Handle the CollectionChanged event
    private void SyslogModules_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Subscribe to the PropertyChanged event for each item
        if (e.NewItems != null)
        {
            // Added items get the selection handler, and removed items lose it; a Replace supplies
            // both lists. The foreach casts each element to SyslogModule, so other item types
            // throw InvalidCastException.
            foreach (SyslogModule item in e.NewItems)
            {
                item.PropertyChanged += SyslogModules_PropertyChanged;
            }
        }

        // Unsubscribe from the PropertyChanged event for each removed item
        if (e.OldItems != null)
        {
            foreach (SyslogModule item in e.OldItems)
            {
                item.PropertyChanged -= SyslogModules_PropertyChanged;
            }
        }

    }
    // Handle the PropertyChanged event of an item
    private void SyslogModules_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Reacts only to IsSelected changes. Changing "All" copies its state to every other entry.
        // Unchecking any other entry unchecks "All". FilterSysLog then runs once. While
        // skip_filter_syslog is set, the nested IsSelected events return at once, so the filter is
        // not rerun per item.
        try { 
        if (skip_filter_syslog)
        {
            return;
        }
        if (e.PropertyName == "IsSelected")
        {
            SyslogModule flag = sender as SyslogModule;
            if (flag != null)
            {
                // Example: unchecking "All" sets every other module to false; each of those events
                // returns early because the flag is set, and one FilterSysLog call follows.
                if (flag.Name == "All")
                {
                    skip_filter_syslog = true; // Set the flag to avoid infinite loop
                    // If the "All" option changes, apply its state to all other options
                    foreach (SyslogModule f in SyslogModules)
                    {
                        if (f != flag)
                        {
                            f.IsSelected = flag.IsSelected;
                        }
                    }
                }

                else
                {
                        // If another option is unchecked, uncheck the "All" option
                        if (!flag.IsSelected)
                        {
                            try
                            {
                                skip_filter_syslog = true; // Set the flag to avoid infinite loop
                                // If no entry is named "All", FirstOrDefault returns null, and the
                                // resulting exception is swallowed by the surrounding catch.
                                SyslogModules.FirstOrDefault(f => f.Name == "All").IsSelected = false;
                            }
                            catch { }
                        }                    
                }
            }
                FilterSysLog();
            }

        }
        catch
        {
            
        }
        // The flag is reset after both the normal path and the catch. A nested event that returned
        // early leaves the reset to this outermost call.
        skip_filter_syslog = false; // Reset the flag
    }

    // Handle the CollectionChanged event
    private void SyslogLevel_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Subscribe to the PropertyChanged event for each item

        if (e.NewItems != null)
        {
            // Mirrors SyslogModules_CollectionChanged for the level list. Its items are also
            // SyslogModule instances.
            foreach (SyslogModule item in e.NewItems)
            {
                item.PropertyChanged += SyslogLevel_PropertyChanged;
            }
        }

        // Unsubscribe from the PropertyChanged event for each removed item
        if (e.OldItems != null)
        {
            foreach (SyslogModule item in e.OldItems)
            {
                item.PropertyChanged -= SyslogLevel_PropertyChanged;
            }
        }

    }

    // Handle the PropertyChanged event of an item
    private void SyslogLevel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    { 
        // Same "All" propagation logic as SyslogModules_PropertyChanged, applied to SyslogLevel.
        // It shares skip_filter_syslog with the module handler, so a cascade in one list also
        // mutes selection events from the other until the flag is reset.
        try { 
            if (skip_filter_syslog)
            {
                return;
            }
            if (e.PropertyName == "IsSelected")
            {
                SyslogModule flag = sender as SyslogModule;
                if (flag != null)
                {
                    if (flag.Name == "All")
                    {
                        // Every entry except "All" takes the state of "All", and each nested
                        // change event returns early.
                        skip_filter_syslog = true; // Set the flag to avoid infinite loop
                        // If the "All" option changes, apply its state to all other options
                        foreach (SyslogModule f in SyslogLevel)
                        {
                            if (f != flag)
                            {
                                f.IsSelected = flag.IsSelected;
                            }
                        }
                    }
                    else
                    {
                            // If another option is unchecked, uncheck the "All" option
                            if (!flag.IsSelected)
                            {
                                try { 
                                skip_filter_syslog = true; // Set the flag to avoid infinite loop
                                    // A missing "All" entry throws a NullReferenceException, which
                                    // the inner catch swallows.
                                    SyslogLevel.FirstOrDefault(f => f.Name == "All").IsSelected = false;
                                }
                                catch { }                          
                            }
                    }
                }
                // Runs once per user change, after the cascade has finished.
                FilterSysLog();
            }

        }
        catch
        {

        }
        // Resets the shared flag so that later clicks in either list trigger filtering again.
        skip_filter_syslog = false; // Reset the flag
    }


    /// <summary>
    /// Assigning a new collection notifies but attaches no item handlers;
    /// SyslogLevel_CollectionChanged does that.
    /// </summary>
    public ObservableCollection<SyslogModule> SyslogLevel
    {
        get
        {
            return syslog_loglevel;
        }
        set
        {
            syslog_loglevel = value;
            OnPropertyChanged("SyslogLevel");
        }
    }

    #endregion
}

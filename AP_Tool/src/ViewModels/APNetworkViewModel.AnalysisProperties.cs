/*
 * Holds the bindable state of the network view model's analysis, logging and topology views, and
 * keeps related state in step when a value changes. Each property stores a backing field and
 * raises a change notification; most setters return early when the value is unchanged, but several
 * notify on every assignment. Setters that affect a chart redraw it straight away: the error-view
 * options call UpdateCRC, and the per-module log options call UpdateCRCModule. Selecting a module
 * sets ENGP_Address, refreshes the module plot on the UI dispatcher, picks a default IO-Link
 * device, and moves the selection marker in the topology SVG before publishing the SVG text. The
 * two diagnosis trace setters share one collection view, and ShowHistoryTrace decides which trace
 * backs it.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using CommunityToolkit.Mvvm.ComponentModel;
using InstanceIDLogManager;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using System;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        #region Properties
        /// <summary>
        /// Plain auto-property, so assigning it raises no change notification and bound controls
        /// are not told of later changes.
        /// </summary>
        public string PythonPath { get; set; }
        /// <summary>
        /// Property which is needed to show all params of all modules.
        /// </summary>
        public bool StartupParameterView
        {
            get { return _startup_parameter_view; }
            set
            {
                // An unchanged value returns at once, so the walk over every parameter only runs
                // on a real toggle.
                if (!_startup_parameter_view.Equals(value))
                {
                    _startup_parameter_view = value;
                    // The walk covers every module in APList, every parameter group of each
                    // module, and every parameter in each group.
                    foreach (APModule module in APList)
                    {
                        foreach (ParameterGroup paramGroup in module.Parameters)
                        {
                            foreach (ParameterApdd param in paramGroup.Parameters)
                            {
                                // A parameter is visible when it is a fieldbus parameter or the
                                // startup view is on. With the view on, a non-fieldbus parameter
                                // gets true | true... that is, false | true = true, so it is
                                // shown; with the view off it gets false | false = false and is
                                // hidden. Fieldbus parameters stay visible in both cases. The
                                // operator is the non-short-circuit bool OR, which gives the same
                                // result as || here.
                                param.IsVisible = param.IsFieldbusParameter | _startup_parameter_view;
                            }
                        }
                    }
                    // Raised only after every parameter's visibility has been updated, so
                    // listeners see a consistent state.
                    OnPropertyChanged("StartupParameterView");
                }

            }
        }

        /// <summary>
        /// A non-null module triggers address, plot, IO-Link and topology updates. Null is only
        /// stored and announced.
        /// </summary>
        public APModule SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (value != null)
                {
                    _selectedItem = value;

                    // The engineering address follows the selected module's APIndex.
                    ENGP_Address = value.APIndex;
                    // Skipped when no WPF Application object exists. Dispatcher.Invoke runs
                    // UpdateCRCModule synchronously on the UI thread, so a caller on another
                    // thread blocks until the module plot is rebuilt.
                    if (App.Current != null)
                    {
                        App.Current.Dispatcher.Invoke(delegate
                        {
                            UpdateCRCModule();
                        });
                    }
                    // IO-Link handling applies when the module code is an IO-Link module or the
                    // module reports IO-Link support.
                    if (APHelpers.IsIOLModule(_selectedItem.ModuleCode) || _selectedItem.IOLinkSupport)
                    {
                        if (_selectedItem.SelectedIOLDevice == null)
                        {
                            // An existing device choice is kept. FirstOrDefault yields null for an
                            // empty device list, so the selection then stays null.
                            _selectedItem.SelectedIOLDevice = _selectedItem.IOLDeviceList.FirstOrDefault();
                        }
                    }

                    try
                    {
                        if (_topologysvgcontent != null)
                        {
                            // XPath cannot match elements in a default namespace without a prefix,
                            // so "ns" is bound to the SVG namespace for the queries below.
                            XmlNamespaceManager nsmgr = new XmlNamespaceManager(_topologysvgcontent.NameTable);
                            nsmgr.AddNamespace("ns", "http://www.w3.org/2000/svg");

                            // Only svg elements at the document root are matched, and each one is
                            // searched for image elements that are its direct children.
                            XmlNodeList nodes = _topologysvgcontent.SelectNodes("ns:svg", nsmgr);
                            foreach (XmlNode node in nodes)
                            {
                                string x_position = "0px";
                                string y_position = "0px";
                                XmlNodeList devices = node.SelectNodes("ns:image", nsmgr);
                                foreach (XmlNode device in devices)
                                {
                                    // Device images are matched by id "dev_" plus the module's
                                    // APIndex, ignoring case. APIndex 3 matches both "dev_3" and
                                    // "DEV_3". The getter reads _selectedItem, which was already
                                    // assigned above, so it refers to the new module.
                                    if (SelectedItem != null && device.Attributes["id"] != null && device.Attributes["id"].Value.Equals("dev_" + SelectedItem.APIndex, StringComparison.OrdinalIgnoreCase))
                                    {
                                        try
                                        {
                                            // Reads the matched image's position. A missing x or y
                                            // attribute throws here and is swallowed by the catch
                                            // below, which leaves that svg node unchanged.
                                            x_position = device.Attributes["x"].Value;
                                            y_position = device.Attributes["y"].Value;
                                            XmlAttribute x_attribute = _topologysvgcontent.CreateAttribute("x");
                                            x_attribute.Value = x_position;
                                            device.Attributes.SetNamedItem(x_attribute);
                                            XmlAttribute y_attribute = _topologysvgcontent.CreateAttribute("y");
                                            y_attribute.Value = y_position;
                                            device.Attributes.SetNamedItem(y_attribute);
                                            // The x and y values are put on the first rect with id
                                            // selected_module, so the highlight frame moves onto
                                            // the selected device. If no such rect exists,
                                            // indexing the empty result throws and the catch
                                            // leaves the marker where it was.
                                            node.SelectNodes("ns:rect[@id='selected_module']", nsmgr)[0].Attributes.SetNamedItem(x_attribute);
                                            node.SelectNodes("ns:rect[@id='selected_module']", nsmgr)[0].Attributes.SetNamedItem(y_attribute);
                                            // Stops after the first matching image in this svg
                                            // node.
                                            break;
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                    // The edited document is republished as text for the topology view to render.
                    // When no SVG is loaded, the string becomes empty.
                    if (_topologysvgcontent != null && _topologysvgcontent.OuterXml != null)
                    {
                        TopologySvgPageContentString = _topologysvgcontent.OuterXml;
                    }
                    else
                    {
                        TopologySvgPageContentString = "";
                    }

                }
                else
                {
                    // A null selection leaves ENGP_Address, the module plot, the IO-Link device
                    // and the SVG marker as they were.
                    _selectedItem = value;
                }

                // Raised in both branches, after all side effects of a non-null selection are
                // done.
                OnPropertyChanged("SelectedItem");
            }
        }

        public ObservableCollection<APDiagnosticTraceEntry> DiagnosisTrace
        {
            get { return _diagnosisTrace; }
            set
            {
                // Replacing the live trace only rebinds DiagnosisTraceWrapper while the history
                // trace is not being shown. Otherwise the new collection is stored and the history
                // view stays on screen.
                if (Equals(value, _diagnosisTrace)) return;
                _diagnosisTrace = value;
                // GetDefaultView returns the collection view WPF uses for this collection, so the
                // wrapper and any other binding to the trace share sorting, filtering and current
                // item.
                if (!ShowHistoryTrace) DiagnosisTraceWrapper = CollectionViewSource.GetDefaultView(_diagnosisTrace);
                OnPropertyChanged(nameof(DiagnosisTrace));
            }
        }


        public ObservableCollection<APDiagnosticTraceEntry> DiagnosisHistoryTrace
        {
            get { return _diagnosis_history_trace; }

            set
            {
                if (Equals(value, _diagnosis_history_trace)) return;
                _diagnosis_history_trace = value;
                // Mirror of the live-trace setter: a new history collection only becomes the
                // displayed view while ShowHistoryTrace is true.
                if (ShowHistoryTrace) DiagnosisTraceWrapper = CollectionViewSource.GetDefaultView(_diagnosis_history_trace);
                OnPropertyChanged(nameof(DiagnosisHistoryTrace));
            }
        }

        public bool xSysInformationAvailable
        {
            get => _xSysInformationAvailable;
            set
            {
                // Unlike the guarded setters, this one notifies on every assignment, even when the
                // value is the same.
                _xSysInformationAvailable = value;
                OnPropertyChanged("xSysInformationAvailable");
            }
        }

        public bool xEnableForceModeWarning
        {
            get { return _xEnableForceModeWarning; }
            set
            {
                _xEnableForceModeWarning = value;
                OnPropertyChanged("xEnableForceModeWarning");
            }
        }

        public bool DebugSystemAnalysis
        {
            get { return _debug_system_analysis; }

            set
            {
                // The static Equals boxes both values and compares them by value, so assigning the
                // same flag returns without notifying.
                if (Equals(value, _debug_system_analysis)) return;
                _debug_system_analysis = value;
                OnPropertyChanged("DebugSystemAnalysis");
            }
        }

        public bool xForceModeConfirmed
        {
            get { return _xForceModeConfirmed; }
            set
            {
                // Notifies on every assignment, including repeats of the current value.
                _xForceModeConfirmed = value;
                OnPropertyChanged("xForceModeConfirmed");
            }
        }

        public bool CompareSystemAvailable
        {
            get { return _xCompareSystemAvailable; }
            set
            {
                _xCompareSystemAvailable = value;
                OnPropertyChanged("CompareSystemAvailable");
            }
        }

        public bool ENGxParallel
        {
            get { return _engx_parallel; }
            set
            {
                _engx_parallel = value;
                OnPropertyChanged("ENGxParallel");
            }
        }

        public string PDLogging
        {
            get { return _pd_logging; }

            set
            {
                if (Equals(value, _pd_logging)) return;
                _pd_logging = value;
                OnPropertyChanged(nameof(PDLogging));
            }
        }

        /// <summary>
        /// As a ushort, the limit ranges from 0 to 65535, so negative values cannot be stored.
        /// </summary>
        public ushort LimitErrorSystemAnalysis
        {
            get { return _limit_error_system_analysis; }

            set
            {
                if (Equals(value, _limit_error_system_analysis)) return;
                _limit_error_system_analysis = value;
                OnPropertyChanged(nameof(LimitErrorSystemAnalysis));
            }
        }

        public bool xOfflineMode
        {
            get { return _x_offline_mode; }

            set
            {
                if (Equals(value, _x_offline_mode)) return;
                _x_offline_mode = value;
                OnPropertyChanged(nameof(xOfflineMode));
            }
        }

        public bool xCmdLine
        {
            get { return _x_cmd_line; }

            set
            {
                if (Equals(value, _x_cmd_line)) return;
                _x_cmd_line = value;
                OnPropertyChanged(nameof(xCmdLine));
            }
        }

        /// <summary>
        /// Changes to the command-line log level are announced only when the LogLevel value
        /// actually differs.
        /// </summary>
        public LogLevel LogLevelCmdLine
        {
            get { return logLevelCmdLine; }

            set
            {
                if (Equals(value, logLevelCmdLine)) return;
                logLevelCmdLine = value;
                OnPropertyChanged(nameof(LogLevelCmdLine));
            }
        }

        public string strSysInformationText
        {
            get { return _strSysInformationText; }
            set
            {
                _strSysInformationText = value;
                OnPropertyChanged("strSysInformationText");
            }
        }

        public bool ShowNeighborhood
        {
            get { return _show_neighborhood; }
            set
            {
                _show_neighborhood = value;
                OnPropertyChanged("ShowNeighborhood");
            }
        }

        /// <summary>
        /// Stores any path string, null included, without checking it, and notifies on every
        /// assignment.
        /// </summary>
        public string ActualZipFilePath
        {
            get { return actual_zip_file_path; }

            set
            {
                actual_zip_file_path = value;
                OnPropertyChanged(nameof(ActualZipFilePath));
            }
        }

        public PDRepresentation PDRepresentation
        {
            get => _pd_representation;
            set
            {
                _pd_representation = value;
                OnPropertyChanged("PDRepresentation");
            }
        }

        public BlueBoxVariant BlueBoxVariant
        {
            get => blueBoxVariant;
            set
            {
                blueBoxVariant = value;
                OnPropertyChanged(nameof(BlueBoxVariant));
            }
        }

        public ObservableCollection<APErrorView> APErrorViewCollection
        {
            get { return _ap_error_view_collection; }
            // The setter discards whatever is assigned, so the collection instance only changes
            // through its backing field, while its items can still change.
            set { }
        }

        public APErrorView SelectedAPErrorView
        {
            get { return _selected_ap_error_view; }
            set
            {
                // After the new view is stored, CRCView is notified as well because it is computed
                // from this value, and UpdateCRC redraws the error chart for the new view.
                if (value != _selected_ap_error_view)
                {
                    _selected_ap_error_view = value;
                    OnPropertyChanged("SelectedAPErrorView");
                    OnPropertyChanged("CRCView");
                    UpdateCRC();
                }
            }
        }
        /// <summary>
        /// CRC View is True if SelectedAPErrorView is PU Based Error View
        /// </summary>
        public bool CRCView
        {
            // Computed on every read, with no backing field. It is true only when the selected
            // view equals PU_Based_Error_View, and it relies on the SelectedAPErrorView setter to
            // announce its changes.
            get => SelectedAPErrorView.Equals(APErrorView.PU_Based_Error_View) ? true : false;
        }

        public bool ShowCRCError
        {
            get { return _show_crc_error; }

            set
            {
                if (Equals(value, _show_crc_error)) return;
                _show_crc_error = value;
                OnPropertyChanged(nameof(ShowCRCError));
                // Toggling the CRC filter redraws the error chart at once. The decode and protocol
                // filters below do the same.
                UpdateCRC();
            }
        }

        public bool ShowDecodeError
        {
            get { return _show_decode_error; }

            set
            {
                if (Equals(value, _show_decode_error)) return;
                _show_decode_error = value;
                OnPropertyChanged(nameof(ShowDecodeError));
                // Redraws the error chart so decode errors appear or disappear at once.
                UpdateCRC();
            }
        }

        public bool ShowProtocolError
        {
            get { return _show_protocol_error; }

            set
            {
                if (Equals(value, _show_protocol_error)) return;
                _show_protocol_error = value;
                OnPropertyChanged(nameof(ShowProtocolError));
                // Redraws the error chart so protocol errors appear or disappear at once.
                UpdateCRC();
            }
        }

        public ObservableCollection<APAxisView> APAnalysisModuleAxisViewCollection
        {
            get { return aPAnalysisModuleAxisViewCollection; }
            // Assignments are ignored; the collection instance only changes through its backing
            // field.
            set { }
        }

        public APAxisView SelectedAPAnalysisModuleAxisView
        {
            get { return selectedAPAnalysisModuleAxisView; }
            set
            {
                // Selection changes here are only announced and start no redraw, unlike
                // SelectedAPAxisView.
                if (value != selectedAPAnalysisModuleAxisView)
                {
                    selectedAPAnalysisModuleAxisView = value;
                    OnPropertyChanged("SelectedAPAnalysisModuleAxisView");
                }
            }
        }

        public int AnalysisPlotHeight
        {
            get
            {
                return analysisPlotHeight;
            }
            set
            {
                if (value != analysisPlotHeight)
                {
                    analysisPlotHeight = value;
                }
                // The notification sits outside the if, so even assigning the current height
                // raises it.
                OnPropertyChanged(nameof(AnalysisPlotHeight));
            }
        }
        public bool AnalysisShowLegend
        {
            get { return analysisShowLegend; }
            set
            {
                // Only a real change is stored and announced, and no chart is redrawn here.
                if (value != analysisShowLegend)
                {
                    analysisShowLegend = value;
                    OnPropertyChanged("AnalysisShowLegend");
                }
            }
        }
        public bool AnalysisInPort
        {
            get => analysisInPort;
            set
            {
                // This flag and the other analysis flags up to AnalysisDiagStatus follow the same
                // pattern: they notify only on a real change.
                if (Equals(value, analysisInPort)) return;
                analysisInPort = value;
                OnPropertyChanged(nameof(AnalysisInPort));
            }
        }
        public bool AnalysisOutPort
        {
            get => analysisOutPort;
            set
            {
                if (Equals(value, analysisOutPort)) return;
                analysisOutPort = value;
                OnPropertyChanged(nameof(AnalysisOutPort));
            }
        }
        public bool AnalysisTPort
        {
            get => analysisTPort;
            set
            {
                if (Equals(value, analysisTPort)) return;
                analysisTPort = value;
                OnPropertyChanged(nameof(AnalysisTPort));
            }
        }
        public bool AnalysisMaxEVM
        {
            get => analysisMaxEVM;
            set
            {
                if (Equals(value, analysisMaxEVM)) return;
                analysisMaxEVM = value;
                OnPropertyChanged(nameof(AnalysisMaxEVM));
            }
        }
        public bool AnalysisDCGain
        {
            get => analysisDCGain;
            set
            {
                if (Equals(value, analysisDCGain)) return;
                analysisDCGain = value;
                OnPropertyChanged(nameof(AnalysisDCGain));
            }
        }
        public bool AnalysisACGain
        {
            get => analysisACGain;
            set
            {
                if (Equals(value, analysisACGain)) return;
                analysisACGain = value;
                OnPropertyChanged(nameof(AnalysisACGain));
            }
        }
        public bool AnalysisAGC
        {
            get => analysisAGC;
            set
            {
                if (Equals(value, analysisAGC)) return;
                analysisAGC = value;
                OnPropertyChanged(nameof(AnalysisAGC));
            }
        }
        public bool AnalysisAGCMin
        {
            get => analysisAGCMin;
            set
            {
                if (Equals(value, analysisAGCMin)) return;
                analysisAGCMin = value;
                OnPropertyChanged(nameof(AnalysisAGCMin));
            }
        }
        public bool AnalysisAGCMax
        {
            get => analysisAGCMax;
            set
            {
                if (Equals(value, analysisAGCMax)) return;
                analysisAGCMax = value;
                OnPropertyChanged(nameof(AnalysisAGCMax));
                // Among the analysis flags, this is the only one that also rebuilds the module
                // plot after notifying.
                UpdateCRCModule();
            }
        }
        public bool AnalysisCRCError
        {
            get => analysisCRCError;
            set
            {
                if (Equals(value, analysisCRCError)) return;
                analysisCRCError = value;
                OnPropertyChanged(nameof(AnalysisCRCError));
            }
        }
        public bool AnalysisDecodeError
        {
            get => analysisDecodeError;
            set
            {
                if (Equals(value, analysisDecodeError)) return;
                analysisDecodeError = value;
                OnPropertyChanged(nameof(AnalysisDecodeError));
            }
        }
        public bool AnalysisProtocolError
        {
            get => analysisProtocolError;
            set
            {
                if (Equals(value, analysisProtocolError)) return;
                analysisProtocolError = value;
                OnPropertyChanged(nameof(AnalysisProtocolError));
            }
        }
        public bool AnalysisInvSlotCounter
        {
            get => analysisInvSlotCounter;
            set
            {
                if (Equals(value, analysisInvSlotCounter)) return;
                analysisInvSlotCounter = value;
                OnPropertyChanged(nameof(AnalysisInvSlotCounter));
            }
        }
        public bool AnalysisVoltage
        {
            get => analysisVoltage;
            set
            {
                if (Equals(value, analysisVoltage)) return;
                analysisVoltage = value;
                OnPropertyChanged(nameof(AnalysisVoltage));
            }
        }
        public bool AnalysisPhyReset
        {
            get => analysisPhyReset;
            set
            {
                if (Equals(value, analysisPhyReset)) return;
                analysisPhyReset = value;
                OnPropertyChanged(nameof(AnalysisPhyReset));
            }
        }
        public bool AnalysisPortModeLinkState
        {
            get => analysisPortModeLinkState;
            set
            {
                if (Equals(value, analysisPortModeLinkState)) return;
                analysisPortModeLinkState = value;
                OnPropertyChanged(nameof(AnalysisPortModeLinkState));
            }
        }
        public bool AnalysisTemperature
        {
            get => analysisTemperature;
            set
            {
                if (Equals(value, analysisTemperature)) return;
                analysisTemperature = value;
                OnPropertyChanged(nameof(AnalysisTemperature));
            }
        }

        public bool AnalysisDiagStatus
        {
            get => analysisDiagStatus;
            set
            {
                if (Equals(value, analysisDiagStatus)) return;
                // Like most analysis flags, it only stores and announces the value without
                // redrawing anything.
                analysisDiagStatus = value;
                OnPropertyChanged(nameof(AnalysisDiagStatus));
            }
        }

        public ObservableCollection<APAxisView> APAxisViewCollection
        {
            get { return _ap_axis_view_collection; }
            // Assignments are ignored, keeping the instance held in the backing field.
            set { }
        }

        public APAxisView SelectedAPAxisView
        {
            get { return _selected_ap_axis_view; }
            set
            {
                if (value != _selected_ap_axis_view)
                {
                    _selected_ap_axis_view = value;
                    OnPropertyChanged("SelectedAPAxisView");
                    // A new axis view redraws the error chart so it uses the chosen axis.
                    UpdateCRC();
                }
            }
        }

        public ObservableCollection<APAxisView> APModuleAxisViewCollection
        {
            get { return _ap_module_axis_view_collection; }
            set { }
        }

        public APAxisView SelectedAPModuleAxisView
        {
            get { return _selected_ap_module_axis_view; }
            set
            {
                if (value != _selected_ap_module_axis_view)
                {
                    _selected_ap_module_axis_view = value;
                    // The module plot is rebuilt before the notification, so listeners reacting to
                    // the change already see the updated plot.
                    UpdateCRCModule();
                    OnPropertyChanged("SelectedAPModuleAxisView");
                }
            }
        }

        public uint LogTimeOffset
        {
            get => _log_time_offset;
            set
            {
                // The offset is only stored and announced. The plot is not rebuilt until another
                // log option triggers UpdateCRCModule.
                if (Equals(value, _log_time_offset)) return;
                _log_time_offset = value;
                OnPropertyChanged(nameof(LogTimeOffset));
            }
        }
        public bool LogTimeRef
        {
            get => _log_time_ref;
            set
            {
                if (Equals(value, _log_time_ref)) return;
                _log_time_ref = value;
                // The plot is rebuilt before the change is announced, the same order as
                // SelectedAPModuleAxisView.
                UpdateCRCModule();
                OnPropertyChanged(nameof(LogTimeRef));
            }
        }
        public uint LogTimeDuration
        {
            get => _log_time_duration;
            set
            {
                // The duration is a uint, so it cannot be negative. Changing it does not redraw by
                // itself.
                if (Equals(value, _log_time_duration)) return;
                _log_time_duration = value;
                OnPropertyChanged(nameof(LogTimeDuration));
            }
        }
        public uint LogTimeMinOffset
        {
            get => _log_time_min_offset;
            set
            {
                // No check ties this minimum to LogTimeMaxOffset, so the minimum can be assigned
                // above the maximum.
                if (Equals(value, _log_time_min_offset)) return;
                _log_time_min_offset = value;
                OnPropertyChanged(nameof(LogTimeMinOffset));
            }
        }
        public uint LogTimeMaxOffset
        {
            get => _log_time_max_offset;
            set
            {
                if (Equals(value, _log_time_max_offset)) return;
                _log_time_max_offset = value;
                OnPropertyChanged(nameof(LogTimeMaxOffset));
            }
        }
        public uint LogTimeMaxDuration
        {
            get => _log_time_max_duration;
            set
            {
                // Stored and announced only, with no link to LogTimeDuration.
                if (Equals(value, _log_time_max_duration)) return;
                _log_time_max_duration = value;
                OnPropertyChanged(nameof(LogTimeMaxDuration));
            }
        }
        public bool LogTimeAdaption
        {
            get => _log_time_adaption;
            set
            {
                if (Equals(value, _log_time_adaption)) return;
                _log_time_adaption = value;
                OnPropertyChanged(nameof(LogTimeAdaption));

                // The plot is rebuilt after notifying, so switching time adaption takes effect in
                // the module chart at once.
                UpdateCRCModule();
            }
        }

        public bool LogTimeMaster
        {
            get => _log_time_master;
            set
            {
                // Only stored and announced; it does not redraw the module plot.
                if (Equals(value, _log_time_master)) return;
                _log_time_master = value;
                OnPropertyChanged(nameof(LogTimeMaster));
            }
        }


        public bool LogMaxEVM
        {
            get => _log_max_evm;
            set
            {
                // This flag and every Log flag through LogInvSlotCounter first notify and then
                // rebuild the module plot, so each toggle adds or removes a series at once.
                if (Equals(value, _log_max_evm)) return;
                _log_max_evm = value;
                OnPropertyChanged(nameof(LogMaxEVM));
                UpdateCRCModule();
            }
        }
        public bool LogDCGain
        {
            get => _log_dc_gain;
            set
            {
                if (Equals(value, _log_dc_gain)) return;
                _log_dc_gain = value;
                OnPropertyChanged(nameof(LogDCGain));
                UpdateCRCModule();
            }
        }
        public bool LogACGain
        {
            get => _log_ac_gain;
            set
            {
                if (Equals(value, _log_ac_gain)) return;
                _log_ac_gain = value;
                OnPropertyChanged(nameof(LogACGain));
                UpdateCRCModule();
            }
        }
        public bool LogAGC
        {
            get => _log_agc;
            set
            {
                if (Equals(value, _log_agc)) return;
                _log_agc = value;
                OnPropertyChanged(nameof(LogAGC));
                UpdateCRCModule();
            }
        }
        public bool LogAGCMin
        {
            get => _log_agc_min;
            set
            {
                if (Equals(value, _log_agc_min)) return;
                _log_agc_min = value;
                OnPropertyChanged(nameof(LogAGCMin));
                UpdateCRCModule();
            }
        }
        public bool LogAGCMax
        {
            get => _log_agc_max;
            set
            {
                if (Equals(value, _log_agc_max)) return;
                _log_agc_max = value;
                OnPropertyChanged(nameof(LogAGCMax));
                UpdateCRCModule();
            }
        }
        public bool LogCRCError
        {
            get => _log_crc_error;
            set
            {
                if (Equals(value, _log_crc_error)) return;
                _log_crc_error = value;
                OnPropertyChanged(nameof(LogCRCError));
                // Rebuilds the module plot so CRC errors appear or disappear right after the
                // notification.
                UpdateCRCModule();
            }
        }
        public bool LogDecodeError
        {
            get => _log_decode_error;
            set
            {
                if (Equals(value, _log_decode_error)) return;
                _log_decode_error = value;
                OnPropertyChanged(nameof(LogDecodeError));
                UpdateCRCModule();
            }
        }
        public bool LogProtocolError
        {
            get => _log_protocol_error;
            set
            {
                if (Equals(value, _log_protocol_error)) return;
                _log_protocol_error = value;
                OnPropertyChanged(nameof(LogProtocolError));
                UpdateCRCModule();
            }
        }
        public bool LogPUAlignment
        {
            get => _log_pu_alignment;
            set
            {
                if (Equals(value, _log_pu_alignment)) return;
                _log_pu_alignment = value;
                OnPropertyChanged(nameof(LogPUAlignment));
                // Rebuilds the module plot so the PU alignment series follows this flag.
                UpdateCRCModule();
            }
        }
        public bool LogInvSlotCounter
        {
            get => _log_inv_slot_counter;
            set
            {
                if (Equals(value, _log_inv_slot_counter)) return;
                _log_inv_slot_counter = value;
                OnPropertyChanged(nameof(LogInvSlotCounter));
                // Rebuilds the module plot so the invalid slot counter series follows this flag.
                UpdateCRCModule();
            }
        }

        public int APErrorsPlotHeight
        {
            get
            {
                return _ap_errors_plot_height;
            }
            set
            {
                // Unlike LogPlotHeight and AnalysisPlotHeight, this height is only announced when
                // it really changes.
                if (value != _ap_errors_plot_height)
                {
                    _ap_errors_plot_height = value;
                    OnPropertyChanged("APErrorsPlotHeight");
                }
            }
        }

        public bool APErrorsShowLegend
        {
            get
            {
                return aPErrorsShowLegend;
            }
            set
            {
                if (value != aPErrorsShowLegend)
                {
                    aPErrorsShowLegend = value;
                    OnPropertyChanged("APErrorsShowLegend");
                    // The legend setting is part of the error chart, so the chart is redrawn to
                    // show or hide it.
                    UpdateCRC();
                }
            }
        }

        public bool LogImportShowLegend
        {
            get
            {
                return logImportShowLegend;
            }
            set
            {
                if (value != logImportShowLegend)
                {
                    logImportShowLegend = value;
                    OnPropertyChanged("LogImportShowLegend");
                    // The log import legend belongs to the module plot, so that plot is rebuilt
                    // instead of the error chart.
                    UpdateCRCModule();
                }
            }
        }

        public int LogPlotHeight
        {
            get
            {
                return _log_plot_height;
            }
            set
            {
                if (value != _log_plot_height)
                {
                    _log_plot_height = value;
                }
                // Notifies even when the height is unchanged, because the notification sits
                // outside the if.
                OnPropertyChanged(nameof(LogPlotHeight));
            }
        }

        public bool LogInPort
        {
            get { return _log_in_port; }
            set
            {
                if (Equals(value, _log_in_port)) return;
                _log_in_port = value;
                OnPropertyChanged(nameof(LogInPort));

                // Each port filter rebuilds the module plot after notifying, so that port's series
                // are added or removed at once.
                UpdateCRCModule();
            }
        }
        public bool LogOutPort
        {
            get { return _log_out_port; }
            set
            {
                if (Equals(value, _log_out_port)) return;
                _log_out_port = value;
                OnPropertyChanged(nameof(LogOutPort));

                // Rebuilds the module plot so the out-port series follow this flag.
                UpdateCRCModule();
            }
        }
        public bool LogTPort
        {
            get { return _log_t_port; }
            set
            {
                if (Equals(value, _log_t_port)) return;
                _log_t_port = value;
                OnPropertyChanged(nameof(LogTPort));

                // Rebuilds the module plot so the T-port series follow this flag.
                UpdateCRCModule();
            }
        }

        public ObservableCollection<CRCModule> CRCModelList
        {
            get { return _crcModelList; }
            set
            {
                // A whole new collection is announced on every assignment, even the same instance.
                // Adding or removing items is reported by the ObservableCollection itself.
                _crcModelList = value;
                OnPropertyChanged("CRCModelList");
            }
        }

        public ObservableCollection<CRCModule> CRCModuleModelList
        {
            get { return _crcModuleModelList; }
            set
            {
                // Same rule as CRCModelList: replacing the list always notifies, and item changes
                // are reported by the collection.
                _crcModuleModelList = value;
                OnPropertyChanged("CRCModuleModelList");
            }
        }
        #endregion
    }
}

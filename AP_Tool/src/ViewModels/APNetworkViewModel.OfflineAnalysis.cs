/*
 * Part of APNetworkViewModel that analyses AP module health in two ways: it replays recorded log
 * data offline, and it switches live health analysis and live data logging on and off.
 * OfflineAnalysis steps through each module's logged sample columns on a background thread and
 * loads them into new_ap_health_data. At intervals of log time set by HealthCheckPerMin it calls
 * HealthAnalysisMethod, then reports modules with a high error probability and selects the suspect
 * ones. HealthAnalysisStatus and CRCLog are bound switches whose setters do all the work: setting
 * true starts the timers and the device session, and setting false stops them and writes and loads
 * the results. Each setter refuses to start while the other is active, and each resets its own
 * backing field when it fails so that a later attempt is not blocked by the equality check.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.ObjectModels.APTL;
using AP_Tool.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using Zallevia.CustomWindow;
using Zallevia.DialogService;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Eventing.Reader;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Timer = System.Windows.Forms.Timer;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        #region Member

        /// <summary>
        /// Plain accessor with no change notification. The offline replay uses the value as the
        /// capacity of each module's health history queue and as the analysis spacing of 60 / value
        /// whole seconds. For example 4 gives 15 s and 7 gives 8 s. Any value above 60 gives 0, so
        /// an analysis runs on every sample once the log time has moved past sample 1. Zero makes
        /// that division throw, and the replay's outer catch then reports the exception.
        /// </summary>
        public int HealthCheckPerMin
        {
            get
            {
                return healthCheckPerMin;
            }

            set
            {
                healthCheckPerMin = value;
            }
        }

        /// <summary>
        /// Runs on the "OfflineAnalysis" thread started by the HealthAnalysisStatus setter. It
        /// replays the master module's time axis from sample 1, loads one column per step into
        /// every module that has data, and runs HealthAnalysisMethod each time the elapsed log time
        /// crosses another check interval. Every exception is caught at the end and reported to the
        /// flow document and the log.
        /// </summary>
        private void OfflineAnalysis()
        {
            try
            {
                // With no modules there is nothing to replay, so the method stops after a warning.
                if (_aplist == null || _aplist.Count <= 0)
                {
                    AddFlowDocumentEntry("Warning: Offline analysis finished - no valid AP system provided.", Brushes.Orange);
                    return;
                }

                // Gives each module a fresh status, an empty history queue sized by
                // healthCheckPerMin, and a fresh current sample, so no results from an earlier run
                // carry over.
                for (int i = 0; i < APList.Count; i++)
                {
                    _aplist[i].ActualAPHealthStatus = new APHealthStatus();
                    _aplist[i].old_ap_health_data = new Queue<APHealthAnalysis>(healthCheckPerMin);
                    _aplist[i].new_ap_health_data = new APHealthAnalysis();
                }

                int _update_counter = 0;
                bool _end = false;
                uint _index = 1;
                uint _pMaxTimePeriod = 0;

                // The master module sets the time axis for every module. If no module has the
                // APIndex _apindexmaster, the first module in the list is used.
                int _pIndexMaster = _aplist.IndexOf(_aplist.Where(e => e.APIndex == _apindexmaster).FirstOrDefault());

                if (_pIndexMaster == -1)
                {
                    _pIndexMaster = 0;
                }

                // The replay starts at sample 1 and needs at least one later sample to measure a
                // period, so fewer than three time stamps end the run.
                if (_aplist[_pIndexMaster].LogDataTime == null || _aplist[_pIndexMaster].LogDataTime.Length <= 2)
                {
                    AddFlowDocumentEntry("Warning: Offline analysis finished - no or not enough log data provided.", Brushes.Orange);
                    return;
                }

                // Seed value, checked only for zero below. Inside the loop it is recomputed as the
                // distance from sample 1.
                uint _pTime_Period = _aplist[_pIndexMaster].LogDataTime[1];

                DateTime _parsedTime;

                try
                {
                    // LogDataStart is parsed with the invariant culture. It is used only at the
                    // end to turn the last elapsed time into an absolute time for the log entry;
                    // if parsing fails, the current local time stands in.
                    _parsedTime = System.DateTime.Parse(_aplist[_pIndexMaster].LogDataStart, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
                }
                catch
                {
                    CreateLogEntry(LogLevel.Error, "Failed to parse DateTime. Using actual time...");
                    _parsedTime = System.DateTime.Now;
                }

                // Expands the health analysis info panel. The live start path collapses it when
                // HealthAnalysisStatus is set true.
                xHealthAnalysisInfoCollapsed = false;
                // A zero period at sample 1 (e.g. a sub-second log interval with whole-second
                // stamps) is valid; the replay below measures from sample 1 anyway.
                if (_pTime_Period == 0)
                {
                    Thread.Sleep(100);
                }

                // Redundant as it could be too spamming but we want to know which modules data are invalid
                for (int i = 0; i < _aplist.Count; i++)
                {
                    if (_aplist[i].LogDataMaxEvm == null ||
                        _aplist[i].LogDataTime == null ||
                        _aplist[i].LogDataMaxEvm.GetLength(0) == 0 ||
                        _aplist[i].LogDataTime.GetLength(0) == 0)
                    {
                        AddFlowDocumentEntry($"Warning: No data for module with id {_aplist[i].APIndex} available.", Brushes.Orange);
                        CreateLogEntry(LogLevel.Warning, $"No data for module with id {_aplist[i].APIndex} available.");
                    }

                }

                // _end is never set inside this loop, so the loop ends only through the break
                // after _index passes the master's last sample.
                while (!_end)
                {
                    // Set on every pass. The property raises change notification only on the first
                    // pass, when the value flips from false.
                    HealthAnalysisOfflineStatus = true;

                    for (int i = 0; i < _aplist.Count; i++)
                    {


                        // Modules without EVM or time data are skipped on every step. They were
                        // already reported once in the loop above.
                        if (_aplist[i].LogDataMaxEvm != null &&
                            _aplist[i].LogDataTime != null &&
                            _aplist[i].LogDataMaxEvm.GetLength(0) != 0 &&
                            _aplist[i].LogDataTime.GetLength(0) != 0)
                        {
                            // The EVM matrix needs three rows and a column at _index. Each step
                            // appends a three-value entry, so MaxEvmArray grows with the replay.
                            // For a [3,100] matrix, columns 1 to 99 are appended.
                            if (_aplist[i].LogDataMaxEvm.GetLength(0) >= 3 && _aplist[i].LogDataMaxEvm.GetLength(1) > _index)
                                _aplist[i].new_ap_health_data.MaxEvmArray.Add(
                                [_aplist[i].LogDataMaxEvm[0, _index],
                            _aplist[i].LogDataMaxEvm[1, _index],
                            _aplist[i].LogDataMaxEvm[2, _index]]
                                );

                            // Time stamps are whole seconds, so 125 becomes an elapsed time of 2
                            // min 5 s. A module whose time array is shorter than the master's
                            // keeps its last elapsed time.
                            if (_aplist[i].LogDataTime.GetLength(0) > _index)
                                _aplist[i].new_ap_health_data.EllapsedTime = TimeSpan.FromSeconds(_aplist[i].LogDataTime[_index]);

                            // Unlike the EVM list, the three counter arrays (CRC, decode,
                            // protocol) are replaced on each step, so they always hold the values
                            // of the latest column only.
                            if (_aplist[i].LogDataCRCErrorCounter.GetLength(0) >= 3 && _aplist[i].LogDataCRCErrorCounter.GetLength(1) > _index)
                                _aplist[i].new_ap_health_data.APPhyErrors.CRCErrors = [
                                    _aplist[i].LogDataCRCErrorCounter[0, _index],
                                    _aplist[i].LogDataCRCErrorCounter[1, _index],
                                    _aplist[i].LogDataCRCErrorCounter[2, _index]];

                            if (_aplist[i].LogDataDecodeErrorCounter.GetLength(0) >= 3 && _aplist[i].LogDataDecodeErrorCounter.GetLength(1) > _index)
                                _aplist[i].new_ap_health_data.APPhyErrors.DecodeErrors = [
                                    _aplist[i].LogDataDecodeErrorCounter[0, _index],
                                    _aplist[i].LogDataDecodeErrorCounter[1, _index],
                                    _aplist[i].LogDataDecodeErrorCounter[2, _index]];

                            if (_aplist[i].LogDataProtocolErrorCounter.GetLength(0) >= 3 && _aplist[i].LogDataProtocolErrorCounter.GetLength(1) > _index)
                                _aplist[i].new_ap_health_data.APPhyErrors.ProtocolErrors = [
                                    _aplist[i].LogDataProtocolErrorCounter[0, _index],
                                    _aplist[i].LogDataProtocolErrorCounter[1, _index],
                                    _aplist[i].LogDataProtocolErrorCounter[2, _index]];

                            // A diagnostic state array that is long enough gives Complete from the
                            // current sample. Otherwise only Present is set to true.
                            if (_aplist[i].LogDataDiagState != null && _aplist[i].LogDataDiagState.GetLength(0) > _index)
                                _aplist[i].new_ap_health_data.DiagState.Complete = _aplist[i].LogDataDiagState[_index];
                            else
                                _aplist[i].new_ap_health_data.DiagState.Present = true;
                        }
                    }

                    // The increment comes before the period calculation, so the period is measured
                    // to the next sample. That sample is not loaded until the next pass, so a
                    // triggered analysis sees data up to the previous column.
                    _index++;
                    if (_index >= _aplist[_pIndexMaster].LogDataTime.Count())
                        break;

                    if (!_end)
                    {
                        // Elapsed log time since sample 1, in seconds. With stamps 0, 3, 8, 13 and
                        // _index 3, the period is 10.
                        _pTime_Period = _aplist[_pIndexMaster].LogDataTime[_index] - _aplist[_pIndexMaster].LogDataTime[1];

                        // The largest period seen is the trace length used for the short-trace
                        // warning after the loop.
                        if (_pTime_Period > _pMaxTimePeriod)
                        {
                            _pMaxTimePeriod = _pTime_Period;
                        }

                        // The trigger is the next multiple of the check interval. With 60 /
                        // healthCheckPerMin = 10 and the counter at 0, the first analysis runs
                        // once the period exceeds 10. The counter rises by at most one per sample,
                        // so a jump from 5 to 35 triggers once, and the next sample above 20
                        // triggers again.
                        if (_pTime_Period > (_update_counter + 1) * (60 / healthCheckPerMin))
                        {
                            _update_counter++;
                            bool _valid = false;
                            // The true argument marks this as an offline call. _aplist is passed
                            // by reference, so the method works on the same module list the replay
                            // fills.
                            HealthAnalysisMethod(ref _aplist, true, out _valid);

                            // A valid analysis keeps the info panel expanded.
                            if (_valid)
                                xHealthAnalysisInfoCollapsed = false;
                        }
                    }
                }

                AddFlowDocumentEntry("Info: Offline analysis finished.", Brushes.Black);
                // Adds the master's last elapsed time to the parsed start, giving the wall-clock
                // time of the last replayed sample.
                CreateLogEntry(LogLevel.Info, "Offline analysis finished." + _parsedTime.Add(_aplist[_pIndexMaster].new_ap_health_data.EllapsedTime).ToString());

                // High probability means the numeric value has bit 1 or bit 2 set (values 2 to 7).
                // A module whose ActualAPHealthStatus is null would throw here, but the reset loop
                // above gave every module a fresh status.
                List<APModule> _pErrorModulesHigh = _aplist.Where(m => ((int)m.ActualAPHealthStatus.ModuleErrorProbabilty & 6) > 0).ToList();

                if (_pErrorModulesHigh != null && _pErrorModulesHigh.Count > 0)
                {
                    AddFlowDocumentEntry("Warning: Modules with high error possibility: " + string.Join(" - ", _pErrorModulesHigh.Select(c => c.APIndex).ToList()), Brushes.Red);
                }
                else
                {
                    AddFlowDocumentEntry("Info: There are no modules with a high error possibility!", Brushes.Green);
                }

                // The threshold is 580 seconds, not 600. The message prints whole minutes and
                // unpadded seconds, so 545 s shows as "9:5 min".
                if (_pMaxTimePeriod < 580)
                {
                    AddFlowDocumentEntry(string.Format("Warning: Duration of analysis trace is shorter than 10 minutes ({0}:{1} min). It is highly recommended to do a trace at least for 10 minutes!", Math.Floor(_pMaxTimePeriod / 60d), _pMaxTimePeriod % 60), Brushes.Orange);
                }

                // Clears the running flag only on normal completion. On the exception path below
                // it keeps its last value.
                HealthAnalysisOfflineStatus = false;
                ShowNeighborhood = true;

                // Selects exactly the modules whose probability value is above 1 and clears all
                // others. A null status counts as not selected.
                foreach (APModule _ap in APList)
                {
                    if (_ap.ActualAPHealthStatus != null && ((int)_ap.ActualAPHealthStatus.ModuleErrorProbabilty) > 1)
                    {
                        _ap.IsSelected = true;
                    }
                    else
                    {
                        _ap.IsSelected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches every exception thrown during the replay, including those from
                // HealthAnalysisMethod, and reports only its message.
                AddFlowDocumentEntry("Error: Exception occured at Offline Health Analysis: " + ex.Message, Brushes.Orange);
                CreateLogEntry(LogLevel.Error, "Exception occured at Offline Health Analysis: " + ex.Message);
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes. The offline replay sets it
        /// true on every loop pass, so this check keeps those repeats from raising notifications.
        /// </summary>
        public bool HealthAnalysisOfflineStatus
        {
            get
            {
                return _health_analysis_offline_status;
            }
            set
            {
                if (value.Equals(_health_analysis_offline_status))
                {
                    return;
                }
                _health_analysis_offline_status = value;

                OnPropertyChanged("HealthAnalysisOfflineStatus");
            }
        }
        /// <summary>
        /// Setting true starts an analysis: a background replay in offline mode, otherwise a
        /// timer-driven live analysis over the device client. Setting false stops the live
        /// analysis, saves the results and loads them back. Setting the current value again does
        /// nothing.
        /// </summary>
        public bool HealthAnalysisStatus
        {
            get
            {
                return _health_analysis_status;
            }
            set
            {
                if (value.Equals(_health_analysis_status))
                {
                    return;
                }
                _health_analysis_status = value;

                // The panel is collapsed and the occurred-error list is replaced before either
                // mode starts, so errors from an earlier run are dropped.
                if (_health_analysis_status)
                {
                    xHealthAnalysisInfoCollapsed = true;
                    occuredErrors = new List<APHealthErrorOccured>();

                    // In offline mode no device connection or timer is involved. The replay thread
                    // reports progress through HealthAnalysisOfflineStatus and the flow document.
                    if (xOfflineMode)
                    {
                        APHealthFlowDoc = new FlowDocument();
                        AddFlowDocumentEntry(string.Format("Info: Offline Health analysis started ..."), Brushes.Black);
                        offlineAnalysisThread = null;
                        offlineAnalysisThread = new Thread(OfflineAnalysis)
                        {
                            Name = "OfflineAnalysis",
                            IsBackground = true,
                            Priority = ThreadPriority.Normal
                        };
                        // The thread is a background STA thread, so it does not keep the process
                        // alive on exit. The reference is overwritten without joining an earlier
                        // replay thread.
                        offlineAnalysisThread.SetApartmentState(ApartmentState.STA);
                        offlineAnalysisThread.Start();
                        // The backing field goes straight back to false without notification, so
                        // the next true assignment passes the equality check and starts another
                        // replay.
                        _health_analysis_status = false;
                        return;
                    }


                    try
                    {
                        // Live analysis needs a client and a scanned module list. On each failed
                        // precondition below, the field is reset without notification.
                        if (_engpclient == null || APList == null || APList.Count <= 0)
                        {
                            CreateLogEntry(LogLevel.Error, "No ENGx client/AP system specified. Do a system scan first...");
                            _health_analysis_status = false;
                            return;
                        }

                        string _pStrErrorMessage = "";

                        // Live data logging and live health analysis share the device client, so
                        // only one of them may run at a time. The CRCLog setter checks the same
                        // thing in the other direction.
                        if (CRCLog)
                        {
                            CreateLogEntry(LogLevel.Error, "Logging ongoing. Please cancel or wait for end ...");
                            _health_analysis_status = false;
                            return;
                        }

                        // Setting Online to false is followed by a fixed 300 ms pause before Init
                        // is called on the client.
                        if (Online)
                        {
                            Online = false;
                            Thread.Sleep(300);
                        }

                        // Init returns 0 on success. Any other value leaves analysis off and logs
                        // the client's error text.
                        if (_engpclient.Init(DevMode, ref _pStrErrorMessage, ENGTOption, ref certificationInfo) != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to go online: " + _pStrErrorMessage);
                            _health_analysis_status = false;
                            return;
                        }

                        ModelStatus = "Health Analysis";
                        ToolStatus = "AP_Tool " + AssemblyVersion + " - [Health Analysis - IP: " + UsedIPAddress.ToString() + "]";

                        APHealthFlowDoc = new FlowDocument();
                        AddFlowDocumentEntry(string.Format("Info: Health analysis started ()"), Brushes.Black);

                        xHealthAnalysisInfoCollapsed = false;
                        // Runs the analysis every AnalysisLogInterval seconds. For example 2.5
                        // gives 2500 ms; the fraction of a millisecond is truncated by the int
                        // cast.
                        healthAnalysisTimer = new System.Windows.Forms.Timer()
                        {
                            Interval = (int)(AnalysisLogInterval * 1000),
                            Enabled = true
                        };
                        // A separate one-second timer refreshes the display, independent of the
                        // analysis interval.
                        healthAnalysisTimerGui = new System.Windows.Forms.Timer()
                        {
                            Interval = 1000,
                            Enabled = true
                        };
                        PrepareHealthAnalysis();
                        // These are Windows Forms timers, which raise Tick through the message
                        // loop of the thread that created them. Attaching the handlers after
                        // Enabled = true and PrepareHealthAnalysis cannot miss a tick as long as
                        // this setter runs on that thread.
                        healthAnalysisTimer.Tick += new EventHandler((sender, e) => { BackgroundHealthSystemAnalysis(sender, e); });
                        healthAnalysisTimerGui.Tick += new EventHandler((sender, e) => { BackgroundHealthSystemAnalysisGUI(sender, e); });
                    }
                    catch (Exception ex)
                    {
                        // Any failure during start-up disables whichever timers exist, resets the
                        // status texts and notifies the binding so it reads false again.
                        CreateLogEntry(LogLevel.Error, "Failed to start/proceed health analysis: " + ex.Message);
                        _health_analysis_status = false;
                        if (healthAnalysisTimer != null)
                            healthAnalysisTimer.Enabled = false;
                        if (healthAnalysisTimerGui != null)
                            healthAnalysisTimerGui.Enabled = false;
                        ModelStatus = "Offline";
                        ToolStatus = "AP_Tool " + AssemblyVersion + " - [Offline - IP: " + UsedIPAddress.ToString() + "]";
                        OnPropertyChanged("HealthAnalysisStatus");
                        AddFlowDocumentEntry("Error: Some undefined behaviour occured. " + ex.Message, Brushes.Red);
                        return;
                    }
                }
                else
                {
                    try
                    {
                        // Both timers are disabled before the results are collected, so no further
                        // ticks add data while FinishHealthAnalysis runs.
                        healthAnalysisTimer.Enabled = false;
                        healthAnalysisTimerGui.Enabled = false;
                        healthAnalysisTimer.Stop();
                        String _pZipPath;

                        // FinishHealthAnalysis supplies the archive path that is reported, stored
                        // and then loaded at the end of this block.
                        FinishHealthAnalysis(out _pZipPath);

                        AddFlowDocumentEntry(string.Concat("Info: Results of analysis data saved under: ", _pZipPath), Brushes.Black);

                        // Same bit test as the offline summary: a probability value of 2 to 7
                        // counts as high.
                        List<APModule> _pErrorModulesHigh = APList.Where(m => ((int)m.ActualAPHealthStatus.ModuleErrorProbabilty & 6) > 0).ToList();
                        // Low probability means exactly SupposedError. Because the two tests
                        // differ, a module can appear in both lists.
                        List<APModule> _pErrorModulesLow = APList.Where(m => m.ActualAPHealthStatus.ModuleErrorProbabilty == APHealthPossibilityErrorType.SupposedError).ToList();

                        if (_pErrorModulesHigh != null && _pErrorModulesHigh.Count > 0)
                        {
                            AddFlowDocumentEntry("Warning: Modules with high error possibility: " + string.Join(" - ", _pErrorModulesHigh.Select(c => c.APIndex).ToList()), Brushes.Red);
                        }
                        else
                        {
                            AddFlowDocumentEntry("Info: There are no modules with a high error possibility!", Brushes.Green);
                        }

                        if (_pErrorModulesLow != null && _pErrorModulesLow.Count > 0)
                        {
                            AddFlowDocumentEntry("Warning: Modules with low error possibility: " + string.Join(" - ", _pErrorModulesLow.Select(c => c.APIndex).ToList()), Brushes.Orange);
                        }
                        else
                        {
                            AddFlowDocumentEntry("Info: There are no modules with a low error possibility!", Brushes.Green);
                        }

                        // The path is stored before LoadExport reads it back from the field.
                        _actual_zip_file_path = _pZipPath;

                        xHealthAnalysisInfoCollapsed = false;
                        ShowNeighborhood = true;

                        // Selects exactly the modules with a probability value above 1, the same
                        // rule the offline replay applies.
                        foreach (APModule _ap in APList)
                        {
                            if (_ap.ActualAPHealthStatus != null && ((int)_ap.ActualAPHealthStatus.ModuleErrorProbabilty) > 1)
                            {
                                _ap.IsSelected = true;
                            }
                            else
                            {
                                _ap.IsSelected = false;
                            }
                        }

                        // The client is closed only after the results are written, because
                        // FinishHealthAnalysis runs before this.
                        if (_engpclient != null)
                        {
                            _engpclient.Close();
                        }

                        // Loads the archive just written, so the view shows the finished analysis
                        // the same way as an imported one.
                        LoadExport(_actual_zip_file_path);
                    }
                    catch (Exception _ex)
                    {
                        // A failure while stopping disables both timers, resets the status texts
                        // and notifies, but does not close the client.
                        CreateLogEntry(LogLevel.Error, "Failed to collect log files: " + _ex.Message);
                        _health_analysis_status = false;
                        healthAnalysisTimer.Enabled = false;
                        healthAnalysisTimerGui.Enabled = false;
                        ModelStatus = "Offline";
                        ToolStatus = "AP_Tool " + AssemblyVersion + " - [Offline - IP: " + UsedIPAddress.ToString() + "]";
                        OnPropertyChanged("HealthAnalysisStatus");
                        return;
                    }

                    // The success path resets ModelStatus only, leaving ToolStatus as it was.
                    ModelStatus = "Offline";
                }
                OnPropertyChanged("HealthAnalysisStatus");
            }
        }

        /// <summary>
        /// Setting true starts live data logging: it connects the client, marks the modules chosen
        /// in PDLogging, writes a file header and starts a periodic sampling timer. Setting false
        /// stops sampling, builds the diagnosis traces, saves an archive and loads it.
        /// </summary>
        public bool CRCLog
        {
            get
            {
                return _crclog;
            }
            set
            {
                if (value.Equals(_crclog))
                {
                    return;
                }
                _crclog = value;

                if (_crclog)
                {
                    // Refuses to start while a live health analysis runs, because both use the
                    // same client.
                    if (HealthAnalysisStatus)
                    {
                        CreateLogEntry(LogLevel.Error, "Healt analysis ongoing. Please wait ...");
                        _crclog = false;
                        return;

                    }

                    // Collapses the data-analysis panel before logging starts. The stop path
                    // expands it again.
                    xDataAnalysisInfoCollapsed = true;

                    try
                    {
                        // Each failed precondition resets only the backing field, so the binding
                        // is not told the value went back to false.
                        if (_engpclient == null || APList == null || APList.Count <= 0)
                        {
                            CreateLogEntry(LogLevel.Error, "No ENGx client/AP system specified. Do a system scan first...");
                            _crclog = false;
                            return;
                        }

                        byte[] _data = null;
                        string _pStrErrorMessage = "";


                        // Same handover as the health analysis start: Online goes false, then a
                        // fixed 300 ms pause comes before Init.
                        if (Online)
                        {
                            Online = false;
                            Thread.Sleep(300);
                        }

                        if (_engpclient.Init(DevMode, ref _pStrErrorMessage, ENGTOption, ref certificationInfo) != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to go online: " + _pStrErrorMessage);
                            _crclog = false;
                            return;
                        }

                        ModelStatus = "Logging";
                        ToolStatus = "AP_Tool " + AssemblyVersion + " - [Logging - IP: " + UsedIPAddress.ToString() + "]";

                        // Three reads of parameter 20089, at sub-indexes 0 to 2, are issued to
                        // every module before logging starts. Their results are not checked.
                        foreach (APModule _ap in APList)
                        {
                            for (ushort i = 0; i < 3; i++)
                            {
                                _engpclient.ReadAPParameter(_ap.APIndex, 20089, i, ref _data, ref _pStrErrorMessage);
                            }
                        }

                        // The error counter and call count are cleared before the first sample is
                        // taken.
                        _crclogerrorcounter = 0;

                        CreateLogEntry(LogLevel.Info, "Start logging ...");

                        background_analysis_calls = 0;
                        crcLogTimer = new System.Windows.Forms.Timer();
                        // The interval is capped at 500 ms. For example a CrcLogtime of 0.2 gives
                        // 200 ms, and 2 gives 500 ms.
                        crcLogTimer.Interval = (int)Math.Min(500, (CrcLogtime * 1000));
                        crcLogTimer.Enabled = true;
                        // The stopwatch runs from here until stop, where its elapsed time is
                        // reported as the logging duration.
                        crcStopWatch.Reset();
                        crcStopWatch.Start();

                        try
                        {
                            // All PDLogging flags are cleared first, so only the modules named in
                            // the current string are set.
                            foreach (APModule _a in APList)
                            {
                                _a.PDLogging = false;
                            }

                            // PDLogging holds ';'-separated entries, each a single index or an
                            // inclusive range. "1;4-6" flags modules 1, 4, 5 and 6, and indexes
                            // with no matching module are skipped. A null string makes Split
                            // throw, which the surrounding empty catch absorbs, so no module is
                            // flagged.
                            foreach (string _ap in PDLogging.Split(';'))
                            {
                                string[] _ap_range = _ap.Split('-');
                                APModule _pModule = null;

                                // An entry with more than one '-' falls into the default case and
                                // is ignored. A non-numeric single index is absorbed by its own
                                // catch, so only that entry is lost.
                                switch (_ap_range.Length)
                                {
                                    case 1:
                                        try
                                        {
                                            if (_ap_range[0] != "")
                                            {
                                                _pModule = APList.Where(i => i.APIndex == Convert.ToUInt16(_ap_range[0])).FirstOrDefault();

                                                if (_pModule != null)
                                                {
                                                    _pModule.PDLogging = true;
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case 2:
                                        try
                                        {
                                            // Both ends go through Convert.ToUInt16, so "7-3"
                                            // flags nothing, and an empty or non-numeric end
                                            // throws into the catch.
                                            for (int i = Convert.ToUInt16(_ap_range[0]); i <= Convert.ToUInt16(_ap_range[1]); i++)
                                            {
                                                _pModule = APList.Where(e => e.APIndex == i).FirstOrDefault();

                                                if (_pModule != null)
                                                {
                                                    _pModule.PDLogging = true;
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    default:
                                        break;
                                }

                            }
                        }
                        catch
                        {
                        }

                        // Resets the background sampling state so the first call below starts a
                        // new series.
                        background_analysis_counter = 0;
                        first_background_analysis_done = false;
                        // The folder name combines the instance number with a minute-resolution
                        // time stamp. Two starts of the same instance in the same minute therefore
                        // share a folder.
                        _actual_log_folder = "system_analysis_i" + InstanceNumber.ToString() + "_" + DateTime.Now.ToString("yyyy_MM_dd_HHmm", System.Globalization.CultureInfo.InvariantCulture);
                        Directory.CreateDirectory(System.IO.Path.GetTempPath() + @"AP_Tool\" + _actual_log_folder);
                        // The writer is started with CrcLogtime and then given one stream, the
                        // .aptl file. Its handle is kept in BackLogHandle for the header and later
                        // writes.
                        writer.StartFileWriter(CrcLogtime);
                        BackLogHandle = writer.AddFileStream(System.IO.Path.GetTempPath() + @"AP_Tool\" + _actual_log_folder + @"\system_analysis.aptl");
                        ActualZipFilePath = System.IO.Path.GetTempPath() + @"AP_Tool\" + _actual_log_folder + @"\system_analysis.aptl";
                        // The option table lists nine entries, with identifiers 1 to 9 and lengths
                        // 2, 2, 1, 30, 4, 39, 1, 18 and 12. optionOffset accumulates the lengths:
                        // offsets are 0, 2, 4, 5, 35, 39, 78, 79 and 97, and the total is 109.
                        log_options = new List<OptionItem>();
                        optionOffset = 0;
                        log_options.Add(new OptionItem(1, 2, optionOffset)); // length 2
                        optionOffset += 2;
                        log_options.Add(new OptionItem(2, 2, optionOffset)); // length 2
                        optionOffset += 2;
                        log_options.Add(new OptionItem(3, 1, optionOffset)); // length 1
                        optionOffset += 1;
                        log_options.Add(new OptionItem(4, 30, optionOffset)); // length 30
                        optionOffset += 30;
                        log_options.Add(new OptionItem(5, 4, optionOffset)); // length 4
                        optionOffset += 4;
                        log_options.Add(new OptionItem(6, 39, optionOffset)); // length 39
                        optionOffset += 39;
                        log_options.Add(new OptionItem(7, 1, optionOffset)); // length 1
                        optionOffset += 1;
                        log_options.Add(new OptionItem(8, 18, optionOffset)); // length 18
                        optionOffset += 18;
                        log_options.Add(new OptionItem(9, 12, optionOffset)); // length 12
                        optionOffset += 12;
                        // Only identifier and length go into the serialised table, each through
                        // BitConverter in platform byte order. The offsets are not written.
                        List<byte> _pOptTable = new List<byte>();
                        foreach (OptionItem _oi in log_options)
                        {
                            _pOptTable.AddRange(BitConverter.GetBytes(_oi.Identifier));
                            _pOptTable.AddRange(BitConverter.GetBytes(_oi.Length));
                        }

                        // The header is a fixed 9-byte prefix, then the table's byte count as a
                        // ushort, then the table bytes. The count is the number of bytes, not the
                        // number of entries.
                        writer.WriteBytes(BackLogHandle, new byte[] { 65, 80, 84, 76, 1, 79, 80, 84, 83 }.Concat(BitConverter.GetBytes((ushort)_pOptTable.Count())).Concat(_pOptTable.ToArray()).ToArray());

                        // Takes the first sample at once instead of waiting one timer interval,
                        // then attaches the handler for the following ticks.
                        BackgroundSystemAnalysis(null, null);
                        crcLogTimer.Tick += new EventHandler((sender, e) => { BackgroundSystemAnalysis(sender, e); });
                    }
                    catch (Exception _ex)
                    {
                        // Every start-up failure after Init, including file and folder errors, is
                        // reported with the same "go online" text, and the field is reset with
                        // notification.
                        CreateLogEntry(LogLevel.Error, "Failed to go online: " + _ex.Message);
                        _crclog = false;
                        if (crcLogTimer != null)
                            crcLogTimer.Enabled = false;
                        ModelStatus = "Offline";
                        ToolStatus = "AP_Tool " + AssemblyVersion + " - [Offline - IP: " + UsedIPAddress.ToString() + "]";
                        OnPropertyChanged("CRCLog");
                        return;
                    }
                }
                else
                {
                    try
                    {
                        // Stopping first shows a collecting message and expands the panel, because
                        // the steps below can take a while.
                        CreateAnalysisFlowDocument("Info: Anaylsis finished. Now collecting data ... please be patient.");
                        xDataAnalysisInfoCollapsed = false;

                        crcLogTimer.Enabled = false;
                        crcLogTimer.Stop();
                        // Cancels any running background sampling task. The timer was already
                        // stopped, so no new task starts.
                        if (tokenSourceBackgroundSystemAnalysis != null)
                        {
                            tokenSourceBackgroundSystemAnalysis.Cancel();
                        }



                        // The writer is stopped before the traces are read and the archive is
                        // built.
                        writer.StopFileWriter();

                        List<APDiagnosticTraceEntry> _pDiagTrace = null, _pHistoryTrace = null;

                        // Trace collections are replaced only for non-null results, so a null
                        // result keeps the previous collection in the view.
                        UpdateDiagTrace(false, out _pDiagTrace, out _pHistoryTrace, true);

                        if (_pDiagTrace != null)
                        {
                            DiagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>(_pDiagTrace);
                        }

                        if (_pHistoryTrace != null)
                        {
                            DiagnosisHistoryTrace = new ObservableCollection<APDiagnosticTraceEntry>(_pHistoryTrace);
                        }

                        String _pZipPath;
                        // The archive is written under the temp AP_Tool root, and the chosen path
                        // comes back in _pZipPath.
                        SaveInfosToAptez(System.IO.Path.GetTempPath() + @"AP_Tool", out _pZipPath);

                        if (_engpclient != null)
                        {
                            _engpclient.Close();
                        }

                        // Elapsed time is read from the still-running stopwatch, so it includes
                        // collection and saving. The format is minutes, seconds and hundredths, so
                        // runs over an hour wrap in the minutes field.
                        AddToAnalysisFlowDocument(string.Format("Info: Logging of analysis data successfully finished. Duration={0:mm\\:ss\\.ff} min", this.crcStopWatch.Elapsed));
                        AddToAnalysisFlowDocument(string.Concat("Info: Results of analysis data saved under: ", _pZipPath));

                        _actual_zip_file_path = _pZipPath;

                        LoadExport(_actual_zip_file_path);
                        // The temporary log folder is deleted recursively only after the archive
                        // has been saved and loaded. An error here goes to the catch below.
                        Directory.Delete(Path.GetTempPath() + @"AP_Tool\" + _actual_log_folder, true);
                    }
                    catch (Exception _ex)
                    {
                        // Any failure while stopping is logged as a collection failure. The timer
                        // is disabled and the status texts reset, but the client is not closed.
                        CreateLogEntry(LogLevel.Error, "Failed to collect log files: " + _ex.Message);
                        _crclog = false;
                        crcLogTimer.Enabled = false;
                        ModelStatus = "Offline";
                        ToolStatus = "AP_Tool " + AssemblyVersion + " - [Offline - IP: " + UsedIPAddress.ToString() + "]";
                        OnPropertyChanged("CRCLog");
                        return;
                    }

                    // After a successful stop both status texts are reset to offline before the
                    // final notification.
                    ModelStatus = "Offline";
                    ToolStatus = "AP_Tool " + AssemblyVersion + " - [Offline - IP: " + UsedIPAddress.ToString() + "]";
                }
                OnPropertyChanged("CRCLog");
            }
        }
        #endregion
    }
}

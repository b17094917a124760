/*
 * Runs the online side of the AP view model: a timed health analysis that writes a binary log and
 * packages it, importing such a package, moving exported files through save dialogs, TLS prompt
 * handling, and cyclic polling of process data and diagnostics. All device access goes through
 * _engpclient, addressed either at location 0 or at the master index _apindexmaster. Results are
 * written into the APModule objects of APList and into bound view-model properties.
 * PrepareHealthAnalysis must run before FinishHealthAnalysis, because it sets _actual_log_folder
 * and _old_freeze_status and starts the file writer that Finish stops. All temporary files live
 * under the AP_Tool folder in the user temp path.
 */
using AP_Tool.ObjectModels;
using AP_Tool.ObjectModels.APTL;
using AP_Tool.Properties;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using ENGPv2_Handling;
using Zallevia.CustomWindow;
using Zallevia.DialogService;
using Microsoft.Win32;
using Newtonsoft.Json;
using SMITCP_Handling;
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Serialization;
using Timer = System.Timers.Timer;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// Flag for the l5x export panel. Movel5xFile clears it while its save dialog is open and
        /// sets it again afterwards, whether the move succeeded, failed or was cancelled. The
        /// setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool xl5xExportOpen
        {
            get
            {
                return _x_l5x_export_open;
            }
            set
            {
                _x_l5x_export_open = value;
                OnPropertyChanged("xl5xExportOpen");
            }
        }

        /// <summary>
        /// Bound open state of the CC-Link mapping view. Like the other flags here, it notifies on
        /// every set without comparing to the old value.
        /// </summary>
        public bool CCLinkMappingOpen
        {
            get { return cCLinkMappingOpen; }
            set { cCLinkMappingOpen = value; base.OnPropertyChanged("CCLinkMappingOpen"); }
        }


        public bool xHealthAnalysisInfoCollapsed
        {
            get
            {
                return _x_health_analysis_info_collapsed;
            }
            set
            {
                _x_health_analysis_info_collapsed = value;
                OnPropertyChanged("xHealthAnalysisInfoCollapsed");
            }
        }

        /// <summary>
        /// MoveAPLogFile sets this to true while its save dialog is shown and back to false when
        /// the dialog closes, on success, cancel or failure alike.
        /// </summary>
        public bool xDataAnalysisInfoCollapsed
        {
            get
            {
                return _x_data_analysis_info_collapsed;
            }
            set
            {
                _x_data_analysis_info_collapsed = value;
                OnPropertyChanged("xDataAnalysisInfoCollapsed");
            }
        }


        /// <summary>
        /// The property name and its backing field _x_safety_info_collapsed differ, so search for
        /// both when tracing this binding.
        /// </summary>
        public bool xSafetyType2InfoCollapsed
        {
            get
            {
                return _x_safety_info_collapsed;
            }
            set
            {
                _x_safety_info_collapsed = value;
                OnPropertyChanged("xSafetyType2InfoCollapsed");
            }
        }

        /// <summary>
        /// Starts a health analysis session. It resets counters and the stopwatch, optionally
        /// forces the system state, and creates a timestamped temp folder. It then opens the
        /// backlog file and writes its header and option table, and finally takes the first sample
        /// directly. FinishHealthAnalysis relies on the folder name and on _old_freeze_status set
        /// here.
        /// </summary>
        public void PrepareHealthAnalysis()
        {
            // These counters carry over from a previous run unless cleared here, which would skew
            // the new session's statistics.
            _crclogerrorcounter = 0;
            _actual_analysis_count = 0;
            first_health_analysis_done = false;
            string msg = "";

            // Reset before Start so the elapsed time covers only this session and not any earlier
            // one.
            healthAnalysisStopWatch.Reset();
            healthAnalysisStopWatch.Start();

            CreateLogEntry(LogLevel.Info, string.Format("Health analysis started (Duration={0}min LogInterval={1}s)", AnalysisDuration, AnalysisLogInterval));

            byte[] buffer = null;
            // The first byte of parameter 20091 from the master selects the mode. If the read
            // fails, returns no data or returns a byte other than 0 or 1, nothing is forced and
            // _old_freeze_status keeps its value from before.
            if (_engpclient.ReadAPParameter(_apindexmaster, 20091, 0, ref buffer, ref msg) == 0 && buffer != null && buffer.Length >= 1)
            {
                switch (buffer[0])
                {
                    // A value of 0 is treated as "no PLC connection". The tool then forces the
                    // Freeze state and records 0, so FinishHealthAnalysis later restarts the AP
                    // system.
                    case 0:
                        _old_freeze_status = 0;
                        AddFlowDocumentEntry("Info: There appears to be no PLC connection - Enforcing analysis mode - AP system will be automatically restarted at end of analysis.", Brushes.Black);
                        CreateLogEntry(LogLevel.Info, "There appears to be no PLC connection - Enforcing analysis mode - AP system will be automatically restarted at end of analysis.");

                        // A failed state change only produces a warning. The analysis still
                        // proceeds, and the restart at the end still happens because
                        // _old_freeze_status is already 0.
                        if (_engpclient.SetAPSystemState(0, (ushort)ENGPAPState.Freeze, ref msg) != 0)
                        {
                            AddFlowDocumentEntry("Warning: Set system state failed. Could not force freeze mode - still try to do some analysis ...", Brushes.Orange);
                            CreateLogEntry(LogLevel.Warning, "Set system state failed. Could not force freeze mode - still try to do some analysis ...");
                        }

                        break;
                    // A value of 1 records that a controller connection exists, so no restart is
                    // done when the analysis finishes.
                    case 1:
                        _old_freeze_status = 1;
                        AddFlowDocumentEntry("Info: There seems to be a SPS connection available - Going on...", Brushes.Black);
                        CreateLogEntry(LogLevel.Info, "There seems to be a SPS connection available - Going on...");
                        break;
                }
            }

            // For instance 2, the folder name is "health_analysis_i2_" followed by the local time
            // in the format yyyy_MM_dd_HHmm. Two sessions started within the same minute on the
            // same instance therefore share one folder.
            _actual_log_folder = "health_analysis_i" + InstanceNumber.ToString() + "_" + DateTime.Now.ToString("yyyy_MM_dd_HHmm", CultureInfo.InvariantCulture);
            Directory.CreateDirectory(Path.GetTempPath() + "AP_Tool\\" + _actual_log_folder);

            // The writer must be started before AddFileStream below hands out a handle for it.
            writer.StartFileWriter(CrcLogtime);

            // Each module gets an empty history queue, with capacity healthCheckPerMin, plus fresh
            // current-sample and status objects, so no data from a previous session leaks into
            // this one.
            foreach (APModule item in APList)
            {
                item.old_ap_health_data = new Queue<APHealthAnalysis>(healthCheckPerMin);
                item.new_ap_health_data = new APHealthAnalysis();
                item.ActualAPHealthStatus = new APHealthStatus();
            }

            // At this point ActualZipFilePath points at the raw .aptl log itself.
            // FinishHealthAnalysis clears it again once the temp folder is removed.
            BackLogHandle = writer.AddFileStream(Path.GetTempPath() + "AP_Tool\\" + _actual_log_folder + "\\system_analysis.aptl");
            ActualZipFilePath = Path.GetTempPath() + "AP_Tool\\" + _actual_log_folder + "\\system_analysis.aptl";

            //Put system configuration into backlog file
            log_options = new List<OptionItem>();
            // Each option is built from an identifier, a byte length and a running offset, and the
            // offset advances by that length. Tracing the additions gives offsets 0, 2, 4, 5, 35,
            // 39, 78, 79 and 97, for a total record size of 109 bytes. A new option must be
            // appended after option 9 with its length added to optionOffset.
            optionOffset = 0;
            //Start with version information
            log_options.Add(new OptionItem(1, 2, optionOffset));
            optionOffset += 2;

            //Continue with module code
            log_options.Add(new OptionItem(2, 2, optionOffset));
            optionOffset += 2;

            //Continue with analysis interval
            log_options.Add(new OptionItem(3, 1, optionOffset));
            optionOffset++;

            //Continue with software version
            log_options.Add(new OptionItem(4, 30, optionOffset));
            optionOffset += 30;

            //Continue with safety data
            log_options.Add(new OptionItem(5, 4, optionOffset));
            optionOffset += 4;

            //Continue with seriennummer
            log_options.Add(new OptionItem(6, 39, optionOffset));
            optionOffset += 39;

            //Flag indicating old diag arrangement
            log_options.Add(new OptionItem(7, 1, optionOffset));
            optionOffset += 1;

            //IP address
            log_options.Add(new OptionItem(8, 18, optionOffset));
            optionOffset += 18;

            //EIP IO data length
            log_options.Add(new OptionItem(9, 12, optionOffset));
            optionOffset += 12;


            // Serialized option table. Only identifier and length are written for each option; the
            // offsets are not stored in the file.
            List<byte> outoption = new List<byte>();

            foreach (var item in log_options)
            {
                // BitConverter uses the machine's byte order. The number of bytes per field
                // depends on the declared types of Identifier and Length.
                outoption.AddRange(BitConverter.GetBytes(item.Identifier));
                outoption.AddRange(BitConverter.GetBytes(item.Length));
            }

            // The file starts with a fixed nine-byte header, then a ushort holding the size of the
            // option table in bytes (not the number of options), then the table itself.
            writer.WriteBytes(BackLogHandle, new byte[] { 0x41, 0x50, 0x54, 0x4C, 0x01, 0x4F, 0x50, 0x54, 0x53 }.Concat(BitConverter.GetBytes((ushort)outoption.Count())).Concat(outoption.ToArray()).ToArray());


            // Called directly with null sender and arguments, so the first sample is taken
            // immediately instead of after the first interval.
            BackgroundHealthSystemAnalysis(null, null);
        }

        /// <summary>
        /// Ends the session started by PrepareHealthAnalysis. It stops timing and the background
        /// work, refreshes the diagnosis traces, and packs everything into an .aptez archive whose
        /// path is returned in filePath. It then restarts the system if it was forced into Freeze,
        /// and removes the temp log folder.
        /// </summary>
        public void FinishHealthAnalysis(out string filePath)
        {
            healthAnalysisStopWatch.Stop();

            // The token source exists only if the background analysis created it, so a Finish
            // without an active loop skips the cancel.
            if (tokenSourceHealthSystemAnalysis != null)
            {
                tokenSourceHealthSystemAnalysis.Cancel();
            }

            // The writer is stopped before the archive is built, so no further samples are
            // appended while the log is being packaged.
            writer.StopFileWriter();

            List<APDiagnosticTraceEntry> trace_list = null;
            List<APDiagnosticTraceEntry> history_trace_list = null;

            // Either trace list may come back null. A null result leaves the corresponding bound
            // collection unchanged instead of emptying it.
            UpdateDiagTrace(false, out trace_list, out history_trace_list, true);

            if (trace_list != null)
            {
                DiagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>(trace_list);
            }

            if (history_trace_list != null)
            {
                DiagnosisHistoryTrace = new ObservableCollection<APDiagnosticTraceEntry>(history_trace_list);
            }

            // The archive is written directly into the AP_Tool temp folder, not into the session
            // folder, so it survives the recursive delete below.
            SaveInfosToAptez(Path.GetTempPath() + "AP_Tool", out filePath);

            // 0 here means PrepareHealthAnalysis forced Freeze because it saw no PLC connection,
            // so the system is restarted to leave that state.
            if (_old_freeze_status == 0)
            {
                string msg = "";
                CreateLogEntry(LogLevel.Info, "Restart AP System, because there appeared to be no PLC connection at beginning of analysis. Wait some time...");
                AddFlowDocumentEntry("Info: Restart AP System, because there appeared to be no PLC connection at beginning of analysis. Wait some time...", Brushes.Black);

                _engpclient.APRestartSystem(_apindexmaster, ref msg);

            }

            // The folder is deleted only after SaveInfosToAptez has returned. This also removes
            // the raw .aptl file that ActualZipFilePath pointed to.
            Directory.Delete(Path.GetTempPath() + "AP_Tool\\" + _actual_log_folder, true);

            ActualZipFilePath = "";
        }

        /// <summary>
        /// Imports a previously exported .aptez archive. It clears or creates the Import temp
        /// folder, reads the system_analysis.aptl entry fully into memory and hands the bytes to
        /// ImportLogData.
        /// </summary>
        private void LoadExport(string exportFilePath)
        {
            try
            {
                // The extension check is case-sensitive. Any other file type is silently ignored,
                // with no log entry.
                if (exportFilePath.EndsWith(".aptez"))
                {
                    using (ZipArchive archive = System.IO.Compression.ZipFile.Open(exportFilePath, ZipArchiveMode.Read))
                    {
                        try
                        {
                            // Only the files directly in Import are deleted; subfolders are left
                            // untouched.
                            if (Directory.Exists(Path.GetTempPath() + "AP_Tool\\" + "Import\\"))
                            {
                                DirectoryInfo di = new DirectoryInfo(Path.GetTempPath() + "AP_Tool\\" + "Import\\");

                                foreach (FileInfo file in di.GetFiles())
                                {
                                    file.Delete();
                                }
                            }
                            else
                            {
                                Directory.CreateDirectory(Path.GetTempPath() + "AP_Tool\\" + "Import\\");
                            }

                            // An archive without this entry is accepted and simply imports
                            // nothing.
                            var entry = archive.GetEntry("system_analysis.aptl");

                            if (entry != null)
                            {
                                using (var stream = entry.Open())
                                {
                                    using (var ms = new MemoryStream())
                                    {
                                        stream.CopyTo(ms);

                                        byte[] buffer = ms.ToArray();

                                        byte readflags = 0;

                                        // The flags returned by ImportLogData are not used here.
                                        ImportLogData(ref buffer, out readflags);

                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures while preparing the folder or reading the entry are logged
                            // as errors through ParentModel under this instance number.
                            ParentModel.CreateLogEntry(ParentModel.APNetworkModel.InstanceNumber, LogLevel.Error, "Failed to import log data: " + ex.Message, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures such as an unreadable or invalid archive in ZipFile.Open end up here as
                // a warning, and nothing is imported.
                CreateLogEntry(LogLevel.Warning, "Exception at LoadExport: " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Lets the user move the analysis archive to a chosen .aptez path. It collapses the info
        /// panel while the dialog is open and restores it afterwards.
        /// </summary>
        [RelayCommand]
        private async void MoveAPLogFile()
        {
            xDataAnalysisInfoCollapsed = true;

            IDialogService diagservice = new ZalleviaDialogService();
            try
            {
                string new_file_path = "";

                FileDialogViewModel vm = new FileDialogViewModel()
                {
                    Title = "Select file for ap analysis log file...",
                    InitialDirectory = Directory.Exists(Path.GetDirectoryName(_actual_zip_file_path)) ? Path.GetDirectoryName(_actual_zip_file_path) : Path.GetTempPath() + "AP_Tool\\",
                    Filter = "AP Tool Export File|*.aptez",
                    CheckFileExists = false,
                };

                // If the dialog is cancelled, the panel is expanded again and the method returns
                // before any file operation.
                if (await diagservice.ShowSaveFileDialogAsync(vm) == DialogResult.OK)
                {
                    new_file_path = vm.FileName;
                }
                else
                {
                    xDataAnalysisInfoCollapsed = false;
                    return;
                }

                // File.Move with two arguments throws if the target already exists. The exception
                // is caught below, reported, and the stored path stays unchanged.
                File.Move(_actual_zip_file_path, new_file_path);

                // The tracked path is only updated after a successful move, so a failed move keeps
                // pointing at the old file.
                _actual_zip_file_path = new_file_path;

                AddToAnalysisFlowDocument("Info: Analysis data file was moved to: " + new_file_path);
                CreateLogEntry(LogLevel.Info, "Analysis data file was moved to: " + new_file_path);
            }
            catch (Exception ex)
            {
                AddToAnalysisFlowDocument("Error: Failed to move analysis data file: " + ex.Message);
                CreateLogEntry(LogLevel.Info, "Failed to move file: " + ex.Message);
            }
            xDataAnalysisInfoCollapsed = false;
        }

        /// <summary>
        /// Moves the generated l5x/xml export file to a user-chosen path. It returns 1 only when
        /// the dialog is cancelled and 0 otherwise, including when the move itself fails.
        /// </summary>
        [RelayCommand]
        private async Task<int> Movel5xFile()
        {
            xl5xExportOpen = false;

            IDialogService diagservice = new ZalleviaDialogService();
            try
            {
                string new_file_path = "";

                FileDialogViewModel vm = new FileDialogViewModel()
                {
                    Title = "Select file for l5x file...",
                    InitialDirectory = Directory.Exists(Path.GetDirectoryName(_actual_ep_export_file_path)) ? Path.GetDirectoryName(_actual_ep_export_file_path) : Path.GetTempPath() + "AP_Tool\\",
                    Filter = "l5x/omron File|*.l5x;*.xml",
                    CheckFileExists = false,
                };

                if (await diagservice.ShowSaveFileDialogAsync(vm) == DialogResult.OK)
                {
                    new_file_path = vm.FileName;
                }
                else
                {
                    // On cancel the panel is reopened and the abort is reported both in the l5x
                    // flow document and in the log.
                    xl5xExportOpen = true;
                    AddToL5XFlowDocument("Info: Move of l5x file was aborted.");
                    CreateLogEntry(LogLevel.Info, "Move of l5x file was aborted.");
                    return 1;
                }

                // This throws if the target already exists or the source is gone. The catch below
                // reports the failure, and _actual_ep_export_file_path keeps its old value.
                File.Move(_actual_ep_export_file_path, new_file_path);

                _actual_ep_export_file_path = new_file_path;

                AddToL5XFlowDocument("Info: l5x file was moved to: " + new_file_path);
                CreateLogEntry(LogLevel.Info, "l5x file was moved to: " + new_file_path);
            }
            catch (Exception ex)
            {
                AddToL5XFlowDocument("Error: Failed to move l5x file: " + ex.Message);
                CreateLogEntry(LogLevel.Error, "Failed to move l5x file: " + ex.Message);
            }

            // Reached after success and after a caught failure, so the panel is always reopened
            // and 0 is returned in both cases.
            xl5xExportOpen = true;
            return 0;
        }

        /// <summary>
        /// Answers the TLS verification prompt by switching the connection option to Unsecure and
        /// re-running UpdateAPSystem with that option.
        /// </summary>
        [RelayCommand]
        private void RestartTLSUnsecure()
        {
            TLSVerificationPending = false;

            ENGTOption = ENGTOption.Unsecure;
            UpdateAPSystem();
        }

        /// <summary>
        /// Dismisses the TLS prompt without changing ENGTOption or reconnecting.
        /// </summary>
        [RelayCommand]
        private void CloseTLS()
        {
            TLSVerificationPending = false;
        }

        //Private Method

        private void ProcessDataUpdate(bool localhost)
        {
            // Polls one round of process data. It reads an uptime value, checks the system state,
            // and then reads input and output images for every module except the master, storing
            // copies on each APModule.
            byte[] buf = null;
            string msg = "";

            try
            {
                // Without a connection the call returns at once, and all module data keeps its
                // previous values.
                if (!ENGPClient.Connected())
                {
                    return;
                }

                // With localhost set, the parameters are read at location 0 instead of through the
                // master index.
                ushort aploc = 0;
                if (!localhost)
                {
                    aploc = _apindexmaster;
                }

                // The uptime is stored only when exactly four bytes come back, written at the slot
                // _pd_counter. This method does not advance that counter.
                if (_engpclient.ReadAPParameter(aploc, 20092, 0, ref buf, ref msg) == 0 && buf != null && buf.Length == 4)
                {
                    PDDataUptime[_pd_counter] = BitConverter.ToUInt32(buf, 0);
                }

                // If the state cannot be read, the whole round is skipped, so process data is
                // never read against an unknown state.
                if (_engpclient.GetAPSystemState(0, ref _ap_systemstate, ref msg) != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to get system state: " + msg);
                    return;
                }

                APSystemState = _ap_systemstate;

                // Process data is only read at system state 3 or higher. Below that, the warning
                // in the else branch is logged instead.
                if (_ap_systemstate >= 3)
                {

                    foreach (APModule item in APList)
                    {
                        if (item.APIndex != _apindexmaster)
                        {
                            int err = 0;

                            // Index 0 and indices of 490 and above are skipped, as is the master
                            // itself, whose index is excluded just above.
                            if (item.APIndex != 0 && (item.APIndex < 490))
                            {
                                // A failed input read increments _online_error_counter and stops
                                // the whole loop, so the modules after it get no update in this
                                // round.
                                if ((err = _engpclient.ReadAPParameter((ushort)(!localhost ? _apindexmaster : 0), 20098, item.APIndex, ref buf, ref msg)) != 0)
                                {
                                    this._online_error_counter++;
                                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20098: " + msg);
                                    break;
                                }
                                else
                                {
                                    // Any successful input read resets the error counter, so it
                                    // only counts consecutive failures.
                                    this._online_error_counter = 0;
                                }
                                
                                if (buf != null)
                                {
                                    // The copy gives each module its own array, independent of
                                    // whatever buf refers to after the next ReadAPParameter call.
                                    byte[] tmpbuf = new byte[buf.Length];
                                    Array.Copy(buf, tmpbuf, buf.Length);
                                    item.ProcessDataIn = tmpbuf;
                                    item.UpdateInputs(tmpbuf);
                                }

                                // A failed output read is only logged. Unlike the input read, it
                                // neither stops the loop nor touches _online_error_counter.
                                if ((err = _engpclient.ReadAPParameter((ushort)(!localhost ? _apindexmaster : 0), 20096, item.APIndex, ref buf, ref msg)) != 0)
                                {
                                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20096: " + msg);
                                }
                                else if (buf != null)
                                {
                                    byte[] tmpbuf = new byte[buf.Length];
                                    Array.Copy(buf, tmpbuf, buf.Length);
                                    item.ProcessDataOut = tmpbuf;
                                    item.UpdateOutputs(tmpbuf);
                                }
                            }
                        }
                    }
                }
                else
                {
                    CreateLogEntry(LogLevel.Warning, string.Format("System state is in state {0}: Not able to exchange process data (in case of EtherCAT, please connect to a plc!).", _ap_systemstate));
                }
            }
            catch (Exception ex)
            {
                CreateLogEntry(LogLevel.Error, "Exception occured: " + ex.Message);
                return;
            }
        }


        /// <summary>
        /// Despite its name, this method is synchronous: it reads each module's input and output
        /// images in parallel, waits for them, then assigns byte and word offsets in list order.
        /// Finally it publishes the InBytes, OutBytes, InWordBytes and OutWordBytes totals and the
        /// module list header text.
        /// </summary>
        private void CalculateEADataAsync(ref List<APModule> tmpList, CancellationToken ct)
        {
            // A cancellation already requested skips everything, including publishing the totals.
            if (ct.IsCancellationRequested) { return; }

            string msg = "";
            ushort outoffset = 0;
            ushort inoffset = 0;

            ushort inwordoffset = 0;
            ushort outwordoffset = 0;

            try
            {
                APModuleCount = tmpList.Count;

                // If the state read fails, the error is only logged, and the decision below uses
                // whatever value _ap_systemstate already held.
                if (_engpclient.GetAPSystemState(0, ref _ap_systemstate, ref msg) != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to get system state: " + msg);
                }

                if (_ap_systemstate >= 3)
                {

                    APSystemState = _ap_systemstate;

                    // The semaphore allows six concurrent reads when ENGxParallel is set, or one
                    // read at a time otherwise.
                    var concurrencySemaphore = new SemaphoreSlim(ENGxParallel ? 6 : 1);

                    try
                    {
                        tasks_ea_data = new List<Task>();

                        foreach (var module in tmpList)
                        {
                            // A slot is taken before each task is started and is released in that
                            // task's finally block, so at most six (or one) reads run at once.
                            concurrencySemaphore.Wait();

                            // Returning here skips the offset calculation and the publishing of
                            // the totals.
                            if (ct.IsCancellationRequested)
                            {
                                return;
                            }

                            // The tasks are started with CancellationToken.None, so each one still
                            // runs and checks ct itself. This way every started task reaches the
                            // finally block that releases its slot.
                            Task newtask = Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    if (ct.IsCancellationRequested) { return; }

                                    int err = 0;
                                    byte[] buf = null;
                                    string errmsg = "";

                                    // Same module filter as in ProcessDataUpdate. Reads always go
                                    // through the master index here, as there is no localhost
                                    // variant.
                                    if (module.APIndex != _apindexmaster && module.APIndex != 0 && (module.APIndex < 490))
                                    {
                                        // A failed read only logs. The module keeps its earlier
                                        // ProcessDataIn or ProcessDataOut value, and that old
                                        // value still counts toward the offsets below.
                                        if ((err = _engpclient.ReadAPParameter(_apindexmaster, 20098, module.APIndex, ref buf, ref errmsg)) != 0)
                                        {
                                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20098: " + errmsg);
                                        }
                                        else if (buf != null)
                                        {
                                            byte[] tmpbuf = new byte[buf.Length];
                                            Array.Copy(buf, tmpbuf, buf.Length);
                                            module.ProcessDataIn = tmpbuf;
                                        }

                                        if ((err = _engpclient.ReadAPParameter(_apindexmaster, 20096, module.APIndex, ref buf, ref errmsg)) != 0)
                                        {
                                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20096: " + errmsg);
                                        }
                                        else if (buf != null)
                                        {
                                            byte[] tmpbuf = new byte[buf.Length];
                                            Array.Copy(buf, tmpbuf, buf.Length);
                                            module.ProcessDataOut = tmpbuf;
                                        }
                                    }
                                    return;
                                }
                                catch (Exception)
                                {
                                    return;
                                }
                                finally
                                {
                                    try
                                    {
                                        concurrencySemaphore.Release();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }, CancellationToken.None);

                            tasks_ea_data.Add(newtask);
                        }

                        try
                        {
                            // Waits at most 5000 ms. On timeout, the number of unfinished tasks is
                            // logged and the offsets are still computed from whatever data is
                            // present at that point.
                            if (!Task.WaitAll(tasks_ea_data.ToArray(), 5000))
                            { 
                            
                                var failingTasks = tasks_ea_data.Where(t => !t.IsCompleted);

                                CreateLogEntry(LogLevel.Error, "CalculateEADataAsync task not finished. Missing tasks: " + failingTasks.Count());
                            }
                        }
                        catch (AggregateException e)
                        {
                            CreateLogEntry(LogLevel.Error, "Task exception for CalculateEADataAsync: " + e.Message);
                        }


                        // If the master is a CC module, both input offsets start at 12 instead of
                        // 0. Output offsets always start at 0.
                        var tmpModule = tmpList?.Where(i => ((i.APIndex == APIndexMaster)))?.FirstOrDefault();

                        if (tmpModule != null && Helper.APHelpers.IsCCModule(tmpModule.ModuleCode))
                        {
                            inoffset += 12;
                            inwordoffset += 12;
                        }

                        // Offsets follow the list order, and modules with no image in a direction
                        // are skipped for that direction. For example, with a CC master, a module
                        // with 3 input bytes gets InOffset 12, and the next module with input data
                        // gets InOffset 15.
                        foreach (var tmp in tmpList)
                        {
                            if (tmp.ProcessDataIn != null)
                            {
                                tmp.InOffset = inoffset;
                                tmp.InOffsetWord = inwordoffset;
                                inoffset += (ushort)tmp.ProcessDataIn.Length;
                                inwordoffset += (ushort)tmp.ProcessDataIn.Length;

                                // Whatever RoundToPadding returns for the running word offset and
                                // 2 is added, so word offsets can include padding that the byte
                                // offsets do not.
                                inwordoffset += Helper.GenericHelpers.RoundToPadding(inwordoffset, 2);
                            }

                            if (tmp.ProcessDataOut != null)
                            {
                                tmp.OutOffset = outoffset;
                                tmp.OutOffsetWord = outwordoffset;
                                outoffset += (ushort)tmp.ProcessDataOut.Length;
                                outwordoffset += (ushort)tmp.ProcessDataOut.Length;
                                outwordoffset += Helper.GenericHelpers.RoundToPadding(outwordoffset, 2);
                            }
                        }
                    }
                    finally
                    {
                        // The semaphore is disposed on every path out of the inner block,
                        // including the early return on cancellation.
                        concurrencySemaphore?.Dispose();
                    }
                }
                else
                {
                    // Below state 3 the local offsets stay 0, so zero totals are published and
                    // shown in the header.
                    CreateLogEntry(LogLevel.Warning, string.Format("System state is in state {0}: Not able to exchange process data (in case of EtherCAT, please connect to a plc!).", _ap_systemstate));
                }

                // The totals are exposed only after all modules have been processed, so bound
                // views never see partial sums.
                OutBytes = outoffset;
                InBytes = inoffset;
                OutWordBytes = outwordoffset;
                InWordBytes = inwordoffset;

                // For example, 5 modules with 27 input bytes and 10 output bytes give "AP module
                // list (Count: 5, In: 27 byte(s), Out: 10 byte(s))".
                ModuleListHeaderInfo = "AP module list (Count: " + APModuleCount.ToString() + ", In: " + InBytes.ToString() + " byte(s), Out: " + OutBytes.ToString() + " byte(s))";
            }
            catch (Exception ex)
            {
                // The exception path returns before the publishing step, so the previously
                // published totals stay in place.
                inoffset = outoffset = 0;
                outwordoffset = inwordoffset = 0;

                CreateLogEntry(LogLevel.Error, "Exception occured: " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Refreshes each module's diagnosis state and text. It returns -1 when there is no
        /// connection, the client error when the status read fails, 1 on an exception and 0 on
        /// success. x_system_changed reports a change in the value of parameter 20001 since the
        /// previous call.
        /// </summary>
        private int DiagnosisUpdate(bool localhost, out bool x_system_changed)
        {
            x_system_changed = false;
            int err = 0;
            APDiagnosticFrame df;
            string msg = "";
            byte[] buffer = null, remanence = null, ap_diag_online_data = null;
            ushort aploc = 0;

            if (this.ENGPClient == null || !this.ENGPClient.Connected())
            {
                return -1;
            }

            if (!localhost)
            {
                aploc = _apindexmaster;
            }

            try
            {
                // The two-byte value is compared with _oldModuleCount. The first call after a
                // change, or the very first call when the stored value differs, reports true and
                // stores the new value.
                if (_engpclient.ReadAPParameter(aploc, 20001, 0, ref remanence, ref msg) == 0)
                {
                    if (remanence != null && remanence.Count() == 2)
                    {
                        if (_oldModuleCount != BitConverter.ToUInt16(remanence, 0))
                        {
                            x_system_changed = true;
                            _oldModuleCount = BitConverter.ToUInt16(remanence, 0);
                        }
                    }
                }

                // Parameter 20196 returns one status byte per AP index, so a failed read leaves
                // all module diagnoses unchanged.
                if ((err = _engpclient.ReadAPParameter(aploc, 20196, 0, ref buffer, ref msg)) != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20196: " + msg);
                    return err;
                }

                foreach (APModule item in APList)
                {
                    string diagtext = "";
                    string diagtextext = "";
                    string diag_guidelines = "";

                    List<KeyValuePair<ushort, string>> lst_diagnostic_trace_rows = null;

                    // A module whose index lies beyond the returned bytes goes to the else branch
                    // below.
                    if (item.APIndex < buffer.Count())
                    {
                        // Present, Error, Warning, Maintenance and Info are all read from this
                        // byte on DiagState.
                        item.DiagState.Complete = buffer[item.APIndex];

                        if (!item.DiagState.Present)
                        {
                            diagtext += "Module lost.\r\n";
                            diagtextext += "Module lost.\r\n";
                        }

                        // Only if any of the four lowest bits is set is a detailed frame fetched.
                        // Otherwise the text is just "Module lost." when the module is absent, or
                        // empty.
                        if ((item.DiagState.Complete & 0xF) > 0)
                        {
                            APModule modulemaster = APList.FirstOrDefault(e => e.APIndex == this._apindexmaster);

                            // The detailed frame is taken from parameter 20195 when the master is
                            // a PN ERTEC master module and that read succeeds. If not,
                            // GetFullDiagImage is tried, and if that also fails, a generic text is
                            // chosen from the status flags.
                            if (modulemaster != null && Helper.APHelpers.IsAPPNErtecMasterModule(modulemaster.ModuleCode) && _engpclient.ReadAPParameter(aploc, 20195, item.APIndex, ref ap_diag_online_data, ref msg) == 0)
                            {
                                if (APDiagnosticHandling.ReadDiagnosticFrame(ap_diag_online_data, out df, out msg) == 0)
                                {
                                    string diagTempStr = "";
                                    string diagGudelineTempStr = "";

                                    if (APDiagnosticHandling.ConvertDiagnosticFrameToText(df, out diagTempStr, out lst_diagnostic_trace_rows, out diagGudelineTempStr, out msg, ParentModel?.APDiagnosticIds) != 0)
                                    {
                                        diagtextext += "Failed to read full diagnostic frame.";
                                        diagtext += "Failed to read full diagnostic frame.";
                                    }
                                    else
                                    {
                                        // For IO-Link modules the frame text is kept out of
                                        // diagtext. Their text is built from the per-port trace
                                        // rows further down instead.
                                        if (!Helper.APHelpers.IsIOLModule(item.ModuleCode) && !item.IOLinkSupport)
                                        {
                                            diagtext += diagTempStr;
                                        }

                                        diag_guidelines += diagGudelineTempStr;
                                    }
                                }
                                else
                                {
                                    diagtext += "Failed to read full diagnostic frame.";
                                    diagtextext += "Failed to read full diagnostic frame.";
                                }
                            }
                            else if (_engpclient.GetFullDiagImage(item.APIndex, out ap_diag_online_data, out msg) == 0)
                            {
                                if (APDiagnosticHandling.ReadDiagnosticFrame(ap_diag_online_data, out df, out msg) == 0)
                                {
                                    string diagTempStr = "";
                                    string diagGudelineTempStr = "";

                                    if (APDiagnosticHandling.ConvertDiagnosticFrameToText(df, out diagTempStr, out lst_diagnostic_trace_rows, out diagGudelineTempStr, out msg, ParentModel?.APDiagnosticIds) != 0)
                                    {
                                        diagtextext += "Failed to read full diagnostic frame.";
                                        diagtext += "Failed to read full diagnostic frame.";
                                    }
                                    else
                                    {
                                        if (!Helper.APHelpers.IsIOLModule(item.ModuleCode) && !item.IOLinkSupport)
                                        {
                                            diagtext += diagTempStr;
                                        }

                                        diag_guidelines += diagGudelineTempStr;
                                    }
                                }
                                else
                                {
                                    diagtext += "Failed to read full diagnostic frame. ";
                                    diagtextext += "Failed to read full diagnostic frame. ";
                                }
                            }
                            else if (item.DiagState.Error)
                            {
                                // Only the first set flag, in the order Error, Warning,
                                // Maintenance, Info, produces text, without a number.
                                diagtext += "Error (no. ?) present.";
                                diagtextext += "Error (no. ?) present.";
                            }
                            else if (item.DiagState.Warning)
                            {
                                diagtext += "Warning (no. ?) present.";
                                diagtextext += "Warning (no. ?) present.";
                            }
                            else if (item.DiagState.Maintenance)
                            {
                                diagtext += "Maintenance (no. ?) present.";
                                diagtextext += "Maintenance (no. ?) present.";
                            }
                            else if (item.DiagState.Info)
                            {
                                diagtext += "Info (no. ?) present.";
                                diagtextext += "Info (no. ?) present.";
                            }
                        }

                        // For IO-Link modules the text starts from diagtextext, which holds only
                        // the lost and failure notes and never the frame text itself.
                        if (Helper.APHelpers.IsIOLModule(item.ModuleCode) || item.IOLinkSupport)
                        {
                            item.DiagnosisText = diagtextext;

                            // The text of every device is cleared, so only the rows from this
                            // round remain.
                            foreach (var dev in item.IOLDeviceList)
                            {
                                dev.DiagnosisText = "";
                            }

                            if (lst_diagnostic_trace_rows != null)
                            {
                                foreach (var entry in lst_diagnostic_trace_rows)
                                {
                                    // Row key 0 belongs to the module itself, and key k belongs to
                                    // device k-1. For example, with four devices, key 3 goes to
                                    // IOLDeviceList[2], while key 5 has no device and falls back
                                    // to the module text.
                                    if (entry.Key == 0)
                                    {
                                        if (item.DiagnosisText != "")
                                            item.DiagnosisText += Environment.NewLine;
                                        item.DiagnosisText += entry.Value;
                                    }
                                    else if (item.IOLDeviceList != null && item.IOLDeviceList.Count() >= entry.Key)
                                    {
                                        // Each row is appended on its own line; a line break is
                                        // added only if the text is not empty.
                                        if (item.IOLDeviceList[entry.Key - 1].DiagnosisText != "")
                                            item.IOLDeviceList[entry.Key - 1].DiagnosisText += Environment.NewLine;
                                        item.IOLDeviceList[entry.Key - 1].DiagnosisText += entry.Value;
                                    }
                                    else
                                    {
                                        if (item.DiagnosisText != "")
                                            item.DiagnosisText += Environment.NewLine;
                                        item.DiagnosisText += entry.Value;
                                    }
                                }
                            }
                        }
                        else
                        {
                            item.DiagnosisText = diagtext;
                        }

                        // Guidelines replace DiagnosisTextExt only when new ones exist, so an
                        // empty round keeps the previous guideline text.
                        if (diag_guidelines != "")
                        {
                            item.DiagnosisTextExt = "Guidelines:\n" + diag_guidelines;
                        }
                    }
                    else
                    {
                        // Only visible modules are marked as lost when the status buffer has no
                        // byte for their index.
                        if(item.Visible)
                        {
                            item.DiagState.Present = false;
                            item.DiagnosisText = "Module lost.\r\n";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so modules after the failing one keep their
                // previous diagnosis for this round.
                CreateLogEntry(LogLevel.Error, "Exception occured: " + ex.Message);
                return 1;
            }


            return 0;
        }

    }
}

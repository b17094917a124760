/*
 * Scans an AP system over the engineering port and fills APList with one APModule for each module
 * it finds. UpdateAPSystem opens the port and reads master parameters for the master index, module
 * count and module status. It then reads each module, either in parallel tasks limited by a
 * semaphore or one after the other, and adds IO-Link (SMI) details, datasheets, EA data, topology
 * from JSON and svg files, and finally diagnosis, trace and CRC. StartUpdateUi runs first on the
 * UI thread to empty the list. Failures while connecting or reading the master call StopUpdateUi
 * and return 1, and a scan that reaches the end returns 0. The fields _apindexmaster,
 * topology_json_data, topology_svg_data, t_files and the token source carry state between the
 * steps and the background tasks.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using CommunityToolkit.Mvvm.ComponentModel;
using Zallevia.CustomWindow;
using ENGPv2_Handling;
using Json_Handling;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xaml;
using static AP_Tool.Helper.APHelpers;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace AP_Tool.ViewModels
{
    /// <summary>
    /// ViewModel class for managing AP network modules and their interactions.
    /// </summary>
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// Updates the current AP system asynchronously.
        /// </summary>
        public async Task<int> UpdateAPSystem(bool slow, bool parallel)
        {
            // The IO-Link setting is copied into a local so this run can switch IO-Link off
            // (gateway access, cable check, failed SMI connect, slow mode). The SMI close after
            // the scan tests this local, not the property, and the property itself is also changed
            // in some of those cases.
            bool activate_io_link = ActivateIOLink;

            try
            {
                // Cancellation token
                bool engtViaGD = false;
                // xENGTviaGD is reset on every scan and set again only when parameter 20123 of
                // index 0 can be read. The local engtViaGD is decided later, from the length of
                // the module status parameter.
                xENGTviaGD = false;
                // A new token source is created for each scan. The token goes to the topology,
                // SMI, datasheet and diagnosis steps and is checked at several points, where a
                // cancel returns 1.
                tokenSourceUpdateAPSystem = new CancellationTokenSource();
                var token = tokenSourceUpdateAPSystem.Token;

                // Timer for duration
                sw_update_ap_system = new Stopwatch();
                // The stopwatch runs over the whole scan. Its elapsed time is logged after the
                // module tasks, at the datasheet wait and at the end.
                sw_update_ap_system.Start();

                // Declare variables
                topology_json_data = null;
                // Topology data from an earlier scan is dropped, so the parsing step only sees
                // what this scan reads. A null value there means that file was not read.
                topology_svg_data = null;
                string msg = "";

                // Clear list content for updating
                ConcurrentBag<APModule> copyListConcurrent = new ConcurrentBag<APModule>();
                // copyListConcurrent collects modules from the parallel tasks in no set order.
                // copyList is the list the later steps (SMI, datasheets, EA, topology) change, and
                // it finally becomes APList.
                List<APModule> copyList = new List<APModule>();

                // A system of one module: its list is shown and the port closed on the UI thread.
                void UpdateUi_SEM()
                {
                    // Run through Dispatcher.Invoke, so APList is replaced on the UI thread before
                    // the port is closed and the waiting state ends.
                    APList = new ObservableCollection<APModule>(copyListConcurrent);
                    _engpclient.Close();
                    StopUpdateUi();
                }

                // The scanned modules, in APIndex order, replace the modules shown so far.
                void MixedActions()
                {
                    APList = new ObservableCollection<APModule>(copyList);
                }

                byte[]? tempData = null;
                // t_files stays null unless the parallel path starts the topology file task. The
                // wait before topology parsing is skipped when it is null.
                t_files = null;

                // Online, CRC logging and health analysis are switched off before the port is
                // opened for the scan. The 400 ms pause follows only when at least one of them was
                // on.
                if (Online || CRCLog || HealthAnalysisStatus)
                {
                    Online = false;
                    CRCLog = false;
                    HealthAnalysisStatus = false;
                    Thread.Sleep(400);
                }

                // Stop diagnosis update and other timers for request queue
                if (Application.Current != null)
                    await Application.Current.Dispatcher.BeginInvoke((Action)StartUpdateUi);

                if (SelectedItem != null)
                {
                    var range = SelectedItem.APIndex;
                }

                try
                {
                    // Open engineering port
                    var ret_engt = _engpclient.Init(DevMode, ref msg, ENGTOption, ref certificationInfo);
                    // Init returns 0 on success and fills msg and certificationInfo through ref.
                    // Any other result stops the waiting view, logs an error and ends the scan
                    // with 1.
                    if (ret_engt != 0)
                    {
                        if (Application.Current != null)
                            await Application.Current.Dispatcher.BeginInvoke((Action)StopUpdateUi);

                        CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + msg);

                        // Result 15 is the only one handled further: the certificate data returned
                        // by Init is copied into X509Information and TLSVerificationPending is
                        // set. The scan still returns 1.
                        if (ret_engt == 15) // Certificate verification pending
                        {
                            X509Information = new X509CertificationData();
                            x509Information.CertificateIssuer = certificationInfo.issuer;
                            x509Information.CertificateSubject = certificationInfo.subject;
                            x509Information.CertificateValidationErrorCode = certificationInfo.validation_error_code;
                            x509Information.CertificateValidationErrorString = certificationInfo.validation_error_string;
                            TLSVerificationPending = true;
                        }

                        return 1;
                    }

                    // master_option stays 0 when parameter 20000 of index 0 cannot be read or is
                    // not exactly 4 bytes long. It is read with BitConverter in machine byte order
                    // and is only used for the master type checks.
                    uint master_option = 0;
                    if (_engpclient.ReadAPParameter(0, 20000, 0, ref tempData, ref msg) == 0 &&
                        tempData != null && tempData.Count() == 4)
                    {
                        master_option = BitConverter.ToUInt32(tempData, 0);
                    }

                    // A successful 4-byte read of parameter 20123 sets xENGTviaGD and turns
                    // IO-Link off, both for this scan and in the property. Buffer size and IO-Link
                    // are decided from the master type only when this read fails.
                    if (_engpclient.ReadAPParameter(0, 20123, 0, ref tempData, ref msg) == 0 &&
                        tempData != null && tempData.Count() == 4)
                    {
                        xENGTviaGD = true;
                        activate_io_link = false;
                        ActivateIOLink = false;
                    }
                    else
                    { 
                        // For a master that IsECModule accepts, parallel engineering access is
                        // turned off, which later gives the module loop a single slot, and the
                        // port's maximum buffer size is limited to 1414. For any other master the
                        // limit is set to UInt32.MaxValue.
                        if (IsECModule((int)master_option))
                        {
                            ENGxParallel = false;
                            _engpclient.OverwriteMaxBufferSizeTemporary(1414);
                        }
                        else
                        {
                            _engpclient.OverwriteMaxBufferSizeTemporary(UInt32.MaxValue);
                        }
                        // Check if CTED Master and EP-Cable in use /20093
                        if (IsCTEDMasterModule((int)master_option))
                        {
                            // For a master that IsCTEDMasterModule accepts, IO-Link is switched
                            // off when the first byte of parameter 20093 is below 2. If the read
                            // fails, the current setting stays. Other masters take IO-Link from
                            // the app settings, or false when there is no ParentModel.
                            if (_engpclient.ReadAPParameter(0, 20093, 0, ref tempData, ref msg) == 0 &&
                                    tempData != null && tempData.Count() > 0 &&
                                    tempData[0] < 2)
                            {
                                activate_io_link = false;
                                ActivateIOLink = false;
                            }
                        }
                        else
                        {
                            ActivateIOLink = ParentModel != null ? ParentModel.AppSettings_I.ActivateIOLink : false;
                            activate_io_link = ActivateIOLink;
                        }
                    }

                    // The master's AP index comes from parameter 20102 of index 0 as two bytes. If
                    // the read fails or gives another length, it is retried once after 2 s. If the
                    // retry also gives no 2-byte value, FallbackGetMasterAddress is used, and 0
                    // from it ends the scan. If the retry read itself fails, _apindexmaster keeps
                    // its current value.
                    if (_engpclient.ReadAPParameter(0, 20102, 0, ref tempData, ref msg) == 0)
                    {
                        if (tempData != null && tempData.Count() == 2)
                            _apindexmaster = BitConverter.ToUInt16(tempData, 0);
                        else
                        {
                            Thread.Sleep(2000);
                            // Retry after 2 seconds...
                            if (_engpclient.ReadAPParameter(0, 20102, 0, ref tempData, ref msg) == 0)
                            {
                                if (tempData != null && tempData.Count() == 2)
                                    _apindexmaster = BitConverter.ToUInt16(tempData, 0);
                                else
                                {
                                    CreateLogEntry(LogLevel.Info, "Try the old way to find ap master. Maybe ENGT failure: " + msg);
                                    _apindexmaster = FallbackGetMasterAddress();
                                    if (_apindexmaster == 0)
                                    {
                                        _engpclient.Close();

                                        if (Application.Current != null)
                                            await Application.Current.Dispatcher.BeginInvoke((Action)StopUpdateUi);

                                        return 1;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(2000);
                        // Retry after 2 seconds...
                        if (_engpclient.ReadAPParameter(0, 20102, 0, ref tempData, ref msg) == 0)
                        {
                            if (tempData != null && tempData.Count() == 2)
                                _apindexmaster = BitConverter.ToUInt16(tempData, 0);
                            else
                            {
                                CreateLogEntry(LogLevel.Info, "Try the old way to find ap master...");
                                _apindexmaster = FallbackGetMasterAddress();
                                if (_apindexmaster == 0)
                                {
                                    _engpclient.Close();

                                    if (Application.Current != null)
                                        Application.Current.Dispatcher.Invoke(StopUpdateUi);

                                    return 1;
                                }
                            }
                        }
                    }

                    // Index 511 is handled as a system of one module: only index 0 is read, shown
                    // and the port closed. The method then returns 1 as on the other early exits,
                    // and topology, datasheets and diagnosis are skipped.
                    if (_apindexmaster == 511)
                    {
                        // The module built here is replaced by the out parameter of
                        // GetModuleInfos.
                        APModule module = new APModule(ENGPClient, this);
                        GetModuleInfos(0, out module, slow);
                        copyListConcurrent.Add(module);

                        if (Application.Current != null)
                            Application.Current.Dispatcher.Invoke(UpdateUi_SEM);
                        else
                        {
                            APList = new ObservableCollection<APModule>(copyListConcurrent);
                            _engpclient.Close();
                        }

                        return 1;
                    }

                    // Check for control module
                    if (_apindexmaster != 1 && _apindexmaster != 500 && _apindexmaster != 502 && _apindexmaster >= _apmodulesmax)
                    {
                        // Reached when the master index is none of 1, 500 or 502 and is not below
                        // _apmodulesmax. The fallback address then replaces it, and 0 from the
                        // fallback ends the scan.
                        CreateLogEntry(LogLevel.Info, "Try the old way to find ap master...");
                        _apindexmaster = FallbackGetMasterAddress();
                        if (_apindexmaster == 0)
                        {
                            _engpclient.Close();

                            if (Application.Current != null)
                                Application.Current.Dispatcher.Invoke(StopUpdateUi);

                            return 1;
                        }
                    }

                    // Get number of available ap modules
                    if (_engpclient.ReadAPParameter(_apindexmaster, 20001, 0, ref tempData, ref msg) != 0)
                    {
                        // Parameter 20001 of the master gives the module count, which includes the
                        // master. A failed read closes the port and ends with 1.
                        _engpclient.Close();

                        if (Application.Current != null)
                            Application.Current.Dispatcher.Invoke(StopUpdateUi);

                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20001 (APModuleCount): " + msg);
                        return 1;
                    }

                    // tmpModuleCount stays 0 when the value is not 2 bytes long. The loops below
                    // then read no modules unless the module status parameter makes engtViaGD
                    // true.
                    UInt16 tmpModuleCount = 0;
                    if (tempData != null && tempData.Length == 2)
                    {
                        // 2 bytes for module count / containing master!
                        tmpModuleCount = BitConverter.ToUInt16(tempData, 0);
                        _oldModuleCount = tmpModuleCount; // remember it due to first download result override...
                    }

                    // Counts above 500 end the scan with 1 before any module is read.
                    if (tmpModuleCount > 500)
                    {
                        CreateLogEntry(LogLevel.Info, "System contains more than 500 modules (Parameter 20001 of AP Index " + _apindexmaster.ToString() + "). Skip scan...");

                        if (Application.Current != null)
                            Application.Current.Dispatcher.Invoke(StopUpdateUi);

                        return 1;
                    }
                    
                    // Check for maximum parallel accessess
                    if (_engpclient.ReadAPParameter(_apindexmaster, 20011, 0, ref tempData, ref msg) != 0)
                    {
                        _engpclient.Close();

                        if (Application.Current != null)
                            Application.Current.Dispatcher.Invoke(StopUpdateUi);

                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20011 (libAPVersion) of master module: " + msg);
                        return 1;
                    }

                    try
                    {
                        // Parameter 20011 of the master is read as an ASCII version string. The
                        // SMI client gets 10 parallel accesses only when IsVersionEqualLater
                        // accepts it against v1.100.14 and the master is not an EC module;
                        // otherwise it gets 1. An exception in this step is ignored and the
                        // earlier limit stays.
                        bool ecModule = IsECModule((int)master_option);
                        if (!GenHelpers.IsVersionEqualLater(Encoding.ASCII.GetString(tempData, 0, tempData.Length), "v1.100.14") || ecModule)
                        {
                            SMIClient.SetMaximumParallelAccess(1);
                        }
                        else
                        {
                            SMIClient.SetMaximumParallelAccess(10);
                        }
                    }
                    catch { }

                    // Read 20196 (Module status)
                    byte[]? moduleStatus = null;
                    
                    // Parameter 20196 is copied into moduleStatus, which the bit tests below index
                    // by AP index. When it has more than tmpModuleCount + 1 bytes, engtViaGD is
                    // set and the loops run over moduleStatus.Length - 1 entries instead of the
                    // count. For example, count 8 with 12 status bytes gives 11 loop passes.
                    if (_engpclient.ReadAPParameter(_apindexmaster, 20196, 0, ref tempData, ref msg) == 0)
                    {
                        // Parameter 20196 contains modules...
                        moduleStatus = new byte[tempData.Length];
                        Array.Copy(tempData, moduleStatus, tempData.Length);

                        if (moduleStatus.Length > tmpModuleCount + 1)
                            engtViaGD = true;
                    }

                    // With master 502 the count is forced to 1, so without engtViaGD only i = 0
                    // runs, and that maps to the master index itself.
                    if (_apindexmaster == 502)
                    {
                        // emergency switch...
                        tmpModuleCount = 1;
                    }

                    // For parallel scanning...
                    if (parallel)
                    {
                        // With ENGxParallel the semaphore has 6 free slots, otherwise 1. The
                        // maximum of 10 only bounds Release: a Release past it throws
                        // SemaphoreFullException.
                        int parallel_accesses = ENGxParallel ? 6 : 1;
                        var concurrencySemaphore = new Semaphore(parallel_accesses, 10);
                        tasks_module_infos = new List<Task<int>>();

                        // One slot is taken here for the topology file task, which gives it back
                        // when it ends; with one access the module loop waits for it. An
                        // emergency stop master starts no such task, so no slot is taken.
                        if (concurrencySemaphore is not null && _apindexmaster != 502)
                            concurrencySemaphore.WaitOne();

                        // Get topology files only, when it is no emergency stop module!
                        if (_apindexmaster != 502)
                        {
                            // In parallel start get topology files task, off any UI context
                            t_files = Task.Run(() => ReadApTopologyFilesAsync(concurrencySemaphore, token));
                        }

                        // Example without engtViaGD: a count of 9 with master 1 gives i = 0..8 and
                        // AP indices 1..9. With master 500, i = 0 reads index 500 and i = 1..8
                        // read indices 1..8. With engtViaGD, moduleStatus[i + 1] is tested, so
                        // status byte 0 never causes a skip.
                        for (UInt16 i = 0; i < (engtViaGD ? moduleStatus.Length - 1 : tmpModuleCount); i++)
                        {
                            // Parallelized: Obtaining module info (channels, modes, etc.) for master and each module (9 including master)
                            if (engtViaGD && (moduleStatus[i + 1] & 0x20) > 0)
                            {
                                // Skip module when not present
                                continue;
                            }

                            // Each module waits for a free slot before its task starts, so at most
                            // the semaphore's slots run at once, counting the one the topology
                            // task holds.
                            if (concurrencySemaphore is not null)
                            {
                                try
                                {
                                    concurrencySemaphore.WaitOne();
                                }
                                catch (OperationCanceledException)
                                {
                                    break;
                                }
                            }
                            // The token is checked after a slot is taken. On cancel no further
                            // tasks start, and the tasks already started are still awaited below.
                            if (token.IsCancellationRequested)
                                break;
                            ushort apindex = 0;
                            if (_apindexmaster != 500 && _apindexmaster != 502)
                                apindex = (UInt16)(i + 1); // Start with 1 when not MQTT or MODUS-RTU module
                            else
                            {
                                apindex = i; // Start with 0 when MQTT or MODUS-RTU module
                                if (i == 0) apindex = _apindexmaster;
                            }

                            // Background task for each module (local variable are captured automatically).
                            // It is started without the token, so a cancel cannot drop it before it
                            // gives its slot back.
                            var t = Task.Run(() =>
                            {
                                // Unsignaled until here
                                GetModuleInfos(apindex, out APModule module, slow);
                                // The bag takes concurrent Add calls from all tasks. The slot is
                                // given back only after the module is stored, which lets the loop
                                // start the next task.
                                copyListConcurrent.Add(module);
                                concurrencySemaphore.Release();
                                return 0;
                            });

                            tasks_module_infos.Add(t);
                        }

                        // Wait for all tasks are completed!
                        try
                        {
                            await Task.WhenAll(tasks_module_infos);
                            // The logged duration is the time since the scan started, not the time
                            // of the module tasks alone.
                            CreateLogEntry(LogLevel.Debug, $"tasks_module_infos Duration: {sw_update_ap_system.Elapsed:ss\\.fff} sec");
                        }
                        catch (OperationCanceledException)
                        {
                            return 1;
                        }
                        catch (AggregateException ex)
                        {
                            CreateLogEntry(LogLevel.Error, "Task exception for full diagnosis image: " + ex.Message);
                        }

                        if (token.IsCancellationRequested)
                            return 1;

                        // ConcurrentBag copyListConcurrent is using an unordered list of modules...
                        copyList = new List<APModule>(copyListConcurrent);

                        // SMI check
                        if (!slow)
                        {
                            // The SMI client is connected only in a scan that is not slow and has
                            // IO-Link on. A failed Init or any exception turns IO-Link off for the
                            // rest of the scan, so no SMI infos are read and the SMI close after
                            // the scan is skipped.
                            try
                            {
                                if (activate_io_link && SMIClient.Init(DevMode, out msg) != 0)
                                {
                                    CreateLogEntry(LogLevel.Error, "Failed to connect to SMI master: " + msg);
                                    activate_io_link = false;
                                }
                            }
                            catch 
                            {
                                activate_io_link = false;
                            }
                        }
                        else
                        {
                            activate_io_link = false;
                        }

                        // Calling GetModuleSMIInfos consecutive with parallel connections - NOT possible within loop above
                        if (activate_io_link)
                        {
                            // SMI infos are read one module at a time, after all module tasks have
                            // ended, for modules whose code IsIOLModule accepts or that report
                            // IOLinkSupport. The token is checked before each one.
                            for (int i = 0; i < copyList.Count; i++)
                            {
                                if (IsIOLModule(copyList[i].ModuleCode) || copyList[i].IOLinkSupport)
                                {
                                    var iol = copyList[i];
                                    if (token.IsCancellationRequested)
                                        return 1;

                                    GetModuleSMIInfos(iol.APIndex, ref iol, token);
                                }
                            }
                        }

                        // Correct list at the end
                        try
                        {
                            // Sorting by APIndex gives the order that the later steps and the UI
                            // list use, since the bag's order is arbitrary.
                            copyList = copyList.OrderBy(e => e.APIndex).ToList();
                        }
                        catch
                        {
                            try
                            {
                                copyList = copyList.OrderBy(e => e.APIndex).ToList();
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        // Same index mapping and skip rule as in the parallel loop, but each
                        // module is read, checked and shown in turn on this thread.
                        for (UInt16 i = 0; i < (engtViaGD ? moduleStatus.Length - 1 : tmpModuleCount); i++)
                        {
                            if (engtViaGD && (moduleStatus[i + 1] & 0x20) > 0)
                            {
                                // Skip module when not present
                                continue;
                            }
                            // Non-parallel...
                            // Obtaining module info (channels, modes, etc.) for master and each module (9 including master)
                            UInt16 apindex = 0;
                            if (_apindexmaster != 500 && _apindexmaster != 502)
                                apindex = (UInt16)(i + 1); // Start with 1 when not MQTT or MODUS-RTU module
                            else
                            {
                                apindex = i; // Start with 0 when MQTT or MODUS-RTU module
                                if (i == 0) apindex = _apindexmaster;
                            }

                            APModule module = new APModule(this);
                            GetModuleInfos(apindex, out module, slow);

                            // Just get error state when engineering port has been interrupted/not been accessible...
                            if (moduleStatus != null && moduleStatus.Length > apindex && !Convert.ToBoolean((moduleStatus[apindex] >> 6) & 0x01))
                            {
                                // Bit 6 (0x40) of the module's own status byte must be set for the
                                // module to keep its present state; a clear bit marks it not
                                // present. With no status array, or an index past its end, the
                                // state stays as GetModuleInfos set it.
                                module.DiagState.Present = false;
                            }

                            // In the emergency operation case the view model and the module are
                            // flagged and the module is marked as in error. Its text is then built
                            // from the full diagnostic frame, and the guidelines go to
                            // DiagnosisTextExt under a heading.
                            if (apindex == 502) // Emergency operation
                            {
                                // Individual channels are not accessible - ONLY show emergency switch operational state:
                                EmergencyOperation = true;
                                module.EmergencyOperation = true;
                                module.DiagState.Error = true;

                                // A failed GetFullDiagImage adds no text. A failed frame read or
                                // text conversion appends a fixed message to DiagnosisText.
                                if (_engpclient.GetFullDiagImage(apindex, out tempData, out msg) == 0)
                                {
                                    // Read diagnosis
                                    APDiagnosticFrame diag;
                                    if (APDiagnosticHandling.ReadDiagnosticFrame(tempData, out diag, out msg) == 0)
                                    {
                                        var _diag = "";
                                        var guidelines = "";
                                        List<KeyValuePair<ushort, string>> allDiags;
                                        if (APDiagnosticHandling.ConvertDiagnosticFrameToText(diag, out _diag, out allDiags, out guidelines, out msg, ParentModel != null && ParentModel.APDiagnosticIds != null ? ParentModel.APDiagnosticIds : null) == 0)
                                        {
                                            module.DiagnosisText += _diag;
                                            if (guidelines != "")
                                            {
                                                module.DiagnosisTextExt = "Guidelines:\n" + guidelines;
                                            }
                                        }
                                        else
                                        {
                                            module.DiagnosisText += "Failed to read full diagnostic frame.";
                                        }
                                    }
                                    else
                                    {
                                        module.DiagnosisText += "Failed to read full diagnostic frame. ";
                                    }
                                }
                            }

                            // The module goes into copyList for the later steps and, on the UI
                            // thread, straight into APList, which StartUpdateUi emptied, so
                            // modules appear as they are read. MixedActions later replaces APList
                            // with copyList.
                            copyList.Add(module);
                            // Updating UI...
                            if (Application.Current != null)
                                Application.Current.Dispatcher.Invoke(() => { APList.Add(module); });
                        }

                        // Get topology file content
                        if (ENGPClient.ReadAPFile(_apindexmaster, (ushort)APFileKind.APFK_Topology, out topology_json_data, out msg, true, token) != 0)
                        {
                            // In the sequential path both topology files are read here, after the
                            // modules and with the token. A failed read logs an error and leaves
                            // the data null, so that file is not parsed.
                            CreateLogEntry(LogLevel.Error, "Failed to read AP topology file: " + msg);
                            topology_json_data = null;
                        }

                        // Get topology visualization file content
                        if (ENGPClient.ReadAPFile(_apindexmaster, (ushort)APFileKind.APFK_TopoVisuSvg, out topology_svg_data, out msg, true, token) != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP topology svg file: " + msg);
                            topology_svg_data = null;
                        }

                        // SMI check
                        if (!slow)
                        {
                            // Same SMI connect rule as in the parallel path.
                            try
                            {
                                if (activate_io_link && SMIClient.Init(DevMode, out msg) != 0)
                                {
                                    CreateLogEntry(LogLevel.Error, "Failed to connect to SMI master: " + msg);
                                    activate_io_link = false;
                                }
                            }
                            catch
                            {
                                activate_io_link = false;
                            }
                        }
                        else
                        {
                            activate_io_link = false;
                        }

                        // Get SMI Infos
                        if (activate_io_link)
                        {
                            // Here SMI infos are read after the topology files, with the same
                            // module selection and cancel check as in the parallel path.
                            for (int i = 0; i < copyList.Count; i++)
                            {
                                if (IsIOLModule(copyList[i].ModuleCode) || copyList[i].IOLinkSupport)
                                {
                                    var iol = copyList[i];
                                    if (token.IsCancellationRequested)
                                        return 1;

                                    GetModuleSMIInfos(iol.APIndex, ref iol, token);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the port setup or the module reads closes the engineering
                    // port, and the SMI client if IO-Link was still on. It then stops the waiting
                    // view and returns 1.
                    CreateLogEntry(LogLevel.Error, "Exception occured at UpdateMethod method: " + ex.Message);
                    _engpclient.Close();
                    if (activate_io_link)
                        _smiClient?.Close();

                    if (Application.Current != null)
                        Application.Current.Dispatcher.Invoke(StopUpdateUi);

                    return 1;
                }

                // Download datasheets
                t_apdd = null;
                // No datasheets are fetched for master 502. In a parallel scan they load in the
                // background task t_apdd, which is awaited only before ParseAPDDFiles, so the EA
                // calculation can run alongside it. In a sequential scan they are loaded before
                // CalculateEADataAsync runs.
                if (_apindexmaster != 502)
                {
                    if (parallel)
                    {
                        // Get APDD file OnlyAddress, when it is no emergency stop module!
                        t_apdd = Task.Factory.StartNew(() => GetAPDDFiles(copyList, token), token);
                    }
                    else
                        GetAPDDFiles(copyList, token);
                }

                // Calc EA from datasheet
                CalculateEADataAsync(ref copyList, token);

                // Check for topology logical addresses...
                if (_apindexmaster != 500 && _apindexmaster != 502)
                {
                    // Topology is applied only when the master index is neither 500 nor 502. A
                    // started topology task is given 10 s; after a timeout, parsing goes on with
                    // the current contents of topology_json_data and topology_svg_data.
                    try
                    {
                        if (t_files != null)
                        {
                            try
                            {
                                if (!t_files.Wait(10_000))
                                {
                                    CreateLogEntry(LogLevel.Error, "Topology file task not finished.");
                                }
                            }
                            catch (AggregateException ex)
                            {
                                CreateLogEntry(LogLevel.Error, "Task exception for topology file task: " + ex.Message);
                            }
                        }

                        // Parse topology file...
                        if (topology_json_data != null)
                        {
                            try
                            {
                                // The file goes to AP_Tool in the temp folder, with the instance
                                // number in three digits: instance 7 gives topology_007.json. A
                                // failed delete is ignored, and WriteAllBytes overwrites an
                                // existing file anyway.
                                if (System.IO.File.Exists(Path.GetTempPath() + "AP_Tool\\" + $"topology_{InstanceNumber:D3}.json"))
                                {
                                    System.IO.File.Delete(Path.GetTempPath() + "AP_Tool\\" + $"topology_{InstanceNumber:D3}.json");
                                }
                            }
                            catch { }

                            System.IO.File.WriteAllBytes(Path.GetTempPath() + "AP_Tool\\" + $"topology_{InstanceNumber:D3}.json", topology_json_data);

                            Topology_Handler topo = new Topology_Handler();
                            object? topology = null;
                            int version = -1;
                            // ReadTopologyArray returns the topology object and its version.
                            // Versions 0 and 1 are cast to APTopology_v1, 2 and up to
                            // APTopology_v2, and a negative version with a non-null object is not
                            // used.
                            topo.ReadTopologyArray(topology_json_data, out topology, out version, out msg);

                            if (topology == null)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to parse AP topology File: " + msg);
                            }
                            else if (version < 2 && version >= 0)
                            {
                                // Each topology step changes copyList through ref. The v2 steps
                                // run in another order and add GetProxyModules first and
                                // GetHiddenPUs last.
                                APTopology_v1 topo1 = (APTopology_v1)topology;
                                SetTopology(topo1, ref copyList);
                                CableLengthVisible(topo1, ref copyList);
                                GetNeighbors(topo1, ref copyList);
                            }
                            else if (version >= 2)
                            {
                                APTopology_v2 topo2 = (APTopology_v2)topology;
                                GetProxyModules(ref copyList);
                                GetTopology(topo2, ref copyList);
                                GetNeighbors(topo2, ref copyList);
                                CableLengthVisible(topo2, ref copyList);
                                GetHiddenPUs(ref copyList);
                            }
                        }

                        // Parse topology visualization (Svg) file...
                        if (topology_svg_data != null)
                        {
                            try
                            {
                                if (System.IO.File.Exists(Path.GetTempPath() + "AP_Tool\\" + $"ap_topology_{InstanceNumber:D3}.svg"))
                                {
                                    System.IO.File.Delete(Path.GetTempPath() + "AP_Tool\\" + $"ap_topology_{InstanceNumber:D3}.svg");
                                }
                            }
                            catch { }

                            System.IO.File.WriteAllBytes(Path.GetTempPath() + "AP_Tool\\" + $"ap_topology_{InstanceNumber:D3}.svg", topology_svg_data);

                            // Copy all static images into path, too
                            try
                            {
                                // Each generic image is copied next to the svg under the last
                                // segment of its pack URI, and only when that file is not there
                                // yet. Any failure here is ignored, so the svg page is still set.
                                var imgs = new[] { "pack://application:,,,/Images/CPX-AP-A_Generic.svg", "pack://application:,,,/Images/CPX-AP-I_Generic_Standard.svg", "pack://application:,,,/Images/CPX-AP-A_Master_Generic.svg", "pack://application:,,,/Images/CPX-AP-I_Master_Generic.svg", "pack://application:,,,/Images/CPX-AP-A-EPLI_Generic.svg", "pack://application:,,,/Images/VTUX-AP_Generic.svg" };
                                for (var j = 0; j < imgs.Length; j++)
                                {
                                    var img = imgs[j];
                                    if (!File.Exists(Path.GetTempPath() + "AP_Tool\\" + (img.Split('/'))[^1]))
                                    {
                                        var ImageSource = Application.GetResourceStream(new Uri(img));
                                        byte[] bytes = new byte[ImageSource.Stream.Length];
                                        ImageSource.Stream.Read(bytes, 0, bytes.Length);
                                        System.IO.File.WriteAllBytes(Path.GetTempPath() + "AP_Tool\\" + (img.Split('/'))[^1], bytes);
                                    }
                                }
                            }
                            catch { }
                            try
                            {
                                // TopologySvgPage points to the written svg through a file URI
                                // built from the temp path.
                                TopologySvgPage = new Uri("file://" + Path.GetTempPath() + "AP_Tool\\" + $"ap_topology_{InstanceNumber:D3}.svg");
                            }
                            catch (Exception ex)
                            {
                                CreateLogEntry(LogLevel.Error, $"Invalid svg file: " + TopologySvgPage.ToString() + $". Exception occured: " + ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CreateLogEntry(LogLevel.Error, $"Failed to read AP topology File. Exception occured: " + ex.Message);
                    }
                }

                // The finished copyList becomes APList on the UI thread and replaces the modules
                // shown during the sequential loop. Without Application.Current it is set
                // directly.
                if (Application.Current != null)
                    Application.Current.Dispatcher.Invoke(MixedActions);
                else
                {
                    APList = new ObservableCollection<APModule>(copyList);
                }

                // Local variable for event handler method - does not be set in commandline mode
                bool x_system_changed = false;
                // Diagnosis, trace, CRC and datasheet parsing run only when the scan is not slow.
                if (!slow)
                {
                    List<APDiagnosticTraceEntry>? tmpDiagTrace = null;
                    if (parallel)
                    {
                        if (token.IsCancellationRequested)
                            return 1;

                        tasks_diag_trace = new List<Task>();
                        // The diagnosis task feeds each module's current state into
                        // GetDiagnosisImage and stores the returned state, code and text. On
                        // success the extended diagnosis adds the guidelines text.
                        // x_system_changed is set through the closure by DiagnosisUpdate.
                        var t = Task.Factory.StartNew(() => 
                        {
                            // Get diagnosis for modules...
                            foreach (APModule module in copyList)
                            {
                                if (token.IsCancellationRequested)
                                    break;

                                // Read diagnose
                                byte diag_state = module.DiagState.Complete;
                                int ret = _engpclient.GetDiagnosisImage(module.APIndex, out msg, ref diag_state, out uint current_diagnosis, out string diagnosis_text);
                                module.DiagState.Complete = diag_state; module.CurrentDiagnosis = current_diagnosis; module.DiagnosisText = diagnosis_text;
                                if (ret == 0)
                                {
                                    _ = GetDiagnosisExt(module.APIndex, module); // Get MODBUS Exception code
                                }
                                CreateLogEntry(LogLevel.Info, $"Read diag for module {module.APIndex}: " + msg);

                                if (token.IsCancellationRequested)
                                    break;
                            }
                            // The diagnosis texts of all modules are then built in one pass.
                            _ = DiagnosisUpdate(_slow_mode, out x_system_changed);
                        }, token);
                        tasks_diag_trace.Add(t);

                        // The trace is read in a second task at the same time. Both tasks share
                        // one 10 s wait, and a timeout only logs how many of them are not
                        // complete.
                        var t1 = Task.Factory.StartNew(() => UpdateDiagTrace(_slow_mode, out tmpDiagTrace, out _, ShowHistoryTrace), token);
                        tasks_diag_trace.Add(t1);

                        try
                        {
                            if (!Task.WaitAll(tasks_diag_trace.ToArray(), 10_000))
                            {
                                CreateLogEntry(LogLevel.Error, "Diagnosis trace task not finished. Missing tasks: " + tasks_diag_trace.Where(t => !t.IsCompleted).Count());
                            }
                        }
                        catch (AggregateException ex)
                        {
                            CreateLogEntry(LogLevel.Error, "Task exception for diagnosis trace: " + ex.Message);
                        }
                    }
                    else
                    {
                        // In the sequential path the trace is read first, then the diagnosis
                        // texts.
                        UpdateDiagTrace(_slow_mode, out tmpDiagTrace, out _, ShowHistoryTrace);
                        _= DiagnosisUpdate(_slow_mode, out x_system_changed);
                    }

                    // After the diagnosis step, CRC data is updated and the trace list is replaced
                    // by a new collection. xSystemChanged is set only when DiagnosisUpdate
                    // reported a change; a false value never clears it.
                    UpdateCRC();

                    if (tmpDiagTrace != null)
                        DiagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>(tmpDiagTrace);
                    if (x_system_changed)
                        xSystemChanged = true;
                    // Outside command-line mode the datasheet task is given 10 s and its status is
                    // logged. ParseAPDDFiles then runs whether the task finished or not, or
                    // straight away when there was no task.
                    if (!xCmdLine)
                    {
                        if (t_apdd != null) // Wait for completion
                            try
                            {
                                await Task.WhenAny(t_apdd, Task.Delay(10_000));
                                {
                                    CreateLogEntry(LogLevel.Debug, $"t_apdd Duration: {sw_update_ap_system.Elapsed:ss\\.fff} sec result={t_apdd.Status}");
                                    if (t_apdd.Status != TaskStatus.RanToCompletion)
                                        CreateLogEntry(LogLevel.Error, "APDD task not finished.");
                                }
                            }
                            catch (AggregateException ex)
                            {
                                CreateLogEntry(LogLevel.Error, "Task exception for APDD task: " + ex.Message);
                            }

                        ParseAPDDFiles();
                    }
                }

                // On the normal path the engineering port stays open through diagnosis and is
                // closed only here.
                _engpclient.Close();

                sw_update_ap_system.Stop();
                CreateLogEntry(LogLevel.Info, $"Scanned {APList.Count:D} devices. Scan Duration: {sw_update_ap_system.Elapsed:ss\\.fff} sec");
                WaitingSystem = false;

                // Set IOLDetailsVisible to true when at least one IO-Link master is detected
                foreach (var module in APList)
                {
                    // Only the first IO-Link capable module in APList gets IOLDetailsVisible, set
                    // on the UI thread, and the loop stops there.
                    if (IsIOLModule(module.ModuleCode) || module.IOLinkSupport)
                    {
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                module.IOLDetailsVisible = true;
                            });
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Enable start scan button
                if (Application.Current != null)
                    Application.Current.Dispatcher.Invoke(StopUpdateUi);
                // The waiting view is stopped before the error is logged. The method then goes on
                // to the SMI close and the status text and returns 0.
                CreateLogEntry(LogLevel.Error, "Exception occured in update ap system thread: " + ex.Message);

            }

            // Close smi client (in case it was downloaded in parallel...)
            if (activate_io_link)
            {
                // The SMI client is closed only if IO-Link stayed on through the scan and the
                // client is still connected.
                if (SMIClient != null)
                    if (SMIClient.Connected())
                        SMIClient.Close();
            }

            // Set status device name...
            try
            {
                string devstr = "-";
                if (APList != null)
                {
                    // The first module at or above _apmodulesmax (the master range) is taken as
                    // the device for the status text and export names.
                    var am = APList.Where(e => e.APIndex >= _apmodulesmax).FirstOrDefault();
                    if (am != null)
                    {
                        devstr = am.Type;
                        // Known module codes set the same name on all three export configurations;
                        // other codes leave the names as they are.
                        switch (am.ModuleCode)
                        {
                            case 0x2083:
                                L5XExportConfiguration.Name = OmronExportConfiguration.Name = DeltaVExportConfiguration.Name = "ap_i_ep";
                                break;
                            case 0x3085:
                                L5XExportConfiguration.Name = OmronExportConfiguration.Name = DeltaVExportConfiguration.Name = "ap_a_ep";
                                break;
                            case 0x5003:
                            case 0x5004:
                            case 0x5005:
                                L5XExportConfiguration.Name = OmronExportConfiguration.Name = DeltaVExportConfiguration.Name = "cted_p_ep";
                                break;
                            case 0x5043:
                            case 0x5044:
                            case 0x5045:
                                L5XExportConfiguration.Name = OmronExportConfiguration.Name = DeltaVExportConfiguration.Name = "cted_s_ep";
                                break;
                        }
                        // The device module also becomes the selected item.
                        SelectedItem = am;
                    }
                }

                // Finished all data downloads
                zalvator_ea_calculation_done = true;

                // The status text is the device type, or "-" when no module lies at or above
                // _apmodulesmax, followed by the IP address in parentheses. Any exception in this
                // block is ignored.
                ReadableText = $"{devstr} ({UsedIPAddress.ToString()})";
            }
            catch { }

            // Offline mode is cleared on every path that reaches the end, including the path
            // through the outer catch.
            xOfflineMode = false;
            return 0; // Finished
        }

        /// <summary>
        /// Start of a scan, on the UI thread: the list is emptied for the modules the scan adds
        /// and the view shows that it waits for the system.
        /// </summary>
        private void StartUpdateUi()
        {
            // Started with BeginInvoke and awaited at the start of a scan, so the empty list is in
            // place before the sequential loop adds to it.
            APList = new ObservableCollection<APModule>();
            SystemUpdateProgress = 0;
            WaitingSystem = true;
        }

        /// <summary>
        /// End of a scan that stops early, on the UI thread: the view no longer waits, so a new
        /// scan can be started.
        /// </summary>
        private void StopUpdateUi()
        {
            // Only WaitingSystem is reset. The list and the progress keep their values, so modules
            // read so far stay shown.
            WaitingSystem = false;
        }

        /// <summary>
        /// Reads the full diagnostic frame of the module, which carries the exception codes a
        /// fieldbus module reports, and sets its guidelines text. Returns 0 on success, otherwise
        /// the failing step's result; the module's texts then stay as they are.
        /// </summary>
        private int GetDiagnosisExt(ushort apindex, APModule module)
        {
            // Each step returns its nonzero result at once, so no step runs on the output of a
            // failed one. The diagnosis text from the frame is discarded, and only a non-empty
            // guidelines text changes the module.
            int ret;
            if ((ret = _engpclient.GetFullDiagImage(apindex, out byte[] data, out string msg)) != 0)
                return ret;
            if ((ret = APDiagnosticHandling.ReadDiagnosticFrame(data, out APDiagnosticFrame frame, out msg)) != 0)
                return ret;
            if ((ret = APDiagnosticHandling.ConvertDiagnosticFrameToText(frame, out _, out _, out string guidelines, out msg, ParentModel?.APDiagnosticIds)) != 0)
                return ret;
            if (guidelines != "")
                module.DiagnosisTextExt = "Guidelines:\n" + guidelines;
            return 0;
        }
    }
}

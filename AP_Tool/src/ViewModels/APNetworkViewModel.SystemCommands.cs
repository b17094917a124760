/*
 * Commands and helpers of the AP network view model that talk to the device network through the
 * ENGP client and manage the module lists shown in the view. Most device commands follow one
 * pattern: Init the client, issue identify, parameter or file calls, log any failure, then Close.
 * GetAPDDFiles fills the shared tmp_apdds cache with decompressed description files. RefreshSysLog
 * stores the log bytes in syslog_raw_buffer so that FilterSysLog can rebuild the view later
 * without the device. The compare commands colour APList and APListCompare against each other, and
 * Clear tears down threads, tabs, clients and lists in a fixed order with short sleeps between
 * stages.
 */
using AP_Tool.ExportImport;
using AP_Tool.ObjectModels;
using AP_Tool.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zallevia.CustomWindow;
using Zallevia.DialogService;
using Json_Handling;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Forms;
using DialogResult = System.Windows.Forms.DialogResult;
using System.Windows.Media;


namespace AP_Tool.ViewModels
{

    public partial class APNetworkViewModel : ObservableObject
    {
        #region functions

        /// <summary>
        /// Reads the APDD files of the given AP modules.
        /// </summary>
        private void GetAPDDFiles(List<AP_Tool.ObjectModels.APModule> apList, CancellationToken ct)
        {
            // A token that is already cancelled ends the method before Init, so no connection is
            // opened and none has to be closed.
            if (ct.IsCancellationRequested) return;

            string resp = "";
            // If Init throws, the exception is discarded and the module loop still runs; a nonzero
            // Init result logs a warning and ends the method.
            try
            {
                if (ENGPClient.Init(DevMode, ref resp, ENGTOption, ref certificationInfo) != 0)
                {
                    CreateLogEntry(LogLevel.Warning, "Failed to initialize ENGT connection.");
                    return;
                }
            }
            catch { }

            // Each module has its own try block, so an exception while reading one module skips
            // only that module.
            foreach (AP_Tool.ObjectModels.APModule module in apList)
            {
                try
                {
                    // This uses break rather than return, so the Close call after the loop still
                    // runs on cancellation.
                    if (ct.IsCancellationRequested) break;

                    byte[] data = null;
                    AP_Tool.ObjectModels.APDD_t apdd_t = null;
                    Json_Handling.APDD apdd = null;
                    APDD_Handler handler = new APDD_Handler(false);

                    //Check if APDD was already read
                    try
                    {
                        // The cache is keyed by module code plus firmware revision. Two modules
                        // with the same pair share one entry, so only the first of them is read
                        // from the device. Find returns null when there is no match.
                        apdd_t = tmp_apdds.Find(e => e.ModuleCode == module.ModuleCode && e.FWVersion == module.SWRevision);
                    }
                    catch { }

                    if (apdd_t == null)
                    {

                        //Read out APDD file
                        int result = ENGPClient.ReadAPFile(module.APIndex, 6, out data, out resp, true, ct);
                        // A result of 3 returns from the whole method, so the remaining modules
                        // are not read. Any other nonzero result skips only this module.
                        if (result == 3)
                        {
                            return;
                        }
                        else if (result != 0)
                        {
                            continue;
                        }

                        // decompressed_data is filled by one of two paths chosen by UseEngt: in
                        // memory through the client, or by an external tool that works on a temp
                        // file.
                        byte[] decompressed_data = null;
                        //Extract content
                        if (UseEngt == 2)
                        {
                            ENGPClient.DecompressFile(data, (uint)data.Length, ref decompressed_data, ref resp);
                        }
                        else
                        {
                            //Write package to temp apdd file
                            string tmp_path = Path.GetTempPath() + "AP_Tool\\temp_apdd.json";
                            // The same temp path is used for every module, so each module's bytes
                            // overwrite the previous module's file.
                            if (data != null)
                                File.WriteAllBytes(tmp_path, data);

                            ProcessStartInfo start = new ProcessStartInfo();
                            start.RedirectStandardOutput = true;
                            start.UseShellExecute = false;
                            start.CreateNoWindow = true;
                            // The tool is looked up in a Fileservice folder next to the executing
                            // assembly, not in the working directory.
                            start.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Fileservice\bcl-1.exe");
                            start.WindowStyle = ProcessWindowStyle.Hidden;
                            // Input and output are the same path, so the file is converted in
                            // place and read back from that path below.
                            start.Arguments = "d \"" + tmp_path + "\" \"" + tmp_path + "\"";
                            try
                            {
                                // Run the external process & wait for it to finish
                                using (Process proc = Process.Start(start))
                                {
                                    // The priority can only be set once Process.Start has returned
                                    // a running process.
                                    proc.PriorityClass = ProcessPriorityClass.RealTime;
                                    // Standard output is redirected, so it is drained before
                                    // waiting; otherwise a full pipe could block the child. The
                                    // text is not used. WaitForExit gives up after 100000 ms, and
                                    // the code then goes on regardless.
                                    string tmp = proc.StandardOutput.ReadToEnd();
                                    proc.WaitForExit(100000);
                                }
                            }
                            catch (Exception)
                            {
                                // A failure to start or run the tool skips this module; the temp
                                // file is not read.
                                continue;
                            }

                            // This reads the tool's result from the path that was passed as both
                            // input and output.
                            decompressed_data = File.ReadAllBytes(tmp_path);
                        }
                        // The bytes are decoded with Encoding.Default before parsing. apdd stays
                        // null when parsing fails, which the next check catches.
                        handler.ReadAPDDString(Encoding.Default.GetString(decompressed_data), ref apdd, ref resp);

                        if (apdd == null)
                        {
                            continue;
                        }

                        // The raw decompressed bytes are kept next to the parsed description, so
                        // later lookups by code and revision get both without another device read.
                        tmp_apdds.Add(new AP_Tool.ObjectModels.APDD_t(apdd, module.ModuleCode, module.SWRevision, decompressed_data));
                    }


                }
                catch (Exception)
                {
                }

            }

            // Closes the connection opened at the start. The cancel path (break) reaches this
            // call; the result-3 return does not.
            ENGPClient?.Close();
        }

        /// <summary>
        /// Runs the synchronous reader on the thread pool and returns true once it finishes. A
        /// token that is already cancelled stops Task.Run from starting the work, and the await
        /// then throws OperationCanceledException.
        /// </summary>
        private async Task<bool> GetAPDDFilesAsync(List<AP_Tool.ObjectModels.APModule> apList, CancellationToken ct)
        {
            bool b = await Task.Run(() =>
            {
                GetAPDDFiles(apList, ct);
                return true;

            }, ct);

            return b;

        }



        /// <summary>
        /// mode comes from the command parameter. Elsewhere in this file 1 is sent to start
        /// identification and 0 to reset it. Init goes through the ENGPClient property, while
        /// Identify and Close use the _engpclient field.
        /// </summary>
        [RelayCommand]
        private void ModuleIdentify(byte mode)
        {
            try
            {
                string resp = "";
                if (ENGPClient.Init(DevMode, ref resp, ENGTOption, ref certificationInfo) != 0)
                {
                    CreateLogEntry(LogLevel.Warning, "Failed to initialize ENGT connection.");
                    return;
                }

                // The device address is cast to ushort. A nonzero return is logged with the
                // response text, and Close below still runs.
                int ret = _engpclient.Identify((ushort)ENGP_Address, mode, out resp);

                if (ret != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Identify: " + resp);
                }

            }
            catch (Exception e)
            {
                CreateLogEntry(LogLevel.Error, "Failed to send Identify command: " + e.Message);
            }

            _engpclient?.Close();
        }

        /// <summary>
        /// SafetyType2Status is 0 while running, 2 on any reported failure and 1 only on full
        /// success. An exception is logged but leaves the status unchanged.
        /// </summary>
        [RelayCommand]
        private void SafetyType2()
        {
            SafetyType2Status = 0;
            try
            {
                bool result = false;
                string resp = "";
                // The same two addresses are written below and also hashed.
                CreateLogEntry(LogLevel.Info, string.Format("Starting PROFIsafe Type 2 addressing with Host Safety Address {0} and Destination Safety Address {1}...", Safety_SrcAdr, Safety_DstAdr));

                if (ENGPClient.Init(DevMode, ref resp, ENGTOption, ref certificationInfo) != 0)
                {
                    CreateLogEntry(LogLevel.Warning, "Failed to initialize ENGT connection.");
                    SafetyType2Status = 2;
                    return;
                }

                //Identify module
                if (_engpclient.Identify((ushort)ENGP_Address, 1, out resp) != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Module Identification failed: " + resp);
                    SafetyType2Status = 2;
                }
                else
                {
                    // BitConverter uses the machine byte order. The hashed buffer holds the
                    // destination bytes first, then the source bytes. With two-byte values dst
                    // 0x0102 and src 0x0304 on a little-endian machine, the buffer is 02 01 04 03.
                    byte[] srcadr = BitConverter.GetBytes(Safety_SrcAdr);
                    byte[] dstadr = BitConverter.GetBytes(Safety_DstAdr);
                    byte[] buffer = new byte[srcadr.Length + dstadr.Length];
                    Array.Copy(dstadr, 0, buffer, 0, dstadr.Length);
                    Array.Copy(srcadr, 0, buffer, dstadr.Length, srcadr.Length);

                    // The source address is written to 40041, then the destination to 40040. Each
                    // later step runs only if the earlier one succeeded, so the first failure ends
                    // the chain.
                    if (_engpclient.WriteAPParameter((ushort)ENGP_Address, 40041, 0, srcadr, out resp) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to write parameter 40041: " + resp);
                        SafetyType2Status = 2;
                    }
                    else if (_engpclient.WriteAPParameter((ushort)ENGP_Address, 40040, 0, dstadr, out resp) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to write parameter 40040: " + resp);
                        SafetyType2Status = 2;
                    }
                    else
                    {
                        byte[] enc;
                        // The MD5 of the combined buffer is written to 100223, then read back into
                        // enc_2. SequenceEqual compares the two byte by byte, and result becomes
                        // true only on a match.
                        using (MD5 md5 = MD5.Create())
                        {
                            enc = md5.ComputeHash(buffer);
                            byte[] enc_2 = null;
                            if (_engpclient.WriteAPParameter((ushort)ENGP_Address, 100223, 0, enc, out resp) != 0)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to write parameter 100223: " + resp);
                                SafetyType2Status = 2;
                            }
                            else if (_engpclient.ReadAPParameter((ushort)ENGP_Address, 100223, 0, ref enc_2, ref resp) != 0)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read back parameter 100223: " + resp);
                                SafetyType2Status = 2;
                            }
                            else if (enc_2.SequenceEqual(enc))
                            {
                                result = true;
                            }
                            else
                            {
                                // A hash mismatch is logged and sets status 2.
                                CreateLogEntry(LogLevel.Error, "MD5 Hash (param 100223) read back from device not equal to written one. Something did go wrong...");
                                SafetyType2Status = 2;
                            }
                        }
                    }

                    //Reset Identification
                    if (_engpclient.Identify((ushort)ENGP_Address, 0, out resp) != 0)
                    {
                        // The reset (mode 0) runs whenever the first identify succeeded, even
                        // after a failed write, so the module leaves identify mode. A failed reset
                        // sets status 2 even when the hash matched.
                        CreateLogEntry(LogLevel.Error, "Reset of Module Identification failed: " + resp);
                        SafetyType2Status = 2;
                    }
                    else if (result)
                    {
                        // Success needs both a matching hash and a working reset. It also sets the
                        // flag that collapses the info panel.
                        SafetyType2Status = 1;
                        xSafetyType2InfoCollapsed = true;
                    }
                }
            }
            catch (Exception e)
            {
                CreateLogEntry(LogLevel.Error, "Failed to execute PROFIsafe type 2 addressing: " + e.Message);
            }


            // Reached after success, failure or exception, but not after the Init-failure return.
            _engpclient?.Close();

        }


        /// <summary>
        /// Works as a toggle. A call while the test runs clears the flag and cancels the token; the
        /// worker thread then clears the LEDs and closes the client.
        /// </summary>
        [RelayCommand]
        private void TestLEDs()
        {
            try
            {
                if (testLEDsRunning)
                {
                    testLEDsRunning = false;
                    tokenSourcetestLEDs.Cancel();
                    return;
                }


                // Wait for a previous run to see its cancelled token and finish.
                testLEDsRunningThread?.Join();

                // The target address is copied at start, so changing ENGP_Address during a run
                // does not move the test to another module.
                testLEDsModule = (ushort)ENGP_Address;
                // State 0 makes the worker's first pass begin at bit 0.
                testLEDsState = 0;
                testLEDsRunning = true;


                string resp = "";
                // Formatting with an empty argument collection returns the text unchanged.
                CreateLogEntry(LogLevel.Info, string.Format("Starting TestLEDs...", []));

                if (ENGPClient.Init(DevMode, ref resp, ENGTOption, ref certificationInfo) != 0)
                {
                    CreateLogEntry(LogLevel.Warning, "Failed to initialize ENGT connection.");
                    return;
                }

                // The worker reads this field, so a new source must be assigned before the thread
                // starts; each run gets a fresh, uncancelled token.
                tokenSourcetestLEDs = new CancellationTokenSource();

                testLEDsRunningThread = new Thread(() =>
                {
                    TestLEDsThread();
                });
                // As a background thread it does not keep the process alive when the application
                // exits.
                testLEDsRunningThread.IsBackground = true;
                testLEDsRunningThread.Name = "TestLEDs";
                testLEDsRunningThread.Start();

            }
            catch (Exception e)
            {
                CreateLogEntry(LogLevel.Error, "Failed to execute PROFIsafe type 2 addressing: " + e.Message);
                // Closes the client when setup throws.
                _engpclient.Close();
            }
        }

        /// <summary>
        /// Walks a single set bit across the LED parameter once per second, always with bit 15 set.
        /// From 0 the written values are 0x8001, 0x8002 … 0xC000. The next shift gives 0x8000, then
        /// the ushort cast drops the bit to 0, so 0x8000 is written twice before the state restarts
        /// at 1: a cycle of 17 seconds.
        /// </summary>
        private void TestLEDsThread()
        {
            string resp = "";

            while (true)
            {
                // The token is checked only here, once per pass, so a stop can take up to about
                // one second to take effect.
                if (tokenSourcetestLEDs.Token.IsCancellationRequested) break;


                if (testLEDsState == 0)
                {
                    testLEDsState = 0x1;
                }
                else
                {
                    testLEDsState = (ushort)(testLEDsState << 1);
                }


                _engpclient.WriteAPParameter(testLEDsModule, 20083, 0, BitConverter.GetBytes((ushort)(testLEDsState | 0x8000)), out resp);

                // The one-second pause sets how fast the bit moves.
                Thread.Sleep(1000);

            }

            // After the loop, 0 is written to clear the LED parameter, and the client opened by
            // TestLEDs is closed here.
            _engpclient.WriteAPParameter(testLEDsModule, 20083, 0, BitConverter.GetBytes((ushort)0), out resp);

            _engpclient.Close();
        }


        [RelayCommand]
        private void ClearLog()
        {
            // Removes every block from the main log document; the syslog document is not affected.
            LogFlowDoc.Blocks.Clear();
        }

        [RelayCommand]
        private void RefreshSysLog()
        {
            // The document is created on first use. ColumnWidth double.MaxValue makes the
            // FlowDocument use one column across the full width.
            if (SysLogFlowDoc == null)
            {
                SysLogFlowDoc = new FlowDocument();
                SysLogFlowDoc.ColumnWidth = double.MaxValue;
            }
            else
            {
                SysLogFlowDoc.Blocks.Clear();
            }

            byte[] results = null;
            string resp = "";

            // The document has already been cleared at this point, so a missing client leaves the
            // view empty.
            if (ENGPClient == null)
            {
                return;
            }

            if (ENGPClient.Init(DevMode, ref resp, ENGTOption, ref certificationInfo) != 0)
            {
                CreateLogEntry(LogLevel.Warning, "Failed to initialize ENGT connection.");
                return;
            }

            // Selected module only when SyslogUseDevice is on and a module is selected; otherwise
            // the master. For example, SyslogUseDevice true with no selection reads from
            // APIndexMaster.
            ushort idx = SyslogUseDevice ? SelectedItem != null ? SelectedItem.APIndex : APIndexMaster : APIndexMaster;

            // Unlike GetAPDDFiles, this read passes no cancellation token.
            int result = ENGPClient.ReadAPFile(idx, 99, out results, out resp, false);

            if (result != 0)
            {
                // The error text goes into the syslog document itself, with the flag set to true,
                // unlike normal lines.
                AddToSyslogFlowDocument("Error: Failed to read syslog file: " + resp, true);
            }
            else if (results != null && results.Length > 0)
            {
                // Every zero byte is removed before decoding. The filtered copy is kept in
                // syslog_raw_buffer so FilterSysLog can rebuild the view later.
                results = results.Where(e => e != 0).ToArray();
                syslog_raw_buffer = new byte[results.Length];
                Array.Copy(results, syslog_raw_buffer, results.Length);

                // StringReader splits the UTF-8 text on line breaks, and each line becomes one
                // call.
                using (StringReader reader = new StringReader(Encoding.UTF8.GetString(results)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        AddToSyslogFlowDocument(line, false);
                    }
                }

            }

            // Closes the connection opened above; the early Init-failure return does not reach
            // this.
            ENGPClient?.Close();
        }

        [RelayCommand]
        private void FilterSysLog()
        {
            // Same document setup as RefreshSysLog.
            if (SysLogFlowDoc == null)
            {
                SysLogFlowDoc = new FlowDocument();
                SysLogFlowDoc.ColumnWidth = double.MaxValue;
            }
            else
            {
                SysLogFlowDoc.Blocks.Clear();
            }

            // Rebuilds the document from the last buffer stored by RefreshSysLog, without any
            // device access. With no earlier successful read, the document stays empty.
            if (syslog_raw_buffer != null && syslog_raw_buffer.Length > 0)
            {
                using (StringReader reader = new StringReader(Encoding.UTF8.GetString(syslog_raw_buffer)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        AddToSyslogFlowDocument(line, false);
                    }
                }

            }
        }

        [RelayCommand]
        private void ParseFFWP()
        {
            // State is reset first, so a cancelled dialog or a failed parse leaves no metadata or
            // variants from the previous file.
            parseMetaData = "";
            apdd_parse_handling = null;
            IsParseApdd = false;
            SelectedApddParseVariantList = null;
            SelectedApddParseVariant = null;

            try
            {
                string fileName = "";


                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Title = "Select .json/.ffwp file to parse...";
                    // The label|patterns string is stored in DefaultExt and reused as Filter
                    // below.
                    openFileDialog.DefaultExt = "AP firmware/description files|*.ffwp;*.json";

                    // The configured firmware folder is used as start folder only if it exists.
                    if (Directory.Exists(ParentModel.AppSettings_I.FirmwareDirectory))
                    {
                        openFileDialog.InitialDirectory = ParentModel.AppSettings_I.FirmwareDirectory;
                    }

                    openFileDialog.Filter = openFileDialog.DefaultExt;

                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        fileName = openFileDialog.FileName;
                    }
                    else
                    {
                        // Cancelling returns after the reset, so earlier parse results stay
                        // cleared.
                        return;
                    }
                }



                // EndsWith is case-sensitive here, so for example ".FFWP" matches neither branch
                // and nothing is parsed.
                if (fileName.EndsWith(".ffwp"))
                {
                    //Import FFWP file
                    AP_Tool.ObjectModels.FFWPHandling handling = new AP_Tool.ObjectModels.FFWPHandling();

                    // Only NoError fills the metadata; any other value is logged as a warning.
                    libFFWP.FFWP_Types.libFFWPErrors err = handling.parseFFWP(fileName);

                    if (err == libFFWP.FFWP_Types.libFFWPErrors.NoError)
                    {
                        parseMetaData = handling.getMetaData();
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Warning, "Error at ParseFFWP: " + err.ToString());
                    }
                }
                else if (fileName.EndsWith(".json"))
                {
                    // The APDD mode is switched on before parsing, so the view shows APDD mode
                    // even when parsing fails.
                    IsParseApdd = true;
                    apdd_parse_handling = new AP_Tool.ObjectModels.APDDHandling();
                    string resp = "";
                    // A parse failure is logged, but the variant list is still queried afterwards.
                    if (apdd_parse_handling.parseAPDD(fileName, out resp) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to parse APDD file: " + resp);
                    }

                    apdd_parse_handling.getVariantListString(out ICollection<string> variants);
                    if (variants != null && variants.Count > 0)
                    {
                        SelectedApddParseVariantList = variants.ToList();
                        // The first variant is preselected and its metadata shown.
                        SelectedApddParseVariant = SelectedApddParseVariantList.FirstOrDefault();
                        parseMetaData = apdd_parse_handling.getMetaDataVariant(SelectedApddParseVariant);
                    }
                }

            }
            catch (Exception e)
            {
                CreateLogEntry(LogLevel.Warning, "Exception at ParseFFWP: " + e.Message);
            }


        }

        /// <summary>
        /// Overload for callers that already have a path. Unlike the command, it clears
        /// parseMetaData only for .ffwp files, catches exceptions only in that branch, and logs
        /// unsupported extensions.
        /// </summary>
        public void ParseFFWP(string file_path)
        {
            apdd_parse_handling = null;
            IsParseApdd = false;
            SelectedApddParseVariantList = null;
            SelectedApddParseVariant = null;


            if (file_path.EndsWith(".ffwp"))
            {
                parseMetaData = "";
                //Import FFWP file
                try
                {
                    AP_Tool.ObjectModels.FFWPHandling handling = new AP_Tool.ObjectModels.FFWPHandling();

                    libFFWP.FFWP_Types.libFFWPErrors err = handling.parseFFWP(file_path);

                    if (err == libFFWP.FFWP_Types.libFFWPErrors.NoError)
                    {
                        parseMetaData = handling.getMetaData();
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Warning, "Error at ParseFFWP: " + err.ToString());
                    }
                }
                catch (Exception e)
                {
                    CreateLogEntry(LogLevel.Warning, "Exception at ParseFFWP: " + e.Message);
                }
            }
            else if (file_path.EndsWith(".json"))
            {
                IsParseApdd = true;
                apdd_parse_handling = new AP_Tool.ObjectModels.APDDHandling();
                string resp = "";
                if (apdd_parse_handling.parseAPDD(file_path, out resp) != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to parse APDD file: " + resp);
                }

                // For a .json file with no variants, parseMetaData keeps its previous value.
                apdd_parse_handling.getVariantListString(out ICollection<string> variants);
                if (variants != null && variants.Count > 0)
                {
                    SelectedApddParseVariantList = variants.ToList();
                    SelectedApddParseVariant = SelectedApddParseVariantList.FirstOrDefault();
                    parseMetaData = apdd_parse_handling.getMetaDataVariant(SelectedApddParseVariant);
                }
            }
            else
            {
                CreateLogEntry(LogLevel.Info, "FFWP file extension not supported.");
            }
        }


        [RelayCommand]
        private void CopyAPSystem()
        {
            // Takes a snapshot of the live list as the reference. Modules that implement
            // ICloneable are cloned; the others are added as the same instance and so stay shared
            // between the two lists. A clone that is not an APModule turns into null through the
            // as cast.
            APListCompare = new System.Collections.ObjectModel.ObservableCollection<APModule>();

            foreach (AP_Tool.ObjectModels.APModule module in APList)
            {
                if (module is ICloneable cloneable)
                {
                    APListCompare.Add(cloneable.Clone() as AP_Tool.ObjectModels.APModule);
                }
                else
                {
                    APListCompare.Add(module);
                }
            }
        }

        [RelayCommand]
        private void CopyRefSystem()
        {
            // The reverse direction: APList is replaced by copies of the reference list, using the
            // same cloning rule.
            APList = new System.Collections.ObjectModel.ObservableCollection<APModule>();

            foreach (AP_Tool.ObjectModels.APModule module in APListCompare)
            {
                if (module is ICloneable cloneable)
                {
                    APList.Add(cloneable.Clone() as AP_Tool.ObjectModels.APModule);
                }
                else
                {
                    APList.Add(module);
                }
            }
        }

        [RelayCommand]
        private void CompareAPSystem()
        {
            // Comparing needs both lists, so no colours change when either is null.
            if (APList == null || APListCompare == null)
            {
                return;
            }

            foreach (AP_Tool.ObjectModels.APModule module in APList)
            {
                try
                {
                    // Modules match on Type plus ProductKey, and the first match wins. If two live
                    // modules share a type and key, both are compared against the same reference
                    // module.
                    APModule mod = APListCompare.Where(i => i.Type == module.Type && i.ProductKey == module.ProductKey).FirstOrDefault();
                    if (mod != null)
                    {
                        // Green means the same slot, orange a matching module at another APIndex,
                        // and red no match or an exception. For example, a module at index 3
                        // matched by a reference module at index 5 turns orange.
                        if (mod.APIndex == module.APIndex)
                        {
                            //Same module at compare slot
                            module.CompareColor = Brushes.Green;
                        }
                        else
                        {
                            module.CompareColor = Brushes.Orange;
                        }
                    }
                    else
                    {
                        module.CompareColor = Brushes.Red;
                    }
                }
                catch
                {
                    module.CompareColor = Brushes.Red;
                }
            }

            // The second pass colours the reference list the same way, so modules present only in
            // the reference also turn red.
            foreach (AP_Tool.ObjectModels.APModule module in APListCompare)
            {
                try
                {
                    APModule mod = APList.Where(i => i.Type == module.Type && i.ProductKey == module.ProductKey).FirstOrDefault();
                    if (mod != null)
                    {
                        if (mod.APIndex == module.APIndex)
                        {
                            //Same module at compare slot
                            module.CompareColor = Brushes.Green;
                        }
                        else
                        {
                            module.CompareColor = Brushes.Orange;
                        }
                    }
                    else
                    {
                        module.CompareColor = Brushes.Red;
                    }
                }
                catch
                {
                    module.CompareColor = Brushes.Red;
                }
            }

            // The selection is cleared after comparing.
            SelectedItem = null;

        }

        [RelayCommand]
        private void ClearAPSystemRef()
        {
            if (APListCompare != null)
            {
                // The reference list is emptied and then dropped, so compare commands return early
                // until a new reference exists.
                APListCompare.Clear();
                APListCompare = null;
            }

            foreach (AP_Tool.ObjectModels.APModule module in APList)
            {
                // White resets every live module's compare colour.
                module.CompareColor = Brushes.White;
            }
        }

        [RelayCommand]
        public async void LoadAPSystemRef()
        {
            IDialogService dialogService = new ZalleviaDialogService();

            try
            {
                FileDialogViewModel vm = new FileDialogViewModel()
                {
                    Title = "Select .apte/.aptez/.json file for reference system",
                    InitialDirectory = "c",
                    Filter = "AP topology|*.json;*.apte;*.aptez"
                };
                await dialogService.ShowOpenFileDialogAsync(vm);

                // Whatever FileName holds after the dialog is passed on, and LoadRefSystem
                // swallows any import failure.
                LoadRefSystem(vm.FileName);
            }
            catch (Exception)
            {


            }
        }

        private void LoadRefSystem(string fileName)
        {
            try
            {
                //import AP_Network
                APNetworkViewModel import_ = AP_Tool.ExportImport.ImportAPNetwork.Import(fileName, out string resp);

                // Only the imported module list is kept; the rest of the imported view model and
                // the response text are discarded.
                APListCompare = new System.Collections.ObjectModel.ObservableCollection<APModule>(import_.APList);
            }
            catch { }
        }

        [RelayCommand]
        public void Clear()
        {
            // Order matters: live activities are stopped first, background work is cancelled or
            // waited for, and only then are tabs, clients and lists torn down.
            LogAvailable = false;

            if (Online || CRCLog || HealthAnalysisStatus)
            {
                Online = false;
                CRCLog = false;
                HealthAnalysisStatus = false;

                // The 300 ms pause gives loops that watch these flags time to see them change.
                Thread.Sleep(300);
            }




            //clear all threads
            try
            {
                // With an update token source, only a cancel is sent and nothing waits. Without
                // one, the loop below polls the task collections every 100 ms.
                if (tokenSourceUpdateAPSystem != null)
                {
                    tokenSourceUpdateAPSystem.Cancel();
                }
                else
                {
                    //Wait until all tasks are gone
                    bool stillrunning = true;
                    // Only TaskStatus.Running counts as still running, so tasks in any other state
                    // do not hold the loop. After the loop there is a further 500 ms pause.
                    while (stillrunning)
                    {
                        stillrunning = false;

                        if (tasks_module_infos != null)
                        {
                            foreach (Task task in tasks_module_infos)
                            {
                                if (task != null)
                                    if (task.Status == TaskStatus.Running)
                                        stillrunning = true;
                            }
                        }

                        if (tasks_diag_trace != null)
                        {
                            foreach (Task task in tasks_diag_trace)
                            {
                                if (task != null)
                                    if (task.Status == TaskStatus.Running)
                                        stillrunning = true;
                            }
                        }

                        if (tasks_ea_data != null)
                        {
                            foreach (Task task in tasks_ea_data)
                            {
                                if (task != null)
                                    if (task.Status == TaskStatus.Running)
                                        stillrunning = true;
                            }
                        }


                        if (t_apdd != null)
                        {
                            if (t_apdd.Status == TaskStatus.Running)
                                stillrunning = true;
                        }

                        if (t_files != null)
                        {
                            if (t_files.Status == TaskStatus.Running)
                                stillrunning = true;
                        }
                        Thread.Sleep(100);
                    }
                    Thread.Sleep(500);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (tokenSourceBackgroundSystemAnalysis != null)
                {
                    tokenSourceBackgroundSystemAnalysis.Cancel();
                }
            }
            catch
            {

            }

            //Remove IOL tabs
            List<ViewTabItem> tabs_torem = [];
            // Collects the IO-Link tabs whose first master module points back to this network
            // model. Their devices are marked offline, and the tabs are removed in a second loop
            // because a collection cannot be changed while foreach walks it.
            if (ParentModel != null && ParentModel.TabItems != null)
            {
                foreach (ViewTabItem tab in ParentModel.TabItems)
                {
                    if (tab.Content != null)
                    {
                        IOLinkView view = tab.Content as IOLinkView;

                        if (view != null)
                        {
                            IOLinkViewModel context = view.DataContext as IOLinkViewModel;

                            if (context != null)
                            {
                                APModule ioldevice = context.IOLMasterList.FirstOrDefault();

                                if (ioldevice != null)
                                {

                                    if (ioldevice.ApNetworkModelRef == this)
                                    {
                                        foreach (IOLDevice dev in context.CompleteIOLDeviceList)
                                        {
                                            dev.Online = false;
                                        }

                                        tabs_torem.Add(tab);
                                    }

                                }
                            }
                        }
                    }
                }

                foreach (ViewTabItem tab in tabs_torem)
                {
                    ParentModel?.TabItems.Remove(tab);
                }
            }

            ClearLiveAnalysisTimer();

            foreach (AP_Tool.ObjectModels.APModule module in APList)
            {
                module.IdentifyOn = false;
            }



            // The waiting flags are reset only outside command-line mode.
            if (!xCmdLine)
            {
                WaitingFWUpdate = false;
                Waiting = false;
                WaitingSystem = false;
            }



            Thread.Sleep(200);


            // A non-null list is replaced by a new empty one; a null list stays null.
            if (APList != null)
                APList = [];
            APSubSystems = 0;

            // Each client is closed only if it reports a connection.
            if (ENGPClient != null && ENGPClient.Connected())
            {
                ENGPClient.Close();
            }

            if (SMIClient != null && SMIClient.Connected())
            {
                SMIClient.Close();
            }

            // Each list is replaced only if it already existed, so lists that were null stay null.
            if (APAnalysisModelList != null)
                APAnalysisModelList = new System.Collections.ObjectModel.ObservableCollection<AP_Tool.ObjectModels.CRCModule>();
            if (CRCModelList != null)
                CRCModelList = new System.Collections.ObjectModel.ObservableCollection<AP_Tool.ObjectModels.CRCModule>();
            if (CRCModuleModelList != null)
                CRCModuleModelList = new System.Collections.ObjectModel.ObservableCollection<AP_Tool.ObjectModels.CRCModule>();

            if (DiagnosisTrace != null)
                DiagnosisTrace = new System.Collections.ObjectModel.ObservableCollection<APDiagnosticTraceEntry>();

            EmergencyOperation = false;

            TopologySvgPage = new Uri("about:blank");

            APModuleCount = 0;
            OutBytes = 0;
            InBytes = 0;

            // With all counts just reset to zero, the header reads "AP module list (Count: 0, In:
            // 0 byte(s), Out: 0 byte(s))".
            ModuleListHeaderInfo = "AP module list (Count: " + APModuleCount.ToString() + ", In: " + InBytes.ToString() + " byte(s), Out: " + OutBytes.ToString() + " byte(s))";

            xOfflineMode = false;
        }

        /// <summary>
        /// A lighter teardown that stops live activity and closes connections but keeps the module
        /// lists and tabs.
        /// </summary>
        public void ClearConnection()
        {
            if (Online || CRCLog || HealthAnalysisStatus)
            {
                Online = false;
                CRCLog = false;
                HealthAnalysisStatus = false;

                Thread.Sleep(300);
            }

            ClearLiveAnalysisTimer();

            // Identify flags are cleared and clients closed only when APList is non-null.
            if (APList != null)
            {
                foreach (AP_Tool.ObjectModels.APModule module in APList)
                {
                    module.IdentifyOn = false;
                }

                if (ENGPClient != null && ENGPClient.Connected())
                {
                    // The trace handler and log callback are removed before Close, so no callbacks
                    // arrive while the connection shuts down.
                    ENGPClient.OnTrace -= ENGxOnTrace;

                    ENGPClient.ENGxRemLogCallback();
                    ENGPClient.Close();
                }

                if (SMIClient != null && SMIClient.Connected())
                {
                    SMIClient.Close();
                }
            }
        }

        /// <summary>
        /// FirmwareUpdateMethod is async void: it runs on the new thread only until its first
        /// await, the rest goes on elsewhere, and exceptions from it are not caught here.
        /// </summary>
        private void FirmwareUpdateAllENGTv2()
        {
            //In use engt standard (for CPX-AP-I)
            if (UseEngt >= 2)
            {
                // FirmwareUpdateMethod picks the modules itself: the selected ones when more
                // than one is selected, else all of them.
                FirmwareUpdateMethod();
            }
        }

        [RelayCommand]
        private void FirmwareUpdateAll()
        {
            // Live activities are stopped with the same 300 ms pause that Clear uses before the
            // update starts.
            if (Online || CRCLog || HealthAnalysisStatus)
            {
                Online = false;
                CRCLog = false;
                HealthAnalysisStatus = false;

                Thread.Sleep(300);
            }

            FWUpdateProgress = 0;

            Thread fw_thread = null;

            // A worker thread is created only when UseEngt is at least 2; otherwise the command
            // does nothing.
            if (UseEngt >= 2) //Services engt standard
                fw_thread = new Thread(FirmwareUpdateAllENGTv2);

            if (fw_thread == null)
                return;

            fw_thread.IsBackground = true;
            fw_thread.Priority = ThreadPriority.Highest;
            // The apartment state must be set before Start; setting it on a started thread throws.
            fw_thread.SetApartmentState(ApartmentState.STA);
            fw_thread.Name = "ENGTv2FWUpdate";
            fw_thread.Start();
        }

        [RelayCommand]
        private void UpdateSystemChanged()
        {
            // Clears the system-changed flag before reloading.
            xSystemChanged = false;

            // When online, live mode is stopped with a 300 ms pause before reloading; both
            // branches call UpdateAPSystem.
            if (Online)
            {
                Online = false;
                Thread.Sleep(300);

                UpdateAPSystem();
            }
            else
            {
                UpdateAPSystem();
            }

        }

        [RelayCommand]
        private void UpdateSystemChanged1()
        {
            // Only dismisses the system-changed flag, with no reload.
            xSystemChanged = false;
        }

        public async Task<APModule> GetModuleInfosAsync(ushort apindex, bool slow, CancellationToken ct)
        {
            APModule mod = await Task.Run(() =>
            {
                // The module is built inside the task, so the slow bus reads in
                // CreateApModuleForEngt do not block the caller.
                return CreateApModuleForEngt(apindex, slow, ct);
            }, ct);

            // A token that is already cancelled stops Task.Run from starting the build, and the
            // await then throws OperationCanceledException instead of returning a module.
            return mod;

        }

        #endregion
    }
}

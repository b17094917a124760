/*
 * Runs one timed pass of a health analysis over the modules in APList and reports its progress.
 * BackgroundHealthSystemAnalysis first refreshes the diagnosis state. It then starts one task per
 * present module. Each task reads a set of parameters through _engpclient, packs them into an
 * "MSER" record written to the backlog through writer, and stores decoded values in a per-module
 * array; absent modules get a record holding only their diagnosis state when option 7 is
 * configured. After all tasks finish, the method may run HealthAnalysisMethod on a minute-based
 * schedule, resets module errors after the first pass, copies the values to temp_update_values_old
 * under a lock and queues a UI refresh. BackgroundHealthSystemAnalysisGUI formats elapsed and
 * remaining time into ModelStatus, and both methods switch HealthAnalysisStatus off once
 * AnalysisDuration minutes have passed.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.ObjectModels.APTL;
using CommunityToolkit.Mvvm.ComponentModel;
using Zallevia.CustomWindow;
using Zallevia.DialogService;
using Zallevia.Parameter.Views;
using Zallevia.Theme;
using InstanceIDLogManager;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;

namespace AP_Tool.ViewModels
{
	public partial class APNetworkViewModel : ObservableObject
	{
        /*--------------------------------------------------------------------------*/
        /*  Background Health System Analysis Funtion                               */
        /*--------------------------------------------------------------------------*/
        public async Task<long> BackgroundHealthSystemAnalysis(object sender, System.EventArgs e)
        {
            // A new token source is created on every pass and kept in the field, so cancelling it
            // affects only the tasks of the pass in flight; the token reaches both the semaphore
            // wait and StartNew.
            tokenSourceHealthSystemAnalysis = new CancellationTokenSource();
            CancellationToken token = tokenSourceHealthSystemAnalysis.Token;

            // Stays 0 when the client is disconnected or an exception escapes before all tasks are
            // awaited, so a return of 0 means no duration was measured.
            long time_duration = 0;

            try
            {
                // The stopwatch runs across passes: two readings of it give this pass's duration,
                // while its total elapsed time drives the analysis schedule and the duration
                // limit.
                long time_start = healthAnalysisStopWatch.ElapsedMilliseconds;
                // msg is never filled, so the failure log entries below carry only their fixed
                // text.
                string msg = "";
                // Without a connection nothing is read or written, not even the diagnosis update,
                // and the pass reports a duration of 0.
                if (_engpclient.Connected() == false)
                {
                    return 0;
                }

                //second process is to read the diag status mask of all devices
                DiagnosisUpdate(false, out _);

                //Process 3 is the read the actual ap parameters in the phy parameter model.
                Task[] tasks_ap_update = new Task[APList.Count];

                // With ENGxParallel at most six modules are read at the same time; otherwise the
                // semaphore makes the tasks run one after another.
                var concurrencyLevel = ENGxParallel ? 6 : 1;
                var concurrencySemaphore = new SemaphoreSlim(concurrencyLevel);

                // One entry per module, indexed like APList; each task writes only its own index,
                // so tasks never share an element. Entries for absent modules keep their default
                // values.
                ap_module_update_values[] temp_update_values =
                    new ap_module_update_values[APList.Count];

                for (var n = 0; n < APList.Count; n++)
                {
                    // Create a local variable to store the current value of n
                    int index = n;
                    // Absent modules get no task, so their entry in tasks_ap_update stays null and
                    // is filtered out before WhenAll.
                    if (!APList[index].DiagState.Present)
                    {
                        // For a module that cannot be read, the diagnosis state of option 7 is the
                        // only field written.
                        var opt = log_options.FirstOrDefault(o => o.Identifier == 7);
                        // No record at all is written for an absent module when option 7 is not
                        // among the configured log options.
                        if (opt.Identifier == 7)
                        {
                            // Record layout: bytes 0-1 hold the module index, bytes 2-5 the Unix
                            // time, and each option writes its data at 6 plus its Offset, with
                            // optionOffset used as the size of that option area. Example:
                            // optionOffset 40 gives a 46-byte value.
                            int totalLength = 6 + optionOffset;

                            var APLogData = new TLV(
                                "MSER",
                                (ushort)(totalLength),
                                new byte[(int)totalLength]);

                            // The buffer is cleared so that options which are not read, or whose
                            // reads fail, leave zeros in their slots.
                            Array.Clear(APLogData.Value, 0, APLogData.Value.Length);

                            // Write the APIndex and the timestamp
                            Array.Copy(BitConverter.GetBytes(APList[index].APIndex), APLogData.Value, 2); // Index
                            // GetBytes of a long yields eight bytes; only the first four are
                            // copied, which on a little-endian machine are the low 32 bits of the
                            // seconds.
                            Array.Copy(BitConverter.GetBytes(DateTimeOffset.Now.ToUnixTimeSeconds()), 0, APLogData.Value, 2, 4);

                            // Writes the one-byte Complete value of the diagnosis state; with an
                            // Offset of 12 it lands at byte 18.
                            APLogData.Value[(int)(6 + opt.Offset)] = APList[index].DiagState.Complete;
                            // Each record is written to the backlog as soon as it is built, so
                            // records of absent and present modules interleave in the order they
                            // are finished.
                            writer.WriteBytes(BackLogHandle, APLogData.ConvertToArray());
                        }
                        // No slot was taken for this module (the update tasks take their own), so
                        // none is released here.
                    }

                    else
                        tasks_ap_update[index] = Task.Factory.StartNew(async () =>
                        {
                            // The lambda is async, so StartNew returns a task of a task; Unwrap
                            // turns it into one that completes only when this whole body,
                            // including every awaited read, is done, which is what WhenAll waits
                            // for.
                            try
                            {
                                // Wait to enter the semaphore.
                                // If the semaphore's count is 0, then enter and wait.
                                // If the semaphore's count is > 0, then decrement the count and enter.
                                try
                                {
                                    // Wait blocks a pool thread until one of the concurrency slots
                                    // is free; cancelling the pass's token ends the wait with
                                    // OperationCanceledException and the module gets no record.
                                    concurrencySemaphore.Wait(token);
                                }
                                catch (OperationCanceledException OPcanceled)
                                {
                                    // Handle cancellation from the timer
                                    return;
                                }

                                // Same layout as the absent-module record, but here every
                                // configured option may fill its own slot.
                                int totalLength = 6 + optionOffset;

                                var APLogData = new TLV(
                                    "MSER",
                                    (ushort)(totalLength),
                                    new byte[(int)totalLength]);

                                Array.Clear(APLogData.Value, 0, APLogData.Value.Length);

                                // Write the APIndex and the timestamp
                                Array.Copy(BitConverter.GetBytes(APList[index].APIndex), APLogData.Value, 2); // Index
                                Array.Copy(BitConverter.GetBytes(DateTimeOffset.Now.ToUnixTimeSeconds()), 0, APLogData.Value, 2, 4);

                                // Options 4, 8 and 9 all take their bytes from parameter 20089;
                                // this flag makes the first of them read it once for all three
                                // channels and lets the others reuse the saved copies.
                                bool param_20089_read = false;
                                // One saved 20089 answer per channel; an entry stays null when the
                                // read fails or returns fewer than 28 bytes, and the copy loops
                                // skip null channels.
                                byte[][] param_20089_data = new byte[3][];

                                // Starts as valid; only a failed read of 20089 or 20069 turns it
                                // false, while failures of the other parameters leave it true.
                                temp_update_values[index].valid = true;

                                // Each configured option triggers its own reads and fills its own
                                // region of the record; identifiers without a case here are
                                // ignored.
                                foreach (var opt in log_options)
                                {
                                    switch (opt.Identifier)
                                    {
                                        // Parameter 20087 on channel 0; only an exact two-byte
                                        // answer is used, decoded as an unsigned 16-bit value and
                                        // copied unchanged into the record.
                                        case 1: //Configured short address
                                            var param20087 = await _engpclient.ReadAPParameterAsync(APList[index].APIndex, 20087, 0);
                                            if (param20087.return_value == 0)
                                            {
                                                if (param20087.data != null && param20087.data.Count() == 2)
                                                {
                                                    temp_update_values[index].uelsen = BitConverter.ToUInt16(param20087.data, 0);
                                                    Array.Copy(param20087.data, 0, APLogData.Value,(int)(6 + opt.Offset), 2);
                                                }
                                            }
                                            else
                                            {
                                                if (DebugSystemAnalysis == true)
                                                    CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20087. " + msg);
                                                // Of all read failures in this loop, only this one
                                                // increments _crclogerrorcounter.
                                                _crclogerrorcounter++;
                                            }
                                            break;
                                        case 2: //Actual short address
                                            // Modules for which HasNotUload is true skip this
                                            // read, leaving their record slot zero and uload at
                                            // its default.
                                            if (!APHelpers.HasNotUload(APList[index].ModuleCode))
                                            {
                                                var uload = await _engpclient.ReadAPParameterAsync(APList[index].APIndex, 20088, 0);
                                                if (uload.return_value == 0)
                                                {
                                                    if (uload.data != null && uload.data.Count() == 2)
                                                    {
                                                        temp_update_values[index].uload = BitConverter.ToUInt16(uload.data, 0);
                                                        Array.Copy(uload.data, 0, APLogData.Value, (int)(6 + opt.Offset), 2);
                                                    }
                                                }
                                                else
                                                {
                                                    if (DebugSystemAnalysis == true)
                                                        CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20088. " + msg);
                                                }
                                            }
                                            break;
                                        case 3: //ASIC Temperature
                                                // ASIC Temperature
                                            var asic_temp = await _engpclient.ReadAPParameterAsync(APList[index].APIndex, 20085, 0);
                                            if (asic_temp.return_value == 0)
                                            {
                                                // Stored as a signed 16-bit value, but only the
                                                // first byte of the answer goes into the one-byte
                                                // record slot, so the log keeps just that byte.
                                                if (asic_temp.data != null && asic_temp.data.Count() == (int?)2)
                                                {
                                                    temp_update_values[index].asic_temp = BitConverter.ToInt16(asic_temp.data, 0);
                                                    Array.Copy(asic_temp.data, 0, APLogData.Value, (int)(6 + opt.Offset), 1);
                                                }
                                            }
                                            else
                                            {
                                                if (DebugSystemAnalysis == true)
                                                    CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20085. " + msg);
                                            }
                                            break;
                                        case 4: //MaxEVM & PeakRx
                                            if (param_20089_read == false)
                                            {
                                                // A fresh three-entry array is made only on the
                                                // first 20089 read; channels whose read fails stay
                                                // null, which the MaxEvm history below turns into 0.
                                                temp_update_values[index].link_info = new LinkInformation[3];
                                                for (ushort ch = 0; ch < 3; ch++)
                                                {
                                                    var param20089 = await _engpclient.ReadAPParameterAsync(APList[index].APIndex, 20089, ch);
                                                    if (param20089.return_value != 0)
                                                    {
                                                        temp_update_values[index].valid = false;
                                                        if (DebugSystemAnalysis == true)
                                                            CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20089. " + msg);
                                                    }
                                                    else
                                                    {
                                                        // Answers shorter than 28 bytes are dropped; longer
                                                        // ones are copied whole so that options 8 and 9 can
                                                        // reach bytes beyond 28.
                                                        if (param20089.data != null && param20089.data.Count() >= 28)
                                                        {
                                                            param_20089_data[ch] = new byte[param20089.data.Length];
                                                            param20089.data.CopyTo(param_20089_data[ch], 0);
                                                            LinkInformation link_info = new LinkInformation(param_20089_data[ch]);
                                                            temp_update_values[index].link_info[ch] = link_info;
                                                        }
                                                    }
                                                }
                                                param_20089_read = true;
                                            }

                                            // MaxEVM                                           
                                            for (ushort ch = 0; ch < 3; ch++)
                                            {
                                                // The first 10 bytes of each channel go into
                                                // consecutive 10-byte slots. Example: Offset 20 puts
                                                // channel 0 at bytes 26-35, channel 1 at 36-45 and
                                                // channel 2 at 46-55.
                                                if (param_20089_data[ch] != null)
                                                    Array.Copy(param_20089_data[ch], 0, APLogData.Value, (int)(6 + opt.Offset + ch * 10), 10);
                                            }
                                            break;
                                        case 5: //Uptime
                                            var uptime = await _engpclient.ReadAPParameterAsync(APList[index].APIndex, 20092, 0);
                                            if (uptime.return_value == 0)
                                            {
                                                if (uptime.data != null && uptime.data.Count() == 4)
                                                {
                                                    // The 32-bit count of seconds is formatted as days
                                                    // plus clock time; 90061 seconds becomes "1d,
                                                    // 01:01:01".
                                                    TimeSpan t = TimeSpan.FromSeconds(Convert.ToDouble(BitConverter.ToUInt32(uptime.data, 0)));
                                                    temp_update_values[index].uptime = t.ToString(@"d\d\,\ hh\:mm\:ss");
                                                    Array.Copy(uptime.data, 0, APLogData.Value, (int)(6 + opt.Offset), 4);
                                                }
                                            }
                                            else
                                            {
                                                if (DebugSystemAnalysis == true)
                                                    CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20092. " + msg);
                                            }
                                            break;
                                        case 6:
                                            // Counters default to 0 per channel; with a plain
                                            // two-byte answer only the CRC count is filled and the
                                            // other arrays stay zero.
                                            ushort[] _crc_failures = new ushort[3];
                                            ushort[] _decode_error_counter = new ushort[3];
                                            ushort[] _protocol_error_counter = new ushort[3];
                                            ushort[] _invalid_ap_slot_counter = new ushort[3];
                                            uint[] _slot_counter = new uint[3];

                                            for (ushort ch = 0; ch < 3; ch++)
                                            {
                                                // Parameter 20069 is read per channel and its answer
                                                // length selects the format: exactly 2 bytes is the
                                                // plain CRC count, 12 or more is the extended
                                                // layout, other lengths are ignored.
                                                var param20069 = await _engpclient.ReadAPParameterAsync(APList[index].APIndex, 20069, ch);
                                                if (param20069.return_value != 0)
                                                {
                                                    temp_update_values[index].valid = false;
                                                    if (DebugSystemAnalysis == true)
                                                        CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20069. " + msg);
                                                }

                                                else
                                                {
                                                    if (param20069.data != null && param20069.data.Count() == 2)
                                                    {
                                                        _crc_failures[ch] = Convert.ToUInt16(BitConverter.ToUInt16(param20069.data, 0));
                                                        // Each channel owns a 13-byte slot, and the plain
                                                        // format fills its first two bytes. Example: with
                                                        // Offset 30, channel 1 starts at 6 + 30 + 13 = 49.
                                                        Array.Copy(param20069.data, 0, APLogData.Value, (int)(6 + opt.Offset + ch * 13), 2);
                                                        APList[index].ExtendedCRC = false;
                                                    }
                                                    else if (param20069.data != null && param20069.data.Count() >= 12)
                                                    {
                                                        // ExtendedCRC is set from each channel's answer in
                                                        // turn, so the module keeps the format of the latest
                                                        // channel read, and the master check below uses the
                                                        // current channel's format.
                                                        APList[index].ExtendedCRC = true;
                                                        // Extended layout: CRC count at byte 0, decode
                                                        // errors at 2, protocol errors at 4 and invalid slot
                                                        // count at 6, all 16-bit, then a 32-bit slot counter
                                                        // at 8.
                                                        _crc_failures[ch] = BitConverter.ToUInt16(param20069.data, 0);
                                                        _decode_error_counter[ch] = BitConverter.ToUInt16(param20069.data, 2);
                                                        _protocol_error_counter[ch] = BitConverter.ToUInt16(param20069.data, 4);
                                                        _invalid_ap_slot_counter[ch] = BitConverter.ToUInt16(param20069.data, 6);
                                                        _slot_counter[ch] = BitConverter.ToUInt32(param20069.data, 8);

                                                        // Copies 13 bytes when the answer is longer than 12
                                                        // and 12 bytes otherwise, so one byte beyond the
                                                        // counters of a longer answer reaches the log.
                                                        Array.Copy(param20069.data, 0, APLogData.Value, (int)(6 + opt.Offset + ch * 13), param20069.data.Count() > 12 ? 13 : 12);
                                                    }

                                                    // For modules even with extended crc const (active masters) the invalid ap-slot Counter is not valid
                                                    if (APHelpers.IsAPMasterModule(APList[index].ModuleCode) && (!APList[index].ExtendedCRC))
                                                    {

                                                        // For master modules in the plain format the invalid
                                                        // slot count comes from parameter 20070 instead; the
                                                        // result variable of 20069 is reused for it.
                                                        param20069 = await _engpclient.ReadAPParameterAsync(APList[index].APIndex, 20070, ch);
                                                        if (param20069.return_value != 0)
                                                        {
                                                            if (DebugSystemAnalysis == true)
                                                                CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20070. " + msg);
                                                        }

                                                        else
                                                        {
                                                            if (param20069.data != null && param20069.data.Count() == 2)
                                                            {
                                                                _invalid_ap_slot_counter[(int)ch] = Convert.ToUInt16(BitConverter.ToUInt16(param20069.data, 0));
                                                                // The +6 puts this count where the extended layout
                                                                // keeps it, at byte 6 of the channel slot; with
                                                                // Offset 30 and channel 1 that is byte 55.
                                                                Array.Copy(param20069.data, 0, APLogData.Value, (int)(6 + opt.Offset + ch * 13 + 6), 2);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Assigned after the channel loop even when every read
                                            // failed, so the arrays then hold zeros rather than
                                            // null.
                                            temp_update_values[index].crc_error = _crc_failures;
                                            temp_update_values[index].decode_error = _decode_error_counter;
                                            temp_update_values[index].protocol_error = _protocol_error_counter;
                                            temp_update_values[index].inv_slot_counter = _invalid_ap_slot_counter;
                                            temp_update_values[index].slot_counter = _slot_counter;
                                            break;
                                        case 7:
                                            // Present modules log their diagnosis Complete byte
                                            // the same way as absent ones.
                                            APLogData.Value[(int)(6 + opt.Offset)] = APList[index].DiagState.Complete;
                                            break;
                                        case 8: //Max Jitter pk2pk
                                            if (param_20089_read == false)
                                            {
                                                temp_update_values[index].link_info = new LinkInformation[3];
                                                for (ushort ch = 0; ch < 3; ch++)
                                                {
                                                    var param20089 = await _engpclient.ReadAPParameterAsync(APList[index].APIndex, 20089, ch);
                                                    if (param20089.return_value != 0)
                                                    {
                                                        temp_update_values[index].valid = false;
                                                        if (DebugSystemAnalysis == true)
                                                            CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20089. " + msg);
                                                    }
                                                    else
                                                    {
                                                        if (param20089.data != null && param20089.data.Count() >= 28)
                                                        {
                                                            param_20089_data[ch] = new byte[param20089.data.Length];
                                                            param20089.data.CopyTo(param_20089_data[ch], 0);
                                                            LinkInformation link_info = new LinkInformation(param_20089_data[ch]);
                                                            temp_update_values[index].link_info[ch] = link_info;
                                                        }
                                                    }
                                                }
                                                param_20089_read = true;
                                            }
                                            for (ushort ch = 0; ch < 3; ch++)
                                            {
                                                // Copies bytes 28-33 of each channel's answer into
                                                // 6-byte slots, only from answers of at least 34
                                                // bytes; shorter answers leave that channel's slot
                                                // zero.
                                                if (param_20089_data[ch] != null && param_20089_data[ch].Length >= 34)
                                                    Array.Copy(param_20089_data[ch], 28, APLogData.Value, (int)(6 + opt.Offset + ch * 6), 6);
                                            }
                                            break;
                                        case 9: //Max Jitter rms
                                            if (param_20089_read == false)
                                            {
                                                temp_update_values[index].link_info = new LinkInformation[3];
                                                for (ushort ch = 0; ch < 3; ch++)
                                                {
                                                    var param20089 = await _engpclient.ReadAPParameterAsync(APList[index].APIndex, 20089, ch);
                                                    if (param20089.return_value != 0)
                                                    {
                                                        temp_update_values[index].valid = false;
                                                        if (DebugSystemAnalysis == true)
                                                            CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20089. " + msg);
                                                    }
                                                    else
                                                    {
                                                        if (param20089.data != null && param20089.data.Count() >= 28)
                                                        {
                                                            param_20089_data[ch] = new byte[param20089.data.Length];
                                                            param20089.data.CopyTo(param_20089_data[ch], 0);
                                                            LinkInformation link_info = new LinkInformation(param_20089_data[ch]);
                                                            temp_update_values[index].link_info[ch] = link_info;
                                                        }
                                                    }
                                                }
                                                param_20089_read = true;
                                            }
                                            for (ushort ch = 0; ch < 3; ch++)
                                            {
                                                // Copies bytes 38-41 into 4-byte slots, only from
                                                // answers of at least 42 bytes. Example: Offset 50
                                                // puts channel 2 at bytes 64-67.
                                                if (param_20089_data[ch] != null && param_20089_data[ch].Length >= 42)
                                                    Array.Copy(param_20089_data[ch], 38, APLogData.Value, (int)(6 + opt.Offset + ch * 4), 4);
                                            }
                                            break;
                                    }
                                }

                                // The record is written once per module after all options, even
                                // when some reads failed, so failed fields appear as zeros.
                                writer.WriteBytes(BackLogHandle, APLogData.ConvertToArray());

                                //if this is not the first time refeshing, create new data for the diagnose window.
                                if (first_health_analysis_done == true)
                                {
                                    // History for the diagnose window is only added after the
                                    // first pass, whose errors are cleared by ResetErrors further
                                    // down.
                                    APList[index].new_ap_health_data.DiagState = APList[index].DiagState;
                                    // A channel without link information (failed or short
                                    // 20089 read) counts as 0, as in the analysis plots.
                                    APList[index].new_ap_health_data.MaxEvmArray.Add(new ushort[]{
                                        temp_update_values[index].link_info?[0]?.MaxEvm ?? 0,
                                        temp_update_values[index].link_info?[1]?.MaxEvm ?? 0,
                                        temp_update_values[index].link_info?[2]?.MaxEvm ?? 0
                                    });

                                    // Each history sample carries the total elapsed analysis time
                                    // at the moment this module finished, not the start of the
                                    // pass.
                                    APList[index].new_ap_health_data.EllapsedTime = healthAnalysisStopWatch.Elapsed;
                                    // The error arrays are stored by reference; they stay null
                                    // when option 6 is not configured, since only that case
                                    // assigns them.
                                    APList[index].new_ap_health_data.APPhyErrors.CRCErrors = temp_update_values[index].crc_error;
                                    APList[index].new_ap_health_data.APPhyErrors.DecodeErrors = temp_update_values[index].decode_error;
                                    APList[index].new_ap_health_data.APPhyErrors.ProtocolErrors = temp_update_values[index].protocol_error;

                                    // A missing or short invalid-slot array is replaced by three
                                    // zeros, so the window always gets one value per channel.
                                    if (temp_update_values[index].inv_slot_counter == null || (temp_update_values[index].inv_slot_counter.Count() < 3))
                                        APList[index].new_ap_health_data.APPhyErrors.InvalidApSlotCounter = new ushort[3];
                                    else
                                        APList[index].new_ap_health_data.APPhyErrors.InvalidApSlotCounter = temp_update_values[index].inv_slot_counter;
                                }

                            }
                            catch (Exception ex)
                            {
                                // A failure in one module's task is logged and ends only that
                                // task; the other modules continue, and WhenAll sees this task as
                                // completed.
                                CreateLogEntry(LogLevel.Error, "BackgroundHealthSystemAnalysis Exception: " + ex.Message);
                            }
                            finally
                            {
                                try
                                {
                                    // Release the semaphore even if an exception occurs
                                    concurrencySemaphore?.Release();
                                }
                                catch (Exception ex)
                                {
                                    // Errors from Release are logged so that the task still
                                    // completes normally.
                                    CreateLogEntry(LogLevel.Error, "BackgroundHealthSystemAnalysis Exception: " + ex.Message);
                                }
                            }
                        }, token).Unwrap();
                }

                //wait here until all background tasks has finished
                try
                {
                    // Null entries belong to absent modules and are skipped.
                    await Task.WhenAll(tasks_ap_update.Where(task => task != null));
                    // Measured on the shared stopwatch, so it covers the diagnosis update and all
                    // module tasks.
                    time_duration = healthAnalysisStopWatch.ElapsedMilliseconds - time_start;
                    CreateLogEntry(LogLevel.Debug, $"Background health task time elapsed {time_duration}");
                    // Runs HealthAnalysisMethod once per interval of 60000 / healthCheckPerMin ms,
                    // using integer division. Example: healthCheckPerMin 4 gives 15000 ms, and
                    // with _actual_analysis_count at 2 it runs once more than 45000 ms have
                    // elapsed. Only one interval is counted per pass, so after a long pass the
                    // schedule catches up over later passes.
                    if (healthAnalysisStopWatch.ElapsedMilliseconds > (_actual_analysis_count + 1) * (60000 / healthCheckPerMin))
                    {
                        _actual_analysis_count++;
                        bool new_analysis_data_notification;
                        // _aplist is passed by reference, and the out flag reports whether the
                        // analysis produced new data.
                        HealthAnalysisMethod(ref _aplist, false, out new_analysis_data_notification);
                        if (new_analysis_data_notification == true)
                        {
                            // Only new results change this flag, and this method never sets it
                            // back to true.
                            xHealthAnalysisInfoCollapsed = false;
                        }
                    }
                }
                catch (AggregateException ex)
                {
                    CreateLogEntry(LogLevel.Error, "Task exception for background health system analysis: " + ex.Message);
                }

                //reset the errors on the first health analysis, to neglect errors before the tool is connected.
                if (first_health_analysis_done == false)
                {
                    // On the first completed pass errors are reset and the flag is set, which
                    // starts the history samples above from the next pass on.
                    AddFlowDocumentEntry("Info: Reset AP errors first...", Brushes.Black);
                    ResetErrors(false);
                    first_health_analysis_done = true;
                }

                //hier Wert für die View Notification setzen, dass neue Daten vorhanden sind.
                lock (temp_update_values_old)
                {
                    // Reallocates the shared copy when the module count has changed, so CopyTo
                    // always has a target of equal length.
                    if (temp_update_values == null || temp_update_values.Length != temp_update_values_old.Length)
                    {
                        temp_update_values_old = new ap_module_update_values[temp_update_values.Length];
                    }

                    // The previous pass's values are replaced as a whole inside the lock.
                    temp_update_values.CopyTo(temp_update_values_old, 0);
                }

                // Without a WPF Application the refresh is skipped; BeginInvoke queues
                // UpdateValuesDispatcher on the UI thread without waiting, so this method can
                // return before the view is updated.
                if (Application.Current != null)
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //show the the updated values if the view instance is available and show it, which
                        // are available in temp_update_values_old
                        UpdateValuesDispatcher(false); // true: keine neuen Daten notifications zeigen
                    }));
            }
            catch (Exception ex)
            {
                // Catch any other exceptions that may occur
                // Log or handle the exception appropriately
                CreateLogEntry(LogLevel.Error, "Exception in Health System Analysis occured: " + ex.Message);
                // The limit is checked here too, so a pass that keeps failing still ends the
                // analysis after AnalysisDuration minutes; a value of 0 means no limit.
                if ((AnalysisDuration != 0) && (healthAnalysisStopWatch.Elapsed > new TimeSpan(0, AnalysisDuration, 0)))
                {
                    HealthAnalysisStatus = false;
                }
            }

            // The pass duration in milliseconds, or 0 when it was not measured.
            return time_duration;
        }

        /// <summary>
        /// Formats the status line from the shared stopwatch and stops the analysis once the
        /// configured duration is exceeded.
        /// </summary>
        public void BackgroundHealthSystemAnalysisGUI(object sender, System.EventArgs e)
        {
            try
            {
                String delta;

                // AnalysisDuration is in minutes, with 0 meaning unlimited. Example: 90 minutes
                // with 30 minutes elapsed gives a remaining time of "01:00:00 hours".
                if (AnalysisDuration != 0)
                {   //not unlimited
                    TimeSpan t = (new TimeSpan(0, AnalysisDuration, 0)).Subtract(healthAnalysisStopWatch.Elapsed);
                    // Times of a day or more use the dd.hh:mm:ss format with a "days" suffix, so 1
                    // day and 2 hours shows "01.02:00:00 days".
                    if (t.Days > 0)
                        delta = t.ToString(@"dd\.hh\:mm\:ss") + " days";
                    else
                        delta = t.ToString(@"hh\:mm\:ss") + " hours";
                }
                else
                    delta = "Unlimited";

                // Elapsed time follows the same formatting rules as the remaining time.
                TimeSpan elapsed = healthAnalysisStopWatch.Elapsed;
                String elapsedText = "";

                if (elapsed.Days > 0)
                    elapsedText = elapsed.ToString(@"dd\.hh\:mm\:ss") + " days";
                else
                    elapsedText = elapsed.ToString(@"hh\:mm\:ss") + " hours";

                // Any exception while formatting is swallowed by the empty catch below and leaves
                // the previous status text in place.
                this.ModelStatus = "Health Analysis  -  Time elapsed: " + elapsedText + " - Time remaining: " + delta;
            }
            catch { }
            // This check sits outside the try, so the limit still ends the analysis when
            // formatting fails.
            if ((AnalysisDuration != 0) && (healthAnalysisStopWatch.Elapsed > new TimeSpan(0, AnalysisDuration, 0)))
            {
                this.HealthAnalysisStatus = false;
            }
        }
    }
}

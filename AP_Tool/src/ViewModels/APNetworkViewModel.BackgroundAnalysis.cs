/*
 * Polls an industrial bus network through `_engpclient` and keeps two kinds of state up to date.
 * One path is a loop: `threadPDDiag` calls `taskUpdatePDDiagParam` once per cycle, which copies
 * live process data into per-module history arrays and refreshes IO-Link devices. The other is
 * `BackgroundSystemAnalysis`, a timer handler that reads diagnostic parameters from every present
 * module, with up to six modules read at once. It writes each module's results as TLV records to
 * the backlog file and passes a snapshot of the values to the UI thread. Both paths set `Online`
 * to false on connection loss or on too many errors.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.ObjectModels.APTL;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ENGPv2_Handling;
using ICSharpCode.AvalonEdit;
using log4net.Appender;
using Newtonsoft.Json;
using OxyPlot;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// Runs until `Online` is cleared, the token is cancelled or the error limit is passed, so
        /// each pass does one update and then one sleep. Cancellation is only checked at the top of
        /// a pass, so a cancel takes effect after at most one update plus one `PdTime` sleep.
        /// </summary>
        private void threadPDDiag(CancellationToken token)
        {
            // Starts every run of the loop with a fresh error count, so errors from an earlier
            // online session do not count toward the limit.
            _online_error_counter = 0;
            while (Online)
            {
                if (token.IsCancellationRequested)
                    break;

                // Both arguments are null because the method has an event-handler signature but
                // ignores both parameters.
                taskUpdatePDDiagParam(null, null);

                // `PdTime` is taken as milliseconds by `Thread.Sleep` and sets the polling period.
                // With `PdTime` at 100, the loop makes roughly ten updates a second, plus the time
                // each update takes.
                Thread.Sleep(PdTime);

                // A `LimitErrorSystemAnalysis` of zero or less turns this check off. With a limit
                // of 5, the loop ends on the pass where the counter reaches 6.
                if (_online_error_counter > LimitErrorSystemAnalysis && LimitErrorSystemAnalysis > 0)
                {
                    break;
                }
            }

            // Runs on every exit path (cancel, error limit, or `Online` already false), so the
            // rest of the view model sees the session as ended.
            Online = false;
        }

        /// <summary>
        /// Does one process-data cycle. It first checks the connection, then runs a diagnosis
        /// update and a process-data update while holding `xBlocked`, stores the new process data
        /// in ring buffers, and reads parameters only on every fourth cycle. It can be called from
        /// the loop thread or as a timer handler. `xBlocked` keeps the cycle from overlapping other
        /// code that waits on it.
        /// </summary>
        private void taskUpdatePDDiagParam(object source, EventArgs e)
        {
            int num = 0;

            // Returns before `xBlocked` is taken, so no release is needed on this path.
            if (!_engpclient.Connected())
            {
                Online = false;
                return;
            }

            try
            {
                // Blocks until `xBlocked` is free. Every path after this point must release it:
                // the early return below releases it itself, and the normal and exception paths
                // fall through to the release at the end.
                xBlocked.Wait();
                // `m_dataChanged` is only turned into `xSystemChanged = true` here and is never
                // cleared here. Clearing the flag is left to whoever reads it.
                num = DiagnosisUpdate(_slow_mode, out var m_dataChanged);

                if (m_dataChanged == true)
                    xSystemChanged = true;

                // The diagnosis results 3, 4 and 5 end the session: the client is closed,
                // `xBlocked` is released, and `pdDiagTimer` is disabled so a timer-driven call
                // does not come back. Every other result carries on to the process-data read.
                if (num == 3 || num == 4 || num == 5)
                {
                    _engpclient.Close();
                    Online = false;
                    xBlocked.Release();
                    pdDiagTimer.Enabled = false;
                    return;
                }

                // Must run before the loop below, which copies from `ProcessDataIn` and
                // `ProcessDataOut`.
                ProcessDataUpdate(_slow_mode);
                // Each module keeps a two-dimensional history, indexed by byte position and then
                // by sample slot. All modules write the same `_pd_counter` slot in a cycle, so
                // column N holds one moment across the whole network.
                foreach (APModule item in APList)
                {
                    if (item.ProcessDataIn != null && item.ProcessDataIn.Length != 0)
                    {
                        for (int i = 0; i < item.ProcessDataIn.Length; i++)
                        {
                            // Arrays that are null or empty are skipped. The history array must
                            // have at least as many rows as the module has process-data bytes, or
                            // this write throws and the catch below ends the session.
                            item.PDDataInput[i, _pd_counter] = item.ProcessDataIn[i];
                        }
                    }

                    if (item.ProcessDataOut != null && item.ProcessDataOut.Length != 0)
                    {
                        for (int j = 0; j < item.ProcessDataOut.Length; j++)
                        {
                            item.PDDataOutput[j, _pd_counter] = item.ProcessDataOut[j];
                        }
                    }

                    // IO-Link devices are refreshed both for modules recognised by module code and
                    // for modules flagged with `IOLinkSupport`.
                    if (APHelpers.IsIOLModule(item.ModuleCode) || item.IOLinkSupport)
                    {
                        foreach (IOLDevice iOLDevice in item.IOLDeviceList)
                        {
                            iOLDevice.UpdateSingleIO(true);
                        }
                    }
                }

                // The slot index runs 0, 1, ..., 1999 and then wraps to 0. The history is
                // therefore a ring of 2000 samples, and the oldest sample is overwritten first.
                if (_pd_counter < 1999)
                {
                    _pd_counter = (ushort)(_pd_counter + 1);
                }
                else
                {
                    _pd_counter = 0;
                }

                // Reads parameters only when `reductionRatio` is 0, 4, 8 and so on, which is one
                // cycle in four. The first cycle with a fresh counter reads them.
                if (reductionRatio % 4 == 0)
                {
                    ParameterUpdate(_slow_mode);
                }

                reductionRatio++;
            }
            catch (Exception ex)
            {
                // Any failure during the cycle closes the client and clears `Online`, which also
                // ends the `threadPDDiag` loop after its sleep.
                CreateLogEntry(LogLevel.Error, "exception: " + ex.Message);
                _engpclient.Close();
                Online = false;
            }

            // Reached after both the normal path and the catch, so `xBlocked` is released exactly
            // once on those paths.
            xBlocked.Release();
        }

        /// <summary>
        /// Timer handler for CRC and system-analysis logging. When the schedule allows and the
        /// client is connected, it starts one read task per present module. Each task reads the
        /// parameters chosen in `log_options`, packs them into an "MSER" TLV record, and adds
        /// optional "PDOU"/"PDIN" records. After all tasks finish, it adapts the log interval to
        /// the measured run time, passes values to the UI, updates the status text, and stops
        /// logging after the set duration or after too many errors.
        /// </summary>
        private async void BackgroundSystemAnalysis(object sender, EventArgs e)
        {
            // A new token source is stored on every call. Cancelling the stored source stops new
            // module tasks from starting and makes tasks that have not yet begun return.
            tokenSourceBackgroundSystemAnalysis = new CancellationTokenSource();
            CancellationToken token = tokenSourceBackgroundSystemAnalysis.Token;

            try
            {
                Task[] triggerOnSendDataTasks;
                // `time_start` is the time since logging started, in milliseconds. It is used both
                // for the schedule check below and to measure how long this run takes.
                var time_start = crcStopWatch.ElapsedMilliseconds;
                // skip call if we need more time than an interval, to free up processor time for other stuff
                if (CrcLogtime * 1000 <= 500 || time_start >= background_analysis_calls * CrcLogtime * 1000)
                {
                    // The check above runs every tick when the interval is 0.5 s or shorter.
                    // Otherwise a tick runs only once the stopwatch has reached `calls ×
                    // interval`. With `CrcLogtime` at 2 and three runs done, a tick at 4000 ms is
                    // skipped and one at 6000 ms or later runs. The counter only grows on runs, so
                    // slow runs push the next run back instead of piling up.
                    background_analysis_calls++;

                    // A lost connection returns before the status text, the duration check and the
                    // one-time reset at the end.
                    if(!_engpclient.Connected())
                        return;

                    // Refreshes the diagnosis data before the loop reads `DiagState`. The result
                    // code and the change flag are ignored here.
                    DiagnosisUpdate(false, out _);
                    
                    // Has one slot per module. Slots for absent modules, and for modules not
                    // reached after a cancel, stay null and are filtered out before `WhenAll`.
                    triggerOnSendDataTasks = new Task[APList.Count];

                    // `ENGxParallel` allows up to six module tasks at once; otherwise reads run
                    // one module at a time.
                    int parallelCount = ENGxParallel ? 6 : 1;
                    using (SemaphoreSlim concurrencySemaphore = new SemaphoreSlim(parallelCount))
                    {
                        // Each task writes only its own index in this array, so tasks do not share
                        // elements. The whole array is copied into the shared snapshot after all
                        // tasks have ended.
                        var temp_update_values = new ap_module_update_values[APList.Count];


                        for (int i_ = 0; i_ < APList.Count; i_++)
                        {
                            // Takes a slot before each module. The slot is given back either right
                            // away for an absent module or in the task's `finally`, so the loop
                            // waits here whenever the concurrency limit is reached.
                            concurrencySemaphore?.Wait();

                            if (token.IsCancellationRequested)
                                break;
                            // Copies the index because a `for` loop variable is one variable
                            // shared across iterations. Lambdas that captured `i_` would see its
                            // later values.
                            int i = i_;

                            // Absent modules get no parameter reads. At most they get an "MSER"
                            // record holding only their diagnosis byte.
                            if (!APList[i].DiagState.Present)
                            {
                                // this AP is not connected, stop trying to read data 
                                OptionItem option_item = (from o in log_options where o.Identifier == 7 select o).FirstOrDefault();

                                // FirstOrDefault gives an empty item (Identifier 0) when option 7 is
                                // not in log_options. No record is written for the module then.
                                if (option_item.Identifier == 7)
                                {
                                    // The record value is 6 header bytes plus `optionOffset` bytes
                                    // for option data, and it starts zeroed so that unread fields
                                    // stay 0.
                                    TLV tlv = new TLV("MSER", (ushort)(6 + optionOffset), new byte[6 + optionOffset]);
                                    Array.Clear(tlv.Value, 0, tlv.Value.Length);

                                    // Header bytes 0–1 hold the module's `APIndex`, taken as the
                                    // first two bytes of its `BitConverter` form.
                                    Array.Copy(BitConverter.GetBytes(APList[i].APIndex), tlv.Value, 2);
                                    // Header bytes 2–5 hold the Unix time in seconds: the first
                                    // four bytes of the 8-byte long, which are the low half on a
                                    // little-endian machine.
                                    Array.Copy(BitConverter.GetBytes(DateTimeOffset.Now.ToUnixTimeSeconds()), 0, tlv.Value, 2, 4);

                                    // Option 7's field sits at `6 + Offset`. With an `Offset` of
                                    // 20, the diagnosis byte lands at value index 26.
                                    tlv.Value[6 + option_item.Offset] = APList[i].DiagState.Complete;
                                    writer.WriteBytes(BackLogHandle, tlv.ConvertToArray());
                                }

                                // Absent modules start no task, so their slot is given back here
                                // and is not left to a `finally`.
                                concurrencySemaphore?.Release();
                            }
                            else
                            {
                                // StartNew with an async lambda gives back a Task<Task>. Unwrap
                                // gives a task that ends when the lambda finishes, so WhenAll
                                // below waits for all reads. The semaphore limits how many
                                // lambdas are running at once.
                                triggerOnSendDataTasks[i] = Task.Factory.StartNew(async () =>
                                {
                                    try
                                    {
                                        // A cancel that arrives while this task waits to be
                                        // scheduled makes it return before any read. The `finally`
                                        // still gives back the semaphore slot.
                                        if (token.IsCancellationRequested)
                                            return;

                                        // Same record layout as for absent modules: AP index, then
                                        // Unix seconds, then one field per selected option at `6 +
                                        // opt.Offset`.
                                        TLV tlv = new TLV("MSER", (ushort)(6 + optionOffset), new byte[6 + optionOffset]);
                                        Array.Clear(tlv.Value, 0, tlv.Value.Length);

                                        Array.Copy(BitConverter.GetBytes(APList[i].APIndex), tlv.Value, 2);
                                        Array.Copy(BitConverter.GetBytes(DateTimeOffset.Now.ToUnixTimeSeconds()), 0, tlv.Value, 2, 4);

                                        // Parameter 20089 is read at most once per module per run,
                                        // although options 4, 8 and 9 each use it. The first of
                                        // these options to run fills `param_20089_data`, and the
                                        // later ones only copy from it.
                                        bool param_20089_read = false;
                                        var param_20089_data = new byte[3][];

                                        // `valid` starts true and is cleared only when a read of
                                        // 20089 or 20069 fails for some port. Failed reads of the
                                        // other parameters leave it true.
                                        temp_update_values[i].valid = true;
                                        // Options are handled in the order of `log_options`, and
                                        // each one fills only its own byte range of the record.
                                        foreach (OptionItem opt in log_options)
                                        {
                                            switch (opt.Identifier)
                                            {
                                                // Only a failed read of this parameter increases
                                                // `_crclogerrorcounter`, which the end of the
                                                // handler compares with `LimitErrorSystemAnalysis`
                                                // to stop logging.
                                                case 1: // uel and sen from 20087
                                                    var ret_uel = new engt_response_async_t();
                                                    ret_uel = await _engpclient.ReadAPParameterAsync(APList[i].APIndex, 20087, 0);
                                                    if (ret_uel.return_value == 0)
                                                    {
                                                        if (ret_uel.data != null && ret_uel.data.Count() == 2)
                                                        {
                                                            // The value and the record field are set only when
                                                            // the read succeeds and exactly two bytes come back.
                                                            // Any other length leaves the field zero without
                                                            // counting an error.
                                                            temp_update_values[i].uelsen = BitConverter.ToUInt16(ret_uel.data, 0);
                                                            Array.Copy(ret_uel.data, 0, tlv.Value, 6 + opt.Offset, 2);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if ( DebugSystemAnalysis)
                                                            CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20087. " + ret_uel.msg);
                                                        _crclogerrorcounter++;
                                                    }
                                                    break;
                                                case 2: // uload from 20088
                                                    var ret_uload = new engt_response_async_t();
                                                    // Modules for which `HasNotUload` is true are not
                                                    // asked for this parameter, and their field stays
                                                    // zero.
                                                    if (!APHelpers.HasNotUload(APList[i].ModuleCode))
                                                    {
                                                        ret_uload = await _engpclient.ReadAPParameterAsync(APList[i].APIndex, 20088, 0);
                                                        if (ret_uload.return_value == 0)
                                                        {
                                                            if (ret_uload.data != null && ret_uload.data.Count() == 2)
                                                            {
                                                                temp_update_values[i].uload = BitConverter.ToUInt16(ret_uload.data, 0);
                                                                Array.Copy(ret_uload.data, 0, tlv.Value, 6 + opt.Offset, 2);
                                                            }
                                                        }
                                                        else if (DebugSystemAnalysis)
                                                        {
                                                            CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20088. " + ret_uload.msg);
                                                        }
                                                    }
                                                    break;
                                                case 3: // ASIC Temperature from 20085
                                                    var ret_temperature = new engt_response_async_t();
                                                    ret_temperature = await _engpclient.ReadAPParameterAsync(APList[i].APIndex, 20085, 0);
                                                    if (ret_temperature.return_value == 0)
                                                    {
                                                        if (ret_temperature.data != null && ret_temperature.data.Count() == 2)
                                                        {
                                                            // The full 16-bit signed value goes to the UI
                                                            // snapshot, but only its first byte is copied into
                                                            // the record's one-byte field.
                                                            temp_update_values[i].asic_temp = BitConverter.ToInt16(ret_temperature.data, 0);
                                                            Array.Copy(ret_temperature.data, 0, tlv.Value, 6 + opt.Offset, 1);
                                                        }
                                                    }
                                                    else if (DebugSystemAnalysis)
                                                    {
                                                        CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20085. " + ret_temperature.msg);
                                                    }
                                                    break;
                                                case 4: // Link information and Port mode from 20089
                                                    // Each of the three ports is read with its port
                                                    // number as sub-index. A port that fails is skipped
                                                    // with `continue`, so its `link_info` entry stays
                                                    // null and the other ports are still read.
                                                    if (!param_20089_read)
                                                    {
                                                        temp_update_values[i].link_info = new LinkInformation[3];
                                                        for (ushort j = 0; j < 3; j++)
                                                        {
                                                            var ret_20089 = new engt_response_async_t();
                                                            ret_20089 = await _engpclient.ReadAPParameterAsync(APList[i].APIndex, 20089, j);
                                                            if (ret_20089.return_value != 0)
                                                            {
                                                                temp_update_values[i].valid = false;
                                                                if (DebugSystemAnalysis)
                                                                {
                                                                    CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20089. " + ret_20089.msg);
                                                                }
                                                                continue;
                                                            }
                                                            // Port data shorter than 28 bytes is neither kept
                                                            // nor parsed, so the copy loops below skip that
                                                            // port.
                                                            if (ret_20089.data != null && ret_20089.data.Count() >= 28)
                                                            {
                                                                param_20089_data[j] = new byte[ret_20089.data.Length];
                                                                Array.Copy(ret_20089.data, param_20089_data[j], ret_20089.data.Length);
                                                                LinkInformation link_info = new LinkInformation(param_20089_data[j]);
                                                                temp_update_values[i].link_info[j] = link_info;
                                                            }
                                                        }
                                                        param_20089_read = true;
                                                    }

                                                    // Copies the first 10 bytes of each port into a
                                                    // 10-byte slot. Port 2 goes to `6 + Offset + 20`
                                                    // through `6 + Offset + 29`.
                                                    for (ushort j = 0; j < 3; j++)
                                                    {
                                                        if (param_20089_data[j] != null && param_20089_data[j].Count() >= 10)
                                                        {
                                                            Array.Copy(param_20089_data[j], 0, tlv.Value, 6 + opt.Offset + j * 10, 10);
                                                        }
                                                    }
                                                    break;
                                                case 5: // Uptime from 20092
                                                    var ret_uptime = new engt_response_async_t();
                                                    ret_uptime = await _engpclient.ReadAPParameterAsync(APList[i].APIndex, 20092, 0);
                                                    if (ret_uptime.return_value == 0)
                                                    {
                                                        if (ret_uptime.data != null && ret_uptime.data.Count() == 4)
                                                        {
                                                            // Formats seconds as days and clock time. 90061
                                                            // seconds becomes "1d, 01:01:01", and the raw four
                                                            // bytes go into the record unchanged.
                                                            var timespan = TimeSpan.FromSeconds(Convert.ToDouble(BitConverter.ToUInt32(ret_uptime.data, 0)));
                                                            temp_update_values[i].uptime = timespan.ToString(@"d'd, 'hh\:mm\:ss");
                                                            Array.Copy(ret_uptime.data, 0, tlv.Value, 6 + opt.Offset, 4);
                                                        }
                                                    }
                                                    else if (DebugSystemAnalysis)
                                                    {
                                                        CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20092. " + ret_uptime.msg);
                                                    }

                                                    break;
                                                case 6: // CRC Errors & AP Master CRC Failure Counter from 20069/20070
                                                    ushort[] _crc_failures = new ushort[3];
                                                    ushort[] _decode_error_counter = new ushort[3];
                                                    ushort[] _protocol_error_counter = new ushort[3];
                                                    ushort[] _invalid_ap_slot_counter = new ushort[3];
                                                    uint[] _slot_counter = new uint[3];
                                                    for (ushort j = 0; j < 3; j++)
                                                    {
                                                        var ret_crc = new engt_response_async_t();
                                                        // The port number is the sub-index. Each port owns a
                                                        // 13-byte slot in the record, so port 2 starts at `6
                                                        // + Offset + 26`.
                                                        ret_crc = await _engpclient.ReadAPParameterAsync(APList[i].APIndex, 20069, j);
                                                        if (ret_crc.return_value != 0)
                                                        {
                                                            temp_update_values[i].valid = false;
                                                            if (DebugSystemAnalysis)
                                                            {
                                                                CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20069. " + ret_crc.msg);
                                                            }
                                                            continue;
                                                        }

                                                        // The reply length picks the layout. Two bytes carry
                                                        // only the CRC counter. Twelve or more bytes carry
                                                        // five counters, and any other length leaves that
                                                        // port's counters zero.
                                                        if (ret_crc.data != null && ret_crc.data.Count() == 2)
                                                        { // compatibility to 19.5 format
                                                            // `ExtendedCRC` is kept per module but set per port,
                                                            // so the check below uses the value from the most
                                                            // recent port whose reply had one of the two known
                                                            // lengths.
                                                            _crc_failures[j] = BitConverter.ToUInt16(ret_crc.data, 0);
                                                            Array.Copy(ret_crc.data, 0, tlv.Value, 6 + opt.Offset + j * 13, 2);
                                                            APList[i].ExtendedCRC = false;
                                                            
                                                        }
                                                        else if (ret_crc.data != null && ret_crc.data.Count() >= 12)
                                                        {  // 20.2 format
                                                            
                                                            APList[i].ExtendedCRC = true;
                                                            // Extended layout, in bytes: 0–1 CRC failures, 2–3
                                                            // decode errors, 4–5 protocol errors, 6–7 invalid
                                                            // slots, and 8–11 a 32-bit slot count. A 13th byte,
                                                            // when present, is copied into the slot as well.
                                                            _crc_failures[j] = BitConverter.ToUInt16(ret_crc.data, 0);
                                                            _decode_error_counter[j] = BitConverter.ToUInt16(ret_crc.data, 2);
                                                            _protocol_error_counter[j] = BitConverter.ToUInt16(ret_crc.data, 4);
                                                            _invalid_ap_slot_counter[j] = BitConverter.ToUInt16(ret_crc.data, 6);
                                                            _slot_counter[j] = BitConverter.ToUInt32(ret_crc.data, 8);
                                                            Array.Copy(ret_crc.data, 0, tlv.Value, 6 + opt.Offset + j * 13, ret_crc.data.Count() > 12 ? 13 : 12);
                                                        

                                                        }

                                                        // AP master modules with the short layout get the
                                                        // invalid-slot counter from a second parameter. A
                                                        // failed read skips only that port.
                                                        if (APHelpers.IsAPMasterModule(APList[i].ModuleCode) && !APList[i].ExtendedCRC)
                                                        {
                                                            ret_crc = await _engpclient.ReadAPParameterAsync(APList[i].APIndex, 20070, j);
                                                            if (ret_crc.return_value != 0)
                                                            {
                                                                if (DebugSystemAnalysis)
                                                                {
                                                                    CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20070. " + ret_crc.msg);
                                                                }
                                                                continue;
                                                            }
                                                            if (ret_crc.data != null && ret_crc.data.Count() == 2)
                                                            {
                                                                _invalid_ap_slot_counter[j] = BitConverter.ToUInt16(ret_crc.data, 0);
                                                                // Writes at slot offset 6, the same place the
                                                                // invalid-slot counter has in the extended layout,
                                                                // so records share one layout for both formats.
                                                                Array.Copy(ret_crc.data, 0, tlv.Value, 6 + opt.Offset + j * 13 + 6, 2);
                                                            }
                                                        }
                                                    }
                                                    
                                                    // The arrays are stored even when some ports failed;
                                                    // those ports keep zero counters.
                                                    temp_update_values[i].crc_error = _crc_failures;
                                                    temp_update_values[i].decode_error = _decode_error_counter;
                                                    temp_update_values[i].protocol_error = _protocol_error_counter;
                                                    temp_update_values[i].inv_slot_counter = _invalid_ap_slot_counter;
                                                    temp_update_values[i].slot_counter = _slot_counter;
                                                    break;
                                                case 7: // AP Diagnosis
                                                    // Needs no read: the diagnosis byte comes from
                                                    // `DiagState`, which was refreshed before the loop.
                                                    tlv.Value[6 + opt.Offset] = APList[i].DiagState.Complete;
                                                    break;
                                                case 8: // Subscriber Property and Status of all ports from 20089
                                                    if (!param_20089_read)
                                                    {
                                                        temp_update_values[i].link_info = new LinkInformation[3];
                                                        for (ushort j = 0; j < 3; j++)
                                                        {
                                                            var ret_20089 = new engt_response_async_t();
                                                            ret_20089 = await _engpclient.ReadAPParameterAsync(APList[i].APIndex, 20089, j);
                                                            if (ret_20089.return_value != 0)
                                                            {
                                                                temp_update_values[i].valid = false;
                                                                if (DebugSystemAnalysis)
                                                                {
                                                                    CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20089. " + ret_20089.msg);
                                                                }
                                                                continue;
                                                            }
                                                            if (ret_20089.data != null && ret_20089.data.Count() >= 28)
                                                            {
                                                                param_20089_data[j] = new byte[ret_20089.data.Length];
                                                                Array.Copy(ret_20089.data, param_20089_data[j], ret_20089.data.Length);
                                                                LinkInformation link_info = new LinkInformation(param_20089_data[j]);
                                                                temp_update_values[i].link_info[j] = link_info;
                                                            }
                                                        }
                                                        param_20089_read = true;
                                                    }

                                                    for (ushort j = 0; j < 3; j++)
                                                    {
                                                        // Port data of 34 or more bytes is needed to copy
                                                        // bytes 28–33 into a 6-byte slot per port, so port 1
                                                        // lands at `6 + Offset + 6`.
                                                        if (param_20089_data[j] != null && param_20089_data[j].Count() >= 34)
                                                        {
                                                            Array.Copy(param_20089_data[j], 28, tlv.Value, 6 + opt.Offset + j * 6, 6);
                                                        }
                                                    }


                                                    break;

                                                case 9: // IOL status of all ports from 20089
                                                    if (!param_20089_read)
                                                    {
                                                        temp_update_values[i].link_info = new LinkInformation[3];
                                                        for (ushort j = 0; j < 3; j++)
                                                        {
                                                            var ret_20089 = new engt_response_async_t();
                                                            ret_20089 = await _engpclient.ReadAPParameterAsync(APList[i].APIndex, 20089, j);
                                                            if (ret_20089.return_value != 0)
                                                            {
                                                                temp_update_values[i].valid = false;
                                                                if (DebugSystemAnalysis)
                                                                {
                                                                    CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20089. " + ret_20089.msg);
                                                                }
                                                                continue;
                                                            }
                                                            if (ret_20089.data != null && ret_20089.data.Count() >= 28)
                                                            {
                                                                param_20089_data[j] = new byte[ret_20089.data.Length];
                                                                Array.Copy(ret_20089.data, param_20089_data[j], ret_20089.data.Length);
                                                                LinkInformation link_info = new LinkInformation(param_20089_data[j]);
                                                                temp_update_values[i].link_info[j] = link_info;
                                                            }
                                                        }
                                                        param_20089_read = true;
                                                    }

                                                    for (ushort j = 0; j < 3; j++)
                                                    {
                                                        // Port data of 42 or more bytes is needed to copy
                                                        // bytes 38–41 into a 4-byte slot per port. Ports
                                                        // with shorter data keep zeros in the record.
                                                        if (param_20089_data[j] != null && param_20089_data[j].Count() >= 42)
                                                        {
                                                            Array.Copy(param_20089_data[j], 38, tlv.Value, 6 + opt.Offset + j * 4, 4);
                                                        }
                                                    }


                                                    break;
                                                default:
                                                    break;
                                            }
                                        }

                                        // With `PDLogging` set, process-data records are written
                                        // before this module's "MSER" record, and each one has its
                                        // own timestamp.
                                        if (APList[i].PDLogging)
                                        {
                                            // Process Data requried output
                                            if (APList[i].ProcessDataOut != null && APList[i].ProcessDataOut.Length != 0)
                                            {
                                                // The record size comes from the module's own output
                                                // length, not from the reply. With four output
                                                // bytes, the value holds 10 bytes: 6 header bytes
                                                // plus 4 data bytes.
                                                var tlv_pdout = new TLV("PDOU", (ushort)(6 + APList[i].ProcessDataOut.Length), new byte[6 + APList[i].ProcessDataOut.Length]);
                                                var ret_pdout = new engt_response_async_t();
                                                // The read goes to the master module
                                                // (`APIndexMaster`), with the target module's
                                                // `APIndex` as sub-index. A failed or empty reply
                                                // writes no "PDOU" record.
                                                ret_pdout = await _engpclient.ReadAPParameterAsync(APIndexMaster, 20096, APList[i].APIndex);
                                                if (ret_pdout.return_value != 0)
                                                {
                                                    if(DebugSystemAnalysis)
                                                        CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20096. Result: " + ret_pdout.msg);
                                                }
                                                else if (ret_pdout.data != null && ret_pdout.data.Count() > 0)
                                                {
                                                    Array.Clear(tlv_pdout.Value, 0, tlv_pdout.Value.Length);

                                                    Array.Copy(BitConverter.GetBytes(APList[i].APIndex), tlv_pdout.Value, 2);
                                                    Array.Copy(BitConverter.GetBytes(DateTimeOffset.Now.ToUnixTimeSeconds()), 0, tlv_pdout.Value, 2, 4);

                                                    // Copies at most as many bytes as the record can
                                                    // hold. An 8-byte reply for a 4-byte module keeps
                                                    // only 4 bytes, and a 2-byte reply leaves the last 2
                                                    // bytes zero.
                                                    Array.Copy(ret_pdout.data, 0, tlv_pdout.Value, 6, Math.Min(ret_pdout.data.Length, tlv_pdout.Value.Length - 6));
                                                    writer.WriteBytes(BackLogHandle, tlv_pdout.ConvertToArray());
                                                }
                                            }
                                            // Process Data available input
                                            if (APList[i].ProcessDataIn != null && APList[i].ProcessDataIn.Length != 0)
                                            {
                                                var ret_pdin = new engt_response_async_t();
                                                var tlv_pdout = new TLV("PDIN", (ushort)(6 + APList[i].ProcessDataIn.Length), new byte[6 + APList[i].ProcessDataIn.Length]);
                                                // Built the same way as the output record, but from
                                                // the input length and parameter 20098. The result
                                                // is written as a "PDIN" record.
                                                ret_pdin = await _engpclient.ReadAPParameterAsync(APIndexMaster, 20098, APList[i].APIndex);
                                                if (ret_pdin.return_value != 0)
                                                {
                                                    if (DebugSystemAnalysis)
                                                        CreateLogEntry(LogLevel.Error, "Failed to read Parameter 20098. Result: " + ret_pdin.msg);
                                                }
                                                else if (ret_pdin.data != null && ret_pdin.data.Count() > 0)
                                                {
                                                    Array.Clear(tlv_pdout.Value, 0, tlv_pdout.Value.Length);

                                                    Array.Copy(BitConverter.GetBytes(APList[i].APIndex), tlv_pdout.Value, 2);
                                                    Array.Copy(BitConverter.GetBytes(DateTimeOffset.Now.ToUnixTimeSeconds()), 0, tlv_pdout.Value, 2, 4);

                                                    Array.Copy(ret_pdin.data, 0, tlv_pdout.Value, 6, Math.Min(ret_pdin.data.Length, tlv_pdout.Value.Length - 6));
                                                    writer.WriteBytes(BackLogHandle, tlv_pdout.ConvertToArray());
                                                }
                                            }
                                        }

                                        // Reached only when no exception occurred, so a module
                                        // whose task threw writes no "MSER" record for this run.
                                        writer.WriteBytes(BackLogHandle, tlv.ConvertToArray());
                                    }
                                    catch (Exception exception)
                                    {
                                        // Exceptions are logged here and not rethrown, so the task
                                        // still ends normally and `WhenAll` below completes.
                                        CreateLogEntry(LogLevel.Error, "Task exception for background system analysis: " + exception.Message + "\n Additional information: " + exception.StackTrace);
                                        return;
                                    }
                                    finally
                                    {
                                        try
                                        {
                                            concurrencySemaphore?.Release();
                                        }
                                        catch (Exception)
                                        {
                                            // semaphore might already be disposed when function returns -> catch otherwise unhandled exception
                                        }
                                    }
                                }, CancellationToken.None).Unwrap();
                            }
                        }

                        try
                        {
                            // Null slots (absent modules, or modules after a cancel) are removed,
                            // because `WhenAll` does not accept null tasks.
                            await Task.WhenAll(triggerOnSendDataTasks.Where(t => t != null));
                            var time_elapsed = crcStopWatch.ElapsedMilliseconds - time_start;
                            CreateLogEntry(LogLevel.Debug, $"Background task time elapsed {time_elapsed}");
                            // Durations are kept in a ring of 16 entries. The counter runs 0–15
                            // and is reset when it reaches 16, so the average below always covers
                            // the last 16 runs.
                            background_analysis_duration[background_analysis_counter++] = time_elapsed;
                            // Recomputes the interval only once per 16 runs, so a single slow run
                            // does not change it.
                            if (background_analysis_counter >= 16)
                            {
                                var avg_time_elapsed = background_analysis_duration.Average();
                                
                                if (avg_time_elapsed > CrcLogtime * 1000)
                                {
                                    // If the average run time is longer than the interval, the
                                    // timer is stretched to the average plus 100 ms. With an
                                    // average of 2600 ms and a 2 s interval, the timer becomes
                                    // 2700 ms.
                                    crcLogTimer.Interval = (int)avg_time_elapsed + 100; // 100 ms buffer time
                                    // The new interval in seconds is rounded to one decimal place.
                                    // It includes `decode_sys_errors_per_min` on top of the
                                    // average; if that value were zero, an average of 2600 ms
                                    // would give 2.6.
                                    CrcLogtime = Math.Round((avg_time_elapsed + decode_sys_errors_per_min) / 1000, 1, MidpointRounding.AwayFromZero);
                                    CreateLogEntry(LogLevel.Info, $"Log Interval not long enough. Setting Log Interval to {CrcLogtime} s");
                                }
                                background_analysis_counter = 0;
                            }
                            lock (temp_update_values_old)
                            {
                                // The snapshot array is only replaced when the number of modules
                                // changes. The values are copied into it on every run.
                                if (temp_update_values != null)
                                {
                                    if (temp_update_values.Length != temp_update_values_old.Length)
                                        temp_update_values_old = new ap_module_update_values[temp_update_values.Length];
                                    temp_update_values.CopyTo(temp_update_values_old, 0);
                                }
                            }
                            if (Application.Current != null)
                            {
                                // `BeginInvoke` queues the UI update on the dispatcher thread
                                // without waiting for it. The check skips the update when there is
                                // no current WPF `Application`.
                                Application.Current.Dispatcher.BeginInvoke(() => UpdateValuesDispatcher(true));
                            }
                        }
                        catch (AggregateException exception)
                        {
                            CreateLogEntry(LogLevel.Error, "Task exception for background system analysis: " + exception.Message + "\n Additional information: " + exception.StackTrace);
                        }
                        
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception outside the module tasks still stops logging once the set duration
                // has passed. Execution then falls through to the status text below.
                CreateLogEntry(LogLevel.Error, "Exception in CRC Logging occured: " + exception.Message);
                if (CrcLogDuration != 0 && crcStopWatch.Elapsed > new TimeSpan(0, CrcLogDuration, 0))
                    CRCLog = false;
            }
            // Builds the status text shown while logging. A formatting exception in this block
            // leaves `ModelStatus` unchanged.
            string timeRemain;
            try
            {
                timeRemain = "";
                if (CrcLogDuration == 0)
                {
                    timeRemain = "Unlimited";
                }
                else
                {
                    // Remaining time is the set duration minus the stopwatch time. With 90 minutes
                    // set and 30 elapsed, it shows "01:00:00 hours".
                    var tempTime = new TimeSpan(0, CrcLogDuration, 0).Subtract(crcStopWatch.Elapsed);

                    // Shows a day part only when at least one whole day is left. Otherwise the
                    // text is in hours, minutes and seconds.
                    if (tempTime.Days > 0)
                    {
                        timeRemain = tempTime.ToString(@"dd\.hh\:mm\:ss") + " days";
                    }
                    else
                    {
                        timeRemain = tempTime.ToString(@"hh\:mm\:ss") + " hours";
                    }
                }

                var timeElapsed = "";
                if (crcStopWatch.Elapsed.Days > 0)
                {
                    timeElapsed = crcStopWatch.Elapsed.ToString(@"dd\.hh\:mm\:ss") + " days";
                }
                else
                {
                    timeElapsed = crcStopWatch.Elapsed.ToString(@"hh\:mm\:ss") + " hours";
                }

                // Elapsed time uses the same day-or-hours rule as the remaining time.
                ModelStatus = $"Logging  -  Time elapsed: {timeElapsed} - Time remaining: {timeRemain}";
            }
            catch
            {
            }

            // `&&` binds tighter than `||`, so this is true when a set duration has passed, or
            // when the error count exceeds a positive limit. Either case clears `CRCLog`.
            if (CrcLogDuration != 0 && crcStopWatch.Elapsed > new TimeSpan(0, CrcLogDuration, 0) || (_crclogerrorcounter > LimitErrorSystemAnalysis && LimitErrorSystemAnalysis > 0))
            {
                if ((LimitErrorSystemAnalysis > 0 && _crclogerrorcounter > LimitErrorSystemAnalysis))
                {
                    CreateLogEntry(LogLevel.Error, "Too many communication errors occured during CRC Logging. Logging will be stopped!");
                }
                CRCLog = false;
            }

            // run once to reset counter
            if (!first_background_analysis_done)
            {
                // Runs after the first handler call that gets this far, including a call whose
                // schedule check skipped the reads. A call that returned on a lost connection does
                // not count.
                ResetErrors(false);
                first_background_analysis_done = true;
            }
        }
    }
}

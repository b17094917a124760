/*
 * Reads the current state of each module in APList from the connected client and builds fresh
 * APModule objects, several at a time. getAPList reads parameter 20001 to detect a change in
 * module count and parameter 20196 for per-module status bytes. It then starts one
 * GetAndProcessAPInfo worker per module, gated by a semaphore. Each worker fetches module info,
 * marks the module absent from its status byte, expands full diagnostics for index 502, adds the
 * result to the shared context's bag and advances SystemUpdateProgress.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using AP_Tool.ObjectModels;
using InstanceIDLogManager;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
    /// <summary>
    /// State shared by all workers of one read; it is also the lock object for progress updates,
    /// and msg holds whatever a worker's call wrote last.
    /// </summary>
    private sealed class APReadContext
    {
        public CancellationToken token;
        public string msg = "";
        public byte[] tempData;
        public byte[] tempStatusBytes;
        public byte[] moduleStatus;
        public int tmpModuleCount;
        /// <summary>
        /// A ConcurrentBag, so parallel workers can add without extra locking; order of modules is
        /// not kept.
        /// </summary>
        public ConcurrentBag<APModule> copyListConcurrent = new ConcurrentBag<APModule>();
    }

    private async Task<int> GetAndProcessAPInfo(APReadContext conn, ushort apindex, SemaphoreSlim concurrencySemaphore)
    {
        try
        {
            if (conn.token.IsCancellationRequested)
                return 1;
            
            APModule apModule = await GetModuleInfosAsync(apindex, _slow_mode, conn.token);
            // Status bit 6 means present: byte 0x40 gives (0x40>>6)&1 = 1 and leaves Present
            // unchanged, byte 0x00 sets it false; the check is skipped when the status array is
            // null or too short.
            if (conn.moduleStatus!=null && conn.moduleStatus.Length > apModule.APIndex && Convert.ToBoolean((conn.moduleStatus[apModule.APIndex]>>6)&0x01) == false)
                                    apModule.DiagState.Present = false;

            if (apModule.APIndex == 502)    //Emergency slot
            {
                // The view-model flag is only set here, never cleared by this method.
                EmergencyOperation = true;
                apModule.EmergencyOperation = true;
                apModule.DiagState.Error = true;

                var emRes = await _engpclient.GetFullDiagImageAsync(apModule.APIndex);
                if (emRes.return_value == 0)
                {
                    // Diagnosis text is appended, so earlier text from GetModuleInfosAsync is
                    // kept.
                    if (APDiagnosticHandling.ReadDiagnosticFrame(emRes.data, out var diagFrame, out conn.msg) == 0)
                    {
                        string diagMsg = "";
                        string mesFieldInstr = "";
                        List<KeyValuePair<ushort, string>> mesFieldMsg;
                        if (APDiagnosticHandling.ConvertDiagnosticFrameToText(diagFrame, out diagMsg, out mesFieldMsg, out mesFieldInstr, out conn.msg, ParentModel != null && ParentModel.APDiagnosticIds != null ? ParentModel.APDiagnosticIds : null) == 0)
                        {
                            apModule.DiagnosisText += diagMsg;
                            if (mesFieldInstr != "")
                                apModule.DiagnosisTextExt = "Guidelines:\n" + mesFieldInstr;
                        }
                        else apModule.DiagnosisText += "Failed to read full diagnostic frame.";
                    }
                    else apModule.DiagnosisText += "Failed to read full diagnostic frame. ";
                }
            }
   
            conn.copyListConcurrent.Add(apModule);
            // The float += is not atomic, so the lock keeps parallel updates from being lost; with
            // 4 modules each worker adds 25.
            lock (conn)
            {
                SystemUpdateProgress += (100.0f / conn.tmpModuleCount);
            }
            
        }
        catch (Exception e)
        {
           
        }
        finally
        {
            // Make sure to exit semaphore
            try
            {
                // Releasing in finally frees the slot even when the worker threw, otherwise the
                // Wait in getAPList would block once every slot was used.
                concurrencySemaphore?.Release();
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        // Returns 1 only on early cancellation; exceptions are swallowed and also give 0.
        return 0;
    }

    private void updateDiagTrace()
    {
        List<APDiagnosticTraceEntry> tmpDiagTrace;
        // The trace returned through the out parameter is discarded here.
        UpdateDiagTraceAsync(_slow_mode, out tmpDiagTrace);
    }

    private void ShowIOLDetails(APModule module)
    {
        module.IOLDetailsVisible = true;
    }

    private async Task<Tuple<int,bool>> getAPList(CancellationToken token, bool localhost)
    {
        var conn = new APReadContext { token = token };
        bool error = false;
        int ret = 0;
        conn.msg = "";


        ushort tmpID = 0;

        // Returns -1 before any read when there is no connected client.
        if (ENGPClient == null || !ENGPClient.Connected())
            return new Tuple<int, bool>(-1, error);

        // Local reads use index 0, remote ones the master index.
        if (!localhost)
            tmpID = _apindexmaster;

        try
        {
            // Read Module Count
            byte[] tmp = null;
            // The count is accepted only when exactly two bytes come back; a differing value sets
            // the returned flag and is remembered for the next call.
            if (_engpclient.ReadAPParameter(tmpID, 20001, 0, ref tmp, ref conn.msg) == 0 && tmp != null && tmp.Count() == 2)
            {
                if (_oldModuleCount != System.BitConverter.ToUInt16(tmp,0))
                {
                    error = true;
                    _oldModuleCount = System.BitConverter.ToUInt16(tmp,0);
                }
            }

            // Read APParameter Diag Status
            if ((ret = _engpclient.ReadAPParameter(tmpID, 20196, 0, ref conn.tempStatusBytes, ref conn.msg)) != 0)
            {
                // On failure the read code itself is returned along with the count-change flag.
                CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20196: {conn.msg}");
                return new Tuple<int, bool>(ret, error);
            }

            conn.moduleStatus = conn.tempStatusBytes;
            conn.tmpModuleCount = APList.Count();
            // Six parallel workers when ENGxParallel is set, otherwise one at a time.
            var concurrencySemaphore = new SemaphoreSlim(ENGxParallel ? 6 : 1);
            var tasks = new List<Task>();

            foreach (var module in APList)
            {
                // Blocks the calling thread until a slot is free.
                concurrencySemaphore.Wait();
                // Task.Run unwraps the async lambda, so WhenAll below waits until each worker
                // finishes.
                var task = Task.Run(async () => await GetAndProcessAPInfo(conn, module.APIndex, concurrencySemaphore));
                tasks.Add(task);
            }

            await Task.WhenAll(tasks);
        }
        catch (Exception e)
        {
            CreateLogEntry(LogLevel.Error, $"Exception occured: {e.Message}");
            // Any exception in the read sequence is reported as status 10.
            return new Tuple<int, bool>(10, error);
        }

        return new Tuple<int, bool>(0, error);
    }   
    }
}

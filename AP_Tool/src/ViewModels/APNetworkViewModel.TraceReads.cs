// Tell Visual Studio less aggressively bark about too large stack frames
#pragma warning disable CA1502
#pragma warning disable CA1506
#pragma warning disable CA1860
#pragma warning disable CA1510

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using CommunityToolkit.Mvvm.ComponentModel;
using ENGPv2_Handling;
using IODD_Parser;
using Json_Handling;



namespace AP_Tool.ViewModels
{
    /// <summary>
    /// APNetworkViewModel class view model for ap network view.
    /// </summary>
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// This method reads a diagnosis trace entry.
        /// </summary>
        /// <param name="traceIndex">the index of the trace entry</param>
        private void ReadTraceDiagnosis(int traceIndex)
        {
            try
            {
                // skip entries beyond the history position unless the history trace has to be updated
                byte[] data = null;
                string msg = "";
                // The master module, as UpdateDiagTrace finds it.
                APModule APMasterModule = APList.Where(e => e.APIndex == APIndexMaster).FirstOrDefault();
                // A zero or negative xPosHistory disables skipping, so every index is read; an
                // index equal to xPosHistory is still read, which lets a restart event at that
                // position be seen again.
                if ((xPosHistory > 0) && (traceIndex > xPosHistory) && (!ShowHistoryTrace))
                {
                    // ignore
                    tmpDiagArray[traceIndex - 1] = new APDiagnosticTraceEntry();
                    return;
                }

                // read AP Parameter
                if (_engpclient.ReadAPParameter(_apindexmaster, 20192 /* AP Diagnosis Trace*/, (ushort)traceIndex, ref data, ref msg) == 0)
                {
                    // The first 32 bytes hold the fixed notification frame; anything shorter
                    // cannot be mapped onto APNotificationFrame and counts as an empty slot.
                    if (data.Count() < 32) // empty entry if smaller than 32 byte
                    {
                        tmpDiagArray[(traceIndex) - 1] = new APDiagnosticTraceEntry();
                        return;
                    }

                    try
                    {
                        // get message code and data
                        byte[] array2 = null;
                        // Bytes after the frame are the message data; with exactly 32 bytes array2
                        // stays null, e.g. 40 bytes give an 8 byte array2.
                        if (data.Count() - 32 > 0)
                        {
                            array2 = new byte[data.Count() - 32];
                            Array.Copy(data, 32, array2, 0, (data.Count() - 32));
                        }
                        else
                        {
                            array2 = null;
                        }

                        APNotificationFrame struct1 = new APNotificationFrame();
                        struct1 = (APNotificationFrame)GenHelpers.ByteArrayToStructure(data, struct1);
                        // traceIndex is 1-based, so index 1 fills slot 0; an index of 0 or beyond
                        // the array length throws and is swallowed by the outer catch, leaving the
                        // slot unchanged.
                        tmpDiagArray[(int)traceIndex - 1] = new APDiagnosticTraceEntry(traceIndex, struct1, array2, (ParentModel != null && ParentModel.APDiagnosticIds != null) ? ParentModel.APDiagnosticIds : null);

                        // reset history if ap master port configuration has been changed
                        if (struct1.DiagnosticId == 218169821 || // port configuration changed
                            struct1.DiagnosticId == 184549696) // connection established
                        {
                            if (APMasterModule != null)
                            {
                                // The && binds tighter than ||, so each module code group is
                                // paired only with its own minimum firmware revision, and the last
                                // clause covers masters outside the listed codes with no version
                                // check.
                                if ((APMasterModule.ModuleCode.Equals(8323) || // tcc short
                                     APMasterModule.ModuleCode.Equals(12421)) && // fbk short
                                     GenHelpers.IsVersionEqualLater(APMasterModule.SWRevision, "v1.4.42") ||
                                     ((APMasterModule.ModuleCode.Equals(8324) || // tcc big
                                     APMasterModule.ModuleCode.Equals(8325) || // tcx
                                     APMasterModule.ModuleCode.Equals(12422)) && // fbk big
                                     GenHelpers.IsVersionEqualLater(APMasterModule.SWRevision, "v1.5.41")) || // after firmware update
                                    ((APMasterModule.ModuleCode.Equals(8321) || // tcp
                                     APMasterModule.ModuleCode.Equals(12417) || // fba
                                     APMasterModule.ModuleCode.Equals(12418) || // fbp
                                     APMasterModule.ModuleCode.Equals(12419)) && // fbe
                                     GenHelpers.IsVersionEqualLater(APMasterModule.SWRevision, "v1.4.23")) || // after firmware update
                                    (APHelpers.IsAPMasterModule(APMasterModule.ModuleCode) &&
                                     !(new List<int>(new int[] { 8321, 8322, 8323, 8324, 8325, 12417, 12418, 12419, 12421, 12422 })).Contains(APMasterModule.ModuleCode))) // all other CPX AP masters
                                {
                                    // Lowering to this index makes entries after it skipped on
                                    // later calls unless updateHistoryTrace is set; Math.Min keeps
                                    // the earliest restart point when several such events are in
                                    // the trace, e.g. events at 7 and 3 leave xPosHistory at 3.
                                    xPosHistory = Math.Min(traceIndex, xPosHistory);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to parse diagnosis trace entry. " + ex.Message);
                    }
                }
                else
                {
                    CreateLogEntry(LogLevel.Warning, "Failed to read diagnosis trace entry " + traceIndex);
                    tmpDiagArray[(traceIndex) - 1] = new APDiagnosticTraceEntry();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The semaphore is released in finally so every call frees its slot even on early
                // return or exception, otherwise waiting readers would block; a release beyond the
                // maximum count throws and is ignored here.
                try
                {
                    if (concurrencySemaphore != null)
                    {
                        concurrencySemaphore.Release();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// This async task reads the topology graph files for topology view from the controller
        /// </summary>
        /// <param name="concurrencySemaphore">the semaphore released after reading</param>
        /// <param name="token">the cancellation token</param>
        /// <returns>The task object; the data members topology_json_data and topology_svg_data hold the read files</returns>
        private async Task ReadApTopologyFilesAsync(Semaphore concurrencySemaphore, CancellationToken token)
        {
            try
            {
                // read data to topology json *.json file
                engt_response_async_t tmpResponse = await ENGPClient.ReadAPFileAsync(_apindexmaster, 4 /* APTOP*/, token);

                if (tmpResponse.return_value != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP topology file: " + tmpResponse.msg);
                    topology_json_data = null;
                }
                else
                {
                    // The response data is copied into a fresh array so the stored file does not
                    // share the response buffer.
                    topology_json_data = new byte[tmpResponse.data.Length];
                    tmpResponse.data.CopyTo(topology_json_data, 0);
                }

                // The response is reset before the second read so a failed read cannot leave the
                // first file's data behind.
                tmpResponse = new engt_response_async_t();

                // read topology json *.svg file
                tmpResponse = await ENGPClient.ReadAPFileAsync(_apindexmaster, 7 /* APVis*/, token);
                if (tmpResponse.return_value != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP topology svg file: " + tmpResponse.msg);
                    // Each file is handled independently; a failure of the svg read leaves the
                    // json result in place.
                    topology_svg_data = null;
                }
                else
                {
                    topology_svg_data = new byte[tmpResponse.data.Length];
                    tmpResponse.data.CopyTo(topology_svg_data, 0);
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                try
                {
                    if (concurrencySemaphore != null)
                    {
                        concurrencySemaphore.Release();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

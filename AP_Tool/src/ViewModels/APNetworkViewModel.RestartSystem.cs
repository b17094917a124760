/*
 * Restarts an AP system through ENGPClient, waits until the main device answers pings, reconnects,
 * and then checks whether the module setup changed. It compares the value read as parameter 20102
 * with APIndexMaster, and each module's parameter 791 with its stored ProductKey. If nothing
 * changed, it refreshes parameters, diagnosis and recovery modes from the topology file. A second
 * command resets a single device and reports the outcome through ResetDeviceStatus. Both use the
 * shared ENGPClient connection and the DevMode, ENGTOption and certificationInfo settings passed
 * to Init, and a detected change raises the shared xSystemChanged flag.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using ENGPv2_Handling;
using AP_Tool.ObjectModels;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// Sends SYSTEM Restart and send a ping to the given IP to check if the module is available. After that it checks whether the AP system has changed and updates parameters, diagnosis and recovery modes.
        /// </summary>
        /// <param name="ap_index">Index of the module (master is 0)</param>
        /// <param name="retries">Retry amount until it gets a ping reply</param>
        /// <param name="wait_time">Waiting time between retries in ms</param>
        /// <param name="msg">message string </param>
        /// <returns>0 good/ 1 not good</returns>
        public int RestartSystem(UInt16 ap_index, int retries, int wait_time, out string msg)
        {
            msg = "";
            bool error = false;
            // Collects whether the system looks changed; it is copied into the shared
            // xSystemChanged flag only at the end, and that copy can only set the flag, never
            // clear it.
            bool temp_xSystemChanged = false;
            int res = ENGPClient.APRestartSystem(ap_index, ref msg);
            if (res == 0)
            {
                CreateLogEntry(LogLevel.Info, "System restart!");
                // The connection is closed before waiting so that Init below opens a fresh one to
                // the restarted device, also when other users hold it open.
                ENGPClient.Close(true);
                System.Threading.Thread.Sleep(wait_time);
                CreateLogEntry(LogLevel.Info, "Rescan system/check topology.");
                // The ping budget is retries * wait_time milliseconds, and each failed ping
                // subtracts 100, so retries 10 and wait_time 1000 allow up to 100 pings; the
                // budget counts attempts, not measured time, and the do-while still pings once
                // when the budget is zero or negative.
                int waited = retries * wait_time;
                System.Net.NetworkInformation.Ping myping = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingReply reply;

                do
                {
                    reply = myping.Send(UsedIPAddress, 100);
                    CreateLogEntry(LogLevel.Info, "Ping Reply: " + reply.Status.ToString());
                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                    {
                        break;
                    }

                    // Only failed pings reduce the budget, because a success has already left the
                    // loop through the break.
                    waited = waited - 100;
                } while ((waited > 0) && (reply.Status != System.Net.NetworkInformation.IPStatus.Success));

                // If the device never answers, error is set and the method returns 1,
                // with a log entry written.
                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    // Reconnects after the earlier Close; on failure the connection is closed
                    // again and error is set, so the method returns 1.
                    if (ENGPClient.Init(DevMode, ref msg, ENGTOption, ref certificationInfo) != 0)
                    {
                        ENGPClient.Close();
                        CreateLogEntry(LogLevel.Error, "Failed to connect to AP main device after restart." + msg);
                        error = true;
                    }
                    else
                    {
                        byte[] output = null;
                        // Reads parameter 20102 of index 0 up to 5 times, sleeping 500 ms after
                        // each failed read; if all 5 reads fail, temp_xSystemChanged stays true
                        // and the product key check is skipped.
                        int ret = -1;
                        int i = 0;
                        do
                        {
                            ret = ENGPClient.ReadAPParameter(0, 20102, 0, ref output, ref msg);
                            i++;
                            if (ret != 0)
                            {
                                temp_xSystemChanged = true;
                                System.Threading.Thread.Sleep(500);
                            }
                            else
                            {
                                // A successful read counts as a change unless it returns exactly 2
                                // bytes whose UInt16 value equals APIndexMaster; on a
                                // little-endian machine the bytes {3, 0} give 3.
                                temp_xSystemChanged = true;
                                if (output != null)
                                {
                                    if (output.Count() == 2)
                                    {
                                        if (APIndexMaster == BitConverter.ToUInt16(output))
                                        {
                                            temp_xSystemChanged = false;
                                        }
                                    }
                                }
                                break;
                            }
                        } while ((ret != 0) && (i < 5));

                        if (!temp_xSystemChanged)
                        {
                            // Compares the product key of every known module; a failed read stops
                            // the loop at once, while a mismatch is logged and the loop goes on so
                            // that every differing index is reported.
                            foreach (var module in APList)
                            {
                                if (ENGPClient.ReadAPParameter(module.APIndex, 791, 0, ref output, ref msg) != 0)
                                {
                                    CreateLogEntry(LogLevel.Error, "Failed to read ProductKey of module " + module.Type + " at index " + module.APIndex + "." + msg);
                                    temp_xSystemChanged = true;
                                    break;
                                }

                                if (output != null)
                                {
                                    ASCIIEncoding aSCIIEncoding = new ASCIIEncoding();

                                    // The key bytes are decoded as ASCII and trailing NUL
                                    // characters are trimmed, so padded buffers still match the
                                    // stored ProductKey.
                                    if (!aSCIIEncoding.GetString(output).TrimEnd('\0').Equals(module.ProductKey))
                                    {
                                        CreateLogEntry(LogLevel.Error, "Different ProductKeys at index " + module.APIndex + ".");
                                        temp_xSystemChanged = true;
                                    }
                                }
                                else
                                {
                                    CreateLogEntry(LogLevel.Error, "Failed to read ProductKey of module " + module.Type + " at index " + module.APIndex + ". Output Data Length is 0.");
                                    temp_xSystemChanged = true;
                                }
                            }
                        }

                        // System unchanged - AP index master and product key matches
                        if (!temp_xSystemChanged)
                        {

                            // Reached only when the master index and all product keys matched the
                            // stored values.
                            ParameterUpdateAfterRestart();

                            // Update diagnosis
                            bool bRet;
                            // When DiagnosisUpdate reports true through bRet, the system is marked
                            // as changed, but the recovery mode update below still runs.
                            DiagnosisUpdate(false, out bRet);
                            if (bRet)
                            {
                                temp_xSystemChanged = true;
                            }

                            // Updating recovery modes
                            try
                            {
                                // The topology file is read from ap_index, not from index 0; read
                                // and parse failures are only logged and do not set error, and any
                                // exception in this block is caught and ignored, so the return
                                // value depends only on the earlier steps.
                                if (ENGPClient.ReadAPFile(ap_index, (UInt16)APFileType.Topology, out output, out msg) != 0)
                                {
                                    CreateLogEntry(LogLevel.Error, "Failed to read AP topology File: " + msg);
                                }
                                else if (output != null)
                                {
                                    Json_Handling.Topology_Handler topology_Handler = new Json_Handling.Topology_Handler();

                                    object readtext = null;
                                    int topologyversion = -1;
                                    topology_Handler.ReadTopologyArray(output, out readtext, out topologyversion, out msg);
                                    if (readtext == null)
                                    {
                                        CreateLogEntry(LogLevel.Error, "Failed to parse AP topology File: " + msg);
                                    }
                                    else
                                    {
                                        // Check Version
                                        if (topologyversion < 2 && topologyversion >= 0)
                                        {
                                            Json_Handling.APTopology_v1 modules = ((Json_Handling.APTopology_v1)readtext);
                                            this.UpdateRecoveryModes(modules);
                                        }
                                        else if (topologyversion >= 2)
                                        {
                                            Json_Handling.APTopology_v2 modules = ((Json_Handling.APTopology_v2)readtext);
                                            this.UpdateRecoveryModes(modules);
                                        }

                                        error = false;
                                    }
                                }
                            }
                            catch (Exception )
                            {

                            }

                        }
                    }
                }
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to reach AP main device after restart. Try later or delete ARP cache.");
                    error = true;
                }
            }
            else
            {
                error = true;
                CreateLogEntry(LogLevel.Error, "APRestartSystem failed." + msg);
            }

            // The shared flag is raised whenever a read failed, a value differed or diagnosis
            // reported a change, even if the method returns 0.
            if (temp_xSystemChanged)
            {
                CreateLogEntry(LogLevel.Info, "System probably have changed after restart.");
                xSystemChanged = true;
            }

            // Returns 1 when the restart call, the ping or the reconnect failed; a detected system
            // change alone still returns 0.
            if (error)
            {
                return 1;
            }
            return 0; // 0 if everything successful
        }


        /// <summary>
        /// Reset an AP device
        /// </summary>
        [CommunityToolkit.Mvvm.Input.RelayCommand]
        private void ENGTResetDevice()
        {

            // ResetDeviceStatus starts at 0 and ends at 1 on success or 2 on any failure.
            this.ResetDeviceStatus = 0;

            try
            {

                string msg="";
                // If Init fails, the method returns here before the Close call at the end.
                if (ENGPClient.Init(DevMode, ref msg, ENGTOption,ref certificationInfo) != 0)
                {
                    CreateLogEntry(LogLevel.Warning, "Failed to initialize ENGT connection.");
                    ResetDeviceStatus = 2;
                    return;
                }

                byte resetMode = 0;
                // resetMode 1 requests a factory reset, and 0 requests a plain reset.
                if (ENGP_APResetFactory) { resetMode = 1; }

                // Convert.ToUInt16 throws if ENGP_Address is out of range or not numeric; the
                // catch below turns that into status 2.
                if (ENGPClient.APResetDevice(Convert.ToUInt16(ENGP_Address), _engp_apresetdelay, resetMode, out msg) != 0)
                {
                    ResetDeviceStatus = 2;
                    CreateLogEntry(LogLevel.Error, "Failed to reset device: " + msg);
                }
                else
                {
                    ResetDeviceStatus = 1;
                }

            }
            catch (Exception e)
            {
                // Any exception from Init or the reset call ends with status 2 and a logged
                // message, and then the connection is still closed below.
                ResetDeviceStatus = 2;
                CreateLogEntry(LogLevel.Error,"Failed to reset device: " + e.Message);
            }
            // close connection for next discover
            ENGPClient?.Close();
        }
    }
}

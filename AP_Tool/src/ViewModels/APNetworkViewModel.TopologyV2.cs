/*
 * Builds the ordered list of AP modules from a parsed topology, and provides two small commands
 * for the export dialogs and a CSV mapping export. GetTopology picks the first main device and has
 * BuildUpLine walk its line in both directions. Each walk records T-port and AP-A junction devices
 * in two shared lists, and GetTopology then walks one extra line per recorded junction, giving
 * each line its own sub-system number. When a list of scanned modules is passed in, the walks
 * reuse those objects, and the scanned list is restored if the topology yields fewer modules.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zallevia.CPX.IniParser;
using Json_Handling;
using Microsoft.Win32;
using SLMP_Client;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.Views;
using System.Net;
using System.Reflection.PortableExecutable;
using System.Runtime.Intrinsics.X86;
using CommunityToolkit.Mvvm.Input;
using Zallevia.CustomWindow;
using static System.Net.Mime.MediaTypeNames;
using Zallevia.DialogService;
using ICSharpCode.AvalonEdit.Folding;
using System.IO;
namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// Walks one line of devices starting at device and returns its modules in line order, or
        /// null when a second main device is reached. It first follows outgoing connectors forward.
        /// Unless skip_in_port is set, it then walks backward through the devices whose connectors
        /// point at the start, prepending those modules. Devices with three connectors are appended
        /// to t_port_junctions. When the line starts at a CTED master, the first device reached
        /// backward with a code of 12000 or more goes to ap_a_junctions instead. GetTopology builds
        /// separate lines from both lists.
        /// </summary>
        private List<APModule> BuildUpLine(ApDevice_v2 device, APTopology_v2 topology, ref List<ushort> t_port_junctions, ref List<ushort> ap_a_junctions,
            bool skip_in_port, List<APModule> ap_system, ApDevice_v2 master, byte ap_sub_system = 0)
        {
            List<APModule> results = new List<APModule>();
            APModule ap_input;
            ApDevice_v2 actualElement = device;
            bool parallel_topology = true;
            bool is_cted_master = false;
            
            // A CTED master is recognised only for codes below 12000 outside 152..154. The flag is
            // read only by the backward walk, so a line started with skip_in_port never reports
            // AP-A junctions.
            if (actualElement.ModuleCode < 12000 && !(actualElement.ModuleCode >= 152 && actualElement.ModuleCode <= 154) && APHelpers.IsCTEDMasterModule((int)actualElement.ModuleCode))
            {
                is_cted_master = true;
            }



            while (actualElement != null)
            {
                if (ap_system != null)
                {
                    if (!actualElement.Invisible)
                    {
                        // Visible devices must match a scanned module by APIndex == KoKaID. A
                        // missing match ends the forward walk at this device.
                        ap_input = ap_system.FirstOrDefault(e => e.APIndex == actualElement.KoKaID);
                        if (ap_input == null)
                            break;
                    }
                    else
                    {
                        ap_input = null;
                        // Invisible devices are resolved through GetModuleInfos instead of the
                        // scanned list.
                        GetModuleInfos(actualElement.KoKaID, out ap_input, false);
                        if (ap_input == null)
                            break;
                    }
                    
                    // A nonzero result from FillModuleInfos leaves this device out of the results,
                    // but the walk still moves on to the next device.
                    if (FillModuleInfos(ref ap_input, actualElement, !ap_input.Simulated) == 0)
                    {
                        ap_input.APSubSystem = ap_sub_system;
                        results.Add(ap_input);
                    }
                }
                else
                {
                    // Without a scanned list, each module is created fresh from the topology
                    // entry. FillModuleInfos is always told true here.
                    ap_input = new APModule(ENGPClient, this);
                    ap_input.APIndex = actualElement.KoKaID;
                    ap_input.ModuleCode = (int)actualElement.ModuleCode;
                    ap_input.ProductKey = actualElement.ProductKey;
                    ap_input.Visible = !actualElement.Invisible;

                    if (FillModuleInfos(ref ap_input, actualElement, true) == 0)
                    {
                        ap_input.APSubSystem = ap_sub_system;
                        results.Add(ap_input);
                    }
                }

                // The connector count picks the next device. Two connectors follow Connectors[1],
                // and three follow Connectors[2]. A single connector ends the line unless the
                // device is the main device, which follows Connectors[0].
                switch (actualElement.Connectors.Count)
                {
                    case 1:
                        if (APHelpers.IsAPMasterModule((int)actualElement.ModuleCode))
                        {
                            // This is a reference comparison, so any second device with a
                            // main-device code aborts the whole line.
                            if (actualElement != master)
                            {
                                CreateLogEntry(LogLevel.Error, string.Format("Two main devices found. Skip topology. Main device with module codes {0} and {1}.", actualElement.ModuleCode, master.ModuleCode));
                                return null;
                            }
                            else
                            {
                                actualElement = topology.ApDeviceList.FirstOrDefault(d => d.KoKaID == actualElement.Connectors[0].TargetKoKaID);
                            }
                        }
                        else
                        {
                            actualElement = null;
                        }

                        break;
                    case 2:
                        // The next device is looked up by KoKaID. If no device matches,
                        // FirstOrDefault yields null and the loop ends.
                        actualElement = topology.ApDeviceList.FirstOrDefault(d => d.KoKaID == actualElement.Connectors[1].TargetKoKaID);
                        break;
                    case 3:
                        // The junction is only recorded here. The branch hanging off it is built
                        // later by GetTopology as a separate sub-system.
                        t_port_junctions.Add(actualElement.KoKaID);
                        actualElement = topology.ApDeviceList.FirstOrDefault(d => d.KoKaID == actualElement.Connectors[2].TargetKoKaID);
                        break;
                    default:
                        actualElement = null;
                        break;
                }
            }


            // building up the line the other way (from master till last element with 1 connector)

            if (!skip_in_port)
            {
                actualElement = device;

                // The start device's own connector count fixes parallel_topology for the whole
                // backward walk. Two connectors mean predecessors are matched on their
                // Connectors[1], and three connectors mean they are matched on Connectors[2].
                switch (actualElement.Connectors.Count)
                {
                    case 1: actualElement = null; break;
                    case 2:
                        parallel_topology = true;
                        actualElement = topology.ApDeviceList.FirstOrDefault(p => p.Connectors.Count > 1 && p.Connectors[1].TargetKoKaID == device.KoKaID);
                        break;
                    case 3:
                        parallel_topology = false;
                        actualElement = topology.ApDeviceList.FirstOrDefault(p => p.Connectors.Count > 2 && p.Connectors[2].TargetKoKaID == device.KoKaID);
                        break;
                    default: actualElement = null; break;
                }

                while (actualElement != null)
                {
                    if (ap_system != null)
                    {
                        if (!actualElement.Invisible)
                        {
                            // Unlike the forward walk, a missing module does not stop this loop.
                            // ap_input can reach FillModuleInfos as null, with true as the third
                            // argument.
                            ap_input = ap_system.FirstOrDefault(e => e.APIndex == actualElement.KoKaID);
                        }
                        else
                        {
                            GetModuleInfos(actualElement.KoKaID, out ap_input, false);
                        }

                        if (FillModuleInfos(ref ap_input, actualElement, ap_input == null || !ap_input.Simulated) == 0)
                        {
                            ap_input.APSubSystem = ap_sub_system;

                            // do we have a junktion (VTUX or Backplane) after the actual element?
                            if (actualElement.Connectors[0].Type == "VTUX" || actualElement.Connectors[0].Type == "Backplane" || actualElement.Connectors[0].Type == "Others")
                            {
                                try
                                {
                                    // Ordering depends on whether a module with this device's
                                    // index is already in results. If one is, the new module goes
                                    // right after it. If none is, FirstOrDefault gives null and
                                    // IndexOf returns -1, so idx + 1 = 0 and the module is
                                    // prepended, just as in the catch.
                                    int idx = results.IndexOf(results.Where(e => e.APIndex == actualElement.KoKaID).FirstOrDefault());
                                    results.Insert(idx + 1, ap_input);
                                }
                                catch
                                {
                                    results.Insert(0, ap_input);
                                }
                            }
                            else
                                results.Insert(0, ap_input);
                        }
                    }
                    else
                    {
                        // Same placement rules as above, applied to a module created from the
                        // topology entry when there is no scanned list.
                        ap_input = new APModule(ENGPClient, this);
                        ap_input.APIndex = actualElement.KoKaID;
                        ap_input.ModuleCode = (int)actualElement.ModuleCode;
                        ap_input.ProductKey = actualElement.ProductKey;
                        ap_input.Visible = !actualElement.Invisible;

                        if (FillModuleInfos(ref ap_input, actualElement, true) == 0)
                        {
                            ap_input.APSubSystem = ap_sub_system;

                            // do we have a junktion (VTUX or Backplane) after the actual element?
                            if (actualElement.Connectors[0].Type == "VTUX" || actualElement.Connectors[0].Type == "Backplane" ||
                                actualElement.Connectors[0].Type == "Other")
                            {
                                try
                                {
                                    int idx = results.IndexOf(results.Where(e => e.APIndex == actualElement.KoKaID).FirstOrDefault());
                                    results.Insert(idx + 1, ap_input);
                                }
                                catch
                                {
                                    results.Insert(0, ap_input);
                                }
                            }
                            else
                                results.Insert(0, ap_input);
                        }
                    }

                    // Steps to the predecessor, meaning the device whose connector targets the
                    // current one.
                    switch (actualElement.Connectors.Count)
                    {
                        case 1:
                            actualElement = null;
                            break;
                        case 2:
                            // Predecessors keep being matched on the same connector slot that was
                            // chosen for the start device.
                            if (parallel_topology)
                                actualElement = topology.ApDeviceList.FirstOrDefault(p => p.Connectors.Count > 1 && p.Connectors[1].TargetKoKaID == actualElement.KoKaID);
                            else
                                actualElement = topology.ApDeviceList.FirstOrDefault(p => p.Connectors.Count > 2 && p.Connectors[2].TargetKoKaID == actualElement.KoKaID);
                            break;
                        case 3:
                            t_port_junctions.Add(actualElement.KoKaID);
                            // At a three-connector device the matched slot flips. A non-parallel
                            // walk continues via Connectors[1]. A parallel walk continues via
                            // Connectors[2] and stops checking for AP-A junctions from here on.
                            if (!parallel_topology)
                                actualElement = topology.ApDeviceList.FirstOrDefault(p => p.Connectors.Count > 1 && p.Connectors[1].TargetKoKaID == actualElement.KoKaID);
                            else
                            {
                                is_cted_master = false;
                                actualElement = topology.ApDeviceList.FirstOrDefault(p => p.Connectors.Count > 2 && p.Connectors[2].TargetKoKaID == actualElement.KoKaID);
                            }
                                
                            break;
                        default:
                            actualElement = null;
                            break;
                    }
                    // The device that triggers this check is neither added nor walked here. Its
                    // KoKaID is queued and the backward walk ends, so GetTopology builds it as the
                    // start of its own line.
                    if (actualElement != null && is_cted_master && (actualElement.ModuleCode >= 12000))
                    {
                        ap_a_junctions.Add(actualElement.KoKaID);
                        break;
                    }
                }
            }

            return results;

        }

        /// <summary>
        /// Returns 0 on success and 1 for a null topology. It returns 2 when no main device exists,
        /// 3 when fewer modules than scanned were placed, and 10 on any exception. For codes 3 and
        /// 10, ap_system_in_out is reset to a copy of the scanned list when one was given.
        /// </summary>
        public int GetTopology(APTopology_v2 topology, ref List<APModule> ap_system_in_out)
        {
            if (topology == null)
                return 1;


            byte ap_sub_system = 0;
            int results = 0;

            List<APModule> backupCopy = null;

            try
            {
                List<ushort> t_port_junctions = new List<ushort>();
                List<ushort> ap_a_junctions = new List<ushort>();
                List<List<APModule>> additional_lines = new List<List<APModule>>();
                ApDevice_v2 apMaster = null;
                ApDevice_v2 masterClone = null;
                // Only the first device with a main-device code is used. Any later one makes
                // BuildUpLine return null.
                foreach (var item in topology.ApDeviceList)
                {
                    if (APHelpers.IsAPMasterModule((int)item.ModuleCode))
                    {
                        apMaster = item;
                        masterClone = item;
                        break;
                    }
                }
                if (apMaster == null || !APHelpers.IsAPMasterModule((int)apMaster.ModuleCode))
                {
                    CreateLogEntry(LogLevel.Error, "AP-Master not found in json file.");
                    return 2;
                }

                if (ap_system_in_out == null || ap_system_in_out.Count == 0)
                {
                    backupCopy = null;
                }
                else
                {
                    // This is a shallow copy of the list. The walks take their module objects from
                    // it and set APSubSystem on them directly.
                    backupCopy = new List<APModule>(ap_system_in_out);
                }

                ap_system_in_out = new List<APModule>();
                
                // The main line is always sub-system 0 and is the only walk that also goes
                // backward.
                var res = BuildUpLine(apMaster, topology, ref t_port_junctions, ref ap_a_junctions, false, backupCopy, masterClone, ap_sub_system);
                // If BuildUpLine returned null for a second main device, Concat throws
                // ArgumentNullException. The catch then restores the backup and returns 10.
                ap_system_in_out = ap_system_in_out.Concat(res).ToList();
                // AP-A lines are walked forward only, so this list only shrinks. Their forward
                // walks may still add T-port junctions, which are handled in the loop further
                // down.
                while (ap_a_junctions != null && ap_a_junctions.Count > 0)
                {
                    // The sub-system number advances even when no line is built. With two AP-A
                    // junctions and one T-port junction, the lines get numbers 1, 2 and 3.
                    ap_sub_system++;
                    res = null;
                    var lineStartDevice = topology.ApDeviceList.FirstOrDefault(q => q.KoKaID == ap_a_junctions[0]);
                    if (lineStartDevice != null)
                    {
                        res = BuildUpLine(lineStartDevice, topology, ref t_port_junctions, ref ap_a_junctions, true, backupCopy, masterClone, ap_sub_system);
                        if (res != null && res.Count > 0)
                            additional_lines.Add(res);
                    }
                    // The head entry is removed only after its line is built, because the walk
                    // above reads ap_a_junctions[0].
                    ap_a_junctions.RemoveAt(0);
                }

                foreach (var single_list in additional_lines)
                {
                    if (single_list != null && single_list.Count > 0)
                    {
                        // The first module of each extra line is marked as a junction and labelled
                        // with the device its Connectors[0] points to. For example, a start device
                        // whose Connectors[0] targets 5 gets "AP-A Junction", the separator
                        // character, then "Module ID 5".
                        single_list[0].Junction = true;
                        string str = "AP-A Junction" + " \u2b80 " + "Module ID " + topology.ApDeviceList.FirstOrDefault(p => p.KoKaID == single_list[0].APIndex).Connectors[0].TargetKoKaID.ToString();

                        single_list[0].JunctionText = str;
                        // The neighbour is the same Connectors[0] target used in the text above.
                        single_list[0].JunctionNeighbor = (ushort)topology.ApDeviceList.FirstOrDefault(p => p.KoKaID == single_list[0].APIndex).Connectors[0].TargetKoKaID;
                        ap_system_in_out = ap_system_in_out.Concat(single_list).ToList();
                    }

                }
                // The list is cleared so the AP-A lines already appended are not appended again by
                // the T-port pass.
                additional_lines.Clear();

                // Forward walks in this loop can append more T-port junctions. The Count check
                // picks them up, so nested branches are built in order until none remain.
                while (t_port_junctions != null && t_port_junctions.Count > 0)
                {
                    ap_sub_system++;
                    res = null;
                    // A branch starts at the device targeted by the junction device's third
                    // connector.
                    var lineStartDevice = topology.ApDeviceList.FirstOrDefault(q => q.KoKaID == topology.ApDeviceList.FirstOrDefault(p => p.KoKaID == t_port_junctions[0]).Connectors[2].TargetKoKaID);
                    if (lineStartDevice != null)
                    {
                        res = BuildUpLine(lineStartDevice, topology, ref t_port_junctions, ref ap_a_junctions, true, backupCopy, masterClone, ap_sub_system);
                        if (res != null && res.Count > 0)
                            additional_lines.Add(res);
                    }
                    t_port_junctions.RemoveAt(0);
                }
                foreach (var single_list in additional_lines)
                {
                    if (single_list != null && single_list.Count > 0)
                    {
                        single_list[0].Junction = true;

                        string str = "T-Port Junction" + " \u2b80 " + "Module ID " + topology.ApDeviceList.FirstOrDefault(p => p.KoKaID == single_list[0].APIndex).Connectors[0].TargetKoKaID.ToString();

                        single_list[0].JunctionText = str;
                        single_list[0].JunctionNeighbor = (ushort)topology.ApDeviceList.FirstOrDefault(p => p.KoKaID == single_list[0].APIndex).Connectors[0].TargetKoKaID;
                        ap_system_in_out = ap_system_in_out.Concat(single_list).ToList();
                    }

                }

                // Fewer placed modules than scanned means the topology did not account for every
                // scanned module. The scanned list is kept instead.
                if (backupCopy != null && ap_system_in_out.Count < backupCopy.Count)
                {
                    CreateLogEntry(LogLevel.Info, "Topology file is not used. Not all scanned modules were found in topology file. Check topology file for errors.");
                    ap_system_in_out = new List<APModule>(backupCopy);
                    return 3;
                }


                // The stored value is the highest sub-system number used, which is 0 when there
                // are no extra lines.
                APSubSystems = ap_sub_system;


            }
            catch (Exception e)
            {
                // The backup is restored only when a scanned list was passed in. Otherwise
                // ap_system_in_out keeps whatever was built before the exception.
                if (backupCopy != null)
                {
                    ap_system_in_out = new List<APModule>(backupCopy);
                }
                CreateLogEntry(LogLevel.Error, "Exception occured at parsing/using topology file. Exception: " + e.Message);
                return 10;
            }

            return results;
        }

        /// <summary>
        /// Returns IntPtr.Zero for null. Otherwise it returns an unmanaged, zero-terminated UTF-8
        /// copy of the string, which the caller must release with Marshal.FreeHGlobal.
        /// </summary>
        public static nint StringToHGlobalUTF8(string s)
        {
            if (s == null)
                return IntPtr.Zero;

            byte[] bytes = Encoding.UTF8.GetBytes(s);
            // One extra byte holds the terminator. For example, "AB" needs 2 bytes of text plus 1,
            // so 3 bytes are allocated.
            nint ptr = Marshal.AllocHGlobal(bytes.Length + 1);

            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            Marshal.WriteByte(ptr, bytes.Length, 0x00);

            return ptr;
        }


        /// <summary>
        /// RelayCommand generates an LX5CloseCommand that wraps this method, so the same command
        /// both closes and opens the export popup.
        /// </summary>
        [RelayCommand]
        public void LX5Close()
        {
            // When the popup is already open, this call only closes it and leaves the
            // configurations untouched.
            if (PopupL5xOpen)
            {
                PopupL5xOpen = false;
                return;
            }

            // An empty name gets a default from the module codes in APList. The checks run in a
            // fixed order, and the first match wins. A list holding both 8323 and 12421 therefore
            // gets "ap_i_ep". Any exception, such as a null APList, leaves the name unchanged.
            if (L5XExportConfiguration.Name == null || L5XExportConfiguration.Name == "")
            {
                try
                {
                    if (APList.Where(e => e.ModuleCode == 8323).Count() > 0)
                    {
                        L5XExportConfiguration.Name = "ap_i_ep";
                    }
                    else if (APList.Where(e => e.ModuleCode == 12421).Count() > 0)
                    {
                        L5XExportConfiguration.Name = "ap_a_ep";
                    }
                    else if (APList.Where(e => e.ModuleCode >= 20483 && e.ModuleCode <= 20485).Count() > 0)
                    {
                        L5XExportConfiguration.Name = "cted_p_ep";
                    }
                    else if (APList.Where(e => e.ModuleCode >= 20547 && e.ModuleCode <= 20549).Count() > 0)
                    {
                        L5XExportConfiguration.Name = "cted_s_ep";
                    }
                    else
                        L5XExportConfiguration.Name = "ap_x_ep";
                }
                catch { };
            }
            // The IP address is overwritten with the current main-device address on every open,
            // even when the name was already set.
            L5XExportConfiguration.IPAddress = APMasterAddress;

            // Same defaulting rules as for the L5X configuration.
            if (OmronExportConfiguration.Name == null || OmronExportConfiguration.Name == "")
            {
                try
                {
                    if (APList.Where(e => e.ModuleCode == 8323).Count() > 0)
                    {
                        OmronExportConfiguration.Name = "ap_i_ep";
                    }
                    else if (APList.Where(e => e.ModuleCode == 12421).Count() > 0)
                    {
                        OmronExportConfiguration.Name = "ap_a_ep";
                    }
                    else if (APList.Where(e => e.ModuleCode >= 20483 && e.ModuleCode <= 20485).Count() > 0)
                    {
                        OmronExportConfiguration.Name = "cted_p_ep";
                    }
                    else if (APList.Where(e => e.ModuleCode >= 20547 && e.ModuleCode <= 20549).Count() > 0)
                    {
                        OmronExportConfiguration.Name = "cted_s_ep";
                    }
                    else
                        OmronExportConfiguration.Name = "ap_x_ep";
                }
                catch { };
            }
            OmronExportConfiguration.IPAddress = APMasterAddress;

            // Same defaulting rules as for the L5X configuration.
            if (DeltaVExportConfiguration.Name == null || DeltaVExportConfiguration.Name == "")
            {
                try
                {
                    if (APList.Where(e => e.ModuleCode == 8323).Count() > 0)
                    {
                        DeltaVExportConfiguration.Name = "ap_i_ep";
                    }
                    else if (APList.Where(e => e.ModuleCode == 12421).Count() > 0)
                    {
                        DeltaVExportConfiguration.Name = "ap_a_ep";
                    }
                    else if (APList.Where(e => e.ModuleCode >= 20483 && e.ModuleCode <= 20485).Count() > 0)
                    {
                        DeltaVExportConfiguration.Name = "cted_p_ep";
                    }
                    else if (APList.Where(e => e.ModuleCode >= 20547 && e.ModuleCode <= 20549).Count() > 0)
                    {
                        DeltaVExportConfiguration.Name = "cted_s_ep";
                    }
                    else
                        DeltaVExportConfiguration.Name = "ap_x_ep";
                }
                catch { };
            }
            DeltaVExportConfiguration.IPAddress = APMasterAddress;

            // The popup opens only after all three configurations have been prepared.
            PopupL5xOpen = true;
        }


        /// <summary>
        /// Call CCLinkExportMappingTask async
        /// </summary>
        [RelayCommand]
        public void CCLinkExportMapping()
        {
            // StartNew runs the async void method on the thread pool and returns without waiting
            // for it. Errors inside it are caught there and never reach the caller.
            _ = Task.Factory.StartNew(() => CCLinkExportMappingTask());

        }

        /// <summary>
        /// Export AP-topology to csv file for CC-Link mapping
        /// </summary>
        private async void CCLinkExportMappingTask()
        {
            // Each export creates its own dialog service instance.
            IDialogService dialogService = new ZalleviaDialogService();

            try
            {
                // The open-file dialog serves as the save-target picker. CheckFileExists = false
                // allows a new file name to be typed.
                FileDialogViewModel fileDialogViewModel = new FileDialogViewModel()
                {
                    Title = "Select .csv file for export",
                    InitialDirectory = "c",
                    Filter = "PD Mapping|*.csv",
                    CheckFileExists = false,
                    CheckPathExists = true,
                };

                DialogResult result = await dialogService.ShowOpenFileDialogAsync(fileDialogViewModel);

                if (result == DialogResult.OK)
                {
                    // The output is semicolon-separated and has one header line. Rows follow
                    // separated by "\n", with a trailing semicolon on each row and no final
                    // newline.
                    string stb = "Slot;Type;ProductKey;InputRegisterOffset;OutputRegisterOffset;";

                    foreach (APModule APit in APList)
                    {
                        string input_string = "-";
                        string output_string = "-";

                        if (APit.ProcessDataIn != null && APit.ProcessDataIn.Length > 0)
                        {
                            // The offset is halved with integer division, so InOffsetWord 6 and 7
                            // both give 3. A module without process data shows "-".
                            input_string = (APit.InOffsetWord / 2).ToString();
                        }

                        if (APit.ProcessDataOut != null && APit.ProcessDataOut.Length > 0)
                        {
                            output_string = (APit.OutOffsetWord / 2).ToString();
                        }

                        // Rows follow the order of APList, and each row starts with APIndex in the
                        // Slot column.
                        stb += ($"\n{APit.APIndex};{APit.Type};{APit.ProductKey};{input_string};{output_string};");
                    }

                    // WriteAllText replaces any existing file. Any failure, including in the
                    // dialog, ends in the empty catch with no message.
                    System.IO.File.WriteAllText(fileDialogViewModel.FileName, stb);
                }
            }
            catch (Exception exc)
            {

            }

        }
    }
}

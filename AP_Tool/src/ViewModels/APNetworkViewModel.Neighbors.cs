/*
 * Turns device topology into per-module neighbour data and cable-length warnings, and holds the
 * view model's commands for the AP network view. Topology comes in two shapes: v1 devices name
 * their left, right, uplink and downlink peers, while v2 devices list connectors whose position
 * and role decide the port. GetNeighbors writes each module's Neighbors slots and distances, and
 * GetProxyModules and GetHiddenPUs read those same slots, so their results depend on what
 * GetNeighbors last stored. The commands that reach the hardware call ENGPClient.Init first, stop
 * with a logged error if it returns nonzero, and call Close after the module loop. Shared state
 * includes SelectedItem, APList, _apindexmaster and the system-information text and flag.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zallevia.CPX.IniParser;
using Zallevia.CustomControls;
using Zallevia.Theme;
using Json_Handling;
using log4net;
using log4net.Repository.Hierarchy;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using Zallevia.DialogService;
using System.Runtime.InteropServices.ComTypes;
using static System.Windows.Forms.DataFormats;
using static log4net.Repository.Hierarchy.Hierarchy;
using MessageBox = System.Windows.MessageBox;
using Size = System.Drawing.Size;
using Timer = System.Timers.Timer;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// For each v1 device found in tmpList, looks up the module of its left neighbour, or of
        /// its uplink device if there is no left neighbour, by ManKaID. When that module sits
        /// directly after the device in tmpList (device index minus neighbour index is -1), the
        /// device's DistancesLogic is set to 0.0 plus the cable length divided by 15; for example,
        /// 3000 gives {0.0, 200}. Any other placement leaves DistancesLogic unchanged.
        /// </summary>
        public void CableLengthVisible(APTopology_v1 topology, ref List<AP_Tool.ObjectModels.APModule> tmpList)
        {
            try
            {
                if (topology == null)
                {
                    return;
                }
                _ = tmpList.IndexOf(tmpList.Where((AP_Tool.ObjectModels.APModule e) => e.APIndex == _apindexmaster).First());
                foreach (ApDevice dev in topology.ApDeviceList)
                {
                    // First throws when no module has the device's KoKaAddress; the outer catch
                    // then ends the whole pass, and devices not yet reached stay unchanged.
                    int devIndex = tmpList.IndexOf(tmpList.Where((AP_Tool.ObjectModels.APModule e) => e.APIndex == dev.KoKaAddress).First());
                    AP_Tool.ObjectModels.APModule neighborModule = null;
                    if (dev.LeftNeighbor != null)
                    {
                        try
                        {
                            // First throws when the ManKaID is absent; the empty catch below
                            // swallows it, and the continue then skips the uplink check for this
                            // device.
                            neighborModule = tmpList.Where((AP_Tool.ObjectModels.APModule i) => i.MankaID == dev.LeftNeighbor.ManKaID).First();
                            if (neighborModule != null)
                            {
                                int neighborIndex = tmpList.IndexOf(neighborModule);
                                switch (devIndex - neighborIndex)
                                {
                                    case -1:
                                        tmpList[devIndex].DistancesLogic = new double[2]
                                        {
                                            0.0,
                                            dev.LeftNeighbor.CableLengthInMillimeter / 15u
                                        };
                                        break;
                                    case 1:
                                        break;
                                }
                            }
                        }
                        catch
                        {
                        }
                        // A device with a left neighbour never reaches the uplink branch, so the
                        // uplink is only a fallback.
                        continue;
                    }
                    if (dev.UpLinkDevice == null)
                    {
                        continue;
                    }
                    try
                    {
                        // Same lookup as the left-neighbour branch, but keyed on the uplink
                        // device's ManKaID; a missing match is swallowed by the catch below.
                        neighborModule = tmpList.Where((AP_Tool.ObjectModels.APModule i) => i.MankaID == dev.UpLinkDevice.ManKaID).First();
                        if (neighborModule != null)
                        {
                            int uplinkIndex = tmpList.IndexOf(neighborModule);
                            switch (devIndex - uplinkIndex)
                            {
                                case -1:
                                    tmpList[devIndex].DistancesLogic = new double[2]
                                    {
                                        0.0,
                                        dev.UpLinkDevice.CableLengthInMillimeter / 15u
                                    };
                                    break;
                                case 1:
                                    break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks the v2 connectors of every device that has a module in tmpList for cable lengths
        /// whose value divided by 1000 exceeds 120, and adds one line per such connector to the
        /// system-information text. For example, 120500 gives 120.5 and is reported, while 120000
        /// gives exactly 120 and is not. The shared text and flag are only written when at least
        /// one connector is too long; otherwise any existing text stays as it was.
        /// </summary>
        public void CableLengthVisible(APTopology_v2 topology, ref List<AP_Tool.ObjectModels.APModule> tmpList)
        {
            try
            {
                if (topology == null)
                {
                    return;
                }
                string strtext = "";
                bool cable_length_to_long = false;
                // Starts from the text already shown, so new warnings are appended to it rather
                // than replacing it.
                if (xSysInformationAvailable)
                {
                    strtext = strSysInformationText;
                }
                else
                {
                    strtext = "";
                }

                if (tmpList != null && tmpList.Count > 0)
                    _ = tmpList.IndexOf(tmpList.Where((AP_Tool.ObjectModels.APModule e) => e.APIndex == _apindexmaster).FirstOrDefault());
                foreach (ApDevice_v2 dev in topology.ApDeviceList)
                {
                    // When tmpList is null or empty, devIndex stays -1 and the device is not
                    // skipped.
                    int devIndex = -1;

                    if (tmpList != null && tmpList.Count > 0)
                    {
                        // FirstOrDefault yields null when no module matches, and IndexOf(null)
                        // gives -1, so devices without a module are skipped.
                        devIndex = tmpList.IndexOf(tmpList.Where((AP_Tool.ObjectModels.APModule e) => e.APIndex == dev.KoKaID).FirstOrDefault());
                        if (devIndex < 0)
                            continue;
                    }

                    if (dev.Connectors != null)
                    {
                        // port counts the connector's position (0, 1, 2) and is independent of its
                        // role; connectors after the third are not checked.
                        int port = 0;
                        bool out_port_available = false;
                        foreach (Connector conn in dev.Connectors)
                        {
                            // The label depends on position and role. Position 0 is IN when its
                            // role is "In" and OUT otherwise. Position 1 is T when position 0 was
                            // an out port and OUT otherwise. Position 2 is always T. For example,
                            // [In, Out, Out] reports IN, OUT, T and [Out, Out] reports OUT, T.
                            switch (port)
                            {
                                case 0:
                                    if (conn.Role == "In")
                                    {
                                        if ((conn.CableLength / 1000f) > 120)
                                        {
                                            cable_length_to_long = true;
                                            strtext += "Illegal cable length at IN-Port of module with address " + tmpList[devIndex].APIndex.ToString() + ".\r\n";
                                        }

                                    }
                                    else
                                    {
                                        out_port_available = true;
                                        if ((conn.CableLength / 1000f) > 120)
                                        {
                                            cable_length_to_long = true;
                                            strtext += "Illegal cable length at OUT-Port of module with address " + tmpList[devIndex].APIndex.ToString() + ".\r\n";
                                        }
                                    }
                                    break;
                                case 1:
                                    if (out_port_available)
                                    {
                                        if ((conn.CableLength / 1000f) > 120)
                                        {
                                            cable_length_to_long = true;
                                            strtext += "Illegal cable length at T-Port of module with address " + tmpList[devIndex].APIndex.ToString() + ".\r\n";
                                        }
                                    }
                                    else
                                    {
                                        if ((conn.CableLength / 1000f) > 120)
                                        {
                                            cable_length_to_long = true;
                                            strtext += "Illegal cable length at OUT-Port of module with address " + tmpList[devIndex].APIndex.ToString() + ".\r\n";
                                        }
                                    }
                                    break;
                                case 2:
                                    if ((conn.CableLength / 1000f) > 120)
                                    {
                                        cable_length_to_long = true;
                                        strtext += "Illegal cable length at T-Port of module with address " + tmpList[devIndex].APIndex.ToString() + ".\r\n";
                                    }
                                    break;
                            }

                            port += 1;
                        }
                    }
                }

                // Only a real violation publishes the combined text, so a clean topology never
                // raises the information flag.
                if (cable_length_to_long)
                {
                    strSysInformationText = strtext;
                    xSysInformationAvailable = true;
                }
            }
            catch (Exception)
            {
            }
        }

        #region Commands
        /// <summary>
        /// Selects the module whose APIndex equals the stored master index. When none matches,
        /// FirstOrDefault gives null and the selection is cleared. If the lookup itself throws, the
        /// previous selection is put back.
        /// </summary>
        [RelayCommand]
        private void FindAPMaster()
        {
            AP_Tool.ObjectModels.APModule tmp = SelectedItem;
            try
            {
                SelectedItem = APList.Where((AP_Tool.ObjectModels.APModule m) => m.APIndex == _apindexmaster).FirstOrDefault();
            }
            catch (Exception)
            {
                SelectedItem = tmp;
            }
        }

        /// <summary>
        /// Flips the slow mode flag and logs which state is now active; calling it twice returns to
        /// the original state.
        /// </summary>
        [RelayCommand]
        private void EnableSlowMode()
        {
            _slow_mode = !_slow_mode;
            if (_slow_mode)
            {
                CreateLogEntry(LogLevel.Info, "Effiency mode activated.");
            }
            else
            {
                CreateLogEntry(LogLevel.Info, "Effiency mode deactivated.");
            }
        }

        /// <summary>
        /// Opens the connection, then makes each module in APList the selected item while it reads
        /// all of its parameters, and restores the previous selection afterwards. The connection is
        /// closed after the loop.
        /// </summary>
        [RelayCommand]
        private void ReadAPParameters()
        {
            string errorInfo = "";
            if (ENGPClient == null)
            {
                return;
            }

            // A nonzero result from Init means the connection failed; errorInfo then holds the
            // reason that is logged.
            if (ENGPClient.Init(DevMode, ref errorInfo, ENGTOption, ref certificationInfo) != 0)
            {
                CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + errorInfo);
                return;
            }

            AP_Tool.ObjectModels.APModule previousemodule = SelectedItem;

            foreach (AP_Tool.ObjectModels.APModule apModule in APList)
            {
                SelectedItem = apModule;
                apModule.ReadAllParas();
            }

            SelectedItem = previousemodule;

            ENGPClient.Close();
        }

        /// <summary>
        /// For every module and for ports 0 to 2, reads parameter 20069, zeroes the returned buffer
        /// at its own length, and writes it back. The outcome goes to APResetErrorStatus: 1 when
        /// every read and write succeeded, and 2 when any of them failed, an exception occurred, or
        /// the connection could not be opened.
        /// </summary>
        [RelayCommand]
        private void ResetErrors(bool x_reset_linkinfo)
        {
            string errorInfo = "";
            bool resenterror = false;
            if (ENGPClient == null)
            {
                return;
            }

            CreateLogEntry(LogLevel.Info, "Reset crc errors for all modules.");

            if (ENGPClient.Init(DevMode, ref errorInfo, ENGTOption, ref certificationInfo) != 0)
            {
                CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + errorInfo);
                APResetErrorStatus = 2;
                return;
            }

            foreach (AP_Tool.ObjectModels.APModule apModule in APList)
            {
                // An exception here only marks a failure and abandons the remaining ports of this
                // module; the loop then moves on to the next module.
                try
                {
                    ushort portItr = 0;
                    byte[] response = default(byte[]);
                    for (portItr = 0; portItr <= 2; portItr++)
                    {

                        if (ENGPClient.ReadAPParameter(apModule.APIndex, 20069u, portItr, ref response, ref errorInfo) == 0)
                        {
                            // Writing back a zeroed copy of the buffer just read keeps the written
                            // length equal to what the device returned.
                            Array.Clear(response, 0, response.Length);
                            if (ENGPClient.WriteAPParameter(apModule.APIndex, 20069u, portItr, response, out errorInfo) != 0)
                            {
                                resenterror = true;
                            }
                        }
                        else
                        {
                            resenterror = true;
                        }

                        // Master modules without extended CRC also get two zero bytes written to
                        // parameter 20070 on each port; that write's result does not affect the
                        // status.
                        if (APHelpers.IsAPMasterModule(apModule.ModuleCode) && !apModule.ExtendedCRC)
                        {
                            ENGPClient.WriteAPParameter(apModule.APIndex, 20070u, portItr, new byte[2], out errorInfo);
                        }

                        // Parameter 20089 is read after each port's reset; its result and response
                        // are not checked.
                        ENGPClient.ReadAPParameter(apModule.APIndex, 20089u, portItr, ref response, ref errorInfo);
                    }
                }
                catch (Exception)
                {
                    resenterror = true;
                }
            }

            ENGPClient.Close();

            if (resenterror)
            {
                APResetErrorStatus = 2;
            }
            else
            {
                APResetErrorStatus = 1;
            }
        }

        /// <summary>
        /// Flips the Online property; any behaviour tied to going online or offline happens in that
        /// property's handlers.
        /// </summary>
        [RelayCommand]
        private void GoOnline()
        {
            Online = !Online;
        }

        [RelayCommand]
        private void CCLinkClose()
        {
            CCLinkMappingOpen = false;
        }
        #endregion

        /// <summary>
        /// Fills each module's Neighbors and distances from a v1 topology. Slot 0 holds the left or
        /// uplink peer, slot 1 the right peer, and slot 2 the downlink peer, each stored as the
        /// peer's KoKaAddress. A length of uint.MaxValue becomes -1; any other length is divided by
        /// 1000, so 2500 gives 2.5. A peer whose ManKaID is not in the topology makes First throw,
        /// and there is no catch here.
        /// </summary>
        public void GetNeighbors(APTopology_v1 topology, ref List<AP_Tool.ObjectModels.APModule> tmpList)
        {
            foreach (ApDevice topModule in topology.ApDeviceList)
            {
                // Topology devices without a matching module in tmpList are skipped.
                AP_Tool.ObjectModels.APModule tmpModule = tmpList.Where((AP_Tool.ObjectModels.APModule e) => e.APIndex == topModule.KoKaAddress).FirstOrDefault();
                if (tmpModule == null)
                {
                    continue;
                }

                if (topModule.LeftNeighbor != null)
                {
                    tmpModule.Neighbors[0] = topology.ApDeviceList.Where((ApDevice p) => p.ManKaID == topModule.LeftNeighbor.ManKaID).First().KoKaAddress;
                    if (topModule.LeftNeighbor.CableLengthInMillimeter == uint.MaxValue)
                    {
                        tmpModule.DistanceLeft = -1;
                    }
                    else
                    {
                        tmpModule.DistanceLeft = (float)topModule.LeftNeighbor.CableLengthInMillimeter / 1000f;
                    }
                }

                if (topModule.RightNeighbor != null)
                {
                    tmpModule.Neighbors[1] = topology.ApDeviceList.Where((ApDevice p) => p.ManKaID == topModule.RightNeighbor.ManKaID).First().KoKaAddress;
                    if (topModule.RightNeighbor.CableLengthInMillimeter == uint.MaxValue)
                    {
                        tmpModule.DistanceRight = -1;
                    }
                    else
                    {
                        tmpModule.DistanceRight = (float)topModule.RightNeighbor.CableLengthInMillimeter / 1000f;
                    }
                }

                if (topModule.DownLinkDevice != null)
                {
                    tmpModule.Neighbors[2] = topology.ApDeviceList.Where((ApDevice p) => p.ManKaID == topModule.DownLinkDevice.ManKaID).First().KoKaAddress;
                    if (topModule.DownLinkDevice.CableLengthInMillimeter == uint.MaxValue)
                    {
                        tmpModule.DistanceT = -1;
                    }
                    else
                    {
                        tmpModule.DistanceT = (float)topModule.DownLinkDevice.CableLengthInMillimeter / 1000f;
                    }
                }

                // The uplink is handled after the left neighbour and writes the same slot 0 and
                // DistanceLeft, so when both exist the uplink's values are the ones kept.
                if (topModule.UpLinkDevice != null)
                {
                    tmpModule.Neighbors[0] = topology.ApDeviceList.Where((ApDevice p) => p.ManKaID == topModule.UpLinkDevice.ManKaID).First().KoKaAddress;
                    if (topModule.UpLinkDevice.CableLengthInMillimeter == uint.MaxValue)
                    {
                        tmpModule.DistanceLeft = -1;
                    }
                    else
                    {
                        tmpModule.DistanceLeft = (float)topModule.UpLinkDevice.CableLengthInMillimeter / 1000f;
                    }
                }
            }
        }

        /// <summary>
        /// Fills each module's Neighbors and distances from v2 connectors, using each connector's
        /// position and role. The first connector goes to slot 0 (DistanceLeft) when it is "In", or
        /// to slot 1 (DistanceRight) when it is "Out". Later "Out" connectors at positions 1 and 2
        /// take the next slot after the last one used. For example, [In, Out, Out] fills slots 0,
        /// 1, 2 and [Out, Out] fills slots 1 and 2. A cable length of -1 is kept as -1; other
        /// lengths are divided by 1000.
        /// </summary>
        public void GetNeighbors(APTopology_v2 topology, ref List<AP_Tool.ObjectModels.APModule> tmpList)
        {

            foreach (ApDevice_v2 topModule in topology.ApDeviceList)
            {
                // Tracks the last slot filled, so the next "Out" connector lands in the following
                // slot; starting at 0 after an "In" port means the first later out port goes to
                // slot 1.
                int InOutTPortCounter = 0;

                AP_Tool.ObjectModels.APModule tmpModule = tmpList.Where((AP_Tool.ObjectModels.APModule e) => e.APIndex == topModule.KoKaID).FirstOrDefault();
                if (tmpModule == null)
                {
                    continue;
                }

                for (int idx = 0; idx < topModule.Connectors.Count; idx++)
                {

                    if (idx == 0)
                    {
                        if (topModule.Connectors[idx].Role == "In")
                        {
                            tmpModule.Neighbors[0] = topModule.Connectors[idx].TargetKoKaID;
                            if (topModule.Connectors[idx].CableLength == -1)
                            {
                                tmpModule.DistanceLeft = -1;
                            }
                            else
                            {
                                tmpModule.DistanceLeft = topModule.Connectors[idx].CableLength / 1000f;
                            }

                            InOutTPortCounter = 0;
                        }
                        else if (topModule.Connectors[idx].Role == "Out")
                        {
                            tmpModule.Neighbors[1] = topModule.Connectors[idx].TargetKoKaID;
                            if (topModule.Connectors[idx].CableLength == -1)
                            {
                                tmpModule.DistanceRight = -1;
                            }
                            else
                            {
                                tmpModule.DistanceRight = topModule.Connectors[idx].CableLength / 1000f;
                            }

                            InOutTPortCounter = 1;
                        }
                    }
                    else if (idx <= 2)
                    {
                        if (topModule.Connectors[idx].Role == "Out")
                        {
                            InOutTPortCounter = InOutTPortCounter + 1;
                            tmpModule.Neighbors[InOutTPortCounter] = topModule.Connectors[idx].TargetKoKaID;
                            // Slot 1 is the right-hand distance and slot 2 is the T distance, so
                            // the counter value picks which distance property the length goes to.
                            switch (InOutTPortCounter)
                            {
                                case 1:
                                    if (topModule.Connectors[idx].CableLength == -1)
                                    {
                                        tmpModule.DistanceRight = -1;
                                    }
                                    else
                                    {
                                        tmpModule.DistanceRight = topModule.Connectors[idx].CableLength / 1000f;
                                    }
                                    break;
                                case 2:
                                    if (topModule.Connectors[idx].CableLength == -1)
                                    {
                                        tmpModule.DistanceT = -1;
                                    }
                                    else
                                    {
                                        tmpModule.DistanceT = topModule.Connectors[idx].CableLength / 1000f;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each virtual module with MankaID 1, takes the module named in its slot 0 as the
        /// source. That source's APIndex becomes ProxyKokaAddress for the virtual module and for
        /// every module reached by following slot 1 from one module to the next. For example, a
        /// virtual module with slots 0=5 and 1=7, where module 7 points on to 8 and 8 points to an
        /// address with no module, gives the virtual module, 7 and 8 the proxy address 5. Any
        /// exception is swallowed and ends the pass for the remaining modules.
        /// </summary>
        public void GetProxyModules(ref List<AP_Tool.ObjectModels.APModule> tmpList)
        {
            try
            {
                for (int i = 0; i < tmpList.Count; i++)
                {
                    ushort srckokaid = 0;
                    // Only virtual modules with MankaID 1 start a chain; all other modules are
                    // left with their current proxy address.
                    if (tmpList[i].Virtual && tmpList[i].MankaID == 1)
                    {
                        AP_Tool.ObjectModels.APModule tmpModule = tmpList[i];
                        AP_Tool.ObjectModels.APModule tmax = tmpList.Where((AP_Tool.ObjectModels.APModule p) => p.APIndex == tmpModule.Neighbors[0]).FirstOrDefault();
                        if (tmax != null)
                        {
                            srckokaid = tmax.APIndex;
                            tmpModule.ProxyKokaAddress = tmax.APIndex;

                            tmpModule = tmpList.Where((AP_Tool.ObjectModels.APModule p) => p.APIndex == tmpModule.Neighbors[1]).FirstOrDefault();
                            while (tmpModule != null)
                            {
                                tmpModule.ProxyKokaAddress = srckokaid;

                                // The lambda reads tmpModule when FirstOrDefault runs, so each
                                // lookup uses the module just reached; the walk stops once no
                                // module's APIndex equals the current slot 1.
                                tmpModule = tmpList.Where((AP_Tool.ObjectModels.APModule p) => p.APIndex == tmpModule.Neighbors[1]).FirstOrDefault();
                            }
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Gives master and three-port modules half-step PU values taken from their neighbours.
        /// PUWZWID and, for API masters, PU0IDReplacement are set from the right neighbour's (slot
        /// 1) PU1ID plus 0.5. For APA and CTED masters, PU0IDReplacement is set from the slot 0
        /// neighbour's PU0ID plus 0.5. For example, a PU1ID of 4 gives 4.5. A missing neighbour
        /// leaves the property unchanged.
        /// </summary>
        public void GetHiddenPUs(ref List<AP_Tool.ObjectModels.APModule> tmpList)
        {
            foreach (AP_Tool.ObjectModels.APModule tmpModule in tmpList)
            {
                if (tmpModule != null)
                {
                    if (APHelpers.IsAPAMasterModule(tmpModule.ModuleCode) || APHelpers.IsAP3PortDeviceModule(tmpModule.ModuleCode) || APHelpers.IsCTEDMasterModule(tmpModule.ModuleCode))
                    {
                        AP_Tool.ObjectModels.APModule right = tmpList.FirstOrDefault((AP_Tool.ObjectModels.APModule e) => e.APIndex == tmpModule.Neighbors[1]);
                        if (right != null)
                        {
                            tmpModule.PUWZWID = right.PU1ID + 0.5;
                        }

                    }
                    // The APA/CTED branch of this if/else only runs when the module is not an API
                    // master; APA and CTED masters can set both PUWZWID above and PU0IDReplacement
                    // here.
                    if (APHelpers.IsAPIMasterModule(tmpModule.ModuleCode))
                    {
                        AP_Tool.ObjectModels.APModule right = tmpList.FirstOrDefault((AP_Tool.ObjectModels.APModule e) => e.APIndex == tmpModule.Neighbors[1]);
                        if (right != null)
                        {
                            tmpModule.PU0IDReplacement = right.PU1ID + 0.5;
                        }
                    }
                    else if (APHelpers.IsAPAMasterModule(tmpModule.ModuleCode) || APHelpers.IsCTEDMasterModule(tmpModule.ModuleCode))
                    {
                        AP_Tool.ObjectModels.APModule before = tmpList.FirstOrDefault((AP_Tool.ObjectModels.APModule e) => e.APIndex == tmpModule.Neighbors[0]);
                        if (before != null)
                        {
                            tmpModule.PU0IDReplacement = before.PU0ID + 0.5;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each v1 device's RecoveryMode onto the module in APList with the same APIndex.
        /// First throws when a device has no module, and with no catch here, modules handled before
        /// that device keep their new values while the rest are not updated.
        /// </summary>
        private void UpdateRecoveryModes(APTopology_v1 topology)
        {
            foreach (ApDevice device in topology.ApDeviceList)
            {
                var dev = APList.Where((AP_Tool.ObjectModels.APModule e) => e.APIndex == device.KoKaAddress).First();

                if (dev != null)
                {
                    dev.RecoveryMode = device.RecoveryMode;
                }
            }
        }

        /// <summary>
        /// Same as the v1 variant, but matches on KoKaID from the v2 device; an unmatched device
        /// also makes First throw out of the method.
        /// </summary>
        private void UpdateRecoveryModes(APTopology_v2 topology)
        {
            foreach (ApDevice_v2 device in topology.ApDeviceList)
            {
                var dev = APList.Where((AP_Tool.ObjectModels.APModule e) => e.APIndex == device.KoKaID).First();

                if (dev != null)
                {
                    dev.RecoveryMode = device.RecoveryMode;
                }
            }
        }
    }
}

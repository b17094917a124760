/*
 * Rebuilds an ordered list of AP modules from a JSON topology whose devices link to each other
 * through RightNeighbor, DownLinkDevice and LeftNeighbor references matched by ManKaID. Both
 * methods start at the master device and follow each chain to its end. The RightNeighbor chain
 * goes before or after the master depending on a V2 test of the master's module code, the downlink
 * chain is appended and the LeftNeighbor chain is prepended. SetTopology starts from the scanned
 * modules and the stored master index, while GetTopology finds the master in the file and creates
 * any module the list lacks.
 */
namespace AP_Tool.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AP_Tool.Helper;
    using Json_Handling;
    using AP_Tool.ObjectModels;

    public partial class APNetworkViewModel
    {
        /// <summary>
        /// gets topology from json file
        /// </summary>
        /// <param name="topology">Topology read from json file</param>
        public int SetTopology(APTopology_v1 topology, ref List<APModule> ap_system_in_out)
        {
            // Collects modules in chain order and is copied into ap_system_in_out only at the end,
            // so an early return or exception leaves the caller's list reference as it was, though
            // modules already visited may have been changed.
            List<APModule> new_ap_network = null;
            // When true, the RightNeighbor chain is appended after the master instead of inserted
            // before it, and the first downlink module is marked as a junction.
            bool isV2 = false;
            APModule actual_V1_module;

            try
            {
                // Code 1: there is nothing to map, and ap_system_in_out is not touched.
                if (topology == null)
                {
                    return 1;
                }

                new_ap_network = new List<APModule>();
                // Holds the device currently reached by whichever walk is running; each walk moves
                // it one link at a time.
                ApDevice actualElement = null;

                // The master must be among the scanned modules, found by the stored
                // _apindexmaster, and the file must hold a device with the same KoKaAddress; First
                // throws when none matches, and the catch below then returns 10.
                actual_V1_module = ap_system_in_out.FirstOrDefault(p => p.APIndex == this._apindexmaster);

                if (actual_V1_module != null)
                {
                    actualElement = topology.ApDeviceList.Where(e => e.KoKaAddress == this._apindexmaster).First();

                    this.FillModuleInfos(ref actual_V1_module, actualElement, true);
                    // The master is the first entry, and every later step either inserts before it
                    // or appends after it.
                    new_ap_network.Add(actual_V1_module);
                }

                // The short-circuit keeps actualElement, still null when the master was not
                // scanned, from being read; code 2 also covers a matching device whose module code
                // IsAPMasterModule rejects.
                if (actual_V1_module == null || !APHelpers.IsAPMasterModule((int)actualElement.ModuleCode))
                {
                    this.CreateLogEntry(LogLevel.Error, "AP-Master not found in json file.");
                    return 2;
                }

                // Only decides list order and junction marking, e.g. a master code of 153 sets
                // isV2, so a RightNeighbor chain A then B yields [M, A, B] instead of [B, A, M].
                if (actualElement.ModuleCode > 9000 || actualElement.ModuleCode >= 152 && actualElement.ModuleCode <= 154
                    || APHelpers.IsCTEDMasterModule((int)actualElement.ModuleCode))
                {
                    isV2 = true;
                }

                #region left of master

                // Follows RightNeighbor links from the master; the first step is handled outside
                // the loop so the walk only goes on when that first neighbor produced a module.
                if (actualElement.RightNeighbor != null)
                {
                    // Neighbor references are resolved by ManKaID against the whole device list;
                    // an unresolved reference makes First throw and the method return 10.
                    ApDevice rn = topology.ApDeviceList.First(p => p.ManKaID == actualElement.RightNeighbor.ManKaID);

                    // Visible devices must already be in the scanned list, while hidden ones are
                    // obtained from GetModuleInfos by address, so they can join the result without
                    // having been scanned.
                    if (rn.Visible)
                    {
                        actual_V1_module = ap_system_in_out.FirstOrDefault(p => p.APIndex == rn.KoKaAddress);

                        if (actual_V1_module != null)
                        {
                            // A non-null address means the module gets a GoldenDevice and is
                            // flagged Simulated; this changes the shared module object even if the
                            // rebuilt list is later discarded.
                            var ipAddressLeft = this.GetGDIPAddress(actual_V1_module.APIndex, actual_V1_module.SWRevision);

                            if (ipAddressLeft != null)
                            {
                                actual_V1_module.GDHandle =
                                    new GoldenDevice(ipAddressLeft, this);
                                actual_V1_module.Simulated = true;
                            }

                            // The third argument is the inverse of Simulated, so simulated modules
                            // are filled with false and the others with true.
                            this.FillModuleInfos(ref actual_V1_module, rn, !actual_V1_module.Simulated);

                            // Insert at index 0 reverses the chain ahead of the master: master M
                            // with chain A then B becomes [B, A, M], while for V2 it becomes [M,
                            // A, B].
                            if (!isV2)
                            {
                                new_ap_network.Insert(0, actual_V1_module);
                            }
                            else
                            {
                                new_ap_network.Add(actual_V1_module);
                            }

                        }
                    }
                    else
                    {
                        // Hidden device: the module comes from GetModuleInfos by address rather
                        // than from the scanned list, and a null result skips the rest of this
                        // chain.
                        GetModuleInfos(rn.KoKaAddress, out actual_V1_module, false);

                        if (actual_V1_module != null)
                        {
                            var ipAddressLeft = this.GetGDIPAddress(actual_V1_module.APIndex, actual_V1_module.SWRevision);

                            if (ipAddressLeft != null)
                            {
                                actual_V1_module.GDHandle =
                                    new GoldenDevice(ipAddressLeft, this);
                                actual_V1_module.Simulated = true;
                            }

                            this.FillModuleInfos(ref actual_V1_module, rn, !actual_V1_module.Simulated);

                            if (!isV2)
                            {
                                new_ap_network.Insert(0, actual_V1_module);
                            }
                            else
                            {
                                new_ap_network.Add(actual_V1_module);
                            }
                        }
                    }

                    // The walk only goes further when the first neighbor gave a module; otherwise
                    // the rest of this chain is left out, which can make the count check at the
                    // end reject the new list.
                    if (actual_V1_module != null)
                    {
                        actualElement = rn;
                        // Advances one link per pass until a device has no RightNeighbor;
                        // actualElement must be moved to rn at the end of each pass or the same
                        // link would be read again.
                        while (actualElement.RightNeighbor != null)
                        {
                            rn = topology.ApDeviceList.First(p => p.ManKaID == actualElement.RightNeighbor.ManKaID);

                            if (rn.Visible)
                            {
                                actual_V1_module = ap_system_in_out.FirstOrDefault(p => p.APIndex == rn.KoKaAddress);

                                // A visible device that was not scanned ends this chain only; the
                                // downlink and LeftNeighbor walks still run.
                                if (actual_V1_module == null)
                                {
                                    break;
                                }

                                var ipAddressLeft = this.GetGDIPAddress(actual_V1_module.APIndex, actual_V1_module.SWRevision);

                                if (ipAddressLeft != null)
                                {
                                    actual_V1_module.GDHandle =
                                        new GoldenDevice(ipAddressLeft, this);
                                    actual_V1_module.Simulated = true;
                                }

                                this.FillModuleInfos(ref actual_V1_module, rn, !actual_V1_module.Simulated);

                                if (!isV2)
                                {
                                    new_ap_network.Insert(0, actual_V1_module);
                                }
                                else
                                {
                                    new_ap_network.Add(actual_V1_module);
                                }

                            }
                            else
                            {
                                // As in the first step, hidden devices come from GetModuleInfos,
                                // and a null module stops this chain.
                                GetModuleInfos(rn.KoKaAddress, out actual_V1_module, false);

                                if (actual_V1_module == null)
                                {
                                    break;
                                }

                                var ipAddressLeft = this.GetGDIPAddress(actual_V1_module.APIndex, actual_V1_module.SWRevision);

                                if (ipAddressLeft != null)
                                {
                                    actual_V1_module.GDHandle =
                                        new GoldenDevice(ipAddressLeft, this);
                                    actual_V1_module.Simulated = true;
                                }

                                this.FillModuleInfos(ref actual_V1_module, rn, !actual_V1_module.Simulated);

                                if (!isV2)
                                {
                                    new_ap_network.Insert(0, actual_V1_module);

                                }
                                else
                                {
                                    new_ap_network.Add(actual_V1_module);
                                }
                            }

                            actualElement = rn;
                        }
                    }
                }

                #endregion left of master

                #region down of master

                // actualElement was moved along the RightNeighbor chain, so the master device is
                // looked up again before its downlink is followed.
                actualElement = topology.ApDeviceList.Where(e => e.KoKaAddress == this._apindexmaster).First();

                // The downlink chain starts at the master's DownLinkDevice, continues through
                // RightNeighbor links and is always appended after what the list already holds.
                if (actualElement.DownLinkDevice != null)
                {
                    ApDevice rn = topology.ApDeviceList.First(p => p.ManKaID == actualElement.DownLinkDevice.ManKaID);

                    if (rn.Visible)
                    {
                        actual_V1_module = ap_system_in_out.FirstOrDefault(p => p.APIndex == rn.KoKaAddress);

                        if (actual_V1_module != null)
                        {
                            // For V2 the first downlink module is marked as a junction pointing
                            // back to the master, e.g. master address 1 gives JunctionNeighbor 1
                            // and a text ending in "Module ID 1"; only this visible branch sets
                            // it, so a hidden first downlink device is not marked.
                            if (isV2)
                            {
                                actual_V1_module.Junction = true;
                                actual_V1_module.JunctionText = "T-Port Junction ⮀ Module ID " + actualElement.KoKaAddress.ToString();
                                actual_V1_module.JunctionNeighbor = actualElement.KoKaAddress;
                            }

                            var ipAddressDown = this.GetGDIPAddress(actual_V1_module.APIndex, actual_V1_module.SWRevision);

                            if (ipAddressDown != null)
                            {
                                actual_V1_module.GDHandle =
                                    new GoldenDevice(ipAddressDown, this);
                                actual_V1_module.Simulated = true;
                            }

                            this.FillModuleInfos(ref actual_V1_module, rn, !actual_V1_module.Simulated);
                            new_ap_network.Add(actual_V1_module);
                        }
                    }
                    else
                    {
                        GetModuleInfos(rn.KoKaAddress, out actual_V1_module, false);

                        if (actual_V1_module != null)
                        {
                            var ipAddressDown = this.GetGDIPAddress(actual_V1_module.APIndex, actual_V1_module.SWRevision);

                            if (ipAddressDown != null)
                            {
                                actual_V1_module.GDHandle =
                                    new GoldenDevice(ipAddressDown, this);
                                actual_V1_module.Simulated = true;
                            }

                            this.FillModuleInfos(ref actual_V1_module, rn, !actual_V1_module.Simulated);
                            new_ap_network.Add(actual_V1_module);
                        }
                    }

                    if (actual_V1_module != null)
                    {
                        actualElement = rn;
                        // Downlink modules past the first follow RightNeighbor links and are
                        // appended in walk order for V1 and V2 alike, giving [..., M, D1, D2].
                        while (actualElement.RightNeighbor != null)
                        {
                            rn = topology.ApDeviceList.First(p => p.ManKaID == actualElement.RightNeighbor.ManKaID);

                            if (rn.Visible)
                            {
                                actual_V1_module = ap_system_in_out.FirstOrDefault(p => p.APIndex == rn.KoKaAddress);

                                if (actual_V1_module == null)
                                {
                                    break;
                                }

                                var ipAddressDown = this.GetGDIPAddress(actual_V1_module.APIndex, actual_V1_module.SWRevision);

                                if (ipAddressDown != null)
                                {
                                    actual_V1_module.GDHandle =
                                        new GoldenDevice(ipAddressDown, this);
                                    actual_V1_module.Simulated = true;
                                }

                                this.FillModuleInfos(ref actual_V1_module, rn, !actual_V1_module.Simulated);
                                new_ap_network.Add(actual_V1_module);

                            }
                            else
                            {
                                GetModuleInfos(rn.KoKaAddress, out actual_V1_module, false);

                                if (actual_V1_module == null)
                                {
                                    break;
                                }

                                var ipAddressDown = this.GetGDIPAddress(actual_V1_module.APIndex, actual_V1_module.SWRevision);

                                if (ipAddressDown != null)
                                {
                                    actual_V1_module.GDHandle =
                                        new GoldenDevice(ipAddressDown, this);
                                    actual_V1_module.Simulated = true;
                                }

                                this.FillModuleInfos(ref actual_V1_module, rn, !actual_V1_module.Simulated);
                                new_ap_network.Add(actual_V1_module);
                            }

                            actualElement = rn;
                        }
                    }
                }

                #endregion down of master

                #region right of master

                // Reset to the master again, since the downlink walk moved actualElement.
                actualElement = topology.ApDeviceList.Where(e => e.KoKaAddress == this._apindexmaster).First();

                // LeftNeighbor chain: every module goes to the front whatever isV2 says, so chain
                // L1 then L2 ends up as [L2, L1, ...] ahead of everything gathered so far.
                if (actualElement.LeftNeighbor != null)
                {
                    ApDevice rn = topology.ApDeviceList.First(p => p.ManKaID == actualElement.LeftNeighbor.ManKaID);

                    if (rn.Visible)
                    {
                        actual_V1_module = ap_system_in_out.FirstOrDefault(p => p.APIndex == rn.KoKaAddress);

                        if (actual_V1_module != null)
                        {
                            var ipAdressRight = this.GetGDIPAddress(actual_V1_module.APIndex, actual_V1_module.SWRevision);

                            if (ipAdressRight != null)
                            {
                                actual_V1_module.GDHandle =
                                    new GoldenDevice(ipAdressRight, this);
                                actual_V1_module.Simulated = true;
                            }

                            this.FillModuleInfos(ref actual_V1_module, rn, !actual_V1_module.Simulated);
                            new_ap_network.Insert(0, actual_V1_module);
                        }
                    }
                    else
                    {
                        GetModuleInfos(rn.KoKaAddress, out actual_V1_module, false);

                        if (actual_V1_module != null)
                        {
                            var ipAdressRight = this.GetGDIPAddress(actual_V1_module.APIndex, actual_V1_module.SWRevision);

                            if (ipAdressRight != null)
                            {
                                actual_V1_module.GDHandle =
                                    new GoldenDevice(ipAdressRight, this);
                                actual_V1_module.Simulated = true;
                            }

                            this.FillModuleInfos(ref actual_V1_module, rn, !actual_V1_module.Simulated);
                            new_ap_network.Insert(0, actual_V1_module);
                        }
                    }

                    if (actual_V1_module != null)
                    {
                        actualElement = rn;
                        // Same loop shape as the other two walks; a break here only shortens the
                        // LeftNeighbor chain.
                        while (actualElement.LeftNeighbor != null)
                        {
                            rn = topology.ApDeviceList.First(p => p.ManKaID == actualElement.LeftNeighbor.ManKaID);

                            if (rn.Visible)
                            {
                                actual_V1_module = ap_system_in_out.FirstOrDefault(p => p.APIndex == rn.KoKaAddress);

                                if (actual_V1_module == null)
                                {
                                    break;
                                }

                                var ipAdressRight = this.GetGDIPAddress(actual_V1_module.APIndex, actual_V1_module.SWRevision);

                                if (ipAdressRight != null)
                                {
                                    actual_V1_module.GDHandle =
                                        new GoldenDevice(ipAdressRight, this);
                                    actual_V1_module.Simulated = true;
                                }

                                this.FillModuleInfos(ref actual_V1_module, rn, !actual_V1_module.Simulated);
                                new_ap_network.Insert(0, actual_V1_module);
                            }
                            else
                            {
                                GetModuleInfos(rn.KoKaAddress, out actual_V1_module, false);

                                if (actual_V1_module == null)
                                {
                                    break;
                                }

                                var ipAdressRight = this.GetGDIPAddress(actual_V1_module.APIndex, actual_V1_module.SWRevision);

                                if (ipAdressRight != null)
                                {
                                    actual_V1_module.GDHandle =
                                        new GoldenDevice(ipAdressRight, this);
                                    actual_V1_module.Simulated = true;
                                }

                                this.FillModuleInfos(ref actual_V1_module, rn, !actual_V1_module.Simulated);
                                new_ap_network.Insert(0, actual_V1_module);
                            }

                            actualElement = rn;
                        }
                    }
                }

                #endregion right of master


                // Compares counts only, so the file is accepted when it produced at least as many
                // modules as were scanned, without checking that each scanned module is present;
                // with fewer, the caller keeps its scanned list and the method still returns 0.
                if (new_ap_network == null || new_ap_network.Count < ap_system_in_out.Count)
                {
                    this.CreateLogEntry(LogLevel.Info, "Topolgy file is not used. Not all scanned modules were found in topology file. Check topology file for errors.");
                }
                else
                {
                    // Replaces the caller's list with the rebuilt order; the entries are the same
                    // module objects that were scanned or obtained above.
                    ap_system_in_out = new List<APModule>(new_ap_network);
                }
            }
            catch (Exception ex)
            {
                // Any throw above, such as First finding no matching device, is logged and
                // reported as code 10 without replacing ap_system_in_out.
                this.CreateLogEntry(LogLevel.Error, "Exception occured at GetTopology method: " + ex.Message);
                return 10;
            }

            return 0;
        }

        /// <summary>
        /// gets topology from json file
        /// </summary>
        /// <param name="topology">Topology read from json file</param>
        public int GetTopology(APTopology_v1 topology, ref List<APModule> ap_system_in_out)
        {
            // Same assembly as SetTopology, but ap_system_in_out may be null or empty, modules
            // missing from it are created, and there is no Visible test, GoldenDevice or
            // GetModuleInfos call.
            List<APModule> new_ap_network = null;
            bool isV2 = false;

            try
            {
                if (topology == null)
                {
                    return 1;
                }

                new_ap_network = new List<APModule>();
                ApDevice actualElement = null;
                ApDevice masterElement = null;

                // The master is the first device in file order that IsAPMasterModule accepts,
                // regardless of _apindexmaster; any later master device is ignored.
                foreach (ApDevice device in topology.ApDeviceList)
                {
                    if (APHelpers.IsAPMasterModule((int)device.ModuleCode))
                    {
                        masterElement = device;
                        break;
                    }
                }

                // masterElement is set only by a device that passed IsAPMasterModule, so code 2 is
                // returned exactly when the file holds no master device.
                if (masterElement == null || !APHelpers.IsAPMasterModule((int)masterElement.ModuleCode))
                {
                    this.CreateLogEntry(LogLevel.Error, "AP-Master not found in json file.");
                    return 2;
                }

                // A null or empty ap_system_in_out yields null here, which leads to creating the
                // module; the same guard comes before every lookup below.
                APModule actual_V1_module = ap_system_in_out == null || ap_system_in_out.Count() == 0 ? null : ap_system_in_out.FirstOrDefault(p => p.APIndex == masterElement.KoKaAddress);

                // Only a newly created master is passed to FillModuleInfos; a master found in the
                // scanned list is added as it is.
                if (actual_V1_module == null)
                {
                    actual_V1_module = new APModule((int)masterElement.ModuleCode, (int)masterElement.KoKaAddress, this);
                    this.FillModuleInfos(ref actual_V1_module, masterElement, true);

                }

                new_ap_network.Add(actual_V1_module);

                ApDevice rn;
                ApDevice ln;

                // Same V2 test as in SetTopology, applied to the master found in the file.
                if (masterElement.ModuleCode > 9000 || masterElement.ModuleCode >= 152 && masterElement.ModuleCode <= 154
                    || APHelpers.IsCTEDMasterModule((int)masterElement.ModuleCode))
                {
                    isV2 = true;
                }

                #region left of master

                actualElement = masterElement;
                if (actualElement.RightNeighbor != null)
                {
                    // The first RightNeighbor is resolved by ManKaID; First throws for an
                    // unresolved reference, ending in code 10.
                    ln = topology.ApDeviceList.First(p => p.ManKaID == actualElement.RightNeighbor.ManKaID);

                    actual_V1_module = ap_system_in_out == null || ap_system_in_out.Count() == 0 ? null : ap_system_in_out.FirstOrDefault(p => p.APIndex == ln.KoKaAddress);

                    // A new APModule is built from the device's module code and address whenever
                    // the scanned list lacks it, so every linked device ends up in the result.
                    if (actual_V1_module == null)
                    {
                        actual_V1_module = new APModule((int)ln.ModuleCode, (int)ln.KoKaAddress, this);
                    }

                    // A constructor call never yields null, so this and the later null checks
                    // always pass and each walk runs until a link is null.
                    if (actual_V1_module != null)
                    {
                        this.FillModuleInfos(ref actual_V1_module, ln, true);

                        if (!isV2)
                        {
                            new_ap_network.Insert(0, actual_V1_module);
                        }
                        else
                        {
                            new_ap_network.Add(actual_V1_module);
                        }
                    }

                    if (actual_V1_module != null)
                    {
                        actualElement = ln;
                        // As in SetTopology, the RightNeighbor chain is prepended for V1 and
                        // appended for V2.
                        while (actualElement.RightNeighbor != null)
                        {
                            ln = topology.ApDeviceList.First(p => p.ManKaID == actualElement.RightNeighbor.ManKaID);

                            actual_V1_module = ap_system_in_out == null || ap_system_in_out.Count() == 0 ? null : ap_system_in_out.FirstOrDefault(p => p.APIndex == ln.KoKaAddress);

                            if (actual_V1_module == null)
                            {
                                actual_V1_module = new APModule((int)ln.ModuleCode, (int)ln.KoKaAddress, this);
                            }

                            if (actual_V1_module == null)
                            {
                                break;
                            }

                            this.FillModuleInfos(ref actual_V1_module, ln, true);

                            if (!isV2)
                            {
                                new_ap_network.Insert(0, actual_V1_module);
                            }
                            else
                            {
                                new_ap_network.Add(actual_V1_module);
                            }

                            actualElement = ln;
                        }
                    }
                }

                #endregion left of master

                #region down of master

                actualElement = masterElement;
                // The downlink chain starts at DownLinkDevice, then follows RightNeighbor links,
                // and is appended after everything collected so far.
                if (actualElement.DownLinkDevice != null)
                {
                    rn = topology.ApDeviceList.First(p => p.ManKaID == actualElement.DownLinkDevice.ManKaID);

                    actual_V1_module = ap_system_in_out == null || ap_system_in_out.Count() == 0 ? null : ap_system_in_out.FirstOrDefault(p => p.APIndex == rn.KoKaAddress);

                    if (actual_V1_module == null)
                    {
                        actual_V1_module = new APModule((int)rn.ModuleCode, (int)rn.KoKaAddress, this);
                    }

                    if (actual_V1_module != null)
                    {
                        // Here the junction marking applies to the first downlink module whether
                        // it was scanned or created.
                        if (isV2)
                        {
                            actual_V1_module.Junction = true;
                            actual_V1_module.JunctionText = "T-Port Junction ⮀ Module ID " + actualElement.KoKaAddress.ToString();
                            actual_V1_module.JunctionNeighbor = actualElement.KoKaAddress;
                        }
                        // Every module here is filled with true, since no GoldenDevice is attached
                        // in this method.
                        this.FillModuleInfos(ref actual_V1_module, rn, true);
                        new_ap_network.Add(actual_V1_module);
                    }

                    if (actual_V1_module != null)
                    {
                        actualElement = rn;
                        while (actualElement.RightNeighbor != null)
                        {
                            rn = topology.ApDeviceList.First(p => p.ManKaID == actualElement.RightNeighbor.ManKaID);

                            actual_V1_module = ap_system_in_out == null || ap_system_in_out.Count() == 0 ? null : ap_system_in_out.FirstOrDefault(p => p.APIndex == rn.KoKaAddress);

                            if (actual_V1_module == null)
                            {
                                actual_V1_module = new APModule((int)rn.ModuleCode, (int)rn.KoKaAddress, this);
                            }

                            if (actual_V1_module == null)
                            {
                                break;
                            }

                            this.FillModuleInfos(ref actual_V1_module, rn, true);
                            new_ap_network.Add(actual_V1_module);
                            actualElement = rn;
                        }
                    }
                }

                #endregion down of master

                #region right of master

                actualElement = masterElement;

                // LeftNeighbor chain: each module is inserted at the front for V1 and V2, so L1
                // then L2 gives [L2, L1, ...].
                if (actualElement.LeftNeighbor != null)
                {
                    rn = topology.ApDeviceList.First(p => p.ManKaID == actualElement.LeftNeighbor.ManKaID);

                    actual_V1_module = ap_system_in_out == null || ap_system_in_out.Count() == 0 ? null : ap_system_in_out.FirstOrDefault(p => p.APIndex == rn.KoKaAddress);

                    if (actual_V1_module == null)
                    {
                        actual_V1_module = new APModule((int)rn.ModuleCode, (int)rn.KoKaAddress, this);
                    }

                    if (actual_V1_module != null)
                    {
                        this.FillModuleInfos(ref actual_V1_module, rn, true);
                        new_ap_network.Insert(0, actual_V1_module);
                    }

                    if (actual_V1_module != null)
                    {
                        actualElement = rn;
                        while (actualElement.LeftNeighbor != null)
                        {
                            rn = topology.ApDeviceList.First(p => p.ManKaID == actualElement.LeftNeighbor.ManKaID);

                            actual_V1_module = ap_system_in_out == null || ap_system_in_out.Count() == 0 ? null : ap_system_in_out.FirstOrDefault(p => p.APIndex == rn.KoKaAddress);

                            if (actual_V1_module == null)
                            {
                                actual_V1_module = new APModule((int)rn.ModuleCode, (int)rn.KoKaAddress, this);
                            }

                            if (actual_V1_module == null)
                            {
                                break;
                            }

                            this.FillModuleInfos(ref actual_V1_module, rn, true);
                            new_ap_network.Insert(0, actual_V1_module);
                            actualElement = rn;
                        }
                    }
                }

                #endregion right of master
                // A null input list leaves nothing to compare against, so the rebuilt list is
                // adopted as it is.
                if (ap_system_in_out != null)
                {
                    // Same count rule as SetTopology; an empty input list has count 0, so the
                    // rebuilt list always replaces it.
                    if (new_ap_network == null || new_ap_network.Count < ap_system_in_out.Count)
                    {
                        this.CreateLogEntry(LogLevel.Info, "Topolgy file is not used. Not all scanned modules were found in topology file. Check topology file for errors.");
                    }
                    else
                    {
                        ap_system_in_out = new List<APModule>(new_ap_network);
                    }
                }
                else
                {
                    ap_system_in_out = new List<APModule>(new_ap_network);
                }
            }
            catch (Exception ex)
            {
                // Exceptions, for example from First on an unresolved ManKaID, are logged and
                // reported as 10, and ap_system_in_out keeps its input value.
                this.CreateLogEntry(LogLevel.Error, "Exception occured at GetTopology method: " + ex.Message);
                return 10;
            }

            return 0;
        }
    }
}

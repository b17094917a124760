/*
 * Classifies modules by integer module code, numbers a linked set of modules, and maps module
 * codes to images, connector offsets, firmware files and descriptor JSON. Modules refer to each
 * other through the IN, OUT and T entries of their Neighbors, which are matched against APIndex.
 * CalculateMankaIds picks the first master-coded module and passes two ushort counters by ref
 * through CalculateOutPortMankaIds and CalculateInPortMankaIds. Those two recurse into T-port
 * branches and write MankaID, PU0ID and PU1ID onto the shared module objects. GetResetOrderTable
 * and CreateTargetTopology read those IDs, so they belong after numbering. GetImagePath checks the
 * static viewModel before its built-in table, and its type string drives the default firmware
 * searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AP_Tool.ObjectModels;
using AP_Tool.Properties;
using System.Diagnostics.Contracts;
using System.Windows.Controls;
using System.IO;
using Json_Handling;
using System.Buffers.Text;
using IODD_Parser;
using Json_Handling.AP_Target_Topology;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Reflection;

namespace AP_Tool.Helper
{
    /// <summary>
    /// Every member is static. The only shared state is viewModel; every other method works only
    /// from its arguments, the file system or the assembly's embedded resources.
    /// </summary>
    public static class APHelpers
    {
        /// <summary>
        /// Read by GetImagePath, which checks viewModel.AdditionalModuleConfiguration before its
        /// built-in switch. While this is null, a custom module code falls through to the built-in
        /// entry or the default. It therefore has to be assigned before lookups that should see
        /// custom modules. Because it is a public static field, one assignment is seen by every
        /// caller in the process.
        /// </summary>
        public static MainWindowViewModel viewModel;

        //module code 8231, 8232, 8311
        public static bool IsAPEpliModule(int ModuleCode)
        {
            // A non-negative index from FindIndex is a plain membership test, the same as
            // Contains. The list holds five codes, exactly the five in IsAP3PortDeviceModule, so
            // the two predicates currently agree for every code. A code added to only one of them
            // would break that agreement.
            if (new List<int> { 8231, 8232, 8311, 12414, 12415 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsAPPNErtecMasterModule(int ModuleCode)
        {
            // True for four codes. 12417–12419 are also in IsAPAMasterModule's list and 8321 is in
            // IsAPIMasterModule's list, so every code accepted here is also accepted by
            // IsAPMasterModule.
            if (new List<int> { 8321, 12417, 12418, 12419 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }
        public static bool IsAPMasterModule(int ModuleCode)
        {
            // The union of three lists, tested in order with short-circuiting. Example: 141 passes
            // the first test, 8321 the second, 20480 the third, and 8231 fails all three.
            // CalculateMankaIds uses this to choose the module where numbering starts.
            // CalculateOutPortMankaIds uses it to decide whether the reference module's own T
            // neighbour and PU1ID are handled there.
            return IsAPAMasterModule(ModuleCode) || IsAPIMasterModule(ModuleCode) || IsCTEDMasterModule(ModuleCode);
        }
        public static bool IsAPAMasterModule(int ModuleCode)
        {
            // Ten codes. GetPUID checks this list together with the CTED list and reads
            // PU0IDReplacement for port 0 on these modules. 12417–12419 overlap
            // IsAPPNErtecMasterModule, while 12421 and 12422 overlap IsEPModule and IsECModule.
            if (new List<int> { 141, 152, 153, 154, 12417, 12418, 12419, 12420, 12421, 12422 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsAPIMasterModule(int ModuleCode)
        {
            // Eleven codes, including the whole run 8321–8329. GetPUID gives modules in this list
            // no port 0, returning -1 for it. GetCableLength's 8321–8329 range check shifts
            // connector data one slot up for the same run, so both leave port 0 empty for these
            // codes.
            if (new List<int> { 128, 131, 8321, 8322, 8323, 8324, 8325, 8326, 8327, 8328, 8329 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsCTEDMasterModule(int ModuleCode)
        {
            // Thirty codes in two contiguous runs of fifteen, 20480–20494 and 20544–20558. The
            // same two runs choose the two shared firmware search patterns in GetFirmwareFile and
            // GetFirmwareFiles. In GetImagePath each run splits into three entries of five codes
            // spaced three apart, for example 20480, 20483, 20486, 20489 and 20492.
            if (new List<int> { 20480, 20481, 20482, 20483, 20484, 20485, 20486, 20487, 20488, 20489, 20490, 20491, 20492, 20493, 20494,
                20544, 20545, 20546, 20547, 20548, 20549, 20550, 20551, 20552, 20553, 20554, 20555, 20556, 20557, 20558 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsAP3PortDeviceModule(int ModuleCode)
        {
            // GetPUID tests this list before any master list. These five codes therefore get the
            // three-port mapping: port 0 to PU0ID, 1 to PUWZWID, 2 to PU1ID. This holds even
            // though 8231 and 8232 are also in IsPneumaticModule and 8311 is in IsVTOMCBModule.
            if (new List<int> { 8231, 8232, 8311, 12414, 12415 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }
        public static bool IsPneumaticModule(int ModuleCode)
        {
            // Thirty-four codes: twenty-one in the 8203–8354 range, 12352–12359 and 12368–12372.
            // It contains every code of IsVTSACBModule and four of IsMPACBModule's five; 8291 is
            // the one not listed here.
            if (new List<int> { 8203, 8204, 8224, 8225, 8226, 8228, 8229, 8230, 8231, 8232, 8233, 8234, 8235, 8236, 8237, 8238, 8256, 8319, 8352, 8353, 8354,
             12352, 12353, 12354, 12355, 12356, 12357, 12358, 12359, 12368, 12369, 12370, 12371, 12372 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }
        public static bool IsIOLModule(int ModuleCode)
        {
            // Twenty codes in two runs of ten: 8201 with 8205–8213, and 12300–12309.
            // IsIOLAPIModule holds exactly the first run and IsIOLAPAModule the second. For any
            // code, this result therefore equals IsIOLAPIModule(code) || IsIOLAPAModule(code).
            if (new List<int> { 8201, 8205, 8206, 8207, 8208, 8209, 8210, 8211, 8212, 8213, 12300, 12301, 12302, 12303, 12304, 12305, 12306, 12307, 12308, 12309 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }
        
        public static bool IsIOLModule(int ModuleCode, out bool OutputEnable)
        {
            // Cleared first, so OutputEnable is false for every code outside the lists. The out
            // rule of C# is also met on the early false return.
            OutputEnable = false;
            // The same twenty codes as the one-argument overload, built element by element on each
            // call. A code added to one overload has to be added to the other to keep them equal.
            List<int> device_codes = new List<int>();
            device_codes.Add(8201);
            device_codes.Add(8205);
            device_codes.Add(8206);
            device_codes.Add(8207);
            device_codes.Add(8208);
            device_codes.Add(8209);
            device_codes.Add(8210);
            device_codes.Add(8211);
            device_codes.Add(8212);
            device_codes.Add(8213);

            device_codes.Add(12300);
            device_codes.Add(12301);
            device_codes.Add(12302);
            device_codes.Add(12303);
            device_codes.Add(12304);
            device_codes.Add(12305);
            device_codes.Add(12306);
            device_codes.Add(12307);
            device_codes.Add(12308);
            device_codes.Add(12309);

            // Every second code of each run: 8205, 8207, 8209, 8211, 8213 and 12301, 12303, 12305,
            // 12307, 12309. Example: 8205 returns true with OutputEnable true. 8206 and 8201
            // return true with OutputEnable false. 9999 returns false with OutputEnable false.
            List<int> out_activate = new List<int>() { 8205, 8207, 8209, 8211, 8213, 12301, 12303, 12305, 12307, 12309 };

            // out_activate is checked only inside this branch, so OutputEnable can be true only
            // when the method also returns true.
            if (device_codes.FindIndex(c => c == ModuleCode) >= 0)
            {

                if (out_activate.FindIndex(c => c == ModuleCode) >= 0)
                {
                    OutputEnable = true;
                }
                return true;
            }
            return false;
        }

        public static bool IsIOLAPIModule(int ModuleCode)
        {
            // Exactly the first run of IsIOLModule's codes. GetIOLImagePortOffset, GetImagePath,
            // GetFirmwareFile and GetFirmwareFiles each treat these same ten codes as one group
            // with one shared result.
            if (new List<int> { 8201, 8205, 8206, 8207, 8208, 8209, 8210, 8211, 8212, 8213 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsIOLAPAModule(int ModuleCode)
        {
            // Exactly the second run, 12300–12309. It is handled as one group by
            // GetIOLImagePortOffset, GetImagePath and both firmware searches, just like the first
            // run.
            if (new List<int> { 12300, 12301, 12302, 12303, 12304, 12305, 12306, 12307, 12308, 12309 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsVTSACBModule(int ModuleCode)
        {
            // Four consecutive codes, 12352–12355, all accepted by IsCbusGW. In GetFirmwareFile
            // these four each search a pattern ending in -CB. The neighbouring codes 12356–12358
            // search without it and filter -CB paths out.
            if (new List<int> { 12352, 12353, 12354, 12355 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsMPACBModule(int ModuleCode)
        {
            // Five codes: 8291 and 12368–12371, all accepted by IsCbusGW. 12372 is not in this
            // list, although IsPneumaticModule lists it.
            if (new List<int> { 8291, 12368, 12369, 12370, 12371 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsVTOMCBModule(int ModuleCode)
        {
            // A one-element list, so this is equivalent to ModuleCode == 8311. That code is also
            // in IsAP3PortDeviceModule and IsAPEpliModule, so GetPUID handles it in the three-port
            // branch.
            if (new List<int> { 8311 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }
        public static bool IsCbusGW(int ModuleCode)
        {
            // True when any of the three lists contains the code: 8311, 8291, 12352–12355 and
            // 12368–12371, ten codes in all. Short-circuiting does not change the result, because
            // each check is a pure list lookup.
            if (IsVTOMCBModule(ModuleCode) || IsMPACBModule(ModuleCode) || IsVTSACBModule(ModuleCode))
            {
                return true;
            }
            return false;
        }
        public static bool IsVirtualCBusModule(int ModuleCode)
        {
            // Thirty-three codes: 8272–8278, 8285–8290, 8292–8310 and 8312. 8291 and 8311 are not
            // in it, so none of IsCbusGW's codes from those two lists is accepted here. This
            // predicate only tests the code and does not read or set the Virtual property that the
            // numbering methods use.
            if (new List<int> { 8272, 8273, 8274, 8275, 8276, 8277, 8278, 8285, 8286, 8287, 8288, 8289, 8290, 8292, 8293, 8294, 8295, 8296, 8297, 8298, 8299, 8300, 8301, 8302, 8303, 8304, 8305, 8306, 8307, 8308, 8309, 8310, 8312 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsEPModule(int ModuleCode)
        {
            // Eight codes: 8323 from IsAPIMasterModule's run, 12421 from IsAPAMasterModule's list,
            // and 20483–20485 and 20547–20549 from the two CTED runs.
            if (new List<int> { 8323, 12421, 20483, 20484, 20485, 20547, 20548, 20549 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }
        public static bool IsECModule(int ModuleCode)
        {
            // Nine codes: 8324, 8325, 12422, and the first three of each CTED run, 20480–20482 and
            // 20544–20546.
            if (new List<int> { 8324, 8325, 12422, 20480, 20481, 20482, 20544, 20545, 20546 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }
        public static bool IsCCModule(int ModuleCode)
        {
            // Seven codes: 8326 plus 20489–20491 and 20553–20555. The EP, EC and CC lists share no
            // code, so at most one of the three predicates is true for any code.
            if (new List<int> { 8326, 20489, 20490, 20491, 20553, 20554, 20555 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }

        public static bool HasNotUload(int ModuleCode)
        {
            // A plain membership test over twenty-two codes. The list mixes low codes (128–151)
            // with codes from 8198 upward, and it is not sorted. True means the code is listed.
            if (new List<int>() { 8198, 8199, 8200, 8202, 8514, 12288, 12289, 12296, 12297, 12298, 12299, 12310, 16384, 128, 129, 136, 137, 138, 139, 140, 151, 150 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return true;
            }
            return false;
        }
        public static bool HasNotSafety(int ModuleCode)
        {
            // The opposite of the other predicates: the six listed codes return false and every
            // other code, unknown ones included, returns true. Example: 8400 gives false and 8403
            // gives true. GetImagePath's entries for 8400–8402 and 12311–12313 are the six codes
            // this list covers.
            if (new List<int>() { 8400, 8401, 8402, 12311, 12312, 12313 }.FindIndex(c => c == ModuleCode) >= 0)
            {
                return false;
            }
            return true;
        }
        public static List<APModule> GetResetOrderTable(List<APModule> moduleList)
        {
            // Returns the modules sorted by MankaID from highest to lowest, with at most one
            // module moved. It returns null when no non-virtual module has MankaID 0 and when any
            // step in the outer block throws.
            try
            {
                APModule special_module = null;
                // The master is found as the first non-virtual module with MankaID 0. This matches
                // what CalculateMankaIds leaves: the master gets 0 and every non-virtual module it
                // reaches gets 1 or more. On a list that has not been numbered this can select
                // another module or none.
                APModule master = moduleList.Where(e => e.MankaID == 0 && !e.Virtual).FirstOrDefault();
                if (master != null && master.MankaID == 0)
                {
                    // The search starts at the master's IN neighbour. The loop then walks further
                    // along IN links, looking for the first module that has a module on its T
                    // port.
                    special_module = moduleList.Where(e => e.APIndex == master.Neighbors[(int)APPort.IN]).FirstOrDefault();
                    if (special_module != null)
                    {
                        // Each pass either stops at a module whose T neighbour is in the list, or
                        // moves one module further along IN. Example: IN chain M, P, Q where only
                        // Q has a T neighbour: P is checked, then Q is found and kept. If the IN
                        // chain ends first, special_module becomes null and no module is moved.
                        while (true)
                        {
                            try
                            {
                                // A T entry that matches no module's APIndex counts as no T
                                // neighbour, so such a module is passed over.
                                var t_port_module = moduleList.Where(e => e.APIndex == special_module.Neighbors[(int)APPort.T]).FirstOrDefault();
                                if (t_port_module != null)
                                {
                                    break;
                                }
                                special_module = moduleList.Where(e => e.APIndex == special_module.Neighbors[(int)APPort.IN]).FirstOrDefault();
                            }
                            catch
                            {
                                special_module = null;
                                break;
                            }
                            if (special_module == null)
                            {
                                break;
                            }
                        }
                    }
                    // ToList builds a new list; the module objects inside are the caller's.
                    // OrderByDescending is stable, so modules that share a MankaID keep their
                    // input order. Virtual modules numbered from 1 per proxy by CalculateMankaIds
                    // often share values.
                    moduleList = moduleList.OrderByDescending(e => e.MankaID).ToList();
                    if (special_module != null)
                    {
                        // The special module is reinserted just before its OUT neighbour. Example:
                        // sorted S(5), D(4), C(3), B(2), A(1), M(0), with S's OUT neighbour A.
                        // Removing S gives D, C, B, A, M; A is at index 3, and inserting there
                        // gives D, C, B, S, A, M.
                        moduleList.Remove(special_module);
                        // If no module matches the OUT neighbour, IndexOf returns -1 and Insert
                        // throws ArgumentOutOfRangeException. The outer catch turns that into a
                        // null result.
                        int index = moduleList.IndexOf(moduleList.Where(e => e.APIndex == special_module.Neighbors[(int)APPort.OUT]).FirstOrDefault());
                        moduleList.Insert(index, special_module);
                    }
                    return moduleList;
                }
            }
            catch
            {
                // Any failure inside the outer block gives null, the same value as the no-master
                // case, so callers cannot tell the two apart.
                return null;
            }
            // Reached when no master was found, because the sorting branch only runs for a found
            // master.
            return null;
        }

        /// <summary>
        /// Numbers the chain hanging off referenceModule's IN port. Going outward, each module gets
        /// MankaID and PU1ID, and any T-port branch is numbered first through
        /// CalculateOutPortMankaIds. Coming back toward referenceModule, each module gets PU0ID.
        /// Both counters are passed by ref, so numbering continues from, and updates, the caller's
        /// values.
        /// </summary>
        private static void CalculateInPortMankaIds(ref List<APModule> aPModules, APModule referenceModule, ref ushort actual_manka_id, ref ushort actual_pu_id)
        {
            APModule next_module = aPModules.Where(p => p.APIndex == referenceModule.Neighbors[(int)APPort.IN]).FirstOrDefault();
            // last_module ends as the furthest module reached along IN, where the back pass
            // starts.
            APModule last_module = null;
            while (next_module != null)
            {
                last_module = next_module;
                // A module on the T port is numbered before the module that carries it. Its whole
                // OUT branch is numbered by recursion at that point, so the branch's IDs fall
                // between the carrying module's predecessor and the carrying module itself.
                var next_left_module = aPModules.Where(p => p.APIndex == next_module.Neighbors[(int)APPort.T]).FirstOrDefault();
                if (next_left_module != null)
                {
                    if (!next_left_module.Virtual)
                    {
                        // Pre-increment means the first value handed out is one more than the
                        // counter's current value. Example: with actual_manka_id at 3, the module
                        // gets 4 and the counter ends at 4.
                        next_left_module.MankaID = ++actual_manka_id;
                        next_left_module.PU0ID = ++actual_pu_id;
                    }
                    else
                    {
                        // Virtual modules get 0 and use no counter values. CalculateMankaIds gives
                        // them their real MankaID in its final pass.
                        next_left_module.MankaID = 0;
                        next_left_module.PU0ID = 0;
                    }
                    CalculateOutPortMankaIds(ref aPModules, next_left_module, ref actual_manka_id, ref actual_pu_id);
                }

                if (!next_module.Virtual)
                {
                    // On the outward pass the module gets MankaID and PU1ID, the reverse of the
                    // OUT direction where PU0ID comes first. Example with counters at manka 3 and
                    // pu 6, chain R, P, Q along IN with no T ports: P gets MankaID 4 and PU1ID 7,
                    // and Q gets 5 and 8.
                    next_module.MankaID = ++actual_manka_id;
                    next_module.PU1ID = ++actual_pu_id;
                }
                else
                {
                    next_module.MankaID = 0;
                    next_module.PU1ID = 0;
                }
                // Moves one module further from referenceModule; a missing IN neighbour ends the
                // outward pass.
                next_module = aPModules.Where(p => p.APIndex == next_module.Neighbors[(int)APPort.IN]).FirstOrDefault();
            }
            // The back pass follows OUT links from the furthest module toward referenceModule and
            // gives each module PU0ID. Continuing the example, assuming each module's OUT entry
            // points back toward R: Q gets 9 and P gets 10, then R is reached and the pass stops.
            // A missing OUT link also stops it, leaving the remaining modules without a PU0ID from
            // this pass.
            while (last_module != null && last_module != referenceModule)
            {

                if (!last_module.Virtual)
                {
                    last_module.PU0ID = ++actual_pu_id;
                }
                else
                {
                    last_module.PU0ID = 0;
                }
                last_module = aPModules.Where(p => p.APIndex == last_module.Neighbors[(int)APPort.OUT]).FirstOrDefault();
            }
        }

        /// <summary>
        /// Numbers the chain hanging off referenceModule's OUT port and recurses into T-port
        /// branches. Going outward, each module gets MankaID and PU0ID. Walking back along IN
        /// links, each gets PU1ID, and a module with a T neighbour has its branch numbered when the
        /// back walk reaches it. The result is a depth-first walk where PU0ID is given on the way
        /// out and PU1ID on the way back.
        /// </summary>
        private static void CalculateOutPortMankaIds(ref List<APModule> aPModules, APModule referenceModule, ref ushort actual_manka_id, ref ushort actual_pu_id)
        {
            // A null reference does nothing, so callers may pass the result of a lookup that found
            // no module.
            if (referenceModule == null)
            {
                return;
            }
            List<APModule> t_port_modules = new List<APModule>();
            // For a non-master reference, a T neighbour of the reference itself is queued first.
            // Because the queue is reversed below, that branch is handled last. A master's own T
            // port is not queued; CalculateMankaIds numbers it after the OUT and IN chains.
            if (!APHelpers.IsAPMasterModule(referenceModule.ModuleCode))
            {
                if (aPModules.Where(p => p.APIndex == referenceModule.Neighbors[(int)APPort.T]).FirstOrDefault() != null)
                {
                    t_port_modules.Add(referenceModule);
                }
            }

            APModule next_module = aPModules.Where(p => p.APIndex == referenceModule.Neighbors[(int)APPort.OUT]).FirstOrDefault();
            APModule last_module = null;
            // last_pu1_module records the last module given a PU1ID in the T-port step, so the
            // back walks that follow do not number it a second time.
            APModule last_pu1_module = null;
            while (next_module != null)
            {
                last_module = next_module;
                if (!next_module.Virtual)
                {
                    // Example with reference M, chain M, A, B, C along OUT, no T ports and both
                    // counters at 0: A gets MankaID 1 and PU0ID 1, B gets 2 and 2, and C gets 3
                    // and 3.
                    next_module.MankaID = ++actual_manka_id;
                    next_module.PU0ID = ++actual_pu_id;
                }
                else
                {
                    next_module.MankaID = 0;
                    next_module.PU0ID = 0;
                }
                // Modules with a T neighbour are queued in outward order, and the list is reversed
                // in the loop below.
                if ((aPModules.Where(p => p.APIndex == next_module.Neighbors[(int)APPort.T]).FirstOrDefault() != null))
                {
                    t_port_modules.Add(next_module);
                }
                next_module = aPModules.Where(p => p.APIndex == next_module.Neighbors[(int)APPort.OUT]).FirstOrDefault();
            }

            // Reversing handles the furthest T-port module first, so the back walk only ever moves
            // inward. Example: the chain above with X on B's T port and no OUT or T neighbour on
            // X. C gets PU1ID 4; X gets MankaID 4, PU0ID 5 and, in the recursive call, PU1ID 6;
            // then B gets PU1ID 7.
            foreach (var t_port_module in t_port_modules.Reverse<APModule>())
            {
                while (last_module != null && last_module != t_port_module)
                {
                    // The last_pu1_module check skips a module that already got its PU1ID from an
                    // earlier T-port step.
                    if (last_module != last_pu1_module)
                    {
                        last_module.PU1ID = ++actual_pu_id;
                    }
                    // Steps inward along IN until the T-port module is reached or the chain runs
                    // out.
                    last_module = aPModules.Where(p => p.APIndex == last_module.Neighbors[(int)APPort.IN]).FirstOrDefault();
                }
                // The module on the T port is numbered like an outward module. It is then recursed
                // into with the same shared counters, so its whole branch is numbered before the
                // carrying module gets its PU1ID.
                var t_port_module_ref = aPModules.Where(p => p.APIndex == t_port_module.Neighbors[(int)APPort.T]).FirstOrDefault();
                if (t_port_module_ref != null)
                {
                    if (!t_port_module_ref.Virtual)
                    {
                        t_port_module_ref.MankaID = ++actual_manka_id;
                        t_port_module_ref.PU0ID = ++actual_pu_id;
                    }
                    else
                    {
                        t_port_module_ref.MankaID = 0;
                        t_port_module_ref.PU0ID = 0;
                    }
                    CalculateOutPortMankaIds(ref aPModules, t_port_module_ref, ref actual_manka_id, ref actual_pu_id);
                }
                // Once the back walk stands on the T-port module, that module gets its PU1ID right
                // after its branch. A virtual one gets 0 and is not recorded in last_pu1_module.
                if (t_port_module == last_module)
                {
                    if (!last_module.Virtual)
                    {
                        last_module.PU1ID = ++actual_pu_id;
                        last_pu1_module = last_module;
                    }
                    else
                    {
                        last_module.PU1ID = 0;
                    }
                }
            }
            // The last back walk goes from wherever the T-port loop stopped, or from the furthest
            // module when there was none, down to referenceModule. It gives PU1ID to modules still
            // without one. In the example B is skipped as last_pu1_module, A gets PU1ID 8, and M
            // stops the walk.
            while (last_module != null && last_module != referenceModule)
            {
                if (last_pu1_module != last_module)
                {
                    if (!last_module.Virtual)
                    {
                        last_module.PU1ID = ++actual_pu_id;
                    }
                    else
                    {
                        last_module.PU1ID = 0;
                    }
                }
                
                // A missing IN link ends the walk before referenceModule is reached.
                last_module = aPModules.Where(p => p.APIndex == last_module.Neighbors[(int)APPort.IN]).FirstOrDefault();
            }

            // A non-master reference gets its own PU1ID last, unless the T-port loop already gave
            // it one. A master's PU1ID is set by CalculateMankaIds after every chain is numbered.
            if (!APHelpers.IsAPMasterModule(referenceModule.ModuleCode) && last_pu1_module != referenceModule)
            {
                if (!referenceModule.Virtual)
                {
                    referenceModule.PU1ID = ++actual_pu_id;
                }
                else
                {
                    referenceModule.PU1ID = 0;
                }
                
            }
        }

        /// <summary>
        /// Numbers every module reachable from the master and returns a new list of the same module
        /// objects. It returns null with msg set when there is no master or when an exception
        /// occurs. Order: the master's OUT chain, then its IN chain, then the module on its T port
        /// with that module's OUT chain, and last the master's PU1ID.
        /// </summary>
        public static List<APModule> CalculateMankaIds(List<APModule> initialmoduleList, out string msg)
        {
            msg = "";
            // Both counters are ushort and are raised with ++. Unless the project turns on
            // overflow checking, they wrap from 65535 to 0 instead of throwing.
            ushort actual_manka_id = 0;
            ushort actual_pu_id = 0;
            try
            {
                // The new list copies references only. The IDs written below therefore change the
                // module objects the caller passed in; only list membership and order are
                // separate.
                var moduleList = new List<APModule>(initialmoduleList);
                APModule apMaster = null;
                // The first module in list order whose code IsAPMasterModule accepts becomes the
                // master. Any later master-coded module is numbered like an ordinary module if it
                // can be reached.
                foreach (var module in moduleList)
                {
                    if (APHelpers.IsAPMasterModule(module.ModuleCode))
                    {
                        apMaster = module;
                        break;
                    }
                }
                // This case is reported only through msg; the caller gets null.
                if (apMaster == null)
                {
                    msg = "No master module found in setup...";
                    return null;
                }
                // The master's MankaID and PU0ID are fixed at 0. GetResetOrderTable and
                // CreateTargetTopology rely on this to find it among the non-virtual modules.
                apMaster.MankaID = 0;
                apMaster.PU0ID = 0;
                // The order of these calls matters, because the counters carry over from one call
                // to the next. Example with modules A and B on OUT, C on IN, and no T ports: A and
                // B get MankaID 1 and 2 and C gets 3. Swapping the calls would give C 1.
                CalculateOutPortMankaIds(ref moduleList, apMaster, ref actual_manka_id, ref actual_pu_id);
                CalculateInPortMankaIds(ref moduleList, apMaster, ref actual_manka_id, ref actual_pu_id);

                // The module on the master's T port is numbered after both chains. It gets MankaID
                // and PU0ID here, and the recursive helper gives it its PU1ID at the end of its
                // own OUT chain.
                var right_module = moduleList.Where(p => p.APIndex == apMaster.Neighbors[(int)APPort.T]).FirstOrDefault();
                if (right_module != null)
                {
                    if (!right_module.Virtual)
                    {
                        right_module.MankaID = ++actual_manka_id;
                        right_module.PU0ID = ++actual_pu_id;
                    }
                    else
                    {
                        right_module.MankaID = 0;
                        right_module.PU0ID = 0;
                    }
                    CalculateOutPortMankaIds(ref moduleList, right_module, ref actual_manka_id, ref actual_pu_id);
                }
                // The master takes the last PU value, which closes the walk. In the A, B, C
                // example the PU IDs as PU0/PU1 are A 1/4, B 2/3 and C 6/5, and the master's PU1ID
                // is 7.
                apMaster.PU1ID = ++actual_pu_id;
                ushort proxy_address = 0;
                ushort increment = 0;
                // This pass runs over the list in stored order, not topology order. Each virtual
                // module takes the APIndex of the last non-virtual module before it as
                // ProxyKokaAddress, and a MankaID counting from 1 after that module. Example:
                // A(APIndex 5), V1, V2, B(APIndex 9), V3 gives V1 proxy 5/1, V2 proxy 5/2, V3
                // proxy 9/1. A virtual module ahead of every non-virtual one gets proxy 0.
                foreach (var module in moduleList)
                {
                    if (module.Virtual)
                    {
                        module.ProxyKokaAddress = proxy_address;
                        module.MankaID = ++increment;
                    }
                    else
                    {
                        proxy_address = module.APIndex;
                        // A non-virtual module restarts the virtual numbering, so MankaID values
                        // of virtual modules repeat across proxies.
                        increment = 0;
                    }
                }

                return moduleList;
            }
            catch (Exception e)
            {
                // An exception, such as a Neighbors index out of range, gives a null result and
                // its message text. IDs already written to the shared module objects stay as they
                // were at that point.
                msg = "Exception occured: " + e.Message;
                return null;
            }
        }

        /// <summary>
        /// Maps a port number to one of the module's PU identifiers, with the mapping chosen by
        /// module group; -1 marks a port the group does not have. The group tests run in order, so
        /// a three-port code never reaches the master branches.
        /// </summary>
        public static double GetPUID(APModule module, int port)
        {
            double id_value = 0;
            if (APHelpers.IsAP3PortDeviceModule(module.ModuleCode))
            {
                // Three-port modules: port 0 reads PU0ID, port 1 reads PUWZWID and port 2 reads
                // PU1ID. Any other port number falls to default and gives -1.
                switch (port)
                {
                    case 0:
                        id_value = module.PU0ID;
                        break;
                    case 1:
                        id_value = module.PUWZWID;
                        break;
                    case 2:
                        id_value = module.PU1ID;
                        break;
                    default:
                        id_value = -1;
                        break;
                }
            }
            else if (APHelpers.IsAPAMasterModule(module.ModuleCode) || APHelpers.IsCTEDMasterModule(module.ModuleCode))
            {
                // Masters from IsAPAMasterModule and IsCTEDMasterModule read PU0IDReplacement for
                // port 0 instead of PU0ID. CalculateMankaIds sets the master's PU0ID to 0; the
                // replacement value is read from the module and not computed here.
                switch (port)
                {
                    case 0:
                        id_value = module.PU0IDReplacement;
                        break;
                    case 1:
                        id_value = module.PUWZWID;
                        break;
                    case 2:
                        id_value = module.PU1ID;
                        break;
                    default:
                        id_value = -1;
                        break;
                }
            }
            else if (APHelpers.IsAPIMasterModule(module.ModuleCode))
            {
                // Masters from IsAPIMasterModule have no port 0; it falls to default and returns
                // -1, and port 1 reads PU0IDReplacement. Example for 8321: port 0 gives -1, port 1
                // gives PU0IDReplacement, port 2 gives PU1ID.
                switch (port)
                {
                    case 1:
                        id_value = module.PU0IDReplacement;
                        break;
                    case 2:
                        id_value = module.PU1ID;
                        break;
                    default:
                        id_value = -1;
                        break;
                }
            }
            else
            {
                // Every other module has two ports, so port 2 and any other number return -1.
                switch (port)
                {
                    case 0:
                        id_value = module.PU0ID;
                        break;
                    case 1:
                        id_value = module.PU1ID;
                        break;
                    default:
                        id_value = -1;
                        break;
                }
            }
            // The double result holds both the ID values and the -1 marker, so callers test for -1
            // rather than for a separate flag.
            return id_value;
        }

        /// <summary>
        /// Walks OUT links from actualModule to the end of the chain. koka_address ends as the
        /// APIndex of the last module visited, the one whose OUT entry matches no module in the
        /// list. CalculateKokaAddressForTPort uses only this koka_address output.
        /// </summary>
        static bool findKokaForTPortInRack(List<APModule> moduleList, APModule actualModule, APModule refModule, ref ushort koka_address)
        {
            bool module_found = false;
            do
            {
                module_found = false;
                if (actualModule == refModule)
                {
                    module_found = true;
                }
                // Assigned before the move, so when actualModule has no OUT neighbour the result
                // is its own APIndex. actualModule must not be null, because the first pass reads
                // it before any check.
                koka_address = actualModule.APIndex;
                // Each step searches the whole list, so a chain of n modules costs about n times
                // the list length in comparisons.
                actualModule = moduleList.Where(e => e.APIndex == actualModule.Neighbors[(int)APPort.OUT]).FirstOrDefault();
            } while (actualModule != null);
            return module_found;
        }

        /// <summary>
        /// Returns 0 for null inputs and on an exception, setting msg only in the exception case.
        /// Otherwise it walks OUT from refModule until a module with a T neighbour appears, steps
        /// onto that T neighbour, and follows OUT from there to the end. The result is the APIndex
        /// of the last module on that path.
        /// </summary>
        public static ushort CalculateKokaAddressForTPort(List<APModule> moduleList, APModule refModule, out string msg)
        {
            ushort koka_address = 0;
            msg = "";
            if (refModule == null || moduleList == null)
            {
                return 0;
            }
            try
            {
                // Example: refModule R, OUT chain R, A, B, where B's T port holds X and X's OUT
                // chain is X, Y. A has no T neighbour; B has X, so act_module becomes X; the walk
                // from X ends at Y, and Y's APIndex is returned.
                var act_module = refModule;
                var right_module = moduleList.Where(p => p.APIndex == refModule.Neighbors[(int)APPort.OUT]).FirstOrDefault();
                while (right_module != null)
                {
                    var right_up_module = moduleList.Where(p => p.APIndex == right_module.Neighbors[(int)APPort.T]).FirstOrDefault();
                    if (right_up_module != null)
                    {
                        act_module = right_up_module;
                        break;
                    }
                    // With no T neighbour anywhere on the chain, act_module ends as the last
                    // module on R's OUT chain, and the walk from it returns that module's APIndex.
                    // With no OUT neighbour at all, R's own APIndex is returned.
                    act_module = right_module;
                    right_module = moduleList.Where(p => p.APIndex == right_module.Neighbors[(int)APPort.OUT]).FirstOrDefault();
                }
                // The boolean result of the helper is not used; only koka_address matters here.
                findKokaForTPortInRack(moduleList, act_module, refModule, ref koka_address);

            }
            catch (Exception e)
            {
                msg = "Exception occured: " + e.Message;
                return 0;
            }
            return koka_address;
        }

        /// <summary>
        /// Fills type, image and image_port_offsets for a module code and always returns 0. A
        /// version-1 custom entry from viewModel takes precedence. Otherwise the built-in switch
        /// decides, and an unknown code gets the default entry rather than an error.
        /// </summary>
        public static int GetImagePath(int moduleCode, out string type, out string image, out double[,] image_port_offsets)
        {
            // Three rows, one per connector index 0–2, each holding two values. Every row starts
            // at -1, and a case that does not write a row leaves -1 there. All written values lie
            // between 0 and 1. Most cases write rows 0 and 1; row 2 is written only by some, for
            // example 152, 8231, 8321 and 12417.
            image_port_offsets = new double[,] { { -1, -1 }, { -1, -1 }, { -1, -1 } };

            // Custom entries are seen only after viewModel is assigned and only when its
            // configuration reports Version 1; any other version is ignored here.
            if (viewModel != null)
            {
                if (viewModel.AdditionalModuleConfiguration != null)
                {
                    if (viewModel.AdditionalModuleConfiguration.Version == 1)
                    {
                        // FirstOrDefault returns the first custom entry with a matching code, so a
                        // later duplicate entry is never used.
                        var module = viewModel.AdditionalModuleConfiguration.AdditionalModulesV1.FirstOrDefault(e => e.ModuleCode == moduleCode);
                        if (module != null)
                        {
                            image = module.ImagePath;
                            type = module.Type;
                            image = module.ImagePath;
                            // ConnectorOffset must hold at least three entries of at least two
                            // values each. A shorter custom entry makes this indexing throw, and
                            // nothing in this method catches it.
                            image_port_offsets[0, 0] = module.ConnectorOffset[0][0];
                            image_port_offsets[0, 1] = module.ConnectorOffset[0][1];
                            image_port_offsets[1, 0] = module.ConnectorOffset[1][0];
                            image_port_offsets[1, 1] = module.ConnectorOffset[1][1];
                            image_port_offsets[2, 0] = module.ConnectorOffset[2][0];
                            image_port_offsets[2, 1] = module.ConnectorOffset[2][1];
                            // Returning here skips the switch entirely, so a custom entry
                            // overrides a built-in one for the same code.
                            return 0;
                        }
                    }
                }
            }
            // C# requires every out parameter to be set on every path. Each case, default
            // included, therefore assigns both type and image before the method returns.
            switch (moduleCode)
            {
                // 128 and 56 share this entry and write no offsets, so all three rows stay at -1.
                case 128:
                case 56:
                    image = "pack://application:,,,/Images/Adapter.png";
                    type = "CPX-AP-I-Generic-Master-1-Port";
                    break;
                // No offsets are written for 129 either, so every row stays -1.
                case 129:
                    image = "pack://application:,,,/Images/Adapter.png";
                    type = "CPX-AP-USB-Dongle";
                    break;
                // 20123 and 130 share one entry. 130 through 135 all write the same two rows,
                // about 0.2667 and 0.7167 in the first value at 0.7392 in the second, and this
                // pair recurs in many later entries.
                case 20123:
                case 130:
                    image = "pack://application:,,,/Images/AP_I_EP.png";
                    type = "CPX-AP-I-GoldenDevice";
                    image_port_offsets[0, 0] = 0.266666666666667;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.716666666666667;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                case 131:
                    image = "pack://application:,,,/Images/AP_I_PB.png";
                    type = "CPX-AP-I-Generic-Master-2-Port";
                    image_port_offsets[0, 0] = 0.266666666666667;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.716666666666667;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                case 132:
                    image = "pack://application:,,,/Images/IIOLM12.png";
                    type = "CPX-AP-I-PT-8-BYTES";
                    image_port_offsets[0, 0] = 0.266666666666667;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.716666666666667;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                case 133:
                    image = "pack://application:,,,/Images/IIOLM12.png";
                    type = "CPX-AP-I-PT-16-BYTES";
                    image_port_offsets[0, 0] = 0.266666666666667;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.716666666666667;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                case 134:
                    image = "pack://application:,,,/Images/IIOLM12.png";
                    type = "CPX-AP-I-PT-32-BYTES";
                    image_port_offsets[0, 0] = 0.266666666666667;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.716666666666667;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                case 135:
                    image = "pack://application:,,,/Images/IIOLM12.png";
                    type = "CPX-AP-I-PT-64-BYTES";
                    image_port_offsets[0, 0] = 0.266666666666667;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.716666666666667;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                // Most entries that use this image write the short values 0.265 and 0.74, for
                // example 8196, 8199, 8505 and 8514–8516. 139 uses the same image with the longer
                // pair instead.
                case 136:
                    image = "pack://application:,,,/Images/AP_I_8M8.png";
                    type = "CPX-AP-I-8DICC-M8-3P";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.74;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.74;
                    break;
                case 137:
                    image = "pack://application:,,,/Images/AP_I_8M12.png";
                    type = "CPX-AP-I-8DICC-M12-5P";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.745;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.745;
                    break;
                // 138 repeats 137's image and offsets exactly; only type differs.
                case 138:
                    image = "pack://application:,,,/Images/AP_I_8M12.png";
                    type = "CPX-AP-I-SPT";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.745;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.745;
                    break;
                case 139:
                    image = "pack://application:,,,/Images/AP_I_8M8.png";
                    type = "CPX-AP-I-8DITS-M8-3P";
                    image_port_offsets[0, 0] = 0.266666666666667;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.716666666666667;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                case 140:
                    image = "pack://application:,,,/Images/AP_I_8M12.png";
                    type = "CPX-AP-I-8DITS-M12-5P";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.745;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.745;
                    break;
                case 141:
                    image = "pack://application:,,,/Images/A_Starter_Board.png";
                    type = "CPX-AP-I-Generic-Master-3-Port";
                    image_port_offsets[0, 0] = 0.266666666666667;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.716666666666667;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                // 142 and 143 share one entry. Unlike most entries, its two rows differ in both
                // values, 0.8267 and 0.395 in the second.
                case 142:
                case 143:
                    image = "pack://application:,,,/Images/Laser.png";
                    type = "CPX-AP-I-LED";
                    image_port_offsets[0, 0] = 0.723214285714286;
                    image_port_offsets[0, 1] = 0.826666666666667;
                    image_port_offsets[1, 0] = 0.839285714285714;
                    image_port_offsets[1, 1] = 0.395;
                    break;
                case 146:
                    image = "pack://application:,,,/Images/IIOLM12.png";
                    type = "CPX-AP-I-HYBRID-DEMO";
                    image_port_offsets[0, 0] = 0.266666666666667;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.716666666666667;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                case 147:
                    image = "pack://application:,,,/Images/IIOLW.png";
                    type = "CPX-AP-I-IOLW";
                    image_port_offsets[0, 0] = 0.272222222222222;
                    image_port_offsets[0, 1] = 0.738121546961326;
                    image_port_offsets[1, 0] = 0.722222222222222;
                    image_port_offsets[1, 1] = 0.738121546961326;
                    break;
                case 149:
                    image = "pack://application:,,,/Images/A_Starter_Board.png";
                    type = "CPX-AP-I-HYBRID-DEMO";
                    image_port_offsets[0, 0] = 0.266666666666667;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.716666666666667;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                // From here on many entries use row 0 at (0, 0.5) and row 1 at (1, 0.5), the two
                // ends of the first value's range at the midpoint of the second.
                case 150:
                    image = "pack://application:,,,/Images/A_IOL_M12.png";
                    type = "CPX-AP-A-IOL-MTU";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 151:
                    image = "pack://application:,,,/Images/IIOLM12.png";
                    type = "CPX-AP-I-IOL-MTU";
                    image_port_offsets[0, 0] = 0.266666666666667;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.716666666666667;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                // 152–154 also fill row 2 with identical values. GetFirmwareFile and
                // GetFirmwareFiles search nothing for these three codes, so they get no firmware
                // file.
                case 152:
                    image = "pack://application:,,,/Images/A_FIDO_M12.png";
                    type = "CPX-AP-A-PN-M12-FIDO";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    image_port_offsets[2, 0] = 0.253164556962025;
                    image_port_offsets[2, 1] = 0.265232974910394;
                    break;
                case 153:
                    image = "pack://application:,,,/Images/A_FIDO_M12.png";
                    type = "CPX-AP-A-EP-M12-FIDO";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    image_port_offsets[2, 0] = 0.253164556962025;
                    image_port_offsets[2, 1] = 0.265232974910394;
                    break;
                case 154:
                    image = "pack://application:,,,/Images/A_FIDO_M12.png";
                    type = "CPX-AP-A-EC-M12-FIDO";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    image_port_offsets[2, 0] = 0.253164556962025;
                    image_port_offsets[2, 1] = 0.265232974910394;
                    break;
                case 155:
                    image = "pack://application:,,,/Images/A_StarterBoard.png";
                    type = "CPX-AP-A-STARTERBOARD";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                // 157 and default both use the dummy image with rows (0, 0.5) and (1, 0.5). Only
                // type tells them apart.
                case 157:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "CPX-AP-UNKNOWN-DEVICE";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 163:
                    image = "pack://application:,,,/Images/163_MS4_LFR.png";
                    type = "MS4-LFR-XX-AP";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 164:
                    image = "pack://application:,,,/Images/164_MS4-EM1.png";
                    type = "MS4-EM-XX-AP";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 165:
                    image = "pack://application:,,,/Images/165_MS4-EE.png";
                    type = "MS4-EE-XX-AP";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 166:
                    image = "pack://application:,,,/Images/166_MS4-FRM.png";
                    type = "MS4-FRM-XX-AP";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 167:
                    image = "pack://application:,,,/Images/167_MS4-DL.png";
                    type = "MS4-DL-XX-AP";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 1234:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "CPX-AP-I-CMAX-M12";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8196:
                    image = "pack://application:,,,/Images/AP_I_8M8.png";
                    type = "CPX-AP-I-4DI4DO-M8-3P";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.74;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.74;
                    break;
                case 8197:
                    image = "pack://application:,,,/Images/AP_I_8M12.png";
                    type = "CPX-AP-I-4DI4DO-M12-5P";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.745;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.745;
                    break;
                // Row 1 is written back to -1, leaving this code with one usable row. 8519 does
                // the same with identical values.
                case 8198:
                    image = "pack://application:,,,/Images/I_4DIM8.png";
                    type = "CPX-AP-I-4DI-M8-3P";
                    image_port_offsets[0, 0] = 0.715083798882682;
                    image_port_offsets[0, 1] = 0.647513812154696;
                    image_port_offsets[1, 0] = -1;
                    image_port_offsets[1, 1] = -1;
                    break;
                case 8199:
                    image = "pack://application:,,,/Images/AP_I_8M8.png";
                    type = "CPX-AP-I-8DI-M8-3P";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.74;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.74;
                    break;
                case 8200:
                    image = "pack://application:,,,/Images/AP_I_8M12.png";
                    type = "CPX-AP-I-8DI-M12-5P";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.745;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.745;
                    break;
                // Ten codes share one entry: the same ten as IsIOLAPIModule and the first group in
                // GetIOLImagePortOffset, which supplies the per-port positions for them.
                case 8201:
                case 8205:
                case 8206:
                case 8207:
                case 8208:
                case 8209:
                case 8210:
                case 8211:
                case 8212:
                case 8213:
                    image = "pack://application:,,,/Images/IIOLM12.png";
                    type = "CPX-AP-I-4IOL-M12";
                    image_port_offsets[0, 0] = 0.283333333333333;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.733333333333334;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                case 8202:
                    image = "pack://application:,,,/Images/I4AEM12.png";
                    type = "CPX-AP-I-4AI-U-I-RTD-M12";
                    image_port_offsets[0, 0] = 0.283333333333333;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.733333333333334;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                // 8203 and 8204 use the same first value in both rows and differ only in the
                // second. 8355 repeats 8204's values with another image type.
                case 8203:
                    image = "pack://application:,,,/Images/IVTUG12.png";
                    type = "VAEM-L1-S-12-AP";
                    image_port_offsets[0, 0] = 0.34026927784578;
                    image_port_offsets[0, 1] = 0.301657458563536;
                    image_port_offsets[1, 0] = 0.34026927784578;
                    image_port_offsets[1, 1] = 0.397790055248619;
                    break;
                case 8204:
                    image = "pack://application:,,,/Images/IVTUG24.png";
                    type = "VAEM-L1-S-24-AP";
                    image_port_offsets[0, 0] = 0.34026927784578;
                    image_port_offsets[0, 1] = 0.33149171270718;
                    image_port_offsets[1, 0] = 0.34026927784578;
                    image_port_offsets[1, 1] = 0.433149171270718;
                    break;
                // 8224 also keeps one first value for both rows, with a different second value per
                // row.
                case 8224:
                    image = "pack://application:,,,/Images/IMPAL--.png";
                    type = "VMPAL-EPL-AP";
                    image_port_offsets[0, 0] = 0.118663594470046;
                    image_port_offsets[0, 1] = 0.306077348066298;
                    image_port_offsets[1, 0] = 0.118663594470046;
                    image_port_offsets[1, 1] = 0.406629834254144;
                    break;
                case 8225:
                    image = "pack://application:,,,/Images/VTUX-Valve-AP.jpg";
                    type = "VABX-A-S-BV-V4A";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8226:
                    image = "pack://application:,,,/Images/A_VTSA12.png";
                    type = "VABA-S6-1-AP";
                    image_port_offsets[0, 0] = 0.266666666666667;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.716666666666667;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                case 8228:
                    image = "pack://application:,,,/Images/VTUX_VBH_VBL.jpg";
                    type = "VABX-A-S-VE-VBH";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8229:
                    image = "pack://application:,,,/Images/VTUX_VBH_VBL.jpg";
                    type = "VABX-A-S-VE-VBL";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8230:
                    image = "pack://application:,,,/Images/VTUX_VBH_VBL.jpg";
                    type = "VABX-A-S-VE-RZVFH";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                // Three rows filled: rows 0 and 2 share the first value and differ only in the
                // second, and row 1 is (1, 0.5). 8354 writes the same three rows under another
                // type.
                case 8231:
                    image = "pack://application:,,,/Images/VTUX-EPLI-AP.jpg";
                    type = "VABX-A-S-EL-E12-API";
                    image_port_offsets[0, 0] = 0.24898785425101214;
                    image_port_offsets[0, 1] = 0.29901960784313725;
                    image_port_offsets[1, 0] = 1.0;
                    image_port_offsets[1, 1] = 0.5;
                    image_port_offsets[2, 0] = 0.24898785425101214;
                    image_port_offsets[2, 1] = 0.42892156862745096;
                    break;
                // 8232 writes only rows 0 and 1, even though it is a three-port code in GetPUID,
                // so row 2 stays -1. 8353 writes the same two rows.
                case 8232:
                    image = "pack://application:,,,/Images/VABX-A-EL-API-P.png";
                    type = "VABX-A-P-EL-E12-API";
                    image_port_offsets[0, 0] = 0.12;
                    image_port_offsets[0, 1] = 0.299019607843137;
                    image_port_offsets[1, 0] = 0.12;
                    image_port_offsets[1, 1] = 0.427696078431373;
                    break;
                case 8233:
                    image = "pack://application:,,,/Images/VABX-A-EL-APA-P.png";
                    type = "VABX-A-P-EL-E12-APA";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8234:
                    image = "pack://application:,,,/Images/VTUX-Valve-AP.jpg";
                    type = "VABX-A-S-BV-V4B";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8235:
                    image = "pack://application:,,,/Images/VTUX_VBH_VBL.jpg";
                    type = "VABX-A-S-VE-RZVFL";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8236:
                    image = "pack://application:,,,/Images/VTUX_VP.jpg";
                    type = "VABX-A-S-VP-VH";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8237:
                    image = "pack://application:,,,/Images/VTUX_VBH_VBL.jpg";
                    type = "VABX-A-S-VE-VCH";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8238:
                    image = "pack://application:,,,/Images/VTUX_VBH_VBL.jpg";
                    type = "VABX-A-S-VE-VCL";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8240:
                    image = "pack://application:,,,/Images/VESC-CS.jpg";
                    type = "VESC-CS";
                    image_port_offsets[0, 0] = 0.272;
                    image_port_offsets[0, 1] = 0.512269938650307;
                    image_port_offsets[1, 0] = 0.724;
                    image_port_offsets[1, 1] = 0.512269938650307;
                    break;
                case 8244:
                    image = "pack://application:,,,/Images/SmartEPD_ASIC.png";
                    type = "VABX-A-S-BV-V01S4B";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8355:
                    image = "pack://application:,,,/Images/IVTUG24.png";
                    type = "VAEM-L1-S-24-AP-EX2";
                    image_port_offsets[0, 0] = 0.34026927784578;
                    image_port_offsets[0, 1] = 0.33149171270718;
                    image_port_offsets[1, 0] = 0.34026927784578;
                    image_port_offsets[1, 1] = 0.433149171270718;
                    break;
                // Each CTED entry groups five codes spaced three apart. Row 0 is written as -1, so
                // only row 1 at (1, 0.5) is usable for these codes.
                case 20480:
                case 20483:
                case 20486:
                case 20489:
                case 20492:
                    image = "pack://application:,,,/Images/CTED.png";
                    type = "VABX-A-P-EL-E12-CTED-MPM12";
                    image_port_offsets[0, 0] = -1;
                    image_port_offsets[0, 1] = -1;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 20481:
                case 20484:
                case 20487:
                case 20490:
                case 20493:
                    image = "pack://application:,,,/Images/CTED.png";
                    type = "VABX-A-P-EL-E12-CTED-MPRJ45";
                    image_port_offsets[0, 0] = -1;
                    image_port_offsets[0, 1] = -1;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 20482:
                case 20485:
                case 20488:
                case 20491:
                case 20494:
                    image = "pack://application:,,,/Images/CTED.png";
                    type = "VABX-A-P-EL-E12-CTED-MPM8";
                    image_port_offsets[0, 0] = -1;
                    image_port_offsets[0, 1] = -1;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 20544:
                case 20547:
                case 20550:
                case 20553:
                case 20556:
                    image = "pack://application:,,,/Images/CTED.png";
                    type = "VABX-A-S-EL-E12-CTED-MPM12";
                    image_port_offsets[0, 0] = -1;
                    image_port_offsets[0, 1] = -1;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 20545:
                case 20548:
                case 20551:
                case 20554:
                case 20557:
                    image = "pack://application:,,,/Images/CTED.png";
                    type = "VABX-A-S-EL-E12-CTED-MPRJ45";
                    image_port_offsets[0, 0] = -1;
                    image_port_offsets[0, 1] = -1;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 20546:
                case 20549:
                case 20552:
                case 20555:
                case 20558:
                    image = "pack://application:,,,/Images/CTED.png";
                    type = "VABX-A-S-EL-E12-CTED-MPM8";
                    image_port_offsets[0, 0] = -1;
                    image_port_offsets[0, 1] = -1;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                // 8243 is the reverse of the CTED entries: row 0 is (1, 0.5) and row 1 is -1.
                case 8243:
                    image = "pack://application:,,,/Images/VABX-P-CTED.png";
                    type = "VABX-A-P-E12-CTED";
                    image_port_offsets[0, 0] = 1;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = -1;
                    image_port_offsets[1, 1] = -1;
                    break;
                case 8257:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "VPPM-6L-L-1-G18-0L6H-AP-S1";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8258:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "VPPM-6L-L-1-G18-0L2H-AP-S1";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8259:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "VPPM-6L-L-1-G14-010H-AP-S1";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8260:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "VPPM-6L-L-1-G14-0L6H-AP-S1";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8272:
                    image = "pack://application:,,,/Images/CPX/vabf-cb-no-valves.png";
                    type = "VABF-S6-1-__-G12-CB";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8273:
                    image = "pack://application:,,,/Images/CPX/vabf-cb1-no-valves.png";
                    type = "VABF-S6-1-__-G12-CB1";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8274:
                    image = "pack://application:,,,/Images/CPX/VABV-1Q-CB.png";
                    type = "VABV-S6-1Q-G38-CB-T5";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8275:
                    image = "pack://application:,,,/Images/CPX/VABV-1Q-CB1.png";
                    type = "VABV-S6-1Q-G38-CB1-T5";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8276:
                    image = "pack://application:,,,/Images/CPX/VABV-12HS-T5.png";
                    type = "VABV-S4-12HS-G-CB-2T5";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8277:
                    image = "pack://application:,,,/Images/CPX/VABV-2HS-T5.png";
                    type = "VABV-S4-2HS-G18-CB-2T5";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8278:
                    image = "pack://application:,,,/Images/CPX/VABF-V2B1.png";
                    type = "VABF-S4-2-V2B1-G38-CB-__";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8279:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "VTSA-P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8282:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "VTSA-CB-IS";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8283:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "VTSA-CB-IS-O";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8284:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "FVDO-P2";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8285:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-1.png";
                    type = "VMPA1-FB-EMS-8";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8286:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-1G.png";
                    type = "VMPA1-FB-EMG-8";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8287:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-2D.png";
                    type = "VMPA2-FB-EMS-D2-4";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8288:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-2GD.png";
                    type = "VMPA2-FB-EMG-D2-4";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8289:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-1D.png";
                    type = "VMPA1-FB-EMS-D2-8";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8290:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-1GD.png";
                    type = "VMPA1-FB-EMG-D2-8";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8291:
                    image = "pack://application:,,,/Images/MPA_GW.png";
                    type = "VMPA-AP-EPL-EU-PS-1";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8292:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-2G.png";
                    type = "VMPA2-FB-EMG-4";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8293:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-2.png";
                    type = "VMPA2-FB-EMS-4";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8294:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-14GD.png";
                    type = "VMPA14-FB-EMG-D2-8";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8295:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-14SD.png";
                    type = "VMPA14-FB-EMS-D2-8";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8296:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-14G.png";
                    type = "VMPA14-FB-EMG-8";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8297:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-14S.png";
                    type = "VMPA14-FB-EMS-8";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8298:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-P1S.png";
                    type = "VMPA-FB-EMG-P5";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8299:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-1GS.png";
                    type = "VMPA1-FB-EMG-8-S";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8300:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-1GDS.png";
                    type = "VMPA1-FB-EMG-D2-8-S";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8301:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-14GS.png";
                    type = "VMPA14-FB-EMG-8-S";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8302:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-14GDS.png";
                    type = "VMPA14-FB-EMG-D2-8-S";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8303:
                    image = "pack://application:,,,/Images/CPX/Ventil-mpa-p.png";
                    type = "VMPA-FB-PS-__";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8304:
                    image = "pack://application:,,,/Images/CPX/Ventil-vppm_1.png";
                    type = "VPPM-6TA-L-1-F-0L10H__";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8305:
                    image = "pack://application:,,,/Images/CPX/Ventil-vppm_2.png";
                    type = "VPPM-8TA-L-1-F-0L10H__C1";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8306:
                    image = "pack://application:,,,/Images/CPX/Ventil-vppm_3.png";
                    type = "VPPM-6TA-L-1-F-0L6H__";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8307:
                    image = "pack://application:,,,/Images/CPX/Ventil-vppm_4.png";
                    type = "VPPM-8TA-L-1-F-0L6H__C1";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8308:
                    image = "pack://application:,,,/Images/CPX/Ventil-vppm_5.png";
                    type = "VPPM-6TA-L-1-F-0L2H__";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8309:
                    image = "pack://application:,,,/Images/CPX/Ventil-vppm_6.png";
                    type = "VPPM-8TA-L-1-F-0L2H__C1";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8310:
                    image = "pack://application:,,,/Images/CPX/Ventil-vppm_8.png";
                    type = "VMPA-P-RP";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                // Rows 0 and 2 get identical values here, and row 1 has its own position.
                case 8311:
                    image = "pack://application:,,,/Images/VTOM_D_E4_P_L_L.png";
                    type = "VTOM-D-E4-P-L-L-CS";
                    image_port_offsets[0, 0] = 1;
                    image_port_offsets[0, 1] = 0.185664939550950;
                    image_port_offsets[1, 0] = 0.7063492063492064;
                    image_port_offsets[1, 1] = 0.546632124352332;
                    image_port_offsets[2, 0] = 1;
                    image_port_offsets[2, 1] = 0.185664939550950;
                    break;
                // Both rows share the second value 0.5466, which 8311's row 1 also uses.
                case 8312:
                    image = "pack://application:,,,/Images/VABV-D-C10-Q18-8-DV.png";
                    type = "VABV-D-C10-Q10-8-DV";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.546632124352332;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.546632124352332;
                    break;
                case 8315:
                    image = "pack://application:,,,/Images/SmartEPD_ASIC.png";
                    type = "SmartEPD_ASIC";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8319:
                    image = "pack://application:,,,/Images/VTUX-Valve-AP.jpg";
                    type = "VABX-A-S-BV-V4C";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                // 8321–8327 leave row 0 at -1 and fill rows 1 and 2. GetPUID gives
                // IsAPIMasterModule codes no port 0, and GetCableLength moves these codes'
                // connector data into slots 1 and 2, so all three agree. 8328 and 8329 have no
                // case here and get the default.
                case 8321:
                    image = "pack://application:,,,/Images/AP_I_PN.png";
                    type = "CPX-AP-I-PN-M12";
                    image_port_offsets[0, 0] = -1;
                    image_port_offsets[0, 1] = -1;
                    image_port_offsets[1, 0] = 0.283333333333333;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    image_port_offsets[2, 0] = 0.733333333333334;
                    image_port_offsets[2, 1] = 0.739226519337017;
                    break;
                case 8322:
                    image = "pack://application:,,,/Images/AP_I_PB.png";
                    type = "CPX-AP-I-PB-M12";
                    image_port_offsets[0, 0] = -1;
                    image_port_offsets[0, 1] = -1;
                    image_port_offsets[1, 0] = 0.283333333333333;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    image_port_offsets[2, 0] = 0.733333333333334;
                    image_port_offsets[2, 1] = 0.739226519337017;
                    break;
                case 8323:
                    image = "pack://application:,,,/Images/AP_I_EP.png";
                    type = "CPX-AP-I-EP-M12";
                    image_port_offsets[0, 0] = -1;
                    image_port_offsets[0, 1] = -1;
                    image_port_offsets[1, 0] = 0.283333333333333;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    image_port_offsets[2, 0] = 0.733333333333334;
                    image_port_offsets[2, 1] = 0.739226519337017;
                    break;
                case 8324:
                    image = "pack://application:,,,/Images/AP_I_EC.png";
                    type = "CPX-AP-I-EC-M12";
                    image_port_offsets[0, 0] = -1;
                    image_port_offsets[0, 1] = -1;
                    image_port_offsets[1, 0] = 0.283333333333333;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    image_port_offsets[2, 0] = 0.733333333333334;
                    image_port_offsets[2, 1] = 0.739226519337017;
                    break;
                case 8325:
                    image = "pack://application:,,,/Images/AP_I_EC.png";
                    type = "CPX-AP-I-EC-M12-EX2-CS";
                    image_port_offsets[0, 0] = -1;
                    image_port_offsets[0, 1] = -1;
                    image_port_offsets[1, 0] = 0.283333333333333;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    image_port_offsets[2, 0] = 0.733333333333334;
                    image_port_offsets[2, 1] = 0.739226519337017;
                    break;
                case 8326:
                    image = "pack://application:,,,/Images/AP_I_CC.png";
                    type = "CPX-AP-I-CCB-M12";
                    image_port_offsets[0, 0] = -1;
                    image_port_offsets[0, 1] = -1;
                    image_port_offsets[1, 0] = 0.283333333333333;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    image_port_offsets[2, 0] = 0.733333333333334;
                    image_port_offsets[2, 1] = 0.739226519337017;
                    break;
                case 8327:
                    image = "pack://application:,,,/Images/AP_I_EP.png";
                    type = "CPX-AP-I-MP-PN-M12";
                    image_port_offsets[0, 0] = -1;
                    image_port_offsets[0, 1] = -1;
                    image_port_offsets[1, 0] = 0.283333333333333;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    image_port_offsets[2, 0] = 0.733333333333334;
                    image_port_offsets[2, 1] = 0.739226519337017;
                    break;
                case 8352:
                    image = "pack://application:,,,/Images/VABX-A-EL-APA-P.png";
                    type = "VABX-A-P-EL-E34-APA";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8353:
                    image = "pack://application:,,,/Images/VABX-A-EL-API-P.png";
                    type = "VABX-A-P-EL-E34-API";
                    image_port_offsets[0, 0] = 0.12;
                    image_port_offsets[0, 1] = 0.299019607843137;
                    image_port_offsets[1, 0] = 0.12;
                    image_port_offsets[1, 1] = 0.427696078431373;
                    break;
                case 8354:
                    image = "pack://application:,,,/Images/VTUX-EPLI-AP.jpg";
                    type = "VABX-A-S-EL-E34-API";
                    image_port_offsets[0, 0] = 0.24898785425101214;
                    image_port_offsets[0, 1] = 0.29901960784313725;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    image_port_offsets[2, 0] = 0.24898785425101214;
                    image_port_offsets[2, 1] = 0.42892156862745096;
                    break;
                // 8400–8402 and 12311–12313 are the six codes for which HasNotSafety returns
                // false. All six use rows (0, 0.5) and (1, 0.5).
                case 8400:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "CPX-AP-I-F6DI3DO-M12-FSoE";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8401:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "CPX-AP-I-F6DI3DO-M12-PROFIsafe";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8402:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "CPX-AP-I-F6DI3DO-M12-CIP-Safety";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8500:
                    image = "pack://application:,,,/Images/I4AEM12.png";
                    type = "CPX-AP-I-4AI4AO-U-I-M12";
                    image_port_offsets[0, 0] = 0.283333333333333;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.733333333333334;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                // 8501, 8502, 8504, 8507, 8508 and 8510 share one pair of rows; only image and
                // type vary between them.
                case 8501:
                    image = "pack://application:,,,/Images/I_16DIO_M8.png";
                    type = "CPX-AP-I-16DI-M8-3P";
                    image_port_offsets[0, 0] = 0.31962025316455694;
                    image_port_offsets[0, 1] = 0.74033149171270718;
                    image_port_offsets[1, 0] = 0.6867088607594937;
                    image_port_offsets[1, 1] = 0.74033149171270718;
                    break;
                case 8502:
                    image = "pack://application:,,,/Images/I_16DIO_M12.png";
                    type = "CPX-AP-I-16DI-M12-5P";
                    image_port_offsets[0, 0] = 0.31962025316455694;
                    image_port_offsets[0, 1] = 0.74033149171270718;
                    image_port_offsets[1, 0] = 0.6867088607594937;
                    image_port_offsets[1, 1] = 0.74033149171270718;
                    break;
                case 8503:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "CPX-AP-I-8NDI-M8-3P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8504:
                    image = "pack://application:,,,/Images/I_16DIO_M8.png";
                    type = "CPX-AP-I-16NDI-M8-3P";
                    image_port_offsets[0, 0] = 0.31962025316455694;
                    image_port_offsets[0, 1] = 0.74033149171270718;
                    image_port_offsets[1, 0] = 0.6867088607594937;
                    image_port_offsets[1, 1] = 0.74033149171270718;
                    break;
                case 8505:
                    image = "pack://application:,,,/Images/AP_I_8M8.png";
                    type = "CPX-AP-I-8DO-M8-3P";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.74;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.74;
                    break;
                case 8506:
                    image = "pack://application:,,,/Images/AP_I_8M12.png";
                    type = "CPX-AP-I-8DO-M12-5P";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.745;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.745;
                    break;
                case 8507:
                    image = "pack://application:,,,/Images/I_16DIO_M8.png";
                    type = "CPX-AP-I-16DIO-M8-3P";
                    image_port_offsets[0, 0] = 0.31962025316455694;
                    image_port_offsets[0, 1] = 0.74033149171270718;
                    image_port_offsets[1, 0] = 0.6867088607594937;
                    image_port_offsets[1, 1] = 0.74033149171270718;
                    break;
                case 8508:
                    image = "pack://application:,,,/Images/I_16DIO_M12.png";
                    type = "CPX-AP-I-16DIO-M12-5P";
                    image_port_offsets[0, 0] = 0.31962025316455694;
                    image_port_offsets[0, 1] = 0.74033149171270718;
                    image_port_offsets[1, 0] = 0.6867088607594937;
                    image_port_offsets[1, 1] = 0.74033149171270718;
                    break;
                case 8509:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "CPX-AP-I-8IOL-M12";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 8510:
                    image = "pack://application:,,,/Images/I_16DIO_M12.png";
                    type = "CPX-AP-I-16NDIO-M12-5P";
                    image_port_offsets[0, 0] = 0.31962025316455694;
                    image_port_offsets[0, 1] = 0.74033149171270718;
                    image_port_offsets[1, 0] = 0.6867088607594937;
                    image_port_offsets[1, 1] = 0.74033149171270718;
                    break;
                case 8511:
                    image = "pack://application:,,,/Images/AP_I_8M12.png";
                    type = "CPX-AP-I-8DI-M12-5P-EX2-CS";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.745;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.745;
                    break;
                // 8512 uses the same image as 8511 but the longer 0.2833/0.7333 values that 8202
                // uses.
                case 8512:
                    image = "pack://application:,,,/Images/AP_I_8M12.png";
                    type = "CPX-AP-I-4DI4DO-M12-5P-EX2-CS";
                    image_port_offsets[0, 0] = 0.283333333333333;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.733333333333334;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                case 8513:
                    image = "pack://application:,,,/Images/I4AEM12.png";
                    type = "CPX-AP-I-4AI-U-I-RTD-M12-EX2-CS";
                    image_port_offsets[0, 0] = 0.283333333333333;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.733333333333334;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                case 8514:
                    image = "pack://application:,,,/Images/AP_I_8M8.png";
                    type = "CPX-AP-I-8DI-M8-3P-A";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.74;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.74;
                    break;
                case 8515:
                    image = "pack://application:,,,/Images/AP_I_8M8.png";
                    type = "CPX-AP-I-8DI-M8-3P-EX2";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.74;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.74;
                    break;
                case 8516:
                    image = "pack://application:,,,/Images/AP_I_8M8.png";
                    type = "CPX-AP-I-4DI4DO-M8-3P-EX2";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.74;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.74;
                    break;
                case 8517:
                    image = "pack://application:,,,/Images/AP_I_8M12.png";
                    type = "CPX-AP-I-8DI-M12-5P-EX2";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.745;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.745;
                    break;
                case 8518:
                    image = "pack://application:,,,/Images/AP_I_8M12.png";
                    type = "CPX-AP-I-4DI4DO-M12-5P-EX2";
                    image_port_offsets[0, 0] = 0.265;
                    image_port_offsets[0, 1] = 0.745;
                    image_port_offsets[1, 0] = 0.74;
                    image_port_offsets[1, 1] = 0.745;
                    break;
                case 8519:
                    image = "pack://application:,,,/Images/I_4DIM8.png";
                    type = "CPX-AP-I-4DI-M8-3P-EX2";
                    image_port_offsets[0, 0] = 0.715083798882682;
                    image_port_offsets[0, 1] = 0.647513812154696;
                    image_port_offsets[1, 0] = -1;
                    image_port_offsets[1, 1] = -1;
                    break;
                case 8520:
                    image = "pack://application:,,,/Images/I4AEM12.png";
                    type = "CPX-AP-I-4AI-U-I-RTD-M12-EX2";
                    image_port_offsets[0, 0] = 0.283333333333333;
                    image_port_offsets[0, 1] = 0.739226519337017;
                    image_port_offsets[1, 0] = 0.733333333333334;
                    image_port_offsets[1, 1] = 0.739226519337017;
                    break;
                // Every entry from 12288 to 12319 uses rows (0, 0.5) and (1, 0.5) and differs only
                // in image and type.
                case 12288:
                    image = "pack://application:,,,/Images/A_32DID_M12.png";
                    type = "CPX-AP-A-32DI-D-M12-5P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12289:
                    image = "pack://application:,,,/Images/A_16DID_M12.png";
                    type = "CPX-AP-A-16DI-D-M12-5P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12290:
                    image = "pack://application:,,,/Images/A_12DI4DO_M12.png";
                    type = "CPX-AP-A-12DI4DO-M12-5P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12291:
                    image = "pack://application:,,,/Images/A_12DI4DO_M8.png";
                    type = "CPX-AP-A-12DI4DO-M8-4P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12292:
                    image = "pack://application:,,,/Images/A_12DI4DO_PI.png";
                    type = "CPX-AP-A-12DI4DO-PI";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12293:
                    image = "pack://application:,,,/Images/A_8DO_M12.png";
                    type = "CPX-AP-A-8DO-M12-5P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12294:
                    image = "pack://application:,,,/Images/A_8DO_M8.png";
                    type = "CPX-AP-A-8DO-M8-3P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12295:
                    image = "pack://application:,,,/Images/A_8DO_PI.png";
                    type = "CPX-AP-A-8DO-PI";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12296:
                    image = "pack://application:,,,/Images/A_4AI_UI_RTD_M12.png";
                    type = "CPX-AP-A-4AI-U-I-RTD-M12";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12297:
                    image = "pack://application:,,,/Images/A_8DI_M12.png";
                    type = "CPX-AP-A-8DI-M12-5P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12298:
                    image = "pack://application:,,,/Images/A_8DI_M8.png";
                    type = "CPX-AP-A-8DI-M8-3P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12299:
                    image = "pack://application:,,,/Images/A_8DI_PI.png";
                    type = "CPX-AP-A-8DI-PI";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                // Ten codes share one entry, matching IsIOLAPAModule and the second group in
                // GetIOLImagePortOffset.
                case 12300:
                case 12301:
                case 12302:
                case 12303:
                case 12304:
                case 12305:
                case 12306:
                case 12307:
                case 12308:
                case 12309:
                    image = "pack://application:,,,/Images/A_IOL_M12.png";
                    type = "CPX-AP-A-4IOL-M12";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12310:
                    image = "pack://application:,,,/Images/A_16DI_m8.png";
                    type = "CPX-AP-A-16DI-M8-3P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12311:
                    image = "pack://application:,,,/Images/A_D_M12.png";
                    type = "CPX-AP-A-6FDI3FDO-PS-M12-5P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12312:
                    image = "pack://application:,,,/Images/A_D_M12.png";
                    type = "CPX-AP-A-6FDI3FDO-CS-M12-5P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12313:
                    image = "pack://application:,,,/Images/A_D_M12.png";
                    type = "CPX-AP-A-6FDI3FDO-FS-M12-5P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12314:
                    image = "pack://application:,,,/Images/A_8DO_M12.png";
                    type = "CPX-AP-A-8HDO-M12-5P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12315:
                    image = "pack://application:,,,/Images/A_4AO.png";
                    type = "CPX-AP-A-4AO-U-I-M12-5P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12317:
                    image = "pack://application:,,,/Images/A_8TC.png";
                    type = "CPX-AP-A-8AI-TC-M12-5P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12319:
                    image = "pack://application:,,,/Images/A_4AIP.png";
                    type = "CPX-AP-A-4AI-P";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                // 12352–12359 all use one image and rows (0, 0.5) and (1, 0.5), differing only in
                // type. 12368–12372 below do the same with another image.
                case 12352:
                    image = "pack://application:,,,/Images/VTSA_GW.png";
                    type = "VABA-S6-1-X5-CB";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12353:
                    image = "pack://application:,,,/Images/VTSA_GW.png";
                    type = "VABA-S6-1-X5-F3-CB";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12354:
                    image = "pack://application:,,,/Images/VTSA_GW.png";
                    type = "VABA-S6-1-X5-F4-CB";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12355:
                    image = "pack://application:,,,/Images/VTSA_GW.png";
                    type = "VABA-S6-1-X5-F5-CB";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12356:
                    image = "pack://application:,,,/Images/VTSA_GW.png";
                    type = "VABA-S6-1-X5";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12357:
                    image = "pack://application:,,,/Images/VTSA_GW.png";
                    type = "VABA-S6-1-X5-F4";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12358:
                    image = "pack://application:,,,/Images/VTSA_GW.png";
                    type = "VABA-S6-1-X5-F3";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12359:
                    image = "pack://application:,,,/Images/VTSA_GW.png";
                    type = "VABA-S6-1-X5-F5";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12368:
                    image = "pack://application:,,,/Images/MPA_GW.png";
                    type = "VMPA-AP-EPL-GU";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12369:
                    image = "pack://application:,,,/Images/MPA_GW.png";
                    type = "VMPA-AP-EPL-EU";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12370:
                    image = "pack://application:,,,/Images/MPA_GW.png";
                    type = "VMPA-AP-EPL-G";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12371:
                    image = "pack://application:,,,/Images/MPA_GW.png";
                    type = "VMPA-AP-EPL-E";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                case 12372:
                    image = "pack://application:,,,/Images/MPA_GW.png";
                    type = "MPA-L-AP";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
                // 12414 and 12415 are three-port codes and fill all three rows; rows 0 and 2 share
                // the first value.
                case 12414:
                    image = "pack://application:,,,/Images/A_EPLI.png";
                    type = "CPX-AP-A-EPLI";
                    image_port_offsets[0, 0] = 0.669811320754717;
                    image_port_offsets[0, 1] = 0.406708595387841;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    image_port_offsets[2, 0] = 0.669811320754717;
                    image_port_offsets[2, 1] = 0.52306079664570230;
                    break;
                case 12415:
                    image = "pack://application:,,,/Images/A_EPLI_S.png";
                    type = "CPX-AP-A-EPLI-S";
                    image_port_offsets[0, 0] = 0.671924290220820;
                    image_port_offsets[0, 1] = 0.405888538380651;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    image_port_offsets[2, 0] = 0.671924290220820;
                    image_port_offsets[2, 1] = 0.524710830704521;
                    break;
                // 12417–12422 all fill row 2. Its values are the same for all of them except
                // 12420.
                case 12417:
                    image = "pack://application:,,,/Images/A_PN_M12.png";
                    type = "CPX-AP-A-PN-M12";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    image_port_offsets[2, 0] = 0.291316526610644;
                    image_port_offsets[2, 1] = 0.263305322128851;
                    break;
                case 12418:
                    image = "pack://application:,,,/Images/A_PN_CU.png";
                    type = "CPX-AP-A-PN-CU";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    image_port_offsets[2, 0] = 0.291316526610644;
                    image_port_offsets[2, 1] = 0.263305322128851;
                    break;
                case 12419:
                    image = "pack://application:,,,/Images/A_PN_FO.png";
                    type = "CPX-AP-A-PN-FO";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    image_port_offsets[2, 0] = 0.291316526610644;
                    image_port_offsets[2, 1] = 0.263305322128851;
                    break;
                case 12420:
                    image = "pack://application:,,,/Images/A_PB.png";
                    type = "CPX-AP-A-PB-M12";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    image_port_offsets[2, 0] = 0.279411764705882;
                    image_port_offsets[2, 1] = 0.285505124450952;
                    break;
                case 12421:
                    image = "pack://application:,,,/Images/A_EP_M12.png";
                    type = "CPX-AP-A-EP-M12";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    image_port_offsets[2, 0] = 0.291316526610644;
                    image_port_offsets[2, 1] = 0.263305322128851;
                    break;
                case 12422:
                    image = "pack://application:,,,/Images/A_EC_M12.png";
                    type = "CPX-AP-A-EC-M12";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    image_port_offsets[2, 0] = 0.291316526610644;
                    image_port_offsets[2, 1] = 0.263305322128851;
                    break;
                // 16384–16386 repeat one second value in both rows and differ in the first, with
                // values specific to each entry.
                case 16384:
                    image = "pack://application:,,,/Images/AP_L_16NDI.jpg";
                    type = "CPX-AP-L-16NDI-PI";
                    image_port_offsets[0, 0] = 0.678329571106095;
                    image_port_offsets[0, 1] = 0.340659340659341;
                    image_port_offsets[1, 0] = 0.84988713318284424;
                    image_port_offsets[1, 1] = 0.340659340659341;
                    break;
                case 16385:
                    image = "pack://application:,,,/Images/AP_L_16NDI8NDO.jpg";
                    type = "CPX-AP-L-16NDI8NDO-PI";
                    image_port_offsets[0, 0] = 0.770788912579957;
                    image_port_offsets[0, 1] = 0.339912280701754;
                    image_port_offsets[1, 0] = 0.892324093816631;
                    image_port_offsets[1, 1] = 0.339912280701754;
                    break;
                case 16386:
                    image = "pack://application:,,,/Images/CPX-AP-L-16DIO-PI.png";
                    type = "CPX-AP-L-16DIO-PI";
                    image_port_offsets[0, 0] = 0.581944444444444;
                    image_port_offsets[0, 1] = 0.292415169660678;
                    image_port_offsets[1, 0] = 0.769444444444444;
                    image_port_offsets[1, 1] = 0.292415169660678;
                    break;
                // Any code without a case ends here with type "unknown", including codes listed by
                // the predicates above, such as 8328. GetFirmwareFile then searches for file names
                // starting with that word.
                default:
                    image = "pack://application:,,,/Images/dummy.png";
                    type = "unknown";
                    image_port_offsets[0, 0] = 0;
                    image_port_offsets[0, 1] = 0.5;
                    image_port_offsets[1, 0] = 1;
                    image_port_offsets[1, 1] = 0.5;
                    break;
            }
            // Always 0, so callers learn about an unknown code only from type.
            return 0;
        }
        /// <summary>
        /// Returns four rows of two values for the two ten-code groups and null for every other
        /// code, so callers must check for null.
        /// </summary>
        public static double[,] GetIOLImagePortOffset(int moduleCode)
        {
            switch (moduleCode)
            {
                case 8201:
                case 8205:
                case 8206:
                case 8207:
                case 8208:
                case 8209:
                case 8210:
                case 8211:
                case 8212:
                case 8213:
                    // A new array is built on each call, so a caller can change the result without
                    // affecting later calls. In this group all four rows share the first value
                    // while the second value rises.
                    return new double[,] { { 0.611111111111112, 0.2154696132596685 }, { 0.611111111111112, 0.344751381215469 }, { 0.611111111111112, 0.475138121546961 }, { 0.611111111111112, 0.604419889502762 } };
                case 12300:
                case 12301:
                case 12302:
                case 12303:
                case 12304:
                case 12305:
                case 12306:
                case 12307:
                case 12308:
                case 12309:
                    // In this group the first value alternates between two values row by row while
                    // the second value rises.
                    return new double[,] { { 0.329608938547486, 0.417132216014898 }, { 0.662011173184358, 0.516759776536313 }, { 0.329608938547486, 0.635940409683427 }, { 0.662011173184358, 0.735567970204841 } };
                default:
                    break;
            }
            return null;
        }
        /// <summary>
        /// Returns one firmware file path under path for a module code, or "" when nothing matches
        /// or the code is 152, 153 or 154. Each case searches path and all its subdirectories for
        /// file names matching a pattern. It keeps names ending in .ffwp (.img for 135) and usually
        /// takes the first. type matters only for the 20544–20558 fallback and the default case.
        /// </summary>
        public static string GetFirmwareFile(int module_code, string type, string path)
        {
            // Despite the names, folders and folder hold file paths returned by
            // Directory.GetFiles, not directories.
            IEnumerable<string> folders = null;
            string folder = "";
            switch (module_code)
            {
                case 56:
                case 129:
                    // Directory.GetFiles throws if path is missing or cannot be read, and nothing
                    // here catches it. The extension filter ignores case. GetFiles imposes no
                    // order, so with several matches the file First() picks depends on the file
                    // system.
                    folders = Directory.GetFiles(path, "*-USB-ADAPTER-*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    // GetFiles returns an array, never null, and Where wraps it, so the null test
                    // always passes. Count() runs the filter over every path, and First() runs it
                    // again from the start.
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 130:
                    folders = Directory.GetFiles(path, "*ap-goldendev-firmware*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 135:
                    // 135 is the only code that looks for .img files. 132–134 have no case here
                    // and go to the default search with their own type string.
                    folders = Directory.GetFiles(path, "CPX-AP-I-PT-*", SearchOption.AllDirectories).Where(s => s.EndsWith(".img", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 136:
                    folders = Directory.GetFiles(path, "*AP-I-8DICC-M8*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 137:
                    folders = Directory.GetFiles(path, "*AP-I-8DICC-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 147:
                    folders = Directory.GetFiles(path, "*AP-I-IOLW*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 8196:
                    folders = Directory.GetFiles(path, "*AP-I-4DI4DO-M8*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 8197:
                    folders = Directory.GetFiles(path, "*AP-I-4DI4DO-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 8198:
                    folders = Directory.GetFiles(path, "*AP-I-4DI-M8-3P*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 8199:
                    folders = Directory.GetFiles(path, "*AP-I-8DI-M8*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 8200:
                    folders = Directory.GetFiles(path, "*AP-I-8DI-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 8201:
                case 8205:
                case 8206:
                case 8207:
                case 8208:
                case 8209:
                case 8210:
                case 8211:
                case 8212:
                case 8213:
                    // All ten codes in this group resolve to the same file, because the pattern
                    // does not contain the code.
                    folders = Directory.GetFiles(path, "CPX-AP-I-4IOL-*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12300:
                case 12301:
                case 12302:
                case 12303:
                case 12304:
                case 12305:
                case 12306:
                case 12307:
                case 12308:
                case 12309:
                    folders = Directory.GetFiles(path, "CPX-AP-A-4IOL-*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 8202:
                    folders = Directory.GetFiles(path, "CPX-AP-I-4AI-*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 8203:
                    folders = Directory.GetFiles(path, "VAEM-L1-S-12-*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 8204:
                    folders = Directory.GetFiles(path, "VAEM-L1-S-24-*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 8224:
                    folders = Directory.GetFiles(path, "VMPAL-*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 8291:
                    folders = Directory.GetFiles(path, "*VMPA-AP-EPL-EU-PS-1*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                // A three-step fallback: the most specific pattern first, then a broader one, then
                // the other series' pattern. The first step that finds any file decides. Example:
                // with only an AP-A-PN file present, 8321 still gets that file.
                case 8321: //AP-I-PN
                    folders = Directory.GetFiles(path, "*AP-I-PN-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    else
                    {
                        folders = Directory.GetFiles(path, "*AP-I-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                        if (folders != null && folders.Count() > 0)
                        {
                            folder = folders.First();
                        }
                        else
                        {
                            folders = Directory.GetFiles(path, "*AP-A-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                            if (folders != null && folders.Count() > 0)
                            {
                                folder = folders.First();
                            }
                        }
                    }
                    break;
                case 8322: //AP-I-PB
                    folders = Directory.GetFiles(path, "*AP-I-PB-*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 8323: //AP-I-EP
                case 12421:
                    folders = Directory.GetFiles(path, "*ap*ep-firmware*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        // Prefers a path containing the code between underscores, for example
                        // "_12421_" for 12421. Contains runs on the full path, so a directory name
                        // can also supply the match. Without such a path the first match is used,
                        // and 8323 and 12421 can then get the same file.
                        var module_folders = folders.FirstOrDefault(p => p.Contains("_" + module_code.ToString() + "_"));
                        if (module_folders != null)
                        {
                            folder = module_folders;
                        }
                        else
                        {
                            folder = folders.First();
                        }
                    }
                    break;
                case 8324: //AP-I-EC
                case 8325:
                case 12422:
                    // The same underscore-code preference for these three codes, against the EC
                    // pattern.
                    folders = Directory.GetFiles(path, "*ap*ec-firmware*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        var module_folders = folders.FirstOrDefault(p => p.Contains("_" + module_code.ToString() + "_"));
                        if (module_folders != null)
                        {
                            folder = module_folders;
                        }
                        else
                        {
                            folder = folders.First();
                        }
                    }
                    break;
                case 8326: //AP-I-CCB
                case 8327:
                    // 8326 and 8327 share one pattern and so always get the same file.
                    folders = Directory.GetFiles(path, "*ap-ie-mp_AP_I*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12288:
                    folders = Directory.GetFiles(path, "*-A-32DI-D-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12289:
                    folders = Directory.GetFiles(path, "*-A-16DI-D-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12290:
                    folders = Directory.GetFiles(path, "*-A-12DI4DO-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12291:
                    folders = Directory.GetFiles(path, "*-A-12DI4DO-M8*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12292:
                    folders = Directory.GetFiles(path, "*-A-12DI4DO-PI*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12293: //AP-A-8DO
                    folders = Directory.GetFiles(path, "*-A-8DO-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12294: //AP-A-8DO
                    folders = Directory.GetFiles(path, "*-A-8DO-M8*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12295: //AP-A-8DO
                    folders = Directory.GetFiles(path, "*-A-8DO-PI*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12296:
                    folders = Directory.GetFiles(path, "*-A-4AI-U-I-RTD-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12297:
                    folders = Directory.GetFiles(path, "*-A-8DI-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12298:
                    folders = Directory.GetFiles(path, "*-A-8DI-M8*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12299:
                    folders = Directory.GetFiles(path, "*-A-8DI-PI*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12352:
                    folders = Directory.GetFiles(path, "*VABA-S6-1-X5-CB*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12353:
                    folders = Directory.GetFiles(path, "*VABA-S6-1-X5-F3-CB*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12354:
                    folders = Directory.GetFiles(path, "*VABA-S6-1-X5-F4-CB*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12355:
                    folders = Directory.GetFiles(path, "*VABA-S6-1-X5-F5-CB*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12356:
                    folders = Directory.GetFiles(path, "*VABA-S6-1-X5*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    // This case and the filtered cases that follow skip the Count() check. An
                    // empty result leaves folder as "", the same as in the other cases.
                    if (folders != null)
                    {
                        foreach (string dir in folders)
                        {
                            // Drops any path containing -CB, -F3, -F4 or -F5, so this case's broad
                            // pattern does not pick the variants that 12352–12355, 12357 and 12358
                            // search for. Contains is ordinal, case-sensitive and runs on the full
                            // path, so a directory name containing one of these also excludes the
                            // files inside it.
                            if (!new string[] { "-CB", "-F3", "-F4", "-F5" }.Any(c => dir.Contains(c)))
                            {
                                folder = dir;
                                break;
                            }
                        }
                    }
                    break;
                case 12357:
                    folders = Directory.GetFiles(path, "*VABA-S6-1-X5-F4*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null)
                    {
                        foreach (string dir in folders)
                        {
                            // Drops the -CB variant, the one 12354 searches for, and takes the
                            // first path left.
                            if (!new string[] { "-CB" }.Any(c => dir.Contains(c)))
                            {
                                folder = dir;
                                break;
                            }
                        }
                    }
                    break;
                case 12358:
                    folders = Directory.GetFiles(path, "*VABA-S6-1-X5-F3*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null)
                    {
                        foreach (string dir in folders)
                        {
                            // Drops the -CB variant that 12353 searches for.
                            if (!new string[] { "-CB" }.Any(c => dir.Contains(c)))
                            {
                                folder = dir;
                                break;
                            }
                        }
                    }
                    break;
                case 12368:
                    folders = Directory.GetFiles(path, "*VMPA-AP-EPL-GU*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12369:
                    folders = Directory.GetFiles(path, "*VMPA-AP-EPL-EU*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null)
                    {
                        foreach (string dir in folders)
                        {
                            // Drops -EU-PS paths, so the file 8291 searches for is not chosen
                            // here.
                            if (!new string[] { "-EU-PS" }.Any(c => dir.Contains(c)))
                            {
                                folder = dir;
                                break;
                            }
                        }
                    }
                    break;
                case 12370:
                    folders = Directory.GetFiles(path, "*VMPA-AP-EPL-G*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null)
                    {
                        foreach (string dir in folders)
                        {
                            // The G pattern also matches GU names, so -GU paths are dropped to
                            // keep 12368's file out.
                            if (!new string[] { "-GU" }.Any(c => dir.Contains(c)))
                            {
                                folder = dir;
                                break;
                            }
                        }
                    }
                    break;
                case 12371:
                    folders = Directory.GetFiles(path, "*VMPA-AP-EPL-E*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null)
                    {
                        foreach (string dir in folders)
                        {
                            // The E pattern also matches EU and EU-PS names, and paths containing
                            // -EU are dropped.
                            if (!new string[] { "-EU", "-EU-PS" }.Any(c => dir.Contains(c)))
                            {
                                folder = dir;
                                break;
                            }
                        }
                    }
                    break;
                case 12414:
                    folders = Directory.GetFiles(path, "CPX-AP-A-EPLI-*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null)
                    {
                        if (folders != null && folders.Count() > 0)
                        {
                            // No break here: folder is overwritten on every match, so the last
                            // path not containing EPLI-S is returned, while the other cases keep
                            // the first.
                            foreach (string f in folders)
                            {
                                if (!f.Contains("EPLI-S"))
                                {
                                    folder = f;
                                }
                            }
                        }
                    }
                    break;
                case 12415:
                    folders = Directory.GetFiles(path, "CPX-AP-A-EPLI-S*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 12417:
                    // The reverse of the 8321 fallback: this code's own pattern first, then the
                    // broader AP-A-PN pattern, then the AP-I-PN pattern.
                    folders = Directory.GetFiles(path, "*AP-A-PN-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    else
                    {
                        folders = Directory.GetFiles(path, "*AP-A-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                        if (folders != null && folders.Count() > 0)
                        {
                            folder = folders.First();
                        }
                        else
                        {
                            folders = Directory.GetFiles(path, "*AP-I-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                            if (folders != null && folders.Count() > 0)
                            {
                                folder = folders.First();
                            }
                        }
                    }
                    break;
                case 12418:
                    folders = Directory.GetFiles(path, "*AP-A-PN-CU*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    else
                    {
                        folders = Directory.GetFiles(path, "*AP-A-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                        if (folders != null && folders.Count() > 0)
                        {
                            folder = folders.First();
                        }
                        else
                        {
                            folders = Directory.GetFiles(path, "*AP-I-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                            if (folders != null && folders.Count() > 0)
                            {
                                folder = folders.First();
                            }
                        }
                    }
                    break;
                case 12419:
                    folders = Directory.GetFiles(path, "*AP-A-PN-FO*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    else
                    {
                        folders = Directory.GetFiles(path, "*AP-A-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                        if (folders != null && folders.Count() > 0)
                        {
                            folder = folders.First();
                        }
                        else
                        {
                            folders = Directory.GetFiles(path, "*AP-I-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                            if (folders != null && folders.Count() > 0)
                            {
                                folder = folders.First();
                            }
                        }
                    }
                    break;
                case 12420:
                    folders = Directory.GetFiles(path, "*AP-A-PB-*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 20480:
                case 20481:
                case 20482:
                case 20483:
                case 20484:
                case 20485:
                case 20486:
                case 20487:
                case 20488:
                case 20489:
                case 20490:
                case 20491:
                case 20492:
                case 20493:
                case 20494:
                    // Fifteen codes share one pattern and so get the same file. Unlike the
                    // 20544–20558 group, nothing falls back to type here.
                    folders = Directory.GetFiles(path, "*ap-ie-mp_CTED_P*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    break;
                case 20544:
                case 20545:
                case 20546:
                case 20547:
                case 20548:
                case 20549:
                case 20550:
                case 20551:
                case 20552:
                case 20553:
                case 20554:
                case 20555:
                case 20556:
                case 20557:
                case 20558:
                    folders = Directory.GetFiles(path, "*ap-ie-mp_CTED_S*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        folder = folders.First();
                    }
                    else if (!string.IsNullOrEmpty(type))
                    {
                        // When the shared pattern finds nothing and type is not empty, the search
                        // falls back to file names starting with type.
                        folders = Directory.GetFiles(path, type + "*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                        if (folders != null && folders.Count() > 0)
                        {
                            folder = folders.First();
                        }
                    }
                    break;
                case 152:
                case 153:
                case 154:
                    // No search is made for these three codes, so the result stays "".
                    break;
                default:
                    // When no type is given, it comes from GetImagePath. Its out arguments are
                    // type, then image, so type_str receives the image path and is dropped. An
                    // unknown code yields "unknown", and the search then looks for names starting
                    // with it.
                    if (type == null || type == "")
                    {
                        string type_str = "";
                        double[,] image_port_offsets = null;
                        GetImagePath(module_code, out type, out type_str, out image_port_offsets);
                    }
                    if (type != null && type != "")
                    {
                        // type is used as a prefix, so a type "A" would also match files for "AB",
                        // and the first match wins.
                        folders = Directory.GetFiles(path, type + "*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                        if (folders != null && folders.Count() > 0)
                        {
                            folder = folders.First();
                        }
                    }
                    break;
            }
            return folder;
        }
        /// <summary>
        /// Runs the same searches as GetFirmwareFile but returns every matching file, as an array
        /// that is empty when nothing matches. The variant filters for 12356–12358, 12369–12371 and
        /// 12414 are not applied, and several patterns lack a trailing hyphen. This can therefore
        /// list files the single-file method would not choose.
        /// </summary>
        public static string[] GetFirmwareFiles(int module_code, string type, string path)
        {
            IEnumerable<string> folders = null;
            List<string> return_folders = new List<string>();
            switch (module_code)
            {
                case 56:
                case 129:
                    folders = Directory.GetFiles(path, "*-USB-ADAPTER-*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        // AddRange runs the filter a second time after Count(); both passes work
                        // on the same array that GetFiles returned.
                        return_folders.AddRange(folders);
                    }
                    break;
                case 130:
                    folders = Directory.GetFiles(path, "*ap-goldendev-firmware*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 135:
                    // .img again for 135. With no hyphen after PT, this pattern matches more names
                    // than GetFirmwareFile's.
                    folders = Directory.GetFiles(path, "CPX-AP-I-PT*", SearchOption.AllDirectories).Where(s => s.EndsWith(".img", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 136:
                    folders = Directory.GetFiles(path, "*AP-I-8DICC-M8*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 137:
                    folders = Directory.GetFiles(path, "*AP-I-8DICC-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 147:
                    folders = Directory.GetFiles(path, "*AP-I-IOLW*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8196:
                    folders = Directory.GetFiles(path, "*AP-I-4DI4DO-M8*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8197:
                    folders = Directory.GetFiles(path, "*AP-I-4DI4DO-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8198:
                    folders = Directory.GetFiles(path, "*AP-I-4DI-M8-3P*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8199:
                    folders = Directory.GetFiles(path, "*AP-I-8DI-M8*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8200:
                    folders = Directory.GetFiles(path, "*AP-I-8DI-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8201:
                case 8205:
                case 8206:
                case 8207:
                case 8208:
                case 8209:
                case 8210:
                case 8211:
                case 8212:
                case 8213:
                    // No hyphen after 4IOL, unlike GetFirmwareFile, so names that continue
                    // directly after it also match.
                    folders = Directory.GetFiles(path, "CPX-AP-I-4IOL*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12300:
                case 12301:
                case 12302:
                case 12303:
                case 12304:
                case 12305:
                case 12306:
                case 12307:
                case 12308:
                case 12309:
                    folders = Directory.GetFiles(path, "CPX-AP-A-4IOL*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8202:
                    folders = Directory.GetFiles(path, "CPX-AP-I-4AI*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8203:
                    folders = Directory.GetFiles(path, "VAEM-L1-S-12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8204:
                    folders = Directory.GetFiles(path, "VAEM-L1-S-24*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8224:
                    folders = Directory.GetFiles(path, "VMPAL*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8291:
                    folders = Directory.GetFiles(path, "*VMPA-AP-EPL-EU-PS-1*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8321: //AP-I-PN
                    folders = Directory.GetFiles(path, "*AP-I-PN-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    else
                    {
                        folders = Directory.GetFiles(path, "*AP-I-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                        if (folders != null && folders.Count() > 0)
                        {
                            return_folders.AddRange(folders);
                        }
                        else
                        {
                            folders = Directory.GetFiles(path, "*AP-A-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                            if (folders != null && folders.Count() > 0)
                            {
                                return_folders.AddRange(folders);
                            }
                        }
                    }
                    break;
                case 8322: //AP-I-PB
                    folders = Directory.GetFiles(path, "*AP-I-PB*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8323: //AP-I-EP
                case 12421:
                    folders = Directory.GetFiles(path, "*ap*ep-firmware*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    // There is no underscore-code preference here; every EP file is returned for
                    // both codes.
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8324: //AP-I-EC
                case 8325:
                case 12422:
                    folders = Directory.GetFiles(path, "*ap*ec-firmware*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 8326: //AP-I-CCB
                case 8327:
                    folders = Directory.GetFiles(path, "*ap-ie-mp_AP_I*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12288:
                    folders = Directory.GetFiles(path, "*-A-32DI-D-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12289:
                    folders = Directory.GetFiles(path, "*-A-16DI-D-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12290:
                    folders = Directory.GetFiles(path, "*-A-12DI4DO-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12291:
                    folders = Directory.GetFiles(path, "*-A-12DI4DO-M8*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12292:
                    folders = Directory.GetFiles(path, "*-A-12DI4DO-PI*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12293: //AP-A-8DO
                    folders = Directory.GetFiles(path, "*-A-8DO-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12294: //AP-A-8DO
                    folders = Directory.GetFiles(path, "*-A-8DO-M8*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12295: //AP-A-8DO
                    folders = Directory.GetFiles(path, "*-A-8DO-PI*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12296:
                    folders = Directory.GetFiles(path, "*-A-4AI-U-I-RTD-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12297:
                    folders = Directory.GetFiles(path, "*-A-8DI-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12298:
                    folders = Directory.GetFiles(path, "*-A-8DI-M8*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12299:
                    folders = Directory.GetFiles(path, "*-A-8DI-PI*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12352:
                    folders = Directory.GetFiles(path, "*VABA-S6-1-X5-CB*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12353:
                    folders = Directory.GetFiles(path, "*VABA-S6-1-X5-F3-CB*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12354:
                    folders = Directory.GetFiles(path, "*VABA-S6-1-X5-F4-CB*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12355:
                    folders = Directory.GetFiles(path, "*VABA-S6-1-X5-F5-CB*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12356:
                    folders = Directory.GetFiles(path, "*VABA-S6-1-X5*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    // Every match of the broad pattern is kept, including the -CB and -F variants
                    // that GetFirmwareFile excludes for this code.
                    if (folders != null)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12357:
                    folders = Directory.GetFiles(path, "*VABA-S6-1-X5-F4*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12358:
                    folders = Directory.GetFiles(path, "*VABA-S6-1-X5-F3*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12368:
                    folders = Directory.GetFiles(path, "*VMPA-AP-EPL-GU*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12369:
                    folders = Directory.GetFiles(path, "*VMPA-AP-EPL-EU*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null)
                    {
                        // The -EU-PS, -GU and -EU exclusions of GetFirmwareFile are not applied in
                        // this and the next two cases.
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12370:
                    folders = Directory.GetFiles(path, "*VMPA-AP-EPL-G*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12371:
                    folders = Directory.GetFiles(path, "*VMPA-AP-EPL-E*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12414:
                    folders = Directory.GetFiles(path, "CPX-AP-A-EPLI*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null)
                    {
                        // EPLI-S files are included as well, since GetFirmwareFile's EPLI-S
                        // exclusion is not applied.
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12415:
                    folders = Directory.GetFiles(path, "CPX-AP-A-EPLI-S*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 12417:
                    folders = Directory.GetFiles(path, "*AP-A-PN-M12*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    else
                    {
                        folders = Directory.GetFiles(path, "*AP-A-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                        if (folders != null && folders.Count() > 0)
                        {
                            return_folders.AddRange(folders);
                        }
                        else
                        {
                            folders = Directory.GetFiles(path, "*AP-I-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                            if (folders != null && folders.Count() > 0)
                            {
                                return_folders.AddRange(folders);
                            }
                        }
                    }
                    break;
                case 12418:
                    folders = Directory.GetFiles(path, "*AP-A-PN-CU*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    else
                    {
                        folders = Directory.GetFiles(path, "*AP-A-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                        if (folders != null && folders.Count() > 0)
                        {
                            return_folders.AddRange(folders);
                        }
                        else
                        {
                            folders = Directory.GetFiles(path, "*AP-I-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                            if (folders != null && folders.Count() > 0)
                            {
                                return_folders.AddRange(folders);
                            }
                        }
                    }
                    break;
                case 12419:
                    folders = Directory.GetFiles(path, "*AP-A-PN-FO*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    else
                    {
                        folders = Directory.GetFiles(path, "*AP-A-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                        if (folders != null && folders.Count() > 0)
                        {
                            return_folders.AddRange(folders);
                        }
                        else
                        {
                            folders = Directory.GetFiles(path, "*AP-I-PN*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                            if (folders != null && folders.Count() > 0)
                            {
                                return_folders.AddRange(folders);
                            }
                        }
                    }
                    break;
                case 12420:
                    folders = Directory.GetFiles(path, "*AP-A-PB-*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 20480:
                case 20481:
                case 20482:
                case 20483:
                case 20484:
                case 20485:
                case 20486:
                case 20487:
                case 20488:
                case 20489:
                case 20490:
                case 20491:
                case 20492:
                case 20493:
                case 20494:
                    folders = Directory.GetFiles(path, "*ap-ie-mp_CTED_P*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    // Both the shared pattern and, when type is not empty, the type prefix are
                    // searched, and their results are appended one after the other. A file
                    // matching both appears twice.
                    folders = string.IsNullOrEmpty(type) ? null : Directory.GetFiles(path, type + "*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 20544:
                case 20545:
                case 20546:
                case 20547:
                case 20548:
                case 20549:
                case 20550:
                case 20551:
                case 20552:
                case 20553:
                case 20554:
                case 20555:
                case 20556:
                case 20557:
                case 20558:
                    folders = Directory.GetFiles(path, "*ap-ie-mp_CTED_S*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    folders = string.IsNullOrEmpty(type) ? null : Directory.GetFiles(path, type + "*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                    if (folders != null && folders.Count() > 0)
                    {
                        return_folders.AddRange(folders);
                    }
                    break;
                case 152:
                case 153:
                case 154:
                    // An empty array results for these three codes.
                    break;
                default:
                    // Resolves type through GetImagePath in the same way as GetFirmwareFile.
                    if (type == null || type == "")
                    {
                        string type_str = "";
                        double[,] image_port_offsets = null;
                        GetImagePath(module_code, out type, out type_str, out image_port_offsets);
                    }
                    if (type != null && type != "")
                    {
                        folders = Directory.GetFiles(path, type + "*", SearchOption.AllDirectories).Where(s => s.EndsWith(".ffwp", StringComparison.OrdinalIgnoreCase));
                        if (folders != null && folders.Count() > 0)
                        {
                            return_folders.AddRange(folders);
                        }
                    }
                    break;
            }
            // A new array on each call. Entries follow the search order, then the order GetFiles
            // returned them.
            return return_folders.ToArray();
        }
        /// <summary>
        /// Writes the numbered modules to fileName as JSON and always returns 0. Non-virtual
        /// modules with a non-zero MankaID are written in MankaID order, each followed by the
        /// virtual modules that name it as proxy. The master, a non-virtual module with MankaID 0,
        /// is written last. It reads the IDs and proxy addresses that CalculateMankaIds sets.
        /// </summary>
        public static int CreateTargetTopology(List<AP_Tool.ObjectModels.APModule> moduleList, string fileName)
        {
            APTargetTopology target_topology = new APTargetTopology();
            target_topology.DeviceList = new List<DeviceList>();
            // One entry serves every non-virtual module with MankaID 0. With several such modules
            // each overwrites the previous fields; with none, an entry with default values is
            // still appended at the end.
            var master = new DeviceList();
            foreach (var module in moduleList.OrderBy(p => p.MankaID))
            {
                // Virtual modules enter this branch but are skipped by the inner test and are
                // written only under their proxy. A virtual module whose ProxyKokaAddress matches
                // no non-virtual module's APIndex never appears in the output.
                if (module.MankaID != 0 || module.Virtual)
                {
                    if (!module.Virtual)
                    {
                        var device_list = new DeviceList();
                        device_list.ManKaID = module.MankaID;
                        device_list.KoKaID = module.APIndex;
                        // Length, offset and channel-length fields are set only when the process
                        // data array exists; otherwise they keep DeviceList's defaults.
                        if (module.ProcessDataIn != null)
                        {
                            device_list.InputDataLength = module.ProcessDataIn.Length;
                            device_list.InputDataOffset = (int) module.InOffset;
                            device_list.InputChannelDataLength = (int) module.ChannelLengthIn;
                        }
                        if (module.ProcessDataOut != null)
                        {
                            device_list.OutputDataLength = module.ProcessDataOut.Length;
                            device_list.OutputDataOffset = (int) module.OutOffset;
                            device_list.OutputChannelDataLength = (int) module.ChannelLengthOut;
                        }
                        // Visible is inverted into Invisible, and Optional is written as Missable.
                        device_list.Invisible = !module.Visible;
                        device_list.ModuleCode = module.ModuleCode;
                        device_list.Virtual = module.Virtual;
                        device_list.Missable = module.Optional;
                        device_list.ProxyKoKaID = module.ProxyKokaAddress;
                        target_topology.DeviceList.Add(device_list);
                        // Virtual modules proxied by this module follow it directly, ordered by
                        // the MankaID CalculateMankaIds gave them from 1. Example: a module with
                        // APIndex 5 and two virtual modules numbered 1 and 2 writes the module,
                        // then the first, then the second.
                        foreach (var i in moduleList.Where(i => i.ProxyKokaAddress == module.APIndex && i.Virtual).ToList().OrderBy(p => p.MankaID))
                        {
                            device_list = new DeviceList();
                            device_list.ManKaID = i.MankaID;
                            device_list.KoKaID = i.APIndex;
                            if (i.ProcessDataIn != null)
                            {
                                device_list.InputDataLength = i.ProcessDataIn.Length;
                                device_list.InputDataOffset = (int) i.InOffset;
                                device_list.InputChannelDataLength = (int) i.ChannelLengthIn;
                            }
                            if (i.ProcessDataOut != null)
                            {
                                device_list.OutputDataLength = i.ProcessDataOut.Length;
                                device_list.OutputDataOffset = (int) i.OutOffset;
                                device_list.OutputChannelDataLength = (int) i.ChannelLengthOut;
                            }
                            device_list.Invisible = !i.Visible;
                            device_list.ModuleCode = i.ModuleCode;
                            device_list.Virtual = i.Virtual;
                            device_list.Missable = i.Optional;
                            device_list.ProxyKoKaID = i.ProxyKokaAddress;
                            target_topology.DeviceList.Add(device_list);
                        }



                    }
                }
                else
                {
                    // ProxyKoKaID is not written for the master, so it keeps the DeviceList
                    // default.
                    master.ManKaID = module.MankaID;
                    master.KoKaID = module.APIndex;
                    if (module.ProcessDataIn != null)
                    {
                        master.InputDataLength = module.ProcessDataIn.Length;
                        master.InputDataOffset = (int) module.InOffset;
                        master.InputChannelDataLength = (int) module.ChannelLengthIn;
                    }
                    if (module.ProcessDataOut != null)
                    {
                        master.OutputDataLength = module.ProcessDataOut.Length;
                        master.OutputDataOffset = (int) module.OutOffset;
                        master.OutputChannelDataLength = (int) module.ChannelLengthOut;
                    }
                    master.Invisible = !module.Visible;
                    master.ModuleCode = module.ModuleCode;
                    master.Virtual = module.Virtual;
                    master.Missable = module.Optional;
                }
                
            }
            // Appended after the loop, so the master is the last entry in DeviceList.
            target_topology.DeviceList.Add(master);
            target_topology.Description = new Json_Handling.AP_Target_Topology.Description();
            target_topology.Description.FileVersion = 1;
            // The local current date, written in yyyy-MM-dd form.
            target_topology.Description.FileVersionDate = DateTime.Now.ToString("yyyy-MM-dd");
            target_topology.Description.GeneratedBy = "automated";
            target_topology.Description.TargetTopologySchemaVersion = 1;
            // Default serializer settings: no indentation, and properties with null values are
            // written as null.
            string json = JsonConvert.SerializeObject(target_topology);
            // WriteAllText replaces an existing file. I/O errors are not caught and reach the
            // caller.
            File.WriteAllText(fileName, json);
            return 0;
        }

        /// <summary>
        /// Fills a three-slot array with each connector's CableLength for the module whose KoKaID
        /// equals koka_address, leaving -1 in unused slots, and always returns 0. A missing module
        /// leaves all three slots at -1.
        /// </summary>
        public static int GetCableLength(APTopology_v2 topology, ushort koka_address, out int[] cable_length)
        {
            cable_length = new int[3];
            cable_length[0] = -1;
            cable_length[1] = -1;
            cable_length[2] = -1;
            // The first device with a matching KoKaID is used; later duplicates are ignored.
            var module = topology.ApDeviceList.Where(e => e.KoKaID == koka_address).FirstOrDefault();
            if (module != null)
            {
                for (int i = 0; i < module.Connectors.Count; i++)
                {
                    // For codes 8321–8329, connector i goes to slot i + 1 and only the first two
                    // connectors are used, so slot 0 stays -1. This matches GetPUID's missing port
                    // 0 for these codes. Example: connectors of length 5 and 10 give {-1, 5, 10}.
                    if (module.ModuleCode >= 8321 && module.ModuleCode <= 8329)
                    {
                        if (i < 2)
                        {
                            cable_length[i + 1] = module.Connectors[i].CableLength;
                        }
                    }
                    else
                    {
                        // Other modules map connector i to slot i. A module with more than three
                        // connectors would make this index throw, and nothing here catches it.
                        cable_length[i] = module.Connectors[i].CableLength;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Parses a hexadecimal id, with or without a 0x prefix, and returns the Name of the first
        /// matching entry in diag_ids, or "" when none matches. When diag_ids is omitted, a new
        /// APDiagnosticIds is built on every call.
        /// </summary>
        public static string ConvertDiagnosisID(string id_hex, APDiagnosticIds diag_ids = null)
        {
            if (diag_ids == null)
            {
                diag_ids = new APDiagnosticIds();
            }
            int id = 0;
            // int.Parse with HexNumber rejects a 0x prefix, so strings with one go to
            // Convert.ToInt32, which accepts it. Example: "1A" and "0x1A" both give 26. The test
            // is case-sensitive, so "0X1A" takes this branch and int.Parse throws FormatException,
            // which is not caught here.
            if (id_hex.IndexOf("0x") == -1)
            {
                // HexNumber fills all 32 bits, so "FFFFFFFF" parses to -1 rather than overflowing.
                id = int.Parse(id_hex, System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                id = System.Convert.ToInt32(id_hex, 16);
            }
            // The first entry wins if IDs repeat.
            var erc = diag_ids.APDiagnostics.Where(i => i.ID == id).FirstOrDefault();
            if (erc != null)
            {
                return erc.Name;
            }
            return "";
        }
        /// <summary>
        /// The same lookup for an id that is already an integer; an omitted diag_ids is again built
        /// fresh.
        /// </summary>
        public static string ConvertDiagnosisID(int id, APDiagnosticIds diag_ids = null)
        {
            if (diag_ids == null)
            {
                diag_ids = new APDiagnosticIds();
            }
            var erc = diag_ids.APDiagnostics.Where(i => i.ID == id).FirstOrDefault();
            if (erc != null)
            {
                return erc.Name;
            }
            return "";
        }

        /// <summary>
        /// Types 0 and 1 are compatible with each other and with themselves; any other type matches
        /// only an equal value. Examples: (0, 1) and (1, 0) true, (2, 2) true, (0, 2) and (2, 0)
        /// false. Argument order never changes the result.
        /// </summary>
        public static bool CheckCompatibleConnectorType(double connector1, double connector2)
        {
            if (connector1 == 0 || connector1 == 1)
            {
                if (connector2 == 0 || connector2 == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (connector1 == connector2)
            {
                // The comparison is exact double equality: whole numbers stored as doubles compare
                // reliably, computed fractional values may not.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads a module descriptor. A version-1 custom entry for module_code is read from the
        /// file at its APDDPath; otherwise an embedded resource whose name ends with type_code +
        /// ".json" is read. Returns null when nothing is found, when parsing yields no basic
        /// section, or when any exception occurs.
        /// </summary>
        public static Json_Handling.APDD GetAPDD(AdditionalModuleConfiguration additionalModuleConfiguration, ushort module_code, string type_code)
        {
            Json_Handling.APDD apdd = null;

            try
            {
                bool is_custom = false;
                // One handler parses whichever JSON source is chosen below; the message it returns
                // is discarded.
                APDD_Handler apdd_handler = new APDD_Handler(false);
                string fileName = type_code + ".json";
                Stream stream = null;

                // Custom entries are used only when the configuration is passed in and reports
                // Version 1. Unlike GetImagePath, this does not go through viewModel.
                if (additionalModuleConfiguration != null)
                {
                    if (additionalModuleConfiguration.Version == 1)
                    {
                        var module = additionalModuleConfiguration.AdditionalModulesV1.FirstOrDefault(e => e.ModuleCode == module_code);
                        if (module != null)
                        {
                            fileName = module.APDDPath;
                            is_custom = true;
                            // A missing or unreadable file throws here and is swallowed by the
                            // empty catch. The method then returns null without trying the
                            // embedded resource.
                            stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                            // Disposing the StreamReader also closes the FileStream it wraps.
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                string json = sr.ReadToEnd();
                                string message = "";
                                apdd_handler.ReadAPDDString(json, ref apdd, ref message);
                                // A descriptor without basic counts as not found, and the embedded
                                // resource is not tried.
                                if (apdd == null || apdd.basic == null)
                                {
                                    return null;
                                }
                            }
                        }
                    }
                }

                // Reached only when no custom entry matched, so an embedded descriptor never
                // replaces a custom one.
                if (!is_custom)
                {
                    var asm = Assembly.GetExecutingAssembly();

                    var resources = asm.GetManifestResourceNames();
                    if (resources == null || resources.Count() == 0)
                    {
                        return null;
                    }
                    // EndsWith matches a suffix, and the first name in manifest order wins.
                    // Example: fileName "T.json" matches both "Res.T.json" and "Res.XT.json".
                    string resourceName = resources.FirstOrDefault(str => str.EndsWith(fileName));
                    if (resourceName == null)
                    {
                        return null;
                    }
                    // The resource stream is closed when the using block disposes the
                    // StreamReader.
                    stream = asm.GetManifestResourceStream(resourceName);
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        string json = sr.ReadToEnd();
                        string message = "";
                        apdd_handler.ReadAPDDString(json, ref apdd, ref message);
                        if (apdd == null || apdd.basic == null)
                        {
                            return null;
                        }
                    }
                }
            }
            catch
            {

            }
            // After a swallowed exception, apdd is returned as it stood at that moment. That is
            // null for any failure before ReadAPDDString produced a result.
            return apdd;
        }
    }
}

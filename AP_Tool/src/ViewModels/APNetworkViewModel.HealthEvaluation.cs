/*
 * Evaluates module health on an AP network from periodic diagnostic samples, and copies buffered
 * live values onto the module list. HealthAnalysisMethod first walks every module. A missing
 * diagnosis flags the module as lost and marks its upstream neighbor. A present one, once its
 * sample queue is full, turns counter deltas into per-minute rates and EVM statistics. A second
 * pass runs only if some module produced rates: it weighs each noisy port against the module it
 * connects to, then sets EVM and master system-error flags, logging each at most once per 60 s
 * through occuredErrors. UpdateValuesDispatcher copies entries from temp_update_values_old into
 * APList under a lock on that array.
 */
using AP_Tool.ObjectModels;
using AP_Tool.ObjectModels.APTL;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static AP_Tool.Helper.APHelpers;
using System.Collections.ObjectModel;
using OxyPlot;
using OxyPlot.Series;


namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        #region Properties
        /// <summary>
        /// Grouping flag; a change notification is raised only when the new value differs from the
        /// stored one.
        /// </summary>
        public bool IsGrouped
        {
            get => isGrouped;

            set
            {
                // Assigning the current value returns here, so no notification is raised for an
                // unchanged value.
                if (value.Equals(isGrouped))
                    return;

                isGrouped = value;

                OnPropertyChanged(nameof(IsGrouped));
            }
        }

        /// <summary>
        /// Log option list; the setter only stores the value, and an assignment of the same list
        /// instance returns early.
        /// </summary>
        public List<OptionItem> LogOptions
        {
            get => log_options;
            set
            {
                // List does not override Equals, so this compares references and a different list
                // with equal items is still stored.
                if (value.Equals(log_options))
                    return;
                log_options = value;
            }
        }

        /// <summary>
        /// Offset value; the setter only stores it and skips the assignment when the value is
        /// unchanged.
        /// </summary>
        public ushort OptionOffset
        {
            get => optionOffset;
            set
            {
                if (value.Equals(optionOffset))
                    return;
                optionOffset = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Analyzes the health of the device
        /// </summary>
        /// <param name="list">List of available devices on the network</param>
        /// <param name="xOffline">Offline or Online event</param>
        /// <param name="xStatusChanged">Bool status value to show if health has changed</param>
        private void HealthAnalysisMethod(ref ObservableCollection<APModule> list, bool xOffline, out bool xStatusChanged)
        {
            // The out flag starts false and becomes true only when a probable or system error rule
            // fires in the second pass; a lost module does not set it.
            xStatusChanged = false;
            // Set when any present module has a full history and its rates were recomputed; the
            // rule pass is skipped entirely while it stays false.
            bool fill_data = false;

            try
            {
                // First pass: update the sample history of each module and compute per-minute
                // rates where enough history exists.
                for (int i = 0; i < list.Count; i++)
                {
                    APHealthAnalysis old_element = null;

                    // A module whose diagnostic state is not present is treated as lost.
                    if (!list[i].new_ap_health_data.DiagState.Present)
                    {
                        // The flag is set only while the module's combined probability is still
                        // below LostError, so the log entry and the neighbor marking happen once
                        // per loss, not on every sample.
                        if (list[i].ActualAPHealthStatus.ModuleErrorProbabilty < APHealthPossibilityErrorType.LostError)
                        {
                            AddFlowDocumentEntry(string.Format("Info: Module lost error (red) - Module ID={0}", (list[i].APIndex)), Brushes.Red);
                            list[i].ActualAPHealthStatus.ModuleErrorProbabilty |= APHealthPossibilityErrorType.LostError;


                            // Searches backwards through PU0ID values (PU0ID-1, PU0ID-2, ...) for
                            // the closest earlier module that is also one of this module's
                            // neighbors, then flags that neighbor slot as LostError.
                            int decrease_value = 1;
                            APModule prev_ap = null;
                            ushort actual_pu_id = list[i].PU0ID;
                            do
                            {
                                // The lookup uses APList, not the passed list; a PU0ID with no
                                // module is skipped by increasing the step.
                                prev_ap = APList.FirstOrDefault(f => f.PU0ID == actual_pu_id - decrease_value);
                                if (prev_ap != null)
                                {
                                    // The slot index in Neighbors is also the index into
                                    // ErrorProbabilty, so the flag lands on the port facing that
                                    // neighbor.
                                    int neighbor_index = Array.IndexOf(list[i].Neighbors, prev_ap.APIndex);
                                    if (neighbor_index >= 0)
                                    {
                                        list[i].ActualAPHealthStatus.ErrorProbabilty[neighbor_index] |= APHealthPossibilityErrorType.LostError;
                                        break;
                                    }
                                }
                                // The loop ends once PU0ID minus the step would go below zero, so
                                // a module with PU0ID 0 checks only id -1 and finds nothing.
                                decrease_value++;

                            }
                            while (list[i].PU0ID - decrease_value >= 0);


                        }
                        // Lost modules still record their samples, and the queue is trimmed to
                        // healthCheckPerMin entries so it never grows beyond the rate window.
                        list[i].old_ap_health_data.Enqueue(list[i].new_ap_health_data.Clone());
                        // Trimming here drops the oldest samples first, keeping the queue ordered
                        // oldest to newest.
                        while (list[i].old_ap_health_data.Count > healthCheckPerMin)
                            list[i].old_ap_health_data.Dequeue();

                    }
                    else
                    {
                        // Rates are computed only once the queue holds a full window; until then
                        // the new sample is just queued.
                        if (list[i].old_ap_health_data.Count >= healthCheckPerMin)
                        {
                            fill_data = true;

                            // The oldest sample in the window is removed and serves as the
                            // reference point, so rates span the whole queued window.
                            old_element = list[i].old_ap_health_data.Dequeue();

                            // Elapsed time between the reference sample and the new one; with a 30
                            // s gap each counter delta is multiplied by 2 to give a per-minute
                            // value.
                            TimeSpan calc_time = list[i].new_ap_health_data.EllapsedTime - old_element.EllapsedTime;
                            // A negative span skips the module for this round, and the new sample
                            // is not queued because the continue jumps past the Enqueue below.
                            if (calc_time < new TimeSpan(0, 0, 0))
                                continue;

                            for (int j = 0; j < 3; j++)
                            {
                                // A current counter of 0 forces the rate to 0. Otherwise the
                                // difference is cut to 16 bits before Abs: new 150, old 120 over
                                // 30 s gives 30 * 2 = 60 per minute, and a difference of -65528
                                // becomes 8.
                                if (list[i].new_ap_health_data.APPhyErrors.CRCErrors[j] == 0)
                                    list[i].ActualAPHealthStatus.ErrorsPerMinute[j] = 0;
                                else
                                    list[i].ActualAPHealthStatus.ErrorsPerMinute[j] = (ushort)(Math.Abs((short)(list[i].new_ap_health_data.APPhyErrors.CRCErrors[j] - old_element.APPhyErrors.CRCErrors[j])) * (60.0 / calc_time.TotalSeconds));

                                // Max and mean of the port's EVM value over every entry in
                                // MaxEvmArray; an empty array makes the average 0/0, which is NaN
                                // and never meets the later EVM thresholds.
                                ulong evm_sum = 0;
                                ushort evm_max = 0;
                                foreach (var val in list[i].new_ap_health_data.MaxEvmArray)
                                {
                                    evm_sum += val[j];
                                    if (val[j] > evm_max)
                                        evm_max = val[j];
                                }
                                list[i].ActualAPHealthStatus.EVMMax[j] = evm_max;
                                // EVM values are taken from the new sample alone and do not use
                                // the reference sample.
                                list[i].ActualAPHealthStatus.EVMAverage[j] = (double)evm_sum / list[i].new_ap_health_data.MaxEvmArray.Count();

                                // Invalid-slot and decode-error rates are computed only for master
                                // modules, using the same 16-bit delta and per-minute scaling as
                                // the CRC rate.
                                if (IsAPMasterModule(list[i].ModuleCode))
                                {
                                    if (list[i].new_ap_health_data.APPhyErrors.InvalidApSlotCounter[j] == 0)
                                        list[i].ActualAPHealthStatus.InvalidSlotsPerMinute[j] = 0;
                                    else
                                        list[i].ActualAPHealthStatus.InvalidSlotsPerMinute[j] = (ushort)(Math.Abs((short)(list[i].new_ap_health_data.APPhyErrors.InvalidApSlotCounter[j] - old_element.APPhyErrors.InvalidApSlotCounter[j])) * (60.0 / calc_time.TotalSeconds));

                                    if (list[i].new_ap_health_data.APPhyErrors.DecodeErrors[j] == 0)
                                        list[i].ActualAPHealthStatus.DecodeErrorPerMinute[j] = 0;
                                    else
                                        list[i].ActualAPHealthStatus.DecodeErrorPerMinute[j] = (ushort)(Math.Abs((short)(list[i].new_ap_health_data.APPhyErrors.DecodeErrors[j] - old_element.APPhyErrors.DecodeErrors[j])) * (60.0 / calc_time.TotalSeconds));
                                }
                            }
                        }
                        list[i].old_ap_health_data.Enqueue(list[i].new_ap_health_data.Clone());
                    }
                }


                // Finalizing Rules
                for (int i = 0; i < list.Count; i++)
                {
                    // Second pass: the rules run only when at least one module produced rates in
                    // this call; modules without fresh rates keep their previous values.
                    if (!fill_data)
                        break;

                    //Target goal
                    for (int port = 0; port < 3; port++)
                    {
                        // A port is analysed only above 10 CRC errors per minute. Ports 0, 1 and 2
                        // are logged as IN, OUT and T.
                        if (list[i].ActualAPHealthStatus.ErrorsPerMinute[port] > 10)
                        {
                            double actual_pu_id = 0;

                            // Maps the port to the PU id on that side of the module; the mapping
                            // depends on the module type, and an unmapped port logs a warning and
                            // skips every check for that port.
                            if (IsAP3PortDeviceModule(list[i].ModuleCode))
                            {
                                switch (port)
                                {
                                    case 0: actual_pu_id = list[i].PU0ID; break;
                                    case 1: actual_pu_id = list[i].PUWZWID; break;
                                    case 2: actual_pu_id = list[i].PU1ID; break;
                                    default: CreateLogEntry(LogLevel.Warning, string.Format("There should be no errors at this point: AP id {0} with port {1}", list[i].APIndex, port)); continue;
                                }

                            }
                            else if (IsAPAMasterModule(list[i].ModuleCode) || IsCTEDMasterModule(list[i].ModuleCode))
                            {
                                switch (port)
                                {
                                    case 0: actual_pu_id = list[i].PU0IDReplacement; break;
                                    case 1: actual_pu_id = list[i].PUWZWID; break;
                                    case 2: actual_pu_id = list[i].PU1ID; break;
                                    default: CreateLogEntry(LogLevel.Warning, string.Format("There should be no errors at this point: AP id {0} with port {1}", list[i].APIndex, port)); continue;
                                }
                            }
                            else if (IsAPIMasterModule(list[i].ModuleCode))
                            {
                                // For this master type, port 0 has no PU id and falls to the
                                // warning.
                                switch (port)
                                {
                                    case 1: actual_pu_id = list[i].PU0IDReplacement; break;
                                    case 2: actual_pu_id = list[i].PU1ID; break;
                                    default: CreateLogEntry(LogLevel.Warning, string.Format("There should be no errors at this point: AP id {0} with port {1}", list[i].APIndex, port)); continue;
                                }
                            }
                            else
                            {
                                // Other modules map only ports 0 and 1; port 2 logs the warning.
                                switch (port)
                                {
                                    case 0: actual_pu_id = list[i].PU0ID; break;
                                    case 1: actual_pu_id = list[i].PU1ID; break;
                                    default: CreateLogEntry(LogLevel.Warning, string.Format("There should be no errors at this point: AP id {0} with port {1}", list[i].APIndex, port)); continue;
                                }
                            }

                            // The connected module is the one whose PU0ID or PU1ID equals the
                            // whole number below the port's id: 5 gives Floor(4.9) = 4 and 5.5
                            // gives Floor(5.4) = 5.
                            APModule connect_ap = list.FirstOrDefault(e => e.PU0ID == Math.Floor(actual_pu_id - .1) || e.PU1ID == Math.Floor(actual_pu_id - .1));

                            int connect_index = 0;
                            int own_index = list[i].APIndex;
                            if (connect_ap != null)
                            {
                                // A match on the module itself is only logged; connect_index stays
                                // 0, so the half-PU fallback below is not tried and the EVM rule
                                // still runs.
                                if (connect_ap.APIndex == list[i].APIndex)
                                {
                                    CreateLogEntry(LogLevel.Warning, string.Format("No valid combination found: AP id {0} with port {1}", list[i].APIndex, port));
                                }
                                else
                                {
                                    bool isOnlySuspicion = false;
                                    // The connected module must list this module as a neighbor;
                                    // otherwise connect_index is -1 and the half-PU fallback below
                                    // handles the port.
                                    connect_index = Array.FindIndex(connect_ap.Neighbors, e => e == own_index);
                                    if (connect_index != -1)
                                    {
                                        if (connect_ap.PU0ID == Math.Floor(actual_pu_id - .1))
                                        {
                                            // Which port of the connected module faces this one
                                            // depends on whether its PU0ID and PU1ID are adjacent
                                            // whole numbers and on its module type; that port's
                                            // rate is then compared.
                                            if (Math.Abs(connect_ap.PU0ID - connect_ap.PU1ID) == 1)
                                            {
                                                if (IsAP3PortDeviceModule(connect_ap.ModuleCode))
                                                {
                                                    // If the facing port shows at least own rate minus
                                                    // Max(10, own/3), the errors are treated as only a
                                                    // suspicion on this side. With 60/min the bar is 60
                                                    // - 20 = 40, and with 30/min it is 30 - 10 = 20.
                                                    if (connect_ap.ActualAPHealthStatus.ErrorsPerMinute[(int)APPort.T] >= list[i].ActualAPHealthStatus.ErrorsPerMinute[port] - Math.Max(10, list[i].ActualAPHealthStatus.ErrorsPerMinute[port] / 3))
                                                        isOnlySuspicion = true;
                                                }
                                                else
                                                {
                                                    if (connect_ap.ActualAPHealthStatus.ErrorsPerMinute[(int)APPort.OUT] >= list[i].ActualAPHealthStatus.ErrorsPerMinute[port] - Math.Max(10, list[i].ActualAPHealthStatus.ErrorsPerMinute[port] / 3))
                                                        isOnlySuspicion = true;
                                                }
                                            }
                                            else
                                            {
                                                if (connect_ap.ActualAPHealthStatus.ErrorsPerMinute[(int)APPort.IN] >= list[i].ActualAPHealthStatus.ErrorsPerMinute[port] - Math.Max(10, list[i].ActualAPHealthStatus.ErrorsPerMinute[port] / 3))
                                                    isOnlySuspicion = true;
                                            }
                                        }
                                        else if (connect_ap.PU1ID == Math.Floor(actual_pu_id - .1))
                                        {
                                            if (Math.Abs(connect_ap.PU1ID - connect_ap.PU0ID) == 1)
                                            {
                                                if (connect_ap.ActualAPHealthStatus.ErrorsPerMinute[(int)APPort.IN] >= list[i].ActualAPHealthStatus.ErrorsPerMinute[port] - Math.Max(10, list[i].ActualAPHealthStatus.ErrorsPerMinute[port] / 3))
                                                    isOnlySuspicion = true;
                                            }
                                            else
                                            {
                                                if (IsAP3PortDeviceModule(connect_ap.ModuleCode))
                                                {
                                                    // On a three-port device a PU1ID exactly 0.5 above
                                                    // PUWZWID selects the OUT port; otherwise the T port
                                                    // is compared.
                                                    if (connect_ap.PU1ID - connect_ap.PUWZWID == .5)
                                                    {
                                                        if (connect_ap.ActualAPHealthStatus.ErrorsPerMinute[(int)APPort.OUT] >= list[i].ActualAPHealthStatus.ErrorsPerMinute[port] - Math.Max(10, list[i].ActualAPHealthStatus.ErrorsPerMinute[port] / 3))
                                                            isOnlySuspicion = true;
                                                    }
                                                    else
                                                    {
                                                        if (connect_ap.ActualAPHealthStatus.ErrorsPerMinute[(int)APPort.T] >= list[i].ActualAPHealthStatus.ErrorsPerMinute[port] - Math.Max(10, list[i].ActualAPHealthStatus.ErrorsPerMinute[port] / 3))
                                                            isOnlySuspicion = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (connect_ap.ActualAPHealthStatus.ErrorsPerMinute[(int)APPort.OUT] >= list[i].ActualAPHealthStatus.ErrorsPerMinute[port] - Math.Max(10, list[i].ActualAPHealthStatus.ErrorsPerMinute[port] / 3))
                                                        isOnlySuspicion = true;
                                                }
                                            }

                                        }
                                        // A suspicion skips the rest of this port, including the
                                        // EVM flag and the system-error checks.
                                        if (isOnlySuspicion)
                                            continue;
                                    }
                                }
                            }

                            // Reached when no module matched the whole-number lookup, or when the
                            // match does not list this module as a neighbor.
                            if (connect_ap == null || connect_index == -1)
                            {
                                // special case (e.g. half PU on module)
                                if (actual_pu_id == Math.Floor(actual_pu_id))
                                {
                                    // Only a whole-number PU id is retried: the module whose
                                    // PUWZWID or PU0IDReplacement is 0.5 below, so id 5 looks for
                                    // 4.5.
                                    connect_ap = list.FirstOrDefault(e => e.PUWZWID == actual_pu_id - .5 || e.PU0IDReplacement == actual_pu_id - .5);

                                    if (connect_ap == null)
                                    {
                                        CreateLogEntry(LogLevel.Warning, string.Format("No presuccesor found - this should be checked: AP id {0} with port {1}", list[i].APIndex, port));
                                    }
                                    else if (connect_ap.APIndex == list[i].APIndex)
                                    {
                                        CreateLogEntry(LogLevel.Warning, string.Format("Presuccesor is same module - this should be checked: AP id {0} with port {1}", list[i].APIndex, port));
                                    }
                                    else
                                    {
                                        bool not_found = false;
                                        connect_index = Array.FindIndex(connect_ap.Neighbors, e => e == own_index);
                                        if (connect_index != -1)
                                        {
                                            if (connect_ap.PUWZWID == actual_pu_id - .5)
                                            {
                                                if (IsAPAMasterModule(connect_ap.ModuleCode) || IsCTEDMasterModule(connect_ap.ModuleCode))
                                                {
                                                    // A matching master with no -1 entry in its
                                                    // Neighbors is replaced by the module whose PU1ID is
                                                    // one below this port's id; if none exists, a
                                                    // warning is logged and the comparison is skipped.
                                                    if (Array.FindIndex(connect_ap.Neighbors, e => e == -1) == -1)
                                                    {
                                                        connect_ap = list.FirstOrDefault(e => e.PU1ID == actual_pu_id - 1);
                                                        if (connect_ap == null)
                                                        {
                                                            CreateLogEntry(LogLevel.Warning, string.Format("Presuccesor not found for missing WZW PU - this should be checked: AP id {0} with port {1}", list[i].APIndex, port));
                                                        }
                                                    }
                                                }
                                                // Same threshold as above, Max(10, own/3) below own
                                                // rate, applied to the OUT port of the module found.
                                                if (connect_ap != null && connect_ap.ActualAPHealthStatus.ErrorsPerMinute[(int)APPort.OUT] >= list[i].ActualAPHealthStatus.ErrorsPerMinute[port] - Math.Max(10, list[i].ActualAPHealthStatus.ErrorsPerMinute[port] / 3))
                                                    not_found = true;
                                            }
                                            else
                                            {
                                                // A match through PU0IDReplacement compares the IN
                                                // port on these master types and the OUT port on
                                                // others.
                                                if (IsAPAMasterModule(connect_ap.ModuleCode) || IsCTEDMasterModule(connect_ap.ModuleCode))
                                                {
                                                    if (connect_ap.ActualAPHealthStatus.ErrorsPerMinute[(int)APPort.IN] >= list[i].ActualAPHealthStatus.ErrorsPerMinute[port] - Math.Max(10, list[i].ActualAPHealthStatus.ErrorsPerMinute[port] / 3))
                                                        not_found = true;
                                                }
                                                else
                                                {
                                                    if (connect_ap.ActualAPHealthStatus.ErrorsPerMinute[(int)APPort.OUT] >= list[i].ActualAPHealthStatus.ErrorsPerMinute[port] - Math.Max(10, list[i].ActualAPHealthStatus.ErrorsPerMinute[port] / 3))
                                                        not_found = true;
                                                }
                                            }
                                            // When the connected module shows comparable errors,
                                            // the port is skipped like a suspicion above.
                                            if (not_found)
                                                continue;
                                        }
                                        else if(connect_index == -1)
                                        {
                                            CreateLogEntry(LogLevel.Warning, string.Format("This case is not good and should be checked: AP id {0} with port {1}", list[i].APIndex, port));
                                        }
                                    }
                                }
                            }

                            // Safety rule - EVM changes are immediately setting the error flag
                            if (list[i].ActualAPHealthStatus.EVMMax[port] >= 98 || list[i].ActualAPHealthStatus.EVMAverage[port] >= 95)
                            {
                                // The flag is set on both the port and the module; the OR keeps
                                // any flags already present, such as LostError.
                                list[i].ActualAPHealthStatus.ErrorProbabilty[port] |= APHealthPossibilityErrorType.ProbableError;
                                list[i].ActualAPHealthStatus.ModuleErrorProbabilty |= APHealthPossibilityErrorType.ProbableError;

                                ushort ap_index = list[i].APIndex;
                                TimeSpan time = list[i].new_ap_health_data.EllapsedTime;
                                // A log entry is suppressed if a matching error for this module
                                // and port was recorded within the last 60 s of uptime. That check
                                // matches ProbableError, the same type as the entry added below.
                                if (occuredErrors.FirstOrDefault(e => e.APIndex == ap_index && (int)e.APPort == port && e.ErrorPossibilityType == APHealthPossibilityErrorType.ProbableError && e.ErrorType == APHealthErrorType.DeviceError && time - e.Time <= new TimeSpan(0, 0, 60)) == null)
                                {
                                    CreateLogEntry(LogLevel.Info, string.Format("[Health Analysis] Probable error (red) - Module ID={0} Port={1} Errors/min={2} MaxEvm={3} AvgEvm={4:0.0}  Uptime={5}s",
                                        list[i].APIndex, port == 0 ? "IN" : port == 1 ? "OUT" : "T", list[i].ActualAPHealthStatus.ErrorsPerMinute[port],
                                        list[i].ActualAPHealthStatus.EVMMax[port], list[i].ActualAPHealthStatus.EVMAverage[port], list[i].new_ap_health_data.EllapsedTime.TotalSeconds));
                                    AddFlowDocumentEntry(string.Format("Info: Probable error (red) - Module ID={0} Port={1} Errors/min={2} MaxEvm={3} AvgEvm={4:0.0} Uptime={5}s",
                                        list[i].APIndex, port == 0 ? "IN" : port == 1 ? "OUT" : "T", list[i].ActualAPHealthStatus.ErrorsPerMinute[port],
                                        list[i].ActualAPHealthStatus.EVMMax[port], list[i].ActualAPHealthStatus.EVMAverage[port], list[i].new_ap_health_data.EllapsedTime.TotalSeconds), Brushes.Red);
                                    occuredErrors.Add(new APHealthErrorOccured(ap_index, (APPort)port, APHealthPossibilityErrorType.ProbableError, time, APHealthErrorType.DeviceError));
                                }

                                // The status counts as changed even when the log entry was
                                // suppressed as a duplicate.
                                xStatusChanged = true;
                            }
                        }

                        // System error
                        if (IsAPMasterModule(list[i].ModuleCode))
                        {
                            // Master modules only: more than 90 invalid slots per minute on a port
                            // is reported as a probable system error, deduplicated per module and
                            // port within 60 s of uptime.
                            if (list[i].ActualAPHealthStatus.InvalidSlotsPerMinute[port] > 90)
                            {
                                ushort ap_index = list[i].APIndex;
                                TimeSpan time = list[i].new_ap_health_data.EllapsedTime;
                                if (occuredErrors.FirstOrDefault(e => e.APIndex == ap_index && (int)e.APPort == port && e.ErrorPossibilityType == APHealthPossibilityErrorType.ProbableError && e.ErrorType == APHealthErrorType.SystemError && time - e.Time <= new TimeSpan(0, 0, 60)) == null)
                                {
                                    CreateLogEntry(LogLevel.Info, string.Format("[Health Analysis] Probable system error - AP-Master ID={0} Port={1} SystemErrors[Inv]/min={2} Uptime={3}s",
                                        list[i].APIndex, port == 0 ? "IN" : port == 1 ? "OUT" : "T", list[i].ActualAPHealthStatus.InvalidSlotsPerMinute[port], list[i].new_ap_health_data.EllapsedTime.TotalSeconds));
                                    AddFlowDocumentEntry(string.Format("Info: Probable system error - AP-Master ID={0} Port={1} SystemErrors[Inv]/min={2} Uptime={3}s",
                                        list[i].APIndex, port == 0 ? "IN" : port == 1 ? "OUT" : "T", list[i].ActualAPHealthStatus.InvalidSlotsPerMinute[port], list[i].new_ap_health_data.EllapsedTime.TotalSeconds), Brushes.Red);
                                    occuredErrors.Add(new APHealthErrorOccured(ap_index, (APPort)port, APHealthPossibilityErrorType.ProbableError, time, APHealthErrorType.SystemError));
                                }

                                xStatusChanged = true;
                            }
                            // More than 200 decode errors per minute is also reported as a system
                            // error. It shares the SystemError dedup key with the invalid-slot
                            // rule, so one of the two can hide the other's log entry within the
                            // same 60 s.
                            if (list[i].ActualAPHealthStatus.DecodeErrorPerMinute[port] > 200)
                            {
                                ushort ap_index = list[i].APIndex;
                                TimeSpan time = list[i].new_ap_health_data.EllapsedTime;
                                if (occuredErrors.FirstOrDefault(e => e.APIndex == ap_index && (int)e.APPort == port && e.ErrorPossibilityType == APHealthPossibilityErrorType.ProbableError && e.ErrorType == APHealthErrorType.SystemError && time - e.Time <= new TimeSpan(0, 0, 60)) == null)
                                {
                                    CreateLogEntry(LogLevel.Info, string.Format("[Health Analysis] Probable system error - AP-Master ID={0} Port={1} SystemErrors[Dec]/min={2} Uptime={3}s",
                                        list[i].APIndex, port == 0 ? "IN" : port == 1 ? "OUT" : "T", list[i].ActualAPHealthStatus.DecodeErrorPerMinute[port], list[i].new_ap_health_data.EllapsedTime.TotalSeconds));
                                    AddFlowDocumentEntry(string.Format("Info: Probable system error - AP-Master ID={0} Port={1} SystemErrors[Dec]/min={2} Uptime={3}s",
                                        list[i].APIndex, port == 0 ? "IN" : port == 1 ? "OUT" : "T", list[i].ActualAPHealthStatus.DecodeErrorPerMinute[port], list[i].new_ap_health_data.EllapsedTime.TotalSeconds), Brushes.Red);
                                    occuredErrors.Add(new APHealthErrorOccured(ap_index, (APPort)port, APHealthPossibilityErrorType.ProbableError, time, APHealthErrorType.SystemError));
                                }

                                xStatusChanged = true;
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Any exception ends the whole analysis for this call and is only logged; flags
                // and rates set before the failure remain, and xStatusChanged keeps its value.
                CreateLogEntry(LogLevel.Error, "Exception occured: " + e.Message);
            }
        }

        /// <summary>
        /// Copies buffered values from temp_update_values_old onto APList by position, so entry i
        /// belongs to module i; extended also copies the voltages and ASIC temperature.
        /// </summary>
        private void UpdateValuesDispatcher(bool extended)
        {
            // Holding the lock on the buffer makes any other code that locks the same array wait
            // until the copy is complete.
            lock (temp_update_values_old)
            {
                // Only indexes present in both collections are copied, so a shorter buffer or a
                // shorter list leaves the extra entries untouched.
                for (int i = 0; i < Math.Min(APList.Count, temp_update_values_old.Length); i++)
                {
                    if (temp_update_values_old[i].valid)
                    {
                        // Voltage and temperature values are copied only on extended updates;
                        // every other field below is copied on every call.
                        if (extended)
                        {
                            APList[i].UElsen = temp_update_values_old[i].uelsen;
                            APList[i].ULoad = temp_update_values_old[i].uload;
                            APList[i].AsicTemperature = temp_update_values_old[i].asic_temp;
                        }

                        // An empty uptime string leaves the module's previous uptime in place.
                        if (temp_update_values_old[i].uptime != "")
                            APList[i].Uptime = temp_update_values_old[i].uptime;

                        // Only the first three counters are copied, into a new array; a null or
                        // shorter array leaves the old value in place.
                        if (temp_update_values_old[i].crc_error != null && temp_update_values_old[i].crc_error.Length >= 3)
                            APList[i].CRCFailures = new ushort[] { temp_update_values_old[i].crc_error[0], temp_update_values_old[i].crc_error[1], temp_update_values_old[i].crc_error[2] };

                        // Decode, protocol, invalid-slot and slot counters are copied only for
                        // modules with ExtendedCRC set, each under the same rule of at least three
                        // entries.
                        if (APList[i].ExtendedCRC)
                        {
                            if (temp_update_values_old[i].decode_error != null && temp_update_values_old[i].decode_error.Length >= 3)
                                APList[i].DecodeErrorCounter = new ushort[] { temp_update_values_old[i].decode_error[0], temp_update_values_old[i].decode_error[1], temp_update_values_old[i].decode_error[2] };

                            if (temp_update_values_old[i].protocol_error != null && temp_update_values_old[i].protocol_error.Length >= 3)
                                APList[i].ProtocolErrorCounter = new ushort[] { temp_update_values_old[i].protocol_error[0], temp_update_values_old[i].protocol_error[1], temp_update_values_old[i].protocol_error[2] };

                            if (temp_update_values_old[i].inv_slot_counter != null && temp_update_values_old[i].inv_slot_counter.Length >= 3)
                                APList[i].InvalidApSlotCounter = new ushort[] { temp_update_values_old[i].inv_slot_counter[0], temp_update_values_old[i].inv_slot_counter[1], temp_update_values_old[i].inv_slot_counter[2] };

                            if (temp_update_values_old[i].slot_counter != null && temp_update_values_old[i].slot_counter.Length >= 3)
                                APList[i].SlotCounter = new uint[] { temp_update_values_old[i].slot_counter[0], temp_update_values_old[i].slot_counter[1], temp_update_values_old[i].slot_counter[2] };
                        }

                        // The link information is rebuilt as a new collection from the buffered
                        // entries, so the module does not share the buffer's collection object.
                        if (temp_update_values_old[i].link_info != null)
                            APList[i].LinkInformation = new ObservableCollection<LinkInformation>(temp_update_values_old[i].link_info.ToList());
                    }
                }
            }
        }
        #endregion
    }
}

/*
 * Models for link-health tracking, with three entries per quantity. APHealthAnalysis is a snapshot
 * of physical-layer counters, elapsed time, EVM maxima and diagnostic state. APHealthSum pairs an
 * old and a new snapshot with an APHealthStatus, which holds three-slot error and EVM arrays plus
 * error probabilities for display. Clone copies only the first three entries of each counter
 * array. In APHealthStatus, only the two probability properties notify a bound view.
 */
using System;
using System.Collections.Generic;
using AP_Tool.ObjectModels;
using AP_Tool.ViewModels;
using Json_Handling;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using static System.Decimal;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AP_Tool.ObjectModels
{
    public class APHealthAnalysis
    {
        public APHealthAnalysis()
        {
            _max_evm_array = new List<ushort[]>();
            APPhyErrors = new APPhyErrors();
            DiagState = new DiagStateT();
        }
        /// <summary>
        /// Stores the given counters and EVM list as references; nothing is copied here.
        /// </summary>
        public APHealthAnalysis(TimeSpan ellapsed_time, APPhyErrors errors, List<ushort[]> evm_list, DiagStateT diag_state)
        {
            EllapsedTime = ellapsed_time;
            APPhyErrors = errors;
            MaxEvmArray = evm_list;
            DiagState = diag_state;
        }
        /// <summary>
        /// Deep-copies the four counter arrays, three entries each; a null or shorter source leaves
        /// that clone array at zeros. The EVM list is the same instance in both objects, and
        /// DiagState is passed on as is.
        /// </summary>
        public APHealthAnalysis Clone()
        {
            APPhyErrors error = new APPhyErrors();
            // A source array of length 5 still contributes only indices 0 to 2.
            if ((_ap_phy_errors.CRCErrors != null) && (_ap_phy_errors.CRCErrors.Length >= 3))
            {
                Array.Copy(_ap_phy_errors.CRCErrors, error.CRCErrors, 3);
            }
            if ((_ap_phy_errors.DecodeErrors != null) && (_ap_phy_errors.DecodeErrors.Length >= 3))
            {
                Array.Copy(_ap_phy_errors.DecodeErrors, error.DecodeErrors, 3);
            }
            if ((_ap_phy_errors.InvalidApSlotCounter != null) && (_ap_phy_errors.InvalidApSlotCounter.Length >= 3))
            {
                Array.Copy(_ap_phy_errors.InvalidApSlotCounter, error.InvalidApSlotCounter, 3);
            }
            if ((_ap_phy_errors.ProtocolErrors != null) && (_ap_phy_errors.ProtocolErrors.Length >= 3))
            {
                Array.Copy(_ap_phy_errors.ProtocolErrors, error.ProtocolErrors, 3);
            }
            APHealthAnalysis cloned_object = new APHealthAnalysis(_ellapsedTime, error, _max_evm_array, _diag_state);
            return cloned_object;
        }
        private TimeSpan _ellapsedTime;
        public TimeSpan EllapsedTime
        {
            get { return _ellapsedTime; }
            set { _ellapsedTime = value; }
        }

        private APPhyErrors _ap_phy_errors;
        public APPhyErrors APPhyErrors
        {
            get { return _ap_phy_errors; }
            set { _ap_phy_errors = value; }
        }

        private List<ushort[]> _max_evm_array;
        public List<ushort[]> MaxEvmArray
        {
            get { return _max_evm_array; }
            set
            {
                // Equals on lists compares references, so only the same instance is skipped;
                // nothing is notified either way.
                if (!Equals(_max_evm_array, value))
                {
                    _max_evm_array = value;
                }
            }
        }

        private DiagStateT _diag_state;
        public DiagStateT DiagState
        {
            get { return _diag_state; }
            set
            {
                if (!Equals(_diag_state, value))
                {
                    _diag_state = value;
                }
            }
        }
    }

    /// <summary>
    /// Only ErrorProbabilty and ModuleErrorProbabilty raise change notifications. A view is not
    /// told when any array below, or an element in it, changes.
    /// </summary>
    public class APHealthStatus : ObservableObject
    {
        public APHealthStatus()
        {
            // Three entries, one per slot of the arrays below, all starting at NoError.
            ErrorProbabilty = new ObservableCollection<APHealthPossibilityErrorType>()
                { APHealthPossibilityErrorType.NoError, APHealthPossibilityErrorType.NoError, APHealthPossibilityErrorType.NoError };
            ErrorsPerMinute = new ushort[3];
            InvalidSlotsPerMinute = new ushort[3];
            DecodeErrorPerMinute = new ushort[3];
            ProtocolErrorPerMinute = new ushort[3];
            EVMMax = new ushort[3];
            EVMAverage = new double[3];
            ModuleErrorProbabilty = APHealthPossibilityErrorType.NoError;
        }
        private ObservableCollection<APHealthPossibilityErrorType> error_probabilty;

        public ObservableCollection<APHealthPossibilityErrorType> ErrorProbabilty
        {
            get { return error_probabilty; }
            set { 
                // The notification fires on every set, even when the value has not changed.
                if (!Equals(error_probabilty, value))
                {
                    error_probabilty = value;
                }
                OnPropertyChanged(nameof(ErrorProbabilty));
            }
        }

        private APHealthPossibilityErrorType _module_error_probabilty;

        public APHealthPossibilityErrorType ModuleErrorProbabilty
        {
            get { return _module_error_probabilty; }
            set { 
                // A single module-wide value, kept beside the three per-slot entries.
                if (!Equals(_module_error_probabilty, value))
                {
                    _module_error_probabilty = value;
                }
                OnPropertyChanged(nameof(ModuleErrorProbabilty));
            }
        }
        private ushort[] _errors_per_minute;
        public ushort[] ErrorsPerMinute
        {
            get { return _errors_per_minute; }
            set { 
                // Reference comparison: assigning the same array does nothing, while a different
                // array with equal contents is still stored.
                if (!Equals(_errors_per_minute, value))
                {
                    _errors_per_minute = value;
                }
            }
        }

        private ushort[] _inv_slots_per_minute;
        public ushort[] InvalidSlotsPerMinute
        {
            get { return _inv_slots_per_minute; }
            set { 
                if (!Equals(_inv_slots_per_minute, value))
                {
                    _inv_slots_per_minute = value;
                }
            }
        }

        private ushort[] _decode_error_per_minute;
        public ushort[] DecodeErrorPerMinute
        {
            get { return _decode_error_per_minute; }
            set { 
                if (!Equals(_decode_error_per_minute, value))
                {
                    _decode_error_per_minute = value;
                }
            }
        }

        private ushort[] _protocol_error_per_minute;
        public ushort[] ProtocolErrorPerMinute
        {
            get { return _protocol_error_per_minute; }
            set {
                if (!Equals(_protocol_error_per_minute, value))
                {
                    _protocol_error_per_minute = value;
                }
            }
        }


        private ushort[] _evm_max;
        public ushort[] EVMMax
        {
            get { return _evm_max; }
            set
            {
                if (!Equals(_evm_max, value))
                {
                    _evm_max = value;
                }
            }
        }

        private double[] _evm_average;
        public double[] EVMAverage
        {
            get { return _evm_average; }
            set
            {
                if (!Equals(_evm_average, value))
                {
                    _evm_average = value;
                }
            }
        }
    }
    /// <summary>
    /// Bundles two snapshots and a status, all created non-null by the constructor; the public
    /// fields can be replaced directly.
    /// </summary>
    public class APHealthSum  
    {
        public APHealthSum()
        {
            old_ap_health_data = new APHealthAnalysis();
            new_ap_health_data = new APHealthAnalysis();
            status = new APHealthStatus();
        }
        public APHealthAnalysis old_ap_health_data;

        public APHealthAnalysis new_ap_health_data;

        public APHealthStatus status;
    }
}

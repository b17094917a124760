/*
 * Holds one set of per-port status values as a bindable object: eleven single-byte fields and
 * eight 32-bit unsigned counters. Each value is exposed through a property whose setter stores it
 * and raises PropertyChanged only when it differs from the stored one. Values arrive either all at
 * once through the long constructor or one at a time through the setters. An existing instance can
 * therefore be updated in place, and bound views refresh only the properties that changed. No
 * value is checked or converted.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Derives from ObservableObject so the setters can call OnPropertyChanged, which raises the
    /// INotifyPropertyChanged.PropertyChanged event.
    /// </summary>
    public class IOLPortStatusExtended : ObservableObject
    {
        /// <summary>
        /// Byte backing fields hold 0 to 255. Inside this class, each field is written only by its
        /// property setter, so the field and the property always agree.
        /// </summary>
        private byte _structure_revision;
        private byte _port_number;
        private byte _iol_chip_number;
        private byte _cce4510_version_number;
        private byte _port_mode;
        private byte _port_phase;
        private byte _mdl_ph_state;
        private byte _mdl_meh_state;
        private byte _cce_mode;
        private byte _cce_status;
        private byte _cce_miso_nibble;
        /// <summary>
        /// Counter backing fields are uint (0 to 4294967295). The class does no arithmetic on them,
        /// so any wrapping or resetting happens wherever the values are produced.
        /// </summary>
        private uint _frame_counter;
        private uint _tout_counter;
        private uint _noresp_counter;
        private uint _ct_error_counter;
        private uint _frame_counter_second;
        private uint _delay_start_parameter;
        private uint _device_trdl;
        private uint _wurq_counter;

        /// <summary>
        /// Leaves every field at zero and raises no notifications, for callers that fill the
        /// properties afterwards.
        /// </summary>
        public IOLPortStatusExtended() { }

        /// <summary>
        /// Parameter order differs from field order, so positional callers must follow this list.
        /// For example, the sixth argument is _mdl_meh_state_, the twelfth is FrameCounter and the
        /// sixteenth is NoRespCounter. The last three parameters default to 0, so a call with
        /// sixteen values leaves DelayStartParameter, DeviceTrdl and WURQCounter at zero.
        /// </summary>
        public IOLPortStatusExtended(byte _structure_revision_, byte _port_number_, byte _iol_chip_number_,
            byte _cce4510_version_number_, byte _port_mode_, byte _mdl_meh_state_, byte _mdl_ph_state_, byte _port_phase_,
            byte _cce_mode_, byte _cce_status_, byte _cce_miso_nibble_, uint _frame_counter_, uint _tout_counter_,
            uint _ct_error_counter_, uint _frame_counter_second_, uint _no_resp_counter_, uint _delay_start_parameter_ = 0x00000000,
            uint _device_trdl_ = 0x00000000, uint _wurq_counter_ = 0x00000000)
        {
            // Assigns through the properties rather than the fields, so each non-zero value raises
            // PropertyChanged. No handler can subscribe before the constructor returns, so these
            // events reach no one.
            StructureRevision = _structure_revision_;
            PortNumber = _port_number_;
            IOLChipNumber = _iol_chip_number_;
            CCE4510VersionNumber = _cce4510_version_number_;
            PortMode = _port_mode_;
            // Matched by name, not position: MDLMEHState takes the sixth parameter even though its
            // field is declared after _mdl_ph_state.
            MDLMEHState = _mdl_meh_state_;
            MDLPHState = _mdl_ph_state_;
            PortPhase = _port_phase_;
            CCEMode = _cce_mode_;
            CCEStatus = _cce_status_;
            CCEMISONibble = _cce_miso_nibble_;
            FrameCounter = _frame_counter_;
            TOutCounter = _tout_counter_;
            CTErrorCounter = _ct_error_counter_;
            FrameCounterSecond = _frame_counter_second_;
            NoRespCounter = _no_resp_counter_;
            DelayStartParameter = _delay_start_parameter_;
            DeviceTrdl = _device_trdl_;
            WURQCounter = _wurq_counter_;
        }

        /// <summary>
        /// Every property below follows this pattern: the getter returns the backing field, and the
        /// setter writes the field and notifies only on a change.
        /// </summary>
        public byte StructureRevision
        {
            get => _structure_revision;
            set
            {
                // The equality guard suppresses redundant events. Setting 3 when the value is
                // already 3 raises nothing; changing 3 to 4 stores 4 and raises exactly one event.
                if (_structure_revision != value)
                {
                    _structure_revision = value;
                    // The field is written before notifying because handlers run synchronously
                    // inside this call and read the new value. nameof keeps the event name in step
                    // with a rename.
                    OnPropertyChanged(nameof(StructureRevision));
                }
            }
        }

        public byte PortNumber
        {
            get => _port_number;
            set
            {
                if (_port_number != value)
                {
                    _port_number = value;
                    OnPropertyChanged(nameof(PortNumber));
                }
            }
        }

        public byte IOLChipNumber
        {
            get => _iol_chip_number;
            set
            {
                if (_iol_chip_number != value)
                {
                    _iol_chip_number = value;
                    OnPropertyChanged(nameof(IOLChipNumber));
                }
            }
        }


        public byte CCE4510VersionNumber
        {
            get => _cce4510_version_number;
            set
            {
                if (_cce4510_version_number != value)
                {
                    _cce4510_version_number = value;
                    OnPropertyChanged(nameof(CCE4510VersionNumber));
                }
            }
        }
        public byte PortMode
        {
            get => _port_mode;
            set
            {
                if (_port_mode != value)
                {
                    _port_mode = value;
                    OnPropertyChanged(nameof(PortMode));
                }
            }
        }

        public byte PortPhase
        {
            get => _port_phase;
            set
            {
                if (_port_phase != value)
                {
                    _port_phase = value;
                    OnPropertyChanged(nameof(PortPhase));
                }
            }
        }

        public byte MDLPHState
        {
            get => _mdl_ph_state;
            set
            {
                if (_mdl_ph_state != value)
                {
                    _mdl_ph_state = value;
                    OnPropertyChanged(nameof(MDLPHState));
                }
            }
        }

        public byte MDLMEHState
        {
            get => _mdl_meh_state;
            set
            {
                if (_mdl_meh_state != value)
                {
                    _mdl_meh_state = value;
                    OnPropertyChanged(nameof(MDLMEHState));
                }
            }
        }

        public byte CCEMode
        {
            get => _cce_mode;
            set
            {
                if (_cce_mode != value)
                {
                    _cce_mode = value;
                    OnPropertyChanged(nameof(CCEMode));
                }
            }
        }

        public byte CCEStatus
        {
            get => _cce_status;
            set
            {
                if (_cce_status != value)
                {
                    _cce_status = value;
                    OnPropertyChanged(nameof(CCEStatus));
                }
            }
        }

        public byte CCEMISONibble
        {
            get => _cce_miso_nibble;
            set
            {
                if (_cce_miso_nibble != value)
                {
                    _cce_miso_nibble = value;
                    OnPropertyChanged(nameof(CCEMISONibble));
                }
            }
        }

        /// <summary>
        /// Counters use the same guard, so writing FrameCounter 1200 twice in a row raises at most
        /// once.
        /// </summary>
        public uint FrameCounter
        {
            get => _frame_counter;
            set
            {
                if(_frame_counter != value)
                {
                    _frame_counter = value;
                    OnPropertyChanged(nameof(FrameCounter));
                }
            }
        }

        public uint TOutCounter
        {
            get => _tout_counter;
            set
            {
                if(_tout_counter != value)
                {
                    _tout_counter = value;
                    OnPropertyChanged(nameof(TOutCounter));
                }
            }
        }

        public uint NoRespCounter
        {
            get => _noresp_counter;
            set
            {
                if(_noresp_counter != value)
                {
                    _noresp_counter = value;
                    OnPropertyChanged(nameof(NoRespCounter));
                }
            }
        }

        public uint CTErrorCounter
        {
            get => _ct_error_counter;
            set
            {
                if(_ct_error_counter != value)
                {
                    _ct_error_counter = value;
                    OnPropertyChanged(nameof(CTErrorCounter));
                }
            }
        }

        public uint FrameCounterSecond
        {
            get => _frame_counter_second;
            set
            {
                if(_frame_counter_second != value)
                {
                    _frame_counter_second = value;
                    OnPropertyChanged(nameof(FrameCounterSecond));
                }
            }
        }

        /// <summary>
        /// Stays 0 unless passed to the constructor or set here, because its constructor parameter
        /// is optional.
        /// </summary>
        public uint DelayStartParameter
        {
            get => _delay_start_parameter;
            set
            {
                if(_delay_start_parameter != value)
                {
                    _delay_start_parameter = value;
                    OnPropertyChanged(nameof(DelayStartParameter));
                }
            }
        }

        public uint DeviceTrdl
        {
            get => _device_trdl;
            set
            {
                if(_device_trdl != value)
                {
                    _device_trdl = value;
                    OnPropertyChanged(nameof(DeviceTrdl));
                }
            }
        }

        public uint WURQCounter
        {
            get => _wurq_counter;
            set
            {
                if(_wurq_counter != value)
                {
                    _wurq_counter = value;
                    // The event carries only the property name, not the old or new value, so
                    // handlers read WURQCounter to get the new count.
                    OnPropertyChanged(nameof(WURQCounter));
                }
            }
        }
    }
}

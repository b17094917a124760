/*
 * Keeps six diagnostic flags and a packed status byte in sync in both directions. Setting a flag
 * rewrites its bit in Complete, and setting Complete re-derives all six flags from its bits. The
 * two setters call each other, and the loop ends only because every setter returns early when the
 * new value equals the stored one. Bits 0 to 3 map to Info, Maintenance, Warning and Error, bit 6
 * to Present and bit 7 to Changed. Bits 4 and 5 are kept in Complete but have no flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace AP_Tool.ObjectModels
{
    public class DiagStateT : ObservableObject
    {
        private bool _info;

        private bool _maintenance;

        private bool _warning;

        private bool _error;

        private bool _present;

        private bool _changed;

        private byte _complete;

        /// <summary>
        /// The fields start false and 0, so only Present actually changes here, and it sets bit 6.
        /// Complete therefore ends as 0b01000000, which is 64.
        /// </summary>
        public DiagStateT()
        {
            Info = false;
            Maintenance = false;
            Warning = false;
            Error = false;
            Present = true;
            Changed = false;
        }

        public bool Info
        {
            get
            {
                return _info;
            }
            set
            {
                // The equality check ends the recursion: Complete's setter writes back the same
                // value, and this setter returns at once.
                if (value != _info)
                {
                    _info = value;

                    // The mask clears bit 0 and then ORs the new flag into it. For example,
                    // Complete 0b01000000 with Info = true becomes 0b01000001. Complete's
                    // PropertyChanged fires before Info's.
                    Complete = (byte)((Complete & 0b11111110) | Convert.ToByte(_info));

                    OnPropertyChanged(nameof(Info));
                }
            }
        }

        public bool Maintenance
        {
            get
            {
                return _maintenance;
            }
            set
            {
                if (value != _maintenance)
                {
                    _maintenance = value;

                    Complete = (byte)((Complete & 0b11111101) | (Convert.ToByte(_maintenance) << 1));

                    OnPropertyChanged(nameof(Maintenance));
                }
            }
        }

        public bool Warning
        {
            get
            {
                return _warning;
            }
            set
            {
                if (value != _warning)
                {
                    _warning = value;

                    Complete = (byte)((Complete & 0b11111011) | (Convert.ToByte(_warning) << 2));

                    OnPropertyChanged(nameof(Warning));
                }
            }
        }

        public bool Error
        {
            get
            {
                return _error;
            }
            set
            {
                if (value != _error)
                {
                    _error = value;

                    Complete = (byte)((Complete & 0b11110111) | (Convert.ToByte(_error) << 3));

                    OnPropertyChanged(nameof(Error));
                }
            }
        }

        public bool Present
        {
            get
            {
                return _present;
            }
            set
            {
                if (value != _present)
                {
                    _present = value;

                    // The flags skip bits 4 and 5 and jump to bit 6, so the mask 0b10111111 leaves
                    // those unmapped bits as they were.
                    Complete = (byte)((Complete & 0b10111111) | (Convert.ToByte(_present) << 6));

                    OnPropertyChanged(nameof(Present));
                }
            }
        }

        public bool Changed
        {
            get
            {
                return _changed;
            }
            set
            {
                if (value != _changed)
                {
                    _changed = value;

                    Complete = (byte)((Complete & 0b01111111) | (Convert.ToByte(_changed) << 7));

                    OnPropertyChanged(nameof(Changed));
                }
            }
        }

        public byte Complete
        {
            get
            {
                return _complete;
            }
            set
            {
                if (value != _complete)
                {
                    // The field is stored before the flag setters run. When each flag writes its
                    // bit back to Complete, that value already equals _complete, so the nested
                    // call does nothing.
                    _complete = value;

                    // For example, 0b10000101 (133) gives Info, Warning and Changed true, and
                    // Maintenance, Error and Present false. Only flags that differ from their
                    // current value raise their own notifications.
                    Info = Convert.ToBoolean(Complete & 1);
                    Maintenance = Convert.ToBoolean((Complete & (1 << 1)) >> 1);
                    Warning = Convert.ToBoolean((Complete & (1 << 2)) >> 2);
                    Error = Convert.ToBoolean((Complete & (1 << 3)) >> 3);
                    Present = Convert.ToBoolean((Complete & (1 << 6)) >> 6);
                    Changed = Convert.ToBoolean((Complete & (1 << 7)) >> 7);

                    // All flag notifications from this assignment fire before Complete's own
                    // notification.
                    OnPropertyChanged(nameof(Complete));
                }
            }
        }
    }
}

/*
 * Holds link diagnostics and decodes them from a raw byte block whose length decides how many
 * fields it carries. The byte constructor scales most gain and quality bytes to whole percentages
 * with integer division and reads 16-bit counters low byte first. It sets Version to the highest
 * layout level the array is long enough for. Every property raises a change notification so the
 * object can be bound directly, while the other constructors only store the values they are given.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Linq;

namespace AP_Tool.ObjectModels
{
    public class LinkInformation : ObservableObject
    {
        private ushort _agc = 0;
        private ushort _max_evm = 0;
        private ushort _avg_evm = 0;
        private ushort _dc_gain = 0;
        private ushort _ac_gain = 0;
        private ushort _agc_mingain = 0;
        private ushort _agc_maxgain = 0;
        private ushort _evm_max_cnt = 0;
        private byte _port_mode = 0;
        private byte _link_state = 0;
        private ushort _port_mode_changes = 0;
        private ushort _link_state_changes = 0;
        private ushort _gain_error = 0;
        private byte _tx_fifo_max_gain = 0;
        private byte _tx_fifo_min_gain = 0;
        private ushort _soft_reset_counter = 0;
        private ushort _hard_reset_counter = 0;

        private byte _version = 0;

        /// <summary>
        /// The last three fields are set directly, skipping notifications; all other fields keep
        /// their zero initializers.
        /// </summary>
        public LinkInformation()
        {
            AGC = 0;
            MaxEvm = 0;
            AvgEvm = 0;
            DC_Gain = 0;
            AC_Gain = 0;

            _agc_mingain = 0;
            _agc_maxgain = 0;
            _evm_max_cnt = 0;
        }

        /// <summary>
        /// Values are stored as given, not scaled; every other field, Version included, stays zero.
        /// </summary>
        public LinkInformation(ushort agc, ushort dc_gain, ushort ac_gain)
        {
            AGC = agc;
            DC_Gain = dc_gain;
            AC_Gain = ac_gain;
        }

        public LinkInformation(byte[] rawData)
        {
            // The base block needs at least 11 bytes, and a shorter array leaves every value at
            // zero. Version stays zero both then and for arrays of 11 to 33 bytes.
            if (rawData.Count() > 10)
            {
                Version = 0x00;

                // Scales a 0 to 31 reading to percent with truncation: raw 15 gives 1500 / 31 = 48
                // and raw 31 gives 100. Larger bytes go past 100, so 255 gives 822.
                AGC = Convert.ToUInt16(rawData[0] * 100 / 31);
                MaxEvm = Convert.ToUInt16(rawData[1] * 100 / 127);
                // Bytes 2 and 3 form a little-endian 16-bit value scaled against 65535: bytes
                // 0xFF, 0x7F give 32767, and 3276700 / 65535 truncates to 49.
                AvgEvm = Convert.ToUInt16((rawData[2] + (rawData[3] << 8)) * 100 / 65535);

                // A full byte maps to 0 to 100; raw 128 gives 12800 / 255 = 50.
                DC_Gain = Convert.ToUInt16(rawData[4] * 100 / 255);
                AC_Gain = Convert.ToUInt16((int)rawData[5] * 100 / 255);

                AGC_Min = Convert.ToUInt16(rawData[6] * 100 / 31);
                AGC_Max = Convert.ToUInt16(rawData[7] * 100 / 31);

                // A raw little-endian count, not scaled.
                EvmMaxCnt = Convert.ToUInt16(rawData[8] + (rawData[9] << 8));
                // Each longer layout adds a block and raises Version, so the last block present
                // wins. A 40-byte array fills the 34 and 38 blocks, gets Version 2 and leaves the
                // reset counters at zero. Bytes 10 to 27 are never read.
                if (rawData.Count() >= 34)
                {
                    PortMode = rawData[32];
                    // The change counters sit at offsets 28 to 31, ahead of the mode and state
                    // bytes at 32 and 33.
                    PortModeChanges = Convert.ToUInt16(rawData[28] + (rawData[29] << 8));
                    LinkState = rawData[33];
                    LinkStateChanges = Convert.ToUInt16(rawData[30] + (rawData[31] << 8));
                    Version = 0x01;
                }

                if (rawData.Count() >= 38)
                {
                    GainError = Convert.ToUInt16((int)rawData[34] + (rawData[35] << 8));
                    TxFifoMaxGain = (byte)rawData[36];
                    TxFifoMinGain = (byte)rawData[37];
                    Version = 0x02;
                }

                // Adds the soft and hard reset counters, each little-endian, from bytes 38 to 41.
                if (rawData.Count() >= 42)
                {
                    SoftResetCounter = Convert.ToUInt16((int)rawData[38] + (rawData[39] << 8));
                    HardResetCounter = Convert.ToUInt16((int)rawData[40] + (rawData[41] << 8));
                    Version = 0x03;
                }
            }
        }

        /// <summary>
        /// A percentage when decoded from raw bytes, but whatever was passed in when built by the
        /// three-value constructor.
        /// </summary>
        public ushort AGC
        {
            get
            {
                return _agc;
            }
            set
            {
                _agc = value;
                OnPropertyChanged("AGC");
            }
        }
        public ushort DC_Gain
        {
            get
            {
                return _dc_gain;
            }
            set
            {
                _dc_gain = value;
                OnPropertyChanged("DC_Gain");
            }
        }
        public ushort AC_Gain
        {
            get
            {
                return _ac_gain;
            }
            set
            {
                _ac_gain = value;
                OnPropertyChanged("AC_Gain");
            }
        }
        public ushort MaxEvm
        {
            get
            {
                return _max_evm;
            }
            set
            {
                _max_evm = value;
                OnPropertyChanged("MaxEvm");
            }
        }

        public ushort AvgEvm
        {
            get
            {
                return _avg_evm;
            }
            set
            {
                _avg_evm = value;
                OnPropertyChanged("AvgEvm");
            }
        }

        public ushort AGC_Min
        {
            get
            {
                return _agc_mingain;
            }
            set
            {
                _agc_mingain = value;
                OnPropertyChanged("AGC_Min");
            }
        }

        public ushort AGC_Max
        {
            get
            {
                return _agc_maxgain;
            }
            set
            {
                _agc_maxgain = value;
                OnPropertyChanged("AGC_Max");
            }
        }

        /// <summary>
        /// Unlike the evm and gain values, this holds an unscaled count.
        /// </summary>
        public ushort EvmMaxCnt
        {
            get
            {
                return _evm_max_cnt;
            }
            set
            {
                _evm_max_cnt = value;
                OnPropertyChanged("EvmMaxCnt");
            }
        }

        public byte PortMode
        {
            get
            {
                return _port_mode;
            }
            set
            {
                _port_mode = value;
                OnPropertyChanged("PortMode");
            }
        }

        public ushort PortModeChanges
        {
            get
            {
                return _port_mode_changes;
            }
            set
            {
                _port_mode_changes = value;
                OnPropertyChanged("PortModeChanges");
            }
        }

        public byte LinkState
        {
            get
            {
                return _link_state;
            }
            set
            {
                _link_state = value;
                OnPropertyChanged("LinkState");
            }
        }

        public ushort LinkStateChanges
        {
            get
            {
                return _link_state_changes;
            }
            set
            {
                _link_state_changes = value;
                OnPropertyChanged("LinkStateChanges");
            }
        }

        public ushort GainError
        {
            get
            {
                return _gain_error;
            }
            set
            {
                _gain_error = value;
                OnPropertyChanged("GainError");
            }
        }

        public byte TxFifoMaxGain
        {
            get
            {
                return _tx_fifo_max_gain;
            }
            set
            {
                _tx_fifo_max_gain = value;
                OnPropertyChanged("TxFifoMaxGain");
            }
        }

        public byte TxFifoMinGain
        {
            get
            {
                return _tx_fifo_min_gain;
            }
            set
            {
                _tx_fifo_min_gain = value;
                OnPropertyChanged("TxFifoMinGain");
            }
        }

        public ushort SoftResetCounter
        {
            get
            {
                return _soft_reset_counter;
            }
            set
            {
                _soft_reset_counter = value;
                OnPropertyChanged("SoftResetCounter");
            }
        }

        public ushort HardResetCounter
        {
            get
            {
                return _hard_reset_counter;
            }
            set
            {
                _hard_reset_counter = value;
                OnPropertyChanged("HardResetCounter");
            }
        }

        /// <summary>
        /// Layout level from 0 to 3 set by the raw decoder; 0 covers both the base layout and a
        /// block too short to decode.
        /// </summary>
        public byte Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                OnPropertyChanged("Version");
            }
        }

    }
}

using AP_Tool.Helper;
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace AP_Tool.ObjectModels.APTL
{
    /// <summary>
    /// The struct to contain Measurement values.
    /// </summary>
    public struct MeasurementValue
    {
        /// <summary>
        /// A value type, so a copy shares the same Data array even though the constructor copied
        /// its input.
        /// </summary>
        public ushort KokaID { get; set; }
        public uint Timestamp { get; set; }
        public byte[] Data { get; set; }

        /// <summary>
        /// Constructor to initiate an object.
        /// </summary>
        /// <param name="_koka_id">The KokaID</param>
        /// <param name="_time_stamp">The Timestamp</param>
        /// <param name="_data">The data in bytes array</param>
        public MeasurementValue(ushort _koka_id, uint _time_stamp, byte[] _data)
        {
            KokaID = _koka_id;
            Timestamp = _time_stamp;

            // Takes a copy of the caller's array, so later changes to _data do not show here. A
            // null input becomes an empty array, never a null one.
            Data = new byte[_data != null ? _data.Length : 0];
            if (_data != null)
                Array.Copy(_data, Data, _data.Length);
        }
    }
}

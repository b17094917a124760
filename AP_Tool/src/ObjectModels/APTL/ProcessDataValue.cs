using AP_Tool.Helper;
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace AP_Tool.ObjectModels.APTL
{
    /// <summary>
    /// The struct to contain Instance Process Data values.
    /// </summary>
    public struct ProcessDataValue
    {
        /// <summary>
        /// A value type, so a copy shares the same Data array.
        /// </summary>
        public ushort KokaID { get; set; }
        public uint Timestamp { get; set; }
        public byte[] Data { get; set; }
        /// <summary>
        /// Holds the kind or quality of the sample, given at construction.
        /// </summary>
        public PDType Type { get; set; }

        /// <summary>
        /// Constructor to initiate an object.
        /// </summary>
        /// <param name="_koka_id">The KokaID</param>
        /// <param name="_time_stamp">The Timestamp</param>
        /// <param name="_type">The type or quality of the data</param>
        /// <param name="_data">The data in bytes array</param>
        public ProcessDataValue(ushort _koka_id, uint _time_stamp, PDType _type, byte[] _data)
        {
            KokaID = _koka_id;
            Timestamp = _time_stamp;
            Type = _type;

            // Copies the input, so later changes the caller makes to its array do not show here. A
            // null input gives an empty array, never a null one.
            Data = new byte[_data != null ? _data.Length : 0];
            if (_data != null)
                Array.Copy(_data, Data, _data.Length);
        }
    }
}

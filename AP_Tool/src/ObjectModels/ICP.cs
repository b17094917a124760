using System;

namespace AP_Tool.ObjectModels
{
    #region ICP
    #region data_types
    /// <summary>
    /// The codes are not in order of size; INT64 and UINT64 use 0x15 and 0x1B, not the slots after
    /// INT32 and UINT32.
    /// </summary>
    public enum ICP_Base_Data_Types
    {
        UNDEFINED = 0x00,
        BOOL = 0x1,
        INT8 = 0x02,
        INT16 = 0x03,
        INT32 = 0x04,
        INT64 = 0x15,
        UINT8 = 0x05,
        UINT16 = 0x06,
        UINT32 = 0x07,
        UINT64 = 0x1B,
        BIT8 = 0x0B,
        BIT16 = 0x0C,
        BIT32 = 0x0D,
        BIT64 = 0x0E,
        REAL32 = 0x08,
        REAL64 = 0x11,
        CHAR = 0x22,
        ENUM_ID = 0x64,
        ICP_TIMESTAMP = 0x65,
        IEEE1588_80BIT_TIMESTAMP = 0x66,
        DATATYPE_ID = 0x67,
        ICP_DIAGNOSIS_ID = 0x68,
        FBIE_ID = 0x69,
        FBIE_DIAGNOSIS_ID_16 = 0x70,
        FBIE_DIAGNOSIS_ID_32 = 0x71,
        FBIE_VENDOR_ID = 0x72,
        FBIE_DEVICE_ID = 0x73,
        MAC_ADDR = 0x90,
        IPV4_ADDR = 0x91,
        SUBNETMASK = 0x92,
        IPV6_ADDR = 0x93,
        // The ICP header that numbers the two time span types is not part of the repository;
        // they take free codes beside the time stamp types.
        TIMESPAN = 0x6A,
        TIMESPAN_NS = 0x6B
    }

    /// <summary>
    /// Apart from BASE_TYPE, which marks a plain base type, these values sit above every base type
    /// code, so the two ranges never share a number.
    /// </summary>
    public enum ICP_Advanced_Data_Types
    {
        BASE_TYPE = 0x0000,
        ASCIISTRING = 0x2000,
        UTF8STRING = 0x3000,
        UNION = 0x3FFD,
        CONTAINER = 0x3FFE,
        STRUCT = 0x3FFF,
        ETG_ARRAY = 0x1000,
        ICP_ARRAY = 0x4000
    }
    #endregion data_types

    /// <summary>
    /// data_length is 32-bit here, while AP_ICP_Argument uses a 16-bit length.
    /// </summary>
    public struct ICP_Argument
    {
        public Int16 datatype_id;               /* Data type identification */
        public UInt32 data_length;               /* Length of the argument value */
        public byte[] value;             /* Argument value */
    }
    #endregion

    #region AP_ICP
    public struct AP_ICP_Argument
    {
        public Int16 datatype_id;               /* Data type identification */
        public UInt16 data_length;               /* Length of the argument value */
        public byte[] value;             /* Argument value */
    }

    #endregion
}

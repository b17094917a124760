/*
 * Byte-sized codes for parameter data types. The ordinary types count up from 0 to 9, while IP
 * address and unknown sit at the top of the byte range.
 */
using AP_Tool.ViewModels;
using System.Buffers.Binary;

namespace AP_Tool.ObjectModels
{
    public enum APDDParamDataType : byte
    {
        APDD_ENUM = 0,
        APDD_BOOL = 1,
        APDD_UINT8 = 2,
        APDD_UINT16 = 3,
        APDD_UINT32 = 4,
        APDD_INT16 = 5,
        APDD_INT32 = 6,
        APDD_CHAR = 7,
        APDD_UINT64 = 8,
        APDD_INT64 = 9,

        APDD_IP_ADDR = 254,
        APDD_UNKNOWN = 255
    }
}

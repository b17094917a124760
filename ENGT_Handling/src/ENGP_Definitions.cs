/*
 * Defines the numeric ENGP method identifiers and the byte-exact layouts of five response headers,
 * which interop marshalling can map onto raw bytes. The enum supplies method codes, and the
 * structs give fixed field offsets. Four of the five structs carry a 16- or 32-bit size or length
 * field; ENGP1_AP_File_Erase_Response_Header has none. Every struct uses single-byte packing, so
 * each struct's size is simply the sum of its field sizes.
 */
using System.Runtime.InteropServices;

namespace ENGT_Handling
{
    /// <summary>
    /// The underlying type is int because the largest id, 100501, does not fit in a ushort. Values
    /// are sparse and not sorted by purpose, so code must not assume they are contiguous. With no
    /// access modifier, the enum is internal to the assembly, while the structs below are public.
    /// </summary>
    enum engp_method_ids : int
    {
        /// <summary>
        /// This id 0 and GETBUFFERSIZE at 1000 are distinct codes. Because 0 is also the enum's
        /// default value, an uninitialised engp_method_ids variable reads as this method.
        /// </summary>
        ENGP_METHOD_GETBUFFERSIZEOLD = 0,
        ENGP_METHOD_READVALUE = 1,
        ENGP_METHOD_READVALUEARRAY = 2,
        ENGP_METHOD_WRITEVALUE = 3,
        ENGP_METHOD_WRITEVALUEARRAY = 4,
        /// <summary>
        /// Parameter set, firmware, device info and file transfers each use a Start, Data, End
        /// triple of consecutive ids: here 6, 7, 8 for reading and 9, 10, 11 for writing.
        /// </summary>
        ENGP_METHOD_PARAMETERSETREADSTART = 6,
        ENGP_METHOD_PARAMETERSETREADDATA = 7,
        ENGP_METHOD_PARAMETERSETREADEND = 8,
        ENGP_METHOD_PARAMETERSETWRITESTART = 9,
        ENGP_METHOD_PARAMETERSETWRITEDATA = 10,
        ENGP_METHOD_PARAMETERSETWRITEEND = 11,
        ENGP_METHOD_READFHPPGROUP = 19,
        ENGP_METHOD_READTOOLGROUP = 20,
        ENGP_METHOD_READDATASTORAGE = 21,
        ENGP_METHOD_READPHYSICALQUANTITY = 22,
        ENGP_METHOD_GETDIAGNOSISSTATUS = 23,
        ENGP_METHOD_ACKWNOLEDGESINGLEDIAGNOSIS = 24,
        ENGP_METHOD_ACKWNOLEDGEDEVICEDIAGNOSIS = 25,
        ENGP_METHOD_UPDATEIPSETTINGS = 30,
        ENGP_METHOD_RESETDEVICE = 31,
        ENGP_METHOD_IDENTIFYDEVICE = 32,
        ENGP_METHOD_STARTTRACE = 34,
        ENGP_METHOD_STOPTRACE = 35,
        ENGP_METHOD_RESETMOC = 49,
        ENGP_METHOD_GETDATATRACESAMPLES = 55,
        ENGP_METHOD_GETTIMINGTRACESAMPLES = 56,
        ENGP_METHOD_PERFORMUNITCONVERSION = 115,
        ENGP_METHOD_SETIDENTIFYSTATE = 160,
        ENGP_METHOD_SETLEDTESTSTATE = 161,
        ENGP_METHOD_SAVEPARAMETERSET = 570,
        ENGP_METHOD_REMOVEPARAMETERSET = 571,
        ENGP_METHOD_LOADEEPROMPARAMETERS = 572,
        ENGP_METHOD_SAVEEEPROMPARAMETERS = 573,
        ENGP_METHOD_FORMATMEMORY = 680,
        ENGP_METHOD_SAVETOENCODER = 840,
        ENGP_METHOD_RESETREFERENCE = 841,
        ENGP_METHOD_STOPAUTOTUNING = 861,
        ENGP_METHOD_STARTTESTMOVEMENT = 862,
        ENGP_METHOD_ASSIGNPARAMETERS = 863,
        ENGP_METHOD_EXECUTEFIRMWAREUPDATE = 960,
        ENGP_METHOD_FIRMWAREREADSTART = 961,
        ENGP_METHOD_FIRMWAREREADDATA = 962,
        ENGP_METHOD_FIRMWAREREADEND = 963,
        ENGP_METHOD_FIRMWAREWRITESTART = 964,
        ENGP_METHOD_FIRMWAREWRITEDATA = 965,
        ENGP_METHOD_FIRMWAREWRITEEND = 966,
        ENGP_METHOD_GETBUFFERSIZE = 1000,
        ENGP_METHOD_GETDEVICEINFO = 1003,
        ENGP_METHOD_GETDEVICEDESCRIPTIONINFO = 1004,
        ENGP_METHOD_READDIAGNOSISCURRENT = 1120,
        ENGP_METHOD_ACKDIAGNOSISALL = 1121,
        ENGP_METHOD_ACKDIAGNOSISAXIS = 1122,
        ENGP_METHOD_GETMESSAGESTATE = 1123,
        ENGP_METHOD_FORCEINPUT = 1130,
        ENGP_METHOD_RELEASEFORCEINPUT = 1131,
        ENGP_METHOD_FORCEOUTPUT = 1132,
        ENGP_METHOD_RELEASEFORCEOUTPUT = 1133,
        ENGP_METHOD_APPLYIOSETTINGS = 1134,
        ENGP_METHOD_LOGIN = 9010,
        ENGP_METHOD_LOGOUT = 9011,
        ENGP_METHOD_ACTIVATEUSER = 9312,
        ENGP_METHOD_DEACTIVATEUSER = 9313,
        ENGP_METHOD_DEVICEINFOREADSTART = 10031,
        ENGP_METHOD_DEVICEINFOREADDATA = 10032,
        ENGP_METHOD_DEVICEINFOREADEND = 10033,
        ENGP_METHOD_DEVICEINFOWRITESTART = 10034,
        ENGP_METHOD_DEVICEINFOWRITEDATA = 10035,
        ENGP_METHOD_DEVICEINFOWRITEEND = 10036,
        ENGP_METHOD_REQUESTMASTERCONTROL = 10101,
        ENGP_METHOD_RETURNMASTERCONTROL = 10102,
        ENGP_METHOD_POWERON = 10105,
        ENGP_METHOD_POWEROFF = 10106,
        ENGP_METHOD_STOP = 10107,
        ENGP_METHOD_HOME = 10108,
        ENGP_METHOD_POSITION = 10109,
        ENGP_METHOD_VELOCITY = 10110,
        ENGP_METHOD_TORQUE = 10111,
        ENGP_METHOD_TORQUEWITHBRAKE = 10112,
        ENGP_METHOD_JOG = 10113,
        ENGP_METHOD_RECORD = 10114,
        ENGP_METHOD_BRAKE = 10115,
        ENGP_METHOD_REINIT = 10320,
        ENGP_METHOD_FILEREADSTART = 11241,
        ENGP_METHOD_FILEREADDATA = 11242,
        ENGP_METHOD_FILEREADEND = 11243,
        ENGP_METHOD_FILEWRITESTART = 11244,
        ENGP_METHOD_FILEWRITEDATA = 11245,
        ENGP_METHOD_FILEWRITEEND = 11246,
        ENGP_METHOD_SYNCHRONIZETIME = 13612,
        ENGP_METHOD_AP_PARAMETER_READ = 20007,
        ENGP_METHOD_AP_PARAMETER_WRITE = 20008,
        ENGP_METHOD_AP_FILESERVICE_READ = 20009,
        ENGP_METHOD_AP_FILESERVICE_WRITE = 20010,
        ENGP_METHOD_AP_FILESERVICE_ERASE = 20011,
        ENGP_METHOD_AP_RESET_DEVICE = 20020,
        ENGP_METHOD_AP_RESTART_SYSTEM = 20021,
        ENGP_METHOD_AP_GET_FULL_DIAG_IMAGE = 20027,
        ENGP_METHOD_AP_SET_IDENTIFY_MODE = 20031,
        ENGP_METHOD_AP_GET_AP_SYSTEM_STATE = 20040,
        ENGP_METHOD_AP_SET_AP_SYSTEM_STATE = 20041,
        ENGP_METHOD_AP_GET_FW_FILE_DATA_REQUEST = 20042,
        ENGP_METHOD_AP_WRITE_FW_FILE_DATA = 20043,
        ENGP_METHOD_AP_UPDATE_FIRMWARE = 20044,
        ENGP_METHOD_AP_RESET_FIRMWARE_UPDATE_STATE = 20045,
        ENGP_METHOD_AP_GET_PROCESS_INPUT_DATA = 20046,
        ENGP_METHOD_AP_GET_PROCESS_OUTPUT_DATA = 20047,
        ENGP_METHOD_AP_GET_BASIC_INFORMATION = 20048,
        ENGP_METHOD_CI_COMMAND = 20049,
        ENGP_METHOD_GET_FILE_SIZE = 20059,
        /// <summary>
        /// Open, read, write and close for files take the consecutive ids 20060 to 20063, separate
        /// from the Start, Data, End file transfer triples at 11241 to 11246.
        /// </summary>
        ENGP_METHOD_FILE_OPEN = 20060,
        ENGP_METHOD_FILE_READ = 20061,
        ENGP_METHOD_FILE_WRITE = 20062,
        ENGP_METHOD_FILE_CLOSE = 20063,
        ENGP_METHOD_START_ENGT_TOPOLOGY_SCAN = 20100,
        ENGP_METHOD_GET_FILESERVICE_TYPE = 20102,
        ENGP_METHOD_REQUESTLOGCLEARANC = 100501,
    }

    /// <summary>
    /// Pack = 1 removes alignment padding, so fields sit in declared order with no gaps. This
    /// header is 4 bytes, with return_code at offset 0 and data_size at offset 2. Marshalling reads
    /// multi-byte fields in the host's byte order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ENGP1_CI_Command_Response_Header
    {
        public ushort return_code;
        public ushort data_size;
    }

    /// <summary>
    /// The total size is 11 bytes: param_id at offset 2, param_inst at 6, status_code at 8 and
    /// data_size at 9. Under default packing, param_id would move to offset 4 and the struct would
    /// grow to 14 bytes, so Pack = 1 must stay.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ENGP1_AP_Param_Response_Header
    {
        public byte attribute;
        /// <summary>
        /// This filler byte is what places param_id at offset 2; removing it shifts every later
        /// field by one byte.
        /// </summary>
        public byte unused;
        public uint param_id;
        public ushort param_inst;
        public byte status_code;
        public ushort data_size;
    }

    /// <summary>
    /// The struct is 8 bytes and shares its three fields, and their offsets, with the first three
    /// fields of ENGP1_AP_File_Response_Header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ENGP1_AP_File_Erase_Response_Header
    {
        public ushort return_code;
        public ushort file_number;
        public uint address;
    }

    /// <summary>
    /// The struct is 12 bytes: return_code at offset 0, file_number at 2, address at 4 and
    /// data_length at 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ENGP1_AP_File_Response_Header
    {
        public ushort return_code;
        public ushort file_number;
        public uint address;
        public uint data_length;
    }

    /// <summary>
    /// The struct is 5 bytes. The single instance byte puts data_length at offset 3, an unaligned
    /// position that holds only because of Pack = 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ENGP1_AP_BasicInfo_Response_Header
    {
        public ushort return_code;
        public byte instance;
        public ushort data_length;
    }
}

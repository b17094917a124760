using System.Net.Sockets;
using System.Threading.Tasks.Dataflow;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.IO.Pipes;

//SMI structs and codes

namespace SMITCP_Handling {
public enum SMI_Service_Code {
    SMI_FUNC_STATECHANGEDIND = 0x0003,
    SMI_FUNC_EVENTIND = 0x0005,
    SMI_FUNC_CONFIG_CHANGEDIND = 0x0007,
    SMI_FUNC_WRITE_REQ = 0x000A,
    /// <summary>
    /// Responses reuse the request code with the top bit set, so READ_RES is 0x800B and WRITE_RES
    /// is 0x800A; clearing 0x8000 recovers the request.
    /// </summary>
    SMI_FUNC_WRITE_RES = SMI_FUNC_WRITE_REQ | 0x8000,
    SMI_FUNC_READ_REQ = 0x000B,
    SMI_FUNC_READ_RES = SMI_FUNC_READ_REQ | 0x8000,
};

public enum SMI_Error_Code {
    SMI_RESULT_SUCCESS = 0x0000,
    SMI_RESULT_STATE_CONFLICT = 0x0001,
    SMI_RESULT_NOT_SUPPORTED = 0x0002,
    SMI_RESULT_SERVICE_PENDING = 0x0003,
    SMI_RESULT_WRONG_PARAMETER = 0x0004,
    SMI_RESULT_ABORT = 0x0008,
    SMI_RESULT_FIRMWARE_NOT_COMPATIBLE = 0x0065,
    SMI_RESULT_WRONG_COMMAND = 0x0068,
    SMI_RESULT_TIMEOUT = 0x006C,
    SMI_RESULT_CONNECTION_LOST = 0x006D,
    /// <summary>
    /// Codes from 0x8000 upward share the response bit's value, so they cannot be told apart from
    /// other codes by that bit alone.
    /// </summary>
    SMI_RESULT_APP_DEV = 0x8000,
    SMI_RESULT_IDX_NOTAVAIL = 0x8011,
    SMI_RESULT_SUBIDX_NOTAVAIL = 0x8012,
    SMI_RESULT_SERV_NOTAVAIL = 0x8020,
    SMI_RESULT_SERV_NOTAVAIL_LOCCTRL = 0x8021,
    SMI_RESULT_SERV_NOTAVAIL_DEVCTRL = 0x8022,
    SMI_RESULT_IDX_NOT_ACCESSIBLE = 0x8023,
    SMI_RESULT_PAR_VALOUTOFRNG = 0x8030,
    SMI_RESULT_PAR_VALGTLIM = 0x8031,
    SMI_RESULT_PAR_VALLTLIM = 0x8032,
    SMI_RESULT_VAL_LENOVRRUN = 0x8033,
    SMI_RESULT_VAL_LENUNDRUN = 0x8034,
    SMI_RESULT_FUNC_NOTAVAIL = 0x8035,
    SMI_RESULT_FUNC_UNAVAILTEMP = 0x8036,
    SMI_RESULT_PAR_SETINVALID = 0x8040,
    SMI_RESULT_PAR_SETINCONSIST = 0x8041,
    SMI_RESULT_APP_DEVNOTRDY = 0x8082,
    SMI_RESULT_UNSPECIFIC = 0x8100,
    SMI_RESULT_COM_ERR = 0x1000,
    SMI_RESULT_I_SERVICE_TIMEOUT = 0x1100,
    SMI_RESULT_M_ISDU_CHECKSUM = 0x5600,
    SMI_RESULT_M_ISDU_ILLEGAL = 0x5700,
    SMI_RESULT_ARGBLOCK_NOT_SUPPORTED = 0x4001,
    SMI_RESULT_ARGBLOCK_INCONSISTENT = 0x4002,
    SMI_RESULT_DEVICE_NOT_ACCESSIBLE = 0x4003,
    SMI_RESULT_SERVICE_NOT_SUPPORTED = 0x4004,
    SMI_RESULT_DEVICE_NOT_IN_OPERATE = 0x4005,
    SMI_RESULT_MEMORY_OVERRUN = 0x4006,
    SMI_RESULT_PORT_NUM_INVALID = 0x4011,
    SMI_RESULT_ARGBLOCK_LENGTH_INVALID = 0x4034,
    SMI_RESULT_SERVICE_TEMP_UNAVAILABLE = 0x4036,
};

/// <summary>
/// Instance values 1, 2, 4 and 8 are single bits, while DEVICE is zero and cannot be tested as a
/// flag.
/// </summary>
public enum SMI_Error_Instance {
    SMI_RESULT_INSTANCE_DEVICE = 0,
    SMI_RESULT_INSTANCE_PORT = 1,
    SMI_RESULT_INSTANCE_MODULE = 2,
    SMI_RESULT_INSTANCE_TOPOLOGY = 4,
    SMI_RESULT_INSTANCE_DLL = 8,
};

/// <summary>
/// Pack = 1 keeps the fields unpadded, giving 10 bytes in declaration order: four single bytes, a
/// 2-byte VendorID, then a 4-byte DeviceID. Reordering or retyping a field changes the wire layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct SMI_Standard_Port_Configuration {
    public byte PortMode;
    public byte ValidationBackup;
    public byte IQBehavior;
    public byte PortCycleTime;
    public ushort VendorID;
    public uint DeviceID;
};

/// <summary>
/// The first seven bytes of an IO-Link device's direct parameter page 1, in page order. Pack = 1
/// keeps them unpadded, so the struct is the page bytes as read.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct Direct_Parameter_Page {
    public byte MasterCommand;
    public byte MasterCycleTime;
    public byte MinCycleTime;
    public byte MSequenceCapability;
    public byte RevisionID;
    public byte PDIn;
    public byte PDOut;
};

/// <summary>
/// Values of SMI_Standard_Port_Configuration.ValidationBackup: which device check the port does
/// and whether it backs up and restores the device's data storage.
/// </summary>
public enum IOLValidationBackup {
    NO_CHECK = 0x00,
    VALIDATION_TYPE_COMPATIBLE = 0x01,
    VALIDATION_TYPE_IDENTICAL = 0x02,
    BACKUP_TYPE_COMPATIBLE = 0x03,
    BACKUP_TYPE_IDENTICAL = 0x04,
};

/// <summary>
/// Values of SMI_Standard_Port_Configuration.IQBehavior, the use of the port's I/Q line; 0 means
/// the line is not used.
/// </summary>
public enum IQBehavior {
    NO_SENSOR = 0x00,
    DI = 0x01,
    DO = 0x02,
    I_AND_Q_BEHAVIOR = 0x03,
};

}

/*
 * Enumerations for IO-Link data types, access rights, port modes and states, baud rate, MTU mode
 * and status, and menu sets. An overlapping union holds simple values, and a separate enum gives
 * engineering variants.
 */
using System;
using System.Runtime.InteropServices;
using Path = System.IO.Path;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Unknown takes ProcessDataUnionT's value of 3, so the two compare equal, and formatting 3 may
    /// print either name.
    /// </summary>
    public enum IOLinkDataTypeE { SimpleDataT = 0, RecordT, ArrayT, ProcessDataUnionT, Unknown = ProcessDataUnionT }

    public enum IOLinkSimpleDataTypeE
    {
        BooleanT = 0,
        UIntegerT,
        IntegerT,
        Float32T,
        StringT,
        OctectStringT,
        TimeT,
        TimeSpanT,
        Unknown
    }

    public enum IOLAccessRights { ro = 0, wo, rw, unknown }

    /// <summary>
    /// Mode codes differ from the status codes below: PREOPERATE is 0x61 as a mode but 3 as a
    /// status, and DEACTIVATED is 0 versus 1.
    /// </summary>
    public enum IOLPortMode
    {
        DEACTIVATED = 0x00,
        IOL_MANUAL = 0x01,
        IOL_AUTOSTART = 0x02,
        DI_CQ = 0x03,
        DO_CQ = 0x04,
        PREOPERATE = 0x61
    }

    public enum IOLPortStatus
    {
        NO_DEVICE = 0x00,
        DEACTIVATED = 0x01,
        PORT_DIAG = 0x02,
        PREOPERATE = 0x03,
        OPERATE = 0x04,
        DI_CQ = 0x05,
        DO_CQ = 0x06,
        PORT_POWER_OFF = 0xFE,
        NOT_AVAILABLE = 0xFF

    }

    public enum IOLBaudrate
    {
        NOT_DETECTED = 0,
        COM1,
        COM2,
        COM3
    }

    /// <summary>
    /// All fields start at offset 0, so the struct is 8 bytes and writing one field then reading
    /// another reinterprets the bytes. On a fresh value, setting Float32T = 1.0f reads back as
    /// UIntegerT 0x3F800000 on little-endian hardware.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct IOLinkValueUnion
    {
        [FieldOffset(0)] public bool BooleanT;
        [FieldOffset(0)] public ulong UIntegerT;
        [FieldOffset(0)] public Int64 IntegerT;
        [FieldOffset(0)] public float Float32T;
    }

    public enum MTUMode
    {
        INACTIVE = 0x00,
        ACTIVE = 0x01
    }

    public enum MTUStatus
    {
        DEACTIVATED = 0x00,
        SIO = 0x01,
        STARTUP = 0x02,
        PREOPERATE = 0x03,
        OPERATE = 0x04,
        WOKENUP = 0x05
    }

    public enum IOLMenuSetType
    {
        UnknownMenu,
        IdentificationMenu,
        ParameterMenu,
        ObservationMenu,
        DiagnosisMenu
    }
}

namespace AP_Tool
{
    #region ENGx

    /// <summary>
    /// ENGT is 2, so no member has value 1.
    /// </summary>
    public enum ENGx { ENGP = 0, ENGT = 2 }

    #endregion
}

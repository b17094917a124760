/*
 * Interop types and enums: two stdcall delegates that native code can call with a raw buffer, and
 * an explicit-layout argument union. The enums cover user roles, analysis and system types,
 * process data direction, number representation and box variant.
 */
using System;
using System.Runtime.InteropServices;

namespace AP_Tool.ViewModels
{
    #region Firmware Specifics
    /// <summary>
    /// data points to an unmanaged buffer, and data_length is passed by reference, so a change made
    /// on either side is seen by the other.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void APDDRawDataCallback(UInt16 module_code, IntPtr data, ref UInt16 data_length);
    /// <summary>
    /// buffer_size gives the capacity behind data, data_length is passed by reference, and the int
    /// return carries the result code.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int ParameterValueCallback(UInt16 module_id, UInt16 parameter_id, UInt16 parameter_instance, IntPtr data, UInt16 buffer_size, ref UInt16 data_length);

    public enum IOLinkUserRole
    {
        None,
        Observer,
        Maintenance,
        Specialist
    }

    /// <summary>
    /// Every field sits at offset 0, so the pointer field s makes the union 4 or 8 bytes depending
    /// on process bitness. In C#, c is a 2-byte UTF-16 unit.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct arg_t
    {
        [FieldOffset(0)] public IntPtr s;
        [FieldOffset(0)] public char c;
        [FieldOffset(0)] public Int32 i;
        [FieldOffset(0)] public float f;
    }
    #endregion
}

namespace AP_Tool.ObjectModels
{
    public enum APAnalysisType
    {
        None,
        APError,
        APLinkInfo,
        Voltage,
        PortModeLinkState,
        Diagnosis,
        Temperature,
        APPhyResets
    }

    public enum APSystemType
    {
        AP_I = 0,
        AP_A,
        AP_L,
        Pneumatics,
        Controller,
        Engineering_Production,
        /// <summary>
        /// Unknown is 255, leaving a gap after Engineering_Production at 5.
        /// </summary>
        Unknown = 255
    }
}

namespace AP_Tool.ObjectModels.APTL
{
    public enum PDType
    {
        PDIN,
        PDOUT
    }
}

namespace AP_Tool
{
    public enum PDRepresentation
    {
        Decimal,
        Hexadecimal
    }

    public enum BlueBoxVariant
    {
        Blue,
        White_Vesperbrettle
    }
}

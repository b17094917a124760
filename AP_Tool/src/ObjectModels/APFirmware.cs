/*
 * Pairs a 16-bit logical address with a 32-bit firmware identification; APFirmwareUpdate holds no
 * state.
 */
using System;

namespace AP_Tool.ObjectModels
{
    public struct FirmwareIdent
    {
        public FirmwareIdent(UInt16 _logicAddress, UInt32 _firmwareIdentification)
        {
            logicAddress = _logicAddress;
            firmwareIdentification = _firmwareIdentification;
        }
        public UInt16 logicAddress;
        public UInt32 firmwareIdentification;
    }
    class APFirmwareUpdate
    {
        public APFirmwareUpdate()
        {
        }
    }
}

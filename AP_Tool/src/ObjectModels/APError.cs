/*
 * Enumerations for health error kinds, firmware system state, emergency reasons and the
 * communication interface type. NoError is 0 and the other possibility values are the distinct
 * bits 1, 2 and 4.
 */
namespace AP_Tool.ObjectModels
{
    #region HealthDiags

    public enum APHealthErrorType
    {
        DeviceError,
        SystemError,
        UnknownError
    }

    public enum APHealthPossibilityErrorType
    {
        NoError = 0x00,
        SupposedError = 0x01,
        ProbableError = 0x02,
        LostError = 0x04,
    }

    #endregion

    #region Firmware Specifics
    public enum APSystemState
    {
        /// <summary>
        /// Numbering starts at 1, so a default APSystemState of 0 matches no named member.
        /// </summary>
        Initialization = 1,
        Configuration = 2,
        Operation = 3,
        FirmwareUpdate = 4,
        Emergency = 5
    }

    public enum AP_Emergency_Reason
    {
        /// <summary>
        /// NOT_SET is 0, which is the value a default AP_Emergency_Reason holds.
        /// </summary>
        EMERGENCY_REASON_NOT_SET = 0,
        EMERGENCY_REASON_BASIC_INFO_FAULTED = 1,
        EMERGENCY_REASON_TOPOLOGY_FAULTED = 2,
        EMERGENCY_REASON_KOKA_ADDRESSING_FAULTED = 3,
        EMERGENCY_REASON_DEPLOY_KOKA_LUT_FAULTED = 4,
        EMERGENCY_REASON_TOO_MANY_DEVICES = 5,
        EMERGENCY_REASON_CONFIGURATION_FAULTED = 6
    }

    public enum CiType
    {
        PROFINET = 0,
        EthernetIP = 1,
        EtherCAT = 2,
        CPXClassic = 3
    }
    #endregion
}

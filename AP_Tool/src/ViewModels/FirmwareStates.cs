namespace AP_Tool.ViewModels
{
    /// <summary>
    /// Values of a module's FirmwareUpdateStatus.
    /// </summary>
    public enum FirmwareStates { fw_update_successful = 1, fw_update_failed = 2, fw_update_in_progress = 3 }
}

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Fieldbus types of an AP port in a device description (FieldbusType of its fieldbus list).
    /// </summary>
    public enum FieldbusTypeContainer
    {
        I_Port_Device = 11,
        I_Port_Slave = 21
    }
}

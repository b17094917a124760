/*
 * Bootloader activity byte codes and parameter write modes; DirectParameterMode is implicitly 0,
 * the others 1 and 10.
 */
namespace AP_Tool.ObjectModels
{
    public enum BootmodestatusType : byte
    {
        BootloaderInactive = 0x00,                  //!< Bootloader is inactive
        BootloaderActive = 0x01                     //!< Bootloader is active
    }

    public enum WriteParameterMode
    {
        DirectParameterMode,
        BlockParameterMode = 1,
        AutomaticParameterMode = 10
    }

}

namespace Zallevia.CPX.IniParser.Data;

/// <summary>
/// only for C-Bus Slaves, Indivdually parameters
/// </summary>
public class CBusSyncSetting {
    /// <summary>
    /// Holds per-parameter sync values and access rights for C-Bus slaves only.
    /// </summary>
    public int ParameterId { get; set; }   
    public int DefaultValue { get; set; }
    public AccessRight OfflineAccess { get; set; }
    public AccessRight OnlineAccess { get; set; }
}

public enum AccessRight {
    Undefined = 0,
    Read = 1,
    Write = 2,
    ReadWrite = 3
}

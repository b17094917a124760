namespace TCI_Handling
{
    /// <summary>
    /// Page of the tool that a call selects.
    /// </summary>
    public enum Lr_chr
    {
        Network
    }

    /// <summary>
    /// File ids of the files a module holds; CONFIG_DATA is the module's description file.
    /// </summary>
    public enum FileType_e : ushort
    {
        CONFIG_DATA = 6
    }
}

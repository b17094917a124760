namespace TCI_Handling
{
    /// <summary>
    /// File ids of the files a module holds; CONFIG_DATA is the module's description file.
    /// </summary>
    public enum FileType_e : ushort
    {
        CONFIG_DATA = 6
    }
}

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Module codes that the program names for single module types, compared with
    /// APModule.ModuleCode.
    /// </summary>
    public static class ModuleCode
    {
        // The codes of the two Nearby module types are not part of the repository. They are set
        // below every real module code, so no scanned module matches them until they are known.
        public const int NearbyTool = -1;
        public const int NearbyCPlugAdapter = -2;
    }
}

namespace libFFWP.FFWP_Types
{
    /// <summary>
    /// Result of parsing a firmware package. The success value has several spellings, all equal.
    /// </summary>
    public enum libFFWPErrors
    {
        OK = 0,
        NoError = OK,
        err_NoError = OK,
        FFWP_FILE_OK = OK,
        /// <summary>The file cannot be read.</summary>
        GENERAL_ERROR,
        /// <summary>Wrong preamble, or a length that runs past its field or the file.</summary>
        err_Format,
        err_CRC32,
        err_MD5
    }
}

using System;

namespace AP_Tool.ExportImport
{
    /// <summary>
    /// Custom exception for import failures.
    /// </summary>
    public class ImportFailedException : Exception
    {
        /// <summary>
        /// Message-only exception for failed imports.
        /// </summary>
        public ImportFailedException(string message) : base(message) { }
    }
}

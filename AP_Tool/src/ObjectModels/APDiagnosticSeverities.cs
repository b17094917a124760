/*
 * Lists the four diagnostic severity levels as code and label pairs. Each code is a single bit (1,
 * 2, 4, 8), and the same bits in the frame's severity byte map to the same labels in
 * APDiagnosticTraceEntry.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

namespace AP_Tool.ObjectModels
{
    public class APDiagnosticSeverities
    {
        public List<APDiagnosticSeverity> APDiagnosticSeverityList;

        /// <summary>
        /// Builds a fixed list in ascending order, with one bit per level.
        /// </summary>
        public APDiagnosticSeverities()
        {
            APDiagnosticSeverityList = new List<APDiagnosticSeverity>();
            APDiagnosticSeverityList.Add(new APDiagnosticSeverity(1, "Info"));
            APDiagnosticSeverityList.Add(new APDiagnosticSeverity(2, "Maintenance"));
            APDiagnosticSeverityList.Add(new APDiagnosticSeverity(4, "Warning"));
            APDiagnosticSeverityList.Add(new APDiagnosticSeverity(8, "Error"));
        }
    }
    public class APDiagnosticSeverity
    {
        public APDiagnosticSeverity(byte id, string description)
        {
            _id = id;
            _description = description;
        }

        private byte _id;
        public byte ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string _description;
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// Gives the label followed by the decimal code, for example "Warning (4)".
        /// </summary>
        public override string ToString()
        {
            return Description + " (" + ID.ToString() + ")";
        }
    }
}

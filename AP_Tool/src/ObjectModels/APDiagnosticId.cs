/*
 * Holds one diagnostic code with a numeric ID, a name and an optional description and guideline,
 * and formats it for display. ConvertNotificationFrame searches a table of these by ID to name a
 * trace entry's diagnosis.
 */
namespace AP_Tool.ObjectModels
{
    public class APDiagnosticId
    {
        /// <summary>
        /// Only the ID (0) and the name (empty) are set here, so Description and Guideline stay
        /// null.
        /// </summary>
        public APDiagnosticId()
        {
            _id = 0;
            _name = "";
        }
        public APDiagnosticId(uint id, string name)
        {
            _id = id;
            _name = name;
        }
        public APDiagnosticId(uint id, string name, string description, string guideline)
        {
            _id = id;
            _name = name;
            _description = description;
            _guideline = guideline;
        }

        private uint _id;
        public uint ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string _guideline;
        public string Guideline
        {
            get { return _guideline; }
            set { _guideline = value; }
        }
        public string _description;
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }


        /// <summary>
        /// Shows the ID as eight uppercase hex digits; for example, ID 26 with name "X" gives "X
        /// (0x0000001A)".
        /// </summary>
        public override string ToString()
        {
            return Name + " (0x" + ID.ToString("X8") + ")";
        }
        /// <summary>
        /// Puts the description and the guideline on their own lines after the header; a null one
        /// shows as an empty line, because concatenation treats null as empty.
        /// </summary>
        public string ExtToString()
        {
            return Name + " (0x" + ID.ToString("X8") + ")\n" + Description + "\n" + Guideline;
        }
    }
}

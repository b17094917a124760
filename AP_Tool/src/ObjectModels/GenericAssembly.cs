/*
 * Pairs a numeric option code with a display text. ToString returns the text, so a list of these
 * shows descriptions. L5XExportConfiguration uses it for its three choice lists.
 */
namespace AP_Tool.ObjectModels
{
    public class GenericAssembly
    {
        ushort _option;
        public string _description;
        public GenericAssembly(ushort option, string description)
        {
            this._option = option;
            this._description = description;
        }
        public ushort Option 
        { 
            get { return _option; }
            set { _option = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public override string ToString()
        {
            return Description;
        }
    }
}

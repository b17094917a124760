/*
 * Holds a list of command entries, each pairing a command string with a description and a CiType;
 * CiCommands only creates the empty list, which callers then fill.
 */
using System.Collections.Generic;


namespace AP_Tool.ObjectModels
{
    public class CiCommands
    {
        /// <summary>
        /// The constructor creates this list empty, but the field is public, so a caller can
        /// replace it, including with null.
        /// </summary>
        public List<CiCommand> ciCommands;

        public CiCommands()
        {
            ciCommands = new List<CiCommand>();
        }
    }



    public class CiCommand
    {
        public override string ToString()
        {
            // Joins the two texts with a separator, so Cmd "a" and Description "b" give "a | b".
            return this.Cmd + " | " + this.Description;
        }
        private string _cmd;
        public string _description;
        private CiType _type;


        public CiCommand(string cmd, string description, CiType type)
        {
            this.Cmd = cmd;
            this.Description = description;
            this.Type = type;
        }

        public string Cmd
        {
            get
            {
                return this._cmd;
            }
            set
            {
                this._cmd = value;
            }
        }

        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
            }
        }

        public CiType Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }
    }
}

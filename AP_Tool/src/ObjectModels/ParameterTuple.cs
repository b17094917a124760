/*
 * Plain pair of a name and a 16-bit value in public fields; ToString returns the name, so anything
 * that formats the object as text shows it.
 */
using System;

namespace AP_Tool.ObjectModels
{
    public class ParameterTuple
    {
        public string Name;
        public UInt16 Value;

        public ParameterTuple()
        {
        }

        public ParameterTuple(string name, UInt16 value)
        {
            this.Name = name;
            this.Value = value;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

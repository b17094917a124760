/*
 * Describes one command-line parameter with settable properties: its name, description lines,
 * allowed values (each a string paired with a string array), and whether it is optional.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Metadata.Ecma335;

namespace AP_Tool_CLI
{
    class ProgramParameters
    {
        /// <summary>
        /// Leaves every property null or false until it is set.
        /// </summary>
        public ProgramParameters() { }
        public ProgramParameters(string name, string[] description, List<Tuple<string, string[]>> possible_values, bool is_optional)
        {
            param_name = name;
            param_description = description;
            param_values = possible_values;
            x_optional = is_optional;
        }
        public string param_name { get; set; }
        public string[] param_description { get; set; }
        public List<Tuple<string, string[]>> param_values { get; set; }
        public bool x_optional { get; set; }
    }
}

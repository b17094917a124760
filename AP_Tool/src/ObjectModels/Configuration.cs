/*
 * Holds a list of APModule entries and a ushort master index. The constructor does nothing, so
 * APSystem stays null and APIndexMaster stays 0 until they are assigned.
 */
using System.Collections.Generic;
using System.Windows;

namespace AP_Tool.ObjectModels
{
    public class Configuration
    {
        public List<APModule> APSystem;
        public ushort APIndexMaster;

        public Configuration()
        {
            
        }

    }
}

using System.Collections.Generic;

namespace TCI_Handling
{
    /// <summary>
    /// The system description of a PID file (TCI tool parameter file, version 1.1) as read by
    /// TCITPF_Parser: subsystems, their devices and each device's parameters.
    /// </summary>
    public static class TCITPF1_1
    {
        public class InvocationInterface
        {
            public List<Subsystem> SubsystemList { get; set; } = new List<Subsystem>();
        }

        public class Subsystem
        {
            public List<Device> DeviceList { get; set; } = new List<Device>();
        }

        /// <summary>
        /// IsSelected marks the device the tool was called for.
        /// </summary>
        public class Device
        {
            public bool IsSelected { get; set; }

            public List<Parameter> ParameterList { get; set; } = new List<Parameter>();
        }

        public class Parameter
        {
            public string Name { get; set; } = "";

            public string Value { get; set; } = "";
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TCI_Handling
{
    /// <summary>
    /// Reads a PID file, an XML document of this form (element names are matched without their
    /// XML namespace):
    /// <code>
    /// &lt;InvocationInterface&gt;
    ///   &lt;SubsystemList&gt;&lt;Subsystem&gt;
    ///     &lt;DeviceList&gt;&lt;Device IsSelected="true"&gt;
    ///       &lt;ParameterList&gt;&lt;Parameter Name="IPAddress" Value="192.168.0.1"/&gt;&lt;/ParameterList&gt;
    ///     &lt;/Device&gt;&lt;/DeviceList&gt;
    ///   &lt;/Subsystem&gt;&lt;/SubsystemList&gt;
    /// &lt;/InvocationInterface&gt;
    /// </code>
    /// </summary>
    public static class TCITPF_Parser
    {
        /// <summary>
        /// Returns 0 and the read tree; 1 if the file cannot be read or is no XML, 2 if it is no
        /// InvocationInterface or holds an invalid value. On failure invocation is null.
        /// </summary>
        public static int Parse_TCIFile(string path, out TCITPF1_1.InvocationInterface invocation)
        {
            invocation = null;
            XElement root;
            try
            {
                root = XDocument.Load(path).Root;
            }
            catch (Exception)
            {
                return 1;
            }

            if (root == null || root.Name.LocalName != "InvocationInterface")
            {
                return 2;
            }

            try
            {
                invocation = new TCITPF1_1.InvocationInterface
                {
                    SubsystemList = Items(root, "SubsystemList", "Subsystem").Select(sub => new TCITPF1_1.Subsystem
                    {
                        DeviceList = Items(sub, "DeviceList", "Device").Select(dev => new TCITPF1_1.Device
                        {
                            IsSelected = (bool?)dev.Attribute("IsSelected") ?? false,
                            ParameterList = Items(dev, "ParameterList", "Parameter").Select(par => new TCITPF1_1.Parameter
                            {
                                Name = (string)par.Attribute("Name") ?? "",
                                Value = (string)par.Attribute("Value") ?? ""
                            }).ToList()
                        }).ToList()
                    }).ToList()
                };
            }
            catch (FormatException)
            {
                return 2;
            }
            return 0;
        }

        private static IEnumerable<XElement> Items(XElement parent, string listName, string itemName)
        {
            return parent.Elements().Where(list => list.Name.LocalName == listName)
                         .Elements().Where(item => item.Name.LocalName == itemName);
        }
    }
}

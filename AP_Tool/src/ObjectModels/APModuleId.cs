/*
 * Builds the identity record of one module type and works out which of its three AP ports exist,
 * reading a JSON description that is embedded as a resource in the running assembly. The
 * constructor stores code, type, name and system, then calls GetAPPortAvailability, which finds
 * the resource named after Type, parses it through APDD_Handler and walks its port and fieldbus
 * lists. The schema version decides which typed view is walked and which port details are kept.
 * The four port arrays are replaced only when that walk finishes; otherwise they keep their
 * defaults.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using Json_Handling;
using Json_Handling.APDD_Basic;
using AP_Tool.Helper;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Represents an Object containing the main information of APML
    /// </summary>
    public class APModuleId
    {
        #region Fields
        /// <summary>
        /// Receives the ushort code from the constructor, so it always starts in the 0 to 65535
        /// range.
        /// </summary>
        private int _code;
        private string _type;
        private string _name;
        private APSystemType _system;
        private string _ident_code;
        /// <summary>
        /// Index 0 to 2 stands for port type 1 to 3; all true by default, so a module whose JSON is
        /// missing or unreadable reports every port as available.
        /// </summary>
        private bool[] ap_port_availability = { true, true, true };
        /// <summary>
        /// Parallel to ap_port_availability; "n/a" stays for ports that are not found or when the
        /// schema version does not supply names.
        /// </summary>
        private string[] aPPortName = { "n/a", "n/a", "n/a" };
        /// <summary>
        /// -1 marks a port without a known fieldbus type; otherwise it holds the FieldbusType value
        /// read from the JSON.
        /// </summary>
        private double[] aPPortFieldbusType = { -1, -1, -1 };
        /// <summary>
        /// -1 marks a port without a known connector type.
        /// </summary>
        private double[] aPPortConnectorType = { -1, -1, -1 };
        #endregion
        #region Constructors

        public APModuleId(ushort code, string type, string name, APSystemType system)
        {
            this._code = code;
            this._type = type;
            this._system = system;
            this._name = name;
            // Must come after _type is set, because the resource lookup builds its file name from
            // Type.
            GetAPPortAvailability();
        }
        #endregion

        #region Properties
        /// <summary>
        /// code of the module
        /// </summary>
        public int Code { get => _code; set => _code = value; }
        /// <summary>
        /// Type of the module
        /// </summary>
        public string Type { get => _type; set => _type = value; }
        /// <summary>
        /// Name of the module
        /// </summary>
        public string Name { get => _name; set => _name = value; }
        /// <summary>
        /// AP system of the module
        /// </summary>
        public APSystemType System { get => _system; set => _system = value; }
        /// <summary>
        /// Ident code of the module
        /// </summary>
        public string IdentCode { get => _ident_code; set => _ident_code = value; }
        /// <summary>
        /// Information to which Ports in the module are available
        /// </summary>
        public bool[] APPortAvailability { get => ap_port_availability; set => ap_port_availability = value; }
        
        /// <summary>
        /// Name of the Port
        /// </summary>
        public string[] APPortName { get => aPPortName; set => aPPortName = value; }
        /// <summary>
        /// FieldbusType (), e.g. Ethernet, I-Port-Slave...
        /// </summary>
        public double[] APPortFieldbusType { get => aPPortFieldbusType; set => aPPortFieldbusType = value; }
        /// <summary>
        /// ConnectorType, e.g. M12, RJ45,...
        /// </summary>
        public double[] APPortConnectorType { get => aPPortConnectorType; set => aPPortConnectorType = value; }
        #endregion
        #region Methods
        /// <summary>
        /// Go through all APPorts within the json file to find out, if an AP Port is available
        /// </summary>
        public void GetAPPortAvailability()
        {
            // Any failure while loading or reading the resource is swallowed, leaving the port
            // arrays at their current values.
            try
            {
                var APDD_Handler = new APDD_Handler(false);
                Json_Handling.APDD APDD_Object = null;
                if (APDD_Object == null)
                {
                    // The JSON descriptions are read from this assembly's embedded resources, not
                    // from disk.
                    var templateAssembly = Assembly.GetExecutingAssembly();
                    // For a Type of "ABC" the search key is "ABC.json".
                    string fileName = Type + ".json";
                    var resource = templateAssembly.GetManifestResourceNames();
                    // With no embedded resources at all the method returns early and the defaults
                    // stay.
                    if (resource == null || resource.Count() == 0)
                    {
                        return;
                    }
                    // Matching on the end of the name lets a namespace-prefixed resource such as
                    // "Some.Folder.ABC.json" be found; the first match is taken.
                    var name = resource.FirstOrDefault(str => str.EndsWith(fileName));
                    if (name == null)
                    {
                        return;
                    }
                    using (Stream stream = templateAssembly.GetManifestResourceStream(name))
                    {
                        using (StreamReader reader = new(stream))
                        {
                            string result = reader.ReadToEnd();
                            string error = "";
                            // ReadAPDDString fills APDD_Object through the ref parameter; the
                            // error text it returns is not examined.
                            APDD_Handler.ReadAPDDString(result, ref APDD_Object, ref error);
                            // Without a parsed object or its basic part there is nothing to walk,
                            // so the defaults stay.
                            if (APDD_Object == null || APDD_Object.basic == null)
                            {
                                return;
                            }
                        }
                    }
                }
                try
                {
                    // Working copies, so the fields change only if the whole switch completes;
                    // availability starts all false, so ports absent from the JSON end up
                    // unavailable.
                    bool[] availability = new bool[3];
                    string[] portName = { "n/a", "n/a", "n/a" };
                    double[] type = { -1, -1, -1 };
                    double[] connectorType = { -1, -1, -1 };
                    // The schema version chooses which typed view of the same document is read:
                    // v14, v15 (also used for 16) or the basic view.
                    switch (APDD_Object.basic.Description.ApddSchemaVersion)
                    {
                        case 14:
                            {
                                foreach (Json_Handling.APDD_v14.PortList port in APDD_Object.apdd_v14.CommunicationConfiguration.ApPorts.PortList)
                                {
                                    // A port counts as belonging to a fieldbus when that
                                    // fieldbus's port list holds an entry whose Ref equals the
                                    // port's Id.
                                    foreach (Json_Handling.APDD_v14.FieldbusList fieldbus in APDD_Object.apdd_v14.CommunicationConfiguration.ApPorts.FieldbusList)
                                    {
                                        if (fieldbus.FieldbusPortList.FirstOrDefault(e => e.Ref.Equals(port.Id)) != null)
                                        {
                                            // Schema 14 accepts only I-Port slave fieldbuses.
                                            if (fieldbus.FieldbusType == (double)FieldbusTypeContainer.I_Port_Slave)
                                            {
                                                // Type is read through the basic PortList view; only
                                                // types 1 to 3 map to an array slot, e.g. Type 2
                                                // goes to index 1, and other values are ignored.
                                                if (((Json_Handling.APDD_Basic.PortList)port).Type >= 1 && ((Json_Handling.APDD_Basic.PortList)port).Type <= 3)
                                                {
                                                    // Schema 14 only marks availability, so names,
                                                    // fieldbus types and connector types stay at "n/a"
                                                    // and -1.
                                                    availability[(int)((Json_Handling.APDD_Basic.PortList)port).Type - 1] = true;
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        case 15:
                        case 16:
                            {
                                foreach (Json_Handling.APDD_v15.PortList port in APDD_Object.apdd_v15.CommunicationConfiguration.ApPorts.PortList)
                                {
                                    foreach (Json_Handling.APDD_v15.FieldbusList fieldbus in APDD_Object.apdd_v15.CommunicationConfiguration.ApPorts.FieldbusList)
                                    {
                                        if (fieldbus.FieldbusPortList.FirstOrDefault(e => e.Ref.Equals(port.Id)) != null)
                                        {
                                            // Schemas 15 and 16 accept I-Port device fieldbuses as
                                            // well as slaves.
                                            if (fieldbus.FieldbusType == (double)FieldbusTypeContainer.I_Port_Slave || fieldbus.FieldbusType == (double)FieldbusTypeContainer.I_Port_Device)
                                            {
                                                if (((Json_Handling.APDD_Basic.PortList)port).Type >= 1 && ((Json_Handling.APDD_Basic.PortList)port).Type <= 3)
                                                {
                                                    // All four arrays are filled at the same index, so
                                                    // they describe the same port; a later matching
                                                    // fieldbus overwrites an earlier one.
                                                    availability[(int)((Json_Handling.APDD_Basic.PortList)port).Type - 1] = true;
                                                    portName[(int)((Json_Handling.APDD_Basic.PortList)port).Type - 1] = port.Name;
                                                    type[(int)((Json_Handling.APDD_Basic.PortList)port).Type - 1] = fieldbus.FieldbusType;
                                                    connectorType[(int)((Json_Handling.APDD_Basic.PortList)port).Type - 1] = port.ConnectorType;
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        default:
                            {
                                // Other schema versions skip the fieldbus check and mark every
                                // port whose Type is 1 to 3.
                                foreach (Json_Handling.APDD_Basic.PortList port in APDD_Object.basic.CommunicationConfiguration.ApPorts.PortList)
                                {
                                    if (port.Type >= 1 && port.Type <= 3)
                                    {
                                        availability[(int)port.Type - 1] = true;
                                    }
                                }
                                break;
                            }
                    }

                    // All four arrays are swapped in together after the walk, so readers never see
                    // a mix of old and new port data.
                    this.APPortAvailability = availability;
                    this.APPortName = portName;
                    this.APPortFieldbusType = type;
                    this.APPortConnectorType = connectorType;
                }
                catch (Exception)
                {
                    // APDD error in JSON
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ToString method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A module with Type "ABC" and Code 42 is shown as "ABC (42)".
            return Type + " (" + Code.ToString() + ")";
        }
        #endregion
    }
}

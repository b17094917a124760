using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace Json_Handling.AP_Target_Topology
{

    /// <summary>
    /// Sets the desired topology of an IO-Link Master, independent of the physical
    /// connected devices. Used for specifying exchange devices on AP.
    /// </summary>
    public class APTargetTopology
    {
        /// <summary>
        /// Additional properties are not explicitly modelled. They will be stored in
        /// this dictionary as Name-Value pais during the JSON deserialzation process.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
        
        /// <summary>
        /// Every file must carry Description and DeviceList; both start non-null so a new object
        /// can be serialized as is.
        /// </summary>
        [JsonProperty("Description", Required = Required.Always)]
        [Required]
        public Description Description { get; set; } = new Description();
       
        /// <summary>
        /// List of devices attached to the IO-Link master
        /// </summary>
        [JsonProperty("DeviceList", Required = Required.Always)]
        [Required]
        public ICollection<DeviceList> DeviceList { get; set; } = new Collection<DeviceList>();
    }

    /// <summary>
    /// Information related to the topology file itself.
    /// </summary>
    public class Description
    {
        /// <summary>
        /// Additional properties are not explicitly modelled. They will be stored in
        /// this dictionary as Name-Value pais during the JSON deserialzation process.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
        
        /// <summary>
        /// Indicates the tool or user that generated the description (e.g. path and
        /// filename of the FDT or analysis tool responsible for its generation)
        /// </summary>
        [JsonProperty("GeneratedBy", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string? GeneratedBy { get; set; }

        /// <summary>
        /// Version identifier of this wire description
        /// </summary>
        [JsonProperty("TargetTopologySchemaVersion", Required = Required.Always)]
        public int TargetTopologySchemaVersion { get; set; }

        /// <summary>
        /// User-defined version identifier of this wire description
        /// </summary>
        [JsonProperty("FileVersion", Required = Required.Always)]
        public int FileVersion { get; set; }

        /// <summary>
        /// ISO 8601 compliant timestamp of the wire description revision
        /// </summary>
        [JsonProperty("FileVersionDate", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string? FileVersionDate { get; set; }
    }

    /// <summary>
    /// Parameter define the position and the properties of a connected device on the
    /// IO-Link port.
    /// </summary>
    public class DeviceList
    {
        /// <summary>
        /// MK2 segment specific serial number of the IO-Link Master port, where the
        /// device is attached
        /// </summary>
        [JsonProperty("KoKaID", Required = Required.Always)]
        [Range(1, 2147483647)]
        public int KoKaID { get; set; }

        /// <summary>
        /// The manufacturer specific consecutive serial number distinguishing each
        /// master port from one another.
        /// </summary>
        [JsonProperty("ManKaID", Required = Required.Always)]
        [Range(0, 2147483647)]
        public int ManKaID { get; set; }

        /// <summary>
        /// Vendor and product id of the connected device, represented by its four byte
        /// COPY Code
        /// </summary>
        [JsonProperty("ModuleCode", Required = Required.Always)]
        public int ModuleCode { get; set; }

        /// <summary>
        /// The Target Topology definition contains information about all connected
        /// devices. If a device is declared invisible, it will not occur in the eWolke
        /// and it cannot be added or removed to the device group dynamically via the
        /// Module Check.
        /// COPY true=not navigatable in network view (e.g. DP sub-slot device)
        /// </summary>
        [JsonProperty("Invisible", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool Invisible { get; set; }


        /// <summary>
        /// When a virtual device is defined in the Target Topology, this original APDD
        /// is inserted as a device that must be present. May be absent on those
        /// occassions when the topology was constructed manually.
        /// </summary>
        [JsonProperty("Virtual", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]        
        public bool Virtual { get; set; }

        /// <summary>
        /// COPY Key of a virtual device within the device list
        /// </summary>
        [JsonProperty("ProxyKoKaID", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(1, 2147483647)]
        public int ProxyKoKaID { get; set; }

        /// <summary>
        /// The Target Topology definition contains information about all connected
        /// devices. If a device is declared to be missable, it will not occur in the
        /// list of missing devices and it cannot be replaced.
        /// COPY true=is not required to be present
        /// </summary>
        [JsonProperty("Missable", Required = Required.Always)]
        public bool Missable { get; set; }

        /// <summary>
        /// Starting byte offset of the process input data of this device
        /// </summary>
        [JsonProperty("InputDataOffset", Required = Required.Always)]
        public int InputDataOffset { get; set; }

        /// <summary>
        /// Length of the process input data of this device in bytes
        /// </summary>
        [JsonProperty("InputDataLength", Required = Required.Always)]
        public int InputDataLength { get; set; }

        /// <summary>
        /// Length of the process input data in byte within the Oscilloscope channel
        /// view (might deviate from "InputDataLength" when data can be split into
        /// separate channels)
        /// </summary>
        [JsonProperty("InputChannelDataLength", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int InputChannelDataLength { get; set; }

        /// <summary>
        /// Starting byte offset of the process output data of this device
        /// </summary>
        [JsonProperty("OutputDataOffset", Required = Required.Always)]
        public int OutputDataOffset { get; set; }

        /// <summary>
        /// Length of the process output data of this device in bytes
        /// </summary>
        [JsonProperty("OutputDataLength", Required = Required.Always)]
        public int OutputDataLength { get; set; }

        /// <summary>
        /// Length of the process output data in byte within the Oscilloscope channel
        /// view (might deviate from "OutputDataLength" when data can be split into
        /// separate channels)
        /// </summary>
        [JsonProperty("OutputChannelDataLength", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int OutputChannelDataLength { get; set; }

        /// <summary>
        /// Starting byte offset of the config data segment of this device
        /// </summary>
        [JsonProperty("ConfigDataOffset", Required = Required.Always)]
        public int ConfigDataOffset { get; set; }

        /// <summary>
        /// Length of the config data segment of this device in bytes
        /// </summary>
        [JsonProperty("ConfigDataLength", Required = Required.Always)]
        public int ConfigDataLength { get; set; }

        /// <summary>
        /// Additional properties are not explicitly modelled. They will be stored in
        /// this dictionary as Name-Value pais during the JSON deserialzation process.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
        
    }
}

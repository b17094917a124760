/*
 * Plain data classes that Newtonsoft.Json maps to and from sections of a JSON document, using the
 * key named in each JsonProperty. The classes nest into one another. DeviceIdentification,
 * DiagnosisList, WebServer and Trace point at ParameterIdVariantSwitch pairs, Dependencies holds
 * ModulesNeeded and MechanicBackplane, and WebInterface holds WebServer and WebSites. Several
 * lists reuse ReadParameter or InputData as their element type. Rules are checked at two separate
 * stages: Json.NET enforces Required.Always and Required.DisallowNull while converting, and Range,
 * MinLength, StringLength, RegularExpression and the Required attribute apply only when a
 * DataAnnotations validator runs over the object.
 */
namespace Json_Handling.APDD_Basic
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Wraps the diagnosis entries. If the DiagnosisList key is missing or null, deserialization
    /// throws a JsonSerializationException. A new instance starts with an empty collection rather
    /// than null.
    /// </summary>
    public class Diagnoses
    {
        [JsonProperty("DiagnosisList", Required = Required.Always)]
        [Required]
        public System.Collections.Generic.ICollection<DiagnosisList> DiagnosisList { get; set; } = new System.Collections.ObjectModel.Collection<DiagnosisList>();
    }

    public class PhysicalQuantities
    {
        /// <summary>
        /// Validation accepts 0 to 65535, the unsigned 16-bit range. Json.NET itself only checks
        /// that the key is present, so an out-of-range number still deserializes.
        /// </summary>
        [JsonProperty("PhysicalQuantityId", Required = Required.Always)]
        [Range(0, 65535)]
        public int PhysicalQuantityId { get; set; }

        /// <summary>
        /// Required(AllowEmptyStrings = true) lets "" pass validation while still rejecting null.
        /// The JSON key must exist either way.
        /// </summary>
        [JsonProperty("Name", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Name { get; set; }

        /// <summary>
        /// The key may be absent, which leaves this reference null. On serialization a null
        /// reference is left out of the output.
        /// </summary>
        [JsonProperty("DependsOn", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ParameterIdVariantSwitch DependsOn { get; set; }

        /// <summary>
        /// Required.Always demands the key but does not count elements, so an empty array
        /// deserializes. Only validation, through MinLength(1), expects at least one unit.
        /// </summary>
        [JsonProperty("PhysicalUnits", Required = Required.Always)]
        [Required]
        [MinLength(1)]
        public System.Collections.Generic.ICollection<PhysicalUnits> PhysicalUnits { get; set; } = new System.Collections.ObjectModel.Collection<PhysicalUnits>();
    }

    /// <summary>
    /// Both members are optional. A missing key leaves the property null, so code reading a
    /// Dependencies object has to check for null before use.
    /// </summary>
    public class Dependencies
    {
        [JsonProperty("ModulesNeeded", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<ModulesNeeded> ModulesNeeded { get; set; }

        [JsonProperty("MechanicBackplane", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public MechanicBackplane MechanicBackplane { get; set; }
    }

    /// <summary>
    /// The trace list is optional and null when absent. When it is present, validation expects at
    /// least one entry.
    /// </summary>
    public class LifeTimeData
    {
        [JsonProperty("Trace", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [MinLength(1)]
        public System.Collections.Generic.ICollection<Trace> Trace { get; set; }
    }

    public class Profiles
    {
        /// <summary>
        /// SupportedProfiles is itself an int collection, so this key holds a plain JSON array of
        /// numbers. A new Profiles object starts with an empty one.
        /// </summary>
        [JsonProperty("SupportedProfiles", Required = Required.Always)]
        [Required]
        [MinLength(1)]
        public SupportedProfiles SupportedProfiles { get; set; } = new SupportedProfiles();
    }

    /// <summary>
    /// All three members are optional and stay null when their keys are absent. The two lists carry
    /// MinLength(1) for validation.
    /// </summary>
    public class WebInterface
    {
        [JsonProperty("WebServer", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public WebServer WebServer { get; set; }

        [JsonProperty("WebSites", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [MinLength(1)]
        public System.Collections.Generic.ICollection<WebSites> WebSites { get; set; }

        [JsonProperty("WebFiles", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [MinLength(1)]
        public System.Collections.Generic.ICollection<WebFiles> WebFiles { get; set; }
    }

    public class EnumDataTypes
    {
        /// <summary>
        /// The validated range is 1 to int.MaxValue, so 0 or a negative Id fails validation even
        /// though it deserializes.
        /// </summary>
        [JsonProperty("Id", Required = Required.Always)]
        [Range(1, 2147483647)]
        public int Id { get; set; }

        [JsonProperty("Name", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Name { get; set; }

        /// <summary>
        /// An int can never be null, so an absent EthercatEnumId stays 0. NullValueHandling.Ignore
        /// never omits 0, so serialization always writes this key.
        /// </summary>
        [JsonProperty("EthercatEnumId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(1, 2147483647)]
        public int EthercatEnumId { get; set; }

        [JsonProperty("DataType", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string DataType { get; set; }

        /// <summary>
        /// Bits must be at least 1 when validated. Json.NET only requires the key.
        /// </summary>
        [JsonProperty("Bits", Required = Required.Always)]
        [Range(1, 2147483647)]
        public int Bits { get; set; }

        [JsonProperty("EnumValues", Required = Required.Always)]
        [Required]
        [MinLength(1)]
        public System.Collections.Generic.ICollection<EnumValues> EnumValues { get; set; } = new System.Collections.ObjectModel.Collection<EnumValues>();
    }

    /// <summary>
    /// Refers to one parameter by id and instance. Several sections reuse this shape wherever a
    /// single parameter is referenced.
    /// </summary>
    public class ParameterIdVariantSwitch
    {
        /// <summary>
        /// The validated upper bound 4294967295 is 2^32 − 1, which exceeds int.MaxValue. A value
        /// such as 3000000000 therefore needs a long; an int would overflow.
        /// </summary>
        [JsonProperty("ParameterId", Required = Required.Always)]
        [Range(1, 4.294967295E+09)]
        public long ParameterId { get; set; }

        [JsonProperty("ParameterInstance", Required = Required.Always)]
        [Range(0, 65535)]
        public int ParameterInstance { get; set; }
    }

    /// <summary>
    /// All six nested references are mandatory keys. Each starts as a fresh instance, so a new
    /// object never holds null here, but their ParameterId stays 0 until set.
    /// </summary>
    public class DeviceIdentification
    {
        [JsonProperty("ProductFamily", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string ProductFamily { get; set; }

        /// <summary>
        /// VendorId carries no range attribute, so any int passes validation.
        /// </summary>
        [JsonProperty("VendorId", Required = Required.Always)]
        public int VendorId { get; set; }

        [JsonProperty("FirmwareVersion", Required = Required.Always)]
        [Required]
        public ParameterIdVariantSwitch FirmwareVersion { get; set; } = new ParameterIdVariantSwitch();

        [JsonProperty("LibApVersion", Required = Required.Always)]
        [Required]
        public ParameterIdVariantSwitch LibApVersion { get; set; } = new ParameterIdVariantSwitch();

        [JsonProperty("ApAsicHardwareVersion", Required = Required.Always)]
        [Required]
        public ParameterIdVariantSwitch ApAsicHardwareVersion { get; set; } = new ParameterIdVariantSwitch();

        [JsonProperty("FieldbusSerialNumber", Required = Required.Always)]
        [Required]
        public ParameterIdVariantSwitch FieldbusSerialNumber { get; set; } = new ParameterIdVariantSwitch();

        [JsonProperty("ProductKey", Required = Required.Always)]
        [Required]
        public ParameterIdVariantSwitch ProductKey { get; set; } = new ParameterIdVariantSwitch();

        [JsonProperty("HardwareVersion", Required = Required.Always)]
        [Required]
        public ParameterIdVariantSwitch HardwareVersion { get; set; } = new ParameterIdVariantSwitch();
    }

    public class VariantList
    {
        /// <summary>
        /// Using int.MaxValue as the maximum leaves only the minimum in force. "ab" fails
        /// validation and "abc" passes, and the Required attribute here also rejects an empty
        /// string.
        /// </summary>
        [JsonProperty("Name", Required = Required.Always)]
        [Required]
        [StringLength(int.MaxValue, MinimumLength = 3)]
        public string Name { get; set; }

        [JsonProperty("Description", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Description { get; set; }

        /// <summary>
        /// Both id lists are optional, hold any ints, and are null when their keys are absent.
        /// </summary>
        [JsonProperty("ChannelGroupIds", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<int> ChannelGroupIds { get; set; }

        [JsonProperty("ParameterGroupIds", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<int> ParameterGroupIds { get; set; }

        /// <summary>
        /// Profile reuses SupportedProfiles, so it serializes as an array of ints in the same form
        /// as Profiles.SupportedProfiles.
        /// </summary>
        [JsonProperty("Profile", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [MinLength(1)]
        public SupportedProfiles Profile { get; set; }

        /// <summary>
        /// This key is mandatory. A new VariantList starts with an empty VariantIdentification
        /// rather than null.
        /// </summary>
        [JsonProperty("VariantIdentification", Required = Required.Always)]
        [Required]
        public VariantIdentification VariantIdentification { get; set; } = new VariantIdentification();
    }

    /// <summary>
    /// ChannelId, Count and Offset are mandatory keys with no range. BitOffset is optional and
    /// reads as 0 when absent, which lies inside its validated 0 to 65535 range.
    /// </summary>
    public class Channels2
    {
        [JsonProperty("ChannelId", Required = Required.Always)]
        public int ChannelId { get; set; }

        [JsonProperty("Count", Required = Required.Always)]
        public int Count { get; set; }

        [JsonProperty("Offset", Required = Required.Always)]
        public int Offset { get; set; }

        [JsonProperty("BitOffset", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 65535)]
        public int BitOffset { get; set; }
    }

    public class ParameterList
    {
        [JsonProperty("ParameterId", Required = Required.Always)]
        [Range(1, 4.294967295E+09)]
        public long ParameterId { get; set; }

        [JsonProperty("IsWritable", Required = Required.Always)]
        public bool IsWritable { get; set; }

        /// <summary>
        /// The Conditional list is optional and null when absent. When it is present, validation
        /// expects at least one entry.
        /// </summary>
        [JsonProperty("Conditional", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [MinLength(1)]
        public System.Collections.Generic.ICollection<Conditional> Conditional { get; set; }

        /// <summary>
        /// ApNodeId is optional. When absent it reads as 0, which is within the validated range of
        /// 0 to 500.
        /// </summary>
        [JsonProperty("ApNodeId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 500)]
        public int ApNodeId { get; set; }

        [JsonProperty("FieldbusSettings", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public FieldbusSettings FieldbusSettings { get; set; }

        [JsonProperty("ParameterInstances", Required = Required.Always)]
        [Required]
        public ParameterInstances ParameterInstances { get; set; } = new ParameterInstances();

        [JsonProperty("DataDefinition", Required = Required.Always)]
        [Required]
        public DataDefinition DataDefinition { get; set; } = new DataDefinition();

        /// <summary>
        /// Initialized to 1 so a newly built object already meets Range(1, 255). Deserialization
        /// always overwrites it because the key is mandatory.
        /// </summary>
        [JsonProperty("StorageLocation", Required = Required.Always)]
        [Range(1, 255)]
        public int StorageLocation { get; set; } = 1;
    }

    /// <summary>
    /// All five lists share the ReadParameter element type, so read, write, file and
    /// diagnostic-image entries have one JSON shape. Each key is mandatory but may hold an empty
    /// array.
    /// </summary>
    public class BaseInterface
    {
        [JsonProperty("ReadParameter", Required = Required.Always)]
        [Required]
        public System.Collections.Generic.ICollection<ReadParameter> ReadParameter { get; set; } = new System.Collections.ObjectModel.Collection<ReadParameter>();

        [JsonProperty("WriteParameter", Required = Required.Always)]
        [Required]
        public System.Collections.Generic.ICollection<ReadParameter> WriteParameter { get; set; } = new System.Collections.ObjectModel.Collection<ReadParameter>();

        [JsonProperty("ReadFile", Required = Required.Always)]
        [Required]
        public System.Collections.Generic.ICollection<ReadParameter> ReadFile { get; set; } = new System.Collections.ObjectModel.Collection<ReadParameter>();

        [JsonProperty("WriteFile", Required = Required.Always)]
        [Required]
        public System.Collections.Generic.ICollection<ReadParameter> WriteFile { get; set; } = new System.Collections.ObjectModel.Collection<ReadParameter>();

        [JsonProperty("GetFullDiagnosticImage", Required = Required.Always)]
        [Required]
        public System.Collections.Generic.ICollection<ReadParameter> GetFullDiagnosticImage { get; set; } = new System.Collections.ObjectModel.Collection<ReadParameter>();
    }

    public class ProvidedServiceList
    {
        [JsonProperty("Name", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Name { get; set; }

        /// <summary>
        /// SubCommandId and ServiceType are optional ints. They read as 0 when absent and are still
        /// written on output, since an int is never null.
        /// </summary>
        [JsonProperty("SubCommandId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 65535)]
        public int SubCommandId { get; set; }

        [JsonProperty("SubCommandName", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string SubCommandName { get; set; }

        [JsonProperty("ServiceType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 65535)]
        public int ServiceType { get; set; }

        [JsonProperty("Version", Required = Required.Always)]
        public int Version { get; set; }

        /// <summary>
        /// The Range check compares the enum's numeric value, so only members numbered 1 through 3
        /// pass validation.
        /// </summary>
        [JsonProperty("AccessLevel", Required = Required.Always)]
        [Range(1, 3)]
        public ProvidedServiceListAccessLevel AccessLevel { get; set; }

        [JsonProperty("ApNodeId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 500)]
        public int ApNodeId { get; set; }

        [JsonProperty("ServiceInstantiation", Required = Required.Always)]
        [Required]
        public ReadParameter ServiceInstantiation { get; set; } = new ReadParameter();

        [JsonProperty("InputData", Required = Required.Always)]
        [Required]
        public System.Collections.Generic.ICollection<InputData> InputData { get; set; } = new System.Collections.ObjectModel.Collection<InputData>();

        /// <summary>
        /// OutputData reuses the InputData element type, so input and output entries share one JSON
        /// shape.
        /// </summary>
        [JsonProperty("OutputData", Required = Required.Always)]
        [Required]
        public System.Collections.Generic.ICollection<InputData> OutputData { get; set; } = new System.Collections.ObjectModel.Collection<InputData>();
    }

    public class RequiredServicesList
    {
        /// <summary>
        /// ProvidingDevices is null when absent. When it is present, validation expects at least
        /// one device.
        /// </summary>
        [JsonProperty("ProvidingDevices", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [MinLength(1)]
        public System.Collections.Generic.ICollection<ProvidingDevices> ProvidingDevices { get; set; }

        /// <summary>
        /// An absent Optional key reads as false.
        /// </summary>
        [JsonProperty("Optional", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool Optional { get; set; }

        [JsonProperty("ServiceId", Required = Required.Always)]
        [Required]
        public ReadParameter ServiceId { get; set; } = new ReadParameter();

        /// <summary>
        /// The Versions key is mandatory but may hold any number of ints, including none.
        /// </summary>
        [JsonProperty("Versions", Required = Required.Always)]
        [Required]
        public System.Collections.Generic.ICollection<int> Versions { get; set; } = new System.Collections.ObjectModel.Collection<int>();
    }

    public class ApPorts
    {
        /// <summary>
        /// At least one port is expected by validation. Json.NET accepts an empty array as long as
        /// the key exists.
        /// </summary>
        [JsonProperty("PortList", Required = Required.Always)]
        [Required]
        [MinLength(1)]
        public System.Collections.Generic.ICollection<PortList> PortList { get; set; } = new System.Collections.ObjectModel.Collection<PortList>();
    }

    public class ProcessData
    {
        /// <summary>
        /// MinimumCycleTime is mandatory and unconstrained. The two nested sections below are
        /// optional and null when absent.
        /// </summary>
        [JsonProperty("MinimumCycleTime", Required = Required.Always)]
        public int MinimumCycleTime { get; set; }

        [JsonProperty("CrossCommunication", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public CrossCommunication CrossCommunication { get; set; }

        [JsonProperty("Synchronisation", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Synchronisation Synchronisation { get; set; }
    }

    /// <summary>
    /// Each timeout is optional. A present value is validated against its own floor of 1000, 100000
    /// or 1000000, with int.MaxValue as the ceiling in every case.
    /// </summary>
    public class Watchdog
    {
        [JsonProperty("ProcessDataWatchdogMinimumTimeout", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(1000, 2147483647)]
        public int ProcessDataWatchdogMinimumTimeout { get; set; }

        [JsonProperty("NrtWatchdogMinimumTimeout", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(100000, 2147483647)]
        public int NrtWatchdogMinimumTimeout { get; set; }

        [JsonProperty("StateTransitionMinimumTimeout", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(1000000, 2147483647)]
        public int StateTransitionMinimumTimeout { get; set; }
    }

    /// <summary>
    /// Three flags are held as ints that validation restricts to 0 or 1. Each reads as 0 when its
    /// key is absent.
    /// </summary>
    public class OptionalFeatures
    {
        [JsonProperty("KokaInvisible", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 1)]
        public int KokaInvisible { get; set; }

        [JsonProperty("KokaNeedProxy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 1)]
        public int KokaNeedProxy { get; set; }

        [JsonProperty("IsProxy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 1)]
        public int IsProxy { get; set; }
    }

    public class DiagnosisList
    {
        [JsonProperty("DiagnosisId", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [RegularExpression("^0[x][0-9a-fA-F]{8}$")]
        public string DiagnosisId { get; set; }

        [JsonProperty("Name", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Name { get; set; }

        [JsonProperty("Description", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Description { get; set; }

        [JsonProperty("Arguments", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [MinLength(1)]
        public System.Collections.Generic.ICollection<Arguments> Arguments { get; set; }

        [JsonProperty("Guideline", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Guideline { get; set; }

        /// <summary>
        /// Four optional parameter references follow. Each is null when its key is absent and is
        /// left out when null on output.
        /// </summary>
        [JsonProperty("ParameterIdSeverity", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ParameterIdVariantSwitch ParameterIdSeverity { get; set; }

        [JsonProperty("ParameterIdAcknowledgementType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ParameterIdVariantSwitch ParameterIdAcknowledgementType { get; set; }

        [JsonProperty("ParameterIdFaultReaction", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ParameterIdVariantSwitch ParameterIdFaultReaction { get; set; }

        [JsonProperty("ParameterIdRestartBehaviour", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ParameterIdVariantSwitch ParameterIdRestartBehaviour { get; set; }
    }

    public class PhysicalUnits
    {
        [JsonProperty("Name", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Name { get; set; }

        [JsonProperty("PhysicalUnitId", Required = Required.Always)]
        [Range(0, 2147483647)]
        public int PhysicalUnitId { get; set; }

        /// <summary>
        /// ScalingFactor and ScalingOffset are optional ints that read as 0 when absent. They carry
        /// no range, so any value passes validation.
        /// </summary>
        [JsonProperty("ScalingFactor", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int ScalingFactor { get; set; }

        [JsonProperty("ScalingOffset", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int ScalingOffset { get; set; }

        [JsonProperty("FormatString", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string FormatString { get; set; }
    }

    public class ModulesNeeded
    {
        /// <summary>
        /// ModuleCode is mandatory and unconstrained. PlaceInApSystem is optional and null when
        /// absent.
        /// </summary>
        [JsonProperty("ModuleCode", Required = Required.Always)]
        public int ModuleCode { get; set; }

        [JsonProperty("PlaceInApSystem", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public PlaceInApSystem PlaceInApSystem { get; set; }
    }

    public class MechanicBackplane
    {
        [JsonProperty("MechanicBackplaneValue", Required = Required.Always)]
        [Range(0, 2147483647)]
        public int MechanicBackplaneValue { get; set; }

        /// <summary>
        /// EnumDataType has the same validated range, 1 to int.MaxValue, as EnumDataTypes.Id.
        /// </summary>
        [JsonProperty("EnumDataType", Required = Required.Always)]
        [Range(1, 2147483647)]
        public int EnumDataType { get; set; }
    }

    /// <summary>
    /// Both members are optional, so a Trace entry may deserialize from an empty JSON object.
    /// </summary>
    public class Trace
    {
        [JsonProperty("Name", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("Data", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ParameterIdVariantSwitch Data { get; set; }
    }

    /// <summary>
    /// Deriving from Collection&lt;int&gt; without adding members gives a named type that Json.NET
    /// reads and writes as a JSON array of integers.
    /// </summary>
    public class SupportedProfiles : System.Collections.ObjectModel.Collection<int>
    {
    }

    public class WebServer
    {
        /// <summary>
        /// StartPage is optional. RunningPort is mandatory and starts as a fresh
        /// ParameterIdVariantSwitch.
        /// </summary>
        [JsonProperty("StartPage", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string StartPage { get; set; }

        [JsonProperty("RunningPort", Required = Required.Always)]
        [Required]
        public ParameterIdVariantSwitch RunningPort { get; set; } = new ParameterIdVariantSwitch();
    }

    public class WebSites
    {
        [JsonProperty("Title", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Title { get; set; }

        /// <summary>
        /// RequiredWebFiles is optional and holds ints. When it is present, validation expects at
        /// least one entry.
        /// </summary>
        [JsonProperty("RequiredWebFiles", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [MinLength(1)]
        public System.Collections.Generic.ICollection<int> RequiredWebFiles { get; set; }

        /// <summary>
        /// The File key is mandatory. A new WebSites object starts with a new File instance rather
        /// than null.
        /// </summary>
        [JsonProperty("File", Required = Required.Always)]
        [Required]
        public File File { get; set; } = new File();
    }
}

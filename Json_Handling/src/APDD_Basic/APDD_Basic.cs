/*
 * Maps the APDD JSON document onto Json.NET classes, with APDD as the root and each nested class
 * standing for one JSON object or array element. Each property carries two separate rule sets. The
 * first is Json.NET's Required setting, enforced while reading and writing: Always demands a
 * present, non-null key and otherwise throws JsonSerializationException, while DisallowNull lets
 * the key be absent but rejects an explicit null. The second is DataAnnotations attributes such as
 * Range or MinLength, which Json.NET ignores and which only take effect when a DataAnnotations
 * validator is run on the object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace Json_Handling.APDD_Basic;

public class APDD
{
    [JsonProperty("Metadata", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public Metadata Metadata { get; set; }

    [JsonProperty("ChannelGroups", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<ChannelGroups> ChannelGroups { get; set; }

    [JsonProperty("Channels", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<Channels> Channels { get; set; }

    [JsonProperty("ParameterGroups", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<ParameterGroups> ParameterGroups { get; set; }

    [JsonProperty("Parameters", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public Parameters Parameters { get; set; }

    [JsonProperty("Services", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public Services Services { get; set; }

    [JsonProperty("Diagnoses", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public Diagnoses Diagnoses { get; set; }

    [JsonProperty("Dependencies", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public Dependencies Dependencies { get; set; }

    [JsonProperty("LifeTimeData", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public LifeTimeData LifeTimeData { get; set; }

    [JsonProperty("Profiles", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public Profiles Profiles { get; set; }
    
    [JsonProperty("WebInterface", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public WebInterface WebInterface { get; set; }

    /// <summary>
    /// Description, Variants and CommunicationConfiguration use Required.Always, so reading JSON
    /// that lacks any of them, or sets one to null, throws JsonSerializationException. The
    /// initializers keep them non-null on a newly constructed root, so serializing a fresh object
    /// does not throw for these keys.
    /// </summary>
    [Required]
    [JsonProperty("Description", Required = Required.Always)]
    public Description Description { get; set; } = new Description();


    [Required]
    [JsonProperty("Variants", Required = Required.Always)]
    public Variants Variants { get; set; } = new Variants();


    [Required]
    [JsonProperty("CommunicationConfiguration", Required = Required.Always)]
    public CommunicationConfiguration CommunicationConfiguration { get; set; } = new CommunicationConfiguration();
}

public class Metadata
{
    /// <summary>
    /// MinLength(1) is checked only by validation, and a null list passes it, so an absent key is
    /// accepted there while an empty array is reported; Json.NET itself accepts both.
    /// </summary>
    [JsonProperty("EnumDataTypes", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    [MinLength(1)]
    public ICollection<EnumDataTypes> EnumDataTypes { get; set; }
}

public class Description
{
    [Required(AllowEmptyStrings = true)]
    [JsonProperty("GeneratedBy", Required = Required.Always)]
    public string GeneratedBy { get; set; }

    /// <summary>
    /// An int is never null, so it is always written; on read, Required.Always throws when the key
    /// is missing rather than leaving 0.
    /// </summary>
    [JsonProperty("ApddSchemaVersion", Required = Required.Always)]
    public int ApddSchemaVersion { get; set; }

    [JsonProperty("FileVersion", Required = Required.Always)]
    public int FileVersion { get; set; }

    /// <summary>
    /// The pattern checks shape only: a four-digit year starting with 2, then a two-digit month and
    /// a two-digit day separated by hyphens. The month's first digit is limited to 0–1 and the
    /// day's to 0–3, and nothing may follow the day; Json.NET does not apply it.
    /// </summary>
    [Required(AllowEmptyStrings = true)]
    [JsonProperty("FileVersionDate", Required = Required.Always)]
    [RegularExpression("^2[0-9]{3}-[0-1]{1}[0-9]{1}-[0-3]{1}[0-9]{1}$")]
    public string FileVersionDate { get; set; }
}

public class Variants
{
    /// <summary>
    /// Range keeps the code within 16 bits, 0 to 65535 (0xFFFF), so 65536 fails validation.
    /// </summary>
    [Range(0, 0xFFFF)]
    [JsonProperty("DefaultModuleCode", Required = Required.Always)]
    public int DefaultModuleCode { get; set; }

    [JsonProperty("ParameterIdVariantSwitch", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public ParameterIdVariantSwitch ParameterIdVariantSwitch { get; set; }

    [Required]
    [JsonProperty("DeviceIdentification", Required = Required.Always)]
    public DeviceIdentification DeviceIdentification { get; set; } = new DeviceIdentification();


    /// <summary>
    /// The initializer gives a fresh Variants an empty collection. With Json.NET's default
    /// ObjectCreationHandling.Auto, deserialized elements are added into that existing instance
    /// rather than a new one.
    /// </summary>
    [Required]
    [JsonProperty("VariantList", Required = Required.Always)]
    public ICollection<VariantList> VariantList { get; set; } = new Collection<VariantList>();
}

public class ChannelGroups
{
    [Required(AllowEmptyStrings = true)]
    [JsonProperty("Name", Required = Required.Always)]
    public string Name { get; set; }

    [JsonProperty("ChannelGroupId", Required = Required.Always)]
    public int ChannelGroupId { get; set; }

    /// <summary>
    /// As an int this is never null, so DisallowNull and NullValueHandling.Ignore never drop it: it
    /// is always written, as 0 when unset, and stays 0 when the key is missing on read.
    /// </summary>
    [JsonProperty("FailSafeParameterGroupId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public int FailSafeParameterGroupId { get; set; }

    [JsonProperty("ParameterGroupIds", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<int> ParameterGroupIds { get; set; }

    /// <summary>
    /// Required.Always demands the array itself; MinLength(1) additionally asks a validator for at
    /// least one Channels2 entry, which Json.NET does not enforce.
    /// </summary>
    [Required]
    [JsonProperty("Channels", Required = Required.Always)]
    [MinLength(1)]
    public ICollection<Channels2> Channels { get; set; } = new Collection<Channels2>();
}
public class Channels
{
    [JsonProperty("ChannelId", Required = Required.Always)]
    public int ChannelId { get; set; }

    [Required]
    [JsonProperty("Name", Required = Required.Always)]
    public string Name { get; set; }

    /// <summary>
    /// [Required] without AllowEmptyStrings fails an empty or whitespace-only string under
    /// validation, and StringLength asks for 8 to 1024 characters, so a 7-character text is
    /// reported; Json.NET only checks that the key is present and non-null.
    /// </summary>
    [Required]
    [JsonProperty("Description", Required = Required.Always)]
    [StringLength(1024, MinimumLength = 8)]
    public string Description { get; set; }

    /// <summary>
    /// StringEnumConverter writes the enum member name instead of its number, and by default also
    /// accepts an integer when reading.
    /// </summary>
    [Required(AllowEmptyStrings = true)]
    [JsonProperty("Direction", Required = Required.Always)]
    [JsonConverter(typeof(StringEnumConverter))]
    public ChannelsDirection Direction { get; set; }

    [Required(AllowEmptyStrings = true)]
    [JsonProperty("DataType", Required = Required.Always)]
    public string DataType { get; set; }

    [Range(1, int.MaxValue)]
    [JsonProperty("ArraySize", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public int ArraySize { get; set; }

    [Range(1, int.MaxValue)]
    [JsonProperty("Bits", Required = Required.Always)]
    public int Bits { get; set; }

    [Range(0, 0xFFFF)]
    [JsonProperty("Profile", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public int Profile { get; set; }

    [Range(0, 500)]
    [JsonProperty("ApNodeId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public int ApNodeId { get; set; }

    [JsonProperty("ParameterGroupIds", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<int> ParameterGroupIds { get; set; }

    [JsonProperty("ByteSwapNeeded", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public bool ByteSwapNeeded { get; set; }
}
public class ParameterGroups
{
    [Required(AllowEmptyStrings = true)]
    [JsonProperty("Name", Required = Required.Always)]
    public string Name { get; set; }

    [JsonProperty("ParameterGroupId", Required = Required.Always)]
    public int ParameterGroupId { get; set; }

    /// <summary>
    /// These ids are long while the group id lists use int, so a value such as 3000000000 is read
    /// here but would make Json.NET throw if it appeared in an int list.
    /// </summary>
    [Required]
    [JsonProperty("ParameterIds", Required = Required.Always)]
    [MinLength(1)]
    public ICollection<long> ParameterIds { get; set; } = new Collection<long>();
}

public class Parameters
{
    [JsonProperty("StartupParameterSize", Required = Required.Always)]
    public int StartupParameterSize { get; set; }

    [JsonProperty("ParameterList", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    [MinLength(1)]
    public ICollection<ParameterList> ParameterList { get; set; }
}

public class Services
{
    [JsonProperty("SupportedEngpVersions", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<string> SupportedEngpVersions { get; set; }

    [JsonProperty("ProvidedServiceList", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    [MinLength(1)]
    public ICollection<ProvidedServiceList> ProvidedServiceList { get; set; }

    [JsonProperty("RequiredServicesList", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<RequiredServicesList> RequiredServicesList { get; set; }

    [Required]
    [JsonProperty("BaseInterface", Required = Required.Always)]
    public BaseInterface BaseInterface { get; set; } = new BaseInterface();
}

public class CommunicationConfiguration
{
    [JsonProperty("Watchdog", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public Watchdog Watchdog { get; set; }


    /// <summary>
    /// The key must exist, and a validator rejects a delay of 0 or below.
    /// </summary>
    [Range(1, int.MaxValue)]
    [JsonProperty("StartupDelay", Required = Required.Always)]
    public int StartupDelay { get; set; }

    [JsonProperty("OptionalFeatures", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public OptionalFeatures OptionalFeatures { get; set; }

    [Required]
    [JsonProperty("ApPorts", Required = Required.Always)]
    public ApPorts ApPorts { get; set; } = new ApPorts();

    [Required]
    [JsonProperty("ProcessData", Required = Required.Always)]
    public ProcessData ProcessData { get; set; } = new ProcessData();

    /// <summary>
    /// Defaults to true: an absent key keeps true on read, and since a bool is never null it is
    /// always written, so false appears only when the JSON or code sets it.
    /// </summary>
    [JsonProperty("Hotplug", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public bool Hotplug { get; set; } = true;
}

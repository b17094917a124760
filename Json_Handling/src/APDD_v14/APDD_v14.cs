/*
 * Extends the basic APDD model for v14 documents by subclassing each changed class and redeclaring
 * every property that leads to it, so JSON is read down a v14 path. The root leads to Metadata
 * with PhysicalQuantities, Description with a required Language, and Variants with a required
 * DeviceImage. It also leads to CommunicationConfiguration, then ApPorts, then PortList and
 * FieldbusList, then FieldbusPortList. Each redeclared property hides the base one, so the v14
 * data is reached only through v14-typed references.
 */
using Json_Handling.APDD_Basic;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace Json_Handling.APDD_v14;

public class APDD : APDD_Basic.APDD
{
    [JsonProperty("Metadata", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public Metadata Metadata { get; set; }

    [JsonProperty("Channels", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<Channels> Channels { get; set; }

    [JsonProperty("Parameters", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public Parameters Parameters { get; set; }

    /// <summary>
    /// Redeclared with the v14 Description, Variants and CommunicationConfiguration types. As on
    /// the base class, they are Required.Always and start as new v14 instances, so a fresh root
    /// writes them out.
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

public class Metadata : APDD_Basic.Metadata
{
    [JsonProperty("PhysicalQuantities", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<Json_Handling.APDD_Basic.PhysicalQuantities> PhysicalQuantities { get; set; }
}

public class Description : APDD_Basic.Description
{
    [Required(AllowEmptyStrings = true)]
    [JsonProperty("Language", Required = Required.Always)]
    public string Language { get; set; }
}

public class Channels : APDD_Basic.Channels
{
    [Range(0, 0xFFFF)]
    [JsonProperty("PhysicalQuantityId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public int PhysicalQuantityId { get; set; }
}

public class Parameters : APDD_Basic.Parameters
{
    [JsonProperty("ParameterList", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    [MinLength(1)]
    public ICollection<ParameterList> ParameterList { get; set; }
}

public class CommunicationConfiguration : APDD_Basic.CommunicationConfiguration
{
    [Required]
    [JsonProperty("ApPorts", Required = Required.Always)]
    public ApPorts ApPorts { get; set; } = new ApPorts();
}

public class ParameterList : APDD_Basic.ParameterList
{
    [Range(0, 0xFFFF)]
    [JsonProperty("Profile", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public int Profile { get; set; }
}

public class Variants : APDD_Basic.Variants
{
    [Required(AllowEmptyStrings = true)]
    [JsonProperty("DeviceImage", Required = Required.Always)]
    public string DeviceImage { get; set; }
}

public class ApPorts : APDD_Basic.ApPorts
{
    /// <summary>
    /// There is no initializer, so this stays null when the key is absent and is then left out on
    /// write.
    /// </summary>
    [JsonProperty("FieldbusList", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    [MinLength(1)]
    public ICollection<FieldbusList> FieldbusList { get; set; }

    /// <summary>
    /// The key must be present, and validation also wants at least one port.
    /// </summary>
    [Required]
    [JsonProperty("PortList", Required = Required.Always)]
    [MinLength(1)]
    public ICollection<PortList> PortList { get; set; } = new Collection<PortList>();
}
public class PortList : APDD_Basic.PortList
{
    /// <summary>
    /// Required.Default lets Json.NET accept a missing or null $id, but the DataAnnotations
    /// Required still fails null, so under validation only a string, possibly empty, passes. The
    /// value is kept as a plain string.
    /// </summary>
    [Required(AllowEmptyStrings = true)]
    [JsonProperty("$id", Required = Required.Default)]
    public string Id { get; set; }

    [Required(AllowEmptyStrings = true)]
    [JsonProperty("Name", Required = Required.Always)]
    public string Name { get; set; }
}

public class FieldbusList
{
    /// <summary>
    /// Both values are read as double and must be present; no range is checked on either.
    /// </summary>
    [JsonProperty("FieldbusType", Required = Required.Always)]
    public double FieldbusType { get; set; }

    [JsonProperty("Role", Required = Required.Always)]
    public double Role { get; set; }

    [Required]
    [JsonProperty("FieldbusPortList", Required = Required.Always)]
    public ICollection<FieldbusPortList> FieldbusPortList { get; set; } = new Collection<FieldbusPortList>();
}
public class FieldbusPortList
{
    /// <summary>
    /// As with PortList.Id, Json.NET accepts this $ref when missing or null, while a validator
    /// rejects null.
    /// </summary>
    [Required(AllowEmptyStrings = true)]
    [JsonProperty("$ref", Required = Required.Default)]
    public string Ref { get; set; }
}

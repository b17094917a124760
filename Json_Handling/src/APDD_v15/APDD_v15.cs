/*
 * Defines the v15 port and parameter classes on top of APDD_Basic. CommunicationConfiguration
 * hides ApPorts with the v15 ApPorts, whose PortList and FieldbusList lead to the v15 PortList
 * (adding PortPriority and ConnectorType), FieldbusList and FieldbusPortList. ParameterList gains
 * a ProfileList, and Oscilloscope wraps an optional ULoadOscilloscopeGraph whose five values are
 * all required.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace Json_Handling.APDD_v15;

public class ParameterList : APDD_Basic.ParameterList
{
    /// <summary>
    /// Json.NET accepts an absent list, which is left null, or an empty one; MinLength(1) flags
    /// only the empty list when validated, since null passes it.
    /// </summary>
    [JsonProperty("ProfileList", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    [MinLength(1)]
    public ICollection<int> ProfileList { get; set; }
}

public class CommunicationConfiguration : APDD_Basic.CommunicationConfiguration
{
    [Required]
    [JsonProperty("ApPorts", Required = Required.Always)]
    public ApPorts ApPorts { get; set; } = new ApPorts();
}

public class ApPorts : APDD_Basic.ApPorts
{
    /// <summary>
    /// Unlike the v14 ApPorts, this list starts empty, so a fresh object writes an empty
    /// FieldbusList array instead of omitting the key.
    /// </summary>
    [JsonProperty("FieldbusList", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    [MinLength(1)]
    public ICollection<FieldbusList> FieldbusList { get; set; } = new Collection<FieldbusList>();


    [Required]
    [JsonProperty("PortList", Required = Required.Always)]
    [MinLength(1)]
    public ICollection<PortList> PortList { get; set; } = new Collection<PortList>();
}
public class Oscilloscope
{
    [JsonProperty("ULoadOscilloscopeGraph", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public ULoadOscilloscopeGraph ULoadOscilloscopeGraph { get; set; }
}
public class PortList : APDD_Basic.PortList
{
    [Required(AllowEmptyStrings = true)]
    [JsonProperty("$id", Required = Required.Default)]
    public string Id { get; set; }

    [Required(AllowEmptyStrings = true)]
    [JsonProperty("Name", Required = Required.Always)]
    public string Name { get; set; }

    /// <summary>
    /// Validation allows -1 as well as any non-negative priority; an absent key leaves 0.
    /// </summary>
    [Range(minimum: -1, maximum: int.MaxValue)]
    [JsonProperty("PortPriority", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public int PortPriority { get; set; }

    /// <summary>
    /// The key must be present, and under validation the value must not be negative.
    /// </summary>
    [Range(minimum: 0, double.MaxValue)]
    [JsonProperty("ConnectorType", Required = Required.Always)]
    public double ConnectorType { get; set; }
}

public class FieldbusList
{
    [JsonProperty("FieldbusType", Required = Required.Always)]
    public double FieldbusType { get; set; }

    [JsonProperty("Role", Required = Required.Always)]
    public double Role { get; set; }

    [Required]
    [JsonProperty("FieldbusPortList", Required = Required.Always)]
    public ICollection<FieldbusPortList> FieldbusPortList { get; set; } = new Collection<FieldbusPortList>();

}

/// <summary>
/// Every property here is Required.Always and a value type, so reading an object that lacks any of
/// the five keys throws.
/// </summary>
public class ULoadOscilloscopeGraph
{
    [JsonProperty("UndervoltageLevel", Required = Required.Always)]
    public int UndervoltageLevel { get; set; }

    [JsonProperty("KillswitchLevel", Required = Required.Always)]
    public int KillswitchLevel { get; set; }

    [JsonProperty("ScalingFactor", Required = Required.Always)]
    public double ScalingFactor { get; set; }

    [JsonProperty("UndervoltageDebounce", Required = Required.Always)]
    public int UndervoltageDebounce { get; set; }

    [JsonProperty("KillswitchDebounce", Required = Required.Always)]
    public int KillswitchDebounce { get; set; }

}
public class FieldbusPortList
{
    /// <summary>
    /// Here Required.Always makes Json.NET throw on a missing or null $ref, unlike the v14
    /// FieldbusPortList, which accepts both.
    /// </summary>
    [Required(AllowEmptyStrings = true)]
    [JsonProperty("$ref", Required = Required.Always)]
    public string Ref { get; set; }
}

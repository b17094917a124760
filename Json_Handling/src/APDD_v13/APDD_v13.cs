/*
 * Extends the basic APDD model for v13 documents. The derived APDD swaps in Channels with a
 * PhysicalQuantityId and Parameters whose ParameterList holds entries with a required Version, and
 * it adds a PhysicalQuantities list. Unqualified names resolve to the v13 classes because they
 * share this namespace.
 */
using Json_Handling.APDD_Basic;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Json_Handling.APDD_v13;

public class APDD : APDD_Basic.APDD
{
    /// <summary>
    /// Redeclaring the property under the same JSON name hides the base Channels instead of
    /// overriding it, so the v13 element type is visible only through an APDD_v13.APDD reference; a
    /// base-typed reference reads the base property.
    /// </summary>
    [JsonProperty("Channels", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<Channels> Channels { get; set; }

    [JsonProperty("Parameters", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public Parameters Parameters { get; set; }

    [JsonProperty("PhysicalQuantities", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<Json_Handling.APDD_Basic.PhysicalQuantities> PhysicalQuantities { get; set; }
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
public class ParameterList : APDD_Basic.ParameterList
{
    /// <summary>
    /// Validation wants 1 to 255 (0xFF), so 0 and 256 fail; Json.NET throws if the key is missing.
    /// </summary>
    [Range(1, 0xFF)]
    [JsonProperty("Version", Required = Required.Always)]
    public int Version { get; set; }

    [Range(0, 0xFFFF)]
    [JsonProperty("Profile", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public int Profile { get; set; }
}

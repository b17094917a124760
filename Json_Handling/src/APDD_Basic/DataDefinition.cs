/*
 * Describes one data item read from JSON. Name, Description, DefaultValue and DataType must be
 * present and non-null, while the other keys may be left out. Items can nest, because
 * ComplexDataTypeDescription holds further DataDefinition records checked by the same rules.
 * Fields typed object take whatever JSON token appears, so this class does not tie their shape to
 * DataType.
 */
using Json_Handling.APDD_Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
    /// <summary>
    /// Description of the data. Mandatory elements: Name, Description, DefaultValue, DataType ...
    /// </summary>
    public class DataDefinition
    {
        /// <summary>
        /// Name of the parameter
        /// </summary>
        [JsonProperty("Name", Required = Required.Always)]
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Description of the parameter
        /// </summary>
        [JsonProperty("Description", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Description { get; set; }

        /// <summary>
        /// Like Name, it has no AllowEmptyStrings, so DataAnnotations validation rejects an empty
        /// or whitespace-only string here.
        /// </summary>
        [JsonProperty("DefaultValue", Required = Required.Always)]
        [Required]
        public object DefaultValue { get; set; }

        /// <summary>
        /// When absent, the double stays 0.0, so after reading, a missing factor can't be told
        /// apart from an explicit 0.
        /// </summary>
        [JsonProperty("ScalingFactor", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double ScalingFactor { get; set; }

        [JsonProperty("DataType", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string DataType { get; set; }

        /// <summary>
        /// When absent, the value stays 0, below the Range minimum of 1. Only DataAnnotations
        /// validation notices this; Json.NET does not.
        /// </summary>
        [JsonProperty("RelevantBits", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(1, 2147483647)]
        public int RelevantBits { get; set; }

        /// <summary>
        /// The Range starts at 0, so a missing key, read as 0, still passes validation.
        /// </summary>
        [JsonProperty("ArraySize", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 2147483647)]
        public int ArraySize { get; set; }

        /// <summary>
        /// Null when absent, since this reference type has no initializer.
        /// </summary>
        [JsonProperty("LimitEnumValues", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public LimitEnumValues LimitEnumValues { get; set; }

        /// <summary>
        /// Kept as object so the limit can carry any JSON value type. Nothing here compares it with
        /// DefaultValue or MaximumValue.
        /// </summary>
        [JsonProperty("MinimumValue", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public object MinimumValue { get; set; }

        [JsonProperty("MaximumValue", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public object MaximumValue { get; set; }

        [JsonProperty("PhysicalUnitId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 2147483647)]
        public int PhysicalUnitId { get; set; }

        /// <summary>
        /// Null when absent. No MinLength applies, so an empty list is accepted.
        /// </summary>
        [JsonProperty("ValidPhysicalUnitIds", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<int> ValidPhysicalUnitIds { get; set; }

        /// <summary>
        /// Mandatory if DataType = ComplexDataType
        /// </summary>
        [JsonProperty("ComplexDataTypeDescription", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [MinLength(1)]
        public ICollection<DataDefinition> ComplexDataTypeDescription { get; set; }
    }
}

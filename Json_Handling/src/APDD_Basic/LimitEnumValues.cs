using Json_Handling.APDD_Basic;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
    /// <summary>
    /// Use this only if data type is Un/Integer and there are specific valid values. Use MinimumValue and MaximumValue sequentially if there are some valid values but not all between the limits.
    /// </summary>
    public class LimitEnumValues
    {
        /// <summary>
        /// EnumDataType names the type the listed integers belong to.
        /// </summary>
        [JsonProperty("EnumDataType", Required = Required.Always)]
        [Range(1, 2147483647)]
        public int EnumDataType { get; set; }

        /// <summary>
        /// MinLength(1) rejects an empty list, but only when the key is present; an absent key
        /// leaves null.
        /// </summary>
        [JsonProperty("EnumValues", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [MinLength(1)]
        public EnumValues2 EnumValues { get; set; }
    }

    /// <summary>
    /// Named collection type so the list deserializes as integers only.
    /// </summary>
    public class EnumValues2 : Collection<int>
    {
    }
}

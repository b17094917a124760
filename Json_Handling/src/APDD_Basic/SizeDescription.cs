using Json_Handling.APDD_Basic;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
    /// <summary>
    /// This shall be used for all strings and arrays. SizeDescription contains one of the values 'ByteSize' or 'ElementCount' if element has a fixed length (all strings). For variable length data structures (bytearrays and arrays) the parameter count and size are necessary to describe the structure.
    /// </summary>
    public class SizeDescription
    {
        /// <summary>
        /// Either a fixed ByteSize or ElementCount may be given; the class does not enforce that
        /// exactly one is present.
        /// </summary>
        [JsonProperty("ByteSize", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 2147483647)]
        public int ByteSize { get; set; }

        [JsonProperty("ElementCount", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 2147483647)]
        public int ElementCount { get; set; }

        /// <summary>
        /// Present for variable-length data whose count comes from another parameter.
        /// </summary>
        [JsonProperty("DescribingMethodParameter", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public DescribingMethodParameter DescribingMethodParameter { get; set; }

    }
}

/*
 * Holds whether cross communication is supported, which JSON must always state, and an optional
 * connection limit.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
    /// <summary>
    /// Cross communication capabilities.
    /// </summary>
    public class CrossCommunication
    {
        [JsonProperty("Supported", Required = Required.Always)]
        public bool Supported { get; set; }

        /// <summary>
        /// An absent key leaves the value at 0, which is below this Range's minimum of 1.
        /// </summary>
        [JsonProperty("MaximumConnections", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(1, 2147483647)]
        public int MaximumConnections { get; set; }
    }
}

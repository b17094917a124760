/*
 * Holds input and output processing times, both required in JSON, and an optional module latency.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
    public class Synchronisation
    {
        [JsonProperty("InputProcessingTime", Required = Required.Always)]
        [Range(0, 2147483647)]
        public int InputProcessingTime { get; set; }

        [JsonProperty("OutputProcessingTime", Required = Required.Always)]
        [Range(0, 2147483647)]
        public int OutputProcessingTime { get; set; }

        /// <summary>
        /// When absent, the latency stays 0, which the Range accepts, so a missing value reads as
        /// zero latency.
        /// </summary>
        [JsonProperty("ModuleLatency", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 65535)]
        public int ModuleLatency { get; set; }
    }
}

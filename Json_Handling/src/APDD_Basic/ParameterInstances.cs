/*
 * Describes a run of parameter instances by first index and count, with an optional type.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
	public class ParameterInstances
    {
        [JsonProperty("FirstIndex", Required = Required.Always)]
        [Range(0, 65535)]
        public int FirstIndex { get; set; }

        /// <summary>
        /// A count of 0 fails DataAnnotations validation, but Json.NET still accepts it while
        /// reading.
        /// </summary>
        [JsonProperty("NumberOfInstances", Required = Required.Always)]
        [Range(1, 65535)]
        public int NumberOfInstances { get; set; }

        /// <summary>
        /// Type
        /// </summary>
        [JsonProperty("Type", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 65535)]
        public int Type { get; set; }

    }
}

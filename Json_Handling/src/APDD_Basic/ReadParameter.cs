/*
 * Identifies the service to read by a required id and an optional instance.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
	public class ReadParameter
    {
        /// <summary>
        /// Stored as long so values up to 4294967295, beyond int's range, fit. This Range uses the
        /// double overload.
        /// </summary>
        [JsonProperty("ServiceId", Required = Required.Always)]
        [Range(1, 4294967295)]
        public long ServiceId { get; set; }

        [JsonProperty("ServiceInstance", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 65535)]
        public int ServiceInstance { get; set; }
    }
}

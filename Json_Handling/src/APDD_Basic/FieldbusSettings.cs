/*
 * Holds the startup-parameter flag, which JSON must supply, plus an optional bit offset and an
 * optional byte-swap flag.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
    /// <summary>
    /// Info needed if the parameter shall be used as startup parameter.
    /// </summary>
    public class FieldbusSettings
    {
        [JsonProperty("IsStartupParameter", Required = Required.Always)]
        public bool IsStartupParameter { get; set; }

        /// <summary>
        /// When absent, the value stays 0, a valid offset, so a missing key reads the same as
        /// offset 0.
        /// </summary>
        [JsonProperty("BitOffset", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 65535)]
        public int BitOffset { get; set; }

        /// <summary>
        /// When absent, this stays false.
        /// </summary>
        [JsonProperty("ByteSwapNeeded", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool ByteSwapNeeded { get; set; }
    }
}

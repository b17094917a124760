/*
 * Configures one port by type, physical mapping and latency, all of which JSON must supply.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
    /// <summary>
    /// Port configuration for connectors and internal ports.
    /// </summary>
    public class PortList
    {
        /// <summary>
        /// Typed as double with Range 1 to 4, so fractional values such as 2.5 also pass
        /// validation.
        /// </summary>
        [JsonProperty("Type", Required = Required.Always)]
        [Range(1d, 4d)]
        public double Type { get; set; }

        /// <summary>
        /// Negative values down to -1 are accepted.
        /// </summary>
        [JsonProperty("PhyMapping", Required = Required.Always)]
        [Range(-1d, 2d)]
        public double PhyMapping { get; set; }

        [JsonProperty("Latency", Required = Required.Always)]
        [Range(0, 65535)]
        public int Latency { get; set; }
    }
}

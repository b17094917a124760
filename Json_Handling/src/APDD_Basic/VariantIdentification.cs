/*
 * Identifies a module variant by numeric codes, AP node count, order text, part number and
 * configurator code. Every key must be present in JSON and non-null, while the ranges are enforced
 * only by DataAnnotations validation.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
	public class VariantIdentification
    {
        [JsonProperty("ModuleCode", Required = Required.Always)]
        [Range(0, 65535)]
        public int ModuleCode { get; set; }

        /// <summary>
        /// The Range 0 to 255 fits in one byte.
        /// </summary>
        [JsonProperty("ModuleClass", Required = Required.Always)]
        [Range(0, 255)]
        public int ModuleClass { get; set; }

        /// <summary>
        /// Validation caps the node count at 500.
        /// </summary>
        [JsonProperty("NumberOfApNodes", Required = Required.Always)]
        [Range(0, 500)]
        public int NumberOfApNodes { get; set; }

        [JsonProperty("OrderText", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string OrderText { get; set; }

        /// <summary>
        /// Held as long so values up to 4294967295, beyond int's range, fit.
        /// </summary>
        [JsonProperty("ZalleviaPartNumberDevice", Required = Required.Always)]
        [Range(0, 4294967295)]
        public long ZalleviaPartNumberDevice { get; set; }

        [JsonProperty("ConfiguratorCode", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string ConfiguratorCode { get; set; }

    }
}

/*
 * Describes one argument by index, data type, name and description. Json.NET rejects the record if
 * any of these keys is missing or null, but empty strings still pass.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
	public class Arguments
    {
        /// <summary>
        /// Range is checked only by DataAnnotations validation, not by Json.NET while reading.
        /// </summary>
        [JsonProperty("IndexNumber", Required = Required.Always)]
        [Range(0, 65535)]
        public int IndexNumber { get; set; }

        [JsonProperty("DataType", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string DataType { get; set; }

        [JsonProperty("Name", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Name { get; set; }

        [JsonProperty("Description", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Description { get; set; }
    }
}

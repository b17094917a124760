/*
 * Pairs an integer value with its text as one enumeration entry. Both keys must be present in JSON
 * and non-null, though the text may be empty.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
	public class EnumValues
    {
        /// <summary>
        /// Value
        /// </summary>
        [JsonProperty("Value", Required = Required.Always)]
        public int Value { get; set; }

        /// <summary>
        /// Text
        /// </summary>
        [JsonProperty("Text", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Text { get; set; }

	}
}

/*
 * Carries the element count that a size description uses. The count must be present in JSON and
 * not null, and validation allows 0.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
	public class DescribingMethodParameter
    {
        /// <summary>
        /// Element count of e.g. array.
        /// </summary>
        [JsonProperty("ElementCount", Required = Required.Always)]
        [Range(0, 2147483647)]
        public int ElementCount { get; set; }

	}
}

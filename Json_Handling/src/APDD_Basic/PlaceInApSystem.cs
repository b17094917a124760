/*
 * Pairs a place value with an enum data type number. Both keys must be present, and validation
 * requires the data type to be at least 1.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
	public class PlaceInApSystem
    {
        [JsonProperty("PlaceInApSystemValue", Required = Required.Always)]
        [Range(0, 2147483647)]
        public int PlaceInApSystemValue { get; set; }

        [JsonProperty("EnumDataType", Required = Required.Always)]
        [Range(1, 2147483647)]
        public int EnumDataType { get; set; }
    }
}

/*
 * Pairs a providing-device value, which may be any int, with an enum data type number that
 * validation requires to be at least 1.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
	public class ProvidingDevices
    {
        [JsonProperty("ProvidingDeviceValue", Required = Required.Always)]
        public int ProvidingDeviceValue { get; set; }

        [JsonProperty("EnumDataType", Required = Required.Always)]
        [Range(1, 2147483647)]
        public int EnumDataType { get; set; }
    }
}

using Json_Handling.APDD_Basic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
    ///<summary>
    ///Description of a field where the value is transferred via cyclic ProcessData. If no input exists, DataType shall be set to NO_INPUT. Mandatory elements: Index, Name, Description, Datatype; PslByteSize, PslElementCount, ComplexDataTypeDescription
    ///</summary>
    public class InputData
    {
        /// <summary>
        /// Required.Always applies to the key; Required(AllowEmptyStrings) on the strings below
        /// still accepts "".
        /// </summary>
        [JsonProperty("Index", Required = Required.Always)]
        [Range(0, 2147483647)]
        public int Index { get; set; }

        [JsonProperty("Name", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Name { get; set; }

        [JsonProperty("Description", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Description { get; set; }

        /// <summary>
        /// Selects which optional parts apply, such as ComplexDataTypeDescription for complex
        /// types.
        /// </summary>
        [JsonProperty("DataType", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string DataType { get; set; }

        /// <summary>
        /// Absent leaves null; giving null explicitly fails deserialization.
        /// </summary>
        [JsonProperty("SizeDescription", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public SizeDescription SizeDescription { get; set; }

        /// <summary>
        /// PhysicalQuantityID provides information about the diagnosis.
        /// </summary>
        [JsonProperty("PhysicalQuantityId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [Range(0, 65535)]
        public int PhysicalQuantityId { get; set; }

        /// <summary>
        /// Mandatory if DataType = ComplexDataType
        /// </summary>
        [JsonProperty("ComplexDataTypeDescription", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [MinLength(1)]
        public ICollection<InputData> ComplexDataTypeDescription { get; set; }
    }
}

using Json_Handling.APDD_Basic;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
    /// <summary>
    /// Conditional statement to switch to a variant of the parameter if the value of another parameter buffer has the defined values.
    /// </summary>
    public class Conditional
    {
        /// <summary>
        /// Optional, but if given it must hold at least one value; entries are untyped to match the
        /// referenced parameter's data type.
        /// </summary>
        [JsonProperty("Values", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [MinLength(1)]
        public ICollection<object> Values { get; set; }

        /// <summary>
        /// Always present in a valid file; the initializer only covers objects built in code.
        /// </summary>
        [JsonProperty("ParameterId", Required = Required.Always)]
        [Required]
        public ParameterIdVariantSwitch ParameterId { get; set; } = new ParameterIdVariantSwitch();

    }
}

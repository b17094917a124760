/*
 * Models the version 15 layout of the device description for Json.NET, using the basic model's
 * classes as bases and adding the members this version carries. Members marked Required.Always
 * must be present and non-null, or deserialization throws and the read methods report an error
 * code. Members marked Required.DisallowNull may be absent and then keep their default. The
 * DataAnnotations attributes are not enforced by Json.NET; they take effect only if a validator is
 * run on the objects.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Json_Handling.APDD_v15
{
    /// <summary>
    /// Members are typed with this namespace's classes so each section is read in its version 15
    /// shape; a missing Description, Variants or CommunicationConfiguration makes the whole parse
    /// throw.
    /// </summary>
    public class APDD : APDD_Basic.APDD
    {
        /// <summary>
        /// The initializer only gives objects built in code a non-null value, since JSON input must
        /// contain the property anyway.
        /// </summary>
        [JsonProperty("Description", Required = Required.Always)]
        [Required]
        public Description Description { get; set; } = new Description();

        [JsonProperty("Metadata", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Metadata? Metadata { get; set; }

        [JsonProperty("Variants", Required = Required.Always)]
        [Required]
        public Variants Variants { get; set; } = new Variants();

        /// <summary>
        /// An absent property leaves null rather than an empty list, so callers check for null
        /// before iterating.
        /// </summary>
        [JsonProperty("Channels", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Channels>? Channels { get; set; }

        [JsonProperty("DeviceFeatures", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public DeviceFeatures? DeviceFeatures { get; set; }

        [JsonProperty("Parameters", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Parameters? Parameters { get; set; }

        [JsonProperty("CommunicationConfiguration", Required = Required.Always)]
        [Required]
        public CommunicationConfiguration CommunicationConfiguration { get; set; } = new CommunicationConfiguration();
    }

    /// <summary>
    /// Adds the optional PhysicalQuantities list, whose items use the basic model's type.
    /// </summary>
    public class Metadata : APDD_Basic.Metadata
    {
        [JsonProperty("PhysicalQuantities", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<APDD_Basic.PhysicalQuantities>? PhysicalQuantities { get; set; }
    }

    public class Description : APDD_Basic.Description
    {
        /// <summary>
        /// Required.Always rejects a missing or null Language, while the validation attribute still
        /// accepts an empty string.
        /// </summary>
        [JsonProperty("Language", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string? Language { get; set; }

        
    }

    public class Variants : APDD_Basic.Variants
    {
        /* Sampling range of the channels images sorted from
         * VariantList[0].Channels to
         * VariantList[VariantList.length - 1].Channels.
         * BLOB (Binary Large OBject) Images with sampling frequency above
         * sampling range will be shown in foreground, so that a ore detailed
         * device image can be shown for higher sampling frequencies.
         * For AP200, specify Off/Low(96Hz)/Medium(192Hz)/High(5Hz)
         * For AP3000, specify Off/Low(234Hz)/Medium(1562Hz)/High(5kHz)
         */

        [JsonProperty("DeviceImage", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string DeviceImage { get; set; }

        [JsonProperty("DeviceIdentification", Required = Required.Always)]
        [Required]
        public DeviceIdentification DeviceIdentification { get; set; } = new DeviceIdentification();

        /// <summary>
        /// Must be present, but an empty array still parses, since Json.NET enforces no element
        /// count.
        /// </summary>
        [JsonProperty("VariantList", Required = Required.Always)]
        [Required]
        public System.Collections.Generic.ICollection<VariantList> VariantList { get; set; } = new Collection<VariantList>();
    }

    public class Channels : APDD_Basic.Channels
    {
        /// <summary>
        /// MinLength(1) asks for at least one profile, but only a validator checks it; Json.NET
        /// just requires the array to exist.
        /// </summary>
        [JsonProperty("ProfileList", Required = Required.Always)]
        [Required]
        [MinLength(1)]
        public System.Collections.Generic.ICollection<int> ProfileList { get; set; } = new Collection<int>();


        /// <summary>
        /// A plain double, so an absent property keeps 0, which cannot be told apart from an
        /// explicit 0.
        /// </summary>
        [JsonProperty("PhysicalUnit", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double PhysicalUnit { get; set; }
    }



    public class Parameters : APDD_Basic.Parameters
    {
        /// <summary>
        /// Optional list: when absent it stays null, and an empty array parses because MinLength
        /// applies only on validation.
        /// </summary>
        [JsonProperty("ParameterList", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [MinLength(1)]
        public System.Collections.Generic.ICollection<ParameterList>? ParameterList { get; set; }
    }

    /// <summary>
    /// Not derived from the basic model, so it carries only the Oscilloscope section.
    /// </summary>
    public class DeviceFeatures
    {
        [JsonProperty("Oscilloscope", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Oscilloscope? Oscilloscope { get; set; }
    }


    public class DeviceIdentification : APDD_Basic.DeviceIdentification
    {
        /// <summary>
        /// The Range limits ProductCategory to 0–65535 for a validator, but Json.NET itself accepts
        /// any int.
        /// </summary>
        [JsonProperty("ProductCategory", Required = Required.Always)]
        [Range(0, 65535)]
        public int ProductCategory { get; set; }

    }

    public class VariantList : APDD_Basic.VariantList
    {
        [JsonProperty("ExternalDeviceDescriptionList", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [MinLength(1)]
        public System.Collections.Generic.ICollection<string>? ExternalDeviceDescriptionList { get; set; }


       
    }
}

using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
    /// <summary>
    /// Information about the file (not loaded onto the APs)
    /// </summary>
    public class File
    {
        /// <summary>
        /// Logical file name of the file including the extension.
        /// </summary>
        [JsonProperty("FileName", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string FileName { get; set; }

        /// <summary>
        /// Description of the location of the file on the device server.
        /// </summary>
        [JsonProperty("FileLocation", Required = Required.Always)]
        public FileLocation FileLocation { get; set; } = new FileLocation();
    }
}

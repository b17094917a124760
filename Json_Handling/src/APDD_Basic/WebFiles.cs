using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
    /// <summary>
    /// File identifier and onboard location within the web server's file system
    /// </summary>
    public class WebFiles
    {
        /// <summary>
        /// Identifier of a File. This is a unique value that is used to identify a specific File.
        /// </summary>
        [JsonProperty("WebFileId", Required = Required.Always)]
        [Range(0, 65535)]
        public int WebFileId { get; set; }
        
        /// <summary>
        /// Required.Always makes deserialization fail when "File" is missing or null; the
        /// initializer only gives a non-null value to objects built in code.
        /// </summary>
        [JsonProperty("File", Required = Required.Always)]
        [Required]
        public File File { get; set; } = new File();
    }
}

using System;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
namespace Json_Handling.APDD_Basic
{
	/// <summary>
	/// Location given only by a 16-bit file id.
	/// </summary>
	public class FileLocation
    {
        /// <summary>
        /// Identifier of a file which needs to be loaded onto the device server 
        /// </summary>
        [JsonProperty("FileId", Required = Required.Always)]
        [Range(0, 65535)]
        public int FileId { get; set; }

	}
}

/*
 * Plain data classes for the product index. With no JsonProperty attributes, Json.NET matches JSON
 * names to these properties case-insensitively, and any missing value stays null or 0.
 */
using Newtonsoft.Json;
using System;

namespace Json_Handling.Index_EADB
{
    public class IndexEadb
    {
        public Description Description { get; set; }
        public Index Index { get; set; }
    }

    public class Description
    {
        public int FileVersion { get; set; }
        public string FileVersionDate { get; set; }
        public string GeneratedBy { get; set; }
        public int SchemaVersion { get; set; }
    }

    public class Index
    {
        public Productlist[] ProductList { get; set; }
    }

    public class Productlist
    {
        public Apdd[] Apdds { get; set; }        
        public int DefaultModuleCode { get; set; }
        /// <summary>
        /// Compared as an int against the enum bounds in PrintAPModules.
        /// </summary>
        public int DevelopmentStatus { get; set; }
        public string ProductName { get; set; }
        public Startupapdd[] StartupApdds { get; set; }
    }

    public class Apdd
    {
        public string ApddFileName { get; set; }
        public string LanguageCode { get; set; }
    }

    

    public class Startupapdd
    {
        public string ApddFileName { get; set; }        
        public int ModuleCode { get; set; }
    }
}

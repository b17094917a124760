using Newtonsoft.Json;

namespace Json_Handling.Index_EADB
{
    /// <summary>
    /// Status of the object or module
    /// </summary>
    public enum DevelopmentStates { NEW = 0, INTERNAL = 10, DEVELOPMENT = 20, TESTING = 30, TECHNICAL_RELEASE = 40, SALES_RELEASE = 50, DEPRECATED = 60};
}

/*
 * Lists three channel directions. Json.NET writes them as the numbers 0–2 unless a string enum
 * converter applies the EnumMember names.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
namespace Json_Handling.APDD_Basic
{
    /// <summary>
    /// direction of the channel
    /// </summary>
    public enum ChannelsDirection
    {
        [EnumMember(Value = "in")]
        In = 0,
        [EnumMember(Value = "out")]
        Out = 1,
        [EnumMember(Value = "inout")]
        Inout = 2
    };
}

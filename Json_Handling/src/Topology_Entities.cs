/*
 * Describes the AP topology JSON in two generations that share a common base. BaseAPTopology is
 * parsed first to read Description.TopologySchemaVersion, and the full text is then parsed into
 * APTopology_v1 or APTopology_v2 depending on that value. Only members marked Required.Always must
 * be present; members marked Required.Default may be missing or null and then keep their type's
 * default.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Json_Handling
{
    public class BaseAPTopology
    {
        /// <summary>
        /// Needed from every file: if it is missing, parsing throws before any version can be read.
        /// </summary>
        [JsonProperty("Description", Required = Required.Always)]
        public Description Description { get; set; }

        [JsonProperty("NumberOfApDevices", Required = Required.Default)]
        public NumberOfApDevices NumberOfApDevices { get; set; }

        /// <summary>
        /// Count of entries in ApAsicList; the handler copies it into NumberOfApDevices when
        /// ApDeviceList is missing.
        /// </summary>
        [JsonProperty("NumberOfApAsics", Required = Required.Default)]
        public ushort NumberOfApAsics { get; set; }
    }

    public class APTopology_v1 : BaseAPTopology
    {
        [JsonProperty("ApDeviceList", Required = Required.Default)]
        public List<ApDevice> ApDeviceList { get; set; }
    }

    public class APTopology_v2 : BaseAPTopology
    {
        [JsonProperty("ApDeviceList", Required = Required.Default)]
        public List<ApDevice_v2> ApDeviceList { get; set; }

        /// <summary>
        /// Shares the element type of ApDeviceList, which lets the handler use this list in place
        /// of a missing ApDeviceList.
        /// </summary>
        [JsonProperty("ApAsicList", Required = Required.Default)]
        public List<ApDevice_v2> ApAsicList { get; set; }
    }

    public class Description
    {
        [JsonProperty("GeneratedBy", Required = Required.Always)]
        public string GeneratedBy { get; set; }

        [JsonProperty("ApddSchemaVersion", Required = Required.Default)]
        public int ApddSchemaVersion { get; set; }

        /// <summary>
        /// A missing value reads as 0, which the handler treats as a version 1 file.
        /// </summary>
        [JsonProperty("TopologySchemaVersion", Required = Required.Default)]
        public int TopologySchemaVersion { get; set; }

        [JsonProperty("FileVersion", Required = Required.Always)]
        public int FileVersion { get; set; }

        [JsonProperty("FileVersionDate", Required = Required.Default)]
        public string FileVersionDate { get; set; }
    }

    public class NumberOfApDevices
    {
        [JsonProperty("Count", Required = Required.Default)]
        public ushort Count { get; set; }

        /// <summary>
        /// With no parameterless constructor, Json.NET builds the object through this constructor,
        /// matching the JSON property Count to the parameter count by name.
        /// </summary>
        public NumberOfApDevices(ushort count)
        {
            Count = count;
        }
    }

    /// <summary>
    /// Version 1 device entry, which locates adjacent devices through Neighbor links.
    /// </summary>
    public class ApDevice
    {
        /// <summary>
        /// The ushort fields accept 0 to 65535; a JSON number outside that span fails to convert
        /// and the parse throws.
        /// </summary>
        [JsonProperty("ManKaID", Required = Required.Default)]
        public ushort ManKaID { get; set; }

        [JsonProperty("PU0_ID", Required = Required.Default)]
        public ushort PU0_ID { get; set; }

        [JsonProperty("PU1_ID", Required = Required.Default)]
        public ushort PU1_ID { get; set; }

        /// <summary>
        /// Absent means false, so a v1 device without Visible counts as not visible, while a v2
        /// device without Invisible counts as visible.
        /// </summary>
        [JsonProperty("Visible", Required = Required.Default)]
        public bool Visible { get; set; }

        [JsonProperty("ModuleCode", Required = Required.Default)]
        public uint ModuleCode { get; set; }

        [JsonProperty("LeftNeighbor", Required = Required.Default)]
        public Neighbor LeftNeighbor { get; set; }

        [JsonProperty("RightNeighbor", Required = Required.Default)]
        public Neighbor RightNeighbor { get; set; }

        [JsonProperty("DownLinkDevice", Required = Required.Default)]
        public Neighbor DownLinkDevice { get; set; }

        [JsonProperty("UpLinkDevice", Required = Required.Default)]
        public Neighbor UpLinkDevice { get; set; }

        [JsonProperty("KoKaAddress", Required = Required.Default)]
        public ushort KoKaAddress { get; set; }

        [JsonProperty("RecoveryMode", Required = Required.Default)]
        public bool RecoveryMode { get; set; }
    }

    public class Neighbor
    {
        /// <summary>
        /// A neighbor object that is present must carry ManKaID; the neighbor itself may be absent
        /// and then stays null.
        /// </summary>
        [JsonProperty("ManKaID", Required = Required.Always)]
        public ushort ManKaID { get; set; }

        [JsonProperty("CableLengthInMillimeter", Required = Required.Default)]
        public uint CableLengthInMillimeter { get; set; }
    }

    /// <summary>
    /// Version 2 device entry; links to other devices are given as Connectors that name a target
    /// KoKaID.
    /// </summary>
    public class ApDevice_v2
    {
        [JsonProperty("KoKaID", Required = Required.Default)]
        public ushort KoKaID { get; set; }

        [JsonProperty("ManKaID", Required = Required.Default)]
        public ushort ManKaID { get; set; }

        [JsonProperty("PU0_ID", Required = Required.Default)]
        public ushort PU0_ID { get; set; }

        [JsonProperty("PU1_ID", Required = Required.Default)]
        public ushort PU1_ID { get; set; }

        [JsonProperty("Invisible", Required = Required.Default)]
        public bool Invisible { get; set; }

        [JsonProperty("ModuleCode", Required = Required.Default)]
        public uint ModuleCode { get; set; }

        [JsonProperty("PartNo", Required = Required.Default)]
        public uint PartNo { get; set; }

        [JsonProperty("ProductKey", Required = Required.Default)]
        public string ProductKey { get; set; }

        [JsonProperty("RackID", Required = Required.Default)]
        public ushort RackID { get; set; }

        [JsonProperty("Connectors", Required = Required.Default)]
        public List<Connector> Connectors { get; set; }

        [JsonProperty("RecoveryMode", Required = Required.Default)]
        public bool RecoveryMode { get; set; }
    }

    public class Connector
    {
        /// <summary>
        /// Role, Type, TargetKoKaID and CableLength must all appear in each connector, or the whole
        /// topology parse throws.
        /// </summary>
        [JsonProperty("Role", Required = Required.Always)]
        public string Role { get; set; }

        [JsonProperty("Type", Required = Required.Always)]
        public string Type { get; set; }

        /// <summary>
        /// Signed 16-bit, while ApDevice_v2.KoKaID is unsigned, so a JSON value above 32767 fails
        /// to convert here.
        /// </summary>
        [JsonProperty("TargetKoKaID", Required = Required.Always)]
        public short TargetKoKaID { get; set; }

        [JsonProperty("CableLength", Required = Required.Always)]
        public int CableLength { get; set; }
    }
}

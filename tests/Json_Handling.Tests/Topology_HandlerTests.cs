/*
 * Tests Topology_Handler, which reads topology JSON from a file or a byte array and returns the
 * model as object. That object is an APTopology_v1 or APTopology_v2 depending on the schema
 * version. The version comes back separately: 0 when the file has none, 2 for version 2, and -1
 * with a null topology when the read fails with code 1.
 */
namespace Json_Handling.Tests;

public class Topology_HandlerTests
{
    private readonly Topology_Handler handler = new Topology_Handler();

    [Fact]
    public void ReadTopologyFile_WithoutSchemaVersion_GivesV1()
    {
        int rc = handler.ReadTopologyFile("Data/topology_v1.json", out object topology, out int version, out _);

        Assert.Equal(0, rc);
        // A file without a schema version reports 0 yet is modelled as version 1.
        Assert.Equal(0, version);
        var v1 = Assert.IsType<APTopology_v1>(topology);
        var device = v1.ApDeviceList.Single();
        Assert.Equal(8001u, device.ModuleCode);
        Assert.Equal(2, device.RightNeighbor.ManKaID);
    }

    [Fact]
    public void ReadTopologyFile_Version2_GivesV2()
    {
        int rc = handler.ReadTopologyFile("Data/topology_v2.json", out object topology, out int version, out _);

        Assert.Equal(0, rc);
        Assert.Equal(2, version);
        var v2 = Assert.IsType<APTopology_v2>(topology);
        Assert.Equal(1, v2.NumberOfApDevices.Count);
        var connector = v2.ApDeviceList.Single().Connectors.Single();
        Assert.Equal(2, connector.TargetKoKaID);
        Assert.Equal(500, connector.CableLength);
    }

    [Fact]
    public void ReadTopologyFile_Version2WithAsicListOnly_UsesAsicsAsDevices()
    {
        int rc = handler.ReadTopologyFile("Data/topology_v2_asics.json", out object topology, out _, out _);

        Assert.Equal(0, rc);
        var v2 = Assert.IsType<APTopology_v2>(topology);
        // When only ApAsicList is given, ApDeviceList is set to the same list object rather than a
        // copy, and NumberOfApDevices counts its two entries.
        Assert.Same(v2.ApAsicList, v2.ApDeviceList);
        Assert.Equal(new uint[] { 8001, 8002 }, v2.ApDeviceList.Select(d => d.ModuleCode));
        Assert.Equal(2, v2.NumberOfApDevices.Count);
    }

    [Fact]
    public void ReadTopologyArray_Utf8WithBom_GivesV1()
    {
        // Prepending the UTF-8 byte order mark checks that the byte-array reader skips it before
        // parsing.
        byte[] bytes = new byte[] { 0xEF, 0xBB, 0xBF }.Concat(File.ReadAllBytes("Data/topology_v1.json")).ToArray();

        int rc = handler.ReadTopologyArray(bytes, out object topology, out _, out _);

        Assert.Equal(0, rc);
        Assert.Equal(8001u, Assert.IsType<APTopology_v1>(topology).ApDeviceList.Single().ModuleCode);
    }

    [Fact]
    public void ReadTopologyFile_MissingFile_Returns1()
    {
        int rc = handler.ReadTopologyFile("Data/missing.json", out object topology, out int version, out string msg);

        Assert.Equal(1, rc);
        // On failure the version is -1, not 0, so the two can be told apart.
        Assert.Equal(-1, version);
        Assert.Null(topology);
        Assert.StartsWith("Exception occured: ", msg);
    }
}

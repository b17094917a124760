/*
 * Tests SMIClient against an IOLinkMaster from IOLinkMasterStandIn, which serves ISDU data, the
 * direct parameter page and the port configuration for the ports registered in its Ports table.
 * SMIClient.Port is static, so the constructor points it at this test's master before creating and
 * initialising the client. Dispose then closes the client and the master. Failures come back as
 * nonzero codes with a text in the error string. Under that scheme the connection stays open after
 * the master refuses a request, while a client that could not connect fails each call without
 * trying again.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using IOLinkMasterStandIn;

namespace SMITCP_Handling.Tests;

// One class, so the tests run one after another with SMIClient.Port pointed at their stand-in.
public class SMIClientTests : IDisposable
{
    private const uint Module = 5;
    private readonly IOLinkMaster master = new IOLinkMaster();
    private readonly IOLinkPort port1 = new IOLinkPort();
    private readonly SMIClient client;
    private string error = "";

    public SMIClientTests()
    {
        // Only port 1 of module 5 exists; any other port number is refused by the master.
        master.Ports[(Module, 1)] = port1;
        SMIClient.Port = master.Port;
        client = new SMIClient(IPAddress.Loopback.ToString());
        // Init must succeed here, otherwise every test of the class fails before its body runs.
        Assert.Equal(0, client.Init(false, out error));
    }

    public void Dispose()
    {
        client.Close();
        master.Dispose();
    }

    [Fact]
    public void ReadsAndWritesIsdu()
    {
        port1.Isdu[(0x10, 0)] = Encoding.ASCII.GetBytes("Vendor");
        // Index 0x18 is registered empty so that it exists for the write that follows.
        port1.Isdu[(0x18, 0)] = [];
        byte[] data = null;

        Assert.Equal(0, client.ReadISDU(Module, 1, 0x10, 0, ref data, ref error));
        Assert.Equal("Vendor", Encoding.ASCII.GetString(data));

        Assert.Equal(0, client.WriteISDU(Module, 1, 0x18, 0, Encoding.ASCII.GetBytes("tag"), ref error));
        // The write lands in the master's table, and the read-back shows the client returns the
        // stored bytes.
        Assert.Equal("tag", Encoding.ASCII.GetString(port1.Isdu[(0x18, 0)]));
        Assert.Equal(0, client.ReadISDU(Module, 1, 0x18, 0, ref data, ref error));
        Assert.Equal("tag", Encoding.ASCII.GetString(data));
    }

    [Fact]
    public void ReadsDirectParameterPage()
    {
        port1.DirectParameterPage = [0x00, 0x1E, 0x0A, 0x2B, 0x11, 0x82, 0x03, 0x01, 0x2C, 0x00, 0x00, 0x01, 0, 0, 0, 0];
        Direct_Parameter_Page page = new Direct_Parameter_Page();

        Assert.Equal(0, client.ReadDirectParameterPage(Module, 1, ref page, ref error));
        // The first seven page bytes map in order onto the seven fields, one byte each; the rest
        // of the 16 bytes is not checked.
        Assert.Equal((0x00, 0x1E, 0x0A, 0x2B, 0x11, 0x82, 0x03),
            (page.MasterCommand, page.MasterCycleTime, page.MinCycleTime, page.MSequenceCapability, page.RevisionID, page.PDIn, page.PDOut));
    }

    [Fact]
    public void ReadsAndWritesPortConfiguration()
    {
        // Layout: mode, validation/backup, IQ behaviour, cycle time, a 2-byte little-endian vendor
        // id and a 4-byte little-endian device id. 34 12 gives 0x1234 and 78 56 34 12 gives
        // 0x12345678.
        port1.PortConfiguration = [0x02, 0x03, 0x01, 0x00, 0x34, 0x12, 0x78, 0x56, 0x34, 0x12];
        SMI_Standard_Port_Configuration configuration = new SMI_Standard_Port_Configuration();

        Assert.Equal(0, client.ReadPortConfiguration(Module, 1, ref configuration, ref error));
        Assert.Equal((IQBehavior.DI, IOLValidationBackup.BACKUP_TYPE_COMPATIBLE), ((IQBehavior)configuration.IQBehavior, (IOLValidationBackup)configuration.ValidationBackup));
        Assert.Equal((2, 0, 0x1234, 0x12345678u), (configuration.PortMode, configuration.PortCycleTime, configuration.VendorID, configuration.DeviceID));

        configuration = new SMI_Standard_Port_Configuration { PortMode = 0x61, ValidationBackup = 1, IQBehavior = 2, PortCycleTime = 0x44, VendorID = 0x0102, DeviceID = 0x030405 };
        Assert.Equal(0, client.WritePortConfiguration(Module, 1, configuration, ref error));
        // Writing uses the same layout: VendorID 0x0102 becomes 02 01 and DeviceID 0x030405
        // becomes 05 04 03 00.
        Assert.Equal([0x61, 0x01, 0x02, 0x44, 0x02, 0x01, 0x05, 0x04, 0x03, 0x00], port1.PortConfiguration);
    }

    [Fact]
    public void HandsBackTheMastersRefusals()
    {
        byte[] data = null;

        // An unknown index comes back as the master's code 0x8011 with its name in the error text,
        // and data stays null.
        Assert.Equal(0x8011, client.ReadISDU(Module, 1, 0x4711, 0, ref data, ref error));
        Assert.Contains("SMI_RESULT_IDX_NOTAVAIL", error);
        Assert.Null(data);

        SMI_Standard_Port_Configuration configuration = new SMI_Standard_Port_Configuration();
        Assert.Equal(0x4011, client.WritePortConfiguration(Module, 9, configuration, ref error));
        Assert.Contains("SMI_RESULT_PORT_NUM_INVALID", error);
        // A refused request does not drop the connection.
        Assert.True(client.Connected());
    }

    [Fact]
    public void FailsWithoutListeningMaster()
    {
        // Starting and stopping a listener takes a free port on which nothing listens afterwards.
        TcpListener unused = new TcpListener(IPAddress.Loopback, 0);
        unused.Start();
        // Changing the static Port affects only this test, because the next test's constructor
        // sets it again.
        SMIClient.Port = ((IPEndPoint)unused.LocalEndpoint).Port;
        unused.Stop();
        SMIClient absent = new SMIClient(IPAddress.Loopback.ToString());
        byte[] data = null;

        Assert.Equal(0x1000, absent.Init(false, out string initError));
        Assert.NotEmpty(initError);
        Assert.False(absent.Connected());
        // Without a connection, ReadISDU fails with 0x006D instead of reaching a master.
        Assert.Equal(0x006D, absent.ReadISDU(Module, 1, 0x10, 0, ref data, ref error));
    }
}

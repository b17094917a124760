/*
 * Runs SLMPClient against an SlmpDevice on the loopback interface. Init opens a session for an
 * interface address and a 6-byte MAC. ScanNodes broadcasts a node search, and GetNode returns the
 * parsed replies. SetIPAddress sends an address-set request that the device records. Dispose runs
 * after each test, closing the client before disposing the device, so every test starts without a
 * session.
 */
using System.Net;
using System.Text;

namespace SLMP_Client.Tests;

// One class, so the tests run one after another against the library's single session.
public class SLMPClientTests : IDisposable
{
    private static readonly byte[] ClientMac = { 0x02, 0x00, 0x00, 0x00, 0x00, 0x01 };
    private readonly SlmpDevice device = new SlmpDevice();
    private readonly SLMPClient client = new SLMPClient();

    public void Dispose()
    {
        client.Close();
        device.Dispose();
    }

    [Fact]
    public void InitRejectsBadMacWithoutTheLibrary()
    {
        // A 5-byte MAC is refused with code 2.
        Assert.Equal(2, client.Init(IPAddress.Loopback, new byte[5]));
    }

    [Fact]
    public void ScansReadsNodeAndSetsItsIp()
    {
        Assert.Equal(0, client.Init(IPAddress.Loopback, ClientMac));
        client.ScanNodes();

        Assert.Equal(1, client.GetNodeCount());
        Assert.Equal(0, client.GetNode(0, out SLMPServer node));
        Assert.Equal(SlmpDevice.Mac, node.mac_addr);
        Assert.Equal(4, node.ip_format);
        // The device sends addresses byte-reversed; building an IPAddress from the node's bytes
        // gives the normal order, so the client must undo the reversal.
        Assert.Equal(IPAddress.Parse("192.168.0.10"), new IPAddress(node.ip_addr));
        Assert.Equal(IPAddress.Parse("255.255.255.0"), new IPAddress(node.subnet_mask));
        Assert.Equal(IPAddress.Parse("192.168.0.1"), new IPAddress(node.gateway_addr));
        // The hostname is a fixed-size byte array padded with zeros, so the trailing zeros are
        // trimmed before comparing.
        Assert.Equal("node1", Encoding.ASCII.GetString(node.hostname).TrimEnd('\0'));
        Assert.Equal((0x1234, 0x00ABCDEFu, 0x0102), (node.vendor_code, node.model_name_code, node.machine_version));
        Assert.Equal(IPAddress.Broadcast, new IPAddress(node.ip_addr_target_unit));
        // These fields echo what the device wrote after the hostname, in the same order: the
        // target unit's port, status, the node's port and protocol setting.
        Assert.Equal((0xFFFF, 0, 45237, 1), (node.comm_port_target_unit, node.status, node.comm_port, node.comm_prot_settings));

        Assert.Equal(0, client.SetIPAddress(node, IPAddress.Parse("192.168.0.20"), IPAddress.Parse("255.255.0.0")));
        // Exactly one address-set request must reach the device.
        var set = Assert.Single(device.IpSets);
        Assert.Equal(SlmpDevice.Mac, set.Mac);
        Assert.Equal(IPAddress.Parse("192.168.0.20"), set.Ip);
        Assert.Equal(IPAddress.Parse("255.255.0.0"), set.Mask);
    }

    [Fact]
    public void InitKeepsSessionForSameInterfaceAndCloseOpensNewOne()
    {
        Assert.Equal(0, client.Init(IPAddress.Loopback, ClientMac));
        client.ScanNodes();
        Assert.Equal(0, client.Init(IPAddress.Loopback, ClientMac));
        client.ScanNodes();
        client.Close();
        Assert.Equal(0, client.Init(IPAddress.Loopback, ClientMac));
        client.ScanNodes();

        // Each session is one socket, so its searches leave from one port.
        int[] ports = device.Searches.Select(sender => sender.Port).ToArray();
        Assert.Equal(3, ports.Length);
        // A second Init for the same interface keeps the socket, so its search uses the same port.
        // After Close, the new session's socket gets another port.
        Assert.Equal(ports[0], ports[1]);
        Assert.NotEqual(ports[1], ports[2]);
    }
}

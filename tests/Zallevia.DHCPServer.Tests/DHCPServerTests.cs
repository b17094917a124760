/*
 * Runs a DHCPServer on a loopback port with a two-address pool and drives it with raw DHCP packets
 * sent from a UdpClient, which also receives the replies. Each test gets a server started in the
 * constructor; Dispose stops it, closes the socket and deletes the config file. Exchange sends one
 * request and waits for the answer, Read pulls out message type, address and lease time, and
 * traces collects OnTrace messages.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace Zallevia.DHCPServer.Tests;

// The server listens on a free loopback port and sends its replies to the test's client socket.
public class DHCPServerTests : IDisposable
{
    /// <summary>
    /// A reply that does not come within 2000 ms makes Receive throw, and Exchange turns that into
    /// null.
    /// </summary>
    private readonly UdpClient client = new(new IPEndPoint(IPAddress.Loopback, 0)) { Client = { ReceiveTimeout = 2000 } };
    private readonly string configFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly ConcurrentQueue<string> traces = new();
    private readonly DHCPServer server;

    public DHCPServerTests()
    {
        server = new DHCPServer(configFile)
        {
            EndPoint = new IPEndPoint(IPAddress.Loopback, FreePort()),
            ReplyEndPoint = (IPEndPoint)client.Client.LocalEndPoint,
            SubnetMask = IPAddress.Parse("255.255.255.0"),
            PoolStart = IPAddress.Parse("10.1.2.10"),
            PoolEnd = IPAddress.Parse("10.1.2.11"),
            LeaseTime = TimeSpan.FromMinutes(5),
        };
        server.OnTrace += (sender, e) => traces.Enqueue(e.Message);
        server.Start();
    }

    public void Dispose()
    {
        server.Stop();
        client.Dispose();
        File.Delete(configFile);
    }

    private static int FreePort()
    {
        // Binding to port 0 lets the OS pick a free port; the probe is disposed on return, so the
        // server can bind that port.
        using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
    }

    // A BOOTREQUEST from the client with this MAC ending: message type, then options 50 and 54 when given
    private byte[] Exchange(byte macEnd, byte type, IPAddress requested = null, IPAddress serverId = null)
    {
        // The 240 zero bytes cover the fixed BOOTP header and magic cookie, followed by option 53,
        // the message type.
        var packet = new byte[240].Concat(new byte[] { 53, 1, type }).ToList();
        packet[0] = 1;
        packet[1] = 1;
        packet[2] = 6;
        // The MAC ending serves as the first transaction-id byte and as the last of the six
        // hardware-address bytes at 28..33, so macEnd 1 gives client 000000000001.
        packet[4] = macEnd;
        packet[33] = macEnd;
        packet[236] = 0x63; packet[237] = 0x82; packet[238] = 0x53; packet[239] = 0x63;
        if (requested != null)
            packet.AddRange(new byte[] { 50, 4 }.Concat(requested.GetAddressBytes()));
        if (serverId != null)
            packet.AddRange(new byte[] { 54, 4 }.Concat(serverId.GetAddressBytes()));
        packet.Add(255);
        client.Send(packet.ToArray(), packet.Count, server.EndPoint);
        try
        {
            IPEndPoint from = null;
            return client.Receive(ref from);
        }
        catch (SocketException)
        {
            return null;
        }
    }

    private static (byte Type, IPAddress Address, uint LeaseSeconds) Read(byte[] reply)
    {
        Assert.Equal(2, reply[0]);
        // This searches for lease-time option 51 from offset 240 on; its four value bytes follow
        // the code and length bytes in network order, so the 5-minute lease reads as 300.
        int lease = Array.IndexOf(reply, (byte)51, 240);
        // reply[242] is the value of option 53 only while that option comes first; yiaddr sits at
        // bytes 16..19.
        return (reply[242], new IPAddress(reply[16..20]), lease > 0 ? (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(reply, lease + 2)) : 0);
    }

    [Fact]
    public void DiscoverAndRequestLeaseFirstPoolAddress()
    {
        byte[] offer = Exchange(1, 1);
        Assert.Equal((2, IPAddress.Parse("10.1.2.10"), 300u), Read(offer));
        Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 1 }, offer[28..34]);

        byte[] ack = Exchange(1, 3, IPAddress.Parse("10.1.2.10"), IPAddress.Loopback);
        Assert.Equal((5, IPAddress.Parse("10.1.2.10"), 300u), Read(ack));
        Assert.Equal(1, ack[4]);
        Assert.Contains(traces, t => t.StartsWith("ACK 10.1.2.10 to 000000000001"));
    }

    [Fact]
    public void UsedUpPoolOffersNothingAndTakenAddressIsRefused()
    {
        Assert.Equal(IPAddress.Parse("10.1.2.10"), Read(Exchange(1, 1)).Address);
        Assert.Equal(IPAddress.Parse("10.1.2.11"), Read(Exchange(2, 1)).Address);

        // Both pool addresses are already offered, so a third client's DISCOVER gets no reply and
        // Exchange returns null; its REQUEST for the address offered to client 1 gets type 6, a
        // NAK.
        Assert.Null(Exchange(3, 1));
        Assert.Contains(traces, t => t.Contains("no free address left in the pool"));
        Assert.Equal(6, Read(Exchange(3, 3, IPAddress.Parse("10.1.2.10"))).Type);
    }
}

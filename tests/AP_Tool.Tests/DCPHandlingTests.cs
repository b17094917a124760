using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using AP_Tool.PROFINET;

namespace AP_Tool.Tests;

// One class: the pn-services stand-in sends to one destination per process.
public class DCPHandlingTests
{
    [DllImport("pn-services.dll")]
    private static extern int setDCPDestination(string address, ushort port);

    // As MainWindowViewModel.PNSetIP hands the addresses over: the address bytes in memory order.
    private static uint Address(string ip) => BitConverter.ToUInt32(IPAddress.Parse(ip).GetAddressBytes());

    [Fact]
    public void ScanFindsDeviceAndSetsReachIt()
    {
        using var device = new PnDevice();
        Assert.Equal(0, setDCPDestination("127.0.0.1", (ushort)device.Port));
        var dcp = new DCPHandling("02:00:00:00:00:01");

        Assert.Equal(0, dcp.ScanNetwork(out List<PNDeviceItem> devices, out _));
        PNDeviceItem found = Assert.Single(devices);
        Assert.Equal(("00:0E:F0:12:34:56", "station1", "Vendor - station1"), (found.MacAddress, found.StationName, found.Description));
        Assert.Equal(new[] { "192.168.0.10", "255.255.255.0", "192.168.0.1" }, new[] { found.IPAddress, found.SubNetMask, found.Gateway }.Select(a => a.ToString()));

        Assert.Equal(0, dcp.SetIPAddress(found.MacAddress, Address("192.168.0.20"), Address("255.255.0.0"), Address("192.168.0.254")));
        Assert.Equal(0, dcp.SetStationName(found.MacAddress, "station2"));
        Assert.Equal(new[] { "1.2: C0-A8-00-14-FF-FF-00-00-C0-A8-00-FE", "2.2: 73-74-61-74-69-6F-6E-32" }, device.Sets);
    }

    [Fact]
    public void NothingAnswers()
    {
        using var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        Assert.Equal(0, setDCPDestination("127.0.0.1", (ushort)((IPEndPoint)silent.Client.LocalEndPoint!).Port));
        var dcp = new DCPHandling("02:00:00:00:00:01");

        Assert.Equal(0, dcp.ScanNetwork(out List<PNDeviceItem> devices, out _));
        Assert.Empty(devices);
        Assert.NotEqual(0, dcp.SetStationName("00:0E:F0:12:34:56", "station2"));
    }
}

// Stand-in for a PROFINET device on this machine: it answers the DCP Identify and Set requests
// that the pn-services stand-in sends to its loopback port (an Ethernet frame a datagram) and
// records each Set block addressed to its MAC as "option.suboption: data".
public sealed class PnDevice : IDisposable
{
    private static readonly byte[] Mac = { 0x00, 0x0E, 0xF0, 0x12, 0x34, 0x56 };
    private readonly UdpClient socket = new(new IPEndPoint(IPAddress.Loopback, 0));
    public readonly ConcurrentQueue<string> Sets = new();

    public int Port => ((IPEndPoint)socket.Client.LocalEndPoint!).Port;

    public PnDevice()
    {
        Task.Run(Serve);
    }

    // A DCP block: option, suboption, length (big endian), data, padded to an even length.
    private static byte[] Block(byte option, byte suboption, params byte[] data) =>
        [option, suboption, (byte)(data.Length >> 8), (byte)data.Length, .. data, .. new byte[data.Length % 2]];

    private async Task Serve()
    {
        try
        {
            while (true)
            {
                UdpReceiveResult request = await socket.ReceiveAsync();
                byte[] f = request.Buffer;
                byte[] blocks;
                if (f.Length < 26)
                    continue;
                if (f[14] == 0xFE && f[15] == 0xFE)
                    blocks = [.. Block(1, 2, 0, 0, 192, 168, 0, 10, 255, 255, 255, 0, 192, 168, 0, 1),
                              .. Block(2, 1, [0, 0, .. "Vendor"u8]), .. Block(2, 2, [0, 0, .. "station1"u8])];
                else if (f[14] == 0xFE && f[15] == 0xFD && f.AsSpan(0, 6).SequenceEqual(Mac) && f.Length >= 32)
                {
                    // option, suboption, length, block qualifier, data
                    Sets.Enqueue($"{f[26]}.{f[27]}: {BitConverter.ToString(f, 32, (f[28] << 8 | f[29]) - 2)}");
                    blocks = Block(5, 4, f[26], f[27], 0);
                }
                else
                    continue;
                byte[] reply = [.. f.AsSpan(6, 6), .. Mac, 0x88, 0x92, f[14], (byte)(f[15] == 0xFE ? 0xFF : 0xFD), f[16], 1,
                                .. f.AsSpan(18, 4), 0, 0, (byte)(blocks.Length >> 8), (byte)blocks.Length, .. blocks];
                await socket.SendAsync(reply, request.RemoteEndPoint);
            }
        }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    }

    public void Dispose()
    {
        socket.Dispose();
    }
}

using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Zallevia.Scan.Protocol.WAY;
using Zallevia.Scan.Protocol.WAY.Native;

namespace AP_Tool.Tests;

// One class: the WAY destination is a static setting.
public class WhereAreYouWrapperTests
{
    [Fact]
    public async Task ScanFindsDeviceAndSetIPReachesIt()
    {
        using var device = new WayDevice();
        WhereAreYouWrapper.BroadcastAddress = IPAddress.Loopback;
        WhereAreYouWrapper.Port = device.Port;
        var way = new WhereAreYouWrapper();
        var scanned = new TaskCompletionSource<ScannedDevice>();
        way.DeviceScanned += (sender, e) => scanned.TrySetResult(e.Device);

        way.Start(2000);
        ScannedDevice found = await scanned.Task.WaitAsync(TimeSpan.FromSeconds(2));
        Assert.Equal(("00:1A:2B:3C:4D:5E", "192.168.0.10", "255.255.255.0", "station1"), (found.MACAddress, found.IPAddress, found.IPMask, found.Project));

        // as MainWindowViewModel.WaySetIP sends it
        way.SetIP(found.MACAddress.Replace(":", ""), "192.168.0.20", "255.255.0.0");
        Assert.True(device.Requests.TryTake(out string? request, 2000));
        Assert.Equal("SETIP 001A2B3C4D5E 192.168.0.20 255.255.0.0", request);
        way.Stop();
    }

    [Fact]
    public async Task ScanWithoutAnswerReportsNothing()
    {
        using var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        WhereAreYouWrapper.BroadcastAddress = IPAddress.Loopback;
        WhereAreYouWrapper.Port = ((IPEndPoint)silent.Client.LocalEndPoint!).Port;
        var way = new WhereAreYouWrapper();
        int reported = 0;
        way.DeviceScanned += (sender, e) => reported++;

        way.Start(200);
        await silent.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(2));
        await Task.Delay(400);

        Assert.Equal(0, reported);
    }
}

// Stand-in for a device that answers WAY on this machine: it answers each scan with its MAC,
// address, mask and station name and records the other requests for its MAC, fields joined by
// spaces.
public sealed class WayDevice : IDisposable
{
    private const string Mac = "001A2B3C4D5E";
    private readonly UdpClient socket = new(new IPEndPoint(IPAddress.Loopback, 0));
    public readonly BlockingCollection<string> Requests = new();

    public int Port => ((IPEndPoint)socket.Client.LocalEndPoint!).Port;

    public WayDevice()
    {
        Task.Run(Serve);
    }

    private async Task Serve()
    {
        try
        {
            while (true)
            {
                UdpReceiveResult request = await socket.ReceiveAsync();
                string[] fields = Encoding.UTF8.GetString(request.Buffer).Split('\n');
                if (fields is ["WAY", "SCAN"])
                    await socket.SendAsync(Encoding.UTF8.GetBytes($"WAY\nDEVICE\n{Mac}\n192.168.0.10\n255.255.255.0\nstation1"), request.RemoteEndPoint);
                else if (fields.Length > 2 && fields[0] == "WAY" && fields[2] == Mac)
                    Requests.Add(string.Join(" ", fields[1..]));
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

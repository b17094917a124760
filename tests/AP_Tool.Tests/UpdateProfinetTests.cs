using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AP_Tool.Helper;

namespace AP_Tool.Tests;

public class UpdateProfinetTests
{
    [Fact]
    public void DeviceReceivesTheFirmwareWhole()
    {
        using var device = new FmtDevice();
        byte[] firmware = new byte[300_000];
        Random.Shared.NextBytes(firmware);
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, firmware);
        try
        {
            GenHelpers.UpdateProfinet("127.0.0.1:" + device.Port, new StringBuilder(file), out bool failed, out string msg);

            Assert.False(failed, msg);
            Assert.Equal("PROFINET (ertec) update successful.", msg);
            Assert.Equal(firmware, device.Files[Path.GetFileName(file)]);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void FailsWithoutDevice()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();

        GenHelpers.UpdateProfinet("127.0.0.1:" + port, new StringBuilder("firmware.bin"), out bool failed, out _);

        Assert.True(failed);
    }
}

// Stand-in for a PROFINET module on this machine that takes firmware as the FMT_AP-PN stand-in
// sends it (type byte, payload length, payload): it answers the module request and acknowledges
// and keeps each file by its name.
public sealed class FmtDevice : IDisposable
{
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);
    public readonly ConcurrentDictionary<string, byte[]> Files = new();

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public FmtDevice()
    {
        listener.Start();
        Task.Run(Serve);
    }

    private async Task Serve()
    {
        try
        {
            using TcpClient client = await listener.AcceptTcpClientAsync();
            using NetworkStream stream = client.GetStream();
            byte[] header = new byte[5];
            while (true)
            {
                await stream.ReadExactlyAsync(header);
                byte[] payload = new byte[BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(1))];
                await stream.ReadExactlyAsync(payload);
                int end = Array.IndexOf(payload, (byte)0);
                if (header[0] == 'F')
                    Files[Encoding.UTF8.GetString(payload, 0, end)] = payload[(end + 1)..];
                // module: revision 1, module code 0x4D, submodule code 2; file: stored (0)
                byte[] reply = header[0] == 'M' ? [(byte)'M', 12, 0, 0, 0, 1, 0, 0, 0, 0x4D, 0, 0, 0, 2, 0, 0, 0] : [(byte)'A', 4, 0, 0, 0, 0, 0, 0, 0];
                await stream.WriteAsync(reply);
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
    }

    public void Dispose()
    {
        listener.Stop();
    }
}

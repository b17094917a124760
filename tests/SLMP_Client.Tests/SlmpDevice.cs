/*
 * Listens for UDP broadcasts on port 45237 and answers the SLMP node search (0x0E30) and IP
 * address set (0x0E31) requests that reach this machine. It reads the command at byte offset 15
 * and echoes the client's addresses from offset 19. For a search it appends its own node
 * description; for an address set it records the request. The reply header copies request bytes 2
 * and 3 and is sent from a loopback socket back to the sender. Serve runs on a background task
 * until Dispose closes the sockets, which makes the pending receive throw and ends the loop.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SLMP_Client.Tests;

// Stand-in for an SLMP node on this machine: it takes the node search (0x0E30) and IP address set
// (0x0E31) broadcasts that reach loopback, answers them from 127.0.0.1 and records what it got.
public sealed class SlmpDevice : IDisposable
{
    public static readonly byte[] Mac = { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E };
    public readonly ConcurrentQueue<IPEndPoint> Searches = new();
    /// <summary>
    /// Decoded from each address-set request, with the byte order already restored.
    /// </summary>
    public readonly ConcurrentQueue<(byte[] Mac, IPAddress Ip, IPAddress Mask)> IpSets = new();
    private readonly UdpClient listener = new(new IPEndPoint(IPAddress.Broadcast, 45237));
    /// <summary>
    /// Replies leave from a separate loopback socket on an ephemeral port, not from the broadcast
    /// listener.
    /// </summary>
    private readonly UdpClient replier = new(new IPEndPoint(IPAddress.Loopback, 0));

    public SlmpDevice() => Task.Run(Serve);

    private async Task Serve()
    {
        while (true)
        {
            UdpReceiveResult request = await listener.ReceiveAsync();
            byte[] f = request.Buffer;
            // BitConverter reads little-endian on common hardware, so the command bytes arrive low
            // byte first.
            ushort command = BitConverter.ToUInt16(f, 15);
            var data = new BinaryWriter(new MemoryStream());
            // A search echoes 11 bytes from offset 19 and an address set 6 bytes.
            data.Write(f, 19, command == 0x0E30 ? 11 : 6); // the client's MAC (and IP) back
            if (command == 0x0E30)
            {
                Searches.Enqueue(request.RemoteEndPoint);
                data.Write(Wire(Mac));
                data.Write((byte)4);
                data.Write(Wire("192.168.0.10"));
                data.Write(Wire("255.255.255.0"));
                data.Write(Wire("192.168.0.1"));
                data.Write((byte)5);
                data.Write(Encoding.ASCII.GetBytes("node1"));
                data.Write((ushort)0x1234);
                // An int literal, so BinaryWriter writes 4 little-endian bytes; the ushort writes
                // around it take 2 bytes each.
                data.Write(0x00ABCDEF);
                data.Write((ushort)0x0102);
                data.Write((byte)4);
                data.Write(Wire("255.255.255.255"));
                data.Write((ushort)0xFFFF);
                data.Write((ushort)0);
                data.Write((ushort)45237);
                data.Write((byte)1);
            }
            else if (command == 0x0E31)
            {
                // Target MAC at bytes 30–35, IP at 37–40 and mask at 41–44, each reversed back;
                // byte 36 is skipped.
                IpSets.Enqueue((Wire(f[30..36]), new IPAddress(Wire(f[37..41])), new IPAddress(Wire(f[41..45]))));
            }
            else
            {
                // Other commands get no reply at all.
                continue;
            }
            byte[] body = ((MemoryStream)data.BaseStream).ToArray();
            // One byte holds body length plus 2: a search body of 56 bytes gives 58, an
            // address-set body of 6 gives 8; a body over 253 bytes would not fit.
            byte[] header = { 0xD4, 0x00, f[2], f[3], 0, 0, 0x00, 0xFF, 0xFF, 0x03, 0x00, (byte)(body.Length + 2), 0, 0, 0 };
            await replier.SendAsync(header.Concat(body).ToArray(), request.RemoteEndPoint);
        }
    }

    // MAC and IPv4 addresses go reversed on the wire.
    private static byte[] Wire(byte[] bytes) => bytes.Reverse().ToArray();

    private static byte[] Wire(string ip) => Wire(IPAddress.Parse(ip).GetAddressBytes());

    public void Dispose()
    {
        listener.Dispose();
        replier.Dispose();
    }
}

// Stand-in for the maker's WAY device discovery library, which can't be had here: its wire protocol
// below is this project's own, answered by the tests' device stand-in on loopback.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Zallevia.Scan.Protocol.WAY.Native
{
    /// <summary>
    /// WAY ("where are you") over UDP. Every request is a datagram to BroadcastAddress:Port made of
    /// text lines, the first one "WAY"; MAC addresses go as 12 hex digits:
    ///   WAY SCAN                       every device answers to the sending port with
    ///   WAY DEVICE mac ip mask name    its MAC, IP address, subnet mask and station name
    ///   WAY SETIP mac ip mask          the device with that MAC takes the IP address and mask
    ///   WAY SETNAME mac name           the device with that MAC takes the station name
    /// Each device is reported once through DeviceScanned until Clear is called.
    /// </summary>
    public class WhereAreYouWrapper : IWhereAreYouWrapper
    {
        /// <summary>
        /// Where the requests are sent
        /// </summary>
        public static IPAddress BroadcastAddress { get; set; } = IPAddress.Broadcast;
        public static int Port { get; set; } = 4950;

        private readonly ConcurrentDictionary<string, ScannedDevice> devices = new ConcurrentDictionary<string, ScannedDevice>();
        private UdpClient scanClient;

        public event EventHandler<ScannedDeviceEventArgs> DeviceScanned;

        public void Clear()
        {
            devices.Clear();
        }

        /// <summary>
        /// Sends the scan request and reports the answers that arrive within scanTime milliseconds.
        /// Returns at once; a scan still running is stopped first.
        /// </summary>
        public void Start(int scanTime)
        {
            Stop();
            UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };
            scanClient = client;
            Send(client, "SCAN");
            Task.Run(() => Listen(client, scanTime));
        }

        private async Task Listen(UdpClient client, int scanTime)
        {
            using (client)
            using (CancellationTokenSource timeout = new CancellationTokenSource(scanTime))
            {
                try
                {
                    while (true)
                    {
                        UdpReceiveResult answer = await client.ReceiveAsync(timeout.Token);
                        string[] fields = Encoding.UTF8.GetString(answer.Buffer).Split('\n');
                        if (fields.Length != 6 || fields[0] != "WAY" || fields[1] != "DEVICE" || !PhysicalAddress.TryParse(fields[2], out PhysicalAddress mac))
                            continue;
                        ScannedDevice device = new ScannedDevice
                        {
                            MACAddress = string.Join(":", mac.GetAddressBytes().Select(b => b.ToString("X2"))),
                            IPAddress = fields[3],
                            IPMask = fields[4],
                            Project = fields[5]
                        };
                        if (devices.TryAdd(device.MACAddress, device))
                            DeviceScanned?.Invoke(this, new ScannedDeviceEventArgs(device));
                    }
                }
                catch (OperationCanceledException) { }
                catch (ObjectDisposedException) { }
                catch (SocketException) { }
            }
        }

        public void Stop()
        {
            scanClient?.Dispose();
            scanClient = null;
        }

        public void SetIP(string mac, string ipAddress, string netMask)
        {
            Send("SETIP", PhysicalAddress.Parse(mac).ToString(), ipAddress, netMask);
        }

        public void SetStationName(string mac, string name)
        {
            Send("SETNAME", PhysicalAddress.Parse(mac).ToString(), name);
        }

        private static void Send(params string[] fields)
        {
            using (UdpClient client = new UdpClient() { EnableBroadcast = true })
                Send(client, fields);
        }

        private static void Send(UdpClient client, params string[] fields)
        {
            byte[] request = Encoding.UTF8.GetBytes("WAY\n" + string.Join("\n", fields));
            client.Send(request, request.Length, new IPEndPoint(BroadcastAddress, Port));
        }
    }
}

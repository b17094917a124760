// Stand-in for the maker's DHCP server library, which AP_Tool starts from its settings on a chosen
// network card. It answers DHCP over UDP on EndPoint: DISCOVER with an OFFER of a free pool address
// (held for OfferExpirationTime), REQUEST with an ACK that leases the address for LeaseTime, or a
// NAK when the address is not free. Replies go to ReplyEndPoint (the clients' port 68 by broadcast).
// The client bindings (MAC address, IP address, end of the lease) are kept in the client
// configuration file, so that clients get their addresses back after a restart.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;

namespace Zallevia.DHCPServer
{
    public class DHCPTraceEventArgs : EventArgs
    {
        public string Message { get; }

        public DHCPTraceEventArgs(string message)
        {
            Message = message;
        }
    }

    public class DHCPStopEventArgs : EventArgs
    {
        /// <summary>
        /// The fault that stopped the server; null when Stop was called
        /// </summary>
        public Exception Reason { get; }

        public DHCPStopEventArgs(Exception reason)
        {
            Reason = reason;
        }
    }

    public class DHCPServer
    {
        private const uint MagicCookie = 0x63825363;
        private const byte Discover = 1, Offer = 2, Request = 3, Ack = 5, Nak = 6;

        private readonly string clientConfigFile;
        private readonly Dictionary<string, (uint Address, DateTime Until)> bindings = new Dictionary<string, (uint, DateTime)>();
        private UdpClient socket;

        public TimeSpan LeaseTime { get; set; } = TimeSpan.FromDays(1);
        public TimeSpan OfferExpirationTime { get; set; } = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Replies shorter than this are padded with zeros
        /// </summary>
        public int MinimumPacketSize { get; set; } = 300;
        public IPEndPoint EndPoint { get; set; } = new IPEndPoint(IPAddress.Any, 67);
        public IPEndPoint ReplyEndPoint { get; set; } = new IPEndPoint(IPAddress.Broadcast, 68);
        public IPAddress SubnetMask { get; set; } = IPAddress.Parse("255.255.255.0");
        public IPAddress PoolStart { get; set; } = IPAddress.Any;
        public IPAddress PoolEnd { get; set; } = IPAddress.Any;
        public bool Active { get; private set; }

        public event EventHandler<DHCPStopEventArgs> OnStatusChange;
        public event EventHandler<DHCPTraceEventArgs> OnTrace;

        public DHCPServer(string clientConfigFile)
        {
            this.clientConfigFile = clientConfigFile;
        }

        public void Start()
        {
            if (Active)
                return;
            LoadBindings();
            UdpClient udp = new UdpClient(EndPoint) { EnableBroadcast = true };
            socket = udp;
            Active = true;
            Trace($"Started on {EndPoint}, pool {PoolStart} - {PoolEnd}");
            Task.Run(() => Serve(udp));
        }

        public void Stop()
        {
            Stop(null);
        }

        private void Stop(Exception reason)
        {
            if (!Active)
                return;
            Active = false;
            socket.Dispose();
            Trace("Stopped");
            OnStatusChange?.Invoke(this, new DHCPStopEventArgs(reason));
        }

        private async Task Serve(UdpClient udp)
        {
            while (true)
            {
                UdpReceiveResult received;
                try
                {
                    received = await udp.ReceiveAsync();
                }
                catch (Exception ex)
                {
                    if (udp == socket)
                        Stop(ex);
                    return;
                }
                try
                {
                    Handle(udp, received.Buffer);
                }
                catch (Exception ex)
                {
                    Trace("Packet ignored: " + ex.Message);
                }
            }
        }

        private void Handle(UdpClient udp, byte[] packet)
        {
            if (packet.Length < 240 || packet[0] != 1 || BinaryPrimitives.ReadUInt32BigEndian(packet.AsSpan(236)) != MagicCookie)
                return;
            Dictionary<byte, byte[]> options = ReadOptions(packet);
            if (!options.TryGetValue(53, out byte[] type))
                return;
            string mac = Convert.ToHexString(packet, 28, Math.Min((int)packet[2], 16));
            DateTime now = DateTime.UtcNow;

            if (type[0] == Discover)
            {
                uint? free = FreeAddress(mac, now);
                if (free == null)
                {
                    Trace($"DISCOVER from {mac}: no free address left in the pool");
                    return;
                }
                bindings[mac] = (free.Value, now + OfferExpirationTime);
                Trace($"OFFER {ToAddress(free.Value)} to {mac}");
                Reply(udp, packet, Offer, free.Value);
            }
            else if (type[0] == Request)
            {
                // a client that names another server has taken that server's offer
                if (options.TryGetValue(54, out byte[] server) && !server.AsSpan().SequenceEqual(EndPoint.Address.GetAddressBytes()))
                {
                    bindings.Remove(mac);
                    return;
                }
                uint requested = options.TryGetValue(50, out byte[] wanted) ? BinaryPrimitives.ReadUInt32BigEndian(wanted) : BinaryPrimitives.ReadUInt32BigEndian(packet.AsSpan(12));
                if (requested < ToUInt(PoolStart) || requested > ToUInt(PoolEnd) || Taken(requested, mac, now))
                {
                    Trace($"NAK {ToAddress(requested)} to {mac}");
                    Reply(udp, packet, Nak, 0);
                    return;
                }
                bindings[mac] = (requested, now + LeaseTime);
                SaveBindings();
                Trace($"ACK {ToAddress(requested)} to {mac}, lease {LeaseTime}");
                Reply(udp, packet, Ack, requested);
            }
        }

        /// <summary>
        /// The client's own earlier address while nobody else holds it, else the first free pool address
        /// </summary>
        private uint? FreeAddress(string mac, DateTime now)
        {
            if (bindings.TryGetValue(mac, out var own) && !Taken(own.Address, mac, now))
                return own.Address;
            for (long address = ToUInt(PoolStart); address <= ToUInt(PoolEnd); address++)
            {
                // the pool is made from the network card's subnet, so it holds the server's own address
                if (address != ToUInt(EndPoint.Address) && !Taken((uint)address, mac, now))
                    return (uint)address;
            }
            return null;
        }

        private bool Taken(uint address, string mac, DateTime now)
        {
            return bindings.Any(b => b.Key != mac && b.Value.Address == address && b.Value.Until > now);
        }

        private static Dictionary<byte, byte[]> ReadOptions(byte[] packet)
        {
            Dictionary<byte, byte[]> options = new Dictionary<byte, byte[]>();
            for (int i = 240; i < packet.Length && packet[i] != 255;)
            {
                if (packet[i] == 0)
                {
                    i++;
                    continue;
                }
                options[packet[i]] = packet[(i + 2)..(i + 2 + packet[i + 1])];
                i += 2 + packet[i + 1];
            }
            return options;
        }

        private void Reply(UdpClient udp, byte[] request, byte type, uint address)
        {
            List<byte> options = new List<byte> { 53, 1, type, 54, 4 };
            options.AddRange(EndPoint.Address.GetAddressBytes());
            if (type != Nak)
            {
                options.AddRange(new byte[] { 51, 4 });
                options.AddRange(BigEndian((uint)LeaseTime.TotalSeconds));
                options.AddRange(new byte[] { 1, 4 });
                options.AddRange(SubnetMask.GetAddressBytes());
            }
            options.Add(255);

            byte[] reply = new byte[Math.Max(MinimumPacketSize, 240 + options.Count)];
            reply[0] = 2;
            Array.Copy(request, 1, reply, 1, 2);     // hardware type and address length
            Array.Copy(request, 4, reply, 4, 4);     // transaction id
            Array.Copy(request, 10, reply, 10, 2);   // flags
            Array.Copy(request, 24, reply, 24, 20);  // relay agent and client hardware address
            BinaryPrimitives.WriteUInt32BigEndian(reply.AsSpan(16), address);
            BinaryPrimitives.WriteUInt32BigEndian(reply.AsSpan(236), MagicCookie);
            options.CopyTo(reply, 240);
            udp.Send(reply, reply.Length, ReplyEndPoint);
        }

        private void LoadBindings()
        {
            bindings.Clear();
            if (!File.Exists(clientConfigFile))
                return;
            try
            {
                foreach (XElement client in XDocument.Load(clientConfigFile).Root.Elements("Client"))
                    bindings[(string)client.Attribute("MAC")] = (ToUInt(IPAddress.Parse((string)client.Attribute("Address"))), (DateTime)client.Attribute("LeaseEnd"));
            }
            catch (Exception ex)
            {
                Trace("Client configuration not read: " + ex.Message);
            }
        }

        private void SaveBindings()
        {
            try
            {
                new XDocument(new XElement("Clients", bindings.Select(b => new XElement("Client",
                    new XAttribute("MAC", b.Key), new XAttribute("Address", ToAddress(b.Value.Address)), new XAttribute("LeaseEnd", b.Value.Until))))).Save(clientConfigFile);
            }
            catch (Exception ex)
            {
                Trace("Client configuration not written: " + ex.Message);
            }
        }

        private void Trace(string message)
        {
            OnTrace?.Invoke(this, new DHCPTraceEventArgs(message));
        }

        private static uint ToUInt(IPAddress address)
        {
            return BinaryPrimitives.ReadUInt32BigEndian(address.GetAddressBytes());
        }

        private static IPAddress ToAddress(uint address)
        {
            return new IPAddress(BigEndian(address));
        }

        private static byte[] BigEndian(uint value)
        {
            byte[] bytes = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
            return bytes;
        }
    }
}

// Stand-in for an IO-Link master's SMI service, which can't be had here. It listens on loopback
// (the port it is given, by default an ephemeral one; set as SMIClient.Port) and answers
// SMIClient's READ and WRITE frames (layout at the top of SMIClient.cs) from a table of ports:
// each port of an AP module holds ISDU values
// by index and subindex, its port configuration and its device's direct parameter page; port 0
// is the master itself. An ISDU index not in a port's table is refused with
// SMI_RESULT_IDX_NOTAVAIL, a module and port not in the table with SMI_RESULT_PORT_NUM_INVALID.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using SMITCP_Handling;

namespace IOLinkMasterStandIn
{
    public sealed class IOLinkPort
    {
        public Dictionary<(ushort Index, byte SubIndex), byte[]> Isdu { get; } = new();
        public byte[] PortConfiguration { get; set; } = new byte[10];
        public byte[] DirectParameterPage { get; set; } = new byte[16];
    }

    public sealed class IOLinkMaster : IDisposable
    {
        private readonly TcpListener listener;

        /// <summary>
        /// The table of ports, by AP module index and port.
        /// </summary>
        public Dictionary<(uint ApIndex, byte Port), IOLinkPort> Ports { get; } = new();

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public IOLinkMaster(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
        }

        private async Task Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte[] length = new byte[4];
                try
                {
                    while (true)
                    {
                        await stream.ReadExactlyAsync(length);
                        byte[] request = new byte[BinaryPrimitives.ReadUInt32LittleEndian(length)];
                        length.CopyTo(request, 0);
                        await stream.ReadExactlyAsync(request.AsMemory(4));
                        await stream.WriteAsync(Answer(request));
                    }
                }
                catch (Exception)
                {
                    // connection closed
                }
            }
        }

        private byte[] Answer(byte[] request)
        {
            SMI_Service_Code service = (SMI_Service_Code)BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(4));
            uint apIndex = BinaryPrimitives.ReadUInt32LittleEndian(request.AsSpan(10));
            byte port = request[14];
            SMI_ArgBlock_ID argBlockId = (SMI_ArgBlock_ID)BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(15));
            ushort index = BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(17));
            byte subIndex = request[19];
            byte[] data = request[SMIClient.HeaderLength..];

            SMI_Error_Code result = SMI_Error_Code.SMI_RESULT_SUCCESS;
            SMI_Error_Instance instance = SMI_Error_Instance.SMI_RESULT_INSTANCE_DEVICE;
            byte[] argBlock = [];
            lock (Ports)
            {
                if (!Ports.TryGetValue((apIndex, port), out IOLinkPort entry))
                {
                    result = SMI_Error_Code.SMI_RESULT_PORT_NUM_INVALID;
                    instance = SMI_Error_Instance.SMI_RESULT_INSTANCE_PORT;
                }
                else if (argBlockId == SMI_ArgBlock_ID.SMI_ARGBLOCK_ISDU && !entry.Isdu.ContainsKey((index, subIndex)))
                    result = SMI_Error_Code.SMI_RESULT_IDX_NOTAVAIL;
                else if (service == SMI_Service_Code.SMI_FUNC_READ_REQ && argBlockId == SMI_ArgBlock_ID.SMI_ARGBLOCK_ISDU)
                    argBlock = entry.Isdu[(index, subIndex)];
                else if (service == SMI_Service_Code.SMI_FUNC_WRITE_REQ && argBlockId == SMI_ArgBlock_ID.SMI_ARGBLOCK_ISDU)
                    entry.Isdu[(index, subIndex)] = data;
                else if (service == SMI_Service_Code.SMI_FUNC_READ_REQ && argBlockId == SMI_ArgBlock_ID.SMI_ARGBLOCK_DIRECT_PARAMETER_PAGE)
                    argBlock = entry.DirectParameterPage;
                else if (service == SMI_Service_Code.SMI_FUNC_READ_REQ && argBlockId == SMI_ArgBlock_ID.SMI_ARGBLOCK_PORT_CONFIGURATION)
                    argBlock = entry.PortConfiguration;
                else if (service == SMI_Service_Code.SMI_FUNC_WRITE_REQ && argBlockId == SMI_ArgBlock_ID.SMI_ARGBLOCK_PORT_CONFIGURATION)
                    entry.PortConfiguration = data;
                else
                    result = SMI_Error_Code.SMI_RESULT_SERVICE_NOT_SUPPORTED;
            }

            byte[] response = new byte[SMIClient.HeaderLength + argBlock.Length];
            request.AsSpan(0, SMIClient.HeaderLength).CopyTo(response);
            BinaryPrimitives.WriteUInt32LittleEndian(response, (uint)response.Length);
            BinaryPrimitives.WriteUInt16LittleEndian(response.AsSpan(4), (ushort)((int)service | 0x8000));
            BinaryPrimitives.WriteUInt16LittleEndian(response.AsSpan(20), (ushort)result);
            response[22] = (byte)instance;
            argBlock.CopyTo(response, SMIClient.HeaderLength);
            return response;
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}

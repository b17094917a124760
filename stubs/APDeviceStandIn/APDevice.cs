// Stand-in for the engineering port of an AP system: a TLS server on loopback that answers the
// ENGT/ENGP requests of ENGT_Handling.ENGTClientv2 (frame layout at the top of ENGTClientv2.cs) from
// tables of AP parameters, AP files, device files and CI replies, keeps the system state it is
// given and takes firmware transfers. Unknown parameters, files and commands are refused. Its
// certificate is self-signed, so clients connect with ENGTOption.Unsecure.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using ENGPv2_Handling;
using ENGT_Handling;

namespace APDeviceStandIn
{
    public class APDevice : IDisposable
    {
        /// <summary>
        /// Code of every refusal (parameter status or return code).
        /// </summary>
        public const byte Refused = 0x81;

        public int Port { get; }
        /// <summary>
        /// AP index of the master; AP index 0 addresses it too.
        /// </summary>
        public ushort MasterIndex = 1;
        public uint BufferSize = 1024;
        public ushort SystemState = 3;
        public Dictionary<(ushort Ap, uint Id, ushort Instance), byte[]> Parameters = new();
        public Dictionary<(ushort Ap, ushort File), byte[]> Files = new();
        /// <summary>
        /// Files of the file service (FileOpen and the others), by path.
        /// </summary>
        public Dictionary<string, byte[]> NamedFiles = new();
        public Dictionary<string, string> CiReplies = new() { ["TE"] = "=0", ["TC"] = "" };
        /// <summary>
        /// The last firmware image transferred completely.
        /// </summary>
        public byte[] FirmwareImage;
        public engp_firmware_update_states FirmwareState;

        private readonly TcpListener _listener;
        private readonly X509Certificate2 _certificate;
        private readonly List<TcpClient> _connections = new();
        private readonly object _lock = new();
        private MemoryStream _firmware = new();
        private ushort _handles;

        /// <summary>
        /// Listens on 127.0.0.1:port (0 picks a free port, see Port) with a system of two modules:
        /// the master CPX-AP-I-EP-M12 at index 1 and CPX-AP-I-8DI-M8-3P at index 2.
        /// </summary>
        public APDevice(int port = 0)
        {
            AddModule(1, 8323);
            AddModule(2, 8199);
            Parameters[(1, 20001, 0)] = BitConverter.GetBytes((ushort)2);
            Parameters[(1, 20196, 0)] = new byte[] { 0x40, 0x40, 0x40 };
            Parameters[(1, 20091, 0)] = new byte[] { 1 };
            Parameters[(1, 20098, 2)] = new byte[1];
            Parameters[(1, 20096, 2)] = new byte[0];
            Files[(1, 99)] = Encoding.ASCII.GetBytes("AP device stand-in started\n");

            using ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            CertificateRequest request = new CertificateRequest("CN=APDeviceStandIn", key, HashAlgorithmName.SHA256);
            SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            using X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            _certificate = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);

            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = Accept();
        }

        /// <summary>
        /// Identification, health and link parameters of one module; the master (MasterIndex) also
        /// holds its empty diagnostic frame in 20195.
        /// </summary>
        public void AddModule(ushort ap, uint module_code)
        {
            Parameters[(ap, 20000, 0)] = BitConverter.GetBytes(module_code);
            Parameters[(ap, 791, 0)] = Encoding.ASCII.GetBytes($"STANDIN{ap:D3}\0");
            Parameters[(ap, 246, 0)] = BitConverter.GetBytes(1000u + ap);
            Parameters[(ap, 20093, 0)] = new byte[] { 1 };
            Parameters[(ap, 20011, 0)] = Encoding.ASCII.GetBytes("v1.0.0\0");
            Parameters[(ap, 960, 0)] = Encoding.ASCII.GetBytes("v1.5.0\0");
            Parameters[(ap, 20085, 0)] = BitConverter.GetBytes((short)35);
            Parameters[(ap, 20087, 0)] = BitConverter.GetBytes(ap);
            Parameters[(ap, 20088, 0)] = BitConverter.GetBytes(ap);
            Parameters[(ap, 20092, 0)] = BitConverter.GetBytes(3600u);
            for (ushort channel = 0; channel < 3; channel++)
            {
                Parameters[(ap, 20069, channel)] = new byte[12];
                Parameters[(ap, 20070, channel)] = new byte[2];
                Parameters[(ap, 20089, channel)] = new byte[42];
            }
            Parameters[(MasterIndex, 20195, ap)] = new byte[12];
        }

        /// <summary>
        /// Closes every open connection, as a device does when it restarts.
        /// </summary>
        public void DropConnections()
        {
            lock (_connections)
            {
                _connections.ForEach(c => c.Close());
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            DropConnections();
        }

        private async Task Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient connection = await _listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(connection));
                }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        private void Serve(TcpClient connection)
        {
            lock (_connections)
            {
                _connections.Add(connection);
            }
            Dictionary<ushort, OpenFile> files = new();
            try
            {
                using SslStream ssl = new SslStream(connection.GetStream());
                ssl.AuthenticateAsServer(_certificate);
                while (true)
                {
                    engp_payload_struct request = engt_frame.Read(ssl);
                    int method = BitConverter.ToInt32(request.data, 0);
                    BinaryReader args = new BinaryReader(new MemoryStream(request.data, 4, request.data.Length - 4));
                    byte[] answer;
                    lock (_lock)
                    {
                        answer = Answer((engp_method_ids)method, args, files);
                    }
                    engt_frame.Write(ssl, new engp_payload_struct(request.session, (ushort)engt_payload_types.ENGT_PAYLOAD_ENGP_RESPONSE, engt_frame.Pack(method, answer), true));
                }
            }
            catch (Exception)
            {
                // connection ended
            }
            finally
            {
                lock (_connections)
                {
                    _connections.Remove(connection);
                }
                connection.Close();
            }
        }

        private byte[] Answer(engp_method_ids method, BinaryReader args, Dictionary<ushort, OpenFile> files)
        {
            if (method == engp_method_ids.ENGP_METHOD_GETBUFFERSIZE)
                return Ok(BufferSize);
            ushort ap = args.ReadUInt16();
            if (ap == 0)
                ap = MasterIndex;
            switch (method)
            {
                case engp_method_ids.ENGP_METHOD_AP_PARAMETER_READ:
                case engp_method_ids.ENGP_METHOD_AP_PARAMETER_WRITE:
                {
                    uint id = args.ReadUInt32();
                    ushort instance = args.ReadUInt16();
                    if (!Parameters.TryGetValue((ap, id, instance), out byte[] value))
                        return ParamAnswer(Refused, id, instance, Encoding.ASCII.GetBytes($"no parameter {id}.{instance} at AP index {ap}"));
                    if (method == engp_method_ids.ENGP_METHOD_AP_PARAMETER_READ)
                        return ParamAnswer(0, id, instance, value);
                    Parameters[(ap, id, instance)] = args.ReadBytes(args.ReadUInt16());
                    return ParamAnswer(0, id, instance, new byte[0]);
                }
                case engp_method_ids.ENGP_METHOD_AP_FILESERVICE_READ:
                {
                    ushort file = args.ReadUInt16();
                    uint address = args.ReadUInt32();
                    uint length = args.ReadUInt32();
                    if (!Files.TryGetValue((ap, file), out byte[] data))
                        return engt_frame.Pack((ushort)Refused, file, address, 0u, Encoding.ASCII.GetBytes($"no file {file} at AP index {ap}"));
                    byte[] piece = data.Skip((int)address).Take((int)length).ToArray();
                    return engt_frame.Pack((ushort)0, file, address, (uint)piece.Length, piece);
                }
                case engp_method_ids.ENGP_METHOD_AP_GET_BASIC_INFORMATION:
                    return engt_frame.Pack((ushort)Refused, args.ReadByte(), (ushort)0);
                case engp_method_ids.ENGP_METHOD_AP_GET_FULL_DIAG_IMAGE:
                    return Parameters.TryGetValue((MasterIndex, 20195, ap), out byte[] frame) ? Ok(frame) : Fail($"no module at AP index {ap}");
                case engp_method_ids.ENGP_METHOD_READDIAGNOSISCURRENT:
                {
                    byte[] states = Parameters[(MasterIndex, 20196, 0)];
                    if (ap >= states.Length || !Parameters.TryGetValue((MasterIndex, 20195, ap), out byte[] diagnosis))
                        return Fail($"no module at AP index {ap}");
                    uint id = diagnosis.Length >= 16 ? BitConverter.ToUInt32(diagnosis, 12) : 0;
                    return Ok(states[ap], id, Encoding.ASCII.GetBytes(id == 0 ? "" : $"Diagnosis {id} present."));
                }
                case engp_method_ids.ENGP_METHOD_AP_GET_AP_SYSTEM_STATE:
                    return Ok(SystemState);
                case engp_method_ids.ENGP_METHOD_AP_SET_AP_SYSTEM_STATE:
                    SystemState = args.ReadUInt16();
                    return Ok();
                case engp_method_ids.ENGP_METHOD_AP_RESET_DEVICE:
                case engp_method_ids.ENGP_METHOD_AP_RESTART_SYSTEM:
                case engp_method_ids.ENGP_METHOD_AP_SET_IDENTIFY_MODE:
                    return Parameters.ContainsKey((ap, 20000, 0)) ? Ok() : Fail($"no module at AP index {ap}");
                case engp_method_ids.ENGP_METHOD_CI_COMMAND:
                {
                    args.ReadInt32();
                    args.ReadByte();
                    string command = Encoding.ASCII.GetString(args.ReadBytes((int)(args.BaseStream.Length - args.BaseStream.Position)));
                    return CiReplies.TryGetValue(command, out string reply) ? Ok(Encoding.ASCII.GetBytes(reply)) : Fail("unknown command " + command);
                }
                case engp_method_ids.ENGP_METHOD_GET_FILE_SIZE:
                    return NamedFiles.TryGetValue(Name(args), out byte[] named) ? Ok((uint)named.Length) : Fail("no such file");
                case engp_method_ids.ENGP_METHOD_FILE_OPEN:
                {
                    bool write = args.ReadByte() == 1;
                    ushort chunk = args.ReadUInt16();
                    string name = Name(args);
                    if (!write && !NamedFiles.ContainsKey(name))
                        return Fail("no such file " + name);
                    files[++_handles] = new OpenFile(name, chunk == 0 ? (int)BufferSize : chunk, write, write ? new MemoryStream() : new MemoryStream(NamedFiles[name]));
                    return Ok(_handles);
                }
                case engp_method_ids.ENGP_METHOD_FILE_READ:
                case engp_method_ids.ENGP_METHOD_FILE_WRITE:
                case engp_method_ids.ENGP_METHOD_FILE_CLOSE:
                {
                    ushort handle = args.ReadUInt16();
                    if (!files.TryGetValue(handle, out OpenFile open))
                        return Fail("no such file handle");
                    if (method == engp_method_ids.ENGP_METHOD_FILE_CLOSE)
                    {
                        files.Remove(handle);
                        if (open.Write)
                            NamedFiles[open.Name] = open.Data.ToArray();
                        return Ok();
                    }
                    open.Data.Position = args.ReadUInt16() * open.Chunk;
                    if (method == engp_method_ids.ENGP_METHOD_FILE_READ)
                        return Ok(new BinaryReader(open.Data).ReadBytes(open.Chunk));
                    open.Data.Write(args.ReadBytes(args.ReadUInt16()));
                    return Ok();
                }
                case engp_method_ids.ENGP_METHOD_AP_UPDATE_FIRMWARE:
                {
                    ushort count = args.ReadUInt16();
                    args.ReadInt32();
                    args.ReadByte();
                    if (count == 0 || args.ReadUInt16() != count * 6)
                        return Fail("invalid update list");
                    _firmware = new MemoryStream();
                    FirmwareState = engp_firmware_update_states.FIRMWARE_UPDATE_STATUS_TRANSMISSION;
                    return Ok((byte)FirmwareState);
                }
                case engp_method_ids.ENGP_METHOD_AP_GET_FW_FILE_DATA_REQUEST:
                    if (FirmwareState == engp_firmware_update_states.FIRMWARE_UPDATE_STATUS_TRANSMISSION_FINISHED)
                        FirmwareState = engp_firmware_update_states.FIRMWARE_UPDATE_STATUS_FINISHED;
                    return FirmwareStatus();
                case engp_method_ids.ENGP_METHOD_AP_WRITE_FW_FILE_DATA:
                {
                    ulong offset = args.ReadUInt64();
                    byte[] data = args.ReadBytes((int)args.ReadUInt32());
                    if (FirmwareState != engp_firmware_update_states.FIRMWARE_UPDATE_STATUS_TRANSMISSION || offset != (ulong)_firmware.Length)
                        return Fail($"no transfer expects data at offset {offset}");
                    _firmware.Write(data);
                    if (data.Length == 0)
                    {
                        FirmwareImage = _firmware.ToArray();
                        FirmwareState = engp_firmware_update_states.FIRMWARE_UPDATE_STATUS_TRANSMISSION_FINISHED;
                    }
                    return FirmwareStatus();
                }
                case engp_method_ids.ENGP_METHOD_AP_RESET_FIRMWARE_UPDATE_STATE:
                    FirmwareState = engp_firmware_update_states.FIRMWARE_UPDATE_STATUS_IDLE;
                    return Ok();
                default:
                    return Fail("unknown method " + method);
            }
        }

        private byte[] FirmwareStatus()
        {
            byte progress = FirmwareState == engp_firmware_update_states.FIRMWARE_UPDATE_STATUS_FINISHED ? (byte)100 : (byte)0;
            return Ok((byte)FirmwareState, progress, (byte)0, (ushort)Math.Min(BufferSize, ushort.MaxValue), (ulong)_firmware.Length, BufferSize);
        }

        private static string Name(BinaryReader args)
        {
            return Encoding.ASCII.GetString(args.ReadBytes(args.ReadUInt16())).TrimEnd('\0');
        }

        private static byte[] ParamAnswer(byte status, uint id, ushort instance, byte[] value)
        {
            return engt_frame.Pack((byte)0, (byte)0, id, instance, status, (ushort)value.Length, value);
        }

        private static byte[] Ok(params object[] values)
        {
            byte[] data = engt_frame.Pack(values);
            return engt_frame.Pack((ushort)0, (ushort)data.Length, data);
        }

        private static byte[] Fail(string reason)
        {
            byte[] text = Encoding.ASCII.GetBytes(reason);
            return engt_frame.Pack((ushort)Refused, (ushort)text.Length, text);
        }

        private record OpenFile(string Name, int Chunk, bool Write, MemoryStream Data);
    }
}

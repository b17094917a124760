// Stand-in for the engineering port of an AP system: a TLS server on loopback that answers the
// ENGT/ENGP requests of ENGT_Handling.ENGTClientv2 (frame layout at the top of ENGTClientv2.cs) from
// tables of AP parameters, AP files, device files and CI replies, keeps the system state it is
// given and takes firmware transfers. Unknown parameters, files and commands are refused. Its
// certificate is self-signed, so clients connect with ENGTOption.Unsecure. Files not in its table
// are computed from its modules: the master's topology (4, JSON) and its drawing (7, SVG), and each
// module's APDD (6), the file apdd/<module code>.json beside the program, zlib-compressed. It keeps
// a diagnosis trace (20192 of the master), which any write to 20192 clears.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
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
        /// <summary>
        /// The IO-Link device at port 1 of each IO-Link module: vendor id, device id and the texts
        /// of its identification ISDUs (16 vendor name, 18 product name, 21 serial number, 22
        /// hardware revision, 23 firmware revision).
        /// </summary>
        public ushort IOLinkVendorId = 0x7F01;
        public uint IOLinkDeviceId = 0x000201;
        public Dictionary<ushort, string> IOLinkDeviceTexts = new() { [16] = "Stand-in vendor", [18] = "Stand-in IO-Link sensor", [21] = "IOL000001", [22] = "1", [23] = "1.0" };

        private readonly TcpListener _listener;
        private readonly X509Certificate2 _certificate;
        private readonly List<TcpClient> _connections = new();
        private readonly object _lock = new();
        private MemoryStream _firmware = new();
        private ushort _handles;
        private readonly Stopwatch _uptime = Stopwatch.StartNew();

        /// <summary>
        /// Listens on 127.0.0.1:port (0 picks a free port, see Port) with a system of three modules:
        /// the master CPX-AP-I-EP-M12 at index 1, CPX-AP-I-8DI-M8-3P at index 2 and an IO-Link
        /// master module (code 8201) at index 3.
        /// </summary>
        public APDevice(int port = 0)
        {
            AddModule(1, 8323);
            AddModule(2, 8199);
            AddIOLinkModule(3, 8201);
            Parameters[(1, 20001, 0)] = BitConverter.GetBytes((ushort)3);
            Parameters[(1, 20102, 0)] = BitConverter.GetBytes(MasterIndex);
            Parameters[(1, 20196, 0)] = new byte[] { 0x40, 0x40, 0x40, 0x40 };
            Parameters[(1, 20091, 0)] = new byte[] { 1 };
            Parameters[(1, 20098, 2)] = new byte[1];
            Parameters[(1, 20096, 2)] = new byte[0];
            Parameters[(1, 20098, 3)] = new byte[2];
            Parameters[(1, 20096, 3)] = new byte[2];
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
        /// holds its empty diagnostic frame in 20195, and its trace gets a "module started" entry.
        /// </summary>
        public void AddModule(ushort ap, uint module_code)
        {
            Parameters[(ap, 20000, 0)] = BitConverter.GetBytes(module_code);
            Parameters[(ap, 791, 0)] = Encoding.ASCII.GetBytes($"STANDIN{ap:D3}\0");
            Parameters[(ap, 246, 0)] = BitConverter.GetBytes(1000u + ap);
            Parameters[(ap, 20093, 0)] = new byte[] { 1 };
            Parameters[(ap, 20011, 0)] = Encoding.ASCII.GetBytes("v1.0.0\0");
            Parameters[(ap, 960, 0)] = Encoding.ASCII.GetBytes("v1.5.5\0");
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
            AddTraceEntry(ap, TraceModuleStarted);
        }

        /// <summary>
        /// Diagnosis id of the trace entry a module gets when it starts; the stand-in's APDD files
        /// name it.
        /// </summary>
        private const uint TraceModuleStarted = 0x7F000001;

        /// <summary>
        /// Appends an entry to the diagnosis trace: 20192 instance 0 holds the number of entries,
        /// instance n entry n, a 32-byte notification frame (uptime in ns, origin module, sub
        /// module, channel and type, diagnosis id, no arguments, version 1).
        /// </summary>
        private void AddTraceEntry(ushort module, uint diagnosis)
        {
            ushort count = Parameters.TryGetValue((MasterIndex, 20192, 0), out byte[] entries) ? BitConverter.ToUInt16(entries) : (ushort)0;
            Parameters[(MasterIndex, 20192, ++count)] = engt_frame.Pack((ulong)_uptime.Elapsed.Ticks * 100, module, (ushort)0, (ushort)0, (ushort)0, diagnosis, 0u, (byte)1, new byte[7]);
            Parameters[(MasterIndex, 20192, 0)] = BitConverter.GetBytes(count);
        }

        /// <summary>
        /// A module with four IO-Link ports; per port (instance 0-3) the values AP_Tool's IOLDevice
        /// takes, in the order it takes them: port mode (20071), port status (20074), baud rate
        /// (20076), cycle time (20077), vendor id (20078), device id (20079) and the extended port
        /// status (20777). Port 1 holds the device IOLinkVendorId/IOLinkDeviceId in OPERATE, the
        /// other ports are deactivated.
        /// </summary>
        private void AddIOLinkModule(ushort ap, uint module_code)
        {
            AddModule(ap, module_code);
            for (ushort port = 0; port < 4; port++)
            {
                bool device = port == 0;
                Parameters[(ap, 20071, port)] = new byte[] { device ? (byte)2 : (byte)0 };
                Parameters[(ap, 20074, port)] = new byte[] { device ? (byte)4 : (byte)1 };
                Parameters[(ap, 20076, port)] = new byte[] { device ? (byte)2 : (byte)0 };
                Parameters[(ap, 20077, port)] = BitConverter.GetBytes(device ? (ushort)20 : (ushort)0);
                Parameters[(ap, 20078, port)] = BitConverter.GetBytes(device ? IOLinkVendorId : (ushort)0);
                Parameters[(ap, 20079, port)] = BitConverter.GetBytes(device ? IOLinkDeviceId : 0u);
                Parameters[(ap, 20777, port)] = new byte[44];
            }
        }

        /// <summary>
        /// AP indexes of the modules (those with a module code, 20000), in order.
        /// </summary>
        private ushort[] Modules()
        {
            return Parameters.Keys.Where(k => k.Id == 20000 && k.Instance == 0).Select(k => k.Ap).OrderBy(ap => ap).ToArray();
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
                    // A write to the diagnosis trace clears it, whatever instance (0, or 65535 for
                    // the history) it names.
                    if (method == engp_method_ids.ENGP_METHOD_AP_PARAMETER_WRITE && id == 20192 && ap == MasterIndex)
                    {
                        foreach (var entry in Parameters.Keys.Where(k => k.Ap == MasterIndex && k.Id == 20192).ToList())
                            Parameters.Remove(entry);
                        Parameters[(MasterIndex, 20192, 0)] = BitConverter.GetBytes((ushort)0);
                        return ParamAnswer(0, id, instance, new byte[0]);
                    }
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
                    if (!Files.TryGetValue((ap, file), out byte[] data) && (data = ModuleFile(ap, file)) == null)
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

        /// <summary>
        /// The files computed from the modules (see the top of this file), null for any other.
        /// </summary>
        private byte[] ModuleFile(ushort ap, ushort file)
        {
            if (!Parameters.TryGetValue((ap, 20000, 0), out byte[] code))
                return null;
            if (file == 6)
            {
                string path = Path.Combine(AppContext.BaseDirectory, "apdd", BitConverter.ToUInt32(code) + ".json");
                if (!File.Exists(path))
                    return null;
                MemoryStream compressed = new MemoryStream();
                using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                    zlib.Write(File.ReadAllBytes(path));
                return compressed.ToArray();
            }
            if (ap != MasterIndex)
                return null;
            ushort[] modules = Modules();
            if (file == 4)
            {
                // A line of modules in AP index order, each linked to the one before (left) and
                // after (right) it with 500 mm of cable; ManKaID and PU0_ID are the AP index.
                object Neighbor(int i) => i >= 0 && i < modules.Length ? new { ManKaID = modules[i], CableLengthInMillimeter = 500 } : null;
                var devices = modules.Select((m, i) => new { ManKaID = m, KoKaAddress = m, PU0_ID = m, PU1_ID = 0, Visible = true, ModuleCode = BitConverter.ToUInt32(Parameters[(m, 20000, 0)]), LeftNeighbor = Neighbor(i - 1), RightNeighbor = Neighbor(i + 1) });
                return JsonSerializer.SerializeToUtf8Bytes(new { Description = new { GeneratedBy = "APDeviceStandIn", TopologySchemaVersion = 1, FileVersion = 1 }, NumberOfApDevices = new { Count = modules.Length }, ApDeviceList = devices });
            }
            if (file == 7)
            {
                // One box per module, the master at the right as AP_Tool lists a line left of it; each
                // box holds the image "dev_<AP index>" that AP_Tool marks when the module is selected.
                StringBuilder svg = new StringBuilder($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{modules.Length * 160}\" height=\"460\">");
                foreach ((ushort m, int i) in modules.Reverse().Select((m, i) => (m, i)))
                    svg.Append($"<rect x=\"{i * 160}\" y=\"0\" width=\"150\" height=\"450\" fill=\"none\" stroke=\"black\"/><text x=\"{i * 160 + 10}\" y=\"30\">AP {m}: {BitConverter.ToUInt32(Parameters[(m, 20000, 0)])}</text><image id=\"dev_{m}\" x=\"{i * 160}\" y=\"0\"/>");
                return Encoding.UTF8.GetBytes(svg.Append("</svg>").ToString());
            }
            return null;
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

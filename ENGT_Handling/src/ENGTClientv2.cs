/*
 * ENGTClientv2: ENGP requests to the engineering port of an AP system, over TCP with TLS.
 *
 * ENGT frame, integers little-endian:
 *   session u16 | payload_type u16 (engt_payload_types) | length u32 | data[length]
 * A request goes out as ENGT_PAYLOAD_ENGP_REQUEST; the device answers with ENGT_PAYLOAD_ENGP_RESPONSE
 * and the same session number.
 *   request data:  method id u32 (engp_method_ids) | arguments
 *   response data: method id u32 | header | payload
 * The header is ENGP1_AP_Param_Response_Header for parameter read and write (status_code 0 = OK),
 * ENGP1_AP_File_Response_Header for AP file reads, ENGP1_AP_BasicInfo_Response_Header for the basic
 * information, and the 4-byte ENGP1_CI_Command_Response_Header (return_code, data_size) for all other
 * methods. A refusal carries its reason as ASCII payload.
 *
 * Arguments (ap = AP index u16; AP index 0 is the device the client is connected to):
 *   GETBUFFERSIZE                   -                                          -> u32 buffer size
 *   AP_PARAMETER_READ               ap, id u32, instance u16                   -> value
 *   AP_PARAMETER_WRITE              ap, id u32, instance u16, size u16, value  -> -
 *   AP_FILESERVICE_READ             ap, file u16, address u32, length u32      -> data (shorter = end)
 *   AP_GET_BASIC_INFORMATION        ap, instance u8                            -> block
 *   AP_GET_FULL_DIAG_IMAGE          ap                                         -> diagnostic frame
 *   READDIAGNOSISCURRENT            ap                                         -> state u8, id u32, text
 *   AP_GET/SET_AP_SYSTEM_STATE      ap [, state u16]                           -> state u16 / -
 *   AP_RESET_DEVICE                 ap, delay u16, mode u8                     -> -
 *   AP_RESTART_SYSTEM               ap                                         -> -
 *   AP_SET_IDENTIFY_MODE            ap, mode u8                                -> -
 *   CI_COMMAND                      ap, timeout i32, flag u8, command          -> reply text
 *   GET_FILE_SIZE                   ap, name length u16, name                  -> size u32
 *   FILE_OPEN                       ap, mode u8, chunk u16, name length u16, name -> handle u16
 *   FILE_READ / FILE_WRITE          ap, handle u16, block u16 [, length u16, data] -> data / -
 *   FILE_CLOSE                      ap, handle u16                             -> -
 *   AP_UPDATE_FIRMWARE              ap, count u16, mode i32, no check u8, size u16, meta -> state u8
 *   AP_GET_FW_FILE_DATA_REQUEST     ap                                         -> firmware status
 *   AP_WRITE_FW_FILE_DATA           ap, offset u64, length u32, data           -> firmware status
 *   AP_RESET_FIRMWARE_UPDATE_STATE  ap                                         -> -
 * Firmware status: state u8, progress u8, progress step u8, buffer size u16, host offset u64,
 * next chunk u32. Length 0 to AP_WRITE_FW_FILE_DATA ends the transfer.
 *
 * Own return codes: 1 connect failed, 3 aborted, 4 not connected, 5 connection lost,
 * 15 certificate not accepted (details in CertificationInfo), 0xFF01 no response. Any other
 * non-zero value is the device's code.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ENGPv2_Handling;

namespace ENGT_Handling
{
    public class ENGTClientv2 : ENG_Interface
    {
        /// <summary>
        /// TCP port of the engineering port.
        /// </summary>
        public static int Port = 8841;

        /// <summary>
        /// Milliseconds to wait for connect, TLS handshake and each response.
        /// </summary>
        private const int Timeout = 5000;

        private const int ERR_CONNECT = 1;
        private const int ERR_NOT_CONNECTED = 4;
        private const int ERR_CONNECTION_LOST = 5;
        private const int ERR_CERTIFICATE = 15;
        private const int ERR_NO_RESPONSE = 0xFF01;

        private static int s_handles;

        private readonly string _address;
        private readonly uint _handle;
        private readonly object _lock = new object();
        private TcpClient _tcp;
        private SslStream _stream;
        private ENGTOption _option;
        private int _users;
        private ushort _session;
        private uint _device_buffer_size = 1024;
        private uint _buffer_limit = uint.MaxValue;
        // Logging, its level and callback are one setting for all clients of the program: the
        // callback tells the clients apart by their handles.
        private static bool s_logging;
        private static ushort s_log_level = (ushort)LogType.Info;
        private static LogCallback s_log_callback;

        public event EventHandler<ENGxTraceEventArgs> OnTrace;

        public ENGTClientv2(string ip) : this(ip, false)
        {
        }

        public ENGTClientv2(string ip, bool logging)
        {
            _address = ip;
            _handle = (uint)Interlocked.Increment(ref s_handles);
            // The program's start setting comes with its first client.
            if (_handle == 1)
                s_logging = logging;
        }

        /// <summary>
        /// dev_mode is kept for the callers' form; the TCP transport has no development variant.
        /// </summary>
        public int Init(bool dev_mode, ref string msg, ENGTOption option, ref CertificationInfo cert_info)
        {
            return Init(ref msg, option, ref cert_info);
        }

        public int Init(ref string msg, ENGTOption option, ref CertificationInfo cert_info)
        {
            lock (_lock)
            {
                // Each Init on an open connection is matched by a Close; the last Close ends it.
                if (_stream != null)
                {
                    _users++;
                    msg = "";
                    return 0;
                }
                CertificationInfo info = new CertificationInfo();
                TcpClient tcp = new TcpClient();
                try
                {
                    if (!tcp.ConnectAsync(_address, Port).Wait(Timeout))
                        throw new TimeoutException("no answer within " + Timeout + " ms");
                    tcp.ReceiveTimeout = Timeout;
                    tcp.SendTimeout = Timeout;
                    SslStream ssl = new SslStream(tcp.GetStream(), false, (sender, certificate, chain, errors) =>
                    {
                        info.issuer = certificate?.Issuer ?? "";
                        info.subject = certificate?.Subject ?? "";
                        info.validation_error_code = (int)errors;
                        info.validation_error_string = errors.ToString();
                        return errors == SslPolicyErrors.None || option == ENGTOption.Unsecure;
                    });
                    ssl.AuthenticateAsClient(_address);
                    _tcp = tcp;
                    _stream = ssl;
                    _option = option;
                    _users = 1;
                }
                catch (Exception ex)
                {
                    tcp.Dispose();
                    cert_info = info;
                    bool rejected = ex is AuthenticationException && info.validation_error_code != 0;
                    msg = rejected ? "Certificate not accepted: " + info.validation_error_string : $"Failed to connect to {_address}:{Port}: {ex.GetBaseException().Message}";
                    Trace(LogType.Error, msg);
                    return rejected ? ERR_CERTIFICATE : ERR_CONNECT;
                }
                cert_info = info;
                int ret = Call(engp_method_ids.ENGP_METHOD_GETBUFFERSIZE, new byte[0], out byte[] data, out msg);
                if (ret != 0)
                    return ret;
                _device_buffer_size = BitConverter.ToUInt32(data, 0);
                Trace(LogType.Info, $"Connected to {_address}:{Port}");
                return 0;
            }
        }

        /// <summary>
        /// Ends the connection when every Init on it has had its Close. With KeepALiveConnection it
        /// stays open for the next Init unless force is set; force ends it at once.
        /// </summary>
        public void Close(bool force = false)
        {
            lock (_lock)
            {
                if (_stream == null)
                    return;
                if (!force)
                {
                    _users = Math.Max(0, _users - 1);
                    if (_users > 0 || _option == ENGTOption.KeepALiveConnection)
                        return;
                }
                Drop();
                Trace(LogType.Info, "Connection closed");
            }
        }

        public bool Connected()
        {
            lock (_lock)
            {
                return _stream != null && _tcp.Connected;
            }
        }

        public int ReadAPParameter(ushort ap, uint id, ushort instance, ref byte[] data, ref string msg)
        {
            int ret = Parameter(engp_method_ids.ENGP_METHOD_AP_PARAMETER_READ, engt_frame.Pack(ap, id, instance), id, instance, out byte[] value, out msg);
            if (ret == 0)
                data = value;
            return ret;
        }

        public int WriteAPParameter(ushort ap, uint id, ushort instance, byte[] data, out string msg)
        {
            return Parameter(engp_method_ids.ENGP_METHOD_AP_PARAMETER_WRITE, engt_frame.Pack(ap, id, instance, (ushort)data.Length, data), id, instance, out _, out msg);
        }

        public Task<engt_response_async_t> ReadAPParameterAsync(ushort ap, uint id, ushort instance = 0)
        {
            return Task.Run(() =>
            {
                engt_response_async_t resp = new engt_response_async_t();
                resp.return_value = ReadAPParameter(ap, id, instance, ref resp.data, ref resp.msg);
                return resp;
            });
        }

        /// <summary>
        /// Reads the file in pieces of GetMaxBufferSize() bytes; with cancelable set, a cancelled
        /// token ends the read between pieces with err_codes_e.Aborted.
        /// </summary>
        public int ReadAPFile(ushort ap, ushort file_id, out byte[] data, out string msg, bool cancelable = false, CancellationToken token = default)
        {
            data = null;
            MemoryStream file = new MemoryStream();
            uint piece = Math.Max(1, GetMaxBufferSize());
            while (true)
            {
                if (cancelable && token.IsCancellationRequested)
                {
                    msg = "File read aborted.";
                    return (int)err_codes_e.Aborted;
                }
                int ret = Request(engp_method_ids.ENGP_METHOD_AP_FILESERVICE_READ, engt_frame.Pack(ap, file_id, (uint)file.Length, piece), out byte[] resp, out msg);
                if (ret != 0)
                    return ret;
                ENGP1_AP_File_Response_Header header = MemoryMarshal.Read<ENGP1_AP_File_Response_Header>(resp);
                int size = Marshal.SizeOf<ENGP1_AP_File_Response_Header>();
                if (header.return_code != 0)
                    return Refused(header.return_code, resp, size, $"AP file {file_id}", out msg);
                file.Write(resp, size, (int)header.data_length);
                if (header.data_length < piece)
                    break;
            }
            data = file.ToArray();
            return 0;
        }

        public Task<engt_response_async_t> ReadAPFileAsync(ushort ap, ushort file_id, CancellationToken token)
        {
            return Task.Run(() =>
            {
                engt_response_async_t resp = new engt_response_async_t();
                resp.return_value = ReadAPFile(ap, file_id, out resp.data, out resp.msg, true, token);
                return resp;
            });
        }

        public int GetFileSize(ushort ap, ushort name_length, byte[] name, ref uint size, ref string msg)
        {
            int ret = Call(engp_method_ids.ENGP_METHOD_GET_FILE_SIZE, engt_frame.Pack(ap, name_length, name[..name_length]), out byte[] data, out msg);
            if (ret == 0)
                size = BitConverter.ToUInt32(data, 0);
            return ret;
        }

        /// <summary>
        /// mode 0 opens for reading, 1 for writing; blocks are chunk_size bytes (0: the device's
        /// buffer size).
        /// </summary>
        public int FileOpen(ushort ap, byte mode, ushort chunk_size, ushort name_length, byte[] name, out ushort handle, out string msg)
        {
            int ret = Call(engp_method_ids.ENGP_METHOD_FILE_OPEN, engt_frame.Pack(ap, mode, chunk_size, name_length, name[..name_length]), out byte[] data, out msg);
            handle = ret == 0 ? BitConverter.ToUInt16(data, 0) : (ushort)0;
            return ret;
        }

        public int FileRead(ushort ap, ushort handle, ushort block, ref ushort length, ref byte[] data, ref string msg)
        {
            int ret = Call(engp_method_ids.ENGP_METHOD_FILE_READ, engt_frame.Pack(ap, handle, block), out byte[] read, out msg);
            if (ret == 0)
            {
                data = read;
                length = (ushort)read.Length;
            }
            return ret;
        }

        public int FileWrite(ushort ap, ushort handle, ushort block, ushort length, byte[] data, out string msg)
        {
            return Call(engp_method_ids.ENGP_METHOD_FILE_WRITE, engt_frame.Pack(ap, handle, block, length, data[..length]), out _, out msg);
        }

        public int FileClose(ushort ap, ushort handle, out string msg)
        {
            return Call(engp_method_ids.ENGP_METHOD_FILE_CLOSE, engt_frame.Pack(ap, handle), out _, out msg);
        }

        /// <summary>
        /// The device stores its description files zlib-compressed (RFC 1950).
        /// </summary>
        public int DecompressFile(byte[] data, uint length, ref byte[] decompressed, ref string msg)
        {
            try
            {
                using ZLibStream zlib = new ZLibStream(new MemoryStream(data, 0, (int)length), CompressionMode.Decompress);
                MemoryStream result = new MemoryStream();
                zlib.CopyTo(result);
                decompressed = result.ToArray();
                msg = "";
                return 0;
            }
            catch (Exception ex)
            {
                msg = "Failed to decompress: " + ex.Message;
                return 1;
            }
        }

        public int GetAPBasicInformation(ushort ap, byte instance, ref byte[] data, ref string msg)
        {
            int ret = Request(engp_method_ids.ENGP_METHOD_AP_GET_BASIC_INFORMATION, engt_frame.Pack(ap, instance), out byte[] resp, out msg);
            if (ret != 0)
                return ret;
            ENGP1_AP_BasicInfo_Response_Header header = MemoryMarshal.Read<ENGP1_AP_BasicInfo_Response_Header>(resp);
            int size = Marshal.SizeOf<ENGP1_AP_BasicInfo_Response_Header>();
            if (header.return_code != 0)
                return Refused(header.return_code, resp, size, "Basic information", out msg);
            data = resp[size..(size + header.data_length)];
            return 0;
        }

        public Task<engt_response_async_t> GetAPBasicInformationAsync(ushort ap)
        {
            return Task.Run(() =>
            {
                engt_response_async_t resp = new engt_response_async_t();
                resp.return_value = GetAPBasicInformation(ap, 0, ref resp.data, ref resp.msg);
                return resp;
            });
        }

        public int GetFullDiagImage(ushort ap, out byte[] data, out string msg)
        {
            return Call(engp_method_ids.ENGP_METHOD_AP_GET_FULL_DIAG_IMAGE, engt_frame.Pack(ap), out data, out msg);
        }

        public Task<engt_response_async_t> GetFullDiagImageAsync(ushort ap)
        {
            return Task.Run(() =>
            {
                engt_response_async_t resp = new engt_response_async_t();
                resp.return_value = GetFullDiagImage(ap, out resp.data, out resp.msg);
                return resp;
            });
        }

        /// <summary>
        /// diag_state is the module's status byte (AP_Tool's DiagStateT.Complete); it is left as it was
        /// when the read fails.
        /// </summary>
        public int GetDiagnosisImage(ushort ap, out string msg, ref byte diag_state, out uint current_diagnosis, out string diagnosis_text)
        {
            int ret = Call(engp_method_ids.ENGP_METHOD_READDIAGNOSISCURRENT, engt_frame.Pack(ap), out byte[] data, out msg);
            current_diagnosis = 0;
            diagnosis_text = "";
            if (ret == 0)
            {
                diag_state = data[0];
                current_diagnosis = BitConverter.ToUInt32(data, 1);
                diagnosis_text = Encoding.ASCII.GetString(data, 5, data.Length - 5);
            }
            return ret;
        }

        public int GetAPSystemState(ushort ap, ref ushort state, ref string msg)
        {
            int ret = Call(engp_method_ids.ENGP_METHOD_AP_GET_AP_SYSTEM_STATE, engt_frame.Pack(ap), out byte[] data, out msg);
            if (ret == 0)
                state = BitConverter.ToUInt16(data, 0);
            return ret;
        }

        public int SetAPSystemState(ushort ap, ushort state, ref string msg)
        {
            return Call(engp_method_ids.ENGP_METHOD_AP_SET_AP_SYSTEM_STATE, engt_frame.Pack(ap, state), out _, out msg);
        }

        public int APResetDevice(ushort ap, ushort delay, byte mode, out string msg)
        {
            return Call(engp_method_ids.ENGP_METHOD_AP_RESET_DEVICE, engt_frame.Pack(ap, delay, mode), out _, out msg);
        }

        public int APRestartSystem(ushort ap, ref string msg)
        {
            return Call(engp_method_ids.ENGP_METHOD_AP_RESTART_SYSTEM, engt_frame.Pack(ap), out _, out msg);
        }

        public int Identify(ushort ap, byte mode, out string msg)
        {
            return Call(engp_method_ids.ENGP_METHOD_AP_SET_IDENTIFY_MODE, engt_frame.Pack(ap, mode), out _, out msg);
        }

        /// <summary>
        /// timeout and flag travel with the command to the device, which runs it.
        /// </summary>
        public int CISend(ushort ap, string command, ref string result, int timeout, bool flag, ref string msg)
        {
            int ret = Call(engp_method_ids.ENGP_METHOD_CI_COMMAND, engt_frame.Pack(ap, timeout, flag ? (byte)1 : (byte)0, Encoding.ASCII.GetBytes(command)), out byte[] data, out msg);
            if (ret == 0)
                result = Encoding.ASCII.GetString(data);
            return ret;
        }

        public int UpdateFirmware(ushort ap, ushort count, int mode, byte[] meta, ushort meta_length, bool disable_check, ref engp_firmware_update_states state, ref string msg)
        {
            int ret = Call(engp_method_ids.ENGP_METHOD_AP_UPDATE_FIRMWARE, engt_frame.Pack(ap, count, mode, disable_check ? (byte)1 : (byte)0, meta_length, meta[..meta_length]), out byte[] data, out msg);
            if (ret == 0)
                state = (engp_firmware_update_states)data[0];
            return ret;
        }

        /// <summary>
        /// timeout is the time in seconds the device may take to answer.
        /// </summary>
        public int GetFirmwareFileDataRequest(ushort ap, ref engp_firmware_update_states state, ref byte progress, ref byte progress_step, ref ushort buffer_size,
                                              ref ulong host_offset, ref uint next_chunk, int timeout, ref string msg)
        {
            int ret = Call(engp_method_ids.ENGP_METHOD_AP_GET_FW_FILE_DATA_REQUEST, engt_frame.Pack(ap), out byte[] data, out msg, timeout * 1000);
            if (ret == 0)
                FirmwareStatus(data, ref state, ref progress, ref progress_step, ref buffer_size, ref host_offset, ref next_chunk);
            return ret;
        }

        public int WriteFirmwareFileData(ushort ap, ulong offset, uint length, byte[] data, ref engp_firmware_update_states state, ref byte progress, ref byte progress_step,
                                         ref ushort buffer_size, ref ulong host_offset, ref uint next_chunk, int timeout, ref string msg)
        {
            int ret = Call(engp_method_ids.ENGP_METHOD_AP_WRITE_FW_FILE_DATA, engt_frame.Pack(ap, offset, length, data[..(int)length]), out byte[] status, out msg, timeout * 1000);
            if (ret == 0)
                FirmwareStatus(status, ref state, ref progress, ref progress_step, ref buffer_size, ref host_offset, ref next_chunk);
            return ret;
        }

        public int ResetFirmwareUpdateState(ushort ap, ref string msg)
        {
            return Call(engp_method_ids.ENGP_METHOD_AP_RESET_FIRMWARE_UPDATE_STATE, engt_frame.Pack(ap), out _, out msg);
        }

        /// <summary>
        /// The smaller of the device's buffer size and the limit set for this connection.
        /// </summary>
        public uint GetMaxBufferSize()
        {
            return Math.Min(_device_buffer_size, _buffer_limit);
        }

        /// <summary>
        /// Limits the buffer size until the connection is closed; uint.MaxValue lifts the limit.
        /// </summary>
        public void OverwriteMaxBufferSizeTemporary(uint size)
        {
            _buffer_limit = size;
        }

        public string GetVersion()
        {
            return typeof(ENGTClientv2).Assembly.GetName().Version.ToString();
        }

        public uint GetENGxHandle()
        {
            return _handle;
        }

        public int ENGxLogging(bool enable, out string msg)
        {
            s_logging = enable;
            msg = "";
            return 0;
        }

        /// <summary>
        /// Returns 1 when the level is already set.
        /// </summary>
        public int ENGxLogLevel(ushort level)
        {
            if (level == s_log_level)
                return 1;
            s_log_level = level;
            return 0;
        }

        public int ENGxLogCallback(ref LogCallback callback)
        {
            s_log_callback = callback;
            return 0;
        }

        public int ENGxRemLogCallback()
        {
            s_log_callback = null;
            return 0;
        }

        /// <summary>
        /// The TCP transport needs no unlocking; the key is not checked.
        /// </summary>
        public void EnableENGx(string key)
        {
        }

        /// <summary>
        /// The runtime writes the TLS secrets of the connections made after this call to path (NSS
        /// key log format). SslStream supports this on Linux only, and the runtime reads the
        /// setting at its first TLS connection.
        /// </summary>
        public void EnableKeylog(string path)
        {
            Environment.SetEnvironmentVariable("SSLKEYLOGFILE", path);
            AppContext.SetSwitch("System.Net.EnableSslKeyLogging", true);
        }

        private int Request(engp_method_ids method, byte[] args, out byte[] response, out string msg, int timeout = 0)
        {
            response = null;
            lock (_lock)
            {
                if (_stream == null)
                {
                    msg = "Not connected.";
                    return ERR_NOT_CONNECTED;
                }
                ushort session = ++_session;
                try
                {
                    _tcp.ReceiveTimeout = timeout > 0 ? timeout : Timeout;
                    engt_frame.Write(_stream, new engp_payload_struct(session, (ushort)engt_payload_types.ENGT_PAYLOAD_ENGP_REQUEST, engt_frame.Pack((int)method, args), true));
                    engp_payload_struct frame = engt_frame.Read(_stream);
                    Log(LogType.Debug, $"{method} session {session}: {args.Length} bytes sent, {frame.data.Length} received");
                    if (frame.session != session || frame.payload_type != (ushort)engt_payload_types.ENGT_PAYLOAD_ENGP_RESPONSE
                        || frame.data.Length < 4 || BitConverter.ToInt32(frame.data, 0) != (int)method)
                        throw new InvalidDataException($"unexpected answer to {method}");
                    response = frame.data[4..];
                    msg = "";
                    return 0;
                }
                catch (IOException ex) when (ex.InnerException is SocketException { SocketErrorCode: SocketError.TimedOut })
                {
                    msg = $"No response to {method}.";
                    Drop();
                    Trace(LogType.Error, msg);
                    return ERR_NO_RESPONSE;
                }
                catch (Exception ex)
                {
                    msg = $"Connection lost at {method}: {ex.Message}";
                    Drop();
                    Trace(LogType.Error, msg);
                    return ERR_CONNECTION_LOST;
                }
            }
        }

        /// <summary>
        /// Request for the methods whose response starts with return_code and data_size.
        /// </summary>
        private int Call(engp_method_ids method, byte[] args, out byte[] data, out string msg, int timeout = 0)
        {
            data = null;
            int ret = Request(method, args, out byte[] resp, out msg, timeout);
            if (ret != 0)
                return ret;
            ENGP1_CI_Command_Response_Header header = MemoryMarshal.Read<ENGP1_CI_Command_Response_Header>(resp);
            int size = Marshal.SizeOf<ENGP1_CI_Command_Response_Header>();
            if (header.return_code != 0)
                return Refused(header.return_code, resp, size, method.ToString(), out msg);
            data = resp[size..(size + header.data_size)];
            return 0;
        }

        private int Parameter(engp_method_ids method, byte[] args, uint id, ushort instance, out byte[] value, out string msg)
        {
            value = null;
            int ret = Request(method, args, out byte[] resp, out msg);
            if (ret != 0)
                return ret;
            ENGP1_AP_Param_Response_Header header = MemoryMarshal.Read<ENGP1_AP_Param_Response_Header>(resp);
            int size = Marshal.SizeOf<ENGP1_AP_Param_Response_Header>();
            if (header.status_code != 0)
                return Refused(header.status_code, resp, size, $"AP parameter {id}.{instance}", out msg);
            value = resp[size..(size + header.data_size)];
            return 0;
        }

        private static int Refused(int code, byte[] resp, int header_size, string what, out string msg)
        {
            msg = $"{what} refused by the device (code 0x{code:X}): {Encoding.ASCII.GetString(resp, header_size, resp.Length - header_size)}";
            return code;
        }

        private static void FirmwareStatus(byte[] data, ref engp_firmware_update_states state, ref byte progress, ref byte progress_step, ref ushort buffer_size,
                                           ref ulong host_offset, ref uint next_chunk)
        {
            state = (engp_firmware_update_states)data[0];
            progress = data[1];
            progress_step = data[2];
            buffer_size = BitConverter.ToUInt16(data, 3);
            host_offset = BitConverter.ToUInt64(data, 5);
            next_chunk = BitConverter.ToUInt32(data, 13);
        }

        private void Drop()
        {
            _stream?.Dispose();
            _tcp?.Dispose();
            _stream = null;
            _tcp = null;
            _buffer_limit = uint.MaxValue;
        }

        private void Trace(LogType level, string text)
        {
            OnTrace?.Invoke(this, new ENGxTraceEventArgs(text, level));
            Log(level, text);
        }

        /// <summary>
        /// Hands a line to the log callback when logging is on and the level is within the set
        /// level.
        /// </summary>
        private void Log(LogType level, string text)
        {
            LogCallback callback = s_log_callback;
            if (!s_logging || callback == null || (ushort)level > s_log_level)
                return;
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            GCHandle pinned = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                callback(_handle, (ushort)level, pinned.AddrOfPinnedObject(), (ushort)bytes.Length);
            }
            finally
            {
                pinned.Free();
            }
        }
    }

    /// <summary>
    /// ENGT framing shared by the client and the device stand-in.
    /// </summary>
    internal static class engt_frame
    {
        public static void Write(Stream stream, engp_payload_struct frame)
        {
            stream.Write(Pack(frame.session, frame.payload_type, (uint)frame.data.Length, frame.data));
            stream.Flush();
        }

        public static engp_payload_struct Read(Stream stream)
        {
            byte[] header = new byte[8];
            stream.ReadExactly(header);
            byte[] data = new byte[BitConverter.ToUInt32(header, 4)];
            stream.ReadExactly(data);
            return new engp_payload_struct(BitConverter.ToUInt16(header, 0), BitConverter.ToUInt16(header, 2), data, true);
        }

        /// <summary>
        /// Concatenates the values little-endian; byte arrays are copied as they are.
        /// </summary>
        public static byte[] Pack(params object[] values)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            foreach (object value in values)
            {
                switch (value)
                {
                    case byte b: writer.Write(b); break;
                    case ushort u16: writer.Write(u16); break;
                    case int i32: writer.Write(i32); break;
                    case uint u32: writer.Write(u32); break;
                    case ulong u64: writer.Write(u64); break;
                    case byte[] bytes: writer.Write(bytes); break;
                    default: throw new ArgumentException("cannot pack " + value?.GetType());
                }
            }
            writer.Flush();
            return stream.ToArray();
        }
    }
}

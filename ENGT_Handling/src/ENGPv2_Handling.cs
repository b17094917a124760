using System;
using System.Threading;
using System.Threading.Tasks;

namespace ENGPv2_Handling
{
    /// <summary>
    /// Access to an AP system through its engineering port. Every method returns 0 on success and
    /// a non-zero code otherwise, with a readable reason in its message argument.
    /// </summary>
    public interface ENG_Interface
    {
        event EventHandler<ENGxTraceEventArgs> OnTrace;

        int Init(bool dev_mode, ref string msg, ENGTOption option, ref CertificationInfo cert_info);
        int Init(ref string msg, ENGTOption option, ref CertificationInfo cert_info);
        void Close(bool force = false);
        bool Connected();

        int ReadAPParameter(ushort ap, uint id, ushort instance, ref byte[] data, ref string msg);
        int WriteAPParameter(ushort ap, uint id, ushort instance, byte[] data, out string msg);
        Task<engt_response_async_t> ReadAPParameterAsync(ushort ap, uint id, ushort instance = 0);

        int ReadAPFile(ushort ap, ushort file_id, out byte[] data, out string msg, bool cancelable = false, CancellationToken token = default);
        Task<engt_response_async_t> ReadAPFileAsync(ushort ap, ushort file_id, CancellationToken token);
        int GetFileSize(ushort ap, ushort name_length, byte[] name, ref uint size, ref string msg);
        int FileOpen(ushort ap, byte mode, ushort chunk_size, ushort name_length, byte[] name, out ushort handle, out string msg);
        int FileRead(ushort ap, ushort handle, ushort block, ref ushort length, ref byte[] data, ref string msg);
        int FileWrite(ushort ap, ushort handle, ushort block, ushort length, byte[] data, out string msg);
        int FileClose(ushort ap, ushort handle, out string msg);
        int DecompressFile(byte[] data, uint length, ref byte[] decompressed, ref string msg);

        int GetAPBasicInformation(ushort ap, byte instance, ref byte[] data, ref string msg);
        Task<engt_response_async_t> GetAPBasicInformationAsync(ushort ap);
        int GetFullDiagImage(ushort ap, out byte[] data, out string msg);
        Task<engt_response_async_t> GetFullDiagImageAsync(ushort ap);
        int GetDiagnosisImage(ushort ap, out string msg, ref byte diag_state, out uint current_diagnosis, out string diagnosis_text);

        int GetAPSystemState(ushort ap, ref ushort state, ref string msg);
        int SetAPSystemState(ushort ap, ushort state, ref string msg);
        int APResetDevice(ushort ap, ushort delay, byte mode, out string msg);
        int APRestartSystem(ushort ap, ref string msg);
        int Identify(ushort ap, byte mode, out string msg);
        int CISend(ushort ap, string command, ref string result, int timeout, bool flag, ref string msg);

        int UpdateFirmware(ushort ap, ushort count, int mode, byte[] meta, ushort meta_length, bool disable_check, ref engp_firmware_update_states state, ref string msg);
        int GetFirmwareFileDataRequest(ushort ap, ref engp_firmware_update_states state, ref byte progress, ref byte progress_step, ref ushort buffer_size,
                                       ref ulong host_offset, ref uint next_chunk, int timeout, ref string msg);
        int WriteFirmwareFileData(ushort ap, ulong offset, uint length, byte[] data, ref engp_firmware_update_states state, ref byte progress, ref byte progress_step,
                                  ref ushort buffer_size, ref ulong host_offset, ref uint next_chunk, int timeout, ref string msg);
        int ResetFirmwareUpdateState(ushort ap, ref string msg);

        uint GetMaxBufferSize();
        void OverwriteMaxBufferSizeTemporary(uint size);
        string GetVersion();
        uint GetENGxHandle();
        int ENGxLogging(bool enable, out string msg);
        int ENGxLogLevel(ushort level);
        int ENGxLogCallback(ref LogCallback callback);
        int ENGxRemLogCallback();
        void EnableENGx(string key);
        void EnableKeylog(string path);
    }

    /// <summary>
    /// Result of an asynchronous call. msg is a field so that callers can pass it on as an out or
    /// ref argument.
    /// </summary>
    public class engt_response_async_t
    {
        public int return_value;
        public byte[] data;
        public string msg = "";
    }

    /// <summary>
    /// The device's TLS certificate as seen at connect. validation_error_code holds the
    /// System.Net.Security.SslPolicyErrors flags, 0 when the certificate was accepted.
    /// </summary>
    public class CertificationInfo
    {
        public string issuer = "";
        public string subject = "";
        public int validation_error_code;
        public string validation_error_string = "";
    }

    /// <summary>
    /// How the engineering port is reached. Every option connects over TCP to the address the
    /// client was created with (the USB adapter has its own address); all but Unsecure accept only
    /// a certificate that validates, and KeepALiveConnection keeps the connection across Close().
    /// </summary>
    public enum ENGTOption
    {
        Ethernet,
        USB,
        UsbAndEthernet,
        KeepALiveConnection,
        Unsecure,
        USBMASTER,
    }

    /// <summary>
    /// Log levels, numbered as the levels the log callback hands over.
    /// </summary>
    public enum LogType : ushort
    {
        Error = 1,
        Info = 3,
        Debug = 4,
    }

    public class ENGxTraceEventArgs : EventArgs
    {
        public string Message { get; }
        public LogType LogType { get; }

        public ENGxTraceEventArgs(string message, LogType log_type)
        {
            Message = message;
            LogType = log_type;
        }
    }

    /// <summary>
    /// Receives the client's log lines: handle of the client, log level, and the ASCII text, which
    /// is valid only during the call.
    /// </summary>
    public delegate void LogCallback(uint handle, ushort log_level, IntPtr data, ushort data_length);

    /// <summary>
    /// The device's firmware update state. The short names are aliases of the ones they stand
    /// beside.
    /// </summary>
    public enum engp_firmware_update_states : byte
    {
        FIRMWARE_UPDATE_STATUS_IDLE = 0,
        FIRMWARE_UPDATE_STATUS_TRANSMISSION = 1,
        FIRMWARE_UPDATE_STATUS_TRANSMISSION_FINISHED = 2,
        FIRMWARE_UPDATE_STATUS_FINISHED = 3,
        FIRMWARE_UPDATE_STATUS_ERROR = 4,
        TRANSMISION_FINISHED = FIRMWARE_UPDATE_STATUS_TRANSMISSION_FINISHED,
        DOWNLOAD_SUCCESS = FIRMWARE_UPDATE_STATUS_FINISHED,
        DOWNLOAD_FAILED = FIRMWARE_UPDATE_STATUS_ERROR,
    }

    public enum err_codes_e
    {
        Success = 0,
        Aborted = 3,
    }

    /// <summary>
    /// Numbers of the AP files (AP_Tool's APFileIds names them all).
    /// </summary>
    public enum APFileKind : ushort
    {
        APFK_Topology = 4,
        APFK_TopoVisuSvg = 7,
    }

    public enum APFileType : ushort
    {
        Topology = 4,
    }

    /// <summary>
    /// Parameters the operating-parameter export leaves out. Health is 20329 (AP_Tool's APParameterIds);
    /// the id of the security parameter is not in the repository, so -1 matches no parameter.
    /// </summary>
    public enum APParameters
    {
        Health = 20329,
        Security = -1,
    }

    public enum APDD_HANDLE : ushort
    {
        NETWORK_BLOB = 4,
        OPERATING_PARAMETERS = 6,
    }

    /// <summary>
    /// System state the analysis asks for when no PLC holds the system; 1 to 5 are the states of
    /// AP_Tool's APSystemState.
    /// </summary>
    public enum ENGPAPState : ushort
    {
        Freeze = 6,
    }

    public enum AP_IID : uint
    {
        I_20001 = 20001,
        I_20099 = 20099,
    }

    public enum AP_SIID : ushort
    {
        S_00 = 0,
    }

    /// <summary>
    /// Module codes of the devices that may answer at AP index 500. The two PN masters are the
    /// AP-I (type 1) and AP-A (type 2) PN master codes; the repository holds no code for the other
    /// four, so they are set to values no module reports.
    /// </summary>
    public static class APModuleCodes
    {
        public const int CODE_APT1_PN_MASTER = 8321;
        public const int CODE_APT2_PN_MASTER = 12417;
        public const int CODE_APT1_PN_MASTER_DCI = -1;
        public const int CODE_APT1_PN_MASTER_SCREW = -2;
        public const int CODE_APT1_ETHERNET_AP_SWITCH = -3;
        public const int CODE_APT1_PN_MODULE_COUPLER = -4;
    }
}

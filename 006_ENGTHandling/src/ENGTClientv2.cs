using System;
using System.Threading;
using System.Threading.Tasks;
using ENGPv2_Handling;

namespace ENGT_Handling
{
    public class ENGTClientv2 : ENG_Interface
    {
        public static int Port = 8841;

        private readonly string _address;
        private bool _logging;

        public event EventHandler<ENGxTraceEventArgs> OnTrace;

        public ENGTClientv2(string ip) : this(ip, false)
        {
        }

        public ENGTClientv2(string ip, bool logging)
        {
            _address = ip;
            _logging = logging;
        }

        public int Init(bool dev_mode, ref string msg, ENGTOption option, ref CertificationInfo cert_info) => throw new NotImplementedException();
        public int Init(ref string msg, ENGTOption option, ref CertificationInfo cert_info) => throw new NotImplementedException();
        public void Close(bool force = false) => throw new NotImplementedException();
        public bool Connected() => throw new NotImplementedException();
        public int ReadAPParameter(ushort ap, uint id, ushort instance, ref byte[] data, ref string msg) => throw new NotImplementedException();
        public int WriteAPParameter(ushort ap, uint id, ushort instance, byte[] data, out string msg) => throw new NotImplementedException();
        public Task<engt_response_async_t> ReadAPParameterAsync(ushort ap, uint id, ushort instance = 0) => throw new NotImplementedException();
        public int ReadAPFile(ushort ap, ushort file_id, out byte[] data, out string msg, bool cancelable = false, CancellationToken token = default) => throw new NotImplementedException();
        public Task<engt_response_async_t> ReadAPFileAsync(ushort ap, ushort file_id, CancellationToken token) => throw new NotImplementedException();
        public int GetFileSize(ushort ap, ushort name_length, byte[] name, ref uint size, ref string msg) => throw new NotImplementedException();
        public int FileOpen(ushort ap, byte mode, ushort chunk_size, ushort name_length, byte[] name, out ushort handle, out string msg) => throw new NotImplementedException();
        public int FileRead(ushort ap, ushort handle, ushort block, ref ushort length, ref byte[] data, ref string msg) => throw new NotImplementedException();
        public int FileWrite(ushort ap, ushort handle, ushort block, ushort length, byte[] data, out string msg) => throw new NotImplementedException();
        public int FileClose(ushort ap, ushort handle, out string msg) => throw new NotImplementedException();
        public int DecompressFile(byte[] data, uint length, ref byte[] decompressed, ref string msg) => throw new NotImplementedException();
        public int GetAPBasicInformation(ushort ap, byte instance, ref byte[] data, ref string msg) => throw new NotImplementedException();
        public Task<engt_response_async_t> GetAPBasicInformationAsync(ushort ap) => throw new NotImplementedException();
        public int GetFullDiagImage(ushort ap, out byte[] data, out string msg) => throw new NotImplementedException();
        public Task<engt_response_async_t> GetFullDiagImageAsync(ushort ap) => throw new NotImplementedException();
        public int GetDiagnosisImage(ushort ap, out string msg, ref byte diag_state, out uint current_diagnosis, out string diagnosis_text) => throw new NotImplementedException();
        public int GetAPSystemState(ushort ap, ref ushort state, ref string msg) => throw new NotImplementedException();
        public int SetAPSystemState(ushort ap, ushort state, ref string msg) => throw new NotImplementedException();
        public int APResetDevice(ushort ap, ushort delay, byte mode, out string msg) => throw new NotImplementedException();
        public int APRestartSystem(ushort ap, ref string msg) => throw new NotImplementedException();
        public int Identify(ushort ap, byte mode, out string msg) => throw new NotImplementedException();
        public int CISend(ushort ap, string command, ref string result, int timeout, bool flag, ref string msg) => throw new NotImplementedException();
        public int UpdateFirmware(ushort ap, ushort count, int mode, byte[] meta, ushort meta_length, bool disable_check, ref engp_firmware_update_states state, ref string msg) => throw new NotImplementedException();
        public int GetFirmwareFileDataRequest(ushort ap, ref engp_firmware_update_states state, ref byte progress, ref byte progress_step, ref ushort buffer_size,
                                              ref ulong host_offset, ref uint next_chunk, int timeout, ref string msg) => throw new NotImplementedException();
        public int WriteFirmwareFileData(ushort ap, ulong offset, uint length, byte[] data, ref engp_firmware_update_states state, ref byte progress, ref byte progress_step,
                                         ref ushort buffer_size, ref ulong host_offset, ref uint next_chunk, int timeout, ref string msg) => throw new NotImplementedException();
        public int ResetFirmwareUpdateState(ushort ap, ref string msg) => throw new NotImplementedException();
        public uint GetMaxBufferSize() => throw new NotImplementedException();
        public void OverwriteMaxBufferSizeTemporary(uint size) => throw new NotImplementedException();
        public string GetVersion() => throw new NotImplementedException();
        public uint GetENGxHandle() => throw new NotImplementedException();
        public int ENGxLogging(bool enable, out string msg) => throw new NotImplementedException();
        public int ENGxLogLevel(ushort level) => throw new NotImplementedException();
        public int ENGxLogCallback(ref LogCallback callback) => throw new NotImplementedException();
        public int ENGxRemLogCallback() => throw new NotImplementedException();
        public void EnableENGx(string key) => throw new NotImplementedException();
        public void EnableKeylog(string path) => throw new NotImplementedException();
    }
}

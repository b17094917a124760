// SMIClient: the client side of the IO-Link master's SMI service over TCP.
//
// Requests, responses and indications are frames of this layout; numbers are little-endian, the
// way SMI_Standard_Port_Configuration lies in memory:
//   offset size
//    0      4   frame length in bytes, this field included
//    4      2   service code (SMI_Service_Code); a response carries its request's code | 0x8000
//    6      4   request id; a response carries the id of its request, an indication 0
//   10      4   AP module index
//   14      1   port (0 is the master itself)
//   15      2   ArgBlock id (SMI_ArgBlock_ID): what is read or written
//   17      2   index
//   19      1   subindex
//   20      2   result code (SMI_Error_Code), 0 in requests
//   22      1   error instance (SMI_Error_Instance), 0 in requests
//   23      n   ArgBlock: the data of a write request or of a read response
// One connection carries several requests at once (SetMaximumParallelAccess); a receive thread
// hands each response to the request with its id and drops indications.
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SMITCP_Handling {
/// <summary>
/// What a READ or WRITE frame addresses.
/// </summary>
public enum SMI_ArgBlock_ID {
    /// <summary>ISDU value at index/subindex of the port's device (of the master at port 0).</summary>
    SMI_ARGBLOCK_ISDU = 0x0001,
    /// <summary>The device's direct parameter page 1, 16 bytes.</summary>
    SMI_ARGBLOCK_DIRECT_PARAMETER_PAGE = 0x0002,
    /// <summary>The port configuration, SMI_Standard_Port_Configuration.</summary>
    SMI_ARGBLOCK_PORT_CONFIGURATION = 0x0003,
};

/// <summary>
/// Every call returns 0 on success and otherwise the SMI_Error_Code of the failure, with a text in
/// the error argument. Init connects (again) and must come before the other calls.
/// </summary>
public class SMIClient {
    /// <summary>
    /// TCP port of the master's SMI service.
    /// </summary>
    public static int Port { get; set; } = 7080;

    public const int HeaderLength = 23;
    private const int ConnectTimeout = 3000;
    private const int ResponseTimeout = 10000;

    private sealed class Connection {
        public TcpClient Tcp;
        public NetworkStream Stream;
        public readonly ConcurrentDictionary<uint, TaskCompletionSource<byte[]>> Pending = new();
    }

    private readonly string _ipaddress;
    private readonly object _sync = new object();
    private volatile Connection _connection;
    private SemaphoreSlim _parallel_access = new SemaphoreSlim(1);
    private int _last_request_id;

    public SMIClient(string ipAddress) {
        _ipaddress = ipAddress;
    }

    /// <summary>
    /// Connects to the master unless connected already. The protocol has no separate development
    /// mode, so devMode changes nothing.
    /// </summary>
    public int Init(bool devMode, out string error) {
        error = "";
        lock (_sync) {
            if (_connection != null)
                return 0;

            TcpClient tcp = new TcpClient();
            try {
                using (CancellationTokenSource cts = new CancellationTokenSource(ConnectTimeout))
                    tcp.ConnectAsync(_ipaddress, Port, cts.Token).AsTask().GetAwaiter().GetResult();
            }
            catch (Exception ex) {
                tcp.Dispose();
                error = $"No connection to SMI master {_ipaddress}:{Port}: {ex.Message}";
                return (int)SMI_Error_Code.SMI_RESULT_COM_ERR;
            }

            Connection connection = new Connection { Tcp = tcp, Stream = tcp.GetStream() };
            _connection = connection;
            new Thread(() => Receive(connection)) { IsBackground = true, Name = "SMIReceive" }.Start();
            return 0;
        }
    }

    public void Close() {
        Connection connection;
        lock (_sync) {
            connection = _connection;
            _connection = null;
        }
        connection?.Tcp.Dispose();
    }

    public bool Connected() {
        return _connection != null;
    }

    /// <summary>
    /// Sets how many requests may wait for their response at the same time.
    /// </summary>
    public void SetMaximumParallelAccess(int count) {
        _parallel_access = new SemaphoreSlim(count);
    }

    public int ReadISDU(uint apIndex, byte port, ushort index, byte subIndex, ref byte[] data, ref string error) {
        int result = Request(SMI_Service_Code.SMI_FUNC_READ_REQ, apIndex, port, SMI_ArgBlock_ID.SMI_ARGBLOCK_ISDU, index, subIndex, [], out byte[] argBlock, ref error);
        if (result == 0)
            data = argBlock;
        return result;
    }

    public int WriteISDU(uint apIndex, byte port, ushort index, byte subIndex, byte[] data, ref string error) {
        return Request(SMI_Service_Code.SMI_FUNC_WRITE_REQ, apIndex, port, SMI_ArgBlock_ID.SMI_ARGBLOCK_ISDU, index, subIndex, data, out _, ref error);
    }

    public int ReadDirectParameterPage(uint apIndex, byte port, ref Direct_Parameter_Page page, ref string error) {
        return ReadStruct(apIndex, port, SMI_ArgBlock_ID.SMI_ARGBLOCK_DIRECT_PARAMETER_PAGE, ref page, ref error);
    }

    public int ReadPortConfiguration(uint apIndex, byte port, ref SMI_Standard_Port_Configuration configuration, ref string error) {
        return ReadStruct(apIndex, port, SMI_ArgBlock_ID.SMI_ARGBLOCK_PORT_CONFIGURATION, ref configuration, ref error);
    }

    public int WritePortConfiguration(uint apIndex, byte port, SMI_Standard_Port_Configuration configuration, ref string error) {
        byte[] argBlock = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref configuration, 1)).ToArray();
        return Request(SMI_Service_Code.SMI_FUNC_WRITE_REQ, apIndex, port, SMI_ArgBlock_ID.SMI_ARGBLOCK_PORT_CONFIGURATION, 0, 0, argBlock, out _, ref error);
    }

    /// <summary>
    /// Reads an ArgBlock into a struct that lies in it byte for byte (Pack = 1).
    /// </summary>
    private int ReadStruct<T>(uint apIndex, byte port, SMI_ArgBlock_ID argBlockId, ref T value, ref string error) where T : struct {
        int result = Request(SMI_Service_Code.SMI_FUNC_READ_REQ, apIndex, port, argBlockId, 0, 0, [], out byte[] argBlock, ref error);
        if (result != 0)
            return result;
        if (argBlock.Length < Unsafe.SizeOf<T>()) {
            error = $"{argBlockId} of {argBlock.Length} bytes is shorter than {Unsafe.SizeOf<T>()} bytes";
            return (int)SMI_Error_Code.SMI_RESULT_ARGBLOCK_LENGTH_INVALID;
        }
        value = MemoryMarshal.Read<T>(argBlock);
        return 0;
    }

    private int Request(SMI_Service_Code service, uint apIndex, byte port, SMI_ArgBlock_ID argBlockId, ushort index, byte subIndex, byte[] data, out byte[] argBlock, ref string error) {
        argBlock = null;
        Connection connection = _connection;
        if (connection == null) {
            error = "Not connected to SMI master";
            return (int)SMI_Error_Code.SMI_RESULT_CONNECTION_LOST;
        }

        SemaphoreSlim parallelAccess = _parallel_access;
        parallelAccess.Wait();
        try {
            uint id = (uint)Interlocked.Increment(ref _last_request_id);
            TaskCompletionSource<byte[]> waiter = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            connection.Pending[id] = waiter;

            byte[] frame = new byte[HeaderLength + data.Length];
            BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(0), (uint)frame.Length);
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(4), (ushort)service);
            BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(6), id);
            BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(10), apIndex);
            frame[14] = port;
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(15), (ushort)argBlockId);
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(17), index);
            frame[19] = subIndex;
            data.CopyTo(frame, HeaderLength);

            try {
                lock (connection)
                    connection.Stream.Write(frame);
            }
            catch (Exception ex) {
                connection.Pending.TryRemove(id, out _);
                error = "Connection to SMI master lost: " + ex.Message;
                return (int)SMI_Error_Code.SMI_RESULT_CONNECTION_LOST;
            }

            if (!waiter.Task.Wait(ResponseTimeout)) {
                connection.Pending.TryRemove(id, out _);
                error = $"No response of SMI master to {service} {argBlockId} 0x{index:X4}/{subIndex} at module {apIndex} port {port}";
                return (int)SMI_Error_Code.SMI_RESULT_TIMEOUT;
            }

            byte[] response = waiter.Task.Result;
            if (response == null) {
                error = "Connection to SMI master lost";
                return (int)SMI_Error_Code.SMI_RESULT_CONNECTION_LOST;
            }

            int result = BinaryPrimitives.ReadUInt16LittleEndian(response.AsSpan(20));
            if (result != (int)SMI_Error_Code.SMI_RESULT_SUCCESS) {
                error = $"{(SMI_Error_Code)result} (0x{result:X4}) from {(SMI_Error_Instance)response[22]} at module {apIndex} port {port}, {argBlockId} 0x{index:X4}/{subIndex}";
                return result;
            }
            argBlock = response[HeaderLength..];
            return 0;
        }
        finally {
            parallelAccess.Release();
        }
    }

    /// <summary>
    /// Hands each response to the request waiting for its id. When the connection ends, the
    /// requests still waiting get null.
    /// </summary>
    private void Receive(Connection connection) {
        try {
            byte[] length = new byte[4];
            while (true) {
                connection.Stream.ReadExactly(length);
                int frameLength = (int)BinaryPrimitives.ReadUInt32LittleEndian(length);
                if (frameLength < HeaderLength)
                    break;
                byte[] frame = new byte[frameLength];
                length.CopyTo(frame, 0);
                connection.Stream.ReadExactly(frame, 4, frameLength - 4);

                if (connection.Pending.TryRemove(BinaryPrimitives.ReadUInt32LittleEndian(frame.AsSpan(6)), out TaskCompletionSource<byte[]> waiter))
                    waiter.TrySetResult(frame);
            }
        }
        catch (Exception) {
            // closed by Close or by the master
        }

        lock (_sync) {
            if (_connection == connection)
                _connection = null;
        }
        connection.Tcp.Dispose();
        foreach (uint id in connection.Pending.Keys)
            if (connection.Pending.TryRemove(id, out TaskCompletionSource<byte[]> waiter))
                waiter.TrySetResult(null);
    }
}
}

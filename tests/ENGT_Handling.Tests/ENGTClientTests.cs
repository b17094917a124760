using System.Linq;
using System.Net;
using System.Net.Sockets;
using APDeviceStandIn;
using ENGPv2_Handling;
using ENGT_Handling;

public class ENGTClientTests : IDisposable
{
    private readonly APDevice device = new APDevice();
    private readonly ENGTClientv2 client = new ENGTClientv2("127.0.0.1");
    private string msg = "";

    public ENGTClientTests()
    {
        ENGTClientv2.Port = device.Port;
    }

    public void Dispose()
    {
        client.Close(true);
        device.Dispose();
    }

    private void Connect()
    {
        CertificationInfo cert = new CertificationInfo();
        Assert.Equal(0, client.Init(false, ref msg, ENGTOption.Unsecure, ref cert));
    }

    [Fact]
    public async Task ConnectsAndReadsAndWritesAParameter()
    {
        Connect();
        Assert.True(client.Connected());
        byte[] data = null;
        Assert.Equal(0, client.ReadAPParameter(1, 20000, 0, ref data, ref msg));
        Assert.Equal(8323u, BitConverter.ToUInt32(data));

        Assert.Equal(0, client.WriteAPParameter(0, 20087, 0, [7, 0], out msg));
        engt_response_async_t resp = await client.ReadAPParameterAsync(1, 20087);
        Assert.Equal(0, resp.return_value);
        Assert.Equal(new byte[] { 7, 0 }, resp.data);
    }

    [Fact]
    public void KeepsANestedConnectionUntilItsLastClose()
    {
        Connect();
        Connect();
        client.Close();
        Assert.True(client.Connected());
        client.Close();
        Assert.False(client.Connected());
    }

    [Fact]
    public void LogsThroughAClientMadeAfterTheSettingsWereGiven()
    {
        List<uint> handles = new List<uint>();
        LogCallback callback = (handle, level, data, length) => { lock (handles) handles.Add(handle); };
        client.ENGxLogging(true, out msg);
        client.ENGxLogCallback(ref callback);
        try
        {
            // as AP_Tool makes a new client on a change of target
            ENGTClientv2 next = new ENGTClientv2("127.0.0.1");
            CertificationInfo cert = new CertificationInfo();
            Assert.Equal(0, next.Init(false, ref msg, ENGTOption.Unsecure, ref cert));
            next.Close(true);
            lock (handles) Assert.Contains(next.GetENGxHandle(), handles);
        }
        finally
        {
            client.ENGxRemLogCallback();
            client.ENGxLogging(false, out msg);
        }
    }

    [Fact]
    public void RefusesACertificateThatDoesNotValidateUnlessUnsecure()
    {
        CertificationInfo cert = new CertificationInfo();
        Assert.Equal(15, client.Init(false, ref msg, ENGTOption.Ethernet, ref cert));
        Assert.Contains("APDeviceStandIn", cert.subject);
        Assert.NotEqual(0, cert.validation_error_code);
        Assert.False(client.Connected());
    }

    [Fact]
    public void ReadsAFileInBufferSizedPieces()
    {
        device.BufferSize = 16;
        byte[] file = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray();
        device.Files[(1, 6)] = file;
        Connect();
        Assert.Equal(0, client.ReadAPFile(1, 6, out byte[] data, out msg));
        Assert.Equal(file, data);

        Assert.NotEqual(0, client.ReadAPFile(1, 5, out data, out msg));
        Assert.Null(data);
    }

    [Fact]
    public void SetsAndGetsTheSystemState()
    {
        Connect();
        ushort state = 0;
        Assert.Equal(0, client.SetAPSystemState(0, 4, ref msg));
        Assert.Equal(0, client.GetAPSystemState(0, ref state, ref msg));
        Assert.Equal(4, state);
        Assert.Equal(4, device.SystemState);
    }

    [Fact]
    public void TransfersAFirmwareImage()
    {
        device.BufferSize = 100;
        byte[] image = Enumerable.Range(0, 250).Select(i => (byte)i).ToArray();
        Connect();
        var state = engp_firmware_update_states.FIRMWARE_UPDATE_STATUS_IDLE;
        byte progress = 0, step = 0;
        ushort buffer = 0;
        ulong offset = 0;
        uint chunk = 0;
        Assert.Equal(0, client.UpdateFirmware(0, 1, 0, new byte[6], 6, false, ref state, ref msg));
        Assert.Equal(0, client.GetFirmwareFileDataRequest(0, ref state, ref progress, ref step, ref buffer, ref offset, ref chunk, 2, ref msg));
        while (offset < (ulong)image.Length)
        {
            byte[] piece = image.Skip((int)offset).Take((int)Math.Min(chunk, client.GetMaxBufferSize())).ToArray();
            Assert.Equal(0, client.WriteFirmwareFileData(0, offset, (uint)piece.Length, piece, ref state, ref progress, ref step, ref buffer, ref offset, ref chunk, 5, ref msg));
        }
        Assert.Equal(0, client.WriteFirmwareFileData(0, offset, 0, image, ref state, ref progress, ref step, ref buffer, ref offset, ref chunk, 5, ref msg));
        Assert.Equal(engp_firmware_update_states.TRANSMISION_FINISHED, state);
        Assert.Equal(0, client.GetFirmwareFileDataRequest(0, ref state, ref progress, ref step, ref buffer, ref offset, ref chunk, 2, ref msg));
        Assert.Equal(engp_firmware_update_states.DOWNLOAD_SUCCESS, state);
        Assert.Equal(image, device.FirmwareImage);
    }

    [Fact]
    public void FailsToConnectWhenNoDeviceListens()
    {
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        ENGTClientv2.Port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        CertificationInfo cert = new CertificationInfo();
        Assert.Equal(1, client.Init(false, ref msg, ENGTOption.Unsecure, ref cert));
        Assert.Contains("Failed to connect", msg);
        byte[] data = null;
        Assert.Equal(4, client.ReadAPParameter(1, 20000, 0, ref data, ref msg));
    }

    [Fact]
    public void ReportsAParameterTheDeviceRefuses()
    {
        Connect();
        byte[] data = [1];
        Assert.Equal(APDevice.Refused, client.ReadAPParameter(1, 12345, 0, ref data, ref msg));
        Assert.Equal(new byte[] { 1 }, data);
        Assert.Contains("12345", msg);
        Assert.True(client.Connected());
    }

    [Fact]
    public void ReportsAConnectionClosedByTheDevice()
    {
        Connect();
        device.DropConnections();
        byte[] data = null;
        Assert.Equal(5, client.ReadAPParameter(1, 20000, 0, ref data, ref msg));
        Assert.False(client.Connected());
        Assert.Equal(4, client.ReadAPParameter(1, 20000, 0, ref data, ref msg));
    }
}

using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using AP_Tool.ObjectModels;

namespace AP_Tool.Tests;

public class FindIODDTests
{
    // The finder answers the first device with an IODD 1.1 archive, the second (asked a second
    // time, for 1.0) with an IODD 1.0 archive and the third with nothing; FindIODD stores what it
    // gets where it extracts it from. Vendor id 0: setting another one reads the vendor table from
    // the WPF resources.
    [Fact]
    public void FindIODDStoresTheArchiveTheFinderHas()
    {
        DirectoryInfo folder = Directory.CreateTempSubdirectory();
        const ushort vendor = 0;
        uint first = (uint)Random.Shared.Next();
        var archives = new Dictionary<uint, byte[]?>();
        foreach ((uint device, string? iodd) in new[] { (first, "Device-IODD1.1.xml"), (first + 1, "Device-IODD1.0.1.xml"), (first + 2, null) })
        {
            if (iodd != null)
            {
                string zip = Path.Combine(folder.FullName, $"{vendor}_{device}.zip");
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                    archive.CreateEntry(iodd);
                archives[device] = File.ReadAllBytes(zip);
            }
            else
                archives[device] = null;
        }
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var finder = new IODDFinderStandIn.IODDFinderStandIn(folder.FullName, port);
        IOLDevice.IODDFinderAddress = finder.Address;
        try
        {
            foreach ((uint device, byte[]? archive) in archives)
            {
                new IOLDevice { VendorId = vendor, DeviceId = device }.FindIODDCommand.Execute(null);

                string stored = Path.GetTempPath() + $"AP_Tool\\IOL\\iodd_{vendor}_{device}.zip";
                Assert.Equal(archive, File.Exists(stored) ? File.ReadAllBytes(stored) : null);
            }
        }
        finally
        {
            folder.Delete(true);
            foreach (uint device in archives.Keys)
            {
                File.Delete(Path.GetTempPath() + $"AP_Tool\\IOL\\iodd_{vendor}_{device}.zip");
                if (Directory.Exists(Path.GetTempPath() + $"AP_Tool\\IOL\\iodd_{vendor}_{device}\\"))
                    Directory.Delete(Path.GetTempPath() + $"AP_Tool\\IOL\\iodd_{vendor}_{device}\\", true);
            }
        }
    }

    // A signed 4-bit input at bit offset 4 holding -1, and a 16-bit output at offset 0.
    [Fact]
    public void ProcessDataShowsSignedAndByteAlignedValues()
    {
        var signed = new IOLinkSimpleDataType { Type = IOLinkSimpleDataTypeE.IntegerT, Offset = 4, Length = 4 };
        var word = new IOLinkSimpleDataType { Type = IOLinkSimpleDataTypeE.UIntegerT, Offset = 0, Length = 16 };
        var device = new IOLDevice
        {
            ProcessDataIODD = new IOLinkProcessData
            {
                PDIn = new() { new IOLinkData { BitLength = 8, DataCollection = new() { signed } } },
                PDOut = new() { new IOLinkData { BitLength = 16, DataCollection = new() { word } } },
            },
            ProcessDataInRawValue = new byte[] { 0xF0 },
            ProcessDataOutRawValue = new byte[] { 0x12, 0x34 },
        };

        device.UpdateSingleIO(true);

        Assert.Equal(-1L, signed.Value);
        Assert.Equal(0x1234UL, word.Value);
    }

    // One diagnosis entry with qualifier 0x10 and event code 0x1800, sent big-endian.
    [Fact]
    public void PortStatusReadsEventCodesBigEndian()
    {
        var status = new SMIPortStatus();
        Assert.Equal(0, status.ParseRawDataContent(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0x01, 0x02, 0, 0, 0, 0x03, 1, 0x10, 0x18, 0x00 }));
        Assert.Equal((ushort)0x1800, Assert.Single(status.DiagEntries).EventCode);
    }
}

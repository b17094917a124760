// Starts the AP device stand-in (see APDevice.cs) on loopback: dotnet run --project stubs/APDeviceStandIn -- [port]
// Beside it the IO-Link master stand-in answers on SMIClient.Port for the devices of its IO-Link ports.
using System;
using System.Linq;
using System.Text;
using System.Threading;
using APDeviceStandIn;
using ENGT_Handling;
using IOLinkMasterStandIn;
using SMITCP_Handling;

int port = args.Length > 0 ? int.Parse(args[0]) : ENGTClientv2.Port;
using APDevice device = new APDevice(port);
Console.WriteLine($"AP device stand-in listening on 127.0.0.1:{device.Port}");

// Each port in OPERATE (20074 = 4) holds the device IOLinkVendorId/IOLinkDeviceId: its
// identification texts and its direct parameter page (cycle times, revision 1.1, 2 bytes of process
// data in and out, vendor id and device id).
using IOLinkMaster master = new IOLinkMaster(SMIClient.Port);
foreach (var key in device.Parameters.Keys.Where(k => k.Id == 20074 && device.Parameters[k][0] == 4))
{
    IOLinkPort iol = new IOLinkPort();
    foreach (var text in device.IOLinkDeviceTexts)
        iol.Isdu[(text.Key, 0)] = Encoding.UTF8.GetBytes(text.Value);
    byte[] id = BitConverter.GetBytes(device.IOLinkDeviceId);
    iol.DirectParameterPage = new byte[] { 0, 20, 20, 0, 0x11, 2, 2, (byte)(device.IOLinkVendorId >> 8), (byte)device.IOLinkVendorId, id[2], id[1], id[0], 0, 0, 0, 0 };
    master.Ports[((uint)key.Ap, (byte)(key.Instance + 1))] = iol;
}
Console.WriteLine($"IO-Link master stand-in listening on 127.0.0.1:{master.Port}");
Thread.Sleep(Timeout.Infinite);

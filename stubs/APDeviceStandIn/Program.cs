// Starts the AP device stand-in (see APDevice.cs) on loopback: dotnet run --project stubs/APDeviceStandIn -- [port]
using System;
using System.Threading;
using APDeviceStandIn;
using ENGT_Handling;

int port = args.Length > 0 ? int.Parse(args[0]) : ENGTClientv2.Port;
using APDevice device = new APDevice(port);
Console.WriteLine($"AP device stand-in listening on 127.0.0.1:{device.Port}");
Thread.Sleep(Timeout.Infinite);

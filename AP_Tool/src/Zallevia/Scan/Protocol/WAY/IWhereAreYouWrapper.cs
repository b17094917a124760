/*
 * Scanner contract with Start(scanTime), Stop, Clear, a DeviceScanned event, and SetIP taking MAC,
 * address and netmask as strings.
 */
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;

namespace Zallevia.Scan.Protocol.WAY
{
    internal interface IWhereAreYouWrapper
    {
        event EventHandler<ScannedDeviceEventArgs> DeviceScanned;

        void Clear();

        void Start(int scanTime);

        void Stop();

        void SetIP(string mac, string ipAddress, string netMask);
    }
}

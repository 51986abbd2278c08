/*
 * Exposes the primary and tunnel adapter interface indexes, plus an InfoChanged event that
 * observers can subscribe to.
 */
using System;
using Foundation.Common.Networking;

namespace Foundation.Networking.Vpn
{
    public interface INetworkAdapterInfoService
    {
        event EventHandler InfoChanged;

        NetworkInterfaceIndex PrimaryAdapterInterfaceIndex { get; }
        NetworkInterfaceIndex TunnelAdapterInterfaceIndex { get; }
    }
}

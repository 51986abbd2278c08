/*
 * Contract for listing network interfaces, looking one up by interface index with a Try pattern,
 * and checking for active tunnel connections.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Foundation.Common.Networking;

namespace Foundation.Networking
{
    public interface INetworkInterfaceCatalog
    {
        IEnumerable<NetworkInterface> GetAllNetworkInterfaces();

        bool TryGetNetworkInterface(NetworkInterfaceIndex index, out NetworkInterface networkInterface);

        bool HasActiveTunnelConnections();
    }
}

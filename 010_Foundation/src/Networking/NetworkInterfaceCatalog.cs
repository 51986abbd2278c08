using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Foundation.Common.Networking;

namespace Foundation.Networking
{
    /// <summary>
    /// Lists the machine's interfaces through System.Net.NetworkInformation. An index matches the
    /// interface's IPv4 or IPv6 index; a tunnel connection is a PPP (dial-up or VPN)
    /// interface that is up; Windows' always-present IPv6 transition tunnels do not count.
    /// </summary>
    internal sealed class NetworkInterfaceCatalog : INetworkInterfaceCatalog
    {
        public IEnumerable<NetworkInterface> GetAllNetworkInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces();
        }

        public bool TryGetNetworkInterface(NetworkInterfaceIndex index, out NetworkInterface networkInterface)
        {
            networkInterface = GetAllNetworkInterfaces()
                .FirstOrDefault(x => NetworkInterfaceIndexExtensions.HasIndex(x, index));
            return networkInterface != null;
        }

        public bool HasActiveTunnelConnections()
        {
            return GetAllNetworkInterfaces()
                .Any(x => x.OperationalStatus == OperationalStatus.Up
                          && x.NetworkInterfaceType == NetworkInterfaceType.Ppp);
        }
    }
}

using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Foundation.Common.Networking;

namespace Foundation.Vpn
{
    /// <summary>
    /// Address ranges that never leave the local network.
    /// </summary>
    public static class ReservedNetworks
    {
        /// <summary>
        /// The private (RFC 1918, RFC 4193) and link-local ranges of IPv4 and IPv6.
        /// </summary>
        public static IReadOnlyList<ReservedNetwork> PrivateNetworks { get; } = new[]
        {
            new ReservedNetwork(IPAddress.Parse("10.0.0.0"), 8),
            new ReservedNetwork(IPAddress.Parse("172.16.0.0"), 12),
            new ReservedNetwork(IPAddress.Parse("192.168.0.0"), 16),
            new ReservedNetwork(IPAddress.Parse("169.254.0.0"), 16),
            new ReservedNetwork(IPAddress.Parse("fc00::"), 7),
            new ReservedNetwork(IPAddress.Parse("fe80::"), 10),
        };
    }

    /// <summary>
    /// A reserved network prefix with its address family; it converts to IPNetworkPrefix.
    /// </summary>
    public sealed class ReservedNetwork
    {
        public ReservedNetwork(IPAddress prefix, byte prefixLength)
        {
            NetworkPrefix = new IPNetworkPrefix(prefix, prefixLength);
        }

        public IPNetworkPrefix NetworkPrefix { get; }

        public AddressFamily AddressFamily => NetworkPrefix.Prefix.AddressFamily;

        public static implicit operator IPNetworkPrefix(ReservedNetwork network) => network.NetworkPrefix;

        public override string ToString() => NetworkPrefix.ToString();
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Foundation.Common.Networking
{
    public static class IPAddressExtensions
    {
        /// <summary>
        /// True for the unspecified address of either family (0.0.0.0 or ::).
        /// </summary>
        public static bool IsAny(this IPAddress address) => IPAddress.Any.Equals(address) || IPAddress.IPv6Any.Equals(address);

        public static bool IsAny(this IPAddressInformation information) => information.Address.IsAny();

        public static bool IsIpV4(this IPAddress address) => address.AddressFamily == AddressFamily.InterNetwork;

        public static bool IsIpV6(this IPAddress address) => address.AddressFamily == AddressFamily.InterNetworkV6;
    }

    public static class NetworkInterfaceExtensions
    {
        /// <summary>
        /// The unicast addresses assigned to the interface.
        /// </summary>
        public static IEnumerable<IPAddressInformation> GetIpAddresses(this NetworkInterface networkInterface)
        {
            return networkInterface.GetIPProperties().UnicastAddresses.Cast<IPAddressInformation>();
        }
    }
}

using System.Net;
using System.Net.Sockets;
using Foundation.Common.Networking;

namespace Foundation.Firewall.Rules
{
    internal static class IPNetworkPrefixes
    {
        /// <summary>
        /// The zero-length prefix, which every address of the family matches (IPv4 when the family
        /// is unspecified).
        /// </summary>
        public static IPNetworkPrefix Any(AddressFamily addressFamily)
        {
            return new IPNetworkPrefix(addressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
        }

        /// <summary>
        /// The prefix that only the address itself matches (/32 or /128).
        /// </summary>
        public static IPNetworkPrefix FromAddress(IPAddress address)
        {
            return new IPNetworkPrefix(address, (byte)(address.GetAddressBytes().Length * 8));
        }
    }

    public static class IPNetworkPrefixExtensions
    {
        /// <summary>
        /// The network mask of the prefix as bytes of the prefix's address size, e.g. 255.255.0.0
        /// for a /16 IPv4 prefix.
        /// </summary>
        public static byte[] GetSubnetMaskBytes(this IPNetworkPrefix networkPrefix)
        {
            var mask = new byte[networkPrefix.Prefix.GetAddressBytes().Length];
            for (var bit = 0; bit < networkPrefix.PrefixLength && bit < mask.Length * 8; bit++)
            {
                mask[bit / 8] |= (byte)(0x80 >> (bit % 8));
            }

            return mask;
        }
    }
}

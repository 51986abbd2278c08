using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Foundation.Annotations;
using JetBrains.Annotations;
using static System.Net.IPNetwork;

namespace Foundation.Networking
{
    /// <summary>
    /// Available functions for internet address management.
    /// </summary>
    public static class IPAddressManager
    {
        /// <summary>
        /// Orders addresses numerically by comparing bytes in network order. Null sorts before any
        /// address, and two nulls are equal.
        /// </summary>
        private sealed class IPAddressComparerInternal : IComparer<IPAddress>, IComparer
        {
            [PublicAPI]
            public int Compare(object x, object y)
            {
                if (ReferenceEquals(x, y))
                {
                    return 0;
                }
                if (y == null)
                {
                    return 1;
                }
                if (x == null)
                {
                    return -1;
                }
                if (x is IPAddress xx && y is IPAddress yy)
                {
                    return Compare(xx, yy);
                }

                // Any non-null argument that is not an IPAddress throws, even when the other
                // argument is null-free.
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Object must be of type {0}", nameof(IPAddress)));
            }

            [PublicAPI]
            public int Compare(IPAddress x, IPAddress y)
            {
                if (ReferenceEquals(x, y))
                {
                    return 0;
                }
                if (y == null)
                {
                    return 1;
                }
                if (x == null)
                {
                    return -1;
                }

                // Equal families give equal byte lengths, so indexing bytes2 by bytes1's length
                // stays in range.
                if (x.AddressFamily == y.AddressFamily)
                {
                    byte[] bytes1 = x.GetAddressBytes();
                    byte[] bytes2 = y.GetAddressBytes();
                    for (int loopX = 0; loopX < bytes1.Length; loopX++)
                    {
                        int byteCompare = bytes1[loopX].CompareTo(bytes2[loopX]);
                        if (byteCompare != 0)
                        {
                            return byteCompare;
                        }
                    }
                }
                else
                {
                    // IPv4 and IPv6 have no shared order, so mixing them throws instead of
                    // returning a result.
                    throw new ArgumentException("Cannot compare two addresses no in the same Address Family.");
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets an <see cref="IPAddress"/> comparer.
        /// </summary>
        [NotNull]
        public static IComparer<IPAddress> IPAddressComparer => new IPAddressComparerInternal();

        /// <summary>
        /// Retrieves the first available local address range of the specified network address with free network addresses under the limit of the max CIDR.
        /// </summary>
        /// <param name="networkAddress">The network address.</param>
        /// <param name="startCidr">The start CIDR.</param>
        /// <param name="localAddresses">The list of local addresses.</param>
        /// <param name="result">When this method returns, contains a value that represents the first available local address range.</param>
        /// <returns>true if a local address range was found within the CIDR limits; otherwise, false.</returns>
        public static bool TryGetFirstAvailableLocalAddress(IPAddress networkAddress, byte startCidr, ISet<IPAddress> localAddresses, out (IPAddress localAddress, IPAddress gateway, IPAddress netMask) result)
        {
            Check.NotNull(networkAddress, nameof(networkAddress));
            Check.NotNull(localAddresses, nameof(localAddresses));

            // Set first so that every false return leaves all three parts null.
            result = (null, null, null);

            var cidr = startCidr;
            while (true)
            {
                // The post-decrement tries startCidr first, then a shorter prefix, which is a
                // larger network, on each pass. After 0 the byte wraps to 255, which exceeds any
                // IPv4 prefix length. The loop ends when no mask can be built.
                if (!TryToNetmask(cidr--, AddressFamily.InterNetwork, out IPAddress netMask))
                {
                    break;
                }
                var ipNetwork = Parse(networkAddress, netMask);

                IPAddress gateway = ipNetwork.LastUsable;
                // Hosts are scanned in ascending order, so the lowest free address wins. If a
                // whole range is taken, the next, wider prefix is tried.
                foreach (IPAddress ipAddress in ipNetwork.ListIPAddress(FilterEnum.Usable))
                {
                    if (!localAddresses.Contains(ipAddress) && !gateway.Equals(ipAddress))
                    {
                        result = (ipAddress, gateway, netMask);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Retrieves the first available local address range of the specified network address with free network addresses under the limit of the max CIDR.
        /// </summary>
        /// <param name="networkAddress">The network address.</param>
        /// <param name="startNetMask">The start net mask.</param>
        /// <param name="localAddresses">The list of local addresses.</param>
        /// <param name="result">When this method returns, contains a value that represents the first available local address range.</param>
        /// <returns>true if a local address range was found within the CIDR limits; otherwise, false.</returns>
        public static bool TryGetFirstAvailableLocalAddress(IPAddress networkAddress, IPAddress startNetMask, ISet<IPAddress> localAddresses, out (IPAddress localAddress, IPAddress gateway, IPAddress netMask) result)
        {
            Check.NotNull(networkAddress, nameof(networkAddress));
            Check.NotNull(startNetMask, nameof(startNetMask));
            Check.NotNull(localAddresses, nameof(localAddresses));

            result = (null, null, null);

            // A mask that does not convert to a prefix length gives false with the nulls set
            // above.
            if (!TryToCidr(startNetMask, out byte? startCidr))
            {
                return false;
            }

            return TryGetFirstAvailableLocalAddress(networkAddress, startCidr.Value, localAddresses, out result);
        }
    }
}

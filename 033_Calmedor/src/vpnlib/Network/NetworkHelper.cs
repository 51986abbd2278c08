using System;
using System.Net;
using System.Net.Sockets;

namespace vpnlib.Network
{
    internal static class NetworkHelper
    {
        /// <summary>
        /// DNS servers of RAS entries and adapters are IPv4: any other address throws
        /// ArgumentException. Null arrays and null items pass (they mean "reset").
        /// </summary>
        public static void IPAddressValidator(IPAddress[] addresses)
        {
            if (addresses == null)
                return;
            foreach (IPAddress address in addresses)
            {
                if (address != null && address.AddressFamily != AddressFamily.InterNetwork)
                    throw new ArgumentException("Not an IPv4 address: " + address, "addresses");
            }
        }
    }
}

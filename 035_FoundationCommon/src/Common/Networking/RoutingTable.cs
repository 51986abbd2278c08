using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Foundation.Annotations;

namespace Foundation.Common.Networking
{
    /// <summary>
    /// The system's IP routing table (Windows IP Helper).
    /// </summary>
    public static class RoutingTable
    {
        /// <summary>
        /// The interface of the route the system picks toward <paramref name="address"/>.
        /// </summary>
        /// <exception cref="Win32Exception">The system found no route.</exception>
        public static NetworkInterfaceIndex GetBestInterfaceForAddress([NotNull] IPAddress address)
        {
            Check.NotNull(address, nameof(address));

            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException("Only IPv4 addresses are supported.", nameof(address));
            }

#pragma warning disable CS0618 // The IPv4 address as the DWORD GetBestInterface takes.
            var error = NativeMethods.GetBestInterface((uint) address.Address, out var index);
#pragma warning restore CS0618
            if (error != 0)
            {
                throw new Win32Exception(error);
            }

            return (NetworkInterfaceIndex) index;
        }

        private static class NativeMethods
        {
            [DllImport("iphlpapi.dll")]
            public static extern int GetBestInterface(uint destAddr, out int bestIfIndex);
        }
    }
}

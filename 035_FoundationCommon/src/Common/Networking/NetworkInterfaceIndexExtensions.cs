using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Foundation.Common.Networking
{
    /// <summary>
    /// Lookups between interface indexes, adapter GUIDs and interface types. Interfaces are found
    /// through System.Net.NetworkInformation, whose interface id is the adapter GUID on Windows; the
    /// interface stack comes from the IP helper API.
    /// </summary>
    public static class NetworkInterfaceIndexExtensions
    {
        public static bool TryCreateFromGuid(Guid adapterId, out NetworkInterfaceIndex index)
        {
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(x => Guid.TryParse(x.Id, out var id) && id == adapterId);

            index = networkInterface == null ? NetworkInterfaceIndex.Unknown : GetIndex(networkInterface);
            return index != NetworkInterfaceIndex.Unknown;
        }

        /// <summary>
        /// Follows the stack down from the interface to the one beneath all others, e.g. from a
        /// filter or virtual interface to the physical adapter. An interface with nothing beneath
        /// it is its own lowest.
        /// </summary>
        public static NetworkInterfaceIndex GetTheLowestInterfaceInStack(NetworkInterfaceIndex index)
        {
            var error = NativeMethods.GetIfStackTable(out var table);
            if (error != 0)
            {
                throw new ExternalException("GetIfStackTable failed.", error);
            }

            try
            {
                var count = Marshal.ReadInt32(table);
                var rowSize = Marshal.SizeOf<IfStackRow>();
                var rows = new IfStackRow[count];
                for (var i = 0; i < count; i++)
                {
                    rows[i] = Marshal.PtrToStructure<IfStackRow>(table + sizeof(int) + i * rowSize);
                }

                var current = (uint) index;
                for (var depth = 0; depth < count; depth++)
                {
                    var lower = rows.FirstOrDefault(x => x.HigherLayerInterfaceIndex == current && x.LowerLayerInterfaceIndex != 0);
                    if (lower.HigherLayerInterfaceIndex != current)
                    {
                        break;
                    }

                    current = lower.LowerLayerInterfaceIndex;
                }

                return (NetworkInterfaceIndex) current;
            }
            finally
            {
                NativeMethods.FreeMibTable(table);
            }
        }

        /// <exception cref="ArgumentException">No interface has the index.</exception>
        public static NetworkInterfaceType GetNetworkInterfaceType(NetworkInterfaceIndex index)
        {
            return Find(index).NetworkInterfaceType;
        }

        /// <exception cref="ArgumentException">No interface has the index.</exception>
        /// <exception cref="InvalidOperationException">The interface id is not a GUID.</exception>
        public static Guid GetNetworkInterfaceGuid(NetworkInterfaceIndex index)
        {
            var networkInterface = Find(index);
            if (!Guid.TryParse(networkInterface.Id, out var id))
            {
                throw new InvalidOperationException($"Interface {networkInterface.Id} has no adapter GUID.");
            }

            return id;
        }

        /// <summary>
        /// True when the interface's IPv4 or IPv6 index equals <paramref name="index"/>.
        /// </summary>
        public static bool HasIndex(NetworkInterface networkInterface, NetworkInterfaceIndex index)
        {
            var properties = networkInterface.GetIPProperties();
            return (networkInterface.Supports(NetworkInterfaceComponent.IPv4) && properties.GetIPv4Properties()?.Index == (int) index)
                   || (networkInterface.Supports(NetworkInterfaceComponent.IPv6) && properties.GetIPv6Properties()?.Index == (int) index);
        }

        private static NetworkInterfaceIndex GetIndex(NetworkInterface networkInterface)
        {
            var properties = networkInterface.GetIPProperties();
            if (networkInterface.Supports(NetworkInterfaceComponent.IPv4))
            {
                return (NetworkInterfaceIndex) properties.GetIPv4Properties().Index;
            }

            return networkInterface.Supports(NetworkInterfaceComponent.IPv6)
                ? (NetworkInterfaceIndex) properties.GetIPv6Properties().Index
                : NetworkInterfaceIndex.Unknown;
        }

        private static NetworkInterface Find(NetworkInterfaceIndex index)
        {
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => HasIndex(x, index))
                   ?? throw new ArgumentException($"No network interface has index {(int) index}.", nameof(index));
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct IfStackRow
        {
            public uint HigherLayerInterfaceIndex;
            public uint LowerLayerInterfaceIndex;
        }

        private static class NativeMethods
        {
            [DllImport("iphlpapi.dll")]
            public static extern int GetIfStackTable(out IntPtr table);

            [DllImport("iphlpapi.dll")]
            public static extern void FreeMibTable(IntPtr memory);
        }
    }
}

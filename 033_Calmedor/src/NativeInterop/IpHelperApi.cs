using System;
using System.IO;
using System.Runtime.InteropServices;
using Calmedor.Common;

namespace NativeInterop
{
    /// <summary>
    /// The IP helper, DNS and file-system calls of the engine (iphlpapi, kernel32, ipconfig). Some
    /// members keep the names their callers use.
    /// </summary>
    internal static class IpHelperApi
    {
        /// <summary>
        /// MIB_IPFORWARDROW: one IPv4 route.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RouteEntry
        {
            /// <summary>Destination.</summary>
            public uint eBMNH4ZjFT;
            /// <summary>Mask.</summary>
            public uint mYQNT0st5p;
            public uint ForwardPolicy;
            /// <summary>Next hop.</summary>
            public uint Q2xNqIMWh6;
            /// <summary>Interface index.</summary>
            public int P4VNpf6hHE;
            /// <summary>Route type (3: direct, 4: indirect).</summary>
            public int V58N8A0dlO;
            /// <summary>Protocol (3: set by management).</summary>
            public int riRNevBiaJ;
            public uint ForwardAge;
            public uint ForwardNextHopAS;
            /// <summary>Metric.</summary>
            public int Qw3NiRoY8I;
            public int ForwardMetric2;
            public int ForwardMetric3;
            public int ForwardMetric4;
            public int ForwardMetric5;
        }

        /// <summary>
        /// MIB_IPINTERFACE_ROW: the IP settings of one interface.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RouteRowValue
        {
            /// <summary>Address family (2: IPv4, 23: IPv6).</summary>
            public uint Family;
            public ulong InterfaceLuid;
            /// <summary>Interface index.</summary>
            public uint InterfaceIndex;
            public uint MaxReassemblySize;
            public ulong InterfaceIdentifier;
            public uint MinRouterAdvertisementInterval;
            public uint MaxRouterAdvertisementInterval;
            public byte AdvertisingEnabled;
            public byte ForwardingEnabled;
            public byte WeakHostSend;
            public byte WeakHostReceive;
            public byte UseAutomaticMetric;
            public byte UseNeighborUnreachabilityDetection;
            public byte ManagedAddressConfigurationSupported;
            public byte OtherStatefulConfigurationSupported;
            public byte AdvertiseDefaultRoute;
            public int RouterDiscoveryBehavior;
            public uint DadTransmits;
            public uint BaseReachableTime;
            public uint RetransmitTime;
            public uint PathMtuDiscoveryTimeout;
            public int LinkLocalAddressBehavior;
            public uint LinkLocalAddressTimeout;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public uint[] ZoneIndices;
            public uint SitePrefixLength;
            /// <summary>Interface metric.</summary>
            public uint Metric;
            public uint NlMtu;
            public byte Connected;
            public byte SupportsWakeUpPatterns;
            public byte SupportsNeighborDiscovery;
            public byte SupportsRouterDiscovery;
            public uint ReachableTime;
            public byte TransmitOffload;
            public byte ReceiveOffload;
            public byte DisableDefaultRoutes;
        }

        private static IntPtr redirectionState;

        /// <summary>GetIpForwardTable.</summary>
        [DllImport("iphlpapi.dll", EntryPoint = "GetIpForwardTable")]
        internal static extern uint GetIpForwardTable(IntPtr table, ref int size, bool order);

        /// <summary>CreateIpForwardEntry.</summary>
        [DllImport("iphlpapi.dll", EntryPoint = "CreateIpForwardEntry")]
        internal static extern uint CreateIpForwardEntry(ref RouteEntry route);

        [DllImport("iphlpapi.dll", EntryPoint = "DeleteIpForwardEntry")]
        internal static extern uint DeleteRoute(ref RouteEntry route);

        /// <summary>GetIpInterfaceEntry.</summary>
        [DllImport("iphlpapi.dll", EntryPoint = "GetIpInterfaceEntry")]
        internal static extern uint GetIpInterfaceEntry(ref RouteRowValue row);

        /// <summary>FlushIpNetTable: empties the ARP cache of one interface.</summary>
        [DllImport("iphlpapi.dll", EntryPoint = "FlushIpNetTable")]
        internal static extern uint FlushIpNetTable(uint interfaceIndex);

        [DllImport("iphlpapi.dll")]
        private static extern int GetBestInterface(uint destination, out int interfaceIndex);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(out IntPtr oldValue);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr oldValue);

        /// <summary>
        /// GetBestInterface: the interface that routes to destination (an IPv4 address as the
        /// system stores it); zero when found, else a Windows error code.
        /// </summary>
        internal static int FindBestInterface(ref uint destination, out int interfaceIndex)
        {
            return GetBestInterface(destination, out interfaceIndex);
        }

        /// <summary>
        /// Empties the resolver cache of Windows (ipconfig /flushdns); a failure to run the tool is
        /// not reported.
        /// </summary>
        internal static void FlushDnsCache()
        {
            ProcessHelper.Start(Path.Combine(Environment.SystemDirectory, "ipconfig.exe"), "/flushdns");
        }

        /// <summary>
        /// Drops the resolver's cached answers once new filter rules are in place, so no answer
        /// obtained under the old rules is reused.
        /// </summary>
        internal static void DhcpFlush()
        {
            FlushDnsCache();
        }

        /// <summary>
        /// Turns the WOW64 file-system redirection of the calling thread off (false) or back on
        /// (true); a 64-bit process has none, and the calls do nothing there.
        /// </summary>
        internal static void SetFileSystemRedirection(bool enabled)
        {
            if (enabled)
                Wow64RevertWow64FsRedirection(redirectionState);
            else
                Wow64DisableWow64FsRedirection(out redirectionState);
        }
    }
}

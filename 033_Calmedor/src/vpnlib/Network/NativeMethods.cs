using System.Runtime.InteropServices;

namespace vpnlib.Network
{
    /// <summary>
    /// The IPv4 route table of iphlpapi.dll. The row is public so the saved routes can be written
    /// as XML.
    /// </summary>
    public static class NativeMethods
    {
        public enum ForwardType
        {
            Other = 1,
            Invalid = 2,
            Direct = 3,
            Indirect = 4
        }

        public enum ForwardProtocol
        {
            Other = 1,
            Local = 2,
            NetMGMT = 3,
            ICMP = 4,
            EGP = 5,
            GGP = 6,
            Hello = 7,
            RIP = 8,
            IS_IS = 9,
            ES_IS = 10,
            CISCO = 11,
            BBN = 12,
            OSPF = 13,
            BGP = 14
        }

        /// <summary>
        /// One row of the table, 56 bytes. Addresses are in network byte order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_IPFORWARDROW
        {
            public uint dwForwardDest;
            public uint dwForwardMask;
            public int dwForwardPolicy;
            public uint dwForwardNextHop;
            public int dwForwardIfIndex;
            public ForwardType dwForwardType;
            public ForwardProtocol dwForwardProto;
            public int dwForwardAge;
            public int dwForwardNextHopAS;
            public int dwForwardMetric1;
            public int dwForwardMetric2;
            public int dwForwardMetric3;
            public int dwForwardMetric4;
            public int dwForwardMetric5;
        }

        [DllImport("iphlpapi.dll")]
        internal static extern int GetIpForwardTable(System.IntPtr pIpForwardTable, ref int pdwSize, bool bOrder);

        [DllImport("iphlpapi.dll")]
        internal static extern int CreateIpForwardEntry(ref MIB_IPFORWARDROW pRoute);

        [DllImport("iphlpapi.dll")]
        internal static extern int DeleteIpForwardEntry(ref MIB_IPFORWARDROW pRoute);

        /// <summary>
        /// Empties the ARP cache of one interface.
        /// </summary>
        [DllImport("iphlpapi.dll")]
        internal static extern int FlushIpNetTable(int dwIfIndex);
    }
}

// Stand-in for the NetFilter SDK's nfapinet wrapper: the status and direction enums and the rule and
// connection structures that callers hand to or get from the driver.
using System.Runtime.InteropServices;

namespace nfapinet
{
    public enum NF_STATUS
    {
        NF_STATUS_SUCCESS = 0,
        NF_STATUS_FAIL = -1,
        NF_STATUS_INVALID_ENDPOINT_ID = -2,
        NF_STATUS_NOT_INITIALIZED = -3,
        NF_STATUS_IO_ERROR = -4,
    }

    public enum NF_DIRECTION
    {
        NF_D_IN = 1,
        NF_D_OUT = 2,
        NF_D_BOTH = 3,
    }

    public static class NF_CONSTS
    {
        /// <summary>Bytes of a socket address (sockaddr_in6) in the connection structures.</summary>
        public const int NF_MAX_ADDRESS_LENGTH = 28;
        /// <summary>Bytes of an IP address or mask in the rule structures (enough for IPv6).</summary>
        public const int NF_MAX_IP_ADDRESS_LENGTH = 16;
    }

    /// <summary>Port range; both ends in network byte order, zero for none.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NF_PORT_RANGE
    {
        public ushort valueLow;
        public ushort valueHigh;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NF_RULE
    {
        public int protocol;
        public uint processId;
        public byte direction;
        public ushort localPort;
        public ushort remotePort;
        public ushort ip_family;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        public byte[] localIpAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        public byte[] localIpAddressMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        public byte[] remoteIpAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        public byte[] remoteIpAddressMask;
        public uint filteringFlag;
        public ushort toLocalPort;
        public ushort toRemotePort;
        public int interfaceId;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct NF_RULE_EX
    {
        public int protocol;
        public uint processId;
        public byte direction;
        public ushort localPort;
        public ushort remotePort;
        public ushort ip_family;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        public byte[] localIpAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        public byte[] localIpAddressMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        public byte[] remoteIpAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        public byte[] remoteIpAddressMask;
        public uint filteringFlag;
        public ushort toLocalPort;
        public ushort toRemotePort;
        public int interfaceId;
        public int subInterfaceId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string processName;
        public NF_PORT_RANGE localPortRange;
        public NF_PORT_RANGE remotePortRange;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_ADDRESS_LENGTH)]
        public byte[] redirectTo;
        public uint localProxyProcessId;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct NF_BINDING_RULE
    {
        public int protocol;
        public uint processId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string processName;
        public ushort localPort;
        public ushort ip_family;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        public byte[] localIpAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        public byte[] localIpAddressMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        public byte[] newLocalIpAddress;
        public ushort newLocalPort;
        public ulong filteringFlag;
    }

    /// <summary>TCP connection as the driver reports it; addresses are sockaddr bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NF_TCP_CONN_INFO
    {
        public uint filteringFlag;
        public uint processId;
        public byte direction;
        public ushort ip_family;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_ADDRESS_LENGTH)]
        public byte[] localAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_ADDRESS_LENGTH)]
        public byte[] remoteAddress;
    }

    /// <summary>UDP socket as the driver reports it; the address is sockaddr bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NF_UDP_CONN_INFO
    {
        public uint processId;
        public ushort ip_family;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_ADDRESS_LENGTH)]
        public byte[] localAddress;
    }

    /// <summary>UDP connect request as the driver reports it; addresses are sockaddr bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NF_UDP_CONN_REQUEST
    {
        public uint filteringFlag;
        public uint processId;
        public ushort ip_family;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_ADDRESS_LENGTH)]
        public byte[] localAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NF_CONSTS.NF_MAX_ADDRESS_LENGTH)]
        public byte[] remoteAddress;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NF_IP_PACKET_OPTIONS
    {
        public ushort ip_family;
        public uint ipHeaderSize;
        public uint compartmentId;
        public uint interfaceIndex;
        public uint subInterfaceIndex;
        public uint flags;
    }
}

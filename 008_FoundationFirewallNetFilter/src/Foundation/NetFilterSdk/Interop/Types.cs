using System;
using System.Runtime.InteropServices;

namespace Foundation.NetFilterSdk.Interop
{
    /// <summary>
    /// Statuses that can be returned by NFAPI methods
    /// </summary>
    internal enum NF_STATUS
    {
        /// <summary>
        /// NFAPI method completed successfully
        /// </summary>
        NF_STATUS_SUCCESS = 0,

        /// <summary>
        /// NFAPI method completed with error
        /// </summary>
        NF_STATUS_FAIL = -1,

        /// <summary>
        /// Invalid endpointId
        /// </summary>
        NF_STATUS_INVALID_ENDPOINT_ID = -2,

        /// <summary>
        /// Not initialized
        /// </summary>
        NF_STATUS_NOT_INITIALIZED = -3,

        /// <summary>
        /// IO error
        /// </summary>
        NF_STATUS_IO_ERROR = -4,
    }

    /// <summary>
    /// NFAPI runtime flags passed to <see cref="NFAPI.nf_init"/>
    /// </summary>
    /// <remarks>
    /// Usually you shouldn't rely on options, but for advanced scenarios there are the runtime 
    /// options to disable some auto-logic.
    /// </remarks>
    internal enum NF_FLAGS
    {
        /// <summary>
        /// All default
        /// </summary>
        NFF_NONE = 0,

        /// <summary>
        /// NFAPI sends TCP to disable Teredo when it starts.
        /// Using this flag disables this behavior.
        /// </summary>
        NFF_DONT_DISABLE_TEREDO = 0x0001,

        /// <summary>
        /// NFAPI disables Chimney TCP offloading
        /// Using this flag disables this behavior.
        /// </summary>
        NFF_DONT_DISABLE_TCP_OFFLOADING = 0x0002,

        /// <summary>
        /// NFAPI registers driver service automatically 
        /// Using this flag disables this behavior.
        /// </summary>
        NFF_DISABLE_AUTO_REGISTER = 0x0004,

        /// <summary>
        /// NFAPI starts driver service automatically 
        /// Using this flag disables this behavior.
        /// </summary>
        NFF_DISABLE_AUTO_START = 0x0008,
    }

    /// <summary>
    /// Internal driver service constants
    /// </summary>
    internal enum NF_CONSTS
    {
        NF_MAX_ADDRESS_LENGTH = 28,
        /// <summary>
        /// Every fixed IP address array below is 16 bytes, which is enough for an IPv6 address.
        /// Changing this value changes the native struct layouts.
        /// </summary>
        NF_MAX_IP_ADDRESS_LENGTH = 16
    }

    /// <summary>
    /// Driver types
    /// </summary>
    internal enum NF_DRIVER_TYPE
    {
        /// <summary>
        /// Zero, so a default-initialized value reads as unknown.
        /// </summary>
        DT_UNKNOWN = 0,
        /// <summary>
        /// TDI driver including IPv4 and IPv6 support (obsolete).
        /// Works on Windows XP and upper.
        /// </summary>
        DT_TDI = 1,
        /// <summary>
        /// WFP driver
        /// </summary>
        DT_WFP = 2,
    }

    /// <summary>
    /// Traffic direction: incoming, outgoing, both
    /// </summary>
    /// <remarks>
    /// To specify traffic direction both incoming and outgoing
    /// you should use NF_D_BOTH.
    /// </remarks>
    internal enum NF_DIRECTION
    {
        /// <summary>
        /// Incoming traffic
        /// </summary>
        NF_D_IN = 1,
        /// <summary>
        /// Outgoing traffic
        /// </summary>
        NF_D_OUT = 2,
        /// <summary>
        /// Incoming and outgoing traffic
        /// </summary>
        NF_D_BOTH = 3,
    }

    /// <summary>
    /// Internal filter flags
    /// </summary>
    /// <remarks>
    /// Some of these flags can be used on connection creation to achieve maximum performance.
    /// For example: TCP connection created with NF_FILTER_AS_IP_PACKETS and NF_READONLY are not intercepted at all,
    /// and all the traffic is efficiently handled by Windows WFP layer making NFAPI operate at kernel speed.
    /// </remarks>
    internal enum NF_FILTERING_FLAG
    {
        /// <summary>
        /// Allow connection
        /// </summary>
        /// <remarks>
        /// Do not use NF_ALLOW and NF_BLOCK with NF_FILTER at the same time.
        /// TDI driver will be crashed if wrong flags combination.
        /// </remarks>
        NF_ALLOW = 0,

        /// <summary>
        /// Block connection
        /// </summary>
        /// <remarks>
        /// Do not use NF_ALLOW and NF_BLOCK with NF_FILTER at the same time.
        /// TDI driver will be crashed if wrong flags combination.
        /// </remarks>
        NF_BLOCK = 1,
        /// <summary>
        /// From here on, each value is a single bit and values can be OR-ed together, e.g.
        /// NF_FILTER | NF_PEND_CONNECT_REQUEST = 66. Because NF_ALLOW is zero, (flags &amp;
        /// NF_ALLOW) is always 0.
        /// </summary>
        NF_FILTER = 2,

        /// <summary>
        /// Suspend driver activity.
        /// </summary>
        /// <remarks>
        /// You should specify this flag if you want to stop traffic filtering, but want to save driver triggers.
        /// </remarks>
        NF_SUSPENDED = 4,

        /// <summary>
        /// Control computer connection to internet.
        /// </summary>
        /// <remarks>
        /// This flag turn off all connection to internet on the computer.
        /// </remarks>
        NF_OFFLINE = 8,

        /// <summary>
        /// Enable connect notifications.
        /// </summary>
        /// <remarks>
        /// By default driver does not notify about connecting TCP.
        /// </remarks>
        NF_INDICATE_CONNECT_REQUESTS = 16,

        /// <summary>
        /// Disable redirect attack protection.
        /// </summary>
        /// <remarks>
        /// By default driver inspects ICMP messages to detect redirect attack.
        /// </remarks>
        NF_DISABLE_REDIRECT_PROTECTION = 32,

        /// <summary>
        /// Postpone accept/connect actions.
        /// </summary>
        /// <remarks>
        /// Driver postpones responding to accept/connect/connect_request actions until NFAPI completes filtering and calls appropriate complete method.
        /// </remarks>
        NF_PEND_CONNECT_REQUEST = 64,

        /// <summary>
        /// IP flag 
        /// </summary>
        /// <remarks>
        /// The TCP/UDP traffic is wrapped with IP header and receiving/sending callbacks are called as nf_ipReceive/nf_ipSend callbacks.
        /// </remarks>
        NF_FILTER_AS_IP_PACKETS = 128,

        /// <summary>
        /// Read only flag.
        /// </summary>
        /// <remarks>
        /// The driver ignores filtering function results at all. You still receive all the events but all the traffic is passed to Windows internal facilities,
        /// so the performance is the same as in case of free standing connection.
        /// </remarks>
        NF_READONLY = 256,

        /// <summary>
        /// Use Flow manager.
        /// </summary>
        NF_CONTROL_FLOW = 512,
    }

    /// <summary>
    /// Layout options for NF_BINDING_RULE
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal struct NF_BINDING_RULE
    {
        /// <summary>
        /// Pack = 1 removes padding, so field order and sizes are the native layout:
        /// 4+4+520+2+2+48+2+8 = 590 bytes.
        /// </summary>
        internal int protocol;

        internal uint processId;

        /// <summary>
        /// CharSet is Unicode, so this is an inline buffer of 260 UTF-16 characters, which takes
        /// 520 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal string processName;

        internal ushort localPort;

        internal ushort ip_family;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] localIpAddress;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] localIpAddressMask;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] newLocalIpAddress;

        internal ushort newLocalPort;

        /// <summary>
        /// Eight bytes here, unlike the four-byte uint filteringFlag in NF_RULE and NF_RULE_EX.
        /// </summary>
        internal ulong filteringFlag;
    }

    /// <summary>
    /// Layout options for NF_RULE
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_RULE
    {
        /// <summary>
        /// Packed layout: 4+4+1+2+2+2, then four 16-byte arrays, then 4, for 83 bytes in total.
        /// </summary>
        internal int protocol;

        internal uint processId;

        /// <summary>
        /// A single byte, so with Pack = 1 localPort starts at offset 9, not 10. NF_DIRECTION
        /// values 1 to 3 fit in it.
        /// </summary>
        internal byte direction;

        internal ushort localPort;

        internal ushort remotePort;

        internal ushort ip_family;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] localIpAddress;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] localIpAddressMask;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] remoteIpAddress;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] remoteIpAddressMask;

        internal uint filteringFlag;
    }

    /// <summary>
    /// Layout options for NF_RULE_EX
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal struct NF_RULE_EX
    {
        /// <summary>
        /// Same first 83 bytes as NF_RULE, followed by the 520-byte processName, for 603 bytes.
        /// </summary>
        internal int protocol;

        internal uint processId;

        internal byte direction;

        internal ushort localPort;

        internal ushort remotePort;

        internal ushort ip_family;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] localIpAddress;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] localIpAddressMask;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] remoteIpAddress;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] remoteIpAddressMask;

        internal uint filteringFlag;

        /// <summary>
        /// Kept last so the fields before it match NF_RULE byte for byte.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal string processName;
    }

    /// <summary>
    /// Layout options for NF_FLOWCTL_DATA
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_FLOWCTL_DATA
    {
        /// <summary>
        /// Two 8-byte limits, 16 bytes in total.
        /// </summary>
        internal ulong inLimit;
        internal ulong outLimit;
    }

    /// <summary>
    /// Layout options for NF_FLOWCTL_MODIFY
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_FLOWCTL_MODIFY_DATA
    {
        /// <summary>
        /// With Pack = 1, data starts at offset 4, giving 20 bytes instead of the 24 that default
        /// alignment would give.
        /// </summary>
        internal uint fcHandle;
        internal NF_FLOWCTL_DATA data;
    }

    /// <summary>
    /// Layout options for NF_FLOWCTL_SET
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_FLOWCTL_SET_DATA
    {
        /// <summary>
        /// 12 bytes when packed; default alignment would pad it to 16.
        /// </summary>
        internal ulong endpointId;
        internal uint fcHandle;
    }

    /// <summary>
    /// Layout options for NF_FLOWCTL_STAT
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_FLOWCTL_STAT
    {
        internal ulong inBytes;
        internal ulong outBytes;
    }

    /// <summary>
    /// Layout options for NF_IP_PACKET_OPTIONS
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_IP_PACKET_OPTIONS
    {
        /// <summary>
        /// Address family
        /// </summary>
        internal ushort ip_family;

        /// <summary>
        /// Header length
        /// </summary>
        internal uint ipHeaderSize;

        /// <summary>
        /// Compartment ID (CompartmentId in PNF_UDP_CONN_INFO)
        /// </summary>
        internal uint compartmentId;

        /// <summary>
        /// Index of the interface where the data was received from or sent to
        /// </summary>
        internal uint interfaceIndex;

        /// <summary>
        /// Index of the sub-interface where the data was received from or sent to
        /// </summary>
        internal uint subInterfaceIndex;

        /// <summary>
        /// IP flags
        /// </summary>
        internal uint flags;
    }

    /// <summary>
    /// IP flags
    /// </summary>
    internal enum NF_IP_FLAG
    {
        /// <summary>
        /// With no bits set, the buffer carries no read-only restriction.
        /// </summary>
        NFIF_NONE = 0,
        /// <summary>
        /// The received or sending buffer must be not modified
        /// </summary>
        NFIF_READONLY = 0x0001
    }

    /// <summary>
    /// Event handler interface.
    /// </summary>
    internal interface NF_EventHandler
    {
        /// <summary>
        /// Triggered when the filtering thread was started
        /// </summary>
        void threadStart();

        /// <summary>
        /// Triggered when the filtering thread was stopped
        /// </summary>
        void threadEnd();

        /// <summary>
        /// Triggered when a TCP connection is being made
        /// <para/>
        /// The driver must be subscribe connect events with NF_INDICATE_CONNECT_REQUESTS flag
        /// </summary>
        void tcpConnectRequest(ulong id, ref NF_TCP_CONN_INFO pConnInfo);

        /// <summary>
        /// Triggered when a TCP connection was established
        /// </summary>
        void tcpConnected(ulong id, NF_TCP_CONN_INFO pConnInfo);

        /// <summary>
        /// Triggered when a TCP connection was closed
        /// </summary>
        void tcpClosed(ulong id, NF_TCP_CONN_INFO pConnInfo);

        /// <summary>
        /// Triggered when new data is received via TCP
        /// </summary>
        /// <param name="id">Connection id</param>
        /// <param name="buf">Pointer to the buffer with the data</param>
        /// <param name="len">Length of the valid data within the buffer</param>
        /// <remarks>
        /// You can modify the buffer and specify the new length of the valid data
        /// </remarks>
        void tcpReceive(ulong id, IntPtr buf, int len);

        /// <summary>
        /// Triggered when new data is sending via TCP
        /// </summary>
        /// <param name="id">Connection id</param>
        /// <param name="buf">Pointer to the buffer with the data</param>
        /// <param name="len">Length of the valid data within the buffer</param>
        /// <remarks>
        /// You can modify the buffer and specify the new length of the valid data
        /// </remarks>
        void tcpSend(ulong id, IntPtr buf, int len);

        /// <summary>
        /// Triggered if the driver can process more TCP receive input
        /// </summary>
        void tcpCanReceive(ulong id);

        /// <summary>
        /// Triggered if the driver can process more TCP send input
        /// </summary>
        void tcpCanSend(ulong id);

        /// <summary>
        /// Triggered when a UDP socket was created
        /// </summary>
        /// <remarks>
        /// UDP has not connect/accept events, only create and close
        /// </remarks>
        void udpCreated(ulong id, NF_UDP_CONN_INFO pConnInfo);

        /// <summary>
        /// Triggered when a UDP socket is being connected
        /// <para/>
        /// The driver must be subscribe connect events with NF_INDICATE_CONNECT_REQUESTS flag
        /// </summary>
        /// <remarks>
        /// UDP does not have connect/accept events, only connect request
        /// </remarks>
        void udpConnectRequest(ulong id, ref NF_UDP_CONN_REQUEST pConnReq);

        /// <summary>
        /// Triggered when a UDP socket was closed
        /// </summary>
        void udpClosed(ulong id, NF_UDP_CONN_INFO pConnInfo);

        /// <summary>
        /// Triggered when new datagram was received via UDP
        /// </summary>
        /// <param name="len">Length of the valid data within the buffer</param>
        /// <param name="remoteAddress">Pointer to the buffer with the remote address</param>
        /// <param name="buf">Pointer to the buffer with the data</param>
        /// <param name="options">Pointer to the UDP options</param>
        /// <remarks>
        /// You can modify the buffer and specify the new length of the valid data.
        /// </remarks>
        void udpReceive(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen);

        /// <summary>
        /// Triggered when new datagram is sending via UDP
        /// </summary>
        /// <param name="len">Length of the valid data within the buffer</param>
        /// <param name="remoteAddress">Pointer to the buffer with the remote address</param>
        /// <param name="buf">Pointer to the buffer with the data</param>
        /// <param name="options">Pointer to the UDP options</param>
        /// <remarks>
        /// You can modify the buffer and specify the new length of the valid data.
        /// </remarks>
        void udpSend(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen);

        /// <summary>
        /// Triggered if the driver can process more UDP receive input
        /// </summary>
        void udpCanReceive(ulong id);

        /// <summary>
        /// Triggered if the driver can process more UDP send input
        /// </summary>
        void udpCanSend(ulong id);
    }

    /// <summary>
    /// Layout options for NF_EventHandler
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_EventHandlerInternal
    {
        /// <summary>
        /// The order must match the native callback table. Each delegate marshals as a function
        /// pointer and must stay referenced for as long as the driver may call it, or the garbage
        /// collector can reclaim it.
        /// </summary>
        internal cbd_threadStart threadStart;
        internal cbd_threadEnd threadEnd;
        internal cbd_tcpConnectRequest tcpConnectRequest;
        internal cbd_tcpConnected tcpConnected;
        internal cbd_tcpClosed tcpClosed;
        internal cbd_tcpReceive tcpReceive;
        internal cbd_tcpSend tcpSend;
        internal cbd_tcpCanReceive tcpCanReceive;
        internal cbd_tcpCanSend tcpCanSend;
        internal cbd_udpCreated udpCreated;
        internal cbd_udpConnectRequest udpConnectRequest;
        internal cbd_udpClosed udpClosed;
        internal cbd_udpReceive udpReceive;
        internal cbd_udpSend udpSend;
        internal cbd_udpCanReceive udpCanReceive;
        internal cbd_udpCanSend udpCanSend;
    }

    /// <summary>
    /// IP protocol callback interface.
    /// </summary>
    internal interface NF_IPEventHandler
    {
        /// <summary>
        /// Unlike the TCP and UDP callbacks, IP callbacks carry no connection id; a packet arrives
        /// only as a buffer and its options.
        /// </summary>
        void ipReceive(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions);
        void ipSend(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions);
    }

    /// <summary>
    /// Layout option for <see cref="NF_IPEventHandler"/>
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_IPEventHandlerInternal
    {
        /// <summary>
        /// Same rules as NF_EventHandlerInternal: the field order is fixed, and the delegates must
        /// outlive any native use.
        /// </summary>
        internal cbd_ipReceive ipReceive;
        internal cbd_ipSend ipSend;
    }
}

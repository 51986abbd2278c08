// Stand-in for the NetFilter SDK's nfapinet wrapper: the event handler interfaces that callers implement
// and hand to nf_init / nf_setIPEventHandler, and the native callback delegates (cbd_*).
using System;
using System.Runtime.InteropServices;

namespace nfapinet
{
    public interface NF_EventHandler
    {
        void threadStart();
        void threadEnd();
        void tcpConnectRequest(ulong id, ref NF_TCP_CONN_INFO pConnInfo);
        void tcpConnected(ulong id, NF_TCP_CONN_INFO pConnInfo);
        void tcpClosed(ulong id, NF_TCP_CONN_INFO pConnInfo);
        void tcpReceive(ulong id, IntPtr buf, int len);
        void tcpSend(ulong id, IntPtr buf, int len);
        void tcpCanReceive(ulong id);
        void tcpCanSend(ulong id);
        void udpCreated(ulong id, NF_UDP_CONN_INFO pConnInfo);
        void udpConnectRequest(ulong id, ref NF_UDP_CONN_REQUEST pConnReq);
        void udpClosed(ulong id, NF_UDP_CONN_INFO pConnInfo);
        void udpReceive(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen);
        void udpSend(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen);
        void udpCanReceive(ulong id);
        void udpCanSend(ulong id);
    }

    public interface NF_IPEventHandler
    {
        void ipReceive(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions);
        void ipSend(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions);
    }

    // Native callback table entries; structures are passed as pointers.
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_threadStart();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_threadEnd();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_tcpConnectRequest(ulong id, IntPtr pConnInfo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_tcpConnected(ulong id, IntPtr pConnInfo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_tcpClosed(ulong id, IntPtr pConnInfo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_tcpReceive(ulong id, IntPtr buf, int len);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_tcpSend(ulong id, IntPtr buf, int len);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_tcpCanReceive(ulong id);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_tcpCanSend(ulong id);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_udpCreated(ulong id, IntPtr pConnInfo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_udpConnectRequest(ulong id, IntPtr pConnReq);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_udpClosed(ulong id, IntPtr pConnInfo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_udpReceive(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_udpSend(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_udpCanReceive(ulong id);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_udpCanSend(ulong id);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_ipReceive(IntPtr buf, int len, IntPtr ipOptions);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void cbd_ipSend(IntPtr buf, int len, IntPtr ipOptions);
}

/*
 * Read-only description of a UDP socket built from NF_UDP_CONN_INFO, the type the SDK passes for
 * UDP socket creation and closing. Unlike the connect-request parameters, it has no overridable
 * fields. Process id and family are read from the stored struct on each access, and the local
 * endpoint is decoded once, on first use.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Foundation.Common.Networking;
using Foundation.Firewall.Events;
using Foundation.NetFilterSdk.Interop;

namespace Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkUdpSocketEventParameters : ConnectionIdEventParameters, IUdpSocketEventParameters
    {
        private readonly Lazy<IPEndPoint> _localEndPointLazy;

        public NetFilterSdkUdpSocketEventParameters(ulong id, NF_UDP_CONN_INFO connectionInfo) : base(id)
        {
            Id = id;
            ConnectionInfo = connectionInfo;
            _localEndPointLazy = new Lazy<IPEndPoint>(() => ConnectionInfo.localAddress.CreateFromBytes());
        }

        public int ProcessId => (int) ConnectionInfo.processId;
        public AddressFamily AddressFamily => (AddressFamily) ConnectionInfo.ip_family;
        public IPEndPoint LocalEndPoint => _localEndPointLazy.Value;
        internal ulong Id { get; }
        internal NF_UDP_CONN_INFO ConnectionInfo { get; }
    }
}

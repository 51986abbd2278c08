/*
 * Wraps a native UDP connect request for firewall event subscribers. It follows the TCP connection
 * parameters but has no direction. Process id and family are read from the stored struct,
 * endpoints are decoded lazily from address bytes, and RemoteEndPoint and FilteringFlags can be
 * overridden, with flags recording which overrides exist.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Foundation.Common.Networking;
using Foundation.Firewall.Events;
using Foundation.Firewall.Rules;
using Foundation.NetFilterSdk.Interop;

namespace Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkUdpConnectionEventParameters : ConnectionIdEventParameters, IUdpConnectionEventParameters
    {
        private readonly Lazy<IPEndPoint> _localEndPointLazy;
        private readonly Lazy<IPEndPoint> _remoteEndPointLazy;
        private IPEndPoint _newRemoteEndPoint;
        private FilteringFlags? _newFilteringFlags;

        public NetFilterSdkUdpConnectionEventParameters(ulong id, ref NF_UDP_CONN_REQUEST connectionRequestInfo) : base(id)
        {
            Id = id;
            ConnectionRequestInfo = connectionRequestInfo;
            _localEndPointLazy = new Lazy<IPEndPoint>(() => ConnectionRequestInfo.localAddress.CreateFromBytes());
            _remoteEndPointLazy = new Lazy<IPEndPoint>(() => ConnectionRequestInfo.remoteAddress.CreateFromBytes());
        }

        /// <summary>
        /// Assigning null removes the override, so the getter falls back to the decoded original
        /// and RemoteEndPointSet becomes false.
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get { return _newRemoteEndPoint ?? _remoteEndPointLazy.Value; }
            set { _newRemoteEndPoint = value; }
        }

        public FilteringFlags FilteringFlags
        {
            // The native flag value is used only while no override is set; FilteringFlagsSet
            // reports whether one exists.
            get { return _newFilteringFlags ?? (FilteringFlags) (int) ConnectionRequestInfo.filteringFlag; }
            set { _newFilteringFlags = value; }
        }

        /// <summary>
        /// The uint process id is cast to int, so in the default unchecked context values above
        /// int.MaxValue come out negative.
        /// </summary>
        public int ProcessId => (int) ConnectionRequestInfo.processId;
        public AddressFamily AddressFamily => (AddressFamily) ConnectionRequestInfo.ip_family;
        public IPEndPoint LocalEndPoint => _localEndPointLazy.Value;
        internal ulong Id { get; }
        internal NF_UDP_CONN_REQUEST ConnectionRequestInfo { get; }
        /// <summary>
        /// Reference equality with null, so any assigned endpoint counts as set, even one equal to
        /// the original.
        /// </summary>
        internal bool RemoteEndPointSet => !Equals(_newRemoteEndPoint, null);
        internal bool FilteringFlagsSet => _newFilteringFlags.HasValue;
    }
}

/*
 * Wraps the native TCP connection info for firewall event subscribers. Identity fields are read
 * straight from the stored struct, and endpoints are decoded from their address bytes only on
 * first use. RemoteEndPoint and FilteringFlags can be overridden. RemoteEndPointSet and
 * FilteringFlagsSet let the code that consumes these parameters tell which overrides were made.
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
    internal sealed class NetFilterSdkTcpConnectionEventParameters : ConnectionIdEventParameters, ITcpConnectionEventParameters
    {
        private readonly Lazy<IPEndPoint> _lazyLocalEndpoint;
        private readonly Lazy<IPEndPoint> _lazyRemoteEndpoint;
        private IPEndPoint _newRemoteEndPoint;
        private FilteringFlags? _newFilteringFlags;

        internal NetFilterSdkTcpConnectionEventParameters(ulong id, ref NF_TCP_CONN_INFO connectionInfo) : base(id)
        {
            Id = id;
            ConnectionInfo = connectionInfo;
            _lazyLocalEndpoint = new Lazy<IPEndPoint>(() => ConnectionInfo.localAddress.CreateFromBytes());
            _lazyRemoteEndpoint = new Lazy<IPEndPoint>(() => ConnectionInfo.remoteAddress.CreateFromBytes());
        }

        /// <summary>
        /// In the default unchecked context, a process id above int.MaxValue wraps to a negative
        /// number; for example, 4294967295 becomes -1.
        /// </summary>
        public int ProcessId => (int) ConnectionInfo.processId;
        public FilteringRuleDirection Direction => (FilteringRuleDirection) ConnectionInfo.direction;
        public AddressFamily AddressFamily => (AddressFamily) ConnectionInfo.ip_family;
        public IPEndPoint LocalEndPoint => _lazyLocalEndpoint.Value;
        public IPEndPoint RemoteEndPoint
        {
            // Assigning null drops the override: the getter returns the decoded original address
            // again, and RemoteEndPointSet turns false.
            get { return _newRemoteEndPoint ?? _lazyRemoteEndpoint.Value; }
            set { _newRemoteEndPoint = value; }
        }
        public FilteringFlags FilteringFlags
        {
            // An override wins over the native flag value, which can no longer be seen through
            // this property once it is set.
            get { return _newFilteringFlags ?? (FilteringFlags) (int) ConnectionInfo.filteringFlag; }
            set { _newFilteringFlags = value; }
        }
        internal ulong Id { get; }
        internal NF_TCP_CONN_INFO ConnectionInfo { get; }
        internal bool RemoteEndPointSet => !Equals(_newRemoteEndPoint, null);
        internal bool FilteringFlagsSet => _newFilteringFlags.HasValue;
    }
}

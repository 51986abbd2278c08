using System.Collections.Generic;
using System.Net;
using Foundation.Common.Vpn;

namespace Foundation.Vpn
{
    /// <summary>
    /// What a connection is asked for: the location, the tunnel's addresses and DNS, and the
    /// privacy switches.
    /// </summary>
    public sealed class VpnOptions
    {
        public VpnLocation VirtualLocation { get; set; } = VpnLocation.Any;

        /// <summary>
        /// Used as is when set; otherwise the protocol builds one.
        /// </summary>
        public string AuthorizationString { get; set; }

        public bool EnableIPLeakPrevention { get; set; }

        public IPAddress LocalAddress { get; set; }

        public IPAddress RemoteAddress { get; set; }

        public IPAddress NetworkMask { get; set; }

        public IPAddress DnsAddress { get; set; }

        public bool EnableDhcp { get; set; }

        public bool EnableBypassDomains { get; set; }

        /// <summary>
        /// Domains reached outside the tunnel while EnableBypassDomains is set.
        /// </summary>
        public IReadOnlyCollection<string> BypassDomains { get; set; }
    }

    /// <summary>
    /// What goes with a connection attempt besides the options.
    /// </summary>
    public sealed class VpnConnectionProperties
    {
        public ConnectionReportProperties ReportProperties { get; set; }
    }

    /// <summary>
    /// The properties the client reports with a connection attempt; this code reads none of them.
    /// </summary>
    public sealed class ConnectionReportProperties
    {
    }

    /// <summary>
    /// Bytes received and sent on a connection.
    /// </summary>
    public struct VpnConnectionCounters
    {
        public VpnConnectionCounters(long received, long sent)
        {
            Received = received;
            Sent = sent;
        }

        public long Received { get; }

        public long Sent { get; }
    }
}

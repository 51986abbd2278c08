using System.Collections.Immutable;
using System.Net;
using System.Net.Sockets;
using Foundation.Common.Networking;

namespace Foundation.Firewall.Rules
{
    /// <summary>
    /// Moves the local end of matching sockets to NewLocalIPAddress (and NewLocalPort when set).
    /// </summary>
    public sealed class BindingRule
    {
        internal BindingRule(FilteringFlags filteringFlags, AddressFamily addressFamily, ProtocolType protocolType,
            IPNetworkPrefix localNetworkPrefix, IPAddress newLocalIPAddress, int processId, string processName, int newLocalPort,
            ImmutableArray<int> localPorts)
        {
            FilteringFlags = filteringFlags;
            AddressFamily = addressFamily;
            ProtocolType = protocolType;
            LocalNetworkPrefix = localNetworkPrefix;
            NewLocalIPAddress = newLocalIPAddress;
            ProcessId = processId;
            ProcessName = processName;
            NewLocalPort = newLocalPort;
            LocalPorts = localPorts;
        }

        public FilteringFlags FilteringFlags { get; }
        public AddressFamily AddressFamily { get; }
        public ProtocolType ProtocolType { get; }
        public IPNetworkPrefix LocalNetworkPrefix { get; }
        public IPAddress NewLocalIPAddress { get; }
        public int ProcessId { get; }
        public string ProcessName { get; }
        public int NewLocalPort { get; }
        public ImmutableArray<int> LocalPorts { get; }
    }
}

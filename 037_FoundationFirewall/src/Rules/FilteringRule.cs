using System.Collections.Immutable;
using System.Net.Sockets;
using Foundation.Common.Networking;

namespace Foundation.Firewall.Rules
{
    /// <summary>
    /// One filtering rule. An unset field matches anything: no ports, no process, an address
    /// prefix of length zero.
    /// </summary>
    public sealed class FilteringRule
    {
        internal FilteringRule(string name, FilteringFlags filteringFlags, FilteringRuleDirection direction, AddressFamily addressFamily,
            ProtocolType protocolType, IPNetworkPrefix localNetworkPrefix, IPNetworkPrefix remoteNetworkPrefix, int processId,
            string processName, ImmutableArray<int> localPorts, ImmutableArray<int> remotePorts)
        {
            Name = name;
            FilteringFlags = filteringFlags;
            Direction = direction;
            AddressFamily = addressFamily;
            ProtocolType = protocolType;
            LocalNetworkPrefix = localNetworkPrefix;
            RemoteNetworkPrefix = remoteNetworkPrefix;
            ProcessId = processId;
            ProcessName = processName;
            LocalPorts = localPorts;
            RemotePorts = remotePorts;
        }

        public string Name { get; }
        public FilteringFlags FilteringFlags { get; }
        public FilteringRuleDirection Direction { get; }
        public AddressFamily AddressFamily { get; }
        public ProtocolType ProtocolType { get; }
        public IPNetworkPrefix LocalNetworkPrefix { get; }
        public IPNetworkPrefix RemoteNetworkPrefix { get; }
        public int ProcessId { get; }
        public string ProcessName { get; }
        public ImmutableArray<int> LocalPorts { get; }
        public ImmutableArray<int> RemotePorts { get; }

        public override string ToString() => Name;
    }
}

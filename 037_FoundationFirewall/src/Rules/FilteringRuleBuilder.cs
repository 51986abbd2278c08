using System.Collections.Immutable;
using System.Net;
using System.Net.Sockets;
using Foundation.Annotations;
using Foundation.Common.Networking;

namespace Foundation.Firewall.Rules
{
    /// <summary>
    /// Builds one filtering rule. Each port call adds a port; a prefix or address left unset
    /// becomes the zero-length prefix of the rule's address family, which matches any address.
    /// </summary>
    public sealed partial class FilteringRuleBuilder
    {
        private readonly string _name;
        private FilteringFlags _filteringFlags;
        private FilteringRuleDirection _direction;
        private AddressFamily _addressFamily = AddressFamily.Unspecified;
        private ProtocolType _protocolType = ProtocolType.Unknown;
        private IPNetworkPrefix _localNetworkPrefix;
        private IPNetworkPrefix _remoteNetworkPrefix;
        private int _processId;
        private string _processName;
        private readonly ImmutableArray<int>.Builder _localPorts = ImmutableArray.CreateBuilder<int>();
        private readonly ImmutableArray<int>.Builder _remotePorts = ImmutableArray.CreateBuilder<int>();

        public FilteringRuleBuilder(string name)
        {
            _name = name;
        }

        public FilteringRuleBuilder WithFilteringFlags(FilteringFlags filteringFlags)
        {
            _filteringFlags = filteringFlags;
            return this;
        }

        public FilteringRuleBuilder WithAddressFamily(AddressFamily addressFamily)
        {
            _addressFamily = addressFamily;
            return this;
        }

        public FilteringRuleBuilder WithProtocol(ProtocolType protocolType)
        {
            _protocolType = protocolType;
            return this;
        }

        public FilteringRuleBuilder WithProcessName(string processName)
        {
            _processName = processName;
            return this;
        }

        public FilteringRuleBuilder WithLocalPort(int port)
        {
            _localPorts.Add(port);
            return this;
        }

        public FilteringRuleBuilder WithRemotePort(int port)
        {
            _remotePorts.Add(port);
            return this;
        }

        public FilteringRuleBuilder WithLocalIPAddress([NotNull] IPAddress address)
        {
            _localNetworkPrefix = IPNetworkPrefixes.FromAddress(Check.NotNull(address, nameof(address)));
            return this;
        }

        public FilteringRuleBuilder WithRemoteIPAddress([NotNull] IPAddress address)
        {
            _remoteNetworkPrefix = IPNetworkPrefixes.FromAddress(Check.NotNull(address, nameof(address)));
            return this;
        }

        public FilteringRuleBuilder WithRemoteIPNetworkPrefix([NotNull] IPNetworkPrefix networkPrefix)
        {
            _remoteNetworkPrefix = Check.NotNull(networkPrefix, nameof(networkPrefix));
            return this;
        }

        public FilteringRule Build()
        {
            return new FilteringRule(_name, _filteringFlags, _direction, _addressFamily, _protocolType,
                _localNetworkPrefix ?? IPNetworkPrefixes.Any(_addressFamily),
                _remoteNetworkPrefix ?? IPNetworkPrefixes.Any(_addressFamily),
                _processId, _processName, _localPorts.ToImmutable(), _remotePorts.ToImmutable());
        }
    }
}

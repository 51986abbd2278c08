using System.Collections.Immutable;
using System.Net;
using System.Net.Sockets;
using Foundation.Annotations;
using Foundation.Common.Networking;

namespace Foundation.Firewall.Rules
{
    /// <summary>
    /// Builds one binding rule; fields left unset match anything, as in FilteringRuleBuilder.
    /// </summary>
    public sealed partial class BindingRuleBuilder
    {
        private FilteringFlags _filteringFlags;
        private AddressFamily _addressFamily = AddressFamily.Unspecified;
        private ProtocolType _protocolType = ProtocolType.Unknown;
        private IPNetworkPrefix _localNetworkPrefix;
        private IPAddress _newLocalIPAddress;
        private int _processId;
        private string _processName;
        private int _newLocalPort;
        private readonly ImmutableArray<int>.Builder _localPorts = ImmutableArray.CreateBuilder<int>();

        public BindingRuleBuilder WithFilteringFlags(FilteringFlags filteringFlags)
        {
            _filteringFlags = filteringFlags;
            return this;
        }

        public BindingRuleBuilder WithAddressFamily(AddressFamily addressFamily)
        {
            _addressFamily = addressFamily;
            return this;
        }

        public BindingRuleBuilder WithProcessName(string processName)
        {
            _processName = processName;
            return this;
        }

        public BindingRuleBuilder WithNewLocalIPAddress([NotNull] IPAddress address)
        {
            _newLocalIPAddress = Check.NotNull(address, nameof(address));
            return this;
        }

        public BindingRule Build()
        {
            return new BindingRule(_filteringFlags, _addressFamily, _protocolType,
                _localNetworkPrefix ?? IPNetworkPrefixes.Any(_addressFamily),
                _newLocalIPAddress, _processId, _processName, _newLocalPort, _localPorts.ToImmutable());
        }
    }
}

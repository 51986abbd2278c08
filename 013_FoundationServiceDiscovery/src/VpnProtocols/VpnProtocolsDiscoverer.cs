/*
 * Binds the VPN protocol list to the "vpn_protocols" section and returns the shared two-protocol
 * default whenever the section cannot be obtained or deserialized.
 */
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery.VpnProtocols
{
    [PublicAPI]
    internal sealed class VpnProtocolsDiscoverer : ServiceConfigurationDiscoverer<VpnProtocolsConfiguration>
    {
        public VpnProtocolsDiscoverer(IServiceDiscoverySource serviceDiscoverySource, IServiceConfigurationNotification notification) : base(serviceDiscoverySource, notification)
        {
        }

        public override VpnProtocolsConfiguration DefaultConfiguration
        {
            get { return VpnProtocolsConfiguration.Default; }
        }

        protected override string SectionKey
        {
            get { return "vpn_protocols"; }
        }
    }
}

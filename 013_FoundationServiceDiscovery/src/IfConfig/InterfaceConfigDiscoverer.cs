/*
 * Reads the "if_config" section for the generic discoverer, falling back to a newly built
 * InterfaceConfig that uses DHCP setup.
 */
namespace Foundation.ServiceDiscovery.IfConfig
{
    internal sealed class InterfaceConfigDiscoverer : ServiceConfigurationDiscoverer<InterfaceConfig>
    {
        public InterfaceConfigDiscoverer(IServiceDiscoverySource serviceDiscoverySource, IServiceConfigurationNotification notification)
            : base(serviceDiscoverySource, notification)
        {
        }

        public override InterfaceConfig DefaultConfiguration => InterfaceConfig.Default;

        protected override string SectionKey => "if_config";
    }
}

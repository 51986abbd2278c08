/*
 * Reads the "gpr" section as a plain domain list with GprDomains.Default as fallback;
 * GprEndpointsDiscoverer reads the same section as direct and bypass lists.
 */
namespace Foundation.ServiceDiscovery.Gpr
{
    internal sealed class GprDomainsDiscoverer : ServiceConfigurationDiscoverer<GprDomains>
    {
        public GprDomainsDiscoverer(IServiceDiscoverySource serviceDiscoverySource, IServiceConfigurationNotification notification)
            : base(serviceDiscoverySource, notification)
        {
        }

        public override GprDomains DefaultConfiguration => GprDomains.Default;

        protected override string SectionKey => "gpr";
    }
}

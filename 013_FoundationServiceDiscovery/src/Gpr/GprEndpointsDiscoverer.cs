/*
 * Reads the "gpr" section as direct and bypass endpoint lists and falls back to the shared
 * GprEndpoints.Default built from embedded resources.
 */
namespace Foundation.ServiceDiscovery.Gpr
{
    internal sealed class GprEndpointsDiscoverer : ServiceConfigurationDiscoverer<GprEndpoints>
    {
        public GprEndpointsDiscoverer(IServiceDiscoverySource serviceDiscoverySource, IServiceConfigurationNotification notification)
            : base(serviceDiscoverySource, notification)
        {
        }

        public override GprEndpoints DefaultConfiguration => GprEndpoints.Default;

        protected override string SectionKey => "gpr";
    }
}

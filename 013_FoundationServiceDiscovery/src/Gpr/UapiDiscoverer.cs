/*
 * Reads the "uapi" section for the generic discoverer, falling back to the shared UApi.Default
 * built from embedded endpoints.
 */
namespace Foundation.ServiceDiscovery.Gpr
{
    internal sealed class UapiDiscoverer : ServiceConfigurationDiscoverer<UApi>
    {
        public UapiDiscoverer(IServiceDiscoverySource serviceDiscoverySource, IServiceConfigurationNotification notification)
            : base(serviceDiscoverySource, notification)
        {
        }

        public override UApi DefaultConfiguration => UApi.Default;

        protected override string SectionKey => "uapi";
    }
}

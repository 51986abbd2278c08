/*
 * Exposes the "experiments" section as a loose name-to-value toggle map, defaulting to a new empty
 * map on each read; ExperimentsDiscoverer reads the same section as typed ExperimentsData.
 */
namespace Foundation.ServiceDiscovery.Experiments
{
    internal sealed class ExperimentTogglesDiscoverer : ServiceConfigurationDiscoverer<ExperimentsToggles>
    {
        public ExperimentTogglesDiscoverer(IServiceDiscoverySource serviceDiscoverySource, IServiceConfigurationNotification notification)
            : base(serviceDiscoverySource, notification)
        {
        }

        public override ExperimentsToggles DefaultConfiguration => new ExperimentsToggles();

        protected override string SectionKey => "experiments";
    }
}

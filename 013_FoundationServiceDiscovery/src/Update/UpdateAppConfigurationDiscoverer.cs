/*
 * Binds UpdateAppConfiguration to the "update" section and returns the shared static Default when
 * no section can be obtained or deserialized.
 */
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery.Update
{
    [PublicAPI]
    internal sealed class UpdateAppConfigurationDiscoverer : ServiceConfigurationDiscoverer<UpdateAppConfiguration>
    {
        public UpdateAppConfigurationDiscoverer(IServiceDiscoverySource serviceDiscoverySource,
            IServiceConfigurationNotification notification)
            : base(serviceDiscoverySource, notification)
        {
        }

        public override UpdateAppConfiguration DefaultConfiguration => UpdateAppConfiguration.Default;

        protected override string SectionKey => "update";
    }
}

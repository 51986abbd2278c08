/*
 * Binds UpdateInfo to the "update_info" section, falling back to the shared UpdateInfo.Default,
 * which has version 0.0 and no URI.
 */
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery.Update
{
    [PublicAPI]
    internal sealed class UpdateInfoDiscoverer : ServiceConfigurationDiscoverer<UpdateInfo>
    {
        public UpdateInfoDiscoverer(IServiceDiscoverySource serviceDiscoverySource,
            IServiceConfigurationNotification notification)
            : base(serviceDiscoverySource, notification)
        {
        }

        public override UpdateInfo DefaultConfiguration => UpdateInfo.Default;

        protected override string SectionKey => "update_info";
    }
}

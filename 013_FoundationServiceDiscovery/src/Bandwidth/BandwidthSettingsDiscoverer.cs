/*
 * Plugs bandwidth settings into the generic discoverer under the "bw-info" section, falling back
 * to a fresh BandwidthSettings that is enabled, with zero threshold and zero timeout.
 */
namespace Foundation.ServiceDiscovery.Bandwidth
{
    internal sealed class BandwidthSettingsDiscoverer : ServiceConfigurationDiscoverer<BandwidthSettings>
    {
        public BandwidthSettingsDiscoverer(IServiceDiscoverySource serviceDiscoverySource, IServiceConfigurationNotification notification)
            : base(serviceDiscoverySource, notification)
        {
        }

        public override BandwidthSettings DefaultConfiguration => new BandwidthSettings();

        protected override string SectionKey => "bw-info";
    }
}

/*
 * Binds tracking settings to the "tracking" section; its default is a fresh, empty-constructed
 * TrackingSettings on each call.
 */
namespace Foundation.ServiceDiscovery.Tracking
{
    internal sealed class TrackingSettingsDiscoverer : ServiceConfigurationDiscoverer<TrackingSettings>
    {
        public TrackingSettingsDiscoverer(IServiceDiscoverySource serviceDiscoverySource,
            IServiceConfigurationNotification notification)
            : base(serviceDiscoverySource, notification)
        {
        }

        public override TrackingSettings DefaultConfiguration => new TrackingSettings();

        protected override string SectionKey => "tracking";
    }
}

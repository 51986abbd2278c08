/*
 * Reads the "google_analytics" section for the generic discoverer and falls back to the single
 * shared GoogleAnalyticsSettings.Default, which reports analytics as disabled.
 */
namespace Foundation.ServiceDiscovery.GoogleAnalytics
{
    internal sealed class GoogleAnalyticsSettingsDiscoverer : ServiceConfigurationDiscoverer<GoogleAnalyticsSettings>
    {
        public GoogleAnalyticsSettingsDiscoverer(IServiceDiscoverySource serviceDiscoverySource, IServiceConfigurationNotification notification)
            : base(serviceDiscoverySource, notification)
        {
        }

        public override GoogleAnalyticsSettings DefaultConfiguration => GoogleAnalyticsSettings.Default;

        protected override string SectionKey => "google_analytics";
    }
}

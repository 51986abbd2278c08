/*
 * Binds server load settings to the "server_load" section and falls back to the shared
 * ServerLoadSettings.Default instance when no section can be obtained or deserialized.
 */
namespace Foundation.ServiceDiscovery.ServerLoad
{
    internal sealed class ServerLoadSettingsDiscoverer : ServiceConfigurationDiscoverer<ServerLoadSettings>
    {
        public ServerLoadSettingsDiscoverer(IServiceDiscoverySource serviceDiscoverySource,
            IServiceConfigurationNotification notification)
            : base(serviceDiscoverySource, notification)
        {
        }

        public override ServerLoadSettings DefaultConfiguration => ServerLoadSettings.Default;

        protected override string SectionKey => "server_load";
    }
}

/*
 * Turns an UpdateAppConfiguration into an UpdateConfig for the running product. It resolves the
 * update file path, picks the check interval according to the IsTrafficDiverted flag, and builds
 * the config. The new config is then published as UpdateConfigurationUpdatedEvent, which is how
 * UpdateConfigProvider learns about it. The parameterless overload first queries the configuration
 * discoverer and then follows the same path.
 */
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Events;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.Update;
using Foundation.Sdk;

namespace Foundation.Update.Configuration
{
    internal sealed class UpdateConfigurationFactory : IUpdateConfigurationFactory
    {
        [NotNull]
        private readonly IEventBus _eventBus;

        [NotNull]
        private readonly IProductInstance _product;

        [NotNull]
        private readonly IValueProvider<Bool> _isTrafficDiverted;

        [NotNull]
        private readonly IServiceConfigurationDiscoverer<UpdateAppConfiguration> _configurationDiscoverer;

        [NotNull]
        private readonly IUpdatePathProvider _updatePathProvider;

        public UpdateConfigurationFactory(
            [NotNull] IProductInstance product,
            [NotNull] IEventBus eventBus,
            [NotNull] IServiceConfigurationDiscoverer<UpdateAppConfiguration> configurationDiscoverer,
            [NotNull] IValueProviderCatalog valueProviderCatalog,
            [NotNull] IUpdatePathProvider updatePathProvider)
        {
            _product = Check.NotNull(product, nameof(product));
            _eventBus = Check.NotNull(eventBus, nameof(eventBus));
            _configurationDiscoverer = Check.NotNull(configurationDiscoverer, nameof(configurationDiscoverer));
            _updatePathProvider = Check.NotNull(updatePathProvider, nameof(updatePathProvider));

            Check.NotNull(valueProviderCatalog, nameof(valueProviderCatalog));
            // The flag is looked up by name once, at construction; its current Value is read again
            // on each CreateAsync call.
            _isTrafficDiverted = valueProviderCatalog.Get<Bool>("IsTrafficDiverted");
        }

        public async Task<UpdateConfig> CreateAsync()
        {
            // Fetches the current app configuration and delegates, so both overloads publish the
            // event.
            var config = await _configurationDiscoverer.QueryConfigurationAsync().ConfigureAwait(false);
            return await CreateAsync(config).ConfigureAwait(false);
        }

        public async Task<UpdateConfig> CreateAsync([NotNull] UpdateAppConfiguration config)
        {
            Check.NotNull(config, nameof(config));

            // When traffic is diverted, the regular UpdateCheckInterval is used; otherwise the
            // OutOfTunnelUpdateCheckInterval is used. For example, if Value is false and the
            // out-of-tunnel interval is one hour, UpdateInterval becomes one hour.
            var updateCheckInterval = _isTrafficDiverted.Value
                ? config.UpdateCheckInterval
                : config.OutOfTunnelUpdateCheckInterval;
            var updatePath = _updatePathProvider.GetUpdatePath(config.UpdateFilename);

            // The pause between tries is taken from config.UpdateCheckInterval whatever the flag,
            // while the interval argument is the selected value.
            var updateConfig = new UpdateConfig(
                _product.Version,
                updatePath,
                config.MaxDownloadUpdateTries,
                config.UpdateCheckInterval,
                updateCheckInterval,
                config.CertificateThumbprints);

            // Publishing is awaited, so the caller gets the config only after the event has been
            // published.
            await _eventBus.PublishAsync(new UpdateConfigurationUpdatedEvent(updateConfig)).ConfigureAwait(false);
            return updateConfig;
        }
    }
}

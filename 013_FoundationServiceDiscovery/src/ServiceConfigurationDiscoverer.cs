/*
 * Serves as the base for each per-section discoverer: a subclass names a section key and a
 * default, and this class fetches, deserializes and publishes that section.
 * QueryConfigurationAsync asks the discovery source first and falls back to the embedded copy for
 * the location. It then deserializes the result, and any ServiceDiscoveryException along that path
 * yields DefaultConfiguration. After Initialize subscribes to the shared notification, each
 * changed section matching the key is deserialized and raised as ConfigurationChanged. Dispose
 * removes that subscription.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Vpn;
using Foundation.Composition;
using Foundation.ServiceDiscovery.Internal.Embedded;
using JetBrains.Annotations;
using NLog;

namespace Foundation.ServiceDiscovery
{
    internal abstract class ServiceConfigurationDiscoverer<TEntity> : IServiceControls, IDisposable, IServiceConfigurationDiscoverer<TEntity>
    {
        private readonly IServiceDiscoverySource _serviceDiscoverySource;
        private readonly IServiceConfigurationNotification _notification;
        /// <summary>
        /// Named from the runtime type, so each subclass logs under its own class name.
        /// </summary>
        private readonly ILogger _logger;

        protected ServiceConfigurationDiscoverer([NotNull] IServiceDiscoverySource serviceDiscoverySource,
                                                 [NotNull] IServiceConfigurationNotification notification)
        {
            Check.NotNull(serviceDiscoverySource, "serviceDiscoverySource");
            Check.NotNull(notification, "notification");

            _serviceDiscoverySource = serviceDiscoverySource;
            _notification = notification;
            _logger = LogManager.GetLogger(GetType().ToString());
        }

        public event EventHandler<ValueEventArgs<TEntity>> ConfigurationChanged;

        /// <summary>
        /// Returned whenever the query path fails; each subclass decides whether this is a shared
        /// instance or a fresh one.
        /// </summary>
        public abstract TEntity DefaultConfiguration{ get;}

        /// <summary>
        /// Used both to query the source and to pick this discoverer's section out of change
        /// notifications and embedded resources.
        /// </summary>
        protected abstract string SectionKey { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only ServiceDiscoveryException is caught, so other exceptions, such as cancellation,
        /// reach the caller.
        /// </summary>
        public async Task<TEntity> QueryConfigurationAsync(VpnLocation location, CancellationToken cancellationToken)
        {
            _logger.Trace("QueryConfigurationAsync");
            Check.NotNull(location, "location");

            try
            {
                // A source failure is already replaced by the embedded section here, so the catch
                // below is reached when no section can be extracted or deserialized.
                var section = await GetSectionAsync(location, cancellationToken).ConfigureAwait(false);
                return ExtractConfiguration(section);
            }
            catch (ServiceDiscoveryException e)
            {
                _logger.Error(e, "Failed to query '{0}' section.", SectionKey);
                return DefaultConfiguration;
            }
        }

        public void Initialize()
        {
            // Until this runs, pushed section changes are ignored; each call adds another handler,
            // so calling it twice makes one change raise ConfigurationChanged twice.
            _notification.ConfigurationChanged += HandleConfigurationChanged;
        }

        /// <param name="disposing">
        /// It is <see langword="true"/> when caller is <see cref="Dispose()"/> method and it is  <see langword="false"/>
        /// when caller is finalizer.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the shared notification singleton so it no longer holds a
                // reference to this discoverer.
                _notification.ConfigurationChanged -= HandleConfigurationChanged;
            }
        }

        private async Task<Section> GetSectionAsync(VpnLocation location, CancellationToken cancellationToken)
        {
            try
            {
                // Goes through the extension method, which throws ServiceDiscoveryException when
                // the response lacks the key.
                return await _serviceDiscoverySource.QuerySection(location, SectionKey, cancellationToken).ConfigureAwait(false);
            }
            catch (ServiceDiscoveryException e)
            {
                _logger.Error(e, "Failed to query '{0}' section. Returning embedded.", SectionKey);
                // Uses the embedded section for this location and key; if that is null,
                // ExtractConfiguration turns it into a ServiceDiscoveryException.
                return location.GetEmbeddedSection(SectionKey);
            }
        }

        private TEntity ExtractConfiguration(Section section)
        {
            // A null section cannot be deserialized; throwing ServiceDiscoveryException lets both
            // callers treat it like any other discovery failure.
            if (section == null)
            {
                throw new ServiceDiscoveryException("Failed to extract section " + SectionKey);
            }

            try
            {
                return section.ExtractValue<TEntity>();
            }
            catch (SerializationException e)
            {
                // The message includes the section itself, formatted through its ToString, so the
                // failing payload appears in the log.
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to deserialize section `{0}`: {1}. Json: [{2}]",
                                            SectionKey, e.Message, section);
                throw new ServiceDiscoveryException(message, e);
            }
        }

        /// <summary>
        /// Here a bad section is not turned into a default. The ServiceDiscoveryException
        /// is logged, and no ConfigurationChanged is raised.
        /// </summary>
        private void HandleConfigurationChanged(object sender, ConfigurationChangedEventArgs e)
        {
            Section section;
            // Only a section whose key matches SectionKey is handled; other sections in the same
            // batch are left to other discoverers.
            if (e.IsSectionChanged(SectionKey, out section))
            {
                TEntity configuration;
                try
                {
                    configuration = ExtractConfiguration(section);
                }
                catch (ServiceDiscoveryException ex)
                {
                    _logger.Error(ex, "Failed to extract changed '{0}' section.", SectionKey);
                    return;
                }
                var args = new ValueEventArgs<TEntity>(configuration);
                // Raised synchronously on the thread that delivered the notification.
                ConfigurationChanged?.Invoke(this, args);
            }
        }
    }
}

/*
 * Drives update checks and installs from the updater configuration and from the IsTrafficDiverted
 * value. Initialize closes any leftover notification, starts observing IsTrafficDiverted, builds a
 * configuration and starts the updater, then listens for configuration changes; each new
 * configuration restarts the updater through StartUpdater. When the updater raises
 * UpdateFileReady, or diversion changes, TryUpdate asks the updater whether a validated file is
 * ready and, if so, shows a notification and runs it. While traffic is diverted no update runs,
 * and the updater is started for one polling cycle instead of periodic polling.
 */
using System;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.Update;
using Foundation.Update.Configuration;
using JetBrains.Annotations;
using NLog;
using Foundation.Annotations;
using Foundation.Common.Diagnostics;

namespace Foundation.Update
{
    #region Class - UpdateService

    internal sealed class UpdateService : IUpdateService, IDisposable
    {
        #region Fields - Private

        private readonly IUpdateNotificator _notificator;
        private readonly IServiceConfigurationDiscoverer<UpdateAppConfiguration> _configurationDiscoverer;
        private readonly IUpdateConfigurationFactory _configurationFactory;
        private readonly IUpdater _updater;
        private readonly IValueProvider<Bool> _isTrafficDiverted;
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Subscription handle set by TryObserveValueChanged in Initialize and disposed in Dispose.
        /// </summary>
        private IDisposable _isTrafficDivertedUnsubscriber;

        #endregion

        #region Constructor

        public UpdateService(
            [NotNull] IValueProviderCatalog valueProviderCatalog,
            [NotNull] IUpdateNotificator notificator,
            [NotNull] IServiceConfigurationDiscoverer<UpdateAppConfiguration> configurationDiscoverer,
            [NotNull] IUpdateConfigurationFactory configurationFactory,
            [NotNull] IUpdater updater)
        {
            Check.NotNull(valueProviderCatalog, nameof(valueProviderCatalog));
            Check.NotNull(notificator, nameof(notificator));
            Check.NotNull(configurationDiscoverer, nameof(configurationDiscoverer));
            Check.NotNull(configurationFactory, nameof(configurationFactory));
            Check.NotNull(updater, nameof(updater));

            _notificator = notificator;
            _configurationDiscoverer = configurationDiscoverer;
            _configurationFactory = configurationFactory;
            _updater = updater;

            // The provider itself is kept, and its Value is read each time a decision is made
            // rather than copied once here.
            _isTrafficDiverted = valueProviderCatalog.Get<Bool>("IsTrafficDiverted");
        }

        #endregion

        #region Methods - Private

        private void StartUpdater(UpdateConfig config)
        {
            Logger.Trace("StartUpdater");

            try
            {
                // Detaching first keeps repeated calls from stacking handlers. The handler is
                // attached again only when the updater is actually started, so a disabled interval
                // leaves no handler.
                _updater.UpdateFileReady -= HandleUpdateFileReady;

                // A zero or negative interval disables updating for this configuration.
                if (config.UpdateInterval <= TimeSpan.Zero)
                {
                    Logger.Trace("Updater disabled.");
                    return;
                }

                // Read at start time: when diverted, the updater runs one delay-and-check cycle
                // and stops. A later change of the value comes back here through
                // HandleIsTrafficDivertedChanged.
                bool once = _isTrafficDiverted.Value;
                _updater.UpdateFileReady += HandleUpdateFileReady;
                // Start runs on the thread pool and is not awaited; Updater.Start returns at once
                // if another Start holds its lock.
                Task.Run(() => _updater.Start(once));
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "{0}: Failed to start updater.", nameof(StartUpdater));
                ExceptionPolicy.ReportException(exception);
            }
        }

        /// <summary>
        /// async void: an exception from CreateAsync is logged and reported here, and the updater
        /// keeps its last configuration.
        /// </summary>
        private async void HandleUpdateAppConfigurationUpdated(object sender, ValueEventArgs<UpdateAppConfiguration> args)
        {
            Logger.Trace("Update app configuration updated.");
            UpdateConfig config;
            try
            {
                config = await _configurationFactory.CreateAsync(args.Value)
                                                    .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "{0}: Failed to create updater configuration.", nameof(HandleUpdateAppConfigurationUpdated));
                ExceptionPolicy.ReportException(exception);
                return;
            }

            Logger.Trace("Update app configuration changed: {0}", config);
            StartUpdater(config);
        }

        private async void HandleUpdateFileReady(object sender, EventArgs args)
        {
            Logger.Trace(nameof(HandleUpdateFileReady));
            // sender as IUpdater is null for any other sender, and TryUpdate then logs a warning
            // and returns false.
            await TryUpdate(sender as IUpdater)
                .ConfigureAwait(false);
        }

        private async void HandleIsTrafficDivertedChanged(object sender, ValueEventArgs<Bool> args)
        {
            Bool isDiverted = args.Value;
            Logger.Trace("{0}: {1}", nameof(HandleIsTrafficDivertedChanged), isDiverted);

            // An update that is already downloaded is installed first, if traffic is no longer
            // diverted. Only when nothing ran is the configuration rebuilt and the updater
            // restarted, so its once/periodic mode follows the new diversion state.
            if (await TryUpdate()
                    .ConfigureAwait(false))
            {
                return;
            }

            UpdateConfig updateConfig;
            try
            {
                updateConfig = await _configurationFactory.CreateAsync()
                                                .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "{0}: Failed to quary updater configuration.", nameof(HandleIsTrafficDivertedChanged));
                ExceptionPolicy.ReportException(exception);
                return;
            }

            StartUpdater(updateConfig);
        }

        /// <summary>
        /// Only UpdateException is caught; it is logged and not rethrown.
        /// </summary>
        private async Task CloseNotification()
        {
            try
            {
                await _notificator.CloseNotification()
                                  .ConfigureAwait(false);
            }
            catch (UpdateException exception)
            {
                Logger.Error(exception, "Can't close update notification.");
            }
        }

        private async Task ShowNotification()
        {
            try
            {
                await _notificator.ShowNotification()
                                  .ConfigureAwait(false);
            }
            catch (UpdateException exception)
            {
                Logger.Error(exception, "Can't show update notification.");
            }
        }

        private async Task<bool> TryUpdate()
        {
            return await TryUpdate(_updater)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true only when a ready update was handed to RunUpdate and it completed without
        /// throwing. Diversion, a null updater, no ready file or any failure give false.
        /// </summary>
        private async Task<bool> TryUpdate(IUpdater updater)
        {
            if (_isTrafficDiverted.Value)
            {
                Logger.Trace("Update declined while VPN connected.");
                return false;
            }

            if (updater == null)
            {
                Logger.Warn("Can't run update while updater didn't created.");
                return false;
            }

            try
            {
                if (await updater.IsUpdateReady()
                                 .ConfigureAwait(false))
                {
                    // The notification is shown in the background, not awaited, while the update
                    // runs; on failure it is closed, also in the background.
                    Task.Run(ShowNotification);
                    await updater.RunUpdate()
                                 .ConfigureAwait(false);
                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to run update.");
                Task.Run(CloseNotification);
            }

            return false;
        }

        #endregion

        #region Methods - Public

        /// <summary>
        /// Detaches both handlers and ends observation of IsTrafficDiverted; the updater itself is
        /// not disposed here.
        /// </summary>
        public void Dispose()
        {
            _configurationDiscoverer.ConfigurationChanged -= HandleUpdateAppConfigurationUpdated;
            _updater.UpdateFileReady -= HandleUpdateFileReady;
            _isTrafficDivertedUnsubscriber?.Dispose();
        }

        public async Task Initialize()
        {
            Logger.Trace("Initialize Updater.");

            // Closes a notification that may remain from an earlier run, without waiting for it.
            Task.Run(CloseNotification);

            _isTrafficDiverted.TryObserveValueChanged(HandleIsTrafficDivertedChanged,
                                                      out _isTrafficDivertedUnsubscriber);

            try
            {
                StartUpdater(await _configurationFactory.CreateAsync()
                                                        .ConfigureAwait(false));
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "{0}: Failed to query configuration.", nameof(Initialize));
                ExceptionPolicy.ReportException(exception);
            }
            finally
            {
                // In finally, so configuration changes are still observed when the first
                // configuration could not be built.
                _configurationDiscoverer.ConfigurationChanged += HandleUpdateAppConfigurationUpdated;
            }
        }

        #endregion
    }

    #endregion
}

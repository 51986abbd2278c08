/*
 * Sends screen-view hits to Google Analytics through a property tracker that can be replaced while
 * the app runs. The constructor builds a tracker from the configured parameters, subscribes to
 * configuration changes and starts a background query of the discovered settings. The query result
 * and every later change event both pass through SetTrackingId, which builds a new tracker only
 * when the incoming id differs, ignoring case, from the current one. ScreenView hands each hit to
 * whichever tracker is current at that moment and logs failures at trace level only.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Foundation.Analytics.GA;
using Foundation.Analytics.GA.Builder;
using Foundation.Analytics.GA.Parameters;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.GoogleAnalytics;
using JetBrains.Annotations;
using NLog;

namespace Vpn.Client.Services.Analytics
{
    [UsedImplicitly]
    internal sealed class AnalyticsService : IAnalyticsService, IDisposable
    {
        /// <summary>
        /// Read on every hit and replaced from the discovery task or the change-event thread, so it
        /// is only touched under _propertyTrackerLocker.
        /// </summary>
        private IPropertyTracker _propertyTracker;
        /// <summary>
        /// Id the current tracker was built for; it starts as the configured id and lets
        /// SetTrackingId skip rebuilding when nothing changed.
        /// </summary>
        private string _trackingId;
        private readonly object _propertyTrackerLocker = new object();
        private readonly object _trackingIdLocker = new object();

        public AnalyticsService([NotNull] IGoogleAnalyticsParameters googleAnalyticsParameters,
            [NotNull] IPropertyTrackerFactory propertyTrackerFactory,
            [NotNull] IAnalyticsHitFactory analyticsHitFactory,
            [NotNull] IServiceConfigurationDiscoverer<GoogleAnalyticsSettings> settingsDiscoverer)
        {
            GoogleAnalyticsParameters = Check.NotNull(googleAnalyticsParameters, nameof(googleAnalyticsParameters));
            PropertyTrackerFactory = Check.NotNull(propertyTrackerFactory, nameof(propertyTrackerFactory));
            AnalyticsHitFactory = Check.NotNull(analyticsHitFactory, nameof(analyticsHitFactory));
            SettingsDiscoverer = Check.NotNull(settingsDiscoverer, nameof(settingsDiscoverer));

            // The first tracker comes from the full parameters, so hits can be tracked before
            // discovery finishes.
            PropertyTracker = propertyTrackerFactory.Create(googleAnalyticsParameters);
            _trackingId = googleAnalyticsParameters.TrackingId;
            SettingsDiscoverer.ConfigurationChanged += HandleConfigurationChanged;
            // Not awaited, so the constructor returns before the discovered id is applied.
            Task.Run(async () =>
            {
                GoogleAnalyticsSettings settings =
                    await SettingsDiscoverer.QueryConfigurationAsync().ConfigureAwait(false);
                // A discovered id equal to the configured one, ignoring case, leaves the first
                // tracker in place.
                SetTrackingId(settings.TrackingId);
            });
        }

        [NotNull]
        private IAnalyticsHitFactory AnalyticsHitFactory { get; }

        [NotNull]
        private IPropertyTrackerFactory PropertyTrackerFactory { get; }

        [NotNull]
        private IGoogleAnalyticsParameters GoogleAnalyticsParameters { get; }

        [NotNull]
        private IServiceConfigurationDiscoverer<GoogleAnalyticsSettings> SettingsDiscoverer { get; }

        private IPropertyTracker PropertyTracker
        {
            get
            {
                lock (_propertyTrackerLocker)
                    return _propertyTracker;
            }
            set
            {
                lock (_propertyTrackerLocker)
                {
                    if (_propertyTracker == value)
                        return;
                    _propertyTracker = value;
                }
            }
        }

        /// <inheritdoc />
        public async void ScreenView(string screenName)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{0}({1} = {2})", nameof(ScreenView), nameof(screenName),
                screenName);

            // ScreenView is async void, so this catch is the only handler for failures in building
            // or sending the hit; nothing reaches the caller.
            try
            {
                ScreenViewHitBuilder builder = AnalyticsHitFactory.ScreenView(screenName);
                await Track(builder).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "{0}: Failed to track screen view hit for screen '{1}'.",
                    nameof(ScreenView), screenName);
            }
        }

        public void Dispose()
        {
            SettingsDiscoverer.ConfigurationChanged -= HandleConfigurationChanged;
        }

        private async Task Track([NotNull] HitBuilder builder)
        {
            // The property is read once per hit, so a hit stays with the tracker that was current
            // when it started, even if a replacement happens while it is sent.
            await PropertyTracker.Track(builder).ConfigureAwait(false);
        }

        private void HandleConfigurationChanged([NotNull] object sender,
            [NotNull] ValueEventArgs<GoogleAnalyticsSettings> args)
        {
            Check.NotNull(args, nameof(args));

            Logger.Info(CultureInfo.InvariantCulture, "{0}: Google Analytics session reporting settings updated.",
                nameof(HandleConfigurationChanged));

            SetTrackingId(args.Value.TrackingId);
        }

        private void SetTrackingId(string value)
        {
            string newValue;

            lock (_trackingIdLocker)
            {
                // Example: current "ABC" and incoming "abc" count as equal, so nothing is rebuilt.
                // A null or blank value is not equal to a non-empty current id, so it falls back
                // to the configured id, and a new tracker is still created.
                if (string.Equals(value, _trackingId, StringComparison.OrdinalIgnoreCase))
                    return;

                newValue = string.IsNullOrWhiteSpace(value) ? GoogleAnalyticsParameters.TrackingId : value;
                _trackingId = newValue;
            }

            // Built outside _trackingIdLocker from the id and the configured identification; the
            // setter then swaps it in under its own lock.
            PropertyTracker = PropertyTrackerFactory.Create(newValue, GoogleAnalyticsParameters.Identification);
        }

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    }
}

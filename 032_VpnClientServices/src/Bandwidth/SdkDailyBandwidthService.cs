/*
 * Keeps the daily consumed traffic and the traffic limit in two secure valuables of a "BW"
 * sub-container and raises an event whenever either value changes. Both values are refreshed by a
 * 24-hour bandwidth query. The query runs in the background at construction and again whenever the
 * user type changes or the reset watcher fires. Bandwidth notifications adjust only the consumed
 * value. Traffic statistics are not stored: they are fetched from service management on request
 * and forwarded as they change.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Rpc;
using Foundation.Common.Rpc.Subscription;
using Foundation.Common.Security;
using Foundation.Vpn.BandwidthLimit;
using JetBrains.Annotations;
using NLog;
using Vpn.Client.Rpc;
using Vpn.Client.Services.Subscription;

namespace Vpn.Client.Services.Bandwidth
{
    [UsedImplicitly]
    internal sealed class SdkDailyBandwidthService : IDailyBandwidthService, IDisposable
    {
        /// <summary>
        /// 500 * 1024 * 1024 = 524,288,000 bytes, computed in uint (well under its roughly 4.29
        /// billion maximum) and then widened to long. It is the stored default and also the
        /// fallback when the query fails.
        /// </summary>
        private const long DefaultLimit = 500u * 1024u * 1024u; // 500 MiBytes.

        private const string BandwidthKey = "BW";
        private const string ConsumedKey = "Consumed";
        private const string TrafficLimitKey = "TrafficLimit";

        public SdkDailyBandwidthService([NotNull] IDataContainer dataContainer,
            [NotNull] IServiceManagement serviceManagement,
            [NotNull] IBandwidth24HoursService bandwidth24HoursService,
            [NotNull] IBandwidthEvents bandwidthEvents,
            [NotNull] IUserService userService,
            [NotNull] IBandwidthResetWatcher bandwidthResetWatcher)
        {
            Check.NotNull(dataContainer, nameof(dataContainer));
            ServiceManagement = Check.NotNull(serviceManagement, nameof(serviceManagement));
            Bandwidth24HoursService = Check.NotNull(bandwidth24HoursService, nameof(bandwidth24HoursService));
            BandwidthEvents = Check.NotNull(bandwidthEvents, nameof(bandwidthEvents));
            UserService = Check.NotNull(userService, nameof(userService));
            BandwidthResetWatcher = Check.NotNull(bandwidthResetWatcher, nameof(bandwidthResetWatcher));

            // Consumed starts at 0 and the limit at DefaultLimit until the query or a notification
            // sets them.
            IDataContainer bandwidthContainer = dataContainer.Open(BandwidthKey);
            _consumedValuable = bandwidthContainer.CreateSecureValuable(
                ObjectProtector.DeriveSecureString(ConsumedKey, 16), 0L);
            _trafficLimitValuable = bandwidthContainer.CreateSecureValuable(
                ObjectProtector.DeriveSecureString(TrafficLimitKey, 16), DefaultLimit);

            // Subscribed before the first query starts, so events during it are handled too; a
            // handler and the query may then set Consumed in either order, and the per-value locks
            // keep each write whole.
            BandwidthEvents.BandwidthNotification += HandleBandwidthNotification;
            UserService.UserTypeChanged += HandleUserTypeChanged;
            BandwidthResetWatcher.BandwidthReset += HandleBandwidthReset;
            ServiceManagement.UserTrafficChanged += HandleUserTrafficChanged;

            // Not awaited; UpdateBandwidthStatus catches its own failures.
            Task.Run(() => UpdateBandwidthStatus());
        }

        /// <inheritdoc/>
        public event ValueEventHandler<UserTrafficStatistics[]> TrafficStatisticsChanged;

        /// <inheritdoc />
        public event ValueEventHandler<long> ConsumedChanged;

        /// <inheritdoc />
        public event ValueEventHandler<long> TrafficLimitChanged;

        /// <inheritdoc />
        public long Consumed
        {
            get
            {
                lock (_consumedLocker)
                    return _consumedValuable.Value;
            }
            private set
            {
                lock (_consumedLocker)
                {
                    // An unchanged value returns early and raises no event. The event fires after
                    // the lock is released, so handlers never run while the lock is held.
                    if (_consumedValuable.Value == value)
                        return;
                    _consumedValuable.Value = value;
                }
                ConsumedChanged.SafeEmit(this, value);
            }
        }

        /// <inheritdoc />
        public long TrafficLimit
        {
            get
            {
                lock (_trafficLimitLocker)
                    return _trafficLimitValuable.Value;
            }
            // Public, unlike the Consumed setter, so callers can change the limit directly; it
            // follows the same no-op-on-equal and event-after-lock rules.
            set
            {
                lock (_trafficLimitLocker)
                {
                    if (_trafficLimitValuable.Value == value)
                        return;
                    _trafficLimitValuable.Value = value;
                }
                TrafficLimitChanged.SafeEmit(this, value);
            }
        }

        private IBandwidth24HoursService Bandwidth24HoursService { get; }
        private IBandwidthEvents BandwidthEvents { get; }
        private IUserService UserService { get; }
        private IServiceManagement ServiceManagement { get; }
        private IBandwidthResetWatcher BandwidthResetWatcher { get; }

        /// <inheritdoc />
        public UserTrafficStatistics[] GetTrafficStatistics()
        {
            return ServiceManagement.GetTrafficStatistics();
        }

        public void Dispose()
        {
            BandwidthEvents.BandwidthNotification -= HandleBandwidthNotification;
            UserService.UserTypeChanged -= HandleUserTypeChanged;
            BandwidthResetWatcher.BandwidthReset -= HandleBandwidthReset;
            ServiceManagement.UserTrafficChanged -= HandleUserTrafficChanged;
        }

        private void HandleUserTrafficChanged([NotNull] object sender, [NotNull] ValueEventArgs<UserTrafficStatistics[]> e)
        {
            TrafficStatisticsChanged.SafeEmit(this, e.Value);
        }

        private async Task UpdateBandwidthStatus()
        {
            try
            {
                BandwidthStatus bandwidthStatus = await Bandwidth24HoursService.QueryBandwidthFor24Hours();
                // Consumed is set first, so ConsumedChanged handlers still see the previous limit.
                Consumed = bandwidthStatus.Consumed;
                TrafficLimit = bandwidthStatus.Limit;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, CultureInfo.InvariantCulture, "{0}: Failed to initialize BW status.",
                    nameof(UpdateBandwidthStatus));
                // Only the limit is reset. Consumed keeps its stored value; for example, a stored
                // 300 MiB stays 300 MiB while the limit returns to 524,288,000.
                TrafficLimit = DefaultLimit;
            }
        }

        private void HandleBandwidthNotification([NotNull] object sender,
            [NotNull] ValueEventArgs<BandwidthNotificationData> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{0}({1} = {2})", nameof(HandleBandwidthNotification),
                nameof(e.Value), e.Value);

            // An unlimited notification takes the reported traffic. A 100% notification sets
            // consumed to the reported limit, for example 524,288,000. Other notification types
            // change nothing, and the limit itself is never taken from notifications.
            if (e.Value.NotificationType == BandwidthNotificationType.ShowNotificationUnlimited)
            {
                Consumed = e.Value.Traffic;
            }
            else if (e.Value.NotificationType == BandwidthNotificationType.Show100Notification)
            {
                Consumed = e.Value.Limit;
            }
        }

        /// <summary>
        /// Async void event handler; because UpdateBandwidthStatus catches its exceptions, none
        /// escape to the user service.
        /// </summary>
        private async void HandleUserTypeChanged([NotNull] object sender, [NotNull] ValueEventArgs<UserType> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{0}({1} = {2})", nameof(HandleUserTypeChanged), nameof(e.Value),
                e.Value);

            await UpdateBandwidthStatus();
        }

        /// <summary>
        /// Same pattern as the user-type handler: a reset triggers a full requery of consumed and
        /// limit.
        /// </summary>
        private async void HandleBandwidthReset([NotNull] object sender, [NotNull] EventArgs e)
        {
            Logger.Trace(nameof(HandleBandwidthReset));

            await UpdateBandwidthStatus();
        }

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Backing stores for Consumed and TrafficLimit, each read and written only under its
        /// matching locker below.
        /// </summary>
        private readonly Valuable<long> _consumedValuable;
        private readonly Valuable<long> _trafficLimitValuable;
        private readonly object _consumedLocker = new object();
        private readonly object _trafficLimitLocker = new object();
    }
}

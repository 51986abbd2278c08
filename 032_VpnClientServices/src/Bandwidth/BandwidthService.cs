/*
 * Keeps a stored BandwidthLimitState for the current user and raises BandwidthLimitStateChanged
 * whenever that value actually changes. The state comes from two sources: pushed bandwidth
 * notifications, and 24-hour usage queries that run at construction and on each BandwidthReset
 * from the watcher. For a premium user, every path sets Unlimited and does not look at usage. The
 * value lives in a secure valuable under the "BW" container, with Limited passed as its default.
 */
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Diagnostics;
using Foundation.Common.Security;
using Foundation.Vpn.BandwidthLimit;
using JetBrains.Annotations;
using NLog;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Vpn.Client.Services.Subscription;

namespace Vpn.Client.Services.Bandwidth
{
    internal sealed class BandwidthService : IBandwidthService, IDisposable
    {
        private const string BandwidthKey = "BW";
        /// <summary>
        /// This name is not used as the key directly; the string derived from it by
        /// DeriveSecureString(16) is the key.
        /// </summary>
        private const string BandwidthLimitStateKey = "BandwidthLimitState";

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Backing store for BandwidthLimitState. Each read of the property goes to this valuable,
        /// not to a cached copy.
        /// </summary>
        private readonly Valuable<BandwidthLimitState> _bandwidthLimitStateValuable;

        public BandwidthService(
            [NotNull] IDataContainer dataContainer,
            [NotNull] IUserService userService,
            [NotNull] IBandwidthEvents bandwidthEvents,
            [NotNull] IBandwidth24HoursService bandwidth24HoursService,
            [NotNull] IBandwidthResetWatcher bandwidthResetWatcher)
        {
            // The container itself is not kept; it is only used to open the "BW" sub-container.
            Check.NotNull(dataContainer, nameof(dataContainer));
            UserService = Check.NotNull(userService, nameof(userService));
            BandwidthEvents = Check.NotNull(bandwidthEvents, nameof(bandwidthEvents));
            Bandwidth24HoursService = Check.NotNull(bandwidth24HoursService, nameof(bandwidth24HoursService));
            BandwidthResetWatcher = Check.NotNull(bandwidthResetWatcher, nameof(bandwidthResetWatcher));

            IDataContainer container = dataContainer.Open(BandwidthKey);
            _bandwidthLimitStateValuable = container.CreateSecureValuable(BandwidthLimitStateKey.DeriveSecureString(16), BandwidthLimitState.Limited);

            // The handlers are attached before the first update is started, so a notification that
            // arrives during the startup query is still handled.
            BandwidthEvents.BandwidthNotification += HandleBandwidthNotification;
            BandwidthResetWatcher.BandwidthReset += HandleBandwidthReset;

            // Runs on the thread pool. UpdateBandwidthStatus catches and logs query failures
            // itself.
            Task.Run(UpdateBandwidthStatus);
        }

        /// <summary>
        /// Occurs when bandwidth limit state has changed.
        /// </summary>
        public event ValueEventHandler<BandwidthLimitState> BandwidthLimitStateChanged;

        private IUserService UserService { get; }
        private IBandwidth24HoursService Bandwidth24HoursService { get; }
        private IBandwidthEvents BandwidthEvents { get; }
        private IBandwidthResetWatcher BandwidthResetWatcher { get; }

        /// <summary>
        /// Gets the bandwidth limit state.
        /// </summary>
        public BandwidthLimitState BandwidthLimitState
        {
            get
            {
                return _bandwidthLimitStateValuable.Value;
            }

            private set
            {
                // An equal value writes nothing and raises nothing. Repeated notifications of the
                // same level therefore emit only once.
                if (_bandwidthLimitStateValuable.Value == value)
                    return;

                _bandwidthLimitStateValuable.Value = value;
                // Listeners are called on whatever thread set the value: an event source thread or
                // a thread-pool thread.
                BandwidthLimitStateChanged.SafeEmit(this, value);
            }
        }

        /// <summary>
        /// Only detaches the handlers; the injected services are not disposed here.
        /// </summary>
        public void Dispose()
        {
            BandwidthEvents.BandwidthNotification -= HandleBandwidthNotification;
            BandwidthResetWatcher.BandwidthReset -= HandleBandwidthReset;
        }

        private void HandleBandwidthNotification(object sender, ValueEventArgs<BandwidthNotificationData> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{0}({1} = {2})", nameof(HandleBandwidthNotification), nameof(e.Value), e.Value);

            // The premium check comes before the switch, so any notification type turns a premium
            // user's state into Unlimited.
            if (UserService.UserType == UserType.Premium)
            {
                Logger.Trace(CultureInfo.InvariantCulture, "{0}: Don't handle bandwidth notification because user is premium.", nameof(HandleBandwidthNotification));
                BandwidthLimitState = BandwidthLimitState.Unlimited;
                return;
            }

            BandwidthNotificationData notificationData = e.Value;
            // Notification types that have no case here leave the state unchanged.
            switch (notificationData.NotificationType)
            {
                case BandwidthNotificationType.BandwidthThreshold:
                    // 50 limit notification
                    if (notificationData.Usage == 50)
                    {
                        BandwidthLimitState = BandwidthLimitState.Reached50Limit;
                        break;
                    }

                    // 80 limit notification
                    if (notificationData.Usage == 80)
                    {
                        BandwidthLimitState = BandwidthLimitState.Reached80Limit;
                        break;
                    }

                    // Threshold notifications must carry exactly 50 or 80. A value such as 65 is
                    // logged and the state is left as it was.
                    Logger.Error(CultureInfo.InvariantCulture, "{0}: Unexpected bandwidth usage value '{1}' for notification type '{2}'.",
                        nameof(HandleBandwidthNotification), notificationData.Usage, notificationData.NotificationType);
                    break;

                case BandwidthNotificationType.BandwidthLimit:
                    BandwidthLimitState = BandwidthLimitState.Reached100Limit;
                    break;

                case BandwidthNotificationType.ThrottlingReset:
                    // A throttling reset returns to Limited for free and trial users and Unlimited
                    // for premium ones.
                    BandwidthLimitState = UserService.UserType != UserType.Premium ? BandwidthLimitState.Limited : BandwidthLimitState.Unlimited;
                    break;
            }
        }

        /// <summary>
        /// The handler is async void. UpdateBandwidthStatus catches query exceptions itself, so
        /// those do not escape to the event source.
        /// </summary>
        private async void HandleBandwidthReset(object sender, EventArgs e)
        {
            Logger.Trace(nameof(HandleBandwidthReset));
            await UpdateBandwidthStatus();
        }

        /// <summary>
        /// Converts a usage snapshot into a limit state. The premium check comes first, then
        /// IsLimitReached, then the consumed-to-limit ratio.
        /// </summary>
        private void ApplyBandwidthStatus(Foundation.Common.Rpc.Subscription.BandwidthStatus status)
        {
            if (UserService.UserType == UserType.Premium)
            {
                BandwidthLimitState = BandwidthLimitState.Unlimited;
                return;
            }

            if (status.IsLimitReached)
            {
                BandwidthLimitState = BandwidthLimitState.Reached100Limit;
                return;
            }

            // The ratio is computed in double, so no division exception occurs. For example,
            // Consumed 600 over Limit 1000 gives 0.6, which is Reached50Limit, and 800 over 1000
            // gives Reached80Limit. A Limit of 0 gives Infinity or NaN; both fail every comparison
            // and end in Reached100Limit.
            double usage = (double)status.Consumed / status.Limit;
            if (usage < 0.5)
            {
                BandwidthLimitState = BandwidthLimitState.Limited;
            }
            else if (usage < 0.8)
            {
                BandwidthLimitState = BandwidthLimitState.Reached50Limit;
            }
            else if (usage < 1)
            {
                BandwidthLimitState = BandwidthLimitState.Reached80Limit;
            }
            else
            {
                BandwidthLimitState = BandwidthLimitState.Reached100Limit;
            }
        }

        /// <summary>
        /// Shared by the constructor and the reset handler. A premium user skips the backend query
        /// entirely, and a failed query leaves the previous state in place.
        /// </summary>
        private async Task UpdateBandwidthStatus()
        {
            if (UserService.UserType == UserType.Premium)
            {
                BandwidthLimitState = BandwidthLimitState.Unlimited;
                return;
            }

            try
            {
                var status = await Bandwidth24HoursService.QueryBandwidthFor24Hours(CancellationToken.None);
                ApplyBandwidthStatus(status);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{0}: Failed to update bandwidth status!", nameof(UpdateBandwidthStatus));
            }
        }
    }
}

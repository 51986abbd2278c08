/*
 * Arms a timer when the 24-hour bandwidth limit is reached and raises BandwidthReset once the
 * reported reset time has passed. The constructor subscribes to bandwidth notifications, bandwidth
 * status changes and user type changes, and starts a background query so the timer can be armed at
 * startup. Every path goes through StartTimer or StopTimer, which share the one timer and the
 * _isTimerRunning flag. A switch to a premium user disarms the timer and raises the event at once.
 */
using Foundation.Annotations;
using Foundation.Vpn.BandwidthLimit;
using Foundation.Common;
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
    internal sealed class BandwidthResetWatcher : IBandwidthResetWatcher, IDisposable
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Period of the timer after its first firing. For example, with 30 minutes left the event
        /// fires at 30 minutes, then again at 31 and 32, until a status or notification calls
        /// StopTimer.
        /// </summary>
        private static readonly TimeSpan RecheckInterval = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Created with infinite due time and period, so nothing fires until StartTimer is called.
        /// </summary>
        private readonly Timer _timer;
        private bool _isTimerRunning;

        public BandwidthResetWatcher(
            [NotNull] IBandwidthEvents bandwidthEvents,
            [NotNull] IBandwidth24HoursService bandwidth24HoursService,
            [NotNull] IUserService userService)
        {
            BandwidthEvents = Check.NotNull(bandwidthEvents, nameof(bandwidthEvents));
            Bandwidth24HoursService = Check.NotNull(bandwidth24HoursService, nameof(bandwidth24HoursService));
            UserService = Check.NotNull(userService, nameof(userService));
            // The timer is built before the handlers are attached because every handler calls
            // StartTimer or StopTimer.
            _timer = new Timer(ResetTimerCallback, null, Timeout.Infinite, Timeout.Infinite);

            BandwidthEvents.BandwidthNotification += HandleBandwidthNotification;
            BandwidthEvents.BandwidthStatusChanged += HandleBandwidthStatusChanged;
            UserService.UserTypeChanged += HandleUserTypeChanged;

            // The query runs on the thread pool so the constructor does not wait for the backend.
            // A failure is only logged, and the timer stays disarmed until an event arrives.
            Task.Run(async () =>
            {
                try
                {
                    var status = await Bandwidth24HoursService.QueryBandwidthFor24Hours(CancellationToken.None);
                    ApplyStatus(status);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, CultureInfo.InvariantCulture, "{0}: Failed to update bandwidth status.", nameof(BandwidthResetWatcher));
                }
            });
        }

        public event EventHandler BandwidthReset;

        private IBandwidthEvents BandwidthEvents { get; }
        private IBandwidth24HoursService Bandwidth24HoursService { get; }
        private IUserService UserService { get; }

        public void Dispose()
        {
            BandwidthEvents.BandwidthNotification -= HandleBandwidthNotification;
            BandwidthEvents.BandwidthStatusChanged -= HandleBandwidthStatusChanged;
            UserService.UserTypeChanged -= HandleUserTypeChanged;

            _timer.Dispose();
        }

        /// <summary>
        /// The due time is the remaining reset time and the period is RecheckInterval. A zero
        /// interval fires almost immediately, and Timer.Change throws for negative values other
        /// than an infinite one.
        /// </summary>
        private void StartTimer(TimeSpan interval)
        {
            _timer.Change(interval, RecheckInterval);
            _isTimerRunning = true;
        }

        private void StopTimer()
        {
            _timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            _isTimerRunning = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread and leaves the timer armed, so the event repeats each
        /// minute until something stops it.
        /// </summary>
        private void ResetTimerCallback(object state)
        {
            BandwidthReset.SafeInvoke(this, EventArgs.Empty);
        }

        private void HandleBandwidthNotification(object sender, ValueEventArgs<BandwidthNotificationData> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{0}({1} = {2})", nameof(HandleBandwidthNotification), nameof(e.Value), e.Value);

            // Only a limit notification arms the timer; threshold or any other notification types
            // disarm it.
            if (e.Value.NotificationType == BandwidthNotificationType.BandwidthLimit)
            {
                StartTimer(e.Value.ResetTimeRemaining);
            }
            else
            {
                StopTimer();
            }
        }

        private void HandleBandwidthStatusChanged(object sender, ValueEventArgs<Foundation.Common.Rpc.Subscription.BandwidthStatus> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{0}({1} = {2})", nameof(HandleBandwidthStatusChanged), nameof(e.Value), e.Value);

            ApplyStatus(e.Value);
        }

        private void ApplyStatus(Foundation.Common.Rpc.Subscription.BandwidthStatus status)
        {
            if (status.IsLimitReached)
            {
                StartTimer(status.ResetTimeRemaining);
            }
            else
            {
                StopTimer();
            }
        }

        private void HandleUserTypeChanged(object sender, ValueEventArgs<UserType> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{0}({1} = {2})", nameof(HandleUserTypeChanged), nameof(e.Value), e.Value);

            // Other user types are ignored and the timer keeps its state. For premium the event is
            // raised even if no timer was running.
            if (e.Value == UserType.Premium)
            {
                if (_isTimerRunning)
                {
                    StopTimer();
                }

                BandwidthReset.SafeInvoke(this, EventArgs.Empty);
            }
        }
    }
}

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Backend;
using Foundation.Common;
using Foundation.Common.Rpc;
using Foundation.Common.Rpc.Subscription;
using Foundation.ExtProc.Hydra;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.Bandwidth;
using Foundation.Vpn.BandwidthLimit;
using NLog;
using BandwidthNotificationData = Vpn.Common.Rpc.BandwidthNotificationData;
using ConnectionState = Vpn.Common.Rpc.ConnectionState;

namespace Vpn.Service
{
    /// <summary>
    /// The user's traffic and bandwidth as the service tells them. While a connection is up, its
    /// counters are read at connect and then every bw-info timeout (013 BandwidthSettings); with
    /// bw-info disabled, the traffic also goes out as the unlimited notification; with it enabled,
    /// the traffic is added to the backend's 24-hour count asked at connect, and passing 50% and
    /// 80% of the limit goes out once each as the threshold notification. The 24-hour count and the
    /// reached limit are the backend's (024 IApiClient): when the engine ends a connection
    /// because the user exceeded the bandwidth (018 DcnBlockedBw), the backend is told and the
    /// status it answers goes out as the 100% and limit notifications and the status change.
    /// </summary>
    internal sealed class ServiceBandwidth : IBandwidth24HoursService, IDisposable
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IApiClient _apiClient;
        private readonly IServiceConfigurationDiscoverer<BandwidthSettings> _settingsDiscoverer;
        private readonly VpnSession _session;
        private readonly object _lock = new object();
        private BandwidthSettings _settings;
        private Timer _timer;
        private BandwidthStatus _connectStatus;
        private int _usageSent;

        public ServiceBandwidth([NotNull] IApiClient apiClient, [NotNull] IServiceConfigurationDiscoverer<BandwidthSettings> settingsDiscoverer,
            [NotNull] VpnSession session)
        {
            _apiClient = Check.NotNull(apiClient, nameof(apiClient));
            _settingsDiscoverer = Check.NotNull(settingsDiscoverer, nameof(settingsDiscoverer));
            _session = Check.NotNull(session, nameof(session));
            _settings = settingsDiscoverer.DefaultConfiguration;

            _session.StateChanged += HandleStateChanged;
            _session.ConnectionBroken += HandleConnectionBroken;
        }

        public event ValueEventHandler<BandwidthStatus> BandwidthStatusChanged;

        public event ValueEventHandler<BandwidthNotificationData> BandwidthNotification;

        public event ValueEventHandler<UserTrafficStatistics[]> TrafficChanged;

        public bool IsEnabled => _settings.IsEnabled;

        /// <summary>
        /// Answers the backend's figures; a failed backend call fails the query.
        /// </summary>
        public async Task<BandwidthStatus> QueryBandwidthFor24Hours(CancellationToken token = default)
        {
            var bandwidth = await _apiClient.QueryBandwidthFor24Hours(token).ConfigureAwait(false);

            return new BandwidthStatus
            {
                Consumed = bandwidth.Consumed,
                Limit = bandwidth.Limit,
                IsLimitReached = bandwidth.IsLimitReached,
                ResetTimeRemaining = bandwidth.ResetTimeRemaining
            };
        }

        public async Task<BandwidthStatus> SubmitBandwidthLimitReached(CancellationToken token)
        {
            var status = await _apiClient.SubmitBandwidthLimitReached(token).ConfigureAwait(false);
            Notify(BandwidthNotificationType.Show100Notification, status);
            Notify(BandwidthNotificationType.BandwidthLimit, status);
            BandwidthStatusChanged.SafeEmit(this, status);

            return status;
        }

        public void Dispose()
        {
            _session.StateChanged -= HandleStateChanged;
            _session.ConnectionBroken -= HandleConnectionBroken;
            lock (_lock)
            {
                _timer?.Dispose();
            }
        }

        private async void HandleStateChanged(object sender, ValueEventArgs<ConnectionState> e)
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
            }

            if (e.Value != ConnectionState.Connected)
            {
                return;
            }

            var settings = await _settingsDiscoverer.QueryConfigurationAsync().ConfigureAwait(false);
            Timer timer = null;
            lock (_lock)
            {
                _settings = settings;
                if (_timer == null && _session.State == ConnectionState.Connected)
                {
                    _connectStatus = null;
                    _usageSent = 0;
                    _timer = timer = new Timer(_ => ReportTraffic(), null, TimeSpan.Zero, settings.Timeout);
                }
            }

            if (timer == null || !settings.IsEnabled)
            {
                return;
            }

            // Asked after the timer starts, so a slow backend does not hold back the traffic reports.
            try
            {
                var status = await QueryBandwidthFor24Hours().ConfigureAwait(false);
                lock (_lock)
                {
                    if (_timer == timer)
                    {
                        _connectStatus = status;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to query the 24-hour bandwidth at connect.");
            }
        }

        private void ReportTraffic()
        {
            var statistics = _session.GetTrafficStatistics();
            var traffic = statistics.Sum(x => x.Received + x.Sent);
            TrafficChanged.SafeEmit(this, statistics);
            if (!IsEnabled)
            {
                BandwidthNotification.SafeEmit(this, new BandwidthNotificationData
                {
                    NotificationType = BandwidthNotificationType.ShowNotificationUnlimited,
                    Traffic = traffic
                });
                return;
            }

            foreach (var usage in new[] { 50, 80 })
            {
                BandwidthStatus status;
                lock (_lock)
                {
                    status = _connectStatus;
                    if (status == null || status.Limit == 0 || _usageSent >= usage || (status.Consumed + traffic) * 100 < status.Limit * usage)
                    {
                        continue;
                    }

                    _usageSent = usage;
                }

                BandwidthNotification.SafeEmit(this, new BandwidthNotificationData
                {
                    NotificationType = BandwidthNotificationType.BandwidthThreshold,
                    Usage = usage,
                    Traffic = status.Consumed + traffic,
                    Limit = status.Limit
                });
            }
        }

        private async void HandleConnectionBroken(object sender, EventArgs e)
        {
            if ((e as ValueEventArgs<OperationalError>)?.Value != OperationalError.DcnBlockedBw)
            {
                return;
            }

            try
            {
                await SubmitBandwidthLimitReached(CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to tell the backend that the bandwidth limit is reached.");
            }
        }

        private void Notify(BandwidthNotificationType type, BandwidthStatus status)
        {
            BandwidthNotification.SafeEmit(this, new BandwidthNotificationData
            {
                NotificationType = type,
                Traffic = status.Consumed,
                Limit = status.Limit,
                IsLimitReached = status.IsLimitReached,
                ResetTimeRemaining = status.ResetTimeRemaining
            });
        }
    }
}

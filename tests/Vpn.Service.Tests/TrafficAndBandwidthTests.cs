using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Common.Interop;
using Foundation.Common.Rpc;
using Foundation.Common.Rpc.Subscription;
using Foundation.ExtProc.Hydra;
using Foundation.Vpn;
using Foundation.Vpn.BandwidthLimit;
using Vpn.Common.Rpc;
using Vpn.Common.Rpc.Faults;
using Xunit;
using BandwidthNotificationData = Vpn.Common.Rpc.BandwidthNotificationData;

namespace Vpn.Service.Tests
{
    /// <summary>
    /// The engine, the connection's counters and the backend (a loopback listener at the address of
    /// quirks.json) as the client sees them through the service; bw-info (quirks.json) is disabled
    /// with a 100 ms timeout.
    /// </summary>
    public sealed class TrafficAndBandwidthTests
    {
        [Fact]
        public async Task HydraFailuresReachTheClientAsConnectionFaults()
        {
            using (var loopback = new Loopback())
            {
                // No engine beside the service.
                await Assert.ThrowsAsync<ExtProcException>(() => loopback.Get<IHydraLauncher>().Launch());

                // Service discovery answers nothing, so no configuration is made.
                loopback.Management.UpdateUserSettings(new UserSettingsData { VpnProtocol = "hydra" });
                await Assert.ThrowsAsync<FaultException<VpnConnectionFault>>(() => loopback.Service.ConnectAsync("de", "m_ui"));
            }
        }

        [Fact]
        public async Task TheConnectionsCountersReachTheClientWhileConnected()
        {
            using (var loopback = new Loopback())
            {
                var traffic = new ConcurrentQueue<UserTrafficStatistics>();
                var notifications = new ConcurrentQueue<BandwidthNotificationData>();
                loopback.Management.UserTrafficChanged += (sender, e) => e.Value.ToList().ForEach(traffic.Enqueue);
                loopback.Management.BandwidthNotification += (sender, e) => notifications.Enqueue(e.Value);
                loopback.Management.UpdateUserSettings(new UserSettingsData { VpnProtocol = "Test" });
                Assert.Empty(loopback.Management.GetTrafficStatistics());

                await loopback.Service.ConnectAsync("de", "m_ui");
                loopback.Protocol.Connection.Counters = new VpnConnectionCounters(300, 200);

                var statistics = Assert.Single(loopback.Management.GetTrafficStatistics());
                Assert.Equal(300, statistics.Received);
                Assert.Equal(200, statistics.Sent);
                Assert.True(SpinWait.SpinUntil(() => traffic.Any(x => x.Received == 300 && x.Sent == 200)
                    && notifications.Any(x => x.NotificationType == BandwidthNotificationType.ShowNotificationUnlimited && x.Traffic == 500), TimeSpan.FromSeconds(5)));
            }
        }

        [Fact]
        public async Task TheBandwidthIsTheBackendsAndTheEnginesLimitReachesTheClient()
        {
            using (var backend = new Listener(47330) { Answer = _ => "{\"result\":{\"Consumed\":1000,\"Limit\":1000,\"IsLimitReached\":true,\"ResetTimeRemaining\":\"05:00:00\"}}" })
            using (var loopback = new Loopback())
            {
                var statuses = new ConcurrentQueue<BandwidthStatus>();
                var notifications = new ConcurrentQueue<BandwidthNotificationType>();
                loopback.Management.BandwidthStatusChanged += (sender, e) => statuses.Enqueue(e.Value);
                loopback.Management.BandwidthNotification += (sender, e) => notifications.Enqueue(e.Value.NotificationType);

                // The backend's 24-hour answer names no figure: the client keeps its default limit.
                await Assert.ThrowsAsync<NotSupportedException>(() => loopback.Service.QueryBandwidthFor24HoursAsync());

                loopback.Management.UpdateUserSettings(new UserSettingsData { VpnProtocol = "Test" });
                await loopback.Service.ConnectAsync("de", "m_ui");
                loopback.Protocol.Connection.Break(new ValueEventArgs<OperationalError>(OperationalError.DcnBlockedBw));

                Assert.True(SpinWait.SpinUntil(() => statuses.Any(x => x.Limit == 1000 && x.IsLimitReached && x.ResetTimeRemaining == TimeSpan.FromHours(5))
                    && notifications.Contains(BandwidthNotificationType.Show100Notification) && notifications.Contains(BandwidthNotificationType.BandwidthLimit), TimeSpan.FromSeconds(5)));
                Assert.Equal(new[] { "/bandwidth", "/bandwidth/limit" }, backend.Requests.Select(x => x.Url.AbsolutePath));
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Common.Interop;
using Foundation.Common.Rpc;
using Foundation.Common.Debugging;
using Foundation.Common.Rpc.Subscription;
using Foundation.ExtProc.Hydra;
using Foundation.Vpn;
using Foundation.Vpn.BandwidthLimit;
using Newtonsoft.Json.Linq;
using Vpn.Client.Services.Bandwidth;
using Vpn.Client.Services.Tests;
using Vpn.Common.Rpc;
using Vpn.Common.Rpc.Faults;
using Xunit;
using BandwidthNotificationData = Vpn.Common.Rpc.BandwidthNotificationData;

namespace Vpn.Service.Tests
{
    /// <summary>
    /// The engine, the connection's counters and the backend (a loopback listener at the address of
    /// quirks.json) as the client sees them through the service; bw-info (quirks.json) is disabled
    /// with a 100 ms timeout, save where a test enables it.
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
            using (var backend = new Listener(47330) { Answer = _ => "{\"result\":{\"Consumed\":600,\"Limit\":1000,\"ResetTimeRemaining\":\"05:00:00\"}}" })
            using (var loopback = new Loopback())
            {
                var statuses = new ConcurrentQueue<BandwidthStatus>();
                var notifications = new ConcurrentQueue<BandwidthNotificationType>();
                loopback.Management.BandwidthStatusChanged += (sender, e) => statuses.Enqueue(e.Value);
                loopback.Management.BandwidthNotification += (sender, e) => notifications.Enqueue(e.Value.NotificationType);

                // The client's bandwidth service, fed by the 24-hour answer, shows the 50% state.
                var answer = await loopback.Service.QueryBandwidthFor24HoursAsync();
                Assert.Equal((600, 1000, false, TimeSpan.FromHours(5)), (answer.Consumed, answer.Limit, answer.IsLimitReached, answer.ResetTimeRemaining));
                using (var client = new ServicesHost())
                {
                    client.Bandwidth.Status = answer;
                    var bandwidth = client.Resolve<IBandwidthService>();
                    Assert.True(ServicesHost.Eventually(() => bandwidth.BandwidthLimitState == BandwidthLimitState.Reached50Limit));
                }

                backend.Answer = _ => "{\"result\":{\"Consumed\":1000,\"Limit\":1000,\"IsLimitReached\":true,\"ResetTimeRemaining\":\"05:00:00\"}}";

                loopback.Management.UpdateUserSettings(new UserSettingsData { VpnProtocol = "Test" });
                await loopback.Service.ConnectAsync("de", "m_ui");
                loopback.Protocol.Connection.Break(new ValueEventArgs<OperationalError>(OperationalError.DcnBlockedBw));

                Assert.True(SpinWait.SpinUntil(() => statuses.Any(x => x.Limit == 1000 && x.IsLimitReached && x.ResetTimeRemaining == TimeSpan.FromHours(5))
                    && notifications.Contains(BandwidthNotificationType.Show100Notification) && notifications.Contains(BandwidthNotificationType.BandwidthLimit), TimeSpan.FromSeconds(5)));
                Assert.Equal(new[] { "/bandwidth", "/bandwidth/limit" }, backend.Requests.Select(x => x.Url.AbsolutePath));
            }
        }

        [Fact]
        public async Task WithBandwidthInfoEnabledPassingHalfAndFourFifthsOfTheLimitReachesTheClientOnceEach()
        {
            var bandwidthInfo = (JObject) typeof(QuirkContainer).GetField("_section", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(Quirks.Instance["sd"]["sections"]["bw-info"]);
            bandwidthInfo["value"]["enable"] = true;
            try
            {
                using (var backend = new Listener(47330) { Answer = _ => "{\"result\":{\"Consumed\":400,\"Limit\":1000}}" })
                using (var loopback = new Loopback())
                {
                    var thresholds = new ConcurrentQueue<BandwidthNotificationData>();
                    loopback.Management.BandwidthNotification += (sender, e) => thresholds.Enqueue(e.Value);
                    loopback.Management.UpdateUserSettings(new UserSettingsData { VpnProtocol = "Test" });

                    await loopback.Service.ConnectAsync("de", "m_ui");
                    Assert.True(SpinWait.SpinUntil(() => backend.Requests.Count == 1, TimeSpan.FromSeconds(5)));
                    Thread.Sleep(300);
                    Assert.Empty(thresholds);
                    loopback.Protocol.Connection.Counters = new VpnConnectionCounters(100, 50);
                    Assert.True(SpinWait.SpinUntil(() => thresholds.Count == 1, TimeSpan.FromSeconds(5)));
                    loopback.Protocol.Connection.Counters = new VpnConnectionCounters(300, 150);
                    Assert.True(SpinWait.SpinUntil(() => thresholds.Count == 2, TimeSpan.FromSeconds(5)));
                    Thread.Sleep(300);

                    Assert.Equal(new[] { (BandwidthNotificationType.BandwidthThreshold, 50, 550L, 1000L), (BandwidthNotificationType.BandwidthThreshold, 80, 850L, 1000L) },
                        thresholds.Select(x => (x.NotificationType, x.Usage, x.Traffic, x.Limit)));
                }
            }
            finally
            {
                bandwidthInfo["value"]["enable"] = false;
            }
        }
    }
}

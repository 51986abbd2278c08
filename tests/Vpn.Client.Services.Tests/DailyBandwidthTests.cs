using Foundation.Vpn.BandwidthLimit;
using Vpn.Client.Services.Bandwidth;
using Xunit;

namespace Vpn.Client.Services.Tests
{
    public class DailyBandwidthTests
    {
        [Fact]
        public void The_consumed_figure_follows_the_traffic_the_service_tells_while_unlimited()
        {
            using (var host = new ServicesHost())
            {
                var daily = host.Resolve<IDailyBandwidthService>();
                Assert.True(ServicesHost.Eventually(() => daily.TrafficLimit == 1000));

                host.Bandwidth.Notify(new BandwidthNotificationData { NotificationType = BandwidthNotificationType.ShowNotificationUnlimited, Traffic = 500 });

                Assert.Equal(500, daily.Consumed);
            }
        }
    }
}

using System;
using System.Threading.Tasks;
using Foundation.Common.Rpc.Subscription;
using Foundation.UnifiedApi;
using Foundation.Vpn.BandwidthLimit;
using Vpn.Client.Services.Bandwidth;
using Vpn.Client.Services.Subscription;
using Xunit;

namespace Vpn.Client.Services.Tests
{
    public class BandwidthTests
    {
        [Fact]
        public void A_free_user_passes_the_daily_thresholds_up_to_the_limit()
        {
            using (var host = new ServicesHost())
            {
                var bandwidth = host.Resolve<IBandwidthService>();
                var daily = host.Resolve<IDailyBandwidthService>();
                Assert.True(ServicesHost.Eventually(() => daily.TrafficLimit == 1000));

                host.Bandwidth.Notify(new BandwidthNotificationData { NotificationType = BandwidthNotificationType.BandwidthThreshold, Usage = 50 });
                Assert.Equal(BandwidthLimitState.Reached50Limit, bandwidth.BandwidthLimitState);
                host.Bandwidth.Notify(new BandwidthNotificationData { NotificationType = BandwidthNotificationType.BandwidthThreshold, Usage = 80 });
                Assert.Equal(BandwidthLimitState.Reached80Limit, bandwidth.BandwidthLimitState);
                host.Bandwidth.Notify(new BandwidthNotificationData { NotificationType = BandwidthNotificationType.Show100Notification, Traffic = 990, Limit = 1000 });
                host.Bandwidth.Notify(new BandwidthNotificationData { NotificationType = BandwidthNotificationType.BandwidthLimit, Limit = 1000, ResetTimeRemaining = TimeSpan.FromHours(5) });

                Assert.Equal(BandwidthLimitState.Reached100Limit, bandwidth.BandwidthLimitState);
                Assert.Equal(1000, daily.Consumed);
            }
        }

        [Fact]
        public void The_limit_is_lifted_when_the_daily_period_resets()
        {
            using (var host = new ServicesHost())
            {
                host.Bandwidth.Status = new BandwidthStatus { Consumed = 1000, Limit = 1000, IsLimitReached = true };
                var bandwidth = host.Resolve<IBandwidthService>();
                var daily = host.Resolve<IDailyBandwidthService>();
                Assert.True(ServicesHost.Eventually(() => bandwidth.BandwidthLimitState == BandwidthLimitState.Reached100Limit && daily.Consumed == 1000));

                host.Bandwidth.Notify(new BandwidthNotificationData { NotificationType = BandwidthNotificationType.BandwidthLimit, Limit = 1000, ResetTimeRemaining = TimeSpan.FromMilliseconds(300) });
                host.Bandwidth.Status = new BandwidthStatus { Consumed = 0, Limit = 1000 };

                Assert.True(ServicesHost.Eventually(() => bandwidth.BandwidthLimitState == BandwidthLimitState.Limited && daily.Consumed == 0));
            }
        }

        [Fact]
        public async Task Only_premium_users_are_unlimited_trial_users_stay_under_the_limit()
        {
            using (var host = new ServicesHost())
            {
                var bandwidth = host.Resolve<IBandwidthService>();
                var user = host.Resolve<IUserService>();
                await host.Backend.SignIn(new SignInInfo { Login = "trial@mail.example", Password = "secret" });
                host.Backend.AddPackage("trial@mail.example", new SubscriptionPackage { ExpirationDate = DateTime.UtcNow.AddDays(7), IsTrial = true });
                await host.Resolve<ISubscriptionService>().UpdateSubscriptionInfo();
                Assert.Equal(UserType.Trial, user.UserType);

                host.Bandwidth.Notify(new BandwidthNotificationData { NotificationType = BandwidthNotificationType.ThrottlingReset });
                Assert.Equal(BandwidthLimitState.Limited, bandwidth.BandwidthLimitState);
                host.Bandwidth.Notify(new BandwidthNotificationData { NotificationType = BandwidthNotificationType.BandwidthLimit, ResetTimeRemaining = TimeSpan.FromHours(5) });
                Assert.Equal(BandwidthLimitState.Reached100Limit, bandwidth.BandwidthLimitState);

                host.Backend.AddPackage("trial@mail.example", new SubscriptionPackage { ExpirationDate = DateTime.UtcNow.AddDays(30) });
                await host.Resolve<ISubscriptionService>().UpdateSubscriptionInfo();
                host.Bandwidth.Notify(new BandwidthNotificationData { NotificationType = BandwidthNotificationType.BandwidthLimit, ResetTimeRemaining = TimeSpan.FromHours(5) });

                Assert.Equal(UserType.Premium, user.UserType);
                Assert.Equal(BandwidthLimitState.Unlimited, bandwidth.BandwidthLimitState);
            }
        }
    }
}

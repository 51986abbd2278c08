using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Foundation.Common.Rpc.Subscription;
using Foundation.UnifiedApi;
using Vpn.Client.Services.Subscription;
using Xunit;

namespace Vpn.Client.Services.Tests
{
    public class SubscriptionTests
    {
        [Fact]
        public async Task A_signed_in_user_is_free_until_the_backend_holds_a_paid_package()
        {
            using (var host = new ServicesHost())
            {
                var subscription = host.Resolve<ISubscriptionService>();
                var user = host.Resolve<IUserService>();
                var changes = new List<string>();
                user.SignedInChanged += (sender, e) => changes.Add("signed in " + e.Value);
                user.UserTypeChanged += (sender, e) => changes.Add("type " + e.Value);
                Assert.Equal(UserType.Free, user.UserType);
                Assert.False(user.SignedIn);

                await host.Backend.SignIn(new SignInInfo { Login = "user@mail.example", Password = "secret" });
                await subscription.UpdateSubscriptionInfo();

                Assert.True(user.SignedIn);
                Assert.Equal(UserType.Free, user.UserType);
                Assert.Equal("user@mail.example", subscription.SubscriptionInfo.Email);

                host.Backend.AddPackage("user@mail.example", new SubscriptionPackage { ExpirationDate = DateTime.UtcNow.AddDays(30) });
                await subscription.UpdateSubscriptionInfo();

                Assert.Equal(UserType.Premium, user.UserType);
                Assert.True(subscription.SubscriptionInfo.IsPremium);
                Assert.Equal("premium", host.GlobalProperties.GetGlobalProperty("user_type"));
                Assert.Equal(new[] { "signed in True", "type Premium" }, changes);
            }
        }

        [Fact]
        public async Task Expired_and_trial_packages_do_not_make_a_user_premium()
        {
            using (var host = new ServicesHost())
            {
                var subscription = host.Resolve<ISubscriptionService>();
                await host.Backend.SignIn(new SignInInfo { Login = "user@mail.example", Password = "secret" });
                host.Backend.AddPackage("user@mail.example", new SubscriptionPackage { ExpirationDate = DateTime.UtcNow.AddDays(-1) });
                await subscription.UpdateSubscriptionInfo();

                Assert.Equal(UserType.Free, subscription.SubscriptionInfo.UserType);

                host.Backend.AddPackage("user@mail.example", new SubscriptionPackage { ExpirationDate = DateTime.UtcNow.AddDays(7), IsTrial = true });
                await subscription.UpdateSubscriptionInfo();

                Assert.Equal(UserType.Trial, host.Resolve<IUserService>().UserType);
                Assert.False(subscription.SubscriptionInfo.IsPremium);
                Assert.Equal("free", host.GlobalProperties.GetGlobalProperty("user_type"));
            }
        }
    }
}

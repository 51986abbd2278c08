using System;
using System.Linq;
using System.Threading.Tasks;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Rpc.Subscription;
using Foundation.UnifiedApi;
using Prism.Regions;
using Velbelor.Client.Interface.Trial;
using Velbelor.Client.Interface.Views;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Services.ApplicationSettings;
using Vpn.Client.Services.Subscription;
using Xunit;
using Table = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG;

namespace Velbelor.Client.Interface.Tests
{
    public class TrialTests
    {
        private static async Task BecomeTrialUser(ClientHost host)
        {
            await host.Backend.SignIn(new SignInInfo { Login = "trial@mail.example", Password = "secret" });
            host.Backend.AddPackage("trial@mail.example", new SubscriptionPackage { ExpirationDate = DateTime.UtcNow.AddDays(7), IsTrial = true });
            await host.Resolve<ISubscriptionService>().UpdateSubscriptionInfo();
        }

        /// <summary>
        /// Records a showing of the opt-in screen where TrialController keeps it (its storage keys
        /// come from the hidden string table, read through the stand-in).
        /// </summary>
        private static void ShownAt(ClientHost host, DateTimeOffset time)
        {
            var record = host.Data.Open(Table.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11684));
            record.Write(Table.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11698), true);
            record.Write(Table.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11718), time);
        }

        [Fact]
        public async Task The_trial_opt_in_shows_to_trial_users_only_and_at_most_once_a_day()
        {
            using (var host = new ClientHost())
            {
                var trial = host.Resolve<ITrialController>();
                Assert.False(trial.NeedToShow());

                await BecomeTrialUser(host);
                Assert.True(ClientHost.Eventually(trial.NeedToShow));

                ShownAt(host, DateTimeOffset.UtcNow.AddHours(-2));
                Assert.False(trial.NeedToShow());
                ShownAt(host, DateTimeOffset.UtcNow.AddHours(-25));
                Assert.True(trial.NeedToShow());
            }
        }

        [Fact]
        public async Task The_trial_carousel_steps_through_its_slides_and_starts_the_trial()
        {
            using (var host = new ClientHost())
            {
                host.Backend.Products = new[]
                {
                    new Foundation.Common.Rpc.Subscription.Product { Id = "trial", Duration = { Months = 1 }, IsOptinTrial = true, LinkToWeb = new Uri("http://127.0.0.1/buy/trial") },
                };
                await host.Resolve<ISubscriptionService>().UpdateSubscriptionConfiguration();
                var carousel = host.Resolve<TrialExpirationViewModel>();
                var click = new UIEventDescription { Action = "Next" };

                carousel.OnNavigatedTo(new NavigationContext(null, new Uri("TutorialView", UriKind.Relative), new NavigationParameters()));
                Assert.True(carousel.IsFirst);
                for (var i = 0; i < 5; i++)
                    carousel.NextCommand.Execute(click);
                Assert.True(carousel.IsLast);
                carousel.PreviousCommand.Execute(click);
                Assert.Equal(3, carousel.SelectedIndex);

                carousel.StartTrialCommand.Execute(click);

                Assert.Equal("trial", carousel.TrialSku);
                Assert.Equal(new[] { new Uri("http://127.0.0.1/buy/trial") }, host.Browser.Opened);
                Assert.Equal("TrialExpired", host.Resolve<IApplicationSettingsService>().PurchaseScreen.Value);
                Assert.Equal(Vpn.Client.Interface.Views.TutorialView.ViewName, host.Navigation.Navigations.Single().View);
            }
        }
    }
}

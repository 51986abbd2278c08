using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Regions;
using Velbelor.Client.Interface.ViewModels;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Services.ApplicationSettings;
using Vpn.Client.Services.Subscription;
using Xunit;

namespace Velbelor.Client.Interface.Tests
{
    public class SubscriptionTests
    {
        private static readonly Foundation.Common.Rpc.Subscription.Product[] Plans =
        {
            new Foundation.Common.Rpc.Subscription.Product { Id = "monthly", Duration = { Months = 1 }, LinkToWeb = new Uri("http://127.0.0.1/buy/monthly") },
            new Foundation.Common.Rpc.Subscription.Product { Id = "annual", Duration = { Months = 12 }, LinkToWeb = new Uri("http://127.0.0.1/buy/annual") },
            new Foundation.Common.Rpc.Subscription.Product { Id = "trial", Duration = { Months = 1 }, IsOptinTrial = true, LinkToWeb = new Uri("http://127.0.0.1/buy/trial") },
        };

        private static NavigationContext With(string notes) =>
            new NavigationContext(null, new Uri("View", UriKind.Relative), new NavigationParameters { { "Notes", notes }, { "Text", notes } });

        [Fact]
        public async Task The_plans_screen_offers_the_monthly_and_annual_plans_the_backend_sells()
        {
            using (var host = new ClientHost())
            {
                var plans = host.Resolve<SubscriptionPlansViewModel>();
                host.Backend.Products = Plans;

                await host.Resolve<ISubscriptionService>().UpdateSubscriptionConfiguration();

                Assert.Equal(("monthly", "annual"), (plans.MonthlyPlan.Id, plans.AnnualPlan.Id));
            }
        }

        [Fact]
        public async Task Starting_the_trial_from_the_opt_in_screen_opens_the_trial_plan_and_goes_on_to_the_dashboard()
        {
            using (var host = new ClientHost())
            {
                host.Backend.Products = Plans;
                await host.Resolve<ISubscriptionService>().UpdateSubscriptionConfiguration();
                host.Resolve<IApplicationSettingsService>().OnboardingShown.Value = true;
                var optIn = host.Resolve<SecondWelcomeViewModel>();
                var changed = new List<string>();
                optIn.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

                optIn.OnNavigatedTo(With("Connect"));
                optIn.StartTrialCommand.Execute(new UIEventDescription { Action = "StartTrial" });

                Assert.Equal("trial", optIn.TrialSku);
                Assert.Contains("TrialSku", changed);
                Assert.Equal(new[] { new Uri("http://127.0.0.1/buy/trial") }, host.Browser.Opened);
                Assert.Equal("SecondSplash", host.Resolve<IApplicationSettingsService>().PurchaseScreen.Value);
                Assert.Equal("DashboardView", host.Navigation.Navigations.Single().View);
            }
        }
    }
}

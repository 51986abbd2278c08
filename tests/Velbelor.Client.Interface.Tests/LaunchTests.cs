using System;
using System.Linq;
using Prism.Regions;
using Velbelor.Client.Interface.Extensions;
using Velbelor.Client.Interface.LaunchStrategy;
using Velbelor.Client.Interface.ViewModels;
using Vpn.Client.Common.Enums;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.Views;
using Xunit;

namespace Velbelor.Client.Interface.Tests
{
    /// <summary>
    /// The launch chain after the shell is shown (showing the shell needs WPF): the framework
    /// check, the privacy policy notice, the onboarding, the dashboard.
    /// </summary>
    public class LaunchTests
    {
        [Fact]
        public void A_start_shows_the_onboarding_once_and_the_dashboard_after_it()
        {
            using (var host = new ClientHost())
            {
                var launch = host.Resolve<IApplicationLaunchStrategy>(VelbelorInterfaceModule.FrameworkLaunchStrategy);

                launch.Execute();
                Assert.True(ClientHost.Eventually(() => host.Navigation.Navigations.Count == 1));
                launch.Execute();
                Assert.True(ClientHost.Eventually(() => host.Navigation.Navigations.Count == 2));

                Assert.Equal(new[] { (ViewPath.BasePath, TutorialView.ViewName), (ViewPath.BasePath, DashboardView.ViewName) },
                    host.Navigation.Navigations.Select(x => (x.Region, x.View)));
            }
        }

        [Fact]
        public void The_framework_update_notice_goes_on_with_the_launch_when_closed()
        {
            using (var host = new ClientHost())
            {
                var goneOn = 0;
                var notice = host.Resolve<UpdateFrameworkNagViewModel>();
                notice.OnNavigatedTo(new NavigationContext(null, new Uri("UpdateFrameworkNagView", UriKind.Relative),
                    NavigationParametersExtensions.Continuing(() => goneOn++)));

                notice.CloseCommand.Execute(new UIEventDescription { Action = "Close" });

                Assert.Equal(1, goneOn);
            }
        }
    }
}

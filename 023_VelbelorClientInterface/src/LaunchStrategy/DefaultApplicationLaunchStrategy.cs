/*
 * Ends a launch sequence by navigating the base view region to the dashboard view, and passes
 * control to no further strategy, so in a chain of launch strategies it can only sit last.
 */
using System.Runtime.CompilerServices;
using Vpn.Client.Common.Enums;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Services;
using Vpn.Client.Services.ApplicationSettings;
using Velbelor.Client.Interface.Views;

namespace Velbelor.Client.Interface.LaunchStrategy
{
    public sealed class DefaultApplicationLaunchStrategy : IApplicationLaunchStrategy
    {
        private readonly INavigationService navigationService;
        private readonly IApplicationSettingsService applicationSettingsService;


        [MethodImpl(MethodImplOptions.NoInlining)]
        public DefaultApplicationLaunchStrategy(INavigationService navigationService, IApplicationSettingsService applicationSettingsService)
        {
            // Each dependency passes through ArgumentNotNull, and the value that call returns is
            // the one stored for the object's lifetime.
            this.navigationService = navigationService.ArgumentNotNull(nameof(navigationService));
            this.applicationSettingsService = applicationSettingsService.ArgumentNotNull(nameof(applicationSettingsService));
        }

        private INavigationService NavigationService
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return navigationService; }
        }

        private IApplicationSettingsService ApplicationSettingsService
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return applicationSettingsService; }
        }

        /// <summary>
        /// Execute needs no state beyond the navigation service and does its work synchronously, so
        /// the dashboard navigation has been requested by the time it returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute()
        {
            // The dashboard view name comes from Vpn.Client.Interface.Views, not from the Velbelor
            // Views namespace imported above.
            NavigationService.Navigate(ViewPath.BasePath, Vpn.Client.Interface.Views.DashboardView.ViewName);
        }
    }
}

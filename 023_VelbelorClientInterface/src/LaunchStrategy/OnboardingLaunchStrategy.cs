/*
 * Shows the tutorial on the first launch and otherwise hands off to the next strategy in a chain.
 * The stored OnboardingShown setting decides the branch: while it is false, Execute sets it to
 * true and navigates the base region to the tutorial view; once it is true, Execute only calls the
 * wrapped strategy, which may be the dashboard default or another link.
 */
using System.Runtime.CompilerServices;
using Vpn.Client.Common.Enums;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Services;
using Vpn.Client.Services.ApplicationSettings;
using Vpn.Client.Interface.Views;
using Prism.Regions;

namespace Velbelor.Client.Interface.LaunchStrategy
{
    public sealed class OnboardingLaunchStrategy : IApplicationLaunchStrategy
    {
        private readonly IApplicationLaunchStrategy nextStrategy;
        private readonly INavigationService navigationService;
        private readonly IApplicationSettingsService applicationSettingsService;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OnboardingLaunchStrategy(IApplicationLaunchStrategy nextStrategy, INavigationService navigationService, IApplicationSettingsService applicationSettingsService)
        {
            this.nextStrategy = nextStrategy.ArgumentNotNull(nameof(nextStrategy));
            this.navigationService = navigationService.ArgumentNotNull(nameof(navigationService));
            this.applicationSettingsService = applicationSettingsService.ArgumentNotNull(nameof(applicationSettingsService));
        }

        private IApplicationLaunchStrategy NextStrategy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return nextStrategy; }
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute()
        {
            if (!ApplicationSettingsService.OnboardingShown.Value)
            {
                // The flag is written before navigating, so the next launch takes the else branch
                // even though this launch never ran the next strategy.
                ApplicationSettingsService.OnboardingShown.Value = true;
                NavigationService.Navigate(ViewPath.BasePath, TutorialView.ViewName);
            }
            else
            {
                // Only this branch continues the chain; on a first launch nothing after this
                // strategy runs.
                NextStrategy.Execute();
            }
        }
    }
}

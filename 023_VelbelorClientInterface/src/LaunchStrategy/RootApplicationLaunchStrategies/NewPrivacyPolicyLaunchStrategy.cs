/*
 * Decides at launch whether to show a notice about a new privacy policy before continuing a
 * strategy chain. Execute awaits the update info from the privacy policy service, compares its
 * three dates with the current UTC time, and either navigates the base region to the notice view
 * or calls the next strategy.
 */
using System;
using System.Runtime.CompilerServices;
using NLog;
using Vpn.Client.Common.Enums;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Extensions;
using Vpn.Client.Interface.Views;
using Vpn.Client.Services.PrivacyPolicyUpdate;
using Prism.Regions;

namespace Velbelor.Client.Interface.LaunchStrategy.RootApplicationLaunchStrategies
{
    internal sealed class NewPrivacyPolicyLaunchStrategy : IApplicationLaunchStrategy
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly IApplicationLaunchStrategy nextStrategy;
        private readonly INavigationService navigationService;
        private readonly IPrivacyPolicyUpdateService privacyPolicyUpdateService;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NewPrivacyPolicyLaunchStrategy(IApplicationLaunchStrategy nextStrategy, INavigationService navigationService, IPrivacyPolicyUpdateService privacyPolicyUpdateService)
        {
            this.nextStrategy = nextStrategy.ArgumentNotNull(nameof(nextStrategy));
            this.navigationService = navigationService.ArgumentNotNull(nameof(navigationService));
            this.privacyPolicyUpdateService = privacyPolicyUpdateService.ArgumentNotNull(nameof(privacyPolicyUpdateService));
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

        private IPrivacyPolicyUpdateService PrivacyPolicyUpdateService
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return privacyPolicyUpdateService; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async void Execute()
        {
            try
            {
                PrivacyPolicyUpdateInfo updateInformation = await PrivacyPolicyUpdateService.QueryPrivacyPolicyUpdateInfo();
                // All three comparisons are strict. Example: enable day 10, effective day 20, last
                // shown day 5, now day 15 gives 15 > 10, 15 < 20 and 5 < 10, so the notice shows;
                // with last shown day 12 the third test fails and the chain continues.
                if (DateTimeOffset.UtcNow > updateInformation.EnableDate
                    && DateTimeOffset.UtcNow < updateInformation.EffectiveDate
                    && updateInformation.LastShownDate < updateInformation.EnableDate)
                {
                    NavigationService.Navigate(ViewPath.BasePath, NewPrivacyPolicyInformationView.ViewName);
                }
                else
                {
                    NextStrategy.Execute();
                }
            }
            catch (Exception exception)
            {
                // Any exception in the try, whether from the query, the navigation or the next
                // strategy, is logged and then the chain continues, so launch is not halted here.
                Logger.Error(exception, "Cannot get update information from the web site.");
                NextStrategy.Execute();
            }
        }
    }
}

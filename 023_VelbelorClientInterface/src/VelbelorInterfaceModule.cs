using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Unity;
using Unity.Injection;
using Velbelor.Client.Interface.LaunchStrategy;
using Velbelor.Client.Interface.LaunchStrategy.RootApplicationLaunchStrategies;
using Velbelor.Client.Interface.Services;
using Velbelor.Client.Interface.Trial;
using Velbelor.Client.Interface.Views;
using Velbelor.Client.Interface.Views.Dialogs;
using Velbelor.Client.Interface.Windows;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Interface.Services;
using Vpn.Client.Services.ApplicationSettings;
using Vpn.Client.Services.PrivacyPolicyUpdate;
using Foundation.Common.Data.Persistence.Registry;
using Prism.Events;

namespace Velbelor.Client.Interface
{
    /// <summary>
    /// The product's screens: the views for region navigation (the main region and the dialog
    /// region), the services the screens share, and the launch chain.
    /// </summary>
    internal sealed class VelbelorInterfaceModule : IModule
    {
        /// <summary>
        /// The name of the whole launch chain; the unnamed <see cref="IApplicationLaunchStrategy"/>
        /// is its rest after the privacy policy notice (onboarding, then the dashboard), which the
        /// notice, the trial screens and the opt-in screen go on with.
        /// </summary>
        public const string RootLaunchStrategy = "Root";

        /// <summary>
        /// The chain from the framework check on (framework check, privacy policy notice, onboarding,
        /// dashboard): what follows showing the shell.
        /// </summary>
        public const string FrameworkLaunchStrategy = "Framework";

        private const string DefaultLaunchStrategy = "Default";
        private const string PrivacyPolicyLaunchStrategy = "PrivacyPolicy";

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            RegisterViews(containerRegistry);
            RegisterServices(containerRegistry);

            // The chain starts by showing the shell.
            containerRegistry.GetContainer().RegisterType<IApplicationLaunchStrategy, ShowMainWindowLaunchStrategy>(RootLaunchStrategy,
                new InjectionConstructor(new ResolvedParameter<IApplicationLaunchStrategy>(FrameworkLaunchStrategy), typeof(IEventAggregator), typeof(Shell)));
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        private static void RegisterViews(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<MainView>();
            containerRegistry.RegisterForNavigation<MainView>(Vpn.Client.Interface.Views.DashboardView.ViewName);
            containerRegistry.RegisterForNavigation<TrialExpirationView>(Vpn.Client.Interface.Views.TutorialView.ViewName);
            containerRegistry.RegisterForNavigation<SplashView>(Vpn.Client.Interface.Views.NewPrivacyPolicyInformationView.ViewName);
            containerRegistry.RegisterForNavigation<MenuView>();
            containerRegistry.RegisterForNavigation<SettingsView>();
            containerRegistry.RegisterForNavigation<ProtocolsView>();
            containerRegistry.RegisterForNavigation<ExcludeDomainsView>();
            containerRegistry.RegisterForNavigation<SelectVirtualLocationView>();
            containerRegistry.RegisterForNavigation<SubscriptionView>();
            containerRegistry.RegisterForNavigation<OptInView>();
            containerRegistry.RegisterForNavigation<AboutView>();
            containerRegistry.RegisterForNavigation<ContactUsView>();
            containerRegistry.RegisterForNavigation<BadRatingView>();
            containerRegistry.RegisterForNavigation<UpdateFrameworkNagView>();

            containerRegistry.RegisterForNavigation<RatingDialog>();
            containerRegistry.RegisterForNavigation<ReconnectDialog>();
            containerRegistry.RegisterForNavigation<SignInDialog>();
            containerRegistry.RegisterForNavigation<SignOutDialog>();
            containerRegistry.RegisterForNavigation<EmailVerificationDialog>();
            containerRegistry.RegisterForNavigation<SecondOptinDialog>();
            containerRegistry.RegisterForNavigation<BandwidthLimitDialog>();
        }

        /// <summary>
        /// The services the screens share and the launch chain after the shell is shown.
        /// </summary>
        internal static void RegisterServices(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IErrorNotificationService, ErrorNotificationService>();
            containerRegistry.RegisterSingleton<ITrialController, TrialController>();

            // Each strategy takes the next one as its first argument.
            var container = containerRegistry.GetContainer();
            container.RegisterType<IApplicationLaunchStrategy, DefaultApplicationLaunchStrategy>(DefaultLaunchStrategy);
            container.RegisterType<IApplicationLaunchStrategy, OnboardingLaunchStrategy>(
                new InjectionConstructor(new ResolvedParameter<IApplicationLaunchStrategy>(DefaultLaunchStrategy), typeof(INavigationService), typeof(IApplicationSettingsService)));
            container.RegisterType<IApplicationLaunchStrategy, NewPrivacyPolicyLaunchStrategy>(PrivacyPolicyLaunchStrategy,
                new InjectionConstructor(new ResolvedParameter<IApplicationLaunchStrategy>(), typeof(INavigationService), typeof(IPrivacyPolicyUpdateService)));
            container.RegisterType<IApplicationLaunchStrategy, UpdateFrameworkNagLaunchStrategy>(FrameworkLaunchStrategy,
                new InjectionConstructor(new ResolvedParameter<IApplicationLaunchStrategy>(PrivacyPolicyLaunchStrategy), typeof(INavigationService), typeof(IRegistryDataContainerFactory)));
        }
    }
}

using System;
using Foundation.Sdk.Features;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Unity;
using Unity.Injection;
using Vpn.Client.Services.Analytics;
using Vpn.Client.Services.ApplicationSettings;
using Vpn.Client.Services.Bandwidth;
using Vpn.Client.Services.Browser;
using Vpn.Client.Services.Configuration;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.FirstRun;
using Vpn.Client.Services.GlobalProperties;
using Vpn.Client.Services.Linking;
using Vpn.Client.Services.Location;
using Vpn.Client.Services.NetworkAvailability;
using Vpn.Client.Services.Power;
using Vpn.Client.Services.PrivacyPolicyUpdate;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.Support;
using Vpn.Client.Services.Tracking;
using Vpn.Client.Services.Tracking.Kochava;
using Vpn.Client.Services.UserIP;
using Vpn.Client.Services.UserSettings;
using Vpn.Client.Services.VirtualLocation;

namespace Vpn.Client.Services
{
    /// <summary>
    /// Prism module of the client services. Every service is one instance for the application, seen
    /// under each of its interfaces; the connection service is decorated by the current-location
    /// service. When initialized, it starts the services that work on their own (state and settings
    /// synchronization with the VPN service, user IP information, global tracking properties,
    /// install tracking).
    /// </summary>
    /// <remarks>
    /// Needs, registered before: the SDK's instances (an SdkModule), IDialogService (DialogsModule),
    /// and from the product IDefaultProductsProvider, IPathCatalog and a KochavaInfo.
    /// </remarks>
    public sealed class ServicesModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var container = containerRegistry.GetContainer();

            RegisterShared<ApplicationSettingsService>(container, typeof(IApplicationSettingsService));
            RegisterShared<UserSettingsService>(container, typeof(IUserSettingsService));
            RegisterShared<SubscriptionService>(container, typeof(ISubscriptionService), typeof(ISubscriptionServiceInternal));
            RegisterShared<UserService>(container, typeof(IUserService));
            RegisterShared<LinkingService>(container, typeof(ILinkingService));

            // The connection service is used only through the current-location decorator.
            container.RegisterSingleton<ConnectionService>();
            container.RegisterSingleton<CurrentLocationService>(new InjectionConstructor(new ResolvedParameter<ConnectionService>()));
            RegisterShared<CurrentLocationService>(container, typeof(IConnectionService), typeof(IConnectionStateInfo), typeof(ICurrentLocationService));
            RegisterShared<ReconnectService>(container, typeof(IReconnectService));
            RegisterShared<ConnectionStateSynchronizationService>(container);
            RegisterShared<NetworkAvailabilityChecker>(container, typeof(INetworkAvailabilityChecker));
            RegisterShared<PowerModeService>(container, typeof(IPowerModeService));

            RegisterShared<BandwidthResetWatcher>(container, typeof(IBandwidthResetWatcher));
            RegisterShared<BandwidthService>(container, typeof(IBandwidthService));
            RegisterShared<SdkDailyBandwidthService>(container, typeof(IDailyBandwidthService));

            RegisterShared<CountryNameResolver>(container, typeof(ICountryNameResolver));
            RegisterShared<VirtualLocationService>(container, typeof(IVirtualLocationService));

            RegisterShared<FirstRunService>(container, typeof(IFirstRunService));
            RegisterShared<PrivacyPolicyUpdateService>(container, typeof(IPrivacyPolicyUpdateService));
            RegisterShared<AnalyticsService>(container, typeof(IAnalyticsService));
            RegisterShared<BrowserService>(container, typeof(IBrowserService));
            RegisterShared<SupportService>(container, typeof(ISupportService));
            RegisterShared<ClientFeatureManager>(container, typeof(IFeatureManager));
            RegisterShared<UserIPInformationService>(container, typeof(IUserIPInformationService));
            RegisterShared<GlobalPropertiesService>(container);
            RegisterShared<UserSettingsSynchronizationService>(container);
            RegisterShared<AppStartTrackingService>(container, typeof(IAppStartTrackingService));
            RegisterShared<KochavaService>(container);
            RegisterShared<KochavaTrackingService>(container);
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            containerProvider.Resolve<ConnectionStateSynchronizationService>().Initialize();
            containerProvider.Resolve<GlobalPropertiesService>().Initialize();
            containerProvider.Resolve<UserIPInformationService>().Initialize();
            containerProvider.Resolve<UserSettingsSynchronizationService>().Initialize();
            containerProvider.Resolve<KochavaTrackingService>().Initialize();
        }

        /// <summary>
        /// Registers <typeparamref name="TService"/> as one instance (unless it is registered
        /// already) and resolves each of <paramref name="services"/> to that instance.
        /// </summary>
        private static void RegisterShared<TService>(IUnityContainer container, params Type[] services)
        {
            if (!container.IsRegistered<TService>())
            {
                container.RegisterSingleton<TService>();
            }

            foreach (var service in services)
            {
                container.RegisterFactory(service, c => c.Resolve<TService>());
            }
        }
    }
}

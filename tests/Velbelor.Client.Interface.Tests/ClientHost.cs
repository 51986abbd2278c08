using System;
using System.Threading;
using Foundation.Backend;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Common.Rpc.Subscription;
using Foundation.Common.Vpn;
using Foundation.Networking.Web;
using Foundation.Rpc.Client;
using Foundation.Sdk;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.VirtualLocations;
using Foundation.Tracking;
using Foundation.Tracking.Distribution.Events;
using Foundation.Update.Tests;
using Foundation.Vpn.BandwidthLimit;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity.Ioc;
using SubscriptionBackend;
using Unity;
using Velbelor.Client.Interface.Product;
using Velbelor.Client.Interface.Services;
using Vpn.Client.Dialogs.Service;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Rpc;
using Vpn.Client.Services;
using Vpn.Client.Services.Analytics;
using Vpn.Client.Services.Browser;
using Vpn.Client.Services.Linking;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.Support;
using Vpn.Client.Services.Tracking.Kochava;

namespace Velbelor.Client.Interface.Tests
{
    /// <summary>
    /// The client's container as the application composes it for the screens: what the SDK would
    /// register (the unpaid backend stand-in and fakes of the VPN service's link, bandwidth,
    /// locations and IP lookup), the product's classes, the client services (ServicesModule) and the
    /// screens' services and launch chain (VelbelorInterfaceModule.RegisterServices). Mono has no
    /// WPF: no type implementing the dialog service loads there, so the screens get none; region
    /// navigation, the browser, device linking, support and analytics (which need WPF, the dialog
    /// service or Google Analytics) are recorded.
    /// </summary>
    public sealed class ClientHost : IDisposable
    {
        public ClientHost()
        {
            var catalog = new ValueProviderCatalog();
            catalog.Register("SubscriptionStatus", Valuable.Create(new SubscriptionStatus { IsAnonymous = true }));
            catalog.Register("SubscriptionConfiguration", Valuable.Create(new SubscriptionConfiguration()));
            catalog.Register("VirtualLocation", Data.CreateSecureValuable("VirtualLocation", VpnLocation.Default.Code));

            Container = new UnityContainerExtension();
            Container.RegisterInstance<IApiClient>(Backend);
            Container.RegisterInstance<IDataContainer>(Data);
            Container.RegisterInstance<IValueProviderCatalog>(catalog);
            Container.RegisterInstance<IServiceManagement>(Vpn);
            Container.RegisterInstance<IServiceCommunication>(new FakeCommunication());
            Container.RegisterInstance<IBandwidthEvents>(Bandwidth);
            Container.RegisterInstance<IBandwidth24HoursService>(Bandwidth);
            Container.RegisterInstance<IServiceConfigurationDiscoverer<VirtualLocationsSettings>>(new FakeLocations());
            Container.RegisterInstance<IIPInformationService>(new FakeIPInformation());
            Container.RegisterInstance(new GlobalPropertiesEventBuilder());
            Container.RegisterInstance<IMetaEventTracker>(Events);
            Container.RegisterInstance<IProductInstance>(Product);
            Container.RegisterInstance<IDataContainerCatalog>(new DataContainers(Data));
            Container.RegisterInstance<IRegistryDataContainerFactory>(Registry);
            Container.RegisterInstance<IPathCatalog>(new Paths());
            Container.RegisterSingleton(typeof(IDefaultProductsProvider), typeof(VelbelorDefaultProductsProvider));
            Container.RegisterInstance(KochavaInfo.NoKochavaTracking());
            Container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            Container.Instance.RegisterFactory(typeof(IDialogService), c => null);
            Container.RegisterInstance<INavigationService>(Navigation);

            var services = new ServicesModule();
            services.RegisterTypes(Container);
            services.OnInitialized(Container);

            Container.RegisterInstance<IBrowserService>(Browser);
            Container.RegisterInstance<ILinkingService>(Linking);
            Container.RegisterInstance<ISupportService>(Support);
            Container.RegisterInstance<IAnalyticsService>(Analytics);
            VelbelorInterfaceModule.RegisterServices(Container);
        }

        public UnityContainerExtension Container { get; }

        public MemoryContainer Data { get; } = new MemoryContainer();

        public SubscriptionBackendClient Backend { get; } = new SubscriptionBackendClient();

        public FakeVpnService Vpn { get; } = new FakeVpnService();

        public FakeBandwidth Bandwidth { get; } = new FakeBandwidth();

        public FakeProduct Product { get; } = new FakeProduct();

        public FakeRegistry Registry { get; } = new FakeRegistry { Release = 528040 };

        public EventRecorder Events { get; } = new EventRecorder();

        public RecordingNavigation Navigation { get; } = new RecordingNavigation();

        public RecordingBrowser Browser { get; } = new RecordingBrowser();

        public RecordingLinking Linking { get; } = new RecordingLinking();

        public RecordingSupport Support { get; } = new RecordingSupport();

        public RecordingAnalytics Analytics { get; } = new RecordingAnalytics();

        public T Resolve<T>() => Container.Resolve<T>();

        public T Resolve<T>(string name) => Container.Resolve<T>(name);

        public void Dispose() => Container.Instance.Dispose();

        /// <summary>
        /// Waits up to 5 s for <paramref name="condition"/>; the services answer on the thread pool.
        /// </summary>
        public static bool Eventually(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                    return false;

                Thread.Sleep(20);
            }

            return true;
        }
    }
}

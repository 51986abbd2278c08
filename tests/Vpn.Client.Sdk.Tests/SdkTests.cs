using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Foundation.Analytics.GA;
using Foundation.Common;
using Foundation.Analytics.GA.Parameters;
using Foundation.Backend;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Common.Events;
using Foundation.Common.Rpc.Subscription;
using Foundation.Composition;
using Foundation.Networking;
using Foundation.Networking.Web;
using Foundation.Premium;
using Foundation.Rpc.Client;
using Foundation.Sdk;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.GoogleAnalytics;
using Foundation.ServiceDiscovery.PropertyOverrides;
using Foundation.ServiceDiscovery.Update;
using Foundation.ServiceDiscovery.VirtualLocations;
using Foundation.Tracking;
using Foundation.Tracking.Distribution.Events;
using Foundation.Vpn.BandwidthLimit;
using Prism.Unity.Ioc;
using Vpn.Client.Rpc;
using Vpn.Common.Rpc;
using Xunit;

namespace Vpn.Client.Sdk.Tests
{
    /// <summary>
    /// The SDK composed as the product's module composes it. The tests share the RPC address, so
    /// they run one after another.
    /// </summary>
    [Collection("rpc")]
    public class SdkTests : IDisposable
    {
        private readonly Listener _listener = new Listener();
        private readonly Product _product = new Product("VelbelorTest" + Guid.NewGuid().ToString("N").Substring(0, 8));
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public SdkTests()
        {
            WindowsOnly.Patch();
            SdkHost.PointAddressesAt(_listener.Endpoint);
        }

        public void Dispose()
        {
            _listener.Dispose();
            SdkHost.DeleteUserKey(_product.PrimaryCanonicalName);
            if (Directory.Exists(_dataPath))
            {
                Directory.Delete(_dataPath, true);
            }
        }

        [Fact]
        public void The_bootstrapper_composes_the_registry_over_the_persisted_values()
        {
            using (var registry = SdkBootstrapper.BuildServiceRegistry(_product, registrar => SdkHost.ProductModules(registrar, _product, _dataPath)))
            {
                var catalog = registry.GetInstance<IValueProviderCatalog>();
                Assert.False(catalog.Get<Bool>("IsTrafficDiverted").Value);
                Assert.Equal(_product.PrimaryCanonicalName.ToLowerInvariant(), catalog.Get<string>("GprTopic").Value);
                Assert.True(catalog.Get<SubscriptionStatus>("SubscriptionStatus").Value.IsAnonymous);
                Assert.False(registry.GetInstance<IUserStatus>().IsPremium);

                ((IValuable<string>) catalog.Get<string>("VirtualLocation")).Value = "DE";
                ((IValuable<SubscriptionStatus>) catalog.Get<SubscriptionStatus>("SubscriptionStatus")).Value = new SubscriptionStatus
                {
                    Login = "user@mail.example",
                    Packages = new[] { new SubscriptionPackage { ExpirationDate = DateTime.UtcNow.AddDays(3) } }
                };
                Assert.True(registry.GetInstance<IUserStatus>().IsPremium);
            }

            using (var container = new RegistryDataContainerFactory().Open(@"HKCU:Software\" + _product.PrimaryCanonicalName, true))
            {
                Assert.True(container.TryRead("VirtualLocation", out string location));
                Assert.Equal("DE", location);
            }

            using (var registry = SdkBootstrapper.BuildServiceRegistry(_product, registrar => SdkHost.ProductModules(registrar, _product, _dataPath)))
            {
                Assert.Equal("DE", registry.GetInstance<IValueProviderCatalog>().Get<string>("VirtualLocation").Value);
                Assert.True(registry.GetInstance<IUserStatus>().IsPremium);
            }
        }

        [Fact]
        public async Task RegisterTypes_hands_the_registry_services_to_the_container()
        {
            var container = new UnityContainerExtension();

            new TestSdkModule(_product, _dataPath).RegisterTypes(container);

            var services = new[]
            {
                typeof(IApiClient), typeof(IDataContainer), typeof(INetworkEvents), typeof(IEventTracker), typeof(IMetaEventTracker),
                typeof(IProductInstance), typeof(IDataContainerCatalog), typeof(IServiceConfigurationDiscoverer<VirtualLocationsSettings>),
                typeof(IServiceConfigurationDiscoverer<UpdateAppConfiguration>), typeof(IRegistryDataContainerFactory),
                typeof(GlobalPropertiesEventBuilder), typeof(IValueProviderCatalog), typeof(IServiceRegistryFinalizer),
                typeof(IBandwidthEvents), typeof(IBandwidth24HoursService), typeof(IServiceCommunication), typeof(IServiceManagement),
                typeof(IGoogleAnalyticsParameters), typeof(IPropertyTrackerFactory), typeof(IAnalyticsHitFactory),
                typeof(IServiceConfigurationDiscoverer<GoogleAnalyticsSettings>), typeof(IEventBus), typeof(IIPInformationService),
                typeof(IServiceConfigurationDiscoverer<ClientOverrides>)
            };
            Assert.All(services, type => Assert.IsAssignableFrom(type, container.Resolve(type)));
            Assert.Same(container.Resolve(typeof(IBandwidthEvents)), container.Resolve(typeof(IBandwidth24HoursService)));
            Assert.Same(container.Resolve(typeof(IProductInstance)), _product);

            await ((IServiceRegistryFinalizer) container.Resolve(typeof(IServiceRegistryFinalizer))).Execute();
        }

        [Fact]
        public async Task The_launcher_brings_the_link_up_and_the_connection_state_reaches_IsTrafficDiverted()
        {
            var service = new VpnService();
            var host = service.Open();
            try
            {
                var container = new UnityContainerExtension();
                new TestSdkModule(_product, _dataPath).RegisterTypes(container);
                var communication = (IServiceCommunication) container.Resolve(typeof(IServiceCommunication));
                var isTrafficDiverted = ((IValueProviderCatalog) container.Resolve(typeof(IValueProviderCatalog))).Get<Bool>("IsTrafficDiverted");

                Assert.True(SdkHost.WaitFor(() => communication.IsEstablished && service.Callback != null));

                service.Callback.OnConnectionStateChanged(ConnectionState.Connected);
                Assert.True(SdkHost.WaitFor(() => isTrafficDiverted.Value));

                service.Callback.OnConnectionStateChanged(ConnectionState.Disconnecting);
                Assert.True(SdkHost.WaitFor(() => !isTrafficDiverted.Value));

                await ((IServiceRegistryFinalizer) container.Resolve(typeof(IServiceRegistryFinalizer))).Execute();
            }
            finally
            {
                host.Abort();
            }
        }

        [Fact]
        public async Task Calls_and_callbacks_travel_over_the_link_feature_keys_included()
        {
            var service = new VpnService();
            var host = service.Open();
            try
            {
                var container = new UnityContainerExtension();
                new TestSdkModule(_product, _dataPath).RegisterTypes(container);
                var management = (IServiceManagement) container.Resolve(typeof(IServiceManagement));
                var changes = new System.Collections.Concurrent.ConcurrentQueue<(FeatureKey, bool)>();
                management.FeatureChanged += (sender, e) => changes.Enqueue(e.Value);
                Assert.True(SdkHost.WaitFor(() => service.Callback != null));

                Assert.True(management.IsFeatureEnabled("kill-switch"));
                Assert.Equal(new[] { "auto" }, management.GetVpnProtocolOptions());
                service.Callback.OnFeatureChanged("kill-switch", true);
                Assert.True(SdkHost.WaitFor(() => changes.TryPeek(out var change) && change == ((FeatureKey) "kill-switch", true)));

                await ((IServiceRegistryFinalizer) container.Resolve(typeof(IServiceRegistryFinalizer))).Execute();
            }
            finally
            {
                host.Abort();
            }
        }

        [Fact]
        public async Task The_finalizer_disposes_the_registry_and_with_it_the_link()
        {
            var service = new VpnService { State = ConnectionState.Connected };
            var host = service.Open();
            try
            {
                var container = new UnityContainerExtension();
                new TestSdkModule(_product, _dataPath).RegisterTypes(container);
                var management = (IServiceManagement) container.Resolve(typeof(IServiceManagement));
                Assert.True(SdkHost.WaitFor(() => service.Callback != null));
                Assert.Equal(ConnectionState.Connected, management.GetConnectionState());

                await ((IServiceRegistryFinalizer) container.Resolve(typeof(IServiceRegistryFinalizer))).Execute();

                Assert.Equal(1, service.Unsubscriptions);
                Assert.Throws<ServiceUnavailableException>(() => management.GetConnectionState());
            }
            finally
            {
                host.Abort();
            }
        }
    }
}

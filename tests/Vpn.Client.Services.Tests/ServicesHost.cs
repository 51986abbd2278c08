using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Backend;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Rpc;
using Foundation.Common.Rpc.Subscription;
using Foundation.Common.Serialization;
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
using Prism.Ioc;
using Prism.Unity.Ioc;
using SubscriptionBackend;
using Vpn.Client.Rpc;
using Vpn.Client.Rpc.Faults;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.Tracking.Kochava;
using Vpn.Common.Rpc;
using Vpn.Common.Rpc.Faults;
using BandwidthNotificationData = Foundation.Vpn.BandwidthLimit.BandwidthNotificationData;
using ConnectionState = Vpn.Common.Rpc.ConnectionState;

namespace Vpn.Client.Services.Tests
{
    /// <summary>
    /// The services as the client composes them: ServicesModule registers and starts them in a
    /// container that holds what the SDK, the dialogs and the product would register (here the
    /// backend stand-in and fakes of the VPN service's link). The client's tests link this file and
    /// add the screens' services (Register, before the module).
    /// </summary>
    public class ServicesHost : IDisposable
    {
        public ServicesHost(MemoryContainer data = null, SubscriptionBackendClient backend = null)
        {
            Data = data ?? new MemoryContainer();
            Backend = backend ?? new SubscriptionBackendClient();

            var catalog = new ValueProviderCatalog();
            catalog.Register("SubscriptionStatus", Valuable.Create(new SubscriptionStatus { IsAnonymous = true }));
            catalog.Register("SubscriptionConfiguration", Valuable.Create(new SubscriptionConfiguration()));
            catalog.Register("VirtualLocation", Data.CreateSecureValuable("VirtualLocation", VpnLocation.Default.Code));

            Container = new UnityContainerExtension();
            Container.RegisterInstance<IApiClient>(Backend);
            Container.RegisterInstance<IDataContainer>(Data);
            Container.RegisterInstance<IValueProviderCatalog>(catalog);
            Container.RegisterInstance<IServiceManagement>(Vpn);
            Container.RegisterInstance<IServiceCommunication>(Communication);
            Container.RegisterInstance<IBandwidthEvents>(Bandwidth);
            Container.RegisterInstance<IBandwidth24HoursService>(Bandwidth);
            Container.RegisterInstance<IServiceConfigurationDiscoverer<VirtualLocationsSettings>>(Locations);
            Container.RegisterInstance<IIPInformationService>(IPInformation);
            Container.RegisterInstance(GlobalProperties);
            Container.RegisterInstance<IMetaEventTracker>(Events);
            Container.RegisterInstance<IProductInstance>(new Product());
            Container.RegisterInstance<IDataContainerCatalog>(new DataContainers(Data));
            Container.RegisterInstance<IPathCatalog>(new Paths());
            Container.RegisterInstance<IDefaultProductsProvider>(new DefaultProducts());
            Container.RegisterInstance(KochavaInfo.NoKochavaTracking());
            Register();

            var module = new ServicesModule();
            module.RegisterTypes(Container);
            module.OnInitialized(Container);
        }

        public UnityContainerExtension Container { get; }

        public MemoryContainer Data { get; }

        public SubscriptionBackendClient Backend { get; }

        public FakeVpnService Vpn { get; } = new FakeVpnService();

        public FakeCommunication Communication { get; } = new FakeCommunication();

        public FakeBandwidth Bandwidth { get; } = new FakeBandwidth();

        public FakeLocations Locations { get; } = new FakeLocations();

        public FakeIPInformation IPInformation { get; } = new FakeIPInformation();

        public GlobalPropertiesEventBuilder GlobalProperties { get; } = new GlobalPropertiesEventBuilder();

        public EventRecorder Events { get; } = new EventRecorder();

        public T Resolve<T>() => Container.Resolve<T>();

        protected virtual void Register()
        {
        }

        public void Dispose()
        {
            Container.Instance.Dispose();
        }

        /// <summary>
        /// Waits up to 5 s for <paramref name="condition"/>; the services answer on the thread pool.
        /// </summary>
        public static bool Eventually(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }

                Thread.Sleep(20);
            }

            return true;
        }
    }

    /// <summary>
    /// The VPN service as the client's link shows it: connecting goes through Connecting to
    /// Connected (or fails with the set fault), disconnecting through Disconnecting to Disconnected;
    /// features are off unless set.
    /// </summary>
    public sealed class FakeVpnService : IServiceManagement
    {
        public event ValueEventHandler<ConnectionState> ConnectionStateChanged;
        public event ValueEventHandler<BandwidthStatus> BandwidthStatusChanged;
        public event ValueEventHandler<Vpn.Common.Rpc.BandwidthNotificationData> BandwidthNotification;
        public event ValueEventHandler<(FeatureKey feature, bool isEnabled)> FeatureChanged;
        public event ValueEventHandler<UserTrafficStatistics[]> UserTrafficChanged;

        public ConcurrentQueue<(string Code, string Reason)> Connects { get; } = new ConcurrentQueue<(string, string)>();

        public ConcurrentQueue<string> Disconnects { get; } = new ConcurrentQueue<string>();

        public ConcurrentQueue<UserSettingsData> Settings { get; } = new ConcurrentQueue<UserSettingsData>();

        /// <summary>
        /// When set, connecting fails with this fault.
        /// </summary>
        public ConnectionFailedState? Fault { get; set; }

        public HashSet<FeatureKey> Features { get; } = new HashSet<FeatureKey>();

        public ConnectionState State { get; set; }

        public ConnectionState GetConnectionState() => State;

        public Task ConnectAsync(string locationCode, string reason)
        {
            Connects.Enqueue((locationCode, reason));
            Raise(ConnectionState.Connecting);
            if (Fault.HasValue)
            {
                Raise(ConnectionState.Disconnected);
                throw new VpnConnectionFaultException(new VpnConnectionFault { FaultType = Fault.Value });
            }

            Raise(ConnectionState.Connected);
            return Task.CompletedTask;
        }

        public Task DisconnectAsync(string reason)
        {
            Disconnects.Enqueue(reason);
            Raise(ConnectionState.Disconnecting);
            Raise(ConnectionState.Disconnected);
            return Task.CompletedTask;
        }

        public bool IsFeatureEnabled(FeatureKey featureKey) => Features.Contains(featureKey);

        public string[] GetVpnProtocolOptions() => new[] { "auto" };

        public void UpdateUserSettings(UserSettingsData settings) => Settings.Enqueue(settings);

        public UserTrafficStatistics[] GetTrafficStatistics() => new UserTrafficStatistics[0];

        public Task<BandwidthStatus> QueryBandwidthFor24HoursAsync() => Task.FromResult(new BandwidthStatus());

        public void Raise(ConnectionState state)
        {
            State = state;
            ConnectionStateChanged?.Invoke(this, new ValueEventArgs<ConnectionState>(state));
        }

        /// <summary>
        /// Goes through <paramref name="states"/> on the thread pool, as the service's callbacks
        /// arrive. A screen handler that needs WPF (a dialog) fails there under Mono and ends that
        /// round of the event, as it would end a callback; the returned task ends either way.
        /// </summary>
        public Task Switch(params ConnectionState[] states) =>
            Task.Run(() => Array.ForEach(states, Raise)).ContinueWith(task => task.Exception);
    }

    public sealed class FakeCommunication : IServiceCommunication
    {
        public bool IsEstablished { get; set; } = true;

        public event EventHandler Establish;

        public event EventHandler<DropEventArgs> Drop;

        public void RaiseEstablish() => Establish?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The SDK's bandwidth events and 24-hour query: the query answers <see cref="Status"/>.
    /// </summary>
    public sealed class FakeBandwidth : IBandwidthEvents, IBandwidth24HoursService
    {
        public event ValueEventHandler<BandwidthNotificationData> BandwidthNotification;
        public event ValueEventHandler<BandwidthStatus> BandwidthStatusChanged;

        public BandwidthStatus Status { get; set; } = new BandwidthStatus { Consumed = 0, Limit = 1000 };

        public bool IsEnabled => true;

        public Task<BandwidthStatus> QueryBandwidthFor24Hours(CancellationToken token = default) => Task.FromResult(Status);

        public Task<BandwidthStatus> SubmitBandwidthLimitReached(CancellationToken token) => Task.FromResult(Status);

        public void Notify(BandwidthNotificationData data) =>
            BandwidthNotification?.Invoke(this, new ValueEventArgs<BandwidthNotificationData>(data));
    }

    /// <summary>
    /// Service discovery of the virtual locations: the default configuration is the list it holds.
    /// </summary>
    public sealed class FakeLocations : IServiceConfigurationDiscoverer<VirtualLocationsSettings>
    {
        public FakeLocations()
        {
            DefaultConfiguration = Parse("[{\"code\":\"DE\",\"available\":true},{\"code\":\"OP\",\"available\":true}," +
                                         "{\"code\":\"FR\",\"available\":true,\"sublocations\":[{\"code\":\"FRPAR\",\"available\":true}]}," +
                                         "{\"code\":\"GB\",\"available\":true},{\"code\":\"AT\",\"available\":true},{\"code\":\"US\",\"available\":true}]");
        }

        public event EventHandler<ValueEventArgs<VirtualLocationsSettings>> ConfigurationChanged;

        public VirtualLocationsSettings DefaultConfiguration { get; }

        public Task<VirtualLocationsSettings> QueryConfigurationAsync(VpnLocation location, CancellationToken cancellationToken) =>
            Task.FromResult(DefaultConfiguration);

        public static VirtualLocationsSettings Parse(string locations) =>
            ObjectFormatter.FromJson<VirtualLocationsSettings>("{\"location_list\":" + locations + "}");
    }

    public sealed class FakeIPInformation : IIPInformationService
    {
        public int Queries;

        public Task<IIPInformation> GetIPInformationAsync(CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref Queries);
            return Task.FromResult<IIPInformation>(new IPInformation());
        }

        private sealed class IPInformation : IIPInformation
        {
            public IPAddress Address => IPAddress.Loopback;
            public string InternetServiceProvider => "isp";
            public string CountryCode => "DE";
        }
    }

    public sealed class EventRecorder : IMetaEventTracker
    {
        public ConcurrentQueue<object> Events { get; } = new ConcurrentQueue<object>();

        public void Track<TEvent>(TEvent instance) where TEvent : class, IMetaEvent<TEvent> => Events.Enqueue(instance);
    }

    public sealed class DataContainers : IDataContainerCatalog
    {
        public DataContainers(IDataContainer data)
        {
            UserDataContainer = data;
            SystemDataContainer = data.Open("system");
        }

        public IDataContainer UserDataContainer { get; }

        public IDataContainer SystemDataContainer { get; }
    }

    public sealed class Paths : IPathCatalog
    {
        public string ApplicationCommonDataPath { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "velbelor-tests-" + Guid.NewGuid().ToString("N"));

        public string WriteRootCommonDataPath => ApplicationCommonDataPath;
    }

    public sealed class DefaultProducts : IDefaultProductsProvider
    {
        public IReadOnlyCollection<ProductInfo> GetDefaultProducts() => new[] { new ProductInfo { Id = "monthly", DurationMonths = 1 } };
    }
}

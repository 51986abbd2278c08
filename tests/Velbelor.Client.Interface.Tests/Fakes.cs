using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Common.Rpc;
using Foundation.Common.Rpc.Subscription;
using Foundation.Common.Serialization;
using Foundation.Common.Vpn;
using Foundation.Networking.Web;
using Foundation.Rpc.Client;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.VirtualLocations;
using Foundation.Sdk;
using Foundation.Tracking;
using Foundation.Update.Tests;
using Foundation.Vpn.BandwidthLimit;
using Prism.Regions;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Rpc;
using Vpn.Client.Rpc.Faults;
using Vpn.Client.Services.Analytics;
using Vpn.Client.Services.Browser;
using Vpn.Client.Services.Linking;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.Support;
using Vpn.Common.Rpc;
using Vpn.Common.Rpc.Faults;
using BandwidthNotificationData = Foundation.Vpn.BandwidthLimit.BandwidthNotificationData;
using ConnectionState = Vpn.Common.Rpc.ConnectionState;

namespace Velbelor.Client.Interface.Tests
{
    /// <summary>
    /// The VPN service as the client's link shows it: connecting goes through Connecting to
    /// Connected, disconnecting through Disconnecting to Disconnected; features are off unless set.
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

        public HashSet<FeatureKey> Features { get; } = new HashSet<FeatureKey>();

        public string[] Protocols { get; set; } = { "auto" };

        public ConnectionState State { get; private set; }

        public ConnectionState GetConnectionState() => State;

        public Task ConnectAsync(string locationCode, string reason)
        {
            Connects.Enqueue((locationCode, reason));
            Switch(ConnectionState.Connecting, ConnectionState.Connected);
            return Task.CompletedTask;
        }

        public Task DisconnectAsync(string reason)
        {
            Disconnects.Enqueue(reason);
            Switch(ConnectionState.Disconnecting, ConnectionState.Disconnected);
            return Task.CompletedTask;
        }

        public bool IsFeatureEnabled(FeatureKey featureKey) => Features.Contains(featureKey);

        public string[] GetVpnProtocolOptions() => Protocols;

        public void UpdateUserSettings(UserSettingsData settings) => Settings.Enqueue(settings);

        public UserTrafficStatistics[] GetTrafficStatistics() => new UserTrafficStatistics[0];

        public Task<BandwidthStatus> QueryBandwidthFor24HoursAsync() => Task.FromResult(new BandwidthStatus());

        public ConcurrentQueue<UserSettingsData> Settings { get; } = new ConcurrentQueue<UserSettingsData>();

        /// <summary>
        /// Goes through <paramref name="states"/> on the thread pool, as the service's callbacks
        /// arrive. A screen handler that needs WPF (a dialog) fails there under Mono and ends that
        /// round of the event, as it would end a callback; the returned task ends either way.
        /// </summary>
        public Task Switch(params ConnectionState[] states)
        {
            return Task.Run(() =>
            {
                foreach (var state in states)
                {
                    State = state;
                    ConnectionStateChanged?.Invoke(this, new ValueEventArgs<ConnectionState>(state));
                }
            }).ContinueWith(task => task.Exception);
        }
    }

    public sealed class FakeCommunication : IServiceCommunication
    {
        public bool IsEstablished { get; set; } = true;

        public event EventHandler Establish;

        public event EventHandler<DropEventArgs> Drop;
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
    /// Service discovery of the virtual locations: the optimal location, two countries and one
    /// with a city.
    /// </summary>
    public sealed class FakeLocations : IServiceConfigurationDiscoverer<VirtualLocationsSettings>
    {
        public event EventHandler<ValueEventArgs<VirtualLocationsSettings>> ConfigurationChanged;

        public VirtualLocationsSettings DefaultConfiguration { get; } = ObjectFormatter.FromJson<VirtualLocationsSettings>(
            "{\"location_list\":[{\"code\":\"OP\",\"available\":true},{\"code\":\"DE\",\"available\":true}," +
            "{\"code\":\"FR\",\"available\":true,\"sublocations\":[{\"code\":\"FRPAR\",\"available\":true}]},{\"code\":\"US\",\"available\":true}]}");

        public Task<VirtualLocationsSettings> QueryConfigurationAsync(VpnLocation location, CancellationToken cancellationToken) =>
            Task.FromResult(DefaultConfiguration);
    }

    public sealed class FakeIPInformation : IIPInformationService
    {
        public Task<IIPInformation> GetIPInformationAsync(CancellationToken cancellationToken) =>
            Task.FromResult<IIPInformation>(new IPInformation());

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

    public sealed class FakeProduct : IProductInstance
    {
        public string PrimaryCanonicalName => "Velbelor";
        public string FullImageName => "velbelor.exe";
        public string DisplayName => "Velbelor";
        public ICollection<string> AlternativeCanonicalNames { get; } = new string[0];
        public string Brand => "Velbelor";
        public Version Version { get; set; } = new Version(2, 3, 4);
        public int Release => 5;
        public string PackageId => "2.3.4-velbelor-5";
        public IValueProvider<string> Channel { get; } = ValueProvider.Create("stable");
        public IValueProvider<string> ServiceDiscoveryChannel { get; } = ValueProvider.Create("stable");
        public IValueProvider<string> Tag { get; } = ValueProvider.Create("tag");
        public IValueProvider<string> DeviceHash { get; } = ValueProvider.Create("hash-1");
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

    /// <summary>
    /// The registry as the framework check reads it: the .NET release number it holds, if any.
    /// </summary>
    public sealed class FakeRegistry : IRegistryDataContainerFactory
    {
        public int? Release { get; set; }

        public IRegistryDataContainer Open(string name, bool readOnly = false)
        {
            var container = new MemoryContainer();
            if (Release.HasValue)
                container.TryWrite("Release", Release.Value);
            return new Key(container);
        }

        private sealed class Key : IRegistryDataContainer
        {
            private readonly IDataContainer _data;

            public Key(IDataContainer data) => _data = data;

            public bool TryRead<T>(string key, out T value) => _data.TryRead(key, out value);

            public bool TryWrite<T>(string key, T value) => _data.TryWrite(key, value);

            public IDataContainer Open(string name) => _data.Open(name);

            public void Dispose()
            {
            }
        }
    }

    public sealed class RecordingNavigation : INavigationService
    {
        public ConcurrentQueue<(string Region, string View, NavigationParameters Parameters)> Navigations { get; } =
            new ConcurrentQueue<(string, string, NavigationParameters)>();

        public void Navigate(string regionName, string viewName) => Navigate(regionName, viewName, null);

        public void Navigate(string regionName, string viewName, NavigationParameters parameters) =>
            Navigations.Enqueue((regionName, viewName, parameters));

        public bool CanNavigateTo(string regionName) => true;

        public void GoBack(string regionName) => Navigations.Enqueue((regionName, "<back>", null));
    }

    public sealed class RecordingBrowser : IBrowserService
    {
        public ConcurrentQueue<Uri> Opened { get; } = new ConcurrentQueue<Uri>();

        public void OpenUrl(Uri url) => Opened.Enqueue(url);
    }

    public sealed class RecordingLinking : ILinkingService
    {
        public ConcurrentQueue<string> Links { get; } = new ConcurrentQueue<string>();

        public Task<SubscriptionInfo> SignIn(string email, string password) => throw new NotSupportedException();

        public Task LinkDevice(string email, Action<string> trackingAction)
        {
            Links.Enqueue(email);
            return Task.CompletedTask;
        }

        public Task UnlinkDevice() => Task.CompletedTask;
    }

    public sealed class RecordingSupport : ISupportService
    {
        public int Emails;
        public int Contacts;

        public void SendEmail() => Emails++;

        public void ContactSupport() => Contacts++;
    }

    public sealed class RecordingAnalytics : IAnalyticsService
    {
        public ConcurrentQueue<string> Screens { get; } = new ConcurrentQueue<string>();

        public void ScreenView(string screenName) => Screens.Enqueue(screenName);
    }
}

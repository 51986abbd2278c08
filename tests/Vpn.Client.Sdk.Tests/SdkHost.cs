using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Rpc;
using Foundation.Common.Rpc.Subscription;
using Foundation.Composition;
using Foundation.Networking.Web;
using Foundation.Sdk;
using Foundation.Sdk.Composition;
using Foundation.ServiceDiscovery;
using Microsoft.Win32;
using Vpn.Client.Sdk.Management;
using Vpn.Common.Rpc;
using Vpn.Common.Sdk.Analytics;

namespace Vpn.Client.Sdk.Tests
{
    public sealed class PathCatalog : IPathCatalog
    {
        public PathCatalog(string path) => ApplicationCommonDataPath = WriteRootCommonDataPath = path;
        public string ApplicationCommonDataPath { get; }
        public string WriteRootCommonDataPath { get; }
    }

    public sealed class ServiceNameInfo : IServiceNameInfo
    {
        public ServiceNameInfo(string name) => ServiceName = ServiceNameHelper.FormatServiceName(name, new Version(2, 3, 4, 5));
        public string ServiceName { get; }
        public string ServiceExecutableName => "velbelorsvc";
    }

    public sealed class AnalyticsInfo : IAnalyticsInfo
    {
        public string TrackingId => string.Empty;
    }

    /// <summary>
    /// The test's VPN service: it answers the client's calls from its own state and keeps the
    /// callback of the session that subscribed last.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class VpnService : IServiceManagementChannel
    {
        public ConnectionState State { get; set; }
        public IServiceManagementCallback Callback { get; private set; }
        public int Subscriptions;
        public int Unsubscriptions;

        public void SubscribeToEvents()
        {
            Callback = OperationContext.Current.GetCallbackChannel<IServiceManagementCallback>();
            Interlocked.Increment(ref Subscriptions);
        }

        public void UnsubscribeFromEvents() => Interlocked.Increment(ref Unsubscriptions);

        public ConnectionState GetConnectionState() => State;

        public Task ConnectAsync(string locationCode, string reason) => Task.CompletedTask;

        public Task DisconnectAsync(string reason) => Task.CompletedTask;

        public bool IsFeatureEnabled(FeatureKey featureKey) => featureKey == "kill-switch";

        public string[] GetVpnProtocolOptions() => new[] { "auto" };

        public void UpdateUserSettings(UserSettingsData settings)
        {
        }

        public UserTrafficStatistics[] GetTrafficStatistics() => new UserTrafficStatistics[0];

        public Task<BandwidthStatus> QueryBandwidthFor24HoursAsync() => Task.FromResult(new BandwidthStatus());

        /// <summary>
        /// Hosts the service over NetTcp at the address that quirks.json gives the client.
        /// </summary>
        public ServiceHost Open()
        {
            var host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(IServiceManagementChannel), new NetTcpBinding(SecurityMode.None),
                SdkHost.RpcAddress);
            host.Open();
            return host;
        }
    }

    /// <summary>
    /// The product's module as the tests make it.
    /// </summary>
    public sealed class TestSdkModule : SdkModule
    {
        private readonly Product _product;
        private readonly string _dataPath;

        public TestSdkModule(Product product, string dataPath)
        {
            _product = product;
            _dataPath = dataPath;
        }

        protected override IStaticProductInfo Product => _product;

        protected override IEnumerable<ICompositionModule> GetAdditionalSdkModules(IValueProviderRegistrar valueProviderRegistrar) =>
            SdkHost.ProductModules(valueProviderRegistrar, _product, _dataPath);
    }

    public static class SdkHost
    {
        public static readonly Uri RpcAddress = new Uri("net.tcp://127.0.0.1:47311/VelbelorTest/ServiceManagement");

        /// <summary>
        /// The registrations the product adds to the SDK's, and the value the backend's client
        /// reads to choose its direct endpoint (its name is a hidden string of 024, kept there as its
        /// member's name), which no part of the SDK registers.
        /// </summary>
        public static IEnumerable<ICompositionModule> ProductModules(IValueProviderRegistrar registrar, Product product, string dataPath)
        {
            registrar.Register("UseDirectEndpointPropertyName", Valuable.Create(Bool.False));

            yield return ServiceModule.Create(x =>
            {
                x.RegisterInstance<IProductInstance>(product);
                x.RegisterInstance<IPathCatalog>(new PathCatalog(dataPath));
                x.RegisterInstance<IServiceNameInfo>(new ServiceNameInfo(product.PrimaryCanonicalName));
                x.RegisterInstance<IAnalyticsInfo>(new AnalyticsInfo());
            });
        }

        /// <summary>
        /// Points the embedded service discovery, API and GPR addresses at <paramref name="endpoint"/>.
        /// </summary>
        public static void PointAddressesAt(Uri endpoint)
        {
            var resource = typeof(IServiceConfigurationDiscoverer<>).Assembly
                .GetType("Foundation.ServiceDiscovery.Internal.Embedded.ServiceDiscoveryResource");
            foreach (var name in new[] { "ServiceDiscoveryEndpoints", "UnifiedApiDirectEndpoints", "UnifiedApiBypassEndpoints", "GprDirectEndpoints" })
            {
                var addresses = (Uri[]) resource.GetField(name).GetValue(null);
                for (var i = 0; i < addresses.Length; i++)
                {
                    addresses[i] = new Uri(endpoint, name + "/");
                }
            }
        }

        public static void DeleteUserKey(string name) => Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + name, false);

        /// <summary>
        /// Waits up to five seconds for the condition.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }

                Thread.Sleep(50);
            }

            return true;
        }
    }
}

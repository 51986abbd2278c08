using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common.Data;
using Foundation.Common.Networking;
using Foundation.Composition;
using Foundation.Composition.SimpleInjector;
using Foundation.Sdk;
using Foundation.Sdk.Composition;
using Foundation.ServiceDiscovery;
using Foundation.Vpn;
using Vpn.Client.Rpc;
using Vpn.Common.Rpc;
using Xunit;

// One service host at a time: they share the loopback port of quirks.json.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Vpn.Service.Tests
{
    /// <summary>
    /// The service started as the client's launcher starts it (its composition with the test protocol
    /// added), and the client's IServiceManagement composed from Vpn.Client.Rpc over the NetTcp
    /// address of quirks.json. The service discovery and tracking addresses point at a loopback
    /// listener that answers 404.
    /// </summary>
    public sealed class Loopback : IDisposable
    {
        private static readonly Listener Listener = PointAddressesAtListener();

        private readonly IServiceRegistry _client;

        public Loopback()
        {
            WindowsOnly.Patch();
            ReadyEventName = "VpnServiceTest-ready-" + Guid.NewGuid().ToString("N");
            StopEventName = "VpnServiceTest-stop-" + Guid.NewGuid().ToString("N");
            var arguments = ServiceArguments.Parse(new[] { "--ready", ReadyEventName, "--stop", StopEventName, "--sid", "S-1-5-21-1-2-3-1001" });
            DataPath = Path.Combine(Path.GetTempPath(), "VpnServiceTest-" + Guid.NewGuid().ToString("N"));
            Runner = ServiceRunner.Start(arguments, new ServiceProduct(DataPath),
                ServiceModule.Create(x => x.AppendToSingletonCollection<IVpnProtocol, TestProtocol>()));

            _client = Compositor.Create("client")
                .AddModule(ServiceModule.Create(x => x.RegisterInstance<IStaticProductInfo>(new ClientProduct())))
                .AddModule(new RpcCommonModule())
                .AddModule(new ServiceManagementModule())
                .Build();
            Management = _client.GetInstance<IServiceManagement>();
            Management.ConnectionStateChanged += (sender, e) => States.Enqueue(e.Value);
        }

        public string DataPath { get; }

        public string ReadyEventName { get; }

        public string StopEventName { get; }

        internal ServiceRunner Runner { get; }

        public IServiceManagement Management { get; }

        /// <summary>
        /// The states the client's callback received.
        /// </summary>
        public ConcurrentQueue<ConnectionState> States { get; } = new ConcurrentQueue<ConnectionState>();

        internal ServiceManagement Service => Runner.Registry.GetInstance<ServiceManagement>();

        public TestProtocol Protocol => Runner.Registry.GetAllInstances(typeof(IVpnProtocol)).OfType<TestProtocol>().Single();

        public T Get<T>() where T : class => Runner.Registry.GetInstance<T>();

        public bool Value(string name)
        {
            return Get<IValueProviderCatalog>().Get<Bool>(name).Value;
        }

        /// <summary>
        /// Waits up to five seconds for the client to have received exactly these states.
        /// </summary>
        public bool Received(params ConnectionState[] states)
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!States.SequenceEqual(states))
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }

                Thread.Sleep(20);
            }

            return true;
        }

        public void Dispose()
        {
            _client.Dispose();
            Runner.Dispose();
            if (Directory.Exists(DataPath))
            {
                Directory.Delete(DataPath, true);
            }
        }

        private static Listener PointAddressesAtListener()
        {
            var listener = new Listener();
            var resource = typeof(IServiceConfigurationDiscoverer<>).Assembly
                .GetType("Foundation.ServiceDiscovery.Internal.Embedded.ServiceDiscoveryResource");
            foreach (var name in new[] { "ServiceDiscoveryEndpoints", "GprDirectEndpoints" })
            {
                var addresses = (Uri[]) resource.GetField(name).GetValue(null);
                for (var i = 0; i < addresses.Length; i++)
                {
                    addresses[i] = new Uri(listener.Endpoint, name + "/");
                }
            }

            return listener;
        }

        private sealed class ClientProduct : IStaticProductInfo
        {
            public string PrimaryCanonicalName => string.Empty;
        }
    }

    /// <summary>
    /// The VPN engine of the tests: keeps the options it was asked to connect with, and connects,
    /// fails with <see cref="Failure"/>, or waits for cancellation while <see cref="Hang"/> is set.
    /// </summary>
    public sealed class TestProtocol : IVpnProtocol
    {
        public string Name => "Test";

        public Exception Failure { get; set; }

        public bool Hang { get; set; }

        public ManualResetEventSlim Started { get; } = new ManualResetEventSlim();

        public bool WasCanceled { get; private set; }

        public VpnOptions Options { get; private set; }

        public TestConnection Connection { get; private set; }

        public Task<IReadOnlyCollection<NetworkAdapter>> GetSupportedNetworkAdaptersAsync()
        {
            return Task.FromResult<IReadOnlyCollection<NetworkAdapter>>(new NetworkAdapter[0]);
        }

        public Task<IVpnConnectionAttemptInfo> CreateConnectionAttemptAsync(VpnOptions options, ConnectionReportProperties reportProperties, IEnumerable<NetworkAdapter> adaptersToUse)
        {
            return Task.FromResult<IVpnConnectionAttemptInfo>(new Attempt(options, adaptersToUse.ToArray()));
        }

        public async Task<IVpnConnection> ConnectAsync(IVpnConnectionAttemptInfo connectionAttemptInfo, IVpnConnectionLogConsumer connectionLogConsumer, CancellationToken cancellationToken)
        {
            Options = connectionAttemptInfo.Options;
            Started.Set();
            if (Failure != null)
            {
                throw Failure;
            }

            if (Hang)
            {
                try
                {
                    await Task.Delay(Timeout.Infinite, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    WasCanceled = true;
                    throw;
                }
            }

            return Connection = new TestConnection();
        }

        private sealed class Attempt : IVpnConnectionAttemptInfo
        {
            public Attempt(VpnOptions options, IReadOnlyCollection<NetworkAdapter> adapters)
            {
                Options = options;
                NetworkAdapters = adapters;
            }

            public VpnOptions Options { get; }
            public string Protocol => "Test";
            public VpnConnectionProperties Properties { get; } = new VpnConnectionProperties();
            public DynamicBag Configuration { get; } = new DynamicBag();
            public bool UnifiedSd => false;
            public IReadOnlyCollection<NetworkAdapter> NetworkAdapters { get; }
        }
    }

    public sealed class TestConnection : IVpnConnection
    {
        public event EventHandler ConnectionBroken;

        public IVpnConnectionInfo ConnectionInfo => null;

        public bool IsDisposed { get; private set; }

        public VpnConnectionCounters Counters { get; set; }

        public VpnConnectionCounters GetStatistics() => Counters;

        public void Break(EventArgs e = null) => ConnectionBroken?.Invoke(this, e ?? EventArgs.Empty);

        public void Dispose() => IsDisposed = true;
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Rpc;
using Foundation.Common.Rpc.Subscription;
using Foundation.Rpc.Client;
using Vpn.Client.Rpc;
using Vpn.Client.Sdk.Management;
using Vpn.Common.Rpc;
using Xunit;

namespace Vpn.Client.Sdk.Tests
{
    internal sealed class Communication : IServiceCommunication
    {
        public bool IsEstablished { get; set; }
        public event EventHandler Establish;
        public event EventHandler<DropEventArgs> Drop;
        public void RaiseEstablish() => Establish?.Invoke(this, EventArgs.Empty);
        public void RaiseDrop() => Drop?.Invoke(this, new DropEventArgs(true));
    }

    internal sealed class Launcher : IServiceLauncher
    {
        public int Launches;
        public int Stops;
        public int LaunchesAtStop = -1;

        public Task<bool> Launch()
        {
            Interlocked.Increment(ref Launches);
            return Task.FromResult(false);
        }

        public bool Stop()
        {
            LaunchesAtStop = Launches;
            Interlocked.Increment(ref Stops);
            return true;
        }
    }

    /// <summary>
    /// A service that cannot be reached: each call fails as the RPC client fails it.
    /// </summary>
    internal sealed class UnreachableService : IServiceManagement
    {
        public int StateQueries;
        public event ValueEventHandler<UserTrafficStatistics[]> UserTrafficChanged;
        public event ValueEventHandler<ConnectionState> ConnectionStateChanged;
        public event ValueEventHandler<BandwidthStatus> BandwidthStatusChanged;
        public event ValueEventHandler<BandwidthNotificationData> BandwidthNotification;
        public event ValueEventHandler<(FeatureKey feature, bool isEnabled)> FeatureChanged;

        public void RaiseConnectionStateChanged(ConnectionState state) => ConnectionStateChanged.SafeEmit(this, state);

        public ConnectionState GetConnectionState()
        {
            Interlocked.Increment(ref StateQueries);
            throw new ServiceUnavailableException("No service.");
        }

        public Task ConnectAsync(string locationCode, string reason) => throw new ServiceUnavailableException("No service.");
        public Task DisconnectAsync(string reason) => throw new ServiceUnavailableException("No service.");
        public bool IsFeatureEnabled(FeatureKey featureKey) => throw new ServiceUnavailableException("No service.");
        public string[] GetVpnProtocolOptions() => throw new ServiceUnavailableException("No service.");
        public void UpdateUserSettings(UserSettingsData settings) => throw new ServiceUnavailableException("No service.");
        public UserTrafficStatistics[] GetTrafficStatistics() => throw new ServiceUnavailableException("No service.");
        public Task<BandwidthStatus> QueryBandwidthFor24HoursAsync() => throw new ServiceUnavailableException("No service.");
    }

    public class LauncherTests
    {
        private readonly Communication _communication = new Communication();
        private readonly Launcher _launcher = new Launcher();
        private readonly UnreachableService _service = new UnreachableService();

        private static bool StaysAt(Func<int> count)
        {
            var before = count();
            Thread.Sleep(1200);
            return count() == before;
        }

        [Fact]
        public async Task The_service_is_launched_again_until_the_link_is_up_and_stopped_at_disposal()
        {
            var launcherService = new ServiceLauncherService(_communication, _launcher, _service);
            launcherService.Initialize();

            Assert.True(SdkHost.WaitFor(() => _launcher.Launches >= 2 && _service.StateQueries >= 2));

            _communication.IsEstablished = true;
            Assert.True(StaysAt(() => _launcher.Launches));

            await launcherService.DisposeAsync();
            Assert.Equal(1, _launcher.Stops);
        }

        [Fact]
        public async Task Establish_ends_the_launching_and_a_drop_starts_it_again()
        {
            var launcherService = new ServiceLauncherService(_communication, _launcher, _service);
            launcherService.Initialize();
            Assert.True(SdkHost.WaitFor(() => _launcher.Launches >= 1));

            _communication.RaiseEstablish();
            Assert.True(StaysAt(() => _launcher.Launches));

            var launches = _launcher.Launches;
            _communication.RaiseDrop();
            Assert.True(SdkHost.WaitFor(() => _launcher.Launches > launches));

            await launcherService.DisposeAsync();
            Assert.True(StaysAt(() => _launcher.Launches));
            Assert.Equal(_launcher.Launches, _launcher.LaunchesAtStop);
        }

        [Fact]
        public void Traffic_diverted_stops_following_the_connection_state_once_disposed()
        {
            var catalog = new ValueProviderCatalog();
            var isTrafficDiverted = Valuable.Create(Bool.False);
            catalog.Register("IsTrafficDiverted", isTrafficDiverted);
            var updateService = new TrafficDivertedValuableUpdateService(catalog, _service);
            updateService.Initialize();
            _service.RaiseConnectionStateChanged(ConnectionState.Connected);
            Assert.True(isTrafficDiverted.Value);

            updateService.Dispose();
            _service.RaiseConnectionStateChanged(ConnectionState.Disconnected);
            Assert.True(isTrafficDiverted.Value);
        }
    }
}

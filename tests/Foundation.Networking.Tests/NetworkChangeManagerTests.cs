using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Networking.Availability;
using Xunit;

namespace Foundation.Networking.Tests
{
    public class NetworkChangeManagerTests
    {
        private sealed class FakeDiscoveryManager : INetworkDiscoveryManager
        {
            public event ValueEventHandler<ICollection<ConnectedNetwork>> NetworksAppeared;
            public event ValueEventHandler<ICollection<ConnectedNetwork>> NetworksDisappeared;
            public event ValueEventHandler<ConnectedNetwork> NetworkConnectivityChanged;
            public event ValueEventHandler<bool> IsConnectedToInternetChanged;
            public event ValueEventHandler<bool> IsConnectedChanged;

            public bool IsConnected => true;
            public bool IsConnectedToInternet => true;
            public bool HasSubscribers => NetworksAppeared != null || NetworksDisappeared != null || NetworkConnectivityChanged != null;

            public void Appear(ConnectedNetwork network) => NetworksAppeared.SafeEmit(this, new[] { network });
            public void Disappear(ConnectedNetwork network) => NetworksDisappeared.SafeEmit(this, new[] { network });

            public Task<bool> WaitForInternetConnection(CancellationToken token) => Task.FromResult(true);
            public Task<bool> WaitForInternetConnection(TimeSpan timeout, CancellationToken token) => Task.FromResult(true);
            public Task<ICollection<ConnectedNetwork>> QueryConnectedNetworks() => Task.FromResult<ICollection<ConnectedNetwork>>(new ConnectedNetwork[0]);
        }

        private sealed class FakeSecurityService : INetworkSecurityService
        {
            public bool IsWirelessNetworkSafe(Guid adapterId) => true;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task Discovery_events_become_network_and_adapter_events_while_enabled(bool appeared)
        {
            var discovery = new FakeDiscoveryManager();
            var properties = new NetworkChangePropertiesProvider();
            using (var manager = new NetworkChangeManager(new FakeSecurityService(), properties, discovery))
            {
                var networkChanged = new TaskCompletionSource<NetworkChangedEventArgs>();
                var adapterChanged = new TaskCompletionSource<NetworkAdapterChangedEventArgs>();
                manager.NetworkChanged += (s, e) => networkChanged.TrySetResult(e);
                manager.NetworkAdapterChanged += (s, e) => adapterChanged.TrySetResult(e);
                manager.Initialize();

                Assert.False(discovery.HasSubscribers);
                properties.IsEnabled = true;
                Assert.True(discovery.HasSubscribers);

                var network = new ConnectedNetwork(Guid.NewGuid(), Guid.NewGuid()) { AdapterId = Guid.NewGuid() };
                if (appeared)
                {
                    discovery.Appear(network);
                }
                else
                {
                    discovery.Disappear(network);
                }

                var change = await networkChanged.Task.WithTimeout();
                var adapter = await adapterChanged.Task.WithTimeout();
                Assert.Equal(appeared, change.IsNetworksAppeared);
                Assert.False(change.SafetyApplicable);
                Assert.Equal("other", change.ReasonDetail);
                Assert.Equal(appeared, adapter.IsConnected);

                properties.IsEnabled = false;
                Assert.False(discovery.HasSubscribers);
            }
        }
    }

    internal static class TaskTimeoutExtensions
    {
        public static async Task<T> WithTimeout<T>(this Task<T> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(10))));
            return await task;
        }
    }
}

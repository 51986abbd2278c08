using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Foundation.Common.Vpn;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.Location;
using Vpn.Client.Services.VirtualLocation;
using Vpn.Common.Rpc;
using Xunit;
using ConnectionState = Vpn.Client.Services.Connection.ConnectionState;

namespace Vpn.Client.Services.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public async Task Connecting_and_disconnecting_go_through_the_VPN_service_and_the_state_follows()
        {
            using (var host = new ServicesHost())
            {
                var connection = host.Resolve<IConnectionService>();
                var location = host.Resolve<ICurrentLocationService>();
                var states = new List<ConnectionState>();
                connection.StateChanged += (sender, e) => states.Add(e.Value);
                Assert.Same(connection, host.Resolve<IConnectionStateInfo>());

                await connection.ConnectAsync(new VpnLocation("DE"), "HomeView");

                Assert.Equal(("DE", "HomeView"), host.Vpn.Connects.Single());
                Assert.Equal(ConnectionState.Connected, connection.State);
                Assert.Equal("DE", location.CurrentLocation.Code);

                Assert.True(await connection.DisconnectAsync("HomeView"));

                Assert.Equal("HomeView", host.Vpn.Disconnects.Single());
                Assert.Equal(ConnectionState.Disconnected, connection.State);
                Assert.Equal(VpnLocation.Default, location.CurrentLocation);
                Assert.Equal("Connecting Connected Disconnecting Disconnected", string.Join(" ", states));
            }
        }

        [Fact]
        public async Task A_refused_connection_is_reported_as_a_failure_and_clears_the_location()
        {
            using (var host = new ServicesHost())
            {
                var connection = host.Resolve<IConnectionService>();
                var failures = new List<ConnectionFailedState>();
                connection.FailedToConnect += (sender, e) => failures.Add(e.Value);
                host.Vpn.Fault = (ConnectionFailedState) 2;

                await connection.ConnectAsync(new VpnLocation("DE"));

                Assert.Equal((ConnectionFailedState) 2, Assert.Single(failures));
                Assert.Equal(ConnectionState.Disconnected, connection.State);
                Assert.Equal(VpnLocation.Default, host.Resolve<ICurrentLocationService>().CurrentLocation);
            }
        }

        [Fact]
        public async Task A_connection_lost_while_the_service_was_away_is_restored_when_it_returns()
        {
            using (var host = new ServicesHost())
            {
                await host.Resolve<IConnectionService>().ConnectAsync(new VpnLocation("DE"));

                // The service restarted: it is disconnected and its link comes back.
                host.Vpn.State = Common.Rpc.ConnectionState.Disconnected;
                host.Communication.RaiseEstablish();

                Assert.True(ServicesHost.Eventually(() => host.Vpn.Connects.Count == 2));
                Assert.Equal(("DE", "a_reconnect"), host.Vpn.Connects.Last());
            }
        }

        [Fact]
        public async Task The_user_IP_is_looked_up_again_once_connected_and_once_disconnected()
        {
            using (var host = new ServicesHost())
            {
                var connection = host.Resolve<IConnectionService>();
                Assert.True(ServicesHost.Eventually(() => host.IPInformation.Queries == 1));

                await connection.ConnectAsync(new VpnLocation("DE"));
                Assert.True(ServicesHost.Eventually(() => host.IPInformation.Queries == 2));

                await connection.DisconnectAsync();
                Assert.True(ServicesHost.Eventually(() => host.IPInformation.Queries == 3));
            }
        }

        [Fact]
        public async Task Reconnecting_disconnects_and_connects_to_the_selected_location()
        {
            using (var host = new ServicesHost())
            {
                var connection = host.Resolve<IConnectionService>();
                var reconnect = host.Resolve<IReconnectService>();
                Assert.False(reconnect.CanReconnect);
                await connection.ConnectAsync(new VpnLocation("DE"));
                host.Resolve<IVirtualLocationService>().CurrentLocation = new VpnLocation("FR");

                Assert.True(reconnect.CanReconnect);
                await reconnect.ReconnectAsync();

                Assert.Single(host.Vpn.Disconnects);
                Assert.Equal(("FR", "m_ui"), host.Vpn.Connects.Last());
                Assert.Equal(ConnectionState.Connected, connection.State);
            }
        }
    }
}

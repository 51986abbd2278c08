using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Calmedor.ComLib;
using Calmedor.VpnLib.Vpn;
using Xunit;

namespace Calmedor.VpnLib.Tests
{
    /// <summary>
    /// Connections through the hub. The tunnel programs and RAS are Windows-only, so a connect
    /// fails here.
    /// </summary>
    public class ConnectionTests
    {
        private static ConnectOptions Options(VpnProtocol protocol) => new ConnectOptions
        {
            Protocol = protocol,
            Server = "127.0.0.1",
            Username = "user",
            Password = "secret"
        };

        [Fact]
        public void Connect_resolves_the_server_and_reports_the_attempt()
        {
            var connection = TestEnvironment.NewContext().CreateConnection();
            var changes = new BlockingCollection<ConnectionStateChanged>();
            connection.StateChanged += (sender, change) => changes.Add(change);
            var ras = Options(VpnProtocol.Ikev2);

            connection.Connect(ras, "Test server");

            // The dial fails at once here. That failure is dropped as a repeated state when it
            // comes before Connecting is published, so only Connecting is sure to come.
            Assert.True(changes.TryTake(out ConnectionStateChanged first, TimeSpan.FromSeconds(20)));
            Assert.Equal(ConnectionState.Connecting, first.State);
            Assert.Equal(IPAddress.Loopback, connection.RemoteAddress);
            Assert.Null(ras.Password);

            connection = TestEnvironment.NewContext().CreateConnection();
            Assert.Throws<ArgumentOutOfRangeException>(() => connection.Connect(Options(VpnProtocol.Auto), "Test server"));
        }

        [Fact]
        public void External_adapter_change_is_kept_when_no_listener_handles_it()
        {
            var context = TestEnvironment.NewContext();
            context.Configuration.SetSettings(new ServiceSettings { AutoConnect = true });
            var notHandled = new ManualResetEventSlim();
            context.ExternAdapterChangeHandler.ExternAdapterChangeNotHandled += (sender, e) => notHandled.Set();
            context.ExternAdapterChangeHandler.MonitorNetworkChanges();

            context.Configuration.NetworkAdapters.SetSelectedAdapter(TestEnvironment.Loopback());

            Assert.True(notHandled.IsSet);
            var change = context.ExternAdapterChangeHandler.LastChange;
            Assert.False(change.Handled);
            Assert.Equal(NetworkInterfaceType.Loopback, change.NetworkChangeInfo.NetworkInterfaceType);
            Assert.Null(change.NetworkChangeInfo.WifiInfo);
        }
    }
}

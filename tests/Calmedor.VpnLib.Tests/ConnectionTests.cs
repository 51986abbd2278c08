using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Calmedor.ComLib;
using Calmedor.VpnLib.Vpn;
using Xunit;

namespace Calmedor.VpnLib.Tests
{
    /// <summary>
    /// Connections through the hub. The tunnel programs and RAS are Windows-only, so each client
    /// fails here the way its error tells which client was set going.
    /// </summary>
    public class ConnectionTests
    {
        private static ConnectionStateChanged ConnectUntilDisconnected(ConnectOptions options, out Connection connection)
        {
            connection = TestEnvironment.NewContext().CreateConnection();
            connection.ApiResolve = (host, family) => new IPAddress[0];
            var changes = new BlockingCollection<ConnectionStateChanged>();
            connection.StateChanged += (sender, change) => changes.Add(change);

            connection.Connect(options, "Test server");

            ConnectionStateChanged change;
            while (changes.TryTake(out change, TimeSpan.FromSeconds(20)))
            {
                if (change.State == ConnectionState.Disconnected)
                    return change;
            }
            throw new TimeoutException("No disconnected state");
        }

        private static ConnectOptions Options(VpnProtocol protocol) => new ConnectOptions
        {
            Protocol = protocol,
            Server = "127.0.0.1",
            Username = "user",
            Password = "secret",
            OpenVpnConfiguration = new OpenVpnConfiguration { Adapter = OpenVpnAdapter.Tun, PortRange = Tuple.Create(1194, 1194) }
        };

        [Fact]
        public void Connect_sets_the_client_of_the_protocol_going_and_ends_disconnected()
        {
            var ras = Options(VpnProtocol.Ikev2);
            var change = ConnectUntilDisconnected(ras, out Connection connection);
            Assert.Equal(DisconnectReason.Generic, change.DisconnectReason);
            Assert.Equal(ConnectionState.Disconnected, connection.State);
            Assert.Equal(IPAddress.Loopback, connection.RemoteAddress);
            Assert.Null(ras.Password);

            // OpenVPN first makes sure of its adapter, with the tool that is missing here.
            change = ConnectUntilDisconnected(Options(VpnProtocol.OpenVpn), out connection);
            Assert.Equal(DisconnectReason.ConnectFailed, change.DisconnectReason);
            Assert.Contains("DriverInstaller.exe", change.Extra);

            change = ConnectUntilDisconnected(Options(VpnProtocol.SoftEtherVpn), out connection);
            Assert.Equal(DisconnectReason.ConfigFailed, change.DisconnectReason);

            change = ConnectUntilDisconnected(Options(VpnProtocol.Wireguard), out connection);
            Assert.Equal(DisconnectReason.StartFailed, change.DisconnectReason);
            Assert.Contains("wg.exe", change.Extra);

            connection = TestEnvironment.NewContext().CreateConnection();
            Assert.Throws<ArgumentOutOfRangeException>(() => connection.Connect(Options(VpnProtocol.Auto), "Test server"));
        }

        [Fact]
        public void Adapter_install_reads_a_long_tool_output_without_hanging()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            try
            {
                // More than a pipe buffer of adapter lines on standard output.
                string tool = System.IO.Path.Combine(dir, "tapinstall.exe");
                System.IO.File.WriteAllText(tool, "#!/bin/sh\nyes '{00000000-0000-0000-0000-000000000000} x' | head -n 5000\n");
                System.Diagnostics.Process.Start("chmod", "+x " + tool).WaitForExit();

                var run = System.Threading.Tasks.Task.Run(() => new App.Networking.VpnConnector(OpenVpnAdapter.Tun, dir, dir).Run());
                Assert.True(((IAsyncResult)run).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)), "tapinstall run hangs");
                // No such adapter on this machine: the run ends with the adapter not found.
                Assert.IsType<CommandLine.VpnConnectException2>(run.Exception.InnerException);
            }
            finally
            {
                System.IO.Directory.Delete(dir, true);
            }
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

using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using Calmedor.ComLib;
using Calmedor.VpnLib;
using Calmedor.VpnLib.Vpn;
using nfapinet;
using Xunit;

namespace Calmedor.VpnService.Tests
{
    /// <summary>
    /// The connection contract over the hub's connection. RAS is Windows-only, so a connect here
    /// ends disconnected the way the RAS client fails.
    /// </summary>
    public class ConnectionTests : IClassFixture<LoopbackHosts>
    {
        private readonly LoopbackHosts hosts;

        public ConnectionTests(LoopbackHosts hosts)
        {
            this.hosts = hosts;
        }

        [Fact]
        public void Connect_runs_the_connection_and_its_states_come_back()
        {
            var callbacks = new Callbacks();
            var connection = hosts.Manager.Open<IConnection>(callbacks);
            try
            {
                Assert.Equal(ConnectionState.Disconnected, connection.GetCurrentConnectionState());
                Assert.Equal(FilterAction.None, Program.Context.LanneTec.GetState());
                Assert.Empty(NFAPI.Rules);

                connection.Connect(new ConnectOptions { Protocol = VpnProtocol.Ikev2, Server = "127.0.0.1", Username = "user", Password = "secret" });

                // The dial fails at once here (rasapi32 is Windows-only): the attempt ends
                // disconnected with its reason, and the disconnected rule set is applied.
                var end = callbacks.Next<ConnectionStateChanged>(s => s.State == ConnectionState.Disconnected);
                Assert.Equal(DisconnectReason.Generic, end.DisconnectReason);
                Assert.Contains("rasapi32", end.Message);
                Assert.Equal(IPAddress.Loopback, connection.RemoteAddress());
                Assert.Equal(ConnectionState.Disconnected, connection.GetCurrentConnectionState());
                Assert.Equal(FilterAction.BlockAll, Program.Context.LanneTec.GetState());
                Assert.Single(NFAPI.Rules);

                // With no client left, a disconnect has nothing to stop.
                connection.Disconnect(true);
                Assert.Equal(ConnectionState.Disconnected, connection.GetCurrentConnectionState());
            }
            finally
            {
                LoopbackHosts.Drop(connection);
            }
        }

        [Fact]
        public void Blocked_network_and_traffic_reach_the_session_callback()
        {
            var callbacks = new Callbacks();
            var connection = hosts.Manager.Open<IConnection>(callbacks);
            try
            {
                // The first call makes the session the callbacks go to.
                connection.GetCurrentConnectionState();
                var engine = Program.Context.Connection;

                // The connection raises these from the traffic watcher and the kill switch of a
                // connected tunnel, which exist only on Windows.
                typeof(Connection).GetMethod("TrafficMonitor_TrafficInfo", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(engine, new object[] { null, new TrafficInfo { CurrentTrafficIn = 42 } });
                var blocked = (MulticastDelegate)typeof(Connection).GetField("NetworkBlocked", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(engine);
                blocked.DynamicInvoke(engine, EventArgs.Empty);

                Assert.NotNull(callbacks.Next<TrafficInfo>(t => t.CurrentTrafficIn == 42));
                Assert.NotNull(callbacks.Next<string>(s => s == "NetworkDisabled"));
            }
            finally
            {
                LoopbackHosts.Drop(connection);
            }
        }

        [Fact]
        public void Ras_phonebook_is_opened_in_the_configured_folder()
        {
            var connection = hosts.Manager.Open<IConnection>(new Callbacks());
            try
            {
                Directory.Delete(LoopbackHosts.RasBookFolder);
                Assert.Equal(typeof(DirectoryNotFoundException).FullName,
                    Assert.Throws<FaultException<ExceptionDetail>>(() => connection.PrepareRasBook()).Detail.Type);

                // The phonebook is read through rasapi32, which is Windows-only.
                Directory.CreateDirectory(LoopbackHosts.RasBookFolder);
                Assert.Contains("rasapi32", Assert.Throws<FaultException<ExceptionDetail>>(() => connection.PrepareRasBook()).Detail.Message);
            }
            finally
            {
                LoopbackHosts.Drop(connection);
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using BraroTor.Client.Common.Helpers;
using ComLib;
using vpnlib.Network;
using vpnlib.VPN;
using vpnsvc.Service;
using Xunit;

namespace BraroTor.Client.Common.Tests
{
    internal class TestRasHelper : RasHelper
    {
        public readonly BlockingCollection<string> NetworkDisabled = new BlockingCollection<string>();

        protected override void OnNetworkDisabled()
        {
            NetworkDisabled.Add("blocked");
        }
    }

    /// <summary>
    /// Stands in for the service's connection session where the test has to see what the client
    /// asks for.
    /// </summary>
    internal class RecordingConnection : IConnection
    {
        public readonly BlockingCollection<string> Dialled = new BlockingCollection<string>();

        public void Connect(VPNProtocol protocol, string configPath, string username, string password)
        {
            Dialled.Add(protocol + " " + username + " " + password);
        }

        public void Disconnect(VPNConnectionDisconnectReason reason) { }
        public ConnectionState GetCurrentConnectionState() { return ConnectionState.Disconnected; }
        public void UpdateDNS(IPAddress[] dnsServer) { }
        public void FlushARPCache() { }
        public bool CheckforExistingRASConnections(string phonebook) { return false; }
    }

    [Collection("client")]
    public class ServiceInterfaceTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly ClientFixture _fixture;

        public ServiceInterfaceTests(ClientFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void Service_connection_reaches_the_endpoints_and_raises_the_client_events()
        {
            var serviceInterface = _fixture.NewServiceInterface();
            try
            {
                serviceInterface.InitServiceConnection();
                var rasHelper = new TestRasHelper();
                var states = new BlockingCollection<ConnectionState>();
                var traffic = new BlockingCollection<TrafficInfo>();
                rasHelper.ConnectionStateChanged += (sender, state) => states.Add(state);
                serviceInterface.Connection.TrafficUpdated += (sender, e) => traffic.Add(e.TrafficInfo);

                Assert.True(serviceInterface.Log.Ping());
                Assert.False(rasHelper.IsConnectedToVPN());

                // The engine raises these on RAS and adapter events, which exist only on Windows.
                var engine = (Connection)typeof(ConnectionSvc).GetField("VpnConnection", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                Raise(engine, "FireStateChanged", new ConnectionStateChanged(ConnectionState.Connecting));
                Raise(engine, "monitor_TrafficUpdated", null, new TrafficInfoEventArgs(new TrafficInfo { CurrentTrafficOut = 42 }));
                var blocked = (MulticastDelegate)typeof(Connection).GetField("NetworkBlocked", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(engine);
                blocked.DynamicInvoke(engine, EventArgs.Empty);

                ConnectionState entered;
                TrafficInfo info;
                string disabled;
                Assert.True(states.TryTake(out entered, Wait));
                Assert.Equal(ConnectionState.Connecting, entered);
                Assert.Equal(ConnectionState.Connecting, rasHelper.CurrentState);
                Assert.True(traffic.TryTake(out info, Wait));
                Assert.Equal(42UL, info.CurrentTrafficOut);
                Assert.True(rasHelper.NetworkDisabled.TryTake(out disabled, Wait));
                Assert.True(rasHelper.IsNetworkBlocked);
            }
            finally
            {
                serviceInterface.Drop();
            }
        }

        private static void Raise(Connection engine, string method, params object[] args)
        {
            typeof(Connection).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(engine, args);
        }

        [Fact]
        public void A_drop_seen_by_the_connection_watcher_is_dialled_again_only_when_wanted()
        {
            var serviceInterface = _fixture.NewServiceInterface();
            var service = new RecordingConnection();
            serviceInterface.Connection.Proxy = service;
            GlobalInfo.Settings = new SettingsData { Username = "user", ReconnectIfConnectionDrops = true };
            var rasHelper = new TestRasHelper();
            rasHelper.SaveUserPwd("secret");

            Assert.True(rasHelper.Connect(VPNProtocol.SSTP, false));
            Assert.Equal("SSTP user secret", service.Dialled.Take());

            var client = (IConnectionCallback)serviceInterface.Connection;
            client.ConnectionStateChanged(new ConnectionStateChanged(ConnectionState.Disconnected) { Reason = DisconnectReason.User });
            GlobalInfo.Settings.ReconnectIfConnectionDrops = false;
            client.ConnectionStateChanged(new ConnectionStateChanged(ConnectionState.Disconnected) { Reason = DisconnectReason.ConnectionWatcher });
            GlobalInfo.Settings.ReconnectIfConnectionDrops = true;
            client.ConnectionStateChanged(new ConnectionStateChanged(ConnectionState.Disconnected) { Reason = DisconnectReason.ConnectionWatcher });

            string dialled;
            Assert.True(service.Dialled.TryTake(out dialled, Wait));
            Assert.Equal("SSTP user secret", dialled);
            Assert.False(service.Dialled.TryTake(out dialled, TimeSpan.FromMilliseconds(500)));
        }
    }
}

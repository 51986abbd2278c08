using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using BraroTor.Common;
using GardeRo.Providers;
using ComLib;
using vpnlib.Network;
using vpnlib.VPN;
using vpnsvc.Service;
using Xunit;

namespace vpnsvc.Tests
{
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class Callbacks : IConnectionCallback, ILogCallback
    {
        public readonly BlockingCollection<object> Received = new BlockingCollection<object>();

        public void ConnectionStateChanged(ConnectionStateChanged state) { Received.Add(state); }
        public void NetworkDisabled() { Received.Add("NetworkDisabled"); }
        public void TrafficUpdate(TrafficInfo info) { Received.Add(info); }
        public void MessagesLogged(LogEntry[] messages) { foreach (var m in messages) Received.Add(m); }

        public T Next<T>(Func<T, bool> match) where T : class
        {
            object item;
            while (Received.TryTake(out item, TimeSpan.FromSeconds(10)))
            {
                var typed = item as T;
                if (typed != null && match(typed)) return typed;
            }
            return null;
        }
    }

    public class ServiceTests : IClassFixture<LoopbackHosts>
    {
        private readonly LoopbackHosts _hosts;

        public ServiceTests(LoopbackHosts hosts)
        {
            _hosts = hosts;
        }

        [Fact]
        public void Installer_and_service_take_the_provider_names()
        {
            var previous = CommonNinjectBindings.ProviderServiceInfo;
            CommonNinjectBindings.ProviderServiceInfo = new OblelioProviderServiceInfo();
            try
            {
                var installer = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();
                using (var service = new VPNService())
                {
                    Assert.Equal("lorlaviksvc", installer.ServiceName);
                    Assert.Equal("Valvidex VPN Service", installer.DisplayName);
                    Assert.Equal(installer.ServiceName, service.ServiceName);
                }
            }
            finally
            {
                CommonNinjectBindings.ProviderServiceInfo = previous;
            }
        }

        [Fact]
        public void Hosts_answer_while_started_and_close_on_stop()
        {
            using (var manager = new TcpInterfaceManager())
            {
                manager.StartHosts();
                var log = manager.Open<ILog>(new Callbacks());
                Assert.True(log.Ping());
                LoopbackHosts.Drop(log);

                manager.StopHosts();
                // Mono already connects when the channel is made, WCF on the first call.
                Assert.ThrowsAny<Exception>(() => manager.Open<ILog>(new Callbacks()).Ping());
            }
        }

        [Fact]
        public void Configuration_calls_set_the_engine_configuration()
        {
            var config = _hosts.Manager.Open<IConfiguration>();
            try
            {
                config.KillSwitch(true);
                config.BindVPN(true);
                config.AvoidDNSLeak(true);
                config.MonitorTraffic(true);
                config.VPNAdapaterMTU(1400);
                config.SetTrafficMonitorEventInterval(5);
                config.SetMonitorOffset(new TrafficInfo { CurrentTrafficIn = 7 });
                config.SetAppDataFolder(_hosts.AppData);

                Assert.True(vpnlib.Configuration.KillSwitch && vpnlib.Configuration.BindVPN &&
                            vpnlib.Configuration.AvoidDNSLeak && vpnlib.Configuration.MonitorTraffic);
                Assert.Equal(1400, vpnlib.Configuration.VPNAdapaterMTU);
                Assert.Equal(5, vpnlib.Configuration.TrafficMonitorEventInterval);
                Assert.Equal(7UL, vpnlib.Configuration.MonitorOffset.CurrentTrafficIn);
                Assert.Equal(_hosts.AppData, vpnlib.Configuration.AppDataFolder);
                Assert.Equal("1.0.0.0", config.GetVersion());
            }
            finally
            {
                config.KillSwitch(false);
                config.BindVPN(false);
                LoopbackHosts.Drop(config);
            }
        }

        [Fact]
        public void Configuration_faults_name_the_bad_argument()
        {
            var config = _hosts.Manager.Open<IConfiguration>();
            try
            {
                Assert.Equal("path", Assert.Throws<FaultException<ArgumentFault>>(() => config.SetAppDataFolder("relative")).Detail.ParamName);
                Assert.Equal("info", Assert.Throws<FaultException<ArgumentFault>>(() => config.SetMonitorOffset(null)).Detail.ParamName);
                Assert.Equal(_hosts.AppData, vpnlib.Configuration.AppDataFolder);
            }
            finally
            {
                LoopbackHosts.Drop(config);
            }
        }

        [Fact]
        public void Connection_events_reach_the_session_callback()
        {
            var callbacks = new Callbacks();
            var connection = _hosts.Manager.Open<IConnection>(callbacks);
            try
            {
                Assert.Equal(ConnectionState.Disconnected, connection.GetCurrentConnectionState());
                var engine = ConnectionSvc.VpnConnection;

                // The engine raises these on RAS and adapter events, which exist only on Windows.
                Raise(engine, "FireStateChanged", new ConnectionStateChanged(ConnectionState.Connecting) { Message = "dialing" });
                Raise(engine, "monitor_TrafficUpdated", null, new TrafficInfoEventArgs(new TrafficInfo { CurrentTrafficOut = 42 }));
                var blocked = (MulticastDelegate)typeof(Connection).GetField("NetworkBlocked", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(engine);
                blocked.DynamicInvoke(engine, EventArgs.Empty);

                Assert.Equal("dialing", callbacks.Next<ConnectionStateChanged>(s => s.NewState == ConnectionState.Connecting).Message);
                Assert.NotNull(callbacks.Next<TrafficInfo>(t => t.CurrentTrafficOut == 42));
                Assert.NotNull(callbacks.Next<string>(s => s == "NetworkDisabled"));
            }
            finally
            {
                LoopbackHosts.Drop(connection);
            }
        }

        private static void Raise(Connection engine, string method, params object[] args)
        {
            typeof(Connection).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(engine, args);
        }

        [Fact]
        public void Client_log_entries_go_into_the_service_log_and_back_to_the_client()
        {
            var callbacks = new Callbacks();
            var log = _hosts.Manager.Open<ILog>(callbacks);
            try
            {
                log.LogMessage(new LogEntry { Message = "client says hello", Level = LogLevel.Info, Time = DateTime.Now, Sender = "client" });

                Assert.NotNull(callbacks.Next<LogEntry>(e => e.Message == "client says hello"));
                vpnlib.GlobalLog.Dispose();
                Assert.Contains("client says hello", File.ReadAllText(Path.Combine(_hosts.AppData, "service.log")));
            }
            finally
            {
                LoopbackHosts.Drop(log);
            }
        }

        [Fact]
        public void Enabling_the_network_restores_the_saved_routes()
        {
            string saved = Path.Combine(_hosts.AppData, "savedRoutes.txt");
            File.WriteAllText(saved, "<ArrayOfMIB_IPFORWARDROW />");
            var network = _hosts.Manager.Open<INetwork>();
            try
            {
                network.EnableNetwork();
                Assert.False(File.Exists(saved));
            }
            finally
            {
                LoopbackHosts.Drop(network);
            }
        }

        [Fact]
        public void Phonebook_session_keeps_its_path_and_faults_on_a_relative_one()
        {
            var phonebook = _hosts.Manager.Open<IPhonebook>();
            try
            {
                phonebook.SetPhoneBookPath("relative.pbk");
                var fault = Assert.Throws<FaultException<ArgumentFault>>(() => phonebook.GetConfiguration("IKEv2"));
                Assert.Equal("path", fault.Detail.ParamName);
            }
            finally
            {
                LoopbackHosts.Drop(phonebook);
            }
        }
    }
}

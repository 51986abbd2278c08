using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.ServiceModel;
using BraroTor.Common;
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

    /// <summary>
    /// A log client that holds each batch until Release is set.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class SlowLogClient : ILogCallback
    {
        public readonly BlockingCollection<LogEntry[]> Batches = new BlockingCollection<LogEntry[]>();
        public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
        public volatile bool Returned;

        public void MessagesLogged(LogEntry[] messages)
        {
            Batches.Add(messages);
            Release.Wait(TimeSpan.FromSeconds(10));
            Returned = true;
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
        public void Logging_does_not_wait_for_a_slow_log_client()
        {
            var client = new SlowLogClient();
            var log = _hosts.Manager.Open<ILog>(client);
            try
            {
                Assert.True(log.Ping());
                vpnlib.GlobalLog.LogMessage("first");

                // The line has reached the client, which still holds it.
                LogEntry[] batch;
                Assert.True(client.Batches.TryTake(out batch, TimeSpan.FromSeconds(10)));
                Assert.Equal("first", batch.Single().Message);
                Assert.False(client.Returned);
            }
            finally
            {
                client.Release.Set();
                LoopbackHosts.Drop(log);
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

        [Fact]
        public void Phonebook_raises_an_argument_fault_only_where_the_contract_declares_it()
        {
            var phonebook = new PhonebookSvc();
            phonebook.SetPhoneBookPath("relative.pbk");

            Assert.Throws<ArgumentException>(() => phonebook.GetConnectionNames());
        }
    }
}

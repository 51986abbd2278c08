using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using BraroTor.Client.Common;
using BraroTor.Client.Common.Services;
using Calmedor.Common.Rpc;
using ComLib;
using vpnsvc.Service;
using Xunit;

// The client keeps its state in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraroTor.Tests
{
    /// <summary>
    /// vpnsvc's five services over NetTcp on loopback, one port each (Mono's WCF has no named pipes).
    /// </summary>
    internal class TcpHosts : ServiceInterfacesManager
    {
        internal static readonly Binding Binding = new NetTcpBinding(SecurityMode.None) { SendTimeout = TimeSpan.FromSeconds(20) };
        private readonly Dictionary<Type, EndpointAddress> _addresses = new Dictionary<Type, EndpointAddress>();

        public TcpHosts() : base("net.tcp://localhost/LorlaVikService")
        {
            CreateHosts();
        }

        protected override Binding GetBinding()
        {
            return Binding;
        }

        protected override IEnumerable<ServiceDesc> GetServices()
        {
            yield return Describe(typeof(ConnectionSvc), typeof(IConnection));
            yield return Describe(typeof(ConfigurationSvc), typeof(IConfiguration));
            yield return Describe(typeof(NetworkSvc), typeof(INetwork));
            yield return Describe(typeof(LogSvc), typeof(ILog));
            yield return Describe(typeof(PhonebookSvc), typeof(IPhonebook));
        }

        private ServiceDesc Describe(Type service, Type contract)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var address = new EndpointAddress("net.tcp://localhost:" + port + "/LorlaVikService/" + contract.Name.Substring(1));
            _addresses[contract] = address;
            return new ServiceDesc(service, contract, address.Uri.ToString());
        }

        public EndpointAddress AddressOf(Type contract)
        {
            return _addresses[contract];
        }
    }

    /// <summary>
    /// The client's service connection with the test binding and the hosts' addresses.
    /// </summary>
    internal class LoopbackServiceInterface : ServiceInterface
    {
        private readonly TcpHosts _hosts;

        public LoopbackServiceInterface(TcpHosts hosts)
        {
            _hosts = hosts;
        }

        protected override Binding GetBinding()
        {
            return TcpHosts.Binding;
        }

        protected override EndpointAddress GetAddress(Type contract)
        {
            return _hosts.AddressOf(contract);
        }

        /// <summary>
        /// The service's side of the session where the RAS calls of vpnlib have no Windows to run on.
        /// </summary>
        public void UseRecorders(RecordingConnection connection, RecordingPhonebook phonebook)
        {
            typeof(Connection).GetProperty("Proxy", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Connection, connection);
            typeof(ServiceInterface).GetProperty("Phonebook").SetValue(this, phonebook);
        }

        /// <summary>
        /// Mono's duplex channels hang in Close, so the tests abort them.
        /// </summary>
        public void Drop()
        {
            var proxy = typeof(Connection).GetProperty("Proxy", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Connection);
            foreach (var channel in new[] { proxy, Network, Log, Phonebook })
                if (channel is ICommunicationObject) ((ICommunicationObject)channel).Abort();
        }
    }

    internal class RecordingConnection : IConnection
    {
        public readonly BlockingCollection<string> Calls = new BlockingCollection<string>();

        public void Connect(VPNProtocol protocol, string configPath, string username, string password) { Calls.Add("Connect " + protocol + " " + username); }
        public void Disconnect(VPNConnectionDisconnectReason reason) { Calls.Add("Disconnect " + reason); }
        public ConnectionState GetCurrentConnectionState() { return ConnectionState.Disconnected; }
        public void UpdateDNS(IPAddress[] dnsServer) { }
        public void FlushARPCache() { }
        public bool CheckforExistingRASConnections(string phonebook) { return false; }
    }

    internal class RecordingPhonebook : IPhonebook
    {
        public string Server;

        public void UpdateAllServer(string server) { Server = server; }
        public void SetPhoneBookPath(string path) { }
        public void CreateEntry(string connectionName, EntryOption options, bool force) { }
        public void UpdateServer(string entryname, string server) { }
        public void UpdateAllDNS(DNSOptions options) { }
        public void UpdateDNS(string entryname, DNSOptions options) { }
        public string[] GetConnectionNames() { return new string[0]; }
        public string GetConnectionName(VPNProtocol protocol) { return null; }
        public EntryOption GetConfiguration(string entryName) { return null; }
        public void UpdateEntry(string entryName, EntryOption options) { }
        public bool InstallRootCertificate(string path) { return false; }
        public bool InstallUserCertificate(string path, string privatePassword) { return false; }
    }

    [CollectionDefinition("brarotor")]
    public class ClientCollection : ICollectionFixture<ClientFixture>
    {
    }

    /// <summary>
    /// The user's folders in a folder of their own, the program's provider, and the service hosts.
    /// </summary>
    public sealed class ClientFixture : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), "brarotor-tests-" + Guid.NewGuid().ToString("N"));
        internal readonly TcpHosts Hosts;

        public ClientFixture()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _home);
            NinjectBindings.Init1();
            Directory.CreateDirectory(GlobalInfo.AppDataFolder);
            vpnlib.Configuration.AppDataFolder = GlobalInfo.AppDataFolder;
            Hosts = new TcpHosts();
            Hosts.StartHosts();
        }

        /// <summary>
        /// A new service connection, made the one the client uses.
        /// </summary>
        internal LoopbackServiceInterface NewServiceInterface()
        {
            var serviceInterface = new LoopbackServiceInterface(Hosts);
            typeof(ServiceInterface).GetProperty("Instance").SetValue(null, serviceInterface);
            return serviceInterface;
        }

        public void Dispose()
        {
            Hosts.Dispose();
            vpnlib.GlobalLog.Dispose();
            vpnlib.Configuration.AppDataFolder = null;
            Directory.Delete(_home, true);
        }
    }
}

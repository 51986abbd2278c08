using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using BraroTor.Client.Common;
using BraroTor.Client.Common.API;
using BraroTor.Client.Common.Services;
using Calmedor.Common.Rpc;
using ComLib;
using vpnsvc.Service;
using Xunit;

// The client core and the service classes keep their state in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraroTor.Client.Common.Tests
{
    /// <summary>
    /// vpnsvc's five services over NetTcp on loopback, one port each: Mono's WCF has no named pipes,
    /// no reliable sessions and no port sharing.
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
            var address = new EndpointAddress("net.tcp://localhost:" + FreePort() + "/LorlaVikService/" + contract.Name.Substring(1));
            _addresses[contract] = address;
            return new ServiceDesc(service, contract, address.Uri.ToString());
        }

        public EndpointAddress AddressOf(Type contract)
        {
            return _addresses[contract];
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// The client's service connection with the test binding and the hosts' addresses.
    /// </summary>
    internal class LoopbackServiceInterface : ServiceInterface
    {
        private readonly Func<Type, EndpointAddress> _addressOf;

        public LoopbackServiceInterface(Func<Type, EndpointAddress> addressOf)
        {
            _addressOf = addressOf;
        }

        protected override Binding GetBinding()
        {
            return TcpHosts.Binding;
        }

        protected override EndpointAddress GetAddress(Type contract)
        {
            return _addressOf(contract);
        }

        /// <summary>
        /// Mono's duplex channels hang in Close, so the tests abort them.
        /// </summary>
        public void Drop()
        {
            foreach (var channel in new object[] { Connection.Proxy, Network, Log, Phonebook })
                if (channel != null) ((ICommunicationObject)channel).Abort();
        }
    }

    internal class TestProvider : IVPNProvider
    {
        public string AppTitle { get { return "BraroTor Client Tests"; } }
        public string AppName { get { return "BraroTor Client Tests"; } }
        public string ProviderName { get { return "Tests"; } }
        public string SupportUrl { get { return ""; } }
        public string HardcodedUsername { get { return ""; } }
        public string HardcodedPassword { get { return ""; } }
    }

    [CollectionDefinition("client")]
    public class ClientCollection : ICollectionFixture<ClientFixture>
    {
    }

    /// <summary>
    /// The user's folders in a folder of its own, and the service hosts listening.
    /// </summary>
    public class ClientFixture : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), "brarotor-client-tests-" + Guid.NewGuid().ToString("N"));
        internal readonly TcpHosts Hosts;

        public ClientFixture() : this(() => GlobalInfo.ProviderInstance = new TestProvider())
        {
        }

        protected ClientFixture(Action useProvider)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _home);
            useProvider();
            Directory.CreateDirectory(GlobalInfo.AppDataFolder);
            vpnlib.Configuration.AppDataFolder = GlobalInfo.AppDataFolder;
            Hosts = new TcpHosts();
            Hosts.StartHosts();
        }

        internal LoopbackServiceInterface NewServiceInterface()
        {
            var serviceInterface = new LoopbackServiceInterface(Hosts.AddressOf);
            ServiceInterface.Instance = serviceInterface;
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

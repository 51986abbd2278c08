using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using BraroTor.Common;
using BraroTor.Common.Providers;
using Calmedor.Common.Rpc;
using vpnsvc.Service;
using Xunit;

// The service classes share static state (provider info, vpnlib's configuration and log).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace vpnsvc.Tests
{
    /// <summary>
    /// The service's own hosts over NetTcp on loopback ports picked at run time: Mono's WCF has
    /// no reliable sessions, no named-pipe clients and no port sharing, so each host gets a port.
    /// </summary>
    internal class TcpInterfaceManager : InterfaceManager
    {
        private static readonly Binding Binding = new NetTcpBinding(SecurityMode.None);
        private readonly Dictionary<Type, int> _ports = new Dictionary<Type, int>();

        protected override Binding GetBinding()
        {
            return Binding;
        }

        protected override IEnumerable<ServiceDesc> GetServices()
        {
            foreach (var desc in base.GetServices())
            {
                _ports[desc.Contract] = FreePort();
                yield return new ServiceDesc(desc.ServiceType, desc.Contract, AddressOf(desc.Contract).Uri.ToString());
            }
        }

        /// <summary>
        /// The address the clients use: base path plus the contract's service address, here on the
        /// contract's own port.
        /// </summary>
        private EndpointAddress AddressOf(Type contract)
        {
            var address = new UriBuilder(CommonNinjectBindings.ProviderServiceInfo.ServiceBasePath + "/" +
                                         CommonNinjectBindings.GetServiceAddress(contract));
            address.Port = _ports[contract];
            return new EndpointAddress(address.Uri);
        }

        public T Open<T>()
        {
            return new ChannelFactory<T>(Binding, AddressOf(typeof(T))).CreateChannel();
        }

        public T Open<T>(object callback)
        {
            return new DuplexChannelFactory<T>(new InstanceContext(callback), Binding, AddressOf(typeof(T))).CreateChannel();
        }

        private static readonly Random Ports = new Random();

        /// <summary>
        /// A free port below the ephemeral range (32768 and up), so that no outgoing connection
        /// takes it before the host binds it.
        /// </summary>
        private static int FreePort()
        {
            while (true)
            {
                var listener = new TcpListener(IPAddress.Loopback, Ports.Next(20000, 32000));
                try
                {
                    listener.Start();
                    listener.Stop();
                    return ((IPEndPoint)listener.LocalEndpoint).Port;
                }
                catch (SocketException)
                {
                }
            }
        }
    }

    internal class LoopbackServiceInfo : IVPNProviderServiceInfo
    {
        public string ServiceBasePath { get { return "net.tcp://localhost/LorlaVikService"; } }
        public string ServiceName { get { return "lorlaviksvc"; } }
        public string ServiceDisplayName { get { return "Valvidex VPN Service"; } }
        public string ServiceDescription { get { return "Provides network services for LorlaVik."; } }
    }

    public sealed class LoopbackHosts : IDisposable
    {
        internal readonly TcpInterfaceManager Manager;
        public readonly string AppData = Path.Combine(Path.GetTempPath(), "vpnsvc-tests-" + Guid.NewGuid().ToString("N"));

        public LoopbackHosts()
        {
            Directory.CreateDirectory(AppData);
            vpnlib.Configuration.AppDataFolder = AppData;
            CommonNinjectBindings.ProviderServiceInfo = new LoopbackServiceInfo();
            Manager = new TcpInterfaceManager();
            Manager.StartHosts();
        }

        /// <summary>
        /// Mono's duplex channels hang in Close, so the tests abort them.
        /// </summary>
        public static void Drop(object channel)
        {
            ((ICommunicationObject)channel).Abort();
        }

        public void Dispose()
        {
            Manager.Dispose();
            vpnlib.GlobalLog.Dispose();
            vpnlib.Configuration.AppDataFolder = null;
            Directory.Delete(AppData, true);
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Calmedor.ComLib;
using Calmedor.Common.Rpc;
using Calmedor.VpnLib;
using Calmedor.VpnService.Service;
using Newtonsoft.Json.Linq;
using nfapinet;
using Xunit;

// The hub, the NetFilter stand-in, the program settings and the log are shared by the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calmedor.VpnService.Tests
{
    /// <summary>
    /// The service's own hosts over NetTcp on loopback ports picked at run time: Mono's WCF has
    /// no reliable sessions and no named-pipe clients, so each host gets a port.
    /// </summary>
    internal class TcpInterfaceManager : InterfaceManager
    {
        private static readonly Binding Binding = new NetTcpBinding(SecurityMode.None);
        private readonly Dictionary<Type, int> ports = new Dictionary<Type, int>();

        protected override Binding GetBinding()
        {
            return Binding;
        }

        protected override IEnumerable<ServiceDesc> GetServices()
        {
            foreach (var desc in base.GetServices())
            {
                ports[desc.Contract] = FreePort();
                yield return new ServiceDesc(desc.ServiceType, desc.Contract, AddressOf(desc.Contract).Uri.ToString());
            }
        }

        private EndpointAddress AddressOf(Type contract)
        {
            return new EndpointAddress("net.tcp://localhost:" + ports[contract] + "/" + Name + "/" + contract.Name.Substring(1));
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
        /// A free port below the ephemeral range, so that no outgoing connection takes it before
        /// the host binds it.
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

    /// <summary>
    /// What the service's start does, over loopback hosts: a new hub (on an emptied NetFilter
    /// stand-in) with its connection, and the contracts served.
    /// </summary>
    public sealed class LoopbackHosts : IDisposable
    {
        /// <summary>
        /// The app-data folder of the test run, beside the tests: the service's log, once made,
        /// stays in the folder it was made in for the whole process.
        /// </summary>
        public static readonly string AppData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppData");

        /// <summary>
        /// The RAS phonebook's folder, as GlobalConfig.json beside the program names it.
        /// </summary>
        public static readonly string RasBookFolder = Path.Combine(AppData, "ras") + Path.DirectorySeparatorChar;

        internal readonly TcpInterfaceManager Manager;

        static LoopbackHosts()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GlobalConfig.json");
            JObject settings = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            settings["CertificatesPath"] = RasBookFolder;
            settings["PathVpnCertPub"] = "vpn.pbk";
            settings["VpnServiceName"] = "Calmedor";
            File.WriteAllText(path, settings.ToString());
            if (Directory.Exists(AppData))
                Directory.Delete(AppData, true);
            Directory.CreateDirectory(RasBookFolder);
        }

        public LoopbackHosts()
        {
            NFAPI.nf_free();
            Program.Context = new ServiceContext();
            Program.Context.RunOnInit();
            Program.Context.CreateConnection();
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
        }
    }

    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class Callbacks : IConnectionCallback, ILogCallback
    {
        public readonly BlockingCollection<object> Received = new BlockingCollection<object>();

        public void ConnectionStateChanged(ConnectionStateChanged state) { Received.Add(state); }
        public void SoftEtherVpnUpdated(string hash) { Received.Add("SoftEtherVpnUpdated " + hash); }
        public void NetworkDisabled() { Received.Add("NetworkDisabled"); }
        public void TrafficUpdate(TrafficInfo info) { Received.Add(info); }
        public void OnLanneTecException() { Received.Add("OnLanneTecException"); }
        public void OnNetworkChange(NetworkChangeInfo info) { Received.Add(info); }
        public IPAddress[] ApiResolve(string hostname, AddressFamily family) { return new IPAddress[0]; }
        public void MessagesLogged(LogEntry[] messages) { foreach (var m in messages) Received.Add(m); }

        /// <summary>
        /// The next callback of type T that matches, skipping others; null after 20 s without one.
        /// </summary>
        public T Next<T>(Func<T, bool> match) where T : class
        {
            object item;
            while (Received.TryTake(out item, TimeSpan.FromSeconds(20)))
            {
                var typed = item as T;
                if (typed != null && match(typed)) return typed;
            }
            return null;
        }
    }
}

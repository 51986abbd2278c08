using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Calmedor.ComLib;
using Calmedor.VpnLib;
using Calmedor.VpnService;
using Calmedor.VpnService.Service;
using Newtonsoft.Json.Linq;
using nfapinet;

internal partial class TcpInterfaceManager : InterfaceManager
{
}

/// <summary>
/// What the service's start does: a new hub (on an emptied NetFilter stand-in) with its
/// connection.
/// </summary>
public sealed partial class LoopbackHosts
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

    static LoopbackHosts()
    {
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GlobalConfig.json");
        JObject settings = JObject.Parse(File.ReadAllText(path));
        settings["CertificatesPath"] = RasBookFolder;
        File.WriteAllText(path, settings.ToString());
        if (Directory.Exists(AppData))
            Directory.Delete(AppData, true);
        Directory.CreateDirectory(RasBookFolder);
    }

    partial void Start()
    {
        NFAPI.nf_free();
        Program.Context = new ServiceContext();
        Program.Context.RunOnInit();
        Program.Context.CreateConnection();
    }
}

namespace Calmedor.VpnService.Tests
{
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

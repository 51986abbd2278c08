using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using BraroTor.Client.Common;
using BraroTor.Client.Common.Services;
using BraroTor.Client.Common.Tests;
using ComLib;
using Xunit;

// The vpnsvc hosts on loopback and the client's service connection to them come from 020's tests (LoopbackService.cs).
namespace BraroTor.Tests
{
    internal static class Recorders
    {
        /// <summary>
        /// The service's side of the session where the RAS calls of vpnlib have no Windows to run on.
        /// </summary>
        public static void UseRecorders(this LoopbackServiceInterface serviceInterface, RecordingConnection connection, RecordingPhonebook phonebook)
        {
            serviceInterface.Connection.Proxy = connection;
            typeof(ServiceInterface).GetProperty("Phonebook").SetValue(serviceInterface, phonebook);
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

using System.Collections.Concurrent;
using System.Net;
using BraroTor.Client.Common.Services;
using BraroTor.Client.Common.Tests;
using ComLib;
using Xunit;

// The vpnsvc hosts on loopback, the client's service connection to them and the fixture come from 020's tests (LoopbackService.cs).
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
    public class ClientCollection : ICollectionFixture<ProgramFixture>
    {
    }

    /// <summary>
    /// The client's fixture with the program's provider and login API.
    /// </summary>
    public sealed class ProgramFixture : ClientFixture
    {
        public ProgramFixture() : base(NinjectBindings.Init1)
        {
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using ComLib;
using vpnlib;
using System.Net.NetworkInformation;
using vpnlib.Network;
using vpnlib.VPN;
using Xunit;

// The engine keeps its settings and route state in static classes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ConnectionTests : IDisposable
{
    private class FakeConnection : IVPNConnection
    {
        public event EventHandler<ConnectionStateChangedEventArgs> StateChanged;
        public bool Disposed;
        public VPNConnectionDisconnectReason? DisconnectedWith;

        public void Connect(NetworkCredential credential) { }
        public void Disconnect(VPNConnectionDisconnectReason reason) { DisconnectedWith = reason; }
        public void Dispose() { Disposed = true; }

        public void Raise(ConnectionState state, DisconnectReason reason = DisconnectReason.None)
        {
            StateChanged(this, new ConnectionStateChangedEventArgs(new ConnectionStateChanged(state) { Reason = reason }));
        }
    }

    private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public ConnectionTests()
    {
        Directory.CreateDirectory(_folder);
        Configuration.AppDataFolder = _folder;
        Configuration.KillSwitch = false;
        Configuration.BindVPN = false;
        FeatureConfiguration.SuppressNewNetworkDialog = false;
        FeatureConfiguration.UseTrafficMonitor = false;
    }

    public void Dispose()
    {
        GlobalLog.Dispose();
        Configuration.AppDataFolder = null;
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Hands the connection a session the way Connect does after creating the RAS one.
    /// </summary>
    private static FakeConnection Attach(Connection connection)
    {
        var fake = new FakeConnection();
        typeof(Connection).GetProperty("VpnConnection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(connection, fake);
        var handler = (EventHandler<ConnectionStateChangedEventArgs>)Delegate.CreateDelegate(
            typeof(EventHandler<ConnectionStateChangedEventArgs>), connection, "vpnConnection_StateChanged");
        fake.StateChanged += handler;
        return fake;
    }

    [Fact]
    public void ConnectAndDisconnectPassEveryStateOnceAndReleaseTheSession()
    {
        var connection = new Connection();
        var seen = new List<ConnectionState>();
        connection.StateChanged += (s, e) => seen.Add(e.ConnectionState.NewState);
        var session = Attach(connection);

        session.Raise(ConnectionState.Connecting);
        session.Raise(ConnectionState.Connected);
        session.Raise(ConnectionState.Connected);
        Assert.Equal(ConnectionState.Connected, connection.State);

        connection.DisconnectSync(VPNConnectionDisconnectReason.Normal);
        Assert.Equal(VPNConnectionDisconnectReason.Normal, session.DisconnectedWith);
        session.Raise(ConnectionState.Disconnecting);
        session.Raise(ConnectionState.Disconnected, DisconnectReason.User);

        Assert.Equal(new[] { ConnectionState.Connecting, ConnectionState.Connected, ConnectionState.Disconnecting, ConnectionState.Disconnected }, seen.ToArray());
        Assert.Equal(ConnectionState.Disconnected, connection.State);
        Assert.True(session.Disposed);
    }

    [Theory]
    [InlineData(DisconnectReason.Unknown, true)]
    [InlineData(DisconnectReason.BackspacePressedWhenConnecting, true)]
    [InlineData(DisconnectReason.User, false)]
    public void OnlyAnUnwantedDropKeepsTheExternAdapter(DisconnectReason reason, bool kept)
    {
        var connection = new Connection();
        var session = Attach(connection);
        session.Raise(ConnectionState.Connecting);
        session.Raise(ConnectionState.Connected);
        AdapterList.ExternAdapter = new NetworkAdapter(NetworkInterface.GetAllNetworkInterfaces()[0]);

        session.Raise(ConnectionState.Disconnected, reason);

        Assert.Equal(ConnectionState.Disconnected, connection.State);
        Assert.Equal(kept, AdapterList.ExternAdapter != null);
        Assert.True(session.Disposed);
        AdapterList.ExternAdapter = null;
    }

    [Fact]
    public void UpdateDnsIsRefusedUnlessConnected()
    {
        var connection = new Connection();
        Assert.Throws<NotSupportedException>(() => connection.UpdateDNS(new[] { IPAddress.Parse("10.0.0.1") }));
    }

    [Fact]
    public void LogLinesReachTheLogFileOfTheAppDataFolder()
    {
        GlobalLog.LogMessage("route restored", LogLevel.Warning, true);
        GlobalLog.LogMessage(new LogEntry { Message = "from client", Level = LogLevel.Error, Time = DateTime.Now, Sender = "brarotor" });
        GlobalLog.Dispose();

        string log = File.ReadAllText(Path.Combine(_folder, "service.log"));
        Assert.Contains("[vpnlib] Warning: route restored", log);
        Assert.Contains("[brarotor] Error: from client", log);
    }
}

using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Networking;
using Foundation.Networking;
using Foundation.Vpn.Ipsec.Ras;
using NLog;

namespace Foundation.Vpn.Ipsec;

/// <summary>
/// A dialed IKEv2 connection: reports a drop as ConnectionBroken and, when disposed, hangs up and
/// removes its phone-book entry through the protocol's callback.
/// </summary>
internal sealed class IpsecConnection : IVpnConnection
{
    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

    private readonly IConnection _connection;
    private readonly IConnectionWatcher _watcher;
    private readonly Func<Task> _onDisposedAsync;

    public IpsecConnection([NotNull] IRasFactory rasFactory, [NotNull] IConnection connection,
        [NotNull] INetworkInterfaceCatalog networkInterfaceCatalog, [NotNull] Func<Task> onDisposedAsync)
    {
        Check.NotNull(rasFactory, nameof(rasFactory));
        _connection = Check.NotNull(connection, nameof(connection));
        Check.NotNull(networkInterfaceCatalog, nameof(networkInterfaceCatalog));
        _onDisposedAsync = Check.NotNull(onDisposedAsync, nameof(onDisposedAsync));

        ConnectionInfo = new IpsecConnectionInfo(connection, networkInterfaceCatalog);

        _watcher = rasFactory.CreateConnectionWatcher();
        _watcher.Disconnected += OnDisconnected;
        _watcher.Watch(connection.Handle);
    }

    public event EventHandler ConnectionBroken;

    public IVpnConnectionInfo ConnectionInfo { get; }

    public VpnConnectionCounters GetStatistics()
    {
        var statistics = _connection.GetConnectionStatistics();

        return new VpnConnectionCounters(statistics.BytesReceived, statistics.BytesTransmitted);
    }

    public void Dispose()
    {
        _watcher.Disconnected -= OnDisconnected;
        _watcher.Dispose();
        ConnectionInfo.Dispose();
        _onDisposedAsync().GetAwaiter().GetResult();
    }

    private void OnDisconnected(object sender, EventArgs e)
    {
        Logger.Info("IPsec connection dropped.");
        ConnectionBroken?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The primary adapter holds the tunnel's local end point; the virtual one is the
    /// connection's PPP interface.
    /// </summary>
    private sealed class IpsecConnectionInfo : IVpnConnectionInfo
    {
        public IpsecConnectionInfo(IConnection connection, INetworkInterfaceCatalog networkInterfaceCatalog)
        {
            var interfaces = networkInterfaceCatalog.GetAllNetworkInterfaces().ToArray();
            var localEndPoint = connection.LocalEndPoint;

            SessionId = connection.CorrelationId;
            VersionInfo = Environment.OSVersion.Version;
            ServerEndPoint = new IPEndPoint(connection.RemoteEndPoint, IpsecProtocol.Port);
            PrimaryNetworkAdapterId = IndexOf(interfaces.FirstOrDefault(x => x.GetIpAddresses().Any(address => address.Address.Equals(localEndPoint))));
            VirtualNetworkAdapterId = IndexOf(interfaces.FirstOrDefault(x => x.NetworkInterfaceType == NetworkInterfaceType.Ppp && x.OperationalStatus == OperationalStatus.Up));
        }

        public Version VersionInfo { get; }

        public Guid SessionId { get; }

        public NetworkInterfaceIndex PrimaryNetworkAdapterId { get; }

        public NetworkInterfaceIndex VirtualNetworkAdapterId { get; }

        public IPEndPoint ServerEndPoint { get; }

        public void Dispose()
        {
        }

        private static NetworkInterfaceIndex IndexOf(NetworkInterface networkInterface)
        {
            return networkInterface != null && Guid.TryParse(networkInterface.Id, out var id) && NetworkInterfaceIndexExtensions.TryCreateFromGuid(id, out var index)
                ? index
                : NetworkInterfaceIndex.Unknown;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Networking;
using Foundation.Common.Rpc;
using Foundation.Networking.Vpn;
using Foundation.Sdk;
using Foundation.Vpn;
using Foundation.Vpn.Networking;
using NLog;
using Vpn.Common.Rpc;

namespace Vpn.Service
{
    /// <summary>
    /// The VPN connection of the service: connects through the chosen protocol, disconnects, and
    /// tells the firewall modules about it (session events, traffic diversion, adapters, and the
    /// shared values WasConnected and IsTrafficDiverted).
    /// </summary>
    internal sealed class VpnSession : IVpnSessionEvents, INetworkStateAwareness, INetworkAdapterInfoService, IDisposable
    {
        /// <summary>
        /// The protocol option that takes the first registered protocol.
        /// </summary>
        public const string AutoProtocol = "auto";

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IEnumerable<IVpnProtocol> _protocols;
        private readonly IValuable<Bool> _wasConnected;
        private readonly IValuable<Bool> _isTrafficDiverted;
        private readonly object _lock = new object();
        private ConnectionState _state;
        private IVpnConnection _connection;
        private CancellationTokenSource _connecting;

        public VpnSession([NotNull] IEnumerable<IVpnProtocol> protocols, [NotNull] IValueProviderCatalog valueProviderCatalog)
        {
            _protocols = Check.NotNull(protocols, nameof(protocols));
            Check.NotNull(valueProviderCatalog, nameof(valueProviderCatalog));

            valueProviderCatalog.Get<Bool>(SdkValueProvider.WasConnected).TryGetValuable(out _wasConnected);
            valueProviderCatalog.Get<Bool>(SdkValueProvider.IsTrafficDiverted).TryGetValuable(out _isTrafficDiverted);
        }

        public event ValueEventHandler<ConnectionState> StateChanged;

        public event EventHandler<ValueEventArgs<IVpnConnectionInfo>> SessionStarted;

        /// <summary>
        /// Nothing restarts a session of this service; a break ends it.
        /// </summary>
        public event EventHandler<ValueEventArgs<IVpnConnectionInfo>> SessionRestarted;

        /// <summary>
        /// A break, with the argument the connection gave (e.g. the engine's error).
        /// </summary>
        public event EventHandler ConnectionBroken;

        public event EventHandler<ValueEventArgs<bool>> IsTrafficDivertedChanged;

        public event EventHandler InfoChanged;

        public ConnectionState State
        {
            get
            {
                lock (_lock)
                {
                    return _state;
                }
            }
        }

        public IEnumerable<string> ProtocolNames => _protocols.Select(x => x.Name);

        public NetworkInterfaceIndex PrimaryAdapterInterfaceIndex => ConnectionInfo?.PrimaryNetworkAdapterId ?? NetworkInterfaceIndex.Unknown;

        public NetworkInterfaceIndex TunnelAdapterInterfaceIndex => ConnectionInfo?.VirtualNetworkAdapterId ?? NetworkInterfaceIndex.Unknown;

        private IVpnConnectionInfo ConnectionInfo
        {
            get
            {
                lock (_lock)
                {
                    return _connection?.ConnectionInfo;
                }
            }
        }

        /// <summary>
        /// Connects through the protocol of that name (any case; "auto" or none is the first one),
        /// first ending a connection that is up. A disconnect while connecting cancels the attempt,
        /// which then ends without error.
        /// </summary>
        /// <exception cref="VpnException">No protocol has the name, or the protocol failed to connect.</exception>
        /// <exception cref="InvalidOperationException">A connect or disconnect is under way.</exception>
        public async Task ConnectAsync(string protocolName, [NotNull] VpnOptions options)
        {
            Check.NotNull(options, nameof(options));

            var protocol = FindProtocol(protocolName);
            if (State == ConnectionState.Connected)
            {
                await DisconnectAsync().ConfigureAwait(false);
            }

            CancellationTokenSource cancellation;
            lock (_lock)
            {
                if (_state != ConnectionState.Disconnected)
                {
                    throw new InvalidOperationException($"The connection is {_state}.");
                }

                cancellation = _connecting = new CancellationTokenSource();
                _state = ConnectionState.Connecting;
            }

            StateChanged.SafeEmit(this, ConnectionState.Connecting);

            IVpnConnection connection;
            try
            {
                Logger.Info("Connecting to {0} through {1}.", options.VirtualLocation, protocol.Name);
                var adapters = await protocol.GetSupportedNetworkAdaptersAsync().ConfigureAwait(false);
                var attempt = await protocol.CreateConnectionAttemptAsync(options, new ConnectionReportProperties(), adapters).ConfigureAwait(false);
                connection = await protocol.ConnectAsync(attempt, new ConnectionLog(), cancellation.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                lock (_lock)
                {
                    _connecting = null;
                    _state = ConnectionState.Disconnected;
                }

                StateChanged.SafeEmit(this, ConnectionState.Disconnected);
                if (e is OperationCanceledException && cancellation.IsCancellationRequested)
                {
                    Logger.Info("Connecting was canceled.");
                    return;
                }

                Logger.Error(e, "Connecting failed.");
                throw;
            }

            lock (_lock)
            {
                _connecting = null;
                _connection = connection;
                _state = ConnectionState.Connected;
            }

            connection.ConnectionBroken += HandleConnectionBroken;
            _wasConnected.Value = Bool.True;
            StateChanged.SafeEmit(this, ConnectionState.Connected);
            SessionStarted.SafeInvoke(this, new ValueEventArgs<IVpnConnectionInfo>(connection.ConnectionInfo));
            SetTrafficDiverted(true);
        }

        /// <summary>
        /// Ends the connection the user asked to end: WasConnected turns false first, so the kill
        /// switch does not block. Cancels an attempt under way.
        /// </summary>
        public async Task DisconnectAsync()
        {
            IVpnConnection connection;
            lock (_lock)
            {
                if (_connecting != null)
                {
                    _connecting.Cancel();
                    return;
                }

                connection = _connection;
                if (connection == null)
                {
                    return;
                }

                _connection = null;
                _state = ConnectionState.Disconnecting;
            }

            StateChanged.SafeEmit(this, ConnectionState.Disconnecting);
            connection.ConnectionBroken -= HandleConnectionBroken;
            _wasConnected.Value = Bool.False;
            await Task.Run(() => connection.Dispose()).ConfigureAwait(false);
            EndSession();
        }

        /// <summary>
        /// The counters of the connection that is up, as the user's traffic; none while no
        /// connection is up.
        /// </summary>
        public UserTrafficStatistics[] GetTrafficStatistics()
        {
            IVpnConnection connection;
            lock (_lock)
            {
                connection = _connection;
            }

            if (connection == null)
            {
                return new UserTrafficStatistics[0];
            }

            var counters = connection.GetStatistics();
            return new[] { new UserTrafficStatistics { Received = counters.Received, Sent = counters.Sent } };
        }

        public void Dispose()
        {
            IVpnConnection connection;
            lock (_lock)
            {
                _connecting?.Cancel();
                connection = _connection;
                _connection = null;
            }

            if (connection != null)
            {
                connection.ConnectionBroken -= HandleConnectionBroken;
                connection.Dispose();
            }
        }

        private IVpnProtocol FindProtocol(string name)
        {
            var protocol = string.IsNullOrEmpty(name) || string.Equals(name, AutoProtocol, StringComparison.OrdinalIgnoreCase)
                ? _protocols.FirstOrDefault()
                : _protocols.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));

            return protocol ?? throw new VpnException($"No VPN protocol '{name}'.");
        }

        private void HandleConnectionBroken(object sender, EventArgs e)
        {
            var connection = (IVpnConnection)sender;
            lock (_lock)
            {
                if (_connection != connection)
                {
                    return;
                }

                _connection = null;
                _state = ConnectionState.Disconnected;
            }

            Logger.Warn("The connection broke.");
            connection.ConnectionBroken -= HandleConnectionBroken;
            ConnectionBroken.SafeInvoke(this, e);
            EndSession();

            // Released off the thread that reported the break, which may belong to the connection.
            Task.Run(() => connection.Dispose());
        }

        private void EndSession()
        {
            lock (_lock)
            {
                _state = ConnectionState.Disconnected;
            }

            StateChanged.SafeEmit(this, ConnectionState.Disconnected);
            SetTrafficDiverted(false);
        }

        private void SetTrafficDiverted(bool isDiverted)
        {
            _isTrafficDiverted.Value = isDiverted;
            IsTrafficDivertedChanged.SafeInvoke(this, new ValueEventArgs<bool>(isDiverted));
            InfoChanged.SafeInvoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Logs the servers a connection attempt tried.
        /// </summary>
        private sealed class ConnectionLog : IVpnConnectionLogConsumer
        {
            public void AddEntry(VpnConnectionLogEntry entry) => Logger.Info("Connection attempt: {0}", entry);

            public void Complete()
            {
            }
        }
    }
}

/*
 * Wraps a DotRas dial-up connection as a VPN connection. Dialer state changes become
 * ConnectionStateChanged events, and a successful connect refreshes the adapter, checks its DNS
 * servers and may add split-tunnel routes. It then enables a watcher that reports the connection
 * vanishing. CreateFromActiveConnection adopts an already-connected entry whose name starts with
 * the helper's phonebook directory, and Connect dials under syncRoot.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using App.Vpn;
using ConnectionModel;
using DotRas;
using Calmedor.ComLib;
using Calmedor.Common.Logging;
using Calmedor.VpnLib.Vpn.Ras;
using NativeRouteTables;
using AdapterData;
using RasVpnEntries;
using Routing;
using VpnConnections;

namespace RasVpnConnector
{
    internal partial class RasVpnConnection : VpnConnectionBase
    {
        private RasDialer dialer;
        private readonly object syncRoot;

        private RasHandle                     connectionHandle;
        private readonly RasConnectionWatcher connectionWatcher;

        private RasEntryAdapter            entryAdapter;
        private readonly ConnectionSettings settings;
        private ConnectionStage             stage;

        public override VpnProtocol Protocol => settings.Protocol;

        private void InitializeWatcher()
        {
            // Events stay off until OnConnected enables them, so a disconnect seen while still
            // dialing is not reported by this handler.
            connectionWatcher.EnableRaisingEvents = false;
            connectionWatcher.Disconnected += RasConnectionWatcherOnDisconnected;
        }

        private void RasConnectionWatcherOnDisconnected(object sender, RasConnectionEventArgs args)
        {
            // The watcher reports any RAS connection, so only the one whose handle this instance
            // stored is treated as its own.
            if (args.Connection.Handle != connectionHandle)
            {
                return;
            }
            
            GetLogger().Debug("Established connection disappeared.");
            var connChanged = new ConnectionStateChanged(ConnectionState.Disconnected) { DisconnectReason = DisconnectReason.Generic };
            connChanged.Message = "Established connection disappeared.";

            RaiseStateChanged(connChanged);
        }

        public static RasVpnConnection CreateFromActiveConnection(object sender)
        {
            // ToList takes a snapshot of the matching active connections before each one's status
            // is queried.
            foreach (var connection in RasConnection.GetActiveConnections().Where(c => c.EntryName.StartsWith(RasHelper.RasBookDirectory)).ToList())
            {
                var state = connection.GetConnectionStatus().ConnectionState;
                // A connection in a transitional state gets one 200 ms wait, then its state is
                // read again; anything other than Connected after that is skipped.
                if (state != RasConnectionState.Connected && state != RasConnectionState.Disconnected)
                {
                    Thread.Sleep(200);
                }

                state = connection.GetConnectionStatus().ConnectionState;
                if (state != RasConnectionState.Connected)
                {
                    continue;
                }

                // A failed construction is swallowed and the loop tries the next connection; null
                // comes back when no connection yields a wrapper.
                try
                {
                    return new RasVpnConnection(connection.PhoneBookPath, connection, (ConnectionInfo)sender);
                }
                catch (Exception)
                {
                }
            }

            return null;
        }
        
        public void Connect(NetworkCredential credentials)
        {
            lock (syncRoot)
            {
                DoConnect(credentials, false);
            }
        }

        private void OnDialerStateChanged(object sender, StateChangedEventArgs stateChangedEventArgs)
        {
            GetLogger().Debug($"Dial: {stateChangedEventArgs.State}");
            // A zero error code is an ordinary progress step and is only logged.
            if (stateChangedEventArgs.ErrorCode == 0)
            {
                return;
            }

            GetLogger().Warn($"Dial: {stateChangedEventArgs.ErrorMessage} (ErrorCode: {stateChangedEventArgs.ErrorCode})");
            var networkCredential = dialer?.Credentials;

            // For error 809, once stage is no longer its default and the dialer still holds
            // credentials, dialing is retried with those credentials and true, and no Disconnected
            // state is raised.
            if (stateChangedEventArgs.ErrorCode == 809 && stage != default(ConnectionStage) && networkCredential != null)
            {
                DoConnect(dialer.Credentials, true);
                return;
            }
            
            // The DNS override is cleared before the failure is reported.
            Connection.LanneTec.OverrideDNS(null, null);

            // Error 691 maps to AuthFailed; every other nonzero code maps to Generic.
            var newState = new ConnectionStateChanged(ConnectionState.Disconnected)
            {
                DisconnectReason = stateChangedEventArgs.ErrorCode == 691 ? DisconnectReason.AuthFailed : DisconnectReason.Generic
            };
            newState.Message = stateChangedEventArgs.ErrorMessage;
            RaiseStateChanged(newState);
        }

        private void OnConnected(bool raiseConnected, RasConnection connection)
        {
            var entry = new NetworkAdapter(connection.Device.Name, entryAdapter.EntryName);
            Connection.NetworkAdapters.RefreshAdapters(entry);

            entry.AreDnsAddressesValid(entryAdapter.DnsServers, RouteFlags.None);
            entry.AreDnsAddressesValid(entryAdapter.IPv6DnsServers, RouteFlags.IPv6);
            // Routes are added only when split tunneling is not None; a route failure is logged
            // and not rethrown, so the connect still completes.
            if (settings.SplitTunnel != SplitTunnelMode.None)
            {
                entry.RefreshInterface();

                var interfaceIndex = entry.GetInterfaceIndex();
                var ipAddress = new IPAddress(new byte[] { 0x80, 0x00, 0x00, 0x00 });
                try
                {
                    NativeRouteTableApi.AddRoute(IPAddress.Any, ipAddress, (int)interfaceIndex, null);
                    NativeRouteTableApi.AddRoute(ipAddress, ipAddress, (int)interfaceIndex, null);
                }
                catch (Exception e)
                {
                    GetLogger().ErrorWithSentry("Error while setting routes", e);
                }
            }

            // With false, the adapter and routes are set up without announcing a Connected state.
            if (raiseConnected)
            {
                RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Connected));
            }

            // The watcher is enabled last, after routes and any Connected event.
            connectionWatcher.EnableRaisingEvents = true;
            GetLogger().Debug("Connected to ras connection.");
        }

        private void DisposeDialer(ref RasDialer rasDialer)
        {
            // Handlers are detached before Dispose, so a late dialer event cannot reach this
            // instance.
            var rasDialerCopy = rasDialer;

            if (rasDialerCopy != null)
            {
                rasDialerCopy.StateChanged -= OnDialerStateChanged;
                rasDialerCopy.DialCompleted -= OnDialCompleted;
            }

            ((IDisposable)rasDialerCopy)?.Dispose();
            // Through the ref parameter the caller's own field is nulled, e.g. DisposeDialer(ref
            // dialer) leaves dialer null.
            rasDialer = null;
        }

        /// <summary>
        /// The connection is matched by entry name or by stored handle.
        /// </summary>
        private bool MatchesEntryName(RasConnection connection) => connection.EntryName == entryAdapter.EntryName;
        private bool MatchesHandle(RasConnection connection) => connection.Handle == connectionHandle;
    }
}

using System;
using System.Linq;
using System.Net;
using App.Vpn;
using Calmedor.Common.Logging;
using Calmedor.ComLib;
using Calmedor.VpnLib.Vpn.Ras;
using ConnectionModel;
using DotRas;
using RasProfiles;
using VpnConnections;

namespace RasVpnConnector
{
    internal partial class RasVpnConnection
    {
        /// <summary>
        /// A tunnel to dial with the service's RAS entry for the settings' protocol.
        /// </summary>
        internal RasVpnConnection(ConnectionSettings settings, ConnectionInfo connection)
            : base(LoggerFactory.Get("RasVpnConnection"), connection)
        {
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
            syncRoot = new object();
            connectionWatcher = new RasConnectionWatcher();
            InitializeWatcher();
        }

        /// <summary>
        /// Takes over a RAS connection that is up already, dialed with an entry of the phonebook at
        /// pbkPath.
        /// </summary>
        internal RasVpnConnection(string pbkPath, RasConnection connection, ConnectionInfo info)
            : base(LoggerFactory.Get("RasVpnConnection"), info)
        {
            syncRoot = new object();
            using (var importer = new RasProfileImporter(pbkPath))
            {
                entryAdapter = importer.GetProfiles().First(entry => entry.EntryName == connection.EntryName);
            }
            settings = new ConnectionSettings { Protocol = entryAdapter.VpnProtocol, LocalAddress = info.RemoteAddress };
            connectionHandle = connection.Handle;
            connectionWatcher = new RasConnectionWatcher();
            InitializeWatcher();
            SetState(ConnectionState.Connected);
            OnConnected(false, connection);
        }

        /// <summary>
        /// Hangs up (or stops the dial); false also tells the connection that the tunnel goes down.
        /// </summary>
        public override void SetActive(bool active)
        {
            if (GetState() == ConnectionState.Disconnected)
            {
                return;
            }
            if (!active)
            {
                RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Disconnecting));
            }
            connectionWatcher.EnableRaisingEvents = false;
            lock (syncRoot)
            {
                if (dialer != null && dialer.IsBusy)
                {
                    // DialCompleted reports the cancelled dial.
                    dialer.DialAsyncCancel();
                    return;
                }
                var connections = RasConnection.GetActiveConnections();
                var connection = connections.FirstOrDefault(MatchesHandle) ?? connections.FirstOrDefault(MatchesEntryName);
                connection?.HangUp();
            }
            Connection.LanneTec.OverrideDNS(null, null);
            RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Disconnected) { DisconnectReason = DisconnectReason.User });
        }

        /// <summary>
        /// Writes the server, DNS and gateway settings to the protocol's entry and dials it; the
        /// server's name is answered with the address resolved before, through the DNS override.
        /// A repeated dial (after error 809) is not repeated again.
        /// </summary>
        private void DoConnect(NetworkCredential credentials, bool repeated)
        {
            stage = repeated ? ConnectionStage.None : ConnectionStage.Dialing;
            DisposeDialer(ref dialer);
            SetState(ConnectionState.Connecting);

            string phonebookPath = RasHelper.GetPhonebookPath(settings.Protocol);
            using (var importer = new RasProfileImporter(phonebookPath))
            {
                entryAdapter = importer.GetProfile(settings.Protocol);
                entryAdapter.SetPhoneNumber(settings.ServerName);
                entryAdapter.SetDnsServers(settings.DnsServers, settings.RouteAddresses);
                entryAdapter.SetUseRemoteGateway(settings.SplitTunnel == SplitTunnelMode.None);
                entryAdapter.Entry.Update();
            }

            if (settings.Protocol == VpnProtocol.Ikev2 && settings.Ikev2Settings != null && !settings.Ikev2Settings.DisableStealthMode)
            {
                // IKE and IPsec go through the diversion ports of the stealth mode.
                Connection.LanneTec.VpnDisconnected(settings.LocalAddress, settings.Ikev2Settings);
            }
            Connection.LanneTec.OverrideDNS(settings.ServerName, settings.LocalAddress);

            dialer = new RasDialer
            {
                PhoneBookPath = phonebookPath,
                EntryName = entryAdapter.EntryName,
                Credentials = credentials,
                AllowUseStoredCredentials = false,
                Timeout = 60000
            };
            dialer.StateChanged += OnDialerStateChanged;
            dialer.DialCompleted += OnDialCompleted;
            GetLogger().Debug(string.Format("Dialing {0} ({1})", entryAdapter.EntryName, settings.Protocol));
            connectionHandle = dialer.DialAsync();
        }

        private void OnDialCompleted(object sender, DialCompletedEventArgs e)
        {
            if (e.Connected)
            {
                connectionHandle = e.Handle;
                var connection = RasConnection.GetActiveConnections().FirstOrDefault(MatchesHandle);
                if (connection != null)
                {
                    OnConnected(true, connection);
                    return;
                }
            }
            // A dial error is told by OnDialerStateChanged.
            else if (e.Error != null)
            {
                return;
            }

            Connection.LanneTec.OverrideDNS(null, null);
            var newState = new ConnectionStateChanged(ConnectionState.Disconnected)
            {
                DisconnectReason = e.Cancelled ? DisconnectReason.User : DisconnectReason.Generic
            };
            newState.Message = e.TimedOut ? "Dial timed out." : e.Cancelled ? "Dial cancelled." : "Dialed connection not found.";
            RaiseStateChanged(newState);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposing)
            {
                return;
            }
            connectionWatcher.Dispose();
            DisposeDialer(ref dialer);
        }
    }
}

/*
 * Wraps a single VPN session on top of RAS. Connect creates a RASConnection, subscribes to its
 * state events and starts dialing, and from then on vpnConnection_StateChanged drives all further
 * work as each new state is reported. Entering Connected starts DNS leak avoidance, an optional
 * traffic monitor and, with BindVPN, VPN-only routing. Entering Disconnected tears these down and
 * uses the kill switch and the state being left to decide whether internet access stays blocked.
 * The private VpnConnection and TrafficMonitor setters own both helper objects: assigning a new
 * value or null unhooks and disposes the old one.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using ComLib;
using vpnlib.Network;
using vpnlib.Utils;
using vpnlib.VPN.RAS;

namespace vpnlib.VPN
{
    public class Connection : IDisposable
    {
        private IVPNConnection _vpnConnection;
        private TrafficMonitor _trafficMonitor;
        private NetworkCredential _credential;

        /// <summary>
        /// Set by vpnConnection_StateChanged after the per-state work has run, and set directly to
        /// Disconnected by DisconnectSync without raising StateChanged.
        /// </summary>
        public ConnectionState State { get; private set; }

        public event EventHandler<ConnectionStateChangedEventArgs> StateChanged;
        public event EventHandler NetworkBlocked;
        public event TrafficMonitorUpdate TrafficUpdated;

        #region static methods

        public Connection()
        {
            State = ConnectionState.Disconnected;
        }

        public static VPNProtocol[] GetSupportedProtocols()
        {
            return RASHelper.GetSupportedProtocols().ToArray();
        }

        #endregion

        #region publics methods

        /// <summary>
        /// Throws for protocols RAS does not report as supported. Called in any state other than
        /// Disconnected, it only logs and returns, so a live session is never replaced. The dial
        /// outcome arrives later through vpnConnection_StateChanged.
        /// </summary>
        public void Connect(VPNProtocol protocol, string configFile, string username, string password)
        {
            if (!GetSupportedProtocols().Contains(protocol))
                throw new NotSupportedException("protocol not supported");

            if (State != ConnectionState.Disconnected)
            {
                GlobalLog.LogMessage("Couldn't not connect because the state is not disconnected. Skipping...",
                                     LogLevel.Warning);
                return;
            }

            // Assigning through the property disposes any connection still held from an earlier
            // session before the new one is stored.
            VpnConnection = new RASConnection(configFile, protocol);
            VpnConnection.StateChanged += vpnConnection_StateChanged;
            _credential = new NetworkCredential(username, password);
            VpnConnection.Connect(_credential);
        }

        /// <summary>
        /// Assigning the same instance is a no-op. Otherwise the old connection is unsubscribed
        /// before it is disposed, so its late events cannot reach this object; assigning null is
        /// how a session is released.
        /// </summary>
        private IVPNConnection VpnConnection
        {
            get { return _vpnConnection; }
            set
            {
                if (value == _vpnConnection) return;
                if (_vpnConnection != null)
                {
                    _vpnConnection.StateChanged -= vpnConnection_StateChanged;
                    _vpnConnection.Dispose();
                }
                _vpnConnection = value;
            }
        }

        /// <summary>
        /// Same ownership rule as VpnConnection, applied to the traffic monitor and its forwarding
        /// handler.
        /// </summary>
        private TrafficMonitor TrafficMonitor
        {
            get { return _trafficMonitor; }
            set
            {
                if (value == _trafficMonitor) return;
                if (_trafficMonitor != null)
                {
                    _trafficMonitor.TrafficUpdated -= monitor_TrafficUpdated;
                    _trafficMonitor.Dispose();
                }
                _trafficMonitor = value;
            }
        }

        /// <summary>
        /// Repeated notifications for the current state are dropped. Each case runs while State
        /// still holds the previous state, which OnDisconnectedStateEntered depends on.
        /// </summary>
        private void vpnConnection_StateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            ConnectionStateChanged connectionState = e.ConnectionState;
            if (State == connectionState.NewState) return;
            switch (connectionState.NewState)
            {
                case ConnectionState.Disconnected:
                    // Passes false for an Unknown reason or BackspacePressedWhenConnecting. For
                    // example, an Unknown reason after Disconnecting with the kill switch on
                    // leaves internet access blocked.
                    OnDisconnectedStateEntered(e.ConnectionState.Reason != DisconnectReason.Unknown &&
                                               e.ConnectionState.Reason != DisconnectReason.BackspacePressedWhenConnecting);
                    break;
                case ConnectionState.Connecting:
                    // The wizard is re-enabled on Disconnected when leaving Connecting, or 15
                    // seconds after Connected.
                    if (FeatureConfiguration.SuppressNewNetworkDialog)
                        RegistryHelper.SwitchNetworkWizardEnabled(false);
                    break;
                case ConnectionState.Connected:
                    OnConnectedStateEntered(false);
                    break;
                case ConnectionState.Disconnecting:
                    GlobalLog.LogMessage("Disconnecting...", LogLevel.Info);
                    // Drops the monitor before the link goes away, so no further traffic events
                    // are forwarded.
                    TrafficMonitor = null;
                    var rasVpn = VpnConnection as RASConnection;
                    if (rasVpn != null)
                    {
                        rasVpn.ConnectionWatcherShouldTrigger = false;
                    }
                    // An Unknown reason counts as an unwanted disconnect. With the kill switch on,
                    // subscribers are notified before the block is applied.
                    if (e.ConnectionState.Reason == DisconnectReason.Unknown && Configuration.KillSwitch)
                    {
                        var handler = NetworkBlocked;
                        if (handler != null) handler(this, EventArgs.Empty);
                        GlobalLog.LogMessage("Blocking InternetConnection through unwanted disconnect", LogLevel.Info);
                        RoutingTable.BlockInternet();
                    }
                    break;
            }
            State = connectionState.NewState;
            FireStateChanged(connectionState);
        }

        /// <summary>
        /// The work depends on the state being left. Leaving Connecting re-enables the wizard.
        /// Leaving Connected with the kill switch on blocks internet access regardless of the
        /// argument. Leaving Disconnecting blocks it only when the kill switch is on and the caller
        /// passed false.
        /// </summary>
        private void OnDisconnectedStateEntered(bool unblockInternetIfBlocked = true)
        {
            //tricky part that should work for many different cases
            bool doUnblockInternet = true;
            bool internetIsBlocked = false;

            switch (State)
            {
                case ConnectionState.Connecting:
                    if (FeatureConfiguration.SuppressNewNetworkDialog) RegistryHelper.SwitchNetworkWizardEnabled(true);
                    break;
                case ConnectionState.Connected:
                    if (FeatureConfiguration.UseTrafficMonitor)
                        _trafficMonitor.Stop();
                    if (Configuration.KillSwitch)
                    {
                        doUnblockInternet = false;
                        GlobalLog.LogMessage("Blocking InternetConnection through unwanted disconnect", LogLevel.Info);
                        RoutingTable.BlockInternet();
                        internetIsBlocked = true;
                    }
                    break;
                case ConnectionState.Disconnecting:
                    GlobalLog.LogMessage("Disconnected...", LogLevel.Info);
                    if (Configuration.KillSwitch && unblockInternetIfBlocked == false)
                    {
                        doUnblockInternet = false;
                        GlobalLog.LogMessage("Blocking InternetConnection through unwanted disconnect", LogLevel.Info);
                        RoutingTable.BlockInternet();
                        internetIsBlocked = true;
                    }
                    break;
            }

            // && binds tighter than ||. Access is unblocked when nothing was blocked here and
            // either there are routes to restore and the caller allows it, or the kill switch is
            // off and BindVPN is on, which undoes the VPN-only routes set on connect.
            if (doUnblockInternet && RoutingTable.HasRoutesToRestore &&
                unblockInternetIfBlocked || doUnblockInternet && Configuration.KillSwitch == false && Configuration.BindVPN)
            {
                RoutingTable.UnblockInternet();
            }

            // DNS leak avoidance is only started on Connected, so leaving Connecting has nothing
            // to stop.
            if (State != ConnectionState.Connecting)
                AdapterList.StopDNSLeakAvoidance();
            // The external adapter reference is kept when the caller asked not to unblock.
            if (unblockInternetIfBlocked)
                AdapterList.ExternAdapter = null;
            AdapterList.VPNAdapter = null;
            // Releasing through the properties also unsubscribes and disposes the connection and
            // the monitor.
            VpnConnection = null;
            TrafficMonitor = null;
            // Raised only after all cleanup is done.
            if (internetIsBlocked)
            {
                var handler = NetworkBlocked;
                if (handler != null) handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// existingConnection is true when CheckforExistingRASConnection adopts an already running
        /// connection; the delayed wizard re-enable and the VPN-only route block are then skipped.
        /// </summary>
        private void OnConnectedStateEntered(bool existingConnection)
        {
            AdapterList.StartDNSLeakAvoidance();

            if (FeatureConfiguration.UseTrafficMonitor)
            {
                InitTrafficMonitor();
                // The monitor is created whenever the feature is enabled, but it is only started
                // when MonitorTraffic is configured.
                if (Configuration.MonitorTraffic)
                {
                    _trafficMonitor.Start();
                }
            }
            // A separate thread waits the 15 seconds so that the state-change handler is not
            // blocked.
            if (!existingConnection)
                new Thread(() =>
                {
                    Thread.Sleep(15000);
                    if (FeatureConfiguration.SuppressNewNetworkDialog)
                        RegistryHelper.SwitchNetworkWizardEnabled(true);
                }).Start();
            FlushARPCache();

            if (Configuration.BindVPN && !existingConnection)
            {
                GlobalLog.LogMessage("Limit connection to VPN only", LogLevel.Debug);
                // Expects AdapterList.VPNAdapter to be set by now; routing is restricted to that
                // adapter's interface index.
                RoutingTable.BlockInternet(AdapterList.VPNAdapter.GetInterfaceIndex());
            }
        }

        private void InitTrafficMonitor()
        {
            TrafficMonitor = new TrafficMonitor(AdapterList.VPNAdapter);
            TrafficMonitor.TrafficUpdated += monitor_TrafficUpdated;
        }

        /// <summary>
        /// Re-raises the monitor's update with this Connection as the sender.
        /// </summary>
        private void monitor_TrafficUpdated(object sender, TrafficInfoEventArgs info)
        {
            var handler = TrafficUpdated;
            if (handler != null) handler(this, info);
        }

        private void FireStateChanged(ConnectionStateChanged e)
        {
            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from causing a null invocation.
            var handler = StateChanged;
            if (handler != null)
                handler(this, new ConnectionStateChangedEventArgs(e));
        }


        /// <summary>
        /// Disconnects the VPN connection
        /// </summary>
        /// <param name="reason">The reason for disconncetion</param>
        public void Disconnect(VPNConnectionDisconnectReason reason)
        {
            // Returns immediately. DisconnectSync runs on a new thread and absorbs its own
            // exceptions.
            new Thread(() => DisconnectSync(reason)).Start();
        }

        /// <summary>
        /// Disconnect the VPN connection and wait for finish
        /// </summary>
        /// <param name="reason">The reason for disconnecting</param>
        public void DisconnectSync(VPNConnectionDisconnectReason reason)
        {
            try
            {
                // Nothing is sent when a disconnect is already under way or done. Without a
                // connection object, State is forced to Disconnected directly and no StateChanged
                // is raised.
                if (State != ConnectionState.Disconnecting && State != ConnectionState.Disconnected)
                {
                    if (_vpnConnection != null)
                        _vpnConnection.Disconnect(reason);
                    else
                        State = ConnectionState.Disconnected;
                }
                TrafficMonitor = null;
            }
            catch
            {
                // Any failure while disconnecting marks the session Disconnected without raising
                // an event.
                State = ConnectionState.Disconnected;
            }
        }

        /// <summary>
        /// Change the primary dns server of the vpn to the given ip address
        /// </summary>
        /// <param name="dnsServer"></param>
        public void UpdateDNS(IPAddress[] dnsServer)
        {
            // Only allowed while Connected. An empty array restores the adapter's original DNS
            // servers when they are known; otherwise the array is passed on as given. Without a
            // VPN adapter, nothing changes.
            if (State != ConnectionState.Connected)
                throw new NotSupportedException("Not connected");
            NetworkHelper.IPAddressValidator(dnsServer);

            NetworkAdapter internalAdapter = AdapterList.VPNAdapter;
            if (internalAdapter != null)
            {
                //if resetting dns server assign the default dns server of the adapter if known
                if (internalAdapter.OrigDnsServer != null && dnsServer.IsEmpty())
                {
                    dnsServer = internalAdapter.OrigDnsServer;
                }
                internalAdapter.SetDNS(dnsServer);
            }
        }

        /// <summary>
        /// Use this if you exited your last session while the program wasn't stopped peacefully (eg: taskmanager ended the process or there was a bug)
        /// 
        /// This method checks for running connections on the local extern network adapter (created by RAS) and assigns them to this session.
        /// </summary>
        public bool CheckforExistingRASConnection(string phonebook)
        {
            // Returns true if a connection is already held. A found connection is stored, marked
            // Connected and given the connected-state setup before the handler is subscribed, so
            // events raised before that line are not seen.
            if (_vpnConnection != null)
            {
                return true;
            }

            var rasConnection = RASConnection.CheckforExistingConnections(phonebook);
            if (rasConnection != null)
            {
                VpnConnection = rasConnection;
                State = ConnectionState.Connected;
                OnConnectedStateEntered( true);
                rasConnection.StateChanged += vpnConnection_StateChanged;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Flushes the ARP cache of the extern adapter
        /// </summary>
        public void FlushARPCache()
        {
            // Also called on every entry into Connected; does nothing when no external adapter is
            // known.
            NetworkAdapter adapter = AdapterList.ExternAdapter;
            if (adapter != null)
                adapter.ClearARPCache();
        }

        #endregion


        #region Dispose

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases the monitor and then the connection through their setters. State and routing
        /// are left as they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                TrafficMonitor = null;
                VpnConnection = null;
            }
        }

        #endregion
    }
}

/*
 * Runs one VPN session for the service. Connect resolves the server address, builds a client for
 * the chosen protocol (RAS for IKEv2 and SSTP, OpenVPN, SoftEther, or a token client for
 * WireGuard) and starts it through ConnectCore. State events from the client and from internal
 * failures go through ConnectionStateChangedHandler, which drops repeats using _lastState, handles
 * each change on a thread-pool task and publishes it through StateChanged only if no newer change
 * has arrived. Leaving a session chooses, from service settings and the LanneTec filter state, to
 * finalize, reconnect through the nested ConnectionWorker, or keep traffic blocked and raise
 * NetworkBlocked. Entering Connected sets up adapter, firewall, split tunnel, an IKEv2 adapter
 * watcher, MTU and traffic monitoring.
 */
using Calmedor.Common;
using Calmedor.Common.Logging;
using Calmedor.ComLib;
using Calmedor.VpnLib.Settings;
using Calmedor.VpnLib.Vpn.SoftEtherVpn;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using AdapterData;
using ConfigErrors;
using CommandLine;
using ConnectionModel;
using ProcessWatch;
using RasVpnConnector;
using RegistryTools;
using ServiceErrors;
using SoftEtherSetup;
using StartErrors;
using TokenVpn;
using TrafficMonitoring;
using VpnClients;
using VpnConnectionHandling;
using VpnLauncher;
using FirewallCore = VpnFirewall.FirewallRules;

namespace Calmedor.VpnLib.Vpn
{
    public partial class Connection : IDisposable, ConnectionInfo
    {
        /// <summary>
        /// Configuration, LanneTec and SoftEtherVpnUpdater are all read through this context on
        /// each access rather than cached here.
        /// </summary>
        private readonly ServiceContext _serviceContext;
        private readonly ILogger _logger;

        /// <summary>
        /// Backing field only; assign through VpnConnection so that handler subscription and
        /// disposal stay paired.
        /// </summary>
        private IVpnClient _vpnConnection;
        private TrafficWatcher _trafficMonitor;
        /// <summary>
        /// Protocol-specific start action that Connect builds and ConnectCore invokes; the closure
        /// captures the credential and settings prepared in Connect.
        /// </summary>
        private Action _connectAsync;
        /// <summary>
        /// Created only for IKEv2 sessions in EnteringConnectedState, and stopped when leaving a
        /// session and in Dispose.
        /// </summary>
        private WmiProcessWatcher _adapterWatcher;
        /// <summary>
        /// Lets AdapterWatcher_ProcessStarted activate the client only once per connected period;
        /// EnteringConnectedState resets it, and it is volatile because the watcher callback sets
        /// it from another thread.
        /// </summary>
        private volatile bool _adapterChangeHandled;
        private readonly ConnectionWorker _worker;
        /// <summary>
        /// Copied into every processed state change as ExternAdapterWatcherRunning; it becomes true
        /// only after watcher.Start succeeds.
        /// </summary>
        private bool _adapterWatcherRunning;
        /// <summary>
        /// Last state accepted by ConnectionStateChangedHandler. It is written synchronously before
        /// the background processing, so it can be ahead of State, which changes only when
        /// RaiseStateChanged runs.
        /// </summary>
        private volatile ConnectionState _lastState;
        private Guid _localGuid;        // identifies the latest state change
        /// <summary>
        /// Published state, written by RaiseStateChanged and by Disconnect when there is no client.
        /// </summary>
        private ConnectionState _state;

        public event EventHandler<ConnectionStateChanged> StateChanged;
        public event EventHandler NetworkBlocked;
        public event EventHandler<TrafficInfo> TrafficUpdated;

        /// <summary>
        /// Decision from a disconnect that HandleNetworkRestore carries out: None finalizes,
        /// Reconnect starts the worker, Drop keeps the network blocked.
        /// </summary>
        private enum NetworkRestoreParams
        {
            None = 0,
            Reconnect = 1,
            Drop = 2
        }

        /// <summary>
        /// Starts Disconnected with RemoteAddress set to None, so the first Connect always resolves
        /// the host.
        /// </summary>
        internal Connection(ServiceContext serviceContext)
        {
            _logger = LoggerFactory.Get("Connection");
            _serviceContext = serviceContext;
            State = ConnectionState.Disconnected;
            _worker = new ConnectionWorker(this);
            RemoteAddress = IPAddress.None;
        }

        /// <summary>
        /// Fallback resolver used when DNS gives no address. ResolveConnectionRemoteAddress invokes
        /// it directly, so it must be set before Connect is called.
        /// </summary>
        public Func<string, AddressFamily, IPAddress[]> ApiResolve { get; set; }

        public SoftEtherVpnUpdater SoftEtherVpnUpdater => _serviceContext.SoftEtherVpnUpdater;
        public LanneTec LanneTec => _serviceContext.LanneTec;
        private Settings.Configuration Configuration => _serviceContext.Configuration;
        /// <summary>
        /// Explicit ConnectionInfo member; the protocol clients receive this object in their
        /// constructors.
        /// </summary>
        NetworkAdapters ConnectionInfo.NetworkAdapters => Configuration.NetworkAdapters;

        /// <summary>
        /// ConnectionStateChangedHandler reads this to turn a Disconnected event into a reconnect,
        /// and EnteringConnectedState reads it to decide whether to lift the full traffic block.
        /// </summary>
        internal bool IsWorkerSignaled
        {
            get { return _worker.IsSignaled; }
        }

        internal bool IsActive { get; private set; }

        public ConnectionState State
        {
            get { return _state; }
            private set { _state = value; }
        }

        public IPAddress RemoteAddress { get; private set; }

        /// <summary>
        /// Assigning the same instance does nothing. Replacing the client unhooks Vpn_StateChanged
        /// from the old one and disposes it, then hooks the new one. Assigning null tears the
        /// current client down.
        /// </summary>
        private IVpnClient VpnConnection
        {
            get { return _vpnConnection; }
            set
            {
                if(value == _vpnConnection)
                    return;

                if(_vpnConnection != null)
                {
                    _vpnConnection.RemoveStateChangedHandler(Vpn_StateChanged);
                    _vpnConnection.Dispose();
                }
                _vpnConnection = value;
                if(value != null)
                {
                    value.AddStateChangedHandler(Vpn_StateChanged);
                }
            }
        }

        /// <summary>
        /// Unlike VpnConnection, the setter only unhooks and disposes the old monitor; callers
        /// attach TrafficUpdated themselves after assigning, as EnteringConnectedState does.
        /// </summary>
        private TrafficWatcher TrafficMonitor
        {
            get { return _trafficMonitor; }
            set
            {
                if(value == _trafficMonitor)
                    return;

                if(_trafficMonitor != null)
                {
                    _trafficMonitor.TrafficUpdated -= TrafficMonitor_TrafficInfo;
                    _trafficMonitor.Dispose();
                }

                _trafficMonitor = value;
            }
        }

        /// <summary>
        /// Rewrites the IP-version tag in the host name, resolves it through DNS, falls back to
        /// ApiResolve, and throws if no address was found; the result is left in RemoteAddress.
        /// </summary>
        private void ResolveConnectionRemoteAddress(String host, VpnProtocol protocol, ServerIpVersionType serverIpVersion)
        {
            // Reset first so that a failed resolution leaves None, and the next Connect resolves
            // again instead of reusing a stale address.
            RemoteAddress = IPAddress.None;

            // IKEv2 is always resolved as IPv4, whatever version was requested.
            if(protocol == VpnProtocol.Ikev2)
                serverIpVersion = ServerIpVersionType.IPv4;

            // postprocessing
            var ipv4Ending = "_ipv4";
            var ipv6Ending = "_ipv6";
            var autoEnding = "_auto";
            // The dot prefix means only a whole trailing label sequence matches. The tag is
            // rewritten only for hosts under the configured ServerDomain.
            string domainSuffix = "." + global::Configuration.GlobalConfig.Get("ServerDomain");

            if(host.EndsWith(domainSuffix))
            {
                int length = host.Length - domainSuffix.Length;
                // A host equal to the bare domain suffix has length 0 and is passed on unchanged.
                if(length > 0)
                {
                    string name = host.Substring(0, length);
                    if(name.EndsWith(ipv4Ending) || name.EndsWith(ipv6Ending) || name.EndsWith(autoEnding))
                    {
                        // All three tags are five characters long, so cutting by the _ipv4 length
                        // strips whichever one matched. Example: "de1_ipv6" plus the suffix gives
                        // name "de1", and with IPv4 requested the host becomes "de1_ipv4" plus the
                        // suffix.
                        name = name.Substring(0, name.Length - ipv4Ending.Length);
                        _logger.Debug("Removed ip version suffix from " + host);
                    }

                    String hostSuffix = null;

                    // For a version value not listed here, hostSuffix stays null and the host
                    // keeps its original tag.
                    switch(serverIpVersion)
                    {
                        case ServerIpVersionType.Auto:
                            hostSuffix = autoEnding;
                            break;
                        case ServerIpVersionType.IPv4:
                            hostSuffix = ipv4Ending;
                            break;
                        case ServerIpVersionType.IPv6:
                            hostSuffix = ipv6Ending;
                            break;
                    }

                    if(hostSuffix != null)
                    {
                        host = name + hostSuffix + domainSuffix;
                        _logger.Debug(String.Format("Connection Host {0} With Ip Version {1}", host, serverIpVersion));
                    }
                }
            }

            // Blocks on the asynchronous resolve through Result. The ServerIpVersionType value is
            // cast directly to AddressFamily.
            RemoteAddress = NetworkHelper.ResolveHostAsync(host, (AddressFamily)serverIpVersion, false).Result;

            if(RemoteAddress.Equals(IPAddress.None))
            {
                _logger.Debug("Cannot resolve connection host, using API resolver");
                IPAddress[] addresses = ApiResolve(host, (AddressFamily)serverIpVersion);

                // A single API address is taken without probing it.
                if(addresses.Length == 1)
                {
                    RemoteAddress = addresses[0];
                }
                else if(addresses.Length > 1)
                {
                    // With several addresses, IPv6 candidates are probed before IPv4 ones, and the
                    // first one CanConnect succeeds on is used. The latency and local address it
                    // reports are discarded.
                    AddressFamily[] match = new AddressFamily[]
                    {
                        AddressFamily.InterNetworkV6,
                        AddressFamily.InterNetwork
                    };

                    long? latency;
                    IPAddress localAddress;

                    foreach(var family in match)
                    {
                        foreach(var address in addresses)
                        {
                            if(address.AddressFamily != family)
                                continue;

                            if(NetworkHelper.CanConnect(address, out latency, out localAddress))
                            {
                                RemoteAddress = address;
                                break;
                            }
                        }

                        // Stops after the first family that yields a reachable address, so an IPv4
                        // address is only used when no IPv6 address connected.
                        if(!RemoteAddress.Equals(IPAddress.None))
                            break;
                    }
                }
            }

            // Connect catches this and turns the message into a Disconnected event.
            if(RemoteAddress.Equals(IPAddress.None))
                throw new Exception(String.Format("Cannot resolve host {0} with ip version {1}", host, serverIpVersion));

            _logger.Debug(String.Format("Resolved remote address {0} with ip version {1}", RemoteAddress, serverIpVersion));
        }

        /// <summary>
        /// Calls made while State is anything other than Disconnected are ignored without raising
        /// an event.
        /// </summary>
        public void Connect(ConnectOptions options, string selectedServer)
        {
            if(State != ConnectionState.Disconnected)
                return;

            // While all traffic is blocked, no new session is started. Instead the safe-reconnect
            // path runs: a Drop result publishes Disconnected directly, and then
            // HandleNetworkRestore either starts the worker or reapplies the block and raises
            // NetworkBlocked.
            if(LanneTec.GetState() == FilterAction.BlockEverything)
            {
                _logger.Debug("Network is blocked, preparing safe reconnect");
                _worker.Cancel();
                var restore = PrepareSafeReconnect();
                if(restore == NetworkRestoreParams.Drop)
                {
                    RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Disconnected)
                    {
                        DisconnectReason = DisconnectReason.Generic
                    });
                }
                HandleNetworkRestore(restore);
                return;
            }

            var credential = new NetworkCredential(options.Username, options.Password);
            // After this line the password is held only in credential, which the connect closure
            // captures.
            options.Password = null;

            // The resolved address is reused only for reconnections that already have one; every
            // other call resolves the host again.
            if(!RemoteAddress.Equals(IPAddress.None) && options.Reconnection)
            {
                _logger.Debug(String.Format("Reusing remote address {0}, reconnection: {1}", RemoteAddress, options.Reconnection));
            }
            else
            {
                try
                {
                    ResolveConnectionRemoteAddress(options.Server, options.Protocol, options.ServerIpVersion);
                }
                catch(Exception e)
                {
                    // Resolution failures are published through RaiseStateChanged directly,
                    // bypassing the duplicate filter in ConnectionStateChangedHandler.
                    _logger.Error(e.Message, null);
                    var stateChange = new ConnectionStateChanged(ConnectionState.Disconnected) { DisconnectReason = DisconnectReason.Generic };
                    stateChange.Message = e.Message;
                    RaiseStateChanged(stateChange);
                    return;
                }
            }

            // Each case assigns VpnConnection first, which disposes any earlier client and hooks
            // Vpn_StateChanged. It then stores the start closure; nothing connects until
            // ConnectCore runs.
            switch(options.Protocol)
            {
                case VpnProtocol.Ikev2:
                case VpnProtocol.Sstp:
                    {
                        var settings = new global::App.Vpn.ConnectionSettings();
                        settings.ServerName = selectedServer;
                        settings.Protocol = options.Protocol;
                        settings.LocalAddress = RemoteAddress;
                        settings.DnsServers = options.DnsAddresses;
                        settings.RouteAddresses = options.DnsAddressesV6;
                        settings.SplitTunnel = Configuration.GetServiceSettings().FirewallParams.Mode;
                        settings.Ikev2Settings = options.IKEv2Configuration;
                        settings.AutoConnect = options.Reconnection;
                        var rasConnection = new RasVpnConnection(settings, this);
                        VpnConnection = rasConnection;
                        _connectAsync = () =>
                            rasConnection.Connect(credential);
                    }
                    break;
                case VpnProtocol.OpenVpn:
                    {
                        var openVpnConnection = new OpenVpnConnection(this);
                        VpnConnection = openVpnConnection;
                        var openVpnSettings = new global::VpnSettings.ConnectionSettings();
                        openVpnSettings.SetConfiguration(options.OpenVpnConfiguration);
                        openVpnSettings.SetHostname(RemoteAddress.ToString());
                        openVpnSettings.SetCredentials(credential);
                        openVpnSettings.SetDnsServers(options.DnsAddresses);
                        openVpnSettings.SetExcludedAddresses(options.DnsAddressesV6);
                        openVpnSettings.SetSplitTunnelMode(Configuration.GetServiceSettings().FirewallParams.Mode);
                        _connectAsync = () =>
                            openVpnConnection.Connect(openVpnSettings);
                    }
                    break;
                case VpnProtocol.SoftEtherVpn:
                    {
                        var connectionHandler = new VpnConnectionHandler(this);
                        VpnConnection = connectionHandler;
                        // The SoftEther settings object is built inside the closure, so its
                        // values, including the split-tunnel mode, are read when ConnectCore runs
                        // it.
                        _connectAsync = () =>
                            connectionHandler.Connect(new SoftEtherSetup.VpnSettings
                            {
                                SoftEtherConfiguration = options.SoftEtherVpnConfiguration,
                                ServerAddress = RemoteAddress.ToString(),
                                Credentials = credential,
                                DnsAddresses = options.DnsAddresses,
                                DnsAddressesV6 = options.DnsAddressesV6,
                                SplitTunnelMode = Configuration.GetServiceSettings().FirewallParams.Mode
                            });
                    }
                    break;
                case VpnProtocol.Wireguard:
                    {
                        var tokenConnection = new TokenVpnConnection(this);
                        VpnConnection = tokenConnection;
                        // WireGuard receives both the original host name and the resolved address
                        // as its endpoint.
                        _connectAsync = () =>
                            tokenConnection.Connect(new global::ClientConfiguration.ConnectionSettings
                            {
                                Hostname = options.Server,
                                Endpoint = RemoteAddress.ToString(),
                                AccessToken = options.AccessToken,
                                Credential = credential,
                                DnsServers = options.DnsAddresses,
                                ExcludedAddresses = options.DnsAddressesV6,
                                TunnelRouting = Configuration.GetServiceSettings().FirewallParams.Mode
                            });
                    }
                    break;
                default:
                    // An unsupported protocol throws to the caller before any client is assigned
                    // or any state event is raised.
                    throw new ArgumentOutOfRangeException(@"ConnectionSettings.Protocol", @"Not implemented");
            }

            ConnectCore();
        }

        /// <summary>
        /// Sends internally generated events down the same path as client events. The sender is
        /// this object, so Vpn_StateChanged logs its type as UNKNOWN.
        /// </summary>
        private void OnInternalStateChanged(ConnectionStateChanged args)
        {
            Vpn_StateChanged(this, args);
        }

        /// <summary>
        /// Subscribed to every client through the VpnConnection setter; client and internal events
        /// both end up here.
        /// </summary>
        private void Vpn_StateChanged(object sender, ConnectionStateChanged args)
        {
            var stateType = "UNKNOWN";
            var vpn = sender as IVpnClient;
            if(vpn != null)
            {
                stateType = vpn.Protocol.ToString();
            }

            _logger.Debug(String.Format("Event from type: {0}, state: {1}, message: {2}", stateType, args.State, args.Message));

            ConnectionStateChangedHandler(args, false);
        }

        /// <summary>
        /// existingConnection is true only when CheckForExistingRASConnection adopts a RAS session.
        /// In that case EnteringConnectedState skips the firewall and registry-marker steps.
        /// </summary>
        private void ConnectionStateChangedHandler(ConnectionStateChanged args, bool existingConnection)
        {
            // Drops events that repeat the state already published, unless another change is
            // still queued (a failure right after Connecting must still be taken).
            if(State == args.State && _lastState == args.State)
            {
                _logger.Warn(String.Format("State {0} is already current", args.State));
                return;
            }

            // Example: a second Connecting arrives while State is still Disconnected. The first
            // check fails because State differs, and this check drops it.
            if(_lastState == args.State)
            {
                _logger.Debug(String.Format("Ignoring reoccurring state {0}", args.State));
                return;
            }

            // Set before the task starts, so the next incoming event is compared against this
            // state at once.
            _lastState = args.State;

            // Each accepted change gets a new token. A task publishes only if its token is still
            // the latest, so a slow task from an older change cannot overwrite a newer one.
            Guid g = Guid.NewGuid();
            _localGuid = g;

            Task.Run(() =>
            {
                _logger.Debug(String.Format("Processing state change from {0} to {1}", State, args.State));

                // A drop while the worker is signaled and the filter is not in kill-switch mode is
                // rewritten to Connecting, and the worker is woken. The usual exit handling is
                // skipped.
                if(args.State == ConnectionState.Disconnected && IsWorkerSignaled &&
                   LanneTec.GetState() != FilterAction.KillSwitch)
                {
                    _logger.Debug("Connection dropped, reconnecting");
                    args.State = ConnectionState.Connecting;
                    _worker.Signal();
                }
                else
                {
                    switch(args.State)
                    {
                        case ConnectionState.Disconnected:
                            // State still holds the previously published state here, because this
                            // change has not been raised yet.
                            ExitingConnectedState(State);
                            break;
                        case ConnectionState.Connecting:
                            // The registry marker is cleared only for a fresh connect from
                            // Disconnected, not for a reconnect.
                            if(State == ConnectionState.Disconnected)
                            {
                                SyncRegistryMarker(false);
                            }
                            break;
                        case ConnectionState.Connected:
                            EnteringConnectedState(existingConnection);
                            break;
                    }
                }

                // Written even for a change that is then skipped as outdated.
                args.ExternAdapterWatcherRunning = _adapterWatcherRunning;

                if(g != _localGuid)
                {
                    _logger.Debug(String.Format("Skipping outdated state {0}, current state ", args.State) + _lastState.ToString());
                    return;
                }

                RaiseStateChanged(args);
            });
        }

        /// <summary>
        /// State is set before handlers run, so they see the new value. Handlers run on the
        /// caller's thread, which is often a thread-pool task.
        /// </summary>
        private void RaiseStateChanged(ConnectionStateChanged args)
        {
            _logger.Debug(String.Format("Connection Changed. From:{0}, To:{1}", State, args.State));
            State = args.State;

            EventHandler<ConnectionStateChanged> h = StateChanged;
            if(h != null)
                h(this, args);
        }

        /// <summary>
        /// Failures are logged as warnings and never thrown, so state handling continues.
        /// </summary>
        private void SyncRegistryMarker(bool value)
        {
            try
            {
                RegistryHelper.SyncRegistryMarker(value);
            }
            catch(Exception e)
            {
                _logger.Warn("Cannot update registry marker: " + e.Message);
            }
        }

        /// <summary>
        /// Clears the running flag and detaches the handler before stopping. The _adapterWatcher
        /// field itself keeps its reference.
        /// </summary>
        private void StopAdapterWatcher(WmiProcessWatcher watcher)
        {
            if(watcher == null)
                return;

            _adapterWatcherRunning = false;
            watcher.ProcessStarted -= AdapterWatcher_ProcessStarted;
            watcher.Stop();
        }

        /// <summary>
        /// After a failed connect (previous state Connecting), the marker is set, and the network
        /// is dropped only if the kill switch is active. After a live session, the service settings
        /// decide. Any other previous state gives None, which finalizes.
        /// </summary>
        private void ExitingConnectedState(ConnectionState previousState)
        {
            var action = NetworkRestoreParams.None;
            StopAdapterWatcher(_adapterWatcher);

            if(previousState == ConnectionState.Connecting)
            {
                SyncRegistryMarker(true);

                if(LanneTec.GetState() == FilterAction.KillSwitch)
                {
                    action = NetworkRestoreParams.Drop;
                }
            }
            else if(previousState == ConnectionState.Connected)
            {
                ServiceSettings settings = Configuration.GetServiceSettings();

                // Reconnect with BindVpn or LimitConnectivityToVpn goes through
                // PrepareSafeReconnect, and reconnect without either goes straight to Reconnect.
                // With no reconnect, BindVpn gives Drop; otherwise the result stays None.
                if(settings.ReconnectIfConnectionDrops)
                {
                    if(settings.BindVpn || settings.FirewallParams.LimitConnectivityToVpn)
                    {
                        action = PrepareSafeReconnect();
                    }
                    else
                    {
                        _logger.Debug("Reconnect without network protection");
                        action = NetworkRestoreParams.Reconnect;
                    }
                }
                else if(settings.BindVpn)
                {
                    action = NetworkRestoreParams.Drop;
                }

                _logger.Warn(String.Format("Disconnect action: {0}", action));
            }

            HandleNetworkRestore(action);
        }

        private void HandleNetworkRestore(NetworkRestoreParams action)
        {
            _logger.Debug(String.Format("Restoring network: {0}", action));

            switch(action)
            {
                case NetworkRestoreParams.None:
                    FinalizeDisconnection();
                    break;
                case NetworkRestoreParams.Reconnect:
                    _worker.Start();
                    break;
                case NetworkRestoreParams.Drop:
                    // Skips the call if everything is already blocked. DNS settings are left
                    // unchanged on this path.
                    if(LanneTec.GetState() != FilterAction.BlockEverything)
                    {
                        LanneTec.BlockEverything();
                    }

                    Log_LeaveDns();
                    NetworkBlocked?.Invoke(this, EventArgs.Empty);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void Log_LeaveDns()
        {
            _logger.Debug("Leave DNS as it is");
        }

        /// <summary>
        /// Only SoftEther and OpenVPN pass the current adapter to the filter; the RAS protocols
        /// pass null. VpnConnection must be set, because its Protocol is read. A filter in
        /// kill-switch mode afterwards means Reconnect; any other state means Drop.
        /// </summary>
        private NetworkRestoreParams PrepareSafeReconnect()
        {
            using(IDisposableLogger log = _logger.GetSubLogger("PrepareSafeReconnect"))
            {
                VpnAdapter networkAdapter = null;

                switch(VpnConnection.Protocol)
                {
                    case VpnProtocol.SoftEtherVpn:
                    case VpnProtocol.OpenVpn:
                        networkAdapter = Configuration.NetworkAdapters.GetCurrentAdapter();
                        break;
                }

                LanneTec.PrepareSafeConnect(networkAdapter, RemoteAddress, null);

                if(LanneTec.GetState() != FilterAction.KillSwitch)
                    return NetworkRestoreParams.Drop;

                return NetworkRestoreParams.Reconnect;
            }
        }

        /// <summary>
        /// Releases the filter first, then refreshes adapters and disposes the traffic monitor and
        /// the client.
        /// </summary>
        public void FinalizeDisconnection()
        {
            LanneTec.VpnDisconnected(null, null, null);
            ClearConnection();
        }

        private void ClearConnection()
        {
            using(IDisposableLogger log = _logger.GetSubLogger("ClearConnection"))
            {
                Configuration.NetworkAdapters.RefreshAdapters(null);
                TrafficMonitor = null;
                VpnConnection = null;
            }
        }

        private void InitializeFirewall()
        {
            try
            {
                FirewallCore.Initialize();
            }
            catch(Exception e)
            {
                _logger.Error("Cannot initialize firewall", e);
            }
        }

        private bool IsConnected()
        {
            return _lastState == ConnectionState.Connected;
        }

        /// <summary>
        /// Runs on the state task when Connected is processed. If no current adapter is found, it
        /// returns early and skips every later step. Most steps re-check IsConnected because
        /// _lastState can move on while this method runs.
        /// </summary>
        private void EnteringConnectedState(bool existingConnection)
        {
            using(IDisposableLogger log = _logger.GetSubLogger("EnteringConnectedState"))
            {
                // Read before _worker.Cancel, so the later firewall choice reflects whether this
                // session came from a reconnect.
                bool workerSignaled = IsWorkerSignaled;
                log.Debug(String.Format("Entering connected state, existing connection: {0}, worker signaled: {1}", existingConnection, workerSignaled));

                _worker.Cancel();
                _adapterChangeHandled = false;

                NetworkAdapters networkAdapters = Configuration.NetworkAdapters;
                VpnAdapter vpnAdapter = networkAdapters.GetVpnAdapter();
                vpnAdapter.ApplySettings();
                log.Debug(String.Format("VPN adapter index: {0}", vpnAdapter.GetInterfaceIndex()));

                VpnAdapter currentAdapter = networkAdapters.GetCurrentAdapter();
                if(currentAdapter == null)
                {
                    log.Error("Cannot find network adapter", null);
                    return;
                }

                ServiceSettings settings = Configuration.GetServiceSettings();

                // Filter changes apply only to new sessions; an adopted RAS session keeps the
                // filter as it is.
                if(IsConnected() && !existingConnection)
                {
                    if(LanneTec.GetState() == FilterAction.AppFilter)
                    {
                        log.Debug("Allowing any process");
                        LanneTec.AllowAnyProcess();
                    }

                    // Without split tunneling, LimitConnectionToVpn restricts traffic to the VPN
                    // interface. Otherwise, a session that came from a reconnect lifts the full
                    // block.
                    if(settings.LimitConnectionToVpn && settings.FirewallParams.Mode == SplitTunnelMode.None)
                    {
                        LanneTec.AllowOnlyVpnInterface(RemoteAddress);
                    }
                    else if(workerSignaled)
                    {
                        LanneTec.UnblockEverythingAndDivert(RemoteAddress);
                    }

                    LanneTec.BlockDNS(currentAdapter);
                    // Split tunnel and firewall setup run on background tasks that are not
                    // awaited.
                    Task.Run(() => LanneTec.ApplySplitTunnel());
                }

                if(IsConnected())
                {
                    Task.Run(() => InitializeFirewall());
                }

                // The field is assigned even if Start threw, so StopAdapterWatcher can still
                // detach and stop it later.
                if(VpnConnection.Protocol == VpnProtocol.Ikev2 && IsConnected())
                {
                    var watcher = new WmiProcessWatcher(vpnAdapter);
                    watcher.ProcessStarted += AdapterWatcher_ProcessStarted;
                    try
                    {
                        log.Debug("Starting adapter watcher for " + vpnAdapter.Name);
                        watcher.Start();
                        _adapterWatcherRunning = true;
                    }
                    catch(Exception e)
                    {
                        log.Error("Cannot start adapter watcher", e);
                    }

                    _adapterWatcher = watcher;
                }

                if(settings.VpnAdapterMtu.HasValue && IsConnected())
                {
                    currentAdapter.SetMtu(settings.VpnAdapterMtu.Value);
                }

                TrafficMonitorParams trafficMonitorParams = Configuration.TrafficMonitorParams;
                if(trafficMonitorParams != null && IsConnected())
                {
                    // The task output by TrafficWatcher.Start is discarded. The handler is
                    // attached after the assignment because the setter does not attach it.
                    TrafficMonitor = TrafficWatcher.Start(currentAdapter, trafficMonitorParams, out Task mt);
                    TrafficMonitor.TrafficUpdated += TrafficMonitor_TrafficInfo;
                }

                if(!existingConnection)
                {
                    // Sets the registry marker after ten seconds unless the session has fallen
                    // back to Connecting. LongRunning is used because the task sleeps for that
                    // time.
                    Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(10000);
                        if(State == ConnectionState.Connecting)
                            return;
                        SyncRegistryMarker(true);
                    }, TaskCreationOptions.LongRunning);
                }

                if(IsConnected())
                {
                    vpnAdapter.FlushArpCache();
                }
            }
        }

        /// <summary>
        /// Marks the client active once per connected period, the first time the IKEv2 adapter
        /// watcher fires.
        /// </summary>
        private void AdapterWatcher_ProcessStarted(object sender, EventArgs e)
        {
            if(_adapterChangeHandled)
                return;

            _adapterChangeHandled = true;

            var connection = VpnConnection;
            if(connection != null)
            {
                _logger.Debug("Adapter watcher triggered, activating connection");
                connection.SetActive(true);
            }
        }

        private void TrafficMonitor_TrafficInfo(object sender, TrafficInfo args)
        {
            EventHandler<TrafficInfo> h = TrafficUpdated;
            if(h != null)
                h(this, args);
        }

        /// <summary>
        /// Always cancels the worker and disposes the traffic monitor. With a client, it calls
        /// SetActive and leaves state changes to the client's events. Without a client, it sets
        /// State directly, and no StateChanged event is raised.
        /// </summary>
        public void Disconnect(bool active)
        {
            _worker.Cancel();

            if(State != ConnectionState.Disconnecting && State != ConnectionState.Disconnected)
            {
                var connection = VpnConnection;
                if(connection != null)
                {
                    connection.SetActive(active);
                }
                else
                {
                    State = ConnectionState.Disconnected;
                }
            }

            TrafficMonitor = null;
        }

        /// <summary>
        /// Connecting is published before the start closure runs. Exceptions thrown synchronously
        /// are mapped to a DisconnectReason and sent through the same duplicate filter as a
        /// Disconnected event.
        /// </summary>
        private void ConnectCore()
        {
            OnInternalStateChanged(new ConnectionStateChanged(ConnectionState.Connecting));

            try
            {
                _connectAsync();
            }
            catch(Exception e)
            {
                DisconnectReason reason = DisconnectReason.Generic;
                string extra = null;

                if(e is VpnConnectException2 connectException)
                {
                    reason = DisconnectReason.ConnectFailed;
                    extra = JsonHelper.SerializeToString(connectException.GetParameters());
                }
                else if(e is VpnStartException startException)
                {
                    reason = DisconnectReason.StartFailed;
                    extra = JsonHelper.SerializeToString(startException.GetErrorState());
                }
                else if(e is ServiceException)
                {
                    reason = DisconnectReason.ServiceFailed;
                }
                else if(e is ConfigException)
                {
                    reason = DisconnectReason.ConfigFailed;
                }
                else if(e is VpnConnectException)
                {
                    // This and any unlisted exception type leave the reason as Generic with a null
                    // Extra.
                    reason = DisconnectReason.Generic;
                }

                var stateChange = new ConnectionStateChanged(ConnectionState.Disconnected) { DisconnectReason = reason };
                stateChange.Message = e.Message;
                stateChange.Extra = extra;

                OnInternalStateChanged(stateChange);
            }
        }

        /// <summary>
        /// Adopts an active RAS connection if there is one.
        /// </summary>
        /// <returns>True if a connection is present.</returns>
        public bool CheckForExistingRASConnection()
        {
            // If a client already exists, the method returns true without adopting anything.
            if(VpnConnection != null)
                return true;

            var rasConnection = RasVpnConnection.CreateFromActiveConnection(this);
            if(rasConnection == null)
                return false;

            VpnConnection = rasConnection;
            // Processed on a background task with existingConnection set to true, so firewall
            // changes and the delayed registry marker are skipped.
            Task.Run(() => ConnectionStateChangedHandler(new ConnectionStateChanged(ConnectionState.Connected), true));
            _logger.Info(String.Format("Found existing RAS connection: {0}", rasConnection.Protocol));

            return true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Tears down the traffic monitor, client, adapter watcher and worker, then releases the
        /// filter. No state event is raised.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!disposing)
                return;

            IsActive = true;
            TrafficMonitor = null;
            VpnConnection = null;
            StopAdapterWatcher(_adapterWatcher);
            _worker.Dispose();
            LanneTec.VpnDisconnected(null, null, null);
        }

        private partial class ConnectionWorker : IDisposable
        {
            /// <summary>
            /// Created outside the constructor; StartLoop() reads its token, so it must exist
            /// before that overload is called.
            /// </summary>
            private CancellationTokenSource _cancellation;
            private bool _signaled;
            private readonly object _sync;
            /// <summary>
            /// Set by Signal to wake the reconnect loop.
            /// </summary>
            private readonly ManualResetEventSlim _signal;
            private readonly Connection _connection;

            public ConnectionWorker(Connection connection)
            {
                _sync = new object();
                _signal = new ManualResetEventSlim();
                _connection = connection;
            }

            public bool IsSignaled
            {
                // Volatile.Read lets callers on other threads see the latest value of the flag.
                get { return Volatile.Read(ref _signaled); }
            }

            public void Signal()
            {
                _signal.Set();
            }

            public void Dispose()
            {
                // The loop is cancelled before its token source and signal are disposed.
                // SafeRunner.Catch wraps each disposal.
                Cancel();
                SafeRunner.Catch(() => _cancellation.Dispose());
                SafeRunner.Catch(() => _signal.Dispose());
            }

            private void StartLoop(CancellationToken token)
            {
                // The token is passed both as task state and as the cancellation token, so a loop
                // cancelled before it is scheduled never runs.
                Task.Factory.StartNew(state => RunReconnectLoop((CancellationToken)state), token, TaskCreationOptions.LongRunning);
            }

            private void StartLoop()
            {
                StartLoop(_cancellation.Token);
            }
        }
    }
}

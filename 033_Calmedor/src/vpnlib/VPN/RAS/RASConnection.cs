using System;
using System.Linq;
using System.Net;
using System.Threading;
using ComLib;
using DotRas;
using vpnlib.Network;
using vpnlib.Utils;

namespace vpnlib.VPN.RAS
{
    /// <summary>
    /// Wraps one Windows RAS VPN session; dials from the phonebook entry matching the chosen
    /// protocol and reports progress through StateChanged.
    /// </summary>
    public class RASConnection : IVPNConnection, IDisposable
    {
        private readonly string _bookpath;
        private readonly VPNProtocol _protocol;
        private RasHandle _connectionHandle;
        private RasDialer _dialer;
        private NetworkAdapter _externAdapter;
        private RASEntry _entry;
        private RasConnectionWatcher _watcher;
        private ConnectionMonitor _connectionMonitor;
        private VPNConnectionDisconnectReason _lastDisconnectReason;
        /// <summary>
        /// While false, watcher_Disconnected ignores events, so a hang-up we start ourselves is not
        /// reported as a lost connection.
        /// </summary>
        public bool ConnectionWatcherShouldTrigger;
        public event EventHandler<ConnectionStateChangedEventArgs> StateChanged;

        public RASConnection(string bookpath, VPNProtocol protocol)
        {
            _bookpath = bookpath;
            _protocol = protocol;
            _lastDisconnectReason = VPNConnectionDisconnectReason.Normal;

            _watcher = new RasConnectionWatcher();
            _watcher.Disconnected += watcher_Disconnected;
            GlobalLog.LogMessage("New connection watcher created");
            ConnectionWatcherShouldTrigger = true;
            _connectionMonitor = new ConnectionMonitor();
        }

        // ReSharper disable SuggestBaseTypeForParameter
        private RASConnection(string bookpath, RasConnection connection)
        {
            _bookpath = bookpath;
            _lastDisconnectReason = VPNConnectionDisconnectReason.Normal;
            _watcher = new RasConnectionWatcher();
            _watcher.Disconnected += watcher_Disconnected;
            GlobalLog.LogMessage("New connection watcher created");
            ConnectionWatcherShouldTrigger = true;
            _connectionMonitor = new ConnectionMonitor();

            using (var book = new Phonebook(bookpath))
                _entry = book.GetEntries().First(e => e.EntryName == connection.EntryName);

            AdapterList.ExternAdapter = _externAdapter =
                new NetworkAdapter(connection.Device.Name, _entry.EntryName);

            _protocol = _entry.Protocol;

            // StateChanged is not raised here because nothing can have subscribed yet inside the
            // constructor.
            if (connection.GetConnectionStatus().ConnectionState == RasConnectionState.Connected)
            {
                //seems to be still connected
                _connectionHandle = connection.Handle;
                OnConnected(false, connection);
            }
        }
        // ReSharper restore SuggestBaseTypeForParameter

        private void FireStateChanged(ConnectionStateChanged state)
        {
            // Copy to a local so a handler removed on another thread between the check and the
            // call cannot leave a null delegate.
            var h = StateChanged;
            if (h != null)
                h(this, new ConnectionStateChangedEventArgs(state));
        }

        public void Disconnect(VPNConnectionDisconnectReason reason)
        {
            _lastDisconnectReason = reason;
            // Watcher events are turned off before hanging up so our own disconnect does not come
            // back as a ConnectionWatcher drop.
            ConnectionWatcherShouldTrigger = false;
            _watcher.EnableRaisingEvents = false;
            _watcher.Disconnected -= watcher_Disconnected;
            // Gives pending watcher callbacks a second to drain before the state is changed.
            Thread.Sleep(1000);
            FireStateChanged(new ConnectionStateChanged(ConnectionState.Disconnecting));

            var d = _dialer;
            // While a dialer exists the dial is still in progress, so it is cancelled; otherwise
            // the live connection is found by handle and hung up.
            if (d != null)
            {
                if (d.IsBusy)
                {
                    d.DialAsyncCancel();
                }
            }
            else
            {
                if (_connectionHandle != null)
                {
                    var con = RasConnection.GetActiveConnections()
                        .FirstOrDefault(c => c.Handle == _connectionHandle);
                    if (con != null)
                    {
                        con.HangUp();
                        GlobalLog.LogMessage("Connection closed " + con.EntryName, LogLevel.Info);
                    }
                }
            }

            // Cleared in every case, which also keeps ConnectionMonitorOnMainInterfaceWentDown
            // from calling Disconnect a second time.
            _connectionHandle = null;

            // User is the default; only PauseMode and ConnectionMonitor (the main interface went
            // down) map to other reasons, and every other value reports User.
            var state = new ConnectionStateChanged(ConnectionState.Disconnected)
            {
                Reason = DisconnectReason.User
            };
            if (reason == VPNConnectionDisconnectReason.PauseMode)
                state.Reason = DisconnectReason.PauseMode;
            if (reason == VPNConnectionDisconnectReason.ConnectionMonitor)
                state.Reason = DisconnectReason.Error;
            FireStateChanged(state);
        }

        public void Connect(System.Net.NetworkCredential credential)
        {
            // Set again because an earlier Disconnect left it false.
            ConnectionWatcherShouldTrigger = true;

            //load entry from book
            try
            {
                using (var book = new Phonebook(_bookpath))
                    _entry = book.GetEntry(_protocol);
            }
            catch (InvalidOperationException)
            {
                throw new ArgumentException("No Entry found in the phonebook for given protocol " + _protocol);
            }

            try
            {
                //1st hangup other connections
                var cons = RasConnection.GetActiveConnections();
                // Every active RAS connection is hung up, including ones that belong to other
                // programs or entries, before dialing.
                foreach (var c in cons)
                    c.HangUp();

                FireStateChanged(new ConnectionStateChanged(ConnectionState.Connecting));

                // Drops any earlier dialer and its handlers so its late events cannot fire states
                // for this attempt.
                DisposeDialer(ref _dialer);

                // Stored credentials are turned off so only the supplied credential is used; the
                // dial gives up after 30000 ms (30 s).
                var dialer = new RasDialer
                {
                    AllowUseStoredCredentials = false,
                    PhoneBookPath = _bookpath,
                    EntryName = _entry.EntryName,
                    Timeout = 30000,
                    Credentials = credential
                };

                dialer.DialCompleted += dialer_DialCompleted;
                dialer.StateChanged += dialer_StateChanged;

                var iface = ""; //could be used to use non default interface
                // The adapter that routes to the server is the one later watched for loss of
                // connectivity, and it supplies the default MTU.
                AdapterList.ExternAdapter = _externAdapter = RoutingTable.GetAdapterForTarget(_entry.Server, out iface);
                _connectionMonitor.Setup(AdapterList.ExternAdapter);
                // Every Connect call adds this handler again, so after N dials one interface-down
                // event runs it N times.
                _connectionMonitor.MainInterfaceWentDown += ConnectionMonitorOnMainInterfaceWentDown;

                // Ties the dial to the same interface that routes to the server.
                dialer.InterfaceIndex = (int)_externAdapter.GetInterfaceIndex();

                GlobalLog.LogMessage("Start Connecting using RAS, Entryname: " + _entry.EntryName + "; Protocol: " + _protocol);


                // Stored before DialAsync so Disconnect can cancel a dial that is still running.
                _dialer = dialer;
                _connectionHandle = dialer.DialAsync();
            }
            catch (Exception ex)
            {
                // Any setup failure reports Disconnected before rethrowing so listeners do not
                // stay in Connecting.
                GlobalLog.LogMessage("Exception in dialer initialization: " + ex.Message, LogLevel.Error);
                FireStateChanged(new ConnectionStateChanged(ConnectionState.Disconnected));
                throw;
            }
        }

        private void ConnectionMonitorOnMainInterfaceWentDown(object sender, EventArgs eventArgs)
        {
            //we lost internet connectivity
            //disconnect vpn connection
            if (_connectionHandle != null)
                Disconnect(VPNConnectionDisconnectReason.ConnectionMonitor);
        }

        private void dialer_StateChanged(object sender, StateChangedEventArgs e)
        {
            GlobalLog.LogMessage("Connection State changed: " + e.State);
            // A nonzero ErrorCode means the dial failed at this step; the failure is reported
            // right away with the RAS code and message.
            if (e.ErrorCode != 0)
            {
                //vpn error something bad happend
                GlobalLog.LogMessage("Dial Error: " + e.ErrorMessage + " (Code: "+e.ErrorCode+")", LogLevel.Warning);

                var state = new ConnectionStateChanged(ConnectionState.Disconnected) {
                    Reason = DisconnectReason.Error,
                    Message = e.ErrorMessage,
                    ErrorCode = e.ErrorCode
                };
                FireStateChanged(state);
            }
        }

        private void dialer_DialCompleted(object sender, DialCompletedEventArgs e)
        {
            // A failure that is neither a timeout nor an error is reported as Disconnected with no
            // reason set.
            if (!e.Connected)
            {
                var state = new ConnectionStateChanged(ConnectionState.Disconnected);
                //nicht verbunden, aus grund 
                if (e.TimedOut)
                {
                    GlobalLog.LogMessage("Timeout during dial", LogLevel.Warning);
                    state.Reason = DisconnectReason.TimeOut;
                    state.Message = "Timeout during dial";
                }
                else if (e.Error != null)
                {
                    GlobalLog.LogMessage("Error during dial: " + e.Error.Message, LogLevel.Warning);
                }
                FireStateChanged(state);
                DisposeDialer(ref _dialer);
                return;
            }
            
            //connected yeah!
            GlobalLog.LogMessage("Dial completed", LogLevel.Info);
            // First throws if the handle has already vanished from the active list.
            var con = RasConnection.GetActiveConnections().First(c => c.Handle == e.Handle);
            OnConnected(true, con);
            DisposeDialer(ref _dialer);
        }

        /// <summary>
        /// fireEvent is false when an existing session is adopted, because the constructor runs
        /// before anyone can subscribe.
        /// </summary>
        private void OnConnected(bool fireEvent, RasConnection con)
        {
            AdapterList.VPNAdapter = new NetworkAdapter(con.Device.Name, _entry.EntryName);
            var adapter = AdapterList.VPNAdapter;


            //add vpn connection and auto-startup service to monitor
            _connectionMonitor.AddVpnConnectionToMonitor(con.EntryName);

            // Store previous DNS Server
            adapter.OrigDnsServer = adapter.GetDNS().Take(2).ToArray();

            // The linkage fix runs only on systems older than Vista.
            if (!OSVersionHelper.IsWindowsVistaOrGreater)
            {
                //this line has problems on windows 7
                //its not required on windows 7 because it 
                //does not implement "classic" type routing
                RegistryHelper.FixLinkageBind();
            }

            // Set MTU
            adapter.SetMTU(Configuration.VPNAdapaterMTU.HasValue?Configuration.VPNAdapaterMTU.Value:_externAdapter.GetMTU());

            // Set DNS
            if (!_entry.DnsAddresses.IsEmpty() &&
                _entry.DnsAddresses.All(b => !Equals(IPAddress.Any, b)))
            {
                adapter.SetDNS(_entry.DnsAddresses);
            }

            if (fireEvent)
                FireStateChanged(new ConnectionStateChanged(ConnectionState.Connected));

            // IKEv2 waits 10 s before the watcher starts and the link is checked; other protocols
            // start at once on a new thread.
            if (_protocol == VPNProtocol.IKEV2)
            {
                // IKEv2 is not connected immediately
                var watcherStartup = new Thread(watcher_DelayStartup);
                watcherStartup.Start(new object[] { 10,con });
            }
            else
            {
                var watcherStartup = new Thread(watcher_DelayStartup);
                watcherStartup.Start(new object[] {0,con});
            }
            GlobalLog.LogMessage("Connection Watcher running");
        }

        private void watcher_DelayStartup(object arg)
        {
            var arr = (object[]) arg;
            var interval = (int) arr[0];
            var con = (RasConnection)arr[1];

            // The interval is in seconds.
            Thread.Sleep(new TimeSpan(0, 0, interval));
            _watcher.Disconnected -= watcher_Disconnected;
            _watcher.Disconnected += watcher_Disconnected;
            _watcher.EnableRaisingEvents = true;
            ConnectionWatcherShouldTrigger = true;

            try
            {
                //check connection
                if (con == null || con.GetConnectionStatus().ConnectionState != RasConnectionState.Connected)
                {
                    GlobalLog.LogMessage("DelayWatcher caught unconnected !", LogLevel.Warning);
                    Disconnect(VPNConnectionDisconnectReason.DelayConnectionWatcher);                    
                }
            }
            catch (Exception)
            {
                GlobalLog.LogMessage("DelayWatcher caught unconnected !", LogLevel.Warning);
                Disconnect(VPNConnectionDisconnectReason.DelayConnectionWatcher);
            }
        }

        private void watcher_Disconnected(object sender, RasConnectionEventArgs e)
        {
            if (!ConnectionWatcherShouldTrigger)
                return;
            // In pause mode one watcher disconnect is skipped; see the note below.
            if (_lastDisconnectReason == VPNConnectionDisconnectReason.PauseMode)
            {
                //Disconnect due to going into pause mode was triggered.
                //Newer versions on Android have a black screen for about 25 described a as taking a screenshot.
                //Therefore RasCService thinks we have lost connection to the VPN server 
                //(because it sits there waiting for a response from the server and does not get one due to the black screen)
                //However, once the screen is available again (after 25 seconds) our middleware still thinks everything is connected and up.
                //As a temporary solution we ignore one disconnect from the RasConnectionWatcher
                GlobalLog.LogMessage("Connection disconnect detected by ConnectionWatcher, but pause mode set. Skipping");
            }
            else
            {
                if (_lastDisconnectReason == VPNConnectionDisconnectReason.Normal)
                    GlobalLog.LogMessage("Connection disconnect detected by ConnectionWatcher");

                // Any disconnect not skipped here is reported as a ConnectionWatcher drop with ErrorCode -1.
                var state = new ConnectionStateChanged(ConnectionState.Disconnected)
                {
                    Reason = DisconnectReason.ConnectionWatcher,
                    Message = "Connection disconnect detected",
                    ErrorCode = -1
                };
						
                FireStateChanged(state);
            }
        }

        /// <summary>
        /// Returns a session for the first phonebook entry found connected, or null when none is.
        /// </summary>
        public static RASConnection CheckforExistingConnections(string phonebook)
        {
            //use phonebook to extract connection names
            //compare with active connection names and reconnect
            string[] names;
            using (var pb = new Phonebook(phonebook))
                names = pb.GetEntries().Select(e => e.EntryName).ToArray();
            var cons = RasConnection.GetActiveConnections()
                .Where(c => names.Contains(c.EntryName) )
                .ToList();
            if (!cons.Any())
                return null;

            // ReSharper disable LoopCanBeConvertedToQuery
            foreach (var con in cons)
            {
                var state = con.GetConnectionStatus().ConnectionState;
                // A connection still in progress gets one 100 ms wait before its state is read
                // again.
                if (state != RasConnectionState.Connected &&
                    state != RasConnectionState.Disconnected)
                {
                    Thread.Sleep(100); //give it some time to establish connection
                }

                state = con.GetConnectionStatus().ConnectionState;
                if (state == RasConnectionState.Connected)
                {
                    //seems to be still connected
                    return new RASConnection(phonebook, con);
                }
            }
            // ReSharper restore LoopCanBeConvertedToQuery
            return null;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Unhooks the handlers before disposing and nulls the caller's field, so calling it twice
        /// does nothing.
        /// </summary>
        private void DisposeDialer(ref RasDialer dialer)
        {
            var d = dialer;
            if (d == null)
                return;
            d.DialCompleted -= dialer_DialCompleted;
            d.StateChanged -= dialer_StateChanged;
            d.Dispose();
            dialer = null;
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeDialer(ref _dialer);
            }
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using BraroTor.Client.Common.Services;
using ComLib;

namespace BraroTor.Client.Common.Helpers
{
    /// <summary>
    /// The client's view of the VPN connection that the service dials from the client's
    /// phonebook (vpn.pbk in the app-data folder), with hooks for what a client does when a
    /// connection comes up, drops or the network is blocked. A program may put its own subclass
    /// into Instance.
    /// </summary>
    public class RasHelper
    {
        private const string PhonebookFileName = "vpn.pbk";
        private static readonly object _instanceLock = new object();
        private static RasHelper _instance;

        protected readonly ServiceInterface _serviceInterface;

        /// <summary>
        /// The protocols still to try after a timeout while connecting; filled with the supported
        /// ones when a connection attempt starts anew.
        /// </summary>
        protected List<VPNProtocol> _fallbackProtocols = new List<VPNProtocol>();

        protected VPNProtocol _lastTriedToConnect;

        public static RasHelper Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    return _instance ?? (_instance = new RasHelper());
                }
            }
            set
            {
                lock (_instanceLock)
                {
                    _instance = value;
                }
            }
        }

        /// <summary>
        /// Raised after the hooks have run, with the state just entered.
        /// </summary>
        public event StateChangedEventHandler ConnectionStateChanged;

        public ConnectionState CurrentState { get; private set; }

        public bool IsNetworkBlocked { get; set; }

        protected RasHelper()
        {
            _serviceInterface = ServiceInterface.Instance;
            _serviceInterface.Connection.StateChanged += OnServiceStateChanged;
            _serviceInterface.Connection.NetworkBlocked += OnServiceNetworkBlocked;
        }

        private static string PhonebookPath
        {
            get { return GlobalInfo.AppDataFolder + PhonebookFileName; }
        }

        /// <summary>
        /// Points the service at the client's phonebook and adds an entry for each protocol the
        /// service supports (kept when it exists), for the selected server and the saved DNS.
        /// </summary>
        public void InitializePhonebook()
        {
            var settings = GlobalInfo.Settings;
            var phonebook = _serviceInterface.Phonebook;
            phonebook.SetPhoneBookPath(PhonebookPath);

            IPAddress address;
            var dns = new[] { settings.Dns, settings.Dns2 }
                .Where(d => IPAddress.TryParse(d, out address))
                .Select(IPAddress.Parse)
                .ToArray();

            foreach (var protocol in _serviceInterface.Configuration.GetSupportedProtocols())
            {
                var options = new EntryOption
                {
                    Server = settings.SelectedServer != null ? settings.SelectedServer.Host : string.Empty,
                    Protocol = protocol,
                    DNS = dns.Length > 0 ? new DNSOptions { DNSServer = dns } : null
                };
                phonebook.CreateEntry(GlobalInfo.ProviderInstance.AppName + " " + protocol, options, false);
            }
        }

        /// <summary>
        /// Sets the server of every phonebook entry.
        /// </summary>
        public void UpdateServer(string host)
        {
            _serviceInterface.Phonebook.UpdateAllServer(host);
        }

        /// <summary>
        /// Asks the service to dial with the saved user name and password. resetFallback starts a
        /// new attempt with all supported protocols as fallbacks; false goes on with the fallbacks
        /// left. Returns false when the service refused or could not be reached.
        /// </summary>
        public bool Connect(VPNProtocol protocol, bool resetFallback = true)
        {
            try
            {
                if (resetFallback)
                    _fallbackProtocols = _serviceInterface.Configuration.GetSupportedProtocols().ToList();
                _lastTriedToConnect = protocol;
                _serviceInterface.Connection.Connect(protocol, PhonebookPath, GlobalInfo.Settings.Username, GetUserPwd());
                return true;
            }
            catch (Exception ex)
            {
                GlobalLog.Instance.WriteToLog("Connecting with " + protocol + " failed: " + ex.Message, LogLevel.Error);
                return false;
            }
        }

        public void Disconnect()
        {
            Disconnect(VPNConnectionDisconnectReason.Normal);
        }

        public void Disconnect(VPNConnectionDisconnectReason reason)
        {
            _serviceInterface.Connection.Disconnect(reason);
        }

        /// <summary>
        /// True when the service holds a connection or finds one of the phonebook's entries
        /// connected (it then takes that one over without reporting a state change).
        /// </summary>
        public bool HasActiveConnection()
        {
            return _serviceInterface.Connection.CheckforExistingRASConnections(PhonebookPath);
        }

        public bool IsConnectedToVPN()
        {
            return _serviceInterface.Connection.GetCurrentConnectionState() == ConnectionState.Connected;
        }

        /// <summary>
        /// Takes a connection found by HasActiveConnection as connected.
        /// </summary>
        public void SetConnectedForce()
        {
            CurrentState = ConnectionState.Connected;
            FireConnectionStateChanged(ConnectionState.Connected);
        }

        /// <summary>
        /// Keeps the VPN password in the settings (PrivateData), encrypted for the current Windows
        /// user; the caller saves the settings.
        /// </summary>
        public void SaveUserPwd(string password)
        {
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            GlobalInfo.Settings.PrivateData = Convert.ToBase64String(data);
        }

        private static string GetUserPwd()
        {
            var saved = GlobalInfo.Settings.PrivateData;
            if (string.IsNullOrEmpty(saved))
                return null;
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(saved), null, DataProtectionScope.CurrentUser));
        }

        protected virtual void OnNetworkDisabled()
        {
        }

        protected virtual void OnConnectedStateEntered()
        {
        }

        protected virtual void OnDisconnectStateEntered(ConnectionStateChanged state)
        {
        }

        /// <summary>
        /// The hooks run while CurrentState still holds the state being left. A drop that the
        /// service's connection watcher saw is dialled again with the same protocol when the user
        /// wants reconnecting.
        /// </summary>
        private void OnServiceStateChanged(ConnectionStateChanged state)
        {
            switch (state.NewState)
            {
                case ConnectionState.Connected:
                    OnConnectedStateEntered();
                    break;
                case ConnectionState.Disconnected:
                    OnDisconnectStateEntered(state);
                    if (state.Reason == DisconnectReason.ConnectionWatcher && GlobalInfo.Settings.ReconnectIfConnectionDrops)
                    {
                        var protocol = _lastTriedToConnect;
                        Task.Factory.StartNew(() => Connect(protocol, false));
                    }
                    break;
            }
            CurrentState = state.NewState;
            FireConnectionStateChanged(state.NewState);
        }

        private void OnServiceNetworkBlocked()
        {
            IsNetworkBlocked = true;
            OnNetworkDisabled();
        }

        private void FireConnectionStateChanged(ConnectionState state)
        {
            var handler = ConnectionStateChanged;
            if (handler != null) handler(this, state);
        }
    }
}

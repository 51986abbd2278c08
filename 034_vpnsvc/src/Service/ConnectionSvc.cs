using System;
using System.Net;
using System.ServiceModel;
using ComLib;
using vpnlib;
using vpnlib.Network;
using vpnlib.VPN;

namespace vpnsvc.Service
{
    /// <summary>
    /// One instance per client session over the service's single VPN connection; the
    /// connection's state, blocked-network and traffic events go to this session's callback.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ConnectionSvc : IConnection, IDisposable
    {
        internal static readonly Connection VpnConnection = new Connection();

        private readonly IConnectionCallback _callback;

        public ConnectionSvc()
        {
            _callback = OperationContext.Current.GetCallbackChannel<IConnectionCallback>();
            VpnConnection.StateChanged += OnStateChanged;
            VpnConnection.NetworkBlocked += OnNetworkBlocked;
            VpnConnection.TrafficUpdated += OnTrafficUpdated;
        }

        public void Connect(VPNProtocol protocol, string configPath, string username, string password)
        {
            try
            {
                VpnConnection.Connect(protocol, configPath, username, password);
            }
            catch (NotSupportedException ex)
            {
                throw new FaultException<NotSupportedFault>(new NotSupportedFault(), ex.Message);
            }
        }

        public void Disconnect(VPNConnectionDisconnectReason reason)
        {
            VpnConnection.Disconnect(reason);
        }

        public ConnectionState GetCurrentConnectionState()
        {
            return VpnConnection.State;
        }

        public void UpdateDNS(IPAddress[] dnsServer)
        {
            VpnConnection.UpdateDNS(dnsServer);
        }

        public void FlushARPCache()
        {
            VpnConnection.FlushARPCache();
        }

        public bool CheckforExistingRASConnections(string phonebook)
        {
            return VpnConnection.CheckforExistingRASConnection(phonebook);
        }

        private void OnStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            Notify(() => _callback.ConnectionStateChanged(e.ConnectionState));
        }

        private void OnNetworkBlocked(object sender, EventArgs e)
        {
            Notify(() => _callback.NetworkDisabled());
        }

        private void OnTrafficUpdated(object sender, TrafficInfoEventArgs e)
        {
            Notify(() => _callback.TrafficUpdate(e.TrafficInfo));
        }

        /// <summary>
        /// A session whose client has gone stops receiving events.
        /// </summary>
        private void Notify(Action call)
        {
            try
            {
                call();
            }
            catch (Exception ex)
            {
                GlobalLog.LogMessage("Connection callback failed: " + ex.Message, LogLevel.Warning);
                Dispose();
            }
        }

        public void Dispose()
        {
            VpnConnection.StateChanged -= OnStateChanged;
            VpnConnection.NetworkBlocked -= OnNetworkBlocked;
            VpnConnection.TrafficUpdated -= OnTrafficUpdated;
        }
    }
}

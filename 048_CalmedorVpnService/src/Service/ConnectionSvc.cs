using System;
using System.Net;
using System.ServiceModel;
using Calmedor.ComLib;
using Calmedor.Common.Logging;
using Calmedor.VpnLib;
using Calmedor.VpnLib.Vpn;
using Calmedor.VpnLib.Vpn.Ras;

namespace Calmedor.VpnService.Service
{
    /// <summary>
    /// One instance per client session over the hub's connection; the connection's state, blocked
    /// network and traffic, the firewall's errors, the SoftEther update and the external network's
    /// changes go to this session's callback.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class ConnectionSvc : IConnection, IDisposable
    {
        private static readonly ILogger Logger = LoggerFactory.Get("ConnectionSvc");

        private readonly IConnectionCallback callback;
        private readonly ServiceContext context = Program.Context;

        public ConnectionSvc()
        {
            callback = OperationContext.Current.GetCallbackChannel<IConnectionCallback>();
            Connection.StateChanged += OnStateChanged;
            Connection.NetworkBlocked += OnNetworkBlocked;
            Connection.TrafficUpdated += OnTrafficUpdated;
            context.LanneTec.OnException += OnLanneTecException;
            context.SoftEtherVpnUpdater.Updated += OnSoftEtherVpnUpdated;
            context.ExternAdapterChangeHandler.ExternAdapterChanged += OnExternAdapterChanged;
        }

        private Connection Connection => context.Connection;

        /// <summary>
        /// Ends what a blocked network left undone: the disconnected firewall rules and the
        /// connection's clean-up.
        /// </summary>
        public void EnableNetwork()
        {
            Connection.FinalizeDisconnection();
        }

        public void PrepareRasBook()
        {
            RasHelper.PrepareRasBook(RasHelper.GetPhonebookPath(VpnProtocol.Ikev2));
        }

        public IPAddress RemoteAddress()
        {
            return Connection.RemoteAddress;
        }

        /// <summary>
        /// This session's client resolves the server's name when DNS cannot.
        /// </summary>
        public void Connect(ConnectOptions options)
        {
            Connection.ApiResolve = callback.ApiResolve;
            Connection.Connect(options, options.Server);
        }

        public void Disconnect(bool hard)
        {
            Connection.Disconnect(hard);
        }

        public bool CheckForExistingRasConnections()
        {
            return Connection.CheckForExistingRASConnection();
        }

        public ConnectionState GetCurrentConnectionState()
        {
            return Connection.State;
        }

        public void BeginUpdateSoftEtherVpn(string url, string hash)
        {
            context.SoftEtherVpnUpdater.BeginUpdate(url, hash);
        }

        /// <summary>
        /// The last change of the external network when no client took it, else null.
        /// </summary>
        public NetworkChangeInfo GetLastNonHandledNetworkChange()
        {
            var change = context.ExternAdapterChangeHandler.LastChange;
            return change == null || change.Handled ? null : change.NetworkChangeInfo;
        }

        private void OnStateChanged(object sender, ConnectionStateChanged e)
        {
            Notify(() => callback.ConnectionStateChanged(e));
        }

        private void OnNetworkBlocked(object sender, EventArgs e)
        {
            Notify(() => callback.NetworkDisabled());
        }

        private void OnTrafficUpdated(object sender, TrafficInfo e)
        {
            Notify(() => callback.TrafficUpdate(e));
        }

        private void OnLanneTecException(object sender, EventArgs e)
        {
            Notify(() => callback.OnLanneTecException());
        }

        private void OnSoftEtherVpnUpdated(object sender, string hash)
        {
            Notify(() => callback.SoftEtherVpnUpdated(hash));
        }

        /// <summary>
        /// A change this session's client was told of counts as handled.
        /// </summary>
        private void OnExternAdapterChanged(object sender, ExternAdapterChangeEventArgs e)
        {
            if (Notify(() => callback.OnNetworkChange(e.NetworkChangeInfo)))
                e.Handled = true;
        }

        /// <summary>
        /// A session whose client has gone stops receiving events.
        /// </summary>
        private bool Notify(Action call)
        {
            try
            {
                call();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn("Connection callback failed: " + ex.Message);
                Dispose();
                return false;
            }
        }

        public void Dispose()
        {
            Connection.StateChanged -= OnStateChanged;
            Connection.NetworkBlocked -= OnNetworkBlocked;
            Connection.TrafficUpdated -= OnTrafficUpdated;
            context.LanneTec.OnException -= OnLanneTecException;
            context.SoftEtherVpnUpdater.Updated -= OnSoftEtherVpnUpdated;
            context.ExternAdapterChangeHandler.ExternAdapterChanged -= OnExternAdapterChanged;
        }
    }
}

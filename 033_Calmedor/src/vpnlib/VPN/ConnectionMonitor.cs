using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ComLib;
using vpnlib.Network;

namespace vpnlib.VPN
{
    /// <summary>
    /// Monitors NetworkAdapter changing events
    /// </summary>
    public class ConnectionMonitor
    {
        /// <summary>
        /// Registers for Network List Manager COM events; the connectivity callback is empty, so
        /// only the registration itself has an effect.
        /// </summary>
        private class ConnectionWatcherInternal : NETWORKLIST.INetworkListManagerEvents
        {
            private IConnectionPoint m_icp;
            private NETWORKLIST.INetworkListManager m_nlm;
            private int m_cookie = 0;
            public ConnectionWatcherInternal()
            {
                // Creates the Network List Manager COM object from its CLSID.
                m_nlm = (NETWORKLIST.NetworkListManager)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
            }

            public NETWORKLIST.INetworkListManager NLM
            {
                get { return this.m_nlm; }
            }
            public void ConnectivityChanged(NETWORKLIST.NLM_CONNECTIVITY newConnectivity)
            {
            }
            public void SetUpEventListener()
            {
                IConnectionPointContainer icpc = (IConnectionPointContainer)m_nlm;
                Guid iidINetworkListManagerEvents = typeof(NETWORKLIST.INetworkListManagerEvents).GUID;

                icpc.FindConnectionPoint(ref iidINetworkListManagerEvents, out m_icp);
                // The cookie from Advise is kept for Unadvise in DeleteEventListener.
                m_icp.Advise(this, out m_cookie);
            }

            public void DeleteEventListener()
            {
                // Requires SetUpEventListener to have run first, otherwise m_icp is null.
                m_icp.Unadvise(m_cookie);
            }
        }

        /// <summary>
        /// Delegate for network change events.
        /// </summary>
        public delegate void MainInterfaceDownEvent(object sender, EventArgs e);
        /// <summary>
        /// Declared but no event of this type is raised here.
        /// </summary>
        public delegate void VpnConnectionNoInternetEvent(object sender, EventArgs e);

        /// <summary>
        /// Raised when the main interface went down, to signal that it might be unsecured to communicate over the
        /// network now.
        /// Happens also when there is a major network switch (for example if the WIFI was disabled and therefor now lan nic is in use)
        /// </summary>
        public event MainInterfaceDownEvent MainInterfaceWentDown;


        //hook for other classes events
        private NetworkAdapter _mainAdapter;
        private string _vpnConnectionName;
        private ConnectionWatcherInternal _internalWatcher;

        /// <summary>
        /// Sets up the required 
        /// </summary>
        /// <param name="mainAdapter"></param>
        public void Setup(NetworkAdapter mainAdapter)
        {
            // Without an adapter no listeners are set up; Cleanup then fails because
            // _internalWatcher stays null.
            if (mainAdapter == null)
            {
                GlobalLog.LogMessage("Could not set up ConnectionMonitor, no extern adapter found!", LogLevel.Error);
                return;
            }
            _mainAdapter = mainAdapter;

            _internalWatcher = new ConnectionWatcherInternal();
            _internalWatcher.SetUpEventListener();

            NetworkChange.NetworkAddressChanged += NetworkChangeOnNetworkAddressChanged;
        }

        /// <summary>
        /// Defines a VPN connection under the elevated process which needs to be monitored
        /// </summary>
        /// <param name="rasConnectionName"></param>
        public void AddVpnConnectionToMonitor(string rasConnectionName)
        {
            _vpnConnectionName = rasConnectionName;
        }

        /// <summary>
        /// Must be called only after a successful Setup.
        /// </summary>
        public void Cleanup()
        {
            NetworkChange.NetworkAddressChanged -= NetworkChangeOnNetworkAddressChanged;
            _internalWatcher.DeleteEventListener();
        }

        /// <summary>
        /// Handles network address changed event - mostly this means that the connection is cut down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void NetworkChangeOnNetworkAddressChanged(object sender, EventArgs eventArgs)
        {
            // Any address change on any interface leads here; the main adapter is looked up again
            // by ID each time.
            NetworkInterface foundMainAdapter =
                NetworkInterface.GetAllNetworkInterfaces()
                                .FirstOrDefault(
                                    m => m.Id == _mainAdapter.ID);
            if (foundMainAdapter == null)
            {
                GlobalLog.LogMessage("Could not find active main adapter anymore. Disconnecting the VPN anyway...",
                                         LogLevel.Warning);
            }

            //if its down or wasnt found - trigger the event
            if (foundMainAdapter == null ||
                foundMainAdapter.OperationalStatus != OperationalStatus.Up)
            {
                if (MainInterfaceWentDown != null)
                    MainInterfaceWentDown(this, new EventArgs());
            }
        }
    }
}

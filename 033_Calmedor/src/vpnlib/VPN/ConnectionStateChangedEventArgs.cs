using System;
using ComLib;

namespace vpnlib.VPN
{
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(ConnectionStateChanged connectionState)
        {
            ConnectionState = connectionState;
        }

        /// <summary>
        /// The state as it is sent to the clients.
        /// </summary>
        public ConnectionStateChanged ConnectionState { get; private set; }
    }
}

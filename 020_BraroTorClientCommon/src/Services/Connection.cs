using System;
using System.Net;
using BraroTor.Client.Common;
using ComLib;

namespace BraroTor.Client.Common.Services
{
    /// <summary>
    /// The client's side of the service's connection session: calls go to the service, and what
    /// the service reports back comes out as events.
    /// </summary>
    public class Connection : IConnection, IConnectionCallback
    {
        internal Connection()
        {
        }

        internal IConnection Proxy { get; set; }

        public event EventHandler<TrafficUpdatedEventArgs> TrafficUpdated;

        public event Action<ConnectionStateChanged> StateChanged;

        /// <summary>
        /// The service blocked the internet after an unwanted drop (kill switch).
        /// </summary>
        public event FunctionInvoker NetworkBlocked;

        public void Connect(VPNProtocol protocol, string configPath, string username, string password)
        {
            Proxy.Connect(protocol, configPath, username, password);
        }

        public void Disconnect(VPNConnectionDisconnectReason reason)
        {
            Proxy.Disconnect(reason);
        }

        public ConnectionState GetCurrentConnectionState()
        {
            return Proxy.GetCurrentConnectionState();
        }

        public void UpdateDNS(IPAddress[] dnsServer)
        {
            Proxy.UpdateDNS(dnsServer);
        }

        public void FlushARPCache()
        {
            Proxy.FlushARPCache();
        }

        public bool CheckforExistingRASConnections(string phonebook)
        {
            return Proxy.CheckforExistingRASConnections(phonebook);
        }

        void IConnectionCallback.ConnectionStateChanged(ConnectionStateChanged state)
        {
            var handler = StateChanged;
            if (handler != null) handler(state);
        }

        void IConnectionCallback.NetworkDisabled()
        {
            var handler = NetworkBlocked;
            if (handler != null) handler();
        }

        void IConnectionCallback.TrafficUpdate(TrafficInfo info)
        {
            var handler = TrafficUpdated;
            if (handler != null) handler(this, new TrafficUpdatedEventArgs(info));
        }
    }
}

/*
 * WCF contract for one VPN connection per client session: connect, disconnect with a reason, query
 * state, change DNS, flush the ARP cache and check a phonebook for existing RAS connections.
 */
using System;
using System.ServiceModel;
using System.Net;

namespace ComLib
{
    /// <summary>
    /// Finer reason of a disconnect, alongside DisconnectReason.
    /// </summary>
    public enum VPNConnectionDisconnectReason {
        Normal,
        PauseMode,
        ConnectionMonitor,
        DelayConnectionWatcher
    }

    /// <summary>
    /// SessionMode.Required plus the callback contract means a duplex, sessionful binding; state
    /// changes reach the caller through IConnectionCallback.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IConnectionCallback))]
    public interface IConnection
    {
        [OperationContract]
        [FaultContract(typeof(NotSupportedFault))]
        void Connect(VPNProtocol protocol, String configPath, String username, String password);

        [OperationContract]
        void Disconnect(VPNConnectionDisconnectReason reason);

        [OperationContract]
        ConnectionState GetCurrentConnectionState();

        [OperationContract]
        void UpdateDNS(IPAddress[] dnsServer);

        [OperationContract]
        void FlushARPCache();

        [OperationContract]
        Boolean CheckforExistingRASConnections(String phonebook);
    }
}

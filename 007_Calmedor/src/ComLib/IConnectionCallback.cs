/*
 * Callback contract through which the service pushes connection state changes, network-disabled
 * notices and traffic counters to IConnection clients, with the state and reason enums.
 */
using System.ServiceModel;

namespace ComLib
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }

    public enum DisconnectReason
    {
        User,
        TimeOut,
        Error,
        None,
        Unknown,
        ConnectionWatcher,
        HostnameNotFound,
        PauseMode,
        BackspacePressedWhenConnecting
    }

    [ServiceContract]
    public interface IConnectionCallback
    {
        /// <summary>
        /// Every callback here is one-way, so the service never waits on the client.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ConnectionStateChanged(ConnectionStateChanged state);

        [OperationContract(IsOneWay = true)]
        void NetworkDisabled();

        [OperationContract(IsOneWay = true)]
        void TrafficUpdate(TrafficInfo info);
    }
}

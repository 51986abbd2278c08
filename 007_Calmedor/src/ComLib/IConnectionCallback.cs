using System.ServiceModel;

namespace ComLib
{
    /// <summary>
    /// Struct sent through the callback; the constructor defaults the reasons for non-disconnect
    /// states.
    /// </summary>
    public struct ConnectionStateChanged
    {
        public ConnectionState State;
        public DisconnectReason Reason;
        public VPNConnectionDisconnectReason ExtendedReason;

        public ConnectionStateChanged(ConnectionState state)
        {
            this.State = state;
            // None means no disconnect happened, distinct from Unknown.
            this.Reason = DisconnectReason.None;
            this.ExtendedReason = VPNConnectionDisconnectReason.Normal;
        }
    }

    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }

    /// <summary>
    /// Member order fixes the underlying values, so new members belong at the end.
    /// </summary>
    public enum DisconnectReason
    {
        User,
        TimeOut,
        Error,
        None,
        Unknown,
        ConnectionWatcher,
        HostnameNotFound,
        PauseMode
    }

    [ServiceContract]
    public interface IConnectionCallback
    {
        /// <summary>
        /// One-way so the service never waits on the client while reporting state.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ConnectionStateChanged(ConnectionStateChanged state);

        [OperationContract(IsOneWay = true)]
        void NetworkDisabled();

        [OperationContract(IsOneWay = true)]
        void TrafficUpdate(TrafficInfo info);
    }
}

namespace Foundation.Firewall.Events
{
    /// <summary>
    /// Called by a firewall backend on its filtering threads.
    /// </summary>
    public interface IFilteringThreadEventsInternal
    {
        void OnThreadStart();
        void OnThreadEnd();
    }

    /// <summary>
    /// Called by a firewall backend for each TCP event it intercepts.
    /// </summary>
    public interface ITcpEventsInternal
    {
        void OnConnectRequest(ITcpConnectionEventParameters parameters);
        void OnConnected(ITcpConnectionEventParameters parameters);
        void OnClosed(ITcpConnectionEventParameters parameters);
        void OnReceive(ITcpDataEventParameters parameters);
        void OnSend(ITcpDataEventParameters parameters);
        void OnCanReceive(ConnectionIdEventParameters parameters);
        void OnCanSend(ConnectionIdEventParameters parameters);
    }

    /// <summary>
    /// Called by a firewall backend for each UDP event it intercepts.
    /// </summary>
    public interface IUdpEventsInternal
    {
        void OnCreated(IUdpSocketEventParameters parameters);
        void OnConnectRequest(IUdpConnectionEventParameters parameters);
        void OnClosed(IUdpSocketEventParameters parameters);
        void OnReceive(IUdpDataEventParameters parameters);
        void OnSend(IUdpDataEventParameters parameters);
        void OnCanReceive(ConnectionIdEventParameters parameters);
        void OnCanSend(ConnectionIdEventParameters parameters);
    }

    /// <summary>
    /// Called by a firewall backend for each IP packet it intercepts.
    /// </summary>
    public interface IIPEventsInternal
    {
        void OnIPReceive(IIPEventParameters parameters);
        void OnIPSend(IIPEventParameters parameters);
    }
}

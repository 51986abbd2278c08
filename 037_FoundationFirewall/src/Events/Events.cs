using System;
using Foundation.Common;

namespace Foundation.Firewall.Events
{
    /// <summary>
    /// The filtering threads of the firewall backend starting and ending.
    /// </summary>
    public interface IFilteringThreadEvents
    {
        event EventHandler ThreadStarted;
        event EventHandler ThreadEnded;
    }

    /// <summary>
    /// The TCP events the firewall backend intercepts. Handlers run on the backend's filtering
    /// thread and may change the parameters they are given.
    /// </summary>
    public interface ITcpEvents
    {
        event ValueEventHandler<ITcpConnectionEventParameters> ConnectRequest;
        event ValueEventHandler<ITcpConnectionEventParameters> Connected;
        event ValueEventHandler<ITcpConnectionEventParameters> Closed;
        event ValueEventHandler<ITcpDataEventParameters> Receive;
        event ValueEventHandler<ITcpDataEventParameters> Send;
        event ValueEventHandler<ConnectionIdEventParameters> CanReceive;
        event ValueEventHandler<ConnectionIdEventParameters> CanSend;
    }

    /// <summary>
    /// The UDP events the firewall backend intercepts.
    /// </summary>
    public interface IUdpEvents
    {
        event ValueEventHandler<IUdpSocketEventParameters> Created;
        event ValueEventHandler<IUdpConnectionEventParameters> ConnectRequest;
        event ValueEventHandler<IUdpSocketEventParameters> Closed;
        event ValueEventHandler<IUdpDataEventParameters> Receive;
        event ValueEventHandler<IUdpDataEventParameters> Send;
        event ValueEventHandler<ConnectionIdEventParameters> CanReceive;
        event ValueEventHandler<ConnectionIdEventParameters> CanSend;
    }

    /// <summary>
    /// The IP packets the firewall backend intercepts.
    /// </summary>
    public interface IIPEvents
    {
        event ValueEventHandler<IIPEventParameters> IPReceive;
        event ValueEventHandler<IIPEventParameters> IPSend;
    }
}

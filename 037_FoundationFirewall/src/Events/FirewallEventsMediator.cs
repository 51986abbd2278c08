using System;
using Foundation.Common;

namespace Foundation.Firewall.Events
{
    /// <summary>
    /// Hands what the firewall backend reports (the ...Internal calls) to the subscribers of the
    /// public events, on the calling thread. A handler's exception goes back to the backend.
    /// </summary>
    internal sealed class FirewallEventsMediator : IFilteringThreadEventsInternal, IFilteringThreadEvents,
        ITcpEventsInternal, ITcpEvents, IUdpEventsInternal, IUdpEvents, IIPEventsInternal, IIPEvents
    {
        public event EventHandler ThreadStarted;
        public event EventHandler ThreadEnded;

        event ValueEventHandler<ITcpConnectionEventParameters> ITcpEvents.ConnectRequest { add => _tcpConnectRequest += value; remove => _tcpConnectRequest -= value; }
        event ValueEventHandler<ITcpConnectionEventParameters> ITcpEvents.Connected { add => _tcpConnected += value; remove => _tcpConnected -= value; }
        event ValueEventHandler<ITcpConnectionEventParameters> ITcpEvents.Closed { add => _tcpClosed += value; remove => _tcpClosed -= value; }
        event ValueEventHandler<ITcpDataEventParameters> ITcpEvents.Receive { add => _tcpReceive += value; remove => _tcpReceive -= value; }
        event ValueEventHandler<ITcpDataEventParameters> ITcpEvents.Send { add => _tcpSend += value; remove => _tcpSend -= value; }
        event ValueEventHandler<ConnectionIdEventParameters> ITcpEvents.CanReceive { add => _tcpCanReceive += value; remove => _tcpCanReceive -= value; }
        event ValueEventHandler<ConnectionIdEventParameters> ITcpEvents.CanSend { add => _tcpCanSend += value; remove => _tcpCanSend -= value; }

        event ValueEventHandler<IUdpSocketEventParameters> IUdpEvents.Created { add => _udpCreated += value; remove => _udpCreated -= value; }
        event ValueEventHandler<IUdpConnectionEventParameters> IUdpEvents.ConnectRequest { add => _udpConnectRequest += value; remove => _udpConnectRequest -= value; }
        event ValueEventHandler<IUdpSocketEventParameters> IUdpEvents.Closed { add => _udpClosed += value; remove => _udpClosed -= value; }
        event ValueEventHandler<IUdpDataEventParameters> IUdpEvents.Receive { add => _udpReceive += value; remove => _udpReceive -= value; }
        event ValueEventHandler<IUdpDataEventParameters> IUdpEvents.Send { add => _udpSend += value; remove => _udpSend -= value; }
        event ValueEventHandler<ConnectionIdEventParameters> IUdpEvents.CanReceive { add => _udpCanReceive += value; remove => _udpCanReceive -= value; }
        event ValueEventHandler<ConnectionIdEventParameters> IUdpEvents.CanSend { add => _udpCanSend += value; remove => _udpCanSend -= value; }

        public event ValueEventHandler<IIPEventParameters> IPReceive;
        public event ValueEventHandler<IIPEventParameters> IPSend;

        private ValueEventHandler<ITcpConnectionEventParameters> _tcpConnectRequest;
        private ValueEventHandler<ITcpConnectionEventParameters> _tcpConnected;
        private ValueEventHandler<ITcpConnectionEventParameters> _tcpClosed;
        private ValueEventHandler<ITcpDataEventParameters> _tcpReceive;
        private ValueEventHandler<ITcpDataEventParameters> _tcpSend;
        private ValueEventHandler<ConnectionIdEventParameters> _tcpCanReceive;
        private ValueEventHandler<ConnectionIdEventParameters> _tcpCanSend;
        private ValueEventHandler<IUdpSocketEventParameters> _udpCreated;
        private ValueEventHandler<IUdpConnectionEventParameters> _udpConnectRequest;
        private ValueEventHandler<IUdpSocketEventParameters> _udpClosed;
        private ValueEventHandler<IUdpDataEventParameters> _udpReceive;
        private ValueEventHandler<IUdpDataEventParameters> _udpSend;
        private ValueEventHandler<ConnectionIdEventParameters> _udpCanReceive;
        private ValueEventHandler<ConnectionIdEventParameters> _udpCanSend;

        public void OnThreadStart() => ThreadStarted.SafeInvoke(this, EventArgs.Empty);
        public void OnThreadEnd() => ThreadEnded.SafeInvoke(this, EventArgs.Empty);

        void ITcpEventsInternal.OnConnectRequest(ITcpConnectionEventParameters parameters) => _tcpConnectRequest.SafeEmit(this, parameters);
        void ITcpEventsInternal.OnConnected(ITcpConnectionEventParameters parameters) => _tcpConnected.SafeEmit(this, parameters);
        void ITcpEventsInternal.OnClosed(ITcpConnectionEventParameters parameters) => _tcpClosed.SafeEmit(this, parameters);
        void ITcpEventsInternal.OnReceive(ITcpDataEventParameters parameters) => _tcpReceive.SafeEmit(this, parameters);
        void ITcpEventsInternal.OnSend(ITcpDataEventParameters parameters) => _tcpSend.SafeEmit(this, parameters);
        void ITcpEventsInternal.OnCanReceive(ConnectionIdEventParameters parameters) => _tcpCanReceive.SafeEmit(this, parameters);
        void ITcpEventsInternal.OnCanSend(ConnectionIdEventParameters parameters) => _tcpCanSend.SafeEmit(this, parameters);

        void IUdpEventsInternal.OnCreated(IUdpSocketEventParameters parameters) => _udpCreated.SafeEmit(this, parameters);
        void IUdpEventsInternal.OnConnectRequest(IUdpConnectionEventParameters parameters) => _udpConnectRequest.SafeEmit(this, parameters);
        void IUdpEventsInternal.OnClosed(IUdpSocketEventParameters parameters) => _udpClosed.SafeEmit(this, parameters);
        void IUdpEventsInternal.OnReceive(IUdpDataEventParameters parameters) => _udpReceive.SafeEmit(this, parameters);
        void IUdpEventsInternal.OnSend(IUdpDataEventParameters parameters) => _udpSend.SafeEmit(this, parameters);
        void IUdpEventsInternal.OnCanReceive(ConnectionIdEventParameters parameters) => _udpCanReceive.SafeEmit(this, parameters);
        void IUdpEventsInternal.OnCanSend(ConnectionIdEventParameters parameters) => _udpCanSend.SafeEmit(this, parameters);

        public void OnIPReceive(IIPEventParameters parameters) => IPReceive.SafeEmit(this, parameters);
        public void OnIPSend(IIPEventParameters parameters) => IPSend.SafeEmit(this, parameters);
    }
}

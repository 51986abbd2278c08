/*
 * Implements the NetFilter SDK callback interface and forwards each SDK event to a mediator.
 * Thread start and end events go to the filtering-thread mediator, TCP events to the TCP mediator
 * and UDP events to the UDP mediator. Each callback wraps the native data in an event-parameter
 * object before calling the mediator. Connect-request callbacks write any changed remote endpoint
 * or flags back into the SDK's structure. Data callbacks hand the buffer back to the SDK service
 * afterwards unless a handler set a non-Pass action. Any exception is caught and dropped inside
 * the callback.
 */
using System;
using Foundation.Annotations;
using Foundation.Common.Networking;
using Foundation.Firewall.Events;
using Foundation.NetFilterSdk.Interop;
using NLog;

namespace Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkEventHandler : NF_EventHandler
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly INetFilterSdkService _netFilterSdkService;
        private readonly IFilteringThreadEventsInternal _filteringEventsMediator;
        private readonly ITcpEventsInternal _tcpEventsMediator;
        private readonly IUdpEventsInternal _udpEventsMediator;
        /// <summary>
        /// All four dependencies must be non-null. Check.NotNull returns the checked value, so each
        /// check and its assignment share one statement.
        /// </summary>
        public NetFilterSdkEventHandler([NotNull]INetFilterSdkService netFilterSdkService, [NotNull]IFilteringThreadEventsInternal filteringEventsMediator, [NotNull]ITcpEventsInternal tcpEventsMediator, [NotNull]IUdpEventsInternal udpEventsMediator)
        {
            _netFilterSdkService = Check.NotNull(netFilterSdkService, nameof(netFilterSdkService));
            _filteringEventsMediator = Check.NotNull(filteringEventsMediator, nameof(filteringEventsMediator));
            _tcpEventsMediator = Check.NotNull(tcpEventsMediator, nameof(tcpEventsMediator));
            _udpEventsMediator = Check.NotNull(udpEventsMediator, nameof(udpEventsMediator));
        }

        /// <summary>
        /// Any exception thrown by the mediator is swallowed here, so none propagates back into the
        /// SDK's calling thread.
        /// </summary>
        public void threadStart()
        {
            try { _filteringEventsMediator.OnThreadStart(); }
            catch (Exception)
            {
            }
        }

        public void threadEnd()
        {
            try { _filteringEventsMediator.OnThreadEnd(); }
            catch (Exception)
            {
            }
        }

        #region TCP

        /// <summary>
        /// pConnInfo is passed by reference, so the two writes below change the request the SDK
        /// goes on to process. Only values a handler explicitly set, as the *Set flags show, are
        /// copied back. An exception thrown in the mediator skips both writes.
        /// </summary>
        public void tcpConnectRequest(ulong id, ref NF_TCP_CONN_INFO pConnInfo)
        {
            try
            {
                var eventParameters = new NetFilterSdkTcpConnectionEventParameters(id, ref pConnInfo);
                _tcpEventsMediator.OnConnectRequest(eventParameters);
                if (eventParameters.RemoteEndPointSet) pConnInfo.remoteAddress = eventParameters.RemoteEndPoint.ToBytes();
                if (eventParameters.FilteringFlagsSet) pConnInfo.filteringFlag = (uint)eventParameters.FilteringFlags;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The connection info is only passed to the mediator. Unlike tcpConnectRequest, nothing
        /// from the event parameters is written back here.
        /// </summary>
        public void tcpConnected(ulong id, NF_TCP_CONN_INFO pConnInfo)
        {
            try
            {
                var eventParameters = new NetFilterSdkTcpConnectionEventParameters(id, ref pConnInfo);
                _tcpEventsMediator.OnConnected(eventParameters);
            }
            catch (Exception)
            {
            }
        }

        public void tcpClosed(ulong id, NF_TCP_CONN_INFO pConnInfo)
        {
            try
            {
                var eventParameters = new NetFilterSdkTcpConnectionEventParameters(id, ref pConnInfo);
                _tcpEventsMediator.OnClosed(eventParameters);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Whether the received data reaches the SDK's post-receive step depends on the event
        /// parameters' Action once the mediator returns. A null eventParameters, meaning the
        /// constructor threw, also leads to that post-receive call.
        /// </summary>
        public void tcpReceive(ulong id, IntPtr buf, int len)
        {
            NetFilterSdkTcpDataEventParameters eventParameters = null;
            try
            {
                eventParameters = new NetFilterSdkTcpDataEventParameters(id, buf, len);
                _tcpEventsMediator.OnReceive(eventParameters);
                // The return does not skip the finally block, which runs on success, on a caught
                // exception and here alike.
                return;
            }
            catch (Exception)
            {
            }
            finally
            {
                // NetFilter SDK requires post-receive data processing call - call it in case the packet wasn't blocked or any exception occured
                if (eventParameters == null || eventParameters.Action == PacketAction.Pass) _netFilterSdkService.TcpPostReceive(id, buf, len);
            }
        }

        /// <summary>
        /// Mirrors tcpReceive for outgoing data. Data goes on to TcpPostSend when Action is still
        /// Pass or the parameters could not be built.
        /// </summary>
        public void tcpSend(ulong id, IntPtr buf, int len)
        {
            NetFilterSdkTcpDataEventParameters eventParameters = null;
            try
            {
                eventParameters = new NetFilterSdkTcpDataEventParameters(id, buf, len);
                _tcpEventsMediator.OnSend(eventParameters);
                return;
            }
            catch (Exception)
            {
            }
            finally
            {
                // NetFilter SDK requires post-send data processing call - call it in case the packet wasn't blocked or any exception occured
                if (eventParameters == null || eventParameters.Action == PacketAction.Pass) _netFilterSdkService.TcpPostSend(id, buf, len);
            }
        }

        /// <summary>
        /// Only the connection id is passed on, and nothing is returned to the SDK.
        /// </summary>
        public void tcpCanReceive(ulong id)
        {
            try
            {
                var eventParameters = new ConnectionIdEventParameters(id);
                _tcpEventsMediator.OnCanReceive(eventParameters);
            }
            catch (Exception)
            {
            }
        }

        public void tcpCanSend(ulong id)
        {
            try
            {
                var eventParameters = new ConnectionIdEventParameters(id);
                _tcpEventsMediator.OnCanSend(eventParameters);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region UDP

        /// <summary>
        /// UDP socket creation and closing (udpClosed) pass the connection info by value, and
        /// nothing is written back.
        /// </summary>
        public void udpCreated(ulong id, NF_UDP_CONN_INFO pConnInfo)
        {
            try
            {
                var eventParameters = new NetFilterSdkUdpSocketEventParameters(id, pConnInfo);
                _udpEventsMediator.OnCreated(eventParameters);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works like tcpConnectRequest. A remote endpoint or filtering flags set by a handler are
        /// written into the ref request before the SDK continues.
        /// </summary>
        public void udpConnectRequest(ulong id, ref NF_UDP_CONN_REQUEST pConnReq)
        {
            try
            {
                var eventParameters = new NetFilterSdkUdpConnectionEventParameters(id, ref pConnReq);
                _udpEventsMediator.OnConnectRequest(eventParameters);
                if (eventParameters.RemoteEndPointSet) pConnReq.remoteAddress = eventParameters.RemoteEndPoint.ToBytes();
                if (eventParameters.FilteringFlagsSet) pConnReq.filteringFlag = (uint)eventParameters.FilteringFlags;
            }
            catch (Exception)
            {
            }
        }

        public void udpClosed(ulong id, NF_UDP_CONN_INFO pConnInfo)
        {
            try
            {
                var eventParameters = new NetFilterSdkUdpSocketEventParameters(id, pConnInfo);
                _udpEventsMediator.OnClosed(eventParameters);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only remoteAddress, buf and len go into the event parameters. options is passed through
        /// unchanged to UdpPostReceive, which runs only when the parameters could not be built or
        /// Action is still Pass.
        /// </summary>
        public void udpReceive(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen)
        {
            NetFilterSdkUdpDataEventParameters eventParameters = null;
            try
            {
                eventParameters = new NetFilterSdkUdpDataEventParameters(id, remoteAddress, buf, len);
                _udpEventsMediator.OnReceive(eventParameters);
                return;
            }
            catch (Exception)
            {
            }
            finally
            {
                // NetFilter SDK requires post-receive data processing call - call it in case the packet wasn't blocked or any exception occured
                if (eventParameters == null || eventParameters.Action == PacketAction.Pass) _netFilterSdkService.UdpPostReceive(id, remoteAddress, buf, len, options);
            }
        }

        /// <summary>
        /// Mirrors udpReceive for outgoing datagrams, using UdpPostSend.
        /// </summary>
        public void udpSend(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen)
        {
            NetFilterSdkUdpDataEventParameters eventParameters = null;
            try
            {
                eventParameters = new NetFilterSdkUdpDataEventParameters(id, remoteAddress, buf, len);
                _udpEventsMediator.OnSend(eventParameters);
                return;
            }
            catch (Exception)
            {
            }
            finally
            {
                // NetFilter SDK requires post-send data processing call - call it in case the packet wasn't blocked or any exception occured
                if (eventParameters == null || eventParameters.Action == PacketAction.Pass) _netFilterSdkService.UdpPostSend(id, remoteAddress, buf, len, options);
            }
        }

        /// <summary>
        /// udpCanReceive and udpCanSend only forward the connection id to the UDP mediator.
        /// </summary>
        public void udpCanReceive(ulong id)
        {
            try
            {
                var eventParameters = new ConnectionIdEventParameters(id);
                _udpEventsMediator.OnCanReceive(eventParameters);
            }
            catch (Exception)
            {
            }
        }

        public void udpCanSend(ulong id)
        {
            try
            {
                var eventParameters = new ConnectionIdEventParameters(id);
                _udpEventsMediator.OnCanSend(eventParameters);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}

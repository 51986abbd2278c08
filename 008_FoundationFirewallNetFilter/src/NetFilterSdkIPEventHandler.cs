/*
 * Implements the NetFilter SDK's IP-packet callbacks. Each packet buffer and its options are
 * wrapped in NetFilterSdkIPEventParameters and passed to the IP events mediator. The packet is
 * then handed back to the SDK service's post step unless a handler changed Action away from Pass.
 * Exceptions from wrapping or handling are caught inside the callback.
 */
using System;
using Foundation.Annotations;
using Foundation.Firewall.Events;
using Foundation.NetFilterSdk.Interop;
using NLog;

namespace Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkIPEventHandler : NF_IPEventHandler
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly INetFilterSdkService _netFilterSdkService;
        private readonly IIPEventsInternal _eventsMediator;

        /// <summary>
        /// Both dependencies must be non-null. The SDK service is needed to return packets after
        /// handling, and the mediator receives the events.
        /// </summary>
        public NetFilterSdkIPEventHandler([NotNull] INetFilterSdkService netFilterSdkService,
            [NotNull] IIPEventsInternal eventsMediator)
        {
            _netFilterSdkService = Check.NotNull(netFilterSdkService, nameof(netFilterSdkService));
            _eventsMediator = Check.NotNull(eventsMediator, nameof(eventsMediator));
        }

        /// <summary>
        /// Every packet goes to IPPostReceive except when a handler set a non-Pass Action. That
        /// includes packets whose parameters failed to build or whose handler threw before changing
        /// Action. ipOptions is passed to the post call as it stands after the handler ran.
        /// </summary>
        public void ipReceive(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions)
        {
            NetFilterSdkIPEventParameters eventParameters = null;
            try
            {
                eventParameters = new NetFilterSdkIPEventParameters(buf, len, ref ipOptions);
                _eventsMediator.OnIPReceive(eventParameters);
                // The finally block still runs after this return, so the post-receive decision
                // happens on every path.
                return;
            }
            catch (Exception)
            {
            }
            finally
            {
                // NetFilter SDK requires post-receive data processing call - call it in case the packet wasn't blocked or any exception occured
                if (eventParameters == null || eventParameters.Action == PacketAction.Pass) _netFilterSdkService.IPPostReceive(buf, len, ipOptions);
            }
        }

        /// <summary>
        /// Same flow as ipReceive for outgoing packets, ending in IPPostSend when Action is still
        /// Pass or the parameters could not be built.
        /// </summary>
        public void ipSend(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions)
        {
            NetFilterSdkIPEventParameters eventParameters = null;
            try
            {
                eventParameters = new NetFilterSdkIPEventParameters(buf, len, ref ipOptions);
                _eventsMediator.OnIPSend(eventParameters);
                return;
            }
            catch (Exception)
            {
            }
            finally
            {
                // NetFilter SDK requires post-send data processing call - call it in case the packet wasn't blocked or any exception occured
                if (eventParameters == null || eventParameters.Action == PacketAction.Pass) _netFilterSdkService.IPPostSend(buf, len, ipOptions);
            }
        }
    }
}

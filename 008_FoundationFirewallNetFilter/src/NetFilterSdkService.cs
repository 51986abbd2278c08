/*
 * Bridges the firewall to the native NFAPI. Construction builds the TCP/UDP and IP callback
 * handlers, each given this service and the matching event mediators, and Initialize passes both
 * handlers to the loader. Every other member first checks INetFilterState and then runs a single
 * NFAPI call through NfInterop.NFCall. Callers therefore get InvalidOperationException when the
 * SDK is unavailable and NetFilterSdkException when the native call fails.
 */
using System;
using Foundation.Annotations;
using Foundation.Composition;
using Foundation.Firewall.Events;
using Foundation.NetFilterSdk.Interop;

namespace Foundation.Firewall.NetFilter
{
    internal sealed class NetFilterSdkService : IModuleScopeService, INetFilterSdkService
    {
        private readonly INetFilterLoader _loader;
        private readonly INetFilterState _netFilterState;
        /// <summary>
        /// Held in fields, the handlers stay reachable for as long as the service is.
        /// </summary>
        private readonly NetFilterSdkEventHandler _eventHandler;
        private readonly NetFilterSdkIPEventHandler _ipEventHandler;
        /// <summary>
        /// Guards the binding-rule delete call and the add loop, so two threads do not issue these
        /// binding calls at the same time.
        /// </summary>
        private readonly object _bindingRulesLocker = new object();

        public NetFilterSdkService([NotNull] IFilteringThreadEventsInternal filteringEventsMediator, [NotNull] ITcpEventsInternal tcpEventsMediator, [NotNull] IUdpEventsInternal udpEventsMediator, [NotNull] IIPEventsInternal ipEventsMediator, [NotNull] INetFilterLoader loader, [NotNull] INetFilterState netFilterState)
        {
            Check.NotNull(filteringEventsMediator, nameof(filteringEventsMediator));
            Check.NotNull(tcpEventsMediator, nameof(tcpEventsMediator));
            Check.NotNull(udpEventsMediator, nameof(udpEventsMediator));
            Check.NotNull(ipEventsMediator, nameof(ipEventsMediator));
            Check.NotNull(loader, nameof(loader));
            Check.NotNull(netFilterState, nameof(netFilterState));
            
            _loader = loader;
            _netFilterState = netFilterState;
            // Both handlers receive this service along with the mediators for their event kinds.
            _eventHandler = new NetFilterSdkEventHandler(this, filteringEventsMediator, tcpEventsMediator, udpEventsMediator);
            _ipEventHandler = new NetFilterSdkIPEventHandler(this, ipEventsMediator);
        }

        public void Initialize()
        {
            // Loads the SDK with both handlers. The rule and data methods depend only on
            // INetFilterState, not on whether this method has run.
            _loader.Load(_eventHandler, _ipEventHandler);
        }

        public void SetFilteringRules([NotNull] NF_RULE_EX[] rules)
        {
            Check.NotNull(rules, nameof(rules));

            ThrowIfUnavailable();

            // Hands the whole array to NFAPI in one call, and an empty array is passed through as
            // it is.
            NfInterop.NFCall(() => NFAPI.nf_setRulesEx(rules));
        }

        public void DeleteFilteringRules()
        {
            ThrowIfUnavailable();

            NfInterop.NFCall(() => NFAPI.nf_deleteRules());
        }

        public void SetBindingRules([NotNull] NF_BINDING_RULE[] rules)
        {
            Check.NotNull(rules, nameof(rules));

            ThrowIfUnavailable();

            // Existing binding rules are cleared first, so the given array replaces the set; an
            // empty array leaves no binding rules at all.
            DeleteBindingRules();

            // Rules are added one call at a time. If an add fails, NFCall throws, and the rules
            // added before it stay in place.
            lock (_bindingRulesLocker)
                foreach (NF_BINDING_RULE rule in rules)
                    NfInterop.NFCall(() => NFAPI.nf_addBindingRule(rule, 0));
        }

        public void DeleteBindingRules()
        {
            ThrowIfUnavailable();

            lock (_bindingRulesLocker)
                NfInterop.NFCall(() => NFAPI.nf_deleteBindingRules());
        }

        public void CompleteTcpConnectRequest(ulong id, NF_TCP_CONN_INFO connectionInfo)
        {
            ThrowIfUnavailable();

            NfInterop.NFCall(() => NFAPI.nf_completeTCPConnectRequest(id, ref connectionInfo));
        }

        public void CompleteUdpConnectRequest(ulong id, NF_UDP_CONN_REQUEST connectionInfo)
        {
            ThrowIfUnavailable();

            NfInterop.NFCall(() => NFAPI.nf_completeUDPConnectRequest(id, ref connectionInfo));
        }

        /// <summary>
        /// The post methods forward the pointer and length unchanged, so the buffer must stay valid
        /// until the native call returns.
        /// </summary>
        public void TcpPostReceive(ulong id, IntPtr buffer, int length)
        {
            ThrowIfUnavailable();

            NfInterop.NFCall(() => NFAPI.nf_tcpPostReceive(id, buffer, length));
        }

        public void TcpPostSend(ulong id, IntPtr buffer, int length)
        {
            ThrowIfUnavailable();

            NfInterop.NFCall(() => NFAPI.nf_tcpPostSend(id, buffer, length));
        }

        public void UdpPostReceive(ulong id, IntPtr remoteAddress, IntPtr buffer, int length, IntPtr options)
        {
            ThrowIfUnavailable();

            NfInterop.NFCall(() => NFAPI.nf_udpPostReceive(id, remoteAddress, buffer, length, options));
        }

        public void UdpPostSend(ulong id, IntPtr remoteAddress, IntPtr buffer, int length, IntPtr options)
        {
            ThrowIfUnavailable();

            NfInterop.NFCall(() => NFAPI.nf_udpPostSend(id, remoteAddress, buffer, length, options));
        }

        public void IPPostReceive(IntPtr buffer, int length, NF_IP_PACKET_OPTIONS options)
        {
            ThrowIfUnavailable();

            NfInterop.NFCall(() => NFAPI.nf_ipPostReceive(buffer, length, ref options));
        }

        public void IPPostSend(IntPtr buffer, int length, NF_IP_PACKET_OPTIONS options)
        {
            ThrowIfUnavailable();

            NfInterop.NFCall(() => NFAPI.nf_ipPostSend(buffer, length, ref options));
        }

        /// <summary>
        /// State is checked on every call rather than cached, so a change in INetFilterState takes
        /// effect on the next call.
        /// </summary>
        private void ThrowIfUnavailable()
        {
            if (!_netFilterState.IsAvailable)
                throw new InvalidOperationException(
                    "NetFilter SDK is either not installed or unavailable.");
        }
    }
}

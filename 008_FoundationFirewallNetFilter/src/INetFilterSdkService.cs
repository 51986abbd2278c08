/*
 * Abstracts the NFAPI operations the firewall uses: replacing or clearing filtering and binding
 * rules, completing TCP and UDP connect requests, and posting intercepted TCP, UDP and raw IP data
 * back to the driver.
 */
using Foundation.NetFilterSdk.Interop;

namespace Foundation.Firewall.NetFilter
{
    internal interface INetFilterSdkService
    {
        /// <summary>
        /// NetFilterSdkService throws InvalidOperationException from each of these members while
        /// INetFilterState reports the SDK unavailable.
        /// </summary>
        void SetFilteringRules(NF_RULE_EX[] rules);
        void DeleteFilteringRules();
        void SetBindingRules(NF_BINDING_RULE[] rules);
        void DeleteBindingRules();
        void CompleteTcpConnectRequest(ulong id, NF_TCP_CONN_INFO connectionInfo);
        void CompleteUdpConnectRequest(ulong id, NF_UDP_CONN_REQUEST connectionInfo);
        void TcpPostReceive(ulong id, System.IntPtr buffer, int length);
        void TcpPostSend(ulong id, System.IntPtr buffer, int length);
        void UdpPostReceive(ulong id, System.IntPtr remoteAddress, System.IntPtr buffer, int length, System.IntPtr options);
        void UdpPostSend(ulong id, System.IntPtr remoteAddress, System.IntPtr buffer, int length, System.IntPtr options);
        void IPPostReceive(System.IntPtr buffer, int length, NF_IP_PACKET_OPTIONS options);
        void IPPostSend(System.IntPtr buffer, int length, NF_IP_PACKET_OPTIONS options);
    }
}

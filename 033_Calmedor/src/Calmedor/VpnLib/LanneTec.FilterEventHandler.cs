/*
 * Turns the packet-filter driver's rule list into readable debug output, closes two client objects
 * held by the outer class, and defines the driver event handler. LogRules walks each rule, keeps
 * only the fields that differ from zero or null, converts network-order ports to host order and
 * writes one multi-line debug entry per rule. FilterEventHandler holds a small set of settable
 * state (open flag, host name, address family and payload) and logs when its thread start and end
 * are signalled. Its connection and data callbacks have empty bodies.
 */
using DotRas;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using Calmedor.Common;
using Calmedor.Common.Logging;
using Calmedor.VpnLib.Settings;


namespace Calmedor.VpnLib
{
    public partial class LanneTec
    {
        /// <summary>
        /// Reads the rules without changing them. An empty list writes nothing. A rule whose
        /// checked fields are all zero or null still writes one empty debug entry.
        /// </summary>
        internal void LogRules(ILogger logger, List<nfapinet.NF_RULE_EX> rules)
        {
            // All rule output goes to a sub-logger named LogRule, which is disposed once the loop
            // finishes.
            using (var log = logger.GetSubLogger("LogRule"))
            {
                foreach (nfapinet.NF_RULE_EX rule in rules)
                {
                    // Collects the lines for one rule. They are joined with newlines at the end,
                    // so each rule appears as a single log entry.
                    List<string> lines=new List<string>();

                    if (rule.protocol != 0)
                        lines.Add(string.Format("  - Protocol: {0}", rule.protocol));

                    if (rule.processId != 0)
                        lines.Add(string.Format("  - ProcessId: {0}", rule.processId));

                    if (rule.direction != 0)
                        lines.Add(string.Format("  - Direction:  {0}", rule.direction));

                    // Ports are held in network byte order. Casting to short before
                    // NetworkToHostOrder lets the swap work on the raw 16 bits, and the ushort
                    // cast turns the result back into an unsigned value. For example, port 443
                    // stored as 0xBB01 reads as 47873, becomes short -17663, swaps to 0x01BB and
                    // prints as 443. On a big-endian host the swap leaves the value unchanged.
                    if (rule.localPort != 0)
                        lines.Add(string.Format("  - LocalPort:  {0}",
                                                (ushort) IPAddress.NetworkToHostOrder((short) rule.localPort)));

                    if (rule.remotePort != 0)
                        lines.Add(string.Format("  - RemotePort:  {0}",
                                                (ushort) IPAddress.NetworkToHostOrder((short) rule.remotePort)));

                    if (rule.ip_family != 0)
                        lines.Add(string.Format("  - Ip_family:  {0}", rule.ip_family));

                    // The block is entered when either the address or the mask is set.
                    if (rule.localIpAddress != null || rule.localIpAddressMask != null)
                    {
                        // When a mask is present, IPNetwork.Parse combines the address and mask
                        // into a network string. Without a mask, only the bare address is printed.
                        var localIPString = (rule.localIpAddressMask != null)
                                                ? IPNetwork.Parse(new IPAddress(rule.localIpAddress),
                                                                  new IPAddress(rule.localIpAddressMask)).ToString()
                                                : new IPAddress(rule.localIpAddress).ToString();

                        lines.Add("  - LocalAddress:  " + localIPString);
                    }

                    // Formats the remote side the same way as the local address.
                    if (rule.remoteIpAddress != null || rule.remoteIpAddressMask != null)
                    {
                        var remoteIPString = (rule.remoteIpAddressMask != null)
                                                 ? IPNetwork.Parse(new IPAddress(rule.remoteIpAddress),
                                                                   new IPAddress(rule.remoteIpAddressMask)).ToString()
                                                 : new IPAddress(rule.remoteIpAddress).ToString();

                        lines.Add("  - RemoteAddress:  " + remoteIPString);
                    }

                    if (rule.filteringFlag != 0)
                        lines.Add(string.Format("  - FilteringFlag:  {0}", rule.filteringFlag));

                    // Redirect ports use the same byte-order conversion as LocalPort.
                    if (rule.toLocalPort != 0)
                        lines.Add(string.Format("  - ToLocalPort:  {0}",
                                                (ushort)IPAddress.NetworkToHostOrder((short)rule.toLocalPort)));

                    if (rule.toRemotePort != 0)
                        lines.Add(string.Format("  - ToRemotePort:  {0}",
                                                (ushort)IPAddress.NetworkToHostOrder((short)rule.toRemotePort)));

                    if (rule.interfaceId != 0)
                        lines.Add(string.Format("  - InterfaceId:  {0}", rule.interfaceId));

                    if (rule.subInterfaceId != 0)
                        lines.Add(string.Format("  - SubInterfaceId:  {0}", rule.subInterfaceId));

                    // The null-conditional access makes a null name compare as false, so both null
                    // and empty names are skipped.
                    if (rule.processName?.Length > 0)
                        lines.Add("  - ProcessName:  " + rule.processName);

                    // A range is printed when either bound is nonzero. Each bound is converted
                    // from network order on its own, so a range with only its high bound set shows
                    // 0 as its low end.
                    if (rule.localPortRange.valueLow != 0 || rule.localPortRange.valueHigh != 0)
                        lines.Add(string.Format("  - LocalPortRange:  {0} - {1}",
                                                (ushort)IPAddress.NetworkToHostOrder((short)rule.localPortRange.valueLow),
                                                (ushort)IPAddress.NetworkToHostOrder((short)rule.localPortRange.valueHigh)));

                    if (rule.remotePortRange.valueLow != 0 || rule.remotePortRange.valueHigh != 0)
                        lines.Add(string.Format("  - RemotePortRange:  {0} - {1}",
                                                (ushort)IPAddress.NetworkToHostOrder((short)rule.remotePortRange.valueLow),
                                                (ushort)IPAddress.NetworkToHostOrder((short)rule.remotePortRange.valueHigh)));

                    // The raw redirect bytes become an IPAddress, and the array length decides
                    // between IPv4 and IPv6 form.
                    if (rule.redirectTo != null)
                        lines.Add(string.Format("  - RedirectTo:  {0}", new IPAddress(rule.redirectTo)));

                    if (rule.localProxyProcessId != 0)
                        lines.Add(string.Format("  - localProxyProcessId:  {0}", rule.localProxyProcessId));

                    log.Debug(string.Join(Environment.NewLine, lines));
                }
            }
        }

        /// <summary>
        /// Closes the ipSecClient field of the outer class, which must already be set when this
        /// runs.
        /// </summary>
        private void CloseIpv4Socket()
        {
            ipSecClient.Close();
        }

        /// <summary>
        /// Closes the ikeClient field of the outer class, which must also be set beforehand.
        /// </summary>
        private void CloseIpv6Socket()
        {
            ikeClient.Close();
        }

        private partial class FilterEventHandler : nfapinet.NF_EventHandler
        {
            private bool isOpen;
            private string hostName;
            private AddressFamily family;
            private byte[] payload;
            private readonly object logger;

            public bool IsOpen
            {
                get { return isOpen; }
                set { isOpen = value; }
            }

            public string HostName
            {
                get { return hostName; }
                set { hostName = value; }
            }

            public AddressFamily Family
            {
                get { return family; }
                set { family = value; }
            }

            /// <summary>
            /// The setter stores the caller's array reference as given, so later changes to that
            /// array show through Payload.
            /// </summary>
            public byte[] Payload
            {
                get { return payload; }
                set { payload = value; }
            }

            public FilterEventHandler()
            {
                // The same logger name as the outer class is used, so the driver's thread messages
                // appear under LanneTec in the log.
                this.logger = GetLogger(typeof (LanneTec).Name);
                // A new handler starts open, with an empty host name, an unspecified family and
                // no payload. Callers read these as "nothing set yet".
                this.isOpen = true;
                this.hostName = string.Empty;
                this.family = AddressFamily.Unspecified;
                this.payload = null;
            }


            /// <summary>
            /// Writes a debug line through the stored logger when the thread start is signalled.
            /// threadEnd does the same when the thread ends.
            /// </summary>
            public void threadStart()
            {
                LogDebug(logger, "NFEventHandler::threadStart");
            }

            public void threadEnd()
            {
                LogDebug(logger, "NFEventHandler::threadEnd");
            }

            /// <summary>
            /// connInfo arrives by ref, so any change made here would reach the caller, but this
            /// body leaves it untouched. The TCP and UDP callbacks that follow also do nothing with
            /// their arguments.
            /// </summary>
            public void tcpConnectRequest(ulong id, ref nfapinet.NF_TCP_CONN_INFO connInfo)
            {
            }

            public void tcpConnected(ulong id, nfapinet.NF_TCP_CONN_INFO connInfo)
            {
            }

            public void tcpClosed(ulong id, nfapinet.NF_TCP_CONN_INFO connInfo)
            {
            }

            public void tcpReceive(ulong id, IntPtr buf, int len)
            {
            }

            public void tcpSend(ulong id, IntPtr buf, int len)
            {
            }

            public void tcpCanReceive(ulong id)
            {
            }

            public void tcpCanSend(ulong id)
            {
            }

            public void udpCreated(ulong id, nfapinet.NF_UDP_CONN_INFO connInfo)
            {
            }

            /// <summary>
            /// connReq is also passed by ref and is left as it arrived.
            /// </summary>
            public void udpConnectRequest(ulong id, ref nfapinet.NF_UDP_CONN_REQUEST connReq)
            {
            }

            public void udpClosed(ulong id, nfapinet.NF_UDP_CONN_INFO connInfo)
            {
            }

            public void udpReceive(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr control, int controlLen)
            {
            }
        }
    }
}

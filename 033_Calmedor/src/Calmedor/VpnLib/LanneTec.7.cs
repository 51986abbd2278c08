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
        /// Writes one debug entry per rule, listing only the fields that are set. A zero number, a
        /// null address or an empty name is treated as unset and left out, so a rule with nothing
        /// set logs an empty entry.
        /// </summary>
        internal void LogRules(ILogger logger, List<nfapinet.NF_RULE_EX> rules)
        {
            using (var l = logger.GetSubLogger("LogRule"))
            {
                foreach (nfapinet.NF_RULE_EX Rule in rules)
                {
                    List<string> lines=new List<string>();

                    // Protocol, direction and the other numeric fields are logged as raw values,
                    // with no name lookup.
                    if (Rule.protocol != 0)
                        lines.Add(string.Format("  - Protocol: {0}", Rule.protocol));

                    if (Rule.processId != 0)
                        lines.Add(string.Format("  - ProcessId: {0}", Rule.processId));

                    if (Rule.direction != 0)
                        lines.Add(string.Format("  - Direction:  {0}", Rule.direction));

                    if (Rule.localPort != 0)
                        lines.Add(string.Format("  - LocalPort:  {0}",
                                                (ushort) IPAddress.NetworkToHostOrder((short) Rule.localPort)));

                    if (Rule.remotePort != 0)
                        lines.Add(string.Format("  - RemotePort:  {0}",
                                                (ushort) IPAddress.NetworkToHostOrder((short) Rule.remotePort)));

                    if (Rule.ip_family != 0)
                        lines.Add(string.Format("  - Ip_family:  {0}", Rule.ip_family));

                    if (Rule.localIpAddress != null || Rule.localIpAddressMask != null)
                    {
                        // With a mask, the address and mask are shown together as one IPNetwork in
                        // CIDR form. Without a mask, only the plain address is shown.
                        var localIPString = (Rule.localIpAddressMask != null)
                                                ? IPNetwork.Parse(new IPAddress(Rule.localIpAddress),
                                                                  new IPAddress(Rule.localIpAddressMask)).ToString()
                                                : new IPAddress(Rule.localIpAddress).ToString();

                        lines.Add("  - LocalAddress:  " + localIPString);
                    }

                    if (Rule.remoteIpAddress != null || Rule.remoteIpAddressMask != null)
                    {
                        var remoteIPString = (Rule.remoteIpAddressMask != null)
                                                 ? IPNetwork.Parse(new IPAddress(Rule.remoteIpAddress),
                                                                   new IPAddress(Rule.remoteIpAddressMask)).ToString()
                                                 : new IPAddress(Rule.remoteIpAddress).ToString();

                        lines.Add("  - RemoteAddress:  " + remoteIPString);
                    }

                    if (Rule.filteringFlag != 0)
                        lines.Add(string.Format("  - FilteringFlag:  {0}", Rule.filteringFlag));

                    if (Rule.toLocalPort != 0)
                        lines.Add(string.Format("  - ToLocalPort:  {0}",
                                                (ushort)IPAddress.NetworkToHostOrder((short)Rule.toLocalPort)));

                    if (Rule.toRemotePort != 0)
                        lines.Add(string.Format("  - ToRemotePort:  {0}",
                                                (ushort)IPAddress.NetworkToHostOrder((short)Rule.toRemotePort)));

                    if (Rule.interfaceId != 0)
                        lines.Add(string.Format("  - InterfaceId:  {0}", Rule.interfaceId));

                    if (Rule.subInterfaceId != 0)
                        lines.Add(string.Format("  - SubInterfaceId:  {0}", Rule.subInterfaceId));

                    // The null-conditional check skips both a null and an empty process name.
                    if (Rule.processName?.Length > 0)
                        lines.Add("  - ProcessName:  " + Rule.processName);

                    // A range is logged when either bound is non-zero. Both ends get the same
                    // byte-order swap as single ports.
                    if (Rule.localPortRange.valueLow != 0 || Rule.localPortRange.valueHigh != 0)
                        lines.Add(string.Format("  - LocalPortRange:  {0} - {1}",
                                                (ushort)IPAddress.NetworkToHostOrder((short)Rule.localPortRange.valueLow),
                                                (ushort)IPAddress.NetworkToHostOrder((short)Rule.localPortRange.valueHigh)));

                    if (Rule.remotePortRange.valueLow != 0 || Rule.remotePortRange.valueHigh != 0)
                        lines.Add(string.Format("  - RemotePortRange:  {0} - {1}",
                                                (ushort)IPAddress.NetworkToHostOrder((short)Rule.remotePortRange.valueLow),
                                                (ushort)IPAddress.NetworkToHostOrder((short)Rule.remotePortRange.valueHigh)));

                    // RedirectTo is printed as the address built from its raw bytes, with no mask
                    // or port.
                    if (Rule.redirectTo != null)
                        lines.Add(string.Format("  - RedirectTo:  {0}", new IPAddress(Rule.redirectTo)));

                    if (Rule.localProxyProcessId != 0)
                        lines.Add(string.Format("  - localProxyProcessId:  {0}", Rule.localProxyProcessId));

                    // Joining with newlines keeps each rule's fields in a single log call, so
                    // entries from different rules stay apart.
                    l.Debug(string.Join(Environment.NewLine, lines));
                }
            }
        }

        /// <summary>
        /// Closes the client used for the IPv4 tunnel socket.
        /// </summary>
        private void CloseIpv4Socket()
        {
            ipSecClient.Close();
        }

        /// <summary>
        /// Closes the client used for the IPv6 tunnel socket.
        /// </summary>
        private void CloseIpv6Socket()
        {
            ikeClient.Close();
        }

        private partial class FilterEventHandler : nfapinet.NF_EventHandler
        {
            private bool isOpen;
            private string processName;
            private AddressFamily family;
            private byte[] payload;
            private readonly object logger;

            public bool IsOpen
            {
                get { return isOpen; }
                set { isOpen = value; }
            }

            public string ProcessName
            {
                get { return processName; }
                set { processName = value; }
            }

            public AddressFamily Family
            {
                get { return family; }
                set { family = value; }
            }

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
                // A new handler starts open, with an empty process name, an unspecified family and
                // no payload. Callers read these as "nothing set yet".
                this.isOpen = true;
                this.processName = string.Empty;
                this.family = AddressFamily.Unspecified;
                this.payload = null;
            }


            public void threadStart()
            {
                LogDebug(logger, "NFEventHandler::threadStart");
            }

            public void threadEnd()
            {
                LogDebug(logger, "NFEventHandler::threadEnd");
            }

            /// <summary>
            /// The TCP and UDP callbacks below only exist to satisfy NF_EventHandler. They do
            /// nothing, so the driver's events pass through this handler with no state change or
            /// log entry.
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

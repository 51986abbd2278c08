/*
 * Holds helper types nested in LanneTec that support its traffic filter. FilterEventHandler reads
 * each outgoing UDP datagram as a DNS query. A query for the configured host and family gets a
 * synthetic answer built from Payload, and queries for allowed domains are forwarded. Everything
 * else is forwarded only while IsOpen is set; otherwise it is dropped by posting an empty receive.
 * FirewallSettingsWatcher reacts to settings changes by re-running the owner's disconnect path and
 * then caching the firewall options for the next comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Calmedor.Common.Logging;
using Calmedor.ComLib;
using nfapinet;

namespace Calmedor.VpnLib
{
    public partial class LanneTec
    {
        /// <summary>
        /// Plain holder for a local and a remote port range, read and written only through the
        /// paired get and set methods; nothing here relates a start value to its end value.
        /// </summary>
        internal class FilterContext
        {
            private ushort localPortStart;

            private ushort localPortEnd;

            private ushort remotePortStart;

            private ushort remotePortEnd;

            public ushort GetLocalPortStart()
            {
                return localPortStart;
            }

            public void SetLocalPortStart(ushort value)
            {
                localPortStart = value;
            }

            public ushort GetLocalPortEnd()
            {
                return localPortEnd;
            }

            public void SetLocalPortEnd(ushort value)
            {
                localPortEnd = value;
            }

            public ushort GetRemotePortStart()
            {
                return remotePortStart;
            }

            public void SetRemotePortStart(ushort value)
            {
                remotePortStart = value;
            }

            public ushort GetRemotePortEnd()
            {
                return remotePortEnd;
            }

            public void SetRemotePortEnd(ushort value)
            {
                remotePortEnd = value;
            }
        }

        private sealed class FirewallSettingsWatcher
        {
            public LanneTec owner;

            public Calmedor.VpnLib.Settings.Configuration settingsConfig;

            /// <summary>
            /// Decides whether filtering must be rebuilt, then always refreshes the owner's cached
            /// firewall options. In Block or BlockAll it always reapplies. In None it reapplies
            /// only if the connectivity flag, the apps flag or the app list differs, and the list
            /// is compared in order, so a reordered list counts as a change. Any other state never
            /// reapplies.
            /// </summary>
            internal void OnSettingsChanged(object sender, EventArgs e)
            {
                bool reapply;
                if (owner.GetState() == FilterAction.Block || owner.GetState() == FilterAction.BlockAll)
                {
                    reapply = true;
                }
                else if (owner.GetState() != FilterAction.None)
                {
                    reapply = false;
                }
                else
                {
                    reapply = owner.limitConnectivityToVpn != settingsConfig.GetServiceSettings().FirewallParams.LimitConnectivityToVpn
                        || owner.limitAppsToVpn != settingsConfig.GetServiceSettings().FirewallParams.LimitAppsToVpn
                        || !owner.limitToVpnApps.SequenceEqual(settingsConfig.GetServiceSettings().FirewallParams.LimitToVpnApps);
                }

                if (reapply)
                {
                    using (IDisposableLogger log = owner.logger.GetSubLogger(""))
                    {
                        log.Debug("");
                        // Reapplying goes through the owner's disconnect handling with null
                        // arguments.
                        owner.VpnDisconnected(log, null, null);
                    }
                }

                // Runs whether or not a reapply happened, so the next event compares against these
                // values; the list is copied into a new List so the cache is a separate list
                // object.
                owner.limitConnectivityToVpn = owner.configuration.GetServiceSettings().FirewallParams.LimitConnectivityToVpn;
                owner.limitAppsToVpn = owner.configuration.GetServiceSettings().FirewallParams.LimitAppsToVpn;
                owner.limitToVpnApps = new List<string>(owner.configuration.GetServiceSettings().FirewallParams.LimitToVpnApps);
            }
        }

        [Serializable]
        private sealed class AddressFilters
        {
            public static readonly AddressFilters Instance;

            public static Func<UnicastIPAddressInformation, bool> isIPv4Filter;

            public static Func<UnicastIPAddressInformation, bool> isIPv6Filter;

            public static Func<string, string> pathNormalizer;

            internal bool IsIPv4Address(UnicastIPAddressInformation addressInfo)
            {
                return addressInfo.Address.AddressFamily == AddressFamily.InterNetwork;
            }

            /// <summary>
            /// Returns true only for IPv6 addresses that are not link-local; other IPv6 scopes such
            /// as loopback are still accepted.
            /// </summary>
            internal bool IsGlobalIPv6Address(UnicastIPAddressInformation addressInfo)
            {
                switch (addressInfo.Address.AddressFamily)
                {
                    case AddressFamily.InterNetworkV6:
                        if (addressInfo.Address.IsIPv6LinkLocal)
                        {
                            break;
                        }
                        return true;
                }
                return false;
            }

            internal string TrimPath(string path)
            {
                return LanneTec.TrimPath(path, 260);
            }
        }

        private partial class FilterEventHandler : NF_EventHandler
        {
            /// <summary>
            /// Accepts a buffer only if it reads as a standard DNS query with one question of class
            /// IN (1) and type A (1) or AAAA (28), returning the dotted name and the matching
            /// address family. The header checks require byte 2 to be at most 1, byte 5 (the low
            /// byte of the question count) to be 1, and every other byte from 3 to 11 to be zero,
            /// so no answer, authority or additional records are declared.
            /// </summary>
            private bool TryParseAddress(IntPtr buffer, int length, out string host, out AddressFamily family)
            {
                host = null;
                family = AddressFamily.Unspecified;
                if (length < 13 || length > 512)
                {
                    return false;
                }

                byte[] data = new byte[length];
                Marshal.Copy(buffer, data, 0, length);
                if (data[2] > 1 || data[5] != 1)
                {
                    return false;
                }

                // Cleared so the following loop can require bytes 3 through 11 to be zero in one
                // pass.
                data[5] = 0;
                for (int i = 3; i < 12; i++)
                {
                    if (data[i] != 0)
                    {
                        return false;
                    }
                }

                // Each label length byte is overwritten with a dot, so "3abc2de0" at offset 12
                // becomes ".abc.de" followed by the zero terminator; start is then moved past the
                // leading dot. Any length byte above 63 rejects the packet.
                int start = 12;
                int end = start;
                while (end < length && data[end] != 0)
                {
                    if (data[end] > 63)
                    {
                        return false;
                    }
                    byte labelLength = data[end];
                    data[end] = (byte)'.';
                    end += labelLength + 1;
                }
                start++;

                // After the zero terminator, exactly four bytes must remain for type and class. An
                // empty name leaves end equal to start and fails.
                if (end <= start || length - end != 5)
                {
                    return false;
                }

                byte queryType = data[end + 2];
                if (data[end + 1] != 0 || (queryType != 1 && queryType != 28) || data[end + 3] != 0 || data[end + 4] != 1)
                {
                    return false;
                }

                host = Encoding.ASCII.GetString(data, start, end - start);
                family = queryType == 1 ? AddressFamily.InterNetwork : AddressFamily.InterNetworkV6;
                return true;
            }

            public void udpSend(ulong id, IntPtr remoteAddress, IntPtr buffer, int length, IntPtr options, int optionsLength)
            {
                string host;
                AddressFamily family;
                if (!TryParseAddress(buffer, length, out host, out family))
                {
                    // Packets that fail to parse are forwarded while IsOpen is set; otherwise a
                    // zero-length receive is posted, so they are dropped.
                    if (IsOpen)
                    {
                        nfapinet.NFAPI.nf_udpPostSend(id, remoteAddress, buffer, length, options);
                        return;
                    }
                    nfapinet.NFAPI.nf_udpPostReceive(id, remoteAddress, buffer, 0, options);
                    return;
                }

                // For the configured host and family, the reply is built from the query itself. It
                // sets the response bit and the recursion-available bit, sets the answer count to
                // 1, and appends Payload as the answer record. The reply is posted back to the
                // application instead of reaching the network. A null or empty Payload falls
                // through to the normal rules below.
                if (HostName.Equals(host) && Family.Equals(family))
                {
                    byte[] payload = Payload;
                    if (payload != null && payload.Length != 0)
                    {
                        byte[] response = new byte[length + payload.Length];
                        Marshal.Copy(buffer, response, 0, length);
                        response[2] |= 128;
                        response[3] |= 128;
                        response[7] = 1;
                        Buffer.BlockCopy(payload, 0, response, length, payload.Length);
                        IntPtr responseBuffer = Marshal.AllocHGlobal(response.Length);
                        Marshal.Copy(response, 0, responseBuffer, response.Length);
                        nfapinet.NFAPI.nf_udpPostReceive(id, remoteAddress, responseBuffer, response.Length, options);
                        Marshal.FreeHGlobal(responseBuffer);
                        return;
                    }
                }

                // An entry that begins with a dot matches as a suffix, so ".example.org" matches
                // "a.example.org" but not "example.org". Other entries must match the whole name.
                // Both comparisons ignore case.
                string[] domains = Configuration.GlobalConfig.Get<string[]>("DnsAllowedDomains");
                for (int i = 0; i < domains.Length; i++)
                {
                    string domain = domains[i];
                    bool matches = domain[0] == '.'
                        ? host.EndsWith(domain, StringComparison.OrdinalIgnoreCase)
                        : host.Equals(domain, StringComparison.OrdinalIgnoreCase);
                    if (matches)
                    {
                        nfapinet.NFAPI.nf_udpPostSend(id, remoteAddress, buffer, length, options);
                        return;
                    }
                }

                // Names that are not allowed follow the same rule as packets that fail to parse.
                if (IsOpen)
                {
                    nfapinet.NFAPI.nf_udpPostSend(id, remoteAddress, buffer, length, options);
                }
                else
                {
                    nfapinet.NFAPI.nf_udpPostReceive(id, remoteAddress, buffer, 0, options);
                }
            }

            /// <summary>
            /// Both readiness callbacks take no action, so these notifications change nothing in
            /// the handler.
            /// </summary>
            public void udpCanReceive(ulong id)
            {
            }

            public void udpCanSend(ulong id)
            {
            }
        }
    }
}

/*
 * Reads DNS server addresses, the entry name and the VPN protocol back from the wrapped RAS entry.
 * Both DNS getters treat a null or wildcard address as unset and return zero, one or two
 * addresses, primary before alternate.
 */
using System.Net;
using DotRas;
using Calmedor.ComLib;

namespace RasVpnEntries {
    partial class RasEntryAdapter {
        /// <summary>Get the addresses of up to two DNS servers</summary>
        internal System.Net.IPAddress[] DnsServers {
            get {
                if (GetDnsAddress(Entry) != null && Entry.DnsAddress.Equals(IPAddress.Any) == false) {
                    if (GetDnsAddressAlt(Entry) != null && Entry.DnsAddressAlt.Equals(IPAddress.Any) == false)
                        return new[] { (Entry.DnsAddress), (IPAddress)GetDnsAddressAlt(Entry) };
                    return new[] { (IPAddress)(GetDnsAddress(Entry)) };
                }
                // With the primary unset, a set alternate is returned alone as the first element.
                if (GetDnsAddressAlt(Entry) != null && Entry.DnsAddressAlt.Equals(IPAddress.Any) == false)
                    return new[] { (Entry.DnsAddressAlt) };

                return new System.Net.IPAddress[0];
            }
        }

        internal System.Net.IPAddress[] IPv6DnsServers {
            get {
                if (GetIPv6DnsAddress(Entry) != null && Entry.IPv6DnsAddress.Equals(IPAddress.IPv6Any) == false) {
                    if (GetIPv6DnsAddressAlt(Entry) != null && Entry.IPv6DnsAddressAlt.Equals(IPAddress.IPv6Any) == false)
                        return new[] { (Entry.IPv6DnsAddress), (Entry.IPv6DnsAddressAlt) };
                    return new[] { (Entry.IPv6DnsAddress) };
                }
                if (GetIPv6DnsAddressAlt(Entry) != null) {
                    if (Entry.IPv6DnsAddressAlt.Equals(System.Net.IPAddress.IPv6Any) == false)
                        return new[] { (IPAddress)(GetIPv6DnsAddressAlt(Entry)) };
                }

                return new IPAddress[0];
            }
        }

        public string EntryName {
            get {
                return (string)GetName(Entry);
            }
        }

        /// <summary>
        /// Derived from the entry's current VpnStrategy through RasHelper, so it reflects the last
        /// SetVpnStrategy call.
        /// </summary>
        internal Calmedor.ComLib.VpnProtocol VpnProtocol => ToVpnProtocol(Entry.VpnStrategy);
    }
}

using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using IpRangeUtilities;

namespace NetworkParsing
{
    internal static class IpNetworkExtensions
    {
        /// <summary>
        /// The networks of a list whose lines each hold an address ("a"), a network ("a/n") or an
        /// IPv4 range ("a-b", cut into networks); lines of none of these forms are left out.
        /// </summary>
        public static IEnumerable<IPNetwork> ToIpNetworks(IEnumerable<string> entries)
        {
            foreach (string line in entries)
            {
                string entry = line == null ? string.Empty : line.Trim();
                int dash = entry.IndexOf('-');
                IPAddress first, last;
                if (dash > 0)
                {
                    string start = entry.Substring(0, dash).Trim();
                    string end = entry.Substring(dash + 1).Trim();
                    if (IPAddress.TryParse(start, out first) && first.AddressFamily == AddressFamily.InterNetwork
                        && IPAddress.TryParse(end, out last) && last.AddressFamily == AddressFamily.InterNetwork)
                    {
                        foreach (string cidr in IpRangeHelper.GetIpRange(start, end))
                            yield return IPNetwork.Parse(cidr);
                    }
                    continue;
                }

                IPNetwork network;
                if (entry.IndexOf('/') > 0)
                {
                    if (IPNetwork.TryParse(entry, out network))
                        yield return network;
                }
                else if (IPAddress.TryParse(entry, out first))
                {
                    yield return IPNetwork.Parse(entry, CidrGuess.ClassLess);
                }
            }
        }
    }
}

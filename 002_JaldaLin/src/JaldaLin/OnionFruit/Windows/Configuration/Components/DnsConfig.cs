/*
 * DNS override settings with change notifications: an enable switch that starts off, external
 * server lists grouped by address family, and a resolution priority that defaults to IPv4 first.
 */
using JaldaLin.OnionFruit.Windows.Components.Network.Enums;
using Newtonsoft.Json;
using PostSharp.Patterns.Model;
using System.Collections.Generic;
using System.Net.Sockets;

namespace JaldaLin.OnionFruit.Windows.Configuration.Components
{
    [NotifyPropertyChanged]
    public class DnsConfig
    {
        [JsonProperty("enable")]
        public bool Enable { get; set; } = false;

        /// <summary>
        /// Newtonsoft by default fills this pre-populated dictionary rather than replacing it, so a
        /// family missing from saved JSON keeps its two default servers. For example, saved JSON
        /// with only an InterNetwork entry still leaves the InterNetworkV6 pair in place.
        /// </summary>
        [JsonProperty("servers")]
        public Dictionary<AddressFamily, string[]> ExternalServers { get; set; } = new Dictionary<AddressFamily, string[]>
        {
            // https://developers.cloudflare.com/1.1.1.1/setup/ipv6 for ips

            // Default Dns will be Cloudflare advanced dns for ipv4
            {
                AddressFamily.InterNetwork,
                new[]
                {
                    "1.0.0.2",
                    "1.1.1.2"
                }
            },

            // https://developers.cloudflare.com/1.1.1.1/setup/ipv6 for ips
            // Default Dns will be Cloudflare advanced dns for ipv6
            {
                AddressFamily.InterNetworkV6,
                new[]
                {
                    "2606:4700:4700::1002",
                    "2606:4700:4700::1112"
                }
            }
        };

        /// <summary>
        /// Stored under the key priority; when nothing is saved, IPv4 addresses are preferred.
        /// </summary>
        [JsonProperty("priority")]
        public DnsPriority Priority { get; set; } = DnsPriority.Ipv4First;
    }
}

using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Calmedor.ComLib;
using nfapinet;
using Xunit;

namespace Calmedor.VpnLib.Tests
{
    /// <summary>
    /// The firewall's states, each read from the rules the NetFilter stand-in was handed.
    /// </summary>
    public class LanneTecTests
    {
        private static readonly IPAddress Server = IPAddress.Parse("198.51.100.20");

        private static void Apply(ServiceContext context, Action<ServiceSettings> change)
        {
            var settings = new ServiceSettings();
            change(settings);
            context.Configuration.SetSettings(settings);
        }

        private static IPAddress Remote(NF_RULE_EX rule) => rule.remoteIpAddress == null ? null : new IPAddress(rule.remoteIpAddress);

        private static ushort Port(int port) => (ushort)IPAddress.HostToNetworkOrder((short)port);

        [Fact]
        public void Disconnected_rules_follow_the_firewall_settings()
        {
            var context = TestEnvironment.NewContext();
            var lanneTec = context.LanneTec;

            // A changed setting re-applies the disconnected rules at once.
            Apply(context, s => s.FirewallParams.LimitConnectivityToVpn = true);
            Assert.Equal(FilterAction.LimitConnectivity, lanneTec.GetState());

            lanneTec.VpnDisconnected(Server);
            var rules = NFAPI.Rules;
            Assert.Equal(8, rules.Count);
            Assert.Equal(Server, Remote(rules[0]));
            Assert.Equal(IPAddress.Parse("192.0.2.7"), Remote(rules[1]));
            Assert.EndsWith("ikev2-conf.exe", rules[2].processName);
            Assert.Equal(1u, rules.Last().filteringFlag);

            Apply(context, s =>
            {
                s.FirewallParams.LimitAppsToVpn = true;
                s.FirewallParams.LimitToVpnApps.Add(@"C:\apps\game.exe");
            });
            lanneTec.VpnDisconnected();
            rules = NFAPI.Rules;
            Assert.Equal(FilterAction.LimitApps, lanneTec.GetState());
            Assert.Equal(2, rules.Count);
            Assert.Equal(@"C:\apps\game.exe", rules[0].processName);
            Assert.Equal(1u, rules[0].filteringFlag);

            // Limiting to an empty app list blocks as without limits.
            Apply(context, s => s.FirewallParams.LimitAppsToVpn = true);
            lanneTec.VpnDisconnected();
            Assert.Equal(FilterAction.BlockAll, lanneTec.GetState());
            Assert.Single(NFAPI.Rules);
        }

        [Fact]
        public void Kill_switch_states_let_the_whitelist_and_the_server_through()
        {
            var context = TestEnvironment.NewContext();
            var lanneTec = context.LanneTec;
            Apply(context, s => s.KillSwitchWhitelist = new[] { "203.0.113.0/24", "192.0.2.101-192.0.2.102", "not an address" });

            lanneTec.BlockEverything();
            var remotes = NFAPI.Rules.Select(r => Remote(r) + "/" + (r.remoteIpAddressMask == null ? "" : new IPAddress(r.remoteIpAddressMask).ToString())).ToList();
            Assert.Equal(FilterAction.BlockEverything, lanneTec.GetState());
            Assert.Equal(10, NFAPI.Rules.Count);
            Assert.Contains("203.0.113.0/255.255.255.0", remotes);
            Assert.Contains("192.0.2.101/255.255.255.255", remotes);
            Assert.Contains("192.0.2.102/255.255.255.255", remotes);
            Assert.Contains("192.0.2.9/", remotes);
            Assert.Contains(NFAPI.Rules, r => r.processName != null && r.processName.EndsWith("firewall-helper.exe"));

            lanneTec.PrepareSafeConnect(null, Server);
            Assert.Equal(FilterAction.KillSwitch, lanneTec.GetState());
            Assert.Equal(Server, Remote(NFAPI.Rules[0]));
        }

        [Fact]
        public void Diversion_sends_key_exchange_through_the_servers_stealth_ports()
        {
            var context = TestEnvironment.NewContext();
            var lanneTec = context.LanneTec;

            // Without the key-exchange sockets nothing can be diverted: the fallback rules go in.
            lanneTec.UnblockEverythingAndDivert(Server);
            Assert.Equal(FilterAction.BlockAll, lanneTec.GetState());
            Assert.Empty(NFAPI.Rules);

            lanneTec.VpnDisconnected(Server, new IKEv2Configuration());
            Assert.Contains(NFAPI.Rules, r => r.direction == (byte)NF_DIRECTION.NF_D_IN && r.remotePort == Port(80) && r.toLocalPort == Port(500));
            Assert.Contains(NFAPI.Rules, r => r.direction == (byte)NF_DIRECTION.NF_D_OUT && r.localPort == Port(4500) && r.toRemotePort == Port(443));

            lanneTec.UnblockEverythingAndDivert(Server);
            var rules = NFAPI.Rules;
            Assert.Equal(FilterAction.None, lanneTec.GetState());
            Assert.Equal(4, rules.Count);
            Assert.All(rules, r => Assert.Equal(Server, Remote(r)));
            Assert.Contains(rules, r => r.direction == (byte)NF_DIRECTION.NF_D_IN && r.remotePort == Port(80) && r.toLocalPort == Port(500));
            Assert.Contains(rules, r => r.direction == (byte)NF_DIRECTION.NF_D_IN && r.remotePort == Port(443) && r.toLocalPort == Port(4500));
        }

        [Fact]
        public void Connected_rules_allow_only_the_tunnel_and_its_dns()
        {
            var context = TestEnvironment.NewContext();
            var lanneTec = context.LanneTec;
            var tunnel = TestEnvironment.Loopback();
            context.Configuration.NetworkAdapters.RefreshAdapters(tunnel);

            lanneTec.AllowOnlyVpnInterface(Server);
            var rules = NFAPI.Rules;
            Assert.Equal(FilterAction.VpnOnly, lanneTec.GetState());
            Assert.Equal((int)tunnel.GetInterfaceIndex(), rules[0].interfaceId);
            Assert.Equal(Server, Remote(rules[1]));
            Assert.Equal(new[] { 17, 58, 0 }, rules.Skip(2).Select(r => r.protocol));

            lanneTec.BlockDNS(tunnel);
            rules = NFAPI.Rules;
            Assert.Equal(7, rules.Count);
            Assert.Equal(new ushort[] { 23, 2 }, rules.Take(2).Select(r => r.ip_family));
            Assert.All(rules.Take(2), r => Assert.Equal(Port(53), r.remotePort));
        }

        [Fact]
        public void Split_tunnel_binds_the_excluded_apps_to_the_external_adapter_once()
        {
            var context = TestEnvironment.NewContext();
            var lanneTec = context.LanneTec;
            Apply(context, s =>
            {
                s.FirewallParams.Mode = SplitTunnelMode.Blacklisted;
                s.FirewallParams.BlacklistedApps.Add(@" C:\apps\browser.exe ");
            });
            context.Configuration.NetworkAdapters.RefreshAdapters(TestEnvironment.Loopback());
            context.Configuration.NetworkAdapters.SetSelectedAdapter(TestEnvironment.Loopback());

            lanneTec.ApplySplitTunnel();
            var bindings = NFAPI.BindingRules;
            Assert.Equal(FilterAction.SplitTunnel, lanneTec.GetState());
            Assert.Equal(2, bindings.Count);
            Assert.Equal(@"C:\apps\browser.exe", bindings[0].processName);
            Assert.Equal(IPAddress.Loopback, new IPAddress(bindings[0].newLocalIpAddress));
            Assert.Equal(string.Empty, bindings[1].processName);
            Assert.Null(bindings[1].newLocalIpAddress);
            // IPv6 is blocked on both adapters.
            Assert.Equal(2, NFAPI.Rules.Count(r => r.ip_family == 23 && r.filteringFlag == 1));

            lanneTec.ApplySplitTunnel();
            Assert.Equal(2, NFAPI.BindingRules.Count);
        }

        [Fact]
        public void Dns_queries_are_answered_from_the_override_table()
        {
            var context = TestEnvironment.NewContext();
            var handler = NFAPI.EventHandler;
            // Connectivity limited to the VPN closes DNS for other hosts.
            Apply(context, s => s.FirewallParams.LimitConnectivityToVpn = true);
            context.LanneTec.OverrideDNS("api.vpn.test", IPAddress.Parse("192.0.2.10"));

            byte[] query = Query("api.vpn.test");
            var answer = Send(handler, query);
            Assert.Equal(NFAPI.PostKind.UdpReceive, answer.Kind);
            Assert.Equal(query.Length + 16, answer.Data.Length);
            Assert.Equal(0x81, answer.Data[2]);
            Assert.Equal(1, answer.Data[7]);
            Assert.Equal(new byte[] { 192, 0, 2, 10 }, answer.Data.Skip(query.Length + 12));

            var allowed = Send(handler, Query("www.allowed.test"));
            Assert.Equal(NFAPI.PostKind.UdpSend, allowed.Kind);

            var dropped = Send(handler, Query("other.test"));
            Assert.Equal(NFAPI.PostKind.UdpReceive, dropped.Kind);
            Assert.Empty(dropped.Data);

            // A packet that is no single-question query is not forwarded either.
            byte[] twoQuestions = Query("www.allowed.test");
            twoQuestions[5] = 2;
            Assert.Empty(Send(handler, twoQuestions).Data);
        }

        [Fact]
        public void Open_dns_filter_forwards_queries_it_does_not_parse()
        {
            TestEnvironment.NewContext();
            // An MX query: the parser takes only A and AAAA questions.
            byte[] mx = Query("mail.example");
            mx[mx.Length - 3] = 15;

            var post = Send(NFAPI.EventHandler, mx);
            Assert.Equal(NFAPI.PostKind.UdpSend, post.Kind);
            Assert.Equal(mx, post.Data);
        }

        private static byte[] Query(string host)
        {
            var packet = new System.Collections.Generic.List<byte> { 0x12, 0x34, 0x01, 0x00, 0, 1, 0, 0, 0, 0, 0, 0 };
            foreach (string label in host.Split('.'))
            {
                packet.Add((byte)label.Length);
                packet.AddRange(Encoding.ASCII.GetBytes(label));
            }
            packet.AddRange(new byte[] { 0, 0, 1, 0, 1 });
            return packet.ToArray();
        }

        private static NFAPI.Post Send(NF_EventHandler handler, byte[] packet)
        {
            IntPtr buffer = Marshal.AllocHGlobal(packet.Length);
            try
            {
                Marshal.Copy(packet, 0, buffer, packet.Length);
                handler.udpSend(7, IntPtr.Zero, buffer, packet.Length, IntPtr.Zero, 0);
                return NFAPI.Posts.Last();
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}

using System.Linq;
using System.Net;
using System.Net.Sockets;
using Foundation.Common.Data;
using Foundation.Firewall.Rules;
using Foundation.Vpn.Firewall.BypassProcesses;
using Foundation.Vpn.Firewall.KillSwitch;
using Foundation.Vpn.Firewall.PreventIPLeak;
using Xunit;

public class VpnFirewallModulesTests
{
    private static readonly string[] PrivateNetworks =
    {
        "Allow private network 10.0.0.0/8", "Allow private network 172.16.0.0/12", "Allow private network 192.168.0.0/16",
        "Allow private network 169.254.0.0/16", "Allow private network fc00::/7", "Allow private network fe80::/10"
    };

    [Fact]
    public void Kill_switch_blocks_all_but_private_networks_when_a_connected_session_breaks_and_lifts_on_reconnect()
    {
        using (var host = new FirewallHost())
        {
            host.Get<IKillSwitchFirewallModuleProperties>().Enabled = true;
            host.Value("WasConnected").Value = Bool.True;

            host.Session.Break();

            var rules = host.Consumer.FilteringRules;
            Assert.Equal(new[] { "Block ICMP", "Block ICMP IPv6", "Block DNS" }.Concat(PrivateNetworks).Concat(new[] { "Block everything" }),
                rules.Select(x => x.Name));
            Assert.Equal(FilteringFlags.Drop | FilteringFlags.Callout, rules[0].FilteringFlags);
            Assert.Equal(ProtocolType.Udp, rules[2].ProtocolType);
            Assert.Equal(new[] { 53 }, rules[2].RemotePorts);
            Assert.Equal(AddressFamily.InterNetworkV6, rules[7].AddressFamily);
            Assert.Equal(FilteringFlags.Drop, rules.Last().FilteringFlags);
            Assert.True(host.Value("BlockFilterState").Value);

            host.Session.Start();

            Assert.Empty(host.Consumer.FilteringRules);
            Assert.False(host.Value("BlockFilterState").Value);
        }
    }

    [Fact]
    public void Kill_switch_needs_a_connection_before_the_break_and_lets_go_when_switched_off()
    {
        using (var host = new FirewallHost())
        {
            var properties = host.Get<IKillSwitchFirewallModuleProperties>();
            properties.Enabled = true;

            host.Session.Break();
            Assert.Empty(host.Consumer.FilteringRules);

            host.Value("WasConnected").Value = Bool.True;
            host.Session.Break();
            Assert.NotEmpty(host.Consumer.FilteringRules);

            properties.Enabled = false;
            Assert.Empty(host.Consumer.FilteringRules);
        }
    }

    [Fact]
    public void Ip_leak_prevention_blocks_dns_outside_the_tunnel_only_while_diverted_and_enabled()
    {
        using (var host = new FirewallHost())
        {
            var properties = host.Get<IPreventIPLeakFirewallModuleProperties>();
            properties.Enabled = true;

            host.Network.Divert(true);
            Assert.Equal(new[] { "Block DNS" }.Concat(PrivateNetworks), host.Consumer.FilteringRules.Select(x => x.Name));
            Assert.Equal(FilteringFlags.Drop, host.Consumer.FilteringRules[0].FilteringFlags);

            properties.Enabled = false;
            Assert.Empty(host.Consumer.FilteringRules);

            properties.Enabled = true;
            host.Network.Divert(false);
            Assert.Empty(host.Consumer.FilteringRules);
        }
    }

    [Fact]
    public void Bypass_processes_are_permitted_and_bound_to_the_primary_adapter_while_diverted()
    {
        using (var host = new FirewallHost())
        {
            var properties = host.Get<IBypassProcessesFirewallModuleProperties>();
            properties.Enabled = true;
            properties.BypassProcesses = new[] { "browser.exe", "mail.exe" };

            Assert.Equal(new[] { "browser.exe", "mail.exe" }, host.Consumer.FilteringRules.Select(x => x.ProcessName));
            Assert.All(host.Consumer.FilteringRules, x => Assert.Equal(FilteringFlags.None, x.FilteringFlags));
            Assert.Empty(host.Consumer.BindingRules);

            host.Network.Divert(true);
            var v4Rules = host.Consumer.BindingRules.Where(x => x.AddressFamily == AddressFamily.InterNetwork).ToArray();
            Assert.Equal(new[] { "browser.exe", "mail.exe" }, v4Rules.Select(x => x.ProcessName));
            Assert.All(v4Rules, x => Assert.Equal(IPAddress.Loopback, x.NewLocalIPAddress));
            Assert.All(host.Consumer.BindingRules, x => Assert.Equal(FilteringFlags.Outbound, x.FilteringFlags));

            host.Network.Divert(false);
            Assert.Empty(host.Consumer.BindingRules);
            Assert.Equal(2, host.Consumer.FilteringRules.Count);
        }
    }
}

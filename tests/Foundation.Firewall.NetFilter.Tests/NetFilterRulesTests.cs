using System.Linq;
using System.Net;
using System.Net.Sockets;
using Foundation.Common.Networking;
using Foundation.Firewall.NetFilter.Features;
using Foundation.Firewall.Rules;
using nfapinet;
using Xunit;

public class NetFilterRulesTests
{
    private static ushort NetworkOrder(int port) => (ushort)IPAddress.HostToNetworkOrder((short)port);

    [Fact]
    public void Firewall_rules_reach_the_driver_as_one_record_per_port_pair()
    {
        using (var host = new NetFilterHost(driverLoaded: true))
        {
            var ports = new FilteringRuleBuilder("Permit browser")
                .WithProcessName(@"C:\Apps\Browser.EXE")
                .WithProtocol(ProtocolType.Tcp)
                .WithLocalPort(1000).WithLocalPort(1001)
                .WithRemotePort(80).WithRemotePort(443).WithRemotePort(8080)
                .WithRemoteIPNetworkPrefix(new IPNetworkPrefix(IPAddress.Parse("10.0.0.0"), 8))
                .Build();
            var blockAll = new FilteringRuleBuilder("Block everything").WithFilteringFlags(FilteringFlags.Drop).Build();
            var bind = new BindingRuleBuilder()
                .WithProcessName("mail.exe")
                .WithAddressFamily(AddressFamily.InterNetwork)
                .WithNewLocalIPAddress(IPAddress.Parse("192.168.1.20"))
                .WithFilteringFlags(FilteringFlags.Outbound)
                .Build();

            host.Publish(new[] { ports, blockAll }, new[] { bind });

            Assert.True(host.Features.IsFeatureEnabled(NetFilterFeature.NetFilterFirewall));
            var rules = NFAPI.Rules;
            Assert.Equal(7, rules.Count);
            Assert.Equal(new[] { 1000, 1000, 1000, 1001, 1001, 1001 }.Select(NetworkOrder), rules.Take(6).Select(x => x.localPort));
            Assert.Equal(new[] { 80, 443, 8080, 80, 443, 8080 }.Select(NetworkOrder), rules.Take(6).Select(x => x.remotePort));
            Assert.Equal(@"c:\apps\browser.exe", rules[0].processName);
            Assert.Equal((int)ProtocolType.Tcp, rules[0].protocol);
            Assert.Equal(new byte[] { 255, 0, 0, 0 }, rules[0].remoteIpAddressMask);
            Assert.Equal(new byte[] { 0, 0, 0, 0 }, rules[0].localIpAddressMask);
            Assert.Equal((int)ProtocolType.IP, rules[6].protocol);
            Assert.Equal((uint)FilteringFlags.Drop, rules[6].filteringFlag);
            Assert.Equal(0, rules[6].localPort + rules[6].remotePort);

            var binding = Assert.Single(NFAPI.BindingRules);
            Assert.Equal(new byte[] { 192, 168, 1, 20 }, binding.newLocalIpAddress);
            Assert.Equal((ulong)FilteringFlags.Outbound, binding.filteringFlag);

            host.Publish(new FilteringRule[0], new BindingRule[0]);
            Assert.Empty(NFAPI.Rules);
            Assert.Empty(NFAPI.BindingRules);
        }
    }

    [Fact]
    public void Without_the_driver_the_firewall_feature_is_off_and_no_rule_reaches_the_driver()
    {
        using (var host = new NetFilterHost(driverLoaded: false))
        {
            NFAPI.nf_init("netfilter2", null);

            host.Publish(new[] { new FilteringRuleBuilder("Block everything").WithFilteringFlags(FilteringFlags.Drop).Build() }, new BindingRule[0]);

            Assert.False(host.Features.IsFeatureEnabled(NetFilterFeature.NetFilterSdkAvailable));
            Assert.False(host.Features.IsFeatureEnabled(NetFilterFeature.NetFilterFirewall));
            Assert.Empty(NFAPI.Rules);
        }
    }
}

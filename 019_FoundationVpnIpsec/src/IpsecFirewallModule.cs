using System.Net.Sockets;
using Foundation.Firewall.Modules;
using Foundation.Firewall.Rules;

namespace Foundation.Vpn.Ipsec;

/// <summary>
/// Permits the IKE exchange (UDP 500, and 4500 behind NAT), so IKEv2 can connect while other
/// modules block traffic.
/// </summary>
internal sealed class IpsecFirewallModule : FirewallModuleBase
{
    private static readonly int[] IkePorts = { 500, 4500 };

    public override FirewallModulePriority Priority => FirewallModulePriority.Vpn;

    protected override void OnInitialize()
    {
        var rules = new FilteringRule[IkePorts.Length];
        for (var i = 0; i < IkePorts.Length; i++)
        {
            rules[i] = Context.CreateFilteringRule($"Permit IKE port {IkePorts[i]}")
                .WithProtocol(ProtocolType.Udp)
                .WithRemotePort(IkePorts[i])
                .WithFilteringFlags(FilteringFlags.None)
                .Build();
        }

        FilteringRules = rules;
        Context.UpdateRules();
    }

    protected override void OnCleanup()
    {
        FilteringRules = new FilteringRule[0];
        Context.UpdateRules();
    }
}

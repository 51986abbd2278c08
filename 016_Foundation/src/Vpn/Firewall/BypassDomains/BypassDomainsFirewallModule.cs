using Foundation.Firewall.Modules;

namespace Foundation.Vpn.Firewall.BypassDomains
{
    /// <summary>
    /// The firewall module of the bypass domains. Nothing in this code hands it domains (the
    /// protocols take them from VpnOptions), so it publishes no rules.
    /// </summary>
    internal sealed class BypassDomainsFirewallModule : FirewallModuleBase
    {
        public override FirewallModulePriority Priority => FirewallModulePriority.Normal;
    }
}

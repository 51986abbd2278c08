namespace Foundation.Vpn.Firewall.BypassDomains
{
    /// <summary>
    /// Routing of the bypass domains outside the tunnel. VpnFirewallModule registers it; no code
    /// calls it.
    /// </summary>
    public interface IBypassDomainRoutingService
    {
    }

    internal sealed class BypassDomainRoutingService : IBypassDomainRoutingService
    {
    }

    /// <summary>
    /// The routes of the bypass domains. VpnFirewallModule registers it; no code calls it.
    /// </summary>
    public interface IBypassRouteService
    {
    }

    internal sealed class BypassRouteService : IBypassRouteService
    {
    }
}

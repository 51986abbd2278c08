using Foundation.Common;

namespace Foundation.Vpn.Firewall.PreventIPLeak
{
    /// <summary>
    /// The user's IP-leak prevention setting.
    /// </summary>
    public interface IPreventIPLeakFirewallModuleProperties
    {
        bool Enabled { get; set; }
    }

    /// <summary>
    /// The setting as the IP-leak prevention module reads it, with its change event.
    /// </summary>
    internal interface IPreventIPLeakFirewallModulePropertiesInternal : IPreventIPLeakFirewallModuleProperties
    {
        event ValueEventHandler<bool> EnabledChanged;
    }
}

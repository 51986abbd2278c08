using Foundation.Common;

namespace Foundation.Vpn.Firewall.KillSwitch
{
    /// <summary>
    /// The user's kill switch setting.
    /// </summary>
    public interface IKillSwitchFirewallModuleProperties
    {
        bool Enabled { get; set; }
    }

    /// <summary>
    /// The setting as the kill switch module reads it, with its change event.
    /// </summary>
    internal interface IKillSwitchFirewallModulePropertiesInternal : IKillSwitchFirewallModuleProperties
    {
        event ValueEventHandler<bool> EnabledChanged;
    }
}

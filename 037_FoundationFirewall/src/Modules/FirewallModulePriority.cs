namespace Foundation.Firewall.Modules
{
    /// <summary>
    /// The order in which the rules of the modules reach the firewall: the rules of a higher
    /// priority come first and win over those below them.
    /// </summary>
    public enum FirewallModulePriority
    {
        Normal = 0,
        High = 1,

        /// <summary>
        /// The VPN's own permits, which no block of the other modules may cut off.
        /// </summary>
        Vpn = 2,
    }
}

namespace Calmedor.VpnLib
{
    /// <summary>
    /// The rule set the firewall (LanneTec) has handed to the driver. Some states are known under
    /// two names.
    /// </summary>
    public enum FilterAction
    {
        /// <summary>No rules but the IKE allowances: a tunnel may be set up.</summary>
        None,
        /// <summary>Only the tunnel interface and the VPN server are allowed.</summary>
        VpnOnly,
        VpnConnected = VpnOnly,
        BlockEverything,
        /// <summary>Only the VPN server (and the given adapter) are allowed, for a reconnect.</summary>
        SafeConnect,
        KillSwitch = SafeConnect,
        SplitTunnel,
        /// <summary>The disconnected state's rule sets.</summary>
        Block,
        BlockAll,
        LimitApps,
        AppFilter = LimitApps,
        LimitConnectivity
    }
}

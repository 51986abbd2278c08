namespace vpnlib
{
    /// <summary>
    /// Features of the engine that a build turns on or off; the service may change them at start.
    /// </summary>
    public static class FeatureConfiguration
    {
        /// <summary>
        /// Turns off Windows' "new network" dialog while a VPN connects.
        /// </summary>
        public static bool SuppressNewNetworkDialog = true;

        public static bool UseTrafficMonitor = true;
    }
}

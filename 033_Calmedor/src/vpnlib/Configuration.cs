using ComLib;

namespace vpnlib
{
    /// <summary>
    /// Service-wide settings, set by the configuration service from the client's settings.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// Blocks the internet when the VPN drops unwanted.
        /// </summary>
        public static bool KillSwitch { get; set; }

        /// <summary>
        /// Limits traffic to the VPN adapter while connected.
        /// </summary>
        public static bool BindVPN { get; set; }

        /// <summary>
        /// Points the extern adapter's DNS at the VPN's DNS servers while connected.
        /// </summary>
        public static bool AvoidDNSLeak { get; set; }

        public static bool MonitorTraffic { get; set; }

        /// <summary>
        /// The client's wish to redial after an unwanted drop.
        /// </summary>
        public static bool ReconnectIfConnectionDrops { get; set; }

        /// <summary>
        /// Counts added to the monitored totals (traffic already used before this connection).
        /// </summary>
        public static TrafficInfo MonitorOffset { get; set; }

        /// <summary>
        /// Seconds between traffic updates.
        /// </summary>
        public static int TrafficMonitorEventInterval { get; set; } = 1;

        /// <summary>
        /// Null keeps the MTU of the extern adapter.
        /// </summary>
        public static int? VPNAdapaterMTU { get; set; }

        /// <summary>
        /// The logged-on user's folder for the log and the saved routes and DNS servers.
        /// </summary>
        public static string AppDataFolder { get; set; }
    }
}

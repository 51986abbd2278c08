/*
 * Names the configuration sections that are requested by string. Several values match literals in
 * the discoverers' SectionKey overrides, such as "uapi", "gpr", "bw-info", "google_analytics",
 * "experiments" and "if_config". Those overrides repeat the strings rather than use these
 * constants, so changing a value here leaves the discoverers unchanged.
 */
namespace Foundation.ServiceDiscovery
{
    public static class SectionKey
    {
        public const string Template = "template";
        public const string Enablements = "enablements";
        public const string UnifiedApi = "uapi";
        public const string Gpr = "gpr";
        public const string BwInfo = "bw-info";

        public const string Tracking = "tracking";
        public const string ServiceDiscovery = "service_discovery";
        public const string NativeCrashReport = "crash_rpt";
        public const string UpdateAppConfig = "update";
        public const string UpdateInfo = "update_info";
        public const string GoogleAnalytics = "google_analytics";
        public const string Experiments = "experiments";
        public const string InterfaceConfiguration = "if_config";
        public const string LatencyCheckerConfiguration = "latency";
        public const string IPSecServers = "ipsec_servers";
        public const string ServerLoadConfiguration = "server_load";
        public const string VpnProtocols = "vpn_protocols";
        public const string VirtualLocations = "virtual_locations";
        public const string Promotions = "promotions";
        public const string Overrides = "client_overrides";
    }
}

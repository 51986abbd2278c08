using Foundation.Common;

namespace Foundation.Firewall.NetFilter.Features
{
    /// <summary>
    /// Provides access to keys of NetFilter SDK feature.
    /// </summary>
    public static class NetFilterFeature
    {
        /// <summary>
        /// Feature key of NetFilter firewall feature.
        /// </summary>
        public static readonly FeatureKey NetFilterFirewall = "NetFilterFirewall";
        /// <summary>
        /// Feature key of NetFilter SDK availability feature condition.
        /// </summary>
        public static readonly FeatureKey NetFilterSdkAvailable = "NetFilterSdkAvailable";
    }
}

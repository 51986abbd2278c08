using Foundation.Common;
using Velbelor.Client.Interface.Product;

namespace Velbelor.Client.Interface
{
    /// <summary>
    /// The features the settings screen offers only while the VPN service has them enabled.
    /// </summary>
    internal static class ClientFeatures
    {
        public static FeatureKey PreventIPLeak => FeatureKeys.PreventIPLeak;

        public static FeatureKey ExcludeDomains => FeatureKeys.SecondFeature;
    }
}

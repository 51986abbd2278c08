/*
 * Holds two shared FeatureKey values, each built once at type initialization by casting a string.
 */
using Foundation.Common;

namespace Velbelor.Client.Interface.Product
{
    internal static class FeatureKeys
    {
        public static readonly FeatureKey PreventIPLeak = (FeatureKey)"PreventIPLeak";
        public static readonly FeatureKey SecondFeature = (FeatureKey)"ExcludeDomains";
    }
}

/*
 * Carries the SDK availability that a toggle condition expects, which
 * NetFilterFeatureConditionResolver compares with the live state.
 */
using Foundation.Sdk.Features;

namespace Foundation.Firewall.NetFilter.Features
{
    internal sealed class NetFilterFeatureCondition : IFeatureCondition
    {
        public NetFilterFeatureCondition(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }

        public bool IsAvailable { get; }
    }
}

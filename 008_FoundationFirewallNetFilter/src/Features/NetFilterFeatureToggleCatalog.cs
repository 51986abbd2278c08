/*
 * Yields the toggle definitions. The first is driven directly by live SDK state through
 * NetFilterFeatureConditionResolver, and the second is chained on the first feature rather than on
 * that state.
 */
using System.Collections.Generic;
using Foundation.Sdk.Features.Fluent;
using Foundation.Sdk.Features.Toggling;

namespace Foundation.Firewall.NetFilter.Features
{
    internal sealed class NetFilterFeatureToggleCatalog : IFeatureToggleCatalog
    {
        public IEnumerable<IFeatureToggle> GetFeatureToggles()
        {
            // The condition expects true, so this feature is enabled exactly while
            // INetFilterState.IsAvailable is true.
            yield return FeatureToggle.Enable(NetFilterFeature.NetFilterSdkAvailable)
                .When(new FeatureAvailability(new NetFilterFeatureCondition(true)));
            // NetFilterFirewall, which the rule consumers read, is on while the SDK is available.
            yield return FeatureToggle.Enable(NetFilterFeature.NetFilterFirewall)
                .When(ConditionFactory.FeatureAvailable(NetFilterFeature.NetFilterSdkAvailable));
        }
    }
}

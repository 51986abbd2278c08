/*
 * Evaluates NetFilterFeatureCondition toggle conditions by comparing the availability they expect
 * with the live value from INetFilterState. CanProcess claims only that condition type, and
 * Resolve rejects any other type through Check.OfType.
 */
using Foundation.Annotations;
using Foundation.Sdk.Features;
using Foundation.Sdk.Features.Toggling;

namespace Foundation.Firewall.NetFilter.Features
{
    internal sealed class NetFilterFeatureConditionResolver : IFeatureConditionResolver
    {
        private readonly INetFilterState _netFilterState;

        public NetFilterFeatureConditionResolver([NotNull] INetFilterState netFilterState)
        {
            Check.NotNull(netFilterState, nameof(netFilterState));

            _netFilterState = netFilterState;
        }

        public bool CanProcess(IFeatureCondition condition)
        {
            return condition is NetFilterFeatureCondition;
        }

        public bool Resolve(IFeatureCondition condition)
        {
            var filterFeature = Check.OfType<IFeatureCondition, NetFilterFeatureCondition>(condition, nameof(condition));

            // This tests equality, not truth: a condition built with false resolves true while the
            // SDK is unavailable.
            return filterFeature.IsAvailable == _netFilterState.IsAvailable;
        }
    }
}

/*
 * Answers experiment feature conditions from the current toggle map and relays map changes as
 * ConditionsChanged. The constructor turns the toggle discoverer into a value holder and
 * subscribes to it. Resolve reads the holder's map on every call, so its answers follow the latest
 * configuration. Disposal detaches the handler and disposes the holder.
 */
#region

using System;
using System.Linq;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Sdk.Features;
using Foundation.Sdk.Features.Toggling;
using Foundation.ServiceDiscovery.Experiments;

#endregion

namespace Foundation.ServiceDiscovery.Features
{
    internal sealed class ExperimentsFeatureConditionResolver : IFeatureConditionResolver, INotifyFeatureConditionsChanged, IAsyncDisposable, IDisposable
    {
        /// <summary>
        /// Holds the latest toggle map; this resolver owns it and disposes it.
        /// </summary>
        private readonly SynchronousValueHolder<ExperimentsToggles> _valueHolder;

        public ExperimentsFeatureConditionResolver(IServiceConfigurationDiscoverer<ExperimentsToggles> experimentsDiscoverer)
        {
            Check.NotNull(experimentsDiscoverer, "experimentsDiscoverer");

            _valueHolder = experimentsDiscoverer.ToValueHolder();
            _valueHolder.ValueChanged += HandleExperimentsChanged;
        }

        public async ValueTask DisposeAsync()
        {
            await _valueHolder.DisposeAsync().ConfigureAwait(false);
            // Runs the synchronous path as well, so the ValueChanged handler is detached.
            Dispose();
        }

        public void Dispose()
        {
            _valueHolder.ValueChanged -= HandleExperimentsChanged;
            _valueHolder.Dispose();
        }

        public bool CanProcess(IFeatureCondition condition)
        {
            return condition is ExperimentFeatureCondition;
        }

        public bool Resolve(IFeatureCondition condition)
        {
            Check.NotNull(condition, "condition");

            var experimentCondition = Check.OfType<IFeatureCondition, ExperimentFeatureCondition>(condition, "condition");

            // Suffix mode scans every toggle and passes if any matching key meets the policy; with
            // key "x" and toggles "a.X"="false" and "b.x"="true", the result is true through
            // "b.x".
            if (experimentCondition.KeyMatchPolicy == ExperimentFeatureConditionKeyMatchPolicy.EndsWith)
            {
                var candidates = _valueHolder.Value
                    .Where(pair => pair.Key.EndsWith(experimentCondition.ExperimentKey, StringComparison.OrdinalIgnoreCase));

                return candidates.Any(pair => DoesPolicyApply(pair.Value, experimentCondition.Policy));
            }

            object result;
            // Exact mode uses the dictionary lookup, so a missing key fails before the policy is
            // checked.
            return _valueHolder.Value.TryGetValue(experimentCondition.ExperimentKey, out result) && DoesPolicyApply(result, experimentCondition.Policy);
        }

        private static bool DoesPolicyApply(object experimentValue, ExperimentFeatureConditionPolicy policy)
        {
            bool result;
            switch (policy)
            {
                case ExperimentFeatureConditionPolicy.Contains:
                    return true;
                case ExperimentFeatureConditionPolicy.EqualToTrue:
                    // Only values whose text parses as boolean true pass, such as true or "TRUE";
                    // null, "1" or "yes" give false.
                    return bool.TryParse(experimentValue?.ToString(), out result) && result;
                default:
                    return false;
            }
        }

        private void HandleExperimentsChanged(object sender, ValueEventArgs<ExperimentsToggles> e)
        {
            ConditionsChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ConditionsChanged;
    }
}

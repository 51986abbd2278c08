/*
 * Tracks feature states and raises FeatureChanged when a recomputed state differs from the last
 * one cached. The watcher's change notifications name the affected keys. Each key is re-resolved
 * and compared with the cache. The subscription lives from construction until Dispose.
 */
using Foundation.Annotations;
using Foundation.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Foundation.Sdk.Features
{
    internal sealed class MutableFeaturesStateTracker : IDisposable
    {
        private readonly FeatureStateResolver _featureStateResolver;
        private readonly FeatureConditionsWatcher _conditionsWatcher;
        /// <summary>
        /// This cache fills only from the change handler, so a key has no entry until the watcher
        /// first reports it.
        /// </summary>
        private readonly ConcurrentDictionary<FeatureKey, bool> _featureStates;

        public event EventHandler<FeatureChangedEventArgs> FeatureChanged;

        public MutableFeaturesStateTracker([NotNull] FeatureStateResolver featureStateResolver, [NotNull] FeatureConditionsWatcher conditionsWatcher)
        {
            Check.NotNull(featureStateResolver, nameof(featureStateResolver));
            Check.NotNull(conditionsWatcher, nameof(conditionsWatcher));

            _featureStateResolver = featureStateResolver;
            _conditionsWatcher = conditionsWatcher;

            _featureStates = new ConcurrentDictionary<FeatureKey, bool>();

            // Subscribing in the constructor keeps the watcher referencing this tracker until
            // Dispose removes the handler.
            _conditionsWatcher.FeatureConditionsChanged += HandleFeatureConditionsChanged;
        }

        public void Dispose()
        {
            _conditionsWatcher.FeatureConditionsChanged -= HandleFeatureConditionsChanged;
        }

        private void HandleFeatureConditionsChanged(object sender, ValueEventArgs<IReadOnlyCollection<FeatureKey>> e)
        {
            foreach (var featureKey in e.Value)
            {
                // Null marks a key never seen before, so its first report always differs from the
                // new bool. For example, an absent key resolving to false stores false and raises
                // an event. A second false raises nothing.
                var oldFeatureState = _featureStates.TryGetValue(featureKey, out var state) ? (bool?)state : null;
                var newFeatureState = _featureStateResolver.IsFeatureEnabled(featureKey);

                if (oldFeatureState != newFeatureState)
                {
                    _featureStates[featureKey] = newFeatureState;

                    FeatureChanged?.Invoke(this, new FeatureChangedEventArgs(featureKey, newFeatureState));
                }
            }
        }
    }
}

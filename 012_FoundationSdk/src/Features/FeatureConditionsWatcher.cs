/*
 * Turns change notifications from condition resolvers into one event naming the feature keys those
 * changes can affect. Initialize subscribes to each resolver that also implements
 * INotifyFeatureConditionsChanged and records it in a map guarded by a lock. A notification looks
 * up its sender in that map and asks FeatureDependencies for the dependent keys. Dispose
 * unsubscribes and empties the map, after which late notifications find no entry and raise
 * nothing.
 */
using System;
using System.Collections.Generic;

using JetBrains.Annotations;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Composition;
using Foundation.Extensions;
using Foundation.Sdk.Features.Toggling;

namespace Foundation.Sdk.Features
{
    internal sealed class FeatureConditionsWatcher : IServiceControls, IDisposable
    {
        private readonly IEnumerable<IFeatureConditionResolver> _resolvers;
        private readonly FeatureDependencies _featureDependencies;
        /// <summary>
        /// Key and value are the same object seen through two interfaces, so the sender of a
        /// notification can be turned back into the resolver that FeatureDependencies expects.
        /// </summary>
        private readonly Dictionary<INotifyFeatureConditionsChanged, IFeatureConditionResolver> _featureResolversWithChangeNotification;
        private readonly object _resolversLock;

        public FeatureConditionsWatcher(
            [NotNull] IEnumerable<IFeatureConditionResolver> resolvers,
            [NotNull] FeatureDependencies featureDependencies)
        {
            Check.NotNull(resolvers, nameof(resolvers));
            Check.NotNull(featureDependencies, nameof(featureDependencies));

            _resolvers = resolvers;
            _featureDependencies = featureDependencies;
            _featureResolversWithChangeNotification = new Dictionary<INotifyFeatureConditionsChanged, IFeatureConditionResolver>();
            _resolversLock = new object();
        }

        public event EventHandler<ValueEventArgs<IReadOnlyCollection<FeatureKey>>> FeatureConditionsChanged;

        public void Dispose()
        {
            lock (_resolversLock)
            {
                foreach (var resolver in _featureResolversWithChangeNotification.Keys)
                {
                    resolver.ConditionsChanged -= HandleConditionsChanged;
                }

                _featureResolversWithChangeNotification.Clear();
            }
        }

        public void Initialize()
        {
            foreach (var resolver in _resolvers)
            {
                var changeNotifyingResolver = resolver as INotifyFeatureConditionsChanged;
                if (changeNotifyingResolver != null)
                {
                    lock (_resolversLock)
                    {
                        // Dictionary.Add throws if the same resolver instance appears twice in the
                        // collection.
                        _featureResolversWithChangeNotification.Add(changeNotifyingResolver, resolver);
                    }

                    changeNotifyingResolver.ConditionsChanged += HandleConditionsChanged;
                }
            }
        }

        private void HandleConditionsChanged([CanBeNull] object sender, EventArgs e)
        {
            IReadOnlyCollection<FeatureKey> affectedFeatureKeys = null;

            lock (_resolversLock)
            {
                IFeatureConditionResolver changedResolver;
                if (_featureResolversWithChangeNotification.TryGetValue(
                    (INotifyFeatureConditionsChanged)sender,
                    out changedResolver))
                {
                    affectedFeatureKeys = _featureDependencies.GetFeaturesDependentOn(changedResolver);
                }
            }

            // The event is raised outside the lock so subscribers never run while it is held; a
            // sender missing from the map, such as after Dispose, raises nothing.
            if (affectedFeatureKeys != null)
            {
                FeatureConditionsChanged?.Invoke(this, ValueEventArgs.Create(affectedFeatureKeys));
            }
        }
    }
}

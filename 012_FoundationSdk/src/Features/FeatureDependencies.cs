/*
 * Works out which feature keys must be re-evaluated when a given condition resolver reports a
 * change. It first finds the toggles whose condition tree has a leaf the resolver can process. For
 * each of those it then walks inheritance links to collect every toggle that inherits from it,
 * directly or through others. Results are cached per resolver instance and built from the catalogs
 * as read on the first request, so later catalog changes are not reflected.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Composition;
using Foundation.Extensions;
using Foundation.Sdk.Features.Toggling;
using Foundation.Sdk.Features.Toggling.Conditions;

namespace Foundation.Sdk.Features
{
    internal sealed class FeatureDependencies
    {
        private readonly IEnumerable<IFeatureToggleCatalog> _featurePolicies;
        private readonly ConcurrentDictionary<IFeatureConditionResolver, IReadOnlyCollection<FeatureKey>> _affectedFeaturesByResolverMap;

        public FeatureDependencies([NotNull] IEnumerable<IFeatureToggleCatalog> featurePolicies)
        {
            Check.NotNull(featurePolicies, nameof(featurePolicies));

            _featurePolicies = featurePolicies;
            _affectedFeaturesByResolverMap
                = new ConcurrentDictionary<IFeatureConditionResolver, IReadOnlyCollection<FeatureKey>>();
        }

        [NotNull]
        public IReadOnlyCollection<FeatureKey> GetFeaturesDependentOn([NotNull] IFeatureConditionResolver resolver)
        {
            Check.NotNull(resolver, nameof(resolver));

            // ToReadOnlyList in the core method materializes the lazy sequence, so the cached
            // value is a fixed list rather than a query rerun on each read.
            return _affectedFeaturesByResolverMap.GetOrAdd(resolver, GetFeaturesDependentOnCore);
        }

        [NotNull]
        private IReadOnlyCollection<FeatureKey> GetFeaturesDependentOnCore([NotNull] IFeatureConditionResolver resolver)
        {
            // Example: if A's condition uses the resolver and B inherits A, the result is B, A.
            // Inheritance is followed transitively, and a key may appear more than once.
            return
                EnumerateFeaturesAffectedBy(resolver)
                .SelectMany(EnumerateDependentFeatures)
                .ToReadOnlyList();
        }

        [NotNull, ItemNotNull]
        private IEnumerable<FeatureKey> EnumerateFeaturesAffectedBy([NotNull] IFeatureConditionResolver resolver)
        {
            foreach (var toggle in _featurePolicies.SelectMany(catalog => catalog.GetFeatureToggles()))
            {
                if (CanProcessRecursive(resolver, toggle.Condition))
                {
                    yield return toggle.FeatureKey;
                }
            }
        }

        /// <summary>
        /// Unary and multary nodes are only containers: the walk descends into their operands and
        /// asks the resolver only about leaves, one matching leaf being enough.
        /// </summary>
        private bool CanProcessRecursive([NotNull] IFeatureConditionResolver resolver, [CanBeNull] IFeatureCondition condition)
        {
            var unaryCondition = condition as UnaryFeatureCondition;
            if (unaryCondition != null)
            {
                return CanProcessRecursive(resolver, unaryCondition.Operand);
            }

            var multaryCondition = condition as MultaryFeatureCondition;
            if (multaryCondition != null)
            {
                return multaryCondition.Operands.Any(operand => CanProcessRecursive(resolver, operand));
            }

            return resolver.CanProcess(condition);
        }

        [NotNull, ItemNotNull]
        private IEnumerable<FeatureKey> EnumerateDependentFeatures(FeatureKey featureKey)
        {
            // A fresh visited set per starting key stops cycles but lets the same key be reported
            // again from another starting key.
            return EnumerateDependentFeaturesRecursive(featureKey, new HashSet<FeatureKey>());
        }

        [NotNull, ItemNotNull]
        private IEnumerable<FeatureKey> EnumerateDependentFeaturesRecursive(FeatureKey featureKey, [NotNull] ISet<FeatureKey> visited)
        {
            // The key is marked before its dependents are walked, so a cycle back to it stops
            // here; with B inheriting A and C inheriting B, starting at A yields C, then B, then
            // A.
            visited.Add(featureKey);
            foreach (var toggle in _featurePolicies.SelectMany(catalog => catalog.GetFeatureToggles()))
            {
                if (toggle.FeatureKey == featureKey)
                {
                    continue;
                }

                // In a diamond where D inherits B and C, which both inherit A, with B listed
                // before C, D is reached through B and skipped under C, giving D, B, C, A.
                if (!visited.Contains(toggle.FeatureKey) && CheckConditionDependsOnFeatureRecursive(toggle.Condition, featureKey))
                {
                    foreach (var dependentKey in EnumerateDependentFeaturesRecursive(toggle.FeatureKey, visited))
                    {
                        yield return dependentKey;
                    }
                }
            }

            // Each key is yielded after all of its dependents, so deeper inheritors come first.
            yield return featureKey;
        }

        private bool CheckConditionDependsOnFeatureRecursive([CanBeNull] IFeatureCondition condition, FeatureKey featureKey)
        {
            var unaryCondition = condition as UnaryFeatureCondition;
            if (unaryCondition != null)
            {
                return CheckConditionDependsOnFeatureRecursive(unaryCondition.Operand, featureKey);
            }

            var multaryCondition = condition as MultaryFeatureCondition;
            if (multaryCondition != null)
            {
                return multaryCondition.Operands.Any(operand => CheckConditionDependsOnFeatureRecursive(operand, featureKey));
            }

            var inheritedCondition = condition as InheritedFeatureCondition;
            // Only an inherited condition naming this exact key counts as a dependency; any other
            // leaf, or null, does not.
            return inheritedCondition != null && inheritedCondition.FeatureKey == featureKey;
        }
    }
}

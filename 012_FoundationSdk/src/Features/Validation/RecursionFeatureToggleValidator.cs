/*
 * Rejects toggles whose inherited-feature references form a cycle. The code maps each toggle's key
 * to the set of keys its condition inherits from, then searches that map from each dependency to
 * see whether it reaches the toggle again. This is what lets InheritedFeatureConditionResolver
 * recurse without looping forever.
 */
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Extensions;
using Foundation.Sdk.Features.Toggling;
using Foundation.Sdk.Features.Toggling.Conditions;
using System;
using System.Collections.Generic;
using System.Text;

namespace Foundation.Sdk.Features.Validation
{
    internal sealed class RecursionFeatureToggleValidator : IFeatureToggleValidator
    {
        /// <inheritdoc cref="IFeatureToggleValidator.Validate"/>
        public bool Validate([NotNull] IEnumerable<IFeatureToggle> toggles, out string details)
        {
            Check.NotNull(toggles, nameof(toggles));

            var stringBuilder = new StringBuilder();

            var dependencyChains = BuildFeatureDependencyChains(toggles);

            // Follows references to any depth: A is reported when A references B and B leads back
            // to A through any number of steps. A self-reference counts too.
            foreach (var (toggleFeatureKey, toggleFeatureDependencyChain) in dependencyChains)
            {
                foreach (var featureKey in toggleFeatureDependencyChain)
                {
                    // A key is reported once per direct dependency that leads back. For example, A
                    // inheriting B and C, where both reach A, yields two lines for A. In a
                    // two-node cycle, both members are reported.
                    if (LeadsTo(dependencyChains, featureKey, toggleFeatureKey))
                    {
                        stringBuilder.AppendLine($"Feature `{toggleFeatureKey}` depends on itself");
                    }
                }
            }

            details = stringBuilder.ToString();

            return details.Length == 0;
        }

        /// <summary>
        /// Only inherited conditions add keys. Negation, conjunction and disjunction are descended
        /// into, and constant, quirk, registry, channel and brand conditions add nothing.
        /// </summary>
        private void BuildFeatureDependencyChain(IFeatureCondition condition, FeatureKey featureKey, HashSet<FeatureKey> chain)
        {
            switch (condition)
            {
                case UnaryFeatureCondition unaryFeatureCondition:
                    BuildFeatureDependencyChain(unaryFeatureCondition.Operand, featureKey, chain);
                    break;
                case MultaryFeatureCondition multaryFeatureCondition:
                    foreach (var operand in multaryFeatureCondition.Operands)
                    {
                        BuildFeatureDependencyChain(operand, featureKey, chain);
                    }
                    break;
                case InheritedFeatureCondition inheritedFeatureCondition:
                    chain.Add(inheritedFeatureCondition.FeatureKey);
                    break;
            }
        }

        /// <summary>
        /// Iterative depth-first search. The visited set stops cycles that skip the target from
        /// looping. Keys with no toggle in the map are dead ends. The target check runs before
        /// visiting, so start == target returns true at once.
        /// </summary>
        private static bool LeadsTo(IReadOnlyDictionary<FeatureKey, HashSet<FeatureKey>> dependencyChains, FeatureKey start, FeatureKey target)
        {
            var visited = new HashSet<FeatureKey>();
            var pending = new Stack<FeatureKey>();
            pending.Push(start);
            while (pending.Count > 0)
            {
                var current = pending.Pop();
                if (Equals(current, target))
                {
                    return true;
                }
                // A key already visited is skipped, so each key's chain is expanded at most once
                // per search.
                if (!visited.Add(current) || !dependencyChains.TryGetValue(current, out var chain))
                {
                    continue;
                }
                foreach (var next in chain)
                {
                    pending.Push(next);
                }
            }
            return false;
        }

        private IReadOnlyDictionary<FeatureKey, HashSet<FeatureKey>> BuildFeatureDependencyChains(IEnumerable<IFeatureToggle> toggles)
        {
            var dependencyChains = new Dictionary<FeatureKey, HashSet<FeatureKey>>();

            foreach (var toggle in toggles)
            {
                var dependencyChain = new HashSet<FeatureKey>();
                BuildFeatureDependencyChain(toggle.Condition, toggle.FeatureKey, dependencyChain);
                // The indexer overwrites, so with duplicate keys only the last toggle's condition
                // is checked. DuplicateFeatureToggleValidator reports those duplicates separately.
                dependencyChains[toggle.FeatureKey] = dependencyChain;
            }

            return dependencyChains;
        }
    }
}

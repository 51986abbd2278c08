/*
 * Answers whether a feature is enabled by finding its toggle and letting the resolver catalog
 * evaluate the toggle's condition. Toggles from all catalogs are copied into a dictionary during
 * Initialize, so queries made before that find nothing and answer false.
 */
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;
using NLog;

using Foundation.Annotations;
using Foundation.Common;
using Foundation.Composition;
using Foundation.Sdk.Features.Toggling;

namespace Foundation.Sdk.Features
{
    internal sealed class FeatureStateResolver : IServiceControls
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IFeatureConditionResolverCatalog _conditionResolverCatalog;
        private readonly IEnumerable<IFeatureToggleCatalog> _featurePolicies;
        private readonly Dictionary<FeatureKey, IFeatureToggle> _featureToggles;

        public FeatureStateResolver(
            [NotNull] IFeatureConditionResolverCatalog conditionResolverCatalog,
            [NotNull] IEnumerable<IFeatureToggleCatalog> featurePolicies)
        {
            Check.NotNull(conditionResolverCatalog, nameof(conditionResolverCatalog));
            Check.NotNull(featurePolicies, nameof(featurePolicies));

            _conditionResolverCatalog = conditionResolverCatalog;
            _featurePolicies = featurePolicies;

            _featureToggles = new Dictionary<FeatureKey, IFeatureToggle>();
        }

        public bool IsFeatureEnabled(FeatureKey featureKey)
        {
            IFeatureToggle featureToggle;
            // An unknown key is not an error: it logs a warning and reports the feature as
            // disabled.
            if (!_featureToggles.TryGetValue(featureKey, out featureToggle))
            {
                Logger.Warn("Requested unknown feature: `{0}`", featureKey);

                return false;
            }

            // This class keeps no result; each call looks up the resolver and evaluates the
            // condition again.
            return _conditionResolverCatalog
                .FindResolverFor(featureToggle.Condition)
                .Resolve(featureToggle.Condition);
        }

        void IServiceControls.Initialize()
        {
            foreach (var toggle in _featurePolicies.SelectMany(policy => policy.GetFeatureToggles()))
            {
                // The indexer overwrites, so when two catalogs define the same key the toggle
                // enumerated last wins.
                _featureToggles[toggle.FeatureKey] = toggle;
            }
        }
    }
}

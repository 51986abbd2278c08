using Foundation.Annotations;
using Foundation.Sdk.Features.Toggling;
using Foundation.Sdk.Features.Toggling.Conditions;
using System.Linq;

namespace Foundation.Sdk.Features.ConditionResolvers
{
    internal sealed class InheritedFeatureConditionResolver : IFeatureConditionResolver
    {
        private readonly FeatureStateResolver _featureStateResolver;


        public InheritedFeatureConditionResolver([NotNull] FeatureStateResolver featureStateResolver)
        {
            Check.NotNull(featureStateResolver, nameof(featureStateResolver));

            _featureStateResolver = featureStateResolver;
        }


        public bool CanProcess(IFeatureCondition condition)
        {
            return condition is InheritedFeatureCondition;
        }

        public bool Resolve(IFeatureCondition condition)
        {
            var qualifiedCondition = Check.OfType<IFeatureCondition, InheritedFeatureCondition>(condition, nameof(condition));

            // Recurses into the whole resolver for the referenced feature; the recursion validator
            // rejects every cycle, of any length, when the catalogs are validated.
            return _featureStateResolver.IsFeatureEnabled(qualifiedCondition.FeatureKey);
        }
    }
}

/*
 * Resolves quirk conditions by reading a boolean quirk, either from the root quirk container or
 * from a named section of it.
 */
using Foundation.Annotations;
using Foundation.Common.Debugging;
using Foundation.Sdk.Features.Toggling;
using Foundation.Sdk.Features.Toggling.Conditions;

namespace Foundation.Sdk.Features.ConditionResolvers
{
    internal sealed class QuirkFeatureConditionResolver : IFeatureConditionResolver
    {
        public bool CanProcess(IFeatureCondition condition)
        {
            return condition is QuirkFeatureCondition;
        }

        public bool Resolve(IFeatureCondition condition)
        {
            var qualifiedCondition = Check.OfType<IFeatureCondition, QuirkFeatureCondition>(condition, nameof(condition));

            // A null or empty SectionName selects the root container, so QuirkIsTrue(key) and
            // QuirkIsTrue("", key) read the same place.
            var quirkContainer = string.IsNullOrEmpty(qualifiedCondition.SectionName) ? Quirks.Instance : Quirks.Instance[qualifiedCondition.SectionName];

            return quirkContainer.Get<bool>(qualifiedCondition.Key).Value;
        }
    }
}

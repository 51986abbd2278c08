/*
 * Resolves constant conditions to the boolean stored in them, reading no outside state. CanProcess
 * accepts only ConstantFeatureCondition instances, so null and every other condition type give
 * false.
 */
using Foundation.Annotations;
using Foundation.Sdk.Features.Toggling;
using Foundation.Sdk.Features.Toggling.Conditions;

namespace Foundation.Sdk.Features.ConditionResolvers
{
    internal sealed class ConstantFeatureConditionResolver : IFeatureConditionResolver
    {
        public bool CanProcess(IFeatureCondition condition)
        {
            return condition is ConstantFeatureCondition;
        }

        public bool Resolve(IFeatureCondition condition)
        {
            var qualifiedCondition = Check.OfType<IFeatureCondition, ConstantFeatureCondition>(condition, nameof(condition));

            // The value is fixed when the condition is built, so Is64BitOperatingSystem reflects
            // the OS seen at that moment, not at resolve time.
            return qualifiedCondition.Value;
        }
    }
}

/*
 * Builds FeatureAvailability objects that gate features on the experiments toggle map, each
 * wrapping one ExperimentFeatureCondition that ExperimentsFeatureConditionResolver evaluates
 * later. The four helpers cover two choices: whether the key must match exactly (case-sensitive
 * dictionary lookup) or only as a case-insensitive suffix, and whether the value must parse as
 * true or the key merely has to exist.
 */
#region

using Foundation.Sdk.Features;
using Foundation.Sdk.Features.Fluent;

#endregion

namespace Foundation.ServiceDiscovery.Features
{
    public static class ConditionFactory
    {
        public static FeatureAvailability ExperimentIsEnabled(string experimentKey)
        {
            var experimentCondition = new ExperimentFeatureCondition(
                experimentKey,
                ExperimentFeatureConditionPolicy.EqualToTrue,
                ExperimentFeatureConditionKeyMatchPolicy.Equals);
            return new FeatureAvailability(experimentCondition);
        }

        /// <summary>
        /// Example: key "dark-mode" matches a toggle named "beta.Dark-Mode" with value "True".
        /// </summary>
        public static FeatureAvailability ExperimentEndsWithIsEnabled(string experimentKey)
        {
            var experimentCondition = new ExperimentFeatureCondition(
                experimentKey,
                ExperimentFeatureConditionPolicy.EqualToTrue,
                ExperimentFeatureConditionKeyMatchPolicy.EndsWith);
            return new FeatureAvailability(experimentCondition);
        }

        /// <summary>
        /// Passes even when the value is false or null, as long as the exact key is present.
        /// </summary>
        public static FeatureAvailability ExperimentDefined(string experimentKey)
        {
            var experimentCondition = new ExperimentFeatureCondition(
                experimentKey,
                ExperimentFeatureConditionPolicy.Contains,
                ExperimentFeatureConditionKeyMatchPolicy.Equals);
            return new FeatureAvailability(experimentCondition);
        }

        public static FeatureAvailability ExperimentEndsWithDefined(string experimentKey)
        {
            var experimentCondition = new ExperimentFeatureCondition(
                experimentKey,
                ExperimentFeatureConditionPolicy.Contains,
                ExperimentFeatureConditionKeyMatchPolicy.EndsWith);
            return new FeatureAvailability(experimentCondition);
        }
    }
}

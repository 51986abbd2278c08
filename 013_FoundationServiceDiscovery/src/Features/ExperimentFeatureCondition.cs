/*
 * Immutable description of one experiment check: the toggle key, how to match it against toggle
 * names, and how to judge its value. It holds no logic; ExperimentsFeatureConditionResolver
 * interprets it.
 */
#region

using Foundation.Annotations;
using Foundation.Sdk.Features;

#endregion

namespace Foundation.ServiceDiscovery.Features
{
    public sealed class ExperimentFeatureCondition : IFeatureCondition
    {
        public ExperimentFeatureCondition(string experimentKey, ExperimentFeatureConditionPolicy policy, ExperimentFeatureConditionKeyMatchPolicy keyMatchPolicy)
        {
            Check.NotEmpty(experimentKey, "experimentKey");

            ExperimentKey = experimentKey;
            Policy = policy;
            KeyMatchPolicy = keyMatchPolicy;
        }

        public string ExperimentKey { get; }

        public ExperimentFeatureConditionPolicy Policy { get; }

        public ExperimentFeatureConditionKeyMatchPolicy KeyMatchPolicy { get; }
    }
}

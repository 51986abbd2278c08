/*
 * Chooses whether a toggle's value must parse as true or merely exist.
 */
namespace Foundation.ServiceDiscovery.Features
{
    public enum ExperimentFeatureConditionPolicy
    {
        EqualToTrue = 0,

        Contains
    }
}

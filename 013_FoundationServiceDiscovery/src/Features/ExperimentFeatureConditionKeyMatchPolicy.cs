/*
 * Chooses exact key lookup or case-insensitive suffix matching over toggle names.
 */
namespace Foundation.ServiceDiscovery.Features
{
    public enum ExperimentFeatureConditionKeyMatchPolicy
    {
        Equals = 0,

        EndsWith
    }
}

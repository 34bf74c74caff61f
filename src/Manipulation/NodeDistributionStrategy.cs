/*
 * Chooses whether machines get equal node counts or a max/min split.
 */
namespace Neurotec.ClusterConfigurator.Manipulation
{
    public enum NodeDistributionStrategy
    {
        AllMachinesHaveTheSameNodeCount,
        SomeMachinesHaveMaxNodeCountAndOthersHaveMinNodeCount
    }
}

namespace Neurotec.ClusterConfigurator.Manipulation
{
    /// <summary>
    /// A cluster can have a fixed set of dedicated machines (each machine can have a different number of nodes).
    /// The second option is that the cluster can have a set of servers with a (fixed) number of (free/same type) resources on that machine.
    /// (This number of resources can be a starting point for calculating the number of nodes.)
    /// </summary>
    public enum ClusterDistributionStrategy
    {
        /// <summary>
        /// The cluster has a fixed set of dedicated machines with a different number of nodes on each machine.
        /// </summary>
        ClusterUsesDedicatedMachines,

        /// <summary>
        /// The cluster has a set of servers with a (fixed) number of free resources (may be the same type) on that machine.
        /// </summary>
        ClusterUsesFreeResources
    }
}

/*
 * Assigns each node group's nodes to machines and keeps the resulting count for each machine and
 * group pair. RefreshDistribution rebuilds this list from the configuration. It tracks how many
 * nodes each group still needs, places groups listed as worker nodes on each machine before those
 * listed as technical, then spreads whatever is left one node at a time. Placement favours the
 * deployment machine with the most CPU threads still free, and the node counts it reads come from
 * the list being built. When the new list differs from the previous one, NodeDistributionChanged
 * fires once.
 */
using System;
using System.Collections.Generic;
using Neurotec.ClusterConfigurator.InfoObjects;

namespace Neurotec.ClusterConfigurator.Manipulation
{
    /// <summary>
    /// Performs node distribution
    /// </summary>
    public class NodeDistribution
    {
        #region Protected fields

        protected ConfigurationInfo _config;
        /// <summary>
        /// Holds one entry per machine and node group pair. GetDistributionItem finds entries by
        /// linear search, and each refresh replaces the whole list.
        /// </summary>
        protected List<NodeDistributionItem> _distribution = new List<NodeDistributionItem>();

        #endregion Protected fields

        #region Constructors

        public NodeDistribution(ConfigurationInfo config)
        {
            _config = config;
        }

        #endregion Constructors

        #region Protected methods

        /// <summary>
        /// Gets node count from cluster deployment list.
        /// </summary>
        protected int GetNodeCount(MachineInfo machine, bool working)
        {
            // Sums the counts placed so far for every group the configuration lists on the machine
            // in the given role. A group with no entry adds zero.
            int count = 0;
            foreach (NodeGroupInfo nodes in _config.GetNodes(machine, working))
                count += GetNodeCount(machine, nodes);

            return count;
        }

        protected int GetNodeCount(MachineInfo machine)
        {
            // Gives the total number of nodes on the machine across both the worker and technical
            // roles. This total is the load used when choosing a machine.
            return GetNodeCount(machine, true) + GetNodeCount(machine, false);
        }

        private MachineInfo GetMachineHavingMinimalNodeCount(MachineInfoCollection machines)
        {
            // Returns the machine with the most spare threads, meaning CPUThreadCount minus the
            // nodes placed on it. Because the comparison is strict, the earliest machine wins a
            // tie. Reading the first element needs a non-empty collection. Spare counts go
            // negative once a machine is overfilled, which is why the search starts from
            // int.MinValue.
            MachineInfo resMachine = machines[0];

            int NodeMinCount = int.MinValue;

            int curCount;
            foreach (MachineInfo curMachine in machines)
            {
                curCount = curMachine.CPUThreadCount - GetNodeCount(curMachine);
                if (curCount > NodeMinCount)
                {
                    NodeMinCount = curCount;
                    resMachine = curMachine;
                }
            }

            return resMachine;
        }

        private void DistributeNodeGroup(NodeGroupInfo[] nodes, MachineInfo machine, TempLeftCountCollection leftCounts)
        {
            foreach (NodeGroupInfo group in nodes)
            {
                // A group with a single deployment machine gets all its remaining nodes on the
                // machine being processed, with no thread limit. Its remaining count then drops to
                // zero.
                if (group.DeploymentMachines.Count == 1)
                {
                    TempNodeLeftCount curLeft = leftCounts.GetByNodeGroup(group);
                    NodeDistributionItem item = GetDistributionItem(machine, group);
                    if (item == null)
                    {
                        _distribution.Add(new NodeDistributionItem(machine, group, curLeft.LeftNodes));
                    }
                    else
                        item.NodeCount += curLeft.LeftNodes;
                    curLeft.LeftNodes = 0;
                }
                else
                {
                    // Runs once per deployment machine, each time taking the machine with the most
                    // spare threads and giving it as many remaining nodes as fit. For example,
                    // take 5 nodes over A with 4 threads and B with 2 threads, both otherwise
                    // empty. A first gets min(5, 4) = 4, leaving 1. Then B has 2 spare threads to
                    // A's 0, so B gets the last node.
                    for (int i = 0; i < group.DeploymentMachines.Count; i++)
                    {
                        MachineInfo curMachine = GetMachineHavingMinimalNodeCount(group.DeploymentMachines);

                        NodeDistributionItem curItem = GetDistributionItem(curMachine, group);
                        if (curItem == null)
                        {
                            curItem = new NodeDistributionItem(curMachine, group, 0);
                            _distribution.Add(curItem);
                        }

                        TempNodeLeftCount curLeft = leftCounts.GetByNodeGroup(group);
                        int curCount = curLeft.LeftNodes;
                        if (curCount + curItem.NodeCount > curMachine.CPUThreadCount)  // n нод и n процессоров
                            curCount = curMachine.CPUThreadCount - curItem.NodeCount;
                        // This is negative when the machine already holds more nodes than threads;
                        // for example, 6 nodes on 4 threads gives -2. Clamping it to zero means
                        // nothing more is added.
                        if (curCount < 0) curCount = 0;
                        curLeft.LeftNodes -= curCount;
                        curItem.NodeCount += curCount;
                    }
                }
            }
        }
        
        /// <summary>
        /// Raises the node distribution changed event.
        /// </summary>
        protected virtual void OnDistributionChanged()
        {
            if (NodeDistributionChanged != null)
                NodeDistributionChanged(this);
        }

        #endregion Protected methods

        /// <summary>
        /// RefreshDistribution raises this with the current instance when the rebuilt list differs
        /// from the previous one.
        /// </summary>
        public event NodeDistributionChangedDelegate NodeDistributionChanged;

        #region Public methods

        /// <summary>
        /// Refreshes positioning of node on distributed cluster.
        /// </summary>
        public virtual void RefreshDistribution()
        {
            // The old list is kept only for comparison. The new list starts empty, so every count
            // read during placement reflects this refresh alone.
            List<NodeDistributionItem> prevDistr = _distribution;
            _distribution = new List<NodeDistributionItem>();

            // fill left count collection with cluster data
            TempLeftCountCollection leftCounts = new TempLeftCountCollection();
            foreach (ClusterInfo curCluster in _config.Clusters)
                foreach (NodeGroupInfo curGroup in curCluster.NodeGroups)
                    leftCounts.Add(new TempNodeLeftCount(curGroup));

            // Distribute worker nodes
            foreach (MachineInfo machine in _config.Machines)
            {
                NodeGroupInfo[] nodes = _config.GetNodes(machine, true);
                DistributeNodeGroup(nodes, machine, leftCounts);
            }

            // Distribute technical nodes
            foreach (MachineInfo machine in _config.Machines)
            {
                NodeGroupInfo[] nodes = _config.GetNodes(machine, false);
                DistributeNodeGroup(nodes, machine, leftCounts);
            }

            // Nodes still unplaced after the capacity-limited passes go one at a time to the
            // machine with the most spare threads, even past its thread count. Groups with no
            // deployment machines keep their remaining nodes unplaced.
            foreach (TempNodeLeftCount leftCount in leftCounts)
            {
                for (int i = 0; i < leftCount.LeftNodes; i++)
                    if (leftCount.NodeGroup.DeploymentMachines.Count > 0)
                    {
                        MachineInfo curMachine = GetMachineHavingMinimalNodeCount(leftCount.NodeGroup.DeploymentMachines);
                        NodeDistributionItem item = GetDistributionItem(curMachine, leftCount.NodeGroup);
                        if (item != null)
                            item.NodeCount++;
                        else
                            _distribution.Add(new NodeDistributionItem(curMachine, leftCount.NodeGroup, 1));
                    }
            }

            // raise an event if distribution was changed

            bool changed = false;
            // List.Contains uses NodeDistributionItem.Equals, so an entry with a changed machine,
            // group or count counts as a difference. This loop catches entries that were removed
            // or altered, and the next loop catches added ones. The event fires at most once per
            // refresh.
            foreach (NodeDistributionItem item in prevDistr)
            {
                if (!_distribution.Contains(item))
                {
                    changed = true;
                    OnDistributionChanged();
                    break;
                }
            }

            if (!changed)
                foreach (NodeDistributionItem item in _distribution)
                {
                    if (!prevDistr.Contains(item))
                    {
                        OnDistributionChanged();
                        break;
                    }
                }
        }

        private NodeDistributionItem GetDistributionItem(InfoObjects.MachineInfo machine, InfoObjects.NodeGroupInfo group)
        {
            foreach (NodeDistributionItem item in _distribution)
                if (item.Machine == machine && item.NodeGroup == group)
                    return item;

            return null;
        }

        /// <summary>
        /// Gets node count of specific node group on specific machine.
        /// </summary>
        public int GetNodeCount(InfoObjects.MachineInfo machine, InfoObjects.NodeGroupInfo group)
        {
            // Returns zero when the pair has no entry, including a group never placed on that
            // machine.
            NodeDistributionItem item = GetDistributionItem(machine, group);
            if (item != null)
                return item.NodeCount;
            else
                return 0;
        }

        #endregion Public methods

        public delegate void NodeDistributionChangedDelegate(NodeDistribution distribution);


        #region Protected classes

        protected class NodeDistributionItem
        {
            public MachineInfo Machine;
            public NodeGroupInfo NodeGroup;
            public int NodeCount;

            public NodeDistributionItem(MachineInfo machine, NodeGroupInfo nodeGroup, int count)
            {
                Machine = machine;
                NodeGroup = nodeGroup;
                NodeCount = count;
            }

            public override bool Equals(object obj)
            {
                if (obj is NodeDistributionItem)
                {
                    NodeDistributionItem item = obj as NodeDistributionItem;
                    // Comparing NodeCount here is what lets RefreshDistribution detect a changed
                    // count between the old and new lists.
                    return item.Machine == Machine && item.NodeGroup == NodeGroup && item.NodeCount == NodeCount;
                }
                else
                    return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        protected class TempNodeLeftCount
        {
            public NodeGroupInfo NodeGroup;
            public int LeftNodes;

            public TempNodeLeftCount(NodeGroupInfo nodes)
            {
                NodeGroup = nodes;
                // Starts from the group's requested node count and goes down as nodes are placed.
                LeftNodes = nodes.NodeCount;
            }
        }

        protected class TempLeftCountCollection : List<TempNodeLeftCount>
        {
            /// <summary>
            /// Searches linearly by node group. Returns null when the group was not registered from
            /// the configuration's clusters.
            /// </summary>
            public TempNodeLeftCount GetByNodeGroup(NodeGroupInfo node)
            {
                foreach (TempNodeLeftCount item in this)
                    if (item.NodeGroup == node)
                        return item;

                return null;
            }
        }

        #endregion Protected classes
    }
}

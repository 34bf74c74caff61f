/*
 * A host that model items are deployed on, with a CPU thread count, an OS version and node and
 * server counts. The counts are hidden from the property grid with Browsable(false).
 * DeploymentAddress is made browsable again under a readable display name, while storage and
 * notification stay in the base class. ToString returns the address, so a machine shows as its
 * address wherever it is converted to text.
 */
using System.ComponentModel;

namespace Neurotec.ClusterConfigurator.Model
{
    public class Machine : ModelItem
    {
        /// <summary>
        /// Defaults of one thread and Win64; AcceleratorMachine's constructor overwrites both.
        /// </summary>
        private int _cpuThreadCount = 1;
        private OSVersion _osVersion = OSVersion.Win64;
        private int _nodeCount;
        private int _spareNodeCount;
        private int _serverCount;
        private int _secondaryServerCount;

        [DisplayName("CPU thread count")]
        public int CPUThreadCount
        {
            get { return _cpuThreadCount; }
            set { SetProperty("CPUThreadCount", ref _cpuThreadCount, value); }
        }

        public OSVersion OsVersion
        {
            get { return _osVersion; }
            set { SetProperty("OsVersion", ref _osVersion, value); }
        }

        /// <summary>
        /// The override only changes attributes: reading and writing still go through ModelItem, so
        /// changes are raised under the name "DeploymentAddress".
        /// </summary>
        [Browsable(true)]
        [DisplayName("Deployment address")]
        public override string DeploymentAddress
        {
            get { return base.DeploymentAddress; }
            set { base.DeploymentAddress = value; }
        }

        [Browsable(false)]
        public int NodeCount
        {
            get { return _nodeCount; }
            set { SetProperty("NodeCount", ref _nodeCount, value); }
        }

        [Browsable(false)]
        public int SpareNodeCount
        {
            get { return _spareNodeCount; }
            set { SetProperty("SpareNodeCount", ref _spareNodeCount, value); }
        }

        [Browsable(false)]
        public int ServerCount
        {
            get { return _serverCount; }
            set { SetProperty("ServerCount", ref _serverCount, value); }
        }

        [Browsable(false)]
        public int SecondaryServerCount
        {
            get { return _secondaryServerCount; }
            set { SetProperty("SecondaryServerCount", ref _secondaryServerCount, value); }
        }

        public override string ToString()
        {
            // Reads the field directly, so the result is null if DeploymentAddress was set to
            // null.
            return _deploymentAddress;
        }
    }
}

namespace Neurotec.ClusterConfigurator.Manipulation
{
    /// <summary>
    /// Common manipulation strategy.
    /// </summary>
    public class Strategy
    {
        #region Private fields

        /// <summary>
        /// Both strategies start as their type's default value until assigned; this class only
        /// holds them and applies neither.
        /// </summary>
        private NodeDistributionStrategy _nodeDistribution;
        private ClusterDistributionStrategy _clusterDistribution;

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// Leaves both strategy fields at their defaults, so callers must set the properties before
        /// reading them.
        /// </summary>
        public Strategy()
        {
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Gets or sets node distribution strategy.
        /// </summary>
        public NodeDistributionStrategy NodeDistribution
        {
            get { return _nodeDistribution; }
            set { _nodeDistribution = value; }
        }

        /// <summary>
        /// Gets or sets cluster distribution strategy.
        /// </summary>
        public ClusterDistributionStrategy ClusterDistribution
        {
            get { return _clusterDistribution; }
            set { _clusterDistribution = value; }
        }
        #endregion Public properties
    }
}

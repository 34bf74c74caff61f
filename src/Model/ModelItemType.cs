namespace Neurotec.ClusterConfigurator.Model
{
	/// <summary>
	/// The locally installed service whose configuration SimpleModelView edits.
	/// </summary>
	public enum ModelItemType
	{
		ClusterServer,
		ClusterNode,
		Server
	}
}

namespace Neurotec.ClusterConfigurator.Model
{
	/// <summary>
	/// Edition of an accelerator appliance, as its front page names it.
	/// </summary>
	public enum AcceleratorType
	{
		Standard = 0,
		Extended = 1,
		Development = 2
	}
}

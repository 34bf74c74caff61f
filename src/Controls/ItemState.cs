namespace Neurotec.ClusterConfigurator.Controls
{
	/// <summary>
	/// How a tile is drawn: plain, selected, highlighted as linked to the selection, or marked.
	/// </summary>
	public enum ItemState
	{
		None,
		Selected,
		Highlight,
		Warning,
		Error
	}
}

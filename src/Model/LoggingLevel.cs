namespace Neurotec.ClusterConfigurator.Model
{
	/// <summary>
	/// Node log level, written to the node configuration as a number.
	/// </summary>
	public enum LoggingLevel
	{
		Normal = 0,
		Verbose = 1,
		Debug = 2
	}
}

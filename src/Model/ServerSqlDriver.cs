namespace Neurotec.ClusterConfigurator.Model
{
	/// <summary>
	/// Database driver of a server, written to its configuration by name.
	/// </summary>
	public enum ServerSqlDriver
	{
		SQLite,
		ODBC
	}
}

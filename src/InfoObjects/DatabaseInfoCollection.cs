/*
 * Adds a lookup that returns the first ServerDatabaseInfo matching the given database's address,
 * database name, module and port, ignoring user and password, or null if none matches.
 */
namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class DatabaseInfoCollection : InfoCollection<DatabaseInfo>
	{
		public ServerDatabaseInfo GetServerDatabaseByPrototype(ServerDatabaseInfo database)
		{
			foreach (DatabaseInfo database2 in this)
			{
				if (database2 is ServerDatabaseInfo)
				{
					ServerDatabaseInfo db2 = (ServerDatabaseInfo)database2;
					if (db2.DeploymentAddress == database.DeploymentAddress && db2.Database == database.Database && db2.Module == database.Module && db2.ServerPort == database.ServerPort)
					{
						return db2;
					}
				}
			}
			return null;
		}
	}
}

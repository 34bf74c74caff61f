/*
 * Holds the cluster server's database connection settings together with the queries and column
 * names used to load, split and refresh records. All of these are exposed for property-grid
 * editing. They are read and written as attributes of one XML element, on top of the shared fields
 * that the DatabaseInfo base handles. Static factories build a complete preset for each driver
 * module, and the LoadDefault methods copy a preset into the existing instance.
 * SetDeploymentMachineAddress rewrites the host embedded in the connection text for the mssql and
 * oracle modules.
 */
using System.ComponentModel;
using System.Xml;

namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class ServerDatabaseInfo : DatabaseInfo
	{
		#region Constructors
		/// <summary>
		/// Starting values for a plain new instance. The factory initializers overwrite them, and
		/// any attribute absent from loaded XML keeps them.
		/// </summary>
		public ServerDatabaseInfo()
		{
			DeploymentAddress = "localhost";
			_serverPort = 0;
			_user = "userdb";
			_database = "database.db";
			_password = "userdb";
			_module = "sqlite_drv";
		}
		#endregion

		#region XML nodes names

		public const string XmlName = "ServerDatabaseInfo";

		#endregion

		#region fields

		/// <summary>
		/// The SQL query for fetching complete fingerprint database metadata.
		/// </summary>
		private string _sqlDbQuery = "select * from usertbl";

		/// <summary>
		/// The SQL query for fetching an updated version of information about a record of the fingerprint database.
		/// </summary>
		private string _sqlDbUpdateQueryPattern
			= "select * from usertbl where dbid = '@id@'";

		private string _dbTemplate = "template";
		
		private string _uidName = "dbid";

		private string _sqlHashName = "hash_name";
		
		private string _sqlDbHashQueryPattern
			= "select * from usertbl where hash_name=@hash@";

		#endregion


		#region Properties

		[Description(
			"SQL data query. Data will be splitted to all nodes. \n" +
			"Configuration file option name: Server.SQLDBQuery ")]
		[DisplayName("SELECT query")]
		public string SqlDbQuery
		{
			get { return _sqlDbQuery; }
			set { _sqlDbQuery = value; }
		}

		[Description(
			"SQL query pattern will be used for database update checking. \n" +
			"Configuration file option name: Server.SQLDBUpdateQueryPattern")]
		[DisplayName("UPDATE query")]
		public string SqlDbUpdateQueryPattern
		{
			get { return _sqlDbUpdateQueryPattern; }
			set { _sqlDbUpdateQueryPattern = value; }
		}

		[Description(
			"Data query column name for extracted fingerprint data. \n" +
			"Configuration file option name: Server.DBTemplate")]
		[DisplayName("Template column")]
		public string DbTemplate
		{
			get { return _dbTemplate; }
			set { _dbTemplate = value; }
		}

		[Description(
			"Data query column name for splitting data to nodes. \n" +
			"Configuration file option name: Server.UidName")]
		[DisplayName("UID column")]
		public string UidName
		{
			get { return _uidName; }
			set { _uidName = value; }
		}

		[Description(
			"Column name for hash in sql table (required for spare nodes). \n" +
			"Configuration file option name: Server.HashName")]
		[DisplayName("HASH column")]
		public string SqlHashName
		{
			get { return _sqlHashName; }
			set { _sqlHashName = value; }
		}

		[Description(
			"SQL query pattern will be used for querying records from main database for spared Node " +
			"when working Node was crashed and this Node is going to be changed with spared Node. " +
			"Which data should be fetch Cluster Server knows from HashName. This sql query should " +
			"behave same like SQLDBQuery, but select only part of database, where HashName is equal to " +
			"'@hash@'. Correct value in @hash@ is placed before sql query execution. \n" + 
			"Configuration file option name: Server.SQLDBHashQueryPattern")]
		[DisplayName("HASH SELECT query")]
		public string SqlDbHashQueryPattern
		{
			get { return _sqlDbHashQueryPattern; }
			set { _sqlDbHashQueryPattern = value; }
		}

		#endregion

		/// <summary>
		/// Copies the shared fields through the base, then all six query and column settings.
		/// Afterwards this instance matches info in every field this class adds.
		/// </summary>
		public void InitializeFrom(ServerDatabaseInfo info)
		{
			base.InitializeFrom(info);
			_sqlDbHashQueryPattern = info._sqlDbHashQueryPattern;
			_sqlDbQuery = info._sqlDbQuery;
			_sqlDbUpdateQueryPattern = info._sqlDbUpdateQueryPattern;
			_sqlHashName = info._sqlHashName;
			_uidName = info._uidName;
			_dbTemplate = info._dbTemplate;
		}

		#region Configuration

		/// <summary>
		/// The attribute names here must match the case labels in CreateFromXml for values to
		/// round-trip. XmlWriter accepts attributes only before element content, so
		/// WriteDatabaseInfo must leave the start element open.
		/// </summary>
		public override void WriteInfo(XmlWriter writer)
		{
			writer.WriteStartElement(XmlName);

			WriteDatabaseInfo(writer);

			writer.WriteAttributeString("SqlDbQuery", SqlDbQuery);
			writer.WriteAttributeString("SqlDbUpdateQueryPattern", SqlDbUpdateQueryPattern);
			writer.WriteAttributeString("DbTemplate", DbTemplate);
			writer.WriteAttributeString("UidName", UidName);
			writer.WriteAttributeString("SqlHashName", SqlHashName);
			writer.WriteAttributeString("SqlDbHashQueryPattern", SqlDbHashQueryPattern);
			writer.WriteEndElement();
		}

		public static ServerDatabaseInfo CreateFromXml(XmlReader reader)
		{
			// Returns null unless the reader already sits on an element with this class's name.
			// The reader is neither advanced nor searched.
			if (reader.NodeType == XmlNodeType.Element && reader.Name == XmlName)
			{
				ServerDatabaseInfo info = new ServerDatabaseInfo();

				// The base fills the shared fields first. The loop below handles only this class's
				// names, and the default branch silently skips any other attribute.
				InitFromXml(info, reader);

				for (int i = 0; i < reader.AttributeCount; i++)
				{
					// After the loop the reader stays on the last attribute, so a caller that
					// keeps reading should call MoveToElement first.
					reader.MoveToAttribute(i);

					switch (reader.Name)
					{
						case "SqlDbQuery":
							info.SqlDbQuery = reader.Value;
							break;
						case "SqlDbUpdateQueryPattern":
							info.SqlDbUpdateQueryPattern = reader.Value;
							break;
						case "DbTemplate":
							info.DbTemplate = reader.Value;
							break;
						case "UidName":
							info.UidName = reader.Value;
							break;
						case "SqlHashName":
							info.SqlHashName = reader.Value;
							break;
						case "SqlDbHashQueryPattern":
							info.SqlDbHashQueryPattern = reader.Value;
							break;
						default:
							break;
					}
				}

				return info;
			}

			return null;
		}
		#endregion

		// some defaults

		public static ServerDatabaseInfo CreateDefaultOracleDb()
		{
			// The initializer values override the constructor defaults. Database uses the
			// //host/service form that SetDeploymentMachineAddress rewrites, and the update
			// pattern wraps the column name in double quotes.
			ServerDatabaseInfo result = new ServerDatabaseInfo
			{
				DeploymentAddress = string.Empty,
				User = "HR",
				Password = "HR",
				Database = "//127.0.0.1/XE",
				ServerPort = 0,
				SqlDbQuery = "select * from usertbl",
				SqlDbUpdateQueryPattern = "select * from usertbl where \"dbid\" = '@id@'",
				DbTemplate = "template",
				UidName = "dbid",
				Module = "oracle_drv",
				SqlHashName = "hash_name",
				SqlDbHashQueryPattern = "select * from usertbl where hash_name=@hash@",
			};

			return result;
		}

		public static ServerDatabaseInfo CreateDefaultPostgreSQLDb()
		{
			ServerDatabaseInfo result = new ServerDatabaseInfo
			{
				DeploymentAddress = "localhost",
				User = "userdb",
				Password = "userdb",
				Database = "userdb",
				ServerPort = 0,
				SqlDbQuery = "select * from usertbl",
				SqlDbUpdateQueryPattern = "select * from usertbl where dbid = '@id@'",
				DbTemplate = "template",
				UidName = "dbid",
				Module = "postgres_drv",
				SqlHashName = "hash_name",
				SqlDbHashQueryPattern = "select * from usertbl where hash_name=@hash@",
			};

			return result;
		}

		public static ServerDatabaseInfo CreateDefaultSQLiteDb()
		{
			ServerDatabaseInfo result = new ServerDatabaseInfo
			{
				DeploymentAddress = string.Empty,
				User = string.Empty,
				Password = string.Empty,
				Database = "database.db",
				ServerPort = 0,
				SqlDbQuery = "select * from usertbl",
				SqlDbUpdateQueryPattern = "select * from usertbl where dbid = '@id@'",
				DbTemplate = "template",
				UidName = "dbid",
				Module = "sqlite_drv",
				SqlHashName = "hash_name",
				SqlDbHashQueryPattern = "select * from usertbl where hash_name=@hash@",
			};

			return result;
		}

		public static ServerDatabaseInfo CreateDefaultMySQLDb()
		{
			ServerDatabaseInfo result = new ServerDatabaseInfo
			{
				DeploymentAddress = "localhost",
				User = "userdb",
				Password = "userdb",
				Database = "userdb",
				ServerPort = 0,
				SqlDbQuery = "select * from usertbl",
				SqlDbUpdateQueryPattern = "select * from usertbl where dbid = '@id@'",
				DbTemplate = "template",
				UidName = "dbid",
				Module = "mysql_drv",
				SqlHashName = "hash_name",
				SqlDbHashQueryPattern = "select * from usertbl where hash_name=@hash@",
			};

			return result;
		}

		public static ServerDatabaseInfo CreateDefaultMsSQLDb()
		{
			// DeploymentAddress here is a whole connection string. SetDeploymentMachineAddress
			// replaces only the text between Server= and the backslash.
			ServerDatabaseInfo result = new ServerDatabaseInfo
			{
				// COMPUTERNAME - name of the computer where SQL server is running.
				DeploymentAddress = "Provider=SQLNCLI;Server=COMPUTERNAME\\SQLEXPRESS;Database=userdb;Uid=sa;Pwd=1234;",
				User = "userdb",
				Password = "userdb",
				Database = "userdb",
				ServerPort = 0,
				SqlDbQuery = "select * from usertbl",
				SqlDbUpdateQueryPattern = "select * from usertbl where dbid = '@id@'",
				DbTemplate = "template",
				UidName = "dbid",
				Module = "mssql_drv",
				SqlHashName = "hash_name",
				SqlDbHashQueryPattern = "select * from usertbl where hash_name=@hash@",
			};

			return result;
		}

		public static ServerDatabaseInfo CreateDefaultOdbcDb()
		{
			ServerDatabaseInfo result = new ServerDatabaseInfo
			{
				DeploymentAddress = "DSN=dsn;UID=userid;PWD=pass",
				User = string.Empty,
				Password = string.Empty,
				Database = string.Empty,
				ServerPort = 0,
				SqlDbQuery = "select * from usertbl",
				SqlDbUpdateQueryPattern = "select * from usertbl where dbid = '@id@'",
				DbTemplate = "template",
				UidName = "dbid",
				Module = "odbc_drv",
				SqlHashName = "hash_name",
				SqlDbHashQueryPattern = "select * from usertbl where hash_name=@hash@",
			};

			return result;
		}

		public override void SetDeploymentMachineAddress(string machineAddress)
		{
			// Module must be non-null, and the comparison ignores case. For example,
			// "Provider=SQLNCLI;Server=COMPUTERNAME\SQLEXPRESS;..." gives the prefix
			// "Provider=SQLNCLI;Server=" and a suffix starting at "\SQLEXPRESS". With machine
			// "db1" the result is "Provider=SQLNCLI;Server=db1\SQLEXPRESS;...".
			if ((Module.ToLower() == "mssql_drv"))
			{
				int ix = DeploymentAddress.ToLower().IndexOf("server=");
				if (ix >= 0)
				{
					string prefix = DeploymentAddress.Substring(0, ix + "server=".Length);

					// The backslash is searched for from the Server= match onward. If either is
					// missing, the text is left unchanged and control falls through to the base
					// call.
					int ix2 = DeploymentAddress.ToLower().IndexOf(@"\", ix);
					if (ix2 > 0)
					{
						string suffix = DeploymentAddress.Substring(ix2);
						DeploymentAddress = prefix + machineAddress + suffix;
						// Returning here skips the base method, which therefore runs for mssql_drv
						// only when this rewrite did not happen.
						return;
					}
				}
			}
			else if ((Module.ToLower() == "oracle_drv"))
			{
				
				int ix = Database.ToLower().IndexOf(@"//");
				if (ix >= 0)
				{
					string prefix = Database.Substring(0, ix + 2);

					int ix2 = Database.ToLower().IndexOf("/", ix + 2);
					if (ix2 > 0)
					{
						string suffix = Database.Substring(ix2);
						Database = prefix + machineAddress + suffix;
					}
				}

			}
			// Reached by every module except a completed mssql rewrite, including after an oracle
			// rewrite.
			base.SetDeploymentMachineAddress(machineAddress);
		}

		/// <summary>
		/// Overwrites this instance in place instead of replacing it, so existing references see
		/// the preset. Every LoadDefault method below follows the same pattern.
		/// </summary>
		public void LoadDefaultOracleValues()
		{
			InitializeFrom(CreateDefaultOracleDb());
		}

		public void LoadDefaultPostgreSQLValues()
		{
			InitializeFrom(CreateDefaultPostgreSQLDb());
		}

		public void LoadDefaultSQLiteValues()
		{
			InitializeFrom(CreateDefaultSQLiteDb());
		}

		public void LoadDefaultMySQLValues()
		{
			InitializeFrom(CreateDefaultMySQLDb());
		}

		/// <summary>
		/// This preset brings a connection string with the COMPUTERNAME host, which
		/// SetDeploymentMachineAddress can then replace.
		/// </summary>
		public void LoadDefaultMsSQLValues()
		{
			InitializeFrom(CreateDefaultMsSQLDb());
		}

		public void LoadDefaultOdbcValues()
		{
			InitializeFrom(CreateDefaultOdbcDb());
		}
	}
}

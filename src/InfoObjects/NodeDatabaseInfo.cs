/*
 * Holds a node's database connection settings (host, port, credentials, database name, driver
 * module, table and column names) for editing in a property grid and for saving to and loading
 * from XML. WriteInfo emits one NodeDatabaseInfo element, and CreateFromXml rebuilds an instance
 * from it. Per-driver presets come from the private CreateDefault helper. The LoadDefault* methods
 * copy a preset onto an existing instance through InitializeFrom, so the object reference stays
 * the same. SetDeploymentMachineAddress adapts the host for the MS SQL driver, whose address field
 * holds a whole connection string.
 */
using System;
using Neurotec.ClusterConfigurator;

using System.Xml;
using System.ComponentModel;
namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class NodeDatabaseInfo : DatabaseInfo
	{
		/// <summary>
		/// Hides the base XmlName; CreateFromXml accepts only an element with exactly this name,
		/// and WriteInfo writes it.
		/// </summary>
		public new const string XmlName = "NodeDatabaseInfo";

		/// <summary>
		/// These three defaults match the values every CreateDefault preset assigns, so a freshly
		/// constructed instance and a preset agree on table and column names.
		/// </summary>
		private string _dbTable = "node_tbl";
		private string _dbColumnNameHash = "node_hash";
		private string _dbColumnNameId = "node_id";

		/// <summary>
		/// The constructor defaults match the SQLite preset's values, but IsAutoGenerated is left
		/// at whatever the base sets, whereas CreateDefault forces it to false.
		/// </summary>
		public NodeDatabaseInfo()
		{
			DeploymentAddress = "localhost";
			_serverPort = 0;
			_user = "node";
			_database = "node_db";
			_password = "node";
			_module = "sqlite_node_drv";
		}

		[Description("Database table name. The corresponding tables on all Nodes must have the same name, as it is used in a query sent from the client. Tables are created on the fly, so developer doesn't need to worry about their design. \nConfiguration file option name: Node.DBTable")]
		[DisplayName("Table")]
		public string DbTable
		{
			get { return _dbTable; }
			set
			{
				this.SetPropertyField<string>(this, "DbTable", ref _dbTable, value);
			}
		}

		[DisplayName("HASH column")]
		[Description("Additional column name in which node stores record hash value This column is created on the fly.\nConfiguration file option name: Node.DBColumnNameHash")]
		public string DbColumnNameHash
		{
			get { return _dbColumnNameHash; }
			set
			{
				this.SetPropertyField<string>(this, "DbColumnNameHash", ref _dbColumnNameHash, value);
			}
		}

		[Description("Additional column name that is associated with the unique record number. This column is created automatically, thus Developer doesn't need to create it in Node database. \nConfiguration file option name: Node.DBColumnNameId")]
		[DisplayName("ID column")]
		public string DbColumnNameId
		{
			get { return _dbColumnNameId; }
			set
			{
				this.SetPropertyField<string>(this, "DbColumnNameId", ref _dbColumnNameId, value);
			}
		}

		[Description("Address of PC with a database of Node. It is highly recommended to run the Node database server on the same PC as the Node, because each access to the database is faster when the database server and Node software are located on the same PC. \nConfiguration file option name: Node.DBHost")]
		public override string DeploymentAddress
		{
			get { return base.DeploymentAddress; }
			set { base.DeploymentAddress = value; }
		}

		[Description("Database connection port. 0 causes db driver to use it's default port. \nConfiguration file option name: Node.DBHost")]
		public override int ServerPort
		{
			get { return base.ServerPort; }
			set { base.ServerPort = value; }
		}

		[Description("Database authentication user name. \nConfiguration file option name: Node.DBUser")]
		public override string User
		{
			get { return base.User; }
			set { base.User = value; }
		}

		[Description("Database authentication user password. \n Configuration file option name: Node.DBPassword")]
		public override string Password
		{
			get { return base.Password; }
			set { base.Password = value; }
		}

		[Description("Database name. \nConfiguration file option name: Node.DBDatabase")]
		public override string Database
		{
			get { return base.Database; }
			set { base.Database = value; }
		}

		[Description("SQL module for node to use. \nConfiguration file option name: Node.SQLModuleName")]
		public override string Module
		{
			get { return base.Module; }
			set { base.Module = value; }
		}

		/// <summary>
		/// Overloads rather than overrides the base InitializeFrom, so it runs only when the
		/// argument is typed as NodeDatabaseInfo. The base copies the shared fields, then the three
		/// node-specific fields are assigned directly instead of through the property setters.
		/// </summary>
		public void InitializeFrom(NodeDatabaseInfo info)
		{
			base.InitializeFrom(info);
			_dbColumnNameHash = info._dbColumnNameHash;
			_dbColumnNameId = info._dbColumnNameId;
			_dbTable = info._dbTable;
		}

		/// <summary>
		/// The attribute names written here must match the case labels in CreateFromXml, or the
		/// values are lost on reload.
		/// </summary>
		public override void WriteInfo(XmlWriter writer)
		{
			writer.WriteStartElement(XmlName);
			WriteDatabaseInfo(writer);
			writer.WriteAttributeString("DbTable", DbTable);
			writer.WriteAttributeString("DbColumnNameId", DbColumnNameId);
			writer.WriteAttributeString("DbColumnNameHash", DbColumnNameHash);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Returns null unless the reader is positioned on a NodeDatabaseInfo element. The base
		/// fields are filled by DatabaseInfo.InitFromXml. The loop then reads the three
		/// node-specific attributes, ignores any others, and leaves absent ones at the constructor
		/// defaults.
		/// </summary>
		public static NodeDatabaseInfo CreateFromXml(XmlReader reader)
		{
			if (reader.NodeType != XmlNodeType.Element || reader.Name != XmlName)
			{
				return null;
			}

			NodeDatabaseInfo info = new NodeDatabaseInfo();
			DatabaseInfo.InitFromXml(info, reader);
			// MoveToAttribute moves the reader, so after this loop the reader is on the last
			// attribute rather than on the element.
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "DbTable":
						info.DbTable = reader.Value;
						break;
					case "DbColumnNameId":
						info.DbColumnNameId = reader.Value;
						break;
					case "DbColumnNameHash":
						info.DbColumnNameHash = reader.Value;
						break;
				}
			}
			return info;
		}

		/// <summary>
		/// Builds a fully specified instance so each public preset differs only in address,
		/// database, module and credentials. The server port is 0, which the ServerPort description
		/// says lets the driver use its default port.
		/// </summary>
		private static NodeDatabaseInfo CreateDefault(string address, string database, string module, string user, string password)
		{
			NodeDatabaseInfo info = new NodeDatabaseInfo();
			info.DeploymentAddress = address;
			info.Database = database;
			info.DbColumnNameHash = "node_hash";
			info.DbColumnNameId = "node_id";
			info.DbTable = "node_tbl";
			info.IsAutoGenerated = false;
			info.Module = module;
			info.Password = password;
			info.ServerPort = 0;
			info.User = user;
			return info;
		}

		public static NodeDatabaseInfo CreateDefaultMemoryDb()
		{
			return CreateDefault("localhost", "node_db", "memory_node_drv", "node", "node");
		}

		public static NodeDatabaseInfo CreateDefaultMySqlDb()
		{
			return CreateDefault("localhost", "node_db", "mysql_node_drv", "node", "node");
		}

		public static NodeDatabaseInfo CreateDefaultMsAccessDb()
		{
			// For MS Access the database field carries a file path rather than a database name.
			return CreateDefault("localhost", "C:\\db1.mdb", "msaccess_node_drv", "node", "node");
		}

		public static NodeDatabaseInfo CreateDefaultMsSqlDb()
		{
			// For MS SQL the deployment address holds a complete connection string with a
			// server\instance part, and the user and password are empty.
			// SetDeploymentMachineAddress relies on that server\instance shape.
			return CreateDefault("Provider=SQLNCLI;Server=COMPUTERNAME\\SQLEXPRESS;Database=userdb;Trusted_Connection=yes;", "node_db", "mssql_node_drv", "", "");
		}

		public static NodeDatabaseInfo CreateDefaultOdbcDb()
		{
			// For ODBC the address holds a DSN string that carries its own credentials, so user
			// and password are left empty.
			return CreateDefault("DSN=dsn;UID=userid;PWD=pass", "node_db", "odbc_node_drv", string.Empty, string.Empty);
		}

		public static NodeDatabaseInfo CreateDefaultPostgreSqlDb()
		{
			return CreateDefault("localhost", "node_db", "postgres_node_drv", "node", "node");
		}

		public static NodeDatabaseInfo CreateDefaultSQLiteDb()
		{
			return CreateDefault("localhost", "node_db", "sqlite_node_drv", "node", "node");
		}

		/// <summary>
		/// For the MS SQL driver replaces the server name inside the connection string; otherwise sets the address as is.
		/// </summary>
		public override void SetDeploymentMachineAddress(string machineAddress)
		{
			// The module comparison is case-insensitive. Any other module, or an MS SQL address
			// without a "server=" key followed by a backslash, falls through to the base
			// behaviour.
			if (Module.ToLower() == "mssql_node_drv")
			{
				int serverIndex = DeploymentAddress.ToLower().IndexOf("server=");
				if (serverIndex >= 0)
				{
					// The prefix keeps everything up to and including the seven characters of
					// "server=", in the original casing. Example:
					// "Provider=SQLNCLI;Server=COMPUTERNAME\SQLEXPRESS;Database=userdb;..." with
					// machine "host01" becomes
					// "Provider=SQLNCLI;Server=host01\SQLEXPRESS;Database=userdb;...".
					string prefix = DeploymentAddress.Substring(0, serverIndex + 7);
					// The backslash search starts at the server key, so a backslash earlier in the
					// string is not taken as the instance separator.
					int instanceIndex = DeploymentAddress.ToLower().IndexOf("\\", serverIndex);
					if (instanceIndex > 0)
					{
						string suffix = DeploymentAddress.Substring(instanceIndex);
						DeploymentAddress = prefix + machineAddress + suffix;
						return;
					}
				}
			}
			base.SetDeploymentMachineAddress(machineAddress);
		}

		/// <summary>
		/// Each LoadDefault* method overwrites this object in place. Any node that holds this same
		/// NodeDatabaseInfo reference sees the new values.
		/// </summary>
		public void LoadDefaultPostgreSQLValues()
		{
			InitializeFrom(CreateDefaultPostgreSqlDb());
		}

		public void LoadDefaultMemoryValues()
		{
			InitializeFrom(CreateDefaultMemoryDb());
		}

		public void LoadDefaultMySqlValues()
		{
			InitializeFrom(CreateDefaultMySqlDb());
		}

		public void LoadDefaultMsAccessValues()
		{
			InitializeFrom(CreateDefaultMsAccessDb());
		}

		public void LoadDefaultMsSqlValues()
		{
			InitializeFrom(CreateDefaultMsSqlDb());
		}

		public void LoadDefaultSQLiteValues()
		{
			InitializeFrom(CreateDefaultSQLiteDb());
		}

		public void LoadDefaultOdbcValues()
		{
			InitializeFrom(CreateDefaultOdbcDb());
		}
	}
}

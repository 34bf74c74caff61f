/*
 * Describes one database connection (address, port, user, password, database name, driver module
 * and optional description) as an editable Info item with property-grid attributes. Setters go
 * through SetPropertyField, and InitializeFrom copies another instance's fields directly.
 * WriteInfo writes the values as attributes of one element, and CreateFromXml reads them back
 * through the property setters.
 */
using System.Xml;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;

namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class DatabaseInfo : Info
	{
		public const string XmlName = "DatabaseInfo";
		/// <summary>
		/// Default connection values apply until they are set or read from XML.
		/// </summary>
		protected string _user = "userdb";
		protected string _password = "userdb";
		protected string _database = "database.db";
		protected string _module = "sqlite_node_drv";
		private string _description = null;
		protected int _serverPort = 0;

		[Description("Optional field")]
		public string Description
		{
			get { return _description; }
			set
			{
				SetPropertyField(this, "Description", ref _description, value);
			}
		}

		[DisplayName("Database address")]
		[Category("Connection")]
		[Description("Database host address or IP address for a custom database. \nConfiguration file option name: Server.SQLHost")]
		public override string DeploymentAddress
		{
			get
			{
				return base.DeploymentAddress;
			}
			set
			{
				base.DeploymentAddress = value;
			}
		}

		public virtual void SetDeploymentMachineAddress(string machineAddress)
		{
			DeploymentAddress = machineAddress;
		}

		[Category("Connection")]
		[DisplayName("Server port")]
		[Description("Connection port for the custom database. Setting this to 0 causes database driver to use it's default port. \nConfiguration file option name: Server.SQLServerPort")]
		public virtual int ServerPort
		{
			get { return _serverPort; }
			set
			{
				SetPropertyField(this, "ServerPort", ref _serverPort, value);
			}
		}

		[Category("Connection")]
		[DisplayName("User")]
		[Description("Authentication user name for the custom database. \nConfiguration file option name: Server.SQLUser")]
		public virtual string User
		{
			get { return _user; }
			set
			{
				SetPropertyField(this, "User", ref _user, value);
			}
		}

		[Category("Connection")]
		[DisplayName("Password")]
		[Description("Authentication user password for the custom database. \nConfiguration file option name: Server.SQLPassword")]
		public virtual string Password
		{
			get { return _password; }
			set
			{
				SetPropertyField(this, "Password", ref _password, value);
			}
		}

		[Category("Connection")]
		[DisplayName("Database")]
		[Description("SQL database name. \nConfiguration file option name: Server.SQLDatabase")]
		public virtual string Database
		{
			get { return _database; }
			set
			{
				SetPropertyField(this, "Database", ref _database, value);
			}
		}

		[Category("Connection")]
		[DisplayName("Driver module")]
		[Description("SQL driver name that will be used for communication with database. \nConfiguration file option name: Server.SQLDriverName")]
		public virtual string Module
		{
			get { return _module; }
			set
			{
				SetPropertyField(this, "Module", ref _module, value);
			}
		}

		/// <summary>
		/// Assigns the fields directly rather than through the property setters, after
		/// base.InitializeFrom has copied the Info state.
		/// </summary>
		public void InitializeFrom(DatabaseInfo info)
		{
			base.InitializeFrom(info);
			_database = info._database;
			_description = info._description;
			_module = info._module;
			_password = info._password;
			_serverPort = info._serverPort;
			_user = info._user;
		}

		/// <summary>
		/// Acts only when the current address equals oldAddress exactly. It goes through the
		/// virtual SetDeploymentMachineAddress, so an override in a derived type decides what is
		/// stored.
		/// </summary>
		public void RenameAddresses(string oldAddress, string newAddress)
		{
			if (this.DeploymentAddress == oldAddress)
				SetDeploymentMachineAddress(newAddress);
		}

		public virtual void WriteInfo(XmlWriter writer)
		{
			writer.WriteStartElement(DatabaseInfo.XmlName);
			WriteDatabaseInfo(writer);
			writer.WriteEndElement();
		}

		protected void WriteDatabaseInfo(XmlWriter writer)
		{
			writer.WriteAttributeString("DeploymentAddress", this.DeploymentAddress);
			writer.WriteAttributeString("ServerPort", this.ServerPort.ToString());
			writer.WriteAttributeString("User", this.User);
			writer.WriteAttributeString("Password", this.Password);
			writer.WriteAttributeString("Database", this.Database);
			writer.WriteAttributeString("Module", this.Module);
			// Description is written only when it is non-null, so a value that was never set
			// leaves no attribute.
			if (_description != null)
				writer.WriteAttributeString("Description", _description);
		}

		/// <summary>
		/// Returns null unless the reader is on a DatabaseInfo element. Only attributes are read,
		/// and the reader is left positioned on the last one.
		/// </summary>
		public static DatabaseInfo CreateFromXml(XmlReader reader)
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == XmlName)
			{
				DatabaseInfo info = new DatabaseInfo();
				InitFromXml(info, reader);
				return info;
			}
			return null;
		}

		protected static void InitFromXml(DatabaseInfo info, XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "Module":
						info.Module = reader.Value;
						break;
					case "Database":
						info.Database = reader.Value;
						break;
					case "Password":
						info.Password = reader.Value;
						break;
					case "User":
						info.User = reader.Value;
						break;
					case "ServerPort":
						// NumberStyles.None accepts digits only: "8080" parses, while "-1" or "
						// 80" throws FormatException.
						info.ServerPort = int.Parse(reader.Value, NumberStyles.None);
						break;
					case "DeploymentAddress":
						info.DeploymentAddress = reader.Value;
						break;
					case "Description":
						info.Description = reader.Value;
						break;
					// Unknown attributes are ignored, and any attribute that is absent keeps its
					// field default.
					default:
						break;
				}
			}
		}
	}
}

/*
 * Describes one node of the cluster: its links to the owning server, logging, licensing,
 * configuration broadcast and database settings, and writes them out as "Node.Option = value"
 * configuration text. Server address, ports, monitor address and the sessions flag are not stored
 * here but read live from the server resolved through Owner, so Owner must be set before those
 * properties or Save are used. The database settings live in a NodeDatabaseInfo object that copies
 * share by reference. Save(int) produces the text, and Save(string, int) writes it to a file.
 */
using Neurotec.ClusterConfigurator;

using System.ComponentModel;
using System.Drawing.Design;
namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class NodeInfo : Info
	{
		public new const string XmlName = "Node";

		protected Info _owner;
		[Browsable(false)]
		public Info Owner
		{
			get
			{   
				return _owner;
			}
			// Resolves _server from the owner. A primary ServerInfo is used directly, and a
			// SecondaryServerInfo yields its PrimaryServer. Any other owner type, including null,
			// leaves _server unchanged.
			set
			{
				_owner = value;
				if (_owner is ServerInfo)
				{
					_server = _owner as ServerInfo;
				}
				else if (_owner is SecondaryServerInfo)
				{
					_server = (_owner as SecondaryServerInfo).PrimaryServer;
				}
			}
		}
		protected ServerInfo _server;
		[Browsable(false)]
		public ServerInfo Server
		{
			get
			{
				return _server;
			}

		}
		[Browsable(false)]
		public SecondaryServerInfo SecondaryServer
		{
			get
			{
				return _owner as SecondaryServerInfo;
			}
		}
		[Browsable(false)]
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

		public void SetServer(ServerInfo server)
		{
			Owner = server;
		}

		/// <summary>
		/// Sets _isFromAccelerator before Owner so the node inherits the server's accelerator
		/// origin.
		/// </summary>
		public NodeInfo(ServerInfo server, bool spare)
		{
			_isFromAccelerator = server.IsFromAccelerator;
			Owner = server;
			_isSpare = spare;
		}

		/// <summary>
		/// InitializeFrom copies every field, including _isSpare, so the explicit spare argument is
		/// assigned afterwards to take precedence.
		/// </summary>
		public NodeInfo(ServerInfo server, NodeInfo info, bool spare)
		{
			InitializeFrom(info);
			Owner = server;
			_isSpare = spare;
		}

		/// <summary>
		/// Copy constructor that keeps the source's owner, which also resolves the same server.
		/// </summary>
		public NodeInfo(NodeInfo info)
		{
			InitializeFrom(info);
			Owner = info.Owner;
		}

		/// <summary>
		/// Nodes owned by a secondary server are never spare. Their connection properties still
		/// come from the secondary's primary server.
		/// </summary>
		public NodeInfo(SecondaryServerInfo server)
		{
			_isFromAccelerator = server.IsFromAccelerator;
			_isSpare = false;
			Owner = server;
		}

		/// <summary>
		/// Stored as 1 or 0 rather than bool because Save writes the integer directly into
		/// Node.EnableReconnectionLoop.
		/// </summary>
		private int _enableReconnectionLoop;
		[DisplayName("Enable reconnection loop")]
		public bool EnableReconnectionLoop
		{
			get
			{
				return _enableReconnectionLoop == 1;
			}
			set
			{
				this.SetPropertyField<int>(this, "EnableReconnectionLoop", ref _enableReconnectionLoop, value ? 1 : 0);
			}
		}

		private bool _isSpare;

		[DisplayName("Node is spare")]
		[Browsable(false)]
		public bool IsSpare
		{
			get
			{
				return _isSpare;
			}
		}
		/// <summary>
		/// Changes the flag without the property setter path and then asks the server to recount,
		/// so the server must already be resolved.
		/// </summary>
		public void SetSpare(bool isSpare)
		{
			_isSpare = isSpare;
			_server.RefreshNodeCount();
		}
		

		[Category("Server connection")]
		[DisplayName("Server address")]
		[Browsable(true)]
		[Description("Host name or IP address of the Server to connect to. \nConfiguration file option name: Node.ServerAddr")]
		public string ServerAddr
		{
			get
			{
				return _server.DeploymentAddress;
			}
		}

		[DisplayName("Server port")]
		[Category("Server connection")]
		[Description("TCP port number used to connect to the Server. \nConfiguration file option name: Node.ServerPort")]
		[Browsable(true)]
		public int ServerPort
		{
			get
			{
				return _server.JoinListenPort;
			}
		}

		[Category("Monitoring")]
		[DisplayName("Monitor address")]
		[Browsable(true)]
		[Description("Host name or IP address of the Server monitor. \nConfiguration file option name: Node.MonitorAddr")]
		public string MonitorAddr
		{
			get
			{
                // A server monitoring on a loopback address is reported by its deployment address
                // instead, since the loopback address is not reachable from another machine.
                // Otherwise the configured listen address is used as is.
                if (MachineInfo.IsAddressLocalhost(_server.MonitorListenAddr))
                {
					return _server.DeploymentAddress;
				}
                else
                {
                    return _server.MonitorListenAddr;
                }
			}
		}
		[Description("UDP port number of the Server monitor. \nConfiguration file option name: Node.MonitorPort")]
		[DisplayName("Monitor port")]
		[Category("Monitoring")]
		[Browsable(true)]
		public int MonitorPort
		{
			get
			{
				return _server.MonitorListenPort;
			}
		}


		private string _logFileName = "node.log";

		[Description("node log filename. Note: Logging to file has to be enabled in DefaultLogMethod. \nConfiguration file option name: Node.LogFileName")]
		[Category("Logging")]
		[DisplayName("Log file name")]
		[Browsable(true)]
		public string LogFileName
		{
			get { return _logFileName; }
			set { _logFileName = value; }
		}

		/// <summary>
		/// Defaults to both stdout and file. Save writes the combined flags as one integer.
		/// </summary>
		private LogMethod _defaultLogDest = LogMethod.stdout | LogMethod.file;

		[DisplayName("Default logging destination")]
		[Description("Logging destinations. \nConfiguration file option name: Node.DefaultLogDest")]
		[Category("Logging")]
		[Editor(typeof(FlagEnumUIEditor), typeof(UITypeEditor))]
		[Browsable(true)]
		public LogMethod DefaultLogDest
		{
			get { return _defaultLogDest; }
			set { _defaultLogDest = value; }
		}

		private int _remoteLoggerPort = 27759;
		[Category("Logging")]
		[Description("Remote logger port. \nConfiguration file option name: Node.RemoteLoggerPort")]
		[DisplayName("Remote logger port")]
		[Browsable(true)]
		public int RemoteLoggerPort
		{
			get { return _remoteLoggerPort; }
			set { _remoteLoggerPort = value; }
		}
		private string _remoteLoggerAddr = "localhost";
		[DisplayName("Remote logger address")]
		[Category("Logging")]
		[Description("Remote logger address. \nConfiguration file option name: Node.RemoteLoggerAddr")]
		[Browsable(true)]
		public string RemoteLoggerAddr
		{
			get { return _remoteLoggerAddr; }
			set { _remoteLoggerAddr = value; }
		}

		/// <summary>
		/// Each new node gets its own database object, but InitializeFrom and AssignDatabase
		/// replace it with a shared reference.
		/// </summary>
		private NodeDatabaseInfo _dbInfo = new NodeDatabaseInfo();
		[Browsable(false)]
		public NodeDatabaseInfo DBInfo
		{
			// Returns null for accelerator-imported nodes, so callers must handle null. Save and
			// RenameAddresses read the field directly and still see the stored object.
			get
			{
				if (_isFromAccelerator)
				{
					return null;
				}
				return _dbInfo;
			}
		}
		public void SetDBInfo(NodeDatabaseInfo db)
		{
			_dbInfo = db;
		}

		[DisplayName("Enable sessions")]
		[Browsable(false)]
		public bool EnableSessions
		{
			get
			{
				return _server.EnableSessions;
			}
		}


		private string _algFileName = "NBiometrics";
		[Description("Matching algorithm library basename, real name depends on operating system. Real names are generated as follows: \nWin32: <AlgFileName>.dll \nLinux: lib<AlgFileName>.so \nConfiguration file option name: Node.AlgFileName")]
		[DisplayName("Algorithm file name")]
		[Browsable(true)]
		public string AlgFileName
		{
			get
			{
				return _algFileName;
			}
			set
			{
				this.SetPropertyField<string>(this, "AlgFileName", ref _algFileName, value);
			}
		}


		private int _broadcastConfig;
		[Description("If this option is set to 1, node will send UDP broadcast to it's subnet on startup and listen for server responses. Servers may then respond and send configuration which will be used by the node. \nConfiguration file option name: Node.BroadcastConfig")]
		[DisplayName("Broadcast configuration")]
		[Category("Configuration broadcasting")]
		[Browsable(true)]
		public int BroadcastConfig
		{
			get { return _broadcastConfig; }
			set
			{
				this.SetPropertyField<int>(this, "BroadcastConfig", ref _broadcastConfig, value);
			}
		}

		private int _broadcastConfigPort = 25187;
		[DisplayName("Broadcast configuration port")]
		[Description("UDP destination port used when configuration requests are sent. \nConfiguration file option name: Node.BroadcastConfigPort")]
		[Category("Configuration broadcasting")]
		[Browsable(true)]
		public int BroadcastConfigPort
		{
			get { return _broadcastConfigPort; }
			set
			{
				this.SetPropertyField<int>(this, "BroadcastConfigPort", ref _broadcastConfigPort, value);
			}
		}

		private string _broadcastAddr = "255.255.255.255";
		[Description("IP address used for configuration requests. \nConfiguration file option name: Node.BroadcastAddr")]
		[Category("Configuration broadcasting")]
		[DisplayName("Broadcast address")]
		[Browsable(true)]
		public string BroadcastAddr
		{
			get { return _broadcastAddr; }
			set
			{
				this.SetPropertyField<string>(this, "BroadcastAddr", ref _broadcastAddr, value);
			}
		}

		private string _broadcastServerGroup = "default";
		/// <summary>
		/// The server group string must match the server's own group string for the server to
		/// answer a broadcast request.
		/// </summary>
		[DisplayName("Broadcast server group")]
		[Category("Configuration broadcasting")]
		[Description("Server group string to send in configuration request. Server will only respond if it's group string matches the string in request. \nConfiguration file option name: Node.BroadcastServerGroup")]
		[Browsable(true)]
		public string BroadcastServerGroup
		{
			get { return _broadcastServerGroup; }
			set
			{
				this.SetPropertyField<string>(this, "BroadcastServerGroup", ref _broadcastServerGroup, value);
			}
		}

		private int _licencePort = 5000;
		[Description("Licensing server port. Ignored when LicenseServer is '/local'. \nConfiguration file option name: Node.LicencePort")]
		[Category("Licensing")]
		[DisplayName("License port")]
		[Browsable(true)]
		public int LicencePort
		{
			get { return _licencePort; }
			set
			{
				this.SetPropertyField<int>(this, "LicensePort", ref _licencePort, value);
			}
		}
		private string _licenceServer = "/local";
		[Description("Licensing server name. Use '/local' for local licensing service. \nConfiguration file option name: Node.LicenceServer")]
		[DisplayName("License server")]
		[Category("Licensing")]
		[Browsable(true)]
		public string LicenceServer
		{
			get { return _licenceServer; }
			set
			{
				this.SetPropertyField<string>(this, "LicenseServer", ref _licenceServer, value);
			}
		}


		/// <summary>
		/// Replaces all addresses with specified keywords to specified address.
		/// </summary>
		/// <param name="oldAddress">Keyword for address to be replaced.</param>
		/// <param name="newAddress">New address for corresponding fields.</param>
		public void RenameAddresses(string oldAddress, string newAddress)
		{
			// Each address is replaced only on an exact, case-sensitive match. The fields are
			// assigned directly, bypassing the property setters. The database host is renamed by
			// its own RenameAddresses.
			if(_broadcastAddr == oldAddress)
			{
				_broadcastAddr = newAddress;
			}
			if(_deploymentAddress == oldAddress)
			{
				_deploymentAddress = newAddress;
			}
			if(_remoteLoggerAddr == oldAddress)
			{
				_remoteLoggerAddr = newAddress;
			}
			_dbInfo.RenameAddresses(oldAddress,newAddress);
			return;
		}

		public override void InitializeFrom(Info info)
		{
			base.InitializeFrom(info);
			if (info is NodeInfo)
			{
				NodeInfo src = info as NodeInfo;

				this._algFileName = src._algFileName;
				this._broadcastAddr = src._broadcastAddr;
				this._broadcastConfig = src._broadcastConfig;
				this._broadcastConfigPort = src._broadcastConfigPort;
				this._broadcastServerGroup = src._broadcastServerGroup;
				// Copies the reference, not the settings, so both nodes then share one
				// NodeDatabaseInfo and edits through either affect both.
				this._dbInfo = src._dbInfo;
				this._defaultLogDest = src._defaultLogDest;
				this._isSpare = src._isSpare;
				this._licencePort = src._licencePort;
				this._licenceServer = src._licenceServer;
				this._logFileName = src._logFileName;
				this._remoteLoggerAddr = src._remoteLoggerAddr;
				this._remoteLoggerPort = src._remoteLoggerPort;
				// Also copies the spare and accelerator flags. Constructors that take an explicit
				// spare value reassign it afterwards.
				this._isFromAccelerator = src._isFromAccelerator;
			}
			
		}
		public void AssignDatabase(NodeDatabaseInfo nodeDbInfo)
		{
			this._dbInfo = nodeDbInfo;
		}

		/// <summary>
		/// Fills two format templates with properties in placeholder order; a new option needs a
		/// new placeholder and a matching argument in the same position. A negative node number
		/// keeps the database name unchanged. Otherwise the number is appended, so "node_db" with 3
		/// becomes "node_db_3".
		/// </summary>
		public string Save(int nodeNumberForDatabaseName)
		{
			System.IO.StringWriter writer = new System.IO.StringWriter();

			string neurotec_node_options =
@"
Node.ServerAddr = {0}
Node.ServerPort = {1}
Node.MonitorAddr = {2}
Node.MonitorPort = {3}
Node.LogFileName = {4}
Node.DefaultLogDest = {5}
Node.RemoteLoggerPort = {6}
Node.RemoteLoggerAddr = {7}
Node.DBHost = {8}
Node.DBUser = {9}
Node.DBPassword = {10}
Node.DBDatabase = {11}
Node.DBTable = {12}
Node.DBServerPort = {13}
Node.DBColumnNameHash = {14}
Node.DBColumnNameId = {15}
Node.SQLModuleName = {16}
Node.EnableSessions = {17}
Node.EnableReconnectionLoop = {18}

";

			// The server, monitor and sessions values come through the properties, which read the
			// resolved server.
			writer.Write(string.Format(neurotec_node_options, this.ServerAddr, this.ServerPort, this.MonitorAddr, this.MonitorPort, this.LogFileName, (int)this.DefaultLogDest, this.RemoteLoggerPort, this.RemoteLoggerAddr,
				/*DB*/ _dbInfo.DeploymentAddress, _dbInfo.User, _dbInfo.Password, nodeNumberForDatabaseName < 0 ?
				_dbInfo.Database : string.Format("{0}_{1}", _dbInfo.Database, nodeNumberForDatabaseName), _dbInfo.DbTable, _dbInfo.ServerPort, _dbInfo.DbColumnNameHash, _dbInfo.DbColumnNameId, _dbInfo.Module,
				this.EnableSessions ? 1 : 0, this._enableReconnectionLoop
				));



			string other_options =
@"

# NOTE: this is basename, real name depends on architecture
#       on Win32 it is <AlgFileName>.dll
#       on Linux it is lib<AlgFileName>.so
Node.AlgFileName = {0}

Node.BroadcastConfig = {1}
Node.BroadcastConfigPort = {2}
Node.BroadcastAddr = {3}
Node.BroadcastServerGroup = {4}
Node.LicencePort = {5}
Node.LicenceServer = {6}
";
			writer.Write(string.Format(other_options, this.AlgFileName, this.BroadcastConfig, this.BroadcastConfigPort, this.BroadcastAddr, this.BroadcastServerGroup, this.LicencePort, this.LicenceServer));

			writer.Flush();
			writer.Close();
			return writer.ToString();
		}

		/// <summary>
		/// Writes the same text as Save(int) to the named file. StreamWriter(string) overwrites an
		/// existing file and uses UTF-8 without a byte order mark.
		/// </summary>
		public void Save(string fileName, int nodeNumberForDatabaseName)
		{
			System.IO.StreamWriter writer = new System.IO.StreamWriter(fileName);
			writer.Write(this.Save(nodeNumberForDatabaseName));
			writer.Flush();
			writer.Close();
		}
	}

	
}

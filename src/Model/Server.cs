/*
 * Holds one cluster server's settings as an editable model item and stores them as XML. Each
 * setting is a protected field with a default value, exposed through a property whose setter
 * passes the property name to SetProperty and whose Description, Category and DisplayName
 * attributes control how a PropertyGrid shows it. The Node and SpareNode setters also keep each
 * node's Owner pointing back to this server. Bit tests on Type produce the IsParallel,
 * IsSecondary, IsAccelerator, IsAdditional and IsPrimary views. WriteXml writes reference
 * attributes first and then one child element per setting, and ReadXml maps those child elements
 * back through the same setters until it reaches the closing Server tag.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Neurotec.ClusterConfigurator.Design;

namespace Neurotec.ClusterConfigurator.Model
{
	/// <summary>
	/// Implementing IXmlSerializable makes XmlSerializer call ReadXml and WriteXml instead of
	/// reflecting over the public properties. The Browsable(false) members hold links and derived
	/// role state that the grid hides; the other properties are per-server settings edited in the
	/// grid.
	/// </summary>
	public class Server : ModelItemWithMachine, IXmlSerializable
	{
		#region Descriptions

		/// <summary>
		/// These texts are declared const because DescriptionAttribute takes them as arguments, and
		/// attribute arguments must be compile-time constants. The grid shows each text under the
		/// selected property.
		/// </summary>
		private const string BroadcastConfigDescription = "If set to true, server listens for configuration requests from nodes. Nodes can be configured to send configuration requests to all computers in their subnet. This option enables server to respond to such requests.";

		private const string BroadcastConfigPortDescription = "If server broadcasting is set to true, server will listen for node configuration requests on this port.";

		private const string BroadcastServerGroupDescription = "When nodes send configuration request, they also send a group string. Server only responds if it's group string, configured with this option, matches with requesting node's group string.";

		
		private const string LogMethodDescription = "Logging destinations.";

		private const string LogFileNameDescription = "Server log filename.";

		private const string RemoteLoggerAddrDescription = "Hostname or IP address to which remote logs are send.";

		private const string RemoteLoggerPortDescription = "Hostname or IP address to which remote logs are send.";

		private const string RatelimitBurstDescription = "Log rate limiting. Limits the number of messages what are printed in 'Log rate limit time interval' seconds";

		private const string RatelimitTimeIntervalDescription = "The cluster status report period in seconds. The overview of the cluster current state will be printed to the log.";


		private const string LicensePortDescription = "Port of license manager.";

		private const string LicenseServerDescription = "The cluster status report period in seconds. The overview of the cluster current state will be printed to the log. ";


		private const string MonitorListenAddrDescription = "IP address of NIC for Node health monitor";

		private const string MonitorListenPortDescription = "UDP port number to listen on for Node health monitor.";


		private const string AdminConnectionsLimitDescription = "Adminstration connections limit count.";

		private const string AdminListenAddrDescription = "Default listening address for accepting the administrating tool connections.";

		private const string AdminListenPortDescription = "Port for accepting the administrating tool connections.";


		private const string ClientConnectionLimitDescription = "Client connections limit count.";

		private const string ClientListenAddrDescription = "IP address of NIC to listen for the Client connections.";

		private const string ClientListenPortDescription = "TCP port number used by the Server to listen on for the Client connections.";


		private const string EnableSessionsDescription = "Sessions saving is used to save current state of Server. Saving sessions is useful when it is necessary to stop server. When they will be started again previous state will be restored";

		private const string JoinListenAddrDescription = "IP address of NIC to listen for Node connections";

		private const string JoinListenPortDescription = "TCP port number used by the Server to listen on for Nodes connections.";

		private const string MaxTaskCountDescription = "Maximum number of running tasks. Server will temporary refuse new tasks if number of running tasks reaches this, until some tasks are completed.";

		private const string NodeCheckIntervalDescription = "An interval in seconds for checking if the Nodes are alive. If Node fails to communicate with during this interval it will treated as dead and disconnected from the cluster.";

		private const string NodeCountDescription = "Number of Cluster Nodes required to start working. The Cluster will start automatically when specified number of (non-spare) Nodes will join the cluster. See notes below.";

		private const string ParallelAddressDescription = "Address of this server. The other servers will use the address to communicate with this server.";

		private const string ParallelConnectionAttemptCountDescription = "How many times to retry connecting the other server. (-1: try only once, 0: - unlimited count of retries (default), natural number: - connection retries limit (retry that many times))";

		private const string ParallelConnectToAddrDescription = "Address of the other server. If specified server already has some parallel servers, this server will also be parallel to them.";

		private const string ParallelConnectToPortDescription = "AdminListenPort of other server.";

		private const string ParallelDatabaseIdDescription = "The numeric ID of database used by this server. Database insert/delete tasks send to parallel server will be executed only once for all databases with the same ID";

		private const string ParallelModeDescription = "If set to true, the server will connect to other server and they will become parallel.";

		private const string SecondaryAddressDescription = "Address of this server. The nodes will use this address if primary server will be unreachable.";

		private const string SecondaryConnectToAddressDescription = "Address of the primary server.";

		private const string SecondaryConnectToPortDescription = "AdminListenPort of primary server.";

		private const string SecondaryModeDescription = "If set to true, the server will act as secondary.";

		private const string SpareCountDescription = "Number of Nodes to reserve as Spare.";

		private const string StateFileNameDescription = "The base name of the files where state snapshot is stored. The last snapshot is saved into StateFileName.0, and the older files rotated.";

		private const string StateFileCountDescription = "Number of state snapshot files to keep. It is recommended to have at least 2 snapshot files (in case the server crashes during writing of the last state).";

		private const string StateLoadDescription = "If set to true, the server will load the state from files";

		private const string StateLogEventNameDescription = "The base name of the files where state change events are logged. The recent events are saved into StateLogEventFileName.0. The files are rotated when the state snapshot is made";

		private const string StateLogEventFileCountDescription = "Number of state change files to keep.";

		private const string StateLogEventSizeLimitDescription = "The size limit for each state change file.";

		private const string StateTimeIntervalDescription = "Number of seconds between snapshot of server's state is saved";

		private const string TimeIntervalDescription = "Number of seconds between snapshot of server's state is saved";

		#endregion

		/// <summary>
		/// The server's working node. WriteXml stores only its UID, under the WorkingNode
		/// attribute, not the node's own content.
		/// </summary>
		protected Node _node;
		[Browsable(false)]
		public Node Node
		{
			get
			{
				return _node;
			}
			set
			{
				// The callback handed to SetProperty gets the previous and the incoming node. It
				// clears Owner on the node being replaced and points the incoming node's Owner at
				// this server, so a node that is swapped out or replaced by null no longer refers
				// to this server. A null on either side is skipped.
				SetProperty<Node>("Node", ref _node, value, 
					(oldValue, newValue) =>
					{
						if (oldValue != null) { oldValue.Owner = null; }
						if (newValue != null) { newValue.Owner = this; }
					});
			}
		}

		/// <summary>
		/// The reserve node is kept apart from the working node and is written as its own SpareNode
		/// attribute.
		/// </summary>
		protected Node _spareNode;
		[Browsable(false)]
		public Node SpareNode
		{
			get
			{
				return _spareNode;
			}
			set
			{
				// Uses the same owner hand-over as Node: the replaced spare loses its Owner and
				// the new spare gets this server.
				SetProperty<Node>("SpareNode", ref _spareNode, value,
					(oldValue, newValue) =>
						{
							if (oldValue != null) { oldValue.Owner = null; }
							if (newValue != null) { newValue.Owner = this; }
						});
			}
		}

		/// <summary>
		/// Created with the object and exposed without a setter, so callers change membership in
		/// place rather than replacing the collection. WriteXml saves it as a semicolon-terminated
		/// list of UIDs.
		/// </summary>
		protected ServerCollection _parallelServers = new ServerCollection();
		[Browsable(false)]
		public ServerCollection ParallelServers
		{
			get
			{
				return _parallelServers;
			}
		}

		/// <summary>
		/// Follows the same pattern as ParallelServers and is written to the AdditionalServers
		/// attribute only when it has entries.
		/// </summary>
		protected ServerCollection _additionalServers = new ServerCollection();
		[Browsable(false)]
		public ServerCollection AdditionalServers
		{
			get
			{
				return _additionalServers;
			}
		}

		/// <summary>
		/// A back-reference to another Server. Unlike the Node setter, this setter passes no
		/// callback, so nothing on the other server changes when it is reassigned. It is written as
		/// the Owner attribute only when not null.
		/// </summary>
		protected Server _owner;
		[Browsable(false)]
		public Server Owner
		{
			get
			{
				return _owner;
			}
			set
			{
				SetProperty<Server>("Owner", ref _owner, value);
			}
		}

		[Browsable(false)]
		public bool IsParallel
		{
			get
			{
				// The test needs every bit of the Parallel flag to be set in Type, so a value that
				// combines Parallel with other flags still reports true.
				return (Type & ServerType.Parallel) == ServerType.Parallel;
			}
		}

		[Browsable(false)]
		public bool IsSecondary
		{
			get
			{
				return (Type & ServerType.Secondary) == ServerType.Secondary;
			}
		}

		[Browsable(false)]
		public bool IsAccelerator
		{
			get
			{
				return (Type & ServerType.Accelerator) == ServerType.Accelerator;
			}
		}

		[Browsable(false)]
		public bool IsPrimary
		{
			get
			{
				// This does not read a Primary flag. It is true whenever neither the Parallel nor
				// the Secondary test passes, so a Type that has Accelerator or Additional bits but
				// neither of those two still reports primary.
				return !IsParallel && !IsSecondary;
			}
		}

		[Browsable(false)]
		public bool IsAdditional
		{
			get
			{
				return (Type & ServerType.Additional) == ServerType.Additional;
			}
		}

		/// <summary>
		/// Starts as ServerType.Primary. The setter is internal, so code outside this assembly can
		/// read the role but not change it; ReadXml sets it through the same setter.
		/// </summary>
		protected ServerType _type = ServerType.Primary;
		[Browsable(false)]
		public ServerType Type
		{
			get
			{
				return _type;
			}
			internal set
			{
				// A value that fails ServerType's IsValid check throws ArgumentException before
				// SetProperty runs, so an invalid role never reaches _type. This applies equally
				// to values parsed in ReadXml.
				if (!value.IsValid())
				{
					throw new ArgumentException();
				}
				SetProperty<ServerType>("Type", ref _type, value);
			}
		}

		protected bool _broadcastConfig;
		[Description(BroadcastConfigDescription)]
		[Category("Configuration broadcasting")]
		[DisplayName("Broadcast configuration")]
		public bool BroadcastConfig
		{
			get
			{
				return this._broadcastConfig;
			}
			set
			{
				SetProperty<bool>("BroadcastConfig", ref this._broadcastConfig, value);
			}
		}

		/// <summary>
		/// These initial values stay in place whenever the XML has no element for a setting,
		/// because ReadXml assigns only the properties it finds. For example, a file without
		/// BroadcastConfigPort keeps 25187.
		/// </summary>
		protected int _broadcastConfigPort = 25187;
		[DisplayName("Broadcast port")]
		[Category("Configuration broadcasting")]
		[Description(BroadcastConfigPortDescription)]
		public int BroadcastConfigPort
		{
			get
			{
				return this._broadcastConfigPort;
			}
			set
			{
				SetProperty<int>("BroadcastConfigPort", ref this._broadcastConfigPort, value);
			}
		}

		protected string _broadcastServerGroup = "default";
		[Category("Configuration broadcasting")]
		[DisplayName("Broadcast server group")]
		[Description(BroadcastServerGroupDescription)]
		public string BroadcastServerGroup
		{
			get
			{
				return this._broadcastServerGroup;
			}
			set
			{
				SetProperty<string>("BroadcastServerGroup", ref this._broadcastServerGroup, value);
			}
		}

		/// <summary>
		/// RatelimitBurst and RatelimitTimeInterval have no initializer, so both start at 0. Their
		/// setters accept any int, including negative values.
		/// </summary>
		protected int _ratelimitBurst;
		[Category("Logging")]
		[DisplayName("Log rate limit burst")]
		[Description(RatelimitBurstDescription)]
		public int RatelimitBurst
		{
			get
			{
				return this._ratelimitBurst;
			}
			set
			{
				SetProperty<int>("RatelimitBurst", ref this._ratelimitBurst, value);
			}
		}

		protected int _ratelimitTimeInterval;
		[Category("Logging")]
		[DisplayName("Log rate limit time interval")]
		[Description(RatelimitTimeIntervalDescription)]
		public int RatelimitTimeInterval
		{
			get
			{
				return this._ratelimitTimeInterval;
			}
			set
			{
				SetProperty<int>("RatelimitTimeInterval", ref this._ratelimitTimeInterval, value);
			}
		}

		/// <summary>
		/// The property is virtual, so subclasses may override it. The Editor attribute makes the
		/// grid use FlagEnumUIEditor as the value editor for this enum.
		/// </summary>
		protected LogMethod _logMethod = LogMethod.Stdout;
		[Description(LogMethodDescription)]
		[Category("Logging")]
		[DisplayName("Log method")]
		[Editor(typeof(FlagEnumUIEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public virtual LogMethod LogMethod
		{
			get
			{
				return this._logMethod;
			}
			set
			{
				SetProperty<LogMethod>("LogMethod", ref this._logMethod, value);
			}
		}

		/// <summary>
		/// Starts as an empty string rather than null. WriteXml depends on this, because it calls
		/// ToString on every string setting.
		/// </summary>
		protected string _logFileName = string.Empty;
		[DisplayName("Log file name")]
		[Category("Logging")]
		[Description(LogFileNameDescription)]
		public string LogFileName
		{
			get
			{
				return this._logFileName;
			}
			set
			{
				SetProperty<string>("LogFileName", ref this._logFileName, value);
			}
		}

		protected string _remoteLoggerAddr = "127.0.0.1";
		[Category("Logging")]
		[Description(RemoteLoggerAddrDescription)]
		[DisplayName("Remote logger address")]
		public string RemoteLoggerAddr
		{
			get
			{
				return this._remoteLoggerAddr;
			}
			set
			{
				SetProperty<string>("RemoteLoggerAddr", ref this._remoteLoggerAddr, value);
			}
		}

		protected int _remoteLoggerPort = 27759;
		[Category("Logging")]
		[DisplayName("Remote logger port")]
		[Description(RemoteLoggerPortDescription)]
		public int RemoteLoggerPort
		{
			get
			{
				return this._remoteLoggerPort;
			}
			set
			{
				SetProperty<int>("RemoteLoggerPort", ref this._remoteLoggerPort, value);
			}
		}

		protected int _licensePort = 5000;
		[Description(LicensePortDescription)]
		[DisplayName("Licensing server port")]
		[Category("Licensing")]
		public int LicensePort
		{
			get
			{
				return this._licensePort;
			}
			set
			{
				SetProperty<int>("LicensePort", ref this._licensePort, value);
			}
		}

		protected string _licenseServer = "/local";
		[Category("Licensing")]
		[Description(LicenseServerDescription)]
		[DisplayName("Licensing server address")]
		public string LicenseServer
		{
			get
			{
				return this._licenseServer;
			}
			set
			{
				SetProperty<string>("LicenseServer", ref this._licenseServer, value);
			}
		}

		protected int _adminConnectionsLimit = 128;
		[Description(AdminConnectionsLimitDescription)]
		[Category("Administrative connection")]
		[DisplayName("Administrative connection limit")]
		public int AdminConnectionsLimit
		{
			get
			{
				return this._adminConnectionsLimit;
			}
			set
			{
				SetProperty<int>("AdminConnectionsLimit", ref this._adminConnectionsLimit, value);
			}
		}

		protected string _adminListenAddr = "0.0.0.0";
		[Category("Administrative connection")]
		[Description(AdminListenAddrDescription)]
		[DisplayName("Administrative listen address")]
		public string AdminListenAddr
		{
			get
			{
				return this._adminListenAddr;
			}
			set
			{
				SetProperty<string>("AdminListenAddr", ref this._adminListenAddr, value);
			}
		}

		/// <summary>
		/// The default 24932 matches the defaults of ParallelConnectToPort and
		/// SecondaryConnectToPort, whose descriptions say they target the other server's
		/// AdminListenPort. Changing one of these defaults without the others means two servers on
		/// default settings no longer line up.
		/// </summary>
		protected int _adminListenPort = 24932;
		[Description(AdminListenPortDescription)]
		[Category("Administrative connection")]
		[DisplayName("Administrative listen port")]
		public int AdminListenPort
		{
			get
			{
				return this._adminListenPort;
			}
			set
			{
				SetProperty<int>("AdminListenPort", ref this._adminListenPort, value);
			}
		}

		protected int _clientConnectionLimit = 128;
		[DisplayName("Client connection limit")]
		[Description(ClientConnectionLimitDescription)]
		[Category("Client connection")]
		public int ClientConnectionLimit
		{
			get
			{
				return this._clientConnectionLimit;
			}
			set
			{
				SetProperty<int>("ClientConnectionLimit", ref this._clientConnectionLimit, value);
			}
		}

		protected string _clientListenAddr = "0.0.0.0";
		[DisplayName("Client connection address")]
		[Description(ClientListenAddrDescription)]
		[Category("Client connection")]
		public string ClientListenAddr
		{
			get
			{
				return this._clientListenAddr;
			}
			set
			{
				SetProperty<string>("ClientListenAddr", ref this._clientListenAddr, value);
			}
		}

		protected int _clientListenPort = 25452;
		[Category("Client connection")]
		[Description(ClientListenPortDescription)]
		[DisplayName("Client listen port")]
		public int ClientListenPort
		{
			get
			{
				return this._clientListenPort;
			}
			set
			{
				SetProperty<int>("ClientListenPort", ref this._clientListenPort, value);
			}
		}

		protected bool _enableSessions;

		[Description(EnableSessionsDescription)]
		[Category("Misc")]
		[DisplayName("Enable sessions")]
		public bool EnableSessions
		{
			get
			{
				return this._enableSessions;
			}
			set
			{
				SetProperty<bool>("EnableSessions", ref this._enableSessions, value);
			}
		}

		protected string _joinListenAddr = "0.0.0.0";
		[Description(JoinListenAddrDescription)]
		[Category("Node connection")]
		[DisplayName("Node join listen address")]
		public string JoinListenAddr
		{
			get
			{
				return this._joinListenAddr;
			}
			set
			{
				SetProperty<string>("JoinListenAddr", ref this._joinListenAddr, value);
			}
		}

		protected int _joinListenPort = 27247;
		[DisplayName("Node join listen port")]
		[Description(JoinListenPortDescription)]
		[Category("Node connection")]
		public int JoinListenPort
		{
			get
			{
				return this._joinListenPort;
			}
			set
			{
				SetProperty<int>("JoinListenPort", ref this._joinListenPort, value);
			}
		}

		/// <summary>
		/// Defaults to 1000. Like every numeric setting here, the setter stores any int without a
		/// range check.
		/// </summary>
		protected int _maxTaskCount = 1000;
		[Category("Misc")]
		[DisplayName("Maximum task count")]
		[Description(MaxTaskCountDescription)]
		public int MaxTaskCount
		{
			get
			{
				return this._maxTaskCount;
			}
			set
			{
				SetProperty<int>("MaxTaskCount", ref this._maxTaskCount, value);
			}
		}

		protected int _nodeCheckInterval = 3;
		[Category("Misc")]
		[DisplayName("Node check interval")]
		[Description(NodeCheckIntervalDescription)]
		public int NodeCheckInterval
		{
			get
			{
				return this._nodeCheckInterval;
			}
			set
			{
				SetProperty<int>("NodeCheckInterval", ref this._nodeCheckInterval, value);
			}
		}

		protected int _nodeCount;
		[Description(NodeCountDescription)]
		[DisplayName("Node count")]
		[Category("Misc")]
		public int NodeCount
		{
			get
			{
				return this._nodeCount;
			}
			set
			{
				SetProperty<int>("NodeCount", ref this._nodeCount, value);
			}
		}

		protected int _spareCount;
		[Description(SpareCountDescription)]
		[DisplayName("Spare node count")]
		[Category("Misc")]
		public int SpareCount
		{
			get
			{
				return this._spareCount;
			}
			set
			{
				SetProperty<int>("SpareCount", ref this._spareCount, value);
			}
		}

		protected string _monitorListenAddr = "127.0.0.1";
		[DisplayName("Monitor listen address")]
		[Description(MonitorListenAddrDescription)]
		[Category("Monitoring")]
		public string MonitorListenAddr
		{
			get
			{
				return this._monitorListenAddr;
			}
			set
			{
				SetProperty<string>("MonitorListenAddr", ref this._monitorListenAddr, value);
			}
		}

		protected int _monitorListenPort = 28015;
		[Description(MonitorListenPortDescription)]
		[DisplayName("Monitor listen port")]
		[Category("Monitoring")]
		public int MonitorListenPort
		{
			get
			{
				return this._monitorListenPort;
			}
			set
			{
				SetProperty<int>("MonitorListenPort", ref this._monitorListenPort, value);
			}
		}

		protected string _parallelAddress = "127.0.0.1";

		[Description(ParallelAddressDescription)]
		[Category("Parallel server")]
		[DisplayName("Parallel server address")]
		public string ParallelAddress
		{
			get
			{
				return this._parallelAddress;
			}
			set
			{
				SetProperty<string>("ParallelAddress", ref this._parallelAddress, value);
			}
		}

		/// <summary>
		/// Defaults to 0, which ParallelConnectionAttemptCountDescription gives as unlimited
		/// retries. That description gives -1 as a single try and a positive number as a retry cap,
		/// but the setter stores any int without checking.
		/// </summary>
		protected int _parallelConnectionAttemptCount;
		[DisplayName("Parallel server connect attempt count")]
		[Category("Parallel server")]
		[Description(ParallelConnectionAttemptCountDescription)]
		public int ParallelConnectionAttemptCount
		{
			get
			{
				return this._parallelConnectionAttemptCount;
			}
			set
			{
				SetProperty<int>("ParallelConnectionAttemptCount", ref this._parallelConnectionAttemptCount, value);
			}
		}

		protected string _parallelConnectToAddr = "0.0.0.0";
		[Description(ParallelConnectToAddrDescription)]
		[DisplayName("Parallel server connect to address")]
		[Category("Parallel server")]
		public string ParallelConnectToAddr
		{
			get
			{
				return this._parallelConnectToAddr;
			}
			set
			{
				SetProperty<string>("ParallelConnectToAddr", ref this._parallelConnectToAddr, value);
			}
		}

		/// <summary>
		/// Defaults to 24932, the same value as the AdminListenPort default.
		/// </summary>
		protected int _parallelConnectToPort = 24932;
		[Category("Parallel server")]
		[DisplayName("Parallel server connect to port")]
		[Description(ParallelConnectToPortDescription)]
		public int ParallelConnectToPort
		{
			get
			{
				return this._parallelConnectToPort;
			}
			set
			{
				SetProperty<int>("ParallelConnectToPort", ref this._parallelConnectToPort, value);
			}
		}

		protected int _parallelDatabaseId;

		[Description(ParallelDatabaseIdDescription)]
		[DisplayName("Parallel server database ID")]
		[Category("Parallel server")]
		public int ParallelDatabaseId
		{
			get
			{
				return this._parallelDatabaseId;
			}
			set
			{
				SetProperty<int>("ParallelDatabaseId", ref this._parallelDatabaseId, value);
			}
		}

		/// <summary>
		/// Stored separately from Type: setting ParallelMode does not change IsParallel, which is
		/// computed only from Type's bits.
		/// </summary>
		protected bool _parallelMode;

		[Description(ParallelModeDescription)]
		[Category("Parallel server")]
		[DisplayName("Is server parallel")]
		public bool ParallelMode
		{
			get
			{
				return this._parallelMode;
			}
			set
			{
				SetProperty<bool>("ParallelMode", ref this._parallelMode, value);
			}
		}

		protected string _secondaryAddress = "0.0.0.0";
		[Category("Secondary server")]
		[DisplayName("Secondary server address")]
		[Description(SecondaryAddressDescription)]
		public string SecondaryAddress
		{
			get
			{
				return this._secondaryAddress;
			}
			set
			{
				SetProperty<string>("SecondaryAddress", ref this._secondaryAddress, value);
			}
		}

		protected string _secondaryConnectToAddress = "0.0.0.0";
		[Description(SecondaryConnectToAddressDescription)]
		[Category("Secondary server")]
		[DisplayName("Primary server address")]
		public string SecondaryConnectToAddress
		{
			get
			{
				return this._secondaryConnectToAddress;
			}
			set
			{
				SetProperty<string>("SecondaryConnectToAddress", ref this._secondaryConnectToAddress, value);
			}
		}

		protected int _secondaryConnectToPort = 24932;
		[Description(SecondaryConnectToPortDescription)]
		[Category("Secondary server")]
		[DisplayName("Primary server port")]
		public int SecondaryConnectToPort
		{
			get
			{
				return this._secondaryConnectToPort;
			}
			set
			{
				SetProperty<int>("SecondaryConnectToPort", ref this._secondaryConnectToPort, value);
			}
		}

		/// <summary>
		/// Stored separately from Type: setting SecondaryMode does not change IsSecondary, which is
		/// computed only from Type's bits.
		/// </summary>
		protected bool _secondaryMode;
		[Description(SecondaryModeDescription)]
		[DisplayName("Is secondary server")]
		[Category("Secondary server")]
		public bool SecondaryMode
		{
			get
			{
				return this._secondaryMode;
			}
			set
			{
				SetProperty<bool>("SecondaryMode", ref this._secondaryMode, value);
			}
		}

		/// <summary>
		/// Holds the base name only. StateFileCount, default 4, gives how many numbered snapshot
		/// files are kept.
		/// </summary>
		protected string _stateFileName = "state";
		[DisplayName("State file name")]
		[Description(StateFileNameDescription)]
		[Category("State recovery from files")]
		public string StateFileName
		{
			get
			{
				return this._stateFileName;
			}
			set
			{
				SetProperty<string>("StateFileName", ref this._stateFileName, value);
			}
		}

		protected int _stateFileCount = 4;
		[DisplayName("State file count")]
		[Description(StateFileCountDescription)]
		[Category("State recovery from files")]
		public int StateFileCount
		{
			get
			{
				return this._stateFileCount;
			}
			set
			{
				SetProperty<int>("StateFileCount", ref this._stateFileCount, value);
			}
		}

		protected bool _stateLoad;
		[Description(StateLoadDescription)]
		[Category("State recovery from files")]
		[DisplayName("Load states")]
		public bool StateLoad
		{
			get
			{
				return this._stateLoad;
			}
			set
			{
				SetProperty<bool>("StateLoad", ref this._stateLoad, value);
			}
		}

		protected string _stateLogEventName = "NClusterServer.State.log";
		[Category("State recovery from files")]
		[DisplayName("State log event name")]
		[Description(StateLogEventNameDescription)]
		public string StateLogEventName
		{
			get
			{
				return this._stateLogEventName;
			}
			set
			{
				SetProperty<string>("StateLogEventName", ref this._stateLogEventName, value);
			}
		}

		protected int _stateLogEventFileCount = 4;
		[DisplayName("State log event file count")]
		[Description(StateLogEventFileCountDescription)]
		[Category("State recovery from files")]
		public int StateLogEventFileCount
		{
			get
			{
				return this._stateLogEventFileCount;
			}
			set
			{
				SetProperty<int>("StateLogEventFileCount", ref this._stateLogEventFileCount, value);
			}
		}

		protected int _stateLogEventSizeLimit = 16777216;
		[Description(StateLogEventSizeLimitDescription)]
		[Category("State recovery from files")]
		[DisplayName("State log event size limit")]
		public int StateLogEventSizeLimit
		{
			get
			{
				return this._stateLogEventSizeLimit;
			}
			set
			{
				SetProperty<int>("StateLogEventSizeLimit", ref this._stateLogEventSizeLimit, value);
			}
		}

		protected int _stateTimeInterval;
		[DisplayName("State time interval")]
		[Description(StateTimeIntervalDescription)]
		[Category("State recovery from files")]
		public int StateTimeInterval
		{
			get
			{
				return this._stateTimeInterval;
			}
			set
			{
				SetProperty<int>("StateTimeInterval", ref this._stateTimeInterval, value);
			}
		}

		/// <summary>
		/// TimeInterval defaults to 600, while StateTimeInterval has no initializer and starts at
		/// 0. They are separate fields and are saved as separate elements.
		/// </summary>
		protected int _timeInterval = 600;
		[DisplayName("Time interval")]
		[Description(TimeIntervalDescription)]
		[Category("State recovery from files")]
		public int TimeInterval
		{
			get
			{
				return this._timeInterval;
			}
			set
			{
				SetProperty<int>("TimeInterval", ref this._timeInterval, value);
			}
		}

		#region IXmlSerializable

		/// <summary>
		/// Returns null, so no schema is supplied. XmlSerializer relies on ReadXml and WriteXml
		/// alone for this type's shape.
		/// </summary>
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Expects the reader on the Server start element. The loop walks the child nodes, assigns
		/// each known child element to its property through the normal setters, and stops after
		/// consuming the closing Server tag or when Read reports the end of the stream. Only child
		/// elements are mapped; this method does not read the attributes that WriteXml writes.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			// moved records that ReadElementContentAsString has already moved the reader past the
			// element just handled. Calling Read again would skip the node the reader now sits on,
			// which may be the closing Server tag or the next setting.
			bool moved = false;
			// Trace for <Server><Type>Primary</Type></Server>: Read lands on <Type>, its content
			// "Primary" is read, and the reader ends on </Server> with moved set. The next pass
			// skips Read, sees the end tag and breaks. Without moved, that end tag would be
			// skipped and the loop would run on past this server.
			while (moved || reader.Read())
			{
				moved = false;
				// The match is by name, so the enclosing element must be called Server. The extra
				// Read leaves the reader just past this server's end tag for the caller.
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Server")
				{
					reader.Read();
					break;
				}

				// Text, whitespace, comments and the end tags of other elements fail both tests,
				// so the loop just reads on to the next node.
				if (reader.NodeType == XmlNodeType.Element)
				{
					string element = reader.Name;
					// Reads the element's text and moves past its end tag. An element with child
					// elements throws XmlException here. An empty element gives an empty string,
					// which the Parse calls below reject for numeric, bool, enum and Guid
					// settings; string settings accept it.
					string value = reader.ReadElementContentAsString();
					moved = true;

					// Names are matched case-sensitively. An unknown element falls out of the
					// switch with its content already consumed, so it is ignored. Elements may
					// come in any order, and a repeated element overwrites the earlier value.
					switch (element)
					{
						case "Type":
							// Enum.Parse accepts a name, a comma-separated list of names or a
							// number, so whatever Type.ToString wrote reads back. The parsed value
							// then goes through the Type setter's IsValid check and can still
							// throw ArgumentException.
							Type = (ServerType)Enum.Parse(typeof(ServerType), value);
							continue;
						case "UID":
							// Reads back the text that WriteXml produced with UID.ToString. Text
							// that is not a GUID throws FormatException and ends the read.
							UID = new Guid(value);
							continue;
						case "BroadcastConfig":
							// bool.Parse ignores case, so the "True" or "False" written by
							// bool.ToString reads back. Any other word throws FormatException.
							BroadcastConfig = bool.Parse(value);
							continue;
						case "BroadcastConfigPort":
							// int.Parse throws FormatException on non-numeric text and
							// OverflowException outside the int range. No further check is made,
							// for example that a port is in a usable range.
							BroadcastConfigPort = int.Parse(value);
							continue;
						case "BroadcastServerGroup":
							BroadcastServerGroup = value;
							continue;
						case "RatelimitBurst":
							RatelimitBurst = int.Parse(value);
							continue;
						case "RatelimitTimeInterval":
							RatelimitTimeInterval = int.Parse(value);
							continue;
						case "LogMethod":
							// LogMethod may hold several destinations. A combined value parses
							// back through Enum.Parse in whatever form ToString wrote it, whether
							// names separated by commas or a number.
							LogMethod = (LogMethod)Enum.Parse(typeof(LogMethod), value);
							continue;
						case "LogFileName":
							LogFileName = value;
							continue;
						case "RemoteLoggerAddr":
							RemoteLoggerAddr = value;
							continue;
						case "RemoteLoggerPort":
							RemoteLoggerPort = int.Parse(value);
							continue;
						case "LicensePort":
							LicensePort = int.Parse(value);
							continue;
						case "LicenseServer":
							LicenseServer = value;
							continue;
						case "AdminConnectionsLimit":
							AdminConnectionsLimit = int.Parse(value);
							continue;
						case "AdminListenAddr":
							AdminListenAddr = value;
							continue;
						case "AdminListenPort":
							AdminListenPort = int.Parse(value);
							continue;
						case "ClientConnectionLimit":
							ClientConnectionLimit = int.Parse(value);
							continue;
						case "ClientListenAddr":
							ClientListenAddr = value;
							continue;
						case "ClientListenPort":
							ClientListenPort = int.Parse(value);
							continue;
						case "EnableSessions":
							EnableSessions = bool.Parse(value);
							continue;
						case "MaxTaskCount":
							MaxTaskCount = int.Parse(value);
							continue;
						case "NodeCheckInterval":
							NodeCheckInterval = int.Parse(value);
							continue;
						case "NodeCount":
							NodeCount = int.Parse(value);
							continue;
						case "SpareCount":
							SpareCount = int.Parse(value);
							continue;
						case "MonitorListenAddr":
							MonitorListenAddr = value;
							continue;
						case "MonitorListenPort":
							MonitorListenPort = int.Parse(value);
							continue;
						case "JoinListenAddr":
							JoinListenAddr = value;
							continue;
						case "JoinListenPort":
							JoinListenPort = int.Parse(value);
							continue;
						case "ParallelAddress":
							ParallelAddress = value;
							continue;
						case "ParallelConnectionAttemptCount":
							ParallelConnectionAttemptCount = int.Parse(value);
							continue;
						case "ParallelConnectToAddr":
							ParallelConnectToAddr = value;
							continue;
						case "ParallelConnectToPort":
							ParallelConnectToPort = int.Parse(value);
							continue;
						case "ParallelDatabaseId":
							ParallelDatabaseId = int.Parse(value);
							continue;
						case "ParallelMode":
							ParallelMode = bool.Parse(value);
							continue;
						case "SecondaryAddress":
							SecondaryAddress = value;
							continue;
						case "SecondaryConnectToAddress":
							SecondaryConnectToAddress = value;
							continue;
						case "SecondaryConnectToPort":
							SecondaryConnectToPort = int.Parse(value);
							continue;
						case "SecondaryMode":
							SecondaryMode = bool.Parse(value);
							continue;
						case "StateFileName":
							StateFileName = value;
							continue;
						case "StateFileCount":
							StateFileCount = int.Parse(value);
							continue;
						case "StateLoad":
							StateLoad = bool.Parse(value);
							continue;
						case "StateLogEventName":
							StateLogEventName = value;
							continue;
						case "StateLogEventFileCount":
							StateLogEventFileCount = int.Parse(value);
							continue;
						case "StateLogEventSizeLimit":
							StateLogEventSizeLimit = int.Parse(value);
							continue;
						case "StateTimeInterval":
							StateTimeInterval = int.Parse(value);
							continue;
						case "TimeInterval":
							TimeInterval = int.Parse(value);
							continue;
					}
				}
			}
		}

		/// <summary>
		/// Called with the writer inside the already opened Server element, so it writes attributes
		/// and child elements but no wrapper element. All attributes must come first, because once
		/// WriteElementString starts child content, XmlWriter no longer accepts attributes for this
		/// element.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			// Linked objects are saved as UID strings only, never as nested content.
			if (Owner != null)
			{
				writer.WriteAttributeString("Owner", Owner.UID.ToString());
			}

			// Unlike the other references, Machine is written without a null test. It must be set
			// before saving, or a NullReferenceException is thrown here.
			writer.WriteAttributeString("Machine", Machine.UID.ToString());

			if (Node != null)
			{
				writer.WriteAttributeString("WorkingNode", Node.UID.ToString());
			}

			if (SpareNode != null)
			{
				writer.WriteAttributeString("SpareNode", SpareNode.UID.ToString());
			}

			// Builds a list of UIDs, each followed by a semicolon. Starting from an empty string,
			// two servers with UIDs g1 and g2 give "g1;" and then "g1;g2;", trailing separator
			// included.
			Func<string, Server, string> serverAggregation =
				(current, item) => string.Format("{0}{1};", current, item.UID);

			// Skipped when the collection is empty, so an empty list shows up as a missing
			// attribute rather than an empty one.
			if (ParallelServers.Count > 0)
			{
				writer.WriteAttributeString("ParallelServers", ParallelServers.Aggregate(string.Empty, serverAggregation));
			}

			if (AdditionalServers.Count > 0)
			{
				writer.WriteAttributeString("AdditionalServers", AdditionalServers.Aggregate(string.Empty, serverAggregation));
			}

			// Each element name must match a case label in ReadXml exactly. Renaming one side only
			// means that setting is silently skipped on load. ToString is called on every value,
			// so string settings must not be null at this point.
			writer.WriteElementString("Type", Type.ToString());
			// Written in Guid's default text form, which new Guid in ReadXml parses back.
			writer.WriteElementString("UID", UID.ToString());
			// bool.ToString yields "True" or "False", which bool.Parse in ReadXml accepts.
			writer.WriteElementString("BroadcastConfig", BroadcastConfig.ToString());
			writer.WriteElementString("BroadcastConfigPort", BroadcastConfigPort.ToString());
			writer.WriteElementString("BroadcastServerGroup", BroadcastServerGroup.ToString());
			writer.WriteElementString("RatelimitBurst", RatelimitBurst.ToString());
			writer.WriteElementString("RatelimitTimeInterval", RatelimitTimeInterval.ToString());
			// This enum text is what Enum.Parse reads back in ReadXml, as for Type above.
			writer.WriteElementString("LogMethod", LogMethod.ToString());
			writer.WriteElementString("LogFileName", LogFileName.ToString());
			writer.WriteElementString("RemoteLoggerAddr", RemoteLoggerAddr.ToString());
			writer.WriteElementString("RemoteLoggerPort", RemoteLoggerPort.ToString());
			writer.WriteElementString("LicensePort", LicensePort.ToString());
			writer.WriteElementString("LicenseServer", LicenseServer.ToString());
			writer.WriteElementString("AdminConnectionsLimit", AdminConnectionsLimit.ToString());
			writer.WriteElementString("AdminListenAddr", AdminListenAddr.ToString());
			writer.WriteElementString("AdminListenPort", AdminListenPort.ToString());
			writer.WriteElementString("ClientConnectionLimit", ClientConnectionLimit.ToString());
			writer.WriteElementString("ClientListenAddr", ClientListenAddr.ToString());
			writer.WriteElementString("ClientListenPort", ClientListenPort.ToString());
			writer.WriteElementString("EnableSessions", EnableSessions.ToString());
			writer.WriteElementString("MaxTaskCount", MaxTaskCount.ToString());
			writer.WriteElementString("NodeCheckInterval", NodeCheckInterval.ToString());
			writer.WriteElementString("NodeCount", NodeCount.ToString());
			writer.WriteElementString("SpareCount", SpareCount.ToString());
			writer.WriteElementString("MonitorListenAddr", MonitorListenAddr.ToString());
			writer.WriteElementString("MonitorListenPort", MonitorListenPort.ToString());
			writer.WriteElementString("JoinListenAddr", JoinListenAddr.ToString());
			writer.WriteElementString("JoinListenPort", JoinListenPort.ToString());
			writer.WriteElementString("ParallelAddress", ParallelAddress.ToString());
			writer.WriteElementString("ParallelConnectionAttemptCount", ParallelConnectionAttemptCount.ToString());
			writer.WriteElementString("ParallelConnectToAddr", ParallelConnectToAddr.ToString());
			writer.WriteElementString("ParallelConnectToPort", ParallelConnectToPort.ToString());
			writer.WriteElementString("ParallelDatabaseId", ParallelDatabaseId.ToString());
			writer.WriteElementString("ParallelMode", ParallelMode.ToString());
			writer.WriteElementString("SecondaryAddress", SecondaryAddress.ToString());
			writer.WriteElementString("SecondaryConnectToAddress", SecondaryConnectToAddress.ToString());
			writer.WriteElementString("SecondaryConnectToPort", SecondaryConnectToPort.ToString());
			writer.WriteElementString("SecondaryMode", SecondaryMode.ToString());
			writer.WriteElementString("StateFileName", StateFileName.ToString());
			writer.WriteElementString("StateFileCount", StateFileCount.ToString());
			writer.WriteElementString("StateLoad", StateLoad.ToString());
			writer.WriteElementString("StateLogEventName", StateLogEventName.ToString());
			writer.WriteElementString("StateLogEventFileCount", StateLogEventFileCount.ToString());
			writer.WriteElementString("StateLogEventSizeLimit", StateLogEventSizeLimit.ToString());
			writer.WriteElementString("StateTimeInterval", StateTimeInterval.ToString());
			// ReadXml does not depend on element order, so a new setting can be written anywhere
			// in this list as long as ReadXml has a matching case for it.
			writer.WriteElementString("TimeInterval", TimeInterval.ToString());
		}

		#endregion
	}
}

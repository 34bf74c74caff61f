/*
 * Defines observable lists for machines and nodes, and the Node model item, which holds one node's
 * settings for configuration broadcasting, logging, licensing, monitoring and the server
 * connection. Category, name and description attributes present the settings in a property grid,
 * and the configuration setters go through SetProperty. Spare status and node count are not stored
 * on the node but are read from and written to the owning Server. Node serializes itself: WriteXml
 * emits owner and machine UIDs as attributes and each setting as a child element, and ReadXml
 * restores the settings from those elements by name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Neurotec.ClusterConfigurator.Design;

namespace Neurotec.ClusterConfigurator.Model
{
	public class MachineCollection : ObservableCollection<Machine>
	{
	}
	
	public class NodeCollection : ObservableCollection<Node>
	{
	}
	
	public class Node : ModelItem, IXmlSerializable
	{
		#region Description constants

		private const string BroadcastAddrDescription = "IP address used for configuration requests.";
		private const string BroadcastConfigDescription = "If this option is set to true, node will send UDP broadcast to it's subnet on startup and listen for server responses. Servers may then respond and send configuration which will be used by the node.";
		private const string BroadcastConfigPortDescription = "UDP destination port used when configuration requests are sent.";
		private const string BroadcastServerGroupDescription = "Server group string to send in configuration request. Server will only respond if it's group string matches the string in request.";
		private const string LogLevelDescription = "Log level";
		private const string LogMethodDescription = "Logging destinations.";
		private const string LogFileNameDescription = "The log filename of Node. Note: Logging to file has to be enabled in Log Method";
		private const string RemoteLoggerAddrDescription = "The log filename of Node. Note: Logging to file has to be enabled in DefaultLogDest";
		private const string RemoteLoggerPortDescription = "The log filename of Node. Note: Logging to file has to be enabled in DefaultLogDest";
		private const string LicensePortDescription = "Port of license manager. ";
		private const string LicenseServerDescription = "Address of license manager. Can be '/local' or IP address of computer running volume license manager.";
		private const string MonitorListenAddrDescription = "Host name or IP address of the Server monitor.";
		private const string MonitorListenPortDescription = "UDP port number of the Server monitor.";
		private const string ServerPortDescription = "TCP port number used to connect to the Server";
		private const string ServerAddressDescription = "Host name or IP address of the Server to connect to.";
		private const string EnableReconnectionLoopDescription = "If set to true, node will try to reconnect to the server if connection was broken.";
		private const string EnableSessionsDescription = "If set to true, the session saving is enabled on the node.";
		#endregion

		#region Setup fields
		/// <summary>
		/// Outside code can change the contents but not replace the collection, because the
		/// Machines setter is private.
		/// </summary>
		protected MachineCollection _machines = new MachineCollection();
		#endregion
		#region Configuration fields

		/// <summary>
		/// Null while unassigned; IsAcceleratorNode and IsSpare are then false and NodeCount is 0.
		/// </summary>
		protected Server _owner;
		/// <summary>
		/// Defaults to the limited broadcast address, which reaches the whole local network.
		/// </summary>
		protected string _broadcastAddr = "255.255.255.255";
		protected bool _broadcastConfig;
		protected int _broadcastConfigPort = 25187;
		protected string _broadcastServerGroup = "default";

		protected LoggingLevel _logLevel;
		protected LogMethod _logMethod = LogMethod.Stdout;
		protected string _logFileName = "NClusterNode.log";
		protected string _remoteLoggerAddr = "127.0.0.1";
		protected int _remoteLoggerPort = 27759;

		protected int _licensePort = 5000;
		protected string _licenseServer = "/local";

		/// <summary>
		/// The IPv4 wildcard address, meaning any local interface.
		/// </summary>
		protected string _monitorListenAddr = "0.0.0.0";
		protected int _monitorListenPort = 28015;

		protected int _serverPort = 27247;
		protected string _serverAddress = "127.0.0.1";

		protected bool _enableReconnectionLoop;
		protected bool _enableSessions;
		#endregion


		/// <summary>
		/// Assigns a fresh empty MachineCollection through the private setter.
		/// </summary>
		public Node()
		{
			Machines = new MachineCollection();
		}

		#region Setup properties
		[Browsable(false)]
		public MachineCollection Machines
		{
			get
			{
				return _machines;
			}
			private set
			{
				_machines = value;
			}
		}
		#endregion
		#region Configuration properties

		[Browsable(false)]
		public Server Owner
		{
			get
			{
				return _owner;
			}
			set
			{
				SetProperty("Owner", ref _owner, value);
			}
		}

		/// <summary>
		/// Derived from the owner's IsAccelerator flag and has no setter, so neither ReadXml nor
		/// WriteXml handles it.
		/// </summary>
		[Browsable(false)]
		public bool IsAcceleratorNode
		{
			get
			{
				if (_owner == null)
					return false;
				return _owner.IsAccelerator;
			}
		}

		[Browsable(false)]
		public bool IsSpare
		{
			get
			{
				if (_owner == null)
					return false;
				// Compared by reference: only the node object held as the owner's SpareNode counts
				// as the spare.
				return _owner.SpareNode == this;
			}
			// The assigned value is ignored; setting it only raises the change events for IsSpare,
			// so listeners re-read the getter after the owner's SpareNode changes.
			internal set
			{
				OnPropertyChanging("IsSpare");
				OnPropertyChanged("IsSpare");
			}
		}

		[Category("Configuration broadcasting")]
		[Description(BroadcastAddrDescription)]
		[DisplayName("Broadcast address")]
		public string BroadcastAddr
		{
			get
			{
				return _broadcastAddr;
			}
			set
			{
				SetProperty("BroadcastAddr", ref _broadcastAddr, value);
			}
		}

		[Category("Configuration broadcasting")]
		[DisplayName("Broadcast configuration")]
		[Description(BroadcastConfigDescription)]
		public bool BroadcastConfig
		{
			get
			{
				return _broadcastConfig;
			}
			set
			{
				SetProperty("BroadcastConfig", ref _broadcastConfig, value);
			}
		}

		[Description(BroadcastConfigPortDescription)]
		[DisplayName("Broadcast port")]
		[Category("Configuration broadcasting")]
		public int BroadcastConfigPort
		{
			get
			{
				return _broadcastConfigPort;
			}
			set
			{
				SetProperty("BroadcastConfigPort", ref _broadcastConfigPort, value);
			}
		}

		[DisplayName("Broadcast server group")]
		[Category("Configuration broadcasting")]
		[Description(BroadcastServerGroupDescription)]
		public string BroadcastServerGroup
		{
			get
			{
				return _broadcastServerGroup;
			}
			set
			{
				SetProperty("BroadcastServerGroup", ref _broadcastServerGroup, value);
			}
		}

		[Category("Logging")]
		[DisplayName("Log level")]
		[Description(LogLevelDescription)]
		public LoggingLevel LogLevel
		{
			get
			{
				return _logLevel;
			}
			set
			{
				SetProperty("LogLevel", ref _logLevel, value);
			}
		}

		/// <summary>
		/// Edited with FlagEnumUIEditor in the property grid. It is virtual, so a derived type may
		/// override it, and ReadXml's assignment then calls the override.
		/// </summary>
		[Editor(typeof(FlagEnumUIEditor), typeof(UITypeEditor))]
		[Category("Logging")]
		[Description(LogMethodDescription)]
		[DisplayName("Log method")]
		public virtual LogMethod LogMethod
		{
			get
			{
				return _logMethod;
			}
			set
			{
				SetProperty("LogMethod", ref _logMethod, value);
			}
		}

		[DisplayName("Log file name")]
		[Description(LogFileNameDescription)]
		[Category("Logging")]
		public string LogFileName
		{
			get
			{
				return _logFileName;
			}
			set
			{
				SetProperty("LogFileName", ref _logFileName, value);
			}
		}

		[DisplayName("Remote logger address")]
		[Description(RemoteLoggerAddrDescription)]
		[Category("Logging")]
		public string RemoteLoggerAddr
		{
			get
			{
				return _remoteLoggerAddr;
			}
			set
			{
				SetProperty("RemoteLoggerAddr", ref _remoteLoggerAddr, value);
			}
		}

		[Category("Logging")]
		[Description(RemoteLoggerPortDescription)]
		[DisplayName("Remote logger port")]
		public int RemoteLoggerPort
		{
			get
			{
				return _remoteLoggerPort;
			}
			set
			{
				SetProperty("RemoteLoggerPort", ref _remoteLoggerPort, value);
			}
		}

		[Category("Licensing")]
		[DisplayName("Licensing server port")]
		[Description(LicensePortDescription)]
		public int LicensePort
		{
			get
			{
				return _licensePort;
			}
			set
			{
				SetProperty("LicensePort", ref _licensePort, value);
			}
		}

		[DisplayName("Licensing server address")]
		[Description(LicenseServerDescription)]
		[Category("Licensing")]
		public string LicenseServer
		{
			get
			{
				return _licenseServer;
			}
			set
			{
				SetProperty("LicenseServer", ref _licenseServer, value);
			}
		}

		[Description(MonitorListenAddrDescription)]
		[Category("Monitoring")]
		[DisplayName("Monitor listen address")]
		public string MonitorListenAddr
		{
			get
			{
				return _monitorListenAddr;
			}
			set
			{
				SetProperty("MonitorListenAddr", ref _monitorListenAddr, value);
			}
		}

		[Category("Monitoring")]
		[Description(MonitorListenPortDescription)]
		[DisplayName("Monitor listen port")]
		public int MonitorListenPort
		{
			get
			{
				return _monitorListenPort;
			}
			set
			{
				SetProperty("MonitorListenPort", ref _monitorListenPort, value);
			}
		}

		[Category("Server connection")]
		[Description(ServerPortDescription)]
		[DisplayName("Server port")]
		public int ServerPort
		{
			get
			{
				return _serverPort;
			}
			set
			{
				SetProperty("ServerPort", ref _serverPort, value);
			}
		}

		[Description(ServerAddressDescription)]
		[Category("Server connection")]
		[DisplayName("Server address")]
		public string ServerAddress
		{
			get
			{
				return _serverAddress;
			}
			set
			{
				SetProperty("ServerAddress", ref _serverAddress, value);
			}
		}

		[Description(EnableReconnectionLoopDescription)]
		[DisplayName("Enable reconnection loop")]
		[Category("Misc")]
		public bool EnableReconnectionLoop
		{
			get
			{
				return _enableReconnectionLoop;
			}
			set
			{
				SetProperty("EnableReconnectionLoop", ref _enableReconnectionLoop, value);
			}
		}

		#endregion

		/// <summary>
		/// No NodeCount element is written or read, because the value lives on the owner.
		/// </summary>
		[XmlIgnore]
		[DisplayName("Node count")]
		[Category("Misc")]
		public int NodeCount
		{
			// For example, the spare node of an owner with SpareCount 2 reports 2, while any other
			// node of that owner reports the owner's NodeCount.
			get
			{
				if (Owner == null)
					return 0;
				else if (IsSpare)
					return Owner.SpareCount;
				else
					return Owner.NodeCount;
			}
			// Writes through to the owner, so every node sharing that owner and spare status
			// reports the new count. With no owner the call does nothing and raises no event.
			internal set
			{
				if (Owner == null)
					return;
				if (IsSpare)
					Owner.SpareCount = value;
				else
					Owner.NodeCount = value;
				OnPropertyChanged("NodeCount");
			}
		}

		[Description(EnableSessionsDescription)]
		[Category("Misc")]
		[DisplayName("Enable sessions")]
		public bool EnableSessions
		{
			get
			{
				return _enableSessions;
			}
			set
			{
				SetProperty("EnableSessions", ref _enableSessions, value);
			}
		}

		/// <summary>
		/// Returning null is the usual IXmlSerializable answer; ReadXml and WriteXml alone define
		/// the format.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads child elements until the closing Node element and assigns each known one through
		/// its property, so the property setters run. Only elements are examined, so the Owner and
		/// Machines attributes written by WriteXml are not restored here.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			// Set when a read has already advanced the reader, so the loop condition skips its own
			// Read; without it, an element directly following another would be skipped.
			bool moved = false;
			while (moved || reader.Read())
			{
				moved = false;
				// Consumes the closing Node tag so the caller resumes after this element, as
				// IXmlSerializable requires.
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Node")
				{
					reader.Read();
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					var name = reader.Name;
					string value = null;
					if (name != "NodeDatabase")
					{
						// ReadElementContentAsString leaves the reader on the node after the end
						// tag, hence moved is set. It throws if the element has child elements, so
						// only NodeDatabase may have children. Elements with unknown names are
						// read and then dropped by the switch.
						value = reader.ReadElementContentAsString();
						moved = true;
					}
					else
					{
						// NodeDatabase is not read as text; the reader is moved with
						// ReadToDescendant, and the loop resumes with a plain Read.
						reader.ReadToDescendant("NodeDatabase");
						continue;
					}

					switch (name)
					{
						case "UID":
							// A malformed GUID throws FormatException, and the parse calls below
							// likewise throw on bad text. The exception leaves ReadXml with the
							// earlier settings already assigned.
							UID = new Guid(value);
							break;
						case "BroadcastAddr":
							BroadcastAddr = value;
							break;
						case "BroadcastConfig":
							// bool.Parse accepts the "True"/"False" text that WriteXml produces,
							// in any letter case.
							BroadcastConfig = bool.Parse(value);
							break;
						case "BroadcastConfigPort":
							BroadcastConfigPort = int.Parse(value);
							break;
						case "BroadcastServerGroup":
							BroadcastServerGroup = value;
							break;
						case "LogLevel":
							// Enum.Parse here is case-sensitive and also accepts the
							// comma-separated names that Enum.ToString writes for combined flag
							// values.
							LogLevel = (LoggingLevel)Enum.Parse(typeof(LoggingLevel), value);
							break;
						case "LogMethod":
							LogMethod = (LogMethod)Enum.Parse(typeof(LogMethod), value);
							break;
						case "LogFileName":
							LogFileName = value;
							break;
						case "RemoteLoggerAddr":
							RemoteLoggerAddr = value;
                            break;
						case "RemoteLoggerPort":
							RemoteLoggerPort = int.Parse(value);
							break;
						case "LicensePort":
							LicensePort = int.Parse(value);
							break;
						case "LicenseServer":
							LicenseServer = value;
							break;
						case "MonitorListenAddr":
							MonitorListenAddr = value;
							break;
						case "MonitorListenPort":
							MonitorListenPort = int.Parse(value);
							break;
						case "ServerPort":
							ServerPort = int.Parse(value);
							break;
						case "ServerAddress":
							ServerAddress = value;
							break;
						case "EnableReconnectionLoop":
							EnableReconnectionLoop = bool.Parse(value);
							break;
						case "EnableSessions":
							EnableSessions = bool.Parse(value);
							break;
					}

				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			// Appends each machine UID followed by a semicolon: machines with UIDs A and B give
			// "A;B;".
			Func<string, Machine, string> machineAggregation = (current, item) =>
				{
					return String.Format("{0}{1};", current, item.UID);
				};

			// Owner must be set, since its UID is read here. Attributes must come before the first
			// element, because XmlWriter rejects attributes after element content.
			writer.WriteAttributeString("Owner", Owner.UID.ToString());

			// No Machines attribute is written for an empty collection.
			if (Machines.Count > 0)
				writer.WriteAttributeString("Machines", Machines.Aggregate(String.Empty, machineAggregation));

			// Element names must match the cases in ReadXml or the values are lost on reload.
			// Null string settings throw on ToString.
			writer.WriteElementString("UID", UID.ToString());
			writer.WriteElementString("BroadcastAddr", BroadcastAddr.ToString());
			writer.WriteElementString("BroadcastConfig", BroadcastConfig.ToString());
			writer.WriteElementString("BroadcastConfigPort", BroadcastConfigPort.ToString());
			writer.WriteElementString("BroadcastServerGroup", BroadcastServerGroup.ToString());
			// Enum values are written by name, which Enum.Parse in ReadXml reads back.
			writer.WriteElementString("LogLevel", LogLevel.ToString());
			writer.WriteElementString("LogMethod", LogMethod.ToString());
			writer.WriteElementString("LogFileName", LogFileName.ToString());
			writer.WriteElementString("RemoteLoggerAddr", RemoteLoggerAddr.ToString());
			writer.WriteElementString("RemoteLoggerPort", RemoteLoggerPort.ToString());
			writer.WriteElementString("LicensePort", LicensePort.ToString());
			writer.WriteElementString("LicenseServer", LicenseServer.ToString());
			writer.WriteElementString("MonitorListenAddr", MonitorListenAddr.ToString());
			writer.WriteElementString("MonitorListenPort", MonitorListenPort.ToString());
			writer.WriteElementString("ServerPort", ServerPort.ToString());
			writer.WriteElementString("ServerAddress", ServerAddress.ToString());
			writer.WriteElementString("EnableReconnectionLoop", EnableReconnectionLoop.ToString());
			writer.WriteElementString("EnableSessions", EnableSessions.ToString());
		}
	}
}

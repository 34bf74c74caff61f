/*
 * Holds one cluster server's settings as typed properties, and turns them into "Key = value"
 * configuration text. Component-model attributes label each property, and GetProperties filters
 * and wraps the descriptors depending on whether the server comes from an accelerator. Save builds
 * the full text, and SaveForAccelerator builds a shorter text that uses fixed SQL values.
 * InitializeFrom copies another instance's fields directly, and RenameAddresses rewrites matching
 * address strings in place; neither raises the change events. RefreshNodeCount works only after
 * SetNodeCollection has supplied the node groups, and it recomputes NodeCount, SpareCount and
 * ExternalNodeCount from them.
 */
using System;
using System.Globalization;
using System.IO;
using System.ComponentModel;
using Neurotec.ClusterConfigurator.Forms;
using System.Drawing.Design;

namespace Neurotec.ClusterConfigurator.InfoObjects
{
    /// <summary>
    /// Most setters pass the property name, a reference to the backing field and the new value to
    /// SetPropertyField from Info. The listen addresses, the secondary and parallel connect-to
    /// values and SecondaryMode have no setter here. They change only through InitializeFrom,
    /// RenameAddresses or the Set* methods, and none of those report the change.
    /// </summary>
    public class ServerInfo : Info
    {
        #region Constructors

        /// <summary>
        /// The explicit zero is the same as an int field's default value, so a new server always
        /// starts with secondary mode 0.
        /// </summary>
        public ServerInfo()
            : base()
        {
            _secondaryMode = 0;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// This count is written only by SetExternalNodeCount and RefreshNodeCount. It is emitted
        /// only by SaveForAccelerator, as Server.ExternalNodeCount, and Save never writes it.
        /// </summary>
        [DisplayName("External node count")]
        [Description("External node count represents number of nodes running on Additional servers.")]
        [Browsable(false)]
        [DefaultValue(0)]
        public int ExternalNodeCount
        {
            get;
            private set;
        }

        /// <summary>
        /// This is the only outside way to set the count, because the property's setter is private.
        /// An auto-property raises no change notification, so listeners are not told.
        /// </summary>
        public void SetExternalNodeCount(int value)
        {
            ExternalNodeCount = value;
        }

        #region DB Connection Info

        /// <summary>
        /// The getter and setter read and write the field directly and raise no notification.
        /// InitializeFrom sets the value to null for accelerator servers, which is why Save and
        /// RenameAddresses check for null before they use it.
        /// </summary>
        [Browsable(false)]
        public ServerDatabaseInfo DBInfo
        {
            get
            {
                return _dbInfo;
            }
            set
            {
                _dbInfo = value;
            }
        }

        #endregion DB Connection Info

        #region Client Connection

        /// <summary>
        /// Save and SaveForAccelerator both write this value as Server.ClientListenPort.
        /// </summary>
        [Category("Client connection")]
        [DisplayName("Client listen port")]
        [Description("TCP port number used by the Server to listen on for the Client connections. \n" + "Configuration file option name: Server.ClientListenPort")]
        public int ClientListenPort
        {
            get
            {
                return _clientListenPort;
            }
            set
            {
                SetPropertyField(this, "ClientListenPort", ref _clientListenPort, value);
            }
        }

        [Category("Client connection")]
        [DisplayName("Client listen address")]
        [Description("IP address of NIC to listen for the Client connections. \n" + "Configuration file option name: Server.ClientListenAddr")]
        public string ClientListenAddr
        {
            get
            {
                return _clientListenAddr;
            }
        }

        #endregion Client Connection

        #region Node connection

        /// <summary>
        /// InitializeUsingNode also sets this port through the setter, using the node's ServerPort.
        /// </summary>
        [Category("Node connection")]
        [DisplayName("Node join listen port")]
        [Description("TCP port number used by the Server to listen on for Nodes connections. \n" + "Configuration file option name: Server.JoinListenPort")]
        public int JoinListenPort
        {
            get
            {
                return _joinListenPort;
            }
            set
            {
                SetPropertyField(this, "JoinListenPort", ref _joinListenPort, value);
            }
        }

        /// <summary>
        /// This property is read-only, like the other listen addresses. RenameAddresses rewrites it
        /// only when it exactly equals the old address.
        /// </summary>
        [Category("Node connection")]
        [DisplayName("Node join listen address")]
        [Description("IP address of NIC to listen for Node connections. \n" + "Configuration file option name: Server.JoinListenAddr")]
        public string JoinListenAddr
        {
            get
            {
                return _joinListenAddr;
            }
        }

        #endregion Node connection

        #region LogInfo

        [Category("Logging")]
        [DisplayName("Log file name")]
        [Description("Server log filename. Note: Logging to file has to be enabled in DefaultLogMethod. \n" + "Configuration file option name: Server.LogFileName")]
        public string LogFileName
        {
            get
            {
                return _logFileName;
            }
            set
            {
                SetPropertyField(this, "LogFileName", ref _logFileName, value);
            }
        }

        /// <summary>
        /// FlagEnumUIEditor edits the flags. Save casts the value to int, so the file gets the
        /// combined numeric value and not enum text. The default combines stdout and file.
        /// </summary>
        [Category("Logging")]
        [DisplayName("Log method")]
        [Description("Logging destinations. \n" + "Configuration file option name: Server.DefaultLogMethod")]
        [Editor(typeof(FlagEnumUIEditor), typeof(UITypeEditor))]
        public LogMethod DefaultLogMethod
        {
            get
            {
                return _defaultLogMethod;
            }
            set
            {
                SetPropertyField(this, "DefaultLogMethod", ref _defaultLogMethod, value);
            }
        }

        [Category("Logging")]
        [DisplayName("Remote logger port")]
        [Description("Remote logger port. \n" + "Configuration file option name: Server.RemoteLoggerPort")]
        public int RemoteLoggerPort
        {
            get
            {
                return _remoteLoggerPort;
            }
            set
            {
                SetPropertyField(this, "RemoteLoggerPort", ref _remoteLoggerPort, value);
            }
        }

        /// <summary>
        /// RenameAddresses rewrites this address when it equals the old one. The default is
        /// "localhost".
        /// </summary>
        [Category("Logging")]
        [DisplayName("Remote logger address")]
        [Description("Remote logger address. \n" + "Configuration file option name: Server.RemoteLoggerAddr")]
        public string RemoteLoggerAddr
        {
            get
            {
                return _remoteLoggerAddr;
            }
            set
            {
                SetPropertyField(this, "RemoteLoggerAddr", ref _remoteLoggerAddr, value);
            }
        }

        [Category("Monitoring")]
        [DisplayName("Monitor listen port")]
        [Description("UDP port number to listen on for Node health monitor. \n" + "Configuration file option name: Server.MonitorListenPort")]
        public int MonitorListenPort
        {
            get
            {
                return _monitorListenPort;
            }
            set
            {
                SetPropertyField(this, "MonitorListenPort", ref _monitorListenPort, value);
            }
        }

        /// <summary>
        /// This property is read-only. The monitor port can be edited, but this address changes
        /// only through InitializeFrom or RenameAddresses.
        /// </summary>
        [Category("Monitoring")]
        [DisplayName("Monitor listen address")]
        [Description("IP address of NIC for Node health monitor. \n" + "Configuration file option name: Server.MonitorListenAddr")]
        public string MonitorListenAddr
        {
            get
            {
                return _monitorListenAddr;
            }
        }

        /// <summary>
        /// The default is 0. Save writes the value under the Log prefix, Log.RatelimitBurst, and
        /// not under Server.
        /// </summary>
        [Category("Logging")]
        [DisplayName("Log ratelimit burst")]
        [Description("Parameter specifies maximum message count during ratelimit time interval. " +
            "Value 0 means infinite message count. Parameter is " +
            "used with log\n" +
            "Configuration file option name: Log.RatelimitBurst")]
        public int LogRatelimitBurst
        {
            get
            {
                return _logRatelimitBurst;
            }
            set
            {
                SetPropertyField(this, "LogRatelimitBurst", ref _logRatelimitBurst, value);
            }
        }

        /// <summary>
        /// The default is 0. Save writes it as Log.RatelimitTimeInterval, next to the burst value.
        /// </summary>
        [Category("Logging")]
        [DisplayName("Log ratelimit time interval")]
        [Description("Parameter specifies time interval during which log messages should be counted. \n" + "Configuration file option name: Log.RatelimitTimeInterval")]
        public int LogRatelimitTimeInterval
        {
            get
            {
                return _logRatelimitTimeInterval;
            }
            set
            {
                SetPropertyField(this, "LogRateLimitTimeInterval", ref _logRatelimitTimeInterval, value);
            }
        }

        #endregion LogInfo

        #region Admin info...

        /// <summary>
        /// This flag starts true and is cleared by the first real change through the
        /// AdminListenPort setter. Nothing in this class sets it back to true, and InitializeFrom
        /// does not copy it.
        /// </summary>
        private bool _adminListenPortHasDefaultValue = true;
        [Browsable(false)]
        public bool AdminListenPortHasDefaultValue
        {
            // Both conditions must hold. The literal must match the initializer of
            // _adminListenPort. For example, setting the port to 25000 and then back to 24932
            // gives false, because the flag was already cleared.
            get { return _adminListenPortHasDefaultValue && _adminListenPort == 24932; }
        }

        public delegate void AdminPortChangedDelegate(ServerInfo server);
        /// <summary>
        /// Subscribers receive the server whose admin port changed. The event is raised only from
        /// the AdminListenPort setter, not from InitializeFrom, which copies the field directly.
        /// </summary>
        public event AdminPortChangedDelegate AdminPortChanged;
        /// <summary>
        /// The method raises the event only when at least one handler is attached, passing this
        /// instance.
        /// </summary>
        protected void OnAdminPortChanged()
        {
            if (AdminPortChanged != null)
            {
                AdminPortChanged(this);
            }
        }

        [Category("Administrative connection")]
        [DisplayName("Adminstrative port")]
        [Description("Port for accepting the administrating tool connections. \n" + "Configuration file option name: Server.AdminListenPort")]
        public int AdminListenPort
        {
            get
            {
                return _adminListenPort;
            }
            set
            {
                // Assigning the same value does nothing, so the flag and both notifications are
                // left alone.
                if (_adminListenPort != value)
                {
                    // The order is store the port, clear the default flag, raise AdminPortChanged,
                    // then send the property-change notice. Handlers therefore already see the new
                    // port and a false AdminListenPortHasDefaultValue.
                    _adminListenPort = value;
                    _adminListenPortHasDefaultValue = false;
                    OnAdminPortChanged();
                    OnPropertyChanged(this, "AdminListenPort");
                }
            }
        }

        /// <summary>
        /// This property is read-only. InitializeFrom and RenameAddresses are its only writers.
        /// </summary>
        [Category("Administrative connection")]
        [DisplayName("Adminstrative listen address")]
        [Description("Default listening address for accepting the administrating tool connections. \n" + "Configuration file option name: Server.AdminListenAddr")]
        public string AdminListenAddr
        {
            get
            {
                return _adminListenAddr;
            }
        }

        #endregion Admin info...

        #region Server States

        /// <summary>
        /// The bool is a view over an int field, where only exactly 1 reads as true. The setter
        /// maps true to 1 and false to 0. Save writes the raw int, so the file holds 0 or 1, not
        /// True or False.
        /// </summary>
        [Category("State recovery from files")]
        [DisplayName("Load states")]
        [Description("States information from files Server.StateFileName, Server.StateLogEventFileName are loaded during server starting when Server.StateLoad parameter  " +
                    " is set to 1.  \n" +
                    "Configuration file option name: Server.StateLoad")]
        public bool StateLoad
        {
            get
            {
                return _stateLoad == 1;
            }
            set
            {
                SetPropertyField(this, "StateLoad", ref _stateLoad, value ? 1 : 0);
            }
        }

        /// <summary>
        /// The default is 60. Save writes it first in the "Server state configs" group.
        /// </summary>
        [Category("State recovery from files")]
        [DisplayName("State time interval")]
        [Description("Number of seconds between snapshot of server's state is saved. The name of snapshot file is configured by Server.StateFileName.\r\n" +
                    "						Important: If set to 0, state saving is disabled (no state snapshot or log files will be created).\r\n" +
                    "						Configuration file option name: Server.StateTimeInterval")]
        public int StateTimeInterval
        {
            get
            {
                return _stateTimeInterval;
            }
            set
            {
                SetPropertyField(this, "StateTimeInterval", ref _stateTimeInterval, value);
            }
        }

        [Category("State recovery from files")]
        [DisplayName("State file name")]
        [Description("The base name of the files where state snapshot is stored. The last snapshot is saved into StateFileName.0, and the older files rotated. I.e. the state from StateTimeInterval seconds before into StateFileName.1. The oldest available snapshot will have StateFileName.<N> (where <N> equals StateFilesCount-1).\r\n" +
			"						Configuration file option name: Server.StateFileName")]
        public string StateFileName
        {
            get
            {
                return _stateFileName;
            }
            set
            {
                SetPropertyField(this, "StateFileName", ref _stateFileName, value);
            }
        }

        /// <summary>
        /// The default is 4. This property and StateLogEventFilesCount are separate counts with
        /// separate fields.
        /// </summary>
        [Category("State recovery from files")]
        [DisplayName("State log file count")]
        [Description("Number of state snapshot files to keep. It is recommended to have at least 2 snapshot files (in case the server crashes during writing of the last state).\r\n" +
					"					Configuration file option name: Server.StateFilesCount")]
        public int StateFilesCount
        {
            get
            {
                return _stateFilesCount;
            }
            set
            {
                SetPropertyField(this, "StateFilesCount", ref _stateFilesCount, value);
            }
        }

        [Category("State recovery from files")]
        [DisplayName("State log event file count")]
        [Description("Number of state change files to keep. \n" +
                    "Configuration file option name: Server.StateLogEventFilesCount")]
        public int StateLogEventFilesCount
        {
            get
            {
                return _stateLogEventFilesCount;
            }
            set
            {
                SetPropertyField(this, "StateLogEventFilesCount", ref _stateLogEventFilesCount, value);
            }
        }

        [Category("State recovery from files")]
        [DisplayName("State log event file name")]
        [Description("The base name of the files where state change events are logged. The recent events are saved into StateLogEventFileName.0. The files are rotated when the state snapshot is made (see: StateTimeInterval) or before file size exceeds StateLogEventSizeLimit. The oldest available file will have StateLogEventFileName.<N> name (where <N> equals StateLogEventFilesCount-1).\r\n" +
                    "						Configuration file option name: Server.StateLogEventFileName")]
        public string StateLogEventFileName
        {
            get
            {
                return _stateLogEventFileName;
            }
            set
            {
                SetPropertyField(this, "StateLogEventFileName", ref _stateLogEventFileName, value);
            }
        }

        /// <summary>
        /// The default is 16 * 1024 * 1024 = 16777216. Save writes it inside the secondary-server
        /// group, after Server.SecondaryConnectToPort, not with the other state keys.
        /// </summary>
        [Category("State recovery from files")]
        [DisplayName("State log event size limit")]
        [Description("The size limit in bytes for each state change file. \n" +
                    "Configuration file option name: Server.StateLogEventSizeLimit")]
        public int StateLogEventSizeLimit
        {
            get
            {
                return _stateLogEventSizeLimit;
            }
            set
            {
                SetPropertyField(this, "StateLogEventSizeLimit", ref _stateLogEventSizeLimit, value);
            }
        }
        #endregion Server States

        #region SecondaryServerConfig

        /// <summary>
        /// A null field means "use DeploymentAddress". Example: with DeploymentAddress "host-a",
        /// setting "host-a" stores null, and a later DeploymentAddress of "host-b" makes this
        /// getter return "host-b". Setting "host-c" stores "host-c", which then stays put.
        /// </summary>
        [Category("Secondary server")]
        [DisplayName("Secondary server address")]
        [Description("Address of this server. The nodes will use this address if primary server will be unreachable. \n" + "Configuration file option name: Server.SecondaryAddress")]
        public string SecondaryAddress
        {
            get
            {
                return _secondaryAddress ?? DeploymentAddress;
            }
            set
            {
                // Any value equal to the current DeploymentAddress becomes null before
                // SetPropertyField sees it, so the stored field never duplicates the deployment
                // address as it stands at that moment.
                SetPropertyField(this, "SecondaryAddress", ref _secondaryAddress, value != DeploymentAddress ? value : null);
            }
        }

        /// <summary>
        /// This property is read-only. SetSecondaryMode changes it without a notification, and Save
        /// writes the int as it is.
        /// </summary>
        [Category("Secondary server")]
        [DisplayName("Secondary server mode")]
        [Description("If set to 1, the server will act as secondary. \n" + "Configuration file option name: Server.SecondaryMode")]
        public int SecondaryMode
        {
            get
            {
                return _secondaryMode;
            }
        }

        public void SetSecondaryMode(int mode)
        {
            _secondaryMode = mode;
        }

        [Category("Secondary server")]
        [DisplayName("Primary server address")]
        [Description("Address of the primary server. \n" + "Configuration file option name: Server.SecondaryConnectToAddress")]
        public string SecondaryConnectToAddress
        {
            get
            {
                return _secondaryConnectToAddress;
            }
        }

        /// <summary>
        /// The method writes the field directly, so no property-change notice is raised and
        /// RenameAddresses will not rewrite it later.
        /// </summary>
        public void SetSecondaryConnectToAddress(string address)
        {
            _secondaryConnectToAddress = address;
        }

        /// <summary>
        /// The default is 0. InitializeUsingSecondaryServerConfig copies this value into
        /// AdminListenPort through that property's setter.
        /// </summary>
        [Category("Secondary server")]
        [DisplayName("Primary server port")]
        [Description("AdminListenPort of primary server. \n" + "Configuration file option name: Server.SecondaryConnectToPort")]
        public int SecondaryConnectToPort
        {
            get
            {
                return _secondaryConnectToPort;
            }
        }

        public void SetSecondaryConnectToPort(int port)
        {
            _secondaryConnectToPort = port;
        }
        #endregion SecondaryServerConfig

        #region ParallelServerConfig

        /// <summary>
        /// Any nonzero mode reads as true, so a mode of 2 also shows as parallel. Setting the
        /// property always stores 1 or 0 through SetParallelMode.
        /// </summary>
        [Category("Parallel server")]
        [DisplayName("Is server parallel")]
        [Description("True if Server.ParallelMode = 1; otherwise, false.")]
        public bool IsParallel
        {
            get
            {
                return _parallelMode != 0;
            }
            set
            {
                SetParallelMode(value ? 1 : 0);
            }
        }

        /// <summary>
        /// ParallelMode is hidden from attribute-based browsing, and IsParallel is its editable
        /// form. Save and SaveForAccelerator both write this raw int.
        /// </summary>
        [Category("Parallel server")]
        [DisplayName("Parallel mode")]
        [Description("If set to 1, the server will connect to other server and they will become parallel. \n" + "Configuration file option name: Server.ParallelMode")]
        [Browsable(false)]
        public int ParallelMode
        {
            get
            {
                return _parallelMode;
            }
        }

        /// <summary>
        /// The method stores the mode with no equality check and no property-change event. It then
        /// calls OnRefreshRelatedObjects from the base class.
        /// </summary>
        public void SetParallelMode(int mode)
        {
            _parallelMode = mode;
            OnRefreshRelatedObjects();
        }

        /// <summary>
        /// Handlers receive the server and the address it had before the change. The new address is
        /// already readable through ParallelAddress when the event fires.
        /// </summary>
        public delegate void ParallelAddressChangedDelegate(ServerInfo server, string oldAddess);
        public event ParallelAddressChangedDelegate ParallelAddressChanged;
        /// <summary>
        /// The method raises the event only when handlers are attached.
        /// </summary>
        protected void OnParallelAddressChanged(string oldAddress)
        {
            if (ParallelAddressChanged != null)
            {
                ParallelAddressChanged(this, oldAddress);
            }
        }

        [Category("Parallel server")]
        [DisplayName("Parallel server address")]
        [Description("Address of this server. The other servers will use the address to communicate with this server. \n" + "Configuration file option name: Server.ParallelAddress")]
        public string ParallelAddress
        {
            get
            {
                return _parallelAddress;
            }
            set
            {
                // The old value is captured before the overwrite so the event can report both
                // addresses. The event fires before the property-change notice. RenameAddresses
                // bypasses this setter, so a rename raises neither.
                if (value != _parallelAddress)
                {
                    string oldAddress = _parallelAddress;
                    _parallelAddress = value;
                    OnParallelAddressChanged(oldAddress);
                    OnPropertyChanged(this, "ParallelAddress");
                }
            }
        }

        /// <summary>
        /// The default is 1. SaveForAccelerator and Save both write it as
        /// Server.ParallelDatabaseId.
        /// </summary>
        [Category("Parallel server")]
        [DisplayName("Parallel server database ID")]
        [Description(
            "The numeric ID of database used by this server. Database insert/delete tasks send to parallel server " +
            "will be executed only once for all databases with the same ID.\r\n" +
            "Configuration file option name: Server.ParallelDatabaseId")]
        public int ParallelDatabaseId
        {
            get
            {
                return _parallelDatabaseId;
            }
            set
            {
                SetPropertyField(this, "ParallelDatabaseId", ref _parallelDatabaseId, value);
            }
        }

        /// <summary>
        /// This property is read-only. Its writers are SetParallelConnectionAddress,
        /// SetParallelConnection, InitializeFrom and RenameAddresses.
        /// </summary>
        [Category("Parallel server")]
        [DisplayName("Parallel server connect to address")]
        [Description("Address of the other server. If specified server already has some parallel servers, this server " +
                   "will also be parallel to them. \n" + "Configuration file option name: Server.ParallelConnectToAddress")]
        public string ParallelConnectToAddress
        {
            get
            {
                return _parallelConnectToAddress;
            }
        }

        /// <summary>
        /// The field default, 24932, is the same number as the admin listen port default.
        /// </summary>
        [Category("Parallel server")]
        [DisplayName("Parallel server connect to port")]
        [Description("AdminListenPort of other server. \n" + "Configuration file option name: Server.ParallelConnectToPort")]
        public int ParallelConnectToPort
        {
            get
            {
                return _parallelConnectToPort;
            }
        }

        /// <summary>
        /// The method writes the field directly, with no notification.
        /// </summary>
        public void SetParallelConnectionAddress(string address)
        {
            _parallelConnectToAddress = address;
        }

        public void SetParallelConnectionPort(int port)
        {
            _parallelConnectToPort = port;
        }

        /// <summary>
        /// The method sets address and port together, with no notification, so callers that need
        /// both changed do not see a half-updated pair in between.
        /// </summary>
        public void SetParallelConnection(string address, int port)
        {
            _parallelConnectToAddress = address;
            _parallelConnectToPort = port;
        }

        #endregion ParallelServerConfig

        #region General config...

        /// <summary>
        /// The default is 10 * 60 = 600. Save writes it as Server.TimeInterval in the logging
        /// group.
        /// </summary>
        [Category("Logging")]
        [DisplayName("Info log interval")]
        [Description("Server prints general info after particular time interval elapsed. \n" + "Configuration file option name: Server.TimeInterval")]
        public int InfoPrintTimeInterval
        {
            get
            {
                return _infoPrintTimeInterval;
            }
            set
            {
                SetPropertyField(this, "Info log interval", ref _infoPrintTimeInterval, value);
            }
        }

        /// <summary>
        /// RefreshNodeCount overwrites this value with the sum of the non-spare groups.
        /// GetProperties wraps it with ReadonlyDescriptorWrapper.
        /// </summary>
        [DisplayName("Node count")]
        [Description("Connected node count. \n" + "Configuration file option name: Server.NodeCount")]
        public int NodeCount
        {
            get
            {
                return _nodeCount;
            }
            set
            {
                SetPropertyField(this, "NodeCount", ref _nodeCount, value);
            }
        }

        /// <summary>
        /// The value is computed on each read and has no field. For example, NodeCount 4 and
        /// SpareCount 1 give 5. Neither save method writes it.
        /// </summary>
        [DisplayName("Total node count")]
        [Description("Total number of working and spare nodes.")]
        public int TotalNodeCount
        {
            get
            {
                return NodeCount + SpareCount;
            }
        }

        /// <summary>
        /// Unlike most setters here, this one assigns the field directly and does not go through
        /// SetPropertyField. The default is 3.
        /// </summary>
        [DisplayName("Node check interval")]
        [Description("Node check interval. \n" + "Configuration file option name: Server.NodeCheckInterval")]
        public int NodeCheckInterval
        {
            get
            {
                return _nodeCheckInterval;
            }
            set
            {
                _nodeCheckInterval = value;
            }
        }

        [DisplayName("Maximum task count")]
        [Description("Maximum running task count. \n" + "Conf opion name: Server.MaxTaskCount")]
        public int MaxTaskCount
        {
            get
            {
                return _maxTaskCount;
            }
            set
            {
                SetPropertyField(this, "MaxTaskCount", ref _maxTaskCount, value);
            }
        }

        /// <summary>
        /// The bool is a view over an int, like StateLoad, where 1 means enabled. Save writes the
        /// raw int, and SaveForAccelerator writes 1 or 0 from the bool.
        /// </summary>
        [DisplayName("Enable sessions")]
        [Description("Enable sessions in server. \n" + "Configuration file option name: Server.EnableSessions")]
        public bool EnableSessions
        {
            get
            {
                return _enableSessions == 1;
            }
            set
            {
                SetPropertyField(this, "EnableSessions", ref _enableSessions, value ? 1 : 0);
            }
        }

        /// <summary>
        /// RefreshNodeCount overwrites this with the sum of NodeCount over the groups marked
        /// IsSpare.
        /// </summary>
        [DisplayName("Spare node count")]
        [Description("Defines the number of spare nodes. \n" + "Configuration file option name: Server.SpareCount")]
        public int SpareCount
        {
            get
            {
                return _spareCount;
            }
            set
            {
                SetPropertyField(this, "SpareCount", ref _spareCount, value);
            }
        }

        #endregion General config...

        #region Server auto-config
        /// <summary>
        /// The value is an int, not a bool. Save writes the stored number unchanged, and the
        /// default is 0.
        /// </summary>
        [Category("Configuration broadcasting")]
        [DisplayName("Broadcast configuration")]
        [Description("If set to true, server listens for configuration requests from nodes. Nodes can be configured to send configuration requests to all computers in their subnet. This option enables server to respond to such requests. \n" + "Configuration file option name: Server.BroadcastConfig")]
        public int BroadcastConfig
        {
            get
            {
                return _broadcastConfig;
            }
            set
            {
                SetPropertyField(this, "BroadcastConfig", ref _broadcastConfig, value);
            }
        }

        [Category("Configuration broadcasting")]
        [DisplayName("Broadcast port")]
        [Description("If server broadcasting is set to true, server will listen for node configuration requests on this port. \n" + "Configuration file option name: Server.BroadcastConfigPort")]
        public int BroadcastConfigPort
        {
            get
            {
                return _broadcastConfigPort;
            }
            set
            {
                SetPropertyField(this, "BroadcastConfigPort", ref _broadcastConfigPort, value);
            }
        }

        /// <summary>
        /// The default is "default". Save writes it unquoted as Server.BroadcastServerGroup.
        /// </summary>
        [Category("Configuration broadcasting")]
        [DisplayName("Broadcast server group")]
        [Description("When nodes send configuration request, they also send a group string. Server only responds if it's group string, configured with this option, matches with requesting node's group string. \n" + "Configuration file option name: Server.BroadcastServerGroup")]
        public string BroadcastServerGroup
        {
            get
            {
                return _broadcastServerGroup;
            }
            set
            {
                SetPropertyField(this, "BroadcastServerGroup", ref _broadcastServerGroup, value);
            }
        }

        /// <summary>
        /// ExpandableObjectConverter lets the node settings expand as nested properties. The field
        /// has no initializer, so the value is null until the setter or InitializeFrom supplies
        /// one. Save skips the Node block while it is null, and AssignDatabase dereferences it.
        /// </summary>
        [Category("Configuration broadcasting")]
        [DisplayName("Broadcasted node configuration")]
        [Description("Node configuration to send when server broadcasting is enabled")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [Browsable(true)]
        public NodeInfo NodesBroadcastInfo
        {
            get
            {
                return _nodesBroadcastInfo;
            }
            set
            {
                SetPropertyField(this, "NodesBroadcastInfo", ref _nodesBroadcastInfo, value);
            }
        }
        #endregion Server auto-config

        #region License
        /// <summary>
        /// The default is "/local". Save writes the licensing keys only inside its
        /// NodesBroadcastInfo block. With no broadcast node info, neither Server.LicenceServer nor
        /// Server.LicencePort reaches the file.
        /// </summary>
        [Category("Licensing")]
        [DisplayName("Licensing server address")]
        [Description("Licensing server name. Use '/local' for local licensing service. \n Configuration file option name: Server.LicenceServer")]
        [Browsable(true)]
        public string LicenseServer
        {
            get
            {
                return _licenseServer;
            }
            set
            {
                SetPropertyField(this, "LicenseServer", ref _licenseServer, value);
            }
        }

        /// <summary>
        /// The default is 5000. SaveForAccelerator does not write the licensing keys at all.
        /// </summary>
        [Category("Licensing")]
        [DisplayName("Licensing server port")]
        [Description("Licensing server port. Ignored when LicenseServer is '/local'. \n" + "Configuration file option name: Server.LicencePort")]
        [Browsable(true)]
        public int LicensePort
        {
            get
            {
                return _licensePort;
            }
            set
            {
                SetPropertyField(this, "LicensePort", ref _licensePort, value);
            }
        }
        #endregion

        #endregion Properties

        #region Property descriptions

        /// <summary>
        /// The method decides which properties a descriptor-based editor sees, based on the name of
        /// each property and on IsFromAccelerator. Example: for an accelerator, LogFileName is
        /// dropped and ExternalNodeCount is kept. Otherwise the reverse happens, while
        /// ClientListenPort appears in both cases.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Passing true as noCustomTypeDesc makes TypeDescriptor reflect over the type directly
            // instead of calling back into this override, which avoids endless recursion. The
            // caller's attribute filter is still applied.
            PropertyDescriptorCollection serverProperties = TypeDescriptor.GetProperties(this, attributes, true);
            // A null array creates an empty collection that is filled one descriptor at a time
            // below.
            PropertyDescriptorCollection filteredProperties = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor propertyDescriptor in serverProperties)
            {
                switch (propertyDescriptor.Name)
                {
                    // These three appear in every case but are wrapped with
                    // ReadonlyDescriptorWrapper, since the count setters are overwritten by
                    // RefreshNodeCount.
                    case "DeploymentAddress":
                    case "NodeCount":
                    case "SpareCount":
                        filteredProperties.Add(new ReadonlyDescriptorWrapper(propertyDescriptor, true));
                        break;
                    // This case is the reverse of the default branch: the property is kept only
                    // for accelerators.
                    case "ExternalNodeCount":
                        if (IsFromAccelerator)
                        {
                            filteredProperties.Add(propertyDescriptor);
                        }
                        break;
                    // These network, task and session properties, plus the computed total, are
                    // kept unwrapped in both cases.
                    case "NodeCheckInterval":
                    case "MaxTaskCount":
                    case "ClientListenAddr":
                    case "ClientListenPort":
                    case "JoinListenPort":
                    case "MonitorListenPort":
                    case "AdminListenPort":
                    case "JoinListenAddr":
                    case "MonitorListenAddr":
                    case "AdminListenAddr":
                    case "EnableSessions":
                    case "TotalNodeCount":
                        filteredProperties.Add(propertyDescriptor);
                        break;
                    // The parallel settings are always kept but wrapped with
                    // ReadonlyDescriptorWrapper. The editable IsParallel goes through the same
                    // wrapper.
                    case "IsParallel":
                    case "ParallelAddress":
                    case "ParallelConnectToAddress":
                    case "ParallelConnectToPort":
                    case "ParallelDatabaseId":
                        filteredProperties.Add(new ReadonlyDescriptorWrapper(propertyDescriptor, true));
                        break;
                    // Every other property, including the logging, state, secondary, broadcast and
                    // licensing groups, is shown only when the server is not from an accelerator.
                    default:
                        if (!IsFromAccelerator)
                        {
                            filteredProperties.Add(propertyDescriptor);
                        }
                        break;
                }
            }
            return filteredProperties;
        }

        #endregion Property descriptions

        #region Variables

        public const string XmlName = "PrimaryServer";

        public const string XmlAcceleratorName = "Accelerator";

        public const string XmlAdditionlName = "Additional";

        #region Load server.conf

        /// <summary>
        /// This starts as a fresh object. InitializeFrom replaces it with a new copy or with null,
        /// and AssignDatabase replaces it with the caller's object.
        /// </summary>
        private ServerDatabaseInfo _dbInfo = new ServerDatabaseInfo();

        #region Client Connection

        private int _clientListenPort = 25452;
        private string _clientListenAddr = "0.0.0.0";

        #endregion Client Connection

        #region Node connection

        private int _joinListenPort = 27247;
        private string _joinListenAddr = "0.0.0.0";

        #endregion Node connection

        #region LogInfo

        private string _logFileName = "server.log";
        private LogMethod _defaultLogMethod = LogMethod.stdout | LogMethod.file;
        private int _remoteLoggerPort = 27759;
        private string _remoteLoggerAddr = "localhost";
        private int _logRatelimitBurst, _logRatelimitTimeInterval;

        #endregion LogInfo

        #region Monitoring

        private int _monitorListenPort = 28015;
        private string _monitorListenAddr = "0.0.0.0";

        #endregion Monitoring

        #region Admin info...

        /// <summary>
        /// This must stay equal to the literal in AdminListenPortHasDefaultValue. If only one of
        /// them changes, that property reads false for every server.
        /// </summary>
        private int _adminListenPort = 24932;
        private string _adminListenAddr = "0.0.0.0";

        #endregion Admin info...

        #region Server States

        /// <summary>
        /// 0 means StateLoad reads false. Save writes this int directly.
        /// </summary>
        private int _stateLoad;
        private int _stateTimeInterval = 60;
        private string _stateFileName = "state";
        private int _stateFilesCount = 4;
        private int _stateLogEventFilesCount = 4;
        private string _stateLogEventFileName = "log_state";
        /// <summary>
        /// 16 * 1024 * 1024 = 16777216 bytes.
        /// </summary>
        private int _stateLogEventSizeLimit = 16 * 1024 * 1024;

        #endregion Server States

        #region SecondaryServerConfig

        /// <summary>
        /// Null here means SecondaryAddress falls back to DeploymentAddress.
        /// </summary>
        private string _secondaryAddress;
        private int _secondaryMode;
        private string _secondaryConnectToAddress = "0.0.0.0";
        private int _secondaryConnectToPort;

        #endregion SecondaryServerConfig

        #region ParallelServerConfig

        private int _parallelMode;
        private string _parallelAddress = "127.0.0.1";
        private int _parallelDatabaseId = 1;
        private string _parallelConnectToAddress = "0.0.0.0";
        /// <summary>
        /// This is the same number as the _adminListenPort default.
        /// </summary>
        private int _parallelConnectToPort = 24932;

        #endregion ParallelServerConfig

        #region General config...

        private int _infoPrintTimeInterval = 10 * 60;
        /// <summary>
        /// The value stays 0 until the setter, InitializeFrom or RefreshNodeCount writes it.
        /// </summary>
        private int _nodeCount;
        private int _nodeCheckInterval = 3;
        private int _maxTaskCount = 1000;
        private int _enableSessions;
        private int _spareCount;
        /// <summary>
        /// This is null until assigned. Save and AssignDatabase both depend on it being set.
        /// </summary>
        private NodeInfo _nodesBroadcastInfo;
        #endregion General config...

        #region Server configuration broadcasting

        /// <summary>
        /// 0 disables broadcasting. Save writes this raw field, not a bool.
        /// </summary>
        private int _broadcastConfig;
        private int _broadcastConfigPort = 25187;
        private string _broadcastServerGroup = "default";
        #endregion
        #endregion Load server.conf

        #region Licensing

        private string _licenseServer = "/local";
        private int _licensePort = 5000;

        #endregion

        #endregion Variables

        #region Methods

        /// <summary>
        /// The method copies every setting from info by field assignment, so no AdminPortChanged,
        /// ParallelAddressChanged or property-change notices fire. It does not copy
        /// _adminListenPortHasDefaultValue, ExternalNodeCount or the node group collection.
        /// </summary>
        public void InitializeFrom(ServerInfo info)
        {
            // The base fields are copied first. The database branch below reads this instance's
            // _isFromAccelerator only after the base copy has run.
            base.InitializeFrom(info);

            _adminListenAddr = info._adminListenAddr;
            _adminListenPort = info._adminListenPort;

            _broadcastConfig = info._broadcastConfig;
            _broadcastConfigPort = info._broadcastConfigPort;
            _broadcastServerGroup = info._broadcastServerGroup;

            _clientListenAddr = info._clientListenAddr;
            _clientListenPort = info._clientListenPort;

            // For an accelerator, the database info is dropped. Save then writes no Server.SQL*
            // keys, and RenameAddresses skips the database.
            if (_isFromAccelerator)
            {
                _dbInfo = null;
            }
            else
            {
                // Otherwise a new ServerDatabaseInfo is created and filled from the source, so
                // this server does not hold the source's instance.
                _dbInfo = new ServerDatabaseInfo();
                _dbInfo.InitializeFrom(info._dbInfo);
            }

            _defaultLogMethod = info._defaultLogMethod;

            _enableSessions = info._enableSessions;

            _joinListenAddr = info._joinListenAddr;
            _joinListenPort = info._joinListenPort;
            _logFileName = info._logFileName;
            _logRatelimitBurst = info._logRatelimitBurst;
            _logRatelimitTimeInterval = info._logRatelimitTimeInterval;

            _maxTaskCount = info._maxTaskCount;

            _monitorListenAddr = info._monitorListenAddr;
            _monitorListenPort = info._monitorListenPort;

            _nodeCheckInterval = info._nodeCheckInterval;
            _nodeCount = info._nodeCount;
            _nodesBroadcastInfo = info._nodesBroadcastInfo;

            _parallelAddress = info._parallelAddress;
            _parallelConnectToAddress = info._parallelConnectToAddress;
            _parallelConnectToPort = info._parallelConnectToPort;
            _parallelDatabaseId = info._parallelDatabaseId;
            _parallelMode = info._parallelMode;

            _remoteLoggerAddr = info._remoteLoggerAddr;
            _remoteLoggerPort = info._remoteLoggerPort;

            _secondaryAddress = info._secondaryAddress;
            _secondaryConnectToAddress = info._secondaryConnectToAddress;
            _secondaryConnectToPort = info._secondaryConnectToPort;
            _secondaryMode = info._secondaryMode;

            _spareCount = info._spareCount;

            _stateFileName = info._stateFileName;
            _stateFilesCount = info._stateFilesCount;
            _stateLoad = info._stateLoad;
            _stateLogEventFileName = info._stateLogEventFileName;
            _stateLogEventFilesCount = info._stateLogEventFilesCount;
            _stateLogEventSizeLimit = info._stateLogEventSizeLimit;
            _stateTimeInterval = info._stateTimeInterval;

            _infoPrintTimeInterval = info._infoPrintTimeInterval;
            
            _licenseServer = info._licenseServer;
            _licensePort = info._licensePort;
        }

        /// <summary>
        /// Points this server at the primary that the given secondary settings connect to. The port
        /// goes through the AdminListenPort setter. A port that differs from the current one clears
        /// the default-port flag and raises AdminPortChanged, while an equal port leaves both
        /// untouched.
        /// </summary>
        public void InitializeUsingSecondaryServerConfig(ServerInfo secondaryConfig)
        {

            DeploymentAddress = secondaryConfig.SecondaryConnectToAddress;
            AdminListenPort = secondaryConfig.SecondaryConnectToPort;
        }

        /// <summary>
        /// Takes the server address and join port that a node uses to reach its server.
        /// JoinListenPort goes through its setter, so a change notice follows.
        /// </summary>
        public void InitializeUsingNode(NodeInfo info)
        {
            DeploymentAddress = info.ServerAddr;
            JoinListenPort = info.ServerPort;
        }

        /// <summary>
        /// The order matters. DeploymentAddress is set first, so the SecondaryAddress setter then
        /// sees an equal value and stores null, which keeps the secondary address following later
        /// deployment changes. ParallelAddress in between raises ParallelAddressChanged with its
        /// previous value.
        /// </summary>
        public void SetDeploymentAddress(string newAddress)
        {
            DeploymentAddress = newAddress;
            ParallelAddress = newAddress;
            SecondaryAddress = newAddress;
        }

        /// <summary>
        /// Every listed field that exactly equals oldAddress becomes newAddress, and each field is
        /// checked on its own. Writes go straight to the fields, so no events fire. A null
        /// oldAddress would match a null _secondaryAddress. The secondary connect-to address and
        /// the broadcast node settings are left unchanged.
        /// </summary>
        public void RenameAddresses(string oldAddress, string newAddress)
        {
            if (_deploymentAddress == oldAddress)
            {
                _deploymentAddress = newAddress;
            }

            if (_adminListenAddr == oldAddress)
            {
                _adminListenAddr = newAddress;
            }

            if (_clientListenAddr == oldAddress)
            {
                _clientListenAddr = newAddress;
            }

            if (_joinListenAddr == oldAddress)
            {
                _joinListenAddr = newAddress;
            }

            if (_monitorListenAddr == oldAddress)
            {
                _monitorListenAddr = newAddress;
            }

            if (_parallelAddress == oldAddress)
            {
                _parallelAddress = newAddress;
            }

            if (_parallelConnectToAddress == oldAddress)
            {
                _parallelConnectToAddress = newAddress;
            }

            if (_remoteLoggerAddr == oldAddress)
            {
                _remoteLoggerAddr = newAddress;
            }

            if (_secondaryAddress == oldAddress)
            {
                _secondaryAddress = newAddress;
            }

            // _dbInfo is null for accelerator servers after InitializeFrom, so the database rename
            // is skipped for them.
            if (_dbInfo != null)
            {
                _dbInfo.RenameAddresses(oldAddress, newAddress);
            }
        }

        /// <summary>
        /// The method stores the given object itself as this server's database info, without a copy
        /// and without notifications. It then passes the node database to NodesBroadcastInfo, which
        /// must already be non-null, or the call throws NullReferenceException.
        /// </summary>
        public void AssignDatabase(ServerDatabaseInfo db, NodeDatabaseInfo nodesBroadcastDatabaseInfo)
        {
            _dbInfo = db;
            NodesBroadcastInfo.AssignDatabase(nodesBroadcastDatabaseInfo);
        }

        /// <summary>
        /// Creates a config file.
        /// </summary>
        /// <param name="fileName">Name of file to create.</param>
        public void Save(string fileName)
        {
            // The file is overwritten. Save() runs before the file is opened, so if it throws the
            // file is left as it was.
            string content = Save();
            // StreamWriter(string) creates or truncates the file and writes UTF-8 text.
            StreamWriter file = new StreamWriter(fileName);
            file.Write(content);
            file.Flush();
            file.Close();
        }

        /// <summary>
        /// Builds a short settings text with "\n" line endings and no comment lines. Unlike Save,
        /// it includes Server.ExternalNodeCount and writes EnableSessions as 1 or 0 from the bool.
        /// It omits the logging, state, secondary, broadcast and licensing keys.
        /// </summary>
        public string SaveForAccelerator()
        {
            string save = string.Format("Server.ExternalNodeCount = {0}\n", ExternalNodeCount);
            save += string.Format("Server.SpareCount = {0}\n", SpareCount);
            save += string.Format("Server.NodeCheckInterval = {0}\n", NodeCheckInterval);
            save += string.Format("Server.MaxTaskCount = {0}\n", MaxTaskCount);
            save += string.Format("Server.ClientListenAddr = {0}\n", ClientListenAddr);
            save += string.Format("Server.ClientListenPort = {0}\n", ClientListenPort);
            save += string.Format("Server.JoinListenPort = {0}\n", JoinListenPort);
            save += string.Format("Server.MonitorListenPort = {0}\n", MonitorListenPort);
            save += string.Format("Server.AdminListenPort = {0}\n", AdminListenPort);
            save += string.Format("Server.JoinListenAddr = {0}\n", JoinListenAddr);
            save += string.Format("Server.MonitorListenAddr = {0}\n", MonitorListenAddr);
            save += string.Format("Server.AdminListenAddr = {0}\n", AdminListenAddr);
            // The SQL lines use fixed literals instead of _dbInfo, which InitializeFrom leaves
            // null for accelerator servers. The output therefore does not depend on any assigned
            // database.
            save += string.Format("Server.SQLDBQuery = {0}\n", "select * from usertbl");
            save += string.Format("Server.SQLDBUpdateQueryPattern = {0}\n", "select * from usertbl where dbid='@id@'");
            save += string.Format("Server.SQLHost = {0}\n", "localhost");
            save += string.Format("Server.SQLUser = {0}\n", "root");
            save += string.Format("Server.SQLPassword = {0}\n", "password");
            save += string.Format("Server.SQLDatabase = {0}\n", "datadb");
            save += string.Format("Server.SQLServerPort = {0}\n", 0);
            save += string.Format("Server.DBTemplate = {0}\n", "template");
            save += string.Format("Server.UidName = {0}\n", "dbid");
            save += string.Format("Server.SQLDriverName = {0}\n", "mysql_drv");
            save += string.Format("Server.SQLTable = {0}\n", "usertbl");
            save += string.Format("Server.EnableSessions = {0}\n", EnableSessions ? 1 : 0);
            save += string.Format("Server.HashName = {0}\n", "hash_name");
            save += string.Format("Server.SQLDBHashQueryPattern = {0}\n", "select * from usertbl where hash_name='@hash@'");
            save += string.Format("Server.NodeCount = {0}\n", NodeCount);
            save += string.Format("Server.ParallelMode = {0}\n", ParallelMode);
            save += string.Format("Server.ParallelAddress = {0}\n", ParallelAddress);
            save += string.Format("Server.ParallelDatabaseId = {0}\n", ParallelDatabaseId);
            save += string.Format("Server.ParallelConnectToAddress = {0}\n", ParallelConnectToAddress);
            save += string.Format("Server.ParallelConnectToPort = {0}\n", ParallelConnectToPort);

            return save;
        }

        /// <summary>
        /// Creates a config string.
        /// </summary>
        /// <returns>String in Properties format.</returns>
        public string Save()
        {
            // All sections build up in one StringWriter. Each block reuses the format variable for
            // a string.Format template whose numbered placeholders match the arguments in order.
            StringWriter header = new StringWriter();
            // The file uses "\r\n" line endings and "#" comment lines, in contrast to
            // SaveForAccelerator.
            string format = "\r\n\r\n" +
		"# Cluster client connection port\r\n" +
		"Server.ClientListenPort  = {0}\r\n" +
		"# Client connection interface\r\n" +
		"Server.ClientListenAddr  = {1}\r\n\r\n";

            header.Write(string.Format(format, ClientListenPort, ClientListenAddr));

            format =
		"\r\n" +
		"# Cluster node connection port\r\n" +
		"Server.JoinListenPort    = {0}\r\n" +
		"# Node connection interface\r\n" +
		"Server.JoinListenAddr    = {1}\r\n\r\n";

            header.Write(string.Format(format, JoinListenPort, JoinListenAddr));

            format =
		"\r\n" +
		"# Log file name\r\n" +
		"Server.LogFileName       = {0}\r\n\r\n" +
		"# Logging method\r\n" +
		"# 0 - none, 1 - stdout, 2 - stderr, 4 - syslog, 8 - file, 16 - remote logger \r\n" +
		"Server.DefaultLogMethod  = {1}\r\n\r\n" +
		"# Remote logger port\r\n" +
		"Server.RemoteLoggerPort  = {2}\r\n" +
		"# Remote logger address\r\n" +
		"Server.RemoteLoggerAddr  = {3}\r\n\r\n" +
        "Log.RatelimitBurst = {4}\r\n" +
        "Log.RatelimitTimeInterval = {5}\r\n\r\n" +
        "#general info print time interval\r\n" +
        "Server.TimeInterval = {6}\r\n\r\n";
        

            // Casting the log method to int makes the file hold the number described by the
            // comment line above, not the enum's text.
            header.Write(String.Format(format,
                LogFileName,
                (int)DefaultLogMethod,
                RemoteLoggerPort,
                RemoteLoggerAddr,
                LogRatelimitBurst,
                LogRatelimitTimeInterval,
                InfoPrintTimeInterval));

            format = "\r\n" +
		"# Cluster monitor connection port\r\n" +
		"Server.MonitorListenPort = {0}\r\n" +
		"# monitor connection interface\r\n" +
		"Server.MonitorListenAddr = {1}\r\n\r\n" +
		"# Cluster administrator connection port\r\n" +
		"Server.AdminListenPort   = {2}\r\n" +
		"# Administrator connection interface\r\n" +
		"Server.AdminListenAddr   = {3}\r\n\r\n";

            header.Write(string.Format(format, MonitorListenPort, MonitorListenAddr, AdminListenPort, AdminListenAddr));

            format = "\r\n" +
		"# Server state configs\r\n" +
		"Server.StateTimeInterval       = {0}\r\n" +
		"Server.StateLoad               = {1}\r\n" +
		"Server.StateFilesCount         = {2}\r\n" +
		"Server.StateLogEventFilesCount = {3}\r\n" +
		"Server.StateLogEventFileName   = {4}\r\n" +
		"Server.StateFileName           = {5}\r\n";

            // The raw _stateLoad int is used instead of the StateLoad bool, so the line reads 0 or
            // 1.
            header.Write(string.Format(format, StateTimeInterval, _stateLoad, StateFilesCount, StateLogEventFilesCount,
 StateLogEventFileName, StateFileName));

            format = "\r\n" +
		"# Secondary server configs\r\n" +
		"Server.SecondaryAddress = {0}\r\n" +
		"Server.SecondaryMode    = {1}\r\n" +
		"Server.SecondaryConnectToAddress = {2}\r\n" +
		"Server.SecondaryConnectToPort    = {3}\r\n" +
		"Server.StateLogEventSizeLimit    = {4}\r\n";

            // SecondaryAddress is read through its getter, so when no separate address is stored,
            // the deployment address is written here.
            header.Write(string.Format(format, SecondaryAddress, SecondaryMode, SecondaryConnectToAddress,
                             SecondaryConnectToPort, StateLogEventSizeLimit));

            format = "\r\n" +
		"# Parallel server configs\r\n" +
		"Server.ParallelMode             = {0}\r\n" +
		"Server.ParallelAddress          = {1}\r\n" +
		"Server.ParallelDatabaseId       = {2}\r\n" +
		"Server.ParallelConnectToAddress = {3}\r\n" +
		"Server.ParallelConnectToPort    = {4}\r\n";

            header.Write(string.Format(format, ParallelMode, ParallelAddress, ParallelDatabaseId,
                                                ParallelConnectToAddress, ParallelConnectToPort));

            format =
		"\r\n" +
		"# SQL host name. Ignored when using SQLite database.\r\n" +
		"Server.SQLHost		  =  {0}\r\n" +
		"# SQL database user name. Ignored when using SQLite database.\r\n" +
		"Server.SQLUser           = {1}\r\n" +
		"# SQL database user password. Ignored when using SQLite database.\r\n" +
		"Server.SQLPassword       = {2}\r\n" +
		"# SQL database name.\r\n" +
		"Server.SQLDatabase       = {3}\r\n" +
		"# SQL server connection port. Ignored when using SQLite database\r\n" +
		"Server.SQLServerPort     = {4}\r\n\r\n";

            // Without database info, for example on an accelerator, the whole SQL section
            // disappears. This includes the host, credentials, queries, template, id column,
            // driver and hash keys.
            if (_dbInfo != null)
            {
                // Server.SQLHost is filled from the database object's DeploymentAddress, and
                // Server.SQLDriverName is filled from its Module.
                header.Write(string.Format(format,
                    _dbInfo.DeploymentAddress,
                    _dbInfo.User,
                    _dbInfo.Password,
                    _dbInfo.Database,
                    _dbInfo.ServerPort));

                format =
			"\r\n" +
			"# SQL data query. Data will be splitted to all nodes.\r\n" +
			"Server.SQLDBQuery        = {0}\r\n" +
			"# Data update query. Data will be updated for all nodes.\r\n" +
			"Server.SQLDBUpdateQueryPattern = {1}\r\n\r\n";

                header.Write(string.Format(format, _dbInfo.SqlDbQuery, _dbInfo.SqlDbUpdateQueryPattern));

                format =
			"\r\n" +
			"# Data query column name for extracted fingerprint data.\r\n" +
			"Server.DBTemplate        = {0}\r\n\r\n" +
			"# Data query column name for splitting data to nodes.\r\n" +
			"Server.UidName           = {1}\r\n\r\n" +
			"# SQL driver name.\r\n" +
			"Server.SQLDriverName     = {2}\r\n\r\n";

                header.Write(string.Format(format, _dbInfo.DbTemplate, _dbInfo.UidName, _dbInfo.Module));

                format = "\r\n" +
			"# Column name for hash in sql table (required for spare nodes)\r\n" +
			"Server.HashName = {0}\r\n\r\n" +
			"# SQL select statement to fetch hash from sql table (required for spare nodes)\r\n" +
			"Server.SQLDBHashQueryPattern = {1}\r\n\r\n";
                header.Write(string.Format(format, _dbInfo.SqlHashName, _dbInfo.SqlDbHashQueryPattern));
            }

            format =
		"\r\n" +
		"# Connected node count.\r\n" +
		"Server.NodeCount         = {0}\r\n\r\n" +
		"# Node check interval.\r\n" +
		"Server.NodeCheckInterval = {1}\r\n\r\n" +
		"# Maximum running task count\r\n" +
		"Server.MaxTaskCount      = {2}\r\n\r\n" +
		"# Enable sessions in server\r\n" +
		"Server.EnableSessions   = {3}\r\n\r\n" +
        "# Defines the number of spare nodes\r\n" +
        "Server.SpareCount = {4}\r\n\r\n";

            // The raw _enableSessions int is written, matching how StateLoad is handled above.
            header.Write(
                string.Format(format, NodeCount, NodeCheckInterval, MaxTaskCount, _enableSessions, SpareCount));

            format = "\r\n" +
                "# Listen for configuration requests from nodes if enabled.\r\n" +
                "Server.BroadcastConfig = {0}\r\n\r\n" +
                "# Listen port for config requests.\r\n" +
                "Server.BroadcastConfigPort = {1}\r\n\r\n" +
                "# Group to use for node configuration\r\n" +
                "Server.BroadcastServerGroup = {2}\r\n\r\n";

            header.Write(String.Format(format, _broadcastConfig, BroadcastConfigPort, BroadcastServerGroup));

            // The Node.* broadcast block and the licensing keys are written only when broadcast
            // node info exists. Inside the block, NodesBroadcastInfo.DBInfo must also be non-null.
            if (NodesBroadcastInfo != null)
            {
                format = "\r\n" +
                    "#\r\n" +
                    "# Node configuration to send when Server.BroadcastConfig is enabled\r\n" +
                    "#\r\n" +
                    "Node.ServerAddr          = {0}\r\n" +
                    "Node.ServerPort          = {1}\r\n" +
                    "Node.MonitorAddr         = {2}\r\n" +
                    "Node.MonitorPort         = {3}\r\n" +
                    "Node.LogFileName         = {4}\r\n" +
                    "Node.DefaultLogDest      = {5}\r\n" +
                    "Node.RemoteLoggerPort    = {6}\r\n" +
                    "Node.RemoteLoggerAddr    = {7}\r\n" +
            "Node.DBHost           = {8}\r\n";

                // Node.DefaultLogDest is cast to int for the same reason as DefaultLogMethod
                // above, and Node.DBHost comes from the node database's DeploymentAddress.
                header.Write(String.Format(format,
                    NodesBroadcastInfo.ServerAddr,
                    NodesBroadcastInfo.ServerPort,
                    NodesBroadcastInfo.MonitorAddr,
                    NodesBroadcastInfo.MonitorPort,
                    NodesBroadcastInfo.LogFileName,
                    (int)NodesBroadcastInfo.DefaultLogDest,
                    NodesBroadcastInfo.RemoteLoggerPort,
                    NodesBroadcastInfo.RemoteLoggerAddr,
                    NodesBroadcastInfo.DBInfo.DeploymentAddress));
                format = "\r\n" +
                    "Node.DBUser           = {0}\r\n" +
                    "Node.DBPassword       = {1}\r\n" +
                    "Node.DBDatabase       = {2}\r\n" +
                    "Node.DBTable          = {3}\r\n" +
                    "Node.DBServerPort     = {4}\r\n" +
                    "Node.DBColumnNameHash = {5}\r\n" +
                    "Node.DBColumnNameId   = {6}\r\n" +
                    "Node.SQLModuleName    = {7}\r\n\r\n";

                header.Write(String.Format(format,
                    NodesBroadcastInfo.DBInfo.User,
                    NodesBroadcastInfo.DBInfo.Password,
                    NodesBroadcastInfo.DBInfo.Database,
                    NodesBroadcastInfo.DBInfo.DbTable,
                    NodesBroadcastInfo.DBInfo.ServerPort,
                    NodesBroadcastInfo.DBInfo.DbColumnNameHash,
                    NodesBroadcastInfo.DBInfo.DbColumnNameId,
                    NodesBroadcastInfo.DBInfo.Module));
                // The lines starting with "#" go into the file as comments, and the actual
                // Node.AlgFileName line with the broadcast value follows them.
                format = "\r\n" +
                    "# NOTE: this is basename, real name depends on architecture\r\n" +
                    "#       on Win32 it is <AlgFileName>.dll\r\n" +
                    "#       on Linux it is lib<AlgFileName>.so\r\n" +
            		"#Node.AlgFileName         = NMatchers\r\n" +
                    "Node.AlgFileName = {0}\r\n\r\n";

                header.Write(String.Format(format, NodesBroadcastInfo.AlgFileName));

                // The licensing keys sit inside this conditional block, so they are written only
                // together with the node broadcast settings.
                format = "\r\n" +
                    "Server.LicenceServer = {0}\r\n" +
                    "Server.LicencePort = {1}\r\n\r\n";

                header.Write(String.Format(format, LicenseServer, LicensePort));                  
            }
            // StringWriter keeps its buffer after Close, so ToString still returns the accumulated
            // text.
            header.Flush();
            header.Close();

            return header.ToString();
        }

        /// <summary>
        /// NumberStyles.None accepts digits only. A sign, whitespace or a thousands separator, as
        /// in "-5", " 5" or "1,000", makes int.Parse throw FormatException. Values past
        /// int.MaxValue throw OverflowException.
        /// </summary>
        private int ParseInt(string str)
        {
            return int.Parse(str, NumberStyles.None);
        }
        #endregion Methods

        /// <summary>
        /// The collection is null until SetNodeCollection has been called. The property is hidden
        /// from attribute-based browsing.
        /// </summary>
        [Browsable(false)]
        public NodeGroupInfoCollection NodeCollection
        {
            get
            {
                return _nodes;
            }
        }

        private NodeGroupInfoCollection _nodes;

        /// <summary>
        /// The method stores the collection without recounting. Callers run RefreshNodeCount
        /// afterwards for the counts to match it.
        /// </summary>
        public void SetNodeCollection(NodeGroupInfoCollection nodes)
        {
            _nodes = nodes;
        }

        /// <summary>
        /// The method needs SetNodeCollection first, because a null collection makes the foreach
        /// throw. Example on an accelerator with groups of 3 working, 2 working and 1 spare nodes:
        /// NodeCount 5, SpareCount 1, ExternalNodeCount 6 - 3 = 3. An empty collection sets all
        /// three counts to 0.
        /// </summary>
        public void RefreshNodeCount()
        {
            int nodeCount = 0, spareCount = 0, externalNodeCount = 0;
            foreach (NodeGroupInfo node in _nodes)
            {
                if (node.IsSpare)
                {
                    spareCount += node.NodeCount;
                }
                else
                {
                    nodeCount += node.NodeCount;
                }
            }
            // External nodes are counted only for accelerators, as the total of all groups minus
            // the first group. The Count check keeps _nodes[0] from throwing on an empty
            // collection.
            if (IsFromAccelerator && _nodes.Count > 0)
            {
                externalNodeCount = spareCount + nodeCount - _nodes[0].NodeCount;
            }
            // ExternalNodeCount uses its private auto-setter with no notification. NodeCount and
            // SpareCount go through SetPropertyField.
            ExternalNodeCount = externalNodeCount;
            NodeCount = nodeCount;
            SpareCount = spareCount;
        }
    }
}

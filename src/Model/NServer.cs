/*
 * Holds the settings of one NServer configuration for editing in a property grid, and converts
 * them to and from "key = value" text lines. Each property is backed by a protected field whose
 * initializer is its default value, and every setter passes through the base SetProperty. Save
 * writes the current values, skipping many keys whose value equals that of a freshly constructed
 * instance. Load builds a new instance from such lines, so any key left out keeps the same default
 * that Save compared against. SetDefaultDbProperties resets the database group for a chosen
 * driver.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Text;
using Neurotec.ClusterConfigurator.Design;

namespace Neurotec.ClusterConfigurator.Model
{
	public class NServer : ModelItem
	{
		#region Constants

		/// <summary>
		/// These strings feed the [Description] attributes on the matching properties, which makes
		/// them the help text shown for each setting. They must stay const because attribute
		/// arguments have to be compile-time constants.
		/// </summary>
		protected const string RemoteLoggerPortDescription = "UDP port number where remote logs are send";
		protected const string LogFileNameDescription = "Event log file name";
		protected const string DefaultLogMethodDescription = "Logging destinations";
		protected const string RemoteLoggerAddrDescription = "Hostname or IP address to which remote logs are send.";
		protected const string LicensePortDescription = "Port on which license server is working.";
		protected const string LicenseServerDescription = "Address on which license server is working.";
		protected const string ClientListenPortDescription = "Port on which server listens for client application connections.";
		protected const string ClientListenAddrDescription = "In case computer has many network interfaces. 0.0.0.0 - listen on all interfaces.";
		protected const string AdminListenPortDescription = "Port for administrating tasks (dbsplit, ...)";
		protected const string AdminListenAddrDescription = "In case computer has many network interfaces. 0.0.0.0 - listen on all interfaces.";
		protected const string MaxTaskCountDescription = "Maximal task count in the task queue";
		protected const string TimeIntervalDescription = "Interval in seconds for server state logging.";
		protected const string RatelimitBurstDescription = "Limits the number of messages what are printed in Log.RatelimitTimeInterval seconds";
		protected const string RatelimitTimeIntervalDescription = "Time interval in seconds in which Log.RatelimitBurst applies";
		protected const string StateTimeIntervalDescription = "Number of seconds between snapshot of server's state is saved. The name of snapshot file is configured by Server.StateFileName. Note: If set to 0, state saving is disabled (no state snapshot or log files will be created). ";
		protected const string StateLoadDescription = "If set to 1, the server will load the state from files specified by Server.StateFileName and Server.StateLogEventFileName";
		protected const string StateFileNameDescription = "Gets or sets the server state file name.";
		protected const string StateFilesCountDescription = "Gets or sets the server state files count.";
		protected const string StateLogEventFileNameDescription = "The base name of the files where state change events are logged. The recent events are saved into StateLogEventFileName.0. The files are rotated when the state snapshot is made (see: StateTimeInterval) or before file size exceeds StateLogEventSizeLimit. The oldest available file will have StateLogEventFileName.<N> name (where <N> equals StateLogEventFilesCount-1). ";
		protected const string StateLogEventFilesCountDescription = "Number of state change files to keep.";
		protected const string StateLogEventSizeLimitDescription = "The size limit for each state change file.";
		protected const string ClientConnectionsLimitDescription = "Client connections limit count";
		protected const string AdminConnectionsLimitDescription = "Administrator connections limit count";
		protected const string SqlQueryPatternDescription = "SQL data query. Data will be spitted to all nodes.";
		protected const string SqlDeleteQueryPatternDescription = "Data delete query. Data will be be deleted from all nodes.";
		protected const string SqlInsertQueryPatternDescription = "Data insert query. Data will be be inserted for all nodes.";
		protected const string SqlUpdateQueryPatternDescription = "Data update query. Data will be updated for all nodes.";
		protected const string SqlUidColumnNameDescription = "Field that uniquely identifies a template owner.";
		protected const string SqlDriverNameDescription = "Standard drivers: SQLite, ODBC.";
		protected const string SqlDataSourceNameDescription = "SQL data source connection string";
		protected const string BiographicDataSchemaDescription = "Biographic data schema configuration string.";
		protected const string EnableSessionsDescription = "Enable or disable saving of sessions.";
		protected const string SqlTemplateColumnNameDescription = "Field to store binary templates.";

		#endregion

		#region Fields

		// license
		protected ushort _licensePort = 5000;
		/// <summary>
		/// The initializers in this region are the defaults. Save, Load and SetDefaultDbProperties
		/// all rely on them through new NServer(), so changing one changes what Save omits and what
		/// a file without that key loads as.
		/// </summary>
		protected string _licenseServer = "/local";
		// Server
		protected ushort _clientListenPort = 25452;
		protected string _clientListenAddr = "0.0.0.0";
		protected ushort _adminListenPort = 24932;
		protected string _adminListenAddr = "0.0.0.0";
		protected ushort _maxTaskCount = 1000;
		// log
		protected string _logFileName = "NServer.log";
		/// <summary>
		/// Save writes this enum as its integer value, and Load casts the parsed integer back.
		/// </summary>
		protected LogMethod _defaultLogMethod = LogMethod.Stdout;
		protected ushort _remoteLoggerPort = 27759;
		protected string _remoteLoggerAddr = "127.0.0.1";
		/// <summary>
		/// Both rate-limit values default to 0, so Save emits their Log.* keys only after the user
		/// changes them.
		/// </summary>
		protected ushort _ratelimitBurst = 0;
		protected ushort _ratelimitTimeInterval = 0;
		// state
		protected ushort _timeInterval = 600;
		/// <summary>
		/// Default 0, so Server.StateTimeInterval is left out of Save's output until it is set to a
		/// nonzero value.
		/// </summary>
		protected ushort _stateTimeInterval = 0;
		protected bool _stateLoad = false;
		protected string _stateFileName = "state";
		protected ushort _stateFilesCount = 4;
		protected string _stateLogEventFileName = "NServer.State.log";
		protected ushort _stateLogEventFilesCount = 4;
		/// <summary>
		/// 16777216 equals 16 × 1024 × 1024. This is the only uint field, so it can go beyond the
		/// 65535 cap of the ushort settings.
		/// </summary>
		protected uint _stateLogEventSizeLimit = 16777216;
		// connection
		protected ushort _clientConnectionsLimit = 128;
		protected ushort _adminConnectionsLimit = 128;
		// database
		protected string _sqlQueryPattern = "";
		protected string _sqlDeleteQueryPattern = "";
		protected string _sqlInsertQueryPattern = "";
		protected string _sqlUpdateQueryPattern = "";
		protected string _sqlTemplateColumnName = "template";
		protected string _sqlUidColumnName = "dbid";
		/// <summary>
		/// Unlike most database fields, Save writes BiographicDataSchema even when it still equals
		/// this default.
		/// </summary>
		protected string _biographicDataSchema = "()";
		/// <summary>
		/// Load recognises only the values "odbc" and "sqlite" (any case) for this setting. Any
		/// other text leaves this SQLite default in place.
		/// </summary>
		protected ServerSqlDriver _sqlDriverName = ServerSqlDriver.SQLite;
		/// <summary>
		/// SetDefaultDbProperties restores this file name for every driver except ODBC.
		/// </summary>
		protected string _sqlDataSourceName = "NServer.db";
		// sessions
		protected bool _enableSessions = false;

		#endregion

		#region Properties

		#region Licensing

		[Category("Licensing")]
		[Description(LicensePortDescription)]
		public ushort LicensePort
		{
			get { return _licensePort; }
			// Every setter passes a string literal of the property name, plus the field by ref, to
			// the base SetProperty. Renaming a property does not update that literal.
			set { SetProperty("LicensePort", ref _licensePort, value); }
		}

		[Category("Licensing")]
		[Description(LicenseServerDescription)]
		public string LicenseServer
		{
			get { return _licenseServer; }
			set { SetProperty("LicenseServer", ref _licenseServer, value); }
		}

		#endregion

		#region Server

		[Description(ClientListenPortDescription)]
		[Category("Server")]
		public ushort ClientListenPort
		{
			get { return _clientListenPort; }
			set { SetProperty("ClientListenPort", ref _clientListenPort, value); }
		}

		[Category("Server")]
		[Description(ClientListenAddrDescription)]
		[DefaultValue("0.0.0.0")]
		public string ClientListenAddr
		{
			get { return _clientListenAddr; }
			set { SetProperty("ClientListenAddr", ref _clientListenAddr, value); }
		}

		[Description(AdminListenPortDescription)]
		[Category("Server")]
		public ushort AdminListenPort
		{
			get { return _adminListenPort; }
			set { SetProperty("AdminListenPort", ref _adminListenPort, value); }
		}

		[Category("Server")]
		[Description(AdminListenAddrDescription)]
		public string AdminListenAddr
		{
			get { return _adminListenAddr; }
			set { SetProperty("AdminListenAddr", ref _adminListenAddr, value); }
		}

		[Description(MaxTaskCountDescription)]
		[Category("Server")]
		public ushort MaxTaskCount
		{
			get { return _maxTaskCount; }
			set { SetProperty("MaxTaskCount", ref _maxTaskCount, value); }
		}

		#endregion

		#region Logging

		[Category("Logging")]
		[Description(LogFileNameDescription)]
		public string LogFileName
		{
			get { return _logFileName; }
			set { SetProperty("LogFileName", ref _logFileName, value); }
		}

		[Description(DefaultLogMethodDescription)]
		[Editor(typeof(FlagEnumUIEditor), typeof(UITypeEditor))]
		[Category("Logging")]
		public LogMethod DefaultLogMethod
		{
			get { return _defaultLogMethod; }
			set { SetProperty("DefaultLogMethod", ref _defaultLogMethod, value); }
		}

		[Description(RemoteLoggerPortDescription)]
		[Category("Logging")]
		public ushort RemoteLoggerPort
		{
			get { return _remoteLoggerPort; }
			set { SetProperty("RemoteLoggerPort", ref _remoteLoggerPort, value); }
		}

		[Category("Logging")]
		[Description(RemoteLoggerAddrDescription)]
		public string RemoteLoggerAddr
		{
			get { return _remoteLoggerAddr; }
			set { SetProperty("RemoteLoggerAddr", ref _remoteLoggerAddr, value); }
		}

		/// <summary>
		/// This setting lives in the Logging region but shows in the grid's Server category and is
		/// saved as Server.TimeInterval. As a ushort it tops out at 65535 seconds.
		/// </summary>
		[Description(TimeIntervalDescription)]
		[Category("Server")]
		public ushort TimeInterval
		{
			get { return _timeInterval; }
			set
			{
				SetProperty("TimeInterval", ref _timeInterval, value);
			}
		}

		/// <summary>
		/// The two rate-limit settings are the only keys written and read under the "Log." prefix
		/// instead of "Server.".
		/// </summary>
		[Description(RatelimitBurstDescription)]
		[Category("Logging")]
		public ushort RatelimitBurst
		{
			get { return _ratelimitBurst; }
			set { SetProperty("RatelimitBurst", ref _ratelimitBurst, value); }
		}

		[Description(RatelimitTimeIntervalDescription)]
		[Category("Logging")]
		public ushort RatelimitTimeInterval
		{
			get { return _ratelimitTimeInterval; }
			set { SetProperty("RatelimitTimeInterval", ref _ratelimitTimeInterval, value); }
		}

		#endregion

		#region State

		[Description(StateTimeIntervalDescription)]
		[Category("Server")]
		public ushort StateTimeInterval
		{
			get { return _stateTimeInterval; }
			set { SetProperty("StateTimeInterval", ref _stateTimeInterval, value); }
		}

		[Category("Server")]
		[Description(StateLoadDescription)]
		public bool StateLoad
		{
			// In text form this is stored as 1 or 0. Load treats 1 as true and any other integer
			// as false.
			get { return _stateLoad; }
			set { SetProperty("StateLoad", ref _stateLoad, value); }
		}

		[Category("Server")]
		[Description(StateFileNameDescription)]
		public string StateFileName
		{
			get { return _stateFileName; }
			set { SetProperty("StateFileName", ref _stateFileName, value); }
		}

		[Category("Server")]
		[Description(StateFilesCountDescription)]
		public ushort StateFilesCount
		{
			get { return _stateFilesCount; }
			set { SetProperty("StateFilesCount", ref _stateFilesCount, value); }
		}

		[Description(StateLogEventFileNameDescription)]
		[Category("Server")]
		public string StateLogEventFileName
		{
			get { return _stateLogEventFileName; }
			set { SetProperty("StateLogEventFileName", ref _stateLogEventFileName, value); }
		}

		[Description(StateLogEventFilesCountDescription)]
		[Category("Server")]
		public ushort StateLogEventFilesCount
		{
			get { return _stateLogEventFilesCount; }
			set { SetProperty("StateLogEventFilesCount", ref _stateLogEventFilesCount, value); }
		}

		[Description(StateLogEventSizeLimitDescription)]
		[Category("Server")]
		public uint StateLogEventSizeLimit
		{
			// Load reads this with uint.Parse, so the text accepts values up to 4294967295. A
			// larger or non-numeric value throws.
			get { return _stateLogEventSizeLimit; }
			set { SetProperty("StateLogEventSizeLimit", ref _stateLogEventSizeLimit, value); }
		}

		#endregion

		#region Connection

		[Category("Server")]
		[Description(ClientConnectionsLimitDescription)]
		public ushort ClientConnectionsLimit
		{
			get { return _clientConnectionsLimit; }
			set { SetProperty("ClientConnectionsLimit", ref _clientConnectionsLimit, value); }
		}

		[Description(AdminConnectionsLimitDescription)]
		[Category("Server")]
		public ushort AdminConnectionsLimit
		{
			get { return _adminConnectionsLimit; }
			set { SetProperty("AdminConnectionsLimit", ref _adminConnectionsLimit, value); }
		}

		#endregion

		#region Database

		[Category("Database")]
		[Description(SqlQueryPatternDescription)]
		public string SqlQueryPattern
		{
			get { return _sqlQueryPattern; }
			set { SetProperty("SqlQueryPattern", ref _sqlQueryPattern, value); }
		}

		[Category("Database")]
		[Description(SqlDeleteQueryPatternDescription)]
		public string SqlDeleteQueryPattern
		{
			get { return _sqlDeleteQueryPattern; }
			set { SetProperty("SqlDeleteQueryPattern", ref _sqlDeleteQueryPattern, value); }
		}

		[Category("Database")]
		[Description(SqlInsertQueryPatternDescription)]
		public string SqlInsertQueryPattern
		{
			get { return _sqlInsertQueryPattern; }
			set { SetProperty("SqlInsertQueryPattern", ref _sqlInsertQueryPattern, value); }
		}

		[Category("Database")]
		[Description(SqlUpdateQueryPatternDescription)]
		public string SqlUpdateQueryPattern
		{
			get { return _sqlUpdateQueryPattern; }
			set { SetProperty("SqlUpdateQueryPattern", ref _sqlUpdateQueryPattern, value); }
		}

		[Description(SqlTemplateColumnNameDescription)]
		[Category("Database")]
		public string SqlTemplateColumnName
		{
			get { return _sqlTemplateColumnName; }
			set { SetProperty("SqlTemplateColumnName", ref _sqlTemplateColumnName, value); }
		}

		[Description(SqlUidColumnNameDescription)]
		[Category("Database")]
		public string SqlUidColumnName
		{
			get { return _sqlUidColumnName; }
			set { SetProperty("SqlUidColumnName", ref _sqlUidColumnName, value); }
		}

		[Description(SqlDriverNameDescription)]
		[Category("Database")]
		public ServerSqlDriver SqlDriverName
		{
			// Save formats this enum directly rather than as an integer. Load matches the member
			// names ODBC and SQLite after lowercasing.
			get { return _sqlDriverName; }
			set { SetProperty("SqlDriverName", ref _sqlDriverName, value); }
		}

		[Category("Database")]
		[Description(SqlDataSourceNameDescription)]
		public string SqlDataSourceName
		{
			get { return _sqlDataSourceName; }
			set { SetProperty("SqlDataSourceName", ref _sqlDataSourceName, value); }
		}

		[Category("Database")]
		[Description(BiographicDataSchemaDescription)]
		public string BiographicDataSchema
		{
			get { return _biographicDataSchema; }
			set { SetProperty("BiographicDataSchema", ref _biographicDataSchema, value); }
		}

		#endregion

		#region Sessions

		[Description(EnableSessionsDescription)]
		[Category("Server")]
		public bool EnableSessions
		{
			// Like StateLoad, this flag is written as 1 only when true and otherwise left to the
			// false default.
			get { return _enableSessions; }
			set { SetProperty("EnableSessions", ref _enableSessions, value); }
		}

		#endregion

		#endregion

		#region Ctors

		/// <summary>
		/// All state comes from the field initializers. Save, Load and SetDefaultDbProperties each
		/// construct an instance through this constructor to get the defaults.
		/// </summary>
		public NServer()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Builds the configuration text one "key = value" line at a time. Some keys are always
		/// written; the rest only when they differ from a fresh instance. The order is fixed:
		/// licensing, listeners, logging, state, connection limits, database, sessions.
		/// </summary>
		public string Save()
		{
			StringBuilder sb = new StringBuilder();

			// Serves only as a reference for the default values, so the comparisons below track
			// the field initializers automatically.
			NServer dflt = new NServer();

			// String comparisons with != are by value. For example, LicenseServer still "/local"
			// produces no line, while "host" produces "Server.LicenseServer = host".
			if (LicensePort != dflt.LicensePort)
			{
				sb.AppendLine("{0} = {1}", "Server.LicensePort", LicensePort);
			}
			if (LicenseServer != dflt.LicenseServer)
			{
				sb.AppendLine("{0} = {1}", "Server.LicenseServer", LicenseServer);
			}

			// The listen ports and addresses are written unconditionally, so they appear even when
			// they equal their defaults.
			sb.AppendLine("{0} = {1}", "Server.ClientListenPort", ClientListenPort);
			sb.AppendLine("{0} = {1}", "Server.ClientListenAddr", ClientListenAddr);
			sb.AppendLine("{0} = {1}", "Server.AdminListenPort", AdminListenPort);
			sb.AppendLine("{0} = {1}", "Server.AdminListenAddr", AdminListenAddr);
			if (MaxTaskCount != dflt.MaxTaskCount)
			{
				sb.AppendLine("{0} = {1}", "Server.MaxTaskCount", MaxTaskCount);
			}

			sb.AppendLine("{0} = {1}", "Server.LogFileName", LogFileName);
			// The int cast emits the numeric value, not the enum name. This matches Load's
			// int.Parse.
			sb.AppendLine("{0} = {1}", "Server.DefaultLogMethod", (int)DefaultLogMethod);
			sb.AppendLine("{0} = {1}", "Server.RemoteLoggerPort", RemoteLoggerPort);
			sb.AppendLine("{0} = {1}", "Server.RemoteLoggerAddr", RemoteLoggerAddr);
			if (TimeInterval != dflt.TimeInterval)
			{
				sb.AppendLine("{0} = {1}", "Server.TimeInterval", TimeInterval);
			}
			if (RatelimitBurst != dflt.RatelimitBurst)
			{
				// The "Log." prefix is required here because Load's switch matches
				// "Log.RatelimitBurst" and "Log.RatelimitTimeInterval" exactly.
				sb.AppendLine("{0} = {1}", "Log.RatelimitBurst", RatelimitBurst);
			}
			if (RatelimitTimeInterval != dflt.RatelimitTimeInterval)
			{
				sb.AppendLine("{0} = {1}", "Log.RatelimitTimeInterval", RatelimitTimeInterval);
			}

			if (StateTimeInterval != dflt.StateTimeInterval)
			{
				sb.AppendLine("{0} = {1}", "Server.StateTimeInterval", StateTimeInterval);
			}
			// The test is on the value itself rather than on a difference from the default. Since
			// the default is false, the effect is the same, and the key is written only as 1.
			if (StateLoad)
			{
				sb.AppendLine("{0} = {1}", "Server.StateLoad", StateLoad ? 1 : 0);
			}
			if (StateFileName != dflt.StateFileName)
			{
				sb.AppendLine("{0} = {1}", "Server.StateFileName", StateFileName);
			}
			if (StateFilesCount != dflt.StateFilesCount)
			{
				sb.AppendLine("{0} = {1}", "Server.StateFilesCount", StateFilesCount);
			}
			if (StateLogEventFileName != dflt.StateLogEventFileName)
			{
				sb.AppendLine("{0} = {1}", "Server.StateLogEventFileName", StateLogEventFileName);
			}
			if (StateLogEventFilesCount != dflt.StateLogEventFilesCount)
			{
				sb.AppendLine("{0} = {1}", "Server.StateLogEventFilesCount", StateLogEventFilesCount);
			}
			if (StateLogEventSizeLimit != dflt.StateLogEventSizeLimit)
			{
				sb.AppendLine("{0} = {1}", "Server.StateLogEventSizeLimit", StateLogEventSizeLimit);
			}

			if (ClientConnectionsLimit != dflt.ClientConnectionsLimit)
			{
				sb.AppendLine("{0} = {1}", "Server.ClientConnectionsLimit", ClientConnectionsLimit);
			}
			if (AdminConnectionsLimit != dflt.AdminConnectionsLimit)
			{
				sb.AppendLine("{0} = {1}", "Server.AdminConnectionsLimit", AdminConnectionsLimit);
			}
			// Each SQL pattern and column name is written only when it differs from its default
			// ("" for patterns, "template" and "dbid" for column names).
			if (SqlQueryPattern != dflt.SqlQueryPattern)
			{
				sb.AppendLine("{0} = {1}", "Server.SqlQueryPattern", SqlQueryPattern);
			}
			if (SqlDeleteQueryPattern != dflt.SqlDeleteQueryPattern)
			{
				sb.AppendLine("{0} = {1}", "Server.SqlDeleteQueryPattern", SqlDeleteQueryPattern);
			}
			if (SqlInsertQueryPattern != dflt.SqlInsertQueryPattern)
			{
				sb.AppendLine("{0} = {1}", "Server.SqlInsertQueryPattern", SqlInsertQueryPattern);
			}
			if (SqlUpdateQueryPattern != dflt.SqlUpdateQueryPattern)
			{
				sb.AppendLine("{0} = {1}", "Server.SqlUpdateQueryPattern", SqlUpdateQueryPattern);
			}
			if (SqlTemplateColumnName != dflt.SqlTemplateColumnName)
			{
				sb.AppendLine("{0} = {1}", "Server.SqlTemplateColumnName", SqlTemplateColumnName);
			}
			if (SqlUidColumnName != dflt.SqlUidColumnName)
			{
				sb.AppendLine("{0} = {1}", "Server.SqlUidColumnName", SqlUidColumnName);
			}
			// These three database keys are always written, whatever their value.
			sb.AppendLine("{0} = {1}", "Server.BiographicDataSchema", BiographicDataSchema);
			// The driver is formatted as an enum value, not cast to int like DefaultLogMethod.
			sb.AppendLine("{0} = {1}", "Server.SqlDriverName", SqlDriverName);
			sb.AppendLine("{0} = {1}", "Server.SqlDataSourceName", SqlDataSourceName);

			// Written only when true. A false value is left out, and Load then keeps the false
			// default.
			if (EnableSessions)
			{
				sb.AppendLine("{0} = {1}", "Server.EnableSessions", EnableSessions ? 1 : 0);
			}

			// The result is never empty, because the listener, logging and database keys above are
			// always appended.
			return sb.ToString();
		}

		/// <summary>
		/// Parses "key = value" lines into a new instance. Numeric keys are parsed with ushort,
		/// uint or int Parse, so a malformed or out-of-range number throws and no instance is
		/// returned. A null array or a null element also throws inside the LINQ projection.
		/// </summary>
		public static NServer Load(string[] lines)
		{
			// Starting from a default instance means any key missing from the input keeps its
			// default. That mirrors Save omitting keys that equal the default.
			NServer result = new NServer();
			string[][] splittedLines = lines
				.Select(x =>
				{
					// A count of 2 splits only at the first '=', so later '=' signs stay in the
					// value. For example, "Server.SqlDataSourceName = DSN=yourdsn;" gives the key
					// "Server.SqlDataSourceName" and the value "DSN=yourdsn;".
					string[] splits = x.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
					// RemoveEmptyEntries drops only truly empty pieces, before trimming. "key = "
					// therefore keeps " " and trims it to "", so a string key is set to empty
					// while a numeric key throws on parsing "".
					return splits.Select(v => v.Trim()).ToArray();
				})
				.ToArray();
			foreach (var splitted in splittedLines)
			{
				// An empty line yields no pieces and is skipped.
				if (splitted.Length == 0 || splitted.Length > 2)
				{
					continue;
				}
				string key = splitted[0];
				string value = splitted.Length == 2 ? splitted[1] : null;
				// Lines without a usable value are ignored. Examples are "key" or "key=", which
				// leave a single piece, and "=5", which leaves only "5" to be taken as the key.
				if (value == null)
				{
					continue;
				}
				// Keys are matched exactly and are case-sensitive. Unknown keys fall through with
				// no default case. If a key repeats, the last line wins because each match
				// overwrites the property.
				switch (key)
				{
				// License
				case "Server.LicensePort":
					// Values above 65535 throw OverflowException and non-numeric text throws
					// FormatException. Either way the exception escapes Load.
					result.LicensePort = ushort.Parse(value);
					break;
				case "Server.LicenseServer":
					result.LicenseServer = value;
					break;

				// Server
				case "Server.ClientListenPort":
					result.ClientListenPort = ushort.Parse(value);
					break;
				case "Server.ClientListenAddr":
					result.ClientListenAddr = value;
					break;
				case "Server.AdminListenPort":
					result.AdminListenPort = ushort.Parse(value);
					break;
				case "Server.AdminListenAddr":
					result.AdminListenAddr = value;
					break;
				case "Server.MaxTaskCount":
					result.MaxTaskCount = ushort.Parse(value);
					break;

				// Log
				case "Server.LogFileName":
					result.LogFileName = value;
					break;
				case "Server.DefaultLogMethod":
					// Any integer is accepted and cast, even one that matches no named LogMethod
					// value.
					result.DefaultLogMethod = (LogMethod)int.Parse(value);
					break;
				case "Server.RemoteLoggerPort":
					result.RemoteLoggerPort = ushort.Parse(value);
					break;
				case "Server.RemoteLoggerAddr":
					result.RemoteLoggerAddr = value;
					break;
				case "Server.TimeInterval":
					result.TimeInterval = ushort.Parse(value);
					break;
				case "Log.RatelimitBurst":
					result.RatelimitBurst = ushort.Parse(value);
					break;
				case "Log.RatelimitTimeInterval":
					result.RatelimitTimeInterval = ushort.Parse(value);
					break;

				// state
				case "Server.StateTimeInterval":
					result.StateTimeInterval = ushort.Parse(value);
					break;
				case "Server.StateLoad":
					// Only exactly 1 turns the flag on. "0" or "2" gives false, and text such as
					// "true" throws.
					result.StateLoad = int.Parse(value) == 1;
					break;
				case "Server.StateFileName":
					result.StateFileName = value;
					break;
				case "Server.StateFilesCount":
					result.StateFilesCount = ushort.Parse(value);
					break;
				case "Server.StateLogEventFileName":
					result.StateLogEventFileName = value;
					break;
				case "Server.StateLogEventFilesCount":
					result.StateLogEventFilesCount = ushort.Parse(value);
					break;
				case "Server.StateLogEventSizeLimit":
					result.StateLogEventSizeLimit = uint.Parse(value);
					break;

				// connection
				case "Server.ClientConnectionsLimit":
					result.ClientConnectionsLimit = ushort.Parse(value);
					break;
				case "Server.AdminConnectionsLimit":
					result.AdminConnectionsLimit = ushort.Parse(value);
					break;

				// database
				case "Server.SqlQueryPattern":
					result.SqlQueryPattern = value;
					break;
				case "Server.SqlDeleteQueryPattern":
					result.SqlDeleteQueryPattern = value;
					break;
				case "Server.SqlInsertQueryPattern":
					result.SqlInsertQueryPattern = value;
					break;
				case "Server.SqlUpdateQueryPattern":
					result.SqlUpdateQueryPattern = value;
					break;
				case "Server.SqlTemplateColumnName":
					result.SqlTemplateColumnName = value;
					break;
				case "Server.SqlUidColumnName":
					result.SqlUidColumnName = value;
					break;
				case "Server.BiographicDataSchema":
					result.BiographicDataSchema = value;
					break;
				case "Server.SqlDriverName":
					// Only the value is lowercased, not the key. Unrecognised driver text leaves
					// the current driver, which is the SQLite default.
					switch (value.ToLower())
					{
					case "odbc":
						result.SqlDriverName = ServerSqlDriver.ODBC;
						break;
					case "sqlite":
						result.SqlDriverName = ServerSqlDriver.SQLite;
						break;
					}
					break;
				case "Server.SqlDataSourceName":
					result.SqlDataSourceName = value;
					break;

				// sessions
				case "Server.EnableSessions":
					// Same rule as StateLoad: 1 means true, any other integer means false, and
					// non-numeric text throws.
					result.EnableSessions = int.Parse(value) == 1;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Resets every database property to its default, except that ODBC gets a placeholder
		/// connection string instead of the SQLite file name. All assignments go through the
		/// property setters, so each passes through SetProperty.
		/// </summary>
		public void SetDefaultDbProperties(ServerSqlDriver driver)
		{
			bool isODBC = driver == ServerSqlDriver.ODBC;

			// The default values are taken from a new instance, so this stays in step with the
			// field initializers.
			NServer dflt = new NServer();
			SqlQueryPattern = dflt.SqlQueryPattern;
			SqlDeleteQueryPattern = dflt.SqlDeleteQueryPattern;
			SqlInsertQueryPattern = dflt.SqlInsertQueryPattern;
			SqlUpdateQueryPattern = dflt.SqlUpdateQueryPattern;
			SqlTemplateColumnName = dflt.SqlTemplateColumnName;
			BiographicDataSchema = dflt.BiographicDataSchema;
			SqlUidColumnName = dflt.SqlUidColumnName;
			// For ODBC this sets the literal placeholder "DSN=yourdsn;". Every other driver gets
			// the default "NServer.db".
			SqlDataSourceName = isODBC ? "DSN=yourdsn;" : dflt.SqlDataSourceName;
			// The driver is assigned after the data source, so the driver and its data source both
			// refer to the chosen driver once the method returns.
			SqlDriverName = driver;
		}

		#endregion
	}
}

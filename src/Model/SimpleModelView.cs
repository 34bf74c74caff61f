/*
 * Holds the configuration items of one executable (a cluster server, possibly with a broadcast
 * node, a cluster node, or an NServer), reads them from and writes them to a .conf file under the
 * application folder, and launches that executable. Load clears the item collection, parses the
 * file into new items and resets HasChanges; after that, item property changes set HasChanges and
 * raise RefreshSelected, and toggling a server's broadcast flag adds or removes the node item.
 * Save writes the items back and clears HasChanges, and Run refuses to start while unsaved changes
 * remain. Default and DefaultProperty reset values by copying them from freshly constructed
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using Neurotec.ClusterConfigurator.Properties;
using Neurotec.ClusterConfigurator.ComponentModel;

namespace Neurotec.ClusterConfigurator.Model
{
    /// <summary>
    /// Save and Run choose the file and the executable from the first Server, Node or NServer found
    /// in _allItems, in that order of priority.
    /// </summary>
    public class SimpleModelView : PropertyNotificationImplementation
    {
        private bool _hasChanges;
        private bool _canDefaultServerDb;

        /// <summary>
        /// Master list of loaded items; its CollectionChanged handler keeps each added item's
        /// PropertyChanged wired to OnItemPropertyChanged, so edits to any item flow back into
        /// HasChanges.
        /// </summary>
        private ObservableCollection<ModelItem> _allItems;

        private ModelItem[] _selectedItems;
        /// <summary>
        /// Raised after every item property change, once HasChanges and any node addition or
        /// removal are done, with this view as sender.
        /// </summary>
        public event EventHandler RefreshSelected;

        public IEnumerable<ModelItem> SelectedItems
        {
            get { return _selectedItems; }
            private set
            {
                // ToArray copies the sequence, so passing _allItems stores a snapshot that later
                // additions or removals do not alter, and each assignment hands SetProperty a new
                // array instance; null passes through unchanged.
                ModelItem[] val = value != null ? value.ToArray() : null;
                SetProperty("SelectedItems", ref _selectedItems, val);
            }
        }

        /// <summary>
        /// Set by any item property change and cleared only by Load and a completed Save; Run
        /// throws while it is true.
        /// </summary>
        public bool HasChanges
        {
            get { return _hasChanges; }
            private set { SetProperty("HasChanges", ref _hasChanges, value); }
        }

        /// <summary>
        /// Computed once in Load: true when a Server or NServer was loaded, so a ClusterNode load
        /// leaves it false and DefaultServerDb then throws.
        /// </summary>
        public bool CanDefaultServerDb
        {
            get { return _canDefaultServerDb; }
            private set { SetProperty("CanDefaultServerDb", ref _canDefaultServerDb, value); }
        }

        #region Ctor

        public SimpleModelView()
        {
            _allItems = new ObservableCollection<ModelItem>();
            // Subscribing here, before any item exists, means every item later added through
            // _allItems, including those from Load and the broadcast Node, gets its
            // PropertyChanged hooked.
            _allItems.CollectionChanged += OnItemsCollectionChanged;
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Only Add and Remove are acted on: added items are subscribed and removed ones
        /// unsubscribed, so a removed broadcast Node no longer marks the view changed.
        /// </summary>
        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            #region Handle item creation and removal from list

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ModelItem x in e.NewItems.OfType<ModelItem>())
                {
                    x.PropertyChanged += OnItemPropertyChanged;
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ModelItem x in e.OldItems.OfType<ModelItem>())
                {
                    //Handle on deleting events
                    x.PropertyChanged -= OnItemPropertyChanged;
                }
            }
            #endregion
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property of any tracked item counts as an edit, including values set through
            // Default and DefaultProperty when their setters raise PropertyChanged.
            HasChanges = true;

            #region

            //If broadcast checkbox on server was checked, add node to item sor editing
            if (sender is Server && e.PropertyName == "BroadcastConfig")
            {
                Server server = sender as Server;
                if (server.BroadcastConfig)
                {
                    // Turning BroadcastConfig on adds a default Node; Add raises
                    // CollectionChanged, which hooks the node before SelectedItems is refreshed to
                    // a snapshot of every item, the new node included.
                    Node node = new Node();
                    _allItems.Add(node);

                    SelectedItems = _allItems;
                }
                else
                {
                    //If node somewhere exists we need to remove it
                    foreach (var node in _allItems.Where(x => x is Node).ToArray())
                    {
                        // Removal runs over a ToArray copy of the Node items, since changing
                        // _allItems during its own live enumeration would throw; each removal also
                        // unhooks the node.
                        _allItems.Remove(node);
                    }

                    SelectedItems = _allItems;
                }
            }
            #endregion

            if (RefreshSelected != null)
                RefreshSelected(this, EventArgs.Empty);
        }

        #endregion

        #region Save / Load

        /// <summary>
        /// Writes one file, &lt;app&gt;/&lt;exe&gt;/&lt;exe&gt;.conf, for the highest-priority item
        /// kind present: a server with a node gets a single merged file, while a node alone or an
        /// NServer gets its own text. With no Server, Node or NServer, exe stays null and
        /// Path.Combine throws ArgumentNullException before anything is written, leaving HasChanges
        /// true.
        /// </summary>
        public void Save()
        {
            Server server = _allItems.FirstOrDefault(x => x is Server) as Server;
            NServer nsrv = _allItems.FirstOrDefault(x => x is NServer) as NServer;
            Node node = _allItems.FirstOrDefault(x => x is Node) as Node;

            string curApp = Utilities.GetCurrentApplicationLocation();
            string exe = null;

            if (server != null) exe = "NClusterServer";
            else if (node != null) exe = "NClusterNode";
            else if (nsrv != null) exe = "NServer";

            // For example, an application location of C:\App and exe NClusterServer give
            // C:\App\NClusterServer\NClusterServer.conf; ChangeExtension appends .conf because the
            // name has no extension.
            string exePath = Path.Combine(curApp, exe);
            exePath = Path.Combine(exePath, exe);
            exePath = Path.ChangeExtension(exePath, ".conf");

            //If server exists, generate server config.
            if (server != null)
            {
                string serverConfig = ModelView.GenerateConfig(server);

                //If server and nude exist and broadcast is enabled, merge it with same file.
                if (node != null)
                {
                    var nodeConfig = ModelView.GenerateConfig(node);
                    // Listing CRLF before LF makes Windows line ends split without leaving a stray
                    // carriage return, and StringSplitOptions.None keeps blank lines, which
                    // AppendLine writes back as empty lines.
                    string[] splitted = nodeConfig.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    StringBuilder sb = new StringBuilder();
                    sb.Append(serverConfig);

                    foreach (string item in splitted)
                    {
                        // Drops the node's own broadcast flag line from the merged file; the match
                        // needs the space before '=', so "Node.BroadcastConfigPort = 5000" is
                        // still kept.
                        if (!item.StartsWith("Node.BroadcastConfig ="))
                            sb.AppendLine(item);
                    }
                    serverConfig = sb.ToString();
                }

                File.WriteAllText(exePath, serverConfig);
            }
            //Only for cluster.
            else if (node != null)
            {
                string nodeConfig = ModelView.GenerateConfig(node);
                File.WriteAllText(exePath, nodeConfig);
            }
            else if (nsrv != null)
            {
                string nServerConfig = nsrv.Save();
                File.WriteAllText(exePath, nServerConfig);
            }

            // Cleared only after the write, so a failed write leaves HasChanges true.
            HasChanges = false;
        }

        /// <summary>
        /// Replaces the current items with those parsed from the chosen executable's .conf file,
        /// using the same path rule as Save. The collection is cleared first, so a missing file or
        /// a bad number throws with the view left empty.
        /// </summary>
        public void Load(ModelItemType type)
        {
            _allItems.Clear();
            string curApp = Utilities.GetCurrentApplicationLocation();

            string exe = null;

            switch (type)
            {
                case ModelItemType.ClusterServer:
                    exe = "NClusterServer";
                    break;
                case ModelItemType.ClusterNode:
                    exe = "NClusterNode";
                    break;
                case ModelItemType.Server:
                    exe = "NServer";
                    break;
                default:
                    throw new NotSupportedException();
            }

            string exePath = Path.Combine(curApp, exe);
            exePath = Path.Combine(exePath, exe);
            exePath = Path.ChangeExtension(exePath, ".conf");

            var lines = File.ReadAllLines(exePath);
            // ReadConfig is a lazy iterator, so ToArray runs it once; enumerating it twice would
            // parse again and build new objects, and SelectedItems would then not refer to the
            // items added to _allItems.
            var items = ReadConfig(type, lines).ToArray();
            foreach (var item in items)
            {
                _allItems.Add(item);
            }


            // Reset here because a load discards any earlier unsaved edits along with the old
            // items.
            HasChanges = false;

            CanDefaultServerDb = _allItems.Exist(x => x is Server || x is NServer);
            SelectedItems = items;
        }

        #region Read configs

        /// <summary>
        /// For a cluster server file the same lines are parsed twice: once as server settings and,
        /// when Server.BroadcastConfig is 1, again as node settings, with the node yielded ahead of
        /// the server. ClusterNode and Server yield one item each, and each parser ignores keys it
        /// does not know.
        /// </summary>
        private IEnumerable<ModelItem> ReadConfig(ModelItemType type, string[] lines)
        {
            switch (type)
            {
                case ModelItemType.ClusterServer: //Server config
                    Server server = ReadServerConfig(lines);
                    if (server.BroadcastConfig)
                    {
                        Node node = ReadNodeConfig(lines);
                        yield return node;
                    }
                    yield return server;
                    break;
                case ModelItemType.ClusterNode:  //node config
                    Node nodeConfig = ReadNodeConfig(lines);
                    yield return nodeConfig;
                    break;
                case ModelItemType.Server: //Server config
                    yield return ReadNServerConfig(lines);
                    break;
            }
        }

        /// <summary>
        /// Parses Node.* keys into a fresh Node, leaving properties whose keys are absent at the
        /// values the Node constructor gives. A value that is not an integer where one is parsed
        /// throws FormatException and aborts the whole read.
        /// </summary>
        private Node ReadNodeConfig(string[] lines)
        {
            Node node = new Node();

            string[][] replaced = lines
                .Select(x =>
                {
                    // Splits on every '=' and drops only empty pieces, then trims: "
                    // Node.ServerPort = 5000 " becomes ["Node.ServerPort", "5000"], a blank line
                    // becomes an empty array, and "Node.LogFileName = " keeps a whitespace piece
                    // that trims to an empty value, which text keys store and int.Parse rejects.
                    string[] sp = x.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    return sp.Select(v => v.Trim()).ToArray();
                }).ToArray();


            foreach (string[] keyPair in replaced)
            {
                if (keyPair.Length == 0)
                    continue;

                // Because this split has no count limit, a value that itself contains '=' gives
                // three or more pieces and the whole line is skipped.
                if (keyPair.Length > 2)
                    continue;

                string key = keyPair[0];
                string value = keyPair.Length == 2 ? keyPair[1] : null;

                // A key with no '=' or with nothing at all after it gives one piece and is
                // skipped.
                if (value == null)
                    continue;

                switch (key)
                {
                    #region Node

                    case "Node.ServerAddr":
                        node.ServerAddress = value;
                        break;
                    case "Node.ServerPort":
                        node.ServerPort = int.Parse(value);
                        break;
                    case "Node.MonitorAddr":
                        node.MonitorListenAddr = value;
                        break;
                    case "Node.MonitorPort":
                        node.MonitorListenPort = int.Parse(value);
                        break;
                    case "Node.LogFileName":
                        node.LogFileName = value;
                        break;
                    case "Node.DefaultLogDest":
                        // Casting an int to the enum does not check it against the defined
                        // members, so any integer is accepted.
                        node.LogMethod = (LogMethod)int.Parse(value);
                        break;
                    case "Node.RemoteLoggerAddr":
                        node.RemoteLoggerAddr = value;
                        break;
                    case "Node.RemoteLoggerPort":
                        node.RemoteLoggerPort = Int32.Parse(value);
                        break;
                    case "Node.BroadcastConfig":
                        // Flags are true only for the value 1; 0, 2 or any other integer gives
                        // false.
                        node.BroadcastConfig = int.Parse(value) == 1;
                        break;
                    case "Node.BroadcastConfigPort":
                        node.BroadcastConfigPort = Int32.Parse(value);
                        break;
                    case "Node.BroadcastAddr":
                        node.BroadcastAddr = value;
                        break;
                    case "Node.BroadcastServerGroup":
                        node.BroadcastServerGroup = value;
                        break;
                    case "Node.LicenseServer":
                        node.LicenseServer = value;
                        break;
                    case "Node.LicensePort":
                        node.LicensePort = int.Parse(value);
                        break;
                    case "Node.LoggingLevel":
                        node.LogLevel = (LoggingLevel)int.Parse(value);
                        break;
                    case "Node.EnableReconnectionLoop":
                        node.EnableReconnectionLoop = int.Parse(value) == 1;
                        break;
                    #endregion
                }
            }
            return node;
        }

        private Server ReadServerConfig(string[] lines)
        {
            Server server = new Server();

            string[][] replaced = lines
                .Select(x =>
                {
                    // The count of 2 splits at the first '=' only, so "Server.LogFileName =
                    // a=b.log" keeps "a=b.log" as the value instead of the line being skipped as
                    // in the node parser; blank and keyless lines are handled as there.
                    string[] sp = x.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    return sp.Select(v => v.Trim()).ToArray();
                }).ToArray();


            foreach (string[] keyPair in replaced)
            {
                if (keyPair.Length == 0)
                    continue;

                if (keyPair.Length > 2)
                    continue;

                string key = keyPair[0];
                string value = keyPair.Length == 2 ? keyPair[1] : null;

                if (value == null)
                    continue;

                switch (key)
                {
                    #region Server

                    case "Server.ClientListenAddr":
                        server.ClientListenAddr = value;
                        break;
                    case "Server.ClientListenPort":
                        server.ClientListenPort = int.Parse(value);
                        break;
                    case "Server.AdminListenAddr":
                        server.AdminListenAddr = value;
                        break;
                    case "Server.AdminListenPort":
                        server.AdminListenPort = int.Parse(value);
                        break;
                    case "Server.JoinListenAddr":
                        server.JoinListenAddr = value;
                        break;
                    case "Server.JoinListenPort":
                        server.JoinListenPort = Int32.Parse(value);
                        break;
                    case "Server.MonitorListenAddr":
                        server.MonitorListenAddr = value;
                        break;
                    case "Server.MonitorListenPort":
                        server.MonitorListenPort = Int32.Parse(value);
                        break;
                    case "Server.LogFileName":
                        server.LogFileName = value;
                        break;
                    case "Server.DefaultLogMethod":
                        server.LogMethod = (LogMethod)Int32.Parse(value);
                        break;
                    case "Server.RemoteLoggerAddr":
                        server.RemoteLoggerAddr = value;
                        break;
                    case "Server.RemoteLoggerPort":
                        server.RemoteLoggerPort = Int32.Parse(value);
                        break;
                    case "Server.BroadcastConfig":
                        server.BroadcastConfig = int.Parse(value) == 1;
                        break;
                    case "Server.BroadcastConfigPort":
                        server.BroadcastConfigPort = int.Parse(value);
                        break;
                    case "Server.BroadcastServerGroup":
                        server.BroadcastServerGroup = value;
                        break;
                    case "Server.SecondaryMode":
                        server.SecondaryMode = int.Parse(value) == 1;
                        break;
                    case "Server.SecondaryAddress":
                        server.SecondaryAddress = value;
                        break;
                    case "Server.SecondaryConnectToAddress":
                        server.SecondaryConnectToAddress = value;
                        break;
                    case "Server.SecondaryConnectToPort":
                        server.SecondaryConnectToPort = int.Parse(value);
                        break;
                    case "Server.ParallelMode":
                        server.ParallelMode = int.Parse(value) == 1;
                        break;
                    case "Server.ParallelAddress":
                        server.ParallelAddress = value;
                        break;
                    case "Server.ParallelConnectToAddress":
                        server.ParallelConnectToAddr = value;
                        break;
                    case "Server.ParallelConnectToPort":
                        server.ParallelConnectToPort = Int32.Parse(value);
                        break;
                    case "Server.ParallelDatabaseID":
                        server.ParallelDatabaseId = Int32.Parse(value);
                        break;
                    case "Server.ParallelConnectionAttemptsCount":
                        server.ParallelConnectionAttemptCount = Int32.Parse(value);
                        break;
                    case "Server.LicensePort":
                        server.LicensePort = Int32.Parse(value);
                        break;
                    case "Server.LicenseServer":
                        server.LicenseServer = value;
                        break;
                    case "Server.TimeInterval":
                        server.TimeInterval = Int32.Parse(value);
                        break;
                    // Log.* rate limit keys are stored on the server item as well.
                    case "Log.RatelimitBurst":
                        server.RatelimitBurst = Int32.Parse(value);
                        break;
                    case "Log.RatelimitTimeInterval":
                        server.RatelimitTimeInterval = Int32.Parse(value);
                        break;
                    case "Server.StateTimeInterval":
                        server.StateTimeInterval = Int32.Parse(value);
                        break;
                    case "Server.StateLoad":
                        server.StateLoad = int.Parse(value) == 1;
                        break;
                    case "Server.StateFileName":
                        server.StateFileName = value;
                        break;
                    case "Server.StateFilesCount":
                        server.StateFileCount = Int32.Parse(value);
                        break;
                    case "Server.StateLogEventFileName":
                        server.StateLogEventName = value;
                        break;
                    case "Server.StateLogEventFilesCount":
                        server.StateLogEventFileCount = Int32.Parse(value);
                        break;
                    case "Server.StateLogEventSizeLimit":
                        server.StateLogEventSizeLimit = Int32.Parse(value);
                        break;
                    case "Server.ClientConnectionsLimit":
                        server.ClientConnectionLimit = Int32.Parse(value);
                        break;
                    case "Server.AdminConnectionsLimit":
                        server.AdminConnectionsLimit = Int32.Parse(value);
                        break;
                    case "Server.NodeCount":
                        server.NodeCount = Int32.Parse(value);
                        break;
                    case "Server.SpareCount":
                        server.SpareCount = Int32.Parse(value);
                        break;
                    case "Server.NodeCheckInterval":
                        server.NodeCheckInterval = Int32.Parse(value);
                        break;
                    case "Server.MaxTaskCount":
                        server.MaxTaskCount = Int32.Parse(value);
                        break;
                    #endregion
                }
            }
            return server;
        }

        private NServer ReadNServerConfig(string[] lines)
        {
            return NServer.Load(lines);
        }

        #endregion
        #endregion

        #region Actions

        /// <summary>
        /// Starts the executable for the highest-priority item kind, only once the configuration
        /// has been saved, by switching the process working directory to &lt;app&gt;/&lt;exe&gt;
        /// and launching &lt;exe&gt;.exe by relative name.
        /// </summary>
        public void Run()
        {
            if (HasChanges)
                throw new InvalidOperationException();
            Server server = _allItems.FirstOrDefault(x => x is Server) as Server;
            Node node = _allItems.FirstOrDefault(x => x is Node) as Node;
            NServer nsrv = _allItems.FirstOrDefault(x => x is NServer) as NServer;
            string curApp = Utilities.GetCurrentApplicationLocation();

            try
            {
                string exeName = null;
                if (server != null)
                    exeName = "NClusterServer";
                else if (node != null)
                    exeName = "NClusterNode";
                else if (nsrv != null)
                    exeName = "NServer";

                string newPath = Path.Combine(curApp, exeName);
                // The child process inherits this working directory, so it runs from its own
                // folder; the directory is process-wide, so other threads see the change until the
                // finally block.
                Directory.SetCurrentDirectory(newPath);
                Process.Start(Path.ChangeExtension(exeName, ".exe"));

            }
            finally
            {
                // Restores the application location rather than whatever directory was current
                // before the call, and also runs when Path.Combine throws because no item was
                // found.
                Directory.SetCurrentDirectory(curApp);
            }
        }

        /// <summary>
        /// Resets every item in place: each gets the values of a fresh instance of its own type,
        /// made with its public parameterless constructor, for every public readable and writable
        /// property except Database. Items keep their identity, so selections and event hooks
        /// remain.
        /// </summary>
        public void Default()
        {
            // The loop walks a copy because a setter that raises PropertyChanged runs
            // OnItemPropertyChanged, and a server's BroadcastConfig returning to its default can
            // add or remove a Node from _allItems.
            foreach (var item in _allItems.ToArray())
            {
                var type = item.GetType();
                var newInstance = Activator.CreateInstance(type);

                var props = type.GetProperties();
                foreach (var propInfo in props)
                {
                    if (propInfo.CanRead && propInfo.CanWrite && propInfo.Name != "Database")
                    {
                        propInfo.SetValue(item, propInfo.GetValue(newInstance, null), null);
                    }
                }
            }
        }

        /// <summary>
        /// Resets one property to the value a fresh instance of the item's type holds. propertyName
        /// is matched first to the property name, then to a single DisplayName attribute, so either
        /// the code name or its display text resolves to the same property; a property lacking a
        /// getter or setter is left unchanged without error.
        /// </summary>
        public void DefaultProperty(ModelItem item, string propertyName)
        {
            var type = item.GetType();
            var newInstance = Activator.CreateInstance(type);

            var props = type.GetProperties();
            var prop = props.FirstOrDefault(x => x.Name == propertyName);
            if (prop == null)
            {
                foreach (var property in props)
                {
                    var attributes = (DisplayNameAttribute[])property.GetCustomAttributes(typeof(DisplayNameAttribute), true);
                    if (attributes != null && attributes.Length == 1)
                    {
                        var displayName = attributes.First();
                        if (displayName.DisplayName == propertyName)
                        {
                            prop = property;
                            break;
                        }
                    }
                }
            }

            // A name that matches nothing, null included, is rejected here before prop is
            // dereferenced.
            if (prop == null)
                throw new ArgumentException();

            if (!prop.CanWrite || !prop.CanRead)
                return;

            prop.SetValue(item, prop.GetValue(newInstance, null), null);
        }

        /// <summary>
        /// Allowed only after a load that found a Server or NServer, else throws; only an NServer
        /// receives the driver's database defaults, so after a cluster server load the call passes
        /// the check and changes nothing.
        /// </summary>
        public void DefaultServerDb(ServerSqlDriver driver)
        {
            if (!CanDefaultServerDb)
                throw new InvalidOperationException();

            NServer nsrv = _allItems.FirstOrDefault(x => x is NServer) as NServer;

            if (nsrv != null)
                nsrv.SetDefaultDbProperties(driver);
        }

        #endregion
    }
}

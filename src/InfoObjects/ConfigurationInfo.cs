/*
 * Holds the configuration model of clusters, machines and databases, reached through the lazily
 * created Instance. Adding an entry hooks its change events back into this object, which turns
 * them into ModelChanged notifications and pushes parallel address and admin-port changes to the
 * parallel primaries that connect to the changed server. An accelerator machine in clustered or
 * parallel mode gets a generated cluster with one node group, whose count and spare flag
 * RefreshAcceleratorNodes copies back from the machine. Query methods walk the clusters and use
 * Tactic connectivity checks to collect servers, node groups, opened ports and per-accelerator
 * configurations.
 */
using System.Collections.Generic;
using System.Linq;
using Neurotec.ClusterConfigurator.Manipulation;
using System.Windows.Forms;
using System.ComponentModel;

namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class ConfigurationInfo
	{
		private ClusterConfigurationInfoCollection _clusters = new ClusterConfigurationInfoCollection();
		private MachineInfoCollection _machines = new MachineInfoCollection();
		private DatabaseInfoCollection _databases = new DatabaseInfoCollection();
		/// <summary>
		/// Supplies per-machine node counts for each node group. It is built in the constructor
		/// from this model and subscribed there, so its changes also raise ModelChanged.
		/// </summary>
		private NodeDistribution _nodeDistributionInfo;

		public ClusterConfigurationInfoCollection Clusters { get { return _clusters; } }
		public MachineInfoCollection Machines { get { return _machines; } }
		public DatabaseInfoCollection Databases { get { return _databases; } }

		private static ConfigurationInfo _instance;

		private ConfigurationInfo()
		{
			_nodeDistributionInfo = new NodeDistribution(this);
			_nodeDistributionInfo.NodeDistributionChanged += new NodeDistribution.NodeDistributionChangedDelegate(_nodeDistributionInfo_NodeDistributionChanged);
		}

		void _nodeDistributionInfo_NodeDistributionChanged(NodeDistribution distribution)
		{
			NotifyModelChanged();
		}

		/// <summary>
		/// Created on the first read and returned on every later one; the private constructor
		/// leaves this as the only way to obtain the model, which InfoCollection also uses to
		/// forward item property changes.
		/// </summary>
		public static ConfigurationInfo Instance
		{
			get
			{
				if (_instance == null)
					_instance = new ConfigurationInfo();
				return _instance;
			}
		}

		/// <summary>
		/// Registers a cluster around the given primary server, makes sure a machine exists at its
		/// address and shares or registers its database. It then hooks the server's events so that
		/// later edits reach ModelChanged and the other parallel primaries.
		/// </summary>
		public ClusterInfo AddNewCluster(ServerInfo primaryServer)
		{
			ClusterInfo clusterConfigurationInfo = new ClusterInfo(primaryServer);

			primaryServer.SetNodeCollection(clusterConfigurationInfo.NodeGroups);

			_clusters.Add(clusterConfigurationInfo);

			// The lookup compares addresses exactly. The accelerator paths add their machine
			// before reaching this point, so it is found here and no plain MachineInfo is added
			// for the same address.
			MachineInfo machine = _machines.GetMachine(primaryServer);
			if (machine == null)
				AddNewMachine(primaryServer.DeploymentAddress);

			// Databases match on address, database name, module and port but not on user or
			// password. A match replaces the server's DBInfo with the registered instance. An
			// accelerator-built server without a match takes the else branch and is assigned that
			// null result.
			ServerDatabaseInfo refDb = _databases.GetServerDatabaseByPrototype(primaryServer.DBInfo);
			if (refDb == null && !primaryServer.IsFromAccelerator)
				AddNewServerDatabase(primaryServer.DBInfo);
			else
				primaryServer.DBInfo = refDb;

			primaryServer.RefreshRelatedObjects += new Info.RefreshRelatedObjectsDelegate(primaryServer_RefreshRelatedObjects);
			primaryServer.ParallelAddressChanged += new ServerInfo.ParallelAddressChangedDelegate(primaryServer_ParallelAddressChanged);
			primaryServer.AdminPortChanged += new ServerInfo.AdminPortChangedDelegate(primaryServer_AdminPortChanged);
			return clusterConfigurationInfo;
		}

		/// <summary>
		/// Copies the changed admin port to every parallel primary whose connect-to address equals
		/// this server's parallel address. For example, if server S has parallel address X and its
		/// admin port becomes P, each parallel primary connecting to X gets port P.
		/// </summary>
		void primaryServer_AdminPortChanged(ServerInfo server)
		{
			foreach (ClusterInfo cluster in _clusters)
			{
				if (cluster.PrimaryServer.IsParallel && cluster.PrimaryServer.ParallelConnectToAddress == server.ParallelAddress)
				{
					cluster.PrimaryServer.SetParallelConnectionPort(server.AdminListenPort);
				}
			}
		}

		/// <summary>
		/// Matches on the old address, so parallel primaries that still point at the previous
		/// address are moved to the server's new one.
		/// </summary>
		void primaryServer_ParallelAddressChanged(ServerInfo server, string oldAddress)
		{
			foreach (ClusterInfo cluster in _clusters)
			{
				if (cluster.PrimaryServer.IsParallel && cluster.PrimaryServer.ParallelConnectToAddress == oldAddress)
				{
					cluster.PrimaryServer.SetParallelConnectionAddress(server.ParallelAddress);
				}
			}
		}

		void primaryServer_RefreshRelatedObjects(Info info)
		{
			NotifyModelChanged();
		}

		public ServerDatabaseInfo AddNewServerDatabase(ServerDatabaseInfo database)
		{
			_databases.Add(database);
			NotifyModelChanged();
			return database;
		}

		public NodeDatabaseInfo AddNewNodeDatabase(NodeDatabaseInfo database)
		{
			_databases.Add(database);
			NotifyModelChanged();
			return database;
		}

		public MachineInfo AddNewMachine(string address)
		{
			MachineInfo machine = new MachineInfo(address);
			return AddNewMachine(machine);
		}

		public AcceleratorMachineInfo AddNewAcceleratorMachine(string address)
		{
			AcceleratorMachineInfo machine = new AcceleratorMachineInfo(address);
			return AddNewAcceleratorMachine(machine);
		}

		/// <summary>
		/// Assigned as CanChangeAddress and returns false to refuse the change. The match is exact
		/// and case-sensitive and includes the machine being edited, so re-entering its current
		/// address is refused as well.
		/// </summary>
		private bool machine_addressChanging(MachineInfo machine, string newAddress)
		{
			foreach (MachineInfo item in Instance.Machines)
			{
				if (item.DeploymentAddress == newAddress)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Raises ModelChanged once the machine is stored and its address hooks are in place.
		/// </summary>
		public MachineInfo AddNewMachine(MachineInfo machine)
		{
			_machines.Add(machine);
			machine.DeploymentAddressChanged += new Info.DeploymentAddressChangedDelegate(machine_DeploymentAddressChanged);
			machine.CanChangeAddress = machine_addressChanging;
			NotifyModelChanged();
			return machine;
		}

		/// <summary>
		/// For each cluster built from an accelerator, reads each node group's first deployment
		/// machine as an AcceleratorMachineInfo and copies its spare flag and node count into the
		/// group.
		/// </summary>
		public void RefreshAcceleratorNodes()
		{
			foreach (ClusterInfo cluster in Clusters)
			{
				if (cluster.PrimaryServer.IsFromAccelerator)
				{
					foreach (NodeGroupInfo nodeGroup in cluster.NodeGroups)
					{
						AcceleratorMachineInfo info = nodeGroup.DeploymentMachines[0] as AcceleratorMachineInfo;
                        nodeGroup.SetSpare(info.SpareNodes);
						nodeGroup.NodeCount = info.NodeCount;
					}
				}
			}
		}

		/// <summary>
		/// Only clustered and parallel modes create anything. The generated server is flagged
		/// IsFromAccelerator and placed at the machine's address, so AddNewCluster registers no
		/// database for it unless a matching one already exists.
		/// </summary>
		private void AddAcceleratorInstance(AcceleratorMachineInfo accelerator, ServerInfo primaryServer)
		{
			if (accelerator.ServerMode == AcceleratorMachineInfo.AcceleratorServerMode.Clustered || accelerator.ServerMode == AcceleratorMachineInfo.AcceleratorServerMode.Parallel)
			{
				ServerInfo acceleratorServerInfo = new ServerInfo();
				acceleratorServerInfo.IsFromAccelerator = true;
				acceleratorServerInfo.SetDeploymentAddress(accelerator.DeploymentAddress);
				ClusterInfo newCluster = AddNewCluster(acceleratorServerInfo);

				// The one node group holds one node on the generated server, and its deployment
				// machine is the accelerator itself, which RefreshAcceleratorNodes later reads
				// back.
				NodeGroupInfo newNodeGroup = new NodeGroupInfo(new NodeInfo(acceleratorServerInfo, false));
                newNodeGroup.NodeCount = accelerator.NodeCount;
				newNodeGroup.DeploymentMachines.Add(accelerator);
				newNodeGroup.SetSpare(accelerator.SpareNodes);
				newCluster.NodeGroups.Add(newNodeGroup);

				RefreshAcceleratorNodes();
			}
		}

		private void AddAcceleratorInstance(AcceleratorMachineInfo accelerator)
		{
			AddAcceleratorInstance(accelerator, null);
		}

		public AcceleratorMachineInfo AddNewSecondaryAcceleratorMachine(AcceleratorMachineInfo machine, ServerInfo primaryServer)
		{
			// The machine is added to _machines before AddAcceleratorInstance runs, so the
			// AddNewCluster call inside it finds this machine by address.
			_machines.Add(machine);
			machine.DeploymentAddressChanged += new Info.DeploymentAddressChangedDelegate(machine_DeploymentAddressChanged);
			machine.CanChangeAddress = machine_addressChanging;
			AddAcceleratorInstance(machine, primaryServer);
			NotifyModelChanged();
			return machine;
		}

		public AcceleratorMachineInfo AddNewAcceleratorMachine(AcceleratorMachineInfo machine)
		{
			// The same ordering holds here: the machine is stored first, then its cluster is
			// generated, then ModelChanged is raised.
			_machines.Add(machine);
			machine.DeploymentAddressChanged += new Info.DeploymentAddressChangedDelegate(machine_DeploymentAddressChanged);
			machine.CanChangeAddress = machine_addressChanging;
			AddAcceleratorInstance(machine);
			NotifyModelChanged();
			return machine;
		}

		/// <summary>
		/// Uses an address from Addresses.GetNewAddress, then follows the ordinary add path,
		/// including the address veto.
		/// </summary>
		public MachineInfo AutoAddNewMachine()
		{
			return AddNewMachine(Addresses.GetNewAddress());
		}

		public AcceleratorMachineInfo AutoAddNewAcceleratorMachine()
		{
			return AddNewAcceleratorMachine(Addresses.GetNewAddress());
		}

		/// <summary>
		/// Passes the model, the machine and its old address to Tactic, then raises ModelChanged.
		/// </summary>
		void machine_DeploymentAddressChanged(Info machine, string oldAddress)
		{
			Tactic.SetNewAddressForMachineSoftware(Instance, machine as MachineInfo, oldAddress);
			NotifyModelChanged();
		}

		public delegate void ModelChangedDelegate(ConfigurationInfo config);

		public event ModelChangedDelegate ModelChanged;

		/// <summary>
		/// While this is true, NotifyModelChanged does nothing. Skipped notifications are not
		/// recorded, so nothing is replayed when it is reset.
		/// </summary>
		public bool SuspendModelChangedMessages { get; set; }

		public void NotifyModelChanged()
		{
			if (!SuspendModelChangedMessages && ModelChanged != null)
				ModelChanged(this);
		}

		/// <summary>
		/// Matches the primary by reference and returns that cluster's SecondaryServerList. A
		/// server that is not a primary gets a new empty collection.
		/// </summary>
		public SecondaryServerInfoCollection GetSecondaryServers(ServerInfo info)
		{
			SecondaryServerInfoCollection col = new SecondaryServerInfoCollection();
			foreach (ClusterInfo cluster in _clusters)
			{
				if (info == cluster.PrimaryServer)
				{
					SecondaryServerInfoCollection secs = cluster.SecondaryServerList;
					return secs;
				}
			}
			return col;
		}

		/// <summary>
		/// Collects the other primaries that are parallel and connect to both info's deployment
		/// address and its admin listen port.
		/// </summary>
		public ServerInfoCollection GetParallelServers(ServerInfo info)
		{
			ServerInfoCollection col = new ServerInfoCollection();
			foreach (ClusterInfo cluster in _clusters)
			{
				ServerInfo server = cluster.PrimaryServer;
				if (server != info && server.IsParallel && server.ParallelConnectToAddress == info.DeploymentAddress && server.ParallelConnectToPort == info.AdminListenPort)
				{
					col.Add(server);
				}
			}
			return col;
		}

		/// <summary>
		/// With working set to true it keeps non-spare groups; with false it keeps spare groups. A
		/// group is kept only if Tactic reports it connected to the machine.
		/// </summary>
		public NodeGroupInfo[] GetNodes(MachineInfo machine, bool working)
		{
			List<NodeGroupInfo> nodes = new List<NodeGroupInfo>();
			foreach (ClusterInfo cluster in Clusters)
			{
				foreach (NodeGroupInfo group in cluster.NodeGroups)
				{
					if (group.IsSpare != working && Tactic.IsNodeGroupConnected(group, machine))
					{
						nodes.Add(group);
					}
				}
			}
			return nodes.ToArray();
		}
		
		public int GetNodeCount(MachineInfo machine, bool working)
		{
			int count = 0;
			NodeGroupInfo[] nodes = GetNodes(machine, working);
			// The distribution is refreshed before the per-group counts are summed. The
			// two-argument overload below does no refresh of its own.
			_nodeDistributionInfo.RefreshDistribution();
			foreach (NodeGroupInfo group in nodes)
			{
				count += _nodeDistributionInfo.GetNodeCount(machine, group);
			}
			return count;
		}

        public int GetNodeCount(MachineInfo machine, NodeGroupInfo nodeGroup)
        {
            return _nodeDistributionInfo.GetNodeCount(machine, nodeGroup);
        }

        /// <summary>
        /// Adds four ports per server with no de-duplication. One primary and two secondaries give
        /// 12 entries, and repeated port values are kept.
        /// </summary>
        public int[] GetMachineOpenedPorts(MachineInfo machine)
        {
            ServerInfo[] prims = GetPrimaryServers(machine);
            SecondaryServerInfo[] secs = GetSecondaryServers(machine);

            List<int> ports = new List<int>();
            foreach (ServerInfo prim in prims)
            {
                ports.Add(prim.AdminListenPort);
                ports.Add(prim.ClientListenPort);
                ports.Add(prim.JoinListenPort);
                ports.Add(prim.MonitorListenPort);
            }
            foreach (SecondaryServerInfo sec in secs)
            {
                ports.Add(sec.AdminListenPort);
                ports.Add(sec.ClientListenPort);
                ports.Add(sec.JoinListenPort);
                ports.Add(sec.MonitorListenPort);
            }

            return ports.ToArray();
        }

		public SecondaryServerInfo[] GetSecondaryServers(MachineInfo machine)
		{
			List<SecondaryServerInfo> servers = new List<SecondaryServerInfo>();
			foreach (ClusterInfo cluster in Clusters)
			{
				foreach (SecondaryServerInfo server in cluster.SecondaryServerList)
				{
					if (Tactic.IsServerConnected(server, machine))
					{
						servers.Add(server);
					}
				}
			}
			return servers.ToArray();
		}

		public ServerInfo[] GetPrimaryServers(MachineInfo machine)
		{
			List<ServerInfo> servers = new List<ServerInfo>();
			foreach (ClusterInfo cluster in Clusters)
			{
				if (Tactic.IsServerConnected(cluster.PrimaryServer, machine))
				{
					servers.Add(cluster.PrimaryServer);
				}
			}
			return servers.ToArray();
		}

		public int GetPrimaryServerCount(MachineInfo machine)
		{
			ServerInfo[] prims = GetPrimaryServers(machine);
			return prims.Length;
		}

		public int GetSecondaryServerCount(MachineInfo machine)
		{
			SecondaryServerInfo[] secs = GetSecondaryServers(machine);
			return secs.Length;
		}

		public event PropertyChangedEventHandler ModelItemPropertyChanged;
		
		public void NotifyModelItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The handler is copied to a local first, so an unsubscribe between the null check and
			// the call cannot leave a null delegate.
			PropertyChangedEventHandler tempEvent = ModelItemPropertyChanged;
			if (tempEvent != null)
				tempEvent(sender, e);
		}

		/// <summary>
		/// Only accelerator machines are considered, and one that yields a null configuration is
		/// left out.
		/// </summary>
		public AcceleratorMachineConfiguration[] GetAcceleratorMachinesConfigurations()
		{
			List<AcceleratorMachineConfiguration> configs = new List<AcceleratorMachineConfiguration>();
			AcceleratorMachineConfiguration config;
			foreach (MachineInfo info in _machines)
			{
				if(info is AcceleratorMachineInfo)
				{
					config = GetAcceleratorConfiguration(info);

					if(config!=null)
					configs.Add(config);
				}
			}
			return configs.ToArray();
		}

		/// <summary>
		/// Returns the first cluster primary that Tactic reports connected to the given server, or
		/// null if there is none.
		/// </summary>
		public ServerInfo GetPrimaryServer(ServerInfo server)
		{
			foreach (ClusterInfo cluster in _clusters)
			{
				if (Tactic.IsServerConnected(server, cluster.PrimaryServer))
				{
					ServerInfo prim = cluster.PrimaryServer;
					return prim;
				}
			}
			return null;
		}

		/// <summary>
		/// Prefers the first primary on the machine, resolved through GetPrimaryServer. Otherwise
		/// it takes the server of the first working node group, and returns null when there is
		/// neither.
		/// </summary>
		public ServerInfo GetAcceleratorPrimaryServer(AcceleratorMachineInfo accelerator)
		{
			ServerInfo prim;
			ServerInfo[] prims = GetPrimaryServers(accelerator);
			if (prims.Length > 0)
			{
				prim = GetPrimaryServer(prims[0]);
				return prim;
			}

			NodeGroupInfo[] nodes = GetNodes(accelerator, true);
			if (nodes.Length > 0)
			{
				prim = nodes[0].Server;
				return prim;
			}
			return null;
		}

		public AcceleratorMachineInfo GetPrimaryMachine(AcceleratorMachineInfo accelerator)
		{
			// The result is the first accelerator machine that Tactic reports connected to this
			// primary server.
			ServerInfo prim = GetAcceleratorPrimaryServer(accelerator);

			// Only appliance machines are looked at; ordinary machines are passed over.
			foreach (AcceleratorMachineInfo machine in _machines.OfType<AcceleratorMachineInfo>())
			{
				if (Tactic.IsServerConnected(prim, machine))
				{
					return machine;
				}
			}
			return null;
		}

		/// <summary>
		/// Clustered and parallel modes pack the first primary together with the chosen node group.
		/// Additional mode packs only the node group, and any other mode returns null.
		/// </summary>
		public AcceleratorMachineConfiguration GetAcceleratorConfiguration(MachineInfo m)
		{
			AcceleratorMachineInfo accel = m as AcceleratorMachineInfo;
			ServerInfo[] prims = GetPrimaryServers(accel); // Only one prim
			GetSecondaryServers(accel); // Can not have any secondaries
			NodeGroupInfo[] nodes = GetNodes(accel, true);
			NodeGroupInfo[] spares = GetNodes(accel, false);

			// Uses the first working group and falls back to the first spare group. A clustered or
			// parallel appliance must have at least one of the two; an additional one without
			// either yields null and is skipped.
			NodeGroupInfo nodeGroup = nodes.Length > 0 ? nodes[0] : spares.FirstOrDefault();
			
			AcceleratorMachineConfiguration config = null;

			if (accel.ServerMode == AcceleratorMachineInfo.AcceleratorServerMode.Clustered || accel.ServerMode == AcceleratorMachineInfo.AcceleratorServerMode.Parallel)
			{
				ServerInfo prim = prims[0];
				config = new AcceleratorMachineConfiguration(
					accel.DeploymentAddress, accel.UserName, accel.Password, prims[0].SaveForAccelerator(), nodeGroup.SaveForAccelerator(), accel);
			}
			else if (accel.ServerMode == AcceleratorMachineInfo.AcceleratorServerMode.Additional && nodeGroup != null)
			{
				config = new AcceleratorMachineConfiguration(
					accel.DeploymentAddress, accel.UserName, accel.Password, null, nodeGroup.SaveForAccelerator(), accel);
			}

			return config;
		}

	}
}

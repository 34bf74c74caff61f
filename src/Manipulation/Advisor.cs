/*
 * Runs a fixed set of consistency checks over a ConfigurationInfo model and gathers the problems
 * as AdvisorMessage objects, each with a severity, a text, the Info objects involved and sometimes
 * the property to look at. CheckForKnownIssues is the only public entry point. Each private check
 * walks the config's clusters, machines, servers, node groups or databases, collects its findings
 * in a local list and returns them as an array. The entry point appends these arrays in a set
 * order. The checks keep no state of their own between calls, so the call order only decides the
 * order of the returned messages.
 */
using System;
using System.Collections.Generic;
using Neurotec.ClusterConfigurator.InfoObjects;

namespace Neurotec.ClusterConfigurator.Manipulation
{
	public class Advisor
	{
		/// <summary>
		/// Warns once per cluster whose primary server has a NodeCount below 1, so a zero or
		/// negative count both trigger. The message points at the primary server.
		/// </summary>
		private static AdvisorMessage[] CheckForEmptyServers(ConfigurationInfo config)
		{
			List<AdvisorMessage> messages = new List<AdvisorMessage>();

			foreach (ClusterInfo clusterInfo in config.Clusters)
			{
				if (clusterInfo.PrimaryServer.NodeCount < 1)
				{
					AdvisorMessage message = new AdvisorMessage(MessageType.Warning, "Server has no working nodes. Please add at least one working node to the server.", clusterInfo.PrimaryServer);
					messages.Add(message);
				}
			}
			return messages.ToArray();
		}

		/// <summary>
		/// Looks only at clusters whose primary server is itself parallel and asks the config for
		/// the servers parallel to it. A non-empty result gives one warning that lists all of those
		/// servers, not one warning per server.
		/// </summary>
		private static AdvisorMessage[] CheckForNonCentralizedParallelServers(ConfigurationInfo config)
		{
			List<AdvisorMessage> messages = new List<AdvisorMessage>();

			foreach (ClusterInfo clusterInfo in config.Clusters)
			{
				if (clusterInfo.PrimaryServer.IsParallel)
				{
					ServerInfoCollection servers = config.GetParallelServers(clusterInfo.PrimaryServer);
					if (servers.Count > 0)
					{
						AdvisorMessage message =
							new AdvisorMessage(MessageType.Warning, "Parallel server has another parallel server. Using this configuration cluster startup scripts may work incorrect. Please connect all parallel servers to the one dedicated server.", servers.ToArray());
						messages.Add(message);
					}
				}
			}
			return messages.ToArray();
		}

		/// <summary>
		/// Appends every check's output in the order written here, so port collisions come first
		/// and the Postgres check comes last. An empty array means no check found anything. A new
		/// check in this class runs only if it is also added to this list.
		/// </summary>
		public static AdvisorMessage[] CheckForKnownIssues(ConfigurationInfo config)
		{
			List<AdvisorMessage> messages = new List<AdvisorMessage>();
			messages.AddRange(CheckForServerPortCollisions(config));
			messages.AddRange(CheckForNodeCountProblems(config));
			messages.AddRange(CheckForNodesNotHavingMachines(config));
			messages.AddRange(CheckForMachinesHavingTheSameAddress(config));
			messages.AddRange(CheckForNonCentralizedParallelServers(config));
			messages.AddRange(CheckForEmptyServers(config));
			messages.AddRange(CheckForRelativeServerDatabaseFiles(config));
			messages.AddRange(CheckForServersHavingNoMachines(config));
			messages.AddRange(CheckForUnusedMachinesAndDatabases(config));
			messages.AddRange(CheckForNodeConfigBroadcastGroups(config));
			messages.AddRange(CheckForSessionsCompatibility(config));
			messages.AddRange(CheckForDifferentAcceleratorTypes(config));
			messages.AddRange(CheckForParallelAcceleratorsNodeDifferencies(config));
			messages.AddRange(CheckForPostGres32BitOnly(config));

			return messages.ToArray();
		}

		/// <summary>
		/// Treats any known OS other than Win32 as the case to flag. Primary servers on such a
		/// machine are matched on their own DBInfo module. Secondary servers are matched through
		/// their PrimaryServer's DBInfo. A null at any step skips that server without a message.
		/// </summary>
		private static AdvisorMessage[] CheckForPostGres32BitOnly(ConfigurationInfo config)
		{
			List<AdvisorMessage> messages = new List<AdvisorMessage>();
			foreach (MachineInfo machine in config.Machines)
			{
				if (machine.OS != OSVersion.Unknown && machine.OS != OSVersion.Win32)
				{
					ServerInfo[] pservers = config.GetPrimaryServers(machine);

					foreach (ServerInfo server in pservers)
					{
						// The driver name is compared exactly and case-sensitively, unlike the
						// ToLower comparison in CheckForRelativeServerDatabaseFiles.
						if (server.DBInfo != null && server.DBInfo.Module == "postgres_drv")
						{
							messages.Add(new AdvisorMessage(MessageType.Error, "Postgres database is not supported on 64bit OS", server));
						}
					}
					SecondaryServerInfo[] secondaryServers = config.GetSecondaryServers(machine);
					foreach (SecondaryServerInfo server in secondaryServers)
					{
						if (server.PrimaryServer != null && server.PrimaryServer.DBInfo != null && server.PrimaryServer.DBInfo.Module == "postgres_drv")
						{
							messages.Add(new AdvisorMessage(MessageType.Error, "Postgres database is not supported on 64bit OS", server));
						}
					}
				}
			}
			return messages.ToArray();
		}

		/// <summary>
		/// For accelerator-based clusters, takes the type of the first machine in the first node
		/// group as the reference. It then compares against that type the first machine of each
		/// further node group and the machine of each parallel server. Only the first deployment
		/// machine of a group is ever compared, so a mismatch elsewhere in a group goes unreported.
		/// </summary>
		private static AdvisorMessage[] CheckForDifferentAcceleratorTypes(ConfigurationInfo config)
		{
			List<AdvisorMessage> messages = new List<AdvisorMessage>();
			foreach (ClusterInfo cluster in config.Clusters)
			{
				if (cluster.PrimaryServer.IsFromAccelerator)
				{
					AcceleratorMachineInfo.AcceleratorType primaryType;
					// A cluster whose first node group has no accelerator machine gives no
					// reference type and is skipped.
					AcceleratorMachineInfo primaryMachine = cluster.NodeGroups.Count > 0 && cluster.NodeGroups[0].DeploymentMachines.Count > 0 ? cluster.NodeGroups[0].DeploymentMachines[0] as AcceleratorMachineInfo : null;
					if (primaryMachine == null)
					{
						continue;
					}
					primaryType = primaryMachine.Type;
					// Starts at 1 because group 0 supplied the reference type. For example, groups
					// whose first machines have types A, B, A give one error, for group 1's
					// machine.
					for (int i = 1; i < cluster.NodeGroups.Count; ++i)
					{
						AcceleratorMachineInfo mi = cluster.NodeGroups[i].DeploymentMachines.Count > 0 ? cluster.NodeGroups[i].DeploymentMachines[0] as AcceleratorMachineInfo : null;
						if (mi != null && primaryType != mi.Type)
						{
							messages.Add(new AdvisorMessage(MessageType.Error, "Additional accelerator type is not the same as primary accelerator's", mi, "Accelerator type"));
						}
					}
					ServerInfoCollection servers = config.GetParallelServers(cluster.PrimaryServer);
					foreach (ServerInfo server in servers)
					{
						// Parallel servers without an accelerator machine are skipped by the null
						// check, as the node groups above are.
						AcceleratorMachineInfo mi = config.Machines.GetMachine(server) as AcceleratorMachineInfo;
						if (mi != null && primaryType != mi.Type)
						{
							messages.Add(new AdvisorMessage(MessageType.Error, "Parallel accelerator type is not the same as primary accelerator's", mi, "Accelerator type"));
						}
					}
				}
			}
			return messages.ToArray();
		}

		/// <summary>
		/// Applies only to accelerator-based primaries that are not parallel themselves. Each
		/// parallel server's own cluster must match this cluster in node group count and, when that
		/// matches, in the primary server's SpareCount and NodeCount. The else-if gives at most one
		/// warning per parallel server, even when several values differ.
		/// </summary>
		private static AdvisorMessage[] CheckForParallelAcceleratorsNodeDifferencies(ConfigurationInfo config)
		{
			List<AdvisorMessage> messages = new List<AdvisorMessage>();
			foreach (ClusterInfo cluster in config.Clusters)
			{
				if (cluster.PrimaryServer.IsFromAccelerator && !cluster.PrimaryServer.IsParallel)
				{
					ServerInfoCollection servers = config.GetParallelServers(cluster.PrimaryServer);
					foreach (ServerInfo server in servers)
					{
						// Assumes each parallel server is the primary server of some cluster in
						// config.Clusters, because the result is used without a null check.
						ClusterInfo parallelServerCluster = config.Clusters.GetClusterByPrimaryServer(server);

						if (cluster.NodeGroups.Count != parallelServerCluster.NodeGroups.Count)
						{
							messages.Add(new AdvisorMessage(MessageType.Warning, "Parallel accelerator has different node configuration than primary.", server));
						}
						else if (cluster.PrimaryServer.SpareCount != parallelServerCluster.PrimaryServer.SpareCount ||
							cluster.PrimaryServer.NodeCount != parallelServerCluster.PrimaryServer.NodeCount)
						{
							messages.Add(new AdvisorMessage(MessageType.Warning, "Parallel accelerator has different node configuration than primary.", server));
						}
					}
				}
			}
			return messages.ToArray();
		}

		/// <summary>
		/// Compares the node count the config reports for each machine, with true passed as given,
		/// against the machine's CPU thread count. For example, 8 nodes on a 4-thread machine warn,
		/// while 4 nodes on 4 threads do not.
		/// </summary>
		private static AdvisorMessage[] CheckForNodeCountProblems(ConfigurationInfo config)
		{
			List<AdvisorMessage> messages = new List<AdvisorMessage>();

			foreach (MachineInfo machine in config.Machines)
			{
				int nodeCount = config.GetNodeCount(machine, true);
				if (nodeCount > machine.CPUThreadCount)
				{
					AdvisorMessage message = new AdvisorMessage(MessageType.Warning, string.Format("Machine \"{0}\" lacks CPU power to run specified node count.", machine.DeploymentAddress), machine, "CPU thread count");
					messages.Add(message);
				}
			}

			return messages.ToArray();
		}

		/// <summary>
		/// Gives an error for every node group in every cluster whose DeploymentMachines list is
		/// empty. Groups with one or more machines pass.
		/// </summary>
		private static AdvisorMessage[] CheckForNodesNotHavingMachines(ConfigurationInfo config)
		{
			List<AdvisorMessage> messages = new List<AdvisorMessage>();

			foreach (ClusterInfo cluster in config.Clusters)
			{
				foreach (NodeGroupInfo nodeGroup in cluster.NodeGroups)
				{
					if (nodeGroup.DeploymentMachines.Count < 1)
					{
						AdvisorMessage message = new AdvisorMessage(MessageType.Error, "Node group has no assigned deployment machine.", nodeGroup);
						messages.Add(message);
					}
				}
			}

			return messages.ToArray();
		}

		/// <summary>
		/// Visits each unordered pair of machines once because j starts after i. Three machines
		/// sharing one address therefore give three errors, for pairs (0,1), (0,2) and (1,2),
		/// rather than one per machine. Addresses are compared with ==.
		/// </summary>
		private static AdvisorMessage[] CheckForMachinesHavingTheSameAddress(ConfigurationInfo config)
		{
			List<AdvisorMessage> rv = new List<AdvisorMessage>();

			for (int i = 0; i < config.Machines.Count; i++)
			{
				for (int j = i + 1; j < config.Machines.Count; j++)
				{
					MachineInfo m1 = config.Machines[i];
					MachineInfo m2 = config.Machines[j];
					if (m1.DeploymentAddress == m2.DeploymentAddress)
					{
						AdvisorMessage msg = new AdvisorMessage(MessageType.Error, "Two machines have the same address.", m1, m2, "Deployment address");
						rv.Add(msg);
					}
				}
			}

			return rv.ToArray();
		}

		/// <summary>
		/// Warns when a cluster's primary server uses the SQLite driver, matched case-insensitively
		/// through ToLower, with a database path that Path.IsPathRooted rejects, such as a bare
		/// file name. When the cluster has any secondary servers, the message's Type is raised to
		/// Error after construction but before it is added.
		/// </summary>
		private static AdvisorMessage[] CheckForRelativeServerDatabaseFiles(ConfigurationInfo config)
		{
			List<AdvisorMessage> rv = new List<AdvisorMessage>();

			foreach (ClusterInfo cluster in config.Clusters)
			{
				if (cluster.PrimaryServer.DBInfo != null && cluster.PrimaryServer.DBInfo.Module.ToLower() == "sqlite_drv" &&
					!System.IO.Path.IsPathRooted(cluster.PrimaryServer.DBInfo.Database))
				{
					AdvisorMessage msg = new AdvisorMessage(MessageType.Warning, "It is recommended to use absolute file path.", cluster.PrimaryServer.DBInfo, "Database");
					if (cluster.SecondaryServerList.Count > 0)
					{
						msg.Type = MessageType.Error;
					}
					rv.Add(msg);
				}
			}

			return rv.ToArray();
		}


		/// <summary>
		/// Works per machine on the primary and secondary servers the config places there, in three
		/// passes. The first pass compares the four ports of each primary with each other. The
		/// second compares each primary with the later primaries and with every secondary. The
		/// third compares the secondaries pairwise. Inner loops start at i + 1 where a list is
		/// paired with itself, so no pair is reported twice.
		/// </summary>
		private static AdvisorMessage[] CheckForServerPortCollisions(ConfigurationInfo config)
		{
			List<AdvisorMessage> rv = new List<AdvisorMessage>();

			foreach (MachineInfo machine in config.Machines)
			{
				ServerInfo[] pservers = config.GetPrimaryServers(machine);
				SecondaryServerInfo[] secondaryServers = config.GetSecondaryServers(machine);

				for (int i = 0; i < pservers.Length; i++)
				{
					ServerInfo m1 = pservers[i];

					// These six tests cover every pair among one server's four ports. A server
					// whose four ports are all equal yields six errors.
					if (m1.AdminListenPort == m1.ClientListenPort)
					{
						AdvisorMessage msg = new AdvisorMessage(MessageType.Error, "Server admin listen port is the same as client listen port", m1, "Adminstrative port");
						rv.Add(msg);
					}
					if (m1.AdminListenPort == m1.JoinListenPort)
					{
						AdvisorMessage msg = new AdvisorMessage(MessageType.Error, "Server admin listen port is the same as node join listen port", m1, "Adminstrative port");
						rv.Add(msg);
					}
					if (m1.AdminListenPort == m1.MonitorListenPort)
					{
						AdvisorMessage msg = new AdvisorMessage(MessageType.Error, "Server admin listen port is the same as monitor listen port", m1, "Adminstrative port");
						rv.Add(msg);
					}
					if (m1.ClientListenPort == m1.JoinListenPort)
					{
						AdvisorMessage msg = new AdvisorMessage(MessageType.Error, "Server client listen port is the same as node join listen port", m1, "Client listen port");
						rv.Add(msg);
					}
					if (m1.ClientListenPort == m1.MonitorListenPort)
					{
						AdvisorMessage msg = new AdvisorMessage(MessageType.Error, "Server client listen port is the same as monitor listen port", m1, "Client listen port");
						rv.Add(msg);
					}
					if (m1.JoinListenPort == m1.MonitorListenPort)
					{
						AdvisorMessage msg = new AdvisorMessage(MessageType.Error, "Server node join listen port is the same as monitor listen port", m1, "Node join listen port");
						rv.Add(msg);
					}

					// Two primaries are compared only when their DeploymentAddress values are
					// equal under ==. All four port kinds are then checked independently, so one
					// pair can produce up to four errors.
					for (int j = i + 1; j < pservers.Length; j++)
					{
						ServerInfo m2 = pservers[j];
						if (m1.DeploymentAddress == m2.DeploymentAddress)
						{
							if (m1.AdminListenPort == m2.AdminListenPort)
							{
								AdvisorMessage msg = new AdvisorMessage(MessageType.Error, "Two servers running in the same machine have the same administrative listen ports", m1, m2, "Adminstrative port");
								rv.Add(msg);
							}
							if (m1.ClientListenPort == m2.ClientListenPort)
							{
								AdvisorMessage msg = new AdvisorMessage(MessageType.Error, "Two servers running in the same machine have the same client listen ports", m1, m2, "Client listen port");
								rv.Add(msg);
							}
							if (m1.JoinListenPort == m2.JoinListenPort)
							{
								AdvisorMessage msg = new AdvisorMessage(MessageType.Error, "Two servers running in the same machine have the same node join listen ports", m1, m2, "Node join listen port");
								rv.Add(msg);
							}
							if (m1.MonitorListenPort == m2.MonitorListenPort)
							{
								AdvisorMessage msg = new AdvisorMessage(MessageType.Error, "Two servers running in the same machine have the same monitor listen ports", m1, m2, "Monitor listen port");
								rv.Add(msg);
							}
						}
					}

					// Every secondary on this machine is compared with this primary. The admin
					// port must always differ. Client, join and monitor ports may be shared only
					// when the secondary's PrimaryServer is this primary. The secondary is passed
					// as the first object of these messages.
					for (int j = 0; j < secondaryServers.Length; j++)
					{
						SecondaryServerInfo m2 = secondaryServers[j];
						if (m1.DeploymentAddress == m2.DeploymentAddress)
						{
							if (m1.AdminListenPort == m2.AdminListenPort)
							{
								AdvisorMessage msg = new AdvisorMessage(MessageType.Error,
									"Secondary server has the same administrative listen port as primary server.", m2, m1, "Adminstrative port");
								rv.Add(msg);
							}
							if (m2.PrimaryServer != m1)
							{
								if (m1.ClientListenPort == m2.ClientListenPort)
								{
									AdvisorMessage msg = new AdvisorMessage(MessageType.Error,
										"Secondary server has the same client listen port as primary server, but the secondary is not the primary's backup server.", m2, m1, "Client listen port");
									rv.Add(msg);
								}
								if (m1.JoinListenPort == m2.JoinListenPort)
								{
									AdvisorMessage msg = new AdvisorMessage(MessageType.Error,
										"Secondary server has the same node join listen port as primary server, but the secondary is not the primary's backup server.", m2, m1, "Node join listen port");
									rv.Add(msg);
								}
								if (m1.MonitorListenPort == m2.MonitorListenPort)
								{
									AdvisorMessage msg = new AdvisorMessage(MessageType.Error,
										"Secondary server has the same monitor listen port as primary server, but the secondary is not the primary's backup server.", m2, m1, "Monitor listen port");
									rv.Add(msg);
								}
							}
						}
					}
				}

				// Unlike the primary passes, this pass makes no DeploymentAddress test. Any two
				// secondaries returned for this machine are compared on all four ports.
				for (int i = 0; i < secondaryServers.Length; i++)
				{
					for (int j = i + 1; j < secondaryServers.Length; j++)
					{
						SecondaryServerInfo m1 = secondaryServers[i];
						SecondaryServerInfo m2 = secondaryServers[j];
						if (m1.AdminListenPort == m2.AdminListenPort)
						{
							AdvisorMessage msg = new AdvisorMessage(MessageType.Error,
								"Two secondary servers have the same admin listen port in the same machine.", m1, m2, "Adminstrative port");
							rv.Add(msg);
						}
						if (m1.ClientListenPort == m2.ClientListenPort)
						{
							AdvisorMessage msg = new AdvisorMessage(MessageType.Error,
								"Two secondary servers have the same client listen port in the same machine.", m1, m2, "Client listen port");
							rv.Add(msg);
						}
						if (m1.JoinListenPort == m2.JoinListenPort)
						{
							AdvisorMessage msg = new AdvisorMessage(MessageType.Error,
								"Two secondary servers have the same node join listen port in the same machine.", m1, m2, "Node join listen port");
							rv.Add(msg);
						}
						if (m1.MonitorListenPort == m2.MonitorListenPort)
						{
							AdvisorMessage msg = new AdvisorMessage(MessageType.Error,
								"Two secondary servers have the same monitor listen port in the same machine.", m1, m2, "Monitor listen port");
							rv.Add(msg);
						}
					}
				}
			}

			return rv.ToArray();
		}

		/// <summary>
		/// Looks up the primary server's machine by the server object, and each secondary's machine
		/// by its DeploymentAddress, through two GetMachine overloads. A null result warns for that
		/// server alone, so one cluster can give several warnings.
		/// </summary>
		private static AdvisorMessage[] CheckForServersHavingNoMachines(ConfigurationInfo config)
		{
			List<AdvisorMessage> rv = new List<AdvisorMessage>();

			foreach (ClusterInfo cluster in config.Clusters)
			{
				MachineInfo primary = config.Machines.GetMachine(cluster.PrimaryServer);
				if (primary == null)
				{
					rv.Add(new AdvisorMessage(MessageType.Warning, "Server has no machine instance assigned in the model.", cluster.PrimaryServer, "Deployment address"));
				}

				foreach (SecondaryServerInfo secondary in cluster.SecondaryServerList)
				{
					MachineInfo mi = config.Machines.GetMachine(secondary.DeploymentAddress);
					if (mi == null)
					{
						rv.Add(new AdvisorMessage(MessageType.Warning, "Server has no machine instance assigned in the model.", secondary, "Deployment address"));
					}
				}
			}

			return rv.ToArray();
		}

		/// <summary>
		/// Warns for each machine and each database that Tactic.IsConnectedToAny reports as
		/// connected to nothing. Both kinds of message name "Deployment address" as the property.
		/// </summary>
		private static AdvisorMessage[] CheckForUnusedMachinesAndDatabases(ConfigurationInfo config)
		{
			List<AdvisorMessage> rv = new List<AdvisorMessage>();

			foreach (MachineInfo machine in config.Machines)
			{
				if (!Tactic.IsConnectedToAny(config, machine))
				{
					rv.Add(new AdvisorMessage(MessageType.Warning, "Machine is not used.", machine, "Deployment address"));
				}
			}

			foreach (DatabaseInfo database in config.Databases)
			{
				if (!Tactic.IsConnectedToAny(config, database))
				{
					rv.Add(new AdvisorMessage(MessageType.Warning, "Database is not used.", database, "Deployment address"));
				}
			}

			return rv.ToArray();
		}

		/// <summary>
		/// Only node groups whose BroadcastConfig is exactly 1 are checked, so any other value
		/// never warns. Both warnings can fire for the same group. The second warning requires the
		/// server's BroadcastConfig to be exactly 0.
		/// </summary>
		private static AdvisorMessage[] CheckForNodeConfigBroadcastGroups(ConfigurationInfo config)
		{
			List<AdvisorMessage> rv = new List<AdvisorMessage>();

			foreach (ClusterInfo cluster in config.Clusters)
			{
				foreach (NodeGroupInfo ng in cluster.NodeGroups)
				{
					if (ng.BroadcastConfig == 1 && cluster.PrimaryServer.BroadcastServerGroup != ng.BroadcastServerGroup)
					{
						AdvisorMessage msg = new AdvisorMessage(MessageType.Warning, "Node config broadcast group is different from server config broadcast group.", ng, "Broadcast server group");
						rv.Add(msg);
					}
					if (ng.BroadcastConfig == 1 && cluster.PrimaryServer.BroadcastConfig == 0)
					{
						AdvisorMessage msg = new AdvisorMessage(MessageType.Warning, "Node uses broadcast configuration, but server do not broadcast configuration.", ng, "Configuration broadcasting");
						rv.Add(msg);
					}
				}
			}

			return rv.ToArray();
		}

		/// <summary>
		/// Warns for each node group whose EnableSessions differs from the primary server's, and
		/// picks the text by which side has sessions on. Equal settings are silent, whether both
		/// are on or both are off.
		/// </summary>
		private static AdvisorMessage[] CheckForSessionsCompatibility(ConfigurationInfo config)
		{
			List<AdvisorMessage> rv = new List<AdvisorMessage>();

			foreach (ClusterInfo cluster in config.Clusters)
			{
				foreach (NodeGroupInfo ng in cluster.NodeGroups)
				{
					if (ng.EnableSessions != cluster.PrimaryServer.EnableSessions)
					{
						if (ng.EnableSessions)
						{
							AdvisorMessage msg = new AdvisorMessage(MessageType.Warning, "Node sessions enabled, but server sessions disabled. Both, server and node, parameters should be the same.", ng, "Enable sessions");
							rv.Add(msg);
						}
						else
						{
							AdvisorMessage msg = new AdvisorMessage(MessageType.Warning, "Node sessions disabled, but server sessions enabled. Both, server and node, parameters should be the same.", ng, "Enable sessions");
							rv.Add(msg);
						}
					}
				}
			}

			return rv.ToArray();
		}
	}
}

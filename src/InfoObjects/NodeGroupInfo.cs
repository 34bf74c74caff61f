/*
 * Groups nodes that share one server connection and one spare flag, and shapes how such a group
 * appears in a property grid. NodeGroupInfo copies a NodeInfo through the base copy constructor.
 * It adds a node count that asks the owning server to refresh its counts, and it renders the group
 * as accelerator option text when its first deployment machine is an accelerator.
 * NodeGroupInfoCollection filters groups by server, spare flag, database or membership, each time
 * into a new collection. SimpleNodeGroupInfo is a thin grid-facing wrapper exposing two properties
 * of a group.
 */
using System;
using Neurotec.ClusterConfigurator;

using System.ComponentModel;
namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class NodeGroupInfo : NodeInfo
	{
		#region ICustomTypeDescriptor Members

		/// <summary>
		/// Builds the property list a property grid shows. The six connection and monitoring
		/// properties are always listed, wrapped in ReadonlyDescriptorWrapper with the
		/// _isFromAccelerator flag. Every other property is listed only when the group was not
		/// imported from an accelerator.
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			// Passing true for noCustomTypeDesc makes TypeDescriptor reflect over the class
			// directly instead of calling back into this override, which would otherwise recurse.
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this, attributes, true);
			PropertyDescriptorCollection wrapped = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor pd in properties)
			{
				switch (pd.Name)
				{
					case "MonitorAddr":
					case "EnableSessions":
					case "ServerAddr":
						case "ServerPort":
						case "MonitorPort":
					case "NodeCount":
						wrapped.Add(new ReadonlyDescriptorWrapper(pd, _isFromAccelerator));
						break;
					default:
						if (!this.IsFromAccelerator)
						{
							wrapped.Add(pd);
						}
						break;
				}
			}

			return wrapped;
		}

		#endregion

		private int _nodeCount;
		[DisplayName("Node count")]
		public int NodeCount
		{
			get
			{
				return _nodeCount;
			}
			// Setting the same value does nothing. A real change calls RefreshNodeCount on the
			// server resolved from Owner, so the owner must already be set.
			set
			{
				if (value != _nodeCount)
				{
					_nodeCount = value;
					_server.RefreshNodeCount();
				}
			}
		}

		protected MachineInfoCollection _deploymentMachines = new MachineInfoCollection();
		public NodeGroupInfo(NodeInfo info)
			: base(info)
		{

		}

		public override void InitializeFrom(Info info)
		{
			base.InitializeFrom(info);
		}

		[DisplayName("Node depoloyment machines list")]
		[Browsable(false)]
		public MachineInfoCollection DeploymentMachines
		{
			get
			{
				return _deploymentMachines;
			}
		}

		#region Accelerator Options generation
		/// <summary>
		/// Returns an empty string unless the first deployment machine is an
		/// AcceleratorMachineInfo. Otherwise it returns "Node.Name = value" lines, with enums
		/// written as their integer values and booleans as 1 or 0, for example "Node.EnableSessions
		/// = 1".
		/// </summary>
		public string SaveForAccelerator()
		{
			AcceleratorMachineInfo deployment = _deploymentMachines[0] as AcceleratorMachineInfo;
			if (deployment != null)
			{
				// Accelerator compatibility options
				{
				string accelerator_options;
				accelerator_options = string.Format("Node.MonitorAddr = {0}\n", this.MonitorAddr);

				accelerator_options += string.Format("Node.PerformanceOptimization = {0}\n", (int)deployment.NodePerformanceOptimization);
				accelerator_options += string.Format("Node.MatchingThreads = {0}\n", deployment.ThreadCountPerNode);
				accelerator_options += string.Format("Node.EnableSessions = {0}\n", this.EnableSessions ? 1 : 0);
				accelerator_options += string.Format("Node.IndexerFlags = {0}\n", (int)deployment.NodeMatchingMode);
				// Writes five semicolon-separated values. The prematch Speed here is also written
				// again below as Node.FingersPrematchSpeed.
				accelerator_options += string.Format("Node.DbOption = {0};{1};{2};{3};{4}\n", 0, (int)deployment.Speed, 256, deployment.IrisSpeedRotation, deployment.MaxMinutiaCount);

				accelerator_options += string.Format("Node.ServerAddr = {0}\n", this.ServerAddr);
				accelerator_options += string.Format("Node.ServerPort = {0}\n", this.ServerPort);
				accelerator_options += string.Format("Node.MonitorPort = {0}\n", this.MonitorPort);

				accelerator_options += string.Format("Node.FingersPrematchSpeed = {0}\n", (int)deployment.Speed);
				return accelerator_options;
				}
			}
			return "";
		}
		#endregion
	}

	public class NodeGroupInfoCollection : InfoCollection<NodeGroupInfo>
	{
		/// <summary>
		/// Returns the first group whose server address (compared case-insensitively), server port
		/// and spare flag all equal the node's, or null if none matches.
		/// </summary>
		public NodeGroupInfo GetGroupForNode(NodeInfo info)
		{
			foreach (NodeGroupInfo iter in this)
			{
				if (iter.ServerAddr.ToLower() == info.ServerAddr.ToLower() &&
				iter.ServerPort == info.ServerPort &&
				iter.IsSpare == info.IsSpare)
				{
					return iter;
				}
			}

			return null;
		}


		/// <summary>
		/// Get group of nodes, which belong to server
		/// </summary>
		/// <param name="server">Server info</param>
		/// <returns>collection of nodes in corresponding server</returns>
		public NodeGroupInfoCollection GetGroupByServer(ServerInfo server)
		{
			NodeGroupInfoCollection group = new NodeGroupInfoCollection();
			foreach (NodeGroupInfo iter in this)
			{
				// Matches on the same server fields that NodeInfo.ServerAddr and ServerPort read.
				// The spare flag is not compared, so spare and regular groups of that server are
				// both returned.
				if (iter.ServerAddr.ToLower() == server.DeploymentAddress.ToLower() &&
				iter.ServerPort == server.JoinListenPort)
				{
					group.Add(iter);
				}
			}

			return group;
		}
		public NodeGroupInfoCollection GetGroupBySpareType(bool spareNode)
		{
			NodeGroupInfoCollection group = new NodeGroupInfoCollection();
			foreach (NodeGroupInfo iter in this)
			{
				if (iter.IsSpare == spareNode)
				{
					group.Add(iter);
				}
			}

			return group;
		}

		public NodeGroupInfoCollection GetGroupByDatabase( NodeDatabaseInfo database)
		{
			NodeGroupInfoCollection group = new NodeGroupInfoCollection();
			foreach (NodeGroupInfo iter in this)
			{
				if (iter.DBInfo == database)
				{
					group.Add(iter);
				}
			}

			return group;
		}

		/// <summary>
		/// Returns, in original order, the groups of this collection that nodeGroup does not
		/// contain. Membership is decided by the collection's Contains method.
		/// </summary>
		public NodeGroupInfoCollection GetNotInTheGroup(NodeGroupInfoCollection nodeGroup)
		{
			
			NodeGroupInfoCollection result = new NodeGroupInfoCollection();
			foreach (NodeGroupInfo iter in this)
			{
				if (!nodeGroup.Contains(iter))
				{
					result.Add(iter);
				}
			}

			return result;
		}
	}

	/// <summary>
	/// Exposes only the node count and default log destination of a group. Writes go straight
	/// through to the wrapped NodeGroupInfo, so setting NodeCount here also triggers the server
	/// refresh.
	/// </summary>
	public class SimpleNodeGroupInfo
	{
		private NodeGroupInfo _info;

		public SimpleNodeGroupInfo(NodeGroupInfo info)
		{
			_info = info;
		}

		[Browsable(false)]
		public NodeGroupInfo FullInfo
		{
			get
			{
				return _info;
			}
		}

		[DisplayName("Node count")]
		[Description("Connected node count.")]
		public int NodeCount
		{
			get
			{
				return _info.NodeCount;
			}
			set
			{
				_info.NodeCount = value;
			}
		}

		[DisplayName("Default logging destination")]
		[Description("Logging destinations.")]
		[Editor(typeof(Neurotec.ClusterConfigurator.FlagEnumUIEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public LogMethod DefaultLogDestination
		{
			get
			{
				return _info.DefaultLogDest;
			}
			set
			{
				_info.DefaultLogDest = value;
			}
		}
	}
}

/*
 * Groups one cluster's configuration: a primary server fixed at construction, a replaceable
 * strategy, and secondary server and node group collections created once and exposed by reference
 * so callers fill them in place.
 */
using Neurotec.ClusterConfigurator.Manipulation;

namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class ClusterInfo
	{
		public ClusterInfo(ServerInfo primaryServer)
		{
			_primaryServer = primaryServer;
		}

		public Strategy Strategy
		{
			get { return _strategy; }
			set { _strategy = value; }
		}

		public ServerInfo PrimaryServer
		{
			get { return _primaryServer; }
		}

		public SecondaryServerInfoCollection SecondaryServerList
		{
			get { return _secondaryServerList; }
		}

		public NodeGroupInfoCollection NodeGroups
		{
			get { return _nodeGroups; }
		}

		ServerInfo _primaryServer;

		Strategy _strategy = new Strategy();

		SecondaryServerInfoCollection _secondaryServerList = new SecondaryServerInfoCollection();

		NodeGroupInfoCollection _nodeGroups = new NodeGroupInfoCollection();
	}
}

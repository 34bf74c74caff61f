/*
 * Describes a secondary cluster server that is linked to a primary ServerInfo, and exposes its own
 * ports and address for property-grid editing. Saving builds a temporary ServerInfo and lets it do
 * the serialization. That temporary server merges the primary's common options with this server's
 * values and with connection settings that point back at the primary. While no explicit secondary
 * address is stored, the deployment address stands in for it.
 */
using System.ComponentModel;

namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class SecondaryServerInfo : Info
	{
		public const string XmlName = "Server";
		public const string XmlAcceleratorName = "SecondaryAccelerator";

		private int _adminListenPort = 24932;
		private int _clientListenPort = 25452;
		private int _joinListenPort = 27247;
		private int _monitorListenPort = 28015;

		private string _secondaryAddress;

		private ServerInfo _primaryServer;

		/// <summary>
		/// Reads primaryServer.IsFromAccelerator at once, so a null argument throws here.
		/// </summary>
		public SecondaryServerInfo(ServerInfo primaryServer)
		{
			_isFromAccelerator = primaryServer.IsFromAccelerator;
			_primaryServer = primaryServer;
		}

		/// <summary>
		/// Copies the ports and both addresses from an existing server configuration. The primary
		/// link and the accelerator flag stay as the constructor set them.
		/// </summary>
		public void InitializeFromConfig(ServerInfo config)
		{
			_adminListenPort = config.AdminListenPort;
			_clientListenPort = config.ClientListenPort;
			_deploymentAddress = config.DeploymentAddress;
			_joinListenPort = config.JoinListenPort;
			_monitorListenPort = config.MonitorListenPort;
			_secondaryAddress = config.SecondaryAddress;
		}

		#region Properties

		[DisplayName("Adminstrative port")]
		[Category("Administrative connection")]
		[Description("Port for accepting the administrating tool connections. \n" +
			"Configuration file option name: Server.AdminListenPort")]
		public int AdminListenPort { get { return _adminListenPort; } set { _adminListenPort = value; } }

		[Category("Client connection")]
		[Description("TCP port number used by the Server to listen on for the Client connections. \n" +
			"Configuration file option name: Server.ClientListenPort")]
		[DisplayName("Client listen port")]
		public int ClientListenPort { get { return _clientListenPort; } set { _clientListenPort = value; } }

		[Category("Node connection")]
		[DisplayName("Node join listen port")]
		[Description("TCP port number used by the Server to listen on for Nodes connections. \n" +
			"Configuration file option name: Server.JoinListenPort")]
		public int JoinListenPort { get { return _joinListenPort; } set { _joinListenPort = value; } }

		[Category("Monitoring")]
		[Description("UDP port number to listen on for Node health monitor. \n" +
			"Configuration file option name: Server.MonitorListenPort")]
		[DisplayName("Monitor listen port")]
		public int MonitorListenPort { get { return _monitorListenPort; } set { _monitorListenPort = value; } }

		[Category("Secondary server")]
		[DisplayName("Secondary server address")]
		[Description("Address of this server. The nodes will use this address if primary server will be unreachable. \n" +
			"Configuration file option name: Server.SecondaryAddress")]
		public string SecondaryAddress
		{
			get
			{
				// A null field makes the secondary address follow the deployment address. With
				// DeploymentAddress "hostA" this returns "hostA", and after DeploymentAddress
				// becomes "hostB" it returns "hostB".
				return (_secondaryAddress != null) ? _secondaryAddress : DeploymentAddress;
			}
			set
			{
				// Setting "hostA" while deployed at "hostA" stores null, which keeps the secondary
				// address tracking the deployment address. Setting "hostC" stores "hostC".
				_secondaryAddress = value != DeploymentAddress ? value : null;
			}
		}

		[Category("Secondary server")]
		[DisplayName("Primary server address")]
		[Description("Address of the primary server. \n" +
			"Configuration file option name: Server.SecondaryConnectToAddress")]
		public string SecondaryConnectToAddress { get { return _primaryServer.SecondaryAddress; } }

		[Category("Secondary server")]
		[DisplayName("Primary server port")]
		[Description("AdminListenPort of primary server. \n" +
			"Configuration file option name: Server.SecondaryConnectToPort")]
		public int SecondaryConnectToPort { get { return _primaryServer != null ? _primaryServer.AdminListenPort : 0; } }

		[Browsable(false)]
		public ServerInfo PrimaryServer
		{
			get { return _primaryServer; }
			set { _primaryServer = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// InitializeFrom runs first so that the later assignments override what it copied from the
		/// primary. The secondary then keeps its own address and ports, turns StateLoad off, uses
		/// secondary mode 1, and targets the primary's admin port and secondary address.
		/// </summary>
		private ServerInfo CreateDummyServer()
		{
			ServerInfo dummyServer = new ServerInfo();
			// init with common options
			dummyServer.InitializeFrom(_primaryServer);
			// init all properties of this object
			dummyServer.SetDeploymentAddress(_deploymentAddress);
			dummyServer.AdminListenPort = _adminListenPort;
			dummyServer.ClientListenPort = _clientListenPort;
			dummyServer.JoinListenPort = _joinListenPort;
			dummyServer.MonitorListenPort = _monitorListenPort;
			dummyServer.StateLoad = false;
			dummyServer.SetSecondaryMode(1);
			dummyServer.SetSecondaryConnectToPort(_primaryServer.AdminListenPort);
			dummyServer.SetSecondaryConnectToAddress(_primaryServer.SecondaryAddress);
			dummyServer.SecondaryAddress = SecondaryAddress;

			return dummyServer;
		}

		public void SetDeploymentAddress(string newAddress)
		{
			// The deployment address is assigned first, so the SecondaryAddress setter compares
			// against the new value and stores null. This clears any explicit secondary address.
			DeploymentAddress = newAddress;
			SecondaryAddress = newAddress;
		}

		/// <summary>
		/// Writes the fields directly and bypasses the SecondaryAddress setter. A null secondary
		/// address stays null and so follows the renamed deployment address.
		/// </summary>
		public void RenameAddresses(string oldAddress, string newAddress)
		{
			if (_deploymentAddress == oldAddress) _deploymentAddress = newAddress;
			if (_secondaryAddress == oldAddress) _secondaryAddress = newAddress;
		}

		/// <summary>
		/// Each save builds a fresh temporary server, so the output reflects the primary's current
		/// options.
		/// </summary>
		public string Save()
		{
			return CreateDummyServer().Save();
		}

		public string SaveForAccelerator()
		{
			return CreateDummyServer().SaveForAccelerator();
		}

		public void Save(string fileName)
		{
			CreateDummyServer().Save(fileName);
		}

		#endregion
	}
}

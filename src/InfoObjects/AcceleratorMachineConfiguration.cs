/*
 * Holds the connection details and configuration text for one accelerator machine. ToString
 * returns the URL, so lists display each entry by its address.
 */
using System.Runtime.CompilerServices;

namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class AcceleratorMachineConfiguration
	{
		public string URL;

		public string UserName;

		public string Password;

		public string ServerConfig;

		public string NodeConfig;

		public AcceleratorMachineInfo Machine;

		public AcceleratorMachineConfiguration(string url, string userName, string password, string serverConfig, string nodeConfig, AcceleratorMachineInfo machine)
		{
			this.URL = url;
			this.UserName = userName;
			this.Password = password;
			this.ServerConfig = serverConfig;
			this.NodeConfig = nodeConfig;
			this.Machine = machine;
		}

		public override string ToString()
		{
			return this.URL;
		}
	}
}

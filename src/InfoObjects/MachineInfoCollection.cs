/*
 * Finds a machine by address. The string overload compares case-insensitively through ToLower,
 * while the Info overload compares exactly; both return the first match or null.
 */
using System;

namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class MachineInfoCollection : InfoCollection<MachineInfo>
	{		
		public MachineInfo GetMachine(string hostname)
		{
			foreach (MachineInfo machine in this)
			{
				if (machine.DeploymentAddress.ToLower() == hostname.ToLower())
					return machine;
			}
			return null;
		}

		public MachineInfo GetMachine(Info server)
		{
			foreach (MachineInfo machine in this)
			{
				if (machine.DeploymentAddress == server.DeploymentAddress)
					return machine;
			}
			return null;
		}
	}
}

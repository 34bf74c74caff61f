using System;

namespace Neurotec.ClusterConfigurator.Model
{
	/// <summary>
	/// Roles of a server, combined as flags; TypesHelper.IsValid tells which combinations are allowed.
	/// </summary>
	[Flags]
	public enum ServerType
	{
		Primary = 1,
		Secondary = 2,
		Parallel = 4,
		Accelerator = 8,
		Additional = 16
	}
}

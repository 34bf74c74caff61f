/*
 * Observable list of Server items, adding no members of its own.
 */
using System.Collections.ObjectModel;

namespace Neurotec.ClusterConfigurator.Model
{
	public class ServerCollection : ObservableCollection<Server>
	{
	}
}

/*
 * Observable list of AdvisorMessage items, adding no members of its own.
 */
using System.Collections.ObjectModel;

namespace Neurotec.ClusterConfigurator.Model
{
	public class MessageCollection : ObservableCollection<AdvisorMessage>
	{
	}
}

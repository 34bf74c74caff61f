/*
 * Holds secondary servers in an InfoCollection and carries an arbitrary Tag object hidden from
 * property grids.
 */
using System.ComponentModel;

namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class SecondaryServerInfoCollection : InfoCollection<SecondaryServerInfo>
	{
		protected object _tag;
		[Browsable(false)]
		public object Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}
	}
}

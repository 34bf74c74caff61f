/*
 * Checks which properties PropertyGridAdapter exposes for model items, read through TypeDescriptor
 * on the wrapper it returns, in the full and simple views. The Properties helper wraps an item and
 * lists the descriptors. The tests compare names and read-only flags and check that writes reach
 * the item.
 */
using System.ComponentModel;
using System.Linq;
using Neurotec.ClusterConfigurator.Model;
using Xunit;

namespace Neurotec.ClusterConfigurator.Tests
{
	public class PropertyGridAdapterTests
	{
		private static PropertyDescriptor[] Properties(ModelItem item, bool simple)
		{
			return TypeDescriptor.GetProperties(PropertyGridAdapter.Instance.WrapModelItem(item, simple)).Cast<PropertyDescriptor>().ToArray();
		}

		[Fact]
		public void AcceleratorServerShowsItsPortsAndParallelSettingsReadOnly()
		{
			Server server = new ModelView().AddNewAccelerator();
			PropertyDescriptor[] properties = Properties(server, false);
			Assert.Contains(properties, x => x.Name == "AdminListenPort" && !x.IsReadOnly);
			Assert.Contains(properties, x => x.Name == "ParallelConnectToAddr" && x.IsReadOnly);
			Assert.Contains(properties, x => x.Name == "ParallelDatabaseId" && !x.IsReadOnly);
			Assert.DoesNotContain(properties, x => x.Name == "LogMethod" || x.Name == "BroadcastConfig");

			object wrapper = PropertyGridAdapter.Instance.WrapModelItem(server, false);
			// SetValue is given the object the wrapper reports as property owner. The new value
			// lands on the underlying server, and UnwrapModelItem gives back that same server.
			properties.Single(x => x.Name == "AdminListenPort").SetValue(((ICustomTypeDescriptor)wrapper).GetPropertyOwner(null), 30000);
			Assert.Equal(30000, server.AdminListenPort);
			Assert.Same(server, PropertyGridAdapter.Instance.UnwrapModelItem(wrapper));
		}

		[Fact]
		public void AcceleratorNodeIsReadOnlyAndMachineHidesThreadsAndOs()
		{
			Server server = new ModelView().AddNewAccelerator();
			PropertyDescriptor[] node = Properties(server.Node, false);
			// Names are sorted before comparing, so descriptor order does not matter.
			Assert.Equal(new[] { "MonitorListenAddr", "MonitorListenPort", "ServerAddress", "ServerPort" }, node.Select(x => x.Name).OrderBy(x => x));
			Assert.All(node, x => Assert.True(x.IsReadOnly));

			PropertyDescriptor[] machine = Properties(server.Machine, false);
			Assert.Contains(machine, x => x.Name == "AcceleratorType");
			Assert.Contains(machine, x => x.Name == "DeploymentAddress");
			Assert.DoesNotContain(machine, x => x.Name == "CPUThreadCount" || x.Name == "OsVersion");
		}

		[Fact]
		public void RegularItemsShowFewerPropertiesInTheSimpleView()
		{
			Server server = new Server();
			// A plain Server, not made through the accelerator command, shows only its three ports
			// in the simple view, while the full view adds a read-only NodeCount.
			Assert.Equal(new[] { "AdminListenPort", "ClientListenPort", "JoinListenPort" }, Properties(server, true).Select(x => x.Name).OrderBy(x => x));
			Assert.Contains(Properties(server, false), x => x.Name == "NodeCount" && x.IsReadOnly);
			Assert.Equal(new[] { "LogMethod", "NodeCount" }, Properties(new Node(), true).Select(x => x.Name).OrderBy(x => x));
		}
	}
}

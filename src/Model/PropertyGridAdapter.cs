/*
 * Builds property-grid views of model items by wrapping each item in a descriptor that lists only
 * chosen properties and marks some of them read-only. WrapModelItem picks these lists from the
 * item's runtime type and flags and whether a simple view is asked for. The wrapper's
 * GetProperties applies the lists when the grid reads them. UnwrapModelItem returns the item from
 * a wrapper. The adapter is a single lazily created instance.
 */
using Neurotec.ClusterConfigurator.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Neurotec.ClusterConfigurator.Model
{
	public class PropertyGridAdapter
	{
		/// <summary>
		/// Created on the first read of Instance and reused for all later calls.
		/// </summary>
		private static PropertyGridAdapter _instance;
		private Dictionary<ModelItem, string> _lastSelectedItem;

		public static PropertyGridAdapter Instance
		{
			get
			{
				if (_instance == null)
					_instance = new PropertyGridAdapter();
				return _instance;
			}
		}

		private PropertyGridAdapter()
		{
			_lastSelectedItem = new Dictionary<ModelItem, string>();
		}

		/// <summary>
		/// Returns a new wrapper on each call. A null list on the wrapper means no filter: every
		/// property is shown, or none is made read-only.
		/// </summary>
		public object WrapModelItem(ModelItem target, bool simple)
		{
			if (target == null)
				return null;

			var wrapper = new ModelItemWrapper
			{
				Target = target
			};

			var t = typeof(Server);
			// Collects Server's public instance properties that declare no BrowsableAttribute.
			// Only their names are used, in the secondary-server branch.
			var serverProperties = t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(x => x.GetCustomAttributes(typeof(BrowsableAttribute), false).Count() == 0).ToArray();
			var serverPropertyNames = serverProperties.Select(x => x.Name).ToArray();

			var server = target as Server;
			var node = target as Node;
			var acceleratorMachine = target as AcceleratorMachine;

			if (server != null)
			{
				var readOnlyProperties = new List<string>();

				if (server.IsAccelerator)
				{
					readOnlyProperties.AddRange(new[] { "IsParallel", "ParallelAddress", "ParallelConnectToAddr", "ParallelConnectToPort" }); 
					wrapper.ReadOnlyProperties = readOnlyProperties.ToArray();

					wrapper.VisibleProperties = new[] { "AdminListenPort", "AdminListenAddr", "ClientListenAddr", "ClientListenPort",
					                                    "EnableSessions", "MaxTaskCount", "NodeCheckInterval", "MonitorListenAddr", "MonitorListenPort", "JoinListenAddr", "JoinListenPort",
					                                    "IsParallel", "ParallelAddress", "ParallelConnectToAddr", "ParallelConnectToPort", "ParallelDatabaseId"};

				}
				else
				{
					readOnlyProperties.AddRange(new[] { "Database", "Type", "NodeCount", "SpareCount",
					                                    "ParallelAddress", "ParallelConnectToAddr", "ParallelConnectToPort", "ParallelMode",
					                                    "SecondaryAddress", "SecondaryConnectToAddress", "SecondaryConnectToPort", "SecondaryMode"}); 
					wrapper.ReadOnlyProperties = readOnlyProperties.ToArray();

					// A primary or parallel server in the full view gets no visible list, so all
					// of its properties are shown, with the read-only list still applied.
					if ((server.IsPrimary || server.IsParallel) && simple)
					{
						wrapper.VisibleProperties = new[]  { "AdminListenPort", "ClientListenPort", "JoinListenPort" };
					}
					else if (server.IsSecondary)
					{
						var secondaryProperties = serverPropertyNames.Where(n => n.StartsWith("Secondary"));
						wrapper.VisibleProperties = secondaryProperties.Union(new[] { "AdminListenPort", "ClientListenPort", "MonitorListenPort", "JoinListenPort" }).ToArray();
					}
				}
			}

			if (node != null)
			{
				if (!node.IsAcceleratorNode && simple)
				{
					wrapper.VisibleProperties = new[] { "NodeCount", "LogMethod" };
				}
				else if (node.IsAcceleratorNode)
				{
					// Assigns one array to both lists, so an accelerator node shows exactly these
					// four properties, all read-only.
					wrapper.ReadOnlyProperties = wrapper.VisibleProperties = new[] { "MonitorListenAddr", "MonitorListenPort", "ServerAddress", "ServerPort" };
				}
			}

			// The three type checks run independently, and a later block assigns over
			// VisibleProperties set by an earlier one.
			if (acceleratorMachine != null)
			{
				var acceleratorProperties = acceleratorMachine.GetType().GetProperties().Select(x => x.Name).ToArray();
				wrapper.VisibleProperties = acceleratorProperties.Where(x => x != "CPUThreadCount" && x != "OsVersion").ToArray();
			}

			return wrapper;
		}

		/// <summary>
		/// The cast throws if the object is not a wrapper made by WrapModelItem.
		/// </summary>
		public ModelItem UnwrapModelItem(object target)
		{
			if (target == null)
				return null;

			return ((ModelItemWrapper)target).Target;
		}

		class ModelItemWrapper : Neurotec.ClusterConfigurator.ComponentModel.CustomTypeDescriptor
		{
			public ModelItem Target { get; set; }

			public string[] ReadOnlyProperties { get; set; }

			public string[] VisibleProperties { get; set; }

			/// <summary>
			/// Points the grid at the model item, so edits are read from and written to Target
			/// rather than to the wrapper.
			/// </summary>
			public override object GetPropertyOwner(PropertyDescriptor pd)
			{
				return Target;
			}

			public override System.ComponentModel.PropertyDescriptorCollection GetProperties(Attribute[] attributes)
			{
				var properties = TypeDescriptor.GetProperties(Target, attributes).OfType<PropertyDescriptor>().ToArray();
				if (ReadOnlyProperties != null)
				{
					// Read-only replacement runs before visibility filtering, so a name in both
					// lists is kept in its read-only form. The output order follows Target's
					// descriptors, not the order of VisibleProperties.
					foreach (PropertyDescriptor p in properties.Where(x => ReadOnlyProperties.Contains(x.Name)).ToArray())
					{
						var index = Array.IndexOf(properties, p);
						properties[index] = new ReadonlyDescriptorWrapper(p, true);
					}
				}

				if (VisibleProperties != null)
					properties = properties.Where(x => VisibleProperties.Contains(x.Name)).ToArray();

				return new System.ComponentModel.PropertyDescriptorCollection(properties);
			}

			/// <summary>
			/// Two wrappers are equal when they wrap equal items, and GetHashCode uses Target's
			/// hash to stay consistent with this.
			/// </summary>
			public override bool Equals(object obj)
			{
				var other = obj as ModelItemWrapper;
				if (other == null)
					return false;

				return object.Equals(Target, other.Target);
			}

			public override int GetHashCode()
			{
				return Target.GetHashCode();
			}
		}
	}
}

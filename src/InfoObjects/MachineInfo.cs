/*
 * Holds the settings every cluster machine shares, address, CPU thread count, OS and an optional
 * description, and writes and reads them as one XML element. Address changes can be vetoed through
 * the CanChangeAddress delegate before the base property is updated. The virtual members and the
 * XML methods are what AcceleratorMachineInfo replaces.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class MachineInfo : Info
	{
		#region Public methods

		public const string XmlName = "MachineInfo";

		/// <summary>
		/// The address setter runs before any CanChangeAddress delegate can be attached, so no veto
		/// applies here; the virtual OS setter also runs, so a subclass override takes effect.
		/// </summary>
		public MachineInfo(string address)
		{
			DeploymentAddress = address;
			OS = OSVersion.Win32;
		}

		public static bool IsAddressLocalhost(string address)
		{
			if (address.ToLower() == "localhost") return true;
			if (address.ToLower() == "127.0.0.1") return true;
			if (address.ToLower() == "0.0.0.0") return true;
			if (address.ToLower() == "255.255.255.255") return true;

			return false;
		}

		public override string DeploymentAddress
		{
			get { return base.DeploymentAddress; }
			// The veto is checked before anything changes, so when it returns false the exception
			// leaves the old address in place. The old value is captured first so
			// OnDeploymentAddressChanged receives it.
			set
			{
				if (CanChangeAddress != null)
				{
					if (!CanChangeAddress(this, value))
					{
						throw new Exception("Wrong machine address. Probably address is duplicated.");
					}
				}

				string oldValue = base.DeploymentAddress;

				base.DeploymentAddress = value;

				OnDeploymentAddressChanged(oldValue);
			}
		}

		[Description("Optional field")]
		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				SetPropertyField(this, "Description", ref _description, value);
			}
		}

		[DisplayName("CPU thread count")]
		[Description("For optimal performance one working cluster node requires one CPU core. Spare node, when it becomes working, also requires one CPU core.")]
		public virtual int CPUThreadCount
		{
			get
			{
				return _CPUThreadCount;
			}
			set
			{
				SetPropertyField(this, "CPUThreadCount", ref _CPUThreadCount, value);
			}
		}


		[DisplayName("Operating system")]
		[Description("Different executables and startup scripts will be generated for different operating system")]
		public virtual OSVersion OS
		{
			get
			{
				return _os;
			}
			set
			{
				SetPropertyField(this, "OS", ref _os, value);
			}
		}

		public virtual void SetDefaultParameters()
		{
		}

		#endregion Public methods

		public override string ToString()
		{
			return DeploymentAddress;
		}

		public virtual void WriteInfo(XmlWriter writer)
		{
			writer.WriteStartElement(XmlName);

			writer.WriteAttributeString("DeploymentAddress", DeploymentAddress);
			writer.WriteAttributeString("CPUCoreCount", CPUThreadCount.ToString());
			writer.WriteAttributeString("OS", OS.ToString());
			if (_description != null)
			{
				writer.WriteAttributeString("Description", _description);
			}
			writer.WriteEndElement();
		}

		public delegate bool DeploymentAddressChanging(MachineInfo machine, string newAddress);
		public DeploymentAddressChanging CanChangeAddress;

		protected string _description;

		private int _CPUThreadCount = 1;
		private OSVersion _os = OSVersion.Linux64;

		/// <summary>
		/// Mirrors WriteInfo: returns null for any other node, requires CPUCoreCount and OS, and
		/// reads Description only when present, leaving the reader on that attribute.
		/// </summary>
		public static MachineInfo CreateFromXml(XmlReader reader)
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == XmlName)
			{
				MachineInfo machine = new MachineInfo(reader.GetAttribute("DeploymentAddress"));

				machine.CPUThreadCount = int.Parse(reader.GetAttribute("CPUCoreCount"));

				machine.OS = (OSVersion) Enum.Parse(typeof (OSVersion), reader.GetAttribute("OS"));

				if(reader.MoveToAttribute("Description"))
				{
					machine.Description = reader.GetAttribute("Description");
				}

				return machine;
			}
			return null;
		}
	}
}

/*
 * Describes an accelerator machine in the cluster configuration: its matching settings, login,
 * node layout and server mode, shown in a property grid and stored as XML. Five matching settings
 * are read through PrimaryAccelerator when it is set, so a linked machine reports its primary's
 * values while its own fields stay unchanged. GetProperties locks those settings unless the server
 * mode is Primary. NodeCount and ThreadCountPerNode derive the node split from
 * NodePerformanceOptimization and CPUThreadCount. WriteInfo and CreateFromXml use the same
 * attribute names, so the two must change together.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class AcceleratorMachineInfo : MachineInfo
	{
		#region Public methods

		public const string XmlName = "AcceleratorMachineInfo";

		/// <summary>
		/// Starts unlinked and in Primary mode, so the matching settings come from this object's
		/// own fields and are not locked by GetProperties.
		/// </summary>
		public AcceleratorMachineInfo(string address)
			: base(address)
		{
			PrimaryAccelerator = null;
			_serverMode = AcceleratorServerMode.Primary;
			_isFromAccelerator = true;
		}

		/// <summary>
		/// Rebuilds the descriptor list the property grid sees from the plain reflected properties.
		/// CPU thread count and OS are always wrapped with true. The matching settings are wrapped
		/// with true in Additional or Parallel mode and with false in Primary mode. All other
		/// properties pass through unchanged.
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			PropertyDescriptorCollection originalPDC = TypeDescriptor.GetProperties(this, attributes, true);

			PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);

			foreach (PropertyDescriptor pd in originalPDC)
			{
				switch (pd.Name)
				{
					case "CPUThreadCount":
					case "OS":
						pdc.Add(new ReadonlyDescriptorWrapper(pd, true));
						break;
					case "MatchLowQualityTemplates":
					case "ISOTemplateMode":
					case "IrisSpeedRotation":
					case "NodeMatchingMode":
					case "NodePerformanceOptimization":
					case "MaxMinutiaCount":
						pdc.Add(new ReadonlyDescriptorWrapper(pd, _serverMode != AcceleratorServerMode.Primary));
						break;

					default:
						pdc.Add(pd);
						break;
				}
			}

			return pdc;
		}

		#endregion Public methods

		#region enums

		public enum PrematchSpeed
		{
			Slow = 0x0,
			High = 0x100
		};

		public enum AcceleratorType
		{
			Standard = 0x0,
			Extended = 0x1
		};

		public enum NodeMatchingModeEnum
		{
			Fingerprints = 0x01,
			Irises = 0x04,
			FingerprintsAndIrises = 0x05
		};

		/// <summary>
		/// Additional server parameters using for determination of Primary/Additional/Parallel modes.
		/// </summary>
		public enum AcceleratorServerMode : int
		{
			Primary = 0x0,
			Additional = 0x1,
			Parallel = 0x2
		};

		public enum NodePerformanceOptimizationEnum
		{
			NoNodes = 0x00,
			FasterOverallTime = 0x01,
			Balanced = 0x80,
			FasterResponseTime = 0x100
		}

		#endregion enums

		#region Private fields

		private AcceleratorServerMode _serverMode;
		private PrematchSpeed _speed = PrematchSpeed.High;
		private string _password = "Admin";
		private string _userName = "Admin";
		private NodeMatchingModeEnum _nodeMatchingMode = NodeMatchingModeEnum.Fingerprints;
		private AcceleratorType _acceleratorType = AcceleratorType.Extended;

		private int _irisSpeedRotation = 15;
		private NodePerformanceOptimizationEnum _nodePerformance = NodePerformanceOptimizationEnum.FasterResponseTime;
		private int _maxMinutiaCount;

		private bool _spareNodes;
		/// <summary>
		/// Stays false until CPUThreadCount is assigned; until then the getter returns a default
		/// chosen by Type.
		/// </summary>
		private bool _cpuThreadCountInitialized;
		#endregion fields

		#region Simple props

		[DisplayName("Accelerated fingers matching speed")]
		public PrematchSpeed Speed
		{
			// While linked, the primary's value is returned and a write to _speed stays hidden
			// until PrimaryAccelerator is cleared; NodeMatchingMode, IrisSpeedRotation,
			// MaxMinutiaCount and NodePerformanceOptimization work the same way.
			get
			{
				if (PrimaryAccelerator == null)
					return _speed;
				else
					return PrimaryAccelerator.Speed;
			}
			set
			{
				SetPropertyField(this, "Speed", ref _speed, value);
			}
		}

		[Browsable(true)]
		[Category("Login")]
		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				SetPropertyField(this, "Password", ref _password, value);
			}
		}

		[DisplayName("User name")]
		[Category("Login")]
		[Browsable(true)]
		public string UserName
		{
			get
			{
				return _userName;
			}
			set
			{
				SetPropertyField(this, "UserName", ref _userName, value);
			}
		}

		[DefaultValue(NodeMatchingModeEnum.Fingerprints)]
		[DisplayName("Matching mode")]
		public NodeMatchingModeEnum NodeMatchingMode
		{
			get
			{
				if (PrimaryAccelerator == null)
					return _nodeMatchingMode;
				else
					return PrimaryAccelerator.NodeMatchingMode;
			}
			set
			{
				SetPropertyField(this, "NodeMatchingMode", ref _nodeMatchingMode, value);
			}
		}

		[DisplayName("Accelerator type")]
		[DefaultValue(AcceleratorType.Extended)]
		public AcceleratorType Type
		{
			get
			{
				return _acceleratorType;
			}
			set
			{
				SetPropertyField(this, "Type", ref _acceleratorType, value);
			}
		}

		[DefaultValue(AcceleratorServerMode.Primary)]
		[DisplayName("Server mode")]
		public AcceleratorServerMode ServerMode
		{
			get { return _serverMode; }
		}

		/// <summary>
		/// Writes the field directly; the property has no setter, so the mode changes only here, in
		/// the constructor and in SetDefaultParameters.
		/// </summary>
		public void SetServerMode(AcceleratorServerMode mode)
		{
			_serverMode = mode;
		}

		[DefaultValue(15)]
		[DisplayName("Iris speed rotation")]
		public int IrisSpeedRotation
		{
			get
			{
				if (PrimaryAccelerator == null)
					return _irisSpeedRotation;
				else
					return PrimaryAccelerator.IrisSpeedRotation;
			}
			set
			{
				SetPropertyField(this, "IrisSpeedRotation", ref _irisSpeedRotation, value);
			}
		}

		[DefaultValue(0)]
		[DisplayName("Max minutia count")]
		public int MaxMinutiaCount
		{
			get
			{
				if (PrimaryAccelerator == null)
					return _maxMinutiaCount;
				else
					return PrimaryAccelerator.MaxMinutiaCount;
			}
			set { SetPropertyField(this, "MaxMinutiaCount", ref _maxMinutiaCount, value); }
		}

		[Browsable(true)]
		[DisplayName("Working node count")]
		public int NodeCount
		{
			// NoNodes gives 0, FasterOverallTime 1, Balanced a fixed 4, and FasterResponseTime or
			// any other value one node per CPU thread, e.g. 12 on an Extended accelerator with no
			// thread count set.
			get
			{
				switch (NodePerformanceOptimization)
				{
					case NodePerformanceOptimizationEnum.NoNodes:
						return 0;
					case NodePerformanceOptimizationEnum.FasterOverallTime:
						return 1;
					case NodePerformanceOptimizationEnum.Balanced:
						return 4;
					case NodePerformanceOptimizationEnum.FasterResponseTime:
						return CPUThreadCount;
					default:
						return CPUThreadCount;
				}
			}
		}

		[DefaultValue(false)]
		[DisplayName("Spare nodes")]
		public bool SpareNodes
		{
			get
			{
				return _spareNodes;
			}
			set
			{
				SetPropertyField(this, "SpareNodes", ref _spareNodes, value);
			}
		}

		[Browsable(false)]
		public int ThreadCountPerNode
		{
			get
			{
				// This reads the property, so on a linked secondary it follows the primary's mode,
				// as NodeCount does.
				switch (NodePerformanceOptimization)
				{
					case NodePerformanceOptimizationEnum.NoNodes:
						return CPUThreadCount;
					case NodePerformanceOptimizationEnum.FasterOverallTime:
						return CPUThreadCount;
					case NodePerformanceOptimizationEnum.Balanced:
						// With NodeCount at 4, 12 threads give 3 per node; integer division drops
						// the remainder, so 6 threads give 1. The zero check guards the division.
						if (NodeCount == 0) return CPUThreadCount;
						return CPUThreadCount / NodeCount;
					case NodePerformanceOptimizationEnum.FasterResponseTime:
						return 1;
					default:
						return CPUThreadCount;
				}
			}
		}

		[DisplayName("Node performance optimization")]
		[Browsable(true)]
		public NodePerformanceOptimizationEnum NodePerformanceOptimization
		{
			get
			{
				if (PrimaryAccelerator == null)
					return _nodePerformance;
				else
					return PrimaryAccelerator.NodePerformanceOptimization;
			}
			set
			{
				SetPropertyField(this, "NodePerformanceOptimization", ref _nodePerformance, value);
			}
		}

		#endregion simple props

		#region Read-only props
		/// <summary>
		/// Always reports and stores Linux64, whatever is assigned, including the Win32 set by the
		/// MachineInfo constructor and the value parsed in CreateFromXml.
		/// </summary>
		public override OSVersion OS
		{
			get
			{
				return OSVersion.Linux64; // Accelerator cannot be on non linux.
			}
			set
			{
				base.OS = OSVersion.Linux64; //just assigning Linux Anyway.
			}
		}

		public override int CPUThreadCount
		{
			get
			{
				// Until a count is assigned, Standard gives 4 and Extended 12, and a Type outside
				// those two falls through to the base field, which starts at 1.
				if (!_cpuThreadCountInitialized)
				{
					switch (_acceleratorType)
					{
						case AcceleratorType.Standard:
							{
								return 4;
							}
						case AcceleratorType.Extended:
							{
								return 12;
							}
					}
				}
				return base.CPUThreadCount;
			}
			set
			{
				// Setting the flag first means any assignment, even of the current value, ends the
				// type-based default.
				_cpuThreadCountInitialized = true;
				base.CPUThreadCount = value;
			}
		}

		/// <summary>
		/// When non-null, only the five matching settings are taken from this machine; Type, login,
		/// SpareNodes, CPU thread count and ServerMode stay local.
		/// </summary>
		[Browsable(false)]
		public AcceleratorMachineInfo PrimaryAccelerator { get; set; }

		#endregion read-only props

		/// <summary>
		/// Copies the primary's matching settings into this object's own fields, so they survive
		/// clearing PrimaryAccelerator. A null primary changes nothing.
		/// </summary>
		public void RefreshFromPrimary(AcceleratorMachineInfo primary)
		{
			if (primary == null)
				return;

			IrisSpeedRotation = primary.IrisSpeedRotation;
			Speed = primary.Speed;
			NodeMatchingMode = primary.NodeMatchingMode;
			NodePerformanceOptimization = primary.NodePerformanceOptimization;
			MaxMinutiaCount = primary.MaxMinutiaCount;
		}

		/// <summary>
		/// Getters are used, so a linked machine writes its primary's matching settings. The thread
		/// count goes under the name CPUCoreCount, and Description only when non-null.
		/// </summary>
		public override void WriteInfo(XmlWriter writer)
		{
			writer.WriteStartElement(XmlName);

			writer.WriteAttributeString("DeploymentAddress", DeploymentAddress);
			writer.WriteAttributeString("CPUCoreCount", CPUThreadCount.ToString());
			writer.WriteAttributeString("OS", OS.ToString());

			writer.WriteAttributeString("NodePerformanceOptimization", NodePerformanceOptimization.ToString());
			writer.WriteAttributeString("Type", Type.ToString());
			writer.WriteAttributeString("IrisSpeedRotation", IrisSpeedRotation.ToString());
			writer.WriteAttributeString("MaxMinutiaCount", MaxMinutiaCount.ToString());

			writer.WriteAttributeString("Speed", Speed.ToString());

			writer.WriteAttributeString("ServerMode", ServerMode.ToString());

			writer.WriteAttributeString("NodeMatchingMode", NodeMatchingMode.ToString());

			writer.WriteAttributeString("SpareNodes", SpareNodes.ToString());

			writer.WriteAttributeString("UserName", UserName);
			writer.WriteAttributeString("Password", Password);

			if (_description != null)
			{
				writer.WriteAttributeString("Description", _description);
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Returns null unless the reader is on an AcceleratorMachineInfo element. Every attribute
		/// but Description is required: a missing one reaches a Parse call as null and throws.
		/// </summary>
		public static new AcceleratorMachineInfo CreateFromXml(XmlReader reader)
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == XmlName)
			{
				AcceleratorMachineInfo accelerator = new AcceleratorMachineInfo(reader.GetAttribute("DeploymentAddress"));

				// Assigning here ends the type-based default, so the stored count is kept even
				// though Type is set afterwards.
				accelerator.CPUThreadCount = int.Parse(reader.GetAttribute("CPUCoreCount"));

				accelerator.OS = (OSVersion)Enum.Parse(typeof(OSVersion), reader.GetAttribute("OS"));

				accelerator.NodePerformanceOptimization = (NodePerformanceOptimizationEnum)Enum.Parse(typeof(NodePerformanceOptimizationEnum), reader.GetAttribute("NodePerformanceOptimization"));
				accelerator.Type = (AcceleratorType)Enum.Parse(typeof(AcceleratorType), reader.GetAttribute("Type"));
				accelerator.IrisSpeedRotation = int.Parse(reader.GetAttribute("IrisSpeedRotation"));
				accelerator.MaxMinutiaCount = int.Parse(reader.GetAttribute("MaxMinutiaCount"));

				accelerator.Speed = (PrematchSpeed)Enum.Parse(typeof(PrematchSpeed), reader.GetAttribute("Speed"));

				accelerator.SetServerMode((AcceleratorServerMode)Enum.Parse(typeof(AcceleratorServerMode), reader.GetAttribute("ServerMode")));

				accelerator.NodeMatchingMode = (NodeMatchingModeEnum)Enum.Parse(typeof(NodeMatchingModeEnum), reader.GetAttribute("NodeMatchingMode"));

				accelerator.UserName = reader.GetAttribute("UserName");
				accelerator.Password = reader.GetAttribute("Password");

				accelerator.SpareNodes = bool.Parse(reader.GetAttribute("SpareNodes"));

				if(reader.MoveToAttribute("Description"))
				{
					accelerator.Description = reader.GetAttribute("Description");
				}

				return accelerator;
			}

			return null;
		}

		/// <summary>
		/// Resets matching settings, server mode and spare nodes by writing fields directly; only
		/// SpareNodes is announced here. Type, login and CPU thread count are kept.
		/// </summary>
		public override void SetDefaultParameters()
		{
			base.SetDefaultParameters();
			_irisSpeedRotation = 15;
			_maxMinutiaCount = 0;
			_speed = PrematchSpeed.High;
			_nodeMatchingMode = NodeMatchingModeEnum.Fingerprints;
			_nodePerformance = NodePerformanceOptimizationEnum.FasterResponseTime;
			_serverMode = AcceleratorServerMode.Primary;
			_spareNodes = false;
			OnPropertyChanged(this, "SpareNodes");
		}
	}
}

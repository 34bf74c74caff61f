/*
 * Manages a cluster configuration project on disk: it writes a ConfigurationInfo model to an XML
 * project file plus per-machine configuration folders, rebuilds the model from such a file or an
 * embedded template, copies SDK binaries next to the saved configurations with start scripts, and
 * sends configurations to accelerator machines over HTTP. SaveProject writes its sections in the
 * order settings, machines, databases, clusters, accelerator machines, accelerators, then compares
 * the old and new file text to delete folders that are no longer referenced. ImportProject walks
 * the same elements in document order through Tactic; Node and Additional elements attach to the
 * server most recently loaded from a PrimaryServer or Accelerator element, so element order
 * matters. ExportBinaryFiles reads the file named by CurrentProject and takes source files from
 * SDKDirectory and the mutable required-file lists. All state is static and shared by every
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Net;
using System.Drawing;
using System.Collections;
using Neurotec.ClusterConfigurator.InfoObjects;
using Neurotec.ClusterConfigurator.Properties;
using System.Windows.Forms;


namespace Neurotec.ClusterConfigurator.Manipulation
{
	public class Project
	{
		#region Private fields

		/// <summary>
		/// Each specific kind ORs its own bit with a base bit, Server (0x1) or Node (0x2), so the
		/// test (x &amp; Server) == Server picks out every server kind. For example, ParallelServer
		/// is 0x8 | 0x1 = 0x9, and SpareNode is 0x20 | 0x2 = 0x22.
		/// </summary>
		[Flags]
		private enum ItemType
		{
			Server = 0x1,
			PrimaryServer = 0x4 | Server,
			ParallelServer = 0x8 | Server,
			SecondaryServer = 0x10 | Server,
			Node = 0x2,
			SpareNode = 0x20 | Node,
			WorkingNode = 0x40 | Node,
		}

		/// <summary>
		/// Path of the project file that ExportBinaryFiles reads. When it is null, export does
		/// nothing, and LoadTemplate sets it back to null.
		/// </summary>
		private static string _currentProject = null;
		/// <summary>
		/// Prefix for every SDK source path in GetRequiredFiles. The SDKDirectory setter gives it a
		/// trailing separator, so plain concatenation works.
		/// </summary>
		private static string _sdkDir = null;

		/// <summary>
		/// Bin folders are relative to the SDK directory. GetRequiredFiles appends an NClusterNode
		/// or NClusterServer subfolder to them, but not to the Lib folders.
		/// </summary>
		public static readonly string Win32Path = String.Format("Bin{0}Win32_x86{0}Server{0}", Path.DirectorySeparatorChar);
		public static readonly string Win64Path = String.Format("Bin{0}Win64_x64{0}Server{0}", Path.DirectorySeparatorChar);

		public static readonly string Linux32Path = String.Format("Bin{0}Linux_x86{0}", Path.DirectorySeparatorChar);
		public static readonly string Linux64Path = String.Format("Bin{0}Linux_x86_64{0}", Path.DirectorySeparatorChar);

		public static readonly string Linux32LibPath = String.Format("Lib{0}Linux_x86{0}", Path.DirectorySeparatorChar);
		public static readonly string Linux64LibPath = String.Format("Lib{0}Linux_x86_64{0}", Path.DirectorySeparatorChar);

		/// <summary>
		/// Mac uses one universal bin folder for both bitnesses and reuses the Linux lib folder
		/// names.
		/// </summary>
		public static readonly string Mac32Path = String.Format("Bin{0}MacOSX_universal{0}", Path.DirectorySeparatorChar);
		public static readonly string Mac64Path = Mac32Path;

		public static readonly string Mac32LibPath = Linux32LibPath;
		public static readonly string Mac64LibPath = Linux64LibPath;

		/// <summary>
		/// A list of file names, each with a Required flag. Clone copies every RequiredFile, so
		/// changing a working list never changes the Default list it was cloned from.
		/// </summary>
		public class RequiredFilesCollection : List<RequiredFile>, ICloneable
		{
			public RequiredFilesCollection(params RequiredFile[] vals)
			{
				if (vals != null) AddRange(vals);
			}

			#region ICloneable Members

			public object Clone()
			{
				RequiredFilesCollection cl = new RequiredFilesCollection();

				foreach (RequiredFile item in this)
				{
					cl.Add(item.Clone() as RequiredFile);
				}

				return cl;
			}

			#endregion

			public List<String> GetRequired()
			{
				return GetRequired(true);
			}

			/// <summary>
			/// Passing false returns the names flagged as not required. List order is kept in both
			/// cases.
			/// </summary>
			public List<String> GetRequired(bool required)
			{
				return FindAll(x => x.Required == required).ConvertAll(x => x.File);
			}
		};

		/// <summary>
		/// New entries start as required. Clone carries the flag over.
		/// </summary>
		public class RequiredFile : ICloneable
		{
			public RequiredFile(string file)
			{
				File = file;
				Required = true;
			}

			public bool Required { get; set; }
			public string File { get; set; }

			#region ICloneable Members

			public object Clone()
			{
				return new RequiredFile(File) { Required = Required };
			}

			#endregion
		}

		/// <summary>
		/// The Default fields are readonly references. Each matching field without the Default
		/// prefix is a separate deep copy, and GetRequiredFiles reads only those copies.
		/// </summary>
		public static readonly RequiredFilesCollection DefaultWinReqNodeBin = new RequiredFilesCollection(
				new RequiredFile("NClusterNode.exe"),
				new RequiredFile("NClusterNodeService.exe"),
				new RequiredFile("NBiometrics.dll"),
				new RequiredFile("NCore.dll"),
				new RequiredFile("NMedia.dll"),
				new RequiredFile("NMediaProc.dll"),
				new RequiredFile("NLicensing.dll"),
				new RequiredFile("sqlite_node_drv.dll"),
				new RequiredFile("sqlite3.dll"),
				new RequiredFile("mssql_node_drv.dll"),
				new RequiredFile("msaccess_node_drv.dll"),
				new RequiredFile("mysql_node_drv.dll"),
				new RequiredFile("memory_node_drv.dll"),
				new RequiredFile("odbc_node_drv.dll")
			);

		/// <summary>
		/// This field is public and reassignable. GetRequiredFiles reads whatever list it holds at
		/// call time.
		/// </summary>
		public static RequiredFilesCollection WinReqNodeBin = DefaultWinReqNodeBin.Clone() as RequiredFilesCollection;

		public static readonly RequiredFilesCollection DefaultWinReqServerBin = new RequiredFilesCollection(
				new RequiredFile("NClusterServer.exe"),
				new RequiredFile("NClusterServerService.exe"),
				new RequiredFile("mysql_drv.dll"),
				new RequiredFile("mssql_drv.dll"),
				new RequiredFile("NBiometrics.dll"),
				new RequiredFile("NCore.dll"),
				new RequiredFile("NMedia.dll"),
				new RequiredFile("NMediaProc.dll"),
				new RequiredFile("NLicensing.dll"),
				new RequiredFile("oracle_drv.dll"),
				new RequiredFile("sqlite_drv.dll"),
				new RequiredFile("sqlite3.dll"),
				new RequiredFile("odbc_drv.dll")
			);

		public static RequiredFilesCollection WinReqServerBin = DefaultWinReqServerBin.Clone() as RequiredFilesCollection;

		/// <summary>
		/// On Linux the bin folder holds only the executable; the shared libraries are listed in
		/// the Lib collections.
		/// </summary>
		public static readonly RequiredFilesCollection DefaultLinuxReqNodeBin = new RequiredFilesCollection(
				new RequiredFile("NClusterNode")
			);

		public static RequiredFilesCollection LinuxReqNodeBin = DefaultLinuxReqNodeBin.Clone() as RequiredFilesCollection;

		public static readonly RequiredFilesCollection DefaultLinuxReqNodeLib = new RequiredFilesCollection(
				new RequiredFile("libNBiometrics.so"),
				new RequiredFile("libNCore.so"),
				new RequiredFile("libNMedia.so"),
				new RequiredFile("libNMediaProc.so"),
				new RequiredFile("libNLicensing.so"),
				new RequiredFile("sqlite_node_drv.so"),
				new RequiredFile("libsqlite3.so"),
				new RequiredFile("mysql_node_drv.so"),
				new RequiredFile("memory_node_drv.so"),
				new RequiredFile("postgres_node_drv.so"),
				new RequiredFile("odbc_node_drv.so")
			);

		public static RequiredFilesCollection LinuxReqNodeLib = DefaultLinuxReqNodeLib.Clone() as RequiredFilesCollection;

		public static readonly RequiredFilesCollection DefaultLinuxReqServerBin = new RequiredFilesCollection(
				new RequiredFile("NClusterServer")
			);

		public static RequiredFilesCollection LinuxReqServerBin = DefaultLinuxReqServerBin.Clone() as RequiredFilesCollection;

		public static readonly RequiredFilesCollection DefaultLinuxReqServerLib = new RequiredFilesCollection(
				new RequiredFile("mysql_drv.so"),
				new RequiredFile("libNBiometrics.so"),
				new RequiredFile("libNCore.so"),
				new RequiredFile("libNMedia.so"),
				new RequiredFile("libNMediaProc.so"),
				new RequiredFile("libNLicensing.so"),
				new RequiredFile("oracle_drv.so"),
				new RequiredFile("sqlite_drv.so"),
				new RequiredFile("postgres_drv.so"),
				new RequiredFile("libsqlite3.so"),
				new RequiredFile("odbc_drv.so")
			);

		public static RequiredFilesCollection LinuxReqServerLib = DefaultLinuxReqServerLib.Clone() as RequiredFilesCollection;

		/// <summary>
		/// Static initializers run in textual order, so the Linux defaults declared above already
		/// exist when they are cloned here. The Mac lists are independent copies of them.
		/// </summary>
		public static readonly RequiredFilesCollection DefaultMacReqServerBin = DefaultLinuxReqServerBin.Clone() as RequiredFilesCollection;

		public static RequiredFilesCollection MacReqServerBin = DefaultMacReqServerBin.Clone() as RequiredFilesCollection;

		public static readonly RequiredFilesCollection DefaultMacReqNodeBin = DefaultLinuxReqNodeBin.Clone() as RequiredFilesCollection;

		public static RequiredFilesCollection MacReqNodeBin = DefaultMacReqNodeBin.Clone() as RequiredFilesCollection;

		public static readonly RequiredFilesCollection DefaultMacReqServerLib = DefaultLinuxReqServerLib.Clone() as RequiredFilesCollection;

		public static RequiredFilesCollection MacReqServerLib = DefaultMacReqServerLib.Clone() as RequiredFilesCollection;

		public static readonly RequiredFilesCollection DefaultMacReqNodeLib = DefaultLinuxReqNodeLib.Clone() as RequiredFilesCollection;

		public static RequiredFilesCollection MacReqNodeLib = DefaultMacReqNodeLib.Clone() as RequiredFilesCollection;

		#endregion

		#region Public Properties

		public static string CurrentProject
		{
			get
			{
				return _currentProject;
			}
			set
			{
				_currentProject = value;
			}
		}

		/// <summary>
		/// The setter appends a separator when the value is not blank. For example, "C:\SDK"
		/// becomes "C:\SDK\". A whitespace-only value is stored unchanged. The value must be
		/// non-null, because Trim is called on it.
		/// </summary>
		public static string SDKDirectory
		{
			get
			{
				return _sdkDir;
			}
			set
			{
				_sdkDir = value;
				if (_sdkDir.Trim() != String.Empty)
				{
					if (!_sdkDir.EndsWith(new string(Path.DirectorySeparatorChar, 1)))
					{
						_sdkDir += Path.DirectorySeparatorChar;
					}
				}
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Builds five new template objects from embedded resources on every call. Each object
		/// parses its own XML to fill Name and Description.
		/// </summary>
		public static TemplateProject[] GetAvailableTemplates()
		{
			TemplateProject[] projs = new TemplateProject[]
            {
                new TemplateProject(Resources.t1) { ScreenShot = Resources.img_t1 },
                new TemplateProject(Resources.t2) { ScreenShot = Resources.img_t2 },
                new TemplateProject(Resources.t3) { ScreenShot = Resources.img_t3 },
                new TemplateProject(Resources.t4) { ScreenShot = Resources.img_t4 },
                new TemplateProject(Resources.t5) { ScreenShot = Resources.img_t5 }
            };
			return projs;
		}

		public class TemplateProject
		{
			/// <summary>
			/// Scans the whole template. Name and Description come from the attributes of a
			/// ClusterConfiguratorProject element; if there are several such elements the last one
			/// wins, and an attribute that is missing leaves its property null. Malformed XML makes
			/// Read throw, and finally still closes the reader.
			/// </summary>
			public TemplateProject(string template)
			{
				Template = template;

				/* read name and description */

				XmlReader reader = null;
				try
				{
					reader = XmlReader.Create(new StringReader(template));
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							if (reader.Name == "ClusterConfiguratorProject")
							{
								if (reader.MoveToAttribute("name")) Name = reader.Value;
								if (reader.MoveToAttribute("description")) Description = reader.Value;
							}
						}
					}
				}
				finally
				{
					if (reader != null) reader.Close();
				}
			}

			public Image ScreenShot { get; set; }
			public string Template { get; set; }
			public string Name { get; set; }
			public string Description { get; set; }
			public string TemplateFile { get; set; }
		}

		/// <summary>
		/// Returns the first path that is not on disk and not in ignore, or null when every path is
		/// present or ignored. The check is repeated on each call, so after Retry a file copied
		/// into the SDK meanwhile is no longer reported.
		/// </summary>
		private static string AllFilesExist(ICollection<string> files, ICollection<string> ignore)
		{
			foreach (string file in files)
			{
				if (!File.Exists(file) && !ignore.Contains(file)) return file;
			}
			return null;
		}

		/// <summary>
		/// Builds absolute source paths for the required files only. Example: a Win64 node with SDK
		/// "C:\SDK\" gives "C:\SDK\Bin\Win64_x64\Server\NClusterNode\NClusterNode.exe". For a
		/// Linux64 server, library paths look like "C:\SDK\Lib\Linux_x86_64\libNCore.so". The os
		/// argument must be one of the five values handled in the switch.
		/// </summary>
		private static List<string> GetRequiredFiles(OSVersion os, bool isNode)
		{
			string dir = (isNode ? "NClusterNode" : "NClusterServer") + Path.DirectorySeparatorChar;
			string libPath = String.Empty;
			string binPath = String.Empty;

			List<String> bin = null;
			List<String> lib = null;

			switch (os)
			{
				case OSVersion.Win32:
				case OSVersion.Win64:
					{
						binPath = (os == OSVersion.Win32) ? Win32Path : Win64Path;
						if (isNode)
						{
							bin = WinReqNodeBin.GetRequired();
						}
						else
						{
							bin = WinReqServerBin.GetRequired();
						}

					}
					break;

				case OSVersion.Linux32:
				case OSVersion.Linux64:
					{
						binPath = (os == OSVersion.Linux32) ? Linux32Path : Linux64Path;
						libPath = (os == OSVersion.Linux32) ? Linux32LibPath : Linux64LibPath;
						if (isNode)
						{
							bin = LinuxReqNodeBin.GetRequired();
							lib = LinuxReqNodeLib.GetRequired();
						}
						else
						{
							bin = LinuxReqServerBin.GetRequired();
							lib = LinuxReqServerLib.GetRequired();
						}
					}
					break;

				case OSVersion.MacOSX:
					{
						binPath = Mac32Path;
						libPath = Mac32LibPath;
						if (isNode)
						{
							bin = MacReqNodeBin.GetRequired();
							lib = MacReqNodeLib.GetRequired();
						}
						else
						{
							bin = MacReqServerBin.GetRequired();
							lib = MacReqServerLib.GetRequired();
						}
					}
					break;
			}

			// Bin entries include the node or server subfolder in dir; lib entries below use
			// libPath alone.
			List<string> res = bin.ConvertAll<string>(delegate(string x)
			{
				return _sdkDir + binPath + dir + x;
			});

			if (lib != null && lib.Count > 0)
			{
				res.AddRange(lib.ConvertAll<string>(delegate(string x)
				{
					return _sdkDir + libPath + x;
				}));
			}

			return res;
		}

		/// <summary>
		/// Each key is a machine folder path ending in a separator, as built by ExportBinaryFiles.
		/// Servers of all kinds are numbered 1..n in the order they were read, and nodes likewise.
		/// For example, the kinds [Primary, WorkingNode, Secondary, SpareNode] give primary
		/// NClusterServer1, secondary NClusterServer2, working NClusterNode1 and spare
		/// NClusterNode2. These names match the folders only when the project file lists items in
		/// the order SaveProject numbered them.
		/// </summary>
		private static void CreateStartupScripts(Dictionary<String, List<ItemType>> bats)
		{
			foreach (string key in bats.Keys)
			{
				ItemType[] types = bats[key].ToArray();

				ItemType[] serverTypes = Array.FindAll(types, delegate(ItemType x) { return (x & ItemType.Server) == ItemType.Server; });
				List<String> serverPrimary = new List<String>();
				List<String> serverParallel = new List<String>();
				List<String> serverSecondary = new List<String>();

				ItemType[] nodeTypes = Array.FindAll(types, delegate(ItemType x) { return (x & ItemType.Node) == ItemType.Node; });
				List<String> nodeWorking = new List<String>();
				List<String> nodeSpare = new List<String>();

				for (int i = 0; i < serverTypes.Length; i++)
				{
					if (serverTypes[i] == ItemType.PrimaryServer)
					{
						serverPrimary.Add(String.Format("NClusterServer{0}", i + 1));
					}
					else if (serverTypes[i] == ItemType.ParallelServer)
					{
						serverParallel.Add(String.Format("NClusterServer{0}", i + 1));
					}
					else
					{
						serverSecondary.Add(String.Format("NClusterServer{0}", i + 1));
					}
				}

				for (int i = 0; i < nodeTypes.Length; i++)
				{
					String name = String.Format("NClusterNode{0}", i + 1);
					if (nodeTypes[i] == ItemType.SpareNode)
					{
						nodeSpare.Add(name);
					}
					else
					{
						nodeWorking.Add(name);
					}
				}

				// The last non-empty segment of the folder path is the deployment address that
				// SaveProject used as the folder name.
				string[] keys = key.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

				string keyIP = keys[keys.Length - 1];

				MachineInfo mi = ConfigurationInfo.Instance.Machines.GetMachine(keyIP);
				// An address that is not a known machine gets Windows scripts.
				if (mi == null || mi.OS == OSVersion.Win32 || mi.OS == OSVersion.Win64)
					SaveStartScriptWindows(key, nodeSpare, nodeWorking, serverPrimary, serverParallel, serverSecondary);
				else
					SaveStartScriptUnix(key, nodeSpare, nodeWorking, serverPrimary, serverParallel, serverSecondary);
			}
		}

		/// <summary>
		/// Requires a saved project whose item folders already exist, because File.Copy does not
		/// create directories. Returns true when CurrentProject is null, with nothing done. Returns
		/// false when the user aborts, in which case earlier items are already copied and no
		/// scripts are written.
		/// </summary>
		public static bool ExportBinaryFiles(IWin32Window owner)
		{
			Dictionary<String, List<ItemType>> binFilesToAdd = new Dictionary<String, List<ItemType>>();
			MachineInfoCollection machineList = new MachineInfoCollection();

			if (_currentProject != null)
			{
				XmlReader reader = null;
				try
				{
					String projectDir = Path.GetDirectoryName(_currentProject);

					reader = XmlReader.Create(_currentProject);
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							switch (reader.Name)
							{
								// Machines are collected as they are read. SaveProject writes the
								// Machines section before Clusters, so the lookups below can find
								// them.
								case "MachineInfo":
									{
										machineList.Add(MachineInfo.CreateFromXml(reader));
										continue;
									}
								case "Node":
								case "Server":
								case "PrimaryServer":
									{
										// An element named Server is a secondary server. A
										// PrimaryServer element becomes parallel when its
										// IsParallel attribute parses as true.
										bool isNode = reader.Name == "Node";
										bool isSpare = false;
										bool isServer = reader.Name == "Server";
										bool isParallel = false;

										if (isNode)
										{
											isSpare = reader.GetAttribute("IsSpare") == "True";
										}
										else
										{
											String isParallelStr = reader.GetAttribute("IsParallel");
											if (isParallelStr != null)
											{
												isParallel = bool.Parse(isParallelStr);
											}
										}

										String deploymentAddress = null;
										if (reader.MoveToAttribute(XmlDeploymentAddrString))
										{
											deploymentAddress = reader.GetAttribute(XmlDeploymentAddrString);
										}

										MachineInfo mi = null;
										if (deploymentAddress != null)
										{
											mi = machineList.GetMachine(deploymentAddress);
										}

										// Items with no address, or with an address not in
										// machineList, get the Linux64 file set.
										OSVersion os = (mi != null) ? mi.OS : OSVersion.Linux64;

										// The Path attribute starts with a separator, so
										// itemPathFull contains a doubled separator after
										// projectDir.
										String itemPath = Path.GetDirectoryName(reader.GetAttribute("Path")) + Path.DirectorySeparatorChar;
										String itemPathFull = projectDir + Path.DirectorySeparatorChar + itemPath;

										List<String> required = GetRequiredFiles(os, isNode);
										
										List<String> ignore = new List<String>();
										String file = null;
										// Loops until every missing file has been ignored or
										// found. Retry shows the same file again if it is still
										// missing, and Abort or Cancel stops the whole export.
										while ((file = AllFilesExist(required, ignore)) != null)
										{
											String str = "Required file not found in SDK directory: " + file;
											DialogResult dr = LongTaskForm.ThreadSafeMessageBox(owner as Form, str,
												"File not found", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
											if (dr == DialogResult.Ignore)
											{
												ignore.Add(file);
											}
											else if (dr == DialogResult.Abort || dr == DialogResult.Cancel)
											{
												return false;
											}
										}

										required.RemoveAll (delegate(string x) { return ignore.Contains(x); });

										foreach (String filePath in required)
										{
											File.Copy(filePath, itemPathFull + Path.GetFileName(filePath), true);
										}

										DirectoryInfo dif = Directory.GetParent(projectDir + itemPath);
										String itemKey = (projectDir + itemPath).Replace(dif.Name, "").Replace (new string(Path.DirectorySeparatorChar, 2), new string (Path.DirectorySeparatorChar, 1));
										if (!binFilesToAdd.ContainsKey(itemKey))
										{
											binFilesToAdd[itemKey] = new List<ItemType>();
										}

										ItemType i = ItemType.PrimaryServer;
										if (isNode)
										{
											i = isSpare ? ItemType.SpareNode : ItemType.WorkingNode;
										}
										else
										{
											i = isServer ? ItemType.SecondaryServer : (isParallel ? ItemType.ParallelServer : ItemType.PrimaryServer);
										}

										binFilesToAdd[itemKey].Add(i); 
									}
									break;
							}
						}
					}
					// Scripts are written only after every item has been processed without an
					// abort.
					CreateStartupScripts(binFilesToAdd);
				}
				finally
				{
					if (reader != null) reader.Close();
				}
			}
			
			return true;
		}

		/// <summary>
		/// Notifications are suspended while files load. The finally block turns them back on and
		/// raises a single change notification, even when a file fails part way through.
		/// </summary>
		public static void ImportConfigurationFiles(ConfigurationInfo config, params String[] fileList)
		{
			try
			{
				config.SuspendModelChangedMessages = true;
				foreach (string file in fileList)
				{
					Tactic.LoadConfigurationFile(config, file);
				}
			}
			finally
			{
				config.SuspendModelChangedMessages = false;
				config.NotifyModelChanged();
			}
		}

		#region Remove old directories

		/// <summary>
		/// Works on the raw project text rather than parsed XML. It compares old and new Path
		/// values, then machine folders, then accelerator addresses, and deletes whatever only the
		/// old text references. It returns a newline-separated list of directories it could not
		/// delete, or an empty string when all deletions succeeded.
		/// </summary>
		public static string RemoveOldFolders(string oldProj, string newProj, string dir, string confDir)
		{
			/* remove old folders */
			string res = string.Empty;
			// Splitting on Path=" makes every piece after the first begin with a path value.
			// RemoveAt(0) drops the text before the first Path attribute, and the ConvertAll cuts
			// each piece at its closing quote.
			var oldConfFolders = new List<string>(oldProj.Split(new string[] { "Path=\"" },
				StringSplitOptions.RemoveEmptyEntries));
			oldConfFolders.RemoveAt(0);
			oldConfFolders = oldConfFolders.ConvertAll<string>(delegate(string x) { return x.Substring(0, x.IndexOf('"')); });

			var newConfFolders = new List<string>(newProj.Split(new string[] { "Path=\"" },
				StringSplitOptions.RemoveEmptyEntries));
			newConfFolders.RemoveAt(0);
			newConfFolders = newConfFolders.ConvertAll<string>(delegate(string x) { return x.Substring(0, x.IndexOf('"')); });

			foreach (var confFolder in oldConfFolders)
			{
				if (!newConfFolders.Contains(confFolder))
				{
					var directory = Path.GetDirectoryName(dir + confFolder);
					if (Directory.Exists(directory))
					{
						try
						{
							Directory.Delete(directory, true);
						}
						catch (Exception)
						{
							res += String.Format("{0}\n", directory);
						}
					}
				}
			}

			oldConfFolders = oldConfFolders.ConvertAll<string>(delegate(string x) { return x.Substring(0, IndexOf(x, Path.DirectorySeparatorChar, 3)); });

			newConfFolders = newConfFolders.ConvertAll<string>(delegate(string x) { return x.Substring(0, IndexOf(x, Path.DirectorySeparatorChar, 3)); });

			oldConfFolders = GetWithoutDuplicates(oldConfFolders);
			newConfFolders = GetWithoutDuplicates(newConfFolders);

			// A machine folder is removed only when no new path lies under it.
			foreach (var confFolder in oldConfFolders)
			{
				if (!newConfFolders.Contains(confFolder) && Directory.Exists(dir + Path.DirectorySeparatorChar + confFolder))
				{
					try
					{
						Directory.Delete(dir + Path.DirectorySeparatorChar + confFolder, true);
					}
					catch (Exception)
					{
						res += String.Format("{0}\n", dir + Path.DirectorySeparatorChar + confFolder);
					}
				}
			}

			/* delete accelerator folders */
			var oldAcceleratorFolders = new List<string>(oldProj.Split(new string[] { "<", "/>", "/ >" },
				StringSplitOptions.RemoveEmptyEntries));
			// Pieces that start with the element name are AcceleratorMachineInfo elements. Each
			// must contain a DeploymentAddress attribute, because index [1] of the split is taken.
			oldAcceleratorFolders.RemoveAll(delegate(string x) { return !x.StartsWith("AcceleratorMachineInfo"); });

			oldAcceleratorFolders = oldAcceleratorFolders.ConvertAll<string>(delegate(string x) { return x.Split(new string[] { "DeploymentAddress=\"" }, StringSplitOptions.RemoveEmptyEntries)[1]; });
			oldAcceleratorFolders = oldAcceleratorFolders.ConvertAll<string>(delegate(string x) { return x.Substring(0, x.IndexOf('"')); });

			var newAccelerators = new List<string>(newProj.Split(new string[] { "<", "/>", "/ >" },
				StringSplitOptions.RemoveEmptyEntries));
			newAccelerators.RemoveAll(delegate(string x) { return !x.StartsWith("AcceleratorMachineInfo"); });

			newAccelerators = newAccelerators.ConvertAll<string>(delegate(string x) { return x.Split(new string[] { "DeploymentAddress=\"" }, StringSplitOptions.RemoveEmptyEntries)[1]; });
			newAccelerators = newAccelerators.ConvertAll<string>(delegate(string x) { return x.Substring(0, x.IndexOf('"')); });

			oldAcceleratorFolders.RemoveAll(delegate(string x) { return newAccelerators.Contains(x); });

			foreach (var machineAddr in oldAcceleratorFolders)
			{
				// Accelerator folders live at dir/confDir/address, matching where SaveProject
				// writes them.
				var d = Path.Combine(Path.Combine(dir, confDir), machineAddr);
				if (Directory.Exists(d))
				{
					try
					{
						Directory.Delete(d, true);
					}
					catch
					{
						res += String.Format("{0}\n", d);
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Returns the index of the n-th occurrence of value, counting from 1, or -1 when there are
		/// fewer. For example, IndexOf("\a\b\c", '\\', 3) returns 4. A zero or negative n never
		/// reaches zero, so the result is -1.
		/// </summary>
		private static int IndexOf(string str, char value, int n)
		{
			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] == value)
				{
					if (--n == 0)
					{
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Keeps the first occurrence of each item in its original order.
		/// </summary>
		private static List<String> GetWithoutDuplicates(List<String> list)
		{
			List<String> res = new List<String>();
			foreach (var item in list)
			{
				if (!res.Contains(item))
				{
					res.Add(item);
				}
			}
			return res;
		}
		#endregion

		/// <summary>
		/// Returns an empty string for machines that Tactic.IsConnectedToAny reports as
		/// unconnected. Otherwise it returns an address line (labelled with the description when
		/// there is one), the opened ports, and four counts, using "\n" line ends that SaveReadme
		/// converts to "\r\n".
		/// </summary>
		private static String GetMachineReadme(ConfigurationInfo config, MachineInfo machine)
		{
			string serverAddressList = "";
			{
				if (Tactic.IsConnectedToAny(config, machine))
				{
					if (machine.Description != "")
						serverAddressList += String.Format("Machine {0} address: {1}\n", machine.Description, machine.DeploymentAddress);
					else
						serverAddressList += String.Format("Machine Address: {0}\n", machine.DeploymentAddress);
				}
				else
					return "";
			}

			int[] ports = config.GetMachineOpenedPorts(machine);
			if (ports.Length > 0)
			{
				serverAddressList += "\topened ports:\n";
			}
			foreach (var port in ports)
			{
				serverAddressList += String.Format("\t\t{0}\n", port);
			}

			{
				// The boolean argument selects which GetNodeCount result feeds each labelled line
				// below.
				int clusterNodeCount = config.GetNodeCount(machine, true);
				int spareNodeCount = config.GetNodeCount(machine, false);
				int primarySrvCount = config.GetPrimaryServerCount(machine);
				int secondarySrvCount = config.GetSecondaryServerCount(machine);
				serverAddressList += String.Format("\tCluster server count  : {0}\n", primarySrvCount);
				serverAddressList += String.Format("\tCluster node count    : {0}\n", clusterNodeCount);
				serverAddressList += String.Format("\tSecondary server count: {0}\n", secondarySrvCount);
				serverAddressList += String.Format("\tSpare node count      : {0}\n", spareNodeCount);
				serverAddressList += "\n";
			}

			return serverAddressList;
		}

		/// <summary>
		/// Overwrites fileName. Each cluster's primary server is written with its secondary servers
		/// indented below it, followed by a block for each connected machine.
		/// </summary>
		public static void SaveReadme(ConfigurationInfo config, string fileName)
		{
			TextWriter tw = new StreamWriter(fileName, false);

			foreach (ClusterInfo cluster in config.Clusters)
			{
				tw.WriteLine(String.Format("Cluster connection address: {0} ; client port: {1} ; admin port: {2}",
					cluster.PrimaryServer.DeploymentAddress,
					cluster.PrimaryServer.ClientListenPort,
					cluster.PrimaryServer.AdminListenPort));
				foreach (var secondaryServer in cluster.SecondaryServerList)
				{
					tw.WriteLine(String.Format("\tSECONDARY server address: {0} ; client port: {1} ; admin port: {2}",
					secondaryServer.DeploymentAddress,
					secondaryServer.ClientListenPort,
					secondaryServer.AdminListenPort));
				}
			}

			foreach (MachineInfo machine in config.Machines)
			{
				String version = GetMachineReadme(config, machine);
				version = version.Replace("\n", "\r\n");
				tw.Write(version);
			}

			tw.Close();
		}

		/// <summary>
		/// New files are always stamped with Version. Import accepts any version in
		/// CompatibleVersions.
		/// </summary>
		const string Version = "1.1";
		private static readonly string[] CompatibleVersions = new string[] { "1.0", "1.1" };

		/// <summary>
		/// Returns the version attribute of the first ClusterConfiguratorProject element. It
		/// returns null when the file cannot be read, is not well-formed up to that element, or
		/// lacks the attribute. The whole file is read first, so the file handle is released before
		/// parsing. With XmlResolver null, no external resources are resolved.
		/// </summary>
		private static string TryReadProjectVersion(string fileName)
		{
			string res = null;
			try
			{
				string contents = null;
				using (var reader = new StreamReader(fileName))
				{
					contents = reader.ReadToEnd();
				}
				var xml = new XmlTextReader(new StringReader(contents));
				xml.XmlResolver = null;
				while (xml.Read())
				{
					if ((xml.NodeType == XmlNodeType.Element) && (xml.Name == "ClusterConfiguratorProject"))
					{
						res = xml.GetAttribute("version");
						break;
					}
				}
			}
			catch 
			{
				res = null;
			}
			return res;
		}

		/* template path constants */
		
		private const string node_path = "{0}NClusterNode{1}{2}";
		private const string node_filename = "NClusterNode.conf";

		private const string server_path = "{0}NClusterServer{1}{2}";
		private const string server_filename = "NClusterServer.conf";

		/// <summary>
		/// In template mode no directories or configuration files are created, and each
		/// configuration is embedded as the text of its element. Otherwise configurations go to
		/// "&lt;project name&gt;.configs\&lt;address&gt;\NClusterServerN\" or "...\NClusterNodeN\",
		/// and folders the previous file referenced but the new one does not are deleted
		/// afterwards.
		/// </summary>
		public static void SaveProject(ConfigurationInfo config, String fileName, Boolean isTemplate)
		{
			Dictionary<String, int> serverCount = new Dictionary<string, int>();
			Dictionary<String, int> machineCount = new Dictionary<string, int>();
			Dictionary<NodeDatabaseInfo, int> nodeDatabaseNodeCount = new Dictionary<NodeDatabaseInfo, int>();

			var projFileName = Path.GetFileNameWithoutExtension(fileName);
			string projPath = Path.GetDirectoryName(fileName);
			string confDir = projFileName + ".configs" + Path.DirectorySeparatorChar;
			string fullPath = Path.Combine(projPath, confDir);
			string value = String.Empty;
			string subDir = String.Empty;

			// Read and old project
			string oldProj = null;
			// The previous file text is kept before it is overwritten, so RemoveOldFolders can
			// compare the old text with the new.
			if (File.Exists(fileName))
			{
				var oldProjReader = new StreamReader(fileName);
				oldProj = oldProjReader.ReadToEnd();
				oldProjReader.Close();
			}

			if (!isTemplate)
				Directory.CreateDirectory(fullPath);
			Int32 count = 0;
			/* save readme.txt */
			{
				// Any failure while writing the readme is swallowed, so it never stops the project
				// from being saved.
				try
				{
					SaveReadme(config, fullPath + "readme.txt");
				}
				catch { }
			}

			/* save project and configuration files */
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// Attributes go on separate lines. RemoveOldFolders' text splitting still finds
			// element names because each element starts right after "<".
			settings.NewLineOnAttributes = true;

			using (XmlWriter xproj = XmlWriter.Create(fileName, settings))
			{
				xproj.WriteStartDocument();
				xproj.WriteStartElement("ClusterConfiguratorProject");

				xproj.WriteAttributeString("version", Version);

				/* save settings */
				xproj.WriteStartElement("Settings");
				xproj.WriteAttributeString("UseIP", Addresses.UseIPAddressess.ToString());
				xproj.WriteAttributeString("IP", Addresses.NextIpAddress.ToString());
				xproj.WriteAttributeString("HostName", Addresses.HostPrefix);
				xproj.WriteAttributeString("UseAutoGeneratedPorts", Addresses.UseAutoGeneratedPorts.ToString());
				xproj.WriteEndElement();

				/* save configured machines */
				xproj.WriteStartElement("Machines");
				foreach (MachineInfo machine in config.Machines)
				{
					// Machines and clusters that come from accelerators are skipped here and
					// written under AcceleratorMachines and Accelerators instead.
					if (machine.IsFromAccelerator)
						continue;
					machine.WriteInfo(xproj);
				}
				xproj.WriteEndElement();

				/* save databases */
				xproj.WriteStartElement("Databases");
				foreach (DatabaseInfo db in config.Databases)
				{
					db.WriteInfo(xproj);
				}
				xproj.WriteEndElement();

				/* save clusters */
				xproj.WriteStartElement("Clusters");
				foreach (ClusterInfo cluster in config.Clusters)
				{
					if (cluster.PrimaryServer.IsFromAccelerator)
						continue;
					xproj.WriteStartElement("PrimaryServer");
					String primaryDir = Path.Combine(fullPath, cluster.PrimaryServer.DeploymentAddress) + Path.DirectorySeparatorChar;
					serverCount[primaryDir] = count = serverCount.ContainsKey(primaryDir) ? serverCount[primaryDir] + 1 : 1;
					subDir = String.Format(server_path, primaryDir, count, Path.DirectorySeparatorChar);
					value = String.Format("{0}" + server_filename, subDir, count);

					xproj.WriteAttributeString(XmlDeploymentAddrString, cluster.PrimaryServer.DeploymentAddress);
					// Stores the path relative to the project directory, with a leading separator.
					// ImportProject and ExportBinaryFiles prepend the project directory to it
					// again.
					xproj.WriteAttributeString("Path", value.Remove(0, projPath.Length));
					xproj.WriteAttributeString("IsParallel", cluster.PrimaryServer.IsParallel.ToString());
					
					if (!isTemplate)
					{
						Directory.CreateDirectory(primaryDir);
						Directory.CreateDirectory(subDir);
						cluster.PrimaryServer.Save(value);
					}
					else
					{
						xproj.WriteString(cluster.PrimaryServer.Save());
					}

					xproj.WriteStartElement("SecondaryServers");
					foreach (SecondaryServerInfo secondaryServer in cluster.SecondaryServerList)
					{
						String sdir = Path.Combine(fullPath, secondaryServer.DeploymentAddress) + Path.DirectorySeparatorChar;
						serverCount[sdir] = count = serverCount.ContainsKey(sdir) ? serverCount[sdir] + 1 : 1;
						subDir = String.Format(server_path, sdir, count, Path.DirectorySeparatorChar);
						value = String.Format("{0}" + server_filename, subDir);
						xproj.WriteStartElement("Server");
						xproj.WriteAttributeString(XmlDeploymentAddrString, secondaryServer.DeploymentAddress);
						xproj.WriteAttributeString("Path", value.Remove(0, projPath.Length));
						if (!isTemplate)
						{
							Directory.CreateDirectory(sdir);
							Directory.CreateDirectory(subDir);
							secondaryServer.Save(value);
						}
						else
						{
							xproj.WriteString(secondaryServer.Save());
						}
						xproj.WriteEndElement();
					}
					xproj.WriteEndElement();

					xproj.WriteStartElement("Nodes");
					// cnt numbers nodes across the whole cluster and is passed to SaveNode as the
					// node index for local databases.
					int cnt = 0;
					foreach (var item in cluster.NodeGroups)
					{
						if (item.DeploymentMachines.Count > 0)
						{
							foreach (var dMach in item.DeploymentMachines)
							{
								for (int i = 0; i < config.GetNodeCount(dMach, item); i++)
								{
									SaveNode(machineCount, nodeDatabaseNodeCount, projPath, fullPath, ref value, ref subDir, ref count, xproj, ref primaryDir, item, 
										dMach.DeploymentAddress, cnt, isTemplate);
									cnt++;
								}
							}
						}
						else
						{
							for (int i = 0; i < item.NodeCount; i++)
							{
								SaveNode(machineCount, nodeDatabaseNodeCount, projPath, fullPath, ref value, ref subDir, ref count, xproj, ref primaryDir, item,
									null, cnt, isTemplate);
								cnt++;
							}
						}
					}
					xproj.WriteEndElement();
					// Nodes

					xproj.WriteEndElement();
					// ClusterInfo
				}
				xproj.WriteEndElement();
				// Clusters

				/* save accelerator machines */
				xproj.WriteStartElement("AcceleratorMachines");
				foreach (var acceleratorMachineInfo in config.GetAcceleratorMachinesConfigurations())
				{
					acceleratorMachineInfo.Machine.WriteInfo(xproj);
					if (!isTemplate)
					{
						// The accelerator's URL names its folder under the configs directory.
						// RemoveOldFolders deletes this folder by the machine's DeploymentAddress.
						String acceleratorDirectory = Path.Combine(fullPath, acceleratorMachineInfo.URL);
						Directory.CreateDirectory(acceleratorDirectory);
						// ServerConfiguration.txt is written only when ServerConfig is set.
						// NodeConfiguration.txt is written for every accelerator machine.
						if (acceleratorMachineInfo.ServerConfig != null)
						{
							using (TextWriter acceleratorServerConfigWriter = new StreamWriter(
								Path.Combine(acceleratorDirectory, "ServerConfiguration.txt")))
							{
								foreach (var line in (acceleratorMachineInfo.ServerConfig as String).Split('\n'))
								{
									acceleratorServerConfigWriter.WriteLine(line);
								}
								acceleratorServerConfigWriter.Flush();
							}
						}
						using (TextWriter acceleratorNodeConfigWriter = new StreamWriter(
							Path.Combine(acceleratorDirectory, "NodeConfiguration.txt")))
						{
							foreach (var line in (acceleratorMachineInfo.NodeConfig as String).Split('\n'))
							{
								acceleratorNodeConfigWriter.WriteLine(line);
							}
							acceleratorNodeConfigWriter.Flush();
						}
					}
				}

				xproj.WriteEndElement();

				/* save accelerators */
				xproj.WriteStartElement("Accelerators");
				foreach (ClusterInfo cluster in config.Clusters)
				{
					if (cluster.PrimaryServer.IsFromAccelerator)
					{
						xproj.WriteStartElement("Accelerator");
						xproj.WriteAttributeString(XmlDeploymentAddrString, cluster.PrimaryServer.DeploymentAddress);
						xproj.WriteAttributeString("IsParallel", cluster.PrimaryServer.IsParallel.ToString());
						xproj.WriteAttributeString("Config", cluster.PrimaryServer.Save());
						// The first node group is rebuilt on import from the accelerator machine
						// itself. Each further group is written as an Additional element holding
						// the address of its first deployment machine, so those groups need at
						// least one machine.
						for (int i = 1; i < cluster.NodeGroups.Count; i++)
						{
							xproj.WriteStartElement("Additional");
							xproj.WriteAttributeString(XmlDeploymentAddrString, cluster.NodeGroups[i].DeploymentMachines[0].DeploymentAddress);
							xproj.WriteEndElement();
						}
						xproj.WriteEndElement();
					}
				}
				xproj.WriteEndElement();

				// Accelerators

				xproj.WriteEndElement();
				// ClusterConfiguratorProject

				xproj.Flush();
			}

			// saveOldProjectData
			if (!isTemplate)
			{
				// Old folders are cleaned up only when the previous file passes schema validation.
				// A deletion failure throws after the new project file has already been written.
				if ((oldProj != null) && ValidateProject(new StringReader(oldProj)))
				{
					/* remove old folders */
					var newProjReader = new StreamReader(fileName);
					var newProj = newProjReader.ReadToEnd();
					newProjReader.Close();

					String removeResult = RemoveOldFolders(oldProj, newProj, projPath, confDir);
					if (removeResult != String.Empty)
					{
						throw new Exception(
							String.Format("Failed to delete folowing directories {0}\nThese directories shoud be deleted manualy.",
								removeResult));
					}
				}
			}
		}

		public static void SaveProject(ConfigurationInfo config, String fileName)
		{
			SaveProject(config, fileName, false);
		}

		/// <summary>
		/// The ref parameters hand the updated path, folder and counter back to SaveProject. The
		/// counter in nodes is keyed by machine folder, so nodes from every cluster on one machine
		/// share one numbering.
		/// </summary>
		private static void SaveNode(Dictionary<String, int> nodes, Dictionary<NodeDatabaseInfo, int> nodeDatabaseNodeCount,
			String projPath, String fullPath, ref String value, ref String subDir, ref int count, XmlWriter xproj, ref String ipDir, NodeGroupInfo item, String deploymentAddress, int i, Boolean template)
		{
			ipDir = String.Concat(Path.Combine(fullPath, (deploymentAddress == null) ? "0.0.0.0" : deploymentAddress), Path.DirectorySeparatorChar);
			nodes[ipDir] = count = nodes.ContainsKey(ipDir) ? nodes[ipDir] + 1 : 1;
			subDir = String.Format(node_path, ipDir, count, Path.DirectorySeparatorChar);
			value = subDir + node_filename;
			xproj.WriteStartElement("Node");
			xproj.WriteAttributeString("IsSpare", item.IsSpare.ToString());
			xproj.WriteAttributeString("Path", value.Remove(0, projPath.Length));
			if (deploymentAddress != null)
			{
				xproj.WriteAttributeString(XmlDeploymentAddrString, deploymentAddress);
			}
			if (!template)
			{
				// CreateDirectory also creates missing parents, so ipDir already exists after
				// subDir is created.
				Directory.CreateDirectory(subDir);
				Directory.CreateDirectory(ipDir);
			}
			// A node whose database is on localhost gets the cluster-wide index i. Otherwise the
			// index counts the nodes already saved for that database, across all clusters,
			// starting at 0. For example, two clusters that each have one node on the same remote
			// database get 0 and then 1.
			if (MachineInfo.IsAddressLocalhost(item.DBInfo.DeploymentAddress))
			{
				if (!template)
				{
					item.Save(Path.Combine(projPath, value), i);
				}
				else
				{
					xproj.WriteString(item.Save(i));
				}
			}
			else
			{
				if (!nodeDatabaseNodeCount.ContainsKey(item.DBInfo))
				{
					nodeDatabaseNodeCount.Add(item.DBInfo, 0);
				}
				int n = nodeDatabaseNodeCount[item.DBInfo]++;

				if (!template)
				{
					item.Save(Path.Combine(projPath, value), n);
				}
				else
				{
					xproj.WriteString(item.Save(n));
				}
			}
			xproj.WriteEndElement(); // Node
		}

		/// <summary>
		/// Reset at the start of each ValidateProject call and cleared by the validation handler.
		/// Every caller shares this one static flag.
		/// </summary>
		private static bool _isProjectValid = true;
		
		private static void settings_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
		{
			_isProjectValid = false;
		}

		/// <summary>
		/// Validates against the schema in the embedded Project resource. It returns false on any
		/// validation event or any exception while reading to the end.
		/// </summary>
		private static bool ValidateProject(TextReader tr)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ValidationType = ValidationType.Schema;
			settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(settings_ValidationEventHandler);
			settings.Schemas.Add(null, new XmlTextReader(new StringReader(Resources.Project)));
			
			_isProjectValid = true;

			using (XmlReader reader = XmlReader.Create(tr, settings))
			{
				try
				{
					while (reader.Read()) ;
				}
				catch (Exception)
				{
					_isProjectValid = false;
				}
			}
			return _isProjectValid;
		}
		
		/// <summary>
		/// The reader is consumed and closed here. Templates skip schema validation.
		/// acceleratorServerInfo holds the server most recently loaded from a PrimaryServer or
		/// Accelerator element, and later Node and Additional elements attach to it. Whatever
		/// happens, the finally block re-enables notifications and sends one change notification,
		/// even after a partial import.
		/// </summary>
		private static void ImportProject(ConfigurationInfo config, TextReader reader, String fileName, bool isTemplate)
		{
			XmlTextReader xproj = null;
			try
			{
				String contents = reader.ReadToEnd();
				reader.Close();

				/* verify contents */
				if (!isTemplate && !ValidateProject(new StringReader(contents)))
					throw new Exception("Project file is corrupted");

				config.SuspendModelChangedMessages = true;
				
				String projPath = Path.GetDirectoryName(fileName) + Path.DirectorySeparatorChar;

				xproj = new XmlTextReader(new StringReader(contents));
				xproj.XmlResolver = null;
				ServerInfo acceleratorServerInfo = null;

				while (xproj.Read())
				{
					if (xproj.NodeType == XmlNodeType.Element)
					{
						switch (xproj.Name)
						{
							case "Settings":
								{
									// UseIP and IP must be present, because Parse fails on null.
									// UseAutoGeneratedPorts is optional, so files without it still
									// load.
									Addresses.UseIPAddressess = Boolean.Parse(xproj.GetAttribute("UseIP"));
									Addresses.NextIpAddress = IPAddress.Parse(xproj.GetAttribute("IP"));
									Addresses.HostPrefix = xproj.GetAttribute("HostName");
									if (xproj.MoveToAttribute("UseAutoGeneratedPorts"))
										Addresses.UseAutoGeneratedPorts = Boolean.Parse(xproj.GetAttribute("UseAutoGeneratedPorts"));
								}
								break;
							case "AcceleratorMachineInfo":
								{
									AcceleratorMachineInfo accMachInfo = AcceleratorMachineInfo.CreateFromXml(xproj);
									config.AddNewMachine(accMachInfo);
								}
								break;
							// The accelerator's own configuration is stored inline in the Config
							// attribute. Its machine must already be registered by an
							// AcceleratorMachineInfo element, which SaveProject writes earlier in
							// the file.
							case "Accelerator":
								{
									string deploymentAddress = xproj.GetAttribute(XmlDeploymentAddrString);
									string outdir;
									acceleratorServerInfo = Tactic.LoadServer(
										new StringReader(xproj.GetAttribute("Config")), out outdir);
									acceleratorServerInfo.DeploymentAddress = deploymentAddress;
									acceleratorServerInfo.IsFromAccelerator = true;
									Tactic.AutoAddServer(config, acceleratorServerInfo);
									AcceleratorMachineInfo accMachInfo =
										config.Machines.GetMachine(acceleratorServerInfo.DeploymentAddress) as AcceleratorMachineInfo;
									// The first node group uses the accelerator machine's
									// spare-node setting and node count.
									NodeGroupInfo group = new NodeGroupInfo(new NodeInfo(acceleratorServerInfo, accMachInfo.SpareNodes)
										{ IsFromAccelerator = true });
									group.DeploymentMachines.Add(accMachInfo);
									group.NodeCount = accMachInfo.NodeCount;
									acceleratorServerInfo.NodeCollection.Add(group);
									acceleratorServerInfo.RefreshNodeCount();
								}
								break;
							case "Additional":
								{
									string deploymentAddress = xproj.GetAttribute(XmlDeploymentAddrString);
									AcceleratorMachineInfo accMachInfo =
										config.Machines.GetMachine(deploymentAddress) as AcceleratorMachineInfo;
									AcceleratorMachineInfo accMachPrimarInfo =
										config.Machines.GetMachine(acceleratorServerInfo.DeploymentAddress) as AcceleratorMachineInfo;
									// An Additional element is skipped when either address does
									// not resolve to an accelerator machine, because the as-cast
									// yields null.
									if (accMachInfo == null || accMachPrimarInfo == null)
										break;
									accMachInfo.PrimaryAccelerator = accMachPrimarInfo;
									NodeGroupInfo group = new NodeGroupInfo(new NodeInfo(acceleratorServerInfo, accMachInfo.SpareNodes)
										{ IsFromAccelerator = true });
									group.DeploymentMachines.Add(accMachInfo);
									group.NodeCount = accMachInfo.NodeCount;
									acceleratorServerInfo.NodeCollection.Add(group);
									acceleratorServerInfo.RefreshNodeCount();
								}
								break;
							case "MachineInfo":
								{
									MachineInfo mi = MachineInfo.CreateFromXml(xproj);
									config.AddNewMachine(mi);
								}
								break;
							case "DatabaseInfo":
								{
									config.Databases.Add(DatabaseInfo.CreateFromXml(xproj));
								}
								break;
							case "ServerDatabaseInfo":
								{
									config.Databases.Add(ServerDatabaseInfo.CreateFromXml(xproj));
								}
								break;
							case "NodeDatabaseInfo":
								{
									config.Databases.Add(NodeDatabaseInfo.CreateFromXml(xproj));
								}
								break;
							case "PrimaryServer":
								{
									string deploymentAddress = xproj.GetAttribute(XmlDeploymentAddrString);
									string outdir = null;
									
									// Non-template files load each configuration from its Path
									// relative to the project folder. Templates read it from the
									// element's text.
									if (!isTemplate)
										acceleratorServerInfo = Tactic.LoadServer(projPath + xproj.GetAttribute("Path"));
									else
									{
										acceleratorServerInfo = Tactic.LoadServer(
										new StringReader(xproj.ReadString()), out outdir);
									}
									acceleratorServerInfo.DeploymentAddress = deploymentAddress;
									Tactic.AutoAddServer(config, acceleratorServerInfo);
								}
								break;
							case "Server":
								{
									String deploymentAddress = xproj.GetAttribute(XmlDeploymentAddrString);
									ServerInfo secondaryServerInfo = null;
									if (!isTemplate)
									{
										String relativePath = xproj.GetAttribute("Path");
										String loadPath = projPath + relativePath;
										String outdir;
										secondaryServerInfo = Tactic.LoadServer(loadPath, out outdir);
									}
									else
									{
										String outdir;
										secondaryServerInfo = Tactic.LoadServer(
										new StringReader(xproj.ReadString()), out outdir);
									}
									secondaryServerInfo.DeploymentAddress = deploymentAddress;
									Tactic.AutoAddServer(config, secondaryServerInfo);
								}
								break;
							case "Node":
								{
									String deploymentAddress = null;
									if (xproj.MoveToAttribute(XmlDeploymentAddrString))
									{
										deploymentAddress = xproj.GetAttribute(XmlDeploymentAddrString);
									}
									bool isSpare = Boolean.Parse(xproj.GetAttribute("IsSpare"));
									NodeInfo nodeInfo = null;
									if (!isTemplate)
									{
										String relativePath = xproj.GetAttribute("Path");
										nodeInfo = new NodeInfo
												(acceleratorServerInfo,
												Tactic.LoadNode(projPath + relativePath),
												isSpare);
									}
									else
									{
										String outDir = null;
										nodeInfo = new NodeInfo
												(acceleratorServerInfo,
												Tactic.LoadNode(new StringReader(xproj.ReadString()), out outDir),
												isSpare);
									}
									Tactic.AutoAddNode(config, nodeInfo);
									// The group that AutoAddNode placed the node in is moved to
									// the recorded machine when the element has an address.
									NodeGroupInfo nodeGroup = config.Clusters.GetClusterByNode(nodeInfo).NodeGroups.GetGroupForNode(nodeInfo);
									//Add to the same machine as was before if it's configured
									if (deploymentAddress != null)
									{
										MachineInfo machine = config.Machines.GetMachine(deploymentAddress);
										Tactic.MoveNodeGroupToMachine(config, nodeGroup, machine);
									}
								}
								break;
						}
					}
				}
			}
			finally
			{
				if (xproj != null) xproj.Close();
				config.SuspendModelChangedMessages = false;
				config.NotifyModelChanged();
			}
		}

		/// <summary>
		/// Checks the version before anything else. A missing version is reported as a corrupted
		/// file, and an unlisted one as unrecognized. The schema check then happens inside the
		/// private overload.
		/// </summary>
		public static void ImportProject(ConfigurationInfo config, String fileName)
		{
			string version = TryReadProjectVersion(fileName);
			if (version == null)
				throw new Exception("Project file is corrupted");
			if (!Array.Exists (CompatibleVersions, x => x == version))
			    throw new Exception("Project version is not recognized");

			ImportProject(config, new StreamReader(fileName), fileName, false);
			return;
		}

		public static void LoadTemplate(ConfigurationInfo config, TemplateProject proj)
		{
			// In template mode the file name only feeds a project path that is never used.
			// Clearing CurrentProject makes ExportBinaryFiles do nothing until a project file is
			// set again.
			ImportProject(config, new StringReader(proj.Template), "dummypath", true);
			CurrentProject = null;
			return;
		}

		/// <summary>
		/// Each folder is a subfolder of the script's own directory: it is entered, its server
		/// started, and then left. Between consecutive servers, but not after the last, a
		/// three-echo ping adds a short delay. For example, three folders get two delays. An empty
		/// list still produces a file containing only "echo".
		/// </summary>
		public static void SaveStartScriptServerWindows(String fileName, ICollection<String> serverFolders)
		{
			TextWriter tw = new StreamWriter(fileName);

			tw.WriteLine("echo");
			int t = 1;
			foreach (var serverFolder in serverFolders)
			{
				tw.WriteLine(String.Format("cd {0}", serverFolder));
				tw.WriteLine("start NClusterServer.exe");
				tw.WriteLine("cd ..");
				if (serverFolders.Count > 1)
					if (t++ != serverFolders.Count)
						tw.WriteLine("ping -n 3 localhost > nul");
			}

			tw.Close();
		}

		public static void SaveStartScriptNodeWindows(String fileName, ICollection<String> nodeFolders)
		{
			TextWriter tw = new StreamWriter(fileName);

			tw.WriteLine("echo");
			foreach (var nodeFolder in nodeFolders)
			{
				tw.WriteLine(String.Format("cd {0}", nodeFolder));
				tw.WriteLine("start NClusterNode.exe");
				tw.WriteLine("cd ..");
			}

			tw.Close();
		}

		/// <summary>
		/// The 0–4 prefixes sort the files by name in the sequence servers, parallel servers,
		/// secondary servers, spare nodes, working nodes.
		/// </summary>
		public static void SaveStartScriptWindows(String dir, ICollection<String> spareNodeFolders, ICollection<String> workingNodeFolders,
			ICollection<String> serverFolders, ICollection<String> parallelFolders, ICollection<String> secondaryFolders)
		{
			SaveStartScriptServerWindows(String.Format("{0}0_server_run.bat", dir), serverFolders);
			SaveStartScriptServerWindows(String.Format("{0}1_parallel_server_run.bat", dir), parallelFolders);
			SaveStartScriptServerWindows(String.Format("{0}2_secondary_server_run.bat", dir), secondaryFolders);
			SaveStartScriptNodeWindows(String.Format("{0}3_spare_node_run.bat", dir), spareNodeFolders);
			SaveStartScriptNodeWindows(String.Format("{0}4_working_node_run.bat", dir), workingNodeFolders);
		}

		/// <summary>
		/// Each server is started in the background with &amp;, and sleep 3 separates consecutive
		/// servers the same way the Windows delay does.
		/// </summary>
		public static void SaveStartScriptServerUnix(String fileName, ICollection<String> serverFolders)
		{
			int t = 1;
			TextWriter tw = new StreamWriter(fileName);
			tw.WriteLine("#!/bin/sh");
			foreach (var serverFolder in serverFolders)
			{
				tw.WriteLine(String.Format("cd {0}", serverFolder));
				tw.WriteLine("./NClusterServer &");
				tw.WriteLine("cd ..");
				if (serverFolders.Count > 1)
					if (t++ != serverFolders.Count)
						tw.WriteLine("sleep 3");
			}

			tw.Close();
		}

		public static void SaveStartScriptNodeUnix(String fileName, ICollection<String> nodeFolders)
		{
			TextWriter tw = new StreamWriter(fileName);
			tw.WriteLine("#!/bin/sh");
			foreach (var nodeFolder in nodeFolders)
			{
				tw.WriteLine(String.Format("cd {0}", nodeFolder));
				tw.WriteLine("./NClusterNode &");
				tw.WriteLine("cd ..");
			}

			tw.Close();
		}

		public static void SaveStartScriptUnix(String dir, ICollection<String> spareNodeFolders, ICollection<String> workingNodeFolders,
			ICollection<String> serverFolders, ICollection<String> parallelFolders, ICollection<String> secondaryFolders)
		{
			SaveStartScriptServerUnix(String.Format("{0}0_server_run.sh", dir), serverFolders);
			SaveStartScriptServerUnix(String.Format("{0}1_parallel_server_run.sh", dir), parallelFolders);
			SaveStartScriptServerUnix(String.Format("{0}2_secondary_server_run.sh", dir), secondaryFolders);
			SaveStartScriptNodeUnix(String.Format("{0}3_spare_node_run.sh", dir), spareNodeFolders);
			SaveStartScriptNodeUnix(String.Format("{0}4_working_node_run.sh", dir), workingNodeFolders);
		}

		/// <summary>
		/// Each part is a raw header block followed by its body. Encoding.ASCII replaces any
		/// non-ASCII character with '?'. Success is decided only by whether the response text
		/// contains the fixed phrase.
		/// </summary>
		public static bool UploadPrimaryConfiguration(String acceleratorIp, String username, String password,
			String serverConfig, String nodeConfig)
		{
			var uploadUrl = String.Format("http://{0}/accelerator.php?p=3", acceleratorIp);

			var server_file = String.Format("Content-Disposition: form-data; name=\"server_file\"; filename=\"ServerConfig\"\r\nContent-Type: text/plain\r\n\r\n{0}", serverConfig);
			var node_file = String.Format("Content-Disposition: form-data; name=\"node_file\"; filename=\"NodeConfig\"\r\nContent-Type: text/plain\r\n\r\n{0}", nodeConfig);
			var result = UploadFilesToRemoteUrl(uploadUrl, username, password, new byte[][]{
               Encoding.ASCII.GetBytes("Content-Disposition: form-data; name=\"cluscfg\"\r\n\r\n"),
               Encoding.ASCII.GetBytes(server_file),
               Encoding.ASCII.GetBytes(node_file) });
			return result.Contains("Configurations successfully changed");
		}

		public static bool UploadSecondaryConfiguration(String acceleratorIp, String username, String password,
			String nodeConfig)
		{
			// Same request as the primary upload, but the server_file part has an empty file name
			// and no content, so only the node configuration is sent.
			var uploadUrl = String.Format("http://{0}/accelerator.php?p=3", acceleratorIp);

			var server_file = String.Format("Content-Disposition: form-data; name=\"server_file\"; filename=\"\"\r\nContent-Type: application/octet-stream\r\n\r\n");
			var node_file = String.Format("Content-Disposition: form-data; name=\"node_file\"; filename=\"NodeConfig\"\r\nContent-Type: text/plain\r\n\r\n{0}", nodeConfig);
			var result = UploadFilesToRemoteUrl(uploadUrl, username, password, new byte[][]{
               Encoding.ASCII.GetBytes("Content-Disposition: form-data; name=\"cluscfg\"\r\n\r\n"),
               Encoding.ASCII.GetBytes(server_file),
               Encoding.ASCII.GetBytes(node_file) });
			return result.Contains("Configurations successfully changed");
		}

		/// <summary>
		/// The boundary comes from the current tick count in hex. The body starts with a CRLF and
		/// boundary line, and every part is followed by the same line. It is built in memory first
		/// so ContentLength can be set before the request stream is opened. A null response stream
		/// raises ApplicationException, and HTTP failures surface from GetResponse.
		/// </summary>
		private static string UploadFilesToRemoteUrl(string url, string username, string password, byte[][] content)
		{
			var boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
			var request = (HttpWebRequest)WebRequest.Create(url);

			var credentialBytes = Encoding.ASCII.GetBytes(String.Format("{0}:{1}", username, password));
			var encodedCredentials = Convert.ToBase64String(credentialBytes);
			request.Headers.Add("Authorization", "Basic " + encodedCredentials);

			request.ContentType = "multipart/form-data; boundary=" + boundary;
			request.Method = "POST";
			request.KeepAlive = true;
			request.Credentials = CredentialCache.DefaultCredentials;

			var requestStream = new MemoryStream();

			var boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
			requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
			foreach (var b in content)
			{
				requestStream.Write(b, 0, b.Length);
				requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
			}
			request.ContentLength = requestStream.Length;

			var postStream = request.GetRequestStream();
			{
				requestStream.Position = 0;
				var tempBuffer = new Byte[requestStream.Length];
				requestStream.Read(tempBuffer, 0, tempBuffer.Length);
				requestStream.Close();
				postStream.Write(tempBuffer, 0, tempBuffer.Length);
				postStream.Close();
			}

			using (var response = request.GetResponse())
			{
				var responseStream = response.GetResponseStream();
				if (responseStream != null)
				{
					using (var sr = new StreamReader(responseStream))
					{
						return sr.ReadToEnd();
					}
				}
				else
				{
					throw new ApplicationException("Failed to get responce from server!");
				}
			}
		}

		/// <summary>
		/// Sends a GET request with a Basic Authorization header built from the given credentials
		/// and returns the response body as a string.
		/// </summary>
		public static string GetStringFromRemoteUri(string url, string username, string password)
		{
			var credentialBytes = Encoding.ASCII.GetBytes(String.Format("{0}:{1}", username, password));
			var encodedCredentials = Convert.ToBase64String(credentialBytes);
			var wc = new WebClient();
			wc.Headers.Add("Authorization", "Basic " + encodedCredentials);
			return wc.DownloadString(url);
		}

		#endregion

		/// <summary>
		/// Attribute name used both when writing and when reading project files. Changing it stops
		/// existing files from resolving their machines.
		/// </summary>
		public const String XmlDeploymentAddrString = "DeploymentAddress";
	}
}

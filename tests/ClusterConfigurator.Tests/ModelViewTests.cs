/*
 * Exercises the project model: templates, server-type validation, saving and reloading, the guards
 * on save and deploy, drag-and-drop connections between servers and nodes, and menu commands that
 * add or remove accelerators. Each test builds a ModelView, changes it through its public
 * operations and checks the resulting collections, owners, messages and files. Tests that write to
 * disk use a fresh folder from TestFolder, so runs do not share output files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Neurotec.ClusterConfigurator.Model;
using Xunit;

namespace Neurotec.ClusterConfigurator.Tests
{
	public class ModelViewTests
	{
		[Fact]
		public void TemplatesLoadWithoutErrors()
		{
			TemplateProject[] templates = TemplateProject.GetAvalableTemplates();
			Assert.Equal(3, templates.Length);
			foreach (TemplateProject template in templates)
			{
				Assert.False(string.IsNullOrEmpty(template.Name));
				Assert.NotNull(template.Image);
				ModelView model = ModelView.Create(template.Template);
				Assert.NotEmpty(model.Servers);
				// A template counts as loadable only when parsing leaves no Error-type message;
				// other message types are tolerated.
				Assert.DoesNotContain(model.Messages, x => x.Type == MessageType.Error);
			}
		}

		/// <summary>
		/// The cases expect exactly one of Primary, Secondary and Parallel. Accelerator is accepted
		/// with Primary or Parallel but not with Secondary. Additional is accepted only together
		/// with Primary and Accelerator, and zero is rejected.
		/// </summary>
		[Theory]
		[InlineData(ServerType.Primary, true)]
		[InlineData(ServerType.Secondary, true)]
		[InlineData(ServerType.Primary | ServerType.Accelerator, true)]
		[InlineData(ServerType.Parallel | ServerType.Accelerator, true)]
		[InlineData(ServerType.Primary | ServerType.Accelerator | ServerType.Additional, true)]
		[InlineData((ServerType)0, false)]
		[InlineData(ServerType.Secondary | ServerType.Accelerator, false)]
		[InlineData(ServerType.Primary | ServerType.Additional, false)]
		[InlineData(ServerType.Parallel | ServerType.Accelerator | ServerType.Additional, false)]
		[InlineData(ServerType.Primary | ServerType.Secondary, false)]
		[InlineData(ServerType.Primary | ServerType.Parallel, false)]
		[InlineData(ServerType.Secondary | ServerType.Parallel, false)]
		public void ServerTypeCombinations(ServerType type, bool valid)
		{
			Assert.Equal(valid, type.IsValid());
		}

		[Fact]
		public void SavedProjectLoadsWithItsServersLinksAndSettings()
		{
			ModelView model = new ModelView() { Name = "Saved" };
			Server primary = model.AddNewAccelerator();
			primary.ClientListenPort = 26000;
			primary.LogMethod = LogMethod.Stdout | LogMethod.file;
			((AcceleratorMachine)primary.Machine).FingersMatchingSpeedLevel = 3;
			primary.Node.EnableSessions = true;
			model.AddAdditionalAccelerator();
			// AddParallelAccelerator attaches to the selected server, so the primary is selected
			// first.
			model.SelectedItem = primary;
			model.AddParallelAccelerator();
			string directory = TestFolder.Create();
			model.FileName = Path.Combine(directory, "project.xml");
			model.Save();

			// The project is reloaded from disk, and the primary is found by UID because a loaded
			// project holds new instances. Assert.Same then checks that owners resolve to the
			// reloaded server.
			ModelView loaded = ModelView.Load(model.FileName);
			Server server = loaded.Servers.Single(x => x.UID == primary.UID);
			Assert.Equal(26000, server.ClientListenPort);
			Assert.Equal(LogMethod.Stdout | LogMethod.file, server.LogMethod);
			Assert.Equal(3, ((AcceleratorMachine)server.Machine).FingersMatchingSpeedLevel);
			Assert.Same(server, server.AdditionalServers.Single().Owner);
			Assert.Same(server, loaded.ParallelServers.Single().Owner);
			// There is one machine each for the primary, its additional server and its parallel
			// server.
			Assert.Equal(3, loaded.Machines.Count);
			// A freshly loaded project must not report itself as modified.
			Assert.False(loaded.HasChanges);
			// Saving also writes per-server configs under "<name>.configs/<DeploymentAddress>"
			// beside the project file, plus a readme in the configs folder.
			Assert.True(File.Exists(Path.Combine(directory, "project.configs", server.DeploymentAddress, "ServerConfig.txt")));
			Assert.True(File.Exists(Path.Combine(directory, "project.configs", "readme.txt")));
			Assert.True(server.Node.EnableSessions);

			// Servers and nodes whose child elements stand without whitespace between them.
			string compact = Regex.Replace(File.ReadAllText(model.FileName), @"<(Server|Node)\s[^>]*>.*?</\1>", m => Regex.Replace(m.Value, @">\s+<", "><"), RegexOptions.Singleline);
			// The compacted text must give the same values, so the reader cannot depend on
			// whitespace between child elements.
			server = ModelView.Create(compact).Servers.Single(x => x.UID == primary.UID);
			Assert.Equal(26000, server.ClientListenPort);
			Assert.Equal(LogMethod.Stdout | LogMethod.file, server.LogMethod);
			Assert.True(server.Node.EnableSessions);
			Assert.Single(server.AdditionalServers);
		}
	}

	public class ProjectJobTests
	{
		[Fact]
		public void SaveIsRefusedWhileAnErrorStands()
		{
			ModelView model = new ModelView() { FileName = Path.Combine(TestFolder.Create(), "errors.xml") };
			Server server = model.AddNewAccelerator();
			// A client port equal to the admin port raises an Error that the message list ties to
			// the "Administrative listen port" label.
			server.ClientListenPort = server.AdminListenPort;
			Assert.Contains(model.Messages, x => x.Type == MessageType.Error && x.TargetProperty == "Administrative listen port");
			// Save throws while any Error stands and writes no file. Once the port clash is
			// cleared the message list empties and saving succeeds.
			Assert.Equal("Can not save project with errors", Assert.Throws<InvalidOperationException>(() => model.Save()).Message);
			Assert.False(File.Exists(model.FileName));

			server.ClientListenPort = server.AdminListenPort + 1;
			Assert.Empty(model.Messages);
			model.Save();
			Assert.True(File.Exists(model.FileName));
		}

		[Fact]
		public void DeployNeedsASavedUnchangedProject()
		{
			ModelView model = new ModelView();
			Server server = model.AddNewAccelerator();
			// A new project that has never been saved cannot be deployed.
			Assert.Throws<InvalidOperationException>(() => model.DeployBinaries());

			model.FileName = Path.Combine(TestFolder.Create(), "deploy.xml");
			model.Save();
			model.DeployBinaries();
			// Deployment writes to "<name>.deploy/<DeploymentAddress>" beside the project file,
			// with both the server and node configs.
			string folder = Path.Combine(Path.GetDirectoryName(model.FileName), "deploy.deploy", server.DeploymentAddress);
			Assert.True(File.Exists(Path.Combine(folder, "ServerConfig.txt")));
			Assert.True(File.Exists(Path.Combine(folder, "NodeConfig.txt")));

			// Any edit after saving marks the project changed, and deploying is refused again
			// until it is saved.
			server.MaxTaskCount = 10;
			Assert.Throws<InvalidOperationException>(() => model.DeployBinaries());
		}

		[Fact]
		public void NodeDroppedOnAnAcceleratorMakesItsServerAdditionalUntilDisconnected()
		{
			ModelView model = new ModelView();
			Server primary = model.AddNewAccelerator();
			Server other = model.AddNewAccelerator();
			// Dropping a server's node on another accelerator moves that server out of Servers
			// into AdditionalServers. The node is pointed at the owner's address and join port.
			Assert.True(model.CanConnectTo(other.Node, primary));
			model.ConnectTo(other.Node, primary);
			Assert.True(other.IsAdditional);
			Assert.Same(primary, other.Owner);
			Assert.Contains(other, model.AdditionalServers);
			Assert.DoesNotContain(other, model.Servers);
			Assert.Equal(primary.DeploymentAddress, other.Node.ServerAddress);
			Assert.Equal(primary.JoinListenPort, other.Node.ServerPort);

			// Disconnecting reverses each part of the connection: the flag, the owner and the list
			// membership.
			model.Disconnect(other);
			Assert.False(other.IsAdditional);
			Assert.Null(other.Owner);
			Assert.Contains(other, model.Servers);
			Assert.Empty(primary.AdditionalServers);
		}

		[Fact]
		public void DisconnectedAdditionalSavesANodeThatJoinsItsOwnServer()
		{
			ModelView model = new ModelView() { FileName = Path.Combine(TestFolder.Create(), "disconnect.xml") };
			Server primary = model.AddNewAccelerator();
			Server other = model.AddAdditionalAccelerator();
			model.Disconnect(other);
			model.Save();
			// After disconnecting, the saved node config points at the node's own server address
			// and join port, not at the former owner's.
			string config = File.ReadAllText(Path.Combine(Path.GetDirectoryName(model.FileName), "disconnect.configs", other.DeploymentAddress, "NodeConfig.txt"));
			Assert.Contains("Node.ServerAddr = " + other.DeploymentAddress + Environment.NewLine, config);
			Assert.Contains("Node.ServerPort = " + other.JoinListenPort + Environment.NewLine, config);
		}

		[Fact]
		public void ServerDroppedOnAServerBecomesParallelUntilDisconnected()
		{
			ModelView model = new ModelView();
			Server primary = model.AddNewAccelerator();
			Server other = model.AddNewAccelerator();
			// Connecting the server itself, not its node, makes it a parallel accelerator that
			// reaches the owner's admin port. The reverse connection is then refused.
			model.ConnectTo(other, primary);
			Assert.True(other.IsParallel && other.IsAccelerator && other.ParallelMode);
			Assert.Equal(primary.DeploymentAddress, other.ParallelConnectToAddr);
			Assert.Equal(primary.AdminListenPort, other.ParallelConnectToPort);
			Assert.Contains(other, primary.ParallelServers);
			Assert.False(model.CanConnectTo(primary, other));

			model.Disconnect(other);
			// Disconnecting turns the server back into a primary with parallel mode off.
			Assert.True(other.IsPrimary);
			Assert.False(other.ParallelMode);
			Assert.Empty(model.ParallelServers);
		}

		[Fact]
		public void ServerMenuAddsAndRemovesAccelerators()
		{
			ModelView model = new ModelView();
			Server primary = model.AddNewAccelerator();
			Server additional = model.AddAdditionalAccelerator();
			model.SelectedItem = primary;
			Server parallel = model.AddParallelAccelerator();
			Assert.Same(primary, additional.Owner);
			Assert.Same(primary, parallel.Owner);
			Assert.Equal(3, model.Machines.Count);

			// A parallel server cannot own further parallels, so with it selected the command is
			// disabled and the call throws.
			model.SelectedItem = parallel;
			Assert.False(model.CanAddParallelAccelerator);
			Assert.Throws<InvalidOperationException>(() => model.AddParallelAccelerator());
			// Removing the selected parallel detaches it from its owner, drops its machine and
			// clears the selection.
			model.RemoveSelected();
			Assert.Empty(primary.ParallelServers);
			Assert.DoesNotContain(parallel, model.Servers);
			Assert.Equal(2, model.Machines.Count);
			Assert.Null(model.SelectedItem);
		}
	}

	public class NodeDeploymentTests
	{
		[Fact]
		public void NodeIsDeployedOnTheMachinesLeftChecked()
		{
			ModelView model = new ModelView();
			Server first = model.AddNewAccelerator();
			Server second = model.AddNewAccelerator();
			// When all model machines are handed to the form, reading Machines back gives only
			// those the node runs on, here just its own server's machine. DeployOnMachines then
			// sets the node's machine list to the given array.
			using (Neurotec.ClusterConfigurator.Forms.NodesDeploymentForm form = new Neurotec.ClusterConfigurator.Forms.NodesDeploymentForm())
			{
				form.Node = first.Node;
				form.Machines = model.Machines;
				Assert.Equal(new[] { first.Machine }, form.Machines);
				model.DeployOnMachines(first.Node, model.Machines.ToArray());
				Assert.Equal(new[] { first.Machine, second.Machine }, first.Node.Machines);
			}
		}
	}

	static class TestFolder
	{
		/// <summary>
		/// The folder sits under the temp path and is named by a GUID in "N" format (32 hex digits,
		/// no hyphens), so tests do not collide on file names.
		/// </summary>
		public static string Create()
		{
			string path = Path.Combine(Path.GetTempPath(), "ClusterConfiguratorTests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}
	}
}

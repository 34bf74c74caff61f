using System;
using System.IO;
using System.Linq;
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
				Assert.DoesNotContain(model.Messages, x => x.Type == MessageType.Error);
			}
		}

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
			model.AddAdditionalAccelerator();
			model.SelectedItem = primary;
			model.AddParallelAccelerator();
			string directory = TestFolder.Create();
			model.FileName = Path.Combine(directory, "project.xml");
			model.Save();

			ModelView loaded = ModelView.Load(model.FileName);
			Server server = loaded.Servers.Single(x => x.UID == primary.UID);
			Assert.Equal(26000, server.ClientListenPort);
			Assert.Equal(LogMethod.Stdout | LogMethod.file, server.LogMethod);
			Assert.Equal(3, ((AcceleratorMachine)server.Machine).FingersMatchingSpeedLevel);
			Assert.Same(server, server.AdditionalServers.Single().Owner);
			Assert.Same(server, loaded.ParallelServers.Single().Owner);
			Assert.Equal(3, loaded.Machines.Count);
			Assert.False(loaded.HasChanges);
			Assert.True(File.Exists(Path.Combine(directory, "project.configs", server.DeploymentAddress, "ServerConfig.txt")));
			Assert.True(File.Exists(Path.Combine(directory, "project.configs", "readme.txt")));
		}
	}

	static class TestFolder
	{
		public static string Create()
		{
			string path = Path.Combine(Path.GetTempPath(), "ClusterConfiguratorTests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}
	}
}

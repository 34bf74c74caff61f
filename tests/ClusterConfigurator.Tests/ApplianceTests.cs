/*
 * Runs ModelView and AcceleratorBackupForm against Appliance servers that each listen on a free
 * loopback port and keep their state files in a fresh folder. Each test seeds server and node
 * configuration text through Start, acts through the model, then checks the model's objects or
 * reads the files back with State. Every appliance is stopped in a finally block, so a failed
 * assertion still closes its listener. Private members of AcceleratorBackupForm are reached
 * through reflection.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Neurotec.ClusterConfigurator.Forms;
using Neurotec.ClusterConfigurator.Model;
using Stubs;
using Xunit;

namespace Neurotec.ClusterConfigurator.Tests
{
	public class ApplianceTests
	{
		/// <summary>
		/// This is the password every appliance is started with. Only WrongPasswordAddsNothing
		/// sends anything else.
		/// </summary>
		private const string Password = "Secret";

		/// <summary>
		/// Finds a free port, writes the optional server and node files into a new state folder,
		/// then starts the appliance. A null argument leaves that file out, so the appliance
		/// answers with empty text for it.
		/// </summary>
		private static Appliance Start(string edition = "Standard", string version = "7.1", string server = null, string node = null)
		{
			// Binding to port 0 lets the system pick a free port. The port is read back and the
			// probe is stopped so that the appliance can bind it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string state = TestFolder.Create();
			if (server != null)
			{
				File.WriteAllText(Path.Combine(state, Appliance.ServerFile), server);
			}
			if (node != null)
			{
				File.WriteAllText(Path.Combine(state, Appliance.NodeFile), node);
			}
			// Edition and version are shown on the appliance's front page, and the upload tests
			// rely on them.
			Appliance appliance = new Appliance(port, "Admin", Password, edition, version, state);
			appliance.Start();
			return appliance;
		}

		/// <summary>
		/// Reads a state file straight from disk. File.ReadAllText throws if the file is absent,
		/// for example after an empty upload deleted it.
		/// </summary>
		private static string State(Appliance appliance, string name)
		{
			return File.ReadAllText(Path.Combine(appliance.StateFolder, name));
		}

		[Fact]
		public void AddFromApplianceReadsItsConfigurationAndEdition()
		{
			// AcceleratedModalities=5 is Fingers 0x01 | Irises 0x04, which is the FingersAndIrises
			// value of the enum.
			Appliance appliance = Start("Extended", server: "Server.ClientListenPort = 26001\nServer.ParallelAddress = 10.0.0.9\n", node: "Engine.Configuration = AcceleratedModalities=5;Fingers.TurboSpeedLevel=4\n");
			try
			{
				ModelView model = new ModelView();
				Server server = model.DownloadAcceleratorConfiguration(appliance.Address, "Admin", Password);
				AcceleratorMachine machine = (AcceleratorMachine)server.Machine;
				Assert.True(server.IsPrimary && server.IsAccelerator);
				Assert.Equal(26001, server.ClientListenPort);
				Assert.Equal("10.0.0.9", server.ParallelAddress);
				Assert.Equal(appliance.Address, server.DeploymentAddress);
				Assert.Equal(AcceleratorType.Extended, machine.AcceleratorType);
				Assert.Equal(AcceleratedMatchingMode.FingersAndIrises, machine.AcceleratedMatchingMode);
				Assert.Equal(4, machine.FingersMatchingSpeedLevel);
				// The newly added server is expected to become the model's selection.
				Assert.Same(server, model.SelectedItem);
				// A second download of the same address is expected to throw, so one appliance
				// cannot be added twice.
				Assert.Throws<InvalidOperationException>(() => model.DownloadAcceleratorConfiguration(appliance.Address, "Admin", Password));
			}
			finally
			{
				appliance.Stop();
			}
		}

		[Fact]
		public void UploadWritesTheConfigurationThatRefreshReadsBack()
		{
			Appliance appliance = Start(server: "Server.ClientListenPort = 26001\n");
			try
			{
				ModelView model = new ModelView();
				Server server = model.DownloadAcceleratorConfiguration(appliance.Address, "Admin", Password);
				server.ClientListenPort = 26005;
				// The upload must write both files: the server file with the edited port, and the
				// node file with the node's ServerPort.
				model.UploadAcceleratorConfiguration((AcceleratorMachine)server.Machine);
				Assert.Contains("Server.ClientListenPort = 26005", State(appliance, Appliance.ServerFile));
				Assert.Contains("Node.ServerPort = " + server.Node.ServerPort, State(appliance, Appliance.NodeFile));

				// The state file is changed behind the model's back and then refreshed through the
				// machine overload. Reading 27000 instead of 26005 shows that the refresh really
				// asks the appliance.
				File.WriteAllText(Path.Combine(appliance.StateFolder, Appliance.ServerFile), "Server.ClientListenPort = 27000\n");
				model.DownloadAcceleratorConfiguration((AcceleratorMachine)server.Machine);
				Assert.Equal(27000, server.ClientListenPort);
			}
			finally
			{
				appliance.Stop();
			}
		}

		[Fact]
		public void UploadIsRefusedForAnotherEditionOrAnOlderVersion()
		{
			Appliance extended = Start("Extended", server: "Server.ClientListenPort = 26001\n");
			// The first appliance is Extended 7.1 and the second is Standard 7.0.
			Appliance old = Start(version: "7.0", server: "Server.ClientListenPort = 26001\n");
			try
			{
				ModelView model = new ModelView();
				AcceleratorMachine first = (AcceleratorMachine)model.DownloadAcceleratorConfiguration(extended.Address, "Admin", Password).Machine;
				AcceleratorMachine second = (AcceleratorMachine)model.DownloadAcceleratorConfiguration(old.Address, "Admin", Password).Machine;
				// After this change the local type is Standard while the first appliance's front
				// page says Extended.
				first.AcceleratorType = AcceleratorType.Standard;
				Assert.Contains("Type is not Extended", Assert.Throws<ArgumentException>(() => model.UploadAcceleratorConfiguration(first)).Message);
				Assert.Contains("Minimal supported version is 7.1", Assert.Throws<ArgumentException>(() => model.UploadAcceleratorConfiguration(second)).Message);
				// Exact equality, trailing newline included, shows that both refused uploads wrote
				// nothing.
				Assert.Equal("Server.ClientListenPort = 26001\n", State(extended, Appliance.ServerFile));
				Assert.Equal("Server.ClientListenPort = 26001\n", State(old, Appliance.ServerFile));
			}
			finally
			{
				extended.Stop();
				old.Stop();
			}
		}

		[Fact]
		public void WrongPasswordAddsNothing()
		{
			Appliance appliance = Start(server: "Server.ClientListenPort = 26001\n");
			try
			{
				ModelView model = new ModelView();
				// Credentials other than Admin:Secret get a 401, which surfaces as a WebException
				// that carries the HTTP response.
				WebException error = Assert.Throws<WebException>(() => model.DownloadAcceleratorConfiguration(appliance.Address, "Admin", "wrong"));
				Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
				// A failed download must leave no machine or server behind in the model.
				Assert.Empty(model.Machines);
				Assert.Empty(model.Servers);
			}
			finally
			{
				appliance.Stop();
			}
		}

		[Fact]
		public void DownloadedAcceleratorsLinkThemselvesAsAdditionalOrParallel()
		{
			Appliance primary = Start(server: "Server.ClientListenPort = 26001\n");
			Appliance additional = Start(node: "Node.ServerAddr = " + primary.Address + "\n");
			Appliance parallel = Start(server: "Server.ParallelMode = 1\nServer.ParallelConnectToAddress = " + primary.Address + "\n");
			Appliance orphan = Start(node: "Node.ServerAddr = 127.0.0.1:1\n");
			try
			{
				ModelView model = new ModelView();
				// The primary is downloaded first, because the other three name its address.
				Server owner = model.DownloadAcceleratorConfiguration(primary.Address, "Admin", Password);
				Server first = model.DownloadAcceleratorConfiguration(additional.Address, "Admin", Password);
				Server second = model.DownloadAcceleratorConfiguration(parallel.Address, "Admin", Password);
				Server third = model.DownloadAcceleratorConfiguration(orphan.Address, "Admin", Password);
				Assert.True(first.IsAdditional);
				Assert.Same(owner, first.Owner);
				Assert.Contains(first, model.AdditionalServers);
				Assert.True(second.IsParallel);
				Assert.Same(owner, second.Owner);
				// An address that matches no server leaves the accelerator primary and without an
				// owner.
				Assert.True(third.IsPrimary && !third.IsAdditional);
				Assert.Null(third.Owner);
			}
			finally
			{
				primary.Stop();
				additional.Stop();
				parallel.Stop();
				orphan.Stop();
			}
		}

		[Fact]
		public void RefreshOfLinkedAcceleratorsKeepsEachListedOnce()
		{
			Appliance primary = Start();
			Appliance additional = Start(node: "Node.ServerAddr = " + primary.Address + "\n");
			Appliance parallel = Start(server: "Server.ParallelMode = 1\nServer.ParallelConnectToAddress = " + primary.Address + "\n");
			try
			{
				ModelView model = new ModelView();
				Server owner = model.DownloadAcceleratorConfiguration(primary.Address, "Admin", Password);
				Server first = model.DownloadAcceleratorConfiguration(additional.Address, "Admin", Password);
				Server second = model.DownloadAcceleratorConfiguration(parallel.Address, "Admin", Password);
				// Each linked accelerator is refreshed once more. It is expected to stay listed
				// once, both under its owner and in the model.
				model.DownloadAcceleratorConfiguration((AcceleratorMachine)first.Machine);
				model.DownloadAcceleratorConfiguration((AcceleratorMachine)second.Machine);
				Assert.Same(first, owner.AdditionalServers.Single());
				Assert.Same(first, model.AdditionalServers.Single());
				Assert.Same(second, owner.ParallelServers.Single());
				Assert.Same(second, model.ParallelServers.Single());
			}
			finally
			{
				primary.Stop();
				additional.Stop();
				parallel.Stop();
			}
		}

		[Fact]
		public void BackupRestoresTheConfigurationAndDatabase()
		{
			Appliance appliance = Start(server: "Server.ClientListenPort = 26001\n");
			// The database text "templates" is the marker that must come back after the restore.
			File.WriteAllText(Path.Combine(appliance.StateFolder, Appliance.DatabaseFile), "templates");
			// Both methods are private and static. They take address, user, password, relative
			// path and local file.
			MethodInfo download = typeof(AcceleratorBackupForm).GetMethod("Download", BindingFlags.NonPublic | BindingFlags.Static);
			MethodInfo upload = typeof(AcceleratorBackupForm).GetMethod("Upload", BindingFlags.NonPublic | BindingFlags.Static);
			string folder = TestFolder.Create();
			try
			{
				ModelView model = new ModelView();
				Server server = model.DownloadAcceleratorConfiguration(appliance.Address, "Admin", Password);
				string config = Path.Combine(folder, "config.tar.gz");
				string database = Path.Combine(folder, "database.tar.gz");
				// Appliance.Handle sends the database archive for a=5 and the configuration
				// archive for any other query, here a=3.
				download.Invoke(null, new object[] { appliance.Address, "Admin", Password, "download_log.php?a=3", config });
				download.Invoke(null, new object[] { appliance.Address, "Admin", Password, "download_log.php?a=5", database });

				// Both files change and the refresh confirms that 29999 reached the model, so the
				// later 26001 can only come from the restore.
				File.WriteAllText(Path.Combine(appliance.StateFolder, Appliance.ServerFile), "Server.ClientListenPort = 29999\n");
				File.WriteAllText(Path.Combine(appliance.StateFolder, Appliance.DatabaseFile), "changed");
				model.DownloadAcceleratorConfiguration((AcceleratorMachine)server.Machine);
				Assert.Equal(29999, server.ClientListenPort);

				// Upload is expected to return 0 when the restore succeeds.
				Assert.Equal(0, upload.Invoke(null, new object[] { appliance.Address, "Admin", Password, "cgi-bin/cfg-restore.cgi", config }));
				Assert.Equal(0, upload.Invoke(null, new object[] { appliance.Address, "Admin", Password, "cgi-bin/db-restore.cgi", database }));
				Assert.Equal("templates", State(appliance, Appliance.DatabaseFile));
				model.DownloadAcceleratorConfiguration((AcceleratorMachine)server.Machine);
				Assert.Equal(26001, server.ClientListenPort);

				// An appliance added in the form by its address and port, as AcceleratorInfoDialog gives them.
				Type configType = typeof(AcceleratorBackupForm).GetNestedType("Config", BindingFlags.NonPublic);
				Array added = Array.CreateInstance(configType, 1);
				added.SetValue(Activator.CreateInstance(configType, "127.0.0.1", new Uri("http://" + appliance.Address).Port, true, "Admin", Password), 0);
				using (AcceleratorBackupForm form = new AcceleratorBackupForm())
				{
					MethodInfo doWork = typeof(AcceleratorBackupForm).GetMethod("DoWork", BindingFlags.NonPublic | BindingFlags.Instance);
					// DoWork is invoked directly, with the form as sender and the folder and
					// Config array as argument. The backup therefore runs synchronously on the
					// test thread, with no worker thread.
					doWork.Invoke(form, new object[] { form, new DoWorkEventArgs(new object[] { folder, added }) });
				}
				// The two archives saved earlier sit directly in folder. The backup is expected to
				// add one subfolder holding exactly two files.
				Assert.Equal(2, Directory.GetFiles(Directory.GetDirectories(folder).Single()).Length);
			}
			finally
			{
				appliance.Stop();
			}
		}
	}
}

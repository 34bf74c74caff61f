/*
 * Tests SimpleModelView, which edits one service's configuration at a time, chosen by
 * ModelItemType, against .conf files in per-service folders beside the running program. The
 * constructor runs before each test and rebuilds those folders: it copies Service.exe under each
 * service name, empties the .conf file and deletes any old log. The tests load, edit the selected
 * items, save, reload and compare values or the saved text.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Neurotec.ClusterConfigurator.Model;
using Xunit;

namespace Neurotec.ClusterConfigurator.Tests
{
	/// <summary>
	/// Lays out the service stand-ins beside the program, as the README's start command does, with
	/// empty configurations.
	/// </summary>
	public class SimpleModelViewTests
	{
		private readonly string _location = Utilities.GetCurrentApplicationLocation();

		public SimpleModelViewTests()
		{
			foreach (string name in new[] { "NClusterServer", "NClusterNode", "NServer" })
			{
				string folder = Path.Combine(_location, name);
				Directory.CreateDirectory(folder);
				// Overwriting replaces the executable left by an earlier test.
				File.Copy(Path.Combine(_location, "Service.exe"), Path.Combine(folder, name + ".exe"), true);
				File.WriteAllText(Path.Combine(folder, name + ".conf"), string.Empty);
				// Removing the old log lets the run test wait for a fresh one. File.Delete does
				// not throw when the file is absent.
				File.Delete(Path.Combine(folder, name + ".log"));
			}
		}

		private string Configuration(string name)
		{
			return File.ReadAllText(Path.Combine(_location, name, name + ".conf"));
		}

		[Fact]
		public void EachServiceKeepsWhatWasSaved()
		{
			SimpleModelView view = new SimpleModelView();
			view.Load(ModelItemType.ClusterServer);
			((Server)view.SelectedItems.Single()).AdminListenPort = 24999;
			// HasChanges turns true on an edit and false after Save, and the reload proves the
			// value reached the file.
			Assert.True(view.HasChanges);
			view.Save();
			Assert.False(view.HasChanges);
			view.Load(ModelItemType.ClusterServer);
			Assert.Equal(24999, ((Server)view.SelectedItems.Single()).AdminListenPort);

			view.Load(ModelItemType.ClusterNode);
			Node node = (Node)view.SelectedItems.Single();
			node.LogLevel = LoggingLevel.Debug;
			node.LogMethod = LogMethod.Stdout | LogMethod.syslog;
			view.Save();
			view.Load(ModelItemType.ClusterNode);
			node = (Node)view.SelectedItems.Single();
			Assert.Equal(LoggingLevel.Debug, node.LogLevel);
			Assert.Equal(LogMethod.Stdout | LogMethod.syslog, node.LogMethod);

			view.Load(ModelItemType.Server);
			((NServer)view.SelectedItems.Single()).ClientListenPort = 25000;
			view.Save();
			view.Load(ModelItemType.Server);
			Assert.Equal(25000, ((NServer)view.SelectedItems.Single()).ClientListenPort);
			// NServer values are written as "Server.<Property> = <value>" lines.
			Assert.Contains("Server.ClientListenPort = 25000", Configuration("NServer"));
		}

		[Fact]
		public void RunStartsTheSavedServiceInItsFolder()
		{
			SimpleModelView view = new SimpleModelView();
			view.Load(ModelItemType.ClusterNode);
			((Node)view.SelectedItems.Single()).ServerPort = 27000;
			// Run refuses while changes are unsaved.
			Assert.Throws<InvalidOperationException>(() => view.Run());

			view.Save();
			view.Run();
			Assert.Equal(_location, Directory.GetCurrentDirectory());
			string log = Path.Combine(_location, "NClusterNode", "NClusterNode.log");
			// This polls up to 100 times at 100 ms, about ten seconds, for the started process to
			// write its log.
			for (int i = 0; i < 100 && !File.Exists(log); i++)
			{
				Thread.Sleep(100);
			}
			Assert.Contains("NClusterNode ran with", File.ReadAllText(log));
		}

		[Fact]
		public void DefaultRestoresOnePropertyByItsLabelOrAll()
		{
			SimpleModelView view = new SimpleModelView();
			view.Load(ModelItemType.ClusterServer);
			Server server = (Server)view.SelectedItems.Single();
			server.AdminListenPort = 1;
			server.ClientListenPort = 2;
			// The property is named by its display label rather than its code name, and only that
			// property is reset.
			view.DefaultProperty(server, "Administrative listen port");
			Assert.Equal(new Server().AdminListenPort, server.AdminListenPort);
			Assert.Equal(2, server.ClientListenPort);

			// Default resets every property and counts as an unsaved change.
			view.Default();
			Assert.Equal(new Server().ClientListenPort, server.ClientListenPort);
			Assert.True(view.HasChanges);
		}

		[Fact]
		public void DefaultDatabaseIsOfferedForServersOnly()
		{
			SimpleModelView view = new SimpleModelView();
			view.Load(ModelItemType.Server);
			Assert.True(view.CanDefaultServerDb);
			NServer server = (NServer)view.SelectedItems.Single();
			server.SqlQueryPattern = "select 1";
			// Choosing ODBC fills a driver-specific data source and clears the query pattern.
			view.DefaultServerDb(ServerSqlDriver.ODBC);
			Assert.Equal(ServerSqlDriver.ODBC, server.SqlDriverName);
			Assert.Equal("DSN=yourdsn;", server.SqlDataSourceName);
			Assert.Equal(string.Empty, server.SqlQueryPattern);
			view.Save();
			Assert.Contains("Server.SqlDriverName = ODBC", Configuration("NServer"));

			view.Load(ModelItemType.ClusterNode);
			// Only the Server item type offers a default database, so for a cluster node the call
			// throws.
			Assert.False(view.CanDefaultServerDb);
			Assert.Throws<InvalidOperationException>(() => view.DefaultServerDb(ServerSqlDriver.SQLite));
		}

		[Fact]
		public void BroadcastPutsTheNodeIntoTheServerFile()
		{
			SimpleModelView view = new SimpleModelView();
			view.Load(ModelItemType.ClusterServer);
			Server server = (Server)view.SelectedItems.Single();
			// Turning BroadcastConfig on adds a Node item beside the server. Its settings are
			// saved in the server file as "Node." lines, but the node's own BroadcastConfig key is
			// left out.
			server.BroadcastConfig = true;
			Node node = view.SelectedItems.OfType<Node>().Single();
			node.BroadcastServerGroup = "east";
			node.BroadcastConfigPort = 25100;
			view.Save();
			string saved = Configuration("NClusterServer");
			Assert.Contains("Server.BroadcastConfig = 1", saved);
			Assert.Contains("Node.BroadcastServerGroup = east", saved);
			Assert.DoesNotContain("Node.BroadcastConfig ", saved);

			view.Load(ModelItemType.ClusterServer);
			Assert.Equal("east", view.SelectedItems.OfType<Node>().Single().BroadcastServerGroup);
			Assert.Equal(25100, view.SelectedItems.OfType<Node>().Single().BroadcastConfigPort);
			// Turning broadcast off removes the node item from the selection.
			view.SelectedItems.OfType<Server>().Single().BroadcastConfig = false;
			Assert.Empty(view.SelectedItems.OfType<Node>());
		}
	}
}

// Stand-in for the product's own local services (NClusterServer, NClusterNode and NServer), which are
// not rebuilt here. The same program is laid out as <name>/<name>.exe: started in its folder, it reads
// <name>.conf there and appends to <name>.log a line saying it ran and how many settings it read.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Stubs
{
	static class Program
	{
		static int Main()
		{
			string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
			string configuration = Path.Combine(Environment.CurrentDirectory, name + ".conf");
			if (!File.Exists(configuration))
			{
				Console.Error.WriteLine("{0}: {1} not found", name, configuration);
				return 1;
			}
			int settings = File.ReadAllLines(configuration).Count(x => x.Contains("=") && !x.TrimStart().StartsWith("#"));
			File.AppendAllText(Path.Combine(Environment.CurrentDirectory, name + ".log"),
				string.Format("{0:u} {1} ran with {2} settings from {3}.conf{4}", DateTime.Now, name, settings, name, Environment.NewLine));
			return 0;
		}
	}
}

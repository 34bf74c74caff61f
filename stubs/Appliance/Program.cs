// Starts the accelerator appliance stand-in (see Appliance.cs).
using System;
using System.Threading;

namespace Stubs
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = 18080;
			string user = "Admin", password = "Admin", edition = "Standard", version = "7.1", state = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[i + 1]); break;
					case "--user": user = args[i + 1]; break;
					case "--password": password = args[i + 1]; break;
					case "--edition": edition = args[i + 1]; break;
					case "--version": version = args[i + 1]; break;
					case "--state": state = args[i + 1]; break;
					default: throw new ArgumentException("Unknown option " + args[i]);
				}
			}
			Appliance appliance = new Appliance(port, user, password, edition, version, state ?? "appliance-" + port);
			appliance.Start();
			Console.WriteLine("Appliance stand-in ({0} Edition {1}) at {2}, state in {3}", edition, version, appliance.Address, appliance.StateFolder);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}

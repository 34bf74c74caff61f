/*
 * Entry point: turns on visual styles and GDI text rendering, then runs MainForm's message loop
 * until that form closes.
 */
using System;
using System.Windows.Forms;
using Neurotec.ClusterConfigurator.Forms;

namespace Neurotec.ClusterConfigurator
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}
}

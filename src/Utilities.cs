/*
 * Static helpers for message boxes captioned with the product name, and for finding the folder
 * that holds the running assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Neurotec.ClusterConfigurator
{
	/// <summary>
	/// Message boxes shown by the program, and the folder it runs from.
	/// </summary>
	public static class Utilities
	{
		public static void ShowInformation(IWin32Window owner, string text)
		{
			MessageBox.Show(owner, text, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static bool ShowQuestion(IWin32Window owner, string text)
		{
			return MessageBox.Show(owner, text, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		/// <summary>
		/// This box has no owner, so unlike the two helpers above it is not tied to any window.
		/// </summary>
		public static void ShowError(string message)
		{
			MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void ShowError(Exception ex)
		{
			ShowError(ex.Message);
		}

		public static string GetCurrentApplicationLocation()
		{
			// The executing assembly is this program's own, so the result is its install folder
			// whatever the working directory is.
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}
	}
}

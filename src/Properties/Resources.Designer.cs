namespace Neurotec.ClusterConfigurator.Properties
{
	/// <summary>
	/// Strongly typed access to Resources.resx: the tile and button images and the project
	/// templates.
	/// </summary>
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new global::System.Resources.ResourceManager("Neurotec.ClusterConfigurator.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		private static global::System.Drawing.Bitmap GetBitmap(string name)
		{
			return (global::System.Drawing.Bitmap)ResourceManager.GetObject(name);
		}

		internal static global::System.Drawing.Bitmap Delete { get { return GetBitmap("Delete"); } }
		internal static global::System.Drawing.Bitmap accelerator { get { return GetBitmap("accelerator"); } }
		internal static global::System.Drawing.Bitmap windows { get { return GetBitmap("windows"); } }
		internal static global::System.Drawing.Bitmap linux { get { return GetBitmap("linux"); } }
		internal static global::System.Drawing.Bitmap mac { get { return GetBitmap("mac"); } }
		internal static global::System.Drawing.Bitmap img_t1 { get { return GetBitmap("img_t1"); } }
		internal static global::System.Drawing.Bitmap img_t2 { get { return GetBitmap("img_t2"); } }
		internal static global::System.Drawing.Bitmap img_t3 { get { return GetBitmap("img_t3"); } }

		internal static string t1 { get { return ResourceManager.GetString("t1"); } }
		internal static string t2 { get { return ResourceManager.GetString("t2"); } }
		internal static string t3 { get { return ResourceManager.GetString("t3"); } }
	}
}

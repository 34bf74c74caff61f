/*
 * A diagram server element that also carries its subtree: parallel servers, node groups and an
 * optional secondary group. It can store their display state on the info objects before a rebuild.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Neurotec.ClusterConfigurator.InfoObjects;

namespace Neurotec.ClusterConfigurator.Controls.DiagramView
{
	public class DiagramServerControl : ServerControl
	{
		DiagramServerControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The only way to build one; both collections start empty and Secondary stays null until
		/// assigned.
		/// </summary>
		public static DiagramServerControl Create(ServerInfo info)
		{
			DiagramServerControl control = new DiagramServerControl()
			{
				_primaryServer = info,
				Parallel = new DiagramServerCollection(),
				NodeGroups = new List<MultipleNodeControl>()
			};
			return control;
		}

		/// <summary>
		/// Walks the subtree, storing each control's SaveState result on its info object's Tag and
		/// recursing into parallels.
		/// </summary>
		public void Save()
		{
			ModelInfo.Tag = SaveState();

			if (Secondary != null)
			{
				object tag = Secondary.SaveState();
				// Every secondary shares one state object, taken once from the group control.
				foreach (SecondaryServerInfo info in Secondary.Info)
				{
					info.Tag = tag;
				}
			}

			foreach (MultipleNodeControl node in NodeGroups)
			{
				node.Info.Tag = node.SaveState();
			}

			foreach (DiagramServerControl parallel in Parallel)
			{
				parallel.Save();
			}
		}

		#region Properties

		public DiagramServerCollection Parallel { get; private set; }

		public List<MultipleNodeControl> NodeGroups { get; set; }

		public MultipleServerControl Secondary { get; set; }

		#endregion

		#region Component Design

		private IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// DiagramServerControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.IsExpandable = false;
			this.Name = "DiagramServerControl";
			this.ResumeLayout(false);
		}


		#endregion
	}
}

/*
 * Lays out a configuration as a scrollable diagram. A client oval sits on top, and each primary
 * server gets its own column. Below each server, its secondary group and node groups form a row,
 * and its parallel servers sit to its right. Lines painted on the background join them.
 * RefreshInfo is the single rebuild path: it saves the old controls' state, disposes them and
 * builds a DiagramServerControl tree from the clusters. RefreshView then places the controls and
 * collects the lines that the Paint handler draws. Setting Info, expanding a secondary group or
 * pressing a break button all trigger a full rebuild.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Neurotec.ClusterConfigurator.Controls.DiagramView;
using Neurotec.ClusterConfigurator.Controls.LogicView;
using Neurotec.ClusterConfigurator.Manipulation;
using Neurotec.ClusterConfigurator.Properties;
using Neurotec.ClusterConfigurator.InfoObjects;

namespace Neurotec.ClusterConfigurator.Controls
{
	public class ClustersViewControl : UserControl, InfoUIInterface
	{
		/// <summary>
		/// Gap in pixels between a server and the row below it, between neighbouring node groups
		/// and before parallel servers.
		/// </summary>
		private const int Spacing = 20;

		#region ShapeContainer class

		/// <summary>
		/// This is a custom containter drawing elements.
		/// </summary>
		public class ShapeContainer
		{
			/// <summary>
			/// Segments collected during layout; cleared and refilled on every RefreshInfo.
			/// </summary>
			private List<Line> _lines = new List<Line>();

			public List<Line> Lines { get { return _lines; } }

			/// <summary>
			/// Draws the items
			/// </summary>
			/// <param name="e"></param>
			public void Paint(PaintEventArgs e)
			{
				foreach (Line line in _lines)
				{
					using (Pen borderPen = new Pen(line.BorderColor, (float)line.LineWidth))
					{
						e.Graphics.DrawLine(borderPen, line.Point1, line.Point2);
					}
				}
			}
		}
		#endregion

		#region Line class

		/// <summary>
		/// Represents a line between two points and knows how to
		/// build the lines between the elements in the diagram.
		/// </summary>
		public class Line
		{
			/// <summary>
			/// Shared by all lines: server-to-server connectors use the default colour, client
			/// connectors the green one.
			/// </summary>
			private static Color _defaultBorderColor = Color.DarkBlue;
			private static Color _clientLineColor = Color.DarkGreen;

			private Point point1;
			private Point point2;

			private Color _borderColor = _defaultBorderColor;
			private int _lineWidth = 1;
			private Line() { }

			public Point Point1
			{
				get { return point1; }
				set { point1 = value; }
			}

			public Point Point2
			{
				get { return point2; }
				set { point2 = value; }
			}

			public Line(Point p1, Point p2)
			{
				point1 = p1;
				point2 = p2;
			}

			public int LineWidth
			{
				get { return _lineWidth; }
				set { _lineWidth = value; }
			}

			public Color BorderColor
			{
				get { return _borderColor; }
				set { _borderColor = value; }
			}

			/// <summary>
			/// Builds a two-segment connector. It drops 10 px from the centre of from's bottom,
			/// then slants to 12 px above the centre of to's top, so it stops short of the target.
			/// Example: from at Left 0, Width 60, Bottom 40 and to at Left 100, Width 80, Top 80
			/// give (30,40)-&gt;(30,50)-&gt;(140,68).
			/// </summary>
			public static Line[] CreateClientLines(Control from, Control to)
			{
				List<Point> points = new List<Point>();
				int left1 = from.Left + from.Width / 2;
				int left2 = to.Left + to.Width / 2;

				points.AddRange(new Point[] { 
                    new Point(left1,from.Bottom), 
                    new Point(left1,from.Bottom + 10),
                    new Point(left2,to.Top-12)
                });
				return LinesFromPoints(points, _clientLineColor);
			}

			/// <summary>
			/// Picks a route by relative position. Equal tops give a bracket 10 px above both
			/// centres, e.g. Left 0 and Left 200, Width 100, Top 50 give
			/// (50,50),(50,40),(250,40),(250,50). If from lies wholly above and left of to, the
			/// route enters to's left edge at half its collapsed height, detouring 10 px left of to
			/// and 10 px below from. Otherwise it is one vertical segment at from's centre x,
			/// ignoring to's x.
			/// </summary>
			private static Line[] Create(ControlBase _from, ControlBase _to)
			{
				List<Point> points = new List<Point>();
				int left1 = _from.Left + _from.Width / 2;
				int left2 = _to.Left + _to.Width / 2;
				// Horizontal case
				if (_from.Top == _to.Top)
				{
					points.AddRange(new Point[] { 
                        new Point(left1,_from.Top), 
                        new Point(left1,_from.Top - 10),
                        new Point(left2,_to.Top - 10),
                        new Point(left2,_to.Top ) 
                    });
				}
				else if (_from.Bottom < _to.Top && _from.Right < _to.Left)
				{
					int height = _to.Top + _to.CollapsedSize.Height / 2;
					points.AddRange(new Point[] { 
                        new Point(_to.Left,height), 
                        new Point(_to.Left - 10,height),
                        new Point(_to.Left - 10,_from.Bottom + 10),
                        new Point(left1 ,_from.Bottom + 10 ),
                        new Point(left1 ,_from.Bottom )
                    });
				}
				else
				{
					points.Add(new Point(left1, _from.Bottom));
					points.Add(new Point(left1, _to.Top));
				}
				return LinesFromPoints(points, _defaultBorderColor);
			}

			/// <summary>
			/// Joins consecutive points, so n points give n-1 segments of the given colour; fewer
			/// than two points give an empty array.
			/// </summary>
			private static Line[] LinesFromPoints(List<Point> points, Color color)
			{
				List<Line> lines = new List<Line>();
				for (int i = 0; i < points.Count - 1; i++)
				{
					Line line = new Line(points[i], points[i + 1]);
					line.BorderColor = color;
					lines.Add(line);
				}
				return lines.ToArray();
			}

			public static Line[] CreateLines(ControlBase from, ControlBase to)
			{
				return Line.Create(from, to);
			}
		}
		#endregion

		#region Declarations

		/// <summary>
		/// Configuration being shown; when null, the rebuild creates no server controls.
		/// </summary>
		private ConfigurationInfo _info;
		private ShapeContainer _lineContainer = new ShapeContainer();
		private ClientOvalControl _client = new ClientOvalControl();
		/// <summary>
		/// Top-level server controls, one per diagram column, in layout order.
		/// </summary>
		private DiagramServerCollection _primary = new DiagramServerCollection();
		/// <summary>
		/// Every ServerInfo that already has a control in the current build, so no server is drawn
		/// twice, e.g. once as a parallel and again as a cluster's primary.
		/// </summary>
		private ServerInfoCollection _servers = new ServerInfoCollection();
		/// <summary>
		/// Scroll position read at the start of RefreshInfo and restored at its end.
		/// </summary>
		private Point _autoscroll = new Point();

		#endregion Declarations

		#region Constructors

		public ClustersViewControl()
		{
			InitializeComponent();
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Setting rebuilds the whole diagram at once.
		/// </summary>
		public ConfigurationInfo Info
		{
			get { return _info; }
			set
			{
				_info = value;
				RefreshInfo();
			}
		}

		public bool ShowClientElipsis { get; set; }

		#endregion Properties

		#region Methods

		private void AddClientLine(ControlBase to)
		{
			_lineContainer.Lines.AddRange(Line.CreateClientLines(_client, to));
		}

		private void AddLine(ControlBase from, ControlBase to)
		{
			Line[] lines = Line.CreateLines(from, to);
			_lineContainer.Lines.AddRange(lines);
		}

		/// <summary>
		/// Places the columns left to right. The first starts at x 5, 40 px below the client oval,
		/// and each next one starts 40 px past the previous column's full width, parallels
		/// included.
		/// </summary>
		private void RefreshView()
		{
			// Any primary server turns the client oval on; nothing here turns it back off.
			if (_primary.Count > 0)
			{
				ShowClientElipsis = true;
			}

			if (ShowClientElipsis)
			{
				Controls.Add(_client);
				_client.Top = 0;
				_client.Left = 0;
			}

			int y = _client.Height + 40;
			int x = 5;
			int width;
			foreach (DiagramServerControl server in _primary)
			{
				DrawServerDiagram(server, x, y, out width);

				x += width + 40;
			}

			// Repaints so the newly collected lines are drawn.
			Invalidate();
		}

		/// <summary>
		/// Lays out one server subtree at (x, y) and returns through width the horizontal space
		/// used, measured from x. The secondary group goes first below the server, node groups
		/// follow left to right, and parallels are laid out recursively to the right, Spacing past
		/// the width found so far.
		/// </summary>
		private void DrawServerDiagram(DiagramServerControl server, int x, int y, out int width)
		{
			width = 0;

			List<Control> controls = new List<Control>() { server };

			server.Top = y;
			server.Left = x;

			width = server.Width;

			// Every server, parallel ones included, gets a connector from the client oval.
			AddClientLine(server);

			int secondaryY = server.Bottom + Spacing;
			int nodeX = x;
			// Secondaries
			MultipleServerControl secondary = server.Secondary;
			if (secondary != null && secondary.Info.Count > 0)
			{
				secondary.Top = secondaryY;
				secondary.Left = server.Left;
				// Width grows only when a child reaches further right than the server itself.
				width = Math.Max(secondary.Right - x, width);
				controls.Add(secondary);
				AddLine(server, secondary);

				nodeX = secondary.Right + Spacing;
			}

			// Nodes
			for (int i = 0; i < server.NodeGroups.Count; i++)
			{
				MultipleNodeControl node = server.NodeGroups[i];
				node.Top = secondaryY;
				node.Left = nodeX;
				width = Math.Max(node.Right - x, width);
				controls.Add(node);

				nodeX = node.Right + Spacing;
				AddLine(server, node);

				// The first node group never gets a break button; later ones get one only when
				// they come from an accelerator.
				if (i > 0 && node.Info.IsFromAccelerator)
				{
					AddBreakConnectionButton(node, "Remove additional accelerator connection");
				}
			}

			// Parallel
			int parallelHeight = 0;
			// Parallels share this server's top, so they sit in the same row to its right.
			DrawParallel(server, x + width + Spacing, y, out parallelHeight);

			width = width + parallelHeight;

			Controls.AddRange(controls.ToArray());

		}

		/// <summary>
		/// Lays out each parallel as its own subtree, left to right with Spacing between them,
		/// adding a break button and a connector from server. Width returns the summed widths plus
		/// one Spacing per parallel. The button comes after the recursive call because it is placed
		/// from the parallel's final Left and Top.
		/// </summary>
		private void DrawParallel(DiagramServerControl server, int x, int y, out int width)
		{
			width = 0;
			int initX = x;
			foreach (DiagramServerControl parallel in server.Parallel)
			{
				int parallelHeight = 0;
				DrawServerDiagram(parallel, initX, y, out parallelHeight);
				AddBreakConnectionButton(parallel, "Remove parallel server connection");
				width += parallelHeight + Spacing;
				initX += parallelHeight + Spacing;
				AddLine(server, parallel);
			}
		}

		/// <summary>
		/// Creates a 12x12 delete button at control's left edge whose bottom covers control's top 4
		/// px; BringToFront keeps it above that control. Tag keeps the control so the click handler
		/// knows what to disconnect.
		/// </summary>
		private void AddBreakConnectionButton(Control control, string toolTipText)
		{
			Button btnBreakLink = new Button();
			btnBreakLink.FlatStyle = FlatStyle.Flat;
			btnBreakLink.FlatAppearance.BorderSize = 0;
			btnBreakLink.FlatAppearance.MouseDownBackColor =
			btnBreakLink.FlatAppearance.MouseOverBackColor =
				Color.FromArgb(32, 0, 0, 225);
			btnBreakLink.BackgroundImage = Resources.Delete;
			btnBreakLink.BackgroundImageLayout = ImageLayout.Stretch;
			btnBreakLink.Width = 12;
			btnBreakLink.Height = 12;
			btnBreakLink.Left = control.Left;
			btnBreakLink.Top = control.Top - 10 + 2;
			btnBreakLink.Tag = control;
			btnBreakLink.BackColor = Color.Transparent;
			btnBreakLink.Click += btnBreakLink_Click;
			toolTip.SetToolTip(btnBreakLink, toolTipText);
			Controls.Add(btnBreakLink);
			btnBreakLink.BringToFront();
		}

		/// <summary>
		/// The Tag's type picks the disconnection: a server control disconnects a parallel server,
		/// a node group control an additional accelerator node. RefreshInfo then rebuilds the view,
		/// disposing the clicked button itself.
		/// </summary>
		void btnBreakLink_Click(object sender, EventArgs e)
		{
			var control = sender as Button;
			if (control != null)
			{
				if (control.Tag is DiagramServerControl)
				{
					DiagramServerControl server = control.Tag as DiagramServerControl;
					Tactic.DisconnectParallelServer(_info, server.PrimaryServer);
					RefreshInfo();
				}
				else if (control.Tag is MultipleNodeControl)
				{
					MultipleNodeControl node = control.Tag as MultipleNodeControl;
					Tactic.DisconectAcceleratorAdditionalNode(ConfigurationInfo.Instance, node.Info);
					RefreshInfo();
				}
			}
		}

		/// <summary>
		/// Rebuilds the whole diagram after an expand change or expand gesture; RefreshInfo saves
		/// the new state first.
		/// </summary>
		private void control_Expanded(ControlBase control, bool expanding)
		{
			RefreshInfo();
		}

		/// <summary>
		/// Gives its own column to any cluster primary still missing after the main pass, such as a
		/// parallel primary skipped by UpdateCluster and reached through no other server.
		/// </summary>
		private void UpdateUnconnectedServers()
		{
			if (_info != null)
			{
				foreach (ClusterInfo cluster in _info.Clusters)
				{
					if (!_servers.Contains(cluster.PrimaryServer))
					{
						DiagramServerControl server = DiagramServerControl.Create(cluster.PrimaryServer);
						_primary.Add(server);
						_servers.Add(cluster.PrimaryServer);
						UpdateServer(server, cluster);
					}
				}
			}
		}

		/// <summary>
		/// Parallel primaries are skipped so they appear beside a peer; UpdateUnconnectedServers
		/// picks up any left over.
		/// </summary>
		private void UpdateCluster(ClusterInfo info)
		{
			if (info.PrimaryServer.IsParallel)
				return;

			DiagramServerControl server = DiagramServerControl.Create(info.PrimaryServer);
			_primary.Add(server);
			_servers.Add(info.PrimaryServer);
			UpdateServer(server, info);
		}

		/// <summary>
		/// Parallels already in _servers are dropped first, which stops the recursion through
		/// UpdateParallelServers from looping between servers that list each other.
		/// </summary>
		private void UpdateServer(DiagramServerControl server, ClusterInfo info)
		{

			if (server.PrimaryServer != null)
			{
				NodeGroupInfoCollection allNodes = info.NodeGroups.GetGroupByServer(server.PrimaryServer);
				NodeGroupInfoCollection spareNodes = allNodes.GetGroupBySpareType(true);
				NodeGroupInfoCollection workingNodes = allNodes.GetGroupBySpareType(false);
				SecondaryServerInfoCollection secondaries = ConfigurationInfo.Instance.GetSecondaryServers(server.PrimaryServer);
				ServerInfoCollection parallel = ConfigurationInfo.Instance.GetParallelServers(server.PrimaryServer);
				parallel.RemoveAll(x => _servers.Contains(x));

				// Working groups are added before spare ones, so they come first in the node row.
				UpdateWorkingNodes(server, workingNodes);
				UpdateSpareNodes(server, spareNodes);
				UpdateSecondaryServers(server, secondaries);
				UpdateParallelServers(server, parallel);
			}
		}

		private void UpdateSecondaryServers(DiagramServerControl server, SecondaryServerInfoCollection seconday)
		{
			if (seconday.Count > 0)
			{
				// Save gives every secondary the same state object, so the first one's Tag stands
				// for the whole group.
				seconday.Tag = seconday[0].Tag;
				server.Secondary = MultipleServerControl.Create(seconday);
				server.Secondary.Expanded += control_Expanded;
				server.Secondary.MouseExpandFinished += control_Expanded;
				server.Secondary.RefreshInfo();
			}
		}

		private void UpdateParallelServers(DiagramServerControl server, ServerInfoCollection parellel)
		{
			// Registered before recursing so deeper levels drop them from their own parallel
			// lists.
			_servers.AddRange(parellel);
			foreach (ServerInfo info in parellel)
			{
				DiagramServerControl sv = DiagramServerControl.Create(info);
				server.Parallel.Add(sv);
				// The parallel's cluster is looked up in the shared instance, not in _info.
				UpdateServer(sv, ConfigurationInfo.Instance.Clusters.GetClusterByPrimaryServer(info));
			}
		}

		private void UpdateAdditionalNodes(DiagramServerControl server, NodeGroupInfoCollection infos)
		{
			foreach (NodeGroupInfo info in infos)
			{
				if (info.NodeCount > 0)
				{
					server.NodeGroups.Add(MultipleNodeControl.Create(info));
				}
			}
		}

		private void UpdateWorkingNodes(DiagramServerControl server, NodeGroupInfoCollection infos)
		{
			foreach (NodeGroupInfo info in infos)
			{
				if (info.NodeCount > 0)
				{
					server.NodeGroups.Add(MultipleNodeControl.Create(info));
				}
			}
		}

		private void UpdateSpareNodes(DiagramServerControl server, NodeGroupInfoCollection infos)
		{
			foreach (NodeGroupInfo info in infos)
			{
				if (info.NodeCount > 0)
				{
					server.NodeGroups.Add(MultipleNodeControl.Create(info));
				}
			}
		}

		/// <summary>
		/// The collection is copied before Clear so the old controls can still be unhooked and
		/// disposed after leaving Controls. Controls that are neither ControlBase nor Button are
		/// removed but not disposed.
		/// </summary>
		private void ClearControls()
		{
			Control[] copy = new Control[Controls.Count];
			Controls.CopyTo(copy, 0);
			Controls.Clear();
			ControlBase control;
			foreach (Control c in copy)
			{
				control = (c as ControlBase);
				if (control != null)
				{
					control.Expanded -= control_Expanded;
					control.MouseExpandFinished -= control_Expanded;
					control.Dispose();
				}

				Button button = (c as Button);
				if (button != null)
				{
					button.Click -= btnBreakLink_Click;
					button.Dispose();
				}
			}
		}

		/// <summary>
		/// Order matters: state is saved from the old controls before they are disposed, and the
		/// scroll position is read before they are removed. AutoScrollPosition reads back negative
		/// offsets but is set with positive ones, hence Math.Abs at the end.
		/// </summary>
		public void RefreshInfo()
		{
			_autoscroll = AutoScrollPosition;

			foreach (var oldServer in _primary)
			{
				oldServer.Save();
			}
			_primary.Clear();
			_servers.Clear();
			ClearControls();
			_lineContainer.Lines.Clear();

			if (_info != null)
			{
				foreach (ClusterInfo info in _info.Clusters)
				{
					UpdateCluster(info);
				}

				UpdateUnconnectedServers();
			}

			RefreshView();
			// Reapplies the current selection highlight to the new controls.
			SelectItem(ItemsSelectionController.Instance.SelectedInfo);
			AutoScrollPosition = new Point(Math.Abs(_autoscroll.X), Math.Abs(_autoscroll.Y));
		}

		public void Hilight(bool hilight)
		{
			// no implementation
		}

		/// <summary>
		/// Passes the marker request on to every diagram element.
		/// </summary>
		public void ShowMarker(bool mark, Info markerObject)
		{
			foreach (Control control in Controls)
			{
				var ui = (control as ControlBase);
				if (ui != null)
				{
					ui.ShowMarker(mark, markerObject);
				}
			}
		}

		public Info ModelInfo
		{
			get { return null; }
		}


		#endregion Methods

		/// <summary>
		/// Accepts only file lists, as a copy.
		/// </summary>
		private void DiagramClusterView_DragEnter(object sender, DragEventArgs e)
		{
			// if data is a file list enable drag & drop copy
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		private void DiagramClusterView_DragDrop(object sender, DragEventArgs e)
		{
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, false);
			Project.ImportConfigurationFiles(ConfigurationInfo.Instance, files);
		}

		/// <summary>
		/// Shifts the lines by the scroll offset so they follow the scrolled controls, then
		/// restores the original transform so later painting is not shifted.
		/// </summary>
		private void DiagramClusterView_Paint(object sender, PaintEventArgs e)
		{
			Matrix origTransform = e.Graphics.Transform;
			e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
			e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
			_lineContainer.Paint(e);
			e.Graphics.Transform = origTransform;
		}

		/// <summary>
		/// Highlights every element containing info; earlier highlights are not cleared first.
		/// </summary>
		public void SelectItem(Info info)
		{
			foreach (Control control in Controls)
			{
				var ui = control as ControlBase;
				if (ui != null && ui.ContainsInfo(info))
				{
					ui.Hilight(true);
				}
			}
		}

		/// <summary>
		/// Every element holding one of the infos gets a warning mark; elements are also
		/// highlighted only when exactly one info is given.
		/// </summary>
		public void MarkWarning(Info[] infoArray)
		{
			foreach (Info info in infoArray)
			{
				foreach (Control control in Controls)
				{
					var ui = control as ControlBase;
					if (ui != null && ui.ContainsInfo(info))
					{
						if (infoArray.Length == 1)
						{
							ui.Hilight(true);
						}
						ui.MarkWarning();
					}
				}
			}
		}

		#region Component Design

		private IContainer components;
		private ToolTip toolTip;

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
			this.components = new System.ComponentModel.Container();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// toolTip
			// 
			this.toolTip.AutomaticDelay = 100;
			this.toolTip.AutoPopDelay = 5000;
			this.toolTip.InitialDelay = 100;
			this.toolTip.ReshowDelay = 20;
			// 
			// DiagramClusterView
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.DoubleBuffered = true;
			this.Name = "DiagramClusterView";
			this.Size = new System.Drawing.Size(221, 196);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.DiagramClusterView_Paint);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.DiagramClusterView_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.DiagramClusterView_DragEnter);
			this.ResumeLayout(false);
		}

		#endregion
	}

	/// <summary>
	/// Used both for the top-level columns and for each server's parallels.
	/// </summary>
	public class DiagramServerCollection : List<DiagramServerControl>
	{
	}
}

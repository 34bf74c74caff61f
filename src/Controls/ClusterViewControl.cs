/*
 * Draws a cluster diagram: a rounded "Client" box at the top left, a row of server controls below
 * it, each server's node controls in a row under it, and its parallel servers to its right, joined
 * by dark green client lines and dark blue connection lines. Assigning ModelView hooks three model
 * collections, and any change to them queues a full rebuild through BeginInvoke. The rebuild
 * recreates every child control, copies saved state onto new controls that match old ones, and
 * lays them out again. Layout recurses: roots are placed left to right, each server places its
 * nodes and then its parallel servers, and each step adds path segments and small delete buttons.
 * Clicking a delete button asks the model view to disconnect the server behind it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Neurotec.ClusterConfigurator.Model;
using Neurotec.ClusterConfigurator.Properties;

namespace Neurotec.ClusterConfigurator.Controls
{
    public class ClusterViewControl : UserControl
    {
        /// <summary>
        /// Gap in pixels between laid-out controls; half of it sets the line elbows and the offset
        /// of the delete buttons above a control.
        /// </summary>
        private const int Spacing = 20;

        /// <summary>
        /// ControlBase children made by the last rebuild, kept apart from Controls so buttons can
        /// be cleared alone and old controls are still reachable for copying state and disposal.
        /// </summary>
        private readonly List<Control> _controls = new List<Control>();
        private ModelView _modelView;
        /// <summary>
        /// Fixed outline of the Client box, built once in the constructor and used both for
        /// painting and as the anchor for client lines.
        /// </summary>
        private GraphicsPath _clientRectangle;
        private GraphicsPath _clientLinesPath;
        private GraphicsPath _clusterConnectionsPath;
        /// <summary>
        /// AutoScrollPosition saved before a rebuild; WinForms reports it as negative offsets, so
        /// it is negated when set back.
        /// </summary>
        private Point _autoscroll;

        public ClusterViewControl()
        {
            InitializeComponent();
            // OnPaint redraws the whole diagram background, so double buffering keeps it from
            // flickering.
            DoubleBuffered = true;

            // Box is 120x50 at (3,3); each corner arc uses a 30-pixel square, so its radius is 15
            // and every straight edge is shortened by 15 at both ends to meet the arcs. Right - 1
            // and Bottom - 1 keep the outline inside the box's last pixel column and row.
            var rectangleBounds = new Rectangle(3, 3, 120, 50);
            var path = new GraphicsPath();
            path.AddLine(rectangleBounds.Left + 15, rectangleBounds.Top, rectangleBounds.Right - 15, rectangleBounds.Top);
            path.AddArc(rectangleBounds.Right - 1 - 30, rectangleBounds.Top, 30, 30, 270, 90);
            path.AddLine(rectangleBounds.Right - 1, rectangleBounds.Top + 15, rectangleBounds.Right - 1, rectangleBounds.Bottom - 15);
            path.AddArc(rectangleBounds.Right - 1 - 30, rectangleBounds.Bottom - 1 - 30, 30, 30, 0, 90);
            path.AddLine(rectangleBounds.Left + 15, rectangleBounds.Bottom - 1, rectangleBounds.Right - 15, rectangleBounds.Bottom - 1);
            path.AddArc(rectangleBounds.Left, rectangleBounds.Bottom - 1 - 30, 30, 30, 90, 90);
            path.AddLine(rectangleBounds.Left, rectangleBounds.Top + 15, rectangleBounds.Left, rectangleBounds.Bottom - 15);
            path.AddArc(rectangleBounds.Left, rectangleBounds.Top, 30, 30, 180, 90);
            path.CloseFigure();
            _clientRectangle = path;
        }

        public ModelView ModelView
        {
            get
            {
                return _modelView;
            }
            set
            {
                // Only a different instance triggers the change handler; assigning the same object
                // again does not rebuild.
                if (!object.ReferenceEquals(_modelView, value))
                {
                    OnModelViewChanging(_modelView, value);
                }
            }
        }

        /// <summary>
        /// Paints the Client box fill, outline and label, then both line paths; child controls
        /// paint themselves on top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            var graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.FillPath(Brushes.SteelBlue, _clientRectangle);
            graphics.DrawPath(Pens.Black, _clientRectangle);
            // Font and format are made on every paint and released by the using blocks.
            using (var font = new Font(FontFamily.GenericSansSerif, 16))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                graphics.DrawString("Client", font, Brushes.Black, _clientRectangle.GetBounds(), format);
            }
            // Both paths stay null until the first layout pass.
            if (_clientLinesPath != null)
            {
                graphics.DrawPath(Pens.DarkGreen, _clientLinesPath);
            }
            if (_clusterConnectionsPath != null)
            {
                graphics.DrawPath(Pens.DarkBlue, _clusterConnectionsPath);
            }
        }

        /// <summary>
        /// Flattens one server tree in this order: the server, its Nodes and SpareNodes (either may
        /// be null; the caller filters them out), all controls of each parallel server recursively,
        /// then the additional nodes.
        /// </summary>
        private ControlBase[] GetContainedControls(ServerControl server)
        {
            var list = new List<ControlBase>();

            list.Add(server);
            list.Add(server.Nodes);
            list.Add(server.SpareNodes);
            list.AddRange(server.ParallelServers.SelectMany(x => GetContainedControls(x)));
            list.AddRange(server.AdditionalNodes.Cast<ControlBase>().ToArray());

            return list.ToArray();
        }

        /// <summary>
        /// Rebuilds every child control from the model view, keeping per-control state and the
        /// scroll position.
        /// </summary>
        private void UpdateControls()
        {
            // Saved first because clearing Controls can reset the scroll position.
            _autoscroll = AutoScrollPosition;
            // Snapshot of the old controls so their state can be read before they are disposed at
            // the end.
            var controlList = _controls.OfType<ControlBase>().ToArray();
            var buttonList = Controls.OfType<Button>().ToArray();
            _controls.Clear();
            // Buttons are disposed at once since layout makes new ones; the old ControlBase
            // instances stay alive until after their state has been read.
            Controls.Clear();
            foreach (var button in buttonList)
            {
                button.Dispose();
            }

            if (_modelView != null)
            {
                {
                    // Select is lazy, so SaveState runs during the loop below, while the old
                    // controls are still undisposed.
                    var states = controlList.Select(x => new { Target = x.Target, State = x.SaveState(), Type = x.GetType() });
                    {
                        // Only top-level accelerator servers that are not parallel become roots;
                        // their parallel servers are reached through CreateServerControl's
                        // recursion.
                        var servers = _modelView.Servers.ToArray().Where(x => !x.IsParallel && x.IsAccelerator).Select(x => CreateServerControl(x)).ToArray();
                        var newControls = servers
                            .SelectMany((s) => GetContainedControls(s))
                            .Where(s => s != null)
                            .ToArray();
                        foreach (var state in states)
                        {
                            // State moves only to a control of the same runtime type that shows
                            // the very same model object; states with no match are dropped.
                            var newControl = newControls.FirstOrDefault(x => object.ReferenceEquals(x.Target, state.Target) && object.ReferenceEquals(x.GetType(), state.Type));
                            if (newControl != null)
                            {
                                newControl.LoadState(state.State);
                            }
                        }
                        foreach (var newControl in newControls)
                        {
                            // A resized child shifts the layout, so existing delete buttons are
                            // removed (the layout adds fresh ones at the new places) and
                            // Invalidate repaints the lines.
                            newControl.SizeChanged += (sender, args) =>
                                                      {
                                                          foreach (var button in Controls.OfType<Button>().ToArray())
                                                          {
                                                              Controls.Remove(button);
                                                              button.Dispose();
                                                          }
                                                          UpdateControlLocations();
                                                          Invalidate();
                                                      };
                        }
                        _controls.AddRange(newControls);
                        // Layout runs before the controls join Controls; with no model view
                        // _controls is empty and the control is left blank.
                        UpdateControlLocations();
                    }
                }
            }

            foreach (var control in _controls)
            {
                Controls.Add(control);
            }
            foreach (var control in controlList)
            {
                control.Dispose();
            }
            // Negated because the setter takes positive offsets while the saved value is negative.
            AutoScrollPosition = new Point(-_autoscroll.X, -_autoscroll.Y);
            Invalidate();
        }
        
        /// <summary>
        /// Builds a ServerControl tree mirroring a Server: node and spare node controls only when
        /// present, one NodeControl per additional server showing its Node or, if that is null, its
        /// SpareNode, and a ServerControl per parallel server, found recursively, whose
        /// ParallelOwner points back here.
        /// </summary>
        private ServerControl CreateServerControl(Server target)
        {
            var control = new ServerControl() { ModelView = ModelView, Target = target };
            if (target.Node != null)
            {
                control.Nodes = new NodeControl() { ModelView = ModelView, Target = target.Node, Server = control };
            }
            if (target.SpareNode != null)
            {
                control.SpareNodes = new NodeControl() { ModelView = ModelView, Target = target.SpareNode, Server = control };
            }
            if (target.AdditionalServers.Count > 0)
            {
                foreach (var additionalNode in target.AdditionalServers.Select(x => new NodeControl { ModelView = ModelView, Target = x.Node ?? x.SpareNode, Server = control }).ToArray())
                {
                    control.AdditionalNodes.Add(additionalNode);
                }
            }
            foreach (var parallel in target.ParallelServers)
            {
                var parallelControl = CreateServerControl(parallel);
                parallelControl.ParallelOwner = control;
                control.ParallelServers.Add(parallelControl);
            }
            return control;
        }

        /// <summary>
        /// Both paths are always created together, so checking one is enough before disposing both.
        /// The box's lower edge is at 52, so roots start at y 92 and x 5.
        /// </summary>
        private void UpdateControlLocations()
        {
            if (_clientLinesPath != null)
            {
                _clientLinesPath.Dispose();
                _clusterConnectionsPath.Dispose();
            }
            _clientLinesPath = new GraphicsPath();
            _clusterConnectionsPath = new GraphicsPath();
            var clientBounds = _clientRectangle.GetBounds();
            var y = (int)(clientBounds.Bottom + Spacing * 2);
            var x = 5;
            
            // Each root's width covers its nodes and parallel servers, so the next root starts
            // after that whole group plus twice Spacing.
            foreach (var server in _controls.OfType<ServerControl>().Where(s => !s.Target.IsParallel))
            {
                int width;
                UpdateControlLocation(server, x, y, out width);
                x += width + Spacing * 2;
            }
        }

        /// <summary>
        /// Example: server 100 wide at x 5 with two 80-wide nodes gives nodes at 5..85 and
        /// 105..185, so usedWidth is 180 and parallel servers start at 5 + 180 + 20 = 205.
        /// </summary>
        private void UpdateControlLocation(ServerControl server, int x, int y, out int usedWidth)
        {
            server.Top = y;
            server.Left = x;
            usedWidth = server.Width;
            // Also runs for parallel servers through the recursion, so every server gets a client
            // line.
            AddClientLine(server);
            
            var nodeY = server.Bottom + Spacing;

            var nodeX = x;
            int index = 0;
            // Union keeps the order Nodes, SpareNodes, additional nodes and drops duplicates;
            // nulls are removed afterwards.
            foreach (var control in new[] { server.Nodes, server.SpareNodes }.Union(server.AdditionalNodes).Where(n => n != null).ToArray())
            {
                control.Top = nodeY;
                control.Left = nodeX;
                usedWidth = Math.Max(control.Right - x, usedWidth);
                nodeX = control.Right + Spacing;
                AddLine(server, control);
                // The first control in the row gets no button, and the index counts after nulls
                // are removed, so with no Nodes the SpareNodes control is the one without a
                // button.
                if (index > 0 && server.Target.IsAccelerator)
                {
                    AddBreakConnectionButton(control, "Remove additional accelerator connection");
                }
                index++;
            }
            int parallelWidth;
            UpdateParallelLocations(server, x + usedWidth + Spacing, y, out parallelWidth);
            usedWidth += parallelWidth;
        }
        /// <summary>
        /// Places each parallel server, with its own subtree, to the right of the previous one at
        /// the same y. width is the sum of their widths plus one Spacing each, and 0 when there are
        /// none.
        /// </summary>
        private void UpdateParallelLocations(ServerControl server, int x, int y, out int width)
        {
            width = 0;
            int myX = x;
            foreach (var control in server.ParallelServers)
            {
                int myWidth;
                UpdateControlLocation(control, myX, y, out myWidth);
                AddBreakConnectionButton(control, "Remove parallel server connection");
                width += myWidth + Spacing;
                myX += myWidth + Spacing;
                // Called after placement because AddLine reads both controls' Bounds; both share
                // the same Top, so the line is a bracket over their tops.
                AddLine(server, control);
            }
        }

        /// <summary>
        /// Adds a 12x12 delete button at the control's left edge, 8 pixels above its top. Tag keeps
        /// the control for the click handler, and BringToFront keeps the button above the children.
        /// </summary>
        private void AddBreakConnectionButton(Control control, string toolTipText)
        {
            var button = new Button()
            {
                FlatStyle = FlatStyle.Flat,
            };
            button.FlatAppearance.BorderSize = 0;
            // Alpha 32 gives a faint translucent highlight on hover and press.
            button.FlatAppearance.MouseDownBackColor = Color.FromArgb(32, 0, 0, 225);
            button.FlatAppearance.MouseOverBackColor = Color.FromArgb(32, 0, 0, 225);
            button.BackgroundImage = Properties.Resources.Delete;
            button.BackgroundImageLayout = ImageLayout.Stretch;
            button.Width = 12;
            button.Height = 12;
            button.Left = control.Left;
            button.Top = control.Top - Spacing / 2 + 2;
            button.Tag = control;
            button.BackColor = Color.Transparent;
            button.Click += new EventHandler(BtnBreakConnectionClick);
            toolTip.SetToolTip(button, toolTipText);
            Controls.Add(button);
            button.BringToFront();
        }

        /// <summary>
        /// Unhooks the old model before hooking the new one so the old collections stop queuing
        /// rebuilds; one handler serves all three. The rebuild also runs for null, which empties
        /// the view.
        /// </summary>
        private void OnModelViewChanging(ModelView oldValue, ModelView newValue)
        {
            if (oldValue != null)
            {
                oldValue.Servers.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnModelCollectionChanged);
                oldValue.ParallelServers.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnModelCollectionChanged);
                oldValue.Nodes.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnModelCollectionChanged);
            }
            _modelView = newValue;
            if (newValue != null)
            {
                newValue.Servers.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnModelCollectionChanged);
                newValue.ParallelServers.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnModelCollectionChanged);
                newValue.Nodes.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnModelCollectionChanged);
            }
            UpdateControls();
        }

        /// <summary>
        /// Runs from the Client box's bottom centre to 13 pixels above the target's top centre.
        /// </summary>
        private void AddClientLine(ControlBase toControl)
        {
            var clientBounds = Rectangle.Round(_clientRectangle.GetBounds());
            var controlBounds = toControl.Bounds;
            _clientLinesPath.StartFigure();
            _clientLinesPath.AddLines(new Point[]
            {
                new Point(clientBounds.X + clientBounds.Width / 2, clientBounds.Bottom),
                new Point(controlBounds.Left + controlBounds.Width / 2, controlBounds.Top - Spacing / 2 - 3)
            });
        }

        /// <summary>
        /// Routes a connector by relative position. Same top: up half a spacing from both centres
        /// and across. Same left: straight down from the source's bottom to the target's top.
        /// Target to the right: for a source bottom 150 with centre x 55 and a target at left 105,
        /// top 170, height 40, the points are (55,150), (55,160), (95,160), (95,190), (105,190).
        /// Any other position adds no line.
        /// </summary>
        private void AddLine(ControlBase fromControl, ControlBase toControl)
        {
            var fromBounds = fromControl.Bounds;
            var toBounds = toControl.Bounds;
            _clusterConnectionsPath.StartFigure();
            var fromX = fromBounds.Left + fromBounds.Width / 2;
            var toX = toBounds.Left + toBounds.Width / 2;
            if (fromBounds.Top == toBounds.Top)
            {
                _clusterConnectionsPath.AddLines(new Point[]
                {
                    new Point(fromX, fromBounds.Top),
                    new Point(fromX, fromBounds.Top - Spacing / 2),
                    new Point(toX, toBounds.Top - Spacing / 2),
                    new Point(toX, toBounds.Top),
                });
            } 
            else if (fromBounds.Left == toBounds.Left)
            {
                _clusterConnectionsPath.AddLines(new Point[]
                {
                    new Point(fromX, fromBounds.Bottom),
                    new Point(fromX, toBounds.Top),
                });
            }
            else if (fromBounds.Left < toBounds.Left)
            {
                _clusterConnectionsPath.AddLines(new Point[]
                {
                    new Point(fromBounds.Left + fromBounds.Width / 2, fromBounds.Bottom),
                    new Point(fromBounds.Left + fromBounds.Width / 2, fromBounds.Bottom + Spacing / 2),
                    new Point(toBounds.Left - Spacing / 2, fromBounds.Bottom + Spacing / 2),
                    new Point(toBounds.Left - Spacing / 2, toBounds.Top + toBounds.Height / 2),
                    new Point(toBounds.Left, toBounds.Top + toBounds.Height / 2),
                });
            }
        }

        private void OnModelCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // BeginInvoke posts the rebuild to the UI message loop instead of running it inside
            // the collection event; this needs the control's handle to exist.
            BeginInvoke((MethodInvoker)UpdateControls);
        }

        private void BtnBreakConnectionClick(object sender, EventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var control = button.Tag as ControlBase;
                // Buttons on parallel servers tag a ServerControl whose Target is a Server; the
                // others tag a node control, and the Node's Owner is disconnected.
                _modelView.Disconnect(control.Target as Server ?? ((Node)control.Target).Owner);
            }
        }

        /// <summary>
        /// Disposes the designer components, which hold the tooltip; the base class disposes the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip toolTip;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            //
            // toolTip
            //
            toolTip.AutomaticDelay = 100;
            toolTip.AutoPopDelay = 5000;
            toolTip.InitialDelay = 100;
            toolTip.ReshowDelay = 20;
            //
            // ClusterViewControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ClusterViewControl";
            this.Size = new System.Drawing.Size(220, 192);
            this.ResumeLayout(false);

        }
    }
}

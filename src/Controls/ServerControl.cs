/*
 * Diagram tile for one cluster server, plus two typed observable collections of server and node
 * tiles. Besides its Server target, the tile keeps links to related tiles: parallel servers and
 * additional node groups in collections the constructor creates empty, and node, spare-node and
 * parallel-owner tiles assigned from outside. At load it marks secondary servers with the second
 * icon and shows an accelerator picture for accelerator servers. Its context menu lists only the
 * actions the shared model view reports as possible and dispatches clicks by item text; drag and
 * drop link model items to the server through the same model view.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Neurotec.ClusterConfigurator.Model;
using Neurotec.ClusterConfigurator.Forms;
using Neurotec.ClusterConfigurator.Properties;

namespace Neurotec.ClusterConfigurator.Controls
{
	internal class ServerControl : ControlBase
	{
       
        #region Form generated code

		private System.ComponentModel.IContainer components;
		private PictureBox pbIcon;

        #endregion
        public ServerControl()
		{
			//This call is required by the Windows Form Designer.
			InitializeComponent();

            // The collections are created once here and have private setters, so other code can
            // change their contents but not replace them; ObservableCollection raises
            // CollectionChanged for those changes.
            ParallelServers = new ServerControlCollection();
            AdditionalNodes = new NodeControlCollection();
			//Add any initialization after the InitializeComponent() call
		}

        #region Properties
        /// <summary>
        /// Null when the base target is not a Server; GetHelpDescription dereferences it without a
        /// check.
        /// </summary>
        public Server Target 
        {
            get { return base.Target as Server; }
            set { base.Target = value; }
        }

        public ServerControlCollection ParallelServers
        { get; private set; }

        public NodeControlCollection AdditionalNodes
        { get; private set; }

        /// <summary>
        /// The node, spare-node and parallel-owner links are plain settable references; this class
        /// only stores them.
        /// </summary>
        public NodeControl Nodes
        { get; set; }

        public NodeControl SpareNodes
        { get; set; }

        public ServerControl ParallelOwner
        { get; set; }
        #endregion

        #region Protected methods
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Target != null) 
            {
                // Runs once at load, after the base: the second icon marks a secondary server, and
                // it is off when there is no target. Later target changes do not rerun this.
                DrawIcon2 = Target.IsSecondary;
            }
            else
            {
                DrawIcon2 = false;
            }
            // The foreground image is cleared and the accelerator picture is set as the
            // background, which the designer lays out with Zoom in the 17 by 17 box.
            this.pbIcon.Image = null;
            if (Target != null && Target.IsAccelerator)
            {
                pbIcon.BackgroundImage = Resources.accelerator;
            }
        }

        protected override void OnGotFocus()
        {
            _modelView.SelectedItem = _target;
        }
        
        protected override void ShowContextMenu(ContextMenuStrip menu, Point point) 
        {
            ToolStripItem item = menu.Items.Add("Remove server", Resources.Delete);
            // Unlike the machine and node tiles, unavailable items are hidden rather than
            // disabled, each one following its own flag from the model view.
            item.Visible = _modelView.CanRemoveSelectedItem;
            item = menu.Items.Add("Add parallel server");
            item.Visible = _modelView.CanAddParallelServer;
            item = menu.Items.Add("Add parallel accelerator");
            item.Visible = _modelView.CanAddParallelAccelerator;
            item = menu.Items.Add("Add additional accelerator");
            item.Visible = _modelView.CanAddAdditionalAccelerator;
            item = menu.Items.Add("Add secondary server");
            item.Visible = _modelView.CanAddSecondaryServer;
            item = menu.Items.Add("Add node");
            item.Visible = _modelView.CanAddNode;
            item = menu.Items.Add("Add spare node");
            item.Visible = _modelView.CanAddSpareNode;
            // Top-level clicks go to MenuItemClicked before the base handling runs.
            menu.ItemClicked += new ToolStripItemClickedEventHandler(this.MenuItemClicked);
            base.ShowContextMenu(menu, point);
    	}
        #endregion

        #region Private methods
        private void ServerControlDragDrop(object sender, DragEventArgs e)
        {
            ModelItem modelItem = TryGetDragData(e.Data);
            if (modelItem != null) 
            {
                _modelView.ConnectTo(modelItem, this.Target);
            }
        }

        private void ServerControlDragEnter(object sender, DragEventArgs e)
        {
            // No-drop unless the model view accepts linking the dragged item to this server.
            e.Effect = DragDropEffects.None;
            ModelItem modelItem = TryGetDragData(e.Data);
            if (modelItem != null) 
            {
                if (_modelView.CanConnectTo(modelItem, this.Target)) 
                {
                    e.Effect = DragDropEffects.Link;
                }
            }
        // The hover also selects this server, whatever the effect.
        _modelView.SelectedItem = Target;
            
        }

        private void ServerControlMouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button starts a drag, with no click-count check; the drag carries the
            // Server target as a Link.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                DoDragDrop(this.Target, System.Windows.Forms.DragDropEffects.Link);
            }
        }

        private void MenuItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Dispatch is by item text, which must match ShowContextMenu; a text with no case does
            // nothing here.
            switch (e.ClickedItem.Text) 
            {
                case "Remove server":
                    if (sender is ContextMenuStrip) 
                    {
                        ContextMenuStrip m = sender as ContextMenuStrip;
                        // The menu is closed before the modal confirmation so it is not left open
                        // behind it.
                        m.Hide();
                    }
                    if (Utilities.ShowQuestion(e.ClickedItem.Owner, "Are you sure you want to delete this item?")) 
                    {
                        _modelView.RemoveSelected();
                    }
                    break;
                case "Add parallel accelerator":
                    _modelView.AddParallelAccelerator();
                    break;
                case "Add additional accelerator":
                    _modelView.AddAdditionalAccelerator();
                    break;
          }
        }
        #endregion
        
        public override string GetHelpDescription() 
        {
            // Order of checks: secondary first, then primary parallel, then plain primary; a
            // server that is neither secondary nor primary gets the fallback text.
            if (Target.IsSecondary) 
            {
                return "Secondary server control. Secondary server is used to replace primary working server if the working server becomes unavailable.";
            }
            else if (Target.IsPrimary)
            {
                if (Target.IsParallel) 
                {
                    return "Parallel server control. Parallel server shares internal state information between linked server or server group.";
                }
                return "Primary cluster server control. Allows configure primary server.";
            }
            return "No help description.";
        }

        #region Dispose

        /// <summary>
        /// Designer components are released only on explicit disposal; the base Dispose runs in
        /// both cases.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
		}

        #endregion
		
        #region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerControl));
            this.pbIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // pbIcon
            // 
            this.pbIcon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pbIcon.Enabled = false;
            this.pbIcon.Location = new System.Drawing.Point(15, 12);
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new System.Drawing.Size(17, 17);
            this.pbIcon.TabIndex = 0;
            this.pbIcon.TabStop = false;
            // 
            // ServerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.pbIcon);
            this.ExpandedSize = new System.Drawing.Size(500, 500);
            this.Icon = ((System.Drawing.Image)(resources.GetObject("$this.Icon")));
            this.Icon2 = ((System.Drawing.Image)(resources.GetObject("$this.Icon2")));
            this.IsExpandable = false;
            this.Name = "ServerControl";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ServerControlMouseDown);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.ServerControlDragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.ServerControlDragEnter);
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	}

    /// <summary>
    /// Typed ObservableCollection of node tiles with no added behaviour; it backs AdditionalNodes.
    /// </summary>
    class NodeControlCollection : System.Collections.ObjectModel.ObservableCollection<NodeControl>
    {
        public NodeControlCollection()
            : base()
        {
            
        }
    }

    /// <summary>
    /// Typed ObservableCollection of server tiles with no added behaviour; it backs
    /// ParallelServers.
    /// </summary>
    class ServerControlCollection : System.Collections.ObjectModel.ObservableCollection<ServerControl>
    {
        public ServerControlCollection()
            : base()
        {

        }
    }


}

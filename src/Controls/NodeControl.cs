/*
 * Diagram tile for a group of nodes: it shows the group's node count as info text, with small add
 * and remove buttons that change that count directly. Ordinary groups also get context-menu
 * entries to set the count in a dialog and to deploy the group on chosen machines, while
 * accelerator node groups hide the buttons and those entries. Refreshing goes through UpdateInfo,
 * called directly on a target swap and posted to the UI thread on property changes. Drag and drop
 * link model items to the group through the shared model view, and the help text depends on
 * whether the group is spare, primary accelerator or additional accelerator.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using Neurotec.ClusterConfigurator.Model;
using Neurotec.ClusterConfigurator.Forms;

namespace Neurotec.ClusterConfigurator.Controls
{
	internal class NodeControl : ControlBase
	{
        #region Form generated code

		private System.ComponentModel.IContainer components;
		private Button btnAdd;
		private Button btnRemove;

        #endregion
		public NodeControl()
		{
			//This call is required by the Windows Form Designer.
			InitializeComponent();
            // Set after InitializeComponent; the designer sets ExpandedSize but not this, and
            // marks the tile as not expandable.
            CollapsedSize = new Size(46, 32);
			//Add any initialization after the InitializeComponent() call
		}

        #region Properties

        /// <summary>
        /// Null when the base target is not a Node; ShowContextMenu and GetHelpDescription
        /// dereference it without a check, so they need a Node set.
        /// </summary>
        public Node Target
        {
            get { return base.Target as Node; }
            set { base.Target = value; }
        }

        public ServerControl Server
        { get; set; }

        #endregion

        #region Protected methods

        protected override void OnTargetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnTargetPropertyChanged(sender, e);
            // Posted with BeginInvoke so the refresh runs on the control's own thread after the
            // current message; requires the window handle.
            this.BeginInvoke(new MethodInvoker(UpdateInfo));
        }

        protected override void OnTargetChanging(ModelItem oldItem, ModelItem newItem)
        {
            base.OnTargetChanging(oldItem, newItem);
            UpdateInfo();
        }

        protected override void OnGotFocus()
        {
            // Focusing selects this group in the model view, which the Remove nodes action then
            // works on.
            _modelView.SelectedItem = _target;
        }

        protected override void ShowContextMenu(ContextMenuStrip menu, Point point)
        {
            // Remove is always listed but enabled only for a removable selection; the three items
            // after it are hidden for accelerator node groups.
            ToolStripItem item = menu.Items.Add("Remove nodes", global::Neurotec.ClusterConfigurator.Properties.Resources.Delete);
            item.Enabled = _modelView.CanRemoveSelectedItem;
            item = menu.Items.Add("Use default database");
            item.Visible = !Target.IsAcceleratorNode;
            item = menu.Items.Add("Set node count ...");
            item.Visible = !Target.IsAcceleratorNode;
            item = menu.Items.Add("Deploy on machines ...");
            item.Visible = !Target.IsAcceleratorNode;
            // Top-level clicks go to MenuItemClicked before the base handling runs.
            menu.ItemClicked += new ToolStripItemClickedEventHandler(this.MenuItemClicked);
            base.ShowContextMenu(menu, point);
        }

        #endregion

        #region Private methods

        private void BtnAddClick(object sender, EventArgs e)
        {
            if (Target != null) 
            {
                // No upper bound is applied here; each click adds one node.
                Target.NodeCount++;
            }
        }

        private void BtnRemoveClick(object sender, EventArgs e)
        {
            // This button cannot take the count below one: at 1 the click is ignored, while 3
            // becomes 2.
            if (Target != null && Target.NodeCount > 1)
            {
                Target.NodeCount--;
            }
        }

        private void MenuItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Texts must match the items added in ShowContextMenu; a text with no case does
            // nothing.
            switch (e.ClickedItem.Text) 
            {
                case "Remove nodes":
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

                case "Set node count ...":
                    SetNodeCount();
                    break;
                case "Deploy on machines ...":
                    DeployOnMachines();
                    break;
            }
        }
        private void NodeControlMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right && _target != null) 
            {
                DoDragDrop(this.Target, System.Windows.Forms.DragDropEffects.Link);
            }
        }

        private void NodeControlDragDrop(object sender, DragEventArgs e)
        {
            ModelItem modelItem = TryGetDragData(e.Data);
            if (modelItem != null)
            {
                _modelView.ConnectTo(modelItem, this.Target);
            }
        }

        private void NodeControlDragEnter(object sender, DragEventArgs e)
        {
            // No-drop unless the model view accepts linking the dragged item to this group; the
            // hover also selects the group.
            e.Effect = DragDropEffects.None;
            ModelItem modelItem = TryGetDragData(e.Data);
            if (modelItem != null) 
            {
                if (_modelView.CanConnectTo(modelItem, this.Target))
                {
                    e.Effect = DragDropEffects.Link;
                }
            }
            _modelView.SelectedItem = Target;
        }

        private void UpdateInfo()
        {
            if (Target != null) 
            {
                btnAdd.Visible = !Target.IsAcceleratorNode;
                btnRemove.Visible = !Target.IsAcceleratorNode;
                // The second icon marks spare groups, and accelerator groups whose owner's machine
                // has SpareNodes set; that path casts Owner.Machine to AcceleratorMachine and
                // throws InvalidCastException for any other machine type.
                DrawIcon2 = (Target.IsSpare || (Target.IsAcceleratorNode && ((AcceleratorMachine)Target.Owner.Machine).SpareNodes));
                // Info text is hidden for accelerator groups but still updated, e.g. NodeCount 4
                // gives InfoText "4".
                ShowInfoText = !Target.IsAcceleratorNode;
                InfoText = String.Format("{0}", Target.NodeCount);
            }
        }

        private void SetNodeCount()
        {
            // The dialog opens with the current count and writes back only on OK; Cancel leaves
            // the model unchanged, and the form is disposed either way.
            using (NodeCountForm form = new NodeCountForm())
            {
                form.NodeCount = Target.NodeCount;
                if (form.ShowDialog() == DialogResult.OK)
                {
                    Target.NodeCount = form.NodeCount;
                }
            }
        }

        private void DeployOnMachines()
        {
            using (NodesDeploymentForm form = new NodesDeploymentForm())
            {
                form.Node = Target;
                form.Machines = _modelView.Machines;
                    // On OK the form's Machines collection, as the dialog left it, is copied to an
                    // array and passed with this group to the model view.
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        _modelView.DeployOnMachines(Target, form.Machines.ToArray());
                    }
                }
            }
        #endregion

        public override string GetHelpDescription()
        {
            // Spare versus working text comes first; an accelerator node then overrides it, with
            // the primary owner checked before the additional one, so an owner that is both gets
            // the primary text.
            string text = Target.IsSpare ? "Spare node group control. Spare nodes are used to replace other working nodes in case some working node becomes unavailable. Node group control allows configuring all nodes together." : "Node group control. Allows configuring all working nodes together.";
            if (Target.IsAcceleratorNode && Target.Owner.IsPrimary)
            {
                text = "Accelerator node control. Select Accelerator machine or server to change values";
            }
            else if (Target.IsAcceleratorNode && Target.Owner.IsAdditional)
            {
                text = "Additional accelerator node control. Select Accelerator machine or server to change values";
            }
            return text;
        }

        #region Dispose
        /// <summary>
        /// Designer components are released only on explicit disposal; the base Dispose runs in
        /// both cases.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #endregion
		
        #region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NodeControl));
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.FlatAppearance.BorderSize = 0;
            this.btnAdd.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(225)))));
            this.btnAdd.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(225)))));
            this.btnAdd.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.btnAdd.ForeColor = System.Drawing.Color.Red;
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.Location = new System.Drawing.Point(18, 2);
            this.btnAdd.Margin = new System.Windows.Forms.Padding(0);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(12, 12);
            this.btnAdd.TabIndex = 2;
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.BtnAddClick);
            // 
            // btnRemove
            // 
            this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRemove.FlatAppearance.BorderSize = 0;
            this.btnRemove.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(225)))));
            this.btnRemove.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(225)))));
            this.btnRemove.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRemove.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.btnRemove.ForeColor = System.Drawing.Color.Red;
            this.btnRemove.Image = ((System.Drawing.Image)(resources.GetObject("btnRemove.Image")));
            this.btnRemove.Location = new System.Drawing.Point(18, 18);
            this.btnRemove.Margin = new System.Windows.Forms.Padding(0);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(12, 12);
            this.btnRemove.TabIndex = 3;
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.BtnRemoveClick);
            // 
            // NodeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnAdd);
            this.ExpandedSize = new System.Drawing.Size(180, 150);
            this.Icon = ((System.Drawing.Image)(resources.GetObject("$this.Icon")));
            this.Icon2 = ((System.Drawing.Image)(resources.GetObject("$this.Icon2")));
            this.IsExpandable = false;
            this.Name = "NodeControl";
            this.ShowInfoText = true;
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.NodeControlDragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.NodeControlDragEnter);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(NodeControlMouseDown);
            this.ResumeLayout(false);

		}
		#endregion
	}
}

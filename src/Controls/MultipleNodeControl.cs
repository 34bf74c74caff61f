/*
 * Shows one node group (NodeGroupInfo) on the configuration surface and lets the user edit it.
 * Setting Info rebuilds the count badge, the spare icon and the button visibility from the model.
 * The add and remove buttons and most context-menu commands change the group directly and then
 * call ConfigurationInfo.Instance.NotifyModelChanged, while removal and drag-drop hand the change
 * to Tactic. Groups marked IsFromAccelerator are read-only here: their buttons and count are
 * hidden, their menu items are disabled or hidden, and drops onto them are refused. Create
 * restores the expanded flag from the group's Tag through LoadState.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Neurotec.ClusterConfigurator.InfoObjects;
using Neurotec.ClusterConfigurator.Manipulation;
using Neurotec.ClusterConfigurator.Properties;

namespace Neurotec.ClusterConfigurator.Controls
{
    public partial class MultipleNodeControl : ControlBase
    {
        /// <summary>
        /// The group this control edits. Most members read it without a null check, so it must be
        /// set through Info or Create before the control is shown.
        /// </summary>
        private NodeGroupInfo _info;

        public MultipleNodeControl()
        {
            InitializeComponent();
            // Set after InitializeComponent, which only sets ExpandedSize.
            this.CollapsedSize = new Size(46, 32);
        }

        /// <summary>
        /// Snapshot returned by SaveState and read back by LoadState. Only the expanded flag is
        /// kept; the size is not.
        /// </summary>
        private class State
        {
            public bool IsExpanded;

            public State(bool isExpanded)
            {
                this.IsExpanded = isExpanded;
            }
        }

        public override object SaveState()
        {
            State state = new State(this.IsExpanded);
            return state;
        }

        public override void LoadState(object state)
        {
            // Only a State object from this class is restored here. Any other object, including
            // null, goes to the base implementation.
            if (state is State)
            {
                State s = state as State;
                this.IsExpanded = s.IsExpanded;
            }
            else
            {
                base.LoadState(state);
            }
        }

        #region Properties

        public NodeGroupInfo Info
        {
            get { return this._info; }
            // Every assignment redraws the control at once, so the value must be non-null because
            // RefreshInfo dereferences it.
            set { this._info = value; this.RefreshInfo(); }
        }
        public override Info ModelInfo
        {
            get { return this._info; }
        }

        #endregion

        #region Methods

        public override bool ContainsInfo(Info info)
        {
            return this._info == info;
        }

        public static MultipleNodeControl Create(NodeGroupInfo nodes)
        {
            MultipleNodeControl nodeGroup = new MultipleNodeControl();
            nodeGroup.Info = nodes;
            // Info is assigned first because LoadState may expand the control, and the layout
            // needs the model already in place.
            nodeGroup.LoadState(nodes.Tag);
            return nodeGroup;
        }

        public override void RefreshInfo()
        {
            base.RefreshInfo();
            // Accelerator groups hide both count buttons, so their size can only change elsewhere.
            btnAdd.Visible = !this._info.IsFromAccelerator;
            btnRemove.Visible = !this._info.IsFromAccelerator;
            this.DrawIcon2 = this._info.IsSpare;
            this.ShowInfoText = !this._info.IsFromAccelerator;
            // The badge shows the node count, for example "3" for a group of three nodes.
            this.InfoText = string.Format("{0}", this._info.NodeCount);
            this.flpNodes.Controls.Clear();
            for (int i = 0; i < this._info.NodeCount; i++)
            {
            }
        }

        protected override void OnGotFocus()
        {
            if (this._info != null)
            {
                // Publishes the selection: the group itself, a SimpleNodeGroupInfo wrapper over
                // it, its database and this control. With no group, the selection names only this
                // control.
                ItemsSelectionController.Instance.SetControl(this._info, new SimpleNodeGroupInfo(this._info), this._info.DBInfo, this, false);
            }
            else
            {
                ItemsSelectionController.Instance.SetControl(null, null, null, this, false);
            }
        }

        private void MultipleNodeControl_SizeChanged(object sender, EventArgs e)
        {
            this.flpNodes.Left = this.Margin.Left;
            // The node panel starts below the collapsed header. For example, with a Height of 150,
            // a collapsed height of 32 and a vertical margin of 6, the panel is 150 - 32 - 6 = 112
            // pixels tall.
            this.flpNodes.Top = this._collapsedSize.Height;
            this.flpNodes.Width = this.Width - this.flpNodes.Left - this.Margin.Horizontal;
            this.flpNodes.Height = this.Height - this.flpNodes.Top - this.Margin.Vertical;
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (this._info != null)
            {
                this._info.NodeCount++;
                ConfigurationInfo.Instance.NotifyModelChanged();
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            // Keeps every group at one node or more. A click at a count of 1 does nothing.
            if (this._info != null && this._info.NodeCount > 1)
            {
                this._info.NodeCount--;
                ConfigurationInfo.Instance.NotifyModelChanged();
            }
        }

        protected override void ShowContextMenu(ContextMenuStrip menu, Point point)
        {
            // The menu texts added here must match the case labels in menu_ItemClicked exactly,
            // because commands are dispatched by text.
            ToolStripItem item = menu.Items.Add("Remove nodes", Resources.Delete);
            // For accelerator groups, removal stays visible but disabled, while the other three
            // commands are hidden.
            if (ModelInfo.IsFromAccelerator)
            {
                item.Enabled = false;
            }

            item = menu.Items.Add("Use default database");
            if (ModelInfo.IsFromAccelerator)
            {
                item.Visible = false;
            }

            item = menu.Items.Add("Set node count ...");
            if (ModelInfo.IsFromAccelerator)
            {
                item.Visible = false;
            }

            item = menu.Items.Add("Deploy on machines ...");
            if (ModelInfo.IsFromAccelerator)
            {
                item.Visible = false;
            }

            menu.ItemClicked += new ToolStripItemClickedEventHandler(menu_ItemClicked);
            base.ShowContextMenu(menu, point);
        }

        void menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            switch (e.ClickedItem.Text)
            {
                case "Remove nodes":
                    if (sender is ContextMenuStrip)
                    {
                        ContextMenuStrip strip = sender as ContextMenuStrip;
                        // The menu is closed before the confirmation box opens so it does not stay
                        // open behind the modal dialog.
                        strip.Hide();
                    }
                    // The second button ("No") is the default, so pressing Enter does not delete
                    // the group.
                    if (MessageBox.Show(e.ClickedItem.Owner, "Are you sure you want to delete this item?", "Delete?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    {
                        Tactic.RemoveNodeGroup(ConfigurationInfo.Instance, this.Info);
                        // Clears the selection, because the control that was selected belongs to
                        // the group just removed.
                        ItemsSelectionController.Instance.SetControl(null, null, null, null, false);
                    }
                    break;
                case "Deploy on machines ...":
                    this.DeployOnMachines();
                    break;
                case "Use default database":
                    this.UseDefaultDb();
                    break;
                case "Set node count ...":
                    this.SetNodeCount();
                    break;
                default:
                    break;
            }
        }

        private void SetNodeCount()
        {
            NodeCountForm form = new NodeCountForm();
            form.NodeCount = this.Info.NodeCount;
            // The group changes only when the dialog returns OK. The form is disposed on both
            // paths.
            if (form.ShowDialog() == DialogResult.OK)
            {
                this.Info.NodeCount = form.NodeCount;
                ConfigurationInfo.Instance.NotifyModelChanged();
            }
            form.Dispose();
        }

        private void UseDefaultDb()
        {
            // Replaces the group's database with a freshly constructed NodeDatabaseInfo.
            this.Info.AssignDatabase(new NodeDatabaseInfo());
            ConfigurationInfo.Instance.NotifyModelChanged();
        }

        private void DeployOnMachines()
        {
            NodesDeploymentForm form = new NodesDeploymentForm(ConfigurationInfo.Instance, this.Info.DeploymentMachines);
            if (form.ShowDialog() == DialogResult.OK)
            {
                // The machine list is replaced as a whole by the dialog's selection, not merged
                // with it.
                this.Info.DeploymentMachines.Clear();
                this.Info.DeploymentMachines.AddRange(form.GetSelectedMachines());
                ConfigurationInfo.Instance.NotifyModelChanged();
            }
            form.Dispose();
        }

        private void MultipleNodeControl_MouseDown(object sender, MouseEventArgs e)
        {
            // Any button except the right one starts a drag that carries this group as a Link, so
            // right-click stays free for the context menu.
            if (e.Button != MouseButtons.Right)
            {
                if (this._info != null)
                {
                    DoDragDrop(this._info, DragDropEffects.Link);
                }
            }
        }

        private void MultipleNodeControl_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(MachineInfo)))
            {
                MachineInfo machine = (MachineInfo)e.Data.GetData(typeof(MachineInfo));
                // KeyState bit 4 is the Shift key. A drop with Shift held removes the machine from
                // the group, and a plain drop moves it into the group.
                if ((e.KeyState & 4) == 4)
                {
                    Tactic.RemoveMachineFromNodeGroup(ConfigurationInfo.Instance, machine, this.Info);
                }
                else
                {
                    Tactic.MoveMachineToNodeGroup(ConfigurationInfo.Instance, machine, this.Info);
                }
            }
            else if (e.Data.GetDataPresent(typeof(NodeDatabaseInfo)))
            {
                NodeDatabaseInfo database = (NodeDatabaseInfo)e.Data.GetData(typeof(NodeDatabaseInfo));
                Tactic.MoveNodeGroupToDatabase(ConfigurationInfo.Instance, this.Info, database);
            }
        }

        private void MultipleNodeControl_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            // Accepts the same two data types that DragDrop handles, and only for groups not
            // marked IsFromAccelerator.
            if (e.Data.GetDataPresent(typeof(MachineInfo)) || e.Data.GetDataPresent(typeof(NodeDatabaseInfo)))
            {
                if (!this.Info.IsFromAccelerator)
                {
                    e.Effect = DragDropEffects.Link;
                }
            }
        }

        public override string GetHelpDescription()
        {
            // Spare groups get a longer text that explains what spare nodes do.
            if (this._info.IsSpare)
            {
                return "Spare node group control. Spare nodes are used to replace other working nodes in case some working node becomes unavailable. Node group control allows configuring all nodes together.";
            }
            return "Node group control. Allows configuring all working nodes together.";
        }

        #endregion
    }
}

/*
 * Diagram tile for one machine in the cluster model: it shows the machine's deployment address and
 * either its node and server counts or, for an accelerator machine, its accelerator type, plus an
 * operating-system picture while expanded. Display refresh goes through UpdateInfo, which is
 * called directly when the target is being swapped and posted to the UI thread when a property of
 * the target changes. A drag starts from a single non-right click and carries the target model
 * item; dropping another item on the tile asks the shared model view to link it to this machine.
 * The context menu shows different items for accelerator and ordinary machines, and
 * MenuItemClicked dispatches every click by item text, either editing the target's operating
 * system or calling into the model view.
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
	internal class MachineControl : ControlBase
	{
        #region Form generated code

		/// <summary>
		/// Designer component container; Dispose releases it only when disposing is true.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private Label lblHostName;
		private Label lblNodes;
		private Label lblSpareNodes;
		private Label lblServers;
		private Label lblSecondaryServers;
		/// <summary>
		/// Picture box for the OS or accelerator image; UpdateInfo sets it only while the tile is
		/// expanded.
		/// </summary>
		private PictureBox pbOs;

        #endregion
		public MachineControl()
		{
			//This call is required by the Windows Form Designer.
			InitializeComponent();

			//Add any initialization after the InitializeComponent() call
		}

        #region Properties

        /// <summary>
        /// Typed view of the base target: the as cast yields null when the base holds something
        /// other than a Machine, so code below checks for null or relies on a Machine being set.
        /// </summary>
        public Machine Target
        {
            get { return base.Target as Machine; }
            set { base.Target = value; }
        }

        #endregion
		
        #region public Methods

        /// <summary>
        /// Only the expanded/collapsed flag is persisted, in a new ControlBaseState on each call.
        /// </summary>
        public override object SaveState() 
        {
            ControlBaseState state = new ControlBaseState(IsExpanded);
            return state;
        }

        /// <summary>
        /// Restores the flag from a ControlBaseState and returns early; any other state object,
        /// null included, goes to the base implementation.
        /// </summary>
        public override void LoadState(object state)
        {
            if (state is ControlBaseState) 
            {
                ControlBaseState st = state as ControlBaseState;
                this.IsExpanded = st.IsExpanded;
                return;
            }
            base.LoadState(state);
        }

        public override string GetHelpDescription() 
        {
            return "Machine (physical or virtual) control. Provides information about running cluster software and helps configure cluster.";
        }

        #endregion

        #region Protected methods

        protected override void OnTargetChanging(ModelItem oldItem, ModelItem newItem)
        {
            base.OnTargetChanging(oldItem, newItem);
            // Refreshes synchronously after the base handling, so the labels follow a target swap
            // without waiting for the message loop.
            UpdateInfo();
        }

        protected override void OnTargetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnTargetPropertyChanged(sender, e);
            // BeginInvoke posts UpdateInfo to the thread that owns the control's handle and
            // returns at once, so a change raised on another thread does not touch the labels
            // directly; it needs the window handle to exist.
            this.BeginInvoke(new MethodInvoker(UpdateInfo));
        }

        protected override void OnGotFocus()
        {
            // Focusing the tile makes its machine the model view's selection, and the Remove
            // machine action works on that selection.
            _modelView.SelectedItem = this.Target;
        }

        protected override void ShowContextMenu(ContextMenuStrip menu, Point point)
        {
            // Accelerator machines get only the two configuration transfer items; ordinary
            // machines get removal and the OS submenu.
            bool isAccelerator = Target is AcceleratorMachine;
            ToolStripItem item = menu.Items.Add("Remove machine", Resources.Delete);
            // Removal is enabled only when the model view reports the current selection as
            // removable.
            item.Enabled = _modelView.CanRemoveSelectedItem;
            item.Visible = !isAccelerator;
            
            item = menu.Items.Add("Operating system");
            item.Visible = !isAccelerator;
            // Items.Add returns the base ToolStripItem, hence the type check; the submenu texts
            // must match the cases in MenuItemClicked exactly, because dispatch is by text.
            if (item is ToolStripMenuItem) 
            {
                ToolStripMenuItem mi = item as ToolStripMenuItem;
                mi.DropDownItems.Add("Linux 32 bit");
                mi.DropDownItems.Add("Linux 64 bit");
                mi.DropDownItems.Add("Windows 32 bit");
                mi.DropDownItems.Add("Windows 64 bit");
                mi.DropDownItems.Add("Mac OS X");
                // Submenu clicks raise DropDownItemClicked on the parent item, not the menu's
                // ItemClicked, so the same handler is attached here as well.
                mi.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.MenuItemClicked);
            }
            item.Visible = !isAccelerator;
            item = menu.Items.Add("Download configuration");
            item.Visible = isAccelerator;
            item = menu.Items.Add("Upload configuration");
            item.Visible = isAccelerator;
            // Top-level clicks are routed to MenuItemClicked before the base handling runs.
            menu.ItemClicked += new ToolStripItemClickedEventHandler(this.MenuItemClicked);
            base.ShowContextMenu(menu, point);
        }
        #endregion

        #region Private methods

        private void UpdateInfo() 
        {
            Machine machine = this.Target;
            bool isAccelerator = machine is AcceleratorMachine;
            // With no machine the labels keep whatever text they had.
            if (machine != null) 
            {
                lblHostName.Text = machine.DeploymentAddress;
                if (!isAccelerator) 
                {
                    // Ordinary machines fill four count labels, e.g. NodeCount 3 gives "Node
                    // count: 3".
                    lblNodes.Text = String.Format("Node count: {0}", machine.NodeCount);
                lblSecondaryServers.Text = String.Format("Secondary server count: {0}", machine.SecondaryServerCount);
                lblServers.Text = String.Format("Server count: {0}", machine.ServerCount);
                lblSpareNodes.Text = String.Format("Spare node count: {0}", machine.SpareNodeCount);
                }
                else
                {
                    AcceleratorMachine acceleratorMachine = machine as AcceleratorMachine;
                    // For accelerators the node label is reused to show the accelerator type, and
                    // the three server and spare labels are hidden.
                    lblNodes.Text = String.Format("Accelerator type: {0}", acceleratorMachine.AcceleratorType);
                    lblSecondaryServers.Visible = false;
                    lblServers.Visible = false;
                    lblSpareNodes.Visible = false;
                }
            }
            // The image is chosen only while expanded, so a collapsed tile keeps its current
            // image; an OS value outside the five cases also leaves it unchanged.
            if (this.IsExpanded && machine != null)
            {
                if (isAccelerator)
                {
                    pbOs.Image = Resources.accelerator;
                    
                }
                else
                {
                    // Both bitnesses of an OS family share one picture.
                    switch (machine.OsVersion)
                    {
                        case OSVersion.Win32:
                        case OSVersion.Win64:
                            pbOs.Image = Resources.windows;
                            break;
                        case OSVersion.Linux32:
                        case OSVersion.Linux64:
                            pbOs.Image = Resources.linux;
                            break;
                        case OSVersion.MacOSX:
                            pbOs.Image = Resources.mac;
                            break;
                    }
                    
                }
            }

        }

        private void MachineControlDragDrop(object sender, DragEventArgs e)
        {
            // TryGetDragData gives null when the dropped data holds no model item, and the drop
            // then does nothing.
            ModelItem modelItem = TryGetDragData(e.Data);
            if (modelItem != null) 
            {
                _modelView.ConnectTo(modelItem, this.Target);
            }
        }

        private void MachineControlDragEnter(object sender, DragEventArgs e)
        {
            // The effect starts as None, so the cursor shows no-drop unless the model view accepts
            // a link from this item to this machine.
            e.Effect = DragDropEffects.None;
            ModelItem modelItem = TryGetDragData(e.Data);
            if (modelItem != null && _modelView.CanConnectTo(modelItem, this.Target)) 
            {
                e.Effect = DragDropEffects.Link;
            }
            // Hovering a drag over the tile also selects its machine, whatever the effect turned
            // out to be.
            _modelView.SelectedItem = Target;
        }

        private void MachineControlMouseDown(object sender, MouseEventArgs e)
        {
            // Only single clicks start a drag, so a double click does not; the right button is
            // left to the context menu. DoDragDrop offers only Link, which is the effect the
            // DragEnter handlers grant.
            if (e.Button != MouseButtons.Right && e.Clicks == 1 && Target != null)
            {
                DoDragDrop(Target, System.Windows.Forms.DragDropEffects.Link);
            }
        }

        private void MenuItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Dispatch is on the visible item text, so a renamed menu string must be changed here
            // too; a text with no case, such as the "Operating system" parent, does nothing.
            switch (e.ClickedItem.Text) 
            {
                case "Remove machine":
                    // The menu is closed first so it is not left open behind the modal
                    // confirmation.
                    if (sender is ContextMenuStrip) 
                    {
                        ContextMenuStrip m = sender as ContextMenuStrip;
                        m.Hide();
                    }
                    // Removal acts on the model view's selection, which OnGotFocus and DragEnter
                    // set to this machine.
                    if (Utilities.ShowQuestion(e.ClickedItem.Owner, "Are you sure you want to delete this item?"))
                    {
                        _modelView.RemoveSelected();
                    }
                    break;
                case "Linux 32 bit":
                    Target.OsVersion = OSVersion.Linux32;
                    break;
                case "Linux 64 bit":
                    Target.OsVersion = OSVersion.Linux64;
                    break;
                case "Windows 32 bit":
                    Target.OsVersion = OSVersion.Win32;
                    break;
                case "Windows 64 bit":
                    Target.OsVersion = OSVersion.Win64;
                    break;
                case "Mac OS X":
                    Target.OsVersion = OSVersion.MacOSX;
                    break;
                case "Download configuration":
                    {
                        try
                        {
                            // The download runs under a progress dialog with the target as its
                            // argument; any exception reaching here is shown by its message only
                            // and the action ends.
                            LongActionDialog.ShowDialog(this, "Downloading configuration ...",
                                new Action<AcceleratorMachine>(_modelView.DownloadAcceleratorConfiguration), Target);
                        }
                        catch (Exception ex)
                        {
                            Utilities.ShowError(ex.Message);
                        }
                    }
                    break;
                case "Upload configuration":
                    {
                        try
                        {
                            // Upload wraps the call in a parameterless delegate that captures
                            // Target cast to AcceleratorMachine; the menu shows this item only for
                            // accelerator machines.
                            LongActionDialog.ShowDialog(this, "Uploading configuration ...",
                                new MethodInvoker(() =>
                                {
                                    _modelView.UploadAcceleratorConfiguration(Target as AcceleratorMachine);
                                }));
                        }
                        catch (Exception ex)
                        {
                            Utilities.ShowError(ex.Message);
                        }
                    }
                    break;
            }
        }
        #endregion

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MachineControl));
            this.lblHostName = new System.Windows.Forms.Label();
            this.lblNodes = new System.Windows.Forms.Label();
            this.lblSpareNodes = new System.Windows.Forms.Label();
            this.lblServers = new System.Windows.Forms.Label();
            this.lblSecondaryServers = new System.Windows.Forms.Label();
            this.pbOs = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbOs)).BeginInit();
            this.SuspendLayout();
            // 
            // lblHostName
            // 
            this.lblHostName.AutoSize = true;
            this.lblHostName.Enabled = false;
            this.lblHostName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.lblHostName.Location = new System.Drawing.Point(57, 11);
            this.lblHostName.Name = "lblHostName";
            this.lblHostName.Size = new System.Drawing.Size(64, 13);
            this.lblHostName.TabIndex = 1;
            this.lblHostName.Text = "192.168.1.1";
            // 
            // lblNodes
            // 
            this.lblNodes.AutoSize = true;
            this.lblNodes.Enabled = false;
            this.lblNodes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.lblNodes.Location = new System.Drawing.Point(5, 45);
            this.lblNodes.Name = "lblNodes";
            this.lblNodes.Size = new System.Drawing.Size(80, 13);
            this.lblNodes.TabIndex = 2;
            this.lblNodes.Text = "Nodes count: 1";
            // 
            // lblSpareNodes
            // 
            this.lblSpareNodes.AutoSize = true;
            this.lblSpareNodes.Enabled = false;
            this.lblSpareNodes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.lblSpareNodes.Location = new System.Drawing.Point(5, 58);
            this.lblSpareNodes.Name = "lblSpareNodes";
            this.lblSpareNodes.Size = new System.Drawing.Size(109, 13);
            this.lblSpareNodes.TabIndex = 3;
            this.lblSpareNodes.Text = "Spare nodes count: 0";
            // 
            // lblServers
            // 
            this.lblServers.AutoSize = true;
            this.lblServers.Enabled = false;
            this.lblServers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(186)));
            this.lblServers.Location = new System.Drawing.Point(5, 71);
            this.lblServers.Name = "lblServers";
            this.lblServers.Size = new System.Drawing.Size(80, 13);
            this.lblServers.TabIndex = 4;
            this.lblServers.Text = "Server count: 0";
            // 
            // lblSecondaryServers
            // 
            this.lblSecondaryServers.AutoSize = true;
            this.lblSecondaryServers.Enabled = false;
            this.lblSecondaryServers.Location = new System.Drawing.Point(5, 84);
            this.lblSecondaryServers.Name = "lblSecondaryServers";
            this.lblSecondaryServers.Size = new System.Drawing.Size(132, 13);
            this.lblSecondaryServers.TabIndex = 5;
            this.lblSecondaryServers.Text = "Secondary server count: 0";
            // 
            // pbOs
            // 
            this.pbOs.BackColor = System.Drawing.Color.Transparent;
            this.pbOs.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pbOs.Enabled = false;
            this.pbOs.Location = new System.Drawing.Point(16, 15);
            this.pbOs.Name = "pbOs";
            this.pbOs.Size = new System.Drawing.Size(30, 31);
            this.pbOs.TabIndex = 6;
            this.pbOs.TabStop = false;
            // 
            // MachineControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Tan;
            this.Controls.Add(this.pbOs);
            this.Controls.Add(this.lblSecondaryServers);
            this.Controls.Add(this.lblServers);
            this.Controls.Add(this.lblSpareNodes);
            this.Controls.Add(this.lblNodes);
            this.Controls.Add(this.lblHostName);
            this.ExpandedSize = new System.Drawing.Size(150, 105);
            this.Icon = ((System.Drawing.Image)(resources.GetObject("$this.Icon")));
            this.IsExpanded = true;
            this.Name = "MachineControl";
            this.Size = new System.Drawing.Size(150, 105);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MachineControlDragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MachineControlDragEnter);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MachineControlMouseDown);
            ((System.ComponentModel.ISupportInitialize)(this.pbOs)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion
	}
}

namespace Neurotec.ClusterConfigurator.Forms
{
	partial class MainForm
	{
		private System.ComponentModel.IContainer components = null;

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
			this.menuStrip = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.emptyProjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deployToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fileSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.acceleratorsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addAcceleratorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addFromApplianceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.backupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.serviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clusterServerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clusterNodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.serverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.serviceSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.serviceSaveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.serviceRunToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.serviceDefaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.defaultDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sqliteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.odbcToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.serviceAdvancedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.gridMenu = new System.Windows.Forms.ContextMenuStrip();
			this.defaultValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.splitMain = new System.Windows.Forms.SplitContainer();
			this.splitDiagram = new System.Windows.Forms.SplitContainer();
			this.clusterView = new Neurotec.ClusterConfigurator.Controls.ClusterViewControl();
			this.splitBottom = new System.Windows.Forms.SplitContainer();
			this.machinesView = new Neurotec.ClusterConfigurator.Controls.MachinesViewControl();
			this.messageView = new Neurotec.ClusterConfigurator.Controls.MessageViewControl();
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.itemComboBox = new System.Windows.Forms.ComboBox();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.menuStrip.SuspendLayout();
			this.splitMain.Panel1.SuspendLayout();
			this.splitMain.Panel2.SuspendLayout();
			this.splitMain.SuspendLayout();
			this.splitDiagram.Panel1.SuspendLayout();
			this.splitDiagram.Panel2.SuspendLayout();
			this.splitDiagram.SuspendLayout();
			this.splitBottom.Panel1.SuspendLayout();
			this.splitBottom.Panel2.SuspendLayout();
			this.splitBottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStrip
			// 
			this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.fileToolStripMenuItem,
			this.acceleratorsToolStripMenuItem,
			this.serviceToolStripMenuItem});
			this.menuStrip.Location = new System.Drawing.Point(0, 0);
			this.menuStrip.Name = "menuStrip";
			this.menuStrip.Size = new System.Drawing.Size(984, 24);
			this.menuStrip.TabIndex = 0;
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.newToolStripMenuItem,
			this.openToolStripMenuItem,
			this.saveToolStripMenuItem,
			this.saveAsToolStripMenuItem,
			this.deployToolStripMenuItem,
			this.fileSeparator,
			this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Text = "&File";
			this.fileToolStripMenuItem.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.ProjectMenuItemClicked);
			// 
			// newToolStripMenuItem
			// 
			this.newToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.emptyProjectToolStripMenuItem});
			this.newToolStripMenuItem.Name = "newToolStripMenuItem";
			this.newToolStripMenuItem.Text = "&New";
			// 
			// emptyProjectToolStripMenuItem
			// 
			this.emptyProjectToolStripMenuItem.Name = "emptyProjectToolStripMenuItem";
			this.emptyProjectToolStripMenuItem.Text = "Empty project";
			this.emptyProjectToolStripMenuItem.Click += new System.EventHandler(this.NewEmptyClick);
			// 
			// openToolStripMenuItem
			// 
			this.openToolStripMenuItem.Name = "openToolStripMenuItem";
			this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
			this.openToolStripMenuItem.Text = "&Open...";
			this.openToolStripMenuItem.Click += new System.EventHandler(this.OpenClick);
			// 
			// saveToolStripMenuItem
			// 
			this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			this.saveToolStripMenuItem.Text = "&Save";
			this.saveToolStripMenuItem.Click += new System.EventHandler(this.SaveClick);
			// 
			// saveAsToolStripMenuItem
			// 
			this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
			this.saveAsToolStripMenuItem.Text = "Save &as...";
			this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.SaveAsClick);
			// 
			// deployToolStripMenuItem
			// 
			this.deployToolStripMenuItem.Name = "deployToolStripMenuItem";
			this.deployToolStripMenuItem.Text = "&Deploy";
			this.deployToolStripMenuItem.Click += new System.EventHandler(this.DeployClick);
			// 
			// fileSeparator
			// 
			this.fileSeparator.Name = "fileSeparator";
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.ExitClick);
			// 
			// acceleratorsToolStripMenuItem
			// 
			this.acceleratorsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.addAcceleratorToolStripMenuItem,
			this.addFromApplianceToolStripMenuItem,
			this.backupToolStripMenuItem});
			this.acceleratorsToolStripMenuItem.Name = "acceleratorsToolStripMenuItem";
			this.acceleratorsToolStripMenuItem.Text = "&Accelerators";
			this.acceleratorsToolStripMenuItem.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.ProjectMenuItemClicked);
			// 
			// addAcceleratorToolStripMenuItem
			// 
			this.addAcceleratorToolStripMenuItem.Name = "addAcceleratorToolStripMenuItem";
			this.addAcceleratorToolStripMenuItem.Text = "Add accelerator";
			this.addAcceleratorToolStripMenuItem.Click += new System.EventHandler(this.AddAcceleratorClick);
			// 
			// addFromApplianceToolStripMenuItem
			// 
			this.addFromApplianceToolStripMenuItem.Name = "addFromApplianceToolStripMenuItem";
			this.addFromApplianceToolStripMenuItem.Text = "Add accelerator from appliance...";
			this.addFromApplianceToolStripMenuItem.Click += new System.EventHandler(this.AddFromApplianceClick);
			// 
			// backupToolStripMenuItem
			// 
			this.backupToolStripMenuItem.Name = "backupToolStripMenuItem";
			this.backupToolStripMenuItem.Text = "Backup and restore...";
			this.backupToolStripMenuItem.Click += new System.EventHandler(this.BackupClick);
			// 
			// serviceToolStripMenuItem
			// 
			this.serviceToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.clusterServerToolStripMenuItem,
			this.clusterNodeToolStripMenuItem,
			this.serverToolStripMenuItem,
			this.serviceSeparator,
			this.serviceSaveToolStripMenuItem,
			this.serviceRunToolStripMenuItem,
			this.serviceDefaultToolStripMenuItem,
			this.defaultDatabaseToolStripMenuItem,
			this.serviceAdvancedToolStripMenuItem});
			this.serviceToolStripMenuItem.Name = "serviceToolStripMenuItem";
			this.serviceToolStripMenuItem.Text = "&Local service";
			// 
			// clusterServerToolStripMenuItem
			// 
			this.clusterServerToolStripMenuItem.Name = "clusterServerToolStripMenuItem";
			this.clusterServerToolStripMenuItem.Text = "Cluster server";
			this.clusterServerToolStripMenuItem.Click += new System.EventHandler(this.LoadClusterServerClick);
			// 
			// clusterNodeToolStripMenuItem
			// 
			this.clusterNodeToolStripMenuItem.Name = "clusterNodeToolStripMenuItem";
			this.clusterNodeToolStripMenuItem.Text = "Cluster node";
			this.clusterNodeToolStripMenuItem.Click += new System.EventHandler(this.LoadClusterNodeClick);
			// 
			// serverToolStripMenuItem
			// 
			this.serverToolStripMenuItem.Name = "serverToolStripMenuItem";
			this.serverToolStripMenuItem.Text = "Server";
			this.serverToolStripMenuItem.Click += new System.EventHandler(this.LoadServerClick);
			// 
			// serviceSeparator
			// 
			this.serviceSeparator.Name = "serviceSeparator";
			// 
			// serviceSaveToolStripMenuItem
			// 
			this.serviceSaveToolStripMenuItem.Name = "serviceSaveToolStripMenuItem";
			this.serviceSaveToolStripMenuItem.Text = "Save";
			this.serviceSaveToolStripMenuItem.Click += new System.EventHandler(this.ServiceSaveClick);
			// 
			// serviceRunToolStripMenuItem
			// 
			this.serviceRunToolStripMenuItem.Name = "serviceRunToolStripMenuItem";
			this.serviceRunToolStripMenuItem.Text = "Run";
			this.serviceRunToolStripMenuItem.Click += new System.EventHandler(this.ServiceRunClick);
			// 
			// serviceDefaultToolStripMenuItem
			// 
			this.serviceDefaultToolStripMenuItem.Name = "serviceDefaultToolStripMenuItem";
			this.serviceDefaultToolStripMenuItem.Text = "Restore defaults";
			this.serviceDefaultToolStripMenuItem.Click += new System.EventHandler(this.ServiceDefaultClick);
			// 
			// defaultDatabaseToolStripMenuItem
			// 
			this.defaultDatabaseToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.sqliteToolStripMenuItem,
			this.odbcToolStripMenuItem});
			this.defaultDatabaseToolStripMenuItem.Enabled = false;
			this.defaultDatabaseToolStripMenuItem.Name = "defaultDatabaseToolStripMenuItem";
			this.defaultDatabaseToolStripMenuItem.Text = "Default database";
			// 
			// sqliteToolStripMenuItem
			// 
			this.sqliteToolStripMenuItem.Name = "sqliteToolStripMenuItem";
			this.sqliteToolStripMenuItem.Text = "SQLite";
			this.sqliteToolStripMenuItem.Click += new System.EventHandler(this.DefaultSQLiteClick);
			// 
			// odbcToolStripMenuItem
			// 
			this.odbcToolStripMenuItem.Name = "odbcToolStripMenuItem";
			this.odbcToolStripMenuItem.Text = "ODBC";
			this.odbcToolStripMenuItem.Click += new System.EventHandler(this.DefaultODBCClick);
			// 
			// serviceAdvancedToolStripMenuItem
			// 
			this.serviceAdvancedToolStripMenuItem.CheckOnClick = true;
			this.serviceAdvancedToolStripMenuItem.Name = "serviceAdvancedToolStripMenuItem";
			this.serviceAdvancedToolStripMenuItem.Text = "Advanced";
			this.serviceAdvancedToolStripMenuItem.Click += new System.EventHandler(this.ServiceAdvancedClick);
			// 
			// gridMenu
			// 
			this.gridMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.defaultValueToolStripMenuItem});
			this.gridMenu.Name = "gridMenu";
			this.gridMenu.Opening += new System.ComponentModel.CancelEventHandler(this.GridMenuOpening);
			// 
			// defaultValueToolStripMenuItem
			// 
			this.defaultValueToolStripMenuItem.Name = "defaultValueToolStripMenuItem";
			this.defaultValueToolStripMenuItem.Text = "Default value";
			this.defaultValueToolStripMenuItem.Click += new System.EventHandler(this.DefaultValueClick);
			// 
			// splitMain
			// 
			this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitMain.Location = new System.Drawing.Point(0, 24);
			this.splitMain.Name = "splitMain";
			this.splitMain.Panel1.Controls.Add(this.splitDiagram);
			this.splitMain.Panel2.Controls.Add(this.propertyGrid);
			this.splitMain.Panel2.Controls.Add(this.itemComboBox);
			this.splitMain.Size = new System.Drawing.Size(984, 637);
			this.splitMain.SplitterDistance = 680;
			this.splitMain.TabIndex = 1;
			// 
			// splitDiagram
			// 
			this.splitDiagram.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitDiagram.Location = new System.Drawing.Point(0, 0);
			this.splitDiagram.Name = "splitDiagram";
			this.splitDiagram.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitDiagram.Panel1.Controls.Add(this.clusterView);
			this.splitDiagram.Panel2.Controls.Add(this.splitBottom);
			this.splitDiagram.Size = new System.Drawing.Size(680, 637);
			this.splitDiagram.SplitterDistance = 330;
			this.splitDiagram.TabIndex = 0;
			// 
			// clusterView
			// 
			this.clusterView.AutoScroll = true;
			this.clusterView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.clusterView.Location = new System.Drawing.Point(0, 0);
			this.clusterView.Name = "clusterView";
			this.clusterView.Size = new System.Drawing.Size(680, 330);
			this.clusterView.TabIndex = 0;
			// 
			// splitBottom
			// 
			this.splitBottom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitBottom.Location = new System.Drawing.Point(0, 0);
			this.splitBottom.Name = "splitBottom";
			this.splitBottom.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitBottom.Panel1.Controls.Add(this.machinesView);
			this.splitBottom.Panel2.Controls.Add(this.messageView);
			this.splitBottom.Size = new System.Drawing.Size(680, 303);
			this.splitBottom.SplitterDistance = 150;
			this.splitBottom.TabIndex = 0;
			// 
			// machinesView
			// 
			this.machinesView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.machinesView.Location = new System.Drawing.Point(0, 0);
			this.machinesView.Name = "machinesView";
			this.machinesView.Size = new System.Drawing.Size(680, 150);
			this.machinesView.TabIndex = 0;
			// 
			// messageView
			// 
			this.messageView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messageView.Location = new System.Drawing.Point(0, 0);
			this.messageView.Name = "messageView";
			this.messageView.Size = new System.Drawing.Size(680, 149);
			this.messageView.TabIndex = 0;
			this.messageView.OnMessageActivated += new System.EventHandler<Neurotec.ClusterConfigurator.Controls.EventArgs<Neurotec.ClusterConfigurator.Model.AdvisorMessage>>(this.MessageViewMessageActivated);
			// 
			// propertyGrid
			// 
			this.propertyGrid.ContextMenuStrip = this.gridMenu;
			this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid.Location = new System.Drawing.Point(0, 0);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.Size = new System.Drawing.Size(300, 637);
			this.propertyGrid.TabIndex = 0;
			this.propertyGrid.SelectedObjectsChanged += new System.EventHandler(this.PropertyGridSelectedObjectsChanged);
			// 
			// itemComboBox
			// 
			this.itemComboBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.itemComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.itemComboBox.Location = new System.Drawing.Point(0, 0);
			this.itemComboBox.Name = "itemComboBox";
			this.itemComboBox.Size = new System.Drawing.Size(300, 21);
			this.itemComboBox.TabIndex = 1;
			this.itemComboBox.Visible = false;
			this.itemComboBox.SelectedIndexChanged += new System.EventHandler(this.ItemComboBoxSelectedIndexChanged);
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = "Cluster projects (*.xml)|*.xml|All files (*.*)|*.*";
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "xml";
			this.saveFileDialog.Filter = "Cluster projects (*.xml)|*.xml|All files (*.*)|*.*";
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(984, 661);
			this.Controls.Add(this.splitMain);
			this.Controls.Add(this.menuStrip);
			this.MainMenuStrip = this.menuStrip;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Cluster configurator";
			this.menuStrip.ResumeLayout(false);
			this.menuStrip.PerformLayout();
			this.splitMain.Panel1.ResumeLayout(false);
			this.splitMain.Panel2.ResumeLayout(false);
			this.splitMain.ResumeLayout(false);
			this.splitDiagram.Panel1.ResumeLayout(false);
			this.splitDiagram.Panel2.ResumeLayout(false);
			this.splitDiagram.ResumeLayout(false);
			this.splitBottom.Panel1.ResumeLayout(false);
			this.splitBottom.Panel2.ResumeLayout(false);
			this.splitBottom.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.MenuStrip menuStrip;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem emptyProjectToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deployToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator fileSeparator;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem acceleratorsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addAcceleratorToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem addFromApplianceToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem backupToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem serviceToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clusterServerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem clusterNodeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem serverToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator serviceSeparator;
		private System.Windows.Forms.ToolStripMenuItem serviceSaveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem serviceRunToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem serviceDefaultToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem defaultDatabaseToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem sqliteToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem odbcToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem serviceAdvancedToolStripMenuItem;
		private System.Windows.Forms.ContextMenuStrip gridMenu;
		private System.Windows.Forms.ToolStripMenuItem defaultValueToolStripMenuItem;
		private System.Windows.Forms.SplitContainer splitMain;
		private System.Windows.Forms.SplitContainer splitDiagram;
		private Neurotec.ClusterConfigurator.Controls.ClusterViewControl clusterView;
		private System.Windows.Forms.SplitContainer splitBottom;
		private Neurotec.ClusterConfigurator.Controls.MachinesViewControl machinesView;
		private Neurotec.ClusterConfigurator.Controls.MessageViewControl messageView;
		private System.Windows.Forms.PropertyGrid propertyGrid;
		private System.Windows.Forms.ComboBox itemComboBox;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
	}
}

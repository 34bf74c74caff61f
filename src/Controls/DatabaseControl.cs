/*
 * Shows one database entry of the cluster configuration as an expandable box, backed by either a
 * node database or a server database info. The static Create factory chooses the variant and
 * restores the saved expansion state from the info's Tag. RefreshInfo writes the module, database
 * and address into the labels. Drag and drop links servers, node groups or machines to this
 * database through Tactic. The context menu removes the database or loads preset values, then
 * notifies ConfigurationInfo.Instance and refreshes the selection through
 * ItemsSelectionController.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Neurotec.ClusterConfigurator.InfoObjects;
using Neurotec.ClusterConfigurator.Forms;
using Neurotec.ClusterConfigurator.Manipulation;
using Neurotec.ClusterConfigurator.Generation;
using Neurotec.ClusterConfigurator.Properties;

namespace Neurotec.ClusterConfigurator.Controls
{
	public class DatabaseControl : ControlBase
	{
		/// <summary>
		/// Snapshot returned by SaveState and read back by LoadState; it carries only the expansion
		/// flag, so nothing else about the control survives a rebuild.
		/// </summary>
		private class State
		{
			public bool IsExpanded;

			public State(bool isExpanded)
			{
				this.IsExpanded = isExpanded;
			}
		}

		/// <summary>
		/// The Create factories set exactly one of this field and _infoServer; most members branch
		/// on which one is non-null.
		/// </summary>
		private NodeDatabaseInfo _infoNode;

		private ServerDatabaseInfo _infoServer;

		private IContainer components;

		private Label lblType;

		private Label lblAddress;

		private Label lblDatabase;
		private Label lblDBType;

		public NodeDatabaseInfo NodeDBInfo
		{
			get { return _infoNode; }
		}

		public ServerDatabaseInfo ServerDBInfo
		{
			get { return _infoServer; }
		}

		public override Info ModelInfo
		{
			get
			{
				return this.Info;
			}
		}
		
		/// <summary>
		/// The getter prefers the server info when both are set. The setter clears both fields on
		/// null; otherwise it sets only the field matching the runtime type and leaves the other as
		/// it was, and any other DatabaseInfo subclass is ignored.
		/// </summary>
		public DatabaseInfo Info
		{
			get
			{
				if (_infoServer == null)
					return _infoNode;
				return _infoServer;
			}
			set
			{
				if (value == null)
				{
					_infoNode = null;
					_infoServer = null;
					return;
				}
				if (value is NodeDatabaseInfo)
					_infoNode = value as NodeDatabaseInfo;
				else if (value is ServerDatabaseInfo)
					_infoServer = value as ServerDatabaseInfo;
			}
		}

		public override bool ContainsInfo(Info info)
		{
			return this.Info == info;
		}

		/// <summary>
		/// Only the node variant sets DrawIcon2, so the second icon (Resources.NodeDatabase,
		/// assigned in InitializeComponent) is drawn just for node databases.
		/// </summary>
		private static DatabaseControl CreateFromNodeInfo(NodeDatabaseInfo info)
		{
			DatabaseControl control = new DatabaseControl();
			control._infoNode = info;
			control.LoadState(info.Tag);
			control.DrawIcon2 = true;
			return control;
		}

		private static DatabaseControl CreateFromServerInfo(ServerDatabaseInfo info)
		{
			DatabaseControl control = new DatabaseControl();
			control._infoServer = info;
			control.LoadState(info.Tag);
			return control;
		}

		/// <summary>
		/// ServerDatabaseInfo is tested first; any other DatabaseInfo type, or null, yields null,
		/// so callers must check the result.
		/// </summary>
		public static DatabaseControl Create(DatabaseInfo info)
		{
			if (info is ServerDatabaseInfo)
				return CreateFromServerInfo(info as ServerDatabaseInfo);
			if (info is NodeDatabaseInfo)
				return CreateFromNodeInfo(info as NodeDatabaseInfo);
			return null;
		}

		public DatabaseControl()
		{
			this.InitializeComponent();
		}

		public override object SaveState()
		{
			State state = new State(this.IsExpanded);
			return state;
		}

		/// <summary>
		/// Any value that is not a State, including a null or foreign Tag, is passed to the base
		/// class.
		/// </summary>
		public override void LoadState(object state)
		{
			if (state is State)
			{
				State s = state as State;
				this.IsExpanded = s.IsExpanded;
			}
			else
				base.LoadState(state);
		}

		/// <summary>
		/// When neither info is set, only the base refresh runs and the labels keep their previous
		/// text; lblType receives the module, not the database type.
		/// </summary>
		public override void RefreshInfo()
		{
			base.RefreshInfo();
			if (_infoNode != null)
			{
				this.ShowInfoText = false;
				lblDBType.Text = "Node database";
				lblType.Text = string.Format("Module: {0}", _infoNode.Module);
				lblDatabase.Text = string.Format("Database: {0}", _infoNode.Database);
				lblAddress.Text = string.Format("Address: {0}", _infoNode.DeploymentAddress);
			}
			else if (_infoServer != null)
			{
				this.ShowInfoText = false;
				lblDBType.Text = "Server database";
				lblType.Text = string.Format("Module: {0}", _infoServer.Module);
				lblDatabase.Text = string.Format("Database: {0}", _infoServer.Database);
				lblAddress.Text = string.Format("Address: {0}", _infoServer.DeploymentAddress);
			}
		}

		/// <summary>
		/// Publishes this control's info as the current selection; without node info it passes the
		/// server info, even when that is null as well.
		/// </summary>
		protected override void OnGotFocus()
		{
			if (_infoNode != null)
				ItemsSelectionController.Instance.SetControl(_infoNode, _infoNode, null, this, false);
			else
				ItemsSelectionController.Instance.SetControl(_infoServer, _infoServer, null, this, false);
		}

		/// <summary>
		/// A server may only be dropped on a server database and a node group only on a node
		/// database; a machine is accepted by either. The else-if chain means a data object
		/// offering several types is handled by the first branch whose type and database kind both
		/// match.
		/// </summary>
		private void DatabaseControl_DragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(ServerInfo)) && _infoServer != null)
			{
				ServerInfo server = (ServerInfo)e.Data.GetData(typeof(ServerInfo));
				Tactic.MoveServerToDatabase(ConfigurationInfo.Instance, server, _infoServer);
			}
			else if (e.Data.GetDataPresent(typeof(NodeGroupInfo)) && _infoNode != null)
			{
				NodeGroupInfo nodeGroup = (NodeGroupInfo)e.Data.GetData(typeof(NodeGroupInfo));
				Tactic.MoveNodeGroupToDatabase(ConfigurationInfo.Instance, nodeGroup, _infoNode);
			}
			else if (e.Data.GetDataPresent(typeof(MachineInfo)))
			{
				if (_infoNode != null || _infoServer != null)
				{
					MachineInfo machine = (MachineInfo)e.Data.GetData(typeof(MachineInfo));
					if (_infoNode != null)
					{
						Tactic.MoveMachineToDatabase(ConfigurationInfo.Instance, machine, _infoNode);
					}
					if (_infoServer != null)
					{
						Tactic.MoveMachineToDatabase(ConfigurationInfo.Instance, machine, _infoServer);
					}
				}
			}
		}

		private void DatabaseControl_DragEnter(object sender, DragEventArgs e)
		{
			// Starting from None means every case not matched below refuses the drop.
			e.Effect = DragDropEffects.None;
			// Nothing can be linked to a database that comes from the accelerator, and the dragged
			// item must not come from it either.
			if (Info.IsFromAccelerator)
				return;
			if (e.Data.GetDataPresent(typeof(ServerInfo)) && _infoServer != null)
			{
				ServerInfo server = (ServerInfo)e.Data.GetData(typeof(ServerInfo));
				if (!server.IsFromAccelerator)
					e.Effect = DragDropEffects.Link;
			}
			else if (e.Data.GetDataPresent(typeof(NodeGroupInfo)) && _infoNode != null)
			{
				NodeGroupInfo nodeGroup = (NodeGroupInfo)e.Data.GetData(typeof(NodeGroupInfo));
				if (!nodeGroup.IsFromAccelerator)
					e.Effect = DragDropEffects.Link;
			}
			else if (e.Data.GetDataPresent(typeof(MachineInfo)))
			{
				if (_infoNode != null || _infoServer != null)
				{
					MachineInfo machine = (MachineInfo)e.Data.GetData(typeof(MachineInfo));
					if (!machine.IsFromAccelerator)
						e.Effect = DragDropEffects.Link;
				}
			}
		}

		/// <summary>
		/// A single click with any button except the right starts a drag of this control's own info
		/// with Link, so it can be dropped onto other controls that accept database infos.
		/// </summary>
		private void DatabaseControl_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right && e.Clicks == 1)
			{
				if (_infoNode != null)
					DoDragDrop(_infoNode, DragDropEffects.Link);
				else if (_infoServer != null)
					DoDragDrop(_infoServer, DragDropEffects.Link);
			}
		}

		protected override void ShowContextMenu(ContextMenuStrip menu, Point point)
		{
			ToolStripItem item = menu.Items.Add("Remove database", Resources.Delete);
			// Removal is offered only when Tactic reports that nothing is connected to this
			// database.
			item.Enabled = !Tactic.IsConnectedToAny(ConfigurationInfo.Instance, Info);
			item = menu.Items.Add("Set default values");
			// The submenu texts must match the case labels in menu_ItemClicked exactly, because
			// both the submenu and the top-level menu route clicks there by item text.
			if (this.ServerDBInfo != null)
			{
				ToolStripMenuItem defaultValues = (ToolStripMenuItem)item;
				defaultValues.DropDownItems.Add("Oracle");
				defaultValues.DropDownItems.Add("PostgreSQL");
				defaultValues.DropDownItems.Add("SQLite");
				defaultValues.DropDownItems.Add("MySQL");
				defaultValues.DropDownItems.Add("MsSQL");
				defaultValues.DropDownItems.Add("Odbc");
				defaultValues.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.menu_ItemClicked);
			}
			if (this.NodeDBInfo != null)
			{
				ToolStripMenuItem defaultValues = (ToolStripMenuItem)item;
				defaultValues.DropDownItems.Add("SQLite");
				defaultValues.DropDownItems.Add("Memory");
				defaultValues.DropDownItems.Add("MySQL");
				defaultValues.DropDownItems.Add("MsSQL");
				defaultValues.DropDownItems.Add("MsAccess");
				defaultValues.DropDownItems.Add("PostgreSQL");
				defaultValues.DropDownItems.Add("Odbc");
				defaultValues.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.menu_ItemClicked);
			}
			menu.ItemClicked += new ToolStripItemClickedEventHandler(this.menu_ItemClicked);
			base.ShowContextMenu(menu, point);
		}

		/// <summary>
		/// Items whose text matches no case, such as the "Set default values" parent, change
		/// nothing but still trigger the notify and refocus at the end.
		/// </summary>
		private void menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			bool needUpdate = false;
			if (ServerDBInfo != null)
			{
				switch (e.ClickedItem.Text)
				{
					case "Remove database":
						if (sender is ContextMenuStrip)
						{
							// The menu is hidden first so it does not stay open behind the modal
							// confirmation box.
							ContextMenuStrip menu = sender as ContextMenuStrip;
							menu.Hide();
						}
						// Button2 makes "No" the default, so pressing Enter does not delete.
						if (MessageBox.Show(e.ClickedItem.Owner, "Are you sure you want to delete this item?", "Delete?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
						{
							ConfigurationInfo.Instance.Databases.Remove(Info);
							needUpdate = true;
						}
						break;
					case "Oracle":
						ServerDBInfo.LoadDefaultOracleValues();
						break;
					case "PostgreSQL":
						ServerDBInfo.LoadDefaultPostgreSQLValues();
						break;
					case "SQLite":
						ServerDBInfo.LoadDefaultSQLiteValues();
						break;
					case "MySQL":
						ServerDBInfo.LoadDefaultMySQLValues();
						break;
					case "MsSQL":
						ServerDBInfo.LoadDefaultMsSQLValues();
						break;
					case "Odbc":
						ServerDBInfo.LoadDefaultOdbcValues();
						break;
				}
			}
			else if (NodeDBInfo != null)
			{
				switch (e.ClickedItem.Text)
				{
					case "Remove database":
						{
							if (MessageBox.Show(e.ClickedItem.Owner, "Are you sure you want to delete this item?", "Delete?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
							{
								ConfigurationInfo.Instance.Databases.Remove(Info);
								needUpdate = true;
							}
						}
						break;
					case "SQLite":
						NodeDBInfo.LoadDefaultSQLiteValues();
						break;
					case "Memory":
						NodeDBInfo.LoadDefaultMemoryValues();
						break;
					case "MySQL":
						NodeDBInfo.LoadDefaultMySqlValues();
						break;
					case "MsSQL":
						NodeDBInfo.LoadDefaultMsSqlValues();
						break;
					case "MsAccess":
						NodeDBInfo.LoadDefaultMsAccessValues();
						break;
					case "PostgreSQL":
						NodeDBInfo.LoadDefaultPostgreSQLValues();
						break;
					case "Odbc":
						NodeDBInfo.LoadDefaultOdbcValues();
						break;
				}
			}
			// After a removal the selection is cleared because this control's info is no longer in
			// the model; otherwise OnGotFocus publishes the info again so views show the newly
			// loaded defaults.
			ConfigurationInfo.Instance.NotifyModelChanged();
			if (needUpdate)
				ItemsSelectionController.Instance.SetControl(null, null, null, null, false);
			else
				this.OnGotFocus();
		}

		public override string GetHelpDescription()
		{
			if (_infoNode != null)
				return "Node database control. Allows configure node database connection. Database connection can be used for multiple node groups. When multiple nodes uses the same connection, database table name will be auto-generated to avoid collisions between several nodes";
			if (_infoServer != null)
				return "Server database control. Allows configure server database connection.";
			return base.GetHelpDescription();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: the label texts are placeholders that RefreshInfo overwrites, and the
		/// mouse and drag handlers are wired here.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(DatabaseControl));
			this.lblType = new Label();
			this.lblAddress = new Label();
			this.lblDatabase = new Label();
			this.lblDBType = new Label();
			this.SuspendLayout();
			// 
			// lblType
			// 
			this.lblType.AutoSize = true;
			this.lblType.Enabled = false;
			this.lblType.Location = new Point(5, 46);
			this.lblType.Name = "lblType";
			this.lblType.Size = new Size(72, 13);
			this.lblType.TabIndex = 1;
			this.lblType.Text = "Type: MySQL";
			// 
			// lblAddress
			// 
			this.lblAddress.AutoSize = true;
			this.lblAddress.Enabled = false;
			this.lblAddress.Location = new Point(5, 33);
			this.lblAddress.Name = "lblAddress";
			this.lblAddress.Size = new Size(93, 13);
			this.lblAddress.TabIndex = 2;
			this.lblAddress.Text = "Address: localhost";
			// 
			// lblDatabase
			// 
			this.lblDatabase.AutoSize = true;
			this.lblDatabase.Enabled = false;
			this.lblDatabase.Location = new Point(5, 59);
			this.lblDatabase.Name = "lblDatabase";
			this.lblDatabase.Size = new Size(91, 13);
			this.lblDatabase.TabIndex = 5;
			this.lblDatabase.Text = "Database: userdb";
			// 
			// lblDBType
			// 
			this.lblDBType.AutoSize = true;
			this.lblDBType.Enabled = false;
			this.lblDBType.Location = new Point(48, 11);
			this.lblDBType.Name = "lblDBType";
			this.lblDBType.Size = new Size(85, 13);
			this.lblDBType.TabIndex = 6;
			this.lblDBType.Text = "Server database";
			// 
			// DatabaseControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.PaleGoldenrod;
			this.Controls.Add(this.lblDBType);
			this.Controls.Add(this.lblDatabase);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.lblAddress);
			this.ExpandedSize = new Size(150, 105);
			this.Icon = (Image)resources.GetObject("$this.Icon");
			this.Icon2 = Resources.NodeDatabase;
			this.IsExpanded = true;
			this.Name = "DatabaseControl";
			this.Size = new Size(150, 105);
			this.MouseDown += new MouseEventHandler(this.DatabaseControl_MouseDown);
			this.DragDrop += new DragEventHandler(this.DatabaseControl_DragDrop);
			this.DragEnter += new DragEventHandler(this.DatabaseControl_DragEnter);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

/*
 * Dialog that collects an appliance address, a port from 1 to 65535 (80 by default), a user name,
 * a masked password and a backup-database choice. Each property reads or writes its control
 * directly, so callers set values before ShowDialog and read them after it returns OK; Enter and
 * Escape are bound to OK and Cancel.
 */
using System;
using System.Windows.Forms;

namespace Neurotec.ClusterConfigurator.Forms
{
	/// <summary>
	/// Asks for an accelerator appliance's address, port and login, and whether its database is
	/// included.
	/// </summary>
	public class AcceleratorInfoDialog : Form
	{
		private Label lblAddress;
		private TextBox tbAddress;
		private Label lblPort;
		private NumericUpDown numPort;
		private CheckBox cbIncludeDb;
		private Label lblUserName;
		private TextBox tbUserName;
		private Label lblPassword;
		private TextBox tbPassword;
		private Button btnOk;
		private Button btnCancel;

		public AcceleratorInfoDialog()
		{
			InitializeComponent();
		}

		public string Address
		{
			get { return tbAddress.Text; }
			set { tbAddress.Text = value; }
		}

		public int Port
		{
			get { return Convert.ToInt32(numPort.Value); }
			// NumericUpDown throws ArgumentOutOfRangeException for a value outside the 1 to 65535
			// range set in InitializeComponent.
			set { numPort.Value = value; }
		}

		public bool IncludeDb
		{
			get { return cbIncludeDb.Checked; }
			set { cbIncludeDb.Checked = value; }
		}

		public string UserName
		{
			get { return tbUserName.Text; }
			set { tbUserName.Text = value; }
		}

		public string Password
		{
			get { return tbPassword.Text; }
			set { tbPassword.Text = value; }
		}

		private void InitializeComponent()
		{
			this.lblAddress = new System.Windows.Forms.Label();
			this.tbAddress = new System.Windows.Forms.TextBox();
			this.lblPort = new System.Windows.Forms.Label();
			this.numPort = new System.Windows.Forms.NumericUpDown();
			this.cbIncludeDb = new System.Windows.Forms.CheckBox();
			this.lblUserName = new System.Windows.Forms.Label();
			this.tbUserName = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numPort)).BeginInit();
			this.SuspendLayout();
			// 
			// lblAddress
			// 
			this.lblAddress.AutoSize = true;
			this.lblAddress.Location = new System.Drawing.Point(5, 8);
			this.lblAddress.Name = "lblAddress";
			this.lblAddress.Size = new System.Drawing.Size(48, 13);
			this.lblAddress.TabIndex = 0;
			this.lblAddress.Text = "Address:";
			// 
			// tbAddress
			// 
			this.tbAddress.Location = new System.Drawing.Point(80, 5);
			this.tbAddress.Name = "tbAddress";
			this.tbAddress.Size = new System.Drawing.Size(160, 20);
			this.tbAddress.TabIndex = 1;
			// 
			// lblPort
			// 
			this.lblPort.AutoSize = true;
			this.lblPort.Location = new System.Drawing.Point(5, 34);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(29, 13);
			this.lblPort.TabIndex = 2;
			this.lblPort.Text = "Port:";
			// 
			// numPort
			// 
			this.numPort.Location = new System.Drawing.Point(80, 31);
			this.numPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
			this.numPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.numPort.Name = "numPort";
			this.numPort.Size = new System.Drawing.Size(70, 20);
			this.numPort.TabIndex = 3;
			this.numPort.Value = new decimal(new int[] { 80, 0, 0, 0 });
			// 
			// cbIncludeDb
			// 
			this.cbIncludeDb.AutoSize = true;
			this.cbIncludeDb.Location = new System.Drawing.Point(80, 57);
			this.cbIncludeDb.Name = "cbIncludeDb";
			this.cbIncludeDb.Size = new System.Drawing.Size(110, 17);
			this.cbIncludeDb.TabIndex = 4;
			this.cbIncludeDb.Text = "Backup database";
			this.cbIncludeDb.UseVisualStyleBackColor = true;
			// 
			// lblUserName
			// 
			this.lblUserName.AutoSize = true;
			this.lblUserName.Location = new System.Drawing.Point(5, 83);
			this.lblUserName.Name = "lblUserName";
			this.lblUserName.Size = new System.Drawing.Size(61, 13);
			this.lblUserName.TabIndex = 5;
			this.lblUserName.Text = "User name:";
			// 
			// tbUserName
			// 
			this.tbUserName.Location = new System.Drawing.Point(80, 80);
			this.tbUserName.Name = "tbUserName";
			this.tbUserName.Size = new System.Drawing.Size(160, 20);
			this.tbUserName.TabIndex = 6;
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(5, 109);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(56, 13);
			this.lblPassword.TabIndex = 7;
			this.lblPassword.Text = "Password:";
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(80, 106);
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.PasswordChar = '*';
			this.tbPassword.Size = new System.Drawing.Size(160, 20);
			this.tbPassword.TabIndex = 8;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(94, 135);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(70, 23);
			this.btnOk.TabIndex = 9;
			this.btnOk.Text = "OK";
			this.btnOk.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(170, 135);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(70, 23);
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// AcceleratorInfoDialog
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(246, 163);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.tbPassword);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.tbUserName);
			this.Controls.Add(this.lblUserName);
			this.Controls.Add(this.cbIncludeDb);
			this.Controls.Add(this.numPort);
			this.Controls.Add(this.lblPort);
			this.Controls.Add(this.tbAddress);
			this.Controls.Add(this.lblAddress);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AcceleratorInfoDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Accelerator";
			((System.ComponentModel.ISupportInitialize)(this.numPort)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

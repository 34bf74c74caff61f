using System.Windows.Forms;

namespace Neurotec.ClusterConfigurator.Controls
{
    partial class MessageViewControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabErrors = new System.Windows.Forms.TabPage();
            this.lvErrors = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.tabWarnings = new System.Windows.Forms.TabPage();
            this.lvWarnings = new System.Windows.Forms.ListView();
            this.Nr = new System.Windows.Forms.ColumnHeader();
            this.Message = new System.Windows.Forms.ColumnHeader();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.tabControl.SuspendLayout();
            this.tabErrors.SuspendLayout();
            this.tabWarnings.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabErrors);
            this.tabControl.Controls.Add(this.tabWarnings);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(394, 117);
            this.tabControl.TabIndex = 1;
            this.tabControl.SizeChanged += new System.EventHandler(this.TabControlSizeChanged);
            // 
            // tabErrors
            // 
            this.tabErrors.Controls.Add(this.lvErrors);
            this.tabErrors.Location = new System.Drawing.Point(4, 22);
            this.tabErrors.Name = "tabErrors";
            this.tabErrors.Padding = new System.Windows.Forms.Padding(3);
            this.tabErrors.Size = new System.Drawing.Size(386, 91);
            this.tabErrors.TabIndex = 2;
            this.tabErrors.Text = "Errors";
            this.tabErrors.UseVisualStyleBackColor = true;
            // 
            // lvErrors
            // 
            this.lvErrors.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
            this.lvErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvErrors.FullRowSelect = true;
            this.lvErrors.GridLines = true;
            this.lvErrors.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvErrors.Location = new System.Drawing.Point(3, 3);
            this.lvErrors.MultiSelect = false;
            this.lvErrors.Name = "lvErrors";
            this.lvErrors.Size = new System.Drawing.Size(380, 85);
            this.lvErrors.TabIndex = 1;
            this.lvErrors.UseCompatibleStateImageBehavior = false;
            this.lvErrors.View = System.Windows.Forms.View.Details;
            this.lvErrors.DoubleClick += new System.EventHandler(this.LvErrorsDoubleClick);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Width = 25;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Width = 400;
            // 
            // tabWarnings
            // 
            this.tabWarnings.Controls.Add(this.lvWarnings);
            this.tabWarnings.Location = new System.Drawing.Point(4, 22);
            this.tabWarnings.Name = "tabWarnings";
            this.tabWarnings.Padding = new System.Windows.Forms.Padding(3);
            this.tabWarnings.Size = new System.Drawing.Size(386, 91);
            this.tabWarnings.TabIndex = 0;
            this.tabWarnings.Text = "Warnings";
            this.tabWarnings.UseVisualStyleBackColor = true;
            // 
            // lvWarnings
            // 
            this.lvWarnings.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Nr,
            this.Message});
            this.lvWarnings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvWarnings.FullRowSelect = true;
            this.lvWarnings.GridLines = true;
            this.lvWarnings.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvWarnings.Location = new System.Drawing.Point(3, 3);
            this.lvWarnings.MultiSelect = false;
            this.lvWarnings.Name = "lvWarnings";
            this.lvWarnings.Size = new System.Drawing.Size(380, 85);
            this.lvWarnings.TabIndex = 0;
            this.lvWarnings.UseCompatibleStateImageBehavior = false;
            this.lvWarnings.View = System.Windows.Forms.View.Details;
            this.lvWarnings.DoubleClick += new System.EventHandler(this.LvWarningsDoubleClick);
            // 
            // Nr
            // 
            this.Nr.Width = 25;
            // 
            // Message
            // 
            this.Message.Width = 400;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 25;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Width = 400;
            // 
            // MessageViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "MessageViewControl";
            this.Size = new System.Drawing.Size(394, 117);
            this.tabControl.ResumeLayout(false);
            this.tabErrors.ResumeLayout(false);
            this.tabWarnings.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private TabControl tabControl;
        private TabPage tabWarnings;
        private ListView lvWarnings;
        private ColumnHeader Nr;
        private ColumnHeader Message;
        private TabPage tabErrors;
        private ListView lvErrors;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
    }
}

using System.Windows.Forms;

namespace Neurotec.ClusterConfigurator.Controls
{
    partial class MultipleNodeControl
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultipleNodeControl));
			this.flpNodes = new System.Windows.Forms.FlowLayoutPanel();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			base.SuspendLayout();
			this.flpNodes.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.flpNodes.AutoScroll = true;
			this.flpNodes.Location = new System.Drawing.Point(3, 45);
			this.flpNodes.Name = "flpNodes";
			this.flpNodes.Size = new System.Drawing.Size(26, 0);
			this.flpNodes.TabIndex = 1;
			this.btnAdd.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.btnAdd.FlatAppearance.BorderSize = 0;
			this.btnAdd.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(32, 0, 0, 225);
			this.btnAdd.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(32, 0, 0, 225);
			this.btnAdd.FlatStyle = FlatStyle.Flat;
			this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 186);
			this.btnAdd.ForeColor = System.Drawing.Color.Red;
			this.btnAdd.Image = (System.Drawing.Image)resources.GetObject("btnAdd.Image");
			this.btnAdd.Location = new System.Drawing.Point(18, 2);
			this.btnAdd.Margin = new Padding(0);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(12, 12);
			this.btnAdd.TabIndex = 2;
			this.btnAdd.UseVisualStyleBackColor = true;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			this.btnRemove.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.btnRemove.FlatAppearance.BorderSize = 0;
			this.btnRemove.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(32, 0, 0, 225);
			this.btnRemove.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(32, 0, 0, 225);
			this.btnRemove.FlatStyle = FlatStyle.Flat;
			this.btnRemove.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 186);
			this.btnRemove.ForeColor = System.Drawing.Color.Red;
			this.btnRemove.Image = (System.Drawing.Image)resources.GetObject("btnRemove.Image");
			this.btnRemove.Location = new System.Drawing.Point(18, 18);
			this.btnRemove.Margin = new Padding(0);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(12, 12);
			this.btnRemove.TabIndex = 3;
			this.btnRemove.UseVisualStyleBackColor = true;
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.BackColor = System.Drawing.Color.Transparent;
			base.Controls.Add(this.btnRemove);
			base.Controls.Add(this.btnAdd);
			base.Controls.Add(this.flpNodes);
			base.ExpandedSize = new System.Drawing.Size(180, 150);
			base.Icon = (System.Drawing.Image)resources.GetObject("$this.Icon");
			base.Icon2 = (System.Drawing.Image)resources.GetObject("$this.Icon2");
			base.IsExpandable = false;
			base.Name = "MultipleNodeControl";
			base.ShowInfoText = true;
			base.SizeChanged += new System.EventHandler(this.MultipleNodeControl_SizeChanged);
			base.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MultipleNodeControl_MouseDown);
			base.DragDrop += new System.Windows.Forms.DragEventHandler(this.MultipleNodeControl_DragDrop);
			base.DragEnter += new System.Windows.Forms.DragEventHandler(this.MultipleNodeControl_DragEnter);
			base.ResumeLayout(false);
		}

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flpNodes;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
    }
}

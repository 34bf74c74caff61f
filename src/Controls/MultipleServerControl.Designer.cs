using System.Windows.Forms;

namespace Neurotec.ClusterConfigurator.Controls
{
    partial class MultipleServerControl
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultipleServerControl));
			this.flpServers = new System.Windows.Forms.FlowLayoutPanel();
			base.SuspendLayout();
			this.flpServers.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.flpServers.AutoScroll = true;
			this.flpServers.Location = new System.Drawing.Point(3, 34);
			this.flpServers.Name = "flpServers";
			this.flpServers.Size = new System.Drawing.Size(26, 0);
			this.flpServers.TabIndex = 1;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.BackColor = System.Drawing.Color.Transparent;
			base.Controls.Add(this.flpServers);
			base.DoubleBuffered = true;
			base.DrawIconWhenExpanded = false;
			base.ExpandedSize = new System.Drawing.Size(70, 86);
			base.Icon = (System.Drawing.Image)resources.GetObject("$this.Icon");
			base.Name = "MultipleServerControl";
			base.ShowInfoText = true;
			base.SizeChanged += new System.EventHandler(this.MultipleServerControl_SizeChanged);
			base.DragDrop += new System.Windows.Forms.DragEventHandler(this.MultipleServerControl_DragDrop);
			base.DragEnter += new System.Windows.Forms.DragEventHandler(this.MultipleServerControl_DragEnter);
			base.ResumeLayout(false);
		}

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flpServers;
    }
}

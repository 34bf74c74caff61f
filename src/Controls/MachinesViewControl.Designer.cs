namespace Neurotec.ClusterConfigurator.Controls
{
    partial class MachinesViewControl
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
            this.panelMachines = new Neurotec.ClusterConfigurator.Controls.DoubleBufferedPanel();
            this.SuspendLayout();
            // 
            // panelMachines
            // 
            this.panelMachines.AutoScroll = true;
            this.panelMachines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMachines.Location = new System.Drawing.Point(0, 0);
            this.panelMachines.Name = "panelMachines";
            this.panelMachines.Size = new System.Drawing.Size(543, 213);
            this.panelMachines.TabIndex = 0;
            this.panelMachines.SizeChanged += new System.EventHandler(this.PanelMachinesSizeChanged);
            // 
            // MachinesViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.panelMachines);
            this.DoubleBuffered = true;
            this.Name = "MachinesViewControl";
            this.Size = new System.Drawing.Size(543, 213);
            this.SizeChanged += new System.EventHandler(this.MachinesViewControlSizeChanged);
            this.ResumeLayout(false);

        }

        #endregion

        private DoubleBufferedPanel panelMachines;
    }
}

/*
 * Lists machines with check boxes and hands back the ticked ones. Assigning Machines clears and
 * refills the list, ticking each machine already in Node.Machines, or none when Node is null.
 * Reading Machines copies the current ticks into a new array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Neurotec.ClusterConfigurator.Model;

namespace Neurotec.ClusterConfigurator.Forms
{
	/// <summary>
	/// Chooses the machines a node group is deployed on. Set Node first: the machines it already
	/// uses start checked.
	/// </summary>
	public class NodesDeploymentForm : Form
	{
		private CheckedListBox clbMachines;
		private Button btnOk;
		private Button btnCancel;

		public NodesDeploymentForm()
		{
			InitializeComponent();
		}

		public Node Node { get; set; }

		public IEnumerable<Machine> Machines
		{
			get { return clbMachines.CheckedItems.Cast<Machine>().ToArray(); }
			set
			{
				clbMachines.Items.Clear();
				foreach (Machine machine in value)
				{
					clbMachines.Items.Add(machine, Node != null && Node.Machines.Contains(machine));
				}
			}
		}

		private void InitializeComponent()
		{
			this.clbMachines = new System.Windows.Forms.CheckedListBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// clbMachines
			// 
			this.clbMachines.CheckOnClick = true;
			this.clbMachines.Location = new System.Drawing.Point(5, 5);
			this.clbMachines.Name = "clbMachines";
			this.clbMachines.Size = new System.Drawing.Size(220, 154);
			this.clbMachines.TabIndex = 0;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(79, 165);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(70, 23);
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "OK";
			this.btnOk.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(155, 165);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(70, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// NodesDeploymentForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(230, 193);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.clbMachines);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NodesDeploymentForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Deploy on machines";
			this.ResumeLayout(false);
		}
	}
}

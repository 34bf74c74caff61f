/*
 * Modal wait dialog that runs a delegate on a thread-pool thread once the dialog is shown, closes
 * itself when the delegate returns, and makes the static ShowDialog throw whatever the delegate
 * threw.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Neurotec.ClusterConfigurator.Forms
{
	/// <summary>
	/// Shows a text while an action runs off the UI thread, closes when the action ends and
	/// rethrows the action's exception to the caller.
	/// </summary>
	public class LongActionDialog : Form
	{
		private Label lblText;
		private ProgressBar pbProgress;
		private Delegate _action;
		private object[] _args;
		private Exception _error;

		private LongActionDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Blocks until the action has finished, because the dialog closes only after the action
		/// returns or fails.
		/// </summary>
		public static void ShowDialog(IWin32Window owner, string text, Delegate action, params object[] args)
		{
			using (LongActionDialog dialog = new LongActionDialog() { _action = action, _args = args })
			{
				dialog.lblText.Text = text;
				dialog.ShowDialog(owner);
				if (dialog._error != null)
				{
					throw dialog._error;
				}
			}
		}

		private void LongActionDialogShown(object sender, EventArgs e)
		{
			// The work starts on Shown, so the modal loop is already running when Close is posted
			// back.
			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					_action.DynamicInvoke(_args);
				}
				catch (Exception ex)
				{
					// DynamicInvoke wraps the target's exception in TargetInvocationException, so
					// the inner one is kept for the caller.
					_error = ex is TargetInvocationException ? ex.InnerException : ex;
				}
				// Close must run on the UI thread; ending the modal loop lets the static
				// ShowDialog go on to check _error.
				BeginInvoke(new MethodInvoker(Close));
			});
		}

		private void InitializeComponent()
		{
			this.lblText = new System.Windows.Forms.Label();
			this.pbProgress = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lblText
			// 
			this.lblText.AutoSize = true;
			this.lblText.Location = new System.Drawing.Point(12, 12);
			this.lblText.Name = "lblText";
			this.lblText.Size = new System.Drawing.Size(0, 13);
			this.lblText.TabIndex = 0;
			// 
			// pbProgress
			// 
			this.pbProgress.Location = new System.Drawing.Point(12, 36);
			this.pbProgress.Name = "pbProgress";
			this.pbProgress.Size = new System.Drawing.Size(276, 12);
			this.pbProgress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.pbProgress.TabIndex = 1;
			// 
			// LongActionDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(300, 60);
			this.ControlBox = false;
			this.Controls.Add(this.pbProgress);
			this.Controls.Add(this.lblText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "LongActionDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Please wait";
			this.Shown += new System.EventHandler(this.LongActionDialogShown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

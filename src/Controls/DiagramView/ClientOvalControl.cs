/*
 * Draws a fixed "Client" badge for the diagram view: a steel-blue rounded rectangle with a black
 * outline and centered text. The Paint handler builds the outline with CreateRoundedRectPath on
 * every repaint and disposes of it afterwards.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Neurotec.ClusterConfigurator.Controls.DiagramView
{
	public class ClientOvalControl : UserControl
	{
		private IContainer components;

		public ClientOvalControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Corner radius in pixels; each corner arc is drawn inside a 30×30 square (twice the
		/// radius).
		/// </summary>
		private int rectRoundRadius = 15;

		/// <summary>
		/// Adds four straight edges and four quarter arcs around rect. The right and bottom
		/// coordinates are reduced by 1 so the path stays inside rect: for rect (1,1,118,49), Right
		/// is 119 and the top-right arc square starts at x = 119 − 1 − 30 = 88, ending at 118.
		/// </summary>
		private GraphicsPath CreateRoundedRectPath(Rectangle rect)
		{
			GraphicsPath roundedRect = new GraphicsPath();
			roundedRect.AddLine(rect.Left + rectRoundRadius, rect.Top, rect.Right - rectRoundRadius, rect.Top);
			roundedRect.AddArc(rect.Right - 1 - rectRoundRadius - rectRoundRadius, rect.Top, rectRoundRadius + rectRoundRadius, rectRoundRadius + rectRoundRadius, 270, 90);
			roundedRect.AddLine(rect.Right - 1, rect.Top + rectRoundRadius, rect.Right - 1, rect.Bottom - rectRoundRadius);
			roundedRect.AddArc(rect.Right - 1 - rectRoundRadius - rectRoundRadius, rect.Bottom - 1 - rectRoundRadius - rectRoundRadius, rectRoundRadius + rectRoundRadius, rectRoundRadius + rectRoundRadius, 0, 90);
			roundedRect.AddLine(rect.Left + rectRoundRadius, rect.Bottom - 1, rect.Right - rectRoundRadius, rect.Bottom - 1);
			roundedRect.AddArc(rect.Left, rect.Bottom - 1 - rectRoundRadius - rectRoundRadius, rectRoundRadius + rectRoundRadius, rectRoundRadius + rectRoundRadius, 90, 90);
			roundedRect.AddLine(rect.Left, rect.Top + rectRoundRadius, rect.Left, rect.Bottom - rectRoundRadius);
			roundedRect.AddArc(rect.Left, rect.Top, rectRoundRadius + rectRoundRadius, rectRoundRadius + rectRoundRadius, 180, 90);
			return roundedRect;
		}

		/// <summary>
		/// The shape is inset by 1 pixel on each side so the outline is not clipped at the
		/// control's edge. The text is centered in the full ClientRectangle, and the font and
		/// format are released by the using blocks.
		/// </summary>
		private void ClientBuble_Paint(object sender, PaintEventArgs e)
		{
			Graphics gr = e.Graphics;
			gr.SmoothingMode = SmoothingMode.HighQuality;
			Rectangle rect = new Rectangle(1, 1, this.Width - 2, this.Height - 2);
			GraphicsPath path = CreateRoundedRectPath(rect);
			gr.DrawPath(Pens.Black, path);
			gr.FillPath(Brushes.SteelBlue, path);
			using (Font font16 = new Font(FontFamily.GenericSansSerif, 16))
			using (StringFormat format = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
			{
				gr.DrawString("Client", font16, Brushes.Black, ClientRectangle, format);
			}
			path.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Double buffering reduces flicker on repaint, and the transparent background lets the
		/// diagram show around the rounded corners.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ClientBuble
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.Transparent;
			this.DoubleBuffered = true;
			this.Name = "ClientBuble";
			this.Size = new Size(120, 51);
			this.Paint += new PaintEventHandler(this.ClientBuble_Paint);
			this.ResumeLayout(false);
		}
	}
}

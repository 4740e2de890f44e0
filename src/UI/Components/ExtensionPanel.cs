/*
 * Keeps the padding of a panel in step with its border and top edge, so docked children do not
 * cover them, and paints both in OnPaint; each property setter recomputes the padding and
 * repaints.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Components
{
	/// <summary>
	/// Panel that can draw a one-pixel border around itself and a shaded edge along its top.
	/// </summary>
	public class ExtensionPanel : Panel
	{
		private const int EdgeHeight = 4;

		private bool m_showBorder = true;
		private bool m_showEdge = false;

		public ExtensionPanel()
		{
			// ResizeRedraw repaints the whole panel on resize, so the border follows the new size
			// instead of leaving old lines behind.
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
			updatePadding();
		}

		[DefaultValue(true)]
		public bool ShowBorder
		{
			get { return m_showBorder; }
			set { m_showBorder = value; updatePadding(); Invalidate(); }
		}

		[DefaultValue(false)]
		public bool ShowEdge
		{
			get { return m_showEdge; }
			set { m_showEdge = value; updatePadding(); Invalidate(); }
		}

		private void updatePadding()
		{
			// The border and the edge are kept clear of docked children.
			int b = m_showBorder ? 1 : 0;
			// With both shown the padding is (1, 5, 1, 1): one pixel for the border on each side
			// plus EdgeHeight on top.
			Padding = new Padding(b, b + (m_showEdge ? EdgeHeight : 0), b, b);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle r = ClientRectangle;
			if (m_showEdge && r.Width > 0)
			{
				// The edge starts below the one-pixel top border line and shades from ControlDark
				// down to BackColor.
				Rectangle edge = new Rectangle(r.Left, r.Top + (m_showBorder ? 1 : 0), r.Width, EdgeHeight);
				using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(
					edge, SystemColors.ControlDark, BackColor, System.Drawing.Drawing2D.LinearGradientMode.Vertical))
				{
					e.Graphics.FillRectangle(brush, edge);
				}
			}
			if (m_showBorder && r.Width > 0 && r.Height > 0)
			{
				// DrawRectangle with a one-pixel pen covers width + 1 pixels, so subtracting 1
				// keeps the right and bottom lines inside the client area.
				e.Graphics.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
			}
		}
	}
}

/*
 * Paints the whole background in OnPaintBackground: a solid fill in BackColor, then a horizontal
 * gradient over the part right of GradientIndent; the setters repaint when the colour or indent
 * changes.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Components
{
	/// <summary>
	/// Label whose background runs from BackColor to BackColor2, left to right. The first
	/// GradientIndent pixels are filled with plain BackColor.
	/// </summary>
	public class GradientLabel : Label
	{
		private Color m_backColor2 = Color.White;
		private int m_gradientIndent = 0;

		public GradientLabel()
		{
			// The gradient is stretched over the width, so a resize has to repaint the whole
			// label.
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
		}

		public Color BackColor2
		{
			get { return m_backColor2; }
			set { m_backColor2 = value; Invalidate(); }
		}

		[DefaultValue(0)]
		public int GradientIndent
		{
			get { return m_gradientIndent; }
			set { m_gradientIndent = value; Invalidate(); }
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Rectangle r = ClientRectangle;
			// The solid fill covers the indented strip, which the gradient leaves out.
			using (SolidBrush solid = new SolidBrush(BackColor))
				e.Graphics.FillRectangle(solid, r);
			// For a width of 200 and an indent of 50 the gradient covers x 50 to 200, 150 pixels
			// wide.
			Rectangle area = new Rectangle(r.X + m_gradientIndent, r.Y, r.Width - m_gradientIndent, r.Height);
			// LinearGradientBrush rejects an empty rectangle, so an indent as wide as the label
			// leaves only the solid fill.
			if (area.Width <= 0 || area.Height <= 0)
				return;
			using (LinearGradientBrush brush = new LinearGradientBrush(area, BackColor, m_backColor2, LinearGradientMode.Horizontal))
				e.Graphics.FillRectangle(brush, area);
		}
	}
}

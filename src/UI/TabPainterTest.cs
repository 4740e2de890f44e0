/*
 * Paints flat tabs: a silver strip, gray behind the active tab, and black text centered in each
 * tab's bounds.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Quest.LogReader.SqlServer.UI
{
	public class TabPainterTest : TabPainter
	{
		public override bool PaintTabs(Graphics g, Rectangle bounds, TabInfo[] tabs)
		{

			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;

			g.FillRectangle(new SolidBrush(Color.Silver), bounds);
			foreach (TabInfo tab in tabs)
			{
				if (tab.IsActive)
				{
					g.FillRectangle(new SolidBrush(Color.Gray), tab.Bounds);
				}
				g.DrawString(tab.Text, Settings.ColorSchema.FontDefault, new SolidBrush(Color.Black), tab.Bounds, format);
			}

			return true;
		}

		public override bool MeasureHeader(Graphics g, ref int height)
		{
			// The header height is fixed at 21 whatever the graphics; measuring tabs is left to
			// the base, which returns false.
			height = 21;
			return true;
		}

		public override bool MeasureTabs(Graphics g, TabInfo[] tabs)
		{
			return base.MeasureTabs (g, tabs);
		}
	}
}

/*
 * Declares the hooks a tab painter overrides to measure and draw a row of tabs, plus the data each
 * tab carries.
 */
using System.Drawing;

namespace Quest.LogReader.SqlServer.UI
{
	public abstract class TabPainter
	{

		/// <summary>
		/// Bounds is the only member that can change after construction; text, the active flag and
		/// the indents stay as given.
		/// </summary>
		public class TabInfo
		{
			private bool m_isActive;
			private string m_text;
			private int m_leftIndent;
			private int m_rightIndent;
			private Rectangle m_bounds = Rectangle.Empty;

			public TabInfo(string text, bool isActive, int leftIndent, int rightIndent, Rectangle bounds)
			{
				m_text = text;
				m_isActive = isActive;
				m_leftIndent = leftIndent;
				m_rightIndent = rightIndent;
				m_bounds = bounds;
			}

			public bool IsActive
			{
				get
				{
					return m_isActive;
				}
			}

			public string Text
			{
				get
				{
					return m_text;
				}
			}

			public int LeftIndent
			{
				get
				{
					return m_leftIndent;
				}
			}

			public int RightIndent
			{
				get
				{
					return m_rightIndent;
				}
			}

			public Rectangle Bounds
			{
				get
				{
					return m_bounds;
				}
				set
				{
					m_bounds = value;
				}
			}
		}

		/// <summary>
		/// Every hook here does nothing and returns false; TabPainterTest returns true from the
		/// hooks it implements.
		/// </summary>
		public virtual bool MeasureHeader(Graphics g, ref int height)
		{
			return false;
		}

		public virtual bool MeasureTabs(Graphics g, TabInfo[] tabs)
		{
			return false;
		}

		public virtual bool PaintTabs(Graphics g, Rectangle bounds, TabInfo[] tabs)
		{
			return false;
		}

				
	}
}

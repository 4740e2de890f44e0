/*
 * Paints the label itself: the item image at the top-left corner inside the padding, then the
 * wrapped text in the rest of the area. The image and text colour follow Enabled, so a change of
 * Enabled or of either image repaints the label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Components
{
	/// <summary>
	/// Label with an item image on its left; the text follows the image. When the label is
	/// disabled ImageItemDisabled is drawn, or a greyed ImageItem when none is set.
	/// </summary>
	public class ItemLabel : Label
	{
		private const int ImageGap = 4;

		private Image m_imageItem;
		private Image m_imageItemDisabled;

		public ItemLabel()
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
		}

		public Image ImageItem
		{
			get { return m_imageItem; }
			set { m_imageItem = value; Invalidate(); }
		}

		public Image ImageItemDisabled
		{
			get { return m_imageItemDisabled; }
			set { m_imageItemDisabled = value; Invalidate(); }
		}

		private int textIndent
		{
			// With a 16-pixel-wide image the text starts 20 pixels to the right of the left
			// padding; the disabled image's width is not used.
			get { return m_imageItem == null ? 0 : m_imageItem.Width + ImageGap; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (m_imageItem != null)
			{
				// Enabled draws ImageItem; disabled draws ImageItemDisabled if set, else ImageItem
				// greyed by ControlPaint on BackColor.
				if (Enabled)
					e.Graphics.DrawImage(m_imageItem, Padding.Left, Padding.Top, m_imageItem.Width, m_imageItem.Height);
				else if (m_imageItemDisabled != null)
					e.Graphics.DrawImage(m_imageItemDisabled, Padding.Left, Padding.Top, m_imageItemDisabled.Width, m_imageItemDisabled.Height);
				else
					ControlPaint.DrawImageDisabled(e.Graphics, m_imageItem, Padding.Left, Padding.Top, BackColor);
			}
			// The text area is the client area inside the padding, less the image indent on the
			// left.
			Rectangle r = new Rectangle(Padding.Left + textIndent, Padding.Top,
				ClientSize.Width - Padding.Horizontal - textIndent, ClientSize.Height - Padding.Vertical);
			TextFormatFlags flags = TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl;
			// Without NoPrefix an ampersand would be drawn as an underline under the next
			// character.
			if (!UseMnemonic)
				flags |= TextFormatFlags.NoPrefix;
			// Disabled text is drawn in GrayText whatever ForeColor is.
			TextRenderer.DrawText(e.Graphics, Text, Font, r, Enabled ? ForeColor : SystemColors.GrayText, flags);
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			// OnPaint chooses the image and the text colour by Enabled, so the label must be
			// repainted when it changes.
			Invalidate();
		}
	}
}

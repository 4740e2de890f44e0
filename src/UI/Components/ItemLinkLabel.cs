/*
 * Link label that draws an icon in a 16-pixel left padding, using the disabled image when the
 * label is disabled and one is set.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Quest.LogReader.SqlServer.UI.Components
{
	public class ItemLinkLabel : System.Windows.Forms.LinkLabel
	{
		private Image m_imageItem;
		private Image m_imageItemDisabled;

		public ItemLinkLabel()
		{
			Padding = new Padding(16, 0, 0, 0);
		}

		public Image ImageItem
		{
			get
			{
				return m_imageItem;
			}
			set
			{
				m_imageItem	= value;

				// Repaints only when this image is the one on screen: the label is enabled, or it
				// is disabled without a disabled image.
				if (Enabled || m_imageItemDisabled == null)
					Invalidate();
			}
		}

		public Image ImageItemDisabled
		{
			get
			{
				return m_imageItemDisabled;
			}
			set
			{
				m_imageItemDisabled	= value;

				if (!Enabled)
					Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			Image img = m_imageItem;

			if (!Enabled && m_imageItemDisabled != null)
				img = m_imageItemDisabled;

			if (img != null)
				e.Graphics.DrawImageUnscaled(img, new Point(0, Padding.Top));
		}
	}
}

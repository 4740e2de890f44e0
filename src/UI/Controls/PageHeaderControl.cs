/*
 * Draws a fixed-height header strip with the caption, description and image of a
 * MainContainerControl's current mode. Setting MainContainer subscribes to the container's mode
 * and action events, which call ResetData to copy the three values and repaint. OnPaint draws only
 * from those copies, and Dispose unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Controls
{
	/// <summary>
	/// Header of the main container's page: the image, caption and description of the current
	/// mode, drawn over the header background.
	/// </summary>
	public class PageHeaderControl : UserControl
	{
		private MainContainerControl m_mainContainer;
		private string m_caption = string.Empty;
		private string m_description = string.Empty;
		private int m_imageIndex = -1;

		public PageHeaderControl()
		{
			// ResizeRedraw is needed because text widths and vertical centring depend on the
			// control's size; double buffering prevents flicker.
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
			Dock = DockStyle.Top;
			Height = 48;
		}

		/// <summary>
		/// The container whose current mode is shown. The header follows its mode and page changes.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public MainContainerControl MainContainer
		{
			get { return m_mainContainer; }
			set
			{
				// Unsubscribing from the old container first means reassigning, even to the same
				// container, never leaves a handler attached twice.
				detach();
				m_mainContainer = value;
				if (m_mainContainer != null)
				{
					// A page switch inside the mode shows as ActionsChanged.
					m_mainContainer.ModeChanged += mainContainer_ModeChanged;
					m_mainContainer.ActionsChanged += mainContainer_ModeChanged;
				}
				// Also runs for null, clearing the header to empty text and no image.
				ResetData();
			}
		}

		/// <summary>
		/// Reads the caption, description and image of the container's mode again.
		/// </summary>
		public void ResetData()
		{
			if (m_mainContainer != null)
			{
				m_caption = m_mainContainer.ModeCaption;
				m_description = m_mainContainer.ModeDescription;
				m_imageIndex = m_mainContainer.ModeImageIndex;
			}
			else
			{
				m_caption = string.Empty;
				m_description = string.Empty;
				m_imageIndex = -1;
			}
			// OnPaint reads only the cached fields, so a repaint is needed for the new values to
			// show.
			Invalidate();
		}

		private void detach()
		{
			if (m_mainContainer == null)
				return;
			m_mainContainer.ModeChanged -= mainContainer_ModeChanged;
			m_mainContainer.ActionsChanged -= mainContainer_ModeChanged;
		}

		private void mainContainer_ModeChanged(object sender, EventArgs e)
		{
			ResetData();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			Rectangle r = ClientRectangle;
			// In the designer Settings.Images is not read, so neither the background nor the mode
			// image is drawn.
			ImagesContainer images = DesignMode ? null : Settings.Images;
			if (images != null && images.HeaderBackground != null)
				g.DrawImage(images.HeaderBackground, r);

			int x = 8;
			// An index of -1 or one past the list draws no image and leaves the text at x = 8.
			if (images != null && m_imageIndex >= 0 && m_imageIndex < images.Modes.Images.Count)
			{
				Image image = images.Modes.Images[m_imageIndex];
				g.DrawImage(image, x, (r.Height - image.Height) / 2, image.Width, image.Height);
				// With a 32-pixel image the text starts at 8 + 32 + 8 = 48.
				x += image.Width + 8;
			}
			using (Font bold = new Font(Font.FontFamily, Font.Size + 2, FontStyle.Bold))
			{
				int captionHeight = TextRenderer.MeasureText(g, "Wg", bold).Height;
				// The caption and description block is centred vertically; with height 48, caption
				// 19 and font 13, top = (48 - 19 - 13) / 2 = 8, and it never drops below 2.
				int top = Math.Max(2, (r.Height - captionHeight - Font.Height) / 2);
				TextRenderer.DrawText(g, m_caption, bold, new Rectangle(x, top, r.Width - x - 4, captionHeight), ForeColor,
					TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
				TextRenderer.DrawText(g, m_description, Font, new Rectangle(x, top + captionHeight, r.Width - x - 4, Font.Height), ForeColor,
					TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
			}
			// Bottom is exclusive, so Bottom - 1 is the last visible pixel row.
			g.DrawLine(SystemPens.ControlDark, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				detach();
			base.Dispose(disposing);
		}
	}
}

using System.Drawing;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Components
{
	/// <summary>
	/// Tab control with flat, owner-drawn tabs: the selected tab takes the page colour, the
	/// others the control colour, each with its image from ImageList.
	/// </summary>
	public class FlatTabControl : TabControl
	{
		public FlatTabControl()
		{
			DrawMode = TabDrawMode.OwnerDrawFixed;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			if (e.Index < 0 || e.Index >= TabPages.Count)
				return;
			TabPage page = TabPages[e.Index];
			bool selected = (e.Index == SelectedIndex);
			Rectangle r = e.Bounds;
			using (SolidBrush back = new SolidBrush(selected ? SystemColors.Window : SystemColors.Control))
				e.Graphics.FillRectangle(back, r);

			int x = r.X + 3;
			int imageIndex = page.ImageIndex;
			if (imageIndex < 0 && ImageList != null && !string.IsNullOrEmpty(page.ImageKey))
				imageIndex = ImageList.Images.IndexOfKey(page.ImageKey);
			if (ImageList != null && imageIndex >= 0 && imageIndex < ImageList.Images.Count)
			{
				Image image = ImageList.Images[imageIndex];
				e.Graphics.DrawImage(image, x, r.Y + (r.Height - image.Height) / 2, image.Width, image.Height);
				x += image.Width + 2;
			}
			Rectangle text = new Rectangle(x, r.Y, r.Right - x, r.Height);
			TextRenderer.DrawText(e.Graphics, page.Text, Font, text, SystemColors.ControlText,
				TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
			if (selected)
				e.Graphics.DrawLine(SystemPens.Highlight, r.Left, r.Top, r.Right - 1, r.Top);
		}
	}
}

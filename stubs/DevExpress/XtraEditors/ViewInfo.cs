// Stand-in for the DevExpress library (namespace DevExpress.XtraEditors.ViewInfo), written from the program's use of it.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.ViewInfo
{
	/// <summary>Draws a value the way an editor with the given settings shows it, inside a cell.</summary>
	public static class EditorCellPainter
	{
		/// <summary>Width of an editor button drawn in a cell.</summary>
		public const int ButtonWidth = 18;

		/// <summary>
		/// Draws <paramref name="value"/> (as <paramref name="text"/>) in <paramref name="bounds"/>;
		/// <paramref name="showButtons"/> draws a button editor's buttons at the right.
		/// </summary>
		public static void Draw(GraphicsCache cache, RepositoryItem item, object value, string text, AppearanceObject appearance, Rectangle bounds, bool showButtons)
		{
			Rectangle r = bounds;
			Graphics g = cache.Graphics;

			RepositoryItemCheckEdit check = item as RepositoryItemCheckEdit;
			if (check != null)
			{
				drawCheck(g, check, value, bounds);
				return;
			}

			RepositoryItemButtonEdit buttonEdit = item as RepositoryItemButtonEdit;
			if (buttonEdit != null && showButtons)
			{
				for (int i = buttonEdit.Buttons.Count - 1; i >= 0; i--)
				{
					EditorButton b = buttonEdit.Buttons[i];
					if (!b.Visible || r.Width < ButtonWidth) continue;
					Rectangle br = new Rectangle(r.Right - ButtonWidth, r.Y, ButtonWidth, r.Height);
					ControlPaint.DrawButton(g, br, buttonEdit.ReadOnly ? ButtonState.Inactive : ButtonState.Normal);
					using (StringFormat f = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
						g.DrawString(b.Symbol, SystemFonts.DefaultFont, cache.GetSolidBrush(SystemColors.ControlText), br, f);
					r.Width -= ButtonWidth;
				}
				if (buttonEdit.TextEditStyle == TextEditStyles.HideTextEditor) return;
			}

			RepositoryItemImageComboBox imageCombo = item as RepositoryItemImageComboBox;
			if (imageCombo != null)
			{
				Image image = imageCombo.GetImage(value);
				if (image != null)
				{
					if (imageCombo.GlyphAlignment == HorzAlignment.Center)
					{
						g.DrawImage(image, r.X + (r.Width - image.Width) / 2, r.Y + (r.Height - image.Height) / 2, image.Width, image.Height);
						return;
					}
					g.DrawImage(image, r.X + 1, r.Y + (r.Height - image.Height) / 2, image.Width, image.Height);
					r.X += image.Width + 3;
					r.Width -= image.Width + 3;
				}
			}

			r.Inflate(-2, 0);
			if (r.Width > 0 && !string.IsNullOrEmpty(text)) appearance.DrawString(cache, text, r);
		}

		private static void drawCheck(Graphics g, RepositoryItemCheckEdit check, object value, Rectangle bounds)
		{
			bool? state = null;
			if (value is bool) state = (bool)value;
			else if (value != null && !(value is DBNull))
			{
				bool parsed;
				if (bool.TryParse(value.ToString(), out parsed)) state = parsed;
			}
			if (state == null && check.NullStyle == StyleIndeterminate.Unchecked) state = false;

			if (check.CheckStyle == CheckStyles.UserDefined)
			{
				Image image = state == true ? check.PictureChecked : state == false ? check.PictureUnchecked : check.PictureGrayed;
				if (image != null)
					g.DrawImage(image, bounds.X + (bounds.Width - image.Width) / 2, bounds.Y + (bounds.Height - image.Height) / 2, image.Width, image.Height);
				return;
			}
			if (state == null && check.NullStyle == StyleIndeterminate.Inactive) return;
			int size = Math.Min(13, Math.Min(bounds.Width, bounds.Height));
			Rectangle box = new Rectangle(bounds.X + (bounds.Width - size) / 2, bounds.Y + (bounds.Height - size) / 2, size, size);
			ButtonState bs = state == true ? ButtonState.Checked : state == false ? ButtonState.Normal : ButtonState.Checked | ButtonState.Inactive;
			ControlPaint.DrawCheckBox(g, box, bs | ButtonState.Flat);
		}
	}
}

/*
 * Every change of text, font, size or AutoHeight goes through fitHeight, which measures the
 * wrapped text at the current width and sets the height to match, padding included.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Components
{
	/// <summary>
	/// Label that wraps its text at its width and, with AutoHeight, fits its height to the text.
	/// </summary>
	public class ExtensionLabel : Label
	{
		private bool m_autoHeight = false;

		[DefaultValue(false)]
		public bool AutoHeight
		{
			get { return m_autoHeight; }
			set { m_autoHeight = value; fitHeight(); }
		}

		private void fitHeight()
		{
			// With no width yet, for example before layout, there is nothing to measure.
			if (!m_autoHeight || Width <= 0)
				return;
			int width = Width - Padding.Horizontal;
			// The height limit is unbounded so only the width wraps the text; Math.Max keeps the
			// proposed width positive when the padding exceeds the width.
			Size size = TextRenderer.MeasureText(Text, Font, new Size(Math.Max(width, 1), int.MaxValue),
				TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl);
			int height = size.Height + Padding.Vertical;
			// Setting Height raises OnSizeChanged and calls fitHeight again; this check ends that
			// second pass.
			if (Height != height)
				Height = height;
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			fitHeight();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			fitHeight();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			fitHeight();
		}
	}
}

// Stand-in for the DevExpress library (namespace DevExpress.Utils), written from the program's use of it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using DevExpress.Utils.Drawing;

namespace DevExpress.Utils
{
	/// <summary>Which settings of an appearance are in force; setting a value switches its flag on.</summary>
	public class AppearanceOptions
	{
		public bool UseBackColor { get; set; }
		public bool UseForeColor { get; set; }
		public bool UseBorderColor { get; set; }
		public bool UseFont { get; set; }
		public bool UseTextOptions { get; set; }
	}

	public class TextOptions
	{
		public HorzAlignment HAlignment { get; set; }
		public VertAlignment VAlignment { get; set; }
		public Trimming Trimming { get; set; }
	}

	/// <summary>
	/// Colours, font and text layout of one painted element. The values set here override the
	/// element's defaults; an unset value (empty colour, null font) leaves the default in force.
	/// </summary>
	public class AppearanceObject
	{
		private Color m_backColor = Color.Empty;
		private Color m_backColor2 = Color.Empty;
		private Color m_foreColor = Color.Empty;
		private Color m_borderColor = Color.Empty;
		private Font m_font = null;
		private LinearGradientMode m_gradientMode = LinearGradientMode.Horizontal;
		private readonly AppearanceOptions m_options = new AppearanceOptions();
		private readonly TextOptions m_textOptions = new TextOptions();

		public Color BackColor
		{
			get { return m_backColor; }
			set { m_backColor = value; m_options.UseBackColor = !value.IsEmpty; }
		}

		public Color BackColor2
		{
			get { return m_backColor2; }
			set { m_backColor2 = value; }
		}

		public Color ForeColor
		{
			get { return m_foreColor; }
			set { m_foreColor = value; m_options.UseForeColor = !value.IsEmpty; }
		}

		public Color BorderColor
		{
			get { return m_borderColor; }
			set { m_borderColor = value; m_options.UseBorderColor = !value.IsEmpty; }
		}

		public Font Font
		{
			get { return m_font ?? System.Windows.Forms.Control.DefaultFont; }
			set { m_font = value; m_options.UseFont = value != null; }
		}

		public LinearGradientMode GradientMode
		{
			get { return m_gradientMode; }
			set { m_gradientMode = value; }
		}

		public AppearanceOptions Options
		{
			get { return m_options; }
		}

		public TextOptions TextOptions
		{
			get { return m_textOptions; }
		}

		/// <summary>Copies the settings in force here over <paramref name="target"/>.</summary>
		public void ApplyTo(AppearanceObject target)
		{
			if (m_options.UseBackColor) { target.BackColor = m_backColor; target.BackColor2 = m_backColor2; target.GradientMode = m_gradientMode; }
			if (m_options.UseForeColor) target.ForeColor = m_foreColor;
			if (m_options.UseBorderColor) target.BorderColor = m_borderColor;
			if (m_options.UseFont) target.Font = m_font;
			if (m_options.UseTextOptions)
			{
				target.TextOptions.HAlignment = m_textOptions.HAlignment;
				target.TextOptions.VAlignment = m_textOptions.VAlignment;
				target.TextOptions.Trimming = m_textOptions.Trimming;
				target.Options.UseTextOptions = true;
			}
		}

		public Brush GetBackBrush(GraphicsCache cache)
		{
			return cache.GetSolidBrush(m_backColor.IsEmpty ? SystemColors.Window : m_backColor);
		}

		public Brush GetForeBrush(GraphicsCache cache)
		{
			return cache.GetSolidBrush(m_foreColor.IsEmpty ? SystemColors.WindowText : m_foreColor);
		}

		public Pen GetForePen(GraphicsCache cache)
		{
			return cache.GetPen(m_foreColor.IsEmpty ? SystemColors.ControlDark : m_foreColor);
		}

		public void DrawBackground(GraphicsCache cache, Rectangle bounds)
		{
			if (bounds.Width <= 0 || bounds.Height <= 0) return;
			if (!m_backColor2.IsEmpty && !m_backColor.IsEmpty)
			{
				using (LinearGradientBrush brush = new LinearGradientBrush(bounds, m_backColor, m_backColor2, m_gradientMode))
					cache.Graphics.FillRectangle(brush, bounds);
			}
			else
				cache.Graphics.FillRectangle(GetBackBrush(cache), bounds);
		}

		/// <summary>String layout from the text options (alignment, trimming), no wrapping.</summary>
		public StringFormat GetStringFormat()
		{
			StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
			format.Alignment = toAlignment(m_textOptions.HAlignment, StringAlignment.Near);
			format.LineAlignment = toLineAlignment(m_textOptions.VAlignment);
			switch (m_textOptions.Trimming)
			{
				case Trimming.None: format.Trimming = StringTrimming.None; break;
				case Trimming.Character: format.Trimming = StringTrimming.Character; break;
				case Trimming.Word: format.Trimming = StringTrimming.Word; break;
				case Trimming.EllipsisWord: format.Trimming = StringTrimming.EllipsisWord; break;
				case Trimming.EllipsisPath: format.Trimming = StringTrimming.EllipsisPath; break;
				default: format.Trimming = StringTrimming.EllipsisCharacter; break;
			}
			return format;
		}

		public void DrawString(GraphicsCache cache, string text, Rectangle bounds)
		{
			using (StringFormat format = GetStringFormat())
				DrawString(cache, text, bounds, format);
		}

		public void DrawString(GraphicsCache cache, string text, Rectangle bounds, StringFormat format)
		{
			cache.Graphics.DrawString(text, Font, GetForeBrush(cache), bounds, format);
		}

		private static StringAlignment toAlignment(HorzAlignment a, StringAlignment def)
		{
			switch (a)
			{
				case HorzAlignment.Near: return StringAlignment.Near;
				case HorzAlignment.Center: return StringAlignment.Center;
				case HorzAlignment.Far: return StringAlignment.Far;
				default: return def;
			}
		}

		private static StringAlignment toLineAlignment(VertAlignment a)
		{
			switch (a)
			{
				case VertAlignment.Top: return StringAlignment.Near;
				case VertAlignment.Bottom: return StringAlignment.Far;
				default: return StringAlignment.Center;
			}
		}
	}

	/// <summary>Appearance of a column's cells or header.</summary>
	public class AppearanceObjectEx : AppearanceObject
	{
		public HorzAlignment HAlignment
		{
			get { return TextOptions.HAlignment; }
			set { TextOptions.HAlignment = value; Options.UseTextOptions = true; }
		}
	}

	/// <summary>Display format of a value: a .NET format string applied by type.</summary>
	public class FormatInfo
	{
		public string FormatString { get; set; } = "";
		public FormatType FormatType { get; set; }

		public string GetDisplayText(object value)
		{
			if (value == null || value is DBNull) return "";
			IFormattable formattable = value as IFormattable;
			if (FormatType != FormatType.None && !string.IsNullOrEmpty(FormatString) && formattable != null)
			{
				string format = FormatString;
				// "{0:...}" composite formats as well as plain ones
				if (format.IndexOf('{') >= 0) return string.Format(format, value);
				return formattable.ToString(format, null);
			}
			return value.ToString();
		}
	}

	/// <summary>Named appearances of a view or control that can be walked in turn.</summary>
	public abstract class BaseAppearanceCollection : IEnumerable<AppearanceObject>
	{
		private readonly List<AppearanceObject> m_list = new List<AppearanceObject>();

		protected AppearanceObject Create()
		{
			AppearanceObject a = new AppearanceObject();
			m_list.Add(a);
			return a;
		}

		public IEnumerator<AppearanceObject> GetEnumerator()
		{
			return m_list.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_list.GetEnumerator();
		}
	}
}

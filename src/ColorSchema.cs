/*
 * Supplies the fixed colors, brushes and fonts used for drawing. Color properties build their
 * value on every read, and since Color is a struct nothing is cached. The two back-brush getters
 * return a new brush on each call, while the fore-brush getters hand out shared system brushes.
 * The four fonts are created lazily on first read and cached in fields, so every later read of a
 * property returns the same Font instance.
 */
using System;
using System.Drawing;

namespace Quest.LogReader.SqlServer
{
    public class ColorSchema
    {
        /// <summary>
        /// Font caches stay null until the matching property is first read; after that, each
        /// property returns the stored instance.
        /// </summary>
        private Font m_fontDefault;
        private Font m_fontBold;
        private Font m_fontLarge;
        private Font m_fontSmall;

        public ColorSchema()
        {
        }

        /// <summary>
        /// Builds a new vertical gradient over rect, running from TitleInactiveBackColor at the top
        /// edge to TitleInactiveBackColor2 at the bottom. Each call allocates a fresh brush that
        /// belongs to the caller.
        /// </summary>
        public Brush GetTitleInactiveBackBrush(Rectangle rect)
        {
            return new System.Drawing.Drawing2D.LinearGradientBrush(rect, this.TitleInactiveBackColor, this.TitleInactiveBackColor2, this.TitleInactiveGradientMode);
        }

        /// <summary>
        /// Returns the shared system brush rather than a new instance, unlike the back-brush
        /// getters.
        /// </summary>
        public Brush GetTitleInactiveForeBrush()
        {
            return SystemBrushes.ControlText;
        }

        /// <summary>
        /// The rect argument is ignored and a new solid brush is returned. TitleActiveBackColor2
        /// and TitleActiveGradientMode are not used here.
        /// </summary>
        public Brush GetTitleActiveBackBrush(Rectangle rect)
        {
            return new SolidBrush(this.TitleActiveBackColor);
        }

        public Brush GetTitleActiveForeBrush()
        {
            return SystemBrushes.HighlightText;
        }

        public Color BoxColor
        {
            get { return Color.FromArgb(173, 219, 255); }
        }

        public Color LegendaBackColor
        {
            get { return Color.FromArgb(232, 242, 251); }
        }

        public Color SubHeaderForeColor
        {
            get { return Color.Black; }
        }

        public Color BaseColorScheme
        {
            get { return Color.FromArgb(137, 182, 224); }
        }

        public Color BorderColor
        {
            get { return Color.FromKnownColor(KnownColor.GrayText); }
        }

        public Color TitleInactiveBackColor
        {
            get { return Color.FromArgb(219, 239, 254); }
        }

        public Color TitleInactiveBackColor2
        {
            get { return Color.FromArgb(162, 214, 254); }
        }

        public System.Drawing.Drawing2D.LinearGradientMode TitleInactiveGradientMode
        {
            get { return System.Drawing.Drawing2D.LinearGradientMode.Vertical; }
        }

        public Color TitleInactiveForeColor
        {
            get { return Color.FromKnownColor(KnownColor.ControlText); }
        }

        public Color TitleActiveBackColor
        {
              get { return Color.FromArgb(158, 183, 215); }
        }

        /// <summary>
        /// Mirrors TitleActiveBackColor, so a gradient built from the active pair would come out
        /// flat.
        /// </summary>
        public Color TitleActiveBackColor2
        {
              get { return TitleActiveBackColor; }
        }

        public System.Drawing.Drawing2D.LinearGradientMode TitleActiveGradientMode
        {
            get { return System.Drawing.Drawing2D.LinearGradientMode.Vertical; }
        }

        public Color TitleActiveForeColor
        {
            get { return Color.FromKnownColor(KnownColor.HighlightText); }
        }

        /// <summary>
        /// Reuses the inactive title background so that the highlighted grid row matches inactive
        /// title bars.
        /// </summary>
        public Color GridActiveRowBackColor
        {
            get { return TitleInactiveBackColor; }
        }

        public Color GridActiveRowForeColor
        {
            get { return Color.Black; }
        }

        public Color HorizontLineBackColor
        {
            get { return Color.Black; }
        }

        public Color VerticalLineBackColor
        {
            get { return Color.Red; }
        }

        public Color BackColor
        {
            get { return Color.Brown; }
        }

        // Серии на диаграммах
        public Color ChartSerieColor1
        {
            get { return Color.Black; }
        }
        
        public Color ChartSerieColor2
        {
            get { return Color.FromArgb(246, 000, 000); }
        }
        
        public Color ChartSerieColor3
        {
            get { return Color.FromArgb(000, 160, 246); }
        }
        
        public Color ChartSerieColor4
        {
            get { return Color.FromArgb(250, 253, 105); }
        }
        
        public Color ChartSerieColor5
        {
            get { return Color.FromArgb(123, 224, 000); }
        }

        // Шрифты
        public Font FontDefault
        {
            get
            {
                if (m_fontDefault == null)
                {
                    // Tahoma 8.25 pt regular, measured in points. The trailing byte is the GDI
                    // character set passed to the Font constructor.
                    m_fontDefault = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(204)));
                }
                return m_fontDefault;
            }
        }

        public Font FontBold
        {
            get
            {
                if (m_fontBold == null)
                {
                    // Derived from FontDefault, so reading FontBold first also creates and caches
                    // the default font; the bold font keeps its family and size.
                    m_fontBold = new Font(FontDefault, FontStyle.Bold);
                }
                return m_fontBold;
            }
        }

        public Font FontLarge
        {
            get
            {
                if (m_fontLarge == null)
                {
                    // Built on its own rather than from FontDefault, and already bold at 11.25 pt.
                    m_fontLarge = new Font("Tahoma", 11.25f, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(204)));
                }
                return m_fontLarge;
            }
        }

        public Font FontSmall
        {
            get
            {
                if (m_fontSmall == null)
                {
                    // Built independently at 6.5 pt regular, using the same family and character
                    // set as the default font.
                    m_fontSmall = new Font("Tahoma", 6.5f, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(204)));
                }
                return m_fontSmall;
            }
        }
    }
}

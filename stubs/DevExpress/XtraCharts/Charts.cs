// Stand-in for the DevExpress library (namespace DevExpress.XtraCharts), written from the program's use of it.
// The chart draws its first series as a tilted pie with a legend, using System.Drawing.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace DevExpress.XtraCharts
{
	public enum LegendAlignmentHorizontal { Left, Center, Right }

	public enum LegendAlignmentVertical { Top, Center, Bottom }

	public enum LegendDirection { TopToBottom, LeftToRight }

	/// <summary>What the text of a point shows.</summary>
	public enum PointView { Argument, Values, ArgumentAndValues }

	public delegate void CustomDrawSeriesPointEventHandler(object sender, CustomDrawSeriesPointEventArgs e);

	public class SeriesDrawOptions
	{
		public Color Color { get; set; }
	}

	/// <summary>Raised for each point before it is drawn; the colour chosen is used for its slice and legend marker.</summary>
	public class CustomDrawSeriesPointEventArgs : EventArgs
	{
		public CustomDrawSeriesPointEventArgs(SeriesPoint point, SeriesDrawOptions options)
		{
			SeriesPoint = point;
			SeriesDrawOptions = options;
		}

		public SeriesPoint SeriesPoint { get; private set; }
		public SeriesDrawOptions SeriesDrawOptions { get; private set; }
	}

	public class RectangularBorder
	{
		public RectangularBorder()
		{
			Visible = true;
		}

		public bool Visible { get; set; }
	}

	public class Legend
	{
		public Legend()
		{
			BackColor = Color.White;
			AlignmentHorizontal = LegendAlignmentHorizontal.Right;
		}

		public Color BackColor { get; set; }
		public LegendAlignmentHorizontal AlignmentHorizontal { get; set; }
		public LegendAlignmentVertical AlignmentVertical { get; set; }
		public LegendDirection Direction { get; set; }
	}

	/// <summary>The diagram of a 3D pie. Its rotation matrix (16 numbers, row by row) sets how far the pie is tilted.</summary>
	public class SimpleDiagram3D : ISupportInitialize
	{
		public string RotationMatrixSerializable { get; set; }

		/// <summary>The cosine of the tilt: the height of the pie's top as a part of its width.</summary>
		internal float Flatness
		{
			get
			{
				string[] parts = (RotationMatrixSerializable ?? string.Empty).Split(';');
				double m11;
				// Only the sixth of the sixteen entries is read, as an absolute value clamped to
				// between 0.1 and 1, and a string without exactly sixteen parts or with an
				// unparsable entry gives 1, a pie seen flat-on. DevExpress applies the whole
				// matrix as the 3D rotation of the diagram.
				if (parts.Length == 16 && double.TryParse(parts[5], NumberStyles.Float, CultureInfo.InvariantCulture, out m11))
					return (float)Math.Max(0.1, Math.Min(1.0, Math.Abs(m11)));
				return 1f;
			}
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}

	public class Pie3DSeriesView : ISupportInitialize
	{
		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}

	/// <summary>The text of each point drawn on its slice when Visible.</summary>
	public class Pie3DSeriesLabel : ISupportInitialize
	{
		public Pie3DSeriesLabel()
		{
			Visible = true;
		}

		public string HiddenSerializableString { get; set; }
		public bool Visible { get; set; }

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}

	public class PercentOptions
	{
		public bool ValueAsPercent { get; set; }
	}

	public class NumericOptions
	{
		public NumericOptions()
		{
			Precision = 2;
		}

		public int Precision { get; set; }
	}

	/// <summary>How the text of a point (on its label and in the legend) is made.</summary>
	public class PiePointOptions
	{
		private readonly PercentOptions m_percentOptions = new PercentOptions();
		private readonly NumericOptions m_valueNumericOptions = new NumericOptions();

		public PiePointOptions()
		{
			PointView = PointView.Argument;
		}

		public string HiddenSerializableString { get; set; }
		public PointView PointView { get; set; }

		public PercentOptions PercentOptions
		{
			get { return m_percentOptions; }
		}

		public NumericOptions ValueNumericOptions
		{
			get { return m_valueNumericOptions; }
		}

		internal string GetText(SeriesPoint point, double total)
		{
			double value = point.Values.Length > 0 ? point.Values[0] : 0;
			string number = m_percentOptions.ValueAsPercent
				? (total == 0 ? 0 : value / total).ToString("P" + m_valueNumericOptions.Precision)
				: value.ToString("N" + m_valueNumericOptions.Precision);
			switch (PointView)
			{
				case PointView.Values:
					return number;
				case PointView.ArgumentAndValues:
					return point.Argument + ": " + number;
				default:
					return point.Argument;
			}
		}
	}

	public class SeriesPoint
	{
		public SeriesPoint(string argument, double[] values)
		{
			Argument = argument;
			Values = values;
		}

		public SeriesPoint(string argument, object[] values)
			: this(argument, Array.ConvertAll(values, v => Convert.ToDouble(v, CultureInfo.InvariantCulture)))
		{
		}

		public string Argument { get; set; }

		/// <summary>The values; a pie uses the first. Writes show after Points.EndUpdate or the next repaint.</summary>
		public double[] Values { get; private set; }
	}

	/// <summary>The points of a series; each change repaints the chart unless inside BeginUpdate/EndUpdate.</summary>
	public class SeriesPointCollection : Collection<SeriesPoint>
	{
		private readonly Series m_series;
		private int m_lockCount;

		internal SeriesPointCollection(Series series)
		{
			m_series = series;
		}

		public void AddRange(SeriesPoint[] points)
		{
			BeginUpdate();
			try
			{
				foreach (SeriesPoint point in points)
					Add(point);
			}
			finally
			{
				EndUpdate();
			}
		}

		public void BeginUpdate()
		{
			m_lockCount++;
		}

		public void EndUpdate()
		{
			m_lockCount--;
			changed();
		}

		protected override void InsertItem(int index, SeriesPoint item)
		{
			base.InsertItem(index, item);
			changed();
		}

		protected override void SetItem(int index, SeriesPoint item)
		{
			base.SetItem(index, item);
			changed();
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			changed();
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			changed();
		}

		private void changed()
		{
			if (m_lockCount == 0 && m_series.Chart != null)
				m_series.Chart.Invalidate();
		}
	}

	public class Series : ISupportInitialize
	{
		private readonly SeriesPointCollection m_points;

		public Series()
		{
			m_points = new SeriesPointCollection(this);
			Label = new Pie3DSeriesLabel();
			PointOptions = new PiePointOptions();
			View = new Pie3DSeriesView();
		}

		public string Name { get; set; }
		public Pie3DSeriesLabel Label { get; set; }
		public PiePointOptions PointOptions { get; set; }
		public string PointOptionsTypeName { get; set; }
		public Pie3DSeriesView View { get; set; }

		public SeriesPointCollection Points
		{
			get { return m_points; }
		}

		internal ChartControl Chart { get; set; }

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}

	public class SeriesCollection : Collection<Series>
	{
		private readonly ChartControl m_chart;

		internal SeriesCollection(ChartControl chart)
		{
			m_chart = chart;
		}

		/// <summary>The series of that name, or null.</summary>
		public Series this[string name]
		{
			get
			{
				foreach (Series series in this)
				{
					if (series.Name == name)
						return series;
				}
				return null;
			}
		}

		public void AddRange(Series[] series)
		{
			foreach (Series item in series)
				Add(item);
		}

		protected override void InsertItem(int index, Series item)
		{
			base.InsertItem(index, item);
			item.Chart = m_chart;
			m_chart.Invalidate();
		}

		protected override void RemoveItem(int index)
		{
			this[index].Chart = null;
			base.RemoveItem(index);
			m_chart.Invalidate();
		}

		protected override void ClearItems()
		{
			foreach (Series item in this)
				item.Chart = null;
			base.ClearItems();
			m_chart.Invalidate();
		}
	}

	/// <summary>
	/// Draws the first series that has points as a pie, seen from above at the diagram's tilt and
	/// given some depth, with a legend of the points' texts.
	/// </summary>
	public class ChartControl : Control, ISupportInitialize
	{
		private static readonly Color[] s_palette = new Color[] {
			Color.FromArgb(79, 129, 189), Color.FromArgb(192, 80, 77), Color.FromArgb(155, 187, 89),
			Color.FromArgb(128, 100, 162), Color.FromArgb(75, 172, 198), Color.FromArgb(247, 150, 70) };

		private readonly SeriesCollection m_series;
		private readonly RectangularBorder m_border = new RectangularBorder();
		private readonly Legend m_legend = new Legend();
		private readonly Series m_seriesTemplate = new Series();
		private SimpleDiagram3D m_diagram = new SimpleDiagram3D();

		public ChartControl()
		{
			m_series = new SeriesCollection(this);
			BackColor = Color.White;
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		public event CustomDrawSeriesPointEventHandler CustomDrawSeriesPoint;

		public RectangularBorder Border
		{
			get { return m_border; }
		}

		public Legend Legend
		{
			get { return m_legend; }
		}

		public SeriesCollection Series
		{
			get { return m_series; }
		}

		/// <summary>The settings for series made from bound data; kept, this chart has no bound data.</summary>
		public Series SeriesTemplate
		{
			get { return m_seriesTemplate; }
		}

		public SimpleDiagram3D Diagram
		{
			get { return m_diagram; }
			set { m_diagram = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.Clear(BackColor);
			if (m_border.Visible)
				g.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);

			// Only the first series that has any points is drawn, and any later series are
			// ignored. DevExpress draws each pie series of the diagram as a pie of its own.
			Series series = null;
			foreach (Series item in m_series)
			{
				if (item.Points.Count > 0)
				{
					series = item;
					break;
				}
			}
			if (series == null)
				return;

			int count = series.Points.Count;
			Color[] colors = new Color[count];
			string[] texts = new string[count];
			double total = 0;
			foreach (SeriesPoint point in series.Points)
				total += Math.Max(0, point.Values.Length > 0 ? point.Values[0] : 0);
			for (int i = 0; i < count; i++)
			{
				SeriesDrawOptions options = new SeriesDrawOptions();
				options.Color = s_palette[i % s_palette.Length];
				if (CustomDrawSeriesPoint != null)
					CustomDrawSeriesPoint(this, new CustomDrawSeriesPointEventArgs(series.Points[i], options));
				colors[i] = options.Color;
				texts[i] = series.PointOptions.GetText(series.Points[i], total);
			}

			Rectangle area = Rectangle.Inflate(ClientRectangle, -8, -8);
			area = drawLegend(g, area, colors, texts);
			drawPie(g, area, series, colors, total);
		}

		/// <summary>Draws the legend at its alignment and returns the area left for the pie.</summary>
		private Rectangle drawLegend(Graphics g, Rectangle area, Color[] colors, string[] texts)
		{
			const int marker = 10, gap = 6;
			Size[] sizes = new Size[texts.Length];
			int width = 0, height = 0;
			for (int i = 0; i < texts.Length; i++)
			{
				Size text = Size.Ceiling(g.MeasureString(texts[i], Font));
				sizes[i] = new Size(marker + gap / 2 + text.Width, Math.Max(marker, text.Height));
				if (m_legend.Direction == LegendDirection.LeftToRight)
				{
					width += sizes[i].Width + (i > 0 ? gap : 0);
					height = Math.Max(height, sizes[i].Height);
				}
				else
				{
					width = Math.Max(width, sizes[i].Width);
					height += sizes[i].Height + (i > 0 ? gap / 2 : 0);
				}
			}
			Rectangle box = new Rectangle(0, 0, Math.Min(width + 2 * gap, area.Width), Math.Min(height + 2 * gap, area.Height));
			switch (m_legend.AlignmentHorizontal)
			{
				case LegendAlignmentHorizontal.Left: box.X = area.Left; break;
				case LegendAlignmentHorizontal.Center: box.X = area.Left + (area.Width - box.Width) / 2; break;
				default: box.X = area.Right - box.Width; break;
			}
			switch (m_legend.AlignmentVertical)
			{
				case LegendAlignmentVertical.Bottom: box.Y = area.Bottom - box.Height; break;
				case LegendAlignmentVertical.Center: box.Y = area.Top + (area.Height - box.Height) / 2; break;
				default: box.Y = area.Top; break;
			}

			using (SolidBrush back = new SolidBrush(m_legend.BackColor))
				g.FillRectangle(back, box);
			g.DrawRectangle(SystemPens.ControlDark, box);
			Point at = new Point(box.Left + gap, box.Top + gap);
			using (SolidBrush fore = new SolidBrush(ForeColor))
			{
				for (int i = 0; i < texts.Length; i++)
				{
					using (SolidBrush brush = new SolidBrush(colors[i]))
						g.FillRectangle(brush, at.X, at.Y + (sizes[i].Height - marker) / 2, marker, marker);
					g.DrawString(texts[i], Font, fore, at.X + marker + gap / 2, at.Y);
					if (m_legend.Direction == LegendDirection.LeftToRight)
						at.X += sizes[i].Width + gap;
					else
						at.Y += sizes[i].Height + gap / 2;
				}
			}

			// A legend at the top or bottom takes its height from the pie, one at a side its width.
			if (m_legend.AlignmentVertical != LegendAlignmentVertical.Center && m_legend.Direction == LegendDirection.LeftToRight)
			{
				area.Height -= box.Height + gap;
				if (m_legend.AlignmentVertical == LegendAlignmentVertical.Top)
					area.Y += box.Height + gap;
			}
			else if (m_legend.AlignmentHorizontal != LegendAlignmentHorizontal.Center)
			{
				area.Width -= box.Width + gap;
				if (m_legend.AlignmentHorizontal == LegendAlignmentHorizontal.Left)
					area.X += box.Width + gap;
			}
			return area;
		}

		private void drawPie(Graphics g, Rectangle area, Series series, Color[] colors, double total)
		{
			float flatness = m_diagram == null ? 1f : m_diagram.Flatness;
			float depthPart = 0.12f * (float)Math.Sqrt(1 - flatness * flatness);
			float width = Math.Min(area.Width, area.Height / (flatness + depthPart));
			if (width < 4)
				return;
			float height = width * flatness;
			int depth = (int)(width * depthPart);
			RectangleF top = new RectangleF(area.Left + (area.Width - width) / 2, area.Top + (area.Height - height - depth) / 2, width, height);
			if (total <= 0)
			{
				g.DrawEllipse(SystemPens.ControlDark, top);
				return;
			}

			float[] starts = new float[colors.Length];
			float[] sweeps = new float[colors.Length];
			float angle = -90;
			for (int i = 0; i < colors.Length; i++)
			{
				double value = series.Points[i].Values.Length > 0 ? series.Points[i].Values[0] : 0;
				starts[i] = angle;
				sweeps[i] = (float)(360 * Math.Max(0, value) / total);
				angle += sweeps[i];
			}
			// The sides: the slices drawn darker from the bottom of the depth up to the top face.
			for (int y = depth; y > 0; y--)
			{
				for (int i = 0; i < colors.Length; i++)
				{
					if (sweeps[i] <= 0)
						continue;
					using (SolidBrush brush = new SolidBrush(ControlPaint.Dark(colors[i], 0.1f)))
						g.FillPie(brush, top.X, top.Y + y, top.Width, top.Height, starts[i], sweeps[i]);
				}
			}
			for (int i = 0; i < colors.Length; i++)
			{
				if (sweeps[i] <= 0)
					continue;
				using (SolidBrush brush = new SolidBrush(colors[i]))
					g.FillPie(brush, top.X, top.Y, top.Width, top.Height, starts[i], sweeps[i]);
				g.DrawPie(Pens.White, top.X, top.Y, top.Width, top.Height, starts[i], sweeps[i]);
			}

			if (series.Label == null || !series.Label.Visible)
				return;
			using (SolidBrush fore = new SolidBrush(ForeColor))
			{
				for (int i = 0; i < colors.Length; i++)
				{
					if (sweeps[i] <= 0)
						continue;
					double middle = (starts[i] + sweeps[i] / 2) * Math.PI / 180;
					string text = series.PointOptions.GetText(series.Points[i], total);
					SizeF size = g.MeasureString(text, Font);
					float x = top.X + top.Width / 2 + (float)(Math.Cos(middle) * top.Width * 0.3) - size.Width / 2;
					float y = top.Y + top.Height / 2 + (float)(Math.Sin(middle) * top.Height * 0.3) - size.Height / 2;
					g.DrawString(text, Font, fore, x, y);
				}
			}
		}

		/// <summary>
		/// BeginInit and EndInit are empty here, so changes made between them still repaint the
		/// control at once. In DevExpress the pair holds back updates until EndInit.
		/// </summary>
		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}
}

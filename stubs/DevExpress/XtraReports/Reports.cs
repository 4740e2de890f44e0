// Stand-in for the DevExpress library (namespace DevExpress.XtraReports.UI), written from the program's use of it.
// A report lays its bands out in hundredths of an inch: the page header at the top of each page,
// the detail band once per data row (once when there is no data source), the report footer after
// the last row and the page footer at the bottom of each page. Labels, table cells, lines, page
// info and pictures become bricks of the printing system's document, which the preview shows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Native;

namespace DevExpress.XtraReports.UI
{
	public enum SummaryFunc { Count }

	/// <summary>None shows the bound value; Page counts the rows on the current page; Report counts all rows.</summary>
	public enum SummaryRunning { None, Page, Report }

	public delegate void DrawEventHandler(object sender, DrawEventArgs e);

	/// <summary>Raised after a control's brick is drawn, so a handler can paint over it.</summary>
	public class DrawEventArgs : EventArgs
	{
		public DrawEventArgs(VisualBrick brick, Graphics graphics, RectangleF bounds)
		{
			Brick = brick;
			UniGraphics = graphics;
			Bounds = bounds;
		}

		public VisualBrick Brick { get; private set; }
		public Graphics UniGraphics { get; private set; }
		public RectangleF Bounds { get; private set; }
	}

	/// <summary>
	/// As ParentStyleUsing: which properties a control takes from its parent (setting a property
	/// switches its flag off). As StyleUsing: which properties a style sets.
	/// </summary>
	public class StyleUsing
	{
		public StyleUsing()
		{
			UseBackColor = UseBorderColor = UseBorders = UseBorderWidth = UseFont = UseForeColor = true;
		}

		public bool UseBackColor { get; set; }
		public bool UseBorderColor { get; set; }
		public bool UseBorders { get; set; }
		public bool UseBorderWidth { get; set; }
		public bool UseFont { get; set; }
		public bool UseForeColor { get; set; }
	}

	/// <summary>A named style; a table applies the one named by OddStyleName to its odd rows.</summary>
	public class XRControlStyle
	{
		private readonly StyleUsing m_styleUsing = new StyleUsing();

		public string Name { get; set; }
		public Color BackColor { get; set; }

		public StyleUsing StyleUsing
		{
			get { return m_styleUsing; }
		}
	}

	/// <summary>Binds a property (only "Text" is supported) to a field of each data row.</summary>
	public class XRBinding
	{
		/// <summary>The data source is the report's; dataSource is not used.</summary>
		public XRBinding(string propertyName, object dataSource, string dataMember)
		{
			PropertyName = propertyName;
			DataMember = dataMember;
		}

		public string PropertyName { get; private set; }
		public string DataMember { get; private set; }

		/// <summary>A composite format such as "{0:dd/MM/yyyy}", or null for the plain value.</summary>
		public string FormatString { get; set; }

		internal object GetValue(object row)
		{
			if (row == null || string.IsNullOrEmpty(DataMember))
				return null;
			PropertyDescriptor property = TypeDescriptor.GetProperties(row).Find(DataMember, true);
			return property == null ? null : property.GetValue(row);
		}

		internal string Format(object value)
		{
			if (value == null || value is DBNull)
				return string.Empty;
			return string.IsNullOrEmpty(FormatString) ? Convert.ToString(value) : string.Format(FormatString, value);
		}
	}

	public class XRBindingCollection : Collection<XRBinding>
	{
		public void Add(string propertyName, object dataSource, string dataMember)
		{
			Add(new XRBinding(propertyName, dataSource, dataMember));
		}

		internal XRBinding this[string propertyName]
		{
			get
			{
				foreach (XRBinding binding in this)
				{
					if (binding.PropertyName == propertyName)
						return binding;
				}
				return null;
			}
		}
	}

	public class XRSummary
	{
		public SummaryFunc Func { get; set; }
		public SummaryRunning Running { get; set; }
	}

	/// <summary>Child controls of a band, rows of a table or cells of a row.</summary>
	public class XRControlCollection<T> : Collection<T> where T : XRControl
	{
		private readonly XRControl m_owner;

		internal XRControlCollection(XRControl owner)
		{
			m_owner = owner;
		}

		public void AddRange(T[] controls)
		{
			foreach (T control in controls)
				Add(control);
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			item.Parent = m_owner;
		}

		protected override void RemoveItem(int index)
		{
			this[index].Parent = null;
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			foreach (T item in this)
				item.Parent = null;
			base.ClearItems();
		}
	}

	/// <summary>The state of one document build, shared by the controls as they make their bricks.</summary>
	internal class ReportBuilder
	{
		public ReportBuilder(XtraReport report, Graphics graphics)
		{
			Report = report;
			Graphics = graphics;
		}

		public XtraReport Report { get; private set; }
		public Graphics Graphics { get; private set; }

		/// <summary>The size of wrapped text in hundredths of an inch; the graphics measures in pixels.</summary>
		public SizeF MeasureString(string text, Font font, float width)
		{
			float dpi = Graphics.DpiX;
			SizeF size = Graphics.MeasureString(text, font, new SizeF(width * dpi / 100f, float.MaxValue));
			return new SizeF(size.Width * 100f / dpi, size.Height * 100f / dpi);
		}
		public object Row { get; set; }
		public int RowIndex { get; set; }
		public int PageRowCount { get; set; }
		public int RowCount { get; set; }
	}

	public class XRControl : Component
	{
		private static readonly Font s_defaultFont = new Font("Times New Roman", 9.75f);
		private readonly StyleUsing m_parentStyleUsing = new StyleUsing();
		private Rectangle m_bounds = new Rectangle(0, 0, 100, 25);
		private Font m_font;
		private Color m_foreColor = Color.Black;
		private Color m_backColor = Color.Transparent;
		private BorderSide m_borders;
		private TextAlignment? m_textAlignment;

		public string Name { get; set; }

		public int Left
		{
			get { return m_bounds.X; }
			set { m_bounds.X = value; }
		}

		public int Top
		{
			get { return m_bounds.Y; }
			set { m_bounds.Y = value; }
		}

		public virtual int Width
		{
			get { return m_bounds.Width; }
			set { m_bounds.Width = value; }
		}

		public int Height
		{
			get { return m_bounds.Height; }
			set { m_bounds.Height = value; }
		}

		public Point Location
		{
			get { return m_bounds.Location; }
			set { m_bounds.Location = value; }
		}

		public Size Size
		{
			get { return new Size(Width, Height); }
			set { Width = value.Width; Height = value.Height; }
		}

		public StyleUsing ParentStyleUsing
		{
			get { return m_parentStyleUsing; }
		}

		public Font Font
		{
			get { return m_parentStyleUsing.UseFont && Parent != null ? Parent.Font : m_font ?? s_defaultFont; }
			set { m_font = value; m_parentStyleUsing.UseFont = false; }
		}

		public Color ForeColor
		{
			get { return m_parentStyleUsing.UseForeColor && Parent != null ? Parent.ForeColor : m_foreColor; }
			set { m_foreColor = value; m_parentStyleUsing.UseForeColor = false; }
		}

		public Color BackColor
		{
			get { return m_parentStyleUsing.UseBackColor && Parent != null ? Parent.BackColor : m_backColor; }
			set { m_backColor = value; m_parentStyleUsing.UseBackColor = false; }
		}

		public BorderSide Borders
		{
			get { return m_parentStyleUsing.UseBorders && Parent != null ? Parent.Borders : m_borders; }
			set { m_borders = value; m_parentStyleUsing.UseBorders = false; }
		}

		/// <summary>The control's own alignment, or its parent's when none was set.</summary>
		public TextAlignment TextAlignment
		{
			get { return m_textAlignment ?? (Parent != null ? Parent.TextAlignment : TextAlignment.TopLeft); }
			set { m_textAlignment = value; }
		}

		internal XRControl Parent { get; set; }

		internal BrickStyle CreateStyle()
		{
			BrickStyle style = new BrickStyle();
			style.Font = Font;
			style.ForeColor = ForeColor;
			style.BackColor = BackColor;
			style.BorderColor = Color.Black;
			style.Sides = Borders;
			style.TextAlignment = TextAlignment;
			return style;
		}

		/// <summary>The height the control takes for the current row; 0 when it prints nothing.</summary>
		internal virtual float MeasureHeight(ReportBuilder builder)
		{
			return Height;
		}

		/// <summary>Adds the control's bricks for the current row, its top left at origin.</summary>
		internal virtual void Render(ReportBuilder builder, List<VisualBrick> page, PointF origin, float height)
		{
		}
	}

	/// <summary>A text box. Its text comes from a "Text" binding or a summary when it has one.</summary>
	public class XRLabel : XRControl
	{
		private readonly XRBindingCollection m_dataBindings = new XRBindingCollection();
		private string m_text = string.Empty;

		public XRLabel()
		{
			CanGrow = true;
		}

		public event DrawEventHandler Draw;

		public string Text
		{
			get { return m_text; }
			set { m_text = value ?? string.Empty; }
		}

		public string[] Lines
		{
			get { return m_text.Replace("\r", "").Split('\n'); }
			set { m_text = string.Join(Environment.NewLine, value); }
		}

		/// <summary>Without Multiline, line breaks in the text print as spaces.</summary>
		public bool Multiline { get; set; }

		/// <summary>The label grows downwards to fit its wrapped text.</summary>
		public bool CanGrow { get; set; }

		/// <summary>A label with no text takes no room and prints nothing.</summary>
		public bool CanShrink { get; set; }

		public PaddingInfo Padding { get; set; }

		public XRBindingCollection DataBindings
		{
			get { return m_dataBindings; }
		}

		public XRSummary Summary { get; set; }

		internal virtual string GetText(ReportBuilder builder, out object value)
		{
			XRBinding binding = m_dataBindings["Text"];
			string text = m_text;
			value = null;
			if (Summary != null && Summary.Running != SummaryRunning.None)
			{
				value = Summary.Running == SummaryRunning.Page ? builder.PageRowCount : builder.RowCount;
				text = value.ToString();
			}
			else if (binding != null)
			{
				value = binding.GetValue(builder.Row);
				text = binding.Format(value);
			}
			return Multiline ? text : text.Replace(Environment.NewLine, " ").Replace('\n', ' ');
		}

		internal override float MeasureHeight(ReportBuilder builder)
		{
			object value;
			string text = GetText(builder, out value);
			if (CanShrink && text.Length == 0)
				return 0;
			if (!CanGrow || text.Length == 0)
				return Height;
			float width = Math.Max(1, Padding.Deflate(new RectangleF(0, 0, Width, Height)).Width);
			SizeF size = builder.MeasureString(text, Font, width);
			return Math.Max(Height, size.Height + Padding.Vertical);
		}

		internal override void Render(ReportBuilder builder, List<VisualBrick> page, PointF origin, float height)
		{
			object value;
			string text = GetText(builder, out value);
			if (CanShrink && text.Length == 0)
				return;
			page.Add(CreateBrick(new RectangleF(origin.X + Left, origin.Y + Top, Width, height), text, value, CreateStyle()));
		}

		internal VisualBrick CreateBrick(RectangleF rect, string text, object value, BrickStyle style)
		{
			style.Padding = Padding;
			VisualBrick brick = new VisualBrick(rect, style);
			brick.Text = text;
			brick.TextValue = value;
			if (Draw != null)
				brick.AfterDraw = delegate(VisualBrick b, Graphics g, RectangleF bounds) { Draw(this, new DrawEventArgs(b, g, bounds)); };
			return brick;
		}
	}

	public class XRTableCell : XRLabel
	{
	}

	/// <summary>A label showing the page number or the date of printing; the text is made as each page prints.</summary>
	public class XRPageInfo : XRLabel
	{
		public XRPageInfo()
		{
			PageInfo = PageInfo.NumberOfTotal;
		}

		public PageInfo PageInfo { get; set; }

		internal override void Render(ReportBuilder builder, List<VisualBrick> page, PointF origin, float height)
		{
			VisualBrick brick = CreateBrick(new RectangleF(origin.X + Left, origin.Y + Top, Width, height), Text, null, CreateStyle());
			brick.PageInfo = PageInfo;
			page.Add(brick);
		}
	}

	/// <summary>A horizontal line across the middle of the control, in its ForeColor.</summary>
	public class XRLine : XRControl
	{
		internal override void Render(ReportBuilder builder, List<VisualBrick> page, PointF origin, float height)
		{
			BrickStyle style = CreateStyle();
			style.Sides = BorderSide.None;
			VisualBrick brick = new VisualBrick(new RectangleF(origin.X + Left, origin.Y + Top, Width, height), style);
			brick.IsLine = true;
			page.Add(brick);
		}
	}

	public class XRPictureBox : XRControl
	{
		public Image Image { get; set; }
		public ImageSizeMode Sizing { get; set; }

		internal override void Render(ReportBuilder builder, List<VisualBrick> page, PointF origin, float height)
		{
			if (Image == null)
				return;
			VisualBrick brick = new VisualBrick(new RectangleF(origin.X + Left, origin.Y + Top, Width, height), CreateStyle());
			brick.Image = Image;
			brick.Sizing = Sizing;
			page.Add(brick);
		}
	}

	/// <summary>A row of a table: as wide as its table, its cells placed left to right by their widths.</summary>
	public class XRTableRow : XRControl
	{
		private readonly XRControlCollection<XRTableCell> m_cells;

		public XRTableRow()
		{
			m_cells = new XRControlCollection<XRTableCell>(this);
		}

		public XRControlCollection<XRTableCell> Cells
		{
			get { return m_cells; }
		}

		/// <summary>The row grows to its tallest growing cell.</summary>
		public bool CanGrow { get; set; }

		/// <summary>A row whose cells all print nothing takes no room.</summary>
		public bool CanShrink { get; set; }

		public override int Width
		{
			get { return Parent != null ? Parent.Width : base.Width; }
			set { base.Width = value; }
		}

		internal override float MeasureHeight(ReportBuilder builder)
		{
			float height = 0;
			bool empty = true;
			foreach (XRTableCell cell in m_cells)
			{
				float cellHeight = cell.MeasureHeight(builder);
				empty &= cellHeight == 0;
				if (CanGrow)
					height = Math.Max(height, cellHeight);
			}
			return CanShrink && empty && m_cells.Count > 0 ? 0 : Math.Max(Height, height);
		}

		internal void Render(ReportBuilder builder, List<VisualBrick> page, PointF origin, float height, XRControlStyle oddStyle)
		{
			float x = origin.X;
			foreach (XRTableCell cell in m_cells)
			{
				object value;
				string text = cell.GetText(builder, out value);
				if (!cell.CanShrink || text.Length > 0)
				{
					BrickStyle style = cell.CreateStyle();
					if (oddStyle != null && oddStyle.StyleUsing.UseBackColor && cell.ParentStyleUsing.UseBackColor)
						style.BackColor = oddStyle.BackColor;
					page.Add(cell.CreateBrick(new RectangleF(x, origin.Y, cell.Width, height), text, value, style));
				}
				x += cell.Width;
			}
		}
	}

	public class XRTable : XRControl, ISupportInitialize
	{
		private readonly XRControlCollection<XRTableRow> m_rows;

		public XRTable()
		{
			m_rows = new XRControlCollection<XRTableRow>(this);
		}

		public XRControlCollection<XRTableRow> Rows
		{
			get { return m_rows; }
		}

		/// <summary>The style given to the 1st, 3rd, 5th... data row.</summary>
		public string OddStyleName { get; set; }

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		internal override float MeasureHeight(ReportBuilder builder)
		{
			float height = 0;
			foreach (XRTableRow row in m_rows)
				height += row.MeasureHeight(builder);
			return height;
		}

		internal override void Render(ReportBuilder builder, List<VisualBrick> page, PointF origin, float height)
		{
			XRControlStyle oddStyle = null;
			if (!string.IsNullOrEmpty(OddStyleName) && builder.RowIndex % 2 == 0)
			{
				foreach (XRControlStyle style in builder.Report.StyleSheet)
				{
					if (style.Name == OddStyleName)
						oddStyle = style;
				}
			}
			float y = origin.Y + Top;
			foreach (XRTableRow row in m_rows)
			{
				float rowHeight = row.MeasureHeight(builder);
				row.Render(builder, page, new PointF(origin.X + Left, y), rowHeight, oddStyle);
				y += rowHeight;
			}
		}
	}

	public class Band : XRControl
	{
		private readonly XRControlCollection<XRControl> m_controls;

		public Band()
		{
			m_controls = new XRControlCollection<XRControl>(this);
		}

		public XRControlCollection<XRControl> Controls
		{
			get { return m_controls; }
		}

		/// <summary>The band's height for the current row: its own, or more where a control grows past it.</summary>
		internal override float MeasureHeight(ReportBuilder builder)
		{
			float height = Height;
			foreach (XRControl control in m_controls)
				height = Math.Max(height, control.Top + control.MeasureHeight(builder));
			return height;
		}

		internal override void Render(ReportBuilder builder, List<VisualBrick> page, PointF origin, float height)
		{
			foreach (XRControl control in m_controls)
				control.Render(builder, page, origin, control.MeasureHeight(builder));
		}
	}

	public class DetailBand : Band
	{
	}

	public class PageHeaderBand : Band
	{
	}

	public class PageFooterBand : Band
	{
	}

	public class ReportFooterBand : Band
	{
	}

	public class XtraReport : Band, ISupportInitialize
	{
		private readonly XRControlCollection<Band> m_bands;
		private readonly List<XRControlStyle> m_styleSheet = new List<XRControlStyle>();
		private PrintingSystem m_printingSystem;

		public XtraReport()
		{
			m_bands = new XRControlCollection<Band>(this);
			Margins = new Margins(100, 100, 100, 100);
			PaperKind = PaperKind.Letter;
			PageWidth = 850;
			PageHeight = 1100;
		}

		public XRControlCollection<Band> Bands
		{
			get { return m_bands; }
		}

		public List<XRControlStyle> StyleSheet
		{
			get { return m_styleSheet; }
		}

		/// <summary>The rows the detail band prints (an IEnumerable), or null to print it once.</summary>
		public object DataSource { get; set; }

		public bool Landscape { get; set; }
		public Margins Margins { get; set; }
		public PaperKind PaperKind { get; set; }
		public string PaperName { get; set; }

		/// <summary>Page size in hundredths of an inch, used for paper kinds whose size is not known.</summary>
		public int PageWidth { get; set; }
		public int PageHeight { get; set; }

		public PrintingSystem PrintingSystem
		{
			get
			{
				if (m_printingSystem == null)
				{
					m_printingSystem = new PrintingSystem();
					m_printingSystem.PageSettings.PaperSize = new Size(Math.Min(PageWidth, PageHeight), Math.Max(PageWidth, PageHeight));
				}
				return m_printingSystem;
			}
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		/// <summary>Copies the report's page setup into its printing system and builds the pages.</summary>
		public void CreateDocument()
		{
			XtraPageSettings settings = PrintingSystem.PageSettings;
			settings.PaperKind = PaperKind;
			settings.PaperName = PaperName;
			settings.Landscape = Landscape;
			settings.Margins = Margins;
			CreatePSDocument(PrintingSystem, null);
		}

		/// <summary>Builds the pages into ps and calls afterBuildPages, when given, once they are built.</summary>
		protected virtual PSDocument CreatePSDocument(PrintingSystemBase ps, MethodInvoker afterBuildPages)
		{
			PSDocument document = new PSDocument();
			using (Bitmap bitmap = new Bitmap(1, 1))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				buildPages(new ReportBuilder(this, graphics), ps, document);
			}
			ps.Document = document;
			if (afterBuildPages != null)
				afterBuildPages();
			return document;
		}

		public void ShowPreviewDialog()
		{
			CreateDocument();
			PrintingSystem.ShowPreviewDialog(null, Name);
		}

		private T findBand<T>() where T : Band
		{
			foreach (Band band in m_bands)
			{
				if (band is T)
					return (T)band;
			}
			return null;
		}

		private void buildPages(ReportBuilder builder, PrintingSystemBase ps, PSDocument document)
		{
			Rectangle bounds = ps.PageBounds;
			float pageHeight = bounds.Height - ps.PageMargins.Top - ps.PageMargins.Bottom;
			PageHeaderBand header = findBand<PageHeaderBand>();
			PageFooterBand footer = findBand<PageFooterBand>();
			DetailBand detail = findBand<DetailBand>();
			ReportFooterBand reportFooter = findBand<ReportFooterBand>();

			List<object> rows = new List<object>();
			IEnumerable source = DataSource as IEnumerable;
			if (source != null)
			{
				foreach (object row in source)
					rows.Add(row);
			}
			else
			{
				rows.Add(null);
			}

			List<VisualBrick> page = null;
			float y = 0, top = 0, bottom = 0;
			for (int i = 0; i <= rows.Count; i++)
			{
				bool isFooter = i == rows.Count;
				Band band = isFooter ? (Band)reportFooter : detail;
				builder.Row = isFooter ? null : rows[i];
				builder.RowIndex = i;
				float height = band == null ? 0 : band.MeasureHeight(builder);
				// A band of no height (none, or shrunk to nothing) opens no page of its own.
				if (page == null || (height > 0 && y + height > bottom && y > top))
				{
					if (page != null)
						finishPage(builder, footer, page, pageHeight);
					page = new List<VisualBrick>();
					document.Pages.Add(page);
					builder.PageRowCount = 0;
					y = placeBand(builder, header, page, 0);
					top = y;
					bottom = pageHeight - (footer == null ? 0 : footer.MeasureHeight(builder));
				}
				if (band == null)
					continue;
				band.Render(builder, page, new PointF(0, y), height);
				y += height;
				if (!isFooter)
				{
					builder.PageRowCount++;
					builder.RowCount++;
				}
			}
			finishPage(builder, footer, page, pageHeight);
		}

		private static float placeBand(ReportBuilder builder, Band band, List<VisualBrick> page, float y)
		{
			if (band == null)
				return y;
			object row = builder.Row;
			builder.Row = null;
			float height = band.MeasureHeight(builder);
			band.Render(builder, page, new PointF(0, y), height);
			builder.Row = row;
			return y + height;
		}

		private static void finishPage(ReportBuilder builder, PageFooterBand footer, List<VisualBrick> page, float pageHeight)
		{
			if (footer != null)
				placeBand(builder, footer, page, pageHeight - footer.MeasureHeight(builder));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && m_printingSystem != null)
				m_printingSystem.Dispose();
			base.Dispose(disposing);
		}
	}
}

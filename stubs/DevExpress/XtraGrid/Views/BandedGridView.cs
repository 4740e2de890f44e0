// Stand-in for the DevExpress library (namespaces DevExpress.XtraGrid.Views.BandedGrid and .BandedGrid.ViewInfo),
// written from the program's use of it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Locations;
using DevExpress.XtraGrid.Views.BandedGrid.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.BandedGrid
{
	/// <summary>A column placed in a band, on line RowIndex of the band's rows, RowCount lines high.</summary>
	public class BandedGridColumn : GridColumn
	{
		private int m_rowCount = 1;

		public GridBand OwnerBand { get; internal set; }
		public int RowIndex { get; set; }

		public int RowCount
		{
			get { return m_rowCount; }
			set { m_rowCount = Math.Max(1, value); }
		}
	}

	public class OptionsBand
	{
		public OptionsBand()
		{
			AllowMove = true;
			AllowSize = true;
			AllowPress = true;
			ShowCaption = true;
			ShowInCustomizationForm = true;
		}

		public bool AllowMove { get; set; }
		public bool AllowSize { get; set; }
		public bool AllowPress { get; set; }
		public bool FixedWidth { get; set; }
		public bool ShowCaption { get; set; }
		public bool ShowInCustomizationForm { get; set; }
	}

	/// <summary>A group of columns under one header.</summary>
	public class GridBand : Component
	{
		private readonly AppearanceObject m_appearanceHeader = new AppearanceObject();
		private readonly OptionsBand m_optionsBand = new OptionsBand();
		private readonly GridBandColumnCollection m_columns;
		private int m_width;

		public GridBand()
		{
			m_columns = new GridBandColumnCollection(this);
			Visible = true;
		}

		public BandedGridView View { get; internal set; }
		public string Name { get; set; }
		public string Caption { get; set; }
		public bool Visible { get; set; }
		public AppearanceObject AppearanceHeader { get { return m_appearanceHeader; } }
		public OptionsBand OptionsBand { get { return m_optionsBand; } }
		public GridBandColumnCollection Columns { get { return m_columns; } }

		/// <summary>The set width, or the widest line of its visible columns.</summary>
		public int Width
		{
			get
			{
				if (m_width > 0) return m_width;
				Dictionary<int, int> lines = new Dictionary<int, int>();
				foreach (BandedGridColumn c in m_columns)
				{
					if (!c.Visible) continue;
					int w;
					lines.TryGetValue(c.RowIndex, out w);
					lines[c.RowIndex] = w + c.Width;
				}
				int max = 0;
				foreach (int w in lines.Values) max = Math.Max(max, w);
				return max > 0 ? max : 75;
			}
			set
			{
				m_width = value;
				if (View != null) View.LayoutChanged();
			}
		}

		internal void Changed()
		{
			if (View != null) View.LayoutChanged();
		}
	}

	public class GridBandColumnCollection : List<BandedGridColumn>
	{
		private readonly GridBand m_band;

		public GridBandColumnCollection(GridBand band)
		{
			m_band = band;
		}

		public new void Add(BandedGridColumn column)
		{
			if (column.OwnerBand != null && column.OwnerBand != m_band) column.OwnerBand.Columns.Remove(column);
			column.OwnerBand = m_band;
			base.Add(column);
			m_band.Changed();
		}
	}

	public class GridBandCollection : List<GridBand>
	{
		private readonly BandedGridView m_view;

		public GridBandCollection(BandedGridView view)
		{
			m_view = view;
		}

		public new void Add(GridBand band)
		{
			band.View = m_view;
			base.Add(band);
			m_view.LayoutChanged();
		}

		public new void AddRange(IEnumerable<GridBand> bands)
		{
			foreach (GridBand b in bands)
			{
				b.View = m_view;
				base.Add(b);
			}
			m_view.LayoutChanged();
		}
	}

	/// <summary>
	/// A grid view whose columns are grouped in bands. A band shows its columns on stacked lines:
	/// a column sits on line RowIndex, so one record takes as many lines as its deepest band.
	/// </summary>
	public class BandedGridView : GridView
	{
		private readonly GridBandCollection m_bands;

		public BandedGridView()
		{
			m_bands = new GridBandCollection(this);
		}

		public GridBandCollection Bands
		{
			get { return m_bands; }
		}

		private List<BandedGridColumn> bandColumns(GridBand band)
		{
			List<BandedGridColumn> list = new List<BandedGridColumn>();
			foreach (BandedGridColumn c in band.Columns)
			{
				if (c.Visible && c.View == this) list.Add(c);
			}
			list.Sort(delegate(BandedGridColumn a, BandedGridColumn b) { return a.VisibleIndex.CompareTo(b.VisibleIndex); });
			return list;
		}

		protected override IList<object> GetLayoutColumns()
		{
			List<object> list = new List<object>();
			foreach (GridBand b in m_bands)
			{
				if (b.Visible && bandColumns(b).Count > 0) list.Add(b);
			}
			return list;
		}

		protected override string GetLayoutCaption(object layoutColumn)
		{
			return ((GridBand)layoutColumn).Caption;
		}

		protected override int GetLayoutWidth(object layoutColumn)
		{
			return ((GridBand)layoutColumn).Width;
		}

		protected override bool IsLayoutFixedWidth(object layoutColumn)
		{
			GridBand b = (GridBand)layoutColumn;
			return b.OptionsBand.FixedWidth || !b.OptionsBand.AllowSize;
		}

		/// <summary>
		/// In this stub, bands are never frozen and scroll with the rest. A DevExpress GridBand can
		/// be anchored at the left or right edge through its Fixed property.
		/// </summary>
		protected override bool IsLayoutFrozen(object layoutColumn)
		{
			return false;
		}

		protected override void SetLayoutWidth(object layoutColumn, int width)
		{
			((GridBand)layoutColumn).Width = width;
		}

		protected override int RowLineCount
		{
			get
			{
				int lines = 1;
				foreach (GridBand b in m_bands)
				{
					foreach (BandedGridColumn c in bandColumns(b)) lines = Math.Max(lines, c.RowIndex + c.RowCount);
				}
				return lines;
			}
		}

		protected override int HeaderLineCount
		{
			get { return 1 + (OptionsView.ShowColumnHeaders ? RowLineCount : 0); }
		}

		/// <summary>Where each visible column of <paramref name="band"/> lies in <paramref name="bounds"/>.</summary>
		private List<KeyValuePair<BandedGridColumn, Rectangle>> columnRects(GridBand band, Rectangle bounds, int lineCount)
		{
			List<KeyValuePair<BandedGridColumn, Rectangle>> result = new List<KeyValuePair<BandedGridColumn, Rectangle>>();
			List<BandedGridColumn> columns = bandColumns(band);
			int lineHeight = bounds.Height / Math.Max(1, lineCount);
			for (int line = 0; line < lineCount; line++)
			{
				List<BandedGridColumn> onLine = columns.FindAll(delegate(BandedGridColumn c) { return c.RowIndex == line; });
				int total = 0;
				foreach (BandedGridColumn c in onLine) total += c.Width;
				int x = bounds.X;
				for (int i = 0; i < onLine.Count; i++)
				{
					BandedGridColumn c = onLine[i];
					int w = i == onLine.Count - 1 ? bounds.Right - x : bounds.Width * c.Width / Math.Max(1, total);
					int h = Math.Min(c.RowCount, lineCount - line) * lineHeight;
					result.Add(new KeyValuePair<BandedGridColumn, Rectangle>(c, new Rectangle(x, bounds.Y + line * lineHeight, w, h)));
					x += w;
				}
			}
			return result;
		}

		protected override void DrawLayoutCell(GraphicsCache cache, int rowHandle, int layoutIndex, Rectangle bounds)
		{
			GridBand band = (GridBand)RowsControl.Columns[layoutIndex].Tag;
			foreach (KeyValuePair<BandedGridColumn, Rectangle> p in columnRects(band, bounds, RowLineCount))
				DrawCell(cache, rowHandle, p.Key, p.Value);
		}

		protected override void DrawLayoutHeader(GraphicsCache cache, int layoutIndex, Rectangle bounds)
		{
			GridBand band = (GridBand)RowsControl.Columns[layoutIndex].Tag;
			int lines = HeaderLineCount;
			Rectangle bandRect = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height / lines);
			AppearanceObject a = GetHeaderAppearance(band.AppearanceHeader);
			DrawHeaderBackground(cache, a, bandRect);
			if (band.OptionsBand.ShowCaption && !string.IsNullOrEmpty(band.Caption)) a.DrawString(cache, band.Caption, Rectangle.Inflate(bandRect, -3, 0));
			if (lines == 1) return;
			Rectangle columnsRect = new Rectangle(bounds.X, bandRect.Bottom, bounds.Width, bounds.Bottom - bandRect.Bottom);
			DrawHeaderBackground(cache, GetHeaderAppearance(new AppearanceObject()), columnsRect);
			foreach (KeyValuePair<BandedGridColumn, Rectangle> p in columnRects(band, columnsRect, lines - 1))
				DrawColumnHeader(cache, p.Key, p.Value);
		}

		protected override Rectangle GetCellBounds(int rowHandle, GridColumn column)
		{
			BandedGridColumn bc = column as BandedGridColumn;
			if (bc == null || bc.OwnerBand == null) return Rectangle.Empty;
			int index = LayoutIndexOf(column);
			if (index < 0) return Rectangle.Empty;
			Rectangle bounds = RowsControl.GetCellDisplayRectangle(index, DisplayIndexOf(rowHandle), false);
			foreach (KeyValuePair<BandedGridColumn, Rectangle> p in columnRects(bc.OwnerBand, bounds, RowLineCount))
			{
				if (p.Key == column) return p.Value;
			}
			return Rectangle.Empty;
		}

		protected override int LayoutIndexOf(GridColumn column)
		{
			BandedGridColumn bc = column as BandedGridColumn;
			if (bc == null || bc.OwnerBand == null) return -1;
			for (int i = 0; i < RowsControl.Columns.Count; i++)
			{
				if (RowsControl.Columns[i].Tag == bc.OwnerBand) return i;
			}
			return -1;
		}

		protected override GridHitInfo CreateHitInfo()
		{
			return new BandedGridHitInfo();
		}

		protected override GridColumn ColumnAt(int layoutIndex, int rowIndex, Point pt, GridHitInfo info)
		{
			if (layoutIndex < 0) return null;
			GridBand band = (GridBand)RowsControl.Columns[layoutIndex].Tag;
			((BandedGridHitInfo)info).Band = band;
			Rectangle bounds = RowsControl.GetCellDisplayRectangle(layoutIndex, rowIndex, false);
			int lines = RowLineCount;
			if (rowIndex < 0)
			{
				int headerLines = HeaderLineCount;
				int bandBottom = bounds.Y + bounds.Height / headerLines;
				if (pt.Y < bandBottom || headerLines == 1)
				{
					info.HitTest = GridHitTest.BandPanel;
					return null;
				}
				bounds = new Rectangle(bounds.X, bandBottom, bounds.Width, bounds.Bottom - bandBottom);
			}
			foreach (KeyValuePair<BandedGridColumn, Rectangle> p in columnRects(band, bounds, lines))
			{
				if (p.Value.Contains(pt)) return p.Key;
			}
			return null;
		}
	}

	/// <summary>A banded view whose columns can span lines in their bands.</summary>
	public class AdvBandedGridView : BandedGridView
	{
	}
}

namespace DevExpress.XtraGrid.Views.BandedGrid.ViewInfo
{
	public class BandedGridHitInfo : GridHitInfo
	{
		public GridBand Band { get; set; }

		public bool InBandPanel
		{
			get { return HitTest == GridHitTest.BandPanel; }
		}
	}
}

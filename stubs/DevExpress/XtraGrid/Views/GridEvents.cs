// Stand-in for the DevExpress library (namespaces DevExpress.XtraGrid.Views.Grid, .Grid.ViewInfo and DevExpress.XtraGrid.Locations), written from the program's use of it.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Grid
{
	public class RowCellStyleEventArgs : EventArgs
	{
		public RowCellStyleEventArgs(int rowHandle, GridColumn column, AppearanceObject appearance)
		{
			RowHandle = rowHandle;
			Column = column;
			Appearance = appearance;
		}

		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public AppearanceObject Appearance { get; private set; }
	}

	public delegate void RowCellStyleEventHandler(object sender, RowCellStyleEventArgs e);

	/// <summary>Lets a handler pick the editor settings of one cell.</summary>
	public class CustomRowCellEditEventArgs : EventArgs
	{
		public CustomRowCellEditEventArgs(int rowHandle, GridColumn column, RepositoryItem item)
		{
			RowHandle = rowHandle;
			Column = column;
			RepositoryItem = item;
		}

		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public RepositoryItem RepositoryItem { get; set; }
	}

	public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);

	public class ColumnHeaderCustomDrawEventArgs : EventArgs
	{
		public ColumnHeaderCustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, GridColumn column, AppearanceObject appearance)
		{
			Cache = cache;
			Bounds = bounds;
			Column = column;
			Appearance = appearance;
		}

		public GraphicsCache Cache { get; private set; }
		public Graphics Graphics { get { return Cache.Graphics; } }
		public Rectangle Bounds { get; private set; }
		public GridColumn Column { get; private set; }
		public AppearanceObject Appearance { get; private set; }
		public bool Handled { get; set; }
	}

	public delegate void ColumnHeaderCustomDrawEventHandler(object sender, ColumnHeaderCustomDrawEventArgs e);

	/// <summary>What the row indicator painter draws: its state and image (0 marks the focused row, -1 none).</summary>
	public class IndicatorObjectInfoArgs : ObjectInfoArgs
	{
		public int ImageIndex { get; set; }
	}

	/// <summary>Draws a row indicator cell: a raised button face, with an arrow for image 0.</summary>
	public class IndicatorObjectPainter : ObjectPainter
	{
		public override void DrawObject(ObjectInfoArgs e)
		{
			Rectangle r = e.Bounds;
			Graphics g = e.Cache.Graphics;
			g.FillRectangle(e.Cache.GetSolidBrush(SystemColors.Control), r);
			ControlPaint.DrawBorder3D(g, r, e.State == ObjectState.Pressed ? Border3DStyle.SunkenOuter : Border3DStyle.RaisedInner);
			IndicatorObjectInfoArgs info = e as IndicatorObjectInfoArgs;
			// Only image 0 gets a glyph, a small arrow; any other index leaves a plain button
			// face, whereas DevExpress draws the indicator from its skin and image list, which
			// also has images for other row states.
			if (info != null && info.ImageIndex == 0)
			{
				int cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2;
				Point[] arrow = { new Point(cx - 2, cy - 4), new Point(cx + 2, cy), new Point(cx - 2, cy + 4) };
				g.FillPolygon(e.Cache.GetSolidBrush(SystemColors.ControlText), arrow);
			}
		}
	}

	public class RowIndicatorCustomDrawEventArgs : EventArgs
	{
		public RowIndicatorCustomDrawEventArgs(GraphicsCache cache, int rowHandle, IndicatorObjectInfoArgs info, ObjectPainter painter)
		{
			Cache = cache;
			RowHandle = rowHandle;
			Info = info;
			Painter = painter;
		}

		public GraphicsCache Cache { get; private set; }
		public Graphics Graphics { get { return Cache.Graphics; } }
		public Rectangle Bounds { get { return Info.Bounds; } }
		public int RowHandle { get; private set; }
		public IndicatorObjectInfoArgs Info { get; private set; }
		public ObjectPainter Painter { get; private set; }
		public bool Handled { get; set; }
	}

	public delegate void RowIndicatorCustomDrawEventHandler(object sender, RowIndicatorCustomDrawEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
	/// <summary>What lies at a point of a grid view.</summary>
	public class GridHitInfo
	{
		public GridHitInfo()
		{
			RowHandle = GridControl.InvalidRowHandle;
		}

		public Point HitPoint { get; set; }
		public int RowHandle { get; set; }
		public GridColumn Column { get; set; }
		public DevExpress.XtraGrid.Locations.GridHitTest HitTest { get; set; }

		public bool InRowCell { get { return HitTest == DevExpress.XtraGrid.Locations.GridHitTest.RowCell; } }
		/// <summary>
		/// True only for a hit on a column header itself; DevExpress also counts the empty part of
		/// the header panel (ColumnPanel) and the header's edges and buttons as in the column
		/// panel.
		/// </summary>
		public bool InColumnPanel { get { return HitTest == DevExpress.XtraGrid.Locations.GridHitTest.Column; } }
		public bool InRowIndicator { get { return HitTest == DevExpress.XtraGrid.Locations.GridHitTest.RowIndicator; } }
	}
}

namespace DevExpress.XtraGrid.Locations
{
	/// <summary>The part of a grid view a point lies in.</summary>
	public enum GridHitTest { None, RowCell, RowIndicator, Column, ColumnPanel, Band, BandPanel, FilterPanel }
}

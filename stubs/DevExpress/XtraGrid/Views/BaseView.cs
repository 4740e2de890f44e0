// Stand-in for the DevExpress library (namespace DevExpress.XtraGrid.Views.Base), written from the program's use of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Base
{
	public enum ScrollVisibility { Auto, Always, Never }

	public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowForFocusedCell, ShowOnlyInEditor }

	/// <summary>A way of showing the rows of a GridControl.</summary>
	public abstract class BaseView : Component, ISupportInitialize
	{
		private GridControl m_gridControl;
		private int m_lockUpdate;

		public string Name { get; set; }

		/// <summary>The control showing this view; setting it registers the view with the control.</summary>
		public GridControl GridControl
		{
			get { return m_gridControl; }
			set
			{
				if (m_gridControl == value) return;
				m_gridControl = value;
				if (value != null && !value.ViewCollection.Contains(this)) value.ViewCollection.Add(this);
			}
		}

		/// <summary>Whether this view is the one its control shows now.</summary>
		public bool IsActive
		{
			get { return m_gridControl != null && m_gridControl.MainView == this; }
		}

		public event KeyPressEventHandler KeyPress;
		public event MouseEventHandler MouseDown;

		protected internal virtual void RaiseKeyPress(KeyPressEventArgs e)
		{
			if (KeyPress != null) KeyPress(this, e);
		}

		protected internal virtual void RaiseMouseDown(MouseEventArgs e)
		{
			if (MouseDown != null) MouseDown(this, e);
		}

		public void BeginInit()
		{
			m_lockUpdate++;
		}

		public void EndInit()
		{
			if (m_lockUpdate > 0) m_lockUpdate--;
			if (m_lockUpdate == 0) LayoutChanged();
		}

		public void BeginUpdate()
		{
			m_lockUpdate++;
		}

		public void EndUpdate()
		{
			EndInit();
		}

		protected bool IsLocked
		{
			get { return m_lockUpdate > 0; }
		}

		/// <summary>Re-reads the data source and redraws the rows.</summary>
		public abstract void RefreshData();

		/// <summary>Rebuilds the view's layout (columns, sizes) and redraws it.</summary>
		public abstract void LayoutChanged();

		public virtual void Invalidate()
		{
			if (IsActive) m_gridControl.Invalidate(true);
		}

		/// <summary>Called by the control when the view starts or stops being shown.</summary>
		protected internal abstract void OnActivated(bool active);
	}

	/// <summary>
	/// A view showing a data source's records as rows of columns. A row handle is the position of
	/// a row after the column filters and sorting; the data source keeps its own order.
	/// </summary>
	public abstract class ColumnView : BaseView
	{
		private readonly GridColumnCollection m_columns;
		private readonly List<GridColumn> m_visibleColumns = new List<GridColumn>();
		private readonly Dictionary<Type, PropertyDescriptorCollection> m_properties = new Dictionary<Type, PropertyDescriptorCollection>();
		private IList m_list;
		private int[] m_map;

		protected ColumnView()
		{
			m_columns = new GridColumnCollection(this);
		}

		public GridColumnCollection Columns
		{
			get { return m_columns; }
		}

		/// <summary>The visible columns in display order.</summary>
		public IList<GridColumn> VisibleColumns
		{
			get { return m_visibleColumns.AsReadOnly(); }
		}

		public int VisibleColumnCount
		{
			get { return m_visibleColumns.Count; }
		}

		public ImageList Images { get; set; }

		public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
		public event CustomColumnDataEventHandler CustomUnboundColumnData;

		#region Columns

		internal void OnColumnsChanged()
		{
			List<GridColumn> visible = new List<GridColumn>();
			foreach (GridColumn c in m_columns)
			{
				if (c.Visible) visible.Add(c);
			}
			// stable order by the requested index, then by position in the collection
			List<GridColumn> all = new List<GridColumn>(m_columns);
			visible.Sort(delegate(GridColumn a, GridColumn b)
			{
				int cmp = a.VisibleIndex.CompareTo(b.VisibleIndex);
				return cmp != 0 ? cmp : all.IndexOf(a).CompareTo(all.IndexOf(b));
			});
			setVisible(visible);
		}

		internal void OnColumnVisibilityChanged(GridColumn column)
		{
			List<GridColumn> visible = new List<GridColumn>(m_visibleColumns);
			visible.Remove(column);
			if (column.VisibleIndex >= 0) visible.Insert(Math.Min(column.VisibleIndex, visible.Count), column);
			setVisible(visible);
		}

		private void setVisible(List<GridColumn> visible)
		{
			m_visibleColumns.Clear();
			m_visibleColumns.AddRange(visible);
			for (int i = 0; i < visible.Count; i++) visible[i].SetVisibleIndex(i);
			LayoutChanged();
		}

		internal void OnColumnChanged(GridColumn column)
		{
			LayoutChanged();
		}

		#endregion

		#region Data

		/// <summary>The rows of the control's data source as a list, or null.</summary>
		protected virtual IList GetDataList()
		{
			object source = GridControl == null ? null : GridControl.DataSource;
			IListSource listSource = source as IListSource;
			if (listSource != null) return listSource.GetList();
			return source as IList;
		}

		/// <summary>Number of data rows after filtering.</summary>
		public virtual int DataRowCount
		{
			get
			{
				if (m_list == null) return 0;
				return m_map != null ? m_map.Length : m_list.Count;
			}
		}

		/// <summary>Number of rows shown; there are no group rows, so the data rows.</summary>
		public virtual int RowCount
		{
			get { return DataRowCount; }
		}

		public bool IsValidRowHandle(int rowHandle)
		{
			return rowHandle >= 0 && rowHandle < DataRowCount;
		}

		/// <summary>Index in the data source of the row at <paramref name="rowHandle"/>, or -1.</summary>
		public virtual int GetDataSourceRowIndex(int rowHandle)
		{
			if (!IsValidRowHandle(rowHandle)) return -1;
			return m_map != null ? m_map[rowHandle] : rowHandle;
		}

		/// <summary>The data source's record shown at <paramref name="rowHandle"/>, or null.</summary>
		public virtual object GetRow(int rowHandle)
		{
			int index = GetDataSourceRowIndex(rowHandle);
			return index < 0 ? null : m_list[index];
		}

		public DataRow GetDataRow(int rowHandle)
		{
			DataRowView view = GetRow(rowHandle) as DataRowView;
			return view == null ? null : view.Row;
		}

		public object GetRowCellValue(int rowHandle, GridColumn column)
		{
			object row = GetRow(rowHandle);
			return row == null ? null : getValue(row, rowHandle, column.FieldName, column);
		}

		public virtual void SetRowCellValue(int rowHandle, GridColumn column, object value)
		{
			object row = GetRow(rowHandle);
			if (row == null) return;
			if (column.IsUnbound)
			{
				raiseUnbound(column, rowHandle, value, false);
			}
			else
			{
				DataRowView drv = row as DataRowView;
				if (drv != null)
				{
					drv[column.FieldName] = value ?? DBNull.Value;
					drv.EndEdit();
				}
				else
				{
					PropertyDescriptor pd = findProperty(row, column.FieldName);
					if (pd != null && !pd.IsReadOnly) pd.SetValue(row, convert(value, pd.PropertyType));
				}
			}
			InvalidateRow(rowHandle);
		}

		private static object convert(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value)) return value;
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			try { return Convert.ChangeType(value, target); }
			catch (Exception) { return value; }
		}

		/// <summary>The cell's text: formatted by the column's editor and display format, then by CustomColumnDisplayText.</summary>
		public string GetRowCellDisplayText(int rowHandle, GridColumn column)
		{
			object value = GetRowCellValue(rowHandle, column);
			RepositoryItem item = GetRowCellRepositoryItem(rowHandle, column);
			string text;
			// the editor formats unless only the column has a display format
			if (item != null && (item.DisplayFormat.FormatType != FormatType.None || column.DisplayFormat.FormatType == FormatType.None))
				text = item.GetDisplayText(value);
			else
				text = column.DisplayFormat.GetDisplayText(value);
			if (CustomColumnDisplayText != null)
			{
				CustomColumnDisplayTextEventArgs e = new CustomColumnDisplayTextEventArgs(column, value, text);
				CustomColumnDisplayText(this, e);
				text = e.DisplayText;
			}
			return text;
		}

		/// <summary>The editor settings of a cell: the column's, unless a subclass picks per row.</summary>
		public virtual RepositoryItem GetRowCellRepositoryItem(int rowHandle, GridColumn column)
		{
			return column.ColumnEdit;
		}

		public virtual void DeleteRow(int rowHandle)
		{
			object row = GetRow(rowHandle);
			if (row == null) return;
			DataRowView drv = row as DataRowView;
			if (drv != null) drv.Delete();
			else if (!m_list.IsFixedSize && !m_list.IsReadOnly) m_list.RemoveAt(GetDataSourceRowIndex(rowHandle));
			RefreshData();
		}

		private object getValue(object row, int rowHandle, string fieldName, GridColumn column)
		{
			if (column != null && column.IsUnbound)
				return raiseUnbound(column, rowHandle, null, true);
			DataRowView drv = row as DataRowView;
			if (drv != null)
			{
				if (drv.Row.Table.Columns.Contains(fieldName)) return drv[fieldName];
			}
			else
			{
				PropertyDescriptor pd = findProperty(row, fieldName);
				if (pd != null) return pd.GetValue(row);
			}
			return column != null ? raiseUnbound(column, rowHandle, null, true) : null;
		}

		private object raiseUnbound(GridColumn column, int rowHandle, object value, bool get)
		{
			if (CustomUnboundColumnData == null) return value;
			CustomColumnDataEventArgs e = new CustomColumnDataEventArgs(column, rowHandle, value, get);
			CustomUnboundColumnData(this, e);
			return e.Value;
		}

		private PropertyDescriptor findProperty(object row, string fieldName)
		{
			if (string.IsNullOrEmpty(fieldName)) return null;
			Type type = row.GetType();
			PropertyDescriptorCollection props;
			if (!m_properties.TryGetValue(type, out props))
			{
				ITypedList typed = m_list as ITypedList;
				props = typed != null ? typed.GetItemProperties(null) : TypeDescriptor.GetProperties(type);
				m_properties[type] = props;
			}
			return props.Find(fieldName, false) ?? props.Find(fieldName, true);
		}

		/// <summary>Re-reads the data source, applies the column filters and sorting, and redraws.</summary>
		public override void RefreshData()
		{
			m_list = GetDataList();
			m_properties.Clear();
			// while the map is built, row handles are data source indexes
			m_map = null;
			m_map = buildMap();
			OnDataChanged();
		}

		private int[] buildMap()
		{
			if (m_list == null) return null;
			List<GridColumn> filters = new List<GridColumn>();
			List<GridColumn> sorts = GroupedColumns;
			foreach (GridColumn c in m_columns)
			{
				if (c.FilterInfo != null) filters.Add(c);
				if (c.SortOrder != ColumnSortOrder.None && c.GroupIndex < 0) sorts.Add(c);
			}
			if (filters.Count == 0 && sorts.Count == 0) return null;

			List<int> rows = new List<int>();
			for (int i = 0; i < m_list.Count; i++)
			{
				object row = m_list[i];
				int index = i;
				bool fits = true;
				foreach (GridColumn c in filters)
				{
					if (!c.FilterInfo.Fits(delegate(string field) { return getValue(row, index, field, m_columns[field]); }))
					{
						fits = false;
						break;
					}
				}
				if (fits) rows.Add(i);
			}
			if (sorts.Count > 0)
			{
				Dictionary<int, object[]> keys = new Dictionary<int, object[]>();
				foreach (int i in rows)
				{
					object[] k = new object[sorts.Count];
					for (int s = 0; s < sorts.Count; s++) k[s] = getValue(m_list[i], i, sorts[s].FieldName, sorts[s]);
					keys[i] = k;
				}
				rows.Sort(delegate(int a, int b)
				{
					for (int s = 0; s < sorts.Count; s++)
					{
						int cmp = compareValues(keys[a][s], keys[b][s]);
						if (sorts[s].SortOrder == ColumnSortOrder.Descending) cmp = -cmp;
						if (cmp != 0) return cmp;
					}
					return a.CompareTo(b);
				});
			}
			return rows.ToArray();
		}

		/// <summary>The columns the rows are grouped by, by level; the rows are sorted by them first.</summary>
		public List<GridColumn> GroupedColumns
		{
			get
			{
				List<GridColumn> grouped = new List<GridColumn>();
				foreach (GridColumn c in m_columns)
				{
					if (c.GroupIndex >= 0) grouped.Add(c);
				}
				grouped.Sort(delegate(GridColumn a, GridColumn b) { return a.GroupIndex.CompareTo(b.GroupIndex); });
				return grouped;
			}
		}

		private static int compareValues(object a, object b)
		{
			if (a is DBNull) a = null;
			if (b is DBNull) b = null;
			if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
			if (a.GetType() == b.GetType() && a is IComparable) return ((IComparable)a).CompareTo(b);
			return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
		}

		/// <summary>Called after the rows were re-read.</summary>
		protected abstract void OnDataChanged();

		public abstract void InvalidateRow(int rowHandle);

		#endregion

		#region Filtering

		/// <summary>Applies the columns' FilterInfo to the rows.</summary>
		public virtual void ApplyColumnsFilter()
		{
			RefreshData();
		}

		/// <summary>Removes every column filter and shows all rows.</summary>
		public virtual void ClearColumnsFilter()
		{
			foreach (GridColumn c in m_columns) c.FilterInfo = null;
			RefreshData();
		}

		/// <summary>Captions of the filters in force, joined, or an empty string.</summary>
		public string FilterCaption
		{
			get
			{
				List<string> captions = new List<string>();
				foreach (GridColumn c in m_columns)
				{
					if (c.FilterInfo != null) captions.Add(c.FilterInfo.Caption);
				}
				return string.Join(" AND ", captions.ToArray());
			}
		}

		#endregion
	}

	public class CustomColumnDisplayTextEventArgs : EventArgs
	{
		public CustomColumnDisplayTextEventArgs(GridColumn column, object value, string displayText)
		{
			Column = column;
			Value = value;
			DisplayText = displayText;
		}

		public GridColumn Column { get; private set; }
		public object Value { get; private set; }
		public string DisplayText { get; set; }
	}

	public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);

	/// <summary>Asks for (IsGetData) or hands over (IsSetData) the value of an unbound column's cell.</summary>
	public class CustomColumnDataEventArgs : EventArgs
	{
		public CustomColumnDataEventArgs(GridColumn column, int rowHandle, object value, bool isGetData)
		{
			Column = column;
			RowHandle = rowHandle;
			Value = value;
			IsGetData = isGetData;
		}

		public GridColumn Column { get; private set; }
		public int RowHandle { get; private set; }
		public bool IsGetData { get; private set; }
		public object Value { get; set; }
	}

	public delegate void CustomColumnDataEventHandler(object sender, CustomColumnDataEventArgs e);

	public class RowCellCustomDrawEventArgs : EventArgs
	{
		public RowCellCustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, int rowHandle, GridColumn column, object cellValue, string displayText)
		{
			Cache = cache;
			Bounds = bounds;
			Appearance = appearance;
			RowHandle = rowHandle;
			Column = column;
			CellValue = cellValue;
			DisplayText = displayText;
		}

		public GraphicsCache Cache { get; private set; }
		public Graphics Graphics { get { return Cache.Graphics; } }
		public Rectangle Bounds { get; private set; }
		public AppearanceObject Appearance { get; private set; }
		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public object CellValue { get; private set; }
		public string DisplayText { get; set; }
		public bool Handled { get; set; }
	}

	public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Base
{
	public enum ShowFilterPanelMode { Default, ShowAlways, Never }
}

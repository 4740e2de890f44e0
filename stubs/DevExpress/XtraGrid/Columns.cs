// Stand-in for the DevExpress library (namespace DevExpress.XtraGrid.Columns), written from the program's use of it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Columns
{
	public enum FixedStyle { None, Left, Right }

	/// <summary>
	/// A filter set on a column: a criteria text such as "[Field] = 'value' OR [Other] = true" and
	/// the caption shown in the filter panel.
	/// </summary>
	public class ColumnFilterInfo
	{
		private readonly string m_filterString;
		private readonly string m_caption;
		private FilterCriteria m_criteria;

		public ColumnFilterInfo(string filter, string caption)
		{
			m_filterString = filter ?? "";
			m_caption = caption ?? m_filterString;
		}

		public string Caption { get { return m_caption; } }

		/// <summary>Whether the row passes; <paramref name="getValue"/> gives a field's value.</summary>
		public bool Fits(Func<string, object> getValue)
		{
			if (m_filterString.Length == 0) return true;
			if (m_criteria == null) m_criteria = FilterCriteria.Parse(m_filterString);
			return m_criteria.Fits(getValue);
		}
	}

	public class OptionsColumn
	{
		public OptionsColumn()
		{
			AllowEdit = true;
			AllowFocus = true;
			AllowMove = true;
			AllowSize = true;
			ShowCaption = true;
			ShowInCustomizationForm = true;
			AllowIncrementalSearch = true;
		}

		public bool AllowEdit { get; set; }
		public bool AllowFocus { get; set; }
		public DefaultBoolean AllowGroup { get; set; }
		public DefaultBoolean AllowMerge { get; set; }
		public DefaultBoolean AllowSort { get; set; }
		public bool AllowMove { get; set; }
		public bool AllowSize { get; set; }
		public bool AllowIncrementalSearch { get; set; }
		public bool FixedWidth { get; set; }
		public bool ReadOnly { get; set; }
		public bool ShowCaption { get; set; }
		public bool ShowInCustomizationForm { get; set; }
	}

	public class OptionsColumnFilter
	{
		public OptionsColumnFilter()
		{
			AllowFilter = true;
			AllowAutoFilter = true;
		}

		public bool AllowFilter { get; set; }
		public bool AllowAutoFilter { get; set; }
	}

	/// <summary>A column of a grid view: which field it shows and how.</summary>
	public class GridColumn : Component
	{
		private readonly AppearanceObjectEx m_appearanceCell = new AppearanceObjectEx();
		private readonly AppearanceObjectEx m_appearanceHeader = new AppearanceObjectEx();
		private readonly FormatInfo m_displayFormat = new FormatInfo();
		private readonly OptionsColumn m_optionsColumn = new OptionsColumn();
		private readonly OptionsColumnFilter m_optionsFilter = new OptionsColumnFilter();
		private ColumnView m_view;
		private string m_caption;
		private string m_fieldName = "";
		private int m_width = 75;
		private int m_visibleIndex = -1;
		private bool m_visible;
		private FixedStyle m_fixed;
		private ColumnFilterInfo m_filterInfo;
		private ColumnSortOrder m_sortOrder;
		private int m_groupIndex = -1;
		private RepositoryItem m_columnEdit;

		public GridColumn()
		{
			ImageIndex = -1;
			MinWidth = 20;
		}

		public ColumnView View
		{
			get { return m_view; }
		}

		internal void SetView(ColumnView view)
		{
			m_view = view;
		}

		public string Name { get; set; }
		public object Tag { get; set; }
		public int ImageIndex { get; set; }
		public int MinWidth { get; set; }
		public UnboundColumnType UnboundType { get; set; }

		public string Caption
		{
			get { return string.IsNullOrEmpty(m_caption) ? m_fieldName : m_caption; }
			set { m_caption = value; Changed(); }
		}

		public string FieldName
		{
			get { return m_fieldName; }
			set { m_fieldName = value ?? ""; Changed(); }
		}

		public int Width
		{
			get { return m_width; }
			set { m_width = Math.Max(MinWidth, value); Changed(); }
		}

		/// <summary>Width the column takes on screen; the set width while it is visible.</summary>
		public int VisibleWidth
		{
			get { return m_visibleIndex >= 0 ? m_width : 0; }
		}

		/// <summary>Position among the visible columns, -1 when hidden.</summary>
		public int VisibleIndex
		{
			get { return m_visibleIndex; }
			set
			{
				m_visibleIndex = value < 0 ? -1 : value;
				m_visible = m_visibleIndex >= 0;
				if (m_view != null) m_view.OnColumnVisibilityChanged(this);
				else Changed();
			}
		}

		public bool Visible
		{
			get { return m_visible; }
			set
			{
				if (m_visible == value) return;
				if (m_view != null) VisibleIndex = value ? m_view.VisibleColumnCount : -1;
				else { m_visible = value; m_visibleIndex = value ? int.MaxValue : -1; }
			}
		}

		internal void SetVisibleIndex(int index)
		{
			m_visibleIndex = index;
			m_visible = index >= 0;
		}

		public FixedStyle Fixed
		{
			get { return m_fixed; }
			set { m_fixed = value; Changed(); }
		}

		public ColumnSortOrder SortOrder
		{
			get { return m_sortOrder; }
			set { m_sortOrder = value; if (m_view != null) m_view.RefreshData(); }
		}

		/// <summary>Level of the grouping by this column; -1 when the rows are not grouped by it.</summary>
		public int GroupIndex
		{
			get { return m_groupIndex; }
			set { m_groupIndex = value; if (m_view != null) m_view.RefreshData(); }
		}

		public RepositoryItem ColumnEdit
		{
			get { return m_columnEdit; }
			set { m_columnEdit = value; Changed(); }
		}

		public ColumnFilterInfo FilterInfo
		{
			get { return m_filterInfo; }
			// This stub only stores the filter and does not refresh the view, so rows are
			// refiltered only when something else refreshes the view; in DevExpress, setting
			// FilterInfo applies the filter to the view at once.
			set { m_filterInfo = value; }
		}

		public AppearanceObjectEx AppearanceCell { get { return m_appearanceCell; } }
		public AppearanceObjectEx AppearanceHeader { get { return m_appearanceHeader; } }
		public FormatInfo DisplayFormat { get { return m_displayFormat; } }
		public OptionsColumn OptionsColumn { get { return m_optionsColumn; } }
		public OptionsColumnFilter OptionsFilter { get { return m_optionsFilter; } }

		/// <summary>Whether the column gets its values from CustomUnboundColumnData.</summary>
		public bool IsUnbound
		{
			get { return UnboundType != UnboundColumnType.Bound; }
		}

		private void Changed()
		{
			if (m_view != null) m_view.OnColumnChanged(this);
		}

		public override string ToString()
		{
			return Caption;
		}
	}

	/// <summary>The columns of a view, in the order added.</summary>
	public class GridColumnCollection : IEnumerable<GridColumn>
	{
		private readonly ColumnView m_view;
		private readonly List<GridColumn> m_list = new List<GridColumn>();

		public GridColumnCollection(ColumnView view)
		{
			m_view = view;
		}

		public int Count { get { return m_list.Count; } }

		public GridColumn this[int index] { get { return m_list[index]; } }

		/// <summary>The column showing <paramref name="fieldName"/>, or null.</summary>
		public GridColumn this[string fieldName]
		{
			get { return m_list.Find(delegate(GridColumn c) { return c.FieldName == fieldName; }); }
		}

		public void Add(GridColumn column)
		{
			if (m_list.Contains(column)) return;
			m_list.Add(column);
			column.SetView(m_view);
			m_view.OnColumnsChanged();
		}

		public void AddRange(GridColumn[] columns)
		{
			foreach (GridColumn c in columns)
			{
				if (m_list.Contains(c)) continue;
				m_list.Add(c);
				c.SetView(m_view);
			}
			m_view.OnColumnsChanged();
		}

		public void Clear()
		{
			foreach (GridColumn c in m_list) c.SetView(null);
			m_list.Clear();
			m_view.OnColumnsChanged();
		}

		public IEnumerator<GridColumn> GetEnumerator()
		{
			return m_list.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_list.GetEnumerator();
		}
	}
}

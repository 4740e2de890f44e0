// Stand-in for the DevExpress library (namespace DevExpress.XtraGrid.Views.Grid), written from the program's use of it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Locations;
using DevExpress.XtraGrid.Repository;
using DevExpress.XtraGrid.Scrolling;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
	/// <summary>
	/// Shows the rows in a table of cells. The cells are laid out by the GridControl's row control
	/// (a DataGridView in virtual mode); this view supplies the columns, values, painting and
	/// in-place editing, and raises the custom draw and style events.
	/// </summary>
	public class GridView : ColumnView
	{
		private static readonly IndicatorObjectPainter s_indicatorPainter = new IndicatorObjectPainter();

		private readonly GridOptionsView m_optionsView = new GridOptionsView();
		private readonly GridOptionsBehavior m_optionsBehavior = new GridOptionsBehavior();
		private readonly GridOptionsCustomization m_optionsCustomization = new GridOptionsCustomization();
		private readonly GridOptionsFilter m_optionsFilter = new GridOptionsFilter();
		private readonly GridOptionsMenu m_optionsMenu = new GridOptionsMenu();
		private readonly GridOptionsNavigation m_optionsNavigation = new GridOptionsNavigation();
		private readonly GridOptionsSelection m_optionsSelection = new GridOptionsSelection();
		private readonly GridOptionsPrint m_optionsPrint = new GridOptionsPrint();
		private readonly GridViewAppearances m_appearance = new GridViewAppearances();
		private readonly RepositoryItemTextEdit m_defaultEdit = new RepositoryItemTextEdit();
		private readonly GridInplaceEditor m_editor = new GridInplaceEditor();
		/// <summary>
		/// Because a DataGridView underneath lays out, scrolls and hit-tests the rows, scrolling,
		/// arrow-key navigation and column resizing follow DataGridView's behaviour rather than
		/// DevExpress's, whose GridView draws and scrolls its own rows.
		/// </summary>
		private GridRowsControl m_rows;
		private int m_focusedRowHandle = GridControl.InvalidRowHandle;
		// the focused record as the rows showed it, for RefreshData to find among the new rows
		private object m_focusedRow;
		private GridColumn m_focusedColumn;
		private bool m_syncing;
		// with grouping: the shown rows in order, a data row's handle or ~index of a group row in m_groups
		private List<int> m_display;
		private readonly List<GroupRow> m_groups = new List<GroupRow>();
		private readonly List<string> m_expanded = new List<string>();
		private GridColumn m_dragColumn;

		/// <summary>A group row: the rows from FirstHandle on whose grouped columns up to Level hold the same values.</summary>
		private class GroupRow
		{
			public int Level;
			public GridColumn Column;
			public int FirstHandle;
			public string Key;
		}

		public GridView()
		{
			m_optionsView.GroupPanelChanged += delegate { if (m_rows != null) GridControl.GroupPanel.Visible = m_optionsView.ShowGroupPanel; };
			FocusRectStyle = DrawFocusRectStyle.CellFocus;
			ColumnPanelRowHeight = -1;
			RowHeight = -1;
			FixedLineWidth = 2;
		}

		#region Options

		public GridOptionsView OptionsView { get { return m_optionsView; } }
		public GridOptionsBehavior OptionsBehavior { get { return m_optionsBehavior; } }
		public GridOptionsCustomization OptionsCustomization { get { return m_optionsCustomization; } }
		public GridOptionsFilter OptionsFilter { get { return m_optionsFilter; } }
		public GridOptionsMenu OptionsMenu { get { return m_optionsMenu; } }
		public GridOptionsNavigation OptionsNavigation { get { return m_optionsNavigation; } }
		public GridOptionsSelection OptionsSelection { get { return m_optionsSelection; } }
		public GridOptionsPrint OptionsPrint { get { return m_optionsPrint; } }
		public GridViewAppearances Appearance { get { return m_appearance; } }

		public DrawFocusRectStyle FocusRectStyle { get; set; }
		public BorderStyles BorderStyle { get; set; }
		public ShowButtonModeEnum ShowButtonMode { get; set; }
		public ScrollVisibility HorzScrollVisibility { get; set; }
		public ScrollVisibility VertScrollVisibility { get; set; }
		/// <summary>Height of the column header row; -1 for the font's height.</summary>
		public int ColumnPanelRowHeight { get; set; }
		/// <summary>Height of a data row; -1 for the font's height.</summary>
		public int RowHeight { get; set; }
		/// <summary>Width of the line after the columns fixed at the left.</summary>
		public int FixedLineWidth { get; set; }
		public int RowSeparatorHeight { get; set; }

		#endregion

		#region Events

		public event RowCellCustomDrawEventHandler CustomDrawCell;
		public event ColumnHeaderCustomDrawEventHandler CustomDrawColumnHeader;
		public event RowIndicatorCustomDrawEventHandler CustomDrawRowIndicator;
		public event CustomRowCellEditEventHandler CustomRowCellEdit;
		public event RowCellStyleEventHandler RowCellStyle;

		#endregion

		/// <summary>The row control while this view is shown, else null.</summary>
		protected GridRowsControl RowsControl
		{
			get { return m_rows; }
		}

		#region Activation and layout

		protected internal override void OnActivated(bool active)
		{
			if (active)
			{
				m_rows = GridControl.RowsControl;
				m_rows.CellValueNeeded += onCellValueNeeded;
				m_rows.CellPainting += onCellPainting;
				m_rows.CellMouseClick += onCellMouseClick;
				m_rows.ColumnHeaderMouseClick += onColumnHeaderMouseClick;
				m_rows.CurrentCellChanged += onCurrentCellChanged;
				m_rows.ColumnWidthChanged += onColumnWidthChanged;
				m_rows.SelectionChanged += onSelectionChanged;
				m_rows.Scroll += onScroll;
				m_rows.KeyDown += onKeyDown;
				m_rows.Enter += onFocusChanged;
				m_rows.Leave += onFocusChanged;
				m_rows.MouseDown += onMouseDown;
				m_rows.MouseUp += onMouseUp;
				m_rows.RowPostPaint += onRowPostPaint;
				m_rows.SizeChanged += onSizeChanged;
				GridControl.GroupPanel.Visible = OptionsView.ShowGroupPanel;
				LayoutChanged();
				RefreshData();
			}
			else if (m_rows != null)
			{
				HideEditor();
				m_rows.CellValueNeeded -= onCellValueNeeded;
				m_rows.CellPainting -= onCellPainting;
				m_rows.CellMouseClick -= onCellMouseClick;
				m_rows.ColumnHeaderMouseClick -= onColumnHeaderMouseClick;
				m_rows.CurrentCellChanged -= onCurrentCellChanged;
				m_rows.ColumnWidthChanged -= onColumnWidthChanged;
				m_rows.SelectionChanged -= onSelectionChanged;
				m_rows.Scroll -= onScroll;
				m_rows.KeyDown -= onKeyDown;
				m_rows.Enter -= onFocusChanged;
				m_rows.Leave -= onFocusChanged;
				m_rows.MouseDown -= onMouseDown;
				m_rows.MouseUp -= onMouseUp;
				m_rows.RowPostPaint -= onRowPostPaint;
				m_rows.SizeChanged -= onSizeChanged;
				m_rows = null;
			}
		}

		/// <summary>Line height of a row from the font, or RowHeight.</summary>
		protected int LineHeight
		{
			get { return RowHeight > 0 ? RowHeight : GridControl.Font.Height + 5; }
		}

		/// <summary>The row control's columns: one per visible column.</summary>
		protected virtual IList<object> GetLayoutColumns()
		{
			return new List<object>(VisibleColumns);
		}

		protected virtual string GetLayoutCaption(object layoutColumn)
		{
			return ((GridColumn)layoutColumn).Caption;
		}

		protected virtual int GetLayoutWidth(object layoutColumn)
		{
			return ((GridColumn)layoutColumn).Width;
		}

		protected virtual bool IsLayoutFixedWidth(object layoutColumn)
		{
			GridColumn c = (GridColumn)layoutColumn;
			return c.OptionsColumn.FixedWidth || !c.OptionsColumn.AllowSize;
		}

		protected virtual bool IsLayoutFrozen(object layoutColumn)
		{
			return ((GridColumn)layoutColumn).Fixed == FixedStyle.Left;
		}

		protected virtual void SetLayoutWidth(object layoutColumn, int width)
		{
			((GridColumn)layoutColumn).Width = width;
		}

		/// <summary>Number of lines a data row takes.</summary>
		protected virtual int RowLineCount
		{
			get { return 1; }
		}

		/// <summary>Number of lines the column header takes.</summary>
		protected virtual int HeaderLineCount
		{
			get { return OptionsView.ShowColumnHeaders ? 1 : 0; }
		}

		public override void LayoutChanged()
		{
			if (m_rows == null || IsLocked || m_syncing) return;
			m_syncing = true;
			try
			{
				HideEditor();
				m_rows.SuspendLayout();
				int rowCount = m_rows.RowCount;
				m_rows.Rows.Clear(); // Mono's RowCount = 0 moves the current cell up row by row, which throws while no full row shows
				m_rows.Columns.Clear();
				bool frozen = true;
				IList<object> layout = GetLayoutColumns();
				foreach (object lc in layout)
				{
					DataGridViewTextBoxColumn c = new DataGridViewTextBoxColumn();
					c.Tag = lc;
					c.HeaderText = GetLayoutCaption(lc);
					c.SortMode = DataGridViewColumnSortMode.Programmatic;
					c.MinimumWidth = 10;
					c.Width = Math.Max(10, GetLayoutWidth(lc));
					c.FillWeight = Math.Max(1, GetLayoutWidth(lc));
					bool fixedWidth = IsLayoutFixedWidth(lc);
					c.Resizable = fixedWidth ? DataGridViewTriState.False : DataGridViewTriState.True;
					if (fixedWidth) c.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
					// Only an unbroken run of Fixed = Left columns at the start of the visible
					// order is frozen; Fixed = Right is not handled. For example, with A (Left), B
					// (None) and C (Left) in that order, A is frozen and C scrolls, whereas
					// DevExpress moves fixed columns to their edge whatever their order.
					frozen = frozen && IsLayoutFrozen(lc);
					c.Frozen = frozen;
					m_rows.Columns.Add(c);
				}
				for (int i = m_rows.Columns.Count - 1; i >= 0; i--)
				{
					if (!m_rows.Columns[i].Frozen) continue;
					m_rows.Columns[i].DividerWidth = FixedLineWidth;
					break;
				}

				m_rows.RowHeadersVisible = OptionsView.ShowIndicator;
				m_rows.RowHeadersWidth = 22;
				int header = HeaderLineCount;
				m_rows.ColumnHeadersVisible = header > 0;
				m_rows.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
				if (header > 0) m_rows.ColumnHeadersHeight = ColumnPanelRowHeight > 0 ? ColumnPanelRowHeight : header * (GridControl.Font.Height + 8);
				m_rows.MultiSelect = OptionsSelection.MultiSelect;
				m_rows.AutoSizeColumnsMode = OptionsView.ColumnAutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
				m_rows.RowTemplate.Height = LineHeight * RowLineCount;
				m_rows.AutoSizeRowsMode = OptionsView.RowAutoHeight ? DataGridViewAutoSizeRowsMode.DisplayedCells : DataGridViewAutoSizeRowsMode.None;
				m_rows.DefaultCellStyle.WrapMode = OptionsView.RowAutoHeight ? DataGridViewTriState.True : DataGridViewTriState.False;
				m_rows.DefaultCellStyle.Font = GridControl.Font;
				// Always is treated as Auto: DataGridView shows a bar only when the content
				// overflows, whereas DevExpress shows it at all times; only Never removes a bar.
				bool horz = HorzScrollVisibility != ScrollVisibility.Never, vert = VertScrollVisibility != ScrollVisibility.Never;
				m_rows.ScrollBars = horz && vert ? ScrollBars.Both : horz ? ScrollBars.Horizontal : vert ? ScrollBars.Vertical : ScrollBars.None;
				// Every border style other than NoBorder gives a single line, while DevExpress
				// draws its flat, 3D and skinned borders differently.
				m_rows.BorderStyle = BorderStyle == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
				if (m_rows.Columns.Count > 0) m_rows.RowCount = rowCount;
				m_rows.ResumeLayout();
			}
			finally
			{
				m_syncing = false;
			}
			updateRowCount();
		}

		/// <summary>Re-reads the rows; the focused record keeps the focus where it is still among them.</summary>
		public override void RefreshData()
		{
			object focused = m_focusedRow;
			base.RefreshData();
			for (int handle = 0; focused != null && handle < DataRowCount; handle++)
			{
				if (Equals(GetRow(handle), focused))
				{
					FocusedRowHandle = handle;
					break;
				}
			}
		}

		protected override void OnDataChanged()
		{
			if (m_rows == null || IsLocked) return;
			HideEditor();
			updateRowCount();
			GridControl.UpdateFilterPanel(this, FilterCaption, OptionsView.ShowFilterPanelMode != ShowFilterPanelMode.Never);
		}

		private void updateRowCount()
		{
			if (m_rows == null) return;
			int focused = m_focusedRowHandle;
			buildGroups();
			int count = m_rows.Columns.Count == 0 ? 0 : m_display != null ? m_display.Count : DataRowCount;
			m_syncing = true;
			try
			{
				if (m_display != null || m_rows.RowCount != count)
				{
					m_rows.Rows.Clear();
					m_rows.RowCount = count;
				}
			}
			finally
			{
				m_syncing = false;
			}
			if (DataRowCount == 0) { m_focusedRowHandle = GridControl.InvalidRowHandle; m_focusedRow = null; }
			else FocusedRowHandle = Math.Max(0, Math.Min(focused, DataRowCount - 1));
			m_rows.Invalidate();
			GridControl.UpdateNavigator();
		}

		/// <summary>Lays out the group rows and the data rows of expanded groups; without grouping, no layout.</summary>
		private void buildGroups()
		{
			m_groups.Clear();
			List<GridColumn> grouped = GroupedColumns;
			if (grouped.Count == 0)
			{
				m_display = null;
				return;
			}
			m_display = new List<int>();
			object[] last = null;
			string[] keys = new string[grouped.Count];
			for (int handle = 0; handle < DataRowCount; handle++)
			{
				object[] values = new object[grouped.Count];
				for (int i = 0; i < grouped.Count; i++) values[i] = GetRowCellValue(handle, grouped[i]);
				int level = 0;
				while (last != null && level < grouped.Count && Equals(last[level], values[level])) level++;
				for (; level < grouped.Count; level++)
				{
					keys[level] = (level > 0 ? keys[level - 1] : "") + "\n" + grouped[level].FieldName + "=" + Convert.ToString(values[level]);
					GroupRow group = new GroupRow();
					group.Level = level;
					group.Column = grouped[level];
					group.FirstHandle = handle;
					group.Key = keys[level];
					// A group row is stored as ~n, n being its index in m_groups, so the first
					// group row is -1 and the third is -3. These numbers are not valid row handles
					// here (RowCount and IsValidRowHandle cover data rows only), whereas
					// DevExpress gives group rows negative handles that its row methods and
					// RowCount take in.
					if (shown(keys, level)) m_display.Add(~m_groups.Count);
					m_groups.Add(group);
				}
				last = values;
				if (shown(keys, grouped.Count)) m_display.Add(handle);
			}
		}

		/// <summary>Whether the groups above <paramref name="level"/> are all expanded.</summary>
		private bool shown(string[] keys, int level)
		{
			for (int i = 0; i < level; i++)
			{
				if (!m_expanded.Contains(keys[i])) return false;
			}
			return true;
		}

		/// <summary>Index of the shown row of a data row, or -1 when its group is collapsed.</summary>
		protected int DisplayIndexOf(int rowHandle)
		{
			return m_display == null ? rowHandle : m_display.IndexOf(rowHandle);
		}

		/// <summary>Handle of the data row shown at <paramref name="index"/>; negative for a group row.</summary>
		private int handleAt(int index)
		{
			return m_display == null || index < 0 || index >= m_display.Count ? index : m_display[index];
		}

		#endregion

		#region Rows and focus

		/// <summary>The focused row, or GridControl.InvalidRowHandle when there are no rows.</summary>
		public virtual int FocusedRowHandle
		{
			get { return m_focusedRowHandle; }
			set
			{
				if (!IsValidRowHandle(value)) return;
				m_focusedRowHandle = value;
				m_focusedRow = GetRow(value);
				if (m_rows != null && !m_syncing && m_rows.Columns.Count > 0)
				{
					int col = m_rows.CurrentCell != null ? m_rows.CurrentCell.ColumnIndex : firstVisibleColumn();
					int index = DisplayIndexOf(value);
					// Mono's grid throws when its current cell moves to another row while no full row shows:
					// the row control takes the focused record once rows show again (showFocusedRow).
					if (col >= 0 && index >= 0 && m_rows.DisplayedRowCount(false) > 0 && (m_rows.CurrentCell == null || m_rows.CurrentCell.RowIndex != index || m_rows.CurrentCell.ColumnIndex != col))
					{
						m_syncing = true;
						try { m_rows.CurrentCell = m_rows[col, index]; }
						finally { m_syncing = false; }
					}
					GridControl.UpdateNavigator();
				}
			}
		}

		private int firstVisibleColumn()
		{
			foreach (DataGridViewColumn c in m_rows.Columns)
			{
				if (c.Visible) return c.Index;
			}
			return -1;
		}

		public virtual GridColumn FocusedColumn
		{
			get { return m_focusedColumn; }
			set
			{
				m_focusedColumn = value;
				if (m_rows == null || value == null || !IsValidRowHandle(m_focusedRowHandle)) return;
				int index = LayoutIndexOf(value), row = DisplayIndexOf(m_focusedRowHandle);
				if (index >= 0 && row >= 0) m_rows.CurrentCell = m_rows[index, row];
			}
		}

		/// <summary>Index of the row control's column showing <paramref name="column"/>, or -1.</summary>
		protected virtual int LayoutIndexOf(GridColumn column)
		{
			foreach (DataGridViewColumn c in m_rows.Columns)
			{
				if (c.Tag == column) return c.Index;
			}
			return -1;
		}

		public virtual void MoveNext()
		{
			if (IsValidRowHandle(m_focusedRowHandle + 1)) FocusedRowHandle = m_focusedRowHandle + 1;
		}

		public virtual void MakeRowVisible(int rowHandle, bool invalidate)
		{
			int index = DisplayIndexOf(rowHandle);
			if (m_rows == null || !IsValidRowHandle(rowHandle) || m_rows.Columns.Count == 0 || index < 0) return;
			// The current cell set again is scrolled into view, as the arrow keys scroll it (Mono's grid
			// only stores FirstDisplayedScrollingRowIndex and leaves rows scrolled past marked Displayed).
			if (m_rows.CurrentCell != null && m_rows.CurrentCell.RowIndex == index) m_rows.CurrentCell = m_rows.CurrentCell;
			if (!m_rows.Rows[index].Displayed) m_rows.FirstDisplayedScrollingRowIndex = index;
			if (invalidate) InvalidateRow(rowHandle);
		}

		/// <summary>The selected rows in row order; with no selection, the focused row.</summary>
		public virtual int[] GetSelectedRows()
		{
			List<int> rows = new List<int>();
			if (m_rows != null)
			{
				foreach (DataGridViewRow r in m_rows.SelectedRows)
				{
					if (handleAt(r.Index) >= 0) rows.Add(handleAt(r.Index));
				}
			}
			if (rows.Count == 0 && IsValidRowHandle(m_focusedRowHandle)) rows.Add(m_focusedRowHandle);
			rows.Sort();
			return rows.ToArray();
		}

		public virtual int SelectedRowsCount
		{
			get { return GetSelectedRows().Length; }
		}

		public bool IsRowSelected(int rowHandle)
		{
			int index = DisplayIndexOf(rowHandle);
			if (m_rows == null || !IsValidRowHandle(rowHandle) || index < 0 || index >= m_rows.RowCount) return rowHandle == m_focusedRowHandle;
			return (m_rows.Rows.GetRowState(index) & DataGridViewElementStates.Selected) != 0;
		}

		public override void InvalidateRow(int rowHandle)
		{
			int index = rowHandle >= 0 ? DisplayIndexOf(rowHandle) : -1;
			if (m_rows != null && index >= 0 && index < m_rows.RowCount) m_rows.InvalidateRow(index);
		}

		public override void Invalidate()
		{
			if (m_rows != null) m_rows.Invalidate();
		}

		/// <summary>Ungroups the rows.</summary>
		public virtual void ClearGrouping()
		{
			BeginUpdate();
			foreach (GridColumn c in Columns) c.GroupIndex = -1;
			EndUpdate();
			m_expanded.Clear();
			RefreshData();
		}

		/// <summary>Paints the group panel: a hint, or the grouped columns' headers from left to right.</summary>
		public void DrawGroupPanel(Graphics graphics, Rectangle bounds)
		{
			using (GraphicsCache cache = new GraphicsCache(graphics))
			{
				AppearanceObject a = GetHeaderAppearance(m_appearance.GroupPanel);
				a.DrawBackground(cache, bounds);
				List<GridColumn> grouped = GroupedColumns;
				if (grouped.Count == 0)
					TextRenderer.DrawText(graphics, "Drag a column header here to group by that column", GridControl.Font, bounds, SystemColors.ControlLightLight, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
				for (int i = 0; i < grouped.Count; i++)
					DrawColumnHeader(cache, grouped[i], groupHeaderBounds(i));
			}
		}

		private Rectangle groupHeaderBounds(int level)
		{
			// Each grouped header gets a fixed 120-pixel box at a 130-pixel step, whatever its
			// caption; DevExpress sizes each group panel header to its caption.
			return new Rectangle(6 + level * 130, 6, 120, GridControl.GroupPanel.Height - 12);
		}

		/// <summary>A click on a grouped column's header in the group panel ungroups by that column.</summary>
		public void GroupPanelClick(Point pt)
		{
			// A plain click here ungroups by that column; in DevExpress a click on a header in the
			// group panel reverses that column's sort order, and a column is ungrouped by dragging
			// it out of the panel.
			List<GridColumn> grouped = GroupedColumns;
			for (int i = 0; i < grouped.Count; i++)
			{
				if (!groupHeaderBounds(i).Contains(pt)) continue;
				BeginUpdate();
				grouped[i].GroupIndex = -1;
				for (int j = i + 1; j < grouped.Count; j++) grouped[j].GroupIndex = j - 1;
				EndUpdate();
				RefreshData();
				GridControl.GroupPanel.Invalidate();
				return;
			}
		}

		public void SetFocusedRowCellValue(GridColumn column, object value)
		{
			if (!IsValidRowHandle(m_focusedRowHandle)) return;
			SetRowCellValue(m_focusedRowHandle, column, value);
			if (m_editor.IsShown && m_editor.RowHandle == m_focusedRowHandle && m_editor.Column == column)
				m_editor.Editor.EditValue = value;
		}

		/// <summary>Posts the active editor's value and redraws the focused row.</summary>
		public void UpdateCurrentRow()
		{
			CloseEditor();
			InvalidateRow(m_focusedRowHandle);
		}

		#endregion

		#region Editing

		/// <summary>The in-place editor of the focused cell, or null.</summary>
		public BaseEdit ActiveEditor
		{
			get { return m_editor.IsShown ? m_editor.Editor : null; }
		}

		public override RepositoryItem GetRowCellRepositoryItem(int rowHandle, GridColumn column)
		{
			RepositoryItem item = column.ColumnEdit;
			if (CustomRowCellEdit != null)
			{
				CustomRowCellEditEventArgs e = new CustomRowCellEditEventArgs(rowHandle, column, item);
				CustomRowCellEdit(this, e);
				item = e.RepositoryItem;
			}
			return item;
		}

		private bool canEdit(GridColumn column, RepositoryItem item)
		{
			return OptionsBehavior.Editable && column.OptionsColumn.AllowEdit && !column.OptionsColumn.ReadOnly
				&& column.OptionsColumn.AllowFocus && (item == null || !item.ReadOnly);
		}

		/// <summary>Opens the editor of the focused cell.</summary>
		public void ShowEditor()
		{
			if (m_rows == null || m_focusedColumn == null || !IsValidRowHandle(m_focusedRowHandle)) return;
			int row = m_focusedRowHandle;
			GridColumn column = m_focusedColumn;
			RepositoryItem item = GetRowCellRepositoryItem(row, column);
			if (!canEdit(column, item)) return;
			BaseEdit editor = (item ?? m_defaultEdit).CreateEditor();
			if (editor == null) return;
			HideEditor();
			editor.SetInitialValue(GetRowCellValue(row, column));
			m_editor.Show(m_rows, editor, row, column, GetCellBounds(row, column));
			m_editor.Editor.KeyDown += onEditorKeyDown;
		}

		/// <summary>Posts the active editor's value to the row and closes the editor.</summary>
		public virtual void CloseEditor()
		{
			if (!m_editor.IsShown) return;
			int row = m_editor.RowHandle;
			GridColumn column = m_editor.Column;
			object value = m_editor.Editor.EditValue;
			bool changed = !Equals(value, m_editor.InitialValue);
			HideEditor();
			if (changed && IsValidRowHandle(row)) SetRowCellValue(row, column, value);
		}

		/// <summary>Closes the active editor, dropping its value.</summary>
		public void HideEditor()
		{
			if (!m_editor.IsShown) return;
			m_editor.Editor.KeyDown -= onEditorKeyDown;
			bool focus = m_editor.Editor.ContainsFocus;
			m_editor.Hide();
			if (focus && m_rows != null) m_rows.Focus();
		}

		private void onEditorKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter && !e.Control) { CloseEditor(); e.Handled = true; }
			else if (e.KeyCode == Keys.Escape) { HideEditor(); e.Handled = true; }
		}

		/// <summary>Bounds of a cell in the control's coordinates.</summary>
		protected virtual Rectangle GetCellBounds(int rowHandle, GridColumn column)
		{
			int index = LayoutIndexOf(column), row = DisplayIndexOf(rowHandle);
			return index < 0 || row < 0 ? Rectangle.Empty : m_rows.GetCellDisplayRectangle(index, row, false);
		}

		#endregion

		#region Hit testing

		public GridHitInfo CalcHitInfo(int x, int y)
		{
			return CalcHitInfo(new Point(x, y));
		}

		/// <summary>What lies at <paramref name="pt"/> (in the GridControl's coordinates).</summary>
		public virtual GridHitInfo CalcHitInfo(Point pt)
		{
			GridHitInfo info = CreateHitInfo();
			info.HitPoint = pt;
			if (m_rows == null) return info;
			DataGridView.HitTestInfo hit = m_rows.HitTest(pt.X, pt.Y);
			switch (hit.Type)
			{
				case DataGridViewHitTestType.Cell:
					info.RowHandle = handleAt(hit.RowIndex);
					// A group row's cell gives no hit here: HitTest stays None while RowHandle
					// keeps the negative value, whereas DevExpress reports a group row hit.
					if (info.RowHandle < 0) break;
					info.HitTest = GridHitTest.RowCell;
					info.Column = ColumnAt(hit.ColumnIndex, hit.RowIndex, pt, info);
					break;
				case DataGridViewHitTestType.ColumnHeader:
					info.HitTest = GridHitTest.Column;
					info.Column = ColumnAt(hit.ColumnIndex, -1, pt, info);
					break;
				case DataGridViewHitTestType.RowHeader:
					info.HitTest = GridHitTest.RowIndicator;
					info.RowHandle = handleAt(hit.RowIndex);
					break;
			}
			return info;
		}

		protected virtual GridHitInfo CreateHitInfo()
		{
			return new GridHitInfo();
		}

		/// <summary>The column at a point of the row control's column <paramref name="layoutIndex"/>.</summary>
		protected virtual GridColumn ColumnAt(int layoutIndex, int rowIndex, Point pt, GridHitInfo info)
		{
			return layoutIndex < 0 ? null : m_rows.Columns[layoutIndex].Tag as GridColumn;
		}

		#endregion

		#region Painting

		/// <summary>The appearance of a cell after row, column, selection and RowCellStyle settings.</summary>
		protected AppearanceObject GetCellAppearance(int rowHandle, GridColumn column)
		{
			AppearanceObject a = new AppearanceObject();
			a.BackColor = SystemColors.Window;
			a.ForeColor = SystemColors.WindowText;
			a.Font = GridControl.Font;
			m_appearance.Row.ApplyTo(a);
			if (rowHandle % 2 == 0 && OptionsView.EnableAppearanceEvenRow) m_appearance.EvenRow.ApplyTo(a);
			if (rowHandle % 2 == 1 && OptionsView.EnableAppearanceOddRow) m_appearance.OddRow.ApplyTo(a);
			column.AppearanceCell.ApplyTo(a);
			bool focusedRow = rowHandle == m_focusedRowHandle;
			bool selected = IsRowSelected(rowHandle);
			bool hasFocus = GridControl.ContainsFocus;
			if (selected || focusedRow)
			{
				if (!hasFocus && OptionsSelection.EnableAppearanceHideSelection)
					m_appearance.HideSelectionRow.ApplyTo(a);
				else if (focusedRow && OptionsSelection.EnableAppearanceFocusedRow)
					m_appearance.FocusedRow.ApplyTo(a);
				else if (selected && (!focusedRow || OptionsSelection.MultiSelect))
					m_appearance.SelectedRow.ApplyTo(a);
			}
			if (focusedRow && column == m_focusedColumn && hasFocus && OptionsSelection.EnableAppearanceFocusedCell && OptionsBehavior.Editable)
			{
				a.BackColor = SystemColors.Window;
				a.ForeColor = SystemColors.WindowText;
				m_appearance.FocusedCell.ApplyTo(a);
			}
			if (RowCellStyle != null) RowCellStyle(this, new RowCellStyleEventArgs(rowHandle, column, a));
			return a;
		}

		/// <summary>Paints one cell: style, CustomDrawCell, then the editor's way of showing the value.</summary>
		protected void DrawCell(GraphicsCache cache, int rowHandle, GridColumn column, Rectangle bounds)
		{
			AppearanceObject a = GetCellAppearance(rowHandle, column);
			object value = GetRowCellValue(rowHandle, column);
			string text = GetRowCellDisplayText(rowHandle, column);
			RowCellCustomDrawEventArgs e = new RowCellCustomDrawEventArgs(cache, bounds, a, rowHandle, column, value, text);
			if (CustomDrawCell != null) CustomDrawCell(this, e);
			if (!e.Handled)
			{
				a.DrawBackground(cache, bounds);
				RepositoryItem item = GetRowCellRepositoryItem(rowHandle, column);
				// Default, ShowForFocusedCell and ShowForFocusedRow all show buttons only in the
				// focused cell here; DevExpress's ShowForFocusedRow shows them in every cell of
				// the focused row.
				bool showButtons = ShowButtonMode == ShowButtonModeEnum.ShowAlways
					|| (ShowButtonMode != ShowButtonModeEnum.ShowOnlyInEditor && rowHandle == m_focusedRowHandle && column == m_focusedColumn);
				EditorCellPainter.Draw(cache, item ?? m_defaultEdit, value, e.DisplayText, a, bounds, showButtons && canEdit(column, item));
			}
			// Only CellFocus draws a focus rectangle; RowFocus draws none here, while DevExpress
			// frames the whole focused row.
			if (rowHandle == m_focusedRowHandle && column == m_focusedColumn && FocusRectStyle == DrawFocusRectStyle.CellFocus && m_rows.Focused)
				ControlPaint.DrawFocusRectangle(cache.Graphics, new Rectangle(bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1));
		}

		/// <summary>Paints a cell of the row control's column <paramref name="layoutIndex"/>.</summary>
		protected virtual void DrawLayoutCell(GraphicsCache cache, int rowHandle, int layoutIndex, Rectangle bounds)
		{
			DrawCell(cache, rowHandle, (GridColumn)m_rows.Columns[layoutIndex].Tag, bounds);
		}

		/// <summary>Paints a header of the row control's column <paramref name="layoutIndex"/>.</summary>
		protected virtual void DrawLayoutHeader(GraphicsCache cache, int layoutIndex, Rectangle bounds)
		{
			DrawColumnHeader(cache, (GridColumn)m_rows.Columns[layoutIndex].Tag, bounds);
		}

		protected AppearanceObject GetHeaderAppearance(AppearanceObject own)
		{
			AppearanceObject a = new AppearanceObject();
			a.Font = GridControl.Font;
			m_appearance.HeaderPanel.ApplyTo(a);
			own.ApplyTo(a);
			return a;
		}

		protected void DrawHeaderBackground(GraphicsCache cache, AppearanceObject a, Rectangle bounds)
		{
			a.DrawBackground(cache, bounds);
			Pen pen = cache.GetPen(a.BorderColor.IsEmpty ? SystemColors.ControlDark : a.BorderColor);
			cache.Graphics.DrawLine(pen, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom - 1);
			cache.Graphics.DrawLine(pen, bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);
			cache.Graphics.DrawLine(cache.GetPen(SystemColors.ControlLightLight), bounds.Left, bounds.Top, bounds.Right - 2, bounds.Top);
		}

		protected void DrawColumnHeader(GraphicsCache cache, GridColumn column, Rectangle bounds)
		{
			AppearanceObject a = GetHeaderAppearance(column.AppearanceHeader);
			ColumnHeaderCustomDrawEventArgs e = new ColumnHeaderCustomDrawEventArgs(cache, bounds, column, a);
			if (CustomDrawColumnHeader != null) CustomDrawColumnHeader(this, e);
			if (e.Handled) return;
			DrawHeaderBackground(cache, a, bounds);
			Rectangle r = Rectangle.Inflate(bounds, -3, 0);
			if (Images != null && column.ImageIndex >= 0 && column.ImageIndex < Images.Images.Count)
			{
				Image image = Images.Images[column.ImageIndex];
				int x = column.OptionsColumn.ShowCaption && column.Caption.Length > 0 ? r.X : r.X + (r.Width - image.Width) / 2;
				cache.Graphics.DrawImage(image, x, r.Y + (r.Height - image.Height) / 2, image.Width, image.Height);
				r.X += image.Width + 2;
				r.Width -= image.Width + 2;
			}
			if (column.SortOrder != ColumnSortOrder.None && r.Width > 12)
			{
				int cx = r.Right - 6, cy = r.Y + r.Height / 2;
				Point[] glyph = column.SortOrder == ColumnSortOrder.Ascending
					? new[] { new Point(cx - 4, cy + 2), new Point(cx + 4, cy + 2), new Point(cx, cy - 2) }
					: new[] { new Point(cx - 4, cy - 2), new Point(cx + 4, cy - 2), new Point(cx, cy + 2) };
				cache.Graphics.FillPolygon(cache.GetSolidBrush(SystemColors.ControlDark), glyph);
				r.Width -= 12;
			}
			if (column.OptionsColumn.ShowCaption && r.Width > 0) a.DrawString(cache, column.Caption, r);
		}

		private void drawIndicator(GraphicsCache cache, int rowHandle, Rectangle bounds)
		{
			IndicatorObjectInfoArgs info = new IndicatorObjectInfoArgs();
			info.Bounds = bounds;
			info.Cache = cache;
			info.State = ObjectState.Normal;
			// State stays Normal and only the focused row gets image 0, so a row being edited
			// still shows the arrow; DevExpress's indicator also marks edited rows and the new
			// item row with their own images.
			info.ImageIndex = rowHandle == m_focusedRowHandle ? 0 : -1;
			RowIndicatorCustomDrawEventArgs e = new RowIndicatorCustomDrawEventArgs(cache, rowHandle, info, s_indicatorPainter);
			if (CustomDrawRowIndicator != null) CustomDrawRowIndicator(this, e);
			if (!e.Handled) s_indicatorPainter.DrawObject(info);
		}

		private void drawGridLines(GraphicsCache cache, Rectangle bounds)
		{
			if (OptionsView.ShowVerticalLines != DefaultBoolean.False)
				cache.Graphics.DrawLine(m_appearance.VertLine.GetForePen(cache), bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom - 1);
			if (OptionsView.ShowHorizontalLines != DefaultBoolean.False)
				cache.Graphics.DrawLine(m_appearance.HorzLine.GetForePen(cache), bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);
		}

		#endregion

		#region Row control events

		private void onCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
		{
			GridColumn column = m_rows.Columns[e.ColumnIndex].Tag as GridColumn;
			int handle = handleAt(e.RowIndex);
			if (column != null && IsValidRowHandle(handle)) e.Value = GetRowCellDisplayText(handle, column);
		}

		private void onCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			if (m_syncing) return;
			using (GraphicsCache cache = new GraphicsCache(e.Graphics))
			{
				Rectangle bounds = e.CellBounds;
				int handle = handleAt(e.RowIndex);
				if (e.RowIndex >= 0 && handle < 0)
					// the group row's text is drawn over its whole width after its cells
					cache.Graphics.FillRectangle(cache.GetSolidBrush(SystemColors.Control), bounds);
				else if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
				{
					if (!IsValidRowHandle(handle)) return;
					// frozen divider stays outside the painted cell
					if (m_rows.Columns[e.ColumnIndex].DividerWidth > 0) bounds.Width -= m_rows.Columns[e.ColumnIndex].DividerWidth;
					DrawLayoutCell(cache, handle, e.ColumnIndex, bounds);
					drawGridLines(cache, bounds);
				}
				else if (e.RowIndex == -1 && e.ColumnIndex >= 0)
					DrawLayoutHeader(cache, e.ColumnIndex, bounds);
				else if (e.ColumnIndex == -1 && e.RowIndex >= 0)
					drawIndicator(cache, handle, bounds);
				else
					DrawHeaderBackground(cache, GetHeaderAppearance(new AppearanceObject()), bounds);
			}
			e.Handled = true;
		}

		private void onCellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || e.RowIndex < 0 || e.ColumnIndex < 0) return;
			// Any left click on a group row's cell toggles it here; in DevExpress a single click
			// toggles only on the expand button, and a double click anywhere on the row toggles
			// it.
			if (handleAt(e.RowIndex) < 0)
			{
				// a click on a group row expands or collapses it
				string key = m_groups[~handleAt(e.RowIndex)].Key;
				if (!m_expanded.Remove(key)) m_expanded.Add(key);
				updateRowCount();
				return;
			}
			Point pt = m_rows.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Location;
			pt.Offset(e.X, e.Y);
			GridHitInfo hit = CalcHitInfo(pt);
			GridColumn column = hit.Column;
			if (column == null || !hit.InRowCell) return;
			if (column != m_focusedColumn) m_focusedColumn = column;
			RepositoryItem item = GetRowCellRepositoryItem(e.RowIndex, column);
			if (item is RepositoryItemCheckEdit)
			{
				if (!canEdit(column, item)) return;
				object value = GetRowCellValue(e.RowIndex, column);
				SetRowCellValue(e.RowIndex, column, !(value is bool && (bool)value));
				return;
			}
			ShowEditor();
			ButtonEdit buttons = ActiveEditor as ButtonEdit;
			Rectangle cell = GetCellBounds(e.RowIndex, column);
			// The editor's last button is clicked whenever the pointer falls in the rightmost
			// ButtonWidth pixels of the cell, whichever button is drawn there; DevExpress clicks
			// the button actually under the pointer.
			if (buttons != null && buttons.Properties.Buttons.Count > 0 && pt.X >= cell.Right - EditorCellPainter.ButtonWidth)
				buttons.PerformClick(buttons.Properties.Buttons[buttons.Properties.Buttons.Count - 1]);
		}

		private void onColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || e.ColumnIndex < 0 || !OptionsCustomization.AllowSort) return;
			Point pt = m_rows.GetCellDisplayRectangle(e.ColumnIndex, -1, false).Location;
			pt.Offset(e.X, e.Y);
			GridColumn column = CalcHitInfo(pt).Column;
			if (column == null || column.OptionsColumn.AllowSort == DefaultBoolean.False) return;
			ColumnSortOrder order = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
			BeginUpdate();
			// Without Shift the sort on every other column is dropped, and with Shift this column
			// is added to the sort; unlike DevExpress, Ctrl+click does not clear the column's
			// sort, so a click only flips it between ascending and descending.
			if ((Control.ModifierKeys & Keys.Shift) == 0)
			{
				foreach (GridColumn c in Columns) c.SortOrder = ColumnSortOrder.None;
			}
			column.SortOrder = order;
			EndUpdate();
			RefreshData();
		}

		/// <summary>Once the new size is laid out, the row control takes and shows the focused record it could not take while no full row showed.</summary>
		private void onSizeChanged(object sender, EventArgs e)
		{
			if (m_rows.IsHandleCreated) m_rows.BeginInvoke(new MethodInvoker(showFocusedRow));
		}

		private void showFocusedRow()
		{
			if (m_rows == null || m_rows.DisplayedRowCount(false) == 0 || m_rows.CurrentCell != null && m_rows.CurrentCell.RowIndex == DisplayIndexOf(m_focusedRowHandle)) return;
			FocusedRowHandle = m_focusedRowHandle;
			MakeRowVisible(m_focusedRowHandle, false);
		}

		private void onCurrentCellChanged(object sender, EventArgs e)
		{
			if (m_syncing || m_rows.CurrentCell == null) return;
			CloseEditor();
			int previous = m_focusedRowHandle;
			m_focusedRowHandle = handleAt(m_rows.CurrentCell.RowIndex);
			m_focusedRow = GetRow(m_focusedRowHandle);
			GridColumn column = m_rows.Columns[m_rows.CurrentCell.ColumnIndex].Tag as GridColumn;
			if (column != null) m_focusedColumn = column;
			if (previous != m_focusedRowHandle) InvalidateRow(previous);
			InvalidateRow(m_focusedRowHandle);
			GridControl.UpdateNavigator();
		}

		private void onMouseDown(object sender, MouseEventArgs e)
		{
			m_dragColumn = null;
			if (e.Button != MouseButtons.Left || !OptionsCustomization.AllowGroup || !OptionsView.ShowGroupPanel) return;
			GridColumn column = CalcHitInfo(e.Location).InColumnPanel ? CalcHitInfo(e.Location).Column : null;
			if (column != null && column.OptionsColumn.AllowGroup != DefaultBoolean.False && column.GroupIndex < 0) m_dragColumn = column;
		}

		/// <summary>A column header let go over the group panel groups the rows by that column.</summary>
		private void onMouseUp(object sender, MouseEventArgs e)
		{
			GridColumn column = m_dragColumn;
			m_dragColumn = null;
			Control panel = GridControl.GroupPanel;
			if (column == null || !panel.ClientRectangle.Contains(panel.PointToClient(m_rows.PointToScreen(e.Location)))) return;
			// The column grouped by dragging always becomes the last grouping level, and no drag
			// image is shown, whereas DevExpress lets the drop position among the grouped headers
			// pick the level.
			column.GroupIndex = GroupedColumns.Count;
			panel.Invalidate();
		}

		private void onRowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
		{
			int handle = handleAt(e.RowIndex);
			if (handle >= 0 || m_display == null) return;
			GroupRow group = m_groups[~handle];
			Rectangle r = e.RowBounds;
			r.X += (m_rows.RowHeadersVisible ? m_rows.RowHeadersWidth : 0) + group.Level * 16 + 4;
			r.Width = Math.Max(0, e.RowBounds.Right - r.X);
			string sign = m_expanded.Contains(group.Key) ? "[-] " : "[+] ";
			string text = sign + group.Column.Caption + ": " + GetRowCellDisplayText(group.FirstHandle, group.Column);
			using (Font bold = new Font(GridControl.Font, FontStyle.Bold))
				TextRenderer.DrawText(e.Graphics, text, bold, r, SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
		}

		private void onColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
		{
			if (m_syncing || e.Column.Tag == null) return;
			m_syncing = true;
			try { SetLayoutWidth(e.Column.Tag, e.Column.Width); }
			finally { m_syncing = false; }
		}

		private void onSelectionChanged(object sender, EventArgs e)
		{
			m_rows.Invalidate();
		}

		private void onScroll(object sender, ScrollEventArgs e)
		{
			CloseEditor();
		}

		private void onFocusChanged(object sender, EventArgs e)
		{
			m_rows.Invalidate();
		}

		private void onKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F2 || (e.KeyCode == Keys.Enter && OptionsBehavior.Editable))
			{
				ShowEditor();
				e.Handled = m_editor.IsShown;
			}
		}

		#endregion
	}
}

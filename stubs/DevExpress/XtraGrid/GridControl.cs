// Stand-in for the DevExpress library (namespace DevExpress.XtraGrid), written from the program's use of it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Scrolling;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
	/// <summary>
	/// A control showing its DataSource through its MainView. The rows are laid out by a row
	/// control filling the grid; below it are the filter panel and the navigator. Mouse and key
	/// events of the row control are raised as the grid's own, in the grid's coordinates.
	/// </summary>
	public class GridControl : Control, ISupportInitialize
	{
		/// <summary>Row handle of no row.</summary>
		public const int InvalidRowHandle = int.MinValue;

		private readonly GridRowsControl m_rows = new GridRowsControl();
		private readonly Panel m_groupPanel = new Panel();
		private readonly Panel m_filterPanel = new Panel();
		private readonly Label m_filterText = new Label();
		private readonly BaseViewCollection m_views = new BaseViewCollection();
		private readonly RepositoryItemCollection m_repositoryItems = new RepositoryItemCollection();
		private readonly GridLevelTree m_levelTree = new GridLevelTree();
		private GridControlNavigator m_navigator;
		private BaseView m_mainView;
		private object m_dataSource;
		private int m_lockUpdate;

		public GridControl()
		{
			m_rows.Dock = DockStyle.Fill;
			Controls.Add(m_rows);

			Button clear = new Button();
			clear.Text = "x";
			clear.Dock = DockStyle.Left;
			clear.Width = 22;
			clear.FlatStyle = FlatStyle.Flat;
			clear.Click += delegate { ColumnView view = m_mainView as ColumnView; if (view != null) view.ClearColumnsFilter(); };
			m_filterText.Dock = DockStyle.Fill;
			m_filterText.TextAlign = ContentAlignment.MiddleLeft;
			m_filterPanel.Controls.Add(m_filterText);
			m_filterPanel.Controls.Add(clear);
			m_filterPanel.Dock = DockStyle.Bottom;
			m_filterPanel.Height = 22;
			m_filterPanel.Visible = false;
			Controls.Add(m_filterPanel);

			// the view paints the group panel and takes its clicks
			m_groupPanel.Dock = DockStyle.Top;
			m_groupPanel.Height = 34;
			m_groupPanel.Visible = false;
			m_groupPanel.Paint += delegate(object sender, PaintEventArgs e) { GridView view = m_mainView as GridView; if (view != null) view.DrawGroupPanel(e.Graphics, m_groupPanel.ClientRectangle); };
			m_groupPanel.MouseClick += delegate(object sender, MouseEventArgs e) { GridView view = m_mainView as GridView; if (view != null) view.GroupPanelClick(e.Location); };
			Controls.Add(m_groupPanel);

			m_navigator = CreateEmbeddedNavigator();
			m_navigator.Dock = DockStyle.Bottom;
			m_navigator.Visible = false;
			Controls.Add(m_navigator);

			m_rows.MouseDown += delegate(object sender, MouseEventArgs e) { OnMouseDown(e); if (m_mainView != null) m_mainView.RaiseMouseDown(e); };
			m_rows.MouseUp += delegate(object sender, MouseEventArgs e) { OnMouseUp(e); };
			m_rows.MouseMove += delegate(object sender, MouseEventArgs e) { OnMouseMove(e); };
			m_rows.Click += delegate(object sender, EventArgs e) { OnClick(e); };
			m_rows.DoubleClick += delegate(object sender, EventArgs e) { OnDoubleClick(e); };
			m_rows.KeyDown += delegate(object sender, KeyEventArgs e) { OnKeyDown(e); };
			m_rows.KeyUp += delegate(object sender, KeyEventArgs e) { OnKeyUp(e); };
			m_rows.KeyPress += delegate(object sender, KeyPressEventArgs e) { OnKeyPress(e); if (m_mainView != null) m_mainView.RaiseKeyPress(e); };
		}

		/// <summary>The navigator shown below the rows when UseEmbeddedNavigator is set.</summary>
		protected virtual GridControlNavigator CreateEmbeddedNavigator()
		{
			return new GridControlNavigator(this);
		}

		/// <summary>The control laying out the rows of the main view.</summary>
		public GridRowsControl RowsControl
		{
			get { return m_rows; }
		}

		public virtual object DataSource
		{
			get { return m_dataSource; }
			set
			{
				IBindingList list = bindingList(m_dataSource);
				if (list != null) list.ListChanged -= dataSource_ListChanged;
				m_dataSource = value;
				list = bindingList(value);
				if (list != null) list.ListChanged += dataSource_ListChanged;
				RefreshDataSource();
			}
		}

		private static IBindingList bindingList(object source)
		{
			IListSource listSource = source as IListSource;
			return (listSource != null ? listSource.GetList() : source) as IBindingList;
		}

		/// <summary>Rows added to, removed from or reset in a bound list show at once.</summary>
		private void dataSource_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType != ListChangedType.ItemChanged) RefreshDataSource();
		}

		public virtual BaseView MainView
		{
			get { return m_mainView; }
			set
			{
				if (m_mainView == value) return;
				if (m_mainView != null) m_mainView.OnActivated(false);
				m_mainView = value;
				if (value != null)
				{
					value.GridControl = this;
					value.OnActivated(true);
				}
				UpdateNavigator();
			}
		}

		/// <summary>The views registered with this control.</summary>
		public BaseViewCollection ViewCollection
		{
			get { return m_views; }
		}

		public RepositoryItemCollection RepositoryItems
		{
			get { return m_repositoryItems; }
		}

		public GridLevelTree LevelTree
		{
			get { return m_levelTree; }
		}

		public GridControlNavigator EmbeddedNavigator
		{
			get { return m_navigator; }
		}

		public bool UseEmbeddedNavigator
		{
			get { return m_navigator.Visible; }
			set { m_navigator.Visible = value; }
		}

		/// <summary>Re-reads the data source into the main view.</summary>
		public virtual void RefreshDataSource()
		{
			if (m_lockUpdate == 0 && m_mainView != null) m_mainView.RefreshData();
		}

		public void BeginUpdate()
		{
			m_lockUpdate++;
			m_rows.SuspendLayout();
		}

		public void EndUpdate()
		{
			if (m_lockUpdate > 0) m_lockUpdate--;
			m_rows.ResumeLayout();
			if (m_lockUpdate == 0) RefreshDataSource();
		}

		public void BeginInit()
		{
			BeginUpdate();
		}

		public void EndInit()
		{
			EndUpdate();
		}

		/// <summary>Shows the filter panel with the caption of the filters in force, or hides it.</summary>
		public void UpdateFilterPanel(BaseView view, string caption, bool allowed)
		{
			if (view != m_mainView) return;
			m_filterText.Text = caption;
			m_filterPanel.Visible = allowed && !string.IsNullOrEmpty(caption);
		}

		/// <summary>The panel above the rows a column header is dragged to, to group the rows by it.</summary>
		public Control GroupPanel
		{
			get { return m_groupPanel; }
		}

		public void UpdateNavigator()
		{
			m_navigator.UpdateText();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			if (m_mainView != null) m_mainView.LayoutChanged();
		}
	}

	/// <summary>The navigator of a GridControl: moves the focus in its main view.</summary>
	public class GridControlNavigator : ControlNavigator
	{
		private readonly GridControl m_grid;

		public GridControlNavigator(GridControl grid)
		{
			m_grid = grid;
			Buttons.PrevPage.Visible = false;
			Buttons.NextPage.Visible = false;
		}

		protected GridControl Grid
		{
			get { return m_grid; }
		}

		private GridView view
		{
			get { return m_grid == null ? null : m_grid.MainView as GridView; }
		}

		protected override void DoAction(NavigatorButtonType type)
		{
			GridView v = view;
			if (v == null || v.DataRowCount == 0) return;
			int focused = Math.Max(0, v.FocusedRowHandle);
			int page = Math.Max(1, m_grid.RowsControl.DisplayedRowCount(false));
			switch (type)
			{
				case NavigatorButtonType.First: v.FocusedRowHandle = 0; break;
				case NavigatorButtonType.PrevPage: v.FocusedRowHandle = Math.Max(0, focused - page); break;
				case NavigatorButtonType.Prev: v.FocusedRowHandle = Math.Max(0, focused - 1); break;
				case NavigatorButtonType.Next: v.FocusedRowHandle = Math.Min(v.DataRowCount - 1, focused + 1); break;
				case NavigatorButtonType.NextPage: v.FocusedRowHandle = Math.Min(v.DataRowCount - 1, focused + page); break;
				case NavigatorButtonType.Last: v.FocusedRowHandle = v.DataRowCount - 1; break;
				case NavigatorButtonType.Remove: v.DeleteRow(focused); break;
				case NavigatorButtonType.Edit: v.ShowEditor(); break;
				case NavigatorButtonType.EndEdit: v.CloseEditor(); break;
				case NavigatorButtonType.CancelEdit: v.HideEditor(); break;
			}
			v.MakeRowVisible(v.FocusedRowHandle, false);
		}

		protected override string GetText()
		{
			GridView v = view;
			if (v == null || v.DataRowCount == 0) return "";
			return string.Format("Record {0} of {1}", v.FocusedRowHandle + 1, v.DataRowCount);
		}
	}

	/// <summary>A level of detail views under the main view.</summary>
	public class GridLevelNode
	{
		private readonly GridLevelNodeCollection m_nodes = new GridLevelNodeCollection();

		public string RelationName { get; set; }
		public BaseView LevelTemplate { get; set; }
		public GridLevelNodeCollection Nodes { get { return m_nodes; } }
	}

	public class GridLevelNodeCollection : List<GridLevelNode>
	{
	}

	/// <summary>The detail levels of a GridControl. The stand-in keeps them; detail rows are not shown.</summary>
	public class GridLevelTree
	{
		private readonly GridLevelNodeCollection m_nodes = new GridLevelNodeCollection();

		public GridLevelNodeCollection Nodes { get { return m_nodes; } }
	}
}

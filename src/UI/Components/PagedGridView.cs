using System.ComponentModel;
using DevExpress.XtraGrid.Views.Grid;

namespace Quest.LogReader.SqlServer.UI.Components
{
	/// <summary>
	/// Grid view of one page of a paged collection; PageCount and PageIndex (1-based) are shown
	/// by the navigator of a PagedGridControl.
	/// </summary>
	public class PagedGridView : GridView, IPagedView
	{
		private int m_pageCount = 1;
		private int m_pageIndex = 1;

		[DefaultValue(1)]
		public int PageCount
		{
			get { return m_pageCount; }
			set { m_pageCount = value; updateNavigator(); }
		}

		[DefaultValue(1)]
		public int PageIndex
		{
			get { return m_pageIndex; }
			set { m_pageIndex = value; updateNavigator(); }
		}

		private void updateNavigator()
		{
			PagedGridControl grid = GridControl as PagedGridControl;
			if (grid != null && grid.MainView == this)
				grid.EmbeddedNavigator.UpdatePage();
		}
	}
}

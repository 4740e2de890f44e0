using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;

namespace Quest.LogReader.SqlServer.UI.Components
{
	/// <summary>
	/// A view that shows one page of a paged collection (PageIndex is 1-based).
	/// </summary>
	internal interface IPagedView
	{
		int PageCount { get; }
		int PageIndex { get; }
	}

	/// <summary>
	/// Grid over one page of a paged log collection. Its navigator has the page buttons and a
	/// page link; the owner moves between pages in ButtonClick and picks a page on
	/// SelectPageClick.
	/// </summary>
	public class PagedGridControl : GridControl
	{
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new PagedGridNavigator EmbeddedNavigator
		{
			get { return (PagedGridNavigator)base.EmbeddedNavigator; }
		}

		public override BaseView MainView
		{
			get { return base.MainView; }
			set
			{
				base.MainView = value;
				EmbeddedNavigator.UpdatePage();
			}
		}

		protected override GridControlNavigator CreateEmbeddedNavigator()
		{
			return new PagedGridNavigator(this);
		}
	}

	/// <summary>
	/// Grid navigator with page buttons and a "page N of M" link that raises SelectPageClick.
	/// </summary>
	public class PagedGridNavigator : GridControlNavigator
	{
		private LinkLabel m_lnkPage;

		public event EventHandler SelectPageClick;

		public PagedGridNavigator(GridControl grid)
			: base(grid)
		{
			m_lnkPage = new LinkLabel();
			m_lnkPage.Dock = DockStyle.Right;
			m_lnkPage.AutoSize = true;
			m_lnkPage.Padding = new Padding(4, 4, 4, 0);
			m_lnkPage.Visible = false;
			m_lnkPage.LinkClicked += delegate
			{
				if (SelectPageClick != null)
					SelectPageClick(this, EventArgs.Empty);
			};
			Controls.Add(m_lnkPage);
			Buttons.PrevPage.Visible = true;
			Buttons.NextPage.Visible = true;
		}

		/// <summary>
		/// Shows the page of the grid's main view; called when the view's paging changes.
		/// </summary>
		public void UpdatePage()
		{
			IPagedView view = Grid.MainView as IPagedView;
			m_lnkPage.Visible = (view != null && view.PageCount > 1);
			if (m_lnkPage.Visible)
				m_lnkPage.Text = Settings.GetString("Navigator_PageOf", view.PageIndex, view.PageCount);
			UpdateText();
		}
	}
}

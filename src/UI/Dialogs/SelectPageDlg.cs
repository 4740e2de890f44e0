/*
 * Shows one row per page of an ILRPagedCollection, preselects the active page, and on closing with
 * OK stores the selected row as PageIndex. Rows are added in page order, so a row's index is its
 * page index. Closing with Cancel leaves PageIndex at the collection's ActivePageIndex.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	/// <summary>
	/// Lists the pages of a paged collection (records, dates) and lets the user pick one.
	/// </summary>
	public class SelectPageDlg : Form
	{
		private ListView m_list;
		private int m_pageIndex;

		public SelectPageDlg(ILRPagedCollection collection)
		{
			Text = Settings.GetString("Title_SelectPage");
			FormBorderStyle = FormBorderStyle.Sizable;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(520, 320);

			m_list = new ListView();
			m_list.SetBounds(12, 12, 496, 266);
			m_list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_list.View = View.Details;
			m_list.FullRowSelect = true;
			m_list.HideSelection = false;
			m_list.MultiSelect = false;
			m_list.Columns.Add(Settings.GetString("Column_Page"), 50);
			m_list.Columns.Add(Settings.GetString("Column_Records"), 70, HorizontalAlignment.Right);
			m_list.Columns.Add(Settings.GetString("Column_FirstRecord"), 80, HorizontalAlignment.Right);
			m_list.Columns.Add(Settings.GetString("Column_FirstDate"), 140);
			m_list.Columns.Add(Settings.GetString("Column_LastDate"), 140);
			// A double-click closes with OK only when a row is selected.
			m_list.DoubleClick += delegate { if (m_list.SelectedIndices.Count > 0) { DialogResult = DialogResult.OK; } };

			ILRPage[] pages = collection.Pages;
			for (int i = 0; i < pages.Length; i++)
			{
				// Page numbers and first-record positions are shown 1-based. For example, the page
				// at index 2 whose FirstIndex is 200 appears as "3" with a first record of "201".
				ListViewItem item = new ListViewItem((i + 1).ToString());
				item.SubItems.Add(pages[i].RecordCount.ToString());
				item.SubItems.Add((pages[i].FirstIndex + 1).ToString());
				item.SubItems.Add(pages[i].FirstDate.ToString());
				item.SubItems.Add(pages[i].LastDate.ToString());
				m_list.Items.Add(item);
			}
			m_pageIndex = collection.ActivePageIndex;
			// An active index outside the list, such as -1, selects no row, and PageIndex keeps
			// that value unless OK is pressed with a row selected.
			if (m_pageIndex >= 0 && m_pageIndex < m_list.Items.Count)
			{
				m_list.Items[m_pageIndex].Selected = true;
				m_list.Items[m_pageIndex].EnsureVisible();
			}

			Button btnOk = new Button();
			btnOk.Text = Settings.GetString("btnOk");
			btnOk.SetBounds(352, 288, 75, 23);
			btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnOk.DialogResult = DialogResult.OK;
			Button btnCancel = new Button();
			btnCancel.Text = Settings.GetString("btnCancel");
			btnCancel.SetBounds(433, 288, 75, 23);
			btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnCancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { m_list, btnOk, btnCancel });
			AcceptButton = btnOk;
			CancelButton = btnCancel;
		}

		/// <summary>
		/// Index of the chosen page.
		/// </summary>
		public int PageIndex
		{
			get { return m_pageIndex; }
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				// OK with no row selected cancels the close, so the dialog stays open until a row
				// is chosen or Cancel is pressed.
				if (m_list.SelectedIndices.Count == 0)
					e.Cancel = true;
				else
					m_pageIndex = m_list.SelectedIndices[0];
			}
			base.OnClosing(e);
		}
	}
}

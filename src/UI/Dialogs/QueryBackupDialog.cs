/*
 * Gathers a full-backup path and a list of differential-backup paths through file dialogs. It
 * passes them, together with the reader held in Reader, to AppendBackupForm.AppendBackup. The full
 * path is required, while the differential list may stay empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	/// <summary>
	/// Asked when data pages the log needs are missing: lets the user name a full backup and any
	/// differential backups that hold them, and attaches them to the reader (AppendBackupForm).
	/// Returns OK when the backups were attached.
	/// </summary>
	public class QueryBackupDialog : Form
	{
		private TextBox m_boxFull;
		private ListBox m_listDiff;
		private LogReaderSQL m_reader;

		public QueryBackupDialog()
		{
			Text = Settings.GetString("Title_QueryBackup");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 270);

			Label message = new Label();
			message.SetBounds(12, 9, 396, 42);
			message.Text = Settings.GetString("Info_QueryBackup");
			Label lblFull = new Label();
			lblFull.SetBounds(12, 56, 396, 16);
			lblFull.Text = Settings.GetString("Label_FullBackup");
			m_boxFull = new TextBox();
			m_boxFull.SetBounds(12, 74, 360, 20);
			Button btnFull = new Button();
			btnFull.Text = "...";
			btnFull.SetBounds(378, 73, 30, 22);
			btnFull.Click += delegate
			{
				// browse(false) allows only one file, so names[0] is the only pick. Null means the
				// file dialog was cancelled and the box keeps its text.
				string[] names = browse(false);
				if (names != null)
					m_boxFull.Text = names[0];
			};
			Label lblDiff = new Label();
			lblDiff.SetBounds(12, 102, 396, 16);
			lblDiff.Text = Settings.GetString("Label_DiffBackups");
			m_listDiff = new ListBox();
			m_listDiff.SetBounds(12, 120, 315, 108);
			Button btnAdd = new Button();
			btnAdd.Text = Settings.GetString("btnAdd");
			btnAdd.SetBounds(333, 120, 75, 23);
			btnAdd.Click += delegate
			{
				// Every file chosen in one pass is appended, in the order the file dialog returns
				// them.
				string[] names = browse(true);
				if (names != null)
					m_listDiff.Items.AddRange(names);
			};
			Button btnRemove = new Button();
			btnRemove.Text = Settings.GetString("btnRemove");
			btnRemove.SetBounds(333, 149, 75, 23);
			btnRemove.Click += delegate
			{
				if (m_listDiff.SelectedIndex >= 0)
					m_listDiff.Items.RemoveAt(m_listDiff.SelectedIndex);
			};
			Button btnOk = new Button();
			btnOk.Text = Settings.GetString("btnOk");
			btnOk.SetBounds(252, 238, 75, 23);
			btnOk.Click += new EventHandler(btnOk_Click);
			Button btnCancel = new Button();
			btnCancel.Text = Settings.GetString("btnCancel");
			btnCancel.SetBounds(333, 238, 75, 23);
			btnCancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { message, lblFull, m_boxFull, btnFull, lblDiff, m_listDiff, btnAdd, btnRemove, btnOk, btnCancel });
			AcceptButton = btnOk;
			CancelButton = btnCancel;
		}

		/// <summary>
		/// The reader the backups are attached to.
		/// </summary>
		public LogReaderSQL Reader
		{
			get { return m_reader; }
			set { m_reader = value; }
		}

		/// <summary>
		/// Returns the chosen paths, or null when the file dialog closes without OK.
		/// </summary>
		private string[] browse(bool multiselect)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Filter = Settings.GetString("Filter_Backups");
				dlg.Multiselect = multiselect;
				return (dlg.ShowDialog(this) == DialogResult.OK) ? dlg.FileNames : null;
			}
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			// A path made only of spaces counts as missing, and it is the trimmed path that is
			// passed on.
			if (m_boxFull.Text.Trim().Length == 0)
			{
				MessageBoxAdv.ShowWarning(this, Settings.GetString("Info_SetFullBackup"));
				return;
			}
			// The list is copied in display order; with no differential backups the array is
			// empty, not null.
			string[] diffs = new string[m_listDiff.Items.Count];
			m_listDiff.Items.CopyTo(diffs, 0);
			using (AppendBackupForm form = new AppendBackupForm())
			{
				// OK has no DialogResult of its own, so the form closes with OK only when
				// AppendBackup returns true. Otherwise it stays open for another try or Cancel.
				if (form.AppendBackup(this, m_reader, m_boxFull.Text.Trim(), diffs))
					DialogResult = DialogResult.OK;
			}
		}
	}
}

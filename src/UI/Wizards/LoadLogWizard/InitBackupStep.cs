/*
 * Wizard step that collects one full backup file and a list of log backup files, edits the list in
 * a grid bound to a one-column DataTable, and copies both to and from Wizard.Properties.Backup.
 * OnSelected reloads the stored paths when the step is entered going forward. Going forward,
 * OnDeselecting checks every path: missing files and files that BackupDataReader.TestBackupType
 * reports as None or NativeCompressed are refused, and otherwise the trimmed paths are written
 * back. The Add button opens a multi-select dialog with a temporary FileOk handler that reads the
 * dialog's file name text through Win32 calls. m_HackCollection and m_hackSuccessful carry that
 * result from the handler back to the click handler.
 */
using System;
using System.IO;
using System.Data;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Controls;
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard
{
	/// <summary>
	/// Summary description for InitBackupStep.
	/// </summary>
	public class InitBackupStep : BaseStep
	{
		private Button m_btnRemove;
		private Button m_btnAdd;
		private DevExpress.XtraGrid.GridControl m_grid;
		private DevExpress.XtraGrid.Views.Grid.GridView m_gridView;
		private GridColumn m_colFile;
		private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit m_edtFile;
		private Label m_lblDiffBackup;        
		private DevExpress.XtraEditors.ButtonEdit m_boxFullBackup;
		private Label m_lblFullBackup;
		private OpenFileDialog m_dlgOpenFile;
		/// <summary>
		/// The table is created after InitializeComponent, and its FileName column matches the
		/// FieldName that m_colFile binds to once the table becomes the grid's data source.
		/// </summary>
		public InitBackupStep()
		{			
			// This call is required by the Windows Form Designer.
			InitializeComponent();			
			base.StepName = "InitBackup";
			base.BannerCaption = Settings.GetString("Wizard_LoadLog_BackupTitle");
			base.BannerText = Settings.GetString("Wizard_LoadLog_BackupDesc");
			base.TopBanner = Settings.Images.WizardSteps.Images[2];
			this.m_logFiles = new DataTable();
			this.m_logFiles.Columns.Add("FileName", typeof(string));
			this.m_grid.DataSource = this.m_logFiles;
			
			GridHelper.SetDefaultGridProperties(this.m_grid, false, false);
		}

		#region Events handlers
        private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InitBackupStep));
			this.m_dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
			this.m_btnRemove = new System.Windows.Forms.Button();
			this.m_btnAdd = new System.Windows.Forms.Button();
			this.m_grid = new DevExpress.XtraGrid.GridControl();
			this.m_gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.m_colFile = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_edtFile = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
			this.m_lblDiffBackup = new System.Windows.Forms.Label();
			this.m_boxFullBackup = new DevExpress.XtraEditors.ButtonEdit();
			this.m_lblFullBackup = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.m_grid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtFile)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_boxFullBackup.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// m_dlgOpenFile
			// 
			resources.ApplyResources(this.m_dlgOpenFile, "m_dlgOpenFile");
			// 
			// m_btnRemove
			// 
			resources.ApplyResources(this.m_btnRemove, "m_btnRemove");
			this.m_btnRemove.Name = "m_btnRemove";
			this.m_btnRemove.UseVisualStyleBackColor = true;
			this.m_btnRemove.Click += new System.EventHandler(this.m_btnRemove_Click);
			// 
			// m_btnAdd
			// 
			resources.ApplyResources(this.m_btnAdd, "m_btnAdd");
			this.m_btnAdd.Name = "m_btnAdd";
			this.m_btnAdd.UseVisualStyleBackColor = true;
			this.m_btnAdd.Click += new System.EventHandler(this.m_btnAdd_Click);
			// 
			// m_grid
			// 
			resources.ApplyResources(this.m_grid, "m_grid");
			// 
			// m_grid.EmbeddedNavigator
			// 
			this.m_grid.EmbeddedNavigator.Name = "";
			this.m_grid.MainView = this.m_gridView;
			this.m_grid.Name = "m_grid";
			this.m_grid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.m_edtFile});
			this.m_grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.m_gridView});
			// 
			// m_gridView
			// 
			this.m_gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.m_colFile});
			this.m_gridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
			this.m_gridView.GridControl = this.m_grid;
			this.m_gridView.Name = "m_gridView";
			this.m_gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.m_gridView.OptionsView.ShowColumnHeaders = false;
			this.m_gridView.OptionsView.ShowGroupPanel = false;
			this.m_gridView.OptionsView.ShowIndicator = false;
			this.m_gridView.ShowButtonMode = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum.ShowAlways;
			// 
			// m_colFile
			// 
			resources.ApplyResources(this.m_colFile, "m_colFile");
			this.m_colFile.ColumnEdit = this.m_edtFile;
			this.m_colFile.FieldName = "FileName";
			this.m_colFile.Name = "m_colFile";
			// 
			// m_edtFile
			// 
			this.m_edtFile.AllowFocused = false;
			resources.ApplyResources(this.m_edtFile, "m_edtFile");
			this.m_edtFile.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
			this.m_edtFile.Name = "m_edtFile";
			this.m_edtFile.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.m_edtFile_ButtonClick);
			// 
			// m_lblDiffBackup
			// 
			resources.ApplyResources(this.m_lblDiffBackup, "m_lblDiffBackup");
			this.m_lblDiffBackup.Name = "m_lblDiffBackup";
			// 
			// m_boxFullBackup
			// 
			resources.ApplyResources(this.m_boxFullBackup, "m_boxFullBackup");
			this.m_boxFullBackup.Name = "m_boxFullBackup";
			this.m_boxFullBackup.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
			this.m_boxFullBackup.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.m_boxFullBackup_ButtonClick);
			this.m_boxFullBackup.EditValueChanged += new System.EventHandler(this.m_boxFullBackup_EditValueChanged);
			// 
			// m_lblFullBackup
			// 
			resources.ApplyResources(this.m_lblFullBackup, "m_lblFullBackup");
			this.m_lblFullBackup.Name = "m_lblFullBackup";
			// 
			// InitBackupStep
			// 
			this.Controls.Add(this.m_btnRemove);
			this.Controls.Add(this.m_btnAdd);
			this.Controls.Add(this.m_grid);
			this.Controls.Add(this.m_lblDiffBackup);
			this.Controls.Add(this.m_boxFullBackup);
			this.Controls.Add(this.m_lblFullBackup);
			resources.ApplyResources(this, "$this");
			this.Name = "InitBackupStep";
			((System.ComponentModel.ISupportInitialize)(this.m_grid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtFile)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_boxFullBackup.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}        
		#endregion

		#region Overridden Methods
		/// <summary>
		/// Only a forward arrival reloads the grid from Wizard.Properties.Backup; coming back from
		/// a later step keeps the rows already shown, which OnDeselecting stored when the step was
		/// left.
		/// </summary>
		public override void OnSelected(WizardControlEventArgs e)
		{
			base.OnSelected (e);
			if (e.Direction == WizardDirection.Forward)
			{
				this.m_boxFullBackup.Text = Wizard.Properties.Backup.FullBackupFile;
				this.m_logFiles.Rows.Clear();
				DataRow r;
				foreach(string file in Wizard.Properties.Backup.LogBackupFiles)
				{
					r = this.m_logFiles.NewRow();
					r["FileName"] = file;
					this.m_logFiles.Rows.Add(r);
				}
				// AcceptChanges marks the freshly loaded rows as unchanged so the reload leaves no
				// pending additions in the table.
				this.m_logFiles.AcceptChanges();
				this.m_grid.RefreshDataSource();
			}
		}
		public override void OnDeselecting(WizardControlEventArgs e)
		{
			// Commits any pending row changes before the rows are read below.
			this.m_logFiles.AcceptChanges();
			string fullBackupFile = this.m_boxFullBackup.Text.Trim();
			// Checks run only when moving forward; going back skips them but still stores whatever
			// is entered, including blank rows as empty strings.
			if (e.Direction == WizardDirection.Forward)
			{
				try
				{
					if (!File.Exists(fullBackupFile))
					{
						e.Cancel = true;
						MessageBoxAdv.ShowError(this, Settings.GetString("Error_FileNotExists", new object[] { fullBackupFile}));
						return;
					}
					Quest.DatabaseReader.SqlServer.PL.BackupType tp = Quest.DatabaseReader.SqlServer.PL.BackupDataReader.TestBackupType(fullBackupFile);
					// Only None and NativeCompressed are rejected; every other BackupType value
					// falls through and is accepted.
					switch (tp)
					{
						case Quest.DatabaseReader.SqlServer.PL.BackupType.None:
							e.Cancel = true;
							MessageBoxAdv.ShowError(this, Settings.GetString("Error_FileNotBackup", new object[] { fullBackupFile}));
							return;
						case Quest.DatabaseReader.SqlServer.PL.BackupType.NativeCompressed:
							e.Cancel = true;
							MessageBoxAdv.ShowError(this, Settings.GetString("Error_FileIsNativeCompressedBakcup", new object[] { fullBackupFile }));
							return;
					}
					Quest.DatabaseReader.SqlServer.PL.BackupType t;
					string l;
					// Each log file gets the same existence and type checks as the full backup;
					// the first failure cancels the move and returns, so one error is shown at a
					// time.
					foreach(DataRow r in this.m_logFiles.Rows)
					{
						l = r["FileName"].ToString().Trim();
						if (!File.Exists(l))
						{
							e.Cancel = true;
							MessageBoxAdv.ShowError(this, Settings.GetString("Error_FileNotExists", new object[] { l}));
							return;
						}
						t = Quest.DatabaseReader.SqlServer.PL.BackupDataReader.TestBackupType(l);
						switch (t)
						{
							case Quest.DatabaseReader.SqlServer.PL.BackupType.None:
								e.Cancel = true;
								MessageBoxAdv.ShowError(this, Settings.GetString("Error_FileNotBackup", new object[] { l}));
								return;
							case Quest.DatabaseReader.SqlServer.PL.BackupType.NativeCompressed:
								e.Cancel = true;
								MessageBoxAdv.ShowError(this, Settings.GetString("Error_FileIsNativeCompressedBakcup", new object[] { l }));
								return;
						}
					}
				}
				catch(Exception x)
				{
					// Any exception thrown while testing the files cancels navigation and shows
					// its message instead of escaping the wizard.
					e.Cancel = true;
					MessageBoxAdv.ShowError(this, x.Message);
					return;
				}
			}
			Wizard.Properties.Backup.FullBackupFile = fullBackupFile;
			// The stored list is rebuilt from scratch, so rows removed in the grid also disappear
			// from the properties.
			Wizard.Properties.Backup.LogBackupFiles.Clear();
			foreach(DataRow r in this.m_logFiles.Rows)
			{
				Wizard.Properties.Backup.LogBackupFiles.Add(r["FileName"].ToString().Trim());
			}
		}
		public override bool IsValid()
		{
			// Only a non-blank full backup path is required here; an empty log file grid passes.
			return this.m_boxFullBackup.Text.Trim() != string.Empty;
		}
		#endregion

		#region Private Members

		private void m_boxFullBackup_EditValueChanged(object sender, System.EventArgs e)
		{
			base.OnChanged(new WizardControlEventArgs(this));
		}	
	
		/// <summary>
		/// Seeds the dialog with just the file name part of the current text and overwrites the box
		/// only when the user confirms with OK.
		/// </summary>
		private void m_boxFullBackup_ButtonClick(object sender, ButtonPressedEventArgs e)
		{
			// Show the dialog.		
			this.m_dlgOpenFile.Title = Settings.GetString("Title_OpenBackupFullDialog");
			this.m_dlgOpenFile.FileName = Path.GetFileName(this.m_boxFullBackup.Text);
			if (DialogResult.OK == this.m_dlgOpenFile.ShowDialog(this))
			{ 
				this.m_boxFullBackup.Text = this.m_dlgOpenFile.FileName; 
			}
		}

		private void m_edtFile_ButtonClick(object sender, ButtonPressedEventArgs e)
		{
			try
			{
				this.m_dlgOpenFile.Title = Settings.GetString("Title_OpenBackupLogDialog");
				// Multiselect is turned off here since m_btnAdd_Click leaves it switched on;
				// errors are logged through Settings.WriteLog rather than shown.
				this.m_dlgOpenFile.Multiselect = false;
				this.m_dlgOpenFile.FileName  = Path.GetFileName(this.m_gridView.ActiveEditor.Text);
				// Show the dialog.
				if (this.m_dlgOpenFile.ShowDialog(this) == DialogResult.OK)
					this.m_gridView.SetFocusedRowCellValue(this.m_colFile, this.m_dlgOpenFile.FileName);
			}
			catch(Exception x)
			{
				Settings.WriteLog(x, true);
			}
		}

		private void m_btnAdd_Click(object sender, EventArgs e)
		{
			try
			{				
				this.m_dlgOpenFile.Title = Settings.GetString("Title_OpenBackupLogDialog");

				this.m_dlgOpenFile.Multiselect = true;
				this.m_dlgOpenFile.FileName = string.Empty;
				this.m_dlgOpenFile.CheckFileExists = false;
				// The FileOk handler is attached only while this dialog is shown and removed in
				// the finally block, so the other two dialogs never run it. m_hackSuccessful is
				// cleared first because a cancelled dialog raises no FileOk and the old value
				// would otherwise remain.
				this.m_dlgOpenFile.FileOk += new System.ComponentModel.CancelEventHandler(this.m_dlgOpenFile_FileOk);
				// Show the dialog.
				this.m_hackSuccessful = false;
				try
				{
					if (this.m_dlgOpenFile.ShowDialog(this) == DialogResult.OK)
					{
						string[] files = this.m_dlgOpenFile.FileNames;
                        //when multiselect = true and select one file - dialog don't return path. must take it from propert InitialDirectory of dialog. Hack will not work in this case
						string curPath = this.m_dlgOpenFile.InitialDirectory;
						// The names read in FileOk win only when they outnumber FileNames.
						// Example: the box holds "a.trn" "b.trn" while FileNames has one entry, so
						// both names are joined to the directory of FileNames[0], giving two rows.
						if (this.m_hackSuccessful && this.m_HackCollection != null && this.m_HackCollection.Length > this.m_dlgOpenFile.FileNames.Length)
						{
							//multiselect mode true when one file selected - incorrect filenames returned. Use hack.
							if (this.m_dlgOpenFile.FileNames.Length > 0)
							{
								FileInfo  fi = new FileInfo(this.m_dlgOpenFile.FileNames[0]);
                                curPath = fi.Directory.FullName;
							}
							for (int i = 0; i < this.m_HackCollection.Length ; i++)
							{
                                this.m_HackCollection[i] = Path.Combine(curPath, this.m_HackCollection[i]);
							}							
							files = this.m_HackCollection;
						}
						// Rows are appended without a duplicate check, so the same file can be
						// listed twice.
						foreach(string f in files)
						{
							this.m_logFiles.Rows.Add(new object[]{f});
						}
						this.m_grid.RefreshDataSource();					
					}
				}
				finally
				{
					// Detaching the handler and emptying m_HackCollection here, even when
					// ShowDialog throws, keeps names from one dialog session out of the next.
					this.m_dlgOpenFile.FileOk -= new System.ComponentModel.CancelEventHandler(this.m_dlgOpenFile_FileOk);
					this.m_HackCollection = new string[0];
				}
			}
			catch(Exception x)
			{
				Settings.WriteLog(x, true);
			}
		}

		private bool m_hackSuccessful = false;
		[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)] 
		private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern int GetWindowTextLength(IntPtr hWnd);

		/// <summary>
		/// Bare file names, without directory, split from the dialog text by m_dlgOpenFile_FileOk.
		/// </summary>
		private string[] m_HackCollection;
		private DataTable m_logFiles;

		/// <summary>
		/// It reads FileDialog's non-public dialogHWnd field by reflection, gets the child with ID
		/// 1148 through GetDlgItem and copies its text with GetWindowText, sizing the buffer one
		/// past GetWindowTextLength for the terminator.
		/// </summary>
		private void m_dlgOpenFile_FileOk(object sender, System.ComponentModel.CancelEventArgs ea)
		{
			//hack, hack, hack, hack
			try
			{
                FileDialog dlg  = (FileDialog) sender;
				// try to get the dialog Hwnd
                FieldInfo fi = typeof(FileDialog).GetField("dialogHWnd", BindingFlags.IgnoreCase| BindingFlags.Instance 
                                                                                    |BindingFlags.NonPublic | BindingFlags.GetField );
				IntPtr Hwnd = (IntPtr) fi.GetValue(dlg);
				IntPtr hWndFile = GetDlgItem(Hwnd, 1148 );
				int bufferSize = GetWindowTextLength(hWndFile) + 1;
				StringBuilder sbFileNames = new StringBuilder(bufferSize);
				GetWindowText(hWndFile, sbFileNames, bufferSize);
				// Splitting on the quote-space-quote separator leaves a leading quote on the first
				// name and a trailing quote on the last. Example: "a.trn" "b.trn" splits into
				// "a.trn and b.trn", which the next lines trim to a.trn and b.trn.
				this.m_HackCollection = sbFileNames.ToString().Split(new string[] { "\" \"" }, StringSplitOptions.RemoveEmptyEntries);
				if (this.m_HackCollection.Length > 0)
				{
                    this.m_HackCollection[0] = this.m_HackCollection[0].Trim().TrimStart(new char[] {'\"'});					
                    this.m_HackCollection[this.m_HackCollection.Length-1] = this.m_HackCollection[this.m_HackCollection.Length -1].Trim().TrimEnd(new char[] {'\"'});
				}
			}
			catch
			{
				//hack fail!
				this.m_HackCollection = new string[0];
			}
			// An empty array, whether from the catch or from blank text, marks the read as failed,
			// so m_btnAdd_Click keeps the dialog's own FileNames.
			if (this.m_HackCollection.Length > 0)
			{				
				this.m_hackSuccessful = true;
			}
			else
			{
				this.m_hackSuccessful = false;
			}
		}

		private void m_btnRemove_Click(object sender, EventArgs e)
		{
			try
			{
				// A negative FocusedRowHandle means no data row is focused, so nothing is deleted;
				// DeleteRow removes the row through the view from the bound table.
				if (this.m_gridView.FocusedRowHandle >= 0)
				{
					this.m_gridView.DeleteRow(this.m_gridView.FocusedRowHandle);
				}
			}
			catch(Exception x)
			{
				Settings.WriteLog(x, true);
			}
		}
		#endregion
	}
}

/*
 * Lets the user build a list of log backup files and choose whether to skip the active log, then
 * stores both in the wizard's properties for the current load mode. On forward entry, OnSelected
 * copies the mode's stored file list into the DataTable m_logFiles, which the grid is bound to.
 * The Add and Remove buttons and the in-cell browse button edit that table, and invalidateView
 * then resets the button and checkbox states. OnDeselecting checks the list and, unless it
 * cancels, clears the mode's list and refills it from the table. IsValid and OnDeselecting share
 * one rule: an empty list is refused while the active log is excluded.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Grid;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard
{
    /// <summary>
    /// Edits live only in m_logFiles until OnDeselecting copies them back. A cancelled deselect
    /// keeps the user on this step with the table unchanged.
    /// </summary>
    public class AddBackupsStep : BaseStep
    {
        #region Constructors

        /// <summary>
        /// Builds the single-column table. The column name "FileName" must match
        /// m_colFile.FieldName set in InitializeComponent and the row keys used in the other
        /// methods.
        /// </summary>
        public AddBackupsStep ()
        {
            InitializeComponent ();

            StepName = "AddBackups";
            BannerCaption = Settings.GetString ( "Wizard_LoadLog_AddBackupsTitle" );
            BannerText = Settings.GetString ( "Wizard_LoadLog_AddBackupsDesc" );
            TopBanner = Settings.Images.WizardSteps.Images[2];

            m_logFiles = new DataTable ();
            m_logFiles.Columns.Add ( "FileName" , typeof(string) );

            m_grid.DataSource = m_logFiles;
            GridHelper.SetDefaultGridProperties ( m_grid , false , false );
        }
        #endregion
                                                    
        #region IWizardContent Members
        
        public override void OnSelected ( WizardControlEventArgs e )
        {
            base.OnSelected ( e );

            // Only forward entry reloads the table. Coming back into this step keeps the rows as
            // the user left them, which OnDeselecting already saved.
            if ( e.Direction != WizardDirection.Forward )
                return;

            // Clearing first stops a second forward visit from appending the stored files again as
            // duplicate rows.
            m_logFiles.Rows.Clear ();

            System.Collections.Generic.List<string> lstLogFiles = null;

            switch ( Wizard.Properties.LoadMode )
            {
                case LogLoadMode.Online:
                    lstLogFiles = Wizard.Properties.Online.LogBackupFiles;
                    // The checkbox means "do not load the active log", so it shows the inverse of
                    // LoadActiveLog.
                    m_chkNoLoadActiveLog.Checked = !Wizard.Properties.Online.LoadActiveLog;
                    m_chkNoLoadActiveLog.Visible = true;
                    break;

                case LogLoadMode.Offline:
                    lstLogFiles = Wizard.Properties.Offline.LogBackupFiles;
                    m_chkNoLoadActiveLog.Checked = !Wizard.Properties.Offline.LoadActiveLog;
                    m_chkNoLoadActiveLog.Visible = true;
                    break;

                case LogLoadMode.Backup:
                    lstLogFiles = Wizard.Properties.Backup.LogBackupFiles;
                    // Backup mode has no active-log flag, so the checkbox is hidden instead of
                    // being set from the properties.
                    m_chkNoLoadActiveLog.Visible = false;
                    break;

                // For any other mode the method stops here, leaving the table empty and
                // invalidateView not run.
                default:
                    return;
            }

            foreach ( string fileName in lstLogFiles )
            {
                DataRow dr = m_logFiles.NewRow ();
                dr["FileName"] = fileName;

                m_logFiles.Rows.Add ( dr );
            }

            // Marks the loaded rows as unchanged, so later row states reflect only the user's
            // edits.
            m_logFiles.AcceptChanges ();
            m_grid.RefreshDataSource ();

            invalidateView ();
        }

        public override void OnDeselecting ( WizardControlEventArgs e )
        {
            // Commits pending deletions. A row removed through the grid stays in Rows, marked
            // Deleted, until AcceptChanges. Without this it would be counted below, and reading
            // its "FileName" in the loops would throw.
            m_logFiles.AcceptChanges ();
            
            // This check runs in both directions. With no files and the active log excluded there
            // is nothing to read, so even going Back is blocked.
            if ( m_logFiles.Rows.Count == 0 && m_chkNoLoadActiveLog.Checked ) {
                e.Cancel = true;
                MessageBoxAdv.ShowError ( this , Settings.GetString ( "Error_LogFilesNotSet" ) );
                return;
            }

            // File checks run only when moving forward; going Back saves the list without testing
            // the files.
            if ( e.Direction == WizardDirection.Forward )
            {
                try
                {
                    foreach ( DataRow dr in m_logFiles.Rows )
                    {
                        // Trimmed so spaces typed into the cell do not make an existing file look
                        // missing; the same trimmed value is saved below.
                        String fileName = dr["FileName"].ToString ().Trim ();
                        if ( !File.Exists ( fileName ) )
                        {
                            e.Cancel = true;
                            MessageBoxAdv.ShowError ( this , Settings.GetString ( "Error_FileNotExists" , fileName ) );
                            return;
                        }

                        // Only NonBackup and NativeCompressed are rejected; every other result
                        // lets the file through. The first bad file cancels the move and stops the
                        // loop, so only one error shows at a time.
                        BackupType type = BackupDataReader.TestBackupType ( fileName );
                        switch ( type )
                        {
                            case BackupType.NonBackup:
                                e.Cancel = true;
                                MessageBoxAdv.ShowError ( this , Settings.GetString ( "Error_FileNotBackup" , fileName ) );
                                return;

                            case BackupType.NativeCompressed:
                                e.Cancel = true;
                                MessageBoxAdv.ShowError ( this , Settings.GetString ( "Error_FileIsNativeCompressedBakcup" , fileName ) );
                                return;
                        }
                    }
                }
                catch ( Exception ex )
                {
                    // Any exception while checking a file, such as one thrown by TestBackupType,
                    // cancels the move and shows its message.
                    e.Cancel = true;
                    MessageBoxAdv.ShowError ( this , ex.Message );
                    return;
                }
            }

            // Save Data to Properties
            System.Collections.Generic.List<String> lstLogFiles = null;
            // No default case here: for another mode lstLogFiles stays null and nothing is saved.
            switch ( Wizard.Properties.LoadMode )
            {
                case LogLoadMode.Online:
                    lstLogFiles = Wizard.Properties.Online.LogBackupFiles;
                    // The properties store the inverse of the checkbox, matching how OnSelected
                    // read it.
                    Wizard.Properties.Online.LoadActiveLog = !m_chkNoLoadActiveLog.Checked;
                    break;

                case LogLoadMode.Offline:
                    lstLogFiles = Wizard.Properties.Offline.LogBackupFiles;
                    Wizard.Properties.Offline.LoadActiveLog = !m_chkNoLoadActiveLog.Checked;
                    break;

                case LogLoadMode.Backup:
                    lstLogFiles = Wizard.Properties.Backup.LogBackupFiles;
                    break;
            }

            if ( lstLogFiles != null ) {
                // The stored list is cleared and refilled in place, keeping the grid's row order,
                // rather than being replaced with a new list.
                lstLogFiles.Clear ();

                foreach ( DataRow dr in m_logFiles.Rows )
                    lstLogFiles.Add ( dr["FileName"].ToString ().Trim () );
            }
        }

        public override bool IsValid ()
        {
            // Valid when the view has at least one row or the active log will be loaded. Example:
            // 0 rows with the box unchecked gives true; 0 rows with it checked gives false.
            return (m_gridView.DataRowCount>0 || !m_chkNoLoadActiveLog.Checked) ;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Recomputes control states after any change to the rows, and commits deletions first so
        /// the row counts are current.
        /// </summary>
        private void invalidateView ()
        {
            m_logFiles.AcceptChanges ();

            m_btnAdd.Enabled = true;
            // Remove is enabled only while a row has focus; a negative handle means no row is
            // focused.
            m_btnRemove.Enabled = m_gridView.FocusedRowHandle >= 0;

            // This test comes first. With no rows the box is cleared and locked even for Online
            // without an agent, so the active log is the only thing left to load.
            if ( m_gridView.DataRowCount == 0 ) {
                m_chkNoLoadActiveLog.Checked = false;
                m_chkNoLoadActiveLog.Enabled = false;
            }
            else if ( Wizard.Properties.LoadMode == LogLoadMode.Online ) {
                // Online mode without an installed agent forces skipping the active log and locks
                // the box, so only the listed backups are read.
                if ( !Wizard.Properties.Online.IsAgentInstalled ) {
                    m_chkNoLoadActiveLog.Checked = true;
                    m_chkNoLoadActiveLog.Enabled = false;
                }
                else {
                    m_chkNoLoadActiveLog.Enabled = true;
                }
            }
            else {
                m_chkNoLoadActiveLog.Enabled = true;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the browse button inside a grid cell. It picks one file, offers the current
        /// cell's file name as the default, and writes the chosen path into the focused row. It
        /// does not call invalidateView, because the row count is unchanged.
        /// </summary>
        private void m_edtFile_ButtonClick ( object sender , ButtonPressedEventArgs e )
        {
            try
            {
                m_dlgOpenFile.Title = Settings.GetString ( "Title_OpenBackupLogDialog" );
                m_dlgOpenFile.Multiselect = false;
                // Path.GetFileName passes only the name part, so the dialog opens with just the
                // name filled in, not the folder.
                m_dlgOpenFile.FileName = Path.GetFileName ( m_gridView.ActiveEditor.Text );
                if ( m_dlgOpenFile.ShowDialog ( this ) == DialogResult.OK )
                    m_gridView.SetFocusedRowCellValue ( m_colFile , m_dlgOpenFile.FileName );
            }
            catch ( Exception ex )
            {
                // Errors are passed to Settings.WriteLog and not rethrown, so a failed browse
                // leaves the cell as it was.
                Settings.WriteLog ( ex , true );
            }
        }

        /// <summary>
        /// Appends each selected file as a new row without checking for duplicates. invalidateView
        /// runs afterwards even when the dialog is cancelled or throws.
        /// </summary>
        private void m_btnAdd_Click ( object sender , EventArgs e )
        {
            try
            {
                this.m_dlgOpenFile.Title = Settings.GetString ( "Title_OpenBackupLogDialog" );
                this.m_dlgOpenFile.Multiselect = true;
                this.m_dlgOpenFile.FileName = String.Empty;

                if ( this.m_dlgOpenFile.ShowDialog ( this ) == DialogResult.OK )
                {
                    foreach ( String f in this.m_dlgOpenFile.FileNames ) {
                        // The one-element array fills the table's single "FileName" column.
                        m_logFiles.Rows.Add ( new object[] { f } );
                    }

                    m_grid.RefreshDataSource ();
                }
            }
            catch ( System.Exception ex )
            {
                Settings.WriteLog ( ex , true );
            }

            invalidateView ();
        }

        private void m_btnRemove_Click ( object sender , EventArgs e )
        {
            try
            {
                if ( m_gridView.FocusedRowHandle >= 0 ) {
                    // DeleteRow only marks the DataRow as Deleted; the AcceptChanges in
                    // invalidateView then takes it out of the table.
                    m_gridView.DeleteRow ( m_gridView.FocusedRowHandle );
                }
            }
            catch ( Exception ex )
            {
                Settings.WriteLog ( ex , true );
            }

            invalidateView ();
        }

        #endregion

        #region Control Render

        /// <summary>
        /// Creates the controls, applies their text, size and position from the class resources,
        /// and wires the Add, Remove and in-cell button handlers.
        /// </summary>
        private void InitializeComponent ()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager ( typeof ( AddBackupsStep ) );
            this.m_dlgOpenFile = new System.Windows.Forms.OpenFileDialog ();
            this.m_btnRemove = new System.Windows.Forms.Button ();
            this.m_btnAdd = new System.Windows.Forms.Button ();
            this.m_grid = new DevExpress.XtraGrid.GridControl ();
            this.m_gridView = new DevExpress.XtraGrid.Views.Grid.GridView ();
            this.m_colFile = new DevExpress.XtraGrid.Columns.GridColumn ();
            this.m_edtFile = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit ();
            this.m_lblDiffBackup = new System.Windows.Forms.Label ();
            this.m_chkNoLoadActiveLog = new System.Windows.Forms.CheckBox ();
            ((System.ComponentModel.ISupportInitialize)(this.m_grid)).BeginInit ();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit ();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtFile)).BeginInit ();
            this.SuspendLayout ();
            // 
            // m_dlgOpenFile
            // 
            resources.ApplyResources ( this.m_dlgOpenFile , "m_dlgOpenFile" );
            // 
            // m_btnRemove
            // 
            resources.ApplyResources ( this.m_btnRemove , "m_btnRemove" );
            this.m_btnRemove.Name = "m_btnRemove";
            this.m_btnRemove.UseVisualStyleBackColor = true;
            this.m_btnRemove.Click += new System.EventHandler ( this.m_btnRemove_Click );
            // 
            // m_btnAdd
            // 
            resources.ApplyResources ( this.m_btnAdd , "m_btnAdd" );
            this.m_btnAdd.Name = "m_btnAdd";
            this.m_btnAdd.UseVisualStyleBackColor = true;
            this.m_btnAdd.Click += new System.EventHandler ( this.m_btnAdd_Click );
            // 
            // m_grid
            // 
            resources.ApplyResources ( this.m_grid , "m_grid" );
            this.m_grid.EmbeddedNavigator.Name = "";
            this.m_grid.MainView = this.m_gridView;
            this.m_grid.Name = "m_grid";
            // Registering m_edtFile with the grid lets m_colFile use it as its cell editor below.
            this.m_grid.RepositoryItems.AddRange ( new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.m_edtFile} );
            this.m_grid.ViewCollection.AddRange ( new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.m_gridView} );
            // 
            // m_gridView
            // 
            this.m_gridView.Columns.AddRange ( new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.m_colFile} );
            this.m_gridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
            this.m_gridView.GridControl = this.m_grid;
            this.m_gridView.Name = "m_gridView";
            this.m_gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.m_gridView.OptionsView.ShowColumnHeaders = false;
            this.m_gridView.OptionsView.ShowGroupPanel = false;
            this.m_gridView.OptionsView.ShowIndicator = false;
            // ShowAlways draws the browse button on every row, not only on the cell being edited.
            this.m_gridView.ShowButtonMode = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum.ShowAlways;
            // 
            // m_colFile
            // 
            this.m_colFile.ColumnEdit = this.m_edtFile;
            resources.ApplyResources ( this.m_colFile , "m_colFile" );
            // Binds the column to the "FileName" column of m_logFiles.
            this.m_colFile.FieldName = "FileName";
            this.m_colFile.Name = "m_colFile";
            // 
            // m_edtFile
            // 
            this.m_edtFile.AllowFocused = false;
            // Adds one default button to the cell editor; clicking it raises
            // m_edtFile_ButtonClick.
            this.m_edtFile.Buttons.AddRange ( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton ()} );
            resources.ApplyResources ( this.m_edtFile , "m_edtFile" );
            this.m_edtFile.Name = "m_edtFile";
            this.m_edtFile.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler ( this.m_edtFile_ButtonClick );
            // 
            // m_lblDiffBackup
            // 
            resources.ApplyResources ( this.m_lblDiffBackup , "m_lblDiffBackup" );
            this.m_lblDiffBackup.Name = "m_lblDiffBackup";
            // 
            // m_chkNoLoadActiveLog
            // 
            resources.ApplyResources ( this.m_chkNoLoadActiveLog , "m_chkNoLoadActiveLog" );
            this.m_chkNoLoadActiveLog.Name = "m_chkNoLoadActiveLog";
            this.m_chkNoLoadActiveLog.UseVisualStyleBackColor = true;
            // 
            // AddBackupsStep
            // 
            this.Controls.Add ( this.m_chkNoLoadActiveLog );
            this.Controls.Add ( this.m_btnRemove );
            this.Controls.Add ( this.m_btnAdd );
            this.Controls.Add ( this.m_grid );
            this.Controls.Add ( this.m_lblDiffBackup );
            this.Name = "AddBackupsStep";
            resources.ApplyResources ( this , "$this" );
            ((System.ComponentModel.ISupportInitialize)(this.m_grid)).EndInit ();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit ();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtFile)).EndInit ();
            this.ResumeLayout ( false );
            this.PerformLayout ();

        }

        #endregion

        #region Controls

        private System.Windows.Forms.Button m_btnRemove;
        private System.Windows.Forms.Button m_btnAdd;
        private DevExpress.XtraGrid.GridControl m_grid;
        private DevExpress.XtraGrid.Views.Grid.GridView m_gridView;
        private DevExpress.XtraGrid.Columns.GridColumn m_colFile;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit m_edtFile;
        private System.Windows.Forms.Label m_lblDiffBackup;
        private System.Windows.Forms.CheckBox m_chkNoLoadActiveLog;
        private System.Windows.Forms.OpenFileDialog m_dlgOpenFile;
        /// <summary>
        /// The working copy of the file list that the grid shows. Callers run AcceptChanges before
        /// reading it so that rows removed through the grid are gone.
        /// </summary>
        private System.Data.DataTable m_logFiles;

        #endregion
    }
}

/*
 * Lets the user choose the primary data file of a detached SQL Server database and confirm where
 * each of its secondary data and log files lives. Browsing for a primary opens it with
 * DetachDataReader and lists its secondary and log files in a grid bound to an in-memory
 * DataTable, whose FileName cells can each be re-pointed through a file dialog. Entering the step
 * forward refills the grid from the shared Wizard.Properties.Offline state. Leaving forward first
 * checks every file for existence and type, and leaving in either direction writes the primary and
 * both file lists back to that state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Repository;
using DevExpress.XtraEditors.Repository;
using Quest.Windows.Utils.Logger;
using DevExpress.XtraGrid;

using Wizard = Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard;
using Quest.LogReader.SqlServer.UI.Controls;

namespace Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard
{
   public class InitOfflineStep : BaseStep
   {
      private GridControl m_grid;
      private GridView m_gridView;
      private GridColumn m_colFile;
      private RepositoryItemButtonEdit m_edtFile;
      private Label m_lblDiffDetach;
      private ButtonEdit m_boxFullDetach;
      private Label m_lblFullDetach;
      private GridColumn m_colName;
      private GridColumn m_colType;
      private OpenFileDialog m_dlgOpenFile;
      /// <summary>
      /// Backing rows for the grid: Type holds "DATA" or "LOG", OrigName and FileName are the shown
      /// and editable paths, and Id and Name are carried only so each row can be rebuilt into a
      /// DbFileInfo when the step is left.
      /// </summary>
      private DataTable m_logFiles;

      public InitOfflineStep()
      {
         InitializeComponent();

         StepName = "InitOffline";
         BannerCaption = Settings.GetString("Wizard_LoadLog_OfflineTitle");
         BannerText = Settings.GetString("Wizard_LoadLog_OfflineDesc");
         
         TopBanner = Settings.Images.WizardSteps.Images[2];
         
         // Column names must match the FieldName values given to the grid columns in
         // InitializeComponent, or those columns show nothing.
         m_logFiles = new DataTable();
         m_logFiles.Columns.Add("Id", typeof(int));
         m_logFiles.Columns.Add("Name", typeof(string));
         m_logFiles.Columns.Add("Type", typeof(string));
         m_logFiles.Columns.Add("OrigName", typeof(string));
         m_logFiles.Columns.Add("FileName", typeof(string));
         m_grid.DataSource = m_logFiles;

         GridHelper.SetDefaultGridProperties(m_grid, false, false);
      }

      void InitializeComponent()
      {
         ComponentResourceManager resources = new ComponentResourceManager(typeof(InitOfflineStep));
         this.m_dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
         this.m_grid = new DevExpress.XtraGrid.GridControl();
         this.m_gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
         this.m_colName = new DevExpress.XtraGrid.Columns.GridColumn();
         this.m_colType = new DevExpress.XtraGrid.Columns.GridColumn();
         this.m_colFile = new DevExpress.XtraGrid.Columns.GridColumn();
         this.m_edtFile = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
         this.m_lblDiffDetach = new System.Windows.Forms.Label();
         this.m_boxFullDetach = new DevExpress.XtraEditors.ButtonEdit();
         this.m_lblFullDetach = new System.Windows.Forms.Label();
         ((System.ComponentModel.ISupportInitialize)(this.m_grid)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.m_edtFile)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.m_boxFullDetach.Properties)).BeginInit();
         this.SuspendLayout();
         // 
         // m_dlgOpenFile
         // 
         resources.ApplyResources(this.m_dlgOpenFile, "m_dlgOpenFile");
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
            this.m_colName,
            this.m_colType,
            this.m_colFile});
         this.m_gridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
         this.m_gridView.GridControl = this.m_grid;
         this.m_gridView.Name = "m_gridView";
         this.m_gridView.OptionsFilter.AllowColumnMRUFilterList = false;
         this.m_gridView.OptionsFilter.AllowFilterEditor = false;
         this.m_gridView.OptionsFilter.AllowMRUFilterList = false;
         this.m_gridView.OptionsMenu.EnableColumnMenu = false;
         this.m_gridView.OptionsMenu.EnableFooterMenu = false;
         this.m_gridView.OptionsMenu.EnableGroupPanelMenu = false;
         this.m_gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
         this.m_gridView.OptionsView.ShowGroupPanel = false;
         this.m_gridView.OptionsView.ShowIndicator = false;
         this.m_gridView.ShowButtonMode = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum.ShowAlways;
         // 
         // m_colName
         // 
         resources.ApplyResources(this.m_colName, "m_colName");
         this.m_colName.FieldName = "OrigName";
         this.m_colName.Name = "m_colName";
         this.m_colName.OptionsColumn.AllowEdit = false;
         this.m_colName.OptionsColumn.ReadOnly = true;
         this.m_colName.OptionsFilter.AllowAutoFilter = false;
         this.m_colName.OptionsFilter.AllowFilter = false;
         // 
         // m_colType
         // 
         resources.ApplyResources(this.m_colType, "m_colType");
         this.m_colType.FieldName = "Type";
         this.m_colType.Name = "m_colType";
         this.m_colType.OptionsColumn.AllowEdit = false;
         this.m_colType.OptionsColumn.FixedWidth = true;
         this.m_colType.OptionsColumn.ReadOnly = true;
         this.m_colType.OptionsFilter.AllowAutoFilter = false;
         this.m_colType.OptionsFilter.AllowFilter = false;
         // 
         // m_colFile
         // 
         resources.ApplyResources(this.m_colFile, "m_colFile");
         this.m_colFile.ColumnEdit = this.m_edtFile;
         this.m_colFile.FieldName = "FileName";
         this.m_colFile.Name = "m_colFile";
         this.m_colFile.OptionsFilter.AllowAutoFilter = false;
         this.m_colFile.OptionsFilter.AllowFilter = false;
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
         // m_lblDiffDetach
         // 
         resources.ApplyResources(this.m_lblDiffDetach, "m_lblDiffDetach");
         this.m_lblDiffDetach.Name = "m_lblDiffDetach";
         // 
         // m_boxFullDetach
         // 
         resources.ApplyResources(this.m_boxFullDetach, "m_boxFullDetach");
         this.m_boxFullDetach.Name = "m_boxFullDetach";
         this.m_boxFullDetach.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
         this.m_boxFullDetach.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
         this.m_boxFullDetach.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.m_boxFullDetach_ButtonClick);
         this.m_boxFullDetach.EditValueChanged += new System.EventHandler(this.m_boxFullDetach_EditValueChanged);
         // 
         // m_lblFullDetach
         // 
         resources.ApplyResources(this.m_lblFullDetach, "m_lblFullDetach");
         this.m_lblFullDetach.Name = "m_lblFullDetach";
         // 
         // InitOfflineStep
         // 
         this.Controls.Add(this.m_grid);
         this.Controls.Add(this.m_lblDiffDetach);
         this.Controls.Add(this.m_boxFullDetach);
         this.Controls.Add(this.m_lblFullDetach);
         resources.ApplyResources(this, "$this");
         this.Name = "InitOfflineStep";
         ((System.ComponentModel.ISupportInitialize)(this.m_grid)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.m_edtFile)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.m_boxFullDetach.Properties)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();

      }

      public override void OnSelected(Quest.Windows.UI.WizardControlEventArgs e)
      {
         base.OnSelected(e);
         // Only forward entry reloads from shared state; on backward entry the grid keeps its
         // rows, which already match because leaving always writes them back.
         if(e.Direction == Quest.Windows.UI.WizardDirection.Forward)
         {
            m_boxFullDetach.Text = Wizard.Properties.Offline.PrimaryDataFile;

            // Cleared first so repeated forward visits do not duplicate rows.
            m_logFiles.Rows.Clear();
            DataRow row;

            // Secondary rows are added before log rows; the write-back in OnDeselecting filters by
            // Type, so each list keeps its own order.
            foreach(Quest.DatabaseReader.SqlServer.PL.DetachDataReader.DbFileInfo info in Wizard.Properties.Offline.SecondaryDataFiles)
            {
               row = m_logFiles.NewRow();
               row["Id"] = info.FileID;
               row["Name"] = info.LogicalName;
               row["Type"] = "DATA";
               row["OrigName"] = info.OriginalName;
               row["FileName"] = info.FileName;
               m_logFiles.Rows.Add(row);
            }

            foreach(Quest.DatabaseReader.SqlServer.PL.DetachDataReader.DbFileInfo info in Wizard.Properties.Offline.LogFiles)
            {
               row = m_logFiles.NewRow();
               row["Id"] = info.FileID;
               row["Name"] = info.LogicalName;
               row["Type"] = "LOG";
               row["OrigName"] = info.OriginalName;
               row["FileName"] = info.FileName;
               m_logFiles.Rows.Add(row);
            }

            // Marks the freshly loaded rows as Unchanged so the table starts with no pending
            // edits.
            m_logFiles.AcceptChanges();
            m_grid.RefreshDataSource();
         }
      }

      public override void OnDeselecting(Quest.Windows.UI.WizardControlEventArgs e)
      {
         // Checks run in a fixed order: primary set, primary exists, primary is of type Primary,
         // then each grid row. The first failure cancels navigation, shows one message and stops.
         if (e.Direction == Quest.Windows.UI.WizardDirection.Forward)
         {
            try
            {
               if (m_boxFullDetach.Text.Trim() == string.Empty)
               {
                  e.Cancel = true;
                  MessageBoxAdv.ShowError(this, Settings.GetString("Error_PrimaryFileNotSet"));
                  return;
               }
               //if the file doesn't exist
               if (!File.Exists(m_boxFullDetach.Text.Trim()))
               {
                  e.Cancel = true;
                  MessageBoxAdv.ShowError(this, Settings.GetString("Error_FileNotExists", m_boxFullDetach.Text.Trim()));
                  return;
               }
               //if the type is not primary
               Quest.DatabaseReader.SqlServer.PL.DbFileType fileType = Quest.DatabaseReader.SqlServer.PL.DetachDataReader.TestFileType(m_boxFullDetach.Text.Trim());
               // A file that exists but is classified by TestFileType as anything other than
               // Primary is rejected here.
               if (fileType != Quest.DatabaseReader.SqlServer.PL.DbFileType.Primary)
               {
                  e.Cancel = true;
                  MessageBoxAdv.ShowError(this, Settings.GetString("Error_FileNotPrimary", m_boxFullDetach.Text.Trim()));
                  return;
               }
               //validate secondary and log files
               string fileName;
               string origName;
               // Rows are checked in grid order, so with two bad rows only the first one is
               // reported.
               foreach (DataRow info in m_logFiles.Rows)
               {
                  fileName = info["FileName"].ToString().Trim();
                  origName = info["OrigName"].ToString().Trim();
                  
                  if (fileName == string.Empty)
                  {
                     e.Cancel = true;
                     MessageBoxAdv.ShowError(this, Settings.GetString("Error_FileNotSet", origName));
                     return;
                  }
                  //if the file doesn't exist
                  if (!File.Exists(fileName))
                  {
                     e.Cancel = true;
                     MessageBoxAdv.ShowError(this, Settings.GetString("Error_FileNotExists", fileName));
                     return;
                  }
                  Quest.DatabaseReader.SqlServer.PL.DbFileType type = Quest.DatabaseReader.SqlServer.PL.DetachDataReader.TestFileType(fileName);
                  // Rows are only ever given "DATA" or "LOG", so each row gets exactly one of the
                  // two type checks.
                  if (info["Type"].ToString() == "DATA")
                  {
                     if (type != Quest.DatabaseReader.SqlServer.PL.DbFileType.Secondary)
                     {
                        e.Cancel = true;
                        MessageBoxAdv.ShowError(this, Settings.GetString("Error_FileNotSecondary", fileName));
                        return;
                     }
                  }
                  else if (info["Type"].ToString() == "LOG")
                  {
                     if (type != Quest.DatabaseReader.SqlServer.PL.DbFileType.Log)
                     {
                        e.Cancel = true;
                        MessageBoxAdv.ShowError(this, Settings.GetString("Error_FileNotLog", fileName));
                        return;
                     }
                  }
               }               
            }
            catch (Exception ex)
            {
               // Any exception, for example from TestFileType on an unreadable file, also cancels
               // navigation, and its message is shown as is.
               e.Cancel = true;
               MessageBoxAdv.ShowError(this, ex.Message);
               return;
            }
         }

         // Only a change of primary file drops the chosen log backups, in either direction, as the
         // primary is saved in both; going back and forward with the same primary keeps them.
         if(Wizard.Properties.Offline.PrimaryDataFile != m_boxFullDetach.Text.Trim())
         {
            //erase the log list after the primary file change
            Wizard.Properties.Offline.LogBackupFiles.Clear();
         }
            
         //set detach properties
         Wizard.Properties.Offline.PrimaryDataFile = m_boxFullDetach.Text.Trim();
         //clear and fill secondary data files list
         Wizard.Properties.Offline.SecondaryDataFiles.Clear();
         // Rebuilt from the grid so any FileName the user re-pointed replaces the path that came
         // from the reader; backward navigation reaches this without validation, so unchecked
         // paths can be stored.
         foreach (DataRow info in m_logFiles.Rows)
         {
            if (info["Type"].ToString() == "DATA")
            {
               Wizard.Properties.Offline.SecondaryDataFiles.Add(
                  new Quest.DatabaseReader.SqlServer.PL.DetachDataReader.DbFileInfo(
                     Convert.ToInt32(info["Id"]),
                     Quest.DatabaseReader.SqlServer.PL.DbFileType.Secondary,
                     info["Name"].ToString(),
                     info["OrigName"].ToString(),
                     info["FileName"].ToString()));
            }
         }
         //clear and fill log files list
         Wizard.Properties.Offline.LogFiles.Clear();
         foreach (DataRow info in m_logFiles.Rows)
         {
            if (info["Type"].ToString() == "LOG")
            {
               Wizard.Properties.Offline.LogFiles.Add(
                  new Quest.DatabaseReader.SqlServer.PL.DetachDataReader.DbFileInfo(
                     Convert.ToInt32(info["Id"]),
                     Quest.DatabaseReader.SqlServer.PL.DbFileType.Log,
                     info["Name"].ToString(),
                     info["OrigName"].ToString(),
                     info["FileName"].ToString()));
            }
         }
      }

      /// <summary>
      /// Only a non-blank primary path is required to enable navigation; the file checks happen in
      /// OnDeselecting.
      /// </summary>
      public override bool IsValid()
      {
         return m_boxFullDetach.Text.Trim() != string.Empty;
      }

      void m_boxFullDetach_EditValueChanged(object sender, EventArgs e)
      {
         // Tells the wizard the step changed so it can ask IsValid again, for example to enable
         // Next once a primary path appears.
         OnChanged(new Quest.Windows.UI.WizardControlEventArgs(this));
      }

      private void m_boxFullDetach_ButtonClick(object sender, ButtonPressedEventArgs e)
      {
         m_dlgOpenFile.Title = Settings.GetString("Title_OpenPrimaryDbFileDlg");
         // Only the file name is preselected, not its folder.
         m_dlgOpenFile.FileName = Path.GetFileName(m_boxFullDetach.Text);
         if (DialogResult.OK == m_dlgOpenFile.ShowDialog(this))
         {
            string path = m_dlgOpenFile.FileName.Trim();
            // update screen before locking
            Refresh();
            try
            {
               WaitControl.ShowWait(this);
               try
               {
                  //is it primary file
                  Quest.DatabaseReader.SqlServer.PL.DbFileType type = Quest.DatabaseReader.SqlServer.PL.DetachDataReader.TestFileType(path);
                  // Throwing here jumps to the outer catch, so a rejected file leaves both the
                  // primary box and the grid untouched.
                  if (type != Quest.DatabaseReader.SqlServer.PL.DbFileType.Primary)
                     throw new Exception(Settings.GetString("Error_FileNotPrimary", path));

                  Quest.DatabaseReader.SqlServer.PL.DetachDataReader detectDataReader = new Quest.DatabaseReader.SqlServer.PL.DetachDataReader();
                  try
                  {
                     detectDataReader.Open(path, new string[0]);
                     // The grid is cleared only after Open has succeeded; if Open throws, the
                     // previous rows stay.
                     m_logFiles.Rows.Clear();
                     DataRow row;
                     foreach (Quest.DatabaseReader.SqlServer.PL.DetachDataReader.DbFileInfo info in detectDataReader.Files)
                     {
                        //we'll display only data and log files
                        if (info.Type == Quest.DatabaseReader.SqlServer.PL.DbFileType.Log || info.Type == Quest.DatabaseReader.SqlServer.PL.DbFileType.Secondary)
                        {
                           row = m_logFiles.NewRow();
                           row["Id"] = info.FileID;
                           row["Name"] = info.LogicalName;
                           row["OrigName"] = info.OriginalName;
                           row["FileName"] = info.FileName;
                           if (info.Type == Quest.DatabaseReader.SqlServer.PL.DbFileType.Log)
                           {
                              row["Type"] = "LOG";
                           }
                           else
                           {
                              row["Type"] = "DATA";
                           }
                           m_logFiles.Rows.Add(row);
                        }
                     }
                     m_logFiles.AcceptChanges();
                     // Set after the grid is filled, so the EditValueChanged notification sees the
                     // new file list already in place.
                     m_boxFullDetach.Text = path;
                  }
                  finally
                  {
                     // Runs even when reading the file list fails, so the reader is closed on
                     // every path out of this block.
                     detectDataReader.Close();
                  }
               }
               finally
               {
                  // unlock the screen
                  WaitControl.HideWait(this);
               }
            }
            catch (Exception ex)
            {
               // The wait display is already hidden by the inner finally before this message
               // appears.
               MessageBoxAdv.ShowError(this, ex.Message);
               return;
            }
         }
      }

      private void m_edtFile_ButtonClick(object sender, ButtonPressedEventArgs e)
      {
         try
         {
            m_dlgOpenFile.Title = Settings.GetString("Title_OpenDbFileDlg");
            m_dlgOpenFile.Multiselect = false;
            // ActiveEditor is the button editor open in the focused FileName cell, so the dialog
            // starts on that cell's current file name.
            m_dlgOpenFile.FileName = Path.GetFileName(m_gridView.ActiveEditor.Text);
            if (m_dlgOpenFile.ShowDialog(this) == DialogResult.OK)
            {
               // Writes to the focused row's FileName only; the type of the chosen file is not
               // checked until the step is left forward.
               m_gridView.SetFocusedRowCellValue(m_colFile, m_dlgOpenFile.FileName);
            }
         }
         catch (Exception ex)
         {
            // Failures here are logged instead of shown to the user.
            Settings.WriteLog(ex, true);
         }
      }
   }
}

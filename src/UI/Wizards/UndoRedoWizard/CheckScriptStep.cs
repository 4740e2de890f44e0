/*
 * Wizard page that shows the generated undo/redo script, lists the log records whose script status
 * is not Ok, and lets the user save the script to a file. Moving forward onto the page reloads the
 * script text and the error grid, and switches to the Errors tab when any record failed. On first
 * selection a Save Script button is placed beside the wizard's help button on the host form. The
 * button is shown while the page is selected and hidden when the page is left. Saving writes on a
 * pool thread behind a modal progress dialog, and failures are reported back on the UI thread.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Views.Base;

using Quest.LogReader.SqlServer.UI.Base;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	public class CheckScriptStep : BaseStep
	{
		private SyncScriptControl m_viewSqlScript;
		private TabControl m_tabPages;
		private TabPage m_tabScript;
		private DevExpress.XtraGrid.GridControl m_grid;
		private DevExpress.XtraGrid.Views.Grid.GridView m_gridView;
		private DevExpress.XtraGrid.Columns.GridColumn m_colCommand;
		private DevExpress.XtraGrid.Columns.GridColumn m_colTable;
		private DevExpress.XtraGrid.Columns.GridColumn m_colError;
		private TabPage m_tabErrors;
		private DevExpress.XtraGrid.Columns.GridColumn m_colStatus;
		/// <summary>
		/// Maps status values 0, 1 and 2 to the images at the same indexes in
		/// Settings.Images.Statuses, which the constructor assigns; the drop-down is never shown,
		/// so the cell only draws the icon.
		/// </summary>
		private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox m_edtStatus;
		private SaveFileDialog dlgSaveScript;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckScriptStep));
			this.m_tabPages = new System.Windows.Forms.TabControl();
			this.m_tabScript = new System.Windows.Forms.TabPage();
			this.m_viewSqlScript = new SyncScriptControl();
			this.m_tabErrors = new System.Windows.Forms.TabPage();
			this.m_grid = new DevExpress.XtraGrid.GridControl();
			this.m_gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.m_colStatus = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_edtStatus = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
			this.m_colCommand = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_colTable = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_colError = new DevExpress.XtraGrid.Columns.GridColumn();
			this.dlgSaveScript = new System.Windows.Forms.SaveFileDialog();
			this.m_tabPages.SuspendLayout();
			this.m_tabScript.SuspendLayout();
			this.m_tabErrors.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_grid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtStatus)).BeginInit();
			this.SuspendLayout();
			// 
			// m_tabPages
			// 
			this.m_tabPages.Controls.Add(this.m_tabScript);
			this.m_tabPages.Controls.Add(this.m_tabErrors);
			resources.ApplyResources(this.m_tabPages, "m_tabPages");
			this.m_tabPages.Name = "m_tabPages";
			this.m_tabPages.SelectedIndex = 0;
			// 
			// m_tabScript
			// 
			this.m_tabScript.Controls.Add(this.m_viewSqlScript);
			resources.ApplyResources(this.m_tabScript, "m_tabScript");
			this.m_tabScript.Name = "m_tabScript";
			// 
			// m_viewSqlScript
			// 
			resources.ApplyResources(this.m_viewSqlScript, "m_viewSqlScript");
			this.m_viewSqlScript.Name = "m_viewSqlScript";
			// 
			// m_tabErrors
			// 
			this.m_tabErrors.Controls.Add(this.m_grid);
			resources.ApplyResources(this.m_tabErrors, "m_tabErrors");
			this.m_tabErrors.Name = "m_tabErrors";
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
            this.m_edtStatus});
			this.m_grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.m_gridView});
			// 
			// m_gridView
			// 
			this.m_gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.m_colStatus,
            this.m_colCommand,
            this.m_colTable,
            this.m_colError});
			this.m_gridView.FixedLineWidth = 1;
			this.m_gridView.GridControl = this.m_grid;
			resources.ApplyResources(this.m_gridView, "m_gridView");
			this.m_gridView.Name = "m_gridView";
			this.m_gridView.OptionsBehavior.Editable = false;
			this.m_gridView.OptionsView.ShowGroupPanel = false;
			this.m_gridView.OptionsView.ShowIndicator = false;
			// 
			// m_colStatus
			// 
			this.m_colStatus.ColumnEdit = this.m_edtStatus;
			this.m_colStatus.FieldName = "ScriptStatus";
			this.m_colStatus.Name = "m_colStatus";
			this.m_colStatus.OptionsColumn.AllowFocus = false;
			this.m_colStatus.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
			this.m_colStatus.OptionsColumn.AllowMove = false;
			this.m_colStatus.OptionsColumn.AllowSize = false;
			this.m_colStatus.OptionsColumn.AllowSort = DefaultBoolean.True;
			this.m_colStatus.OptionsColumn.FixedWidth = true;
			this.m_colStatus.OptionsColumn.ReadOnly = true;
			this.m_colStatus.OptionsColumn.ShowInCustomizationForm = false;
			this.m_colStatus.OptionsFilter.AllowFilter = false;
			resources.ApplyResources(this.m_colStatus, "m_colStatus");
			// 
			// m_edtStatus
			// 
			resources.ApplyResources(this.m_edtStatus, "m_edtStatus");
			this.m_edtStatus.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.m_edtStatus.GlyphAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.m_edtStatus.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 0, 0),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 1, 1),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 2, 2)});
			this.m_edtStatus.Name = "m_edtStatus";
			this.m_edtStatus.ReadOnly = true;
			this.m_edtStatus.ShowDropDown = DevExpress.XtraEditors.Controls.ShowDropDown.Never;
			// 
			// m_colCommand
			// 
			resources.ApplyResources(this.m_colCommand, "m_colCommand");
			this.m_colCommand.FieldName = "RecordCommand";
			this.m_colCommand.Name = "m_colCommand";
			this.m_colCommand.OptionsColumn.AllowFocus = false;
			this.m_colCommand.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
			this.m_colCommand.OptionsColumn.AllowMove = false;
			this.m_colCommand.OptionsColumn.FixedWidth = true;
			this.m_colCommand.OptionsColumn.ReadOnly = true;
			this.m_colCommand.OptionsColumn.ShowInCustomizationForm = false;
			this.m_colCommand.OptionsFilter.AllowFilter = false;
			// 
			// m_colTable
			// 
			resources.ApplyResources(this.m_colTable, "m_colTable");
			this.m_colTable.FieldName = "RecordTable";
			this.m_colTable.Name = "m_colTable";
			this.m_colTable.OptionsColumn.AllowFocus = false;
			this.m_colTable.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
			this.m_colTable.OptionsColumn.AllowMove = false;
			this.m_colTable.OptionsColumn.FixedWidth = true;
			this.m_colTable.OptionsColumn.ReadOnly = true;
			this.m_colTable.OptionsColumn.ShowInCustomizationForm = false;
			this.m_colTable.OptionsFilter.AllowFilter = false;
			// 
			// m_colError
			// 
			resources.ApplyResources(this.m_colError, "m_colError");
			this.m_colError.FieldName = "ScriptStatusText";
			this.m_colError.Name = "m_colError";
			this.m_colError.OptionsColumn.AllowFocus = false;
			this.m_colError.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
			this.m_colError.OptionsColumn.AllowMove = false;
			this.m_colError.OptionsColumn.ReadOnly = true;
			this.m_colError.OptionsColumn.ShowInCustomizationForm = false;
			this.m_colError.OptionsFilter.AllowFilter = false;
			// 
			// dlgSaveScript
			// 
			resources.ApplyResources(this.dlgSaveScript, "dlgSaveScript");
			// 
			// CheckScriptStep
			// 
			this.Controls.Add(this.m_tabPages);
			resources.ApplyResources(this, "$this");
			this.Name = "CheckScriptStep";
			this.m_tabPages.ResumeLayout(false);
			this.m_tabScript.ResumeLayout(false);
			this.m_tabErrors.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_grid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtStatus)).EndInit();
			this.ResumeLayout(false);
		}

		#region		-- SaveScript --
		/// <summary>
		/// Created with the page but added to the host form by AddButton, so it lives outside this
		/// control's own Controls collection.
		/// </summary>
		private System.Windows.Forms.Button btnSaveScript = new System.Windows.Forms.Button();
		#endregion

		public CheckScriptStep()
		{
			this.InitializeComponent();

			StepName = "CheckScript";

			BannerCaption = Settings.GetString("Wizard_UndoRedo_VerifyTitle");
			BannerText = Settings.GetString("ScriptVerify");
			TopBanner = Settings.Images.WizardSteps.Images[5];

			m_edtStatus.SmallImages = Settings.Images.Statuses;

			GridHelper.SetDefaultGridProperties(m_grid);
		}

		public override void OnFirstSelect()
		{
			base.OnFirstSelect();
			AddButton();
		}

		public override void OnSelected(WizardControlEventArgs e)
		{
			#region		-- SaveScript --
			if (btnSaveScript != null)
			{
				btnSaveScript.Visible = true;
			}
			#endregion
			if (e.Direction == WizardDirection.Forward)
			{
				Wizard.Refresh();
				try
				{
					// If assigning the script throws OutOfMemoryException, a message replaces the
					// text so the page still opens and the error list still fills.
					m_viewSqlScript.Text = Wizard.Properties.Script;
				}
				catch (System.OutOfMemoryException)
				{
					m_viewSqlScript.Text = Settings.GetString("Error_ScriptTooLarge");
				}

				// Only records whose ScriptStatus differs from Ok go to the grid; for example, 10
				// records with 2 failures give a 2-row grid and bring the Errors tab forward.
				ArrayList errors = new ArrayList();
				foreach (WizardParams.LogRecordDescriptor r in Wizard.Properties.Records)
				{
					if (r.ScriptStatus != (int)ScriptStatus.Ok)
					{
						errors.Add(r);
					}
				}

				m_grid.DataSource = errors;
				if (errors.Count > 0)
				{
					m_tabPages.SelectedTab = m_tabErrors;
				}
			}
			
			base.OnSelected(e);
		}

		private void AddButton()
		{	// SaveScript
			// Searches the whole parent form depth-first, so the new button lands in the same
			// container as the help button however deeply that is nested.
			System.Windows.Forms.Control btnHelp = FindControl(ParentForm, "btnHelp");
			System.Windows.Forms.Control btnHelpParent = btnHelp.Parent;
			// Returning when the button is already present keeps a repeated call from adding it,
			// and its Click handler, a second time.
			if (btnHelpParent.Contains(btnSaveScript))
			{
				return;
			}

			btnSaveScript.Name = "btnSaveScript";
			btnSaveScript.Text = Settings.GetString("Button_SaveScript");


			btnSaveScript.FlatStyle = System.Windows.Forms.FlatStyle.System;
			btnSaveScript.Width = btnHelp.Width;
			btnSaveScript.Height = btnHelp.Height;

			btnSaveScript.Click += new EventHandler(btnSaveScript_Click);
			// The left edge is fixed at x = 11, and the button lines up vertically with the help
			// button and takes its size.
			btnSaveScript.Location = new Point(11, btnHelp.Location.Y);
			btnHelpParent.Controls.Add(btnSaveScript);
			btnSaveScript.BringToFront();
		}

		/// <summary>
		/// Recursive pre-order search: each child is tested by name, then its subtree is searched,
		/// and the first hit ends the loop; returns null when nothing in the tree matches.
		/// </summary>
		private Control FindControl(Control container, string name)
		{
			Control result = null;
			foreach (Control ctrl in container.Controls)
			{
				if (ctrl.Name != null && ctrl.Name == name)
				{
					result = ctrl;
					break;
				}
				Control res = FindControl(ctrl, name);
				if (res != null)
				{
					result = res;
					break;
				}
			}
			return result;
		}

		private void btnSaveScript_Click(object sender, EventArgs e)
		{	// SaveScript
			if (dlgSaveScript.ShowDialog() == DialogResult.OK)
			{
				this.Refresh();
				try
				{
					// The writer stays open until this using block ends, after ShowDialog returns;
					// the worker closes the dialog only after WriteScript finishes, so the file is
					// fully written before it is disposed.
					using (StreamWriter fs = File.CreateText(dlgSaveScript.FileName))
					{
						ProgressDialog dlg = new ProgressDialog();
						dlg.Text = Settings.GetString("Title_SaveScript");
						Exception saveScriptException = null;
						// Worker exceptions are stored instead of being thrown on the pool thread,
						// then rethrown below on the UI thread once the dialog closes, where the
						// outer catch logs and shows them.
						ThreadPool.QueueUserWorkItem(delegate
														{
															try
															{
																try
																{
																	Wizard.Properties.WriteScript(fs, dlg);
																}
																catch (Exception ex)
																{
																	saveScriptException = ex;
																}
																finally
																{
																	dlg.CloseDialog();
																}
															}
															catch (Exception ex)
															{
																saveScriptException = ex;
															}
														} );
						dlg.ShowDialog(this);
						if (saveScriptException != null)
						{
							throw saveScriptException;
						}
					}
				}
				catch (Exception ex)
				{
					Settings.WriteLog(ex, false);
					MessageBoxAdv.ShowError(this, ex.Message);
				}
			}
		}

		/// <summary>
		/// Hides the button on every exit, so it appears only while this page is current.
		/// </summary>
		public override void OnDeselecting(WizardControlEventArgs e)
		{	// SaveScript
			if (btnSaveScript != null)
			{
				btnSaveScript.Visible = false;
			}
			base.OnDeselecting(e);
		}
	}
}

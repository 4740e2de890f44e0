/*
 * Shows a read-only grid of the records executed in the run. Its columns are bound to each
 * descriptor's ExecStatus, RecordCommand, RecordTable and ExecError. Any move away from this page
 * except Cancel is redirected to the Finish step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	public class ReportStep : BaseStep
	{
		private DevExpress.XtraGrid.GridControl m_grid;
		private DevExpress.XtraGrid.Views.Grid.GridView m_gridView;
		private DevExpress.XtraGrid.Columns.GridColumn m_colStatus;
		private DevExpress.XtraGrid.Columns.GridColumn m_colCommand;
		private DevExpress.XtraGrid.Columns.GridColumn m_colTable;
		private DevExpress.XtraGrid.Columns.GridColumn m_colError;
		private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox m_edtStatus;

		/// <summary>
		/// Set when this page itself asks for Finish, so the nested deselect call it triggers is
		/// allowed through.
		/// </summary>
		private bool m_deselecting;
		//======================================================================

		public ReportStep()
		{
			InitializeComponent();

			StepName = "Report";
			BannerCaption = Settings.GetString("Wizard_UndoRedo_ReportTitle");
			BannerText = Settings.GetString("Wizard_UndoRedo_ReportDesc");

			TopBanner = Settings.Images.WizardSteps.Images[7];

			m_edtStatus.SmallImages = Settings.Images.Statuses;
			GridHelper.SetDefaultGridProperties(m_grid);
		}
		//----------------------------------------------------------------------

		public override void OnDeselecting(WizardControlEventArgs e)
		{
			// Second pass, triggered by SelectStep("Finish") below: the move is let through and
			// the flag is cleared for the next time.
			if (m_deselecting)
			{
				e.Cancel = false;
				m_deselecting = false;
				return;
			}

			if (e.Direction != WizardDirection.Cancel)
			{
				m_deselecting = true;
				Wizard.SelectStep("Finish");
				e.Cancel = true;
			}
		}
		//----------------------------------------------------------------------

		public override void OnFirstSelect()
		{
			// Built once, on first display, and records that were not executed are left out.
			ArrayList executed = new ArrayList();
			foreach (WizardParams.LogRecordDescriptor desc in Wizard.Properties.Records)
			{
				if (desc.IsExecuted)
					executed.Add(desc);
			}
			m_grid.DataSource = executed;

			base.OnFirstSelect();
		}
        //----------------------------------------------------------------------

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportStep));
            this.m_grid = new DevExpress.XtraGrid.GridControl();
            this.m_gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.m_colStatus = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_edtStatus = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.m_colCommand = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colTable = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colError = new DevExpress.XtraGrid.Columns.GridColumn();
            ((System.ComponentModel.ISupportInitialize)(this.m_grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtStatus)).BeginInit();
            this.SuspendLayout();
            // 
            // m_grid
            // 
            resources.ApplyResources(this.m_grid, "m_grid");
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
            this.m_colStatus.FieldName = "ExecStatus";
            this.m_colStatus.Name = "m_colStatus";
            this.m_colStatus.OptionsColumn.AllowFocus = false;
            this.m_colStatus.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.m_colStatus.OptionsColumn.AllowMove = false;
            this.m_colStatus.OptionsColumn.AllowSize = false;
            this.m_colStatus.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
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
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("m_edtStatus.Buttons"))))});
            this.m_edtStatus.GlyphAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.m_edtStatus.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem(resources.GetString("m_edtStatus.Items"), resources.GetObject("m_edtStatus.Items1"), ((int)(resources.GetObject("m_edtStatus.Items2")))),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem(resources.GetString("m_edtStatus.Items3"), resources.GetObject("m_edtStatus.Items4"), ((int)(resources.GetObject("m_edtStatus.Items5")))),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem(resources.GetString("m_edtStatus.Items6"), resources.GetObject("m_edtStatus.Items7"), ((int)(resources.GetObject("m_edtStatus.Items8"))))});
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
            this.m_colCommand.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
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
            this.m_colTable.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.m_colTable.OptionsColumn.AllowMove = false;
            this.m_colTable.OptionsColumn.FixedWidth = true;
            this.m_colTable.OptionsColumn.ReadOnly = true;
            this.m_colTable.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colTable.OptionsFilter.AllowFilter = false;
            // 
            // m_colError
            // 
            resources.ApplyResources(this.m_colError, "m_colError");
            this.m_colError.FieldName = "ExecError";
            this.m_colError.Name = "m_colError";
            this.m_colError.OptionsColumn.AllowFocus = false;
            this.m_colError.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.m_colError.OptionsColumn.AllowMove = false;
            this.m_colError.OptionsColumn.ReadOnly = true;
            this.m_colError.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colError.OptionsFilter.AllowFilter = false;
            // 
            // ReportStep
            // 
            this.Controls.Add(this.m_grid);
            this.Name = "ReportStep";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this.m_grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtStatus)).EndInit();
            this.ResumeLayout(false);

        }
    }
}

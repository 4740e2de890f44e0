/*
 * A Windows Forms user control that shows one log file's details: a name header, read-only boxes
 * for path, maximum size, growth, size and usage, and a grid of detail rows bound to a DataView
 * that can be collapsed. Callers set the string properties and Detail. The link label toggles
 * ShowDetails, which swaps the link text and resizes the control to fit either the grid or just
 * the link. The grid paints its own header borders and a left edge line beside the first column's
 * cells.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Text;

using System.Windows.Forms;

using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.Utils;

#endregion

namespace Quest.LogReader.SqlServer.UI.Modes.LogSummaryControls
{
	/// <summary>
	/// Summary description for LogFileInfoControl.
	/// </summary>
	public class LogFileInfoControl : System.Windows.Forms.UserControl
	{
        private System.Windows.Forms.Label m_lblMaxSize;
        private System.Windows.Forms.Label m_lblGrowth;
        private System.Windows.Forms.Label m_lblSize;
        private System.Windows.Forms.Label m_lblFilePath;
        private System.Windows.Forms.Label m_lblUsage;
		private System.Windows.Forms.Label m_boxName;
        private System.Windows.Forms.LinkLabel m_btnDetail;
        private DevExpress.XtraGrid.GridControl m_gridDetail;
        private DevExpress.XtraGrid.Views.Grid.GridView m_gridView;
        private System.Windows.Forms.Panel m_pnlData;
        private GridColumn m_colSeqId;
        private GridColumn m_colStatus;
        private GridColumn m_colParity;
        private GridColumn m_colOffset;
        private GridColumn m_colSize;
        private GridColumn m_colUsage;
        private GridColumn m_colCreateLsn;
        private DevExpress.XtraEditors.TextEdit m_boxFilePath;
        private DevExpress.XtraEditors.TextEdit m_boxMaxSize;
        private DevExpress.XtraEditors.TextEdit m_boxGrowth;
        private DevExpress.XtraEditors.TextEdit m_boxSize;
        private DevExpress.XtraEditors.TextEdit m_boxUsage;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Starts as true so that the constructor's ShowDetails = false gets past the equality
        /// guard in the setter and actually collapses the control.
        /// </summary>
        private bool m_showDetails = true;

		public LogFileInfoControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            // This collapsed branch never reads Detail, so the control can be built before any
            // data source is assigned.
            ShowDetails = false;

            // These colours replace the LightGray background and the foreground that
            // InitializeComponent set on the header label.
            this.m_boxName.BackColor = Settings.BoxColor;
			this.m_boxName.ForeColor = Settings.SubHeaderForeColor;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogFileInfoControl));
            this.m_pnlData = new System.Windows.Forms.Panel();
            this.m_boxUsage = new DevExpress.XtraEditors.TextEdit();
            this.m_boxSize = new DevExpress.XtraEditors.TextEdit();
            this.m_boxGrowth = new DevExpress.XtraEditors.TextEdit();
            this.m_boxMaxSize = new DevExpress.XtraEditors.TextEdit();
            this.m_boxFilePath = new DevExpress.XtraEditors.TextEdit();
            this.m_gridDetail = new DevExpress.XtraGrid.GridControl();
            this.m_gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.m_colSeqId = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colStatus = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colParity = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colCreateLsn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colOffset = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colSize = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colUsage = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_btnDetail = new System.Windows.Forms.LinkLabel();
            this.m_boxName = new System.Windows.Forms.Label();
            this.m_lblUsage = new System.Windows.Forms.Label();
            this.m_lblSize = new System.Windows.Forms.Label();
            this.m_lblGrowth = new System.Windows.Forms.Label();
            this.m_lblMaxSize = new System.Windows.Forms.Label();
            this.m_lblFilePath = new System.Windows.Forms.Label();
            this.m_pnlData.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxUsage.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxSize.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxGrowth.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxMaxSize.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxFilePath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridDetail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
            this.SuspendLayout();
            // 
            // m_pnlData
            // 
            this.m_pnlData.BackColor = System.Drawing.Color.Transparent;
            this.m_pnlData.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_pnlData.Controls.Add(this.m_boxUsage);
            this.m_pnlData.Controls.Add(this.m_boxSize);
            this.m_pnlData.Controls.Add(this.m_boxGrowth);
            this.m_pnlData.Controls.Add(this.m_boxMaxSize);
            this.m_pnlData.Controls.Add(this.m_boxFilePath);
            this.m_pnlData.Controls.Add(this.m_gridDetail);
            this.m_pnlData.Controls.Add(this.m_btnDetail);
            this.m_pnlData.Controls.Add(this.m_boxName);
            this.m_pnlData.Controls.Add(this.m_lblUsage);
            this.m_pnlData.Controls.Add(this.m_lblSize);
            this.m_pnlData.Controls.Add(this.m_lblGrowth);
            this.m_pnlData.Controls.Add(this.m_lblMaxSize);
            this.m_pnlData.Controls.Add(this.m_lblFilePath);
            resources.ApplyResources(this.m_pnlData, "m_pnlData");
            this.m_pnlData.Name = "m_pnlData";
            // 
            // m_boxUsage
            // 
            resources.ApplyResources(this.m_boxUsage, "m_boxUsage");
            this.m_boxUsage.Name = "m_boxUsage";
            this.m_boxUsage.Properties.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.m_boxUsage.Properties.Appearance.Options.UseBackColor = true;
            this.m_boxUsage.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_boxUsage.Properties.ReadOnly = true;
            // 
            // m_boxSize
            // 
            resources.ApplyResources(this.m_boxSize, "m_boxSize");
            this.m_boxSize.Name = "m_boxSize";
            this.m_boxSize.Properties.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.m_boxSize.Properties.Appearance.Options.UseBackColor = true;
            this.m_boxSize.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_boxSize.Properties.ReadOnly = true;
            // 
            // m_boxGrowth
            // 
            resources.ApplyResources(this.m_boxGrowth, "m_boxGrowth");
            this.m_boxGrowth.Name = "m_boxGrowth";
            this.m_boxGrowth.Properties.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.m_boxGrowth.Properties.Appearance.Options.UseBackColor = true;
            this.m_boxGrowth.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_boxGrowth.Properties.ReadOnly = true;
            // 
            // m_boxMaxSize
            // 
            resources.ApplyResources(this.m_boxMaxSize, "m_boxMaxSize");
            this.m_boxMaxSize.Name = "m_boxMaxSize";
            this.m_boxMaxSize.Properties.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.m_boxMaxSize.Properties.Appearance.Options.UseBackColor = true;
            this.m_boxMaxSize.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_boxMaxSize.Properties.ReadOnly = true;
            // 
            // m_boxFilePath
            // 
            resources.ApplyResources(this.m_boxFilePath, "m_boxFilePath");
            this.m_boxFilePath.Name = "m_boxFilePath";
            this.m_boxFilePath.Properties.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.m_boxFilePath.Properties.Appearance.Options.UseBackColor = true;
            this.m_boxFilePath.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_boxFilePath.Properties.ReadOnly = true;
            // 
            // m_gridDetail
            // 
            resources.ApplyResources(this.m_gridDetail, "m_gridDetail");
            // 
            // m_gridDetail.EmbeddedNavigator
            // 
            this.m_gridDetail.EmbeddedNavigator.Name = "";
            this.m_gridDetail.MainView = this.m_gridView;
            this.m_gridDetail.Name = "m_gridDetail";
            this.m_gridDetail.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.m_gridView});
            // 
            // m_gridView
            // 
            this.m_gridView.Appearance.DetailTip.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_gridView.Appearance.DetailTip.Options.UseBackColor = true;
            this.m_gridView.Appearance.EvenRow.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_gridView.Appearance.EvenRow.Options.UseFont = true;
            this.m_gridView.Appearance.FocusedCell.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_gridView.Appearance.FocusedCell.Options.UseFont = true;
            this.m_gridView.Appearance.FocusedRow.BackColor = System.Drawing.SystemColors.Window;
            this.m_gridView.Appearance.FocusedRow.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_gridView.Appearance.FocusedRow.ForeColor = System.Drawing.SystemColors.WindowText;
            this.m_gridView.Appearance.FocusedRow.Options.UseBackColor = true;
            this.m_gridView.Appearance.FocusedRow.Options.UseFont = true;
            this.m_gridView.Appearance.FocusedRow.Options.UseForeColor = true;
            this.m_gridView.Appearance.HeaderPanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_gridView.Appearance.HeaderPanel.BorderColor = System.Drawing.Color.WhiteSmoke;
            this.m_gridView.Appearance.HeaderPanel.Options.UseBackColor = true;
            this.m_gridView.Appearance.HeaderPanel.Options.UseBorderColor = true;
            this.m_gridView.Appearance.HideSelectionRow.BackColor = System.Drawing.SystemColors.Window;
            this.m_gridView.Appearance.HideSelectionRow.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_gridView.Appearance.HideSelectionRow.ForeColor = System.Drawing.SystemColors.WindowText;
            this.m_gridView.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.m_gridView.Appearance.HideSelectionRow.Options.UseFont = true;
            this.m_gridView.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.m_gridView.Appearance.OddRow.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_gridView.Appearance.OddRow.Options.UseFont = true;
            this.m_gridView.Appearance.Row.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_gridView.Appearance.Row.Options.UseFont = true;
            this.m_gridView.Appearance.SelectedRow.BackColor = System.Drawing.SystemColors.Window;
            this.m_gridView.Appearance.SelectedRow.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_gridView.Appearance.SelectedRow.ForeColor = System.Drawing.SystemColors.WindowText;
            this.m_gridView.Appearance.SelectedRow.Options.UseBackColor = true;
            this.m_gridView.Appearance.SelectedRow.Options.UseFont = true;
            this.m_gridView.Appearance.SelectedRow.Options.UseForeColor = true;
            this.m_gridView.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_gridView.ColumnPanelRowHeight = 20;
            this.m_gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.m_colSeqId,
            this.m_colStatus,
            this.m_colParity,
            this.m_colCreateLsn,
            this.m_colOffset,
            this.m_colSize,
            this.m_colUsage});
            this.m_gridView.GridControl = this.m_gridDetail;
            this.m_gridView.HorzScrollVisibility = DevExpress.XtraGrid.Views.Base.ScrollVisibility.Never;
            this.m_gridView.Name = "m_gridView";
            this.m_gridView.OptionsBehavior.Editable = false;
            this.m_gridView.OptionsCustomization.AllowFilter = false;
            this.m_gridView.OptionsCustomization.AllowGroup = false;
            this.m_gridView.OptionsCustomization.AllowSort = false;
            this.m_gridView.OptionsMenu.EnableColumnMenu = false;
            this.m_gridView.OptionsMenu.EnableFooterMenu = false;
            this.m_gridView.OptionsMenu.EnableGroupPanelMenu = false;
            this.m_gridView.OptionsNavigation.UseTabKey = false;
            this.m_gridView.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            this.m_gridView.OptionsView.ShowGroupPanel = false;
            this.m_gridView.OptionsView.ShowIndicator = false;
            this.m_gridView.RowHeight = 20;
            this.m_gridView.VertScrollVisibility = DevExpress.XtraGrid.Views.Base.ScrollVisibility.Never;
            this.m_gridView.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.m_gridView_CustomDrawCell);
            this.m_gridView.CustomDrawColumnHeader += new DevExpress.XtraGrid.Views.Grid.ColumnHeaderCustomDrawEventHandler(this.m_gridView_CustomDrawColumnHeader);
            // 
            // m_colSeqId
            // 
            this.m_colSeqId.AppearanceCell.Options.UseTextOptions = true;
            this.m_colSeqId.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            resources.ApplyResources(this.m_colSeqId, "m_colSeqId");
            this.m_colSeqId.FieldName = "fseqno";
            this.m_colSeqId.Name = "m_colSeqId";
            this.m_colSeqId.OptionsColumn.AllowFocus = false;
            this.m_colSeqId.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.m_colSeqId.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.m_colSeqId.OptionsColumn.FixedWidth = true;
            this.m_colSeqId.OptionsColumn.ReadOnly = true;
            this.m_colSeqId.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colSeqId.OptionsFilter.AllowFilter = false;
            // 
            // m_colStatus
            // 
            this.m_colStatus.AppearanceCell.Options.UseTextOptions = true;
            this.m_colStatus.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            resources.ApplyResources(this.m_colStatus, "m_colStatus");
            this.m_colStatus.FieldName = "status";
            this.m_colStatus.Name = "m_colStatus";
            this.m_colStatus.OptionsColumn.AllowFocus = false;
            this.m_colStatus.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.m_colStatus.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.m_colStatus.OptionsColumn.FixedWidth = true;
            this.m_colStatus.OptionsColumn.ReadOnly = true;
            this.m_colStatus.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colStatus.OptionsFilter.AllowFilter = false;
            // 
            // m_colParity
            // 
            this.m_colParity.AppearanceCell.Options.UseTextOptions = true;
            this.m_colParity.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            resources.ApplyResources(this.m_colParity, "m_colParity");
            this.m_colParity.FieldName = "parity";
            this.m_colParity.Name = "m_colParity";
            this.m_colParity.OptionsColumn.AllowFocus = false;
            this.m_colParity.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.m_colParity.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.m_colParity.OptionsColumn.FixedWidth = true;
            this.m_colParity.OptionsColumn.ReadOnly = true;
            this.m_colParity.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colParity.OptionsFilter.AllowFilter = false;
            // 
            // m_colCreateLsn
            // 
            this.m_colCreateLsn.AppearanceCell.Options.UseTextOptions = true;
            this.m_colCreateLsn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            resources.ApplyResources(this.m_colCreateLsn, "m_colCreateLsn");
            this.m_colCreateLsn.FieldName = "createlsn";
            this.m_colCreateLsn.Name = "m_colCreateLsn";
            this.m_colCreateLsn.OptionsColumn.AllowFocus = false;
            this.m_colCreateLsn.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.m_colCreateLsn.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.m_colCreateLsn.OptionsColumn.ReadOnly = true;
            this.m_colCreateLsn.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colCreateLsn.OptionsFilter.AllowFilter = false;
            // 
            // m_colOffset
            // 
            this.m_colOffset.AppearanceCell.Options.UseTextOptions = true;
            this.m_colOffset.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            resources.ApplyResources(this.m_colOffset, "m_colOffset");
            this.m_colOffset.FieldName = "startoffset";
            this.m_colOffset.Name = "m_colOffset";
            this.m_colOffset.OptionsColumn.AllowFocus = false;
            this.m_colOffset.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.m_colOffset.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.m_colOffset.OptionsColumn.ReadOnly = true;
            this.m_colOffset.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colOffset.OptionsFilter.AllowFilter = false;
            // 
            // m_colSize
            // 
            this.m_colSize.AppearanceCell.Options.UseTextOptions = true;
            this.m_colSize.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            resources.ApplyResources(this.m_colSize, "m_colSize");
            this.m_colSize.DisplayFormat.FormatString = "0 KB";
            this.m_colSize.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.m_colSize.FieldName = "filesize";
            this.m_colSize.Name = "m_colSize";
            this.m_colSize.OptionsColumn.AllowFocus = false;
            this.m_colSize.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.m_colSize.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.m_colSize.OptionsColumn.ReadOnly = true;
            this.m_colSize.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colSize.OptionsFilter.AllowFilter = false;
            // 
            // m_colUsage
            // 
            this.m_colUsage.AppearanceCell.Options.UseTextOptions = true;
            this.m_colUsage.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            resources.ApplyResources(this.m_colUsage, "m_colUsage");
            this.m_colUsage.DisplayFormat.FormatString = "0.00 \\%";
            this.m_colUsage.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.m_colUsage.FieldName = "usage_percent";
            this.m_colUsage.Name = "m_colUsage";
            this.m_colUsage.OptionsColumn.AllowFocus = false;
            this.m_colUsage.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.m_colUsage.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.m_colUsage.OptionsColumn.ReadOnly = true;
            this.m_colUsage.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colUsage.OptionsFilter.AllowFilter = false;
            // 
            // m_btnDetail
            // 
            resources.ApplyResources(this.m_btnDetail, "m_btnDetail");
            this.m_btnDetail.Name = "m_btnDetail";
            this.m_btnDetail.TabStop = true;
            this.m_btnDetail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_btnDetail_LinkClicked);
            // 
            // m_boxName
            // 
            this.m_boxName.BackColor = System.Drawing.Color.LightGray;
            resources.ApplyResources(this.m_boxName, "m_boxName");
            this.m_boxName.Name = "m_boxName";
            // 
            // m_lblUsage
            // 
            resources.ApplyResources(this.m_lblUsage, "m_lblUsage");
            this.m_lblUsage.Name = "m_lblUsage";
            // 
            // m_lblSize
            // 
            resources.ApplyResources(this.m_lblSize, "m_lblSize");
            this.m_lblSize.Name = "m_lblSize";
            // 
            // m_lblGrowth
            // 
            resources.ApplyResources(this.m_lblGrowth, "m_lblGrowth");
            this.m_lblGrowth.Name = "m_lblGrowth";
            // 
            // m_lblMaxSize
            // 
            resources.ApplyResources(this.m_lblMaxSize, "m_lblMaxSize");
            this.m_lblMaxSize.Name = "m_lblMaxSize";
            // 
            // m_lblFilePath
            // 
            resources.ApplyResources(this.m_lblFilePath, "m_lblFilePath");
            this.m_lblFilePath.Name = "m_lblFilePath";
            // 
            // LogFileInfoControl
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.m_pnlData);
            resources.ApplyResources(this, "$this");
            this.Name = "LogFileInfoControl";
            this.m_pnlData.ResumeLayout(false);
            this.m_pnlData.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxUsage.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxSize.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxGrowth.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxMaxSize.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxFilePath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridDetail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        public string FileName
        {
            get { return m_boxName.Text; }
            // Trims the value and adds two leading spaces, so the getter returns the padded text.
            // Writing that text back gives the same result. A null value throws when Trim is
            // called.
            set { m_boxName.Text = "  " + value.Trim(); }
        }
        public string FilePath
        {
            get { return m_boxFilePath.Text; }
            set { m_boxFilePath.Text = value; }
        }
        public string MaxSize
        {
            get { return m_boxMaxSize.Text; }
            set { m_boxMaxSize.Text = value; }
        }
        public string Growth
        {
            get { return m_boxGrowth.Text; }
            set { m_boxGrowth.Text = value; }
        }

        public string FileSize
        {
            get { return m_boxSize.Text; }
            set { m_boxSize.Text = value; }
        }

        public string Usage
        {
            get { return m_boxUsage.Text; }
            set 
            { 
                m_boxUsage.Text = value;
                // Hides the grid's usage column when the usage text is empty. A null value is not
                // equal to String.Empty, so it leaves the column visible.
                m_colUsage.Visible = (value != String.Empty);
            }
        }

        public DataView Detail
        {
            // Returns null when the data source is unset or is not a DataView.
            get { return m_gridDetail.DataSource as DataView; }
            set { m_gridDetail.DataSource = value; }
        }

        public bool ShowDetails
        {
            get { return m_showDetails; }
            set 
            {
                // Setting the current value again returns early, so the height is not recomputed.
                if (m_showDetails == value)
                {
                    return;
                }
                m_showDetails = value;

                if (m_showDetails)
                {
                    m_btnDetail.Text = Settings.GetString("Button_HideVLF");
                    m_gridDetail.Visible = true;
                    if (m_gridView.RowHeight > 0)
                    {
                        // Leaves room for the header row plus each data row, at RowHeight plus one
                        // pixel each. For example, 3 rows at RowHeight 20 give (3 + 1) * 21 = 84
                        // pixels. Detail must be set before details are shown.
                        m_gridDetail.Height = (Detail.Count + 1) * (m_gridView.RowHeight + 1);
                    }
                    // The expanded height runs from the top to the bottom of the link, then adds
                    // the grid, an 8-pixel margin and the top and bottom dock padding.
                    this.Height = m_btnDetail.Top + m_btnDetail.Height + m_gridDetail.Height + 8 + this.DockPadding.Top + this.DockPadding.Bottom;
                }
                else
                {
                    m_btnDetail.Text = Settings.GetString("Button_ShowVLF");
                    m_gridDetail.Visible = true;
                    // The collapsed height uses the same sum as the expanded one but leaves out
                    // the grid's height.
                    this.Height = m_btnDetail.Top + m_btnDetail.Height + 8 + this.DockPadding.Top + this.DockPadding.Bottom;
                    m_gridDetail.Visible = false;
                }
            }
        }

        private void m_btnDetail_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            ShowDetails = !ShowDetails;
        }

        private void m_gridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            // Uses the same pen as the grid's vertical lines. The line sits one pixel left of the
            // cell and reaches one pixel above and below it.
            if (e.Column.VisibleIndex == 0) // vertical line on the left of the first column's cells
            {
                Pen pen = m_gridView.Appearance.VertLine.GetForePen(e.Cache);
                Point p1 = new Point(e.Bounds.X - 1, e.Bounds.Y - 1);
                Point p2 = new Point(e.Bounds.X - 1, e.Bounds.Bottom + 1);
                e.Graphics.DrawLine(pen, p1, p2);
            }
        }

        private void m_gridView_CustomDrawColumnHeader(object sender, ColumnHeaderCustomDrawEventArgs e)
        {
            Pen pen = m_gridView.Appearance.VertLine.GetForePen(e.Cache); 
            e.Appearance.DrawBackground(e.Cache, e.Bounds);
            Rectangle rec;
            // Non-first headers are shifted one pixel left, so each border overlaps its
            // neighbour's right edge instead of doubling it. The first header keeps its X position
            // and loses one pixel of width.
            if (e.Column.VisibleIndex == 0)
            {
                rec = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
            }
            else
            {
                rec = new Rectangle(e.Bounds.X - 1, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height - 1);
            }
            e.Graphics.DrawRectangle(pen, rec);
            // Draws the caption left-aligned, vertically centred and on one line inside the border
            // rectangle.
            StringFormat sFormat = new StringFormat();
            sFormat.Alignment = StringAlignment.Near;
            sFormat.LineAlignment = StringAlignment.Center;
            sFormat.FormatFlags = StringFormatFlags.NoWrap;
            e.Graphics.DrawString(e.Column.Caption, e.Appearance.Font, e.Appearance.GetForeBrush(e.Cache), rec, sFormat);
            // Marks the header as handled so the grid skips its default header painting.
            e.Handled = true;
        }

    }
}

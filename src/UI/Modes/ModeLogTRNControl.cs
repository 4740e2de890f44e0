/*
 * Presents the transactions read from a SQL Server log as a paged, read-only grid, with a detail
 * panel for the focused transaction and per-row check boxes whose DML/DDL records feed the
 * undo/redo wizard. ResetData stores the reader; ShowControl, paging and option changes call
 * reloadData, which rebuilds a list of LogTransactionDecriptor wrappers for the reader's active
 * transaction page. AppendData and appendData add later transactions incrementally from
 * m_processedCount. A one-shot 200 ms timer, restarted by its own handler, keeps the detail
 * control in step with the focused row and refreshes which actions are enabled. Context-menu
 * clicks are posted as a window message, and WndProc hands them to executeAction, which runs the
 * check, undo/redo, find and rollback actions.
 */
namespace Quest.LogReader.SqlServer.UI.Modes
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Data;
	using System.Windows.Forms;
	using System.Text;
	using System.Timers;
	using DevExpress.XtraEditors;
	using DevExpress.XtraBars;
	using DevExpress.XtraGrid.Columns;
	using DevExpress.XtraGrid.Views.Base;
	using DevExpress.XtraGrid.Views.Grid;
	using DevExpress.XtraGrid.Views.Grid.ViewInfo;
	using Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard;
	using Quest.LogReader.SqlServer.Wrappers;
	using PL = Quest.LogReader.SqlServer.PL;
	using Quest.LogReader.SqlServer.UI.Components;
	using Controls = Quest.LogReader.SqlServer.UI.Controls;
	using Dialogs = Quest.LogReader.SqlServer.UI.Dialogs;

	/// <summary>
	/// Implement the Transaction View Level mode
	/// </summary>
	public class ModeLogTRNControl : ModeControlBase, IModeHandler
	{
		// window message used to execute an action asynchronously
		private const int WmExecuteAction = 0x8001;

		private System.Windows.Forms.Panel m_pnlInfo;
		private Quest.LogReader.SqlServer.UI.Components.PagedGridControl m_grid;
		private Quest.LogReader.SqlServer.UI.Components.PagedGridView m_gridView;
		private DevExpress.XtraGrid.Columns.GridColumn m_colTransaction;
		private DevExpress.XtraGrid.Columns.GridColumn m_colName;
		private DevExpress.XtraGrid.Columns.GridColumn m_colStartDate;
		private System.Windows.Forms.Splitter m_splitter;
		private Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordLogTRNControl m_ctrlRecord;
		private DevExpress.XtraGrid.Columns.GridColumn m_colHost;
		private DevExpress.XtraGrid.Columns.GridColumn m_colLogin;
		private System.Timers.Timer m_timerRecord;
		private DevExpress.XtraBars.PopupMenu m_popupMenu;
		private DevExpress.XtraBars.BarManager m_toolsManager;
		private DevExpress.XtraBars.BarDockControl barDockControlTop;
		private DevExpress.XtraBars.BarDockControl barDockControlBottom;
		private DevExpress.XtraBars.BarDockControl barDockControlLeft;
		private DevExpress.XtraBars.BarDockControl barDockControlRight;
		private DevExpress.XtraBars.BarButtonItem m_btnFindInFullLog;
		private System.Windows.Forms.ImageList m_toolsImages;
		private DevExpress.XtraGrid.Columns.GridColumn m_colCheck;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit m_chkCheked;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList m_imagesCheck;
		private DevExpress.XtraBars.PopupMenu m_popupEmpty;
		private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit m_edtDate;
		private DevExpress.XtraGrid.Columns.GridColumn m_colType;
		private DevExpress.XtraGrid.Columns.GridColumn m_colIsCommited;
		private DevExpress.XtraGrid.Columns.GridColumn m_colDmlDdlCount;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit m_edtCommited;
		private DevExpress.XtraGrid.Columns.GridColumn m_colStopDate;
		private DevExpress.XtraBars.BarButtonItem m_btnRedoTrans;
		private DevExpress.XtraBars.BarButtonItem m_btnUndoRedo;
		private DevExpress.XtraBars.BarButtonItem m_btnCheckSelected;
		private DevExpress.XtraBars.BarButtonItem m_btnUncheckSelected;
		private DevExpress.XtraBars.BarButtonItem m_btnCheckAll;
		private DevExpress.XtraBars.BarButtonItem m_btnUncheckAll;
		private DevExpress.XtraGrid.Columns.GridColumn m_colApp;

		/// <summary>
		/// Set by ResetData and null until then; while null, executeAction refuses every action and
		/// reloadData stops right after clearing the grid.
		/// </summary>
		private PL.LogReaderSQL m_reader;
		/// <summary>
		/// True between ShowControl and HideControl; reloads, appends and timer restarts happen
		/// only while this is set.
		/// </summary>
		private bool m_visible;
		/// <summary>
		/// Wrapper list bound to the grid as its data source; null means nothing is loaded, which
		/// makes ShowControl do a full reload.
		/// </summary>
		private ArrayList m_data;
		/// <summary>
		/// Reader transaction count at the last append; a different count signals new transactions
		/// to append.
		/// </summary>
		private long m_logCount;
		/// <summary>
		/// Page whose rows are loaded; compared by reference with the reader's ActivePage, and a
		/// mismatch forces a full reload instead of an append.
		/// </summary>
		private PL.LogPageT<PL.LogTransaction, Quest.DatabaseReader.SqlServer.PL.SQLXDES> m_activePage;
		/// <summary>
		/// Snapshot of the uncommitted-transactions setting taken at each reload, so
		/// Settings_OptionsChanged reloads only when the setting really changed.
		/// </summary>
		private bool m_showUncommited = Settings.ShowUncommitedTransactions;
		/// <summary>
		/// Count of page entries already examined, including uncommitted ones filtered out, so the
		/// next appendRecords call resumes after them instead of adding duplicates.
		/// </summary>
		private int m_processedCount;

		/// <summary>
		/// constructor
		/// </summary>
		public ModeLogTRNControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// adjust some controls
			ModeHelpPage = "/View_Transaction_Details.htm";
			// The grid only displays data, so the navigator's editing buttons are hidden; its page
			// buttons are handled by the two navigator handlers wired above.
			GridHelper.SetDefaultGridProperties(m_grid);
			m_grid.EmbeddedNavigator.SelectPageClick += new EventHandler(m_grid_EmbeddedNavigator_SelectPageClick);
			m_grid.EmbeddedNavigator.ButtonClick += new NavigatorButtonClickEventHandler(m_grid_EmbeddedNavigator_ButtonClick);
			m_grid.EmbeddedNavigator.Buttons.Append.Enabled = false;
			m_grid.EmbeddedNavigator.Buttons.Append.Visible = false;
			m_grid.EmbeddedNavigator.Buttons.CancelEdit.Enabled = false;
			m_grid.EmbeddedNavigator.Buttons.CancelEdit.Visible = false;
			m_grid.EmbeddedNavigator.Buttons.Edit.Visible = false;
			m_grid.EmbeddedNavigator.Buttons.EndEdit.Visible = false;
			m_grid.EmbeddedNavigator.Buttons.Remove.Visible = false;
			// A start or stop time equal to DateTime.MinValue matches NullDate, so the date editor
			// shows it as an empty cell.
			m_edtDate.NullDate = DateTime.MinValue;

			// The commit column draws images 4, 5 and 6 of m_imagesCheck; the grayed picture
			// covers DBNull values, which IsCommited returns for transactions with no end record.
			m_edtCommited.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
			m_edtCommited.PictureChecked = m_imagesCheck.Images[4];
			m_edtCommited.PictureUnchecked = m_imagesCheck.Images[5];
			m_edtCommited.PictureGrayed = m_imagesCheck.Images[6];
			// InitializeComponent creates the timer with Enabled set to true; stopping it here
			// keeps it idle until ShowControl or ResetData starts it.
			m_timerRecord.Stop();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModeLogTRNControl));
			this.m_pnlInfo = new System.Windows.Forms.Panel();
			this.m_ctrlRecord = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordLogTRNControl();
			this.m_grid = new Quest.LogReader.SqlServer.UI.Components.PagedGridControl();
			this.m_gridView = new Quest.LogReader.SqlServer.UI.Components.PagedGridView();
			this.m_colCheck = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_chkCheked = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.m_colTransaction = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_colName = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_colStartDate = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_edtDate = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
			this.m_colStopDate = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_colType = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_colIsCommited = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_edtCommited = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.m_colDmlDdlCount = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_colHost = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_colLogin = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_colApp = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_imagesCheck = new System.Windows.Forms.ImageList(this.components);
			this.m_splitter = new System.Windows.Forms.Splitter();
			this.m_timerRecord = new System.Timers.Timer();
			this.m_popupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
			this.m_btnCheckSelected = new DevExpress.XtraBars.BarButtonItem();
			this.m_btnUncheckSelected = new DevExpress.XtraBars.BarButtonItem();
			this.m_btnCheckAll = new DevExpress.XtraBars.BarButtonItem();
			this.m_btnUncheckAll = new DevExpress.XtraBars.BarButtonItem();
			this.m_btnFindInFullLog = new DevExpress.XtraBars.BarButtonItem();
			this.m_btnRedoTrans = new DevExpress.XtraBars.BarButtonItem();
			this.m_btnUndoRedo = new DevExpress.XtraBars.BarButtonItem();
			this.m_toolsManager = new DevExpress.XtraBars.BarManager(this.components);
			this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
			this.m_toolsImages = new System.Windows.Forms.ImageList(this.components);
			this.m_popupEmpty = new DevExpress.XtraBars.PopupMenu(this.components);
			this.m_pnlInfo.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_grid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_chkCheked)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtDate)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtDate.VistaTimeProperties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtCommited)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_timerRecord)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_popupMenu)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_toolsManager)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_popupEmpty)).BeginInit();
			this.SuspendLayout();
			// 
			// m_pnlInfo
			// 
			this.m_pnlInfo.Controls.Add(this.m_ctrlRecord);
			resources.ApplyResources(this.m_pnlInfo, "m_pnlInfo");
			this.m_pnlInfo.Name = "m_pnlInfo";
			// 
			// m_ctrlRecord
			// 
			this.m_ctrlRecord.LogTransaction = null;
			resources.ApplyResources(this.m_ctrlRecord, "m_ctrlRecord");
			this.m_ctrlRecord.Name = "m_ctrlRecord";
			// 
			// m_grid
			// 
			resources.ApplyResources(this.m_grid, "m_grid");
			this.m_grid.MainView = this.m_gridView;
			this.m_grid.Name = "m_grid";
			this.m_grid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.m_chkCheked,
            this.m_edtDate,
            this.m_edtCommited});
			this.m_grid.UseEmbeddedNavigator = true;
			this.m_grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.m_gridView});
			this.m_grid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_grid_MouseDown);
			// 
			// m_gridView
			// 
			this.m_gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.m_colCheck,
            this.m_colTransaction,
            this.m_colName,
            this.m_colStartDate,
            this.m_colStopDate,
            this.m_colType,
            this.m_colIsCommited,
            this.m_colDmlDdlCount,
            this.m_colHost,
            this.m_colLogin,
            this.m_colApp});
			this.m_gridView.FixedLineWidth = 1;
			this.m_gridView.GridControl = this.m_grid;
			this.m_gridView.Images = this.m_imagesCheck;
			this.m_gridView.Name = "m_gridView";
			this.m_gridView.OptionsMenu.EnableColumnMenu = false;
			this.m_gridView.OptionsMenu.EnableFooterMenu = false;
			this.m_gridView.OptionsMenu.EnableGroupPanelMenu = false;
			this.m_gridView.OptionsSelection.MultiSelect = true;
			this.m_gridView.OptionsView.RowAutoHeight = true;
			this.m_gridView.OptionsView.ShowGroupedColumns = true;
			this.m_gridView.OptionsView.ShowGroupPanel = false;
			resources.ApplyResources(this.m_gridView, "m_gridView");
			this.m_gridView.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.m_gridView_CustomDrawCell);
			this.m_gridView.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this.m_gridView_RowCellStyle);
			this.m_gridView.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(this.m_gridView_CustomColumnDisplayText);
			// 
			// m_colCheck
			// 
			this.m_colCheck.ColumnEdit = this.m_chkCheked;
			this.m_colCheck.FieldName = "Checked";
			resources.ApplyResources(this.m_colCheck, "m_colCheck");
			this.m_colCheck.MinWidth = 16;
			this.m_colCheck.Name = "m_colCheck";
			this.m_colCheck.OptionsColumn.AllowFocus = false;
			this.m_colCheck.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
			this.m_colCheck.OptionsColumn.AllowMove = false;
			this.m_colCheck.OptionsColumn.AllowSize = false;
			this.m_colCheck.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
			this.m_colCheck.OptionsColumn.FixedWidth = true;
			this.m_colCheck.OptionsColumn.ReadOnly = true;
			this.m_colCheck.OptionsColumn.ShowInCustomizationForm = false;
			this.m_colCheck.OptionsFilter.AllowFilter = false;
			// 
			// m_chkCheked
			// 
			resources.ApplyResources(this.m_chkCheked, "m_chkCheked");
			this.m_chkCheked.Name = "m_chkCheked";
			this.m_chkCheked.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Unchecked;
			// 
			// m_colTransaction
			// 
			resources.ApplyResources(this.m_colTransaction, "m_colTransaction");
			this.m_colTransaction.FieldName = "TransactionID";
			this.m_colTransaction.Name = "m_colTransaction";
			this.m_colTransaction.OptionsColumn.AllowFocus = false;
			this.m_colTransaction.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
			this.m_colTransaction.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
			this.m_colTransaction.OptionsColumn.ReadOnly = true;
			// 
			// m_colName
			// 
			resources.ApplyResources(this.m_colName, "m_colName");
			this.m_colName.FieldName = "Name";
			this.m_colName.Name = "m_colName";
			this.m_colName.OptionsColumn.AllowFocus = false;
			this.m_colName.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
			this.m_colName.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
			this.m_colName.OptionsColumn.ReadOnly = true;
			// 
			// m_colStartDate
			// 
			this.m_colStartDate.ColumnEdit = this.m_edtDate;
			this.m_colStartDate.DisplayFormat.FormatString = "G";
			this.m_colStartDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
			resources.ApplyResources(this.m_colStartDate, "m_colStartDate");
			this.m_colStartDate.FieldName = "StartDate";
			this.m_colStartDate.Name = "m_colStartDate";
			this.m_colStartDate.OptionsColumn.AllowFocus = false;
			this.m_colStartDate.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
			this.m_colStartDate.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
			this.m_colStartDate.OptionsColumn.ReadOnly = true;
			// 
			// m_edtDate
			// 
			this.m_edtDate.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("m_edtDate.Buttons"))))});
			this.m_edtDate.DisplayFormat.FormatString = "G";
			this.m_edtDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
			resources.ApplyResources(this.m_edtDate, "m_edtDate");
			this.m_edtDate.EditFormat.FormatString = "G";
			this.m_edtDate.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
			this.m_edtDate.Mask.EditMask = resources.GetString("m_edtDate.Mask.EditMask");
			this.m_edtDate.Name = "m_edtDate";
			this.m_edtDate.ReadOnly = true;
			this.m_edtDate.VistaTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
			// 
			// m_colStopDate
			// 
			this.m_colStopDate.ColumnEdit = this.m_edtDate;
			this.m_colStopDate.DisplayFormat.FormatString = "G";
			this.m_colStopDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
			resources.ApplyResources(this.m_colStopDate, "m_colStopDate");
			this.m_colStopDate.FieldName = "StopDate";
			this.m_colStopDate.Name = "m_colStopDate";
			this.m_colStopDate.OptionsColumn.ReadOnly = true;
			// 
			// m_colType
			// 
			resources.ApplyResources(this.m_colType, "m_colType");
			this.m_colType.FieldName = "Type";
			this.m_colType.Name = "m_colType";
			this.m_colType.OptionsColumn.FixedWidth = true;
			this.m_colType.OptionsColumn.ReadOnly = true;
			// 
			// m_colIsCommited
			// 
			this.m_colIsCommited.ColumnEdit = this.m_edtCommited;
			resources.ApplyResources(this.m_colIsCommited, "m_colIsCommited");
			this.m_colIsCommited.FieldName = "IsCommited";
			this.m_colIsCommited.Name = "m_colIsCommited";
			this.m_colIsCommited.OptionsColumn.FixedWidth = true;
			this.m_colIsCommited.OptionsColumn.ReadOnly = true;
			// 
			// m_edtCommited
			// 
			resources.ApplyResources(this.m_edtCommited, "m_edtCommited");
			this.m_edtCommited.Name = "m_edtCommited";
			this.m_edtCommited.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Inactive;
			// 
			// m_colDmlDdlCount
			// 
			this.m_colDmlDdlCount.AppearanceCell.Options.UseTextOptions = true;
			this.m_colDmlDdlCount.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			resources.ApplyResources(this.m_colDmlDdlCount, "m_colDmlDdlCount");
			this.m_colDmlDdlCount.FieldName = "DmlDdlCount";
			this.m_colDmlDdlCount.Name = "m_colDmlDdlCount";
			this.m_colDmlDdlCount.OptionsColumn.FixedWidth = true;
			this.m_colDmlDdlCount.OptionsColumn.ReadOnly = true;
			// 
			// m_colHost
			// 
			resources.ApplyResources(this.m_colHost, "m_colHost");
			this.m_colHost.FieldName = "Host";
			this.m_colHost.Name = "m_colHost";
			this.m_colHost.OptionsColumn.AllowFocus = false;
			this.m_colHost.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
			this.m_colHost.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
			this.m_colHost.OptionsColumn.ReadOnly = true;
			// 
			// m_colLogin
			// 
			resources.ApplyResources(this.m_colLogin, "m_colLogin");
			this.m_colLogin.FieldName = "Login";
			this.m_colLogin.Name = "m_colLogin";
			this.m_colLogin.OptionsColumn.AllowFocus = false;
			this.m_colLogin.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
			this.m_colLogin.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
			this.m_colLogin.OptionsColumn.ReadOnly = true;
			// 
			// m_colApp
			// 
			resources.ApplyResources(this.m_colApp, "m_colApp");
			this.m_colApp.FieldName = "Application";
			this.m_colApp.Name = "m_colApp";
			this.m_colApp.OptionsColumn.AllowFocus = false;
			this.m_colApp.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
			this.m_colApp.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
			this.m_colApp.OptionsColumn.ReadOnly = true;
			// 
			// m_imagesCheck
			// 
			this.m_imagesCheck.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesCheck.ImageStream")));
			this.m_imagesCheck.TransparentColor = System.Drawing.Color.Teal;
			this.m_imagesCheck.Images.SetKeyName(0, "");
			this.m_imagesCheck.Images.SetKeyName(1, "");
			this.m_imagesCheck.Images.SetKeyName(2, "");
			this.m_imagesCheck.Images.SetKeyName(3, "");
			this.m_imagesCheck.Images.SetKeyName(4, "Checked.bmp");
			this.m_imagesCheck.Images.SetKeyName(5, "UnChecked.bmp");
			this.m_imagesCheck.Images.SetKeyName(6, "Empty.bmp");
			this.m_imagesCheck.Images.SetKeyName(7, "gray.bmp");
			// 
			// m_splitter
			// 
			this.m_splitter.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.m_splitter, "m_splitter");
			this.m_splitter.Name = "m_splitter";
			this.m_splitter.TabStop = false;
			// 
			// m_timerRecord
			// 
			this.m_timerRecord.AutoReset = false;
			this.m_timerRecord.Enabled = true;
			this.m_timerRecord.Interval = 200D;
			this.m_timerRecord.SynchronizingObject = this;
			this.m_timerRecord.Elapsed += new System.Timers.ElapsedEventHandler(this.m_timerRecord_Elapsed);
			// 
			// m_popupMenu
			// 
			this.m_popupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnCheckSelected, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnUncheckSelected),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnCheckAll),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnUncheckAll),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnFindInFullLog, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnRedoTrans, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnUndoRedo)});
			this.m_popupMenu.Manager = this.m_toolsManager;
			this.m_popupMenu.Name = "m_popupMenu";
			// 
			// m_btnCheckSelected
			// 
			resources.ApplyResources(this.m_btnCheckSelected, "m_btnCheckSelected");
			this.m_btnCheckSelected.Id = 12;
			this.m_btnCheckSelected.ImageIndex = 8;
			this.m_btnCheckSelected.Name = "m_btnCheckSelected";
			// 
			// m_btnUncheckSelected
			// 
			resources.ApplyResources(this.m_btnUncheckSelected, "m_btnUncheckSelected");
			this.m_btnUncheckSelected.Id = 13;
			this.m_btnUncheckSelected.ImageIndex = 9;
			this.m_btnUncheckSelected.Name = "m_btnUncheckSelected";
			// 
			// m_btnCheckAll
			// 
			resources.ApplyResources(this.m_btnCheckAll, "m_btnCheckAll");
			this.m_btnCheckAll.Id = 14;
			this.m_btnCheckAll.ImageIndex = 10;
			this.m_btnCheckAll.Name = "m_btnCheckAll";
			// 
			// m_btnUncheckAll
			// 
			resources.ApplyResources(this.m_btnUncheckAll, "m_btnUncheckAll");
			this.m_btnUncheckAll.Id = 15;
			this.m_btnUncheckAll.ImageIndex = 11;
			this.m_btnUncheckAll.Name = "m_btnUncheckAll";
			// 
			// m_btnFindInFullLog
			// 
			resources.ApplyResources(this.m_btnFindInFullLog, "m_btnFindInFullLog");
			this.m_btnFindInFullLog.Id = 5;
			this.m_btnFindInFullLog.ImageIndex = 4;
			this.m_btnFindInFullLog.Name = "m_btnFindInFullLog";
			// 
			// m_btnRedoTrans
			// 
			resources.ApplyResources(this.m_btnRedoTrans, "m_btnRedoTrans");
			this.m_btnRedoTrans.Id = 11;
			this.m_btnRedoTrans.ImageIndex = 7;
			this.m_btnRedoTrans.Name = "m_btnRedoTrans";
			// 
			// m_btnUndoRedo
			// 
			resources.ApplyResources(this.m_btnUndoRedo, "m_btnUndoRedo");
			this.m_btnUndoRedo.Id = 10;
			this.m_btnUndoRedo.ImageIndex = 7;
			this.m_btnUndoRedo.Name = "m_btnUndoRedo";
			// 
			// m_toolsManager
			// 
			this.m_toolsManager.DockControls.Add(this.barDockControlTop);
			this.m_toolsManager.DockControls.Add(this.barDockControlBottom);
			this.m_toolsManager.DockControls.Add(this.barDockControlLeft);
			this.m_toolsManager.DockControls.Add(this.barDockControlRight);
			this.m_toolsManager.Form = this;
			this.m_toolsManager.Images = this.m_toolsImages;
			this.m_toolsManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.m_btnFindInFullLog,
            this.m_btnUndoRedo,
            this.m_btnRedoTrans,
            this.m_btnCheckSelected,
            this.m_btnUncheckSelected,
            this.m_btnCheckAll,
            this.m_btnUncheckAll});
			this.m_toolsManager.MaxItemId = 16;
			this.m_toolsManager.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.m_toolsManager_ItemClick);
			// 
			// barDockControlTop
			// 
			this.barDockControlTop.CausesValidation = false;
			resources.ApplyResources(this.barDockControlTop, "barDockControlTop");
			// 
			// barDockControlBottom
			// 
			this.barDockControlBottom.CausesValidation = false;
			resources.ApplyResources(this.barDockControlBottom, "barDockControlBottom");
			// 
			// barDockControlLeft
			// 
			this.barDockControlLeft.CausesValidation = false;
			resources.ApplyResources(this.barDockControlLeft, "barDockControlLeft");
			// 
			// barDockControlRight
			// 
			this.barDockControlRight.CausesValidation = false;
			resources.ApplyResources(this.barDockControlRight, "barDockControlRight");
			// 
			// m_toolsImages
			// 
			this.m_toolsImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_toolsImages.ImageStream")));
			this.m_toolsImages.TransparentColor = System.Drawing.Color.Teal;
			this.m_toolsImages.Images.SetKeyName(0, "");
			this.m_toolsImages.Images.SetKeyName(1, "");
			this.m_toolsImages.Images.SetKeyName(2, "");
			this.m_toolsImages.Images.SetKeyName(3, "");
			this.m_toolsImages.Images.SetKeyName(4, "");
			this.m_toolsImages.Images.SetKeyName(5, "");
			this.m_toolsImages.Images.SetKeyName(6, "");
			this.m_toolsImages.Images.SetKeyName(7, "undoredo_wiz2.ico");
			this.m_toolsImages.Images.SetKeyName(8, "check.bmp");
			this.m_toolsImages.Images.SetKeyName(9, "uncheck.bmp");
			this.m_toolsImages.Images.SetKeyName(10, "checkAll.bmp");
			this.m_toolsImages.Images.SetKeyName(11, "uncheckAll.bmp");
			// 
			// m_popupEmpty
			// 
			this.m_popupEmpty.Manager = this.m_toolsManager;
			this.m_popupEmpty.Name = "m_popupEmpty";
			// 
			// ModeLogTRNControl
			// 
			this.Controls.Add(this.m_grid);
			this.Controls.Add(this.m_splitter);
			this.Controls.Add(this.m_pnlInfo);
			this.Controls.Add(this.barDockControlLeft);
			this.Controls.Add(this.barDockControlRight);
			this.Controls.Add(this.barDockControlBottom);
			this.Controls.Add(this.barDockControlTop);
			this.Name = "ModeLogTRNControl";
			resources.ApplyResources(this, "$this");
			this.Resize += new System.EventHandler(this.ViewLogControl_Resize);
			this.m_pnlInfo.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_grid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_chkCheked)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtDate.VistaTimeProperties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtDate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtCommited)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_timerRecord)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_popupMenu)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_toolsManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_popupEmpty)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region col class and inner fields

		/// <summary>
		/// represents one record in the grid
		/// </summary>
		private class LogTransactionDecriptor
		{
			/// <summary>
			/// constructor
			/// </summary>
			public LogTransactionDecriptor(PL.LogTransaction transaction)
			{
				// Wraps one transaction for grid binding; the grid columns bind by FieldName to
				// the public properties below.
				m_transaction = transaction;
			}

			public PL.LogTransaction Transaction
			{ get { return m_transaction; } }

			/// <summary>
			/// Set by m_gridView_CustomDrawCell on each paint and read by m_grid_MouseDown to
			/// decide whether a left click landed on the check image.
			/// </summary>
			public Rectangle CheckRectangle
			{
				get { return m_checkRect; }
				set { m_checkRect = value; }
			}
			public bool CanCheck
			{
				get { return (DmlDdlCount > 0); }
			}
			/// <summary>
			/// A transaction with no DML or DDL records always reads as unchecked and ignores
			/// assignments, so check-all and undo/redo never pick up empty transactions.
			/// </summary>
			public bool Checked
			{
				get
				{
					if (DmlDdlCount <= 0)
						return false;
					return m_checked;
				}
				set
				{
					if (DmlDdlCount > 0)
						m_checked = value;
				}
			}

			public string TransactionID
			{
				get { return m_transaction.TransactionID.ToString(); }
			}
			public string Name
			{
				get { return m_transaction.Name; }
			}
			public DateTime StartDate
			{
				get { return m_transaction.BeginTime; }
			}
			public DateTime StopDate
			{
				get { return m_transaction.EndTime; }
			}

			/// <summary>
			/// Returns object so an open transaction (EndRecordIndex below zero) yields DBNull,
			/// which the commit editor draws grayed and m_gridView_CustomColumnDisplayText shows as
			/// empty text.
			/// </summary>
			public object IsCommited
			{
				get
				{
					if (m_transaction.EndRecordIndex >= 0)
						return m_transaction.Commited;
					else
						return System.DBNull.Value;
				}
			}
			public int DmlDdlCount
			{
				get { return m_transaction.DmlDdlCount; }
			}
			/// <summary>
			/// Maps the transaction type to a localized label; any type other than DATABASE or
			/// SYSTEM shows an empty string.
			/// </summary>
			public string Type
			{
				get
				{
					switch (m_transaction.TransactionType)
					{
						case PL.TransactionType.DATABASE:
							return Settings.GetString("Status_TrnUser");
						case PL.TransactionType.SYSTEM:
							return Settings.GetString("Status_TrnSystem");
						default:
							return string.Empty;
					}
				}
			}
			/// <summary>
			/// SPIDInfo can be null, so Host, Login and Application fall back to empty strings
			/// instead of throwing.
			/// </summary>
			public string Host
			{
				get
				{
					if (m_transaction.SPIDInfo != null)
						return m_transaction.SPIDInfo.Host;
					else
						return string.Empty;
				}
			}
			public string Login
			{
				get
				{
					if (m_transaction.SPIDInfo != null)
						return m_transaction.SPIDInfo.SQLLogin;
					else
						return string.Empty;
				}
			}
			public string Application
			{
				get
				{
					if (m_transaction.SPIDInfo != null)
						return m_transaction.SPIDInfo.Application;
					else
						return string.Empty;
				}
			}

			private PL.LogTransaction m_transaction;
			private bool m_checked;
			private Rectangle m_checkRect = Rectangle.Empty;
		}

		#endregion

		/// <summary>
		/// access the active transaction
		/// </summary>
		public PL.LogTransaction ActiveRecord
		{
			get { return getActiveRecord(); }
		}

		/// <summary>
		/// implement to get log record array of checked for undo-redo
		///  if no one record was checked , then returns currently selected record
		/// </summary>
		/// <returns></returns>
		public PL.LogRecord[] GetCheckedRecords()
		{
			// Collects the records of checked visible rows; only when none are checked does it
			// fall back to the focused transaction, and it returns an empty array when nothing is
			// loaded.
			ArrayList result = new ArrayList();

			if (m_data != null)
			{
				showLoading(true);
				try
				{
					// enumVisibleRows walks only data rows the grid currently shows, so checked
					// transactions that are not in the grid's rows are skipped.
					foreach (LogTransactionDecriptor ltd in enumVisibleRows())
					{
						if (ltd.Checked)
							addTransRecords(ltd.Transaction, result);
					}
					if (result.Count == 0)
					{
						PL.LogTransaction trans = getActiveRecord();
						if (trans != null)
							addTransRecords(trans, result);
					}
				}
				finally
				{
					showLoading(false);
				}
			}
			// ArrayList.ToArray with a type produces a typed LogRecord array, empty if no record
			// matched.
			return (PL.LogRecord[])result.ToArray(typeof(PL.LogRecord));
		}

		/// <summary>
		/// extract the DML and DDL records of the transaction into <b>result</b>
		/// </summary>
		/// <param name="transaction"></param>
		/// <param name="result"></param>
		private void addTransRecords(PL.LogTransaction transaction, ArrayList result)
		{
			// The scan runs from the transaction's begin record to its end record; a missing index
			// (negative) widens the range to the log start or end. Example: BegRecordIndex 10,
			// EndRecordIndex -1 and 50 records scan indexes 10 to 49.
			long start = (transaction.BegRecordIndex >= 0) ? transaction.BegRecordIndex : 0;
			long stop = (transaction.EndRecordIndex >= 0) ? transaction.EndRecordIndex : m_reader.Records.Count - 1;
			for (long recordIndex = start; recordIndex <= stop; recordIndex++)
			{
				PL.LogRecord record = m_reader.Records[recordIndex];
				// Records of other transactions lie interleaved in that range, so each one is
				// filtered by TransactionID and then by the DML or DDL flag.
				if (record.TransactionID == transaction.TransactionID)
				{
					if (record.IsDML || record.IsDDL)
						result.Add(record);
				}
			}
		}

		#region data support

		/// <summary>
		/// clear the data
		/// </summary>
		private void clearData()
		{
			// Guards calls that come before the designer has created the grid.
			if (m_grid == null || m_gridView == null)
				return;
			// Hides any wait indicator left by an interrupted load.
			showLoading(false);
			try
			{
				// Dropping the page makes the next appendData see a page mismatch and do a full
				// reload.
				m_activePage = null;
				if (m_grid.EmbeddedNavigator != null)
					setNavigatorPaging();
				m_gridView.CloseEditor();
				if (m_data != null)
				{
					m_grid.DataSource = null;
					m_data = null;
					// The reset below runs only when data was loaded, so a second clear does not
					// rebind the grid again.
					m_colCheck.ImageIndex = 2;
					m_logCount = 0;
				}
				// Empties the detail panel so it no longer shows a transaction from the discarded
				// list.
				m_ctrlRecord.LogTransaction = null;
			}
			catch { }
		}

		// reload data from reader
		private void reloadData()
		{
			// A full reload always starts from an empty grid; the setting snapshot below is then
			// taken before any rows are filtered.
			clearData();

			// call options changed.
			m_showUncommited = Settings.ShowUncommitedTransactions;

			if (m_reader == null)
				return;

			showLoading(true);
			try
			{
				// createData resets m_processedCount to zero, which makes appendRecords rebind the
				// grid instead of refreshing it.
				createData();
				// get pages info
				m_activePage = m_reader.Transactions.ActivePage;
				setNavigatorPaging();
				// The whole active page is loaded in one call starting from its first entry.
				appendRecords(m_activePage.StartIndex);
			}
			catch (Exception x)
			{
				// On failure the grid is emptied so partial rows are not left on screen.
				clearData();
				showError(x.Message);
			}
			showLoading(false);
		}

		/// <summary>
		/// Appends new transactions when the reader is still on the same page; if the active page
		/// object changed, it does a full reload instead.
		/// </summary>
		private void appendData(long startRecord)
		{
			if (m_activePage != m_reader.Transactions.ActivePage)
			{
				reloadData();
				return;
			}
			setNavigatorPaging();
			// Appends only when startRecord falls inside the active page. Example: StartIndex 1000
			// and RecordCount 500 accept 1000 to 1499; 1500 only updates the navigator's page
			// count.
			if (startRecord >= m_activePage.StartIndex &&
				startRecord < (m_activePage.StartIndex + m_activePage.RecordCount))
			{
				showLoading(true);
				try
				{
					appendRecords(startRecord);
				}
				catch (Exception x)
				{
					clearData();
					showError(x.Message);
				}
				showLoading(false);
			}
		}

		/// <summary>
		/// Adds wrappers for page entries not yet examined, resuming from m_processedCount rather
		/// than from startRecord.
		/// </summary>
		private void appendRecords(long startRecord)
		{
			if (m_reader == null || m_reader.Transactions == null)
				return;

			int appendFrom = m_processedCount;

			// store active record now
			getActiveRecord();

			// i is relative to the page and FirstIndex turns it into an absolute transaction
			// index; with FirstIndex 2000, i = 3 reads transaction 2003.
			long firstIndex = m_activePage.FirstIndex;
			for (long i = appendFrom; i < m_activePage.RecordCount; i++)
			{
				PL.LogTransaction trans = m_reader.Transactions[firstIndex + i];
				// Uncommitted transactions are added only when the setting snapshot allows them;
				// they still count as processed either way.
				if (m_showUncommited || trans.Commited)
				{
					LogTransactionDecriptor ltd = new LogTransactionDecriptor(trans);
					m_data.Add(ltd);
				}
			}
			// Advances the resume point only if the page grew, so an unchanged page adds nothing
			// on the next call.
			if (m_activePage.RecordCount > appendFrom)
				m_processedCount = m_activePage.RecordCount;

			// The first batch binds the list to the grid, resetting the source to null first so
			// the grid rebuilds its rows from the list; later batches only refresh the existing
			// binding.
			if (appendFrom == 0)
			{
				m_grid.DataSource = null;
				m_grid.DataSource = m_data;
			}
			else
			{
				m_grid.RefreshDataSource();
			}
			// restore active record
			if (getActiveRecord() != m_ctrlRecord.LogTransaction)
				m_ctrlRecord.LogTransaction = getActiveRecord();

			// Records the reader's total so ShowControl and AppendData can detect transactions
			// that arrive later.
			m_logCount = m_reader.Transactions.Count;
		}

		/// <summary>
		/// The grid's page index is one-based and the reader's is zero-based, so ActivePageIndex 0
		/// is shown as page 1; with no reader a single page is shown.
		/// </summary>
		private void setNavigatorPaging()
		{
			if (m_reader == null)
			{
				m_gridView.PageCount = 1;
				m_gridView.PageIndex = 1;
				return;
			}
			m_gridView.PageCount = m_reader.Transactions.PagesCount;
			m_gridView.PageIndex = m_reader.Transactions.ActivePageIndex + 1;
		}

		/// <summary>
		/// Starts an empty list and resets the resume point; reloadData calls it before the first
		/// appendRecords.
		/// </summary>
		private void createData()
		{
			m_data = new ArrayList();
			m_processedCount = 0;
		}

		/// <summary>
		/// returns the transaction of the focused row
		/// </summary>
		/// <returns></returns>
		private PL.LogTransaction getActiveRecord()
		{
			// A negative focused handle means no row is focused or a group row is focused, and
			// neither maps to a transaction.
			if (m_data == null)
				return null;

			int rowHandle = m_gridView.FocusedRowHandle;
			if (rowHandle < 0)
				return null;

			LogTransactionDecriptor ltd = m_gridView.GetRow(rowHandle) as LogTransactionDecriptor;
			if (ltd != null)
				return ltd.Transaction;
			return null;
		}

		/// <summary>
		/// refresh action list
		/// </summary>
		private void invalidateActions()
		{
			// Find and rollback act on a single transaction, so they are disabled when more than
			// one row is selected.
			bool multiSelection = m_gridView.SelectedRowsCount > 1;
			PL.LogTransaction trans = getActiveRecord();
			if (trans != null)
			{
				// Finding in the full log needs a container to switch modes in and a begin record
				// to locate.
				m_btnFindInFullLog.Enabled =
					!multiSelection &&
					ModesContainer != null &&
					trans.BegRecord != null;
				m_btnRedoTrans.Enabled = !multiSelection && trans.DmlDdlCount > 0;
				// Undo/redo uses the same rule as ValidateAction: some row checked, or the focused
				// transaction has DML/DDL records.
				m_btnUndoRedo.Enabled = ValidateAction(ActionCode.UndoRedo);
			}
			else
			{
				m_btnRedoTrans.Enabled = m_btnFindInFullLog.Enabled = false;
			}
			// Check and uncheck for the selection need a selection; the check-all pair needs at
			// least one data row in the grid.
			bool any = m_gridView.SelectedRowsCount > 0;
			m_btnCheckSelected.Enabled = any;
			m_btnUncheckSelected.Enabled = any;
			any = m_gridView.DataRowCount > 0;
			m_btnCheckAll.Enabled = any;
			m_btnUncheckAll.Enabled = any;

			// Tells the owning container that action states may have changed.
			OnActionsChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Shows or hides the wait indicator over the grid; callers pair true with false in finally
		/// blocks or after their catch.
		/// </summary>
		private void showLoading(bool show)
		{
			if (show)
				Quest.LogReader.SqlServer.UI.Controls.WaitControl.ShowWait(m_grid);
			else
			Quest.LogReader.SqlServer.UI.Controls.WaitControl.HideWait(m_grid);
		}

		private void showError(string error)
		{
		}

		#endregion

		#region LogReader support
		/// <summary>
		/// Identifier of this mode, also passed to Settings.NotifyActivity in ShowControl.
		/// </summary>
		public override string ModeName
		{
			get { return "TRN"; }
		}
		public override string ModeCaption
		{
			get { return Settings.GetString("Title_Transactions"); }
		}
		/// <summary>
		/// Appends the database name on a second line when a reader is attached.
		/// </summary>
		public override string ReportTitle
		{
			get
			{
				if (m_reader != null)
					return ModeCaption + Environment.NewLine + m_reader.Database;
				else
					return base.ReportTitle;
			}
		}
		public override int ModeImageIndex
		{ get { return 4; } }
		public override bool ConnectionNeed
		{
			get { return true; }
		}
		/// <summary>
		/// This mode has no filter panel, so the filter flag always reads false and assignments are
		/// ignored.
		/// </summary>
		public override bool HasFilter
		{ get { return false; } }
		public override bool ShowFilter
		{
			get
			{ return false; }
			set { }
		}

		public override bool HasGrouping
		{
			get { return true; }
		}
		/// <summary>
		/// Turning grouping off also removes existing groups, so the grid returns to a flat list of
		/// transactions.
		/// </summary>
		public override bool ShowGrouping
		{
			get { return m_gridView.OptionsView.ShowGroupPanel; }
			set
			{
				m_gridView.OptionsView.ShowGroupPanel = value;
				m_gridView.OptionsCustomization.AllowGroup = value;
				if (!value)
					m_gridView.ClearGrouping();
				invalidateActions();
			}
		}

		/// <summary>
		/// called when user activate mode
		/// </summary>
		public override void ShowControl()
		{
			// attach to mode container
			Settings.NotifyActivity("Actions", ModeName);
			// Repaints the container before any reload so the screen is current while data loads.
			if (ModesContainer != null)
				ModesContainer.Refresh();
			else
				this.Refresh();

			m_visible = true;

			// Chooses the cheapest update: a full reload when nothing is loaded or the reader
			// moved to another page, otherwise an append when the transaction count changed.
			if (m_reader != null && m_reader.Transactions != null)
			{
				if (m_data == null)
				{
					this.reloadData();

					// repaint here, cause RecordControl can start long job					
					this.Refresh();

					// A fresh load rebinds the detail control to the reader; the other two
					// branches only ask it to refresh.
					m_ctrlRecord.ResetReader(m_reader);
				}
				else if (m_activePage != m_reader.Transactions.ActivePage)
				{
					this.reloadData();

					// repaint here, cause RecordControl can start long job					
					this.Refresh();

					m_ctrlRecord.UpdateReader();
				}
				else if (m_reader.Transactions.Count != m_logCount)
				{
					appendData(m_logCount);

					// repaint here, cause RecordControl can start long job					
					this.Refresh();

					m_ctrlRecord.UpdateReader();
				}
			}
			// Action states are refreshed even when nothing was reloaded, because selection may
			// have changed while the mode was hidden.
			invalidateActions();
			// and start the timer
			m_timerRecord.Start();

			// subscribe on Settings changed
			Settings.OptionsChanged -= new EventHandler(Settings_OptionsChanged);
			// Removing the handler before adding it keeps repeated ShowControl calls from
			// registering it more than once.
			Settings.OptionsChanged += new EventHandler(Settings_OptionsChanged);
		}

		/// <summary>
		/// returns true if reader can be safety changed from another view
		///  or user was cancelled the current activity.
		/// </summary>
		/// <returns></returns>
		public override bool HideControl()
		{
			// Always returns true, so another view may change the reader at any time; the timer
			// stops so the detail control stops following the grid.
			m_visible = false;
			m_timerRecord.Stop();
			showLoading(false);
			return true;
		}

		/// <summary>
		/// called when reader was changed in parent mode container
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="reason"></param>
		public override void ResetData(PL.LogReaderSQL reader, ResetDataReason reason)
		{
			// store reader
			m_reader = reader;

			// if called from Dispose procedure = just return
			if (reason == ResetDataReason.Dispose)
				return;

			// clear old data
			clearData();
			// The detail control drops the old reader whether or not this mode is visible.
			m_ctrlRecord.ResetReader(null);

			// A hidden mode leaves m_data null, so its data is loaded by the next ShowControl
			// instead of now.
			if (m_visible)
			{
				// repaint here, cause RecordControl can start long job
				this.Refresh();

				// and reinitialize it with new data
				reloadData();
				m_ctrlRecord.ResetReader(m_reader);

				// start timer
				m_timerRecord.Start();
			}
			// Updates action states even when hidden, since the old rows are gone.
			invalidateActions();
		}

		/// <summary>
		/// called when data is changed.
		/// </summary>
		/// <param name="startIndex"></param>
		public override void AppendData(long startIndex)
		{
			// Only a visible mode processes new log data; a hidden one catches up in ShowControl
			// by comparing m_logCount.
			if (m_visible)
			{
				PL.LogTransaction trans = getActiveRecord();

				// Appends from the stored count; appendData itself falls back to a full reload if
				// the page changed.
				if (m_reader.Transactions.Count != m_logCount)
					appendData(m_logCount);
				// Refreshes the grid so changed properties of already listed transactions, such as
				// commit state or end time, are redrawn.
				m_grid.RefreshDataSource();

				bool activeChanged = false;

				if (trans != null)
				{
					// Scans the new records from startIndex for one whose TransactionID equals the
					// focused transaction's CurrentKey; the first match means the detail panel
					// needs refreshing.
					for (long i = startIndex; i < m_reader.Records.Count; i++)
					{
						if (m_reader.Records[i].TransactionID == trans.CurrentKey)
						{
							activeChanged = true;
							break;
						}
					}
				}

				if (activeChanged)
					m_ctrlRecord.UpdateReader();

				invalidateActions();
			}
		}

		/// <summary>
		/// Stops the timer; MainContainer calls this around the undo/redo wizard.
		/// </summary>
		public override void SuspendControl()
		{
			m_timerRecord.Stop();
		}

		/// <summary>
		/// Restarts the timer only if the mode is still shown.
		/// </summary>
		public override void ResumeControl()
		{
			if (m_visible)
				m_timerRecord.Start();
		}

		/// <summary>
		/// if control can find record, then change self state and return true
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public override bool SetActiveRecord(PL.LogRecord record)
		{
			// This mode never locates single log records, so another mode's find request always
			// falls through here.
			return false;
		}

		/// <summary>
		/// implement to access the active grid
		/// </summary>
		/// <returns></returns>
		public override DevExpress.XtraGrid.GridControl GetActiveGrid()
		{
			return m_grid;
		}

		/// <summary>
		/// true if control able to find
		/// </summary>
		public override bool CanFindText
		{
			get { return false; }
		}

		/// <summary>
		/// true if may to export data
		/// </summary>
		public override bool CanExport
		{
			get { return true; }
		}

		/// <summary>
		/// called when data must be exported
		/// </summary>
		/// <param name="exporter"></param>
		/// <param name="callback"></param>
		public override void Export(PL.Export.Exporter exporter,
			Quest.DatabaseReader.SqlServer.PL.ICallbackHandler callback)
		{
			// Exports rows in the grid's current row order, wrapping each transaction in a
			// TransactionWrapper.
			exporter.Export(
				m_gridView.DataRowCount,
				delegate(long recordIndex)
				{
					// A row index past the current row count yields null.
					if (recordIndex >= m_gridView.DataRowCount)
						return null;
					LogTransactionDecriptor ltd = (LogTransactionDecriptor)m_gridView.GetRow((int)recordIndex);
					return new TransactionWrapper(ltd.Transaction);
				},
				callback);
		}

		/// <summary>
		/// called from ModesCOntainer when user click on menu.
		/// return false if action not recognized by control
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		public override bool ExecuteAction(ActionCode action)
		{
			return executeAction(action);
		}

		/// <summary>
		/// return false if action invalidated
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		public override bool ValidateAction(ActionCode action)
		{
			switch (action)
			{
				// Unlike GetCheckedRecords, this scans every loaded row, visible or not, so a
				// checked row missing from the grid still enables undo/redo.
				case ActionCode.UndoRedo:
					if (m_data == null)
						return false;
					foreach (LogTransactionDecriptor ltd in m_data)
					{
						if (ltd.Checked)
							return true;
					}
					PL.LogTransaction trans = getActiveRecord();
					if (trans != null && trans.DmlDdlCount > 0)
						return true;

					return false;

				default:
					return base.ValidateAction(action);
			}
		}

		#endregion

		#region event handlers

		/// <summary>
		/// The focused row keeps its normal colours; any other row whose transaction is not
		/// committed, including open ones, is drawn in gray text.
		/// </summary>
		private void m_gridView_RowCellStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowCellStyleEventArgs e)
		{
			if (e.RowHandle == m_gridView.FocusedRowHandle)
				return;

			LogTransactionDecriptor ltd = m_gridView.GetRow(e.RowHandle) as LogTransactionDecriptor;
			if (ltd != null && !ltd.Transaction.Commited)
				e.Appearance.ForeColor = SystemColors.GrayText;
		}

		/// <summary>
		/// Draws the check column by hand: image 7 for rows that cannot be checked, otherwise image
		/// 1 when checked and image 0 when not.
		/// </summary>
		private void m_gridView_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
		{
			if (e.Column == m_colCheck)
			{
				LogTransactionDecriptor ltd = m_gridView.GetRow(e.RowHandle) as LogTransactionDecriptor;
				if (ltd != null)
				{
					// calc image index
					Image img;
					if (!ltd.CanCheck)
						img = m_imagesCheck.Images[7];
					else
						img = (ltd.Checked)
							? m_imagesCheck.Images[1]
							: m_imagesCheck.Images[0];

					// Centres the image in the cell. Example: a 20x18 cell and a 16x16 image move
					// X by 2 and Y by 1.
					Rectangle rect = e.Bounds;
					rect.X += (rect.Width - img.Width) / 2;
					rect.Width = img.Width;
					rect.Y += (rect.Height - img.Height) / 2;
					rect.Height = img.Height;
					// After drawing, an 11x11 hit box offset by 2 and 3 inside the image is stored
					// on the wrapper for m_grid_MouseDown to test.
					e.Graphics.DrawImage(img, rect);

					// calc row rectangle and if click in (x,y) -> change state for LogRecordDescriptor and redraw
					ltd.CheckRectangle = new Rectangle(rect.X + 2, rect.Y + 3, 11, 11);

					// Marking the event handled stops the grid from drawing its own check editor
					// over the image.
					e.Handled = true;
				}
			}
		}


		/// <summary>
		/// Keeps the detail panel at half of the control's height.
		/// </summary>
		private void ViewLogControl_Resize(object sender, System.EventArgs e)
		{
			m_pnlInfo.Height = Height / 2;
		}

		/// <summary>
		/// SynchronizingObject is this control, so the handler runs on the UI thread. AutoReset is
		/// false, so the handler restarts the timer itself.
		/// </summary>
		private void m_timerRecord_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				PL.LogTransaction trans = getActiveRecord();
				if (trans != m_ctrlRecord.LogTransaction)
				{
					m_ctrlRecord.LogTransaction = trans;
					invalidateActions();
				}
			}
			catch { }
			// Restarts even after an error in the body, so polling continues until HideControl or
			// SuspendControl stops it.
			m_timerRecord.Start();
		}

		/// <summary>
		/// A right click focuses the row under the mouse and chooses the full menu, or the empty
		/// menu when the click is not on a data row.
		/// </summary>
		private void m_grid_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				GridHitInfo hitInfo = m_gridView.CalcHitInfo(new Point(e.X, e.Y));
				if (hitInfo.RowHandle >= 0)
				{
					m_gridView.FocusedRowHandle = hitInfo.RowHandle;
					invalidateActions();
					m_toolsManager.SetPopupContextMenu(m_grid, m_popupMenu);
				}
				else
				{
					invalidateActions();
					m_toolsManager.SetPopupContextMenu(m_grid, m_popupEmpty);
				}
			}
			else if (e.Button == MouseButtons.Left)
			{
				// detect new check selection
				GridHitInfo hitInfo = m_gridView.CalcHitInfo(new Point(e.X, e.Y));
				// A left click on the check column outside data rows checks every checkable
				// visible row, or unchecks them all when all are already checked.
				if (hitInfo.Column == m_colCheck && hitInfo.RowHandle < 0)
				{
					if (!calcCheckAll())
						checkAllRows(true);
					else
						checkAllRows(false);
				}
				else if (hitInfo.Column == m_colCheck && hitInfo.RowHandle >= 0)
				{
					LogTransactionDecriptor ltd = m_gridView.GetRow(hitInfo.RowHandle) as LogTransactionDecriptor;
					if (ltd != null)
					{
						// Toggles only when the click lies inside the stored hit box and the
						// transaction can be checked; other clicks in the cell leave the state
						// unchanged.
						if (e.X >= ltd.CheckRectangle.X && e.X <= ltd.CheckRectangle.Right
							&& e.Y >= ltd.CheckRectangle.Y && e.Y <= ltd.CheckRectangle.Bottom
							&& ltd.CanCheck)
						{
							ltd.Checked = !ltd.Checked;
							// Only that row is repainted to show the new image.
							m_gridView.InvalidateRow(hitInfo.RowHandle);
						}
					}
				}
			}
		}

		/// <summary>
		/// returns true if all checkable visible rows are checked
		///  and there is at least one of them
		/// </summary>
		private bool calcCheckAll()
		{
			// Returns false at the first unchecked checkable row; with no checkable rows the count
			// stays 0, so the result is also false.
			int count = 0;
			foreach (LogTransactionDecriptor ltd in enumVisibleRows())
			{
				if (ltd.CanCheck)
				{
					count++;
					if (!ltd.Checked)
						return false;
				}
			}
			return (count > 0);
		}

		/// <summary>
		/// check or uncheck all viasable rows
		/// </summary>
		/// <param name="check">if true then check all else uncheck</param>
		private void checkAllRows(bool check)
		{
			// Changes only visible rows that can be checked, then repaints the whole view.
			if (m_data == null)
				return;

			foreach (LogTransactionDecriptor ltd in enumVisibleRows())
			{
				if (ltd.CanCheck)
					ltd.Checked = check;
			}
			m_gridView.Invalidate();
		}

		/// <summary>
		/// check or uncheck all selected rows
		/// </summary>
		/// <param name="check">if true then check all else uncheck</param>
		private void checkSelectedRows(bool check)
		{
			// Sets the state of each selected row; for transactions without DML/DDL records the
			// Checked setter ignores the value.
			if (m_gridView.SelectedRowsCount <= 0)
				return;

			int[] selection = m_gridView.GetSelectedRows();
			foreach (int rowHandle in selection)
			{
				LogTransactionDecriptor ltd = m_gridView.GetRow(rowHandle) as LogTransactionDecriptor;
				if (ltd != null)
				{
					ltd.Checked = check;
					m_gridView.InvalidateRow(rowHandle);
				}
			}
		}

		/// <summary>
		/// enum visible rows
		/// </summary>
		/// <returns></returns>
		private IEnumerable<LogTransactionDecriptor> enumVisibleRows()
		{
			// Row handles 0 to DataRowCount - 1 address the grid's data rows in display order; the
			// iterator yields them lazily, so the count is read when enumeration starts.
			int rowCount = m_gridView.DataRowCount;
			for (int rowHandle = 0; rowHandle < rowCount; rowHandle++)
				yield return (LogTransactionDecriptor)m_gridView.GetRow(rowHandle);
		}

		/// <summary>
		/// Maps the clicked menu item to an action code; unknown items are ignored.
		/// </summary>
		private void m_toolsManager_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			ActionCode action = ActionCode.None;

			if (e.Item == m_btnCheckSelected)
				action = ActionCode.Check;
			else if (e.Item == m_btnUncheckSelected)
				action = ActionCode.Uncheck;
			else if (e.Item == m_btnCheckAll)
				action = ActionCode.CheckAll;
			else if (e.Item == m_btnUncheckAll)
				action = ActionCode.UncheckAll;
			else if (e.Item == m_btnFindInFullLog)
				action = ActionCode.FindInFullLog;
			else if (e.Item == m_btnUndoRedo)
				action = ActionCode.UndoRedo;
			else if (e.Item == m_btnRedoTrans)
				action = ActionCode.RollbackTransaction;
			else return;
			// The action travels in wParam of WmExecuteAction and runs in WndProc once this click
			// handler has returned.
			Quest.LogReader.SqlServer.UI.Base.BaseForm.PostMessage(Handle, (uint)WmExecuteAction,
				(uint)action, 0);
		}

		/// <summary>
		/// Any filter change in the detail control rebuilds the grid from scratch.
		/// </summary>
		private void m_ctrlRecord_FilterChanged(object sender, System.EventArgs e)
		{
			reloadData();
		}

		private void Settings_OptionsChanged(object sender, EventArgs e)
		{
			// A hidden mode only clears its data; m_data then being null makes the next
			// ShowControl reload with the new setting.
			if (m_showUncommited != Settings.ShowUncommitedTransactions)
			{
				if (m_visible)
					this.reloadData();
				else
					clearData();
			}
		}

		#endregion


		/// <summary>
		/// Passes the reconstruct request to the main container as a main-menu action.
		/// </summary>
		private void m_ctrlRecord_ReconstructClick(object sender, System.EventArgs e)
		{
			// emulate main menu click
			MainContainer.ExecuteAction(ActionCode.Reconstruct);
		}

		/// <summary>
		/// Page buttons move the reader's active transaction page and reload; with a single page
		/// the navigator's default handling is left untouched.
		/// </summary>
		private void m_grid_EmbeddedNavigator_ButtonClick(object sender, NavigatorButtonClickEventArgs e)
		{
			try
			{
				if (m_gridView.PageCount > 1)
				{
					switch (e.Button.ButtonType)
					{
						case NavigatorButtonType.First:
							m_reader.Transactions.ActivePageIndex = 0;
							reloadData(); e.Handled = true;
							break;

						case NavigatorButtonType.PrevPage:
							m_reader.Transactions.ActivePageIndex--;
							reloadData(); e.Handled = true;
							break;

						case NavigatorButtonType.Last:
							m_reader.Transactions.ActivePageIndex = m_reader.Transactions.PagesCount - 1;
							reloadData(); e.Handled = true;
							break;

						case NavigatorButtonType.NextPage:
							m_reader.Transactions.ActivePageIndex++;
							reloadData(); e.Handled = true;
							break;
					}
				}
			}
			catch (Exception x)
			{
				// Paging errors are logged and shown to the user instead of escaping the event
				// handler.
				Settings.WriteLog(x, false);
				MessageBoxAdv.ShowError(this, x.Message);
			}
		}

		/// <summary>
		/// The dialog lists the reader's transaction pages; only OK changes the page and reloads.
		/// </summary>
		private void m_grid_EmbeddedNavigator_SelectPageClick(object sender, System.EventArgs e)
		{
			using (Dialogs.SelectPageDlg dlg = new Quest.LogReader.SqlServer.UI.Dialogs.SelectPageDlg(m_reader.Transactions))
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					// Repaints before reloading so the closed dialog is not left drawn over the
					// grid.
					this.Refresh();
					m_reader.Transactions.ActivePageIndex = dlg.PageIndex;
					reloadData();
				}
			}
		}

		/// <summary>
		/// For the commit column, DBNull becomes empty text and a bool becomes its "True" or
		/// "False" string.
		/// </summary>
		private void m_gridView_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
		{
			if (e.Column == m_colIsCommited)
			{
				if (e.Value is DBNull)
					e.DisplayText = string.Empty;
				else if (e.Value is bool)
					e.DisplayText = ((bool)e.Value).ToString();
			}
		}

		#region message handling
		/// <summary>
		/// Runs actions posted by m_toolsManager_ItemClick; every other message goes to the base
		/// window procedure.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WmExecuteAction)
				executeAction((ActionCode)m.WParam.ToInt32());
			else
				base.WndProc(ref m);
		}

		/// <summary>
		/// perform action of specified type
		/// </summary>
		/// <param name="actionCode"></param>
		/// <returns>true if action executed</returns>
		private bool executeAction(ActionCode actionCode)
		{
			// Without a reader no action runs and false is returned.
			if (m_reader == null)
				return false;

			try
			{
				// Check and undo/redo actions work on the checked or selected rows; the remaining
				// actions need a focused transaction.
				switch (actionCode)
				{
					case ActionCode.Check:
						checkSelectedRows(true);
						break;

					case ActionCode.Uncheck:
						checkSelectedRows(false);
						break;

					case ActionCode.CheckAll:
						checkAllRows(true);
						break;

					case ActionCode.UncheckAll:
						checkAllRows(false);
						break;

					case ActionCode.UndoRedo:
						execUndoRedo();
						break;

					default:
						// next actions can be executed if exists active record
						PL.LogTransaction record = getActiveRecord();
						if (record == null)
							return false;

						switch (actionCode)
						{
							case ActionCode.FindInFullLog:
								execFindInFullLog(record); break;

							case ActionCode.RollbackTransaction:
								execRollbackTransaction(record); break;

							default:
								return false;
						}
						break;
				}

			}
			catch (Exception x)
			{
				// Errors are logged and shown, and the method still returns true afterwards.
				Settings.WriteLog(x, false);
				MessageBoxAdv.ShowError(this, x.Message);
			}
			// After any action that got this far, the detail panel is rebound to the focused row
			// and action states are recomputed.
			m_ctrlRecord.LogTransaction = getActiveRecord();
			invalidateActions();
			return true;
		}



		/// <summary>
		/// implemenetation of action 'find item in full log'
		/// </summary>
		/// <param name="record"></param>
		private void execFindInFullLog(PL.LogTransaction record)
		{
			// A transaction whose begin record is not in the log cannot be located.
			if (record.BegRecordIndex < 0)
				return;

			// attach to mode container
			ModesContainerControl container = ModesContainer;
			if (container != null)
			{
				// Switches the record list to the page holding the begin record so the full-log
				// mode opens on that page.
				m_reader.Records.ActivePageIndex = m_reader.Records.GetRecordPageIndex(record.BegRecordIndex);
				container.SetMode("LogFull");
				// If the new mode is another control and cannot focus the begin record, the user
				// only gets an information message.
				if (container.ShowMode != this && !container.ShowMode.SetActiveRecord(record.BegRecord))
				{
					// record not found - just show info
					MessageBoxAdv.ShowInfo(
						this,
						Settings.GetString("Info_RecordNotFound"));
				}
			}
		}


		/// <summary>
		/// implementation of action 'rollback transaction'
		/// </summary>
		/// <param name="trans"></param>
		private void execRollbackTransaction(PL.LogTransaction trans)
		{
			// A transaction without DML or DDL records has nothing to undo or redo, so the user
			// gets an error naming its transaction ID.
			if (trans.DmlDdlCount == 0)
			{
				MessageBoxAdv.ShowError(
					this,
					Settings.GetString("Error_TrnEmptyDmlDdl", trans.TransactionID));
				return;
			}

			Settings.NotifyActivity("Actions", "UndoRedoTransaction");

			// suspend control
			if (MainContainer != null)
				MainContainer.SuspendControl();

			try
			{
				List<PL.LogRecord> records = new List<PL.LogRecord>();
				showLoading(true);
				try
				{
					// Gathers the same records as addTransRecords: the transaction's own DML and
					// DDL records within its begin and end range.
					long start = (trans.BegRecordIndex >= 0) ? trans.BegRecordIndex : 0;
					long stop = (trans.EndRecordIndex >= 0) ? trans.EndRecordIndex : m_reader.Records.Count - 1;
					for (long recordIndex = start; recordIndex <= stop; recordIndex++)
					{
						PL.LogRecord record = m_reader.Records[recordIndex];
						if (record.TransactionID == trans.TransactionID)
						{
							if (record.IsDML || record.IsDDL)
								records.Add(record);
						}
					}
				}
				finally
				{
					showLoading(false);
				}
				// ********** undo/redo **********
				UndoRedoWizard uw = new Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard.UndoRedoWizard();
				// The wizard gets the reader and the collected records before it is shown modally.
				uw.Properties.LogReader = m_reader;
				uw.Properties.SetRecords(records.ToArray());
				uw.ShowDialog(this);

				// refresh form after wizard work...
				this.Refresh();

				// Only when the wizard ends with OK and its property asks for it is the generated
				// script and its connection parameters passed to the main container.
				if (uw.DialogResult == DialogResult.OK
					&& uw.Properties.IsOpenToad)
				{
					// fire notification with action and parameters
					MainContainer.OnShowGeneratedSql(
						new Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard.ShowGeneratedSqlEventArgs(
						uw.Properties.Script, uw.Properties.ConnectParams));
					// end fire notification
				}
				uw.Dispose();
			}
			finally
			{
				// resume control
				if (MainContainer != null)
					MainContainer.ResumeControl();
			}
		}

		/// <summary>
		/// implementation of action 'undo redo'
		/// </summary>
		private void execUndoRedo()
		{
			// Runs the wizard for checked rows, or for the focused transaction when none is
			// checked.
			Settings.NotifyActivity("Actions", "UndoRedoTransaction");

			// suspend control
			if (MainContainer != null)
				MainContainer.SuspendControl();

			try
			{
				PL.LogRecord[] records = GetCheckedRecords();
				// With no records the user is told how to use the wizard; the return still passes
				// through finally, so the container is resumed.
				if (records.Length < 1)
				{
					MessageBox.Show(this, Settings.GetString("RunUndoredoWizard"),
						Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
				// ********** undo/redo **********
				UndoRedoWizard uw = new Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard.UndoRedoWizard();
				uw.Properties.LogReader = m_reader;
				uw.Properties.SetRecords(records);
				uw.ShowDialog(this);

				// refresh form after wizard work...
				this.Refresh();

				if (uw.DialogResult == DialogResult.OK
					&& uw.Properties.IsOpenToad)
				{
					// fire notification with action and parameters
					MainContainer.OnShowGeneratedSql(
						new Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard.ShowGeneratedSqlEventArgs(
						uw.Properties.Script, uw.Properties.ConnectParams));
					// end fire notification
				}
				// The wizard is disposed after its results have been read.
				uw.Dispose();
			}
			finally
			{
				// resume control
				if (MainContainer != null)
					MainContainer.ResumeControl();
			}
		}
		#endregion
	}
}

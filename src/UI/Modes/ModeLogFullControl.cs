/*
 * Shows the full log as a paged DevExpress grid of log records, with a detail panel for the
 * focused record and a context menu of navigation, filter and reconstruct actions. ResetData binds
 * a reader and builds a paged view over its records. reloadData then rebuilds the grid rows for
 * the view's active page through appendRecords, and AppendData feeds records read later into the
 * view. A polling timer copies the focused grid row into the detail control and refreshes which
 * actions are enabled. Menu clicks are posted as a window message and run later in WndProc, where
 * each navigation action searches the reader's records or the view and calls SetActiveRecord to
 * switch page and focus the row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Collections.Generic;

using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Export;

using Quest.LogReader.SqlServer.UI.Base;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.UI.Components;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Quest.LogReader.SqlServer.UI.Modes.LogRecordControls;

namespace Quest.LogReader.SqlServer.UI.Modes {
	/// <summary>
	/// Interaction with full log view mode.
	/// </summary>
	public class ModeLogFullControl : ModeControlBase, IModeHandler {

		// log reader
		private LogReaderSQL m_reader;
		// control is shown
		private bool m_visible;
		// grid data
		private ArrayList m_data;
		// active page of view
		private ILRPage m_activePage;
		// paged view of log records
		private LogPagedViewT<LogRecord, LogLSN> m_view;
		// count of log records at last load
		private long m_logCount;
		// count of view records at last load
		private long m_viewCount;

		/// <summary>
		/// Creates new <c>ModeLogFullControl</c> instance.
		/// </summary>
		public ModeLogFullControl() {
			// required designer initialization
			InitializeComponent();

			// specify help page
			ModeHelpPage = "/SQL_Server/View_full_log.htm";

			// set grid format
			GridHelper.SetDefaultGridProperties(m_grid);

			// register paging events
			m_grid.EmbeddedNavigator.SelectPageClick += m_grid_EmbeddedNavigator_SelectPageClick;
			// The navigator's First, PrevPage, NextPage and Last buttons are intercepted here so
			// they page through the view instead of moving between rows.
			m_grid.EmbeddedNavigator.ButtonClick += m_grid_EmbeddedNavigator_ButtonClick;

			// hide unused buttons
			m_grid.EmbeddedNavigator.Buttons.Append.Enabled = false;
			m_grid.EmbeddedNavigator.Buttons.Append.Visible = false;
			m_grid.EmbeddedNavigator.Buttons.CancelEdit.Enabled = false;
			m_grid.EmbeddedNavigator.Buttons.CancelEdit.Visible = false;
			m_grid.EmbeddedNavigator.Buttons.Edit.Visible = false;
			m_grid.EmbeddedNavigator.Buttons.EndEdit.Visible = false;
			m_grid.EmbeddedNavigator.Buttons.Remove.Visible = false;
			// A record date equal to DateTime.MinValue matches NullDate, so the date editor treats
			// it as empty rather than showing year 1.
			m_edtDate.NullDate = DateTime.MinValue;
			// InitializeComponent creates the timer enabled, so it is stopped here; polling starts
			// only when ShowControl, ResetData or ResumeControl starts it.
			m_timerRecord.Stop();
		} // ModeLogFullControl

		#region Windows Forms
		/// <summary>
		/// Release control resources.
		/// </summary>
		/// <param name="disposing">
		/// <see langword="true"/> if need to release managed resources; otherwise <see langword="false"/>.
		/// </param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				// release managed resources
				components.Dispose();
			}

			// call base class implementation
			base.Dispose(disposing);
		} // Dispose

		// Required designer variable.
		private System.ComponentModel.IContainer components;

		// Controls
		private System.Windows.Forms.Panel m_pnlInfo;
		private PagedGridControl m_grid;
		private PagedGridView m_gridView;
		private DevExpress.XtraGrid.Columns.GridColumn m_colCommand;
		private DevExpress.XtraGrid.Columns.GridColumn m_colTable;
		private DevExpress.XtraGrid.Columns.GridColumn m_colDate;
		private System.Windows.Forms.Splitter m_splitter;
		private DevExpress.XtraGrid.Columns.GridColumn m_colContext;
		private DevExpress.XtraGrid.Columns.GridColumn m_colLsn;
		private DevExpress.XtraGrid.Columns.GridColumn m_colTrans;
		private RecordLogFullControl m_ctrlRecord;

		/// <summary>
		/// One-shot timer: AutoReset is false, the interval is 200 ms and SynchronizingObject
		/// raises Elapsed on the UI thread. m_timerRecord_Elapsed restarts it each time.
		/// </summary>
		private System.Timers.Timer m_timerRecord;
		private DevExpress.XtraBars.BarManager m_toolsManager;
		private DevExpress.XtraBars.BarDockControl barDockControlTop;
		private DevExpress.XtraBars.BarDockControl barDockControlBottom;
		private DevExpress.XtraBars.BarDockControl barDockControlLeft;
		private DevExpress.XtraBars.BarDockControl barDockControlRight;
		/// <summary>
		/// Menu shown on right-click over a data row; m_popupEmpty holds only the filter toggle and
		/// is used elsewhere in the grid.
		/// </summary>
		private DevExpress.XtraBars.PopupMenu m_popupMenu;
		private System.Windows.Forms.ImageList m_toolsImages;
		private DevExpress.XtraBars.BarButtonItem m_btnFilterTrans;
		private DevExpress.XtraBars.BarButtonItem m_btnGoTransBeg;
		private DevExpress.XtraBars.BarButtonItem m_btnGoTransEnd;
		private DevExpress.XtraBars.BarButtonItem m_btnGoPageLSNPrev;
		private DevExpress.XtraBars.BarButtonItem m_btnGoOperNext;
		private DevExpress.XtraBars.BarButtonItem m_btnGoOperPrev;
		private DevExpress.XtraBars.BarButtonItem m_btnGoTransNext;
		private DevExpress.XtraBars.BarButtonItem m_btnGoTransPrev;
		private DevExpress.XtraBars.BarCheckItem m_btnShowFilter;
		private DevExpress.XtraBars.PopupMenu m_popupEmpty;
		private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit m_edtDate;
		private DevExpress.XtraBars.BarButtonItem m_btnReconstructAll;


		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModeLogFullControl));
			this.m_pnlInfo = new System.Windows.Forms.Panel();
			this.m_ctrlRecord = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordLogFullControl();
			this.m_grid = new Quest.LogReader.SqlServer.UI.Components.PagedGridControl();
			this.m_gridView = new Quest.LogReader.SqlServer.UI.Components.PagedGridView();
			this.m_colLsn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_colCommand = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_colContext = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_colTable = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_colDate = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_edtDate = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
			this.m_colTrans = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_splitter = new System.Windows.Forms.Splitter();
			this.m_timerRecord = new System.Timers.Timer();
			this.m_toolsManager = new DevExpress.XtraBars.BarManager(this.components);
			this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
			this.m_toolsImages = new System.Windows.Forms.ImageList(this.components);
			this.m_btnGoPageLSNPrev = new DevExpress.XtraBars.BarButtonItem();
			this.m_btnFilterTrans = new DevExpress.XtraBars.BarButtonItem();
			this.m_btnGoTransBeg = new DevExpress.XtraBars.BarButtonItem();
			this.m_btnGoTransEnd = new DevExpress.XtraBars.BarButtonItem();
			this.m_btnGoOperNext = new DevExpress.XtraBars.BarButtonItem();
			this.m_btnGoOperPrev = new DevExpress.XtraBars.BarButtonItem();
			this.m_btnGoTransNext = new DevExpress.XtraBars.BarButtonItem();
			this.m_btnGoTransPrev = new DevExpress.XtraBars.BarButtonItem();
			this.m_btnShowFilter = new DevExpress.XtraBars.BarCheckItem();
			this.m_btnReconstructAll = new DevExpress.XtraBars.BarButtonItem();
			this.m_popupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
			this.m_popupEmpty = new DevExpress.XtraBars.PopupMenu(this.components);
			this.m_pnlInfo.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_grid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtDate)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtDate.VistaTimeProperties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_timerRecord)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_toolsManager)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_popupMenu)).BeginInit();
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
			resources.ApplyResources(this.m_ctrlRecord, "m_ctrlRecord");
			this.m_ctrlRecord.LogRecord = null;
			this.m_ctrlRecord.Name = "m_ctrlRecord";
			this.m_ctrlRecord.ShowFilter = false;
			this.m_ctrlRecord.FilterChanged += m_ctrlRecord_FilterChanged;
			this.m_ctrlRecord.ReconstructClick += m_ctrlRecord_ReconstructClick;
			// 
			// m_grid
			// 
			resources.ApplyResources(this.m_grid, "m_grid");
			this.m_grid.MainView = this.m_gridView;
			this.m_grid.Name = "m_grid";
			this.m_grid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.m_edtDate});
			this.m_grid.UseEmbeddedNavigator = true;
			this.m_grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.m_gridView});
			this.m_grid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_grid_MouseDown);
			// 
			// m_gridView
			// 
			this.m_gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.m_colLsn,
            this.m_colCommand,
            this.m_colContext,
            this.m_colTable,
            this.m_colDate,
            this.m_colTrans});
			this.m_gridView.GridControl = this.m_grid;
			this.m_gridView.Name = "m_gridView";
			this.m_gridView.OptionsBehavior.Editable = false;
			this.m_gridView.OptionsMenu.EnableColumnMenu = false;
			this.m_gridView.OptionsMenu.EnableFooterMenu = false;
			this.m_gridView.OptionsMenu.EnableGroupPanelMenu = false;
			this.m_gridView.OptionsSelection.MultiSelect = true;
			this.m_gridView.OptionsView.RowAutoHeight = true;
			this.m_gridView.OptionsView.ShowGroupedColumns = true;
			this.m_gridView.OptionsView.ShowGroupPanel = false;
			resources.ApplyResources(this.m_gridView, "m_gridView");
			// 
			// m_colLsn
			// 
			resources.ApplyResources(this.m_colLsn, "m_colLsn");
			this.m_colLsn.FieldName = "Lsn";
			this.m_colLsn.Name = "m_colLsn";
			this.m_colLsn.OptionsColumn.AllowFocus = false;
			this.m_colLsn.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
			this.m_colLsn.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
			this.m_colLsn.OptionsColumn.ReadOnly = true;
			// 
			// m_colCommand
			// 
			resources.ApplyResources(this.m_colCommand, "m_colCommand");
			this.m_colCommand.FieldName = "Command";
			this.m_colCommand.Name = "m_colCommand";
			this.m_colCommand.OptionsColumn.AllowFocus = false;
			this.m_colCommand.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
			this.m_colCommand.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
			this.m_colCommand.OptionsColumn.ReadOnly = true;
			// 
			// m_colContext
			// 
			resources.ApplyResources(this.m_colContext, "m_colContext");
			this.m_colContext.FieldName = "Context";
			this.m_colContext.Name = "m_colContext";
			this.m_colContext.OptionsColumn.AllowFocus = false;
			this.m_colContext.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
			this.m_colContext.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
			this.m_colContext.OptionsColumn.ReadOnly = true;
			// 
			// m_colTable
			// 
			resources.ApplyResources(this.m_colTable, "m_colTable");
			this.m_colTable.FieldName = "Table";
			this.m_colTable.Name = "m_colTable";
			this.m_colTable.OptionsColumn.AllowFocus = false;
			this.m_colTable.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
			this.m_colTable.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
			this.m_colTable.OptionsColumn.ReadOnly = true;
			// 
			// m_colDate
			// 
			resources.ApplyResources(this.m_colDate, "m_colDate");
			this.m_colDate.ColumnEdit = this.m_edtDate;
			this.m_colDate.DisplayFormat.FormatString = "G";
			this.m_colDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
			this.m_colDate.FieldName = "Date";
			this.m_colDate.Name = "m_colDate";
			this.m_colDate.OptionsColumn.AllowFocus = false;
			this.m_colDate.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
			this.m_colDate.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
			this.m_colDate.OptionsColumn.ReadOnly = true;
			// 
			// m_edtDate
			// 
			resources.ApplyResources(this.m_edtDate, "m_edtDate");
			this.m_edtDate.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("m_edtDate.Buttons"))))});
			this.m_edtDate.DisplayFormat.FormatString = "G";
			this.m_edtDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
			this.m_edtDate.EditFormat.FormatString = "G";
			this.m_edtDate.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
			this.m_edtDate.Mask.EditMask = resources.GetString("m_edtDate.Mask.EditMask");
			this.m_edtDate.Name = "m_edtDate";
			this.m_edtDate.ReadOnly = true;
			this.m_edtDate.VistaTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
			// 
			// m_colTrans
			// 
			resources.ApplyResources(this.m_colTrans, "m_colTrans");
			this.m_colTrans.FieldName = "Transaction";
			this.m_colTrans.Name = "m_colTrans";
			this.m_colTrans.OptionsColumn.AllowFocus = false;
			this.m_colTrans.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
			this.m_colTrans.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
			this.m_colTrans.OptionsColumn.ReadOnly = true;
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
			this.m_timerRecord.Interval = 200;
			this.m_timerRecord.SynchronizingObject = this;
			this.m_timerRecord.Elapsed += m_timerRecord_Elapsed;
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
            this.m_btnGoPageLSNPrev,
            this.m_btnFilterTrans,
            this.m_btnGoTransBeg,
            this.m_btnGoTransEnd,
            this.m_btnGoOperNext,
            this.m_btnGoOperPrev,
            this.m_btnGoTransNext,
            this.m_btnGoTransPrev,
            this.m_btnShowFilter,
            this.m_btnReconstructAll});
			this.m_toolsManager.MaxItemId = 10;
			this.m_toolsManager.ItemClick += m_toolsManager_ItemClick;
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
			this.m_toolsImages.Images.SetKeyName(4, "reconstruct.bmp");
			// 
			// m_btnGoPageLSNPrev
			// 
			resources.ApplyResources(this.m_btnGoPageLSNPrev, "m_btnGoPageLSNPrev");
			this.m_btnGoPageLSNPrev.Id = 0;
			this.m_btnGoPageLSNPrev.Name = "m_btnGoPageLSNPrev";
			// 
			// m_btnFilterTrans
			// 
			resources.ApplyResources(this.m_btnFilterTrans, "m_btnFilterTrans");
			this.m_btnFilterTrans.Id = 1;
			this.m_btnFilterTrans.ImageIndex = 0;
			this.m_btnFilterTrans.Name = "m_btnFilterTrans";
			// 
			// m_btnGoTransBeg
			// 
			resources.ApplyResources(this.m_btnGoTransBeg, "m_btnGoTransBeg");
			this.m_btnGoTransBeg.Id = 2;
			this.m_btnGoTransBeg.Name = "m_btnGoTransBeg";
			// 
			// m_btnGoTransEnd
			// 
			resources.ApplyResources(this.m_btnGoTransEnd, "m_btnGoTransEnd");
			this.m_btnGoTransEnd.Id = 3;
			this.m_btnGoTransEnd.Name = "m_btnGoTransEnd";
			// 
			// m_btnGoOperNext
			// 
			resources.ApplyResources(this.m_btnGoOperNext, "m_btnGoOperNext");
			this.m_btnGoOperNext.Id = 4;
			this.m_btnGoOperNext.Name = "m_btnGoOperNext";
			// 
			// m_btnGoOperPrev
			// 
			resources.ApplyResources(this.m_btnGoOperPrev, "m_btnGoOperPrev");
			this.m_btnGoOperPrev.Id = 5;
			this.m_btnGoOperPrev.Name = "m_btnGoOperPrev";
			// 
			// m_btnGoTransNext
			// 
			resources.ApplyResources(this.m_btnGoTransNext, "m_btnGoTransNext");
			this.m_btnGoTransNext.Id = 6;
			this.m_btnGoTransNext.ImageIndex = 2;
			this.m_btnGoTransNext.Name = "m_btnGoTransNext";
			// 
			// m_btnGoTransPrev
			// 
			resources.ApplyResources(this.m_btnGoTransPrev, "m_btnGoTransPrev");
			this.m_btnGoTransPrev.Id = 7;
			this.m_btnGoTransPrev.ImageIndex = 1;
			this.m_btnGoTransPrev.Name = "m_btnGoTransPrev";
			// 
			// m_btnShowFilter
			// 
			resources.ApplyResources(this.m_btnShowFilter, "m_btnShowFilter");
			this.m_btnShowFilter.Id = 8;
			this.m_btnShowFilter.ImageIndex = 3;
			this.m_btnShowFilter.Name = "m_btnShowFilter";
			// 
			// m_btnReconstructAll
			// 
			resources.ApplyResources(this.m_btnReconstructAll, "m_btnReconstructAll");
			this.m_btnReconstructAll.Id = 9;
			this.m_btnReconstructAll.ImageIndex = 4;
			this.m_btnReconstructAll.Name = "m_btnReconstructAll";
			// 
			// m_popupMenu
			// 
			this.m_popupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(((DevExpress.XtraBars.BarItem)(this.m_btnReconstructAll))),
            new DevExpress.XtraBars.LinkPersistInfo(((DevExpress.XtraBars.BarItem)(this.m_btnGoPageLSNPrev)), true),
            new DevExpress.XtraBars.LinkPersistInfo(((DevExpress.XtraBars.BarItem)(this.m_btnGoOperNext))),
            new DevExpress.XtraBars.LinkPersistInfo(((DevExpress.XtraBars.BarItem)(this.m_btnGoOperPrev))),
            new DevExpress.XtraBars.LinkPersistInfo(((DevExpress.XtraBars.BarItem)(this.m_btnGoTransBeg)), true),
            new DevExpress.XtraBars.LinkPersistInfo(((DevExpress.XtraBars.BarItem)(this.m_btnGoTransEnd))),
            new DevExpress.XtraBars.LinkPersistInfo(((DevExpress.XtraBars.BarItem)(this.m_btnGoTransPrev))),
            new DevExpress.XtraBars.LinkPersistInfo(((DevExpress.XtraBars.BarItem)(this.m_btnGoTransNext))),
            new DevExpress.XtraBars.LinkPersistInfo(((DevExpress.XtraBars.BarItem)(this.m_btnFilterTrans)), true),
            new DevExpress.XtraBars.LinkPersistInfo(((DevExpress.XtraBars.BarItem)(this.m_btnShowFilter)), true)});
			this.m_popupMenu.Manager = this.m_toolsManager;
			this.m_popupMenu.Name = "m_popupMenu";
			// 
			// m_popupEmpty
			// 
			this.m_popupEmpty.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(((DevExpress.XtraBars.BarItem)(this.m_btnShowFilter)))});
			this.m_popupEmpty.Manager = this.m_toolsManager;
			this.m_popupEmpty.Name = "m_popupEmpty";
			// 
			// ModeLogFullControl
			// 
			this.Controls.Add(this.m_grid);
			this.Controls.Add(this.m_splitter);
			this.Controls.Add(this.m_pnlInfo);
			this.Controls.Add(this.barDockControlLeft);
			this.Controls.Add(this.barDockControlRight);
			this.Controls.Add(this.barDockControlBottom);
			this.Controls.Add(this.barDockControlTop);
			this.Name = "ModeLogFullControl";
			resources.ApplyResources(this, "$this");
			this.Resize += ViewLogControl_Resize;
			this.m_pnlInfo.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_grid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtDate.VistaTimeProperties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtDate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_timerRecord)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_toolsManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_popupMenu)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_popupEmpty)).EndInit();
			this.ResumeLayout(false);

		} // InitializeComponent
		#endregion

		#region DevExpress
		/// <summary>
		/// Get array of records to reconstruct.
		/// </summary>
		public LogRecord[] GetRecordsToReconstruct() {
			// A record qualifies only if it is DML and its ReconstructState is still None.
			// Qualifying selected rows win, and the focused row is used only when no selected row
			// qualifies.
			ArrayList list = new ArrayList();

			// get all selected records first
			if (m_gridView.SelectedRowsCount > 0) {
				int[] rows = m_gridView.GetSelectedRows();
				foreach (int row in rows) {
					// The as-cast and null check skip any grid row that is not a record wrapper.
					LogRecordDecriptor d = m_gridView.GetRow(row) as LogRecordDecriptor;
					if (d != null && d.Record.IsDML && d.Record.ReconstructState == ReconstructState.None) {
						list.Add(d.Record);
					}
				}
			}
			// get active record if wasn't selected
			if (list.Count == 0) {
				LogRecord @record = getActiveRecord();
				if (@record != null && @record.IsDML && @record.ReconstructState == ReconstructState.None) {
					list.Add(@record);
				}
			}
			// Returns an empty array, not null, when nothing qualifies; execReconstruct tests
			// Length.
			return (LogRecord[])list.ToArray(typeof(LogRecord));
		} // GetRecordsToReconstruct

		/// <summary>
		/// Check if there are any records to reconstruct.
		/// </summary>
		public bool HasRecordsToReconstruct() {
			// Gives the same yes/no answer as GetRecordsToReconstruct returning a non-empty array,
			// but stops at the first match. It runs through ValidateAction on every
			// invalidateActions call.
			int[] rows = m_gridView.GetSelectedRows();
			foreach (int row in rows) {
				LogRecordDecriptor d = m_gridView.GetRow(row) as LogRecordDecriptor;
				if (d != null && d.Record.IsDML && d.Record.ReconstructState == ReconstructState.None) {
					return true;
				}
			}
			LogRecord record = getActiveRecord();
			if (record != null && record.IsDML && record.ReconstructState == ReconstructState.None) {
				return true;
			}
			return false;
		} // HasRecordsToReconstruct

		// grid source
		private class LogRecordDecriptor {
			private LogRecord m_record;

			public LogRecordDecriptor(LogRecord record) {
				m_record = record;
			} // LogRecordDecriptor

			public LogRecord Record {
				get { return m_record; }
			} // Record

			// properties used for binding
			public string Lsn { get { return m_record.CurrentLSN.ToString(); } }
			public string Command { get { return m_record.Operation.ToString(); } }
			public string Context { get { return m_record.Context.ToString(); } }
			/// <summary>
			/// Owner "dbo" and object "Orders" give "dbo.Orders"; an empty owner gives just the
			/// object name.
			/// </summary>
			public string Table { get { return (m_record.Owner != string.Empty) ? m_record.Owner + '.' + m_record.ObjectName : m_record.ObjectName; } }
			public DateTime Date { get { return m_record.OperationDate; } }
			/// <summary>
			/// execFilterTransaction builds its filter from the same TransactionID string form, so
			/// the two must stay alike for the filter to match.
			/// </summary>
			public string Transaction { get { return m_record.TransactionID.ToString(); } }
		} // LogRecordDecriptor

		/// <summary>
		/// Clear log view data.
		/// </summary>
		private void clearData() {
			// Empties the grid and detail control but leaves m_view with its page and filter, so a
			// later reloadData can rebuild the same page.
			if (m_grid == null || m_gridView == null) {
				return;
			}
			WaitControl.HideWait(m_grid);
			try {
				// With m_activePage null, the next appendData sees a page mismatch and does a full
				// reload.
				m_activePage = null;
				if (m_grid.EmbeddedNavigator != null) {
					setNavigatorPaging();
				}
				m_gridView.CloseEditor();
				if (m_data != null) {
					m_grid.DataSource = null;
					m_data = null;
					m_logCount = 0;
					m_viewCount = 0;
				}
				// The detail control is cleared so it cannot show a record that is no longer in
				// the grid.
				m_ctrlRecord.LogRecord = null;
			} catch {
				// do nothing
			}
		} // clearData

		/// <summary>
		/// Reload grid's data.
		/// </summary>
		private void reloadData() {
			// Does a full rebuild: clear, create an empty row list, make sure a view exists,
			// record its active page and fill rows from the page start. On an exception it clears
			// again, so the grid is left empty rather than half filled.
			clearData();

			if (m_reader == null) {
				return;
			}

			WaitControl.ShowWait(m_grid);
			try {
				// build data
				createData();
				if (m_view == null) {
					// A view created here has not had applyFilter called on it.
					m_view = new LogPagedViewT<LogRecord, LogLSN>(m_reader.Records);
				}

				// save active page
				m_activePage = m_view.ActivePage;
				// reload paging
				setNavigatorPaging();

				// reload data according to active page
				appendRecords(m_activePage.StartIndex);
			} catch (Exception e) {
				clearData();
				showError(e.Message);
			} finally {
				WaitControl.HideWait(m_grid);
			}
		} // reloadData

		/// <summary>
		/// Append new records to grid's data.
		/// </summary>
		private void appendData(long startRecord) {
			// If the view's active page is no longer the one the rows were built for, the existing
			// rows cannot be extended, so a full reload is done instead.
			if (m_activePage != m_view.ActivePage) {
				reloadData();
				return;
			}

			// reload paging
			setNavigatorPaging();

			// Rows are added only when startRecord falls inside the active page. For example,
			// StartIndex 1000 with RecordCount 500 accepts 1000 to 1499. New records beyond the
			// page only change the navigator's page count.
			if (startRecord >= m_activePage.StartIndex && startRecord < m_activePage.StartIndex + m_activePage.RecordCount) {
				WaitControl.ShowWait(m_grid);
				try {
					appendRecords(startRecord);
				} catch (Exception e) {
					clearData();
					showError(e.Message);
				} finally {
					WaitControl.HideWait(m_grid);
				}
			}
		} // appendData

		/// <summary>
		/// Loads log records.
		/// </summary>
		private void appendRecords(long startRecord) {
			// Wraps page records from the current m_data length up to the page's RecordCount, so a
			// repeated call only adds records that have appeared since the last call.
			if (m_reader == null) {
				return;
			}

			// starting data
			int startData = m_data.Count;
			bool needReload = false;

			// Rows are found at FirstIndex plus the row offset. For example, FirstIndex 2000 with
			// three rows already built makes the next row m_view[2003].
			long firstRecordIndex = m_activePage.FirstIndex;

			// build active page parts
			for (int i = startData; i < m_activePage.RecordCount; i++) {
				// get log rtecord
				LogRecord record = m_view[firstRecordIndex + i];

				// create wrapper
				m_data.Add(new LogRecordDecriptor(record));
				needReload = true;
			}

			// check result
			if (needReload) {
				// On the first batch the source is detached and reattached so the grid binds to
				// the new list; later batches only refresh the existing binding.
				if (startData == 0) {
					m_grid.DataSource = null;
					m_grid.DataSource = m_data;
				} else {
					// refresh data source
					m_grid.RefreshDataSource();
				}
			}

			// update jump controls
			if (getActiveRecord() != m_ctrlRecord.LogRecord) {
				m_ctrlRecord.LogRecord = getActiveRecord();
			}

			// save logs count
			m_logCount = m_reader.Records.Count;
			m_viewCount = m_view.Count;
		} // appendRecords

		/// <summary>
		/// Set embedded navigator for current paging.
		/// </summary>
		private void setNavigatorPaging() {
			// Navigator pages are 1-based and the view's ActivePageIndex is 0-based, so view page
			// 0 of 3 shows as page 1 of 3. Without a view, a single page is shown.
			if (m_view == null) {
				m_gridView.PageCount = 1;
				m_gridView.PageIndex = 1;
				return;
			}

			m_gridView.PageCount = m_view.PageCount;
			m_gridView.PageIndex = m_view.ActivePageIndex + 1;
		} // setNavigatorPaging

		/// <summary>
		/// Create log data.
		/// </summary>
		private void createData() {
			m_data = new ArrayList();
		} // createData

		private void showError(string error) {
		} // showError

		/// <summary>
		/// Get active log record.
		/// </summary>
		private LogRecord getActiveRecord() {
			// Returns null when no rows are loaded, when the focused handle is negative, or when
			// the focused row is not a record wrapper.
			if (m_data == null) {
				return null;
			}
			int row = m_gridView.FocusedRowHandle;
			if (row < 0) {
				return null;
			}
			LogRecordDecriptor logRecord = m_gridView.GetRow(row) as LogRecordDecriptor;
			return (logRecord != null) ? logRecord.Record : null;
		} // getActiveRecord

		/// <summary>
		/// Invalidate actions.
		/// </summary>
		private void invalidateActions() {
			// Previous-page LSN needs a PreviousPageLSN, and every transaction action needs a
			// non-empty TransactionID. Reconstruct-all depends on the selection through
			// ValidateAction. OnActionsChanged is raised last so listeners see the final states.
			LogRecord record = getActiveRecord();
			if (record == null) {
				m_btnGoPageLSNPrev.Enabled = false;
				m_btnGoOperNext.Enabled = false;
				m_btnGoOperPrev.Enabled = false;
				m_btnGoTransBeg.Enabled = false;
				m_btnGoTransEnd.Enabled = false;
				m_btnGoTransNext.Enabled = false;
				m_btnGoTransPrev.Enabled = false;
				m_btnFilterTrans.Enabled = false;
			} else {
				m_btnGoPageLSNPrev.Enabled = record.PreviousPageLSN != null;
				m_btnGoOperNext.Enabled = true;
				m_btnGoOperPrev.Enabled = true;
				m_btnGoTransBeg.Enabled = !record.TransactionID.IsEmpty;
				m_btnGoTransEnd.Enabled = !record.TransactionID.IsEmpty;
				m_btnGoTransNext.Enabled = !record.TransactionID.IsEmpty;
				m_btnGoTransPrev.Enabled = !record.TransactionID.IsEmpty;
				m_btnFilterTrans.Enabled = !record.TransactionID.IsEmpty;
			}
			m_btnReconstructAll.Enabled = ValidateAction(ActionCode.ReconstructAll);
			m_btnShowFilter.Checked = ShowFilter;
			OnActionsChanged(EventArgs.Empty);
		} // invalidateActions

		/// <summary>
		/// Apply filter.
		/// </summary>
		private bool applyFilter() {
			// Applies the detail control's filter to the view and moves to its last page. The host
			// is suspended meanwhile and resumed in finally, even on error or cancel.
			if (MainContainer != null) {
				MainContainer.SuspendControl();
			}
			try {
				LogFilterRecord filter = m_ctrlRecord.GetFilter();
				// A missing or clear filter is applied directly on the UI thread, with no progress
				// dialog.
				if (filter == null || filter.IsClear) {
					m_view.SetFilter(filter, null);
					m_view.ActivePageIndex = m_view.PageCount - 1;
					return true;
				}

				// start new dialog
				{
					// Other filters run on a thread-pool thread while the modal dialog blocks
					// here. The worker closes the dialog in finally so ShowDialog returns, and it
					// reports any error or cancel through the captured locals read afterwards.
					ProgressDialog dlg = new ProgressDialog();
					dlg.Text = Settings.GetString("Info_Filtering");
					Exception exception = null;
					bool canceled = false;

					// invokes in separate thread
					ThreadPool.QueueUserWorkItem((state) => {
						try {
							try {
								// apply filter to view
								m_view.SetFilter(filter, dlg);
								m_view.ActivePageIndex = m_view.PageCount - 1;
							} catch (Exception e) {
								exception = e;
							} finally {
								// The cancel flag is read before the dialog is closed, so a cancel
								// during filtering makes applyFilter return false.
								canceled = dlg.IsCanceled;
								dlg.CloseDialog();
							}
						} catch (Exception e) {
							exception = e;
						}
					});

					// invoke dialog
					dlg.ShowDialog(this);

					// check for error
					if (exception != null) {
						Settings.WriteLog(exception, false);
						MessageBoxAdv.ShowError(this, exception.Message);
						// Returning false tells m_ctrlRecord_FilterChanged to skip the reload.
						return false;
					}
					if (canceled) {
						return false;
					}
				}
				return true;
			} finally {
				if (MainContainer != null) {
					MainContainer.ResumeControl();
				}
			}
		} // applyFilter

		private void ViewLogControl_Resize(object sender, EventArgs e) {
			// The detail panel always takes half the control's height; for example, 600 px gives
			// 300.
			m_pnlInfo.Height = Height / 2;
		} // ViewLogControl_Resize

		/// <summary>
		/// Polls the grid's focus every 200 ms. The detail control and actions are updated only
		/// when the focused record has changed, and restarting at the end keeps the one-shot timer
		/// running until Stop.
		/// </summary>
		private void m_timerRecord_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
			LogRecord activeRecord = getActiveRecord();
			if (activeRecord != m_ctrlRecord.LogRecord) {
				m_ctrlRecord.LogRecord = activeRecord;
				invalidateActions();
			}
			m_timerRecord.Start();
		} // m_timerRecord_Elapsed

		private void m_grid_MouseDown(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Right) {
				// A right-click on a data row first focuses that row, so the menu actions apply to
				// it.
				GridHitInfo hitInfo = m_gridView.CalcHitInfo(new Point(e.X, e.Y));
				if (hitInfo.RowHandle >= 0) {
					m_gridView.FocusedRowHandle = hitInfo.RowHandle;
					invalidateActions();
					m_toolsManager.SetPopupContextMenu(m_grid, m_popupMenu);
				} else {
					invalidateActions();
					m_toolsManager.SetPopupContextMenu(m_grid, m_popupEmpty);
				}
			}
		} // m_grid_MouseDown

		/// <summary>
		/// Maps each menu item to an ActionCode and posts it to this window, so the action runs
		/// from WndProc after this click handler returns. The filter toggle is applied at once, and
		/// unknown items are ignored.
		/// </summary>
		private void m_toolsManager_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			ActionCode actionCode = ActionCode.None;
			if (e.Item == m_btnFilterTrans) {
				actionCode = ActionCode.FilterTransaction;
			} else if (e.Item == m_btnGoOperNext) {
				actionCode = ActionCode.GoNextOperation;
			} else if (e.Item == m_btnGoOperPrev) {
				actionCode = ActionCode.GoPrevOperation;
			} else if (e.Item == m_btnGoPageLSNPrev) {
				actionCode = ActionCode.GoPrevPageLSN;
			} else if (e.Item == m_btnGoTransBeg) {
				actionCode = ActionCode.GoBegTransaction;
			} else if (e.Item == m_btnGoTransEnd) {
				actionCode = ActionCode.GoEndTransaction;
			} else if (e.Item == m_btnGoTransNext) {
				actionCode = ActionCode.GoNextTransaction;
			} else if (e.Item == m_btnGoTransPrev) {
				actionCode = ActionCode.GoPrevTransaction;
			} else if (e.Item == m_btnShowFilter) {
				ShowFilter = !ShowFilter;
				return;
			} else if (e.Item == m_btnReconstructAll) {
				actionCode = ActionCode.ReconstructAll;
			} else {
				return;
			}
			// deffer action
			BaseForm.PostMessage(this.Handle, 0x8001u, (uint)actionCode, 0u);
		} // m_toolsManager_ItemClick

		/// <summary>
		/// With no view there is nothing to filter. After a successful filter the view is on its
		/// last page, and reloadData rebuilds rows for that page.
		/// </summary>
		private void m_ctrlRecord_FilterChanged(object sender, EventArgs e) {
			if (m_view == null) {
				return;
			}

			if (applyFilter()) {
				reloadData();
			}
		} // m_ctrlRecord_FilterChanged

		private void m_ctrlRecord_ReconstructClick(object sender, EventArgs e) {
			executeAction(ActionCode.Reconstruct);
		} // m_ctrlRecord_ReconstructClick

		/// <summary>
		/// Only the four page-jump buttons are handled, and only when there is more than one page.
		/// e.Handled keeps the grid from also moving rows, and errors are logged and shown rather
		/// than thrown.
		/// </summary>
		private void m_grid_EmbeddedNavigator_ButtonClick(object sender, NavigatorButtonClickEventArgs e) {
			try {
				// reload log data
				if (m_gridView.PageCount > 1) {
					switch (e.Button.ButtonType) {
					case DevExpress.XtraEditors.NavigatorButtonType.First:
						m_view.ActivePageIndex = 0;
						reloadData();
						e.Handled = true;
						break;
					case DevExpress.XtraEditors.NavigatorButtonType.PrevPage:
						m_view.ActivePageIndex--;
						reloadData();
						e.Handled = true;
						break;
					case DevExpress.XtraEditors.NavigatorButtonType.NextPage:
						m_view.ActivePageIndex++;
						reloadData();
						e.Handled = true;
						break;
					case DevExpress.XtraEditors.NavigatorButtonType.Last:
						m_view.ActivePageIndex = m_view.PageCount - 1;
						reloadData();
						e.Handled = true;
						break;
					}
				}
			} catch (Exception exception) {
				Settings.WriteLog(exception, false);
				MessageBoxAdv.ShowError(this, exception.Message);
			}
		} // m_grid_EmbeddedNavigator_ButtonClick

		/// <summary>
		/// The dialog works from m_view. Refresh repaints the control after the dialog closes and
		/// before reloadData runs.
		/// </summary>
		private void m_grid_EmbeddedNavigator_SelectPageClick(object sender, EventArgs e) {
			using (SelectPageDlg dlg = new SelectPageDlg(m_view)) {
				if (dlg.ShowDialog(this) == DialogResult.OK) {
					// refreash before
					Refresh();

					m_view.ActivePageIndex = dlg.PageIndex;
					reloadData();
				}
			}
		} // m_grid_EmbeddedNavigator_SelectPageClick
		#endregion

		#region Actions
		/// <summary>
		/// Window procedure.
		/// </summary>
		protected override void WndProc(ref Message m) {
			// Handles the message posted by m_toolsManager_ItemClick, whose WParam carries the
			// ActionCode; all other messages go to the base class.
			switch (m.Msg) {
			case 0x8001:
				// execute real action
				executeAction((ActionCode)m.WParam.ToInt32());
				break;
			default:
				base.WndProc(ref m);
				break;
			}
		} // WndProc

		/// <summary>
		/// Without a reader or a focused record the action is dropped, ReconstructAll included,
		/// even when rows are selected.
		/// </summary>
		private void executeAction(ActionCode actionCode) {
			if (m_reader == null) {
				return;
			}

			LogRecord record = getActiveRecord();
			if (record == null) {
				return;
			}

			try {
				// ReconstructAll returns without refreshing the detail control. Other actions,
				// including ones that throw, fall through to the refresh below, and unknown codes
				// return before it.
				if (actionCode == ActionCode.ReconstructAll) {
					execReconstruct();
					return;
				} else {
					switch (actionCode) {
					case ActionCode.Reconstruct:
						execReconstruct(ref record);
						break;
					case ActionCode.FilterTransaction:
						execFilterTransaction(record);
						break;
					case ActionCode.GoNextOperation:
						execGoNextOperation(record);
						break;
					case ActionCode.GoPrevOperation:
						execGoPrevOperation(record);
						break;
					case ActionCode.GoPrevPageLSN:
						execGoPrevPageLSN(record);
						break;
					case ActionCode.GoBegTransaction:
						execGoBegTransaction(record);
						break;
					case ActionCode.GoEndTransaction:
						execGoEndTransaction(record);
						break;
					case ActionCode.GoNextTransaction:
						execGoNextTransaction(record);
						break;
					case ActionCode.GoPrevTransaction:
						execGoPrevTransaction(record);
						break;
					default:
						return;
					}
				}
			} catch (Exception e) {
				Settings.WriteLog(e, false);
				MessageBoxAdv.ShowError(this, e.Message);
			}

			// update controls
			m_ctrlRecord.LogRecord = record;
			// The detail control was just set to record, which execReconstruct may have replaced
			// through ref, and actions are then re-evaluated for it.
			invalidateActions();
		} // executeAction

		/// <summary>
		/// Reconstructs every qualifying selected record, or the focused one, in one dialog. With
		/// none, it shows an information box instead.
		/// </summary>
		private void execReconstruct() {
			if (MainContainer != null) {
				MainContainer.SuspendControl();
			}
			try {
				LogRecord[] records = GetRecordsToReconstruct();
				if (records.Length < 1) {
					MessageBox.Show(this, 
						Settings.GetString("strReconstructNeedsSelectedRecords"), 
						Settings.AppName,
						MessageBoxButtons.OK,
						MessageBoxIcon.Information);
					return;
				}

				// reconstruct record
				using (ReconstructRecordForm dlg = new ReconstructRecordForm()) {
					dlg.ReconstructRecords(this, m_reader, ref records);
				}
			} finally {
				if (MainContainer != null) {
					MainContainer.ResumeControl();
				}
			}
		} // execReconstruct

		/// <summary>
		/// ReconstructRecord may replace record through ref. If it returns true but the record's
		/// state is not Reconstructed, an error is shown.
		/// </summary>
		private void execReconstruct(ref LogRecord record) {
			if (MainContainer != null) {
				MainContainer.SuspendControl();
			}
			try {
				// reconstruct record
				using (ReconstructRecordForm dlg = new ReconstructRecordForm()) {
					if (dlg.ReconstructRecord(this, m_reader, ref record)) {
						// check if it was not reconstructed
						if (record.ReconstructState != ReconstructState.Reconstructed) {
							MessageBoxAdv.ShowError(this, Settings.GetString("Error_CannotReconstructRecord"));
						}
					}
				}
			} finally {
				if (MainContainer != null) {
					MainContainer.ResumeControl();
				}
			}
		} // execReconstruct

		/// <summary>
		/// Replaces all column filters with one on the Transaction column, e.g. [Transaction] =
		/// 'id'. The grid holds only the active page, so this filters that page's rows, unlike
		/// applyFilter, which filters the whole view.
		/// </summary>
		private void execFilterTransaction(LogRecord record) {
			// refresh before
			this.Refresh();

			WaitControl.ShowWait(m_grid);
			try {
				// make filter
				string filter = "[" + m_colTrans.FieldName + "] = '" + record.TransactionID + "'";
				string caption = Settings.GetString("Filter_ByTransaction", record.TransactionID);
				m_gridView.ClearColumnsFilter();
				m_colTrans.FilterInfo = new ColumnFilterInfo(filter, caption);
				m_gridView.ApplyColumnsFilter();
			} finally {
				WaitControl.HideWait(m_grid);
			}
		} // execFilterTransaction

		/// <summary>
		/// Scans the reader's records forward from the record's Index to the next data-change
		/// record that the view contains, and focuses it. An information message is shown when none
		/// is found or it cannot be focused.
		/// </summary>
		private void execGoNextOperation(LogRecord record) {
			for (long i = record.Index + 1; i < m_reader.Records.Count; i++) {
				LogRecord rec = m_reader.Records[i];
				if (rec.IsDataChange && m_view.FindRecordIndex(rec) >= 0) {
					if (!SetActiveRecord(rec)) {
						MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
					}
					return;
				}
			}
			MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
		} // execGoNextOperation

		/// <summary>
		/// Mirror of execGoNextOperation, scanning backward down to index 0.
		/// </summary>
		private void execGoPrevOperation(LogRecord record) {
			for (long i = record.Index - 1; i >= 0; i--) {
				LogRecord rec = m_reader.Records[i];
				if (rec.IsDataChange && m_view.FindRecordIndex(rec) >= 0) {
					if (!SetActiveRecord(rec)) {
						MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
					}
					return;
				}
			}
			MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
		} // execGoPrevOperation

		/// <summary>
		/// Follows the PrevPageRecordIndex chain, skipping records outside the view, until one is
		/// in the view or the index goes negative. For example, 50 leads to 30 (not in view), which
		/// leads to 12 (in view), so 12 is focused.
		/// </summary>
		private void execGoPrevPageLSN(LogRecord record) {
			LogRecord rec = record;
			do {
				if (rec.PrevPageRecordIndex < 0) {
					rec = null;
					break;
				}
				rec = m_reader.Records[rec.PrevPageRecordIndex];
			} while (m_view.FindRecordIndex(rec) < 0); 

			if (rec == null || !SetActiveRecord(rec)) {
				MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
			}
		} // execGoPrevPageLSN

		/// <summary>
		/// Returns silently without a transaction or a begin index. It then scans reader indexes
		/// BegRecordIndex to EndRecordIndex forward for the first record with this transaction ID
		/// that the view holds. If EndRecordIndex is below the start, the loop never runs and the
		/// not-found message appears.
		/// </summary>
		private void execGoBegTransaction(LogRecord record) {
			LogTransaction trans = record.Transaction;
			if (trans == null) {
				return;
			}

			// shouldn't be committed transaction without beg record
			if (trans.BegRecordIndex < 0) {
				return;
			}

			// go from beg to end of transaction
			LogRecord ret = null;
			for (long i = trans.BegRecordIndex; i <= trans.EndRecordIndex; i++) {
				LogRecord rec = m_reader.Records[i];
				// check of log record in this transaction
				if (rec.TransactionID != trans.TransactionID) {
					continue;
				}
				// check for record in view
				if (m_view.FindRecordIndex(rec) < 0) {
					continue;
				}
				ret = rec;
				break;
			}

			if (ret == null || !SetActiveRecord(ret)) {
				MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
			}
		} // execGoBegTransaction

		/// <summary>
		/// Mirror of execGoBegTransaction: it needs an end index and scans backward from
		/// EndRecordIndex for the last matching record in the view.
		/// </summary>
		private void execGoEndTransaction(LogRecord record) {
			LogTransaction trans = record.Transaction;
			if (trans == null) {
				return;
			}

			// shouldn't be uncommitted transaction without end record
			if (trans.EndRecordIndex < 0) {
				return;
			}

			// go from end to beg of transaction
			LogRecord ret = null;
			for (long i = trans.EndRecordIndex; i >= trans.BegRecordIndex; i--) {
				LogRecord rec = m_reader.Records[i];
				// check of log record in this transaction
				if (rec.TransactionID != trans.TransactionID) {
					continue;
				}
				// check for record in view
				if (m_view.FindRecordIndex(rec) < 0) {
					continue;
				}
				ret = rec;
				break;
			}

			if (ret == null || !SetActiveRecord(ret)) {
				MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
			}
		} // execGoEndTransaction

		/// <summary>
		/// Works in view order, not reader order. It moves forward from the record's view position
		/// to the first record with a non-empty transaction ID other than the current one. A record
		/// not in the view returns silently.
		/// </summary>
		private void execGoNextTransaction(LogRecord record) {
			long index = m_view.FindRecordIndex(record);
			if (index < 0) {
				return;
			}
			for (long i = index + 1; i < m_view.Count; i++) {
				LogRecord rec = m_view[i];
				if (!rec.TransactionID.IsEmpty && rec.TransactionID != record.TransactionID) {
					if (!SetActiveRecord(rec)) {
						MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
					}
					return;
				}
			}
			MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
		} // execGoNextTransaction

		/// <summary>
		/// Mirror of execGoNextTransaction, scanning backward to view index 0.
		/// </summary>
		private void execGoPrevTransaction(LogRecord record) {
			long index = m_view.FindRecordIndex(record);
			if (index < 0) {
				return;
			}
			for (long i = index - 1; i >= 0; i--) {
				LogRecord rec = m_view[i];
				if (!rec.TransactionID.IsEmpty && rec.TransactionID != record.TransactionID) {
					if (!SetActiveRecord(rec)) {
						MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
					}
					return;
				}
			}
			MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
		} // execGoPrevTransaction
		#endregion

		#region IModeHandler
		/// <summary>
		/// Gets mode name.
		/// </summary>
		public override string ModeName {
			// ShowControl also passes this name to Settings.NotifyActivity.
			get { return "LogFull"; }
		} // ModeName

		/// <summary>
		/// Gets mode caption.
		/// </summary>
		public override string ModeCaption {
			get { return Settings.GetString("Title_FullLog"); }
		} // ModeCaption

		/// <summary>
		/// Gets report title.
		/// </summary>
		public override string ReportTitle {
			get {
				// With a reader, the title is the caption and the database name on two lines.
				return (m_reader != null) ?
					ModeCaption + Environment.NewLine + m_reader.Database :
					base.ReportTitle;
			}
		} // ReportTitle

		/// <summary>
		/// Gets image index in modes tool box.
		/// </summary>
		public override int ModeImageIndex {
			get { return 5; }
		} // ModeImageIndex

		/// <summary>
		/// Gets flag that reader connection is needed.
		/// </summary>
		public override bool ConnectionNeed {
			get { return true; }
		} // ConnectionNeed

		/// <summary>
		/// Gets flag that view mode supports filtering.
		/// </summary>
		public override bool HasFilter {
			get { return true; }
		} // HasFilter

		/// <summary>
		/// Gets or sets value that filtering is shown.
		/// </summary>
		public override bool ShowFilter {
			// The filter UI lives in the detail control. Setting it re-evaluates actions so the
			// menu check mark follows.
			get { return m_ctrlRecord.ShowFilter; }
			set { 
				m_ctrlRecord.ShowFilter = value;
				invalidateActions();
			}
		} // ShowFilter

		/// <summary>
		/// Gets flag that view mode supports grouping.
		/// </summary>
		public override bool HasGrouping {
			get { return true; }
		} // HasGrouping

		/// <summary>
		/// Gets or sets value that grouping is shown.
		/// </summary>
		public override bool ShowGrouping {
			get { return m_gridView.OptionsView.ShowGroupPanel; }
			set { 
				m_gridView.OptionsView.ShowGroupPanel = value;
				// Turning grouping off also clears any grouping, so no grouping remains while its
				// panel is hidden.
				m_gridView.OptionsCustomization.AllowGroup = value;
				if (!value) {
					m_gridView.ClearGrouping();
				}
				invalidateActions();
			}
		} // ShowGrouping

		/// <summary>
		/// Show control in main container.
		/// </summary>
		public override void ShowControl() {
			// On becoming visible, takes the first matching update: full reset if nothing is
			// loaded, reload if the view's page changed, AppendData if the reader gained records
			// while hidden, or appendData if only the view grew.
			Settings.NotifyActivity("Actions", ModeName);
			if (ModesContainer != null) {
				// prepare to view
				ModesContainer.Refresh();
			} else {
				this.Refresh();
			}

			// m_visible must be set before the checks below, because AppendData does nothing and
			// ResetData skips rebuilding while it is false.
			m_visible = true;
			if (m_reader != null && m_reader.Records != null) {
				if (m_data == null || m_view == null) {
					ResetData(m_reader, ResetDataReason.Refresh);
				} else if (m_activePage != m_view.ActivePage) {
					reloadData();
					m_ctrlRecord.UpdateReader();
				} else if (m_logCount != m_reader.Records.Count) {
					AppendData(m_logCount);
				} else if (m_view.Count != m_viewCount) {
					appendData(m_viewCount);
					m_ctrlRecord.UpdateReader();
				}
			}
			invalidateActions();
			m_timerRecord.Start();
		} // ShowControl

		/// <summary>
		/// Hide control.
		/// </summary>
		public override bool HideControl() {
			// While hidden, AppendData ignores new records; ShowControl catches up later by
			// comparing against m_logCount.
			m_visible = false;
			m_timerRecord.Stop();
			WaitControl.HideWait(m_grid);
			return true;
		} // HideControl

		/// <summary>
		/// Resets all control data.
		/// </summary>
		/// <param name="reader">New reader.</param>
		/// <param name="reason">Reason of reset.</param>
		public override void ResetData(LogReaderSQL reader, ResetDataReason reason) {
			// Always drops the current view; for Dispose only the reader and view change. Other
			// reasons clear the grid, and every reason except Refresh also clears column filters
			// and hides the filter UI. The detail control gets no reader first, and the new one
			// only after rows are rebuilt.
			m_reader = reader;
			if (m_view != null) {
				m_view.Clear();
				m_view = null;
			}
			if (reason == ResetDataReason.Dispose) {
				return;
			}

			// reset visual for all reasons
			clearData();

			if (reason != ResetDataReason.Refresh) {
				m_gridView.ClearColumnsFilter();
				ShowFilter = false;
			}

			// update controls
			m_ctrlRecord.ResetReader(null, reason);

			if (m_visible) {
				this.Refresh();

				if (m_reader != null) {
					m_view = new LogPagedViewT<LogRecord, LogLSN>(m_reader.Records);
					applyFilter();
					// The last page is set even when applyFilter returned false after an error or
					// cancel.
					m_view.ActivePageIndex = m_view.PageCount - 1;
				}
				reloadData();

				// update controls
				m_ctrlRecord.ResetReader(m_reader, reason);
				// The timer was possibly stopped by applyFilter's suspend, so it is started again
				// here.
				m_timerRecord.Start();
			}
		} // ResetData

		/// <summary>
		/// Update control if new log records has been loaded.
		/// </summary>
		/// <param name="startIndex">Index of new record in log records collection.</param>
		public override void AppendData(long startIndex) {
			// Ignored while hidden or before a view exists. Reader records from startIndex are
			// added to the view, and the grid is updated only if the view's count moved off
			// m_viewCount. The old count is passed as the first new view index.
			if (m_visible && m_view != null) {
				for (long i = startIndex; i < m_reader.Records.Count; i++) {
					m_view.Add(m_reader.Records[i]);
				}
				if (m_viewCount != m_view.Count) {
					appendData(m_viewCount);
					m_ctrlRecord.UpdateReader();
					invalidateActions();
				}
			}
		} // AppendData

		/// <summary>
		/// Suspend control operations.
		/// </summary>
		public override void SuspendControl() {
			// Stops polling so the focused row is not read during a host operation.
			m_timerRecord.Stop();
		} // SuspendControl

		/// <summary>
		/// Resume control operations.
		/// </summary>
		public override void ResumeControl() {
			// Polling restarts only while visible, so a hidden control never polls.
			if (m_visible) {
				m_timerRecord.Start();
			}
		} // ResumeControl

		/// <summary>
		/// Set active log record.
		/// </summary>
		/// <param name="record">Log record.</param>
		/// <returns><see langword="true"/> record is found in view; otherwise <see langword="false"/>.</returns>
		public override bool SetActiveRecord(LogRecord record) {
			// Finds the record's view position, loads its page if it lies outside the active one,
			// then focuses and scrolls to the grid row with the same Index. For example, viewIndex
			// 1250 with StartIndex 1000 and RecordCount 200 is outside 1000 to 1199, so that page
			// is loaded.
			if (m_view == null) {
				return false;
			}

			// get index of record and index of page
			long recordIndex = record.Index;
			long viewIndex = m_view.FindRecordIndex(record);
			if (viewIndex < 0) {
				return false;
			}

			// set page to view
			if (viewIndex < m_activePage.StartIndex ||
				viewIndex >= m_activePage.StartIndex + m_activePage.RecordCount) {
				m_view.ActivePageIndex = m_view.GetRecordPageIndex(viewIndex);
				reloadData();
			}

			// select row in grid
			for (int i = 0; i < m_gridView.DataRowCount; i++) {
				LogRecordDecriptor descriptor = m_gridView.GetRow(i) as LogRecordDecriptor;
				if (descriptor != null && descriptor.Record.Index == recordIndex) {
					m_gridView.FocusedRowHandle = i;
					m_gridView.MakeRowVisible(i, false);
					return true;
				}
			}

			// Also reached when the view holds the record but no grid data row does.
			return false;
		} // SetActiveRecord

		/// <summary>
		/// Gets grid control.
		/// </summary>
		/// <returns>Grid control or <see langword="null"/>.</returns>
		public override GridControl GetActiveGrid() {
			return m_grid;
		} // GetActiveGrid

		/// <summary>
		/// Gets flag that control can export to external format.
		/// </summary>
		public override bool CanExport {
			get { return true; }
		} // CanExport

		/// <summary>
		/// Export records to external log file.
		/// </summary>
		/// <param name="exporter">Exporter.</param>
		public override void Export(Exporter exporter, Quest.DatabaseReader.SqlServer.PL.ICallbackHandler callback) {
			// Exports the grid's data rows, meaning the active page in the grid's current order
			// and column filter, not the whole log. Indexes past DataRowCount yield null.
			exporter.Export(m_gridView.DataRowCount,
				delegate(long recordIndex) {
				if (recordIndex >= m_gridView.DataRowCount) {
					return null;
				}
				LogRecordDecriptor descriptor = (LogRecordDecriptor)m_gridView.GetRow((int)recordIndex);
				return new Wrappers.RecordWrapper(descriptor.Record);
			}, callback);
		} // Export
		#endregion

		#region IActionsHandler
		/// <summary>
		/// Validate action.
		/// </summary>
		/// <param name="action">Action to validate.</param>
		/// <returns><see langword="true"/> is action can be validated; otherwise <see langword="false"/>.</returns>
		public override bool ValidateAction(ActionCode action) {
			// ReconstructAll is enabled only when a selected or focused record qualifies; other
			// actions defer to the base class.
			switch (action) {
			case ActionCode.ReconstructAll:
				return HasRecordsToReconstruct();
			default:
				// inherited
				return base.ValidateAction(action);
			}
		} // ValidateAction
		#endregion
	} // ModeLogFullControl
} // Quest.LogReader.SqlServer.UI.Modes

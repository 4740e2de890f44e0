/*
 * Shows the DML and DDL commands read from a SQL Server transaction log in a paged DevExpress
 * grid, with a detail panel for the focused command and context-menu actions that open wizards.
 * ResetData builds a LogPagedViewT over the reader's commands and applies the detail panel's
 * filter. reloadData then fills m_data with one descriptor per command on the view's active page
 * and binds it to the grid. AppendData, appendCommands and ShowControl compare stored counters
 * with the reader and view to append new commands instead of rebuilding. A one-shot timer that
 * restarts itself keeps the detail panel in step with the focused row. Menu clicks are posted back
 * as a window message so that executeAction runs them later from the message loop.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors;
using System.Collections;
using System.Drawing;
using Quest.LogReader.SqlServer.UI.Modes.LogRecordControls;
using Quest.LogReader.SqlServer.UI.Components;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Quest.LogReader.SqlServer.UI.Base;
using Quest.LogReader.SqlServer.UI.Controls;
using System.Threading;
using Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard;
using Quest.LogReader.SqlServer.UI.Wizards.RestoreTableWizard;
using DevExpress.XtraBars;

namespace Quest.LogReader.SqlServer.UI.Modes
{
    /// <summary>
    /// The grid's rows are LogCommandDecriptor objects, not the commands themselves, so check state
    /// and row-change filter membership can sit beside each command without changing it.
    /// </summary>
    public class ModeLogDMLControl : ModeControlBase, IModeHandler
    {
        /// <summary>
        /// Private window message that m_toolsManager_ItemClick posts to this control's own handle
        /// and WndProc handles. Its value falls in the application-defined range that starts at
        /// 0x8000.
        /// </summary>
        const int WM_ACTIONCODE = 0x8001;

        /// <summary>
        /// Log reader supplied by ResetData. Every load, append and action checks it for null
        /// first, since ResetData can be given a null reader.
        /// </summary>
        LogReaderSQL m_reader;
        /// <summary>
        /// Set by ShowControl and cleared by HideControl. ResetData, AppendData and
        /// Settings_OptionsChanged use it to skip grid work while the mode is hidden.
        /// </summary>
        bool m_visible = false;

        /// <summary>
        /// Descriptors for the active page that passed the commit filter, bound as the grid's
        /// DataSource. A null value means nothing is loaded, and ShowControl then rebuilds
        /// everything through ResetData.
        /// </summary>
        ArrayList m_data;
        /// <summary>
        /// How many slots of the active page appendRecords has already examined, counting the ones
        /// it skipped. createData resets it to zero before each rebuild.
        /// </summary>
        int m_scannedCount = 0;
        /// <summary>
        /// The view page that m_data was built from. appendData and ShowControl compare it by
        /// reference with m_view.ActivePage and do a full reload when they differ; clearData sets
        /// it to null so that comparison fails.
        /// </summary>
        ILRPage m_activePage = null;
        /// <summary>
        /// Paged view over m_reader.Commands that holds the commands passing the current filter.
        /// ResetData recreates it, and reloadData creates it on demand when it is null.
        /// </summary>
        LogPagedViewT<LogCommand, LogLSN> m_view = null;

        /// <summary>
        /// m_reader.Commands.Count as of the last appendRecords. ShowControl calls appendCommands
        /// from this index when the reader has grown since then.
        /// </summary>
        long m_logCount = 0;
        /// <summary>
        /// m_view.Count as of the last appendRecords. appendCommands and ShowControl call
        /// appendData from here when the view holds more commands than were loaded.
        /// </summary>
        long m_viewCount = 0;

        /// <summary>
        /// Copy of the setting taken at each reload. appendRecords filters on this copy, and
        /// Settings_OptionsChanged compares it with the live setting to decide whether a reload is
        /// needed.
        /// </summary>
        bool m_showUncommited = Settings.ShowUncommitedTransactions;

        /// <summary>
        /// Row object for the grid. Each column's FieldName binds to a property of the same name,
        /// for example "Checked", "CommandType", "Table" and "Transaction".
        /// </summary>
        class LogCommandDecriptor
        {
            LogCommand m_command;
            public LogCommandDecriptor(LogCommand command)
            {
                m_command = command;
            }

            public LogCommand Command
            {
                get { return m_command; }
            }

            /// <summary>
            /// Screen area of the painted check box, stored by m_gridView_CustomDrawCell each time
            /// the cell is drawn and hit-tested by m_grid_MouseDown. It stays empty until the row
            /// has been painted.
            /// </summary>
            Rectangle m_checkRect = Rectangle.Empty;
            public Rectangle CheckRectangle
            {
                get { return m_checkRect; }
                set { m_checkRect = value; }
            }

            /// <summary>
            /// Per-row check state, kept only in this descriptor. A rebuild through createData
            /// creates new descriptors, so checks on the previous page or load are lost.
            /// </summary>
            bool m_checked = false;
            public bool Checked
            {
                get { return m_checked; }
                set { m_checked = value; }
            }

            /// <summary>
            /// Set from m_filterList when the descriptor is created in appendRecords, or recomputed
            /// by execFilterRowChanges. The grid filters on it with "[IsInFilter] = true".
            /// </summary>
            bool m_isInFilter = false;
            public bool IsInFilter
            {
                get { return m_isInFilter; }
                set { m_isInFilter = value; }
            }

            public LogCommandType CommandType
            {
                get { return m_command.CommandType; }
            }
            public string Table
            {
                get { return m_command.ObjectName; }
            }
            public string ManagedTable
            {
                get { return m_command.ParentName; }
            }
            public DateTime Date
            {
                get { return m_command.CurrentDate; }
            }
            /// <summary>
            /// Returned as a string so the column filter built in execFilterTransaction can compare
            /// it against a quoted text literal.
            /// </summary>
            public string Transaction
            {
                get { return m_command.TransactionID.ToString(); }
            }
        }
        /// <summary>
        /// Set of log record indexes that belong to the current row-change filter. Only the keys
        /// are read; the bool value is just a placeholder. New descriptors look themselves up here,
        /// so the filter also covers pages loaded later.
        /// </summary>
        Dictionary<long, bool> m_filterList = new Dictionary<long,bool>();

        /// <summary>
        /// Sets up the editors and navigator that the designer cannot configure, then stops the
        /// record timer until ShowControl starts it.
        /// </summary>
        public ModeLogDMLControl()
        {
            InitializeComponent();

            this.ModeHelpPage = "/View_DML_and_DDL_Command_Details.htm";

            GridHelper.SetDefaultGridProperties(m_grid);

            m_edtCommand.SmallImages = Settings.Images.Commands;
            // Adds one combo item per command type, using the enum's integer value as the image
            // index, so Settings.Images.Commands needs an image at each of those positions for the
            // Command column to draw icons.
            foreach(LogCommandType commandType in (LogCommandType[]) Enum.GetValues(typeof(LogCommandType)))
                m_edtCommand.Items.Add(new ImageComboBoxItem(LogCommandName.GetCommandName(commandType), commandType, (int) commandType));

            // A command date equal to DateTime.MinValue is treated as the editor's null value and
            // shown empty instead of as the minimum date.
            m_edtDate.NullDate = DateTime.MinValue;

            // Paging is taken over here: page buttons and the page-selection click move m_view
            // between pages instead of letting the grid scroll rows.
            m_grid.EmbeddedNavigator.SelectPageClick += new EventHandler(m_grid_EmbeddedNavigator_SelectPageClick);
            m_grid.EmbeddedNavigator.ButtonClick += new NavigatorButtonClickEventHandler(m_grid_EmbeddedNavigator_ButtonClick);

            // The grid is read-only, so the navigator's editing buttons are disabled or hidden.
            m_grid.EmbeddedNavigator.Buttons.Append.Enabled = false;
            m_grid.EmbeddedNavigator.Buttons.Append.Visible = false;
            m_grid.EmbeddedNavigator.Buttons.CancelEdit.Enabled = false;
            m_grid.EmbeddedNavigator.Buttons.CancelEdit.Visible = false;
            m_grid.EmbeddedNavigator.Buttons.Edit.Visible = false;
            m_grid.EmbeddedNavigator.Buttons.EndEdit.Visible = false;
            m_grid.EmbeddedNavigator.Buttons.Remove.Visible = false;

            // Sets the starting visibility of the Restore Table item. invalidateActions sets it
            // again from the focused command's type each time it runs.
            if (Settings.AllowRecoverTable)
                m_btnRestoreTable.Visibility = BarItemVisibility.Never;
            else
                m_btnRestoreTable.Visibility = BarItemVisibility.Always;

            // The designer leaves the timer enabled. Stopping it here keeps it from firing before
            // ShowControl starts it.
            m_timerRecord.Stop();
        }

        /// <summary>
        /// Releases the designer's component container, which owns the popup menus, bar manager and
        /// image lists, and then lets the base class dispose the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Designer-created controls. m_grid and m_gridView show the descriptors, m_pnlInfo holds
        /// the detail panel m_ctrlRecord, and the bar items form the two popup menus.
        /// </summary>
        private System.Windows.Forms.Panel m_pnlInfo;
        private PagedGridControl m_grid;
        private PagedGridView m_gridView;
        private DevExpress.XtraGrid.Columns.GridColumn m_colCommand;
        private DevExpress.XtraGrid.Columns.GridColumn m_colTable;
        private DevExpress.XtraGrid.Columns.GridColumn m_colDate;
        private DevExpress.XtraGrid.Columns.GridColumn m_colTrans;
        private System.Windows.Forms.Splitter m_splitter;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox m_edtCommand;
        private RecordLogDMLControl m_ctrlRecord;
        private DevExpress.XtraGrid.Columns.GridColumn m_colHost;
        private DevExpress.XtraGrid.Columns.GridColumn m_colLogin;
        /// <summary>
        /// One-shot 200 ms timer with AutoReset off, synchronized to this control, so Elapsed runs
        /// on the UI thread and the handler must restart it.
        /// </summary>
        private System.Timers.Timer m_timerRecord;
        private DevExpress.XtraBars.PopupMenu m_popupMenu;
        private DevExpress.XtraBars.BarManager m_toolsManager;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarButtonItem m_btnGoPrevChange;
        private DevExpress.XtraBars.BarButtonItem m_btnGoNextChange;
        private DevExpress.XtraBars.BarButtonItem m_btnReconstruct;
        private DevExpress.XtraBars.BarButtonItem m_btnFilterTransaction;
        private DevExpress.XtraBars.BarButtonItem m_btnFilterRowChanges;
        private DevExpress.XtraBars.BarButtonItem m_btnFindInFullLog;
        private System.Windows.Forms.ImageList m_toolsImages;
        private DevExpress.XtraBars.BarButtonItem m_btnFilterTable;
        private DevExpress.XtraBars.BarButtonItem m_btnReconstructAll;
        private DevExpress.XtraGrid.Columns.GridColumn m_colCheck;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit m_chkCheked;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList m_imagesCheck;
        private DevExpress.XtraBars.BarCheckItem m_btnShowFilter;
        /// <summary>
        /// Popup used when the right click misses every data row; its only item is the Show Filter
        /// toggle.
        /// </summary>
        private DevExpress.XtraBars.PopupMenu m_popupEmpty;
        private DevExpress.XtraGrid.Columns.GridColumn m_colManagedTable;
        private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit m_edtDate;
        private DevExpress.XtraBars.BarButtonItem m_btnRestoreTable;
        private System.Windows.Forms.ImageList m_imagesNavigate;
        private DevExpress.XtraBars.BarButtonItem m_btnUndoRedo;
        private DevExpress.XtraBars.BarButtonItem m_btnRollbackTrans;
        private DevExpress.XtraBars.BarButtonItem m_btnCheckSelected;
        private DevExpress.XtraBars.BarButtonItem m_btnUnCheckSelected;
        private DevExpress.XtraBars.BarButtonItem m_btnCheckAll;
        private DevExpress.XtraBars.BarButtonItem m_btnUncheckAll;
        private DevExpress.XtraGrid.Columns.GridColumn m_colApp;

        /// <summary>
        /// Designer layout. Column FieldNames must match LogCommandDecriptor property names, and
        /// the bar item order in m_popupMenu sets the menu order.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModeLogDMLControl));
            this.m_pnlInfo = new System.Windows.Forms.Panel();
            this.m_ctrlRecord = new RecordLogDMLControl();
            this.m_grid = new PagedGridControl();
            this.m_gridView = new PagedGridView();
            this.m_colCheck = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_chkCheked = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.m_colCommand = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_edtCommand = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.m_colTable = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colManagedTable = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colDate = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_edtDate = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
            this.m_colTrans = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colHost = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colLogin = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colApp = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_imagesCheck = new System.Windows.Forms.ImageList(this.components);
            this.m_splitter = new System.Windows.Forms.Splitter();
            this.m_timerRecord = new System.Timers.Timer();
            this.m_popupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
            this.m_btnCheckSelected = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnUnCheckSelected = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnCheckAll = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnUncheckAll = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnReconstruct = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnRestoreTable = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnReconstructAll = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnGoPrevChange = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnGoNextChange = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnFilterTable = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnFilterTransaction = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnFilterRowChanges = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnFindInFullLog = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnShowFilter = new DevExpress.XtraBars.BarCheckItem();
            this.m_btnRollbackTrans = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnUndoRedo = new DevExpress.XtraBars.BarButtonItem();
            this.m_toolsManager = new DevExpress.XtraBars.BarManager(this.components);
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.m_toolsImages = new System.Windows.Forms.ImageList(this.components);
            this.m_popupEmpty = new DevExpress.XtraBars.PopupMenu(this.components);
            this.m_imagesNavigate = new System.Windows.Forms.ImageList(this.components);
            this.m_pnlInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_chkCheked)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtCommand)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtDate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtDate.VistaTimeProperties)).BeginInit();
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
            resources.ApplyResources(this.m_ctrlRecord, "m_ctrlRecord");
            this.m_ctrlRecord.LogRecord = null;
            this.m_ctrlRecord.Name = "m_ctrlRecord";
            this.m_ctrlRecord.ShowFilter = false;
            this.m_ctrlRecord.FilterChanged += new System.EventHandler(this.m_ctrlRecord_FilterChanged);
            this.m_ctrlRecord.ReconstructClick += new System.EventHandler(this.m_ctrlRecord_ReconstructClick);
            // 
            // m_grid
            // 
            resources.ApplyResources(this.m_grid, "m_grid");
            this.m_grid.MainView = this.m_gridView;
            this.m_grid.Name = "m_grid";
            this.m_grid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.m_edtCommand,
            this.m_chkCheked,
            this.m_edtDate});
            this.m_grid.UseEmbeddedNavigator = true;
            this.m_grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.m_gridView});
            this.m_grid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_grid_MouseDown);
            // 
            // m_gridView
            // 
            this.m_gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.m_colCheck,
            this.m_colCommand,
            this.m_colTable,
            this.m_colManagedTable,
            this.m_colDate,
            this.m_colTrans,
            this.m_colHost,
            this.m_colLogin,
            this.m_colApp});
            this.m_gridView.FixedLineWidth = 1;
            this.m_gridView.GridControl = this.m_grid;
            this.m_gridView.Images = this.m_imagesCheck;
            this.m_gridView.Name = "m_gridView";
            this.m_gridView.OptionsFilter.AllowFilterEditor = false;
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
            this.m_gridView.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_gridView_KeyPress);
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
            this.m_chkCheked.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Grayed;
            // 
            // m_colCommand
            // 
            resources.ApplyResources(this.m_colCommand, "m_colCommand");
            this.m_colCommand.ColumnEdit = this.m_edtCommand;
            this.m_colCommand.FieldName = "CommandType";
            this.m_colCommand.Name = "m_colCommand";
            this.m_colCommand.OptionsColumn.AllowFocus = false;
            this.m_colCommand.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
            this.m_colCommand.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
            this.m_colCommand.OptionsColumn.ReadOnly = true;
            // 
            // m_edtCommand
            // 
            resources.ApplyResources(this.m_edtCommand, "m_edtCommand");
            this.m_edtCommand.Name = "m_edtCommand";
            // 
            // m_colTable
            // 
            resources.ApplyResources(this.m_colTable, "m_colTable");
            this.m_colTable.FieldName = "Table";
            this.m_colTable.Name = "m_colTable";
            this.m_colTable.OptionsColumn.AllowFocus = false;
            this.m_colTable.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
            this.m_colTable.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
            this.m_colTable.OptionsColumn.ReadOnly = true;
            // 
            // m_colManagedTable
            // 
            resources.ApplyResources(this.m_colManagedTable, "m_colManagedTable");
            this.m_colManagedTable.FieldName = "ManagedTable";
            this.m_colManagedTable.Name = "m_colManagedTable";
            this.m_colManagedTable.OptionsColumn.AllowFocus = false;
            this.m_colManagedTable.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
            this.m_colManagedTable.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
            this.m_colManagedTable.OptionsColumn.ReadOnly = true;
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
            this.m_colDate.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
            this.m_colDate.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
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
            this.m_colTrans.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.True;
            this.m_colTrans.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
            this.m_colTrans.OptionsColumn.ReadOnly = true;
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
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnCheckSelected),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnUnCheckSelected),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnCheckAll),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnUncheckAll),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnReconstructAll, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnRestoreTable),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnGoPrevChange, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnGoNextChange),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnFilterTable, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnFilterTransaction),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnFilterRowChanges),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnFindInFullLog, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnShowFilter, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnRollbackTrans, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnUndoRedo)});
            this.m_popupMenu.Manager = this.m_toolsManager;
            this.m_popupMenu.Name = "m_popupMenu";
            // 
            // m_btnCheckSelected
            // 
            resources.ApplyResources(this.m_btnCheckSelected, "m_btnCheckSelected");
            this.m_btnCheckSelected.Id = 14;
            this.m_btnCheckSelected.ImageIndex = 9;
            this.m_btnCheckSelected.Name = "m_btnCheckSelected";
            // 
            // m_btnUnCheckSelected
            // 
            resources.ApplyResources(this.m_btnUnCheckSelected, "m_btnUnCheckSelected");
            this.m_btnUnCheckSelected.Id = 15;
            this.m_btnUnCheckSelected.ImageIndex = 10;
            this.m_btnUnCheckSelected.Name = "m_btnUnCheckSelected";
            // 
            // m_btnCheckAll
            // 
            resources.ApplyResources(this.m_btnCheckAll, "m_btnCheckAll");
            this.m_btnCheckAll.Id = 16;
            this.m_btnCheckAll.ImageIndex = 11;
            this.m_btnCheckAll.Name = "m_btnCheckAll";
            // 
            // m_btnUncheckAll
            // 
            resources.ApplyResources(this.m_btnUncheckAll, "m_btnUncheckAll");
            this.m_btnUncheckAll.Id = 17;
            this.m_btnUncheckAll.ImageIndex = 12;
            this.m_btnUncheckAll.Name = "m_btnUncheckAll";
            // 
            // m_btnReconstruct
            // 
            resources.ApplyResources(this.m_btnReconstruct, "m_btnReconstruct");
            this.m_btnReconstruct.Id = 2;
            this.m_btnReconstruct.ImageIndex = 2;
            this.m_btnReconstruct.Name = "m_btnReconstruct";
            // 
            // m_btnRestoreTable
            // 
            resources.ApplyResources(this.m_btnRestoreTable, "m_btnRestoreTable");
            this.m_btnRestoreTable.Id = 9;
            this.m_btnRestoreTable.ImageIndex = 8;
            this.m_btnRestoreTable.Name = "m_btnRestoreTable";
            this.m_btnRestoreTable.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // m_btnReconstructAll
            // 
            resources.ApplyResources(this.m_btnReconstructAll, "m_btnReconstructAll");
            this.m_btnReconstructAll.Id = 7;
            this.m_btnReconstructAll.ImageIndex = 2;
            this.m_btnReconstructAll.Name = "m_btnReconstructAll";
            // 
            // m_btnGoPrevChange
            // 
            resources.ApplyResources(this.m_btnGoPrevChange, "m_btnGoPrevChange");
            this.m_btnGoPrevChange.Id = 0;
            this.m_btnGoPrevChange.ImageIndex = 1;
            this.m_btnGoPrevChange.Name = "m_btnGoPrevChange";
            // 
            // m_btnGoNextChange
            // 
            resources.ApplyResources(this.m_btnGoNextChange, "m_btnGoNextChange");
            this.m_btnGoNextChange.Id = 1;
            this.m_btnGoNextChange.ImageIndex = 0;
            this.m_btnGoNextChange.Name = "m_btnGoNextChange";
            // 
            // m_btnFilterTable
            // 
            resources.ApplyResources(this.m_btnFilterTable, "m_btnFilterTable");
            this.m_btnFilterTable.Id = 6;
            this.m_btnFilterTable.Name = "m_btnFilterTable";
            // 
            // m_btnFilterTransaction
            // 
            resources.ApplyResources(this.m_btnFilterTransaction, "m_btnFilterTransaction");
            this.m_btnFilterTransaction.Id = 3;
            this.m_btnFilterTransaction.ImageIndex = 5;
            this.m_btnFilterTransaction.Name = "m_btnFilterTransaction";
            // 
            // m_btnFilterRowChanges
            // 
            resources.ApplyResources(this.m_btnFilterRowChanges, "m_btnFilterRowChanges");
            this.m_btnFilterRowChanges.Id = 4;
            this.m_btnFilterRowChanges.ImageIndex = 3;
            this.m_btnFilterRowChanges.Name = "m_btnFilterRowChanges";
            // 
            // m_btnFindInFullLog
            // 
            resources.ApplyResources(this.m_btnFindInFullLog, "m_btnFindInFullLog");
            this.m_btnFindInFullLog.Id = 5;
            this.m_btnFindInFullLog.ImageIndex = 4;
            this.m_btnFindInFullLog.Name = "m_btnFindInFullLog";
            // 
            // m_btnShowFilter
            // 
            resources.ApplyResources(this.m_btnShowFilter, "m_btnShowFilter");
            this.m_btnShowFilter.Id = 8;
            this.m_btnShowFilter.ImageIndex = 6;
            this.m_btnShowFilter.Name = "m_btnShowFilter";
            // 
            // m_btnRollbackTrans
            // 
            resources.ApplyResources(this.m_btnRollbackTrans, "m_btnRollbackTrans");
            this.m_btnRollbackTrans.Id = 11;
            this.m_btnRollbackTrans.ImageIndex = 7;
            this.m_btnRollbackTrans.Name = "m_btnRollbackTrans";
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
            this.m_btnGoPrevChange,
            this.m_btnGoNextChange,
            this.m_btnReconstruct,
            this.m_btnFilterTransaction,
            this.m_btnFilterRowChanges,
            this.m_btnFindInFullLog,
            this.m_btnFilterTable,
            this.m_btnReconstructAll,
            this.m_btnShowFilter,
            this.m_btnRestoreTable,
            this.m_btnUndoRedo,
            this.m_btnRollbackTrans,
            this.m_btnCheckSelected,
            this.m_btnUnCheckSelected,
            this.m_btnCheckAll,
            this.m_btnUncheckAll});
            this.m_toolsManager.MaxItemId = 18;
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
            this.m_toolsImages.Images.SetKeyName(8, "restore_table.png");
            this.m_toolsImages.Images.SetKeyName(9, "check.bmp");
            this.m_toolsImages.Images.SetKeyName(10, "unCheck.bmp");
            this.m_toolsImages.Images.SetKeyName(11, "checkAll.bmp");
            this.m_toolsImages.Images.SetKeyName(12, "uncheckAll.bmp");
            // 
            // m_popupEmpty
            // 
            this.m_popupEmpty.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnShowFilter)});
            this.m_popupEmpty.Manager = this.m_toolsManager;
            this.m_popupEmpty.Name = "m_popupEmpty";
            // 
            // m_imagesNavigate
            // 
            this.m_imagesNavigate.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesNavigate.ImageStream")));
            this.m_imagesNavigate.TransparentColor = System.Drawing.Color.Teal;
            this.m_imagesNavigate.Images.SetKeyName(0, "prevPage.bmp");
            this.m_imagesNavigate.Images.SetKeyName(1, "nextPage.bmp");
            // 
            // ModeLogDMLControl
            // 
            this.Controls.Add(this.m_grid);
            this.Controls.Add(this.m_splitter);
            this.Controls.Add(this.m_pnlInfo);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "ModeLogDMLControl";
            resources.ApplyResources(this, "$this");
            this.Resize += new System.EventHandler(this.ViewLogControl_Resize);
            this.m_pnlInfo.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_chkCheked)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtCommand)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtDate.VistaTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtDate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_timerRecord)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_popupMenu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_toolsManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_popupEmpty)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        #region Interface methods
        /// <summary>
        /// Record behind the focused grid row, or null when no data row is focused.
        /// </summary>
        public LogRecord ActiveRecord
        {
            get { return getActiveRecord(); }
        }

        /// <summary>
        /// Gathers records from checked rows among the rows the grid currently shows. Rows hidden
        /// by a column filter are skipped even if checked, and rows on other pages are not included
        /// because m_data holds a single page.
        /// </summary>
        public LogRecord[] GetCheckedRecords()
        {
            ArrayList list = new ArrayList();

            if (m_data != null)
            {
                foreach (LogCommandDecriptor desc in enumVisibleRows())
                {
                    if (desc.Checked)
                        list.Add(desc.Command.Record);
                }
            }

            // An empty array, not null, is returned when nothing is checked, so execUndoRedo can
            // test Length.
            return (LogRecord[])list.ToArray(typeof(LogRecord));
        }

        /// <summary>
        /// Picks checked rows whose command is DML and whose record has not yet been reconstructed
        /// (state Unknown). DDL rows and rows already tried are left out.
        /// </summary>
        public LogRecord[] GetRecordsToReconstruct()
        {
            ArrayList list = new ArrayList();

            int rowCount = m_gridView.DataRowCount;
            for (int i = 0; i < rowCount; i++)
            {
                LogCommandDecriptor desc = m_gridView.GetRow(i) as LogCommandDecriptor;
                if (desc != null)
                    if (desc.Checked)
                        if (desc.Command.IsDML)
                            if (desc.Command.Record.ReconstructState == ReconstructState.Unknown)
                                list.Add(desc.Command.Record);
            }

            return (LogRecord[])list.ToArray(typeof(LogRecord));
        }
        /// <summary>
        /// Uses the same tests as GetRecordsToReconstruct but stops at the first match.
        /// invalidateActions reaches it through ValidateAction to enable Reconstruct All, so it
        /// runs on every refresh of the actions.
        /// </summary>
        public bool HasRecordsToReconstruct()
        {
            int rowCount = m_gridView.DataRowCount;
            for (int i = 0; i < rowCount; i++)
            {
                LogCommandDecriptor desc = m_gridView.GetRow(i) as LogCommandDecriptor;
                if (desc != null)
                    if (desc.Checked)
                        if (desc.Command.IsDML)
                            if (desc.Command.Record.ReconstructState == ReconstructState.Unknown)
                                return true;
            }
            return false;
        }

        /// <summary>
        /// Detaches and drops the loaded page but keeps m_view, so a later reloadData can rebuild
        /// from the same view. Any exception is swallowed because this also runs as cleanup inside
        /// error handlers.
        /// </summary>
        void clearData()
        {
            if ((m_grid == null) || (m_gridView == null))
                return;

            WaitControl.HideWait(m_grid);
            try
            {
                // Clearing the page reference makes the next appendData see a page change and do a
                // full reload instead of appending to stale data.
                m_activePage = null;

                if (m_grid.EmbeddedNavigator != null)
                    setNavigatorPaging();

                // Any open cell editor is closed before the data source is set to null, so the
                // editor does not remain bound to a row that no longer exists.
                m_gridView.CloseEditor();
                if (m_data != null)
                {
                    m_grid.DataSource = null;
                    m_data = null;
                    m_logCount = 0;
                    m_viewCount = 0;
                    m_colCheck.ImageIndex = 2;
                }

                // The detail panel is cleared as well, so it does not keep showing a record from
                // the unloaded page.
                m_ctrlRecord.LogRecord = null;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Rebuilds the grid from scratch for the view's active page. It clears the old data, takes
        /// a fresh copy of the uncommitted setting, creates the view if needed, and appends every
        /// slot of the page. On failure the grid is left cleared.
        /// </summary>
        void reloadData()
        {
            clearData();

            m_showUncommited = Settings.ShowUncommitedTransactions;

            if (m_reader == null)
                return;

            WaitControl.ShowWait(m_grid);
            try
            {
                try
                {
                    // The new list and the zero scan count must exist before appendRecords runs,
                    // because appendRecords reads m_data.Count and resumes at m_scannedCount.
                    createData();

                    if (m_view == null)
                        m_view = new LogPagedViewT<LogCommand,LogLSN>(m_reader.Commands);
                    m_activePage = m_view.ActivePage;
                    setNavigatorPaging();

                    appendRecords(m_activePage.StartIndex);
                }
                catch (Exception e)
                {
                    clearData();

                    showError(e.Message);
                }
            }
            finally
            {
                WaitControl.HideWait(m_grid);
            }
        }
        /// <summary>
        /// Feeds reader commands from startIndex to the end into the view. The view can drop
        /// commands that fail its filter, so the grid is updated only when the view's count
        /// actually changed. For example, if 20 new commands arrive and the filter keeps 5,
        /// m_view.Count rises by 5 and appendData resumes at the old m_viewCount.
        /// </summary>
        void appendCommands(long startIndex)
        {
            for (long index = startIndex; index < m_reader.Commands.Count; index++)
                m_view.Add(m_reader.Commands[index]);

            if (m_viewCount != m_view.Count)
            {
                appendData(m_viewCount);
                m_ctrlRecord.UpdateReader();

                invalidateActions();
            }
        }
        /// <summary>
        /// Appends newly arrived view rows when they fall on the loaded page. If the view has moved
        /// to another page object, everything is reloaded instead. With StartIndex 200 and
        /// RecordCount 50, startRecord 230 appends, while 150 or 260 change nothing but the
        /// navigator.
        /// </summary>
        void appendData(long startRecord)
        {
            if (m_activePage != m_view.ActivePage)
            {
                reloadData();
                return;
            }

            // The page count can grow as records arrive, so the navigator is updated even when no
            // rows are added.
            setNavigatorPaging();

            if (startRecord >= m_activePage.StartIndex)
            {
                if (startRecord < m_activePage.StartIndex + m_activePage.RecordCount)
                {
                    WaitControl.ShowWait(m_grid);
                    try
                    {
                        try
                        {
                            appendRecords(startRecord);
                        }
                        catch (Exception e)
                        {
                            clearData();

                            showError(e.Message);
                        }
                    }
                    finally
                    {
                        WaitControl.HideWait(m_grid);
                    }
                }
            }
        }
        /// <summary>
        /// appendRecords fills m_data with descriptors for the active page, starting after the page
        /// slots it has already scanned. Because of that it is safe to call again as the page grows.
        /// startRecord is not used; the resume point is m_scannedCount.
        /// </summary>
        void appendRecords(long startRecord)
        {
            // With no reader there is nothing to read; m_data may also be null in that case.
            if (m_reader == null)
                return;

            // Remembers whether the list was empty before this pass, which decides below whether
            // to bind the data source or only refresh it.
            int prevCount = m_data.Count;

            bool dataValid = false;
            long i = m_activePage.FirstIndex;
            // j counts from m_scannedCount, not prevCount, because m_data only holds the commands
            // that passed the commit filter. When uncommitted commands are hidden, prevCount can be
            // smaller than the number of page slots already scanned.
            for (int j = m_scannedCount; j < m_activePage.RecordCount; j++)
            {
                // Reads the command at position FirstIndex + j of the view, so the same j values
                // used in the range test below map to positions within the page.
                LogCommand cmd = m_view[i + j];
                if ((m_showUncommited) || (cmd.Commited))
                {
                    LogCommandDecriptor desc = new LogCommandDecriptor(cmd);
                    desc.IsInFilter = m_filterList.ContainsKey(cmd.RecordIndex);
                    m_data.Add(desc);

                    dataValid = true;
                }
                // Advanced for every examined slot, including ones skipped as uncommitted, so a
                // later call does not read them again.
                m_scannedCount = j + 1;
            }

            // The grid is touched only when at least one descriptor was added, so a pass that adds
            // nothing causes no rebind.
            if (dataValid)
            {
                // On the first batch the data source is set to null and then back to the list,
                // which makes the grid rebind from scratch. Later batches add to the same list, so
                // a refresh is enough.
                if (prevCount == 0)
                {
                    m_grid.DataSource = null;
                    m_grid.DataSource = m_data;
                }
                else
                    m_grid.RefreshDataSource();
            }

            // When the focused row now points at a different record, the detail panel is switched
            // to it.
            if (getActiveRecord() != m_ctrlRecord.LogRecord)
                m_ctrlRecord.LogRecord = getActiveRecord();

            // Stores both counters that ShowControl and appendCommands compare with later to find
            // new work.
            m_logCount = m_reader.Commands.Count;
            m_viewCount = m_view.Count;
        }
        /// <summary>
        /// Copies the view's paging into the grid navigator. The view's page index starts at 0 and
        /// the navigator's at 1, so view page 0 shows as page 1. Without a view the navigator shows
        /// a single page.
        /// </summary>
        void setNavigatorPaging()
        {
            if (m_view == null)
            {
                m_gridView.PageCount = 1;
                m_gridView.PageIndex = 1;
            }
            else
            {
                m_gridView.PageCount = m_view.PageCount;
                m_gridView.PageIndex = m_view.ActivePageIndex + 1;
            }
        }
        /// <summary>
        /// Starts an empty descriptor list and a zero scan position. reloadData calls it before
        /// every full rebuild.
        /// </summary>
        void createData()
        {
            m_data = new ArrayList();
            m_scannedCount = 0;
        }

        void showError(string error)
        {
        }

        LogRecord getActiveRecord()
        {
            LogCommand command = getActiveCommand();
            if (command != null)
                return command.Record;

            return null;
        }
        LogCommand getActiveCommand()
        {
            LogCommandDecriptor desc = getActiveDescriptor();
            if (desc != null)
                return desc.Command;

            return null;
        }
        /// <summary>
        /// Looks up the focused row's descriptor. A negative row handle, for example when no row is
        /// focused or a group row is focused, gives null, and so does a state with no data loaded.
        /// </summary>
        LogCommandDecriptor getActiveDescriptor()
        {
            if (m_data == null)
                return null;

            int index = m_gridView.FocusedRowHandle;
            if (index < 0)
                return null;

            return m_gridView.GetRow(index) as LogCommandDecriptor;
        }

        /// <summary>
        /// True only when there is at least one visible row and all visible rows are checked. An
        /// empty grid returns false, so a header click there calls checkAllRows(true), which finds
        /// no rows to change.
        /// </summary>
        bool calcCheckAll()
        {
            int rowCount = 0;

            foreach (LogCommandDecriptor desc in enumVisibleRows())
            {
                rowCount++;
                if (!desc.Checked)
                    return false;
            }
            return (rowCount > 0);
        }
        /// <summary>
        /// Changes only rows that pass the grid's filter. The whole view is repainted because the
        /// check marks are drawn in CustomDrawCell, not by a bound editor.
        /// </summary>
        void checkAllRows(bool check)
        {
            if (m_data != null)
            {
                foreach (LogCommandDecriptor desc in enumVisibleRows())
                    desc.Checked = check;
                m_gridView.Invalidate();
            }
        }
        /// <summary>
        /// Checks or unchecks the selected rows. Selected handles that do not resolve to a
        /// descriptor, such as group rows, are skipped by the as-cast.
        /// </summary>
        void checkSelectedRows(bool check)
        {
            if (m_gridView.SelectedRowsCount > 0)
            {
                int[] indices = m_gridView.GetSelectedRows();
                foreach (int index in indices)
                {
                    LogCommandDecriptor desc = m_gridView.GetRow(index) as LogCommandDecriptor;
                    if (desc != null)
                    {
                        desc.Checked = check;
                        m_gridView.InvalidateRow(index);
                    }
                }
            }
        }
        /// <summary>
        /// Lazy iterator over the rows that pass the grid's filter. The row count is read once when
        /// enumeration starts, and each row is cast directly, so a row that is not a descriptor
        /// throws.
        /// </summary>
        IEnumerable<LogCommandDecriptor> enumVisibleRows()
        {
            int rowCount = m_gridView.DataRowCount;
            for (int i = 0; i < rowCount; i++)
                yield return (LogCommandDecriptor)m_gridView.GetRow(i);
        }

        /// <summary>
        /// Recomputes which menu items are enabled or visible from the focused command, the
        /// selection size and the row count, then raises ActionsChanged so outside toolbars can
        /// update as well.
        /// </summary>
        void invalidateActions()
        {
            LogCommand command = getActiveCommand();
            if (command == null)
            {
                m_btnRestoreTable.Visibility = BarItemVisibility.Never;
                m_btnGoNextChange.Enabled = false;
                m_btnGoPrevChange.Enabled = false;
                m_btnFilterRowChanges.Enabled = false;
                m_btnFilterTransaction.Enabled = false;
                m_btnFilterTable.Enabled = false;
                m_btnFindInFullLog.Enabled = false;

                m_btnRollbackTrans.Enabled = false;
                m_btnUndoRedo.Enabled = false;
            }
            else
            {
                // Actions that work on a single record are disabled when more than one row is
                // selected.
                bool isMultiselect = m_gridView.SelectedRowsCount > 1;

                if (Settings.AllowRecoverTable)
                {
                    // Restore Table is shown only for drop or truncate commands, and is disabled
                    // when more than one row is selected.
                    if ((command.CommandType == LogCommandType.TableDrop) || (command.CommandType == LogCommandType.TableTruncate))
                    {
                        m_btnRestoreTable.Visibility = BarItemVisibility.Always;
                        m_btnRestoreTable.Enabled = !isMultiselect;
                    }
                    else
                        m_btnRestoreTable.Visibility = BarItemVisibility.Never;
                }
                else
                    m_btnRestoreTable.Visibility = BarItemVisibility.Never;

                // Next-change is unavailable for a row delete and previous-change for a row
                // insert, matching the early returns in execGoNextChange and execGoPrevChange. For
                // example, a focused single RowInsert enables Next but not Previous.
                m_btnGoNextChange.Enabled = (!isMultiselect) && (command.IsDML) && (command.CommandType != LogCommandType.RowDelete);
                m_btnGoPrevChange.Enabled = (!isMultiselect) && (command.IsDML) && (command.CommandType != LogCommandType.RowInsert);
                m_btnFilterRowChanges.Enabled = (!isMultiselect) && (command.IsDML);
                m_btnFilterTransaction.Enabled = (!isMultiselect);
                m_btnFilterTable.Enabled = (!isMultiselect);
                m_btnFindInFullLog.Enabled = (!isMultiselect) && (ModesContainer != null);

                m_btnRollbackTrans.Enabled = (!isMultiselect);
                m_btnUndoRedo.Enabled = true;
            }
            // Enabled only when some checked visible DML row is still unreconstructed
            // (ValidateAction leads to HasRecordsToReconstruct).
            m_btnReconstructAll.Enabled = ValidateAction(ActionCode.ReconstructAll);

            bool hasSelected = m_gridView.SelectedRowsCount > 0;
            m_btnCheckSelected.Enabled = hasSelected;
            m_btnUnCheckSelected.Enabled = hasSelected;

            bool hasRows = m_gridView.DataRowCount > 0;
            m_btnCheckAll.Enabled = hasRows;
            m_btnUncheckAll.Enabled = hasRows;

            // Keeps the check item in step with the detail panel's filter visibility, because that
            // visibility can also change through the ShowFilter property.
            m_btnShowFilter.Checked = this.ShowFilter;
            OnActionsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Pushes the detail panel's filter into m_view and moves to the last page. Returns false
        /// when filtering failed or was canceled, so callers skip the reload. The main container is
        /// suspended for the whole call and resumed in finally.
        /// </summary>
        bool applyFilter()
        {
            if (this.MainContainer != null)
                this.MainContainer.SuspendControl();
            try
            {
                LogFilterRecord filter = m_ctrlRecord.GetFilter();
                // A missing or cleared filter is applied directly on the UI thread, with no
                // progress dialog.
                if ((filter == null) || (filter.IsClear))
                {
                    m_view.SetFilter(filter, null);
                    m_view.ActivePageIndex = m_view.PageCount - 1;
                }
                else
                {
                    ProgressDialog dlg = new ProgressDialog();
                    dlg.Text = Settings.GetString("Info_Filtering");
                    Exception exception = null;
                    bool canceled = false;
                    // A non-empty filter runs on a thread-pool thread while the modal progress
                    // dialog pumps messages. The worker closes the dialog in finally, so
                    // ShowDialog returns whether filtering succeeded, threw or was canceled.
                    ThreadPool.QueueUserWorkItem(delegate(object state)
                    {
                        try
                        {
                            m_view.SetFilter(filter, dlg);
                            m_view.ActivePageIndex = m_view.PageCount - 1;
                        }
                        catch (Exception e)
                        {
                            // The exception is stored and reported after ShowDialog returns, on
                            // the UI thread.
                            exception = e;
                        }
                        finally
                        {
                            canceled = dlg.IsCanceled;
                            dlg.CloseDialog();
                        }
                    });

                    dlg.ShowDialog(this);
                    // A failure is logged and shown, and false is returned so the caller does not
                    // reload a view that may be half filtered.
                    if (exception != null)
                    {
                        Settings.WriteLog(exception, false);
                        MessageBoxAdv.ShowError(this, exception.Message);
                        return false;
                    }
                    else if (canceled)
                        return false;
                }
                return true;
            }
            finally
            {
                if (this.MainContainer != null)
                    this.MainContainer.ResumeControl();
            }
        }
        /// <summary>
        /// Maps a log record to its command through the reader's key index. The returned index is
        /// range-checked and the key compared again, so only an exact key match gives a command;
        /// for example, an index of -1 or of Commands.Count gives null.
        /// </summary>
        LogCommand findCommand(LogRecord record)
        {
            long index = m_reader.Commands.FindKeyIndex(record.CurrentKey);
            if (index >= 0)
            {
                if (index < m_reader.Commands.Count)
                {
                    LogCommand command = m_reader.Commands[index];

                    if (command.CurrentKey == record.CurrentKey)
                        return command;
                }
            }

            return null;
        }

        /// <summary>
        /// Identifier for this mode; it is also passed to Settings.NotifyActivity in ShowControl.
        /// </summary>
        public override string ModeName
        {
            get { return "LogDML"; }
        }
        public override string ModeCaption
        {
            get { return Settings.GetString("Title_DmlDdl"); }
        }
        /// <summary>
        /// Puts the database name on a second line under the mode caption when a reader is present;
        /// otherwise the base title is used.
        /// </summary>
        public override string ReportTitle
        {
            get
            {
                if (m_reader != null)
                {
                    return this.ModeCaption + Environment.NewLine + m_reader.Database;
                }
                return base.ReportTitle;
            }
        }

        public override int ModeImageIndex
        {
            get { return 4; }
        }

        public override bool ConnectionNeed
        {
            get { return true; }
        }

        public override bool HasFilter
        {
            get { return true; }
        }
        /// <summary>
        /// Filter visibility lives in the detail panel. Setting it also refreshes the actions so
        /// the Show Filter check item follows.
        /// </summary>
        public override bool ShowFilter
        {
            get
            {
                return m_ctrlRecord.ShowFilter;
            }
            set
            {
                m_ctrlRecord.ShowFilter = value;
                invalidateActions();
            }
        }

        public override bool HasGrouping
        {
            get { return true; }
        }
        /// <summary>
        /// Turning grouping off also clears any existing grouping, so rows are not left grouped
        /// with no panel to remove the grouping from.
        /// </summary>
        public override bool ShowGrouping
        {
            get
            {
                return m_gridView.OptionsView.ShowGroupPanel;
            }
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
        /// Called when the mode becomes visible. It rebuilds everything when nothing is loaded,
        /// reloads if the view changed page, or otherwise appends only what arrived while hidden.
        /// After that it starts the timer and subscribes to option changes.
        /// </summary>
        public override void ShowControl()
        {
            Settings.NotifyActivity("Actions", this.ModeName);

            if (this.ModesContainer != null)
                this.ModesContainer.Refresh();
            else
                this.Refresh();
            m_visible = true;

            if (m_reader != null)
            {
                if (m_reader.Records != null)
                {
                    // A missing list or view, for example after ResetData ran while hidden or
                    // after clearData, needs a full reset, which is only possible now that
                    // m_visible is true.
                    if ((m_data == null) || (m_view == null))
                        ResetData(m_reader, ResetDataReason.Refresh);
                    else
                    {
                        if (m_activePage != m_view.ActivePage)
                        {
                            reloadData();
                            m_ctrlRecord.UpdateReader();
                        }
                        else
                        {
                            // New reader commands take priority. When the reader is unchanged but
                            // the view grew, only the view rows are appended.
                            if (m_logCount != m_reader.Commands.Count)
                                appendCommands(m_logCount);
                            else
                                if (m_view.Count != m_viewCount)
                                {
                                    appendData(m_viewCount);
                                    m_ctrlRecord.UpdateReader();
                                }
                        }
                    }
                }
            }

            invalidateActions();
            m_timerRecord.Start();

            Settings.OptionsChanged += new EventHandler(Settings_OptionsChanged);
        }
        /// <summary>
        /// Marks the mode hidden and stops the timer so the detail panel is not updated while
        /// another mode is shown. Returning true lets the switch go ahead.
        /// </summary>
        public override bool HideControl()
        {
            m_visible = false;
            
            m_timerRecord.Stop();
            WaitControl.HideWait(m_grid);
            return true;
        }

        

        /// <summary>
        /// Replaces the reader. The old view is always discarded. A Dispose reason stops there.
        /// Other reasons clear the grid, and any reason but Refresh also drops the column filters
        /// and hides the filter panel. The view and grid are rebuilt only while visible; otherwise
        /// ShowControl does it later.
        /// </summary>
        public override void ResetData(LogReaderSQL reader, ResetDataReason reason)
        {
            m_reader = reader;

            if (m_view != null)
            {
                m_view.Clear();
                m_view = null;
            }

            if (reason == ResetDataReason.Dispose)
                return;

            clearData();

            if (reason != ResetDataReason.Refresh)
            {
                m_gridView.ClearColumnsFilter();
                this.ShowFilter = false;
            }
            m_filterList.Clear();

            // The detail panel is first reset with a null reader so it lets go of old records, and
            // it gets the new reader only after the grid has been reloaded.
            m_ctrlRecord.ResetReader(null, reason);

            if (m_visible)
            {
                this.Refresh();

                if (m_reader != null)
                {
                    m_view = new LogPagedViewT<LogCommand,LogLSN>(m_reader.Commands);
                    applyFilter();
                    // The last page is set again after applyFilter, because applyFilter can return
                    // early on cancel or error without having changed pages.
                    m_view.ActivePageIndex = m_view.PageCount - 1;
                }

                reloadData();
                m_ctrlRecord.ResetReader(m_reader, reason);

                m_timerRecord.Start();
            }

            invalidateActions();
        }
        /// <summary>
        /// Called when the reader has read more records. It scans new records from startIndex for
        /// the first DML or DDL record that has a command, then lets appendCommands add that
        /// command and all later ones. If none is found, nothing is appended.
        /// </summary>
        public override void AppendData(long startIndex)
        {
            if(m_visible)
            {
                if (m_view != null)
                {
                    for (long index = startIndex; index < m_reader.Records.Count; index++)
                    {
                        LogRecord record = m_reader.Records[index];

                        if ((record.IsDDL) || (record.IsDML))
                        {
                            LogCommand command = findCommand(record);
                            if (command != null)
                            {
                                appendCommands(command.Index);
                                return;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stops the timer while the container runs a long or modal operation. ResumeControl
        /// restarts it only if this mode is still visible.
        /// </summary>
        public override void SuspendControl()
        {
            m_timerRecord.Stop();
        }
        public override void ResumeControl()
        {
            if (m_visible)
                m_timerRecord.Start();
        }

        /// <summary>
        /// Focuses the grid row for a record, changing pages if needed. It fails when the record
        /// has no command, when the view's filter excludes it, or when the row is hidden by the
        /// uncommitted setting or a grid column filter. For example, view index 120 with a page
        /// covering 0–99 switches to the page GetRecordPageIndex(120) returns and reloads.
        /// </summary>
        public override bool SetActiveRecord(LogRecord record)
        {
            if (m_view == null)
                return false;

            LogCommand command = findCommand(record);
            if (command == null)
                return false;

            long recordIndex = command.Index;
            long viewIndex = m_view.FindRecordIndex(command);
            if (viewIndex < 0)
                return false;

            if ((viewIndex < m_activePage.StartIndex) || (viewIndex >= m_activePage.StartIndex + m_activePage.RecordCount))
            {
                m_view.ActivePageIndex = m_view.GetRecordPageIndex(viewIndex);
                reloadData();
            }

            // After any page change the row is found by a linear scan comparing command indexes,
            // because grid row handles do not match view positions once sorting or filtering is
            // applied.
            for (int index = 0; index < m_gridView.DataRowCount; index++)
            {
                LogCommandDecriptor desc = m_gridView.GetRow(index) as LogCommandDecriptor;
                if (desc != null)
                {
                    if (desc.Command.Index == recordIndex)
                    {
                        m_gridView.FocusedRowHandle = index;
                        m_gridView.MakeRowVisible(index, false);
                        return true;
                    }
                }
            }

            return false;
        }
        public override bool CanFindText
        {
            get { return m_gridView.DataRowCount > 0; }
        }
        /// <summary>
        /// Returns the records of the rows that pass the grid's filter, in the grid's display
        /// order, for the current page only.
        /// </summary>
        public override LogRecord[] GetVisibleRecords()
        {
            ArrayList list = new ArrayList();

            int rowCount = m_gridView.DataRowCount;
            for (int i = 0; i < rowCount; i++)
            {
                LogCommandDecriptor desc = m_gridView.GetRow(i) as LogCommandDecriptor;
                list.Add(desc.Command.Record);
            }

            return (LogRecord[])list.ToArray(typeof(LogRecord));
        }

        public override DevExpress.XtraGrid.GridControl GetActiveGrid()
        {
            return m_grid;
        }

        public override bool CanExport
        {
            get { return true; }
        }
        /// <summary>
        /// The exporter pulls rows one by one through the callback, getting a wrapper for each
        /// command. The callback returns null for an index at or past the current row count, in
        /// case the grid shrank during the export.
        /// </summary>
        public override void Export(Quest.LogReader.SqlServer.PL.Export.Exporter exporter, Quest.DatabaseReader.SqlServer.PL.ICallbackHandler callback)
        {
            exporter.Export(m_gridView.DataRowCount,
                delegate(long recordIndex)
                {
                    if (recordIndex >= m_gridView.DataRowCount)
                        return null;

                    LogCommandDecriptor desc = (LogCommandDecriptor)m_gridView.GetRow((int)recordIndex);
                    return new Quest.LogReader.SqlServer.Wrappers.CommandWrapper(desc.Command);
                }, callback);
        }

        public override bool ExecuteAction(ActionCode action)
        {
            return this.executeAction(action);
        }
        /// <summary>
        /// Restore Table and Undo/Redo are always offered here. Reconstruct All depends on there
        /// being checked unreconstructed DML rows. Other codes are left to the base class.
        /// </summary>
        public override bool ValidateAction(ActionCode action)
        {
            switch (action)
            {
                case ActionCode.RestoreTable:
                    return true;
                case ActionCode.ReconstructAll:
                    return this.HasRecordsToReconstruct();
                case ActionCode.UndoRedo:
                    return true;
            }
            return base.ValidateAction(action);
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Uncommitted commands are shown in gray text. The focused row is skipped so its highlight
        /// colors are unchanged.
        /// </summary>
        private void m_gridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            if (e.RowHandle == m_gridView.FocusedRowHandle)
                return;

            LogCommandDecriptor desc = m_gridView.GetRow(e.RowHandle) as LogCommandDecriptor;
            if (desc != null)
            {
                if (!desc.Command.Commited)
                {
                    e.Appearance.ForeColor = SystemColors.GrayText;
                }
            }
        }
        /// <summary>
        /// Draws the check column as an image centered in the cell and records the clickable square
        /// for m_grid_MouseDown. Image 1 is the checked image and image 0 the unchecked one.
        /// </summary>
        private void m_gridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            if (e.Column == m_colCheck)
            {
                LogCommandDecriptor desc = m_gridView.GetRow(e.RowHandle) as LogCommandDecriptor;
                if (desc != null)
                {
                    Image img;
                    if (desc.Checked)
                        img = m_imagesCheck.Images[1];
                    else
                        img = m_imagesCheck.Images[0];

                    Rectangle rect = e.Bounds;
                    // Centering: with a 20-pixel-wide cell and a 13-pixel image, X moves by (20 -
                    // 13) / 2 = 3, and the same is done vertically.
                    rect.X += (rect.Width - img.Width)/2;
                    rect.Width = img.Width;

                    rect.Y += (rect.Height - img.Height) / 2;
                    rect.Height = img.Height;

                    e.Graphics.DrawImage(img, rect);

                    // The hit area is an 11×11 square offset by (2, 3) inside the drawn image, not
                    // the whole image or cell.
                    desc.CheckRectangle = new Rectangle(rect.X + 2, rect.Y + 3, 11, 11);

                    e.Handled = true;
                }
            }
        }

        # region Event handlers
        /// <summary>
        /// Keeps the detail panel at half the control's height whenever the control is resized.
        /// </summary>
        private void ViewLogControl_Resize(object sender, EventArgs e)
        {
            m_pnlInfo.Height = this.Height / 2;
        }

        /// <summary>
        /// Runs on the UI thread because of the SynchronizingObject. It moves the detail panel and
        /// the actions to the focused record only when that record changed. Errors are ignored, and
        /// the timer is restarted here because AutoReset is off.
        /// </summary>
        private void m_timerRecord_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                LogRecord record = getActiveRecord();
                if (record != m_ctrlRecord.LogRecord)
                {
                    m_ctrlRecord.LogRecord = record;
                    invalidateActions();
                }
            }
            catch
            {
            }
            m_timerRecord.Start();
        }

        /// <summary>
        /// A right click focuses the row under the cursor before the popup opens, so actions apply
        /// to that row. Clicking off any row gives the popup that only has Show Filter. A left
        /// click on the check column toggles one row, or every row when no data row is hit, such as
        /// on the header.
        /// </summary>
        private void m_grid_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                GridHitInfo hi = m_gridView.CalcHitInfo(new Point(e.X, e.Y));

                if (hi.RowHandle >= 0)
                {
                    m_gridView.FocusedRowHandle = hi.RowHandle;
                    invalidateActions();
                    m_toolsManager.SetPopupContextMenu(m_grid, m_popupMenu);
                }
                else
                {
                    invalidateActions();
                    m_toolsManager.SetPopupContextMenu(m_grid, m_popupEmpty);
                }
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                GridHitInfo hi = m_gridView.CalcHitInfo(new Point(e.X, e.Y));

                // A header click checks all visible rows unless all are already checked, in which
                // case it unchecks them.
                if ((hi.Column == m_colCheck) && (hi.RowHandle < 0))
                {
                    if (!calcCheckAll())
                        checkAllRows(true);
                    else
                        checkAllRows(false);
                }
                else
                    if ((hi.Column == m_colCheck) && (hi.RowHandle >= 0))
                {
                    LogCommandDecriptor desc = m_gridView.GetRow(hi.RowHandle) as LogCommandDecriptor;
                    if (desc != null)
                    {
                        // The click toggles the row only when it lands inside the square stored
                        // while painting, bounds included. Clicks elsewhere in the check cell do
                        // nothing.
                        if (e.X >= desc.CheckRectangle.X)
                        {
                            if (e.X <= desc.CheckRectangle.Right)
                            {
                                if (e.Y >= desc.CheckRectangle.Y)
                                {
                                    if (e.Y <= desc.CheckRectangle.Bottom)
                                    {
                                        desc.Checked = !desc.Checked;
                                        m_gridView.InvalidateRow(hi.RowHandle);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the clicked menu item to an ActionCode. Show Filter is toggled at once; unknown
        /// items are ignored. The rest are posted as WM_ACTIONCODE, so they run from the message
        /// loop after this handler returns and the menu has closed.
        /// </summary>
        private void m_toolsManager_ItemClick(object sender, ItemClickEventArgs e)
        {
            ActionCode action = ActionCode.None;

            if (e.Item == m_btnCheckSelected)
                action = ActionCode.Check;
            else
                if (e.Item == m_btnUnCheckSelected)
                    action = ActionCode.Uncheck;
                else
                    if (e.Item == m_btnCheckAll)
                        action = ActionCode.CheckAll;
                    else
                        if (e.Item == m_btnUncheckAll)
                            action = ActionCode.UncheckAll;
                        else
                            if (e.Item == m_btnReconstructAll)
                                action = ActionCode.ReconstructAll;
                            else
                                if (e.Item == m_btnRestoreTable)
                                    action = ActionCode.RestoreTable;
                                else
                                    if (e.Item == m_btnGoNextChange)
                                        action = ActionCode.GoNextChange;
                                    else
                                        if (e.Item == m_btnGoPrevChange)
                                            action = ActionCode.GoPrevChange;
                                        else
                                            if (e.Item == m_btnFilterTable)
                                                action = ActionCode.FilterTable;
                                            else
                                                if (e.Item == m_btnFilterRowChanges)
                                                    action = ActionCode.FilterRowChanges;
                                                else
                                                    if (e.Item == m_btnFilterTransaction)
                                                        action = ActionCode.FilterTransaction;
                                                    else
                                                        if (e.Item == m_btnFindInFullLog)
                                                            action = ActionCode.FindInFullLog;
                                                        else
                                                            if (e.Item == m_btnShowFilter)
                                                            {
                                                                this.ShowFilter = !this.ShowFilter;
                                                                return;
                                                            }
                                                            else
                                                                if (e.Item == m_btnUndoRedo)
                                                                    action = ActionCode.UndoRedo;
                                                                else
                                                                    if (e.Item == m_btnRollbackTrans)
                                                                        action = ActionCode.RollbackTransaction;
                                                                    else
                                                                        return;
            BaseForm.PostMessage(this.Handle, (uint)WM_ACTIONCODE, (uint)action, 0);
        }
        /// <summary>
        /// A new filter from the detail panel is applied to the view, and the grid is reloaded only
        /// if filtering was not canceled and did not fail.
        /// </summary>
        private void m_ctrlRecord_FilterChanged(object sender, EventArgs e)
        {
            if (m_view == null)
                return;

            if (applyFilter())
                reloadData();
        }

        /// <summary>
        /// Only a change to the uncommitted-transactions setting matters here. While hidden, the
        /// data is just cleared, so ShowControl rebuilds it on the next show.
        /// </summary>
        private void Settings_OptionsChanged(object sender, EventArgs e)
        {
            if (m_showUncommited != Settings.ShowUncommitedTransactions)
            {
                if (m_visible)
                    reloadData();
                else
                    clearData();
            }
        }
        /// <summary>
        /// Reconstruct from the detail panel runs directly, not through a posted message.
        /// </summary>
        private void m_ctrlRecord_ReconstructClick(object sender, EventArgs e)
        {
            executeAction(ActionCode.Reconstruct);
        }
        /// <summary>
        /// With more than one page, the First, Previous, Next and Last buttons move m_view's page
        /// and reload, and the grid's own row movement is suppressed. With a single page the
        /// buttons keep their default behavior. Errors from the view or the reload are logged and
        /// shown.
        /// </summary>
        private void m_grid_EmbeddedNavigator_ButtonClick(object sender, DevExpress.XtraEditors.NavigatorButtonClickEventArgs e)
        {
            try
            {
                if (m_gridView.PageCount > 1)
                {
                    switch (e.Button.ButtonType)
                    {
                        case NavigatorButtonType.First:
                            m_view.ActivePageIndex = 0;
                            reloadData();
                            e.Handled = true;
                            break;
                        case NavigatorButtonType.PrevPage:
                            m_view.ActivePageIndex = m_view.ActivePageIndex - 1;
                            reloadData();
                            e.Handled = true;
                            break;
                        case NavigatorButtonType.Last:
                            m_view.ActivePageIndex = m_view.PageCount - 1;
                            reloadData();
                            e.Handled = true;
                            break;
                        case NavigatorButtonType.NextPage:
                            m_view.ActivePageIndex = m_view.ActivePageIndex + 1;
                            reloadData();
                            e.Handled = true;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Settings.WriteLog(ex, false);
                MessageBoxAdv.ShowError(this, ex.Message);
            }
        }
        /// <summary>
        /// Lets the user pick a page from a dialog. On OK the control repaints before the reload so
        /// the dialog's area is redrawn while the data loads.
        /// </summary>
        private void m_grid_EmbeddedNavigator_SelectPageClick(object sender, EventArgs e)
        {
            using (SelectPageDlg dlg = new SelectPageDlg(m_view))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    this.Refresh();
                    m_view.ActivePageIndex = dlg.PageIndex;
                    reloadData();
                }
            }
        }

        /// <summary>
        /// Space toggles the focused row's check and moves to the next row, so holding Space checks
        /// rows one after another.
        /// </summary>
        private void m_gridView_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == ' ')
            {
                int rowHandle = m_gridView.FocusedRowHandle;
                if (rowHandle >= 0)
                {
                    LogCommandDecriptor desc = m_gridView.GetRow(rowHandle) as LogCommandDecriptor;
                    if (desc != null)
                    {
                        desc.Checked = !desc.Checked;
                        m_gridView.InvalidateRow(rowHandle);
                        m_gridView.MoveNext();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs actions posted by m_toolsManager_ItemClick; the posted ActionCode comes in WParam.
        /// All other messages go to the base class.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                case (WM_ACTIONCODE):
                    executeAction((ActionCode)m.WParam.ToInt32());
                    return;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Dispatches an action code. It returns false when there is no reader, for an unknown
        /// code, or when a record action finds no focused record. Exceptions are logged and shown
        /// but the result is still true. Afterwards the detail panel and the actions are refreshed,
        /// because the action may have moved focus.
        /// </summary>
        bool executeAction(ActionCode actionCode)
        {
            if (m_reader == null)
                return false;

            try
            {
                switch (actionCode)
                {
                    case ActionCode.ReconstructAll:
                        execReconstruct();
                        break;
                    case ActionCode.RestoreTable:
                        execRestoreTable();
                        break;
                    case ActionCode.Check:
                        this.checkSelectedRows(true);
                        break;
                    case ActionCode.Uncheck:
                        this.checkSelectedRows(false);
                        break;
                    case ActionCode.CheckAll:
                        this.checkAllRows(true);
                        break;
                    case ActionCode.UncheckAll:
                        this.checkAllRows(false);
                        break;
                    case ActionCode.UndoRedo:
                        this.execUndoRedo();
                        break;

                    case ActionCode.Reconstruct:
                    case ActionCode.GoNextChange:
                    case ActionCode.GoPrevChange:
                    case ActionCode.FilterTable:
                    case ActionCode.FilterRowChanges:
                    case ActionCode.FilterTransaction:
                    case ActionCode.FindInFullLog:
                    case ActionCode.RollbackTransaction:
                        // These actions need a focused record, read once here and passed on to the
                        // handler.
                        LogRecord record = getActiveRecord();
                        if (record == null)
                            return false;

                        switch (actionCode)
                        {
                            case ActionCode.Reconstruct:
                                execReconstruct(ref record);
                                break;
                            case ActionCode.GoNextChange:
                                this.execGoNextChange(record);
                                break;
                            case ActionCode.GoPrevChange:
                                this.execGoPrevChange(record);
                                break;
                            case ActionCode.FilterTable:
                                this.execFilterTable(record);
                                break;
                            case ActionCode.FilterRowChanges:
                                this.execFilterRowChanges(record);
                                break;
                            case ActionCode.FilterTransaction:
                                this.execFilterTransaction(record);
                                break;
                            case ActionCode.FindInFullLog:
                                this.execFindInFullLog(record);
                                break;
                            case ActionCode.RollbackTransaction:
                                this.execRollbackTransaction(record);
                                break;
                            default:
                                return false;
                        }
                        break;

                    default:
                        return false;
                }
            }
            catch (Exception e)
            {
                Settings.WriteLog(e, false);
                MessageBoxAdv.ShowError(this, e.Message);
            }

            m_ctrlRecord.LogRecord = getActiveRecord();
            invalidateActions();
            return true;
        }
        /// <summary>
        /// Passes every checked, unreconstructed visible DML record to the reconstruct form, or
        /// tells the user that rows must be checked first. The container is suspended while the
        /// form is open.
        /// </summary>
        void execReconstruct()
        {
            if (this.MainContainer != null)
                this.MainContainer.SuspendControl();
            try
            {
                LogRecord[] records = GetRecordsToReconstruct();
                if (records.Length < 1)
                    MessageBox.Show(this, Settings.GetString("strReconstructNeedsSelectedRecords"), Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                {
                    using (ReconstructRecordForm dlg = new ReconstructRecordForm())
                    {
                        dlg.ReconstructRecords(this, m_reader, ref records);
                    }
                }
            }
            finally
            {
                if (this.MainContainer != null)
                    this.MainContainer.ResumeControl();
            }
        }
        /// <summary>
        /// Reconstructs one record. An error is shown only when the form reports it ran but the
        /// record did not end up Reconstructed.
        /// </summary>
        void execReconstruct(ref LogRecord record)
        {
            if (this.MainContainer != null)
                this.MainContainer.SuspendControl();
            try
            {
                using (ReconstructRecordForm dlg = new ReconstructRecordForm())
                {
                    if (dlg.ReconstructRecord(this, m_reader, ref record))
                        if (record.ReconstructState != ReconstructState.Reconstructed)
                            MessageBoxAdv.ShowError(this, Settings.GetString("Error_CannotReconstructRecord"));
                }
            }
            finally
            {
                if (this.MainContainer != null)
                    this.MainContainer.ResumeControl();
            }
        }
        /// <summary>
        /// Follows the reader's change chain for the record's row (page and slot) forward to the
        /// first change that has a command, passes the view's filter, and is committed when
        /// uncommitted rows are hidden; that row is then focused. A row delete has no later change,
        /// so it returns at once. If the chain runs out, "record not found" is shown.
        /// </summary>
        void execGoNextChange(LogRecord record)
        {
            if (record.Operation == LogOperation.LOP_DELETE_ROWS)
                return;

            Quest.DatabaseReader.SqlServer.PL.RECORD_ID recordId = new Quest.DatabaseReader.SqlServer.PL.RECORD_ID(record.PageID, record.SlotID);
            // record is a local copy of the parameter; FindNextRowChange moves it and recordId
            // along the chain on each call.
            while (record.Reader.FindNextRowChange(ref record, ref recordId))
            {
                if ((record.IsDML) || (record.IsDDL))
                {
                    LogCommand command = findCommand(record);
                    if (command != null)
                    {
                        if (m_view.FindRecordIndex(command) >= 0)
                        {
                            if ((m_showUncommited) || (command.Commited))
                            {
                                if (!SetActiveRecord(record))
                                    MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
                                return;
                            }
                        }
                    }
                }
            }
            MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
        }
        /// <summary>
        /// Same walk as execGoNextChange, but backward through FindPrevRowChange. A row insert
        /// returns at once.
        /// </summary>
        void execGoPrevChange(LogRecord record)
        {
            if (record.Operation == LogOperation.LOP_INSERT_ROWS)
                return;

            Quest.DatabaseReader.SqlServer.PL.RECORD_ID recordId = new Quest.DatabaseReader.SqlServer.PL.RECORD_ID(record.PageID, record.SlotID);
            while (record.Reader.FindPrevRowChange(ref record, ref recordId))
            {
                if ((record.IsDML) || (record.IsDDL))
                {
                    LogCommand command = findCommand(record);
                    if (command != null)
                    {
                        if (m_view.FindRecordIndex(command) >= 0)
                        {
                            if ((m_showUncommited) || (command.Commited))
                            {
                                if (!SetActiveRecord(record))
                                    MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
                                return;
                            }
                        }
                    }
                }
            }
            MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
        }
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted literal in a grid filter
        /// string; for example, it's becomes it''s. Null is returned unchanged.
        /// </summary>
        static string escapeFilterValue(string value)
        {
            if (value == null)
                return value;

            return value.Replace("'", "''");
        }
        /// <summary>
        /// Filters the grid to one table. For a rename command both the old and new names are
        /// matched; otherwise the parent name is preferred over the object name. The resulting
        /// expression compares both the Table and ManagedTable columns, so index or child rows of
        /// that table are kept too.
        /// </summary>
        void execFilterTable(LogRecord record)
        {
            LogCommandDecriptor desc = getActiveDescriptor();
            if (desc == null)
                return;

            this.Refresh();
            WaitControl.ShowWait(m_grid);
            try
            {
                string table = string.Empty;
                string managedTable = string.Empty;
                if (record.CommandType == LogCommandType.Rename)
                {
                    table = desc.Table;
                    managedTable = desc.ManagedTable;
                }
                else
                {
                    if (desc.ManagedTable != string.Empty)
                        table = desc.ManagedTable;
                    else
                        table = desc.Table;
                }

                // Example: with ManagedTable "Orders", rows whose Table or ManagedTable equals
                // 'Orders' pass. For a rename, a second pair of comparisons for the other name is
                // added below.
                string filter = "[" + m_colTable.FieldName + "] = '" + escapeFilterValue(table) + "' OR [" + m_colManagedTable.FieldName + "] = '" + escapeFilterValue(table) + "'";
                string description;

                if (managedTable == string.Empty)
                    description = Settings.GetString("Filter_ByTable1", table);
                else
                {
                    description = Settings.GetString("Filter_ByTable2", table, managedTable);
                    filter += " OR [" + m_colTable.FieldName + "] = '" + escapeFilterValue(managedTable) + "' OR [" + m_colManagedTable.FieldName + "] = '" + escapeFilterValue(managedTable) + "'";
                }

                // Any previous column filter and row-change set are dropped first, so filters
                // replace each other instead of adding up.
                m_gridView.ClearColumnsFilter();
                m_filterList.Clear();
                m_colTable.FilterInfo = new ColumnFilterInfo(filter, description);
                m_gridView.ApplyColumnsFilter();
            }
            finally
            {
                WaitControl.HideWait(m_grid);
            }
        }
        /// <summary>
        /// Filters the grid to every DML change of the record's row. A delete or update adds
        /// earlier changes, an insert or update adds later ones, and an update adds both, all
        /// gathered in m_filterList. Non-DML records are ignored.
        /// </summary>
        void execFilterRowChanges(LogRecord record)
        {
            if (!record.IsDML)
                return;

            this.Refresh();
            WaitControl.ShowWait(m_grid);
            try
            {
                m_filterList.Clear();

                m_filterList[record.Index] = true;

                if ((record.CommandType == LogCommandType.RowDelete) || (record.CommandType == LogCommandType.RowUpdate))
                {
                    Quest.DatabaseReader.SqlServer.PL.RECORD_ID recordId = new Quest.DatabaseReader.SqlServer.PL.RECORD_ID(record.PageID, record.SlotID);
                    LogRecord prevRec = record;
                    while (m_reader.FindPrevRowChange(ref prevRec, ref recordId))
                        if (prevRec.IsDML)
                            m_filterList[prevRec.Index] = true;
                }

                if ((record.CommandType == LogCommandType.RowInsert) || (record.CommandType == LogCommandType.RowUpdate))
                {
                    Quest.DatabaseReader.SqlServer.PL.RECORD_ID recordId = new Quest.DatabaseReader.SqlServer.PL.RECORD_ID(record.PageID, record.SlotID);
                    LogRecord nextRec = record;
                    while (m_reader.FindNextRowChange(ref nextRec, ref recordId))
                        if (nextRec.IsDML)
                            m_filterList[nextRec.Index] = true;
                }

                // Marks descriptors already on the page; descriptors created later by
                // appendRecords look up m_filterList themselves.
                foreach (LogCommandDecriptor desc in m_data)
                {
                    // Membership is keyed by RecordIndex here and in appendRecords. Both must
                    // refer to the same log-record index for the filter to survive paging.
                    desc.IsInFilter = m_filterList.ContainsKey(desc.Command.RecordIndex);
                }

                // The filter is placed on the Command column but tests IsInFilter, so clearing the
                // column filters also removes it.
                string filter = "[" + "IsInFilter" + "] = true";
                string description = Settings.GetString("Filter_ByRowChanges");

                m_gridView.ClearColumnsFilter();
                m_colCommand.FilterInfo = new ColumnFilterInfo(filter, description);
                m_gridView.ApplyColumnsFilter();
            }
            finally
            {
                WaitControl.HideWait(m_grid);
            }
        }
        /// <summary>
        /// Filters the grid to rows whose Transaction text equals the record's transaction ID,
        /// replacing any other column filter and the row-change set.
        /// </summary>
        void execFilterTransaction(LogRecord record)
        {
            this.Refresh();
            WaitControl.ShowWait(m_grid);
            try
            {
                string filter = "[" + m_colTrans.FieldName + "] = '" + record.TransactionID + "'";
                string description = Settings.GetString("Filter_ByTransaction", record.TransactionID);

                m_gridView.ClearColumnsFilter();
                m_filterList.Clear();
                m_colTrans.FilterInfo = new ColumnFilterInfo(filter, description);
                m_gridView.ApplyColumnsFilter();
            }
            finally
            {
                WaitControl.HideWait(m_grid);
            }
        }
        /// <summary>
        /// Switches to the full-log mode and focuses the same record there. If the container still
        /// shows this mode after the switch, nothing more is done.
        /// </summary>
        void execFindInFullLog(LogRecord record)
        {
            ModesContainerControl modesContainer = this.ModesContainer;
            if (modesContainer != null)
            {
                modesContainer.SetMode("LogFull");

                if (modesContainer.ShowMode != this)
                    if (!modesContainer.ShowMode.SetActiveRecord(record))
                        MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
            }
        }

        /// <summary>
        /// Gathers every DML and DDL record of the focused record's transaction and opens the
        /// undo/redo wizard with them. If the wizard finishes and asks for it, the generated script
        /// is passed to the main container.
        /// </summary>
        void execRollbackTransaction(LogRecord record)
        {
            Settings.NotifyActivity("Actions", "UndoRedoTransaction");

            if (record.Transaction == null)
                return;

            if (this.MainContainer != null)
                this.MainContainer.SuspendControl();
            try
            {
                LogTransaction trans = record.Transaction;
                List<LogRecord> records = new List<LogRecord>();

                WaitControl.ShowWait(m_grid);
                try
                {
                    // A missing begin or end index (negative) widens the scan to the log's start
                    // or end; for example, begin -1 and end 57 scan records 0 through 57.
                    long beginIndex = (trans.BegRecordIndex >= 0) ? trans.BegRecordIndex : 0;
                    long endIndex = (trans.EndRecordIndex >= 0) ? trans.EndRecordIndex : (m_reader.Records.Count - 1);

                    for (long i = beginIndex; i <= endIndex; i++)
                    {
                        LogRecord rec = m_reader.Records[i];
                        if (rec.TransactionID == trans.TransactionID)
                            if ((rec.IsDML) || (rec.IsDDL))
                                records.Add(rec);
                    }
                }
                finally
                {
                    WaitControl.HideWait(m_grid);
                }

                using (UndoRedoWizard dlg = new UndoRedoWizard())
                {
                    dlg.Properties.LogReader = m_reader;
                    dlg.Properties.SetRecords(records.ToArray());
                    dlg.ShowDialog(this);

                    this.Refresh();

                    if (dlg.DialogResult == DialogResult.OK)
                        if (dlg.Properties.IsOpenToad)
                            this.MainContainer.OnShowGeneratedSql(new ShowGeneratedSqlEventArgs(dlg.Properties.Script, dlg.Properties.ConnectParams));
                }
            }
            finally
            {
                if (this.MainContainer != null)
                    this.MainContainer.ResumeControl();
            }
        }
        /// <summary>
        /// Opens the undo/redo wizard on the checked visible records, or asks the user to check
        /// rows first when there are none.
        /// </summary>
        void execUndoRedo()
        {
            Settings.NotifyActivity("Actions", "UndoRedoRows");

            if (this.MainContainer != null)
                this.MainContainer.SuspendControl();
            try
            {
                LogRecord[] records = this.GetCheckedRecords();
                if (records.Length < 1)
                    MessageBox.Show(this, Settings.GetString("RunUndoredoWizard"), Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                {
                    using (UndoRedoWizard dlg = new UndoRedoWizard())
                    {
                        dlg.Properties.LogReader = m_reader;
                        dlg.Properties.SetRecords(records);
                        dlg.ShowDialog(this);

                        this.Refresh();

                        if (dlg.DialogResult == DialogResult.OK)
                            if (dlg.Properties.IsOpenToad)
                                this.MainContainer.OnShowGeneratedSql(new ShowGeneratedSqlEventArgs(dlg.Properties.Script, dlg.Properties.ConnectParams));
                    }
                }
            }
            finally
            {
                if (this.MainContainer != null)
                    this.MainContainer.ResumeControl();
            }
        }
        /// <summary>
        /// Opens the Restore Table wizard, preloaded with the focused record when it is a drop or
        /// truncate. When FirstTruncatedLsn differs from LogLSN.MinValue, the user is first offered
        /// a log refresh: Yes refreshes and then continues, No continues without refreshing, and
        /// Cancel stops.
        /// </summary>
        void execRestoreTable()
        {
            Settings.NotifyActivity("Actions", "RestoreTable");

            if (m_reader == null)
                return;

            if (m_reader.FirstTruncatedLsn != LogLSN.MinValue)
            {
                DialogResult res = MessageBox.Show(this, Settings.GetString("Warning_RefreshNeed"), Settings.AppName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

                switch (res)
                {
                    case DialogResult.Cancel:
                        return;
                    case DialogResult.Yes:
                        if (this.MainContainer == null)
                            return;

                        // The focused record's LSN is kept because RefreshLog rebuilds the
                        // reader's records. After the refresh the same LSN is looked up again and
                        // refocused when found.
                        LogRecord record = getActiveRecord();

                        LogLSN activeLsn;
                        if (record != null)
                            activeLsn = record.CurrentLSN;
                        else
                            activeLsn = LogLSN.MinValue;
                        record = null;

                        if (!this.MainContainer.RefreshLog())
                            return;

                        // The refresh can leave the control without a reader, in which case the
                        // wizard is not opened.
                        if (m_reader == null)
                            return;

                        if (activeLsn != LogLSN.MinValue)
                        {
                            record = m_reader.FindRecord(activeLsn);
                            if (record != null)
                                SetActiveRecord(record);
                        }

                        break;
                }
            }

            if (this.MainContainer != null)
                this.MainContainer.SuspendControl();
            try
            {
                using (RestoreTableWizard dlg = new RestoreTableWizard(m_reader))
                {
                    LogRecord selectedRec = getActiveRecord();
                    if (selectedRec != null)
                        if ((selectedRec.CommandType == LogCommandType.TableDrop) || (selectedRec.CommandType == LogCommandType.TableTruncate))
                            dlg.SetRecord(selectedRec);

                    dlg.ShowDialog(this);
                }
            }
            finally
            {
                if (this.MainContainer != null)
                    this.MainContainer.ResumeControl();
            }
        }
        #endregion
    }
}

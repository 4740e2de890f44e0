/*
 * Shows the commands read from a transaction log as a paged DevExpress grid with a record-detail
 * panel below it, and lets the user check rows and run reconstruct, undo/redo, rollback,
 * transaction-filter and find-in-full-log actions on them. Each LogCommand on the active page of a
 * LogPagedViewT is wrapped in a LogCommandDecriptor that holds the check state and reads old and
 * new column values. The list of descriptors in m_data is the grid's data source, and two views
 * share it: m_gridViewC lists commands, and m_gridViewR is a banded view that Initialize fills
 * with one old/new band per table column. The host calls Initialize, then ResetData and
 * ShowControl. After that, AppendData, the navigator and filter changes rebuild or extend m_data
 * through reloadData, appendCommands, appendData and appendRecords. Menu clicks are posted back to
 * the window as WM_DO_ACTION so that executeAction runs from the message loop, and a 200 ms
 * one-shot timer keeps the detail panel in step with the focused row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.BandedGrid.ViewInfo;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrintingLinks;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Export;
using Quest.LogReader.SqlServer.UI.Base;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.UI.Dialogs;
using Quest.LogReader.SqlServer.UI.Modes.LogRecordControls;
using Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard;
using Quest.LogReader.SqlServer.Wrappers;

using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors;
using Quest.LogReader.SqlServer.UI.Components;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid.Locations;
using DevExpress.XtraGrid.Scrolling;
using Quest.Windows.Utils.Logger;

using ColumnInfo = Quest.DatabaseReader.SqlServer.PL.ColumnInfo;


namespace Quest.LogReader.SqlServer.UI.Modes
{
  /// <summary>
  /// Mode page that the host container switches to; most members in the IModeHandler region are
  /// overrides that the host calls.
  /// </summary>
  public class ModeLogTVControl : ModeControlBase, IModeHandler
  {
    private Panel m_pnlInfo;
    private PagedGridControl m_grid;
    private PagedGridView m_gridViewC;
    private DevExpress.XtraGrid.Columns.GridColumn m_colCommand;
    private DevExpress.XtraGrid.Columns.GridColumn m_colTable;
    private DevExpress.XtraGrid.Columns.GridColumn m_colDate;
    private DevExpress.XtraGrid.Columns.GridColumn m_colTrans;
    private Splitter m_splitter;
    private RepositoryItemImageComboBox m_edtCommand;
    private RecordLogTVControl m_ctrlRecord;
    private BarDockControl barDockControlTop;
    private BarDockControl barDockControlBottom;
    private BarDockControl barDockControlLeft;
    private BarDockControl barDockControlRight;
    private DevExpress.XtraGrid.Columns.GridColumn m_colHost;
    private DevExpress.XtraGrid.Columns.GridColumn m_colLogin;
    private System.Timers.Timer m_timerRecord;
    private PopupMenu m_popupMenu;
    private BarButtonItem m_btnReconstruct;
    private BarButtonItem m_btnFilterTransaction;
    private BarButtonItem m_btnFindInFullLog;
    private BarManager m_toolsManager;
    private ImageList m_toolsImages;
    private BarButtonItem m_btnReconstructAll;
    private DevExpress.XtraGrid.Columns.GridColumn m_colCheck;
    private RepositoryItemCheckEdit m_chkCheked;
    private System.ComponentModel.IContainer components;
    private ImageList m_imagesCheck;
    private BarCheckItem m_btnShowFilter;
    private PopupMenu m_popupEmpty;
    private RepositoryItemDateEdit m_edtDate;
    private ImageList m_imagesNavigate;
    private BarButtonItem m_btnUndoRedo;
    private BarButtonItem m_btnRollbackTrans;
    private PagedAdvBandedGridView m_gridViewR;
    private GridBand m_bandCommand;
    private BandedGridColumn m_colRCommand;
    private GridBand m_bandVersion;
    private BandedGridColumn m_colRDate;
    private BandedGridColumn m_colROld;
    private BandedGridColumn m_colRNew;
    private Panel m_pnlTop;
    private BandedGridColumn m_colRCheck;
    private GridBand m_bandCheck;
    private PopupMenu m_menuImage;
    private ImageList m_imagesCell;
    private BarButtonItem m_btnBlobView;
    private BarButtonItem m_btnBlobSave;
    private SaveFileDialog m_dlgSave;
    private RepositoryItemTextEdit m_edtValue;
    private BandedGridColumn m_colRTrans;
    private AdvancedButton m_btnChangeView;
    private BarButtonItem m_btnCheckSelected;
    private BarButtonItem m_btnUncheckSelected;
    private BarButtonItem m_btnCheckAll;
    private BarButtonItem m_btnUncheckAll;
    private GridColumn m_colApp;

    /// <summary>
    /// Private window message in the WM_APP range. m_toolsManager_ItemClick posts it and WndProc
    /// handles it, and WParam carries the ActionCode to run.
    /// </summary>
    private const int WM_DO_ACTION = 0x8001;

    /// <summary>
    /// Reader set by ResetData. While it is null, reloadData, appendRecords and executeAction
    /// return early.
    /// </summary>
    private LogReaderSQL m_reader;
    /// <summary>
    /// Set by ShowControl and cleared by HideControl. ResetData and AppendData only load rows while
    /// it is true, and ResumeControl only restarts the timer while it is true.
    /// </summary>
    private bool m_visible;
    /// <summary>
    /// Descriptors for the active page in display order, bound as the grid's data source. It is
    /// null until createData runs, and clearData sets it back to null.
    /// </summary>
    private ArrayList m_data;
    /// <summary>
    /// Page whose rows m_data holds. It is compared by reference with m_view.ActivePage to decide
    /// whether a full reload is needed instead of an append.
    /// </summary>
    private ILRPage m_activePage;
    /// <summary>
    /// Paged view over the reader's commands. Initialize builds it from a table view; if that did
    /// not happen, reloadData builds one over m_reader.Commands.
    /// </summary>
    private LogPagedViewT<LogCommand, LogLSN> m_view;
    /// <summary>
    /// Number of m_reader.Commands already fed into m_view. ShowControl compares it with the
    /// current count to decide whether to append new commands.
    /// </summary>
    private long m_logCount;
    /// <summary>
    /// Value of m_view.Count when rows were last shown. When m_view grows past it, appendData adds
    /// the new rows.
    /// </summary>
    private long m_viewCount;
    /// <summary>
    /// True while the banded record view is the grid's main view. It starts false, so the
    /// constructor's ViewRecords = true really performs the switch.
    /// </summary>
    private bool m_viewRecords;
    private string m_caption = string.Empty;
    /// <summary>
    /// The GUID suffix gives each instance a different mode name.
    /// </summary>
    private string m_modeName = "#VIEW" + Guid.NewGuid().ToString();
    /// <summary>
    /// Maps a column field name to the rectangle of the drop-down button drawn in that cell of the
    /// focused record-view row. m_gridViewR_CustomDrawCell fills it and m_grid_MouseDown hit-tests
    /// it.
    /// </summary>
    private Hashtable m_buttons = new Hashtable();
    /// <summary>
    /// Row handle that m_buttons describes, or -1 before any button is drawn. When painting reaches
    /// a different focused row, the map is cleared.
    /// </summary>
    private int m_buttonsRowHandle = -1;

    #region LogCommandDecriptor

    /// <summary>
    /// Row object for both views. It wraps one LogCommand, exposes the bound fields CommandType,
    /// Table, Date, Transaction and Checked, and resolves per-column old and new values on demand.
    /// </summary>
    private class LogCommandDecriptor
    {
      private LogCommand m_command;

      private bool m_checked = false;
      private bool m_isInFilter = false;
      /// <summary>
      /// Hit box of the check image, set each time the check cell is painted; m_grid_MouseDown
      /// toggles Checked only for clicks inside it. It stays Rectangle.Empty until the cell is
      /// first painted.
      /// </summary>
      private Rectangle m_checkRect = Rectangle.Empty;

      public LogCommandDecriptor(LogCommand command)
      {
        m_command = command;
      }

      public LogCommand Command
      {
        get { return m_command; }
      }

      public Rectangle CheckRectangle
      {
        get { return m_checkRect; }
        set { m_checkRect = value; }
      }
      public bool Checked
      {
        get { return m_checked; }
        set { m_checked = value; }
      }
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

      public string Transaction
      {
        get { return m_command.TransactionID.ToString(); }
      }

      /// <summary>
      /// Parses the command's log record into an ObjectInfo on every call, then looks up the column
      /// by name. Returns DBNull.Value when the parsed object has no such column. Returns
      /// DBUnknown.Value when parsing or lookup throws, including when obj stays null, so the
      /// painting and style handlers that call it never see an exception.
      /// </summary>
      public object GetOldValue(Quest.DatabaseReader.SqlServer.PL.ColumnInfo column)
      {
        try
        {
          Quest.LogReader.SqlServer.PL.ObjectInfo obj = null;
          LogRecord record = m_command.Record;
          record.Reader.ParseRecordData(ref record, ref obj);
          Quest.LogReader.SqlServer.PL.ColumnInfo col = obj.FindColumn(column.Name);
          if (col == null)
            return DBNull.Value;

          return col.OldValue;
        }
        catch
        {
          return DBUnknown.Value;
        }
      }

      /// <summary>
      /// Does the same parse and name lookup as GetOldValue but returns the column's NewValue, with
      /// the same DBNull.Value and DBUnknown.Value fallbacks.
      /// </summary>
      public object GetNewValue(Quest.DatabaseReader.SqlServer.PL.ColumnInfo column)
      {
        try
        {
          Quest.LogReader.SqlServer.PL.ObjectInfo obj = null;
          LogRecord record = m_command.Record;
          record.Reader.ParseRecordData(ref record, ref obj);
          Quest.LogReader.SqlServer.PL.ColumnInfo col = obj.FindColumn(column.Name);
          if (col == null)
            return DBNull.Value;

          return col.NewValue;
        }
        catch
        {
          return DBUnknown.Value;
        }
      }
    }
  
    #endregion

    public ModeLogTVControl()
    {
      this.InitializeComponent();

      ModeHelpPage = "";

      GridHelper.SetDefaultGridProperties(m_grid);

      // Adds one image item per LogCommandType and uses the enum value as both the item value and
      // the image index, so the Commands image list is indexed by command type.
      m_edtCommand.SmallImages = Settings.Images.Commands;
      foreach (LogCommandType cmd in (LogCommandType[])Enum.GetValues(typeof(LogCommandType)))
      {
        m_edtCommand.Items.Add(new ImageComboBoxItem(LogCommandName.GetCommandName(cmd), cmd, (int)cmd));
      }

      // A DateTime.MinValue date is treated as the editor's null date.
      m_edtDate.NullDate = DateTime.MinValue;

      // The navigator's page buttons and page selector page through m_view rather than the grid's
      // own rows. The editing buttons are hidden because every column is read-only.
      m_grid.EmbeddedNavigator.SelectPageClick += new EventHandler(m_grid_EmbeddedNavigator_SelectPageClick);
      m_grid.EmbeddedNavigator.ButtonClick += new NavigatorButtonClickEventHandler(m_grid_EmbeddedNavigator_ButtonClick);
      m_grid.EmbeddedNavigator.Buttons.Append.Enabled = false;
      m_grid.EmbeddedNavigator.Buttons.Append.Visible = false;
      m_grid.EmbeddedNavigator.Buttons.CancelEdit.Enabled = false;
      m_grid.EmbeddedNavigator.Buttons.CancelEdit.Visible = false;
      m_grid.EmbeddedNavigator.Buttons.Edit.Visible = false;
      m_grid.EmbeddedNavigator.Buttons.EndEdit.Visible = false;
      m_grid.EmbeddedNavigator.Buttons.Remove.Visible = false;

      m_gridViewR.OptionsView.ShowColumnHeaders = false;

      // The designer creates the timer enabled, so stop it here until ShowControl starts it.
      m_timerRecord.Stop();

      // Because m_viewRecords is still false, this actually swaps the main view to m_gridViewR and
      // sets the toggle button's caption.
      ViewRecords = true;
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing && components != null )
      {
        components.Dispose();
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
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModeLogTVControl));
      DevExpress.XtraGrid.GridLevelNode gridLevelNode1 = new DevExpress.XtraGrid.GridLevelNode();
      this.m_gridViewR = new Quest.LogReader.SqlServer.UI.Components.PagedAdvBandedGridView();
      this.m_bandCheck = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
      this.m_colRCheck = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
      this.m_chkCheked = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
      this.m_bandCommand = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
      this.m_colRCommand = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
      this.m_edtCommand = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
      this.m_colRDate = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
      this.m_edtDate = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
      this.m_bandVersion = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
      this.m_colROld = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
      this.m_colRNew = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
      this.m_colRTrans = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
      this.m_grid = new Quest.LogReader.SqlServer.UI.Components.PagedGridControl();
      this.m_gridViewC = new Quest.LogReader.SqlServer.UI.Components.PagedGridView();
      this.m_colCheck = new DevExpress.XtraGrid.Columns.GridColumn();
      this.m_colCommand = new DevExpress.XtraGrid.Columns.GridColumn();
      this.m_colTable = new DevExpress.XtraGrid.Columns.GridColumn();
      this.m_colDate = new DevExpress.XtraGrid.Columns.GridColumn();
      this.m_colTrans = new DevExpress.XtraGrid.Columns.GridColumn();
      this.m_colHost = new DevExpress.XtraGrid.Columns.GridColumn();
      this.m_colLogin = new DevExpress.XtraGrid.Columns.GridColumn();
      this.m_colApp = new DevExpress.XtraGrid.Columns.GridColumn();
      this.m_imagesCheck = new System.Windows.Forms.ImageList(this.components);
      this.m_edtValue = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
      this.m_pnlInfo = new System.Windows.Forms.Panel();
      this.m_ctrlRecord = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordLogTVControl();
      this.m_splitter = new System.Windows.Forms.Splitter();
      this.m_timerRecord = new System.Timers.Timer();
      this.m_popupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
      this.m_btnCheckSelected = new DevExpress.XtraBars.BarButtonItem();
      this.m_btnUncheckSelected = new DevExpress.XtraBars.BarButtonItem();
      this.m_btnCheckAll = new DevExpress.XtraBars.BarButtonItem();
      this.m_btnUncheckAll = new DevExpress.XtraBars.BarButtonItem();
      this.m_btnReconstruct = new DevExpress.XtraBars.BarButtonItem();
      this.m_btnReconstructAll = new DevExpress.XtraBars.BarButtonItem();
      this.m_btnFilterTransaction = new DevExpress.XtraBars.BarButtonItem();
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
      this.m_btnBlobView = new DevExpress.XtraBars.BarButtonItem();
      this.m_btnBlobSave = new DevExpress.XtraBars.BarButtonItem();
      this.m_popupEmpty = new DevExpress.XtraBars.PopupMenu(this.components);
      this.m_imagesNavigate = new System.Windows.Forms.ImageList(this.components);
      this.m_pnlTop = new System.Windows.Forms.Panel();
      this.m_btnChangeView = new Quest.LogReader.SqlServer.UI.Components.AdvancedButton();
      this.m_menuImage = new DevExpress.XtraBars.PopupMenu(this.components);
      this.m_imagesCell = new System.Windows.Forms.ImageList(this.components);
      this.m_dlgSave = new System.Windows.Forms.SaveFileDialog();
      ((System.ComponentModel.ISupportInitialize)(this.m_gridViewR)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_chkCheked)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_edtCommand)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_edtDate)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_edtDate.VistaTimeProperties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_grid)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_gridViewC)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_edtValue)).BeginInit();
      this.m_pnlInfo.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_timerRecord)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_popupMenu)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_toolsManager)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_popupEmpty)).BeginInit();
      this.m_pnlTop.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_menuImage)).BeginInit();
      this.SuspendLayout();
      // 
      // m_gridViewR
      // 
      this.m_gridViewR.Bands.AddRange(new DevExpress.XtraGrid.Views.BandedGrid.GridBand[] {
            this.m_bandCheck,
            this.m_bandCommand,
            this.m_bandVersion});
      this.m_gridViewR.Columns.AddRange(new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn[] {
            this.m_colRCheck,
            this.m_colRCommand,
            this.m_colRDate,
            this.m_colROld,
            this.m_colRNew,
            this.m_colRTrans});
      this.m_gridViewR.FixedLineWidth = 1;
      this.m_gridViewR.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
      this.m_gridViewR.GridControl = this.m_grid;
      this.m_gridViewR.Images = this.m_imagesCheck;
      this.m_gridViewR.Name = "m_gridViewR";
      this.m_gridViewR.OptionsBehavior.Editable = false;
      this.m_gridViewR.OptionsCustomization.ShowBandsInCustomizationForm = false;
      this.m_gridViewR.OptionsMenu.EnableColumnMenu = false;
      this.m_gridViewR.OptionsMenu.EnableFooterMenu = false;
      this.m_gridViewR.OptionsMenu.EnableGroupPanelMenu = false;
      this.m_gridViewR.OptionsPrint.PrintHeader = false;
      this.m_gridViewR.OptionsSelection.EnableAppearanceFocusedCell = false;
      this.m_gridViewR.OptionsSelection.EnableAppearanceHideSelection = false;
      this.m_gridViewR.OptionsSelection.MultiSelect = true;
      this.m_gridViewR.OptionsView.ShowGroupPanel = false;
      this.m_gridViewR.RowSeparatorHeight = 2;
      this.m_gridViewR.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.m_gridViewR_CustomDrawCell);
      this.m_gridViewR.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this.m_gridViewR_RowCellStyle);
      this.m_gridViewR.CustomUnboundColumnData += new DevExpress.XtraGrid.Views.Base.CustomColumnDataEventHandler(this.m_gridViewR_CustomUnboundColumnData);
      // 
      // m_bandCheck
      // 
      this.m_bandCheck.Columns.Add(this.m_colRCheck);
      resources.ApplyResources(this.m_bandCheck, "m_bandCheck");
      this.m_bandCheck.OptionsBand.AllowMove = false;
      this.m_bandCheck.OptionsBand.AllowSize = false;
      this.m_bandCheck.OptionsBand.FixedWidth = true;
      this.m_bandCheck.OptionsBand.ShowInCustomizationForm = false;
      // 
      // m_colRCheck
      // 
      this.m_colRCheck.ColumnEdit = this.m_chkCheked;
      this.m_colRCheck.FieldName = "Checked";
      resources.ApplyResources(this.m_colRCheck, "m_colRCheck");
      this.m_colRCheck.MinWidth = 16;
      this.m_colRCheck.Name = "m_colRCheck";
      this.m_colRCheck.OptionsColumn.AllowFocus = false;
      this.m_colRCheck.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
      this.m_colRCheck.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
      this.m_colRCheck.OptionsColumn.AllowMove = false;
      this.m_colRCheck.OptionsColumn.AllowSize = false;
      this.m_colRCheck.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
      this.m_colRCheck.OptionsColumn.FixedWidth = true;
      this.m_colRCheck.OptionsColumn.ReadOnly = true;
      this.m_colRCheck.OptionsColumn.ShowCaption = false;
      this.m_colRCheck.OptionsColumn.ShowInCustomizationForm = false;
      this.m_colRCheck.OptionsFilter.AllowAutoFilter = false;
      this.m_colRCheck.OptionsFilter.AllowFilter = false;
      this.m_colRCheck.RowCount = 2;
      // 
      // m_chkCheked
      // 
      resources.ApplyResources(this.m_chkCheked, "m_chkCheked");
      this.m_chkCheked.Name = "m_chkCheked";
      this.m_chkCheked.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Unchecked;
      // 
      // m_bandCommand
      // 
      resources.ApplyResources(this.m_bandCommand, "m_bandCommand");
      this.m_bandCommand.Columns.Add(this.m_colRCommand);
      this.m_bandCommand.Columns.Add(this.m_colRDate);
      this.m_bandCommand.OptionsBand.AllowMove = false;
      this.m_bandCommand.OptionsBand.AllowPress = false;
      // 
      // m_colRCommand
      // 
      resources.ApplyResources(this.m_colRCommand, "m_colRCommand");
      this.m_colRCommand.ColumnEdit = this.m_edtCommand;
      this.m_colRCommand.FieldName = "CommandType";
      this.m_colRCommand.Name = "m_colRCommand";
      this.m_colRCommand.OptionsColumn.AllowEdit = false;
      this.m_colRCommand.OptionsColumn.AllowMove = false;
      this.m_colRCommand.OptionsColumn.ReadOnly = true;
      // 
      // m_edtCommand
      // 
      resources.ApplyResources(this.m_edtCommand, "m_edtCommand");
      this.m_edtCommand.Name = "m_edtCommand";
      // 
      // m_colRDate
      // 
      resources.ApplyResources(this.m_colRDate, "m_colRDate");
      this.m_colRDate.ColumnEdit = this.m_edtDate;
      this.m_colRDate.DisplayFormat.FormatString = "G";
      this.m_colRDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
      this.m_colRDate.FieldName = "Date";
      this.m_colRDate.Name = "m_colRDate";
      this.m_colRDate.OptionsColumn.AllowEdit = false;
      this.m_colRDate.OptionsColumn.AllowMove = false;
      this.m_colRDate.OptionsColumn.ReadOnly = true;
      this.m_colRDate.RowIndex = 1;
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
      // m_bandVersion
      // 
      this.m_bandVersion.Columns.Add(this.m_colROld);
      this.m_bandVersion.Columns.Add(this.m_colRNew);
      resources.ApplyResources(this.m_bandVersion, "m_bandVersion");
      this.m_bandVersion.OptionsBand.AllowMove = false;
      this.m_bandVersion.OptionsBand.AllowPress = false;
      this.m_bandVersion.OptionsBand.AllowSize = false;
      this.m_bandVersion.OptionsBand.FixedWidth = true;
      this.m_bandVersion.OptionsBand.ShowCaption = false;
      // 
      // m_colROld
      // 
      this.m_colROld.AppearanceCell.BackColor = ((System.Drawing.Color)(resources.GetObject("m_colROld.AppearanceCell.BackColor")));
      this.m_colROld.AppearanceCell.Font = ((System.Drawing.Font)(resources.GetObject("m_colROld.AppearanceCell.Font")));
      this.m_colROld.AppearanceCell.Options.UseBackColor = true;
      this.m_colROld.AppearanceCell.Options.UseFont = true;
      resources.ApplyResources(this.m_colROld, "m_colROld");
      this.m_colROld.DisplayFormat.FormatString = "Old";
      this.m_colROld.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
      this.m_colROld.FieldName = "old";
      this.m_colROld.Name = "m_colROld";
      this.m_colROld.OptionsColumn.AllowEdit = false;
      this.m_colROld.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
      this.m_colROld.OptionsColumn.AllowIncrementalSearch = false;
      this.m_colROld.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
      this.m_colROld.OptionsColumn.AllowMove = false;
      this.m_colROld.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
      this.m_colROld.OptionsColumn.FixedWidth = true;
      this.m_colROld.OptionsColumn.ReadOnly = true;
      this.m_colROld.OptionsFilter.AllowAutoFilter = false;
      this.m_colROld.OptionsFilter.AllowFilter = false;
      this.m_colROld.UnboundType = DevExpress.Data.UnboundColumnType.String;
      // 
      // m_colRNew
      // 
      this.m_colRNew.AppearanceCell.BackColor = ((System.Drawing.Color)(resources.GetObject("m_colRNew.AppearanceCell.BackColor")));
      this.m_colRNew.AppearanceCell.Font = ((System.Drawing.Font)(resources.GetObject("m_colRNew.AppearanceCell.Font")));
      this.m_colRNew.AppearanceCell.Options.UseBackColor = true;
      this.m_colRNew.AppearanceCell.Options.UseFont = true;
      resources.ApplyResources(this.m_colRNew, "m_colRNew");
      this.m_colRNew.DisplayFormat.FormatString = "New";
      this.m_colRNew.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
      this.m_colRNew.FieldName = "new";
      this.m_colRNew.Name = "m_colRNew";
      this.m_colRNew.OptionsColumn.AllowEdit = false;
      this.m_colRNew.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
      this.m_colRNew.OptionsColumn.AllowIncrementalSearch = false;
      this.m_colRNew.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
      this.m_colRNew.OptionsColumn.AllowMove = false;
      this.m_colRNew.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
      this.m_colRNew.OptionsColumn.FixedWidth = true;
      this.m_colRNew.OptionsColumn.ReadOnly = true;
      this.m_colRNew.OptionsFilter.AllowAutoFilter = false;
      this.m_colRNew.OptionsFilter.AllowFilter = false;
      this.m_colRNew.RowIndex = 1;
      this.m_colRNew.UnboundType = DevExpress.Data.UnboundColumnType.String;
      // 
      // m_colRTrans
      // 
      resources.ApplyResources(this.m_colRTrans, "m_colRTrans");
      this.m_colRTrans.FieldName = "Transaction";
      this.m_colRTrans.Name = "m_colRTrans";
      this.m_colRTrans.OptionsColumn.AllowEdit = false;
      this.m_colRTrans.OptionsColumn.ReadOnly = true;
      // 
      // m_grid
      // 
      resources.ApplyResources(this.m_grid, "m_grid");
      gridLevelNode1.LevelTemplate = this.m_gridViewR;
      gridLevelNode1.RelationName = "Level1";
      this.m_grid.LevelTree.Nodes.AddRange(new DevExpress.XtraGrid.GridLevelNode[] {
            gridLevelNode1});
      this.m_grid.MainView = this.m_gridViewC;
      this.m_grid.Name = "m_grid";
      this.m_grid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.m_edtCommand,
            this.m_chkCheked,
            this.m_edtDate,
            this.m_edtValue});
      this.m_grid.UseEmbeddedNavigator = true;
      this.m_grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.m_gridViewC,
            this.m_gridViewR});
      this.m_grid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_grid_MouseDown);
      // 
      // m_gridViewC
      // 
      this.m_gridViewC.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.m_colCheck,
            this.m_colCommand,
            this.m_colTable,
            this.m_colDate,
            this.m_colTrans,
            this.m_colHost,
            this.m_colLogin,
            this.m_colApp});
      this.m_gridViewC.FixedLineWidth = 1;
      this.m_gridViewC.GridControl = this.m_grid;
      this.m_gridViewC.Images = this.m_imagesCheck;
      this.m_gridViewC.Name = "m_gridViewC";
      this.m_gridViewC.OptionsFilter.AllowFilterEditor = false;
      this.m_gridViewC.OptionsMenu.EnableColumnMenu = false;
      this.m_gridViewC.OptionsMenu.EnableFooterMenu = false;
      this.m_gridViewC.OptionsMenu.EnableGroupPanelMenu = false;
      this.m_gridViewC.OptionsSelection.MultiSelect = true;
      this.m_gridViewC.OptionsView.RowAutoHeight = true;
      this.m_gridViewC.OptionsView.ShowGroupedColumns = true;
      this.m_gridViewC.OptionsView.ShowGroupPanel = false;
      resources.ApplyResources(this.m_gridViewC, "m_gridViewC");
      this.m_gridViewC.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.m_gridView_CustomDrawCell);
      this.m_gridViewC.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this.m_gridView_RowCellStyle);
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
      // m_edtValue
      // 
      this.m_edtValue.AllowFocused = false;
      resources.ApplyResources(this.m_edtValue, "m_edtValue");
      this.m_edtValue.Name = "m_edtValue";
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
      this.m_timerRecord.Elapsed += new System.Timers.ElapsedEventHandler(this.m_timerRecord_Elapsed);
      // 
      // m_popupMenu
      // 
      this.m_popupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnCheckSelected),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnUncheckSelected),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnCheckAll),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnUncheckAll),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnReconstructAll, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnFilterTransaction, true),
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
      this.m_btnCheckSelected.CategoryGuid = new System.Guid("ef16c22a-08bf-434a-9017-74ec7a78456d");
      this.m_btnCheckSelected.Id = 14;
      this.m_btnCheckSelected.ImageIndex = 11;
      this.m_btnCheckSelected.Name = "m_btnCheckSelected";
      // 
      // m_btnUncheckSelected
      // 
      resources.ApplyResources(this.m_btnUncheckSelected, "m_btnUncheckSelected");
      this.m_btnUncheckSelected.CategoryGuid = new System.Guid("ef16c22a-08bf-434a-9017-74ec7a78456d");
      this.m_btnUncheckSelected.Id = 15;
      this.m_btnUncheckSelected.ImageIndex = 12;
      this.m_btnUncheckSelected.Name = "m_btnUncheckSelected";
      // 
      // m_btnCheckAll
      // 
      resources.ApplyResources(this.m_btnCheckAll, "m_btnCheckAll");
      this.m_btnCheckAll.CategoryGuid = new System.Guid("ef16c22a-08bf-434a-9017-74ec7a78456d");
      this.m_btnCheckAll.Id = 16;
      this.m_btnCheckAll.ImageIndex = 13;
      this.m_btnCheckAll.Name = "m_btnCheckAll";
      // 
      // m_btnUncheckAll
      // 
      resources.ApplyResources(this.m_btnUncheckAll, "m_btnUncheckAll");
      this.m_btnUncheckAll.CategoryGuid = new System.Guid("ef16c22a-08bf-434a-9017-74ec7a78456d");
      this.m_btnUncheckAll.Id = 17;
      this.m_btnUncheckAll.ImageIndex = 14;
      this.m_btnUncheckAll.Name = "m_btnUncheckAll";
      // 
      // m_btnReconstruct
      // 
      resources.ApplyResources(this.m_btnReconstruct, "m_btnReconstruct");
      this.m_btnReconstruct.CategoryGuid = new System.Guid("ef16c22a-08bf-434a-9017-74ec7a78456d");
      this.m_btnReconstruct.Id = 2;
      this.m_btnReconstruct.ImageIndex = 2;
      this.m_btnReconstruct.Name = "m_btnReconstruct";
      // 
      // m_btnReconstructAll
      // 
      resources.ApplyResources(this.m_btnReconstructAll, "m_btnReconstructAll");
      this.m_btnReconstructAll.CategoryGuid = new System.Guid("ef16c22a-08bf-434a-9017-74ec7a78456d");
      this.m_btnReconstructAll.Id = 7;
      this.m_btnReconstructAll.ImageIndex = 2;
      this.m_btnReconstructAll.Name = "m_btnReconstructAll";
      // 
      // m_btnFilterTransaction
      // 
      resources.ApplyResources(this.m_btnFilterTransaction, "m_btnFilterTransaction");
      this.m_btnFilterTransaction.CategoryGuid = new System.Guid("ef16c22a-08bf-434a-9017-74ec7a78456d");
      this.m_btnFilterTransaction.Id = 3;
      this.m_btnFilterTransaction.ImageIndex = 5;
      this.m_btnFilterTransaction.Name = "m_btnFilterTransaction";
      // 
      // m_btnFindInFullLog
      // 
      resources.ApplyResources(this.m_btnFindInFullLog, "m_btnFindInFullLog");
      this.m_btnFindInFullLog.CategoryGuid = new System.Guid("ef16c22a-08bf-434a-9017-74ec7a78456d");
      this.m_btnFindInFullLog.Id = 5;
      this.m_btnFindInFullLog.ImageIndex = 4;
      this.m_btnFindInFullLog.Name = "m_btnFindInFullLog";
      // 
      // m_btnShowFilter
      // 
      resources.ApplyResources(this.m_btnShowFilter, "m_btnShowFilter");
      this.m_btnShowFilter.CategoryGuid = new System.Guid("ef16c22a-08bf-434a-9017-74ec7a78456d");
      this.m_btnShowFilter.Id = 8;
      this.m_btnShowFilter.ImageIndex = 6;
      this.m_btnShowFilter.Name = "m_btnShowFilter";
      // 
      // m_btnRollbackTrans
      // 
      resources.ApplyResources(this.m_btnRollbackTrans, "m_btnRollbackTrans");
      this.m_btnRollbackTrans.CategoryGuid = new System.Guid("ef16c22a-08bf-434a-9017-74ec7a78456d");
      this.m_btnRollbackTrans.Id = 11;
      this.m_btnRollbackTrans.ImageIndex = 7;
      this.m_btnRollbackTrans.Name = "m_btnRollbackTrans";
      // 
      // m_btnUndoRedo
      // 
      resources.ApplyResources(this.m_btnUndoRedo, "m_btnUndoRedo");
      this.m_btnUndoRedo.CategoryGuid = new System.Guid("ef16c22a-08bf-434a-9017-74ec7a78456d");
      this.m_btnUndoRedo.Id = 10;
      this.m_btnUndoRedo.ImageIndex = 7;
      this.m_btnUndoRedo.Name = "m_btnUndoRedo";
      // 
      // m_toolsManager
      // 
      this.m_toolsManager.Categories.AddRange(new DevExpress.XtraBars.BarManagerCategory[] {
            ((DevExpress.XtraBars.BarManagerCategory)(resources.GetObject("m_toolsManager.Categories"))),
            ((DevExpress.XtraBars.BarManagerCategory)(resources.GetObject("m_toolsManager.Categories1")))});
      this.m_toolsManager.DockControls.Add(this.barDockControlTop);
      this.m_toolsManager.DockControls.Add(this.barDockControlBottom);
      this.m_toolsManager.DockControls.Add(this.barDockControlLeft);
      this.m_toolsManager.DockControls.Add(this.barDockControlRight);
      this.m_toolsManager.Form = this;
      this.m_toolsManager.Images = this.m_toolsImages;
      this.m_toolsManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.m_btnReconstruct,
            this.m_btnReconstructAll,
            this.m_btnFilterTransaction,
            this.m_btnFindInFullLog,
            this.m_btnShowFilter,
            this.m_btnUndoRedo,
            this.m_btnRollbackTrans,
            this.m_btnBlobView,
            this.m_btnBlobSave,
            this.m_btnCheckSelected,
            this.m_btnUncheckSelected,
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
      this.m_toolsImages.Images.SetKeyName(7, "");
      this.m_toolsImages.Images.SetKeyName(8, "");
      this.m_toolsImages.Images.SetKeyName(9, "save.ico");
      this.m_toolsImages.Images.SetKeyName(10, "full_view2.bmp");
      this.m_toolsImages.Images.SetKeyName(11, "check.bmp");
      this.m_toolsImages.Images.SetKeyName(12, "uncheck.bmp");
      this.m_toolsImages.Images.SetKeyName(13, "checkAll.bmp");
      this.m_toolsImages.Images.SetKeyName(14, "uncheckAll.bmp");
      // 
      // m_btnBlobView
      // 
      resources.ApplyResources(this.m_btnBlobView, "m_btnBlobView");
      this.m_btnBlobView.CategoryGuid = new System.Guid("7d0a944a-10f3-497e-bb66-d9c71c193ba2");
      this.m_btnBlobView.Id = 12;
      this.m_btnBlobView.ImageIndex = 10;
      this.m_btnBlobView.Name = "m_btnBlobView";
      this.m_btnBlobView.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.m_btnBlobView_ItemClick);
      // 
      // m_btnBlobSave
      // 
      resources.ApplyResources(this.m_btnBlobSave, "m_btnBlobSave");
      this.m_btnBlobSave.CategoryGuid = new System.Guid("7d0a944a-10f3-497e-bb66-d9c71c193ba2");
      this.m_btnBlobSave.Id = 13;
      this.m_btnBlobSave.ImageIndex = 9;
      this.m_btnBlobSave.Name = "m_btnBlobSave";
      this.m_btnBlobSave.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.m_btnBlobSave_ItemClick);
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
      // m_pnlTop
      // 
      this.m_pnlTop.BackColor = System.Drawing.SystemColors.Window;
      this.m_pnlTop.Controls.Add(this.m_btnChangeView);
      resources.ApplyResources(this.m_pnlTop, "m_pnlTop");
      this.m_pnlTop.Name = "m_pnlTop";
      // 
      // m_btnChangeView
      // 
      resources.ApplyResources(this.m_btnChangeView, "m_btnChangeView");
      this.m_btnChangeView.Name = "m_btnChangeView";
      this.m_btnChangeView.UseVisualStyleBackColor = true;
      this.m_btnChangeView.Click += new System.EventHandler(this.m_btnChangeView_Click);
      // 
      // m_menuImage
      // 
      this.m_menuImage.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnBlobView),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnBlobSave)});
      this.m_menuImage.Manager = this.m_toolsManager;
      this.m_menuImage.Name = "m_menuImage";
      // 
      // m_imagesCell
      // 
      this.m_imagesCell.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesCell.ImageStream")));
      this.m_imagesCell.TransparentColor = System.Drawing.Color.Teal;
      this.m_imagesCell.Images.SetKeyName(0, "DropDown.bmp");
      // 
      // m_dlgSave
      // 
      resources.ApplyResources(this.m_dlgSave, "m_dlgSave");
      // 
      // ModeLogTVControl
      // 
      this.Controls.Add(this.m_grid);
      this.Controls.Add(this.m_pnlTop);
      this.Controls.Add(this.m_splitter);
      this.Controls.Add(this.m_pnlInfo);
      this.Controls.Add(this.barDockControlLeft);
      this.Controls.Add(this.barDockControlRight);
      this.Controls.Add(this.barDockControlBottom);
      this.Controls.Add(this.barDockControlTop);
      this.Name = "ModeLogTVControl";
      resources.ApplyResources(this, "$this");
      this.Resize += new System.EventHandler(this.ViewLogControl_Resize);
      ((System.ComponentModel.ISupportInitialize)(this.m_gridViewR)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_chkCheked)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_edtCommand)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_edtDate.VistaTimeProperties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_edtDate)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_grid)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_gridViewC)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_edtValue)).EndInit();
      this.m_pnlInfo.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.m_timerRecord)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_popupMenu)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_toolsManager)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_popupEmpty)).EndInit();
      this.m_pnlTop.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.m_menuImage)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion

    #region Public properties

    public LogRecord ActiveRecord
    {
      get
      {
        // Record of the focused row's command, or null when no data is loaded or no data row is
        // focused.
        return getActiveRecord();
      }
    }

    public bool ViewRecords
    {
      get
      {
        return m_viewRecords;
      }
      set
      {
        if (m_viewRecords != value)
        {
          // Capture the focused record before swapping views, because each view keeps its own
          // focused row handle; SetActiveRecord then refocuses the record in the new view.
          LogRecord record = this.ActiveRecord;

          m_viewRecords = value;
          if (value)
          {
            m_grid.MainView = m_gridViewR;
          }
          else
          {
            m_grid.MainView = m_gridViewC;
          }
          if (record != null)
          {
            this.SetActiveRecord(record);
          }

          // The caption names the other view, the one a click on the button will switch to.
          if (m_viewRecords)
            m_btnChangeView.Text = Settings.GetString("Action_ViewAsCommandList");
          else
            m_btnChangeView.Text = Settings.GetString("Action_ViewAsRecordList");
        }
      }
    }
    #endregion

    #region Public methods

    public void Initialize(LogPagedViewT<LogCommand, LogLSN> view)
    {
      // Only a TableFilter view gets its own LogPagedViewT and the per-column bands. For any other
      // filter the caption is "View", m_view stays null, and reloadData later builds a view over
      // all commands.
      TableFilter tblFilter = view.Filter as TableFilter;
      if (tblFilter == null)
      {
        m_caption = "View";
        return;
      }
      m_caption = Settings.GetString("Page_TableView", tblFilter.Table.FullName);
      // Later paging and filtering act on this new view built from the passed one.
      m_view = new LogPagedViewT<LogCommand, LogLSN>(view);

      // One band per non-computed table column; computed columns get no band.
      foreach (ColumnInfo column in tblFilter.Table.Columns)
      {
        if (column.IsComputed)
          continue;
        initializeBand(column);
      }
      m_bandCommand.Width = 120;
      m_colRCommand.Width = 120;
      m_colRDate.Width = 120;
    }

    public LogRecord[] GetCheckedRecords()
    {
      // Collects records of checked rows that pass the active view's filter, in display order.
      ArrayList cmds = new ArrayList();
      if (m_data != null)
      {
        foreach (LogCommandDecriptor cmd in this.enumVisibleRows())
        {
          if (cmd.Checked)
            cmds.Add(cmd.Command.Record);
        }
      }
      // If nothing is checked, fall back to the focused record. The array is empty only when no
      // row is focused either.
      if (cmds.Count == 0)
      {
        LogRecord record = getActiveRecord();
        if (record != null)
          cmds.Add(record);
      }
      return (LogRecord[])cmds.ToArray(typeof(LogRecord));
    }

    /// <summary>
    /// Unlike GetCheckedRecords, this has no fallback to the focused row. A row counts only if it
    /// is checked, its command is DML, and its record reports CanReconstruct. For example, three
    /// checked rows where one is DDL and one is in another state yield one record.
    /// </summary>
    public LogRecord[] GetRecordsToReconstruct()
    {
      ArrayList records = new ArrayList();
      for (int i = 0, count = activeView.DataRowCount; i < count; i++)
      {
        LogCommandDecriptor descriptor = activeView.GetRow(i) as LogCommandDecriptor;
        if (descriptor != null && descriptor.Checked && descriptor.Command.IsDML && descriptor.Command.Record.ReconstructState == ReconstructState.CanReconstruct)
          records.Add(descriptor.Command.Record);
      }
      return (LogRecord[])records.ToArray(typeof(LogRecord));
    }

    /// <summary>
    /// Same test as GetRecordsToReconstruct, but stops at the first match. ValidateAction uses it
    /// to enable the reconstruct-all action.
    /// </summary>
    public bool HasRecordsToReconstruct()
    {
      for (int i = 0, count = activeView.DataRowCount; i < count; i++)
      {
        LogCommandDecriptor descriptor = activeView.GetRow(i) as LogCommandDecriptor;
        if (descriptor != null && descriptor.Checked && descriptor.Command.IsDML && descriptor.Command.Record.ReconstructState == ReconstructState.CanReconstruct)
          return true;
      }
      return false;
    }
    #endregion

    #region Private métodos
    /// <summary>
    /// Adds a band to m_gridViewR named after the table column, holding two stacked unbound
    /// columns: the old value in row 0 and the new value in row 1. This mirrors how m_bandVersion
    /// stacks the Old and New labels.
    /// </summary>
    private void initializeBand(ColumnInfo  column)
    {
      GridBand band = new GridBand();
      band.Caption = column.Name;
      band.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
      band.AppearanceHeader.TextOptions.VAlignment = VertAlignment.Center;
      band.AppearanceHeader.Options.UseTextOptions = true;

      var colold = initializeColumn(column, "old");
      colold.RowIndex = 0;
      m_gridViewR.Columns.Add(colold);
      band.Columns.Add(colold);

      var colnew = initializeColumn(column, "new");
      colnew.RowIndex = 1;
      m_gridViewR.Columns.Add(colnew);
      band.Columns.Add(colnew);

      m_gridViewR.Bands.Add(band);

      band.Width = 120;
      colold.Width = 120;
      colnew.Width = 120;
    }

    /// <summary>
    /// The ColumnInfo is stored in Tag, and the field name is the prefix plus "." plus the column
    /// name, for example "old.Price". The style, paint, popup and unbound-data handlers recognise
    /// table columns by that Tag and choose the old or new value by the "old." or "new." prefix.
    /// </summary>
    private BandedGridColumn initializeColumn(ColumnInfo  column, string prefix)
    {
      return new BandedGridColumn()
        {
          Caption = column.Name + " (" + prefix + ")",
          AppearanceHeader = {TextOptions = { HAlignment = DevExpress.Utils.HorzAlignment.Center }, Options = { UseTextOptions = true }},
          Tag = column,
          FieldName = prefix + "." + column.Name,
          Visible = true,
          UnboundType = DevExpress.Data.UnboundColumnType.Object,
          ColumnEdit = m_edtValue
        };
    }

    private GridView activeView
    {
      // Whichever of m_gridViewC and m_gridViewR is currently the grid's main view, cast to
      // GridView.
      get
      {
        return (GridView)m_grid.MainView;
      }
    }

    /// <summary>
    /// Unbinds and drops m_data and zeroes the counters, but leaves m_view and its active page
    /// alone. It also runs inside the catch blocks of reloadData and appendData, and any exception
    /// it raises itself is ignored.
    /// </summary>
    private void clearData()
    {
      if (m_grid == null || m_gridViewC == null)
        return;

      showLoading(false);
      try 
      {
        m_activePage = null;
        // Bring the navigator's page count and index back in line with m_view.
        if (m_grid.EmbeddedNavigator != null)
          this.setNavigatorPaging();
        m_gridViewC.CloseEditor();
        m_gridViewR.CloseEditor();
        if (m_data != null)
        {
          m_grid.DataSource = null;
          m_data = null;
          m_logCount = 0;
          m_viewCount = 0;

          // Reset the check-column header images together with the data.
          m_colCheck.ImageIndex = 2;
          m_colRCheck.ImageIndex = 2;
        }
        m_ctrlRecord.LogRecord = null;
      }
      catch { }
    }

    /// <summary>
    /// Rebuilds m_data for the active page from scratch and shows the wait indicator while loading.
    /// Any exception clears the grid again before being passed to showError.
    /// </summary>
    private void reloadData()
    {

      clearData();
      if (m_reader == null)
        return;

      showLoading(true);
      try 
      {
        this.createData();

        // Without a view, build one over all reader commands and apply the detail panel's filter,
        // which also selects the last page.
        if (m_view == null)
        {
          m_view = new LogPagedViewT<LogCommand, LogLSN>(m_reader.Commands);
          this.applyFilter();
        }
        else
        {
          // m_activePage must be set before appendRecords, which reads its FirstIndex and
          // RecordCount.
          m_activePage = m_view.ActivePage;
          setNavigatorPaging();
          appendRecords(m_activePage.StartIndex);
        }
      }
      catch (Exception x)
      {
        clearData();
        showError(x.Message);
      }
      showLoading(false);
    }

    /// <summary>
    /// Feeds reader commands from startIndex to the end into m_view. The new rows are shown, and
    /// the detail reader and actions refreshed, only when m_view.Count then differs from
    /// m_viewCount. For example, with m_viewCount at 40 and a view count of 43 afterwards,
    /// appendData(40) runs.
    /// </summary>
    private void appendCommands(long startIndex)
    {
      for (long i = startIndex; i < m_reader.Commands.Count; i++)
      {
        m_view.Add(m_reader.Commands[i]);
      }

      if (m_viewCount != m_view.Count)
      {
        appendData(m_viewCount);
        m_ctrlRecord.UpdateReader();
        this.invalidateActions();
      }
    }

    private void appendData(long startRecord)
    {
      // If paging now points at a different page object, the rows in m_data are stale, so do a
      // full reload instead of appending.
      if (!object.ReferenceEquals(m_activePage, m_view.ActivePage))
      {
        reloadData();
        return;
      }
      setNavigatorPaging();
      // Append only when startRecord falls on the active page, that is StartIndex <= startRecord <
      // StartIndex + RecordCount. For a page starting at 200 with 100 records, startRecord 250
      // appends rows, while 300 only updates the navigator.
      if (startRecord >= m_activePage.StartIndex && startRecord < m_activePage.StartIndex + m_activePage.RecordCount)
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
    /// Adds descriptors for the page rows not yet in m_data, continuing from m_data.Count up to the
    /// page's RecordCount and reading view index FirstIndex + r. For example, with FirstIndex 200,
    /// RecordCount 100 and 60 descriptors already held, it reads m_view[260] through m_view[299].
    /// </summary>
    private void appendRecords(long startRecord)
    {
      if (m_reader == null)
        return;

      int startIndex = m_data.Count;
      bool appended = false;
      for (long i = m_activePage.FirstIndex, r = startIndex; r < m_activePage.RecordCount; r++)
      {
        LogCommand cmd = m_view[i + r];

        LogCommandDecriptor descriptor = new LogCommandDecriptor(cmd);
        m_data.Add(descriptor);

        appended = true;
      }

      if (appended)
      {
        // The first fill binds the list, and assigning null first makes the grid rebind. Later
        // appends only refresh the existing binding.
        if (startIndex == 0)
        {
          m_grid.DataSource = null;
          m_grid.DataSource = m_data;
        }
        else
        {
          m_grid.RefreshDataSource();
        }
      }
      // Keep the detail panel on the focused row's record after rows are added.
      if (this.getActiveRecord() != m_ctrlRecord.LogRecord)
        m_ctrlRecord.LogRecord = this.getActiveRecord();
      // Record how far the reader and the view have been consumed, for the change checks in
      // ShowControl.
      m_logCount = m_reader.Commands.Count;
      m_viewCount = m_view.Count;
    }

    /// <summary>
    /// The grid's PageIndex is 1-based while m_view.ActivePageIndex is 0-based; for example, active
    /// page 0 of 5 shows as page 1 of 5. Without a view, both grid views show a single page.
    /// </summary>
    private void setNavigatorPaging()
    {
      if (m_view == null)
      {
        m_gridViewC.PageCount = 1;
        m_gridViewR.PageCount = 1;
        m_gridViewC.PageIndex = 1;
        m_gridViewR.PageIndex = 1;
      }
      else
      {
        m_gridViewC.PageCount = m_view.PageCount;
        m_gridViewR.PageCount = m_view.PageCount;
        m_gridViewC.PageIndex = m_view.ActivePageIndex + 1;
        m_gridViewR.PageIndex = m_view.ActivePageIndex + 1;
      }
    }

    private void createData()
    {
      m_data = new ArrayList();
    }

    private void showLoading(bool show)
    {
      if (show)
        WaitControl.ShowWait(m_grid);
      else
        WaitControl.HideWait(m_grid);
    }

    private void showError(string error)
    {
    }

    private LogRecord getActiveRecord()
    {
      LogCommand cmd = this.getActiveCommand();
      if (cmd != null)
        return cmd.Record;
      return null;
    }

    private LogCommand getActiveCommand()
    {
      LogCommandDecriptor descriptor = this.getActiveDescriptor();
      if (descriptor != null)
        return descriptor.Command;

      return null;
    }

    /// <summary>
    /// Returns null when no data is loaded or the focused handle is negative, which happens when
    /// nothing is focused or a group row is focused.
    /// </summary>
    private LogCommandDecriptor getActiveDescriptor()
    {

      if (m_data == null)
        return null;

      int handle = activeView.FocusedRowHandle;
      if (handle < 0)
        return null;

      return activeView.GetRow(handle) as LogCommandDecriptor;
    }

    /// <summary>
    /// True only when at least one data row exists and every data row is checked. An empty view
    /// gives false.
    /// </summary>
    private bool calcCheckAll()
    {
      int n = 0;
      foreach (LogCommandDecriptor cmd in this.enumVisibleRows())
      {
        n++;
        if (!cmd.Checked)
          return false;
      }
      return n > 0;
    }

    /// <summary>
    /// Acts only on rows that pass the active view's filter; filtered-out descriptors keep their
    /// state. The view is invalidated so the check images repaint.
    /// </summary>
    private void checkAllRows(bool check)
    {
      if (m_data != null)
      {
        foreach (LogCommandDecriptor cmd in this.enumVisibleRows())
        {
          cmd.Checked = check;
        }
        activeView.Invalidate();
      }
    }

    /// <summary>
    /// Yields the active view's data rows 0 to DataRowCount - 1, which are the filtered rows in
    /// display order regardless of grouping. The direct cast throws if a row is not a descriptor.
    /// </summary>
    private IEnumerable<LogCommandDecriptor> enumVisibleRows()
    {
      for (int i = 0, rowCount = activeView.DataRowCount; i < rowCount; i++)
      {
        yield return (LogCommandDecriptor)activeView.GetRow(i);
      }
    }

    /// <summary>
    /// Sets every selected data row and repaints each row it changes. Selected group rows are not
    /// descriptors and are skipped.
    /// </summary>
    private void checkSelectedRows(bool check)
    {
      if (activeView.SelectedRowsCount > 0)
      {
        int[] rows = activeView.GetSelectedRows();
        foreach (int row in rows)
        {
          LogCommandDecriptor descriptor = activeView.GetRow(row) as LogCommandDecriptor;
          if (descriptor != null)
          {
            descriptor.Checked = check;
            activeView.InvalidateRow(row);
          }
        }
      }
    }

    /// <summary>
    /// Recomputes the enabled state of most menu items from the focus and selection, then raises
    /// ActionsChanged so the host can update its own commands.
    /// </summary>
    private void invalidateActions()
    {
      bool hasMultisel = activeView.SelectedRowsCount > 1;

      LogCommand cmd = this.getActiveCommand();
      if (cmd == null)
      {
        m_btnFilterTransaction.Enabled = false;
        m_btnFindInFullLog.Enabled = false;
        m_btnRollbackTrans.Enabled = false;
      }
      else
      {
        // Transaction filter and rollback need exactly one focused command. Find-in-full-log
        // additionally needs a modes container to switch to.
        m_btnFilterTransaction.Enabled = !hasMultisel;
        m_btnRollbackTrans.Enabled = !hasMultisel;
        m_btnFindInFullLog.Enabled = !hasMultisel && this.ModesContainer != null;
      }
      m_btnReconstructAll.Enabled = this.ValidateAction(ActionCode.ReconstructAll);

      bool sel = activeView.SelectedRowsCount > 0;
      m_btnCheckSelected.Enabled = sel;
      m_btnUncheckSelected.Enabled = sel;

      bool hasrows = activeView.DataRowCount > 0;
      m_btnCheckAll.Enabled = hasrows;
      m_btnUncheckAll.Enabled = hasrows;

      // The menu check mark mirrors the record control's filter visibility.
      m_btnShowFilter.Checked = this.ShowFilter;

      this.OnActionsChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Applies the detail panel's filter to m_view and makes the last page active, keeping the main
    /// container suspended throughout. Returns false if filtering threw (the error is logged and
    /// shown) or was cancelled, and true otherwise.
    /// </summary>
    private bool applyFilter()
    {
      if (this.MainContainer != null)
        this.MainContainer.SuspendControl();
      try 
      {
        LogFilterRecord filter = m_ctrlRecord.GetFilter();
        // A missing or clear filter is applied inline, with no progress dialog.
        if (filter == null || filter.IsClear)
        {
          m_view.SetFilter(filter, null);
          m_view.ActivePageIndex = m_view.PageCount - 1;
          return true;
        }
        else
        {
          using (ProgressDialog dlg = new ProgressDialog())
          {
            dlg.Text = Settings.GetString("Info_Filtering");
            Exception thr = null;
            bool canceled = false;
            // A real filter runs on a thread-pool thread while the modal dialog blocks the UI. The
            // worker closes the dialog in its finally block so that ShowDialog always returns. thr
            // and canceled are written before CloseDialog and read only after ShowDialog returns.
            ThreadPool.QueueUserWorkItem(
              delegate(object state)
              {
                try
                {
                  try
                  {
                    m_view.SetFilter(filter, dlg);
                    m_view.ActivePageIndex = m_view.PageCount - 1;
                  }
                  catch (Exception x)
                  {
                    thr = x;
                  }
                  finally
                  {
                    canceled = dlg.IsCanceled;
                    dlg.CloseDialog();
                  }
                }
                catch (Exception x)
                {
                  thr = x;
                }
              }
            );
            dlg.ShowDialog(this);

            if (thr != null)
            {
              Settings.WriteLog(thr, false);
              MessageBoxAdv.ShowError(this, thr.Message);
              return false;
            }

            if (canceled)
              return false;
          }
        }
        return true;
      }
      finally
      {
        if (this.MainContainer != null)
          this.MainContainer.ResumeControl();
      }
    }


    private LogCommand findCommand(LogRecord record)
    {

      // Maps a log record to its command through the reader's key index. Returns null when the
      // index is out of range, or when the command at that index does not carry the record's
      // CurrentKey, meaning the record has no command.
      long index = m_reader.Commands.FindKeyIndex(record.CurrentKey);
      if (index < 0 || index >= m_reader.Commands.Count)
        return null;

      LogCommand cmd = m_reader.Commands[index];
      if (cmd.CurrentKey != record.CurrentKey)
        return null;

      return cmd;
    }


    /// <summary>
    /// Returns the blob menu only for a table-column cell whose old or new value is a BlobPointer.
    /// Returns null for any other cell, including the fixed columns, which have no ColumnInfo tag.
    /// </summary>
    private PopupMenu getCellPopup(GridColumn column, int rowHandle)
    {
      LogCommandDecriptor descriptor = activeView.GetRow(rowHandle) as LogCommandDecriptor;
      if (descriptor == null)
        return null;
      if (column.Tag is ColumnInfo)
      {
        object data = null;
        if (column.FieldName.StartsWith("old."))
          data = descriptor.GetOldValue(column.Tag as ColumnInfo);
        else if (column.FieldName.StartsWith("new."))
          data = descriptor.GetNewValue(column.Tag as ColumnInfo);
        if (data is BlobPointer)
          return m_menuImage;
      }
      return null;
    }

    #endregion

    #region IModeHandler Members

    public override string ModeName
    {
      get
      {
        return m_modeName;
      }
    }

    public override string ModeCaption
    {
      get
      {
        return m_caption;
      }
    }

		/// <summary>
		/// Caption with the reader's database name on a second line when a reader is set; otherwise
		/// the base title.
		/// </summary>
		public override string ReportTitle
		{
			get
			{
        if (m_reader != null)
          return this.ModeCaption + Environment.NewLine + m_reader.Database;
				return base.ReportTitle;
			}
		}


    public override int ModeImageIndex
    {
      get
      {
        return 4;
      }
    }

    public override bool ConnectionNeed
    {
      get
      {
        return true;
      }
    }

    public override bool HasFilter
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// The filter area belongs to the record control. Setting this also refreshes the menu check
    /// mark through invalidateActions.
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
        this.invalidateActions();
      }
    }

    public override bool HasGrouping
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Applied to both views so the setting survives a ViewRecords switch. Turning it off also
    /// removes any grouping already in place.
    /// </summary>
    public override bool ShowGrouping
    {
      get
      {
        return m_gridViewC.OptionsView.ShowGroupPanel;
      }
      set
      {
        m_gridViewC.OptionsView.ShowGroupPanel = value; 
        m_gridViewC.OptionsCustomization.AllowGroup = value; 
        m_gridViewR.OptionsView.ShowGroupPanel = value; 
        m_gridViewR.OptionsCustomization.AllowGroup = value; 
        if (!value)
        {
          m_gridViewC.ClearGrouping();
          m_gridViewR.ClearGrouping();
        }

        this.invalidateActions();
      }
    }

    /// <summary>
    /// On becoming visible, brings the grid up to date with the lightest step that fits. It does a
    /// full ResetData when nothing is loaded, reloadData when the active page object changed,
    /// appendCommands when the reader has new commands, and appendData when only the view grew. It
    /// then refreshes actions and starts the detail timer.
    /// </summary>
    public override void ShowControl()
    {
			if (ModesContainer != null)
				ModesContainer.Refresh();
			else
				this.Refresh();

      m_visible = true;
      if (m_reader != null && m_reader.Records != null)
      {
        if (m_data == null || m_view == null)
        {
          this.ResetData(m_reader, ResetDataReason.Refresh);
        }
        else if (!object.ReferenceEquals(m_activePage, m_view.ActivePage))
        {
          this.reloadData();
          m_ctrlRecord.UpdateReader();
        }
        else if (m_logCount != m_reader.Commands.Count)
        {
          this.appendCommands(m_logCount);
        }
        else if (m_view.Count != m_viewCount)
        {
          this.appendData(m_viewCount);
          m_ctrlRecord.UpdateReader();
        }
      }
      this.invalidateActions();
      m_timerRecord.Start();
    }

    /// <summary>
    /// Stops the detail timer and hides any wait indicator. It always allows hiding.
    /// </summary>
    public override bool HideControl()
    {
      m_visible = false;
      m_timerRecord.Stop();
      showLoading(false);

      return true;
    }

    public override void ResetData(LogReaderSQL reader, ResetDataReason reason)
    {
      m_reader = reader;

      // Dispose clears and releases m_view and returns without touching the grid or the record
      // control.
      if (reason == ResetDataReason.Dispose)
      {
        if (m_view != null)
        {
          m_view.Clear();
          m_view = null;
        }
        return;
      }

      this.clearData();
      // A Refresh keeps the user's column filters and filter panel state; every other reason
      // clears them.
      if (reason != ResetDataReason.Refresh)
      {
        m_gridViewC.ClearColumnsFilter();
        m_gridViewR.ClearColumnsFilter();
        this.ShowFilter = false;
      }
      // The record control is detached first and given the reader again only after the data has
      // loaded. When hidden, loading is deferred to ShowControl, which calls this method again
      // with Refresh.
      m_ctrlRecord.ResetReader(null, reason);

      if (m_visible)
      {
        this.Refresh();
        if (m_reader != null)
        {
          // Filter before reloading so that the page loaded is the last page of the filtered view.
          this.applyFilter();
          m_view.ActivePageIndex = m_view.PageCount - 1;
        }
        this.reloadData();
        m_ctrlRecord.ResetReader(m_reader, reason);
        m_timerRecord.Start();
      }
      this.invalidateActions();
    }

    /// <summary>
    /// Called with the index of the first new log record. It scans forward for the first DML or DDL
    /// record that has a command, then appends commands from that command's index. One call is
    /// enough, because appendCommands reads to the end of m_reader.Commands.
    /// </summary>
    public override void AppendData(long startIndex)
    {
      if (m_visible && m_view != null)
      {
        for (long i = startIndex; i < m_reader.Records.Count; i++)
        {
          LogRecord record = m_reader.Records[i];
          if (record.IsDDL || record.IsDML)
          {
            LogCommand command = findCommand(record);
            if (command != null)
            {
              this.appendCommands(command.Index);
              break;
            }
          }
        }
      }
    }

    public override void SuspendControl()
    {
      m_timerRecord.Stop();
    }

    /// <summary>
    /// Restarts the timer only while the control is shown, so a suspend and resume while hidden
    /// does not start polling.
    /// </summary>
    public override void ResumeControl()
    {
      if (m_visible)
        m_timerRecord.Start();
    }

    /// <summary>
    /// Focuses the row of a record's command. If the command's view position is outside the active
    /// page, it first moves to that command's page and reloads. Returns false when there is no
    /// view, the record has no command, the command is not in the view, or no data row of the
    /// active view carries the command's index, for example when a column filter hides it.
    /// </summary>
    public override bool SetActiveRecord(LogRecord record)
    {

      if (m_view == null)
        return false;

      LogCommand command = findCommand(record);
      if (command == null)
        return false;

      long commandPos = command.Index;

      long pos = m_view.FindRecordIndex(command);
      if (pos < 0)
        return false;

      if (pos < m_activePage.StartIndex || pos >= m_activePage.StartIndex + m_activePage.RecordCount)
      {
        m_view.ActivePageIndex = m_view.GetRecordPageIndex(pos);
        reloadData();
      }

      for (int i = 0; i < activeView.DataRowCount; i++)
      {
        LogCommandDecriptor descriptor = activeView.GetRow(i) as LogCommandDecriptor;
        if (descriptor != null && descriptor.Command.Index == commandPos)
        {

          activeView.FocusedRowHandle = i;
          activeView.MakeRowVisible(i, false);
          return true;
        }
      }
      return false;
    }

    public override bool CanFindText
    {
      get
      {
        return activeView.DataRowCount > 0;
      }
    }

    /// <summary>
    /// Records of all data rows in the active view, in display order.
    /// </summary>
    public override LogRecord[] GetVisibleRecords()
    {
      ArrayList records = new ArrayList();
      for (int i = 0; i < activeView.DataRowCount; i++)
      {
        LogCommandDecriptor descriptor = activeView.GetRow(i) as LogCommandDecriptor;
        records.Add(descriptor.Command.Record);
      }
      return (LogRecord[])records.ToArray(typeof(LogRecord));
    }

    public override GridControl GetActiveGrid()
    {
      return m_grid;
    }

    public override bool CanExport
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// The exporter pulls rows by index through the callback. An index at or past the current
    /// DataRowCount returns null instead of a wrapper.
    /// </summary>
    public override void Export(Exporter exporter, ICallbackHandler callback)
    {
      exporter.Export(activeView.DataRowCount, delegate(long recordIndex)
      {
        if (recordIndex >= activeView.DataRowCount)
          return null;

        LogCommandDecriptor descriptor = (LogCommandDecriptor)activeView.GetRow((int)recordIndex);
        return new CommandWrapper(descriptor.Command);
      }, callback);
    }

    public override bool ExecuteAction(ActionCode action)
    {
      return executeAction(action);
    }

    public override bool ValidateAction(ActionCode action)
    {
      // Restoring the table and undo/redo are always allowed; reconstruct-all depends on there
      // being eligible checked rows.
      switch (action)
      {
      case ActionCode.RestoreTable:
        return true;
      case ActionCode.ReconstructAll:
        return HasRecordsToReconstruct();
      case ActionCode.UndoRedo:
        return true;
      }

      return base.ValidateAction(action);
    }
    #endregion

    #region Private methods

    private void m_gridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
    {

      if (e.RowHandle == m_gridViewC.FocusedRowHandle)  // Не меняем цвет фона для сфокусированной строки дабы не перекрывать лавендый цвет фокуса
        return;

      // Uncommitted commands get grey text in the command view.
      LogCommandDecriptor descriptor = m_gridViewC.GetRow(e.RowHandle) as LogCommandDecriptor;
      if (descriptor != null && !descriptor.Command.Commited)
      {
        e.Appearance.ForeColor = SystemColors.GrayText;
      }
    }

    /// <summary>
    /// Draws the checked or unchecked image centred in the check cell and stores an 11x11 hit box
    /// offset by (2,3) from the image's corner. For example, a 40x20 cell at (0,0) with a 16x16
    /// image draws at (12,2) and stores the box (14,5,11,11).
    /// </summary>
    private void m_gridView_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
    {
      if (e.Column == m_colCheck)
      {
        LogCommandDecriptor descriptor = m_gridViewC.GetRow(e.RowHandle) as LogCommandDecriptor;
        if (descriptor != null)
        {
          Image image;
          if (descriptor.Checked)
            image = m_imagesCheck.Images[1];
          else
            image = m_imagesCheck.Images[0];
          Rectangle rect = e.Bounds;
          rect.X += (rect.Width - image.Width) / 2;
          rect.Width = image.Width;
          rect.Y += (rect.Height - image.Height) / 2;
          rect.Height = image.Height;
          e.Graphics.DrawImage(image, rect);
          descriptor.CheckRectangle = new Rectangle(rect.X + 2, rect.Y + 3, 11, 11);
          e.Handled = true;
        }
      }
    }

    /// <summary>
    /// Styles record-view cells by their value. Uncommitted rows get grey text unless focused. The
    /// side of an insert or delete that has no value gets a light background. Empty and unchanged
    /// markers are blue and centred, unknown values from failed parses are red and centred, blob
    /// pointers are blue and centred, and differing plain old and new values are blue.
    /// </summary>
    private void m_gridViewR_RowCellStyle(object sender, RowCellStyleEventArgs e)
    {
      bool focused = e.RowHandle == m_gridViewR.FocusedRowHandle;
      LogCommandDecriptor descriptor = m_gridViewR.GetRow(e.RowHandle) as LogCommandDecriptor;
      if (descriptor != null)
      {
        if (!descriptor.Command.Commited && !focused)
        {
          e.Appearance.ForeColor = SystemColors.GrayText;
        }

        // The fixed Old and New label cells use the label column's font.
        if (e.Column == m_colROld  || e.Column == m_colRNew)
          e.Appearance.Font = m_colROld.AppearanceCell.Font;

        // && binds tighter than ||, so each prefix is paired with its own command type. StartsWith
        // without the dot also matches the "old" and "new" label columns.
        if (e.Column.FieldName.StartsWith("old") && descriptor.CommandType == LogCommandType.RowInsert ||
            e.Column.FieldName.StartsWith("new") && descriptor.CommandType == LogCommandType.RowDelete)
        {
          e.Appearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
          return;
        }

        if (e.Column.Tag is Quest.DatabaseReader.SqlServer.PL.ColumnInfo)
        {
          ColumnInfo column = e.Column.Tag as ColumnInfo;
          object data = null;
          if (e.Column.FieldName.StartsWith("old."))
            data = descriptor.GetOldValue(column);
          else if (e.Column.FieldName.StartsWith("new."))
            data = descriptor.GetNewValue(column);

          if (data is DBEmpty || data is DBUnchanged)
          {
            if (!focused)
              e.Appearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
            e.Appearance.ForeColor = Color.Blue;
            e.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            return;
          }
          if (data is DBUnknown)
          {
            if (!focused)
              e.Appearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
            e.Appearance.ForeColor = Color.Red;
            e.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            return;
          }
          if (data is BlobPointer)
          {
            e.Appearance.ForeColor = Color.Blue;
            e.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            return;
          }

          // Both sides are parsed again so that only two plain values are compared.
          object oldVal = descriptor.GetOldValue(column);
          object newVal = descriptor.GetNewValue(column);
          if (!(oldVal is DBEmpty) && !(oldVal is DBUnknown) && !(oldVal is BlobPointer) &&
              !(newVal is DBEmpty) && !(newVal is DBUnknown) && !(newVal is BlobPointer) &&
              !oldVal.Equals(newVal))
          {
            e.Appearance.ForeColor = Color.Blue;
            return;
          }
        }
      }
    }

    /// <summary>
    /// Draws the check image the same way as the command view. For table cells in the focused row
    /// that have a blob popup, it trims the text to leave room for a drop-down image at the right
    /// edge and stores that image's rectangle in m_buttons under the column's field name.
    /// </summary>
    void m_gridViewR_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
    {
      if (e.Column == m_colRCheck)
      {
        LogCommandDecriptor descriptor = m_gridViewR.GetRow(e.RowHandle) as LogCommandDecriptor;
        if (descriptor != null)
        {
          Image image;
          if (descriptor.Checked)
            image = m_imagesCheck.Images[1];
          else
            image = m_imagesCheck.Images[0];
          Rectangle rect = e.Bounds;
          rect.X += (rect.Width - image.Width) / 2;
          rect.Width = image.Width;
          rect.Y += (rect.Height - image.Height) / 2;
          rect.Height = image.Height;
          e.Graphics.DrawImage(image, rect);
          descriptor.CheckRectangle = new Rectangle(rect.X + 2, rect.Y + 3, 11, 11);
          e.Handled = true;
          return;
        }
      }
      else if (e.Column.Tag is ColumnInfo && e.RowHandle == activeView.FocusedRowHandle)
      {
        // Buttons are kept for one row only; painting a newly focused row empties the map.
        if (m_buttonsRowHandle != e.RowHandle)
        {
          m_buttonsRowHandle = e.RowHandle;
          m_buttons.Clear();
        }
        if (getCellPopup(e.Column, e.RowHandle) != null)
        {
          Image image = m_imagesCell.Images[0];

          Rectangle rect = e.Bounds;
          rect.Width -= image.Width;

          e.Appearance.TextOptions.Trimming = Trimming.EllipsisCharacter;
          e.Appearance.Options.UseTextOptions = true;
          e.Appearance.DrawString(e.Cache, e.DisplayText, rect, e.Appearance.GetStringFormat());

          rect = e.Bounds;
          rect.X = rect.Right - image.Width;
          rect.Width = image.Width;
          Settings.Images.DrawImage(e.Graphics, rect, image);

          m_buttons[e.Column.FieldName] = rect;

          e.Handled = true;
        }
        else
          m_buttons.Remove(e.Column.FieldName);
      }
    }

    #region By columns
    /// <summary>
    /// Supplies the unbound values. The fixed label columns show "Old" and "New", and each table
    /// column gets the descriptor's old or new value according to its field-name prefix. Marker
    /// objects such as DBUnknown pass through as the cell value.
    /// </summary>
    private void m_gridViewR_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
    {
      if (e.Column == m_colROld)
      {
        e.Value = "Old";
        return;
      }
      else if (e.Column == m_colRNew)
      {
        e.Value = "New";
        return;
      }
      if (e.Column.Tag is ColumnInfo)
      {
        ColumnInfo column = e.Column.Tag as ColumnInfo;
        LogCommandDecriptor descriptor = m_gridViewR.GetRow(e.RowHandle) as LogCommandDecriptor;
        if (descriptor != null)
        {
          if (e.Column.FieldName.StartsWith("old."))
            e.Value = descriptor.GetOldValue(column);
          else if (e.Column.FieldName.StartsWith("new."))
            e.Value = descriptor.GetNewValue(column);
        }
      }
    }
    #endregion

    #region Control Handlers
    private void ViewLogControl_Resize(object sender, EventArgs e)
    {
      // The detail panel always takes half the control's height.
      m_pnlInfo.Height = this.Height / 2;
    }

    /// <summary>
    /// Runs on the UI thread because SynchronizingObject is this control. AutoReset is false, so
    /// the finally block re-arms the timer, giving a steady 200 ms poll. The detail panel is
    /// updated only when the focused record has changed, and errors are ignored so the polling
    /// continues.
    /// </summary>
    private void m_timerRecord_Elapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        LogRecord record = this.getActiveRecord();
        if (record != m_ctrlRecord.LogRecord)
        {
          m_ctrlRecord.LogRecord = record;
          invalidateActions();
        }
      }
      catch { }
      finally
      {
        m_timerRecord.Start();
      }
    }

    private void m_grid_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      // A right-click on a row focuses that row and shows the row menu; a right-click anywhere
      // else offers only the show-filter menu.
      if (e.Button == MouseButtons.Right)
      {
        GridHitInfo info = activeView.CalcHitInfo(new  Point(e.X, e.Y));
        if (info.RowHandle >= 0)
        {
          activeView.FocusedRowHandle = info.RowHandle;
          this.invalidateActions();
          m_toolsManager.SetPopupContextMenu(m_grid, m_popupMenu);
        }
        else
        {
          this.invalidateActions();
          m_toolsManager.SetPopupContextMenu(m_grid, m_popupEmpty);
        }
      }
      else if (e.Button == MouseButtons.Left && e.Clicks == 1)
      {
        GridHitInfo info = activeView.CalcHitInfo(new  Point(e.X, e.Y));

        // A left click inside the focused row's drop-down rectangle opens the blob menu at the
        // cursor and skips the check handling.
        if (info.InRowCell && info.RowHandle == m_buttonsRowHandle && m_buttons.ContainsKey(info.Column.FieldName))
        {
          Rectangle bounds = (Rectangle)m_buttons[info.Column.FieldName];

          if (bounds.Contains(info.HitPoint))
          {
            PopupMenu menu = getCellPopup(info.Column, info.RowHandle);
            if (menu !=  null)
            {
              menu.ShowPopup(System.Windows.Forms.Cursor.Position);
              return;
            }
          }
        }

        // Clicking the check column header in the command view, or the check band header in the
        // record view, checks all data rows unless every one is already checked, in which case it
        // unchecks them.
        if (((info.Column == m_colCheck || info.Column == m_colRCheck) && info.InColumnPanel) ||
            (info is BandedGridHitInfo && ((BandedGridHitInfo)info).Band == m_bandCheck && ((BandedGridHitInfo)info).InBandPanel))
        {
          if (!calcCheckAll())
          {
            this.checkAllRows(true);
          }
          else
          {
            this.checkAllRows(false);
          }
        }
        else if (info.Column == m_colCheck || info.Column == m_colRCheck)
        {
          if (info.RowHandle >= 0)
          {
            LogCommandDecriptor descriptor = activeView.GetRow(info.RowHandle) as LogCommandDecriptor;
            if (descriptor != null)
            {
              // Only clicks inside the hit box stored by the last paint toggle the row.
              if (e.X >= descriptor.CheckRectangle.X && e.X <= descriptor.CheckRectangle.Right &&
                  e.Y >= descriptor.CheckRectangle.Y && e.Y <= descriptor.CheckRectangle.Bottom)
              {
                descriptor.Checked = !descriptor.Checked;
                activeView.InvalidateRow(info.RowHandle);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Maps the clicked item to an ActionCode and posts it to this window, so executeAction runs
    /// from the message loop after this handler returns. Show-filter is toggled directly, and
    /// unknown items are ignored.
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
      else if (e.Item == m_btnReconstructAll)
        action = ActionCode.ReconstructAll;
      else if (e.Item == m_btnFilterTransaction)
        action = ActionCode.FilterTransaction;
      else if (e.Item == m_btnFindInFullLog)
        action = ActionCode.FindInFullLog;
      else if (e.Item == m_btnShowFilter)
      {
        this.ShowFilter = !this.ShowFilter;
        return;
      }
      else if (e.Item == m_btnUndoRedo)
        action = ActionCode.UndoRedo;
      else if (e.Item == m_btnRollbackTrans)
        action = ActionCode.RollbackTransaction;
      else
        return;

      BaseForm.PostMessage(this.Handle, WM_DO_ACTION, (uint)action, 0);
    }

    /// <summary>
    /// Reloads only when applyFilter reports success; after a cancel or an error the loaded rows
    /// stay as they are.
    /// </summary>
    private void m_ctrlRecord_FilterChanged(object sender, EventArgs e)
    {
      if (m_view == null)
        return;
      if (applyFilter())
        reloadData();
    }

    private void m_ctrlRecord_ReconstructClick(object sender, EventArgs e)
    {
      this.executeAction(ActionCode.Reconstruct);
    }

    /// <summary>
    /// Acts only when there is more than one page. Each handled button moves m_view.ActivePageIndex
    /// and reloads, and Handled stops the grid's own row navigation. Both views get the same
    /// PageCount from setNavigatorPaging, so checking m_gridViewC is enough. Errors are logged and
    /// shown.
    /// </summary>
    private void m_grid_EmbeddedNavigator_ButtonClick(object sender, NavigatorButtonClickEventArgs e)
    {
      try
      {
        if (m_gridViewC.PageCount > 1)
        {
          switch (e.Button.ButtonType)
          {
          case NavigatorButtonType.First:
            m_view.ActivePageIndex = 0;
            reloadData();
            e.Handled = true;
            break;
          case NavigatorButtonType.PrevPage:
            m_view.ActivePageIndex--;
            reloadData();
            e.Handled = true;
            break;
          case NavigatorButtonType.Last:
            m_view.ActivePageIndex = m_view.PageCount - 1;
            reloadData();
            e.Handled = true;
            break;
          case NavigatorButtonType.NextPage:
            m_view.ActivePageIndex++;
            reloadData();
            e.Handled = true;
            break;
          }
        }
      }
      catch (Exception x)
      {
        Settings.WriteLog(x, false);
        MessageBoxAdv.ShowError(this, x.Message);
      }
    }

    /// <summary>
    /// Jumps to the page chosen in the dialog and reloads; the control is repainted first so the
    /// closed dialog leaves no trace.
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
    /// Shows the focused cell's blob as text only when the reader reports a size between 0 and
    /// 8192. A negative size or a null read shows the reconstruct error, and a larger size tells
    /// the user to save it instead. Exceptions are logged.
    /// </summary>
    private void m_btnBlobView_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      try 
      {
        LogCommandDecriptor descriptor = activeView.GetRow(activeView.FocusedRowHandle) as LogCommandDecriptor;
        ColumnInfo column = activeView.FocusedColumn.Tag as ColumnInfo;

        object data = null;
        if (descriptor != null && column != null)
        {
          if (activeView.FocusedColumn.FieldName.StartsWith("old."))
            data = descriptor.GetOldValue(column);
          else if (activeView.FocusedColumn.FieldName.StartsWith("new."))
            data = descriptor.GetNewValue(column);
        }
        if (!(data is BlobPointer))
          return;

        BlobPointer pointer = data as BlobPointer;

        long size = descriptor.Command.Reader.ReadBlobSize(descriptor.Command.CurrentKey, pointer, new CallbackHandler(this, descriptor.Command.Reader));

        if (size < 0)
        {
          MessageBoxAdv.ShowError(this, Settings.GetString("Error_CannotReconstructBlob1"));
          return;
        }

        if (size > 8192)
        {
          MessageBoxAdv.ShowError(this, Settings.GetString("Error_BlobTooLarge_UseSaveAs", size));
          return;
        }

        object blob = descriptor.Command.Reader.ReadBlob(descriptor.Command.CurrentKey, pointer, new CallbackHandler(this, descriptor.Command.Reader));
        if (blob == null)
        {
          MessageBoxAdv.ShowError(this, Settings.GetString("Error_CannotReconstructBlob1"));
          return;
        }

        DataViewForm view = new DataViewForm();
        view.ShowString(DataReader.ValueToString(blob));
      }
      catch (Exception x)
      {
        Settings.WriteLog(x, true);
      }
    }

    /// <summary>
    /// Writes the focused cell's blob to the file the user picks, creating or overwriting it, while
    /// the wait indicator is shown. A false result from WriteBlob shows the reconstruct error, and
    /// exceptions are logged.
    /// </summary>
    private void m_btnBlobSave_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
      try 
      {
        LogCommandDecriptor descriptor = activeView.GetRow(activeView.FocusedRowHandle) as LogCommandDecriptor;
        ColumnInfo column = activeView.FocusedColumn.Tag as ColumnInfo;

        object data = null;
        if (descriptor != null && column != null)
        {
          if (activeView.FocusedColumn.FieldName.StartsWith("old."))
            data = descriptor.GetOldValue(column);
          else if (activeView.FocusedColumn.FieldName.StartsWith("new."))
            data = descriptor.GetNewValue(column);
        }
        if (!(data is BlobPointer))
          return;

        BlobPointer pointer = data as BlobPointer;

        if (m_dlgSave.ShowDialog(this) == DialogResult.OK)
        {
          this.Refresh();
          WaitControl.ShowWait(m_grid);
          bool ret;
          try
          {
            string fileName = m_dlgSave.FileName;
            using (Stream stream = File.Create(fileName))
            {
              ret = descriptor.Command.Reader.WriteBlob(descriptor.Command.CurrentKey, pointer, stream, new CallbackHandler(this, descriptor.Command.Reader));
            }
          }
          finally
          {
            WaitControl.HideWait(m_grid);
          }
          if (!ret)
          {
            MessageBoxAdv.ShowError(this, Settings.GetString("Error_CannotReconstructBlob1"));
          }
        }
      }
      catch (Exception x)
      {
        Settings.WriteLog(x, true);
      }
    }


    private void m_btnChangeView_Click(object sender, EventArgs e)
    {
      this.ViewRecords = !this.ViewRecords;
    }
    #endregion

    #region WndProc
    /// <summary>
    /// Runs actions posted by m_toolsManager_ItemClick and passes every other message on.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
      if (m.Msg == WM_DO_ACTION)
      {
        executeAction((ActionCode)m.WParam.ToInt32());
        return;
      }
      base.WndProc(ref m);
    }

    #endregion
    #region Executing actions
    /// <summary>
    /// Runs an action code. Returns false when there is no reader, when an action that needs the
    /// focused record has none, for Print in the command view, and for codes it does not handle.
    /// Otherwise it returns true, even when the action threw, because the exception is logged and
    /// shown. After these actions, except Print, the detail panel and the menu state are refreshed.
    /// </summary>
    private bool executeAction(ActionCode actionCode)
    {

      if (m_reader == null)
        return false;

      try 
      {
        switch (actionCode)
        {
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
        case ActionCode.Reconstruct:
          LogRecord record = getActiveRecord();
          if (record == null)
            return false;
          execReconstruct(ref record);
          break;
        case ActionCode.ReconstructAll:
          this.execReconstruct();
          break;
        case ActionCode.FilterTransaction:
          LogRecord record2 = getActiveRecord();
          if (record2 == null)
            return false;
          execFilterTransaction(record2);
          break;
        case ActionCode.FindInFullLog:
          LogRecord record3 = this.getActiveRecord();
          if (record3 == null)
            return false;
          execFindInFullLog(record3);
          break;
        case ActionCode.UndoRedo:
          this.execUndoRedo();
          break;
        case ActionCode.RollbackTransaction:
          LogRecord record5 = getActiveRecord();
          if (record5 == null)
            return false;
          execRollbackTransaction(record5);
          break;
        case ActionCode.Print:
          if (m_viewRecords)
          {
            this.executePrint();
            return true;
          }
          else
            return false;
        default:
          return false;
        }
      }
      catch(Exception x)
      {
        Settings.WriteLog(x, false);
        MessageBoxAdv.ShowError(this, x.Message);
      }

      m_ctrlRecord.LogRecord = this.getActiveRecord();
      this.invalidateActions();

      return true;
    }

    /// <summary>
    /// Previews the whole grid in landscape through the printing system.
    /// </summary>
    private void executePrint()
    {
      PrintingSystem printSys = new PrintingSystem(); 
      PrintableComponentLink link = new PrintableComponentLink(printSys); 
      link.Component = m_grid; 
      link.Landscape = true;
      link.CreateDocument(); 
      link.ShowPreviewDialog(this);
    }

    /// <summary>
    /// Reconstructs all eligible checked records in one dialog, with the main container suspended.
    /// If there are none, it shows a hint and stops; afterwards the view refreshes to show the new
    /// states.
    /// </summary>
    private void execReconstruct()
    {
      if (this.MainContainer != null)
        this.MainContainer.SuspendControl();
      try 
      {
        LogRecord[] records = this.GetRecordsToReconstruct();
        if (records.Length < 1)
        {
          MessageBox.Show(this, Settings.GetString("strReconstructNeedsSelectedRecords"), Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
          return;
        }

        using(ReconstructRecordForm dlg = new ReconstructRecordForm())
        {
          dlg.ReconstructRecords(this, m_reader, ref records);
        }
        activeView.RefreshData();
      }
      finally
      {
        if (this.MainContainer != null)
          this.MainContainer.ResumeControl();
      }
    }

    /// <summary>
    /// Shows an error only when ReconstructRecord returns true but the record's state is still not
    /// Reconstructed. The current row is then updated.
    /// </summary>
    private void execReconstruct(ref LogRecord record)
    {
      if (this.MainContainer != null)
        this.MainContainer.SuspendControl();
      try 
      {
        using(ReconstructRecordForm dlg = new ReconstructRecordForm())
        {
          if(dlg.ReconstructRecord(this, m_reader, ref record) && record.ReconstructState != ReconstructState.Reconstructed)
            MessageBoxAdv.ShowError(this, Settings.GetString("Error_CannotReconstructRecord"));
        }
        activeView.UpdateCurrentRow();
      }
      finally
      {
        if (this.MainContainer != null)
          this.MainContainer.ResumeControl();
      }
    }

    /// <summary>
    /// Replaces any column filters with an equality filter on the Transaction field for the
    /// record's transaction ID, in the form [Transaction] = '&lt;id&gt;'. Both views name that
    /// field the same way, so the filter works in either.
    /// </summary>
    private void execFilterTransaction(LogRecord record)
    {
      this.Refresh();
      WaitControl.ShowWait(m_grid);
      try 
      {
        DevExpress.XtraGrid.Columns.GridColumn col = m_viewRecords ? m_colRTrans : m_colTrans;
        string filterValue = "[" + col.FieldName + "] = '" + record.TransactionID + "'";
        string filterText = Settings.GetString("Filter_ByTransaction", record.TransactionID);

        activeView.ClearColumnsFilter();
        col.FilterInfo = new DevExpress.XtraGrid.Columns.ColumnFilterInfo(filterValue, filterText);
        activeView.ApplyColumnsFilter();
      }
      finally
      {
        WaitControl.HideWait(m_grid);
      }
    }

    /// <summary>
    /// Switches the host to the "LogFull" mode. Only if the shown mode is then a different control
    /// does it try to focus the record there, and it shows a notice when that fails.
    /// </summary>
    private void execFindInFullLog(LogRecord record)
    {
      ModesContainerControl modes = this.ModesContainer;
      if (modes == null)
        return;

      modes.SetMode("LogFull");
      if (!object.ReferenceEquals(modes.ShowMode, this))
      {
        if (!modes.ShowMode.SetActiveRecord(record))
        {
          MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
        }
      }
    }

    private void execRollbackTransaction(LogRecord record)
    {

      // Records with no transaction are ignored.
      if (record.Transaction == null)
        return;
      if (this.MainContainer != null)
        this.MainContainer.SuspendControl();
      try 
      {
        LogTransaction tran = record.Transaction;
        List<LogRecord> records = new List<LogRecord>();

        showLoading(true);
        try 
        {
          // Scans from the transaction's first to its last record index, using 0 and the last log
          // record when an index is negative. For example, begin -1 and end 57 scan records 0 to
          // 57. Only DML and DDL records of that transaction are kept.
          long start = tran.BegRecordIndex >= 0 ? tran.BegRecordIndex : 0;
          long end = tran.EndRecordIndex >= 0 ? tran.EndRecordIndex : m_reader.Records.Count - 1;
          for (long i = start; i <= end; i++)
          {
            LogRecord r = m_reader.Records[i];
            if (r.TransactionID == tran.TransactionID)
            {
              if (r.IsDML || r.IsDDL)
                records.Add(r);
            }
          }
        }
        finally
        {
          showLoading(false);
        }
        using (UndoRedoWizard wizard = new UndoRedoWizard())
        {
          wizard.Properties.LogReader = m_reader;
          wizard.Properties.SetRecords(records.ToArray());
          wizard.ShowDialog(this);
          this.Refresh();

          // When the wizard is confirmed with IsOpenToad set, the generated script and connection
          // parameters go to the main container.
          if (wizard.DialogResult == DialogResult.OK && wizard.Properties.IsOpenToad)
          {
            this.MainContainer.OnShowGeneratedSql(new ShowGeneratedSqlEventArgs(wizard.Properties.Script, wizard.Properties.ConnectParams));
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
    /// Runs the undo/redo wizard on the checked records, or on the focused record when nothing is
    /// checked. It shows a hint when neither exists, and the main container is suspended
    /// throughout.
    /// </summary>
    private void execUndoRedo()
    {
      if (this.MainContainer != null) this.MainContainer.SuspendControl();
      try
      {
        LogRecord[] records = this.GetCheckedRecords();
        if (records.Length < 1)
        {
          MessageBox.Show(this, Settings.GetString("RunUndoredoWizard"), Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
          return;
        }
        using (UndoRedoWizard wizard = new UndoRedoWizard())
        {
          wizard.Properties.LogReader = m_reader;
          wizard.Properties.SetRecords(records);
          wizard.ShowDialog(this);
          this.Refresh();

          if (wizard.DialogResult == DialogResult.OK && wizard.Properties.IsOpenToad)
          {
            this.MainContainer.OnShowGeneratedSql(new ShowGeneratedSqlEventArgs(wizard.Properties.Script, wizard.Properties.ConnectParams));
          }
        }
      }
      finally
      {
        if (this.MainContainer != null) this.MainContainer.ResumeControl();
      }
    }
    #endregion
    #endregion
	}
}

/*
 * Shows one transaction-log record inside a user control by bringing one of four stacked panels to
 * the front: a read-only grid of per-column values, a single SQL script box, a side-by-side
 * old/new script comparison, or an error panel. ShowRecord is the entry point. It stores the
 * record and its object info, clears shared state (the m_data table and the editor texts), then
 * picks a panel and fills m_data through loadDataRow, loadTextMixRow or an inline column loop. The
 * grid event handlers read the hidden columns of m_data (_data, _data_old, _data_new) to style
 * cells, draw a drop-down glyph and choose each cell's popup menu. The glyph rectangles they draw
 * are cached in m_buttons so MouseDown can hit-test them. The menu handlers work on the focused
 * row and column, which is why right-clicking sets focus before a menu opens.
 */
using System;
using System.Data;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;
using ColumnInfo = Quest.LogReader.SqlServer.PL.ColumnInfo;
using DevExpress.XtraBars;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Repository;
using Quest.LogReader.SqlServer.UI.Dialogs;

namespace Quest.LogReader.SqlServer.UI.Modes.LogRecordControls
{
	/// <summary>
	/// The grid's four columns bind by FieldName to the name, type, old_value and new_value columns
	/// of m_data; every other m_data column is held only for the event handlers.
	/// </summary>
	public class RecordDataControl : System.Windows.Forms.UserControl
	{
		private DevExpress.XtraGrid.GridControl m_grid;
		private DevExpress.XtraGrid.Views.Grid.GridView m_gridView;
		private DevExpress.XtraGrid.Columns.GridColumn m_colName;
		private DevExpress.XtraGrid.Columns.GridColumn m_colType;
		private DevExpress.XtraGrid.Columns.GridColumn m_colOldValue;
		private DevExpress.XtraGrid.Columns.GridColumn m_colNewValue;
		private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit m_edtIndicator;
		private System.Windows.Forms.ImageList m_imagesIndicator;
		private System.Windows.Forms.Panel m_pnlTable;
		private System.Windows.Forms.Panel m_pnlScript;
		private System.Windows.Forms.Panel m_pnlAlter;
		private Quest.LogReader.SqlServer.UI.Components.ExtensionPanel m_pnlError;
		private Quest.LogReader.SqlServer.UI.Components.SyntaxEditor.CompareSyntaxEditor2 m_boxAlter;
		private Quest.LogReader.SqlServer.UI.Components.SyntaxEditor.SyntaxEditorWHeader2 m_boxScript;
		private System.Windows.Forms.Label m_lblError;
		private System.Windows.Forms.PictureBox pictureBox1;
		/// <summary>
		/// Read by ShowRecord to choose the DDL-oriented branch, and by loadDataRow to decide
		/// whether a BlobPointer is shown as its PointerInfo or kept as the pointer object.
		/// </summary>
		private bool m_showDDL;
		private DevExpress.XtraBars.BarManager m_barManager;
		private DevExpress.XtraBars.BarDockControl barDockControlTop;
		private DevExpress.XtraBars.BarDockControl barDockControlBottom;
		private DevExpress.XtraBars.BarDockControl barDockControlLeft;
		private DevExpress.XtraBars.BarDockControl barDockControlRight;
		private DevExpress.XtraBars.BarButtonItem m_btnBlobImage;
		private DevExpress.XtraBars.BarButtonItem m_btnBlobText;
		private DevExpress.XtraBars.BarButtonItem m_btnBlobNText;
		private DevExpress.XtraBars.PopupMenu m_menuBlobData;
		private System.Windows.Forms.ImageList m_imagesCell;
		private DevExpress.XtraBars.BarButtonItem m_btnShowImage;
		private DevExpress.XtraBars.PopupMenu m_menuImage;
		private DevExpress.XtraBars.BarButtonItem m_btnSaveImage;
		private System.Windows.Forms.SaveFileDialog m_dlgSave;
		private System.Windows.Forms.ImageList m_imagesTools;
		/// <summary>
		/// Set only by ShowRecord and read later by the type lookup and the blob menu handlers, so
		/// those handlers act on the last record shown.
		/// </summary>
		private ObjectInfo m_objectInfo;
		private LogRecord m_logRecord;
		/// <summary>
		/// Built once by createData on the first ShowRecord call and reused afterwards; the grid is
		/// re-bound to it on each call.
		/// </summary>
		private DataTable m_data;
		/// <summary>
		/// Maps "ColumnName:rowHandle" keys, for example "m_colOldValue:3", to the Rectangle of the
		/// drop-down glyph last drawn in that cell; MouseDown compares left-click points against
		/// these rectangles.
		/// </summary>
		private Hashtable m_buttons = new Hashtable();
		private System.ComponentModel.IContainer components;

		public RecordDataControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The script box is read-only, highlights SQL and never wraps lines, so long generated
			// statements scroll sideways.
			m_boxScript.SyntaxEditor.SetSettings(Components.SyntaxEditor.SyntaxEditorAdv.Settings.ReadOnly | Components.SyntaxEditor.SyntaxEditorAdv.Settings.AutoOutlining | Components.SyntaxEditor.SyntaxEditorAdv.Settings.IndicatorMarginOff);
			m_boxScript.SyntaxEditor.WordWrap = ActiproSoftware.SyntaxEditor.WordWrapType.None;
			m_boxScript.SyntaxEditor.SetSyntaxLanguage(Components.SyntaxEditor.SyntaxLanguages.Language.SQL, true);
			m_boxScript.HeaderText = Settings.GetString("Title_CreationScript");

			m_boxAlter.SyntaxEditor1.SetSyntaxLanguage(Components.SyntaxEditor.SyntaxLanguages.Language.SQL, true);
			m_boxAlter.SyntaxEditor2.SetSyntaxLanguage(Components.SyntaxEditor.SyntaxLanguages.Language.SQL, true);
			m_boxAlter.SyntaxEditor1.SetSettings(Components.SyntaxEditor.SyntaxEditorAdv.Settings.ReadOnly | Components.SyntaxEditor.SyntaxEditorAdv.Settings.AutoOutlining);
			m_boxAlter.SyntaxEditor2.SetSettings(Components.SyntaxEditor.SyntaxEditorAdv.Settings.ReadOnly | Components.SyntaxEditor.SyntaxEditorAdv.Settings.AutoOutlining);
			// Header texts come from resource strings, replacing the literal headers set in
			// InitializeComponent, which ran first.
			m_boxAlter.LeftHeaderText = Settings.GetString("Title_OldCreationScript");
			m_boxAlter.RightHeaderText = Settings.GetString("Title_NewCreationScript");

			// Runs after InitializeComponent so it acts on the grid once its view and columns
			// exist.
			GridHelper.SetDefaultGridProperties(m_grid);
		}

		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components held by the designer container (image lists, bar manager, popup menus)
			// are released only on an explicit dispose.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordDataControl));
            this.m_grid = new DevExpress.XtraGrid.GridControl();
            this.m_gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.m_colName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colType = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colOldValue = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_colNewValue = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_edtIndicator = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.m_imagesIndicator = new System.Windows.Forms.ImageList(this.components);
            this.m_pnlTable = new System.Windows.Forms.Panel();
            this.m_pnlScript = new System.Windows.Forms.Panel();
            this.m_boxScript = new Quest.LogReader.SqlServer.UI.Components.SyntaxEditor.SyntaxEditorWHeader2();
            this.m_pnlError = new Quest.LogReader.SqlServer.UI.Components.ExtensionPanel();
            this.m_lblError = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.m_pnlAlter = new System.Windows.Forms.Panel();
            this.m_boxAlter = new Quest.LogReader.SqlServer.UI.Components.SyntaxEditor.CompareSyntaxEditor2();
            this.m_barManager = new DevExpress.XtraBars.BarManager(this.components);
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.m_btnBlobImage = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnBlobText = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnBlobNText = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnShowImage = new DevExpress.XtraBars.BarButtonItem();
            this.m_btnSaveImage = new DevExpress.XtraBars.BarButtonItem();
            this.m_menuBlobData = new DevExpress.XtraBars.PopupMenu(this.components);
            this.m_imagesCell = new System.Windows.Forms.ImageList(this.components);
            this.m_menuImage = new DevExpress.XtraBars.PopupMenu(this.components);
            this.m_dlgSave = new System.Windows.Forms.SaveFileDialog();
            this.m_imagesTools = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.m_grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtIndicator)).BeginInit();
            this.m_pnlTable.SuspendLayout();
            this.m_pnlScript.SuspendLayout();
            this.m_pnlError.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.m_pnlAlter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_boxAlter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_menuBlobData)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_menuImage)).BeginInit();
            this.SuspendLayout();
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
            this.m_edtIndicator});
            this.m_grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.m_gridView});
            // 
            // m_gridView
            // 
            this.m_gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.m_colName,
            this.m_colType,
            this.m_colOldValue,
            this.m_colNewValue});
            this.m_gridView.FixedLineWidth = 1;
            this.m_gridView.GridControl = this.m_grid;
            resources.ApplyResources(this.m_gridView, "m_gridView");
            this.m_gridView.Name = "m_gridView";
            this.m_gridView.OptionsBehavior.Editable = false;
            this.m_gridView.OptionsCustomization.AllowFilter = false;
            this.m_gridView.OptionsCustomization.AllowGroup = false;
            this.m_gridView.OptionsCustomization.AllowSort = false;
            this.m_gridView.OptionsMenu.EnableColumnMenu = false;
            this.m_gridView.OptionsMenu.EnableFooterMenu = false;
            this.m_gridView.OptionsMenu.EnableGroupPanelMenu = false;
            this.m_gridView.OptionsView.RowAutoHeight = true;
            this.m_gridView.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            this.m_gridView.OptionsView.ShowGroupPanel = false;
            this.m_gridView.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this.m_gridView_RowCellStyle);
            this.m_gridView.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.m_gridView_CustomDrawCell);
            this.m_gridView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_gridView_MouseDown);
            this.m_gridView.CustomDrawRowIndicator += new DevExpress.XtraGrid.Views.Grid.RowIndicatorCustomDrawEventHandler(this.m_gridView_CustomDrawRowIndicator);
            // 
            // m_colName
            // 
            resources.ApplyResources(this.m_colName, "m_colName");
            this.m_colName.FieldName = "name";
            this.m_colName.Name = "m_colName";
            this.m_colName.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.m_colName.OptionsColumn.AllowMove = false;
            this.m_colName.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.m_colName.OptionsColumn.ReadOnly = true;
            this.m_colName.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colName.OptionsFilter.AllowFilter = false;
            // 
            // m_colType
            // 
            resources.ApplyResources(this.m_colType, "m_colType");
            this.m_colType.FieldName = "type";
            this.m_colType.Name = "m_colType";
            this.m_colType.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.m_colType.OptionsColumn.AllowMove = false;
            this.m_colType.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.m_colType.OptionsColumn.ReadOnly = true;
            this.m_colType.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colType.OptionsFilter.AllowFilter = false;
            // 
            // m_colOldValue
            // 
            resources.ApplyResources(this.m_colOldValue, "m_colOldValue");
            this.m_colOldValue.FieldName = "old_value";
            this.m_colOldValue.Name = "m_colOldValue";
            this.m_colOldValue.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.m_colOldValue.OptionsColumn.AllowMove = false;
            this.m_colOldValue.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.m_colOldValue.OptionsColumn.ReadOnly = true;
            this.m_colOldValue.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colOldValue.OptionsFilter.AllowFilter = false;
            // 
            // m_colNewValue
            // 
            resources.ApplyResources(this.m_colNewValue, "m_colNewValue");
            this.m_colNewValue.FieldName = "new_value";
            this.m_colNewValue.Name = "m_colNewValue";
            this.m_colNewValue.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.m_colNewValue.OptionsColumn.AllowMove = false;
            this.m_colNewValue.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.m_colNewValue.OptionsColumn.ReadOnly = true;
            this.m_colNewValue.OptionsColumn.ShowInCustomizationForm = false;
            this.m_colNewValue.OptionsFilter.AllowFilter = false;
            // 
            // m_edtIndicator
            // 
            this.m_edtIndicator.AllowFocused = false;
            resources.ApplyResources(this.m_edtIndicator, "m_edtIndicator");
            this.m_edtIndicator.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.m_edtIndicator.ButtonsStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.m_edtIndicator.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Style3D;
            this.m_edtIndicator.Name = "m_edtIndicator";
            this.m_edtIndicator.ReadOnly = true;
            // 
            // m_imagesIndicator
            // 
            this.m_imagesIndicator.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesIndicator.ImageStream")));
            this.m_imagesIndicator.TransparentColor = System.Drawing.Color.Teal;
            this.m_imagesIndicator.Images.SetKeyName(0, "");
            this.m_imagesIndicator.Images.SetKeyName(1, "ClusterKey.bmp");
            // 
            // m_pnlTable
            // 
            this.m_pnlTable.Controls.Add(this.m_grid);
            resources.ApplyResources(this.m_pnlTable, "m_pnlTable");
            this.m_pnlTable.Name = "m_pnlTable";
            // 
            // m_pnlScript
            // 
            this.m_pnlScript.Controls.Add(this.m_boxScript);
            resources.ApplyResources(this.m_pnlScript, "m_pnlScript");
            this.m_pnlScript.Name = "m_pnlScript";
            // 
            // m_boxScript
            // 
            resources.ApplyResources(this.m_boxScript, "m_boxScript");
            this.m_boxScript.HeaderText = "";
            this.m_boxScript.InProgress = false;
            this.m_boxScript.Name = "m_boxScript";
            // 
            // m_pnlError
            // 
            this.m_pnlError.BackColor = System.Drawing.Color.White;
            this.m_pnlError.Controls.Add(this.m_lblError);
            this.m_pnlError.Controls.Add(this.pictureBox1);
            resources.ApplyResources(this.m_pnlError, "m_pnlError");
            this.m_pnlError.Name = "m_pnlError";
            this.m_pnlError.ShowBorder = true;
            this.m_pnlError.ShowEdge = false;
            // 
            // m_lblError
            // 
            resources.ApplyResources(this.m_lblError, "m_lblError");
            this.m_lblError.Name = "m_lblError";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // m_pnlAlter
            // 
            this.m_pnlAlter.Controls.Add(this.m_boxAlter);
            resources.ApplyResources(this.m_pnlAlter, "m_pnlAlter");
            this.m_pnlAlter.Name = "m_pnlAlter";
            // 
            // m_boxAlter
            // 
            resources.ApplyResources(this.m_boxAlter, "m_boxAlter");
            this.m_boxAlter.HighlightBackColor = System.Drawing.Color.SkyBlue;
            this.m_boxAlter.HighlightForeColor = System.Drawing.Color.Black;
            this.m_boxAlter.HighlightModificationBackColor = System.Drawing.Color.PowderBlue;
            this.m_boxAlter.HighlightModificationForeColor = System.Drawing.Color.Black;
            this.m_boxAlter.InProgress = false;
            this.m_boxAlter.LeftHeaderText = "Old Creation Script";
            this.m_boxAlter.Name = "m_boxAlter";
            this.m_boxAlter.RightHeaderText = "New Creation Script";
            // 
            // m_barManager
            // 
            this.m_barManager.Categories.AddRange(new DevExpress.XtraBars.BarManagerCategory[] {
            ((DevExpress.XtraBars.BarManagerCategory)(resources.GetObject("m_barManager.Categories"))),
            ((DevExpress.XtraBars.BarManagerCategory)(resources.GetObject("m_barManager.Categories1")))});
            this.m_barManager.DockControls.Add(this.barDockControlTop);
            this.m_barManager.DockControls.Add(this.barDockControlBottom);
            this.m_barManager.DockControls.Add(this.barDockControlLeft);
            this.m_barManager.DockControls.Add(this.barDockControlRight);
            this.m_barManager.Form = this;
            this.m_barManager.Images = this.m_imagesTools;
            this.m_barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.m_btnBlobImage,
            this.m_btnBlobText,
            this.m_btnBlobNText,
            this.m_btnShowImage,
            this.m_btnSaveImage});
            this.m_barManager.MaxItemId = 8;
            // 
            // m_btnBlobImage
            // 
            resources.ApplyResources(this.m_btnBlobImage, "m_btnBlobImage");
            this.m_btnBlobImage.CategoryGuid = new System.Guid("5e338845-69cb-45fd-a5ae-86e7fe3f88de");
            this.m_btnBlobImage.Id = 3;
            this.m_btnBlobImage.Name = "m_btnBlobImage";
            this.m_btnBlobImage.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.m_btnBlobImage_ItemClick);
            // 
            // m_btnBlobText
            // 
            resources.ApplyResources(this.m_btnBlobText, "m_btnBlobText");
            this.m_btnBlobText.CategoryGuid = new System.Guid("5e338845-69cb-45fd-a5ae-86e7fe3f88de");
            this.m_btnBlobText.Id = 4;
            this.m_btnBlobText.Name = "m_btnBlobText";
            this.m_btnBlobText.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.m_btnBlobText_ItemClick);
            // 
            // m_btnBlobNText
            // 
            resources.ApplyResources(this.m_btnBlobNText, "m_btnBlobNText");
            this.m_btnBlobNText.CategoryGuid = new System.Guid("5e338845-69cb-45fd-a5ae-86e7fe3f88de");
            this.m_btnBlobNText.Id = 5;
            this.m_btnBlobNText.Name = "m_btnBlobNText";
            this.m_btnBlobNText.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.m_btnBlobNText_ItemClick);
            // 
            // m_btnShowImage
            // 
            resources.ApplyResources(this.m_btnShowImage, "m_btnShowImage");
            this.m_btnShowImage.CategoryGuid = new System.Guid("40e5a23c-e8e5-47ce-9271-60d77d8a595d");
            this.m_btnShowImage.Id = 6;
            this.m_btnShowImage.ImageIndex = 0;
            this.m_btnShowImage.Name = "m_btnShowImage";
            this.m_btnShowImage.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.m_btnShowImage_ItemClick);
            // 
            // m_btnSaveImage
            // 
            resources.ApplyResources(this.m_btnSaveImage, "m_btnSaveImage");
            this.m_btnSaveImage.CategoryGuid = new System.Guid("40e5a23c-e8e5-47ce-9271-60d77d8a595d");
            this.m_btnSaveImage.Id = 7;
            this.m_btnSaveImage.ImageIndex = 1;
            this.m_btnSaveImage.Name = "m_btnSaveImage";
            this.m_btnSaveImage.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.m_btnSaveImage_ItemClick);
            // 
            // m_menuBlobData
            // 
            this.m_menuBlobData.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnBlobImage),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnBlobText),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnBlobNText)});
            this.m_menuBlobData.Manager = this.m_barManager;
            this.m_menuBlobData.Name = "m_menuBlobData";
            // 
            // m_imagesCell
            // 
            this.m_imagesCell.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesCell.ImageStream")));
            this.m_imagesCell.TransparentColor = System.Drawing.Color.Teal;
            this.m_imagesCell.Images.SetKeyName(0, "DropDown.bmp");
            // 
            // m_menuImage
            // 
            this.m_menuImage.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnShowImage),
            new DevExpress.XtraBars.LinkPersistInfo(this.m_btnSaveImage)});
            this.m_menuImage.Manager = this.m_barManager;
            this.m_menuImage.Name = "m_menuImage";
            // 
            // m_dlgSave
            // 
            resources.ApplyResources(this.m_dlgSave, "m_dlgSave");
            // 
            // m_imagesTools
            // 
            this.m_imagesTools.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesTools.ImageStream")));
            this.m_imagesTools.TransparentColor = System.Drawing.Color.Teal;
            this.m_imagesTools.Images.SetKeyName(0, "full_view2.bmp");
            this.m_imagesTools.Images.SetKeyName(1, "save.ico");
            // 
            // RecordDataControl
            // 
            this.Controls.Add(this.m_pnlTable);
            this.Controls.Add(this.m_pnlError);
            this.Controls.Add(this.m_pnlScript);
            this.Controls.Add(this.m_pnlAlter);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            resources.ApplyResources(this, "$this");
            this.Name = "RecordDataControl";
            ((System.ComponentModel.ISupportInitialize)(this.m_grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_edtIndicator)).EndInit();
            this.m_pnlTable.ResumeLayout(false);
            this.m_pnlScript.ResumeLayout(false);
            this.m_pnlError.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.m_pnlAlter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_boxAlter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_barManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_menuBlobData)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_menuImage)).EndInit();
            this.ResumeLayout(false);
        }
		#endregion

		#region Props

		/// <summary>
		/// Changing this does not redraw anything; it takes effect on the next ShowRecord call.
		/// </summary>
		public bool ShowDDL
		{
			get {return m_showDDL;}
			set {m_showDDL = value;}
		}

		/// <summary>
		/// Read-only outside the control; ShowRecord is the only setter.
		/// </summary>
		public ObjectInfo ObjectInfo
		{
			get {return m_objectInfo;}
		}

		public LogRecord LogRecord
		{
			get {return m_logRecord;}
		}

		#endregion

		#region Show

		/// <summary>
		/// Clears the previous display, then routes on the record: null gives an empty table; in
		/// DDL mode the command type picks the grid, the script box or the compare view; otherwise
		/// the log context picks the row loader. Any exception from these steps ends in the error
		/// panel.
		/// </summary>
		public void ShowRecord(LogRecord logRecord, ObjectInfo objectInfo)
		{
			try
			{
				m_logRecord = logRecord;
				m_objectInfo = objectInfo;
                // Later calls drop the rows but keep the schema, so rows from an earlier record
                // never mix with the new ones.
                if (m_data == null)
                {
                    createData();
                }
                else
                {
                    m_data.Clear();
                }
				// Unbinding first means any branch that exits without re-binding leaves the grid
				// empty rather than showing stale rows.
				m_grid.DataSource = null;
				m_boxAlter.SyntaxEditor1.Text = string.Empty;
				m_boxAlter.SyntaxEditor2.Text = string.Empty;
				m_boxScript.SyntaxEditor.Text = string.Empty;
				
				// A null record leaves the cleared, unbound table panel showing.
				if (logRecord == null)
				{
					m_pnlTable.BringToFront();
					return;
				}

				if (m_showDDL)
				{
					switch (logRecord.CommandType)
					{
						case LogCommandType.RowInsert:
						case LogCommandType.RowUpdate:
						case LogCommandType.RowDelete:
							// When the reader does not parse DDL, the record is tested for a
							// modification of its object at this LSN. The test is keyed by
							// RowsetID when ServerVersion is 9 or higher and by ObjectID below
							// that. A hit breaks out before any panel is brought forward or the
							// grid is re-bound.
							if (!m_logRecord.Reader.ParseDDL){
                                if ((m_logRecord.Reader.ServerVersion >= 9 && m_logRecord.Reader.TestObjectModified(m_logRecord.CurrentLSN, m_logRecord.RowsetID))
                                    || (m_logRecord.Reader.ServerVersion < 9 && m_logRecord.Reader.TestObjectModified(m_logRecord.CurrentLSN, m_logRecord.ObjectID)))
                                    break;}
                            m_pnlTable.BringToFront();
							loadDataRow();
							m_grid.DataSource = m_data;
							break;

						case LogCommandType.TableCreate:
						case LogCommandType.TableDrop:
						case LogCommandType.TableAlter:
						case LogCommandType.TableTruncate:
							if (!m_logRecord.Reader.ParseDDL){
                                if ((m_logRecord.Reader.ServerVersion >= 9 && m_logRecord.Reader.TestObjectModified(m_logRecord.CurrentLSN, m_logRecord.RowsetID))
                                    || (m_logRecord.Reader.ServerVersion < 9 && m_logRecord.Reader.TestObjectModified(m_logRecord.CurrentLSN, m_logRecord.ObjectID)))
                                    break;}
							m_pnlTable.BringToFront();
							// Returning here leaves the table panel in front with an unbound,
							// empty grid.
							if (m_objectInfo == null || m_objectInfo.Columns == null)
								return;
							// Unlike loadDataRow, this stores OldValue and NewValue unconverted,
							// so the cells hold the raw objects.
							foreach(ColumnInfo column in m_objectInfo.Columns)
							{
								DataRow row = m_data.NewRow();
								row["key"] = column.KeyId;
								row["name"] = column.Name;
								row["type"] = getTypeName(column);
								if (column.OldValue != null)
									row["old_value"] = column.OldValue;
								if (column.NewValue != null)
									row["new_value"] = column.NewValue;
								row["_data"] = column;
								m_data.Rows.Add(row);
							}
							m_grid.DataSource = m_data;
							break;

						case LogCommandType.ViewAlter:
						case LogCommandType.ProcAlter:
						case LogCommandType.FuncAlter:
                        case LogCommandType.TriggerAlter:
							// Each side is read in its own try so an encrypted old definition
							// still lets the new one show, and the reverse. Compare runs only
							// after both editors hold their text.
							m_pnlAlter.BringToFront();
							try
							{
								m_boxAlter.SyntaxEditor1.Text = logRecord.DDLInfo.OldComment;
							}
							catch (ObjectEncryptedException)
							{
								m_boxAlter.SyntaxEditor1.Text = Settings.GetString("Text_Encrypted");
							}
							try
							{
								m_boxAlter.SyntaxEditor2.Text = logRecord.DDLInfo.NewComment;
							}
							catch (ObjectEncryptedException)
							{
								m_boxAlter.SyntaxEditor2.Text = Settings.GetString("Text_Encrypted");
							}
							m_boxAlter.Compare();
							break;

						case LogCommandType.ViewCreate:
						case LogCommandType.ProcCreate:
						case LogCommandType.IndexCreate:
						case LogCommandType.FuncCreate:
                        case LogCommandType.TriggerCreate:
						case LogCommandType.RuleCreate:
						case LogCommandType.PrimaryKeyCreate:
						case LogCommandType.ForeignKeyCreate:
						case LogCommandType.DefaultCreate:
						case LogCommandType.DefaultConstraintCreate:
						case LogCommandType.CheckConstraintCreate:
						case LogCommandType.UddtCreate:
						case LogCommandType.StatisticsCreate:
							// Create commands show the redo script; an encrypted object shows the
							// localized encrypted notice instead.
							m_pnlScript.BringToFront();
							try
							{
								m_boxScript.SyntaxEditor.Text = ScriptGenerator.GetRedoSQL(logRecord);
							}
							catch (ObjectEncryptedException)
							{
								m_boxScript.SyntaxEditor.Text = Settings.GetString("Text_Encrypted");
							}
							break;

						case LogCommandType.ViewDrop:
						case LogCommandType.ProcDrop:
						case LogCommandType.IndexDrop:
						case LogCommandType.FuncDrop:
						case LogCommandType.TriggerDrop:
						case LogCommandType.RuleDrop:
						case LogCommandType.PrimaryKeyDrop:
						case LogCommandType.ForeignKeyDrop:
						case LogCommandType.DefaultDrop:
						case LogCommandType.DefaultConstraintDrop:
						case LogCommandType.CheckConstraintDrop:
						case LogCommandType.UddtDrop:
						case LogCommandType.StatisticsDrop:
							// Drop commands show the undo script from ScriptGenerator, with the
							// same encrypted-object fallback.
							m_pnlScript.BringToFront();
							try
							{
								m_boxScript.SyntaxEditor.Text = ScriptGenerator.GetUndoSQL(logRecord);
							}
							catch (ObjectEncryptedException)
							{
								m_boxScript.SyntaxEditor.Text = Settings.GetString("Text_Encrypted");
							}
							break;

						case LogCommandType.Rename:
							// This branch has no encrypted-object catch, so any exception falls
							// through to the outer handler and the error panel.
							m_pnlScript.BringToFront();
							m_boxScript.SyntaxEditor.Text = ScriptGenerator.GetRedoSQL(logRecord);
							break;

						default:
							m_pnlScript.BringToFront();
							try
							{
								m_boxScript.SyntaxEditor.Text = ScriptGenerator.GetRedoSQL(logRecord);
							}
							catch (ObjectEncryptedException)
							{
								m_boxScript.SyntaxEditor.Text = Settings.GetString("Text_Encrypted");
							}
							break;
					}
				}
				else
				{
					// Outside DDL mode the grid is always used. Text-mix and text-tree contexts
					// get blob-node rows, boot changes go to loadBootRow, and everything else gets
					// per-column rows.
					m_pnlTable.BringToFront();
					if (m_logRecord.Context == LogContext.LCX_TEXT_MIX || m_logRecord.Context == LogContext.LCX_TEXT_TREE)
                        loadTextMixRow();
                    else if (m_logRecord.IsBootChange)
						loadBootRow();
					else
						loadDataRow();
					m_grid.DataSource = m_data;
				}
			}
			catch (System.Exception ex)
			{
				// The message of whatever failed replaces the display; a partly filled m_data may
				// remain, but the grid stays unbound unless the failure came after binding.
				m_pnlError.BringToFront();
				m_lblError.Text = ex.Message;
			}
		}

		/// <summary>
		/// Utype 0, or a Utype equal to Xtype, means the column's own TypeName is used. Otherwise
		/// the type is looked up in the system tables as of the record's current LSN. For example,
		/// Utype 0 returns TypeName directly, while an unmatched Utype whose lookup returns null
		/// also falls back to TypeName.
		/// </summary>
		private string getTypeName(ColumnInfo column)
		{
			if (column.Utype == 0 || column.Utype == (int)column.Xtype)
				return column.TypeName;
			TypeInfo type = m_logRecord.Reader.SysTables.GetTypeInfo(m_logRecord.CurrentLSN, column.Utype);
			if (type == null)
				return column.TypeName;
			return type.Name;
		}

		#endregion

		#region Data

        /// <summary>
        /// Defines ten columns. The key is an int, name and type are strings, and the value and
        /// helper columns are typed object so they can hold strings, marker objects, BlobPointer,
        /// ColumnInfo or BlobNodeRow as each loader needs.
        /// </summary>
        private void createData()
        {
            m_data = new DataTable();
            DataColumn column = m_data.Columns.Add();
            column.ColumnName = "key";
            column.DataType = typeof(int);
            column = m_data.Columns.Add();
            column.ColumnName = "name";
            column.DataType = typeof(string);
            column = m_data.Columns.Add();
            column.ColumnName = "type";
            column.DataType = typeof(string);
            column = m_data.Columns.Add();
            column.ColumnName = "old_value";
            column.DataType = typeof(object);
            column = m_data.Columns.Add();
            column.ColumnName = "new_value";
            column.DataType = typeof(object);
            column = m_data.Columns.Add();
            column.ColumnName = "_data";
            column.DataType = typeof(object);
            column = m_data.Columns.Add();
            column.ColumnName = "_data_old";
            column.DataType = typeof(object);
            column = m_data.Columns.Add();
            column.ColumnName = "_data_new";
            column.DataType = typeof(object);
            column = m_data.Columns.Add();
            column.ColumnName = "_button_old";
            column.DataType = typeof(object);
            column = m_data.Columns.Add();
            column.ColumnName = "_button_new";
            column.DataType = typeof(object);
        }

		/// <summary>
		/// Adds one grid row per column of the object, with the ColumnInfo kept in _data for the
		/// indicator drawing and the image menu. A null OldValue or NewValue leaves that cell as
		/// DBNull.
		/// </summary>
		private void loadDataRow()
		{
			if (m_objectInfo == null || m_objectInfo.Columns == null)
				return;
			foreach(ColumnInfo column in m_objectInfo.Columns)
			{
				DataRow row = m_data.NewRow();
				row["key"] = column.KeyId;
				row["name"] = column.Name;
				row["type"] = getTypeName(column);
				// The order of checks matters. A BlobPointer outside DDL mode becomes its
				// PointerInfo. The DBEmpty, DBUnknown and DBUnchanged markers stay objects so
				// RowCellStyle can detect them. A BlobPointer in DDL mode stays an object, which
				// RowCellStyle centres in blue. Anything else becomes a display string, with 256
				// passed as the second argument to ValueToString.
				if (column.OldValue != null) 
					if (column.OldValue is BlobPointer && !ShowDDL)
						row["old_value"] = (column.OldValue as BlobPointer).PointerInfo;
					else if (column.OldValue is DBEmpty || column.OldValue is DBUnknown || column.OldValue is DBUnchanged)
						row["old_value"] = column.OldValue;
					else if (column.OldValue is BlobPointer)
						row["old_value"] = column.OldValue;
					else
						row["old_value"] = DataReader.ValueToString(column.OldValue, 256);
				if (column.NewValue != null)
					if (column.NewValue is BlobPointer && !ShowDDL)
						row["new_value"] = (column.NewValue as BlobPointer).PointerInfo;
					else if (column.NewValue is DBEmpty || column.NewValue is DBUnknown || column.NewValue is DBUnchanged)
						row["new_value"] = column.NewValue;
					else if (column.NewValue is BlobPointer)
						row["new_value"] = column.NewValue;
					else
						row["new_value"] = DataReader.ValueToString(column.NewValue, 256);
				row["_data"] = column;
				m_data.Rows.Add(row);
			}
		}

		private void loadBootRow()
		{
			return;
		}

		private void loadBootRowData(string name, object oldValue, object newValue)
		{
			DataRow row = m_data.NewRow();
			row["name"] = name;
			row["old_value"] = oldValue == null ? string.Empty : oldValue.ToString();
			row["new_value"] = newValue == null ? string.Empty : newValue.ToString();
			m_data.Rows.Add(row);
		}

		/// <summary>
		/// An insert loads only the new node and a delete only the old one; row and column
		/// modifications load both, new first, into shared rows matched by name. For example, a
		/// modify produces one "Node Type" row with both sides filled.
		/// </summary>
		private void loadTextMixRow()
		{
			if (m_logRecord.Operation == LogOperation.LOP_INSERT_ROWS || m_logRecord.Operation == LogOperation.LOP_MODIFY_ROW || m_logRecord.Operation == LogOperation.LOP_MODIFY_COLUMNS)
			{
				BlobNodeRow node = m_logRecord.Reader.GetBlobNodeNew(m_logRecord);
				if (node != null) loadTextMixData(node, "new_value");
			}
			if (m_logRecord.Operation == LogOperation.LOP_DELETE_ROWS || m_logRecord.Operation == LogOperation.LOP_MODIFY_ROW || m_logRecord.Operation == LogOperation.LOP_MODIFY_COLUMNS)
			{
				BlobNodeRow node = m_logRecord.Reader.GetBlobNodeOld(m_logRecord);
				if (node != null) loadTextMixData(node, "old_value");
			}
		}

		/// <summary>
		/// Adds labelled rows for one blob node. Update Sequence appears only for the three 8
		/// variants, and Data Size and Data only for data nodes. Level, link counts and three rows
		/// per link appear only for internal and root nodes.
		/// </summary>
		private void loadTextMixData(BlobNodeRow node, string valueColumn)
		{
			if (node == null)
				return;
			loadTextMixDataRow("Node Type", valueColumn, node.NodeType.ToString());
			loadTextMixDataRow("Time Stamp", valueColumn, DataReader.ValueToString(node.TimeStamp));
            if (node.NodeType == BlobNodeType.Data8 || node.NodeType == BlobNodeType.IntNode8 || node.NodeType == BlobNodeType.RootNode8)
				loadTextMixDataRow("Update Sequence", valueColumn, DataReader.ValueToString(node.UpdateSequence));
            if (node.NodeType == BlobNodeType.Data8 || node.NodeType == BlobNodeType.Data2)
			{
				loadTextMixDataRow("Data Size", valueColumn, DataReader.ValueToString(node.DataSize));
				DataRow row = loadTextMixDataRow("Data", valueColumn, DataReader.ValueToString(node.GetNodeData()));
				// Keeping the node in the side-specific helper column is what lets getCellPopup
				// offer the blob data menu and lets its handlers reread the full bytes.
				if (valueColumn == "old_value")
					row["_data_old"] = node;
				else if (valueColumn == "new_value")
					row["_data_new"] = node;
			}
            if (node.NodeType == BlobNodeType.IntNode8 || node.NodeType == BlobNodeType.RootNode8 || node.NodeType == BlobNodeType.RootNode2)
			{
				loadTextMixDataRow("Level", valueColumn, DataReader.ValueToString(node.Level));
				loadTextMixDataRow("Maximum Links", valueColumn, DataReader.ValueToString(node.MaxLinkCount));
				loadTextMixDataRow("Current Links", valueColumn, DataReader.ValueToString(node.LinkCount));
				for (int i=0; i<node.LinkCount; i++)
				{
					BlobNodeLink link = node.GetLink(i);
					// A null link ends the whole method, so later links get no rows.
					if (link == null)
						return;
					loadTextMixDataRow("Link["+i.ToString()+"].DataSize", valueColumn, DataReader.ValueToString(link.BlobSize));
					loadTextMixDataRow("Link["+i.ToString()+"].PageID", valueColumn, DataReader.ValueToString(link.PageID));
					loadTextMixDataRow("Link["+i.ToString()+"].SlotID", valueColumn, DataReader.ValueToString(link.SlotID));
				}
			}
		}

		/// <summary>
		/// Finds an existing row by an exact name match with a linear scan, or creates one. New
		/// rows start both sides as DBEmpty, so a side the record does not supply shows as an empty
		/// marker. Text longer than 256 characters is cut to 256 and "..." is appended, giving 259
		/// characters.
		/// </summary>
		private DataRow loadTextMixDataRow(string name, string valueColumn, string value)
		{
			DataRow row = null;
			for (int i=0; i<m_data.Rows.Count; i++)
			{
				if (m_data.Rows[i]["name"].ToString() == name)
				{
					row = m_data.Rows[i];
					break;
				}
			}
			if (row == null)
			{
				row = m_data.NewRow();
				row["name"] = name;
				row["old_value"] = DBEmpty.Value;
				row["new_value"] = DBEmpty.Value;
				m_data.Rows.Add(row);
			}
			if (value.Length > 256)
				row[valueColumn] = value.Substring(0, 256)+"...";
			else
				row[valueColumn] = value;
			return row;
		}

		/// <summary>
		/// Chooses the popup menu for a cell. A blob node with DataSize above 0 in the matching
		/// helper column gives the blob data menu, and that check comes first. A BlobPointer held
		/// by the row's ColumnInfo on that side gives the image menu. The name and type columns,
		/// and any other cell, get null.
		/// </summary>
		private PopupMenu getCellPopup(GridColumn column, int rowHandle)
		{
			DataRow row = m_gridView.GetDataRow(rowHandle);
			if (column == m_colOldValue)
			{
				if (row["_data_old"] is BlobNodeRow && (row["_data_old"] as BlobNodeRow).DataSize > 0)
					return m_menuBlobData;
				if (row["_data"] is ColumnInfo && (row["_data"] as ColumnInfo).OldValue is BlobPointer)
					return m_menuImage;
			}
			else if (column == m_colNewValue)
			{
				if (row["_data_new"] is BlobNodeRow && (row["_data_new"] as BlobNodeRow).DataSize > 0)
					return m_menuBlobData;
				if (row["_data"] is ColumnInfo && (row["_data"] as ColumnInfo).NewValue is BlobPointer)
					return m_menuImage;
			}
			return null;
		}

		#endregion

		#region Grid events

		/// <summary>
		/// Custom drawing applies only to rows that carry a ColumnInfo; blob-node rows keep the
		/// default indicator. The indicator is painted in the normal state with no image, then
		/// image 1 of m_imagesIndicator is centred on top when KeyId is positive. For example,
		/// bounds 20 wide and an image 16 wide give an X offset of (20-16)/2 = 2.
		/// </summary>
		private void m_gridView_CustomDrawRowIndicator(object sender, DevExpress.XtraGrid.Views.Grid.RowIndicatorCustomDrawEventArgs e)
		{
			e.Handled = false;
			DataRow row = m_gridView.GetDataRow(e.RowHandle);
			if (row != null)
			{
				ColumnInfo info = row["_data"] as ColumnInfo;
				if (info != null)
				{
					e.Info.State = DevExpress.Utils.Drawing.ObjectState.Normal;
					e.Info.ImageIndex = -1;

					e.Painter.DrawObject(e.Info);

					if (info.KeyId > 0)
					{
						Image image = m_imagesIndicator.Images[1];
						Rectangle r = e.Bounds;
						r.X += (e.Bounds.Width - image.Width) / 2;
						r.Width = image.Width;
						r.Y += (e.Bounds.Height - image.Height) / 2;
						r.Height = image.Height;
						e.Graphics.DrawImage(image, r);
					}
					e.Handled = true;
				}
			}
		}

		private void m_gridView_RowCellStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowCellStyleEventArgs e)
		{
			// Only the two value columns get special styling; the name and type columns keep the
			// grid defaults.
			if (e.Column == m_colOldValue || e.Column == m_colNewValue)
			{
				DataRow row = m_gridView.GetDataRow(e.RowHandle);
				if (row != null)
				{
					object value = null;
					if (e.Column == m_colOldValue)
						value = row["old_value"];
					else if (e.Column == m_colNewValue)
						value = row["new_value"];
					// Empty and unchanged markers get a light background, blue centred text and no
					// further checks; unknown uses red text instead.
					if (value is DBEmpty || value is DBUnchanged)
					{
						e.Appearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
						e.Appearance.ForeColor = Color.Blue;
						e.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
						return;
					}
					else if (value is DBUnknown)
					{
						e.Appearance.BackColor = Color.FromKnownColor(KnownColor.ControlLight);
						e.Appearance.ForeColor = Color.Red;
						e.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
						return;
					}
					else if (value is BlobPointer)
					{
						e.Appearance.ForeColor = Color.Blue;
						e.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
						return;
					}

					// Both sides are compared regardless of which value cell is being styled, so
					// the pair is coloured blue together whenever neither side is an empty,
					// unknown or pointer marker and the stored objects are not equal.
					object value1 = row["old_value"];
					object value2 = row["new_value"];
					if (!(value1 is DBEmpty) && !(value1 is DBUnknown) && !(value1 is BlobPointer) &&
						!(value2 is DBEmpty) && !(value2 is DBUnknown) && !(value2 is BlobPointer) &&
						!value1.Equals(value2))
					{
						e.Appearance.ForeColor = Color.Blue;
					}
				}
			}
		}

		/// <summary>
		/// For cells that have a popup, the text is drawn in the bounds minus the glyph width, with
		/// ellipsis trimming, and the glyph is drawn at the right edge. For example, a cell 100
		/// wide with a 16-wide glyph gives 84 for text and the glyph at Right-16.
		/// </summary>
		private void m_gridView_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
		{
			if (getCellPopup(e.Column, e.RowHandle) != null)
			{
				Image image = m_imagesCell.Images[0];
				Rectangle r = e.Bounds;
				r.Width -= image.Width;
				e.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
				e.Appearance.Options.UseTextOptions = true;
				e.Appearance.DrawString(e.Cache, e.DisplayText, r, e.Appearance.GetStringFormat());

				r = e.Bounds;
				r.X = r.Right - image.Width;
				r.Width = image.Width;
				Settings.Images.DrawImage(e.Graphics, r, image);
				// The stored rectangle is in the same coordinates as the grid hit point, which is
				// what MouseDown tests against.
				m_buttons[e.Column.Name+":"+e.RowHandle] = r;

				e.Handled = true;
			}
			else
				m_buttons.Remove(e.Column.Name+":"+e.RowHandle);
		}

		/// <summary>
		/// A right click moves focus to the clicked cell before opening its menu, because every
		/// menu handler reads FocusedRowHandle and FocusedColumn. A left click opens the menu only
		/// when it lands inside the cached glyph rectangle.
		/// </summary>
		private void m_gridView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo hi = m_gridView.CalcHitInfo(e.X, e.Y);
			if (hi.InRowCell)
			{
				if (e.Button == MouseButtons.Right && e.Clicks == 1)
				{
					m_gridView.FocusedRowHandle = hi.RowHandle;
					m_gridView.FocusedColumn = hi.Column;
					PopupMenu popup = getCellPopup(hi.Column, hi.RowHandle);
					if (popup != null)
                        popup.ShowPopup(Cursor.Position);
				}
                else if (e.Button == MouseButtons.Left && e.Clicks == 1)
				{
					PopupMenu popup = getCellPopup(hi.Column, hi.RowHandle);
					if (popup != null && m_buttons.ContainsKey(hi.Column.Name+":"+hi.RowHandle))
					{
						if (((Rectangle)m_buttons[hi.Column.Name+":"+hi.RowHandle]).Contains(hi.HitPoint))
						{
							popup.ShowPopup(Cursor.Position);
						}
					}
				}
			}
		}

		#endregion
		
		#region Blob Menu

		/// <summary>
		/// The three blob handlers differ only in how DataViewForm renders the node bytes (binary,
		/// text or NText). Failures are logged through Settings.WriteLog rather than thrown.
		/// </summary>
		private void m_btnBlobImage_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			try 
			{
				DataRow row = m_gridView.GetDataRow(m_gridView.FocusedRowHandle);
				BlobNodeRow blobNodeRow = null;
				if (m_gridView.FocusedColumn == m_colOldValue)
					blobNodeRow = row["_data_old"] as BlobNodeRow;
				else if (m_gridView.FocusedColumn == m_colNewValue)
					blobNodeRow = row["_data_new"] as BlobNodeRow;
				// A missing node, or a node whose DataSize is 0, opens nothing; this matches the
				// DataSize check getCellPopup made before offering the menu.
				if (blobNodeRow == null || blobNodeRow.DataSize == 0)
					return;
				DataViewForm form = new DataViewForm();
				form.ShowBinary(blobNodeRow.GetNodeData());
			}
			catch (System.Exception ex)
			{
				Settings.WriteLog(ex, true);
			}
		}
  
		private void m_btnBlobText_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			try 
			{
				DataRow row = m_gridView.GetDataRow(m_gridView.FocusedRowHandle);
				BlobNodeRow blobNodeRow = null;
				if (m_gridView.FocusedColumn == m_colOldValue)
					blobNodeRow = row["_data_old"] as BlobNodeRow;
				else if (m_gridView.FocusedColumn == m_colNewValue)
					blobNodeRow = row["_data_new"] as BlobNodeRow;
				if (blobNodeRow == null || blobNodeRow.DataSize == 0)
					return;
				DataViewForm form = new DataViewForm();
				form.ShowText(blobNodeRow.GetNodeData());
			}
			catch (System.Exception ex)
			{
				Settings.WriteLog(ex, true);
			}
		}

		private void m_btnBlobNText_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			try 
			{
				DataRow row = m_gridView.GetDataRow(m_gridView.FocusedRowHandle);
				BlobNodeRow blobNodeRow = null;
				if (m_gridView.FocusedColumn == m_colOldValue)
					blobNodeRow = row["_data_old"] as BlobNodeRow;
				else if (m_gridView.FocusedColumn == m_colNewValue)
					blobNodeRow = row["_data_new"] as BlobNodeRow;
				if (blobNodeRow == null || blobNodeRow.DataSize == 0)
					return;
				DataViewForm form = new DataViewForm();
				form.ShowNText(blobNodeRow.GetNodeData());
			}
			catch (System.Exception ex)
			{
				Settings.WriteLog(ex, true);
			}
		}

		#endregion

		#region Image Menu

		/// <summary>
		/// Takes the BlobPointer for the focused side from the row's ColumnInfo and asks the reader
		/// for its size first. A negative size reports that the blob cannot be rebuilt, and a size
		/// above 8192 reports it is too large, passing the size into the message. Only then is the
		/// blob read and shown as a string.
		/// </summary>
		private void m_btnShowImage_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			try 
			{
				DataRow row = m_gridView.GetDataRow(m_gridView.FocusedRowHandle);
				ColumnInfo column = row["_data"] as ColumnInfo;
				if (column == null)
					return;
				BlobPointer pointer = null;
				if (m_gridView.FocusedColumn == m_colOldValue)
					pointer = column.OldValue as BlobPointer;
				else if (m_gridView.FocusedColumn == m_colNewValue)
					pointer = column.NewValue as BlobPointer;
				if (pointer == null)
					return;
				long size = m_logRecord.Reader.ReadBlobSize(m_logRecord.CurrentLSN, pointer, new CallbackHandler(this, m_logRecord.Reader));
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
				// A null result is treated the same as a negative size: the blob could not be
				// rebuilt.
				object value = m_logRecord.Reader.ReadBlob(m_logRecord.CurrentLSN, pointer, new CallbackHandler(this, m_logRecord.Reader));
				if (value == null)
				{
					MessageBoxAdv.ShowError(this, Settings.GetString("Error_CannotReconstructBlob1"));
					return;
				}
				DataViewForm form = new DataViewForm();
				form.ShowString(DataReader.ValueToString(value));
			}
			catch (System.Exception ex)
			{
				Settings.WriteLog(ex, true);
			}
		}

		/// <summary>
		/// Writes the focused side's blob to a file chosen in the save dialog. The stream is closed
		/// in the inner finally and the wait indicator hidden in the outer one, so both happen even
		/// when writing throws.
		/// </summary>
		private void m_btnSaveImage_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			try 
			{
				DataRow row = m_gridView.GetDataRow(m_gridView.FocusedRowHandle);
				ColumnInfo column = row["_data"] as ColumnInfo;
				if (column == null)
					return;
				BlobPointer pointer = null;
				if (m_gridView.FocusedColumn == m_colOldValue)
					pointer = column.OldValue as BlobPointer;
				else if (m_gridView.FocusedColumn == m_colNewValue)
					pointer = column.NewValue as BlobPointer;
				if (pointer == null)
					return;
				if (m_dlgSave.ShowDialog(this) == DialogResult.OK)
				{
                    // The control repaints before the wait indicator is shown.
                    this.Refresh();
                    Quest.LogReader.SqlServer.UI.Controls.WaitControl.ShowWait(this);
                    bool written;
                    try
                    {
                        string fileName = m_dlgSave.FileName;
                        System.IO.Stream output = System.IO.File.Create(fileName);
                        try
                        {
                            written = m_logRecord.Reader.WriteBlob(m_logRecord.CurrentLSN, pointer, output, new CallbackHandler(this, m_logRecord.Reader));
                        }
                        finally
                        {
                            output.Close();
                        }
                    }
                    finally
                    {
                        Quest.LogReader.SqlServer.UI.Controls.WaitControl.HideWait(this);
                    }
                    // A false return from WriteBlob shows the cannot-rebuild error after the wait
                    // indicator is gone.
                    if (!written)
                        MessageBoxAdv.ShowError(this, Settings.GetString("Error_CannotReconstructBlob1"));
				}
			}
			catch (System.Exception ex)
			{
				Settings.WriteLog(ex, true);
			}
		}
		#endregion
	}
}

/*
 * Lists the DML and DDL records of one transaction in a read-only grid and lets the user jump from
 * a row to the same record in the full log view. ShowTransaction scans the reader's records
 * between the transaction's begin and end indexes and wraps each match in a row descriptor. The
 * grid columns bind to that descriptor's properties by name. A right-click focuses the row under
 * the cursor and picks a context menu. A menu click posts a window message back to this control,
 * and WndProc turns that message into executeAction, which works on the focused row.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.UI.Base;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.UI.Modes;

namespace Quest.LogReader.SqlServer.UI.Modes.LogRecordControls
{
	public class RecordTRNRecordsControl : ModeControlBase, IModeHandler
	{
		/// <summary>
		/// Private window message that carries an ActionCode in WParam. PostMessage queues it, so
		/// the action runs from the message loop after the menu's click handler has returned.
		/// </summary>
		private const uint WM_EXECUTE_ACTION = 0x8001;

		private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
		private DevExpress.XtraGrid.GridControl m_grid;
		private DevExpress.XtraGrid.Views.Grid.GridView m_gridView;
		private DevExpress.XtraGrid.Columns.GridColumn m_colCommand;
		private DevExpress.XtraGrid.Columns.GridColumn m_colTable;
		private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox m_edtCommand;
		private DevExpress.XtraBars.PopupMenu m_popupMenu;
		private DevExpress.XtraBars.BarManager m_toolsManager;
		private DevExpress.XtraBars.BarDockControl barDockControlTop;
		private DevExpress.XtraBars.BarDockControl barDockControlBottom;
		private DevExpress.XtraBars.BarDockControl barDockControlLeft;
		private DevExpress.XtraBars.BarDockControl barDockControlRight;
		private DevExpress.XtraBars.BarButtonItem m_btnFindInFullLog;
		private System.Windows.Forms.ImageList m_toolsImages;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit m_chkCheked;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList m_imagesCheck;
		private DevExpress.XtraBars.PopupMenu m_popupEmpty;
		private DevExpress.XtraGrid.Columns.GridColumn m_colManagedTable;
		private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit m_edtDate;

		/// <summary>
		/// Row descriptors bound to the grid. This is null until the first ShowTransaction that has
		/// both a transaction and a reader.
		/// </summary>
		private ArrayList m_data = null;
		private LogReaderSQL m_reader = null;
		private LogTransaction m_transaction = null;

		public RecordTRNRecordsControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			GridHelper.SetDefaultGridProperties(m_grid);
			m_edtCommand.SmallImages = Settings.Images.Commands;
			// Adds one combo item per command type, using the numeric value as both the item value
			// and the image index. A row's integer Command therefore shows the matching name and
			// icon.
			foreach(LogCommandType commandType in Enum.GetValues(typeof(LogCommandType)))
			{
				m_edtCommand.Items.Add(new DevExpress.XtraEditors.Controls.ImageComboBoxItem(LogCommandName.GetCommandName(commandType), (int)commandType, (int)commandType));
			}
			// Makes the date editor treat DateTime.MinValue as an empty date.
			m_edtDate.NullDate = DateTime.MinValue;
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordTRNRecordsControl));
			this.m_grid = new DevExpress.XtraGrid.GridControl();
			this.m_gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.m_colCommand = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_edtCommand = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
			this.m_colTable = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_colManagedTable = new DevExpress.XtraGrid.Columns.GridColumn();
			this.m_imagesCheck = new System.Windows.Forms.ImageList(this.components);
			this.m_chkCheked = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.m_edtDate = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
			this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.m_popupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
			this.m_btnFindInFullLog = new DevExpress.XtraBars.BarButtonItem();
			this.m_toolsManager = new DevExpress.XtraBars.BarManager(this.components);
			this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
			this.m_toolsImages = new System.Windows.Forms.ImageList(this.components);
			this.m_popupEmpty = new DevExpress.XtraBars.PopupMenu(this.components);
			((System.ComponentModel.ISupportInitialize)(this.m_grid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_gridView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtCommand)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_chkCheked)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtDate)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_popupMenu)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_toolsManager)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_popupEmpty)).BeginInit();
			this.SuspendLayout();
			// 
			// m_grid
			// 
			resources.ApplyResources(this.m_grid, "m_grid");
			this.m_grid.EmbeddedNavigator.Buttons.Append.Visible = false;
			this.m_grid.EmbeddedNavigator.Buttons.CancelEdit.Visible = false;
			this.m_grid.EmbeddedNavigator.Buttons.Edit.Visible = false;
			this.m_grid.EmbeddedNavigator.Buttons.EndEdit.Visible = false;
			this.m_grid.EmbeddedNavigator.Buttons.Remove.Visible = false;
			this.m_grid.EmbeddedNavigator.Name = "";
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
				this.m_colCommand,
				this.m_colTable,
				this.m_colManagedTable});
			this.m_gridView.GridControl = this.m_grid;
			this.m_gridView.Images = this.m_imagesCheck;
			this.m_gridView.Name = "m_gridView";
			this.m_gridView.OptionsMenu.EnableColumnMenu = false;
			this.m_gridView.OptionsMenu.EnableFooterMenu = false;
			this.m_gridView.OptionsMenu.EnableGroupPanelMenu = false;
			this.m_gridView.OptionsView.RowAutoHeight = true;
			this.m_gridView.OptionsView.ShowGroupPanel = false;
			resources.ApplyResources(this.m_gridView, "m_gridView");
			// 
			// m_colCommand
			// 
			resources.ApplyResources(this.m_colCommand, "m_colCommand");
			this.m_colCommand.ColumnEdit = this.m_edtCommand;
			this.m_colCommand.FieldName = "Command";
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
			// m_imagesCheck
			// 
			this.m_imagesCheck.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagesCheck.ImageStream")));
			this.m_imagesCheck.TransparentColor = System.Drawing.Color.Teal;
			this.m_imagesCheck.Images.SetKeyName(0, "");
			this.m_imagesCheck.Images.SetKeyName(1, "");
			this.m_imagesCheck.Images.SetKeyName(2, "");
			this.m_imagesCheck.Images.SetKeyName(3, "");
			// 
			// m_chkCheked
			// 
			resources.ApplyResources(this.m_chkCheked, "m_chkCheked");
			this.m_chkCheked.Name = "m_chkCheked";
			this.m_chkCheked.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Unchecked;
			// 
			// m_edtDate
			// 
			resources.ApplyResources(this.m_edtDate, "m_edtDate");
			this.m_edtDate.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.m_edtDate.DisplayFormat.FormatString = "g";
			this.m_edtDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
			this.m_edtDate.Mask.EditMask = resources.GetString("m_edtDate.Mask.EditMask");
			this.m_edtDate.Name = "m_edtDate";
			this.m_edtDate.ReadOnly = true;
			// 
			// gridView1
			// 
			this.gridView1.Name = "gridView1";
			// 
			// m_popupMenu
			// 
			this.m_popupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(this.m_btnFindInFullLog, true)});
			this.m_popupMenu.Manager = this.m_toolsManager;
			this.m_popupMenu.Name = "m_popupMenu";
			// 
			// m_btnFindInFullLog
			// 
			resources.ApplyResources(this.m_btnFindInFullLog, "m_btnFindInFullLog");
			this.m_btnFindInFullLog.Id = 5;
			this.m_btnFindInFullLog.ImageIndex = 4;
			this.m_btnFindInFullLog.Name = "m_btnFindInFullLog";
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
				this.m_btnFindInFullLog});
			this.m_toolsManager.MaxItemId = 10;
			this.m_toolsManager.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.m_toolsManager_ItemClick);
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
			// 
			// m_popupEmpty
			// 
			this.m_popupEmpty.Manager = this.m_toolsManager;
			this.m_popupEmpty.Name = "m_popupEmpty";
			// 
			// RecordTRNRecordsControl
			// 
			this.Controls.Add(this.m_grid);
			this.Controls.Add(this.barDockControlLeft);
			this.Controls.Add(this.barDockControlRight);
			this.Controls.Add(this.barDockControlBottom);
			this.Controls.Add(this.barDockControlTop);
			this.Name = "RecordTRNRecordsControl";
			resources.ApplyResources(this, "$this");
			((System.ComponentModel.ISupportInitialize)(this.m_grid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_gridView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtCommand)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_chkCheked)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_edtDate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_popupMenu)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_toolsManager)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_popupEmpty)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		public LogRecord ActiveRecord
		{
			get{return getActiveRecord();}
		}

		/// <summary>
		/// A negative begin index is clamped to 0, and a negative end index means "to the last
		/// record". For example, begin -1 and end -1 on a 500-record log scans indexes 0 to 499.
		/// Records are kept only if their TransactionID matches this transaction and they are DML
		/// or DDL. A null transaction or reader clears the grid but leaves m_data as it was.
		/// </summary>
		public void ShowTransaction(LogTransaction transaction, LogReaderSQL reader)
		{
			m_reader = reader;
			m_transaction = transaction;
			if(m_transaction == null || m_reader == null)
			{
				m_grid.DataSource = null;
				return;
			}

			m_data = new ArrayList();
			long begIndex = m_transaction.BegRecordIndex;
			if(begIndex < 0)
				begIndex = 0;
			long endIndex = m_transaction.EndRecordIndex;
			if(endIndex < 0)
				endIndex = m_reader.Records.Count - 1;

			for(long i = begIndex; i <= endIndex; i++)
			{
				LogRecord record = m_reader.Records[i];
				if(record.TransactionID != m_transaction.TransactionID)
					continue;
				if(record.IsDML || record.IsDDL)
					m_data.Add(new LogRecordDecriptor(record));
			}
			m_grid.DataSource = m_data;
		}

		/// <summary>
		/// Returns null when nothing is loaded, when no data row has focus (a negative handle), or
		/// when the focused row is not a descriptor.
		/// </summary>
		private LogRecord getActiveRecord()
		{
			if(m_data == null)
				return null;
			int rowHandle = m_gridView.FocusedRowHandle;
			if(rowHandle < 0)
				return null;
			LogRecordDecriptor descriptor = m_gridView.GetRow(rowHandle) as LogRecordDecriptor;
			if(descriptor != null)
				return descriptor.Record;
			return null;
		}

		/// <summary>
		/// The find command is enabled only when a record is focused and a modes container exists
		/// to switch to.
		/// </summary>
		private void invalidateActions()
		{
			LogRecord record = getActiveRecord();
			if(record == null)
			{
				m_btnFindInFullLog.Enabled = false;
				return;
			}
			m_btnFindInFullLog.Enabled = ModesContainer != null;
		}

		/// <summary>
		/// Focuses the row under a right-click before the menu opens, so the posted action works on
		/// the clicked row. Clicking empty grid space shows the empty menu instead.
		/// </summary>
		private void m_grid_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button != MouseButtons.Right)
				return;

			DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo hitInfo = m_gridView.CalcHitInfo(new System.Drawing.Point(e.X, e.Y));
			if(hitInfo.RowHandle >= 0)
			{
				m_gridView.FocusedRowHandle = hitInfo.RowHandle;
				invalidateActions();
				m_toolsManager.SetPopupContextMenu(m_grid, m_popupMenu);
				return;
			}
			invalidateActions();
			m_toolsManager.SetPopupContextMenu(m_grid, m_popupEmpty);
		}

		/// <summary>
		/// Only the find button maps to an action. Any other item returns before anything is
		/// posted.
		/// </summary>
		private void m_toolsManager_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			ActionCode actionCode = ActionCode.None;
			if(e.Item == m_btnFindInFullLog)
				actionCode = ActionCode.FindInFullLog;
			else
				return;
			BaseForm.PostMessage(this.Handle, WM_EXECUTE_ACTION, (uint)(int)actionCode, 0);
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			if(m.Msg == WM_EXECUTE_ACTION)
			{
				executeAction((ActionCode)m.WParam.ToInt32());
				return;
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// Returns false without acting when there is no reader, no focused record, or an unknown
		/// action code. An exception is logged and shown to the user, and the method then still
		/// refreshes button state and returns true.
		/// </summary>
		private bool executeAction(ActionCode actionCode)
		{
			if(m_reader == null)
				return false;

			try
			{
				LogRecord record = getActiveRecord();
				if(record == null)
					return false;

				if(actionCode == ActionCode.FindInFullLog)
					execFindInFullLog(record);
				else
					return false;
			}
			catch(Exception ex)
			{
				Settings.WriteLog(ex, false);
				MessageBoxAdv.ShowError(this, ex.Message);
			}
			invalidateActions();
			return true;
		}

		/// <summary>
		/// Switches the container to the "LogFull" mode and asks the mode now shown to select the
		/// same record. If the shown mode is still this control, nothing further happens. If the
		/// new mode cannot find the record, the user is told it was not found.
		/// </summary>
		private void execFindInFullLog(LogRecord record)
		{
			ModesContainerControl container = ModesContainer;
			if(container == null)
				return;
			container.SetMode("LogFull");
			if(container.ShowMode != this && !container.ShowMode.SetActiveRecord(record))
				MessageBoxAdv.ShowInfo(this, Settings.GetString("Info_RecordNotFound"));
		}

		/// <summary>
		/// Grid row wrapper around one LogRecord. The Command, Table and ManagedTable property
		/// names must match the columns' FieldName values.
		/// </summary>
		private class LogRecordDecriptor
		{
			private LogRecord m_record;
			private bool m_checked = false;
			private System.Drawing.Rectangle m_checkRect = System.Drawing.Rectangle.Empty;

			public LogRecordDecriptor(LogRecord record)
			{
				m_record = record;
			}

			public LogRecord Record
			{
				get{return m_record;}
			}

			public System.Drawing.Rectangle CheckRectangle
			{
				get{return m_checkRect;}
				set{m_checkRect = value;}
			}

			public bool Checked
			{
				get{return m_checked;}
				set{m_checked = value;}
			}

			/// <summary>
			/// Exposed as int so it matches the command combo's item values.
			/// </summary>
			public int Command
			{
				get{return (int)m_record.CommandType;}
			}

			/// <summary>
			/// For DDL, the old object's name is preferred, then the new one, otherwise empty. For
			/// other records, owner "dbo" with object "Orders" gives "dbo.Orders", and an empty
			/// owner gives just "Orders".
			/// </summary>
			public string Table
			{
				get
				{
					if(m_record.IsDDL)
					{
						if(m_record.DDLInfo.OldObjectInfo != null)
							return m_record.DDLInfo.OldObjectInfo.FullName;
						if(m_record.DDLInfo.NewObjectInfo != null)
							return m_record.DDLInfo.NewObjectInfo.FullName;
						return string.Empty;
					}
					if(m_record.Owner != string.Empty)
						return m_record.Owner + '.' + m_record.ObjectName;
					return m_record.ObjectName;
				}
			}

			/// <summary>
			/// For a DDL rename this is the new object name. Other DDL records give the parent
			/// object's name if there is one. Non-DDL records always give an empty string.
			/// </summary>
			public string ManagedTable
			{
				get
				{
					if(m_record.IsDDL)
					{
						if(m_record.DDLInfo.Command == LogCommandType.Rename)
							return m_record.DDLInfo.NewObjectInfo.FullName;
						if(m_record.DDLInfo.ParentInfo != null)
							return m_record.DDLInfo.ParentInfo.FullName;
					}
					return string.Empty;
				}
			}

			public DateTime Date
			{
				get{return m_record.OperationDate;}
			}

			public string Transaction
			{
				get{return m_record.TransactionID.ToString();}
			}

			/// <summary>
			/// Host, Login and Application all fall back to an empty string when the record has no
			/// SPID info.
			/// </summary>
			public string Host
			{
				get
				{
					if(m_record.SPIDInfo != null)
						return m_record.SPIDInfo.Host;
					return string.Empty;
				}
			}

			public string Login
			{
				get
				{
					if(m_record.SPIDInfo != null)
						return m_record.SPIDInfo.SQLLogin;
					return string.Empty;
				}
			}

			public string Application
			{
				get
				{
					if(m_record.SPIDInfo != null)
						return m_record.SPIDInfo.Application;
					return string.Empty;
				}
			}
		}
	}
}

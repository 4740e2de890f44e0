/*
 * Shows one log record as a header above tabs for data, user, redo and undo, with an optional
 * filter tab placed first. Setting LogRecord works out an ObjectInfo: parsed table info for DML
 * records, or the old/new object info for DDL records. It then passes the same record and info
 * pair to every child control's ShowRecord. The designer adds the filter tab, but the constructor
 * removes it. ShowFilter puts it back and gives it the reader saved by ResetReader, so ResetReader
 * should be called before the filter is shown.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using Quest.LogReader.SqlServer.UI.Modes.FilterControls;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Controls;

namespace Quest.LogReader.SqlServer.UI.Modes.LogRecordControls
{
	/// <summary>
	/// Represents DML record with tabbed representation of all fields.
	/// </summary>
	public class RecordLogDMLControl : PaneledControl64
	{
		#region Fields

		private Quest.LogReader.SqlServer.UI.Components.FlatTabControl m_tabView;
		private TabPage m_tabData;
		private TabPage m_tabRedo;
		private TabPage m_tabUndo;
		private ImageList m_imageList;
		private TabPage m_tabUser;
		private RecordDataControl m_ctrlData;
		private RecordRedoControl m_ctrlRedo;
		private RecordUndoControl m_ctrlUndo;
		private RecordUserControl m_ctrlUser;
		private RecordHeadControl m_ctrlHead;
		private TabPage m_tabFilter;
		private FilterControl m_ctrlFilter;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Kept even while the filter is hidden, so that ShowFilter can pass it to the filter
		/// control when the tab opens.
		/// </summary>
		private LogReaderSQL m_reader = null;

		/// <summary>
		/// Log record.
		/// </summary>
		private LogRecord m_logRecord = null;

		/// <summary>
		/// Object info.
		/// </summary>
		private ObjectInfo m_objectInfo = null;

		#endregion
		#region .Ctor / Dtor

		/// <summary>
		/// Constructor.
		/// </summary>
		public RecordLogDMLControl()
		{
			InitializeComponent();
			// The designer places the filter tab in the tab set, so this removes it, clears the
			// filter and detaches its reader with the Close reason.
			this.ShowFilter = false;
			// Overrides the false value set by InitializeComponent for this control only.
			m_ctrlData.ShowDDL = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				try
				{
					// A hidden filter tab is not a child of the tab control, so disposing the tab
					// control would not reach it and it is disposed here instead; exceptions are
					// swallowed so base.Dispose still runs.
					if (!this.ShowFilter)
					{
						m_tabFilter.Dispose();
					}
					if (components != null)
					{
						components.Dispose();
					}
				}
				catch {}
			}
			base.Dispose( disposing );
		}

		#endregion
		#region UI

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordLogDMLControl));
			this.m_tabView = new Quest.LogReader.SqlServer.UI.Components.FlatTabControl();
			this.m_tabFilter = new System.Windows.Forms.TabPage();
			this.m_ctrlFilter = new FilterControl();
			this.m_tabData = new System.Windows.Forms.TabPage();
			this.m_ctrlData = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordDataControl();
			this.m_tabUser = new System.Windows.Forms.TabPage();
			this.m_ctrlUser = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordUserControl();
			this.m_tabRedo = new System.Windows.Forms.TabPage();
			this.m_ctrlRedo = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordRedoControl();
			this.m_tabUndo = new System.Windows.Forms.TabPage();
			this.m_ctrlUndo = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordUndoControl();
			this.m_imageList = new System.Windows.Forms.ImageList(this.components);
			this.m_ctrlHead = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordHeadControl();
			this.m_tabView.SuspendLayout();
			this.m_tabFilter.SuspendLayout();
			this.m_tabData.SuspendLayout();
			this.m_tabUser.SuspendLayout();
			this.m_tabRedo.SuspendLayout();
			this.m_tabUndo.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_tabView
			// 
			resources.ApplyResources(this.m_tabView, "m_tabView");
			this.m_tabView.Controls.Add(this.m_tabFilter);
			this.m_tabView.Controls.Add(this.m_tabData);
			this.m_tabView.Controls.Add(this.m_tabUser);
			this.m_tabView.Controls.Add(this.m_tabRedo);
			this.m_tabView.Controls.Add(this.m_tabUndo);
			this.m_tabView.ImageList = this.m_imageList;
			this.m_tabView.Name = "m_tabView";
			this.m_tabView.SelectedIndex = 0;
			// 
			// m_tabFilter
			// 
			this.m_tabFilter.Controls.Add(this.m_ctrlFilter);
			resources.ApplyResources(this.m_tabFilter, "m_tabFilter");
			this.m_tabFilter.Name = "m_tabFilter";
			// 
			// m_ctrlFilter
			// 
			this.m_ctrlFilter.DMLMode = true;
			resources.ApplyResources(this.m_ctrlFilter, "m_ctrlFilter");
			this.m_ctrlFilter.Name = "m_ctrlFilter";
			this.m_ctrlFilter.TableViewMode = false;
			// 
			// m_tabData
			// 
			this.m_tabData.Controls.Add(this.m_ctrlData);
			resources.ApplyResources(this.m_tabData, "m_tabData");
			this.m_tabData.Name = "m_tabData";
			// 
			// m_ctrlData
			// 
			resources.ApplyResources(this.m_ctrlData, "m_ctrlData");
			this.m_ctrlData.Name = "m_ctrlData";
			this.m_ctrlData.ShowDDL = false;
			// 
			// m_tabUser
			// 
			this.m_tabUser.Controls.Add(this.m_ctrlUser);
			resources.ApplyResources(this.m_tabUser, "m_tabUser");
			this.m_tabUser.Name = "m_tabUser";
			// 
			// m_ctrlUser
			// 
			resources.ApplyResources(this.m_ctrlUser, "m_ctrlUser");
			this.m_ctrlUser.Name = "m_ctrlUser";
			// 
			// m_tabRedo
			// 
			this.m_tabRedo.Controls.Add(this.m_ctrlRedo);
			resources.ApplyResources(this.m_tabRedo, "m_tabRedo");
			this.m_tabRedo.Name = "m_tabRedo";
			// 
			// m_ctrlRedo
			// 
			resources.ApplyResources(this.m_ctrlRedo, "m_ctrlRedo");
			this.m_ctrlRedo.Name = "m_ctrlRedo";
			// 
			// m_tabUndo
			// 
			this.m_tabUndo.Controls.Add(this.m_ctrlUndo);
			resources.ApplyResources(this.m_tabUndo, "m_tabUndo");
			this.m_tabUndo.Name = "m_tabUndo";
			// 
			// m_ctrlUndo
			// 
			resources.ApplyResources(this.m_ctrlUndo, "m_ctrlUndo");
			this.m_ctrlUndo.Name = "m_ctrlUndo";
			// 
			// m_imageList
			// 
			this.m_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList.ImageStream")));
			this.m_imageList.TransparentColor = System.Drawing.Color.Teal;
			this.m_imageList.Images.SetKeyName(0, "");
			this.m_imageList.Images.SetKeyName(1, "");
			this.m_imageList.Images.SetKeyName(2, "");
			this.m_imageList.Images.SetKeyName(3, "");
			this.m_imageList.Images.SetKeyName(4, "");
			this.m_imageList.Images.SetKeyName(5, "");
			// 
			// m_ctrlHead
			// 
			this.m_ctrlHead.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(205)))), ((int)(((byte)(233)))), ((int)(((byte)(254)))));
			resources.ApplyResources(this.m_ctrlHead, "m_ctrlHead");
			this.m_ctrlHead.ForeColor = System.Drawing.SystemColors.InfoText;
			this.m_ctrlHead.Name = "m_ctrlHead";
			this.m_ctrlHead.ShowOperation = true;
			this.m_ctrlHead.ShowReconstruct = true;
			// 
			// RecordLogDMLControl
			// 
			resources.ApplyResources(this, "$this");
			this.ContainerPanel.Controls.Add(this.m_tabView);
			this.ContainerPanel.Controls.Add(this.m_ctrlHead);
			this.Name = "RecordLogDMLControl";
			this.m_tabView.ResumeLayout(false);
			this.m_tabFilter.ResumeLayout(false);
			this.m_tabData.ResumeLayout(false);
			this.m_tabUser.ResumeLayout(false);
			this.m_tabRedo.ResumeLayout(false);
			this.m_tabUndo.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets/sets current log record.
		/// </summary>
		[Browsable(false)]
		public LogRecord LogRecord
		{
			set 
			{
				m_logRecord = value;
				// Reset before the checks, so a null record, or one that is neither DML nor DDL,
				// is shown with null info instead of the previous record's info.
				m_objectInfo = null;
				if (m_logRecord != null)
				{
					#region DML
					if (m_logRecord.IsDML)
					{
						m_objectInfo = m_logRecord.GetObjectInfo(false);
						// Data is parsed only when object info was found; a parse failure is
						// logged and the record is still shown unparsed.
						if (m_objectInfo != null) 
						{
							try
							{
								// Passed by ref, so the reader may replace either the record or
								// the info.
								this.m_logRecord.Reader.ParseRecordData(ref m_logRecord, ref m_objectInfo);
							}
							catch(System.Exception ee)
							{
								Settings.WriteLog(ee, false);
							}
						}
					}
					#endregion
					#region DDL
					else if (m_logRecord.IsDDL)
					{
						// An alter joins the old and new columns; other DDL commands prefer the
						// new info and fall back to the old, and the info stays null if both are
						// null.
						if (m_logRecord.CommandType == LogCommandType.TableAlter)
						{
							m_objectInfo = ObjectInfo.CrossColumns(m_logRecord.DDLInfo.OldObjectInfo, m_logRecord.DDLInfo.NewObjectInfo);
						}
						else
						{
							if (m_logRecord.DDLInfo.NewObjectInfo != null)
								m_objectInfo = m_logRecord.DDLInfo.NewObjectInfo;
							else if (m_logRecord.DDLInfo.OldObjectInfo != null)
								m_objectInfo = m_logRecord.DDLInfo.OldObjectInfo;
						}
					}
					#endregion
				}
				// Runs even for a null record, so every child is cleared together.
				m_ctrlHead.ShowRecord(m_logRecord, m_objectInfo);
				m_ctrlUser.ShowRecord(m_logRecord, m_objectInfo);
				m_ctrlData.ShowRecord(m_logRecord, m_objectInfo);
				m_ctrlRedo.ShowRecord(m_logRecord, m_objectInfo);
				m_ctrlUndo.ShowRecord(m_logRecord, m_objectInfo);
			}
			get { return m_logRecord; }
		}

		/// <summary>
		/// Gets/sets FilterControl visibility.
		/// </summary>
		[Browsable(false)]
		public bool ShowFilter
		{
			set
			{
				// Acts only on a real change, so setting the current value again does nothing.
				if (value && !ShowFilter)
				{
					// Builds the new order with the filter first, followed by the existing pages;
					// for example Data, User, Redo, Undo becomes Filter, Data, User, Redo, Undo.
					TabPage[] tabs = new TabPage[m_tabView.TabPages.Count + 1];
					// First page.
					tabs[0] = m_tabFilter;
					for (int i = 0; i < m_tabView.TabPages.Count; i++)
					{
						tabs[i + 1] = m_tabView.TabPages[i];
					}
					m_tabView.TabPages.Clear();
					m_tabView.TabPages.AddRange(tabs);
					m_tabView.SelectedTab = m_tabFilter;
					m_ctrlFilter.ResetReader(m_reader, ResetDataReason.Open);
				}
				else if (!value && this.ShowFilter)
				{
					// Hiding also clears the filter and detaches its reader, so a hidden filter
					// holds neither criteria nor reader.
					m_tabView.TabPages.Remove(m_tabFilter);
					m_ctrlFilter.FilterClear();
					m_ctrlFilter.ResetReader(null, ResetDataReason.Close);
				}
			}
			get
			{
				// Visibility is defined only by whether the filter tab is in the tab collection.
				return m_tabView.TabPages.Contains(m_tabFilter);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Resets current reader.
		/// </summary>
		/// <param name="reader">New reader.</param>
		/// <param name="reason">Reset reason.</param>
		public void ResetReader(LogReaderSQL reader, ResetDataReason reason)
		{
			m_reader = reader;
			// The reader is always stored; for Dispose the filter is not notified, and a hidden
			// filter is not notified for any reason.
			if (reason == ResetDataReason.Dispose)
			{
				return;
			}
			if (this.ShowFilter)
			{
				m_ctrlFilter.ResetReader(m_reader, reason);
			}
		}

		/// <summary>
		/// Reupdates log records.
		/// </summary>
		public void UpdateReader()
		{
			if (this.ShowFilter)
			{
				m_ctrlFilter.UpdateReader();
			}
		}

		/// <summary>
		/// Gets current filter.
		/// </summary>
		/// <returns>Gets current filter.</returns>
		public LogFilterRecord GetFilter()
		{
			// Reads the filter control even while its tab is hidden; after hiding, that filter has
			// been cleared.
			return m_ctrlFilter.Filter;
		}

		/// <summary>
		/// Sets new filter.
		/// </summary>
		/// <param name="filter">New filter.</param>
		public void SetFilter(LogFilterRecord filter)
		{
			m_ctrlFilter.SetFilter(filter);
		}

		#endregion

		#region Events

		/// <summary>
		/// External events proxy.
		/// </summary>
		public event EventHandler FilterChanged
		{
			add
			{
				// Handlers are attached to the child filter control, not kept on this control.
				m_ctrlFilter.FilterChanged += value;
			}
			remove
			{
				m_ctrlFilter.FilterChanged -= value;
			}
		}

		/// <summary>
		/// External events proxy.
		/// </summary>
		public event EventHandler ReconstructClick
		{
			add
			{
				// Handlers are attached to the header's reconstruct event.
				m_ctrlHead.ReconstructClick += value;
			}
			remove
			{
				m_ctrlHead.ReconstructClick -= value;
			}
		}

		#endregion
	}
}

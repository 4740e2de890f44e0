/*
 * Shows one log record as a header above tabs for info, user and data, with an optional filter tab
 * placed first. Setting LogRecord fetches and parses ObjectInfo only for data-change records,
 * shows the header's reconstruct option when parsing succeeds and hides it when there is no info.
 * It then passes the record and info to all four child controls. The filter tab is removed at
 * construction; ShowFilter reinserts it first and hands it the reader saved by ResetReader. Filter
 * and reconstruct events are forwarded to the child controls.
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
	/// Represents full record with tabbed representation of all fields.
	/// </summary>
	public class RecordLogFullControl : PaneledControl64
	{
		#region Fields

		private Quest.LogReader.SqlServer.UI.Components.FlatTabControl m_tabView;
		private TabPage m_tabInfo;
		private RecordInfoControl m_ctrlInfo;
		private ImageList m_imageList;
		private TabPage m_tabUser;
		private RecordUserControl m_ctrlUser;
		private RecordHeadControl m_ctrlHead;
		private TabPage m_tabFilter;
		private FilterControl m_ctrlFilter;
		private TabPage m_tabData;
		private RecordDataControl m_ctrlData;

		private System.ComponentModel.IContainer components = null;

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
		public RecordLogFullControl()
		{
			InitializeComponent();
			// Removes the designer-added filter tab, clears the filter and detaches its reader.
			this.ShowFilter = false;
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
					// A hidden filter tab is outside the tab control, so it is disposed
					// explicitly; errors are swallowed so base.Dispose still runs.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordLogFullControl));
			this.m_tabView = new Quest.LogReader.SqlServer.UI.Components.FlatTabControl();
			this.m_tabFilter = new System.Windows.Forms.TabPage();
			this.m_ctrlFilter = new FilterControl();
			this.m_tabInfo = new System.Windows.Forms.TabPage();
			this.m_ctrlInfo = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordInfoControl();
			this.m_tabUser = new System.Windows.Forms.TabPage();
			this.m_ctrlUser = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordUserControl();
			this.m_tabData = new System.Windows.Forms.TabPage();
			this.m_ctrlData = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordDataControl();
			this.m_imageList = new System.Windows.Forms.ImageList(this.components);
			this.m_ctrlHead = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordHeadControl();
			this.m_tabView.SuspendLayout();
			this.m_tabFilter.SuspendLayout();
			this.m_tabInfo.SuspendLayout();
			this.m_tabUser.SuspendLayout();
			this.m_tabData.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_tabView
			// 
			resources.ApplyResources(this.m_tabView, "m_tabView");
			this.m_tabView.Controls.Add(this.m_tabFilter);
			this.m_tabView.Controls.Add(this.m_tabInfo);
			this.m_tabView.Controls.Add(this.m_tabUser);
			this.m_tabView.Controls.Add(this.m_tabData);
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
			this.m_ctrlFilter.DMLMode = false;
			resources.ApplyResources(this.m_ctrlFilter, "m_ctrlFilter");
			this.m_ctrlFilter.Name = "m_ctrlFilter";
			// 
			// m_tabInfo
			// 
			this.m_tabInfo.Controls.Add(this.m_ctrlInfo);
			resources.ApplyResources(this.m_tabInfo, "m_tabInfo");
			this.m_tabInfo.Name = "m_tabInfo";
			// 
			// m_ctrlInfo
			// 
			resources.ApplyResources(this.m_ctrlInfo, "m_ctrlInfo");
			this.m_ctrlInfo.Name = "m_ctrlInfo";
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
			this.m_ctrlHead.ShowOperation = false;
			this.m_ctrlHead.ShowReconstruct = false;
			// 
			// RecordLogFullControl
			// 
			this.ContainerPanel.Controls.Add(this.m_tabView);
			this.ContainerPanel.Controls.Add(this.m_ctrlHead);
			resources.ApplyResources(this, "$this");
			this.Name = "RecordLogFullControl";
			this.m_tabView.ResumeLayout(false);
			this.m_tabFilter.ResumeLayout(false);
			this.m_tabInfo.ResumeLayout(false);
			this.m_tabUser.ResumeLayout(false);
			this.m_tabData.ResumeLayout(false);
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
				// Records that are not data changes get null info, so they are never parsed.
				if (m_logRecord != null && m_logRecord.IsDataChange)
				{
					m_objectInfo = m_logRecord.GetObjectInfo(false);
				}
				else
				{
					m_objectInfo = null;
				}
				if (m_objectInfo != null) 
				{
					try
					{
						// The reconstruct option is enabled only if parsing returns without an
						// exception; a failure is swallowed without logging.
						this.m_logRecord.Reader.ParseRecordData(ref m_logRecord, ref m_objectInfo);
						m_ctrlHead.ShowReconstruct = true;
					}
					catch {}
				}
				else 
				{
					// The option is hidden whenever there is no info, which includes a null
					// record.
					m_ctrlHead.ShowReconstruct = false;
				}
				// Called for a null record too, which clears all four views.
				m_ctrlHead.ShowRecord(m_logRecord, m_objectInfo);
				m_ctrlInfo.ShowRecord(m_logRecord, m_objectInfo);
				m_ctrlUser.ShowRecord(m_logRecord, m_objectInfo);
				m_ctrlData.ShowRecord(m_logRecord, m_objectInfo);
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
				// Acts only on a change, so repeating the current value does nothing.
				if (value && !ShowFilter)
				{
					// Puts the filter first, followed by the existing pages; for example Info,
					// User, Data becomes Filter, Info, User, Data.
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
					// Clears the filter and detaches its reader, so nothing stays attached while
					// it is hidden.
					m_tabView.TabPages.Remove(m_tabFilter);
					m_ctrlFilter.FilterClear();
					m_ctrlFilter.ResetReader(null, ResetDataReason.Close);
				}
			}
			get
			{
				// The filter counts as shown exactly when its tab is in the collection.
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
			// Stores the reader every time; the filter hears about it only when visible and the
			// reason is not Dispose.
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
			// Reads the child filter even while its tab is hidden.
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
				// Subscriptions are stored on the child filter control.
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
				// Subscriptions are stored on the header control, whose reconstruct option the
				// LogRecord setter turns on and off.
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

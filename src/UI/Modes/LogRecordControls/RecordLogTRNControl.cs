/*
 * Shows one log transaction as a summary header above two tabs, one listing the transaction's
 * records and one showing user details. The host assigns LogTransaction, which hands the
 * transaction to all three child views, and supplies the reader through ResetReader. The record
 * list is the only child that needs the reader, so ResetReader and UpdateReader rebuild only that
 * list from the stored transaction.
 */
using System.Windows.Forms;
using Quest.LogReader.SqlServer.UI.Base;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.UI.Modes;

namespace Quest.LogReader.SqlServer.UI.Modes.LogRecordControls
{
	public class RecordLogTRNControl : PaneledControl64
	{
		private Quest.LogReader.SqlServer.UI.Components.FlatTabControl m_tabView;
		private System.Windows.Forms.TabPage m_tabData;
		private System.Windows.Forms.ImageList m_imageList;
		private System.Windows.Forms.TabPage m_tabUser;
		private RecordUserControl m_ctrlUser;
		private RecordHeadControl m_ctrlHead;
		private RecordTRNRecordsControl m_ctrlRecords;
		private System.ComponentModel.IContainer components;

		public RecordLogTRNControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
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
					if(components != null)
					{
						components.Dispose();
					}
				}
				catch{}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordLogTRNControl));
			this.m_tabView = new Quest.LogReader.SqlServer.UI.Components.FlatTabControl();
			this.m_tabData = new System.Windows.Forms.TabPage();
			this.m_ctrlRecords = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordTRNRecordsControl();
			this.m_tabUser = new System.Windows.Forms.TabPage();
			this.m_ctrlUser = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordUserControl();
			this.m_imageList = new System.Windows.Forms.ImageList(this.components);
			this.m_ctrlHead = new Quest.LogReader.SqlServer.UI.Modes.LogRecordControls.RecordHeadControl();
			this.m_tabView.SuspendLayout();
			this.m_tabData.SuspendLayout();
			this.m_tabUser.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_tabView
			// 
			resources.ApplyResources(this.m_tabView, "m_tabView");
			this.m_tabView.Controls.Add(this.m_tabData);
			this.m_tabView.Controls.Add(this.m_tabUser);
			this.m_tabView.ImageList = this.m_imageList;
			this.m_tabView.Name = "m_tabView";
			this.m_tabView.SelectedIndex = 0;
			// 
			// m_tabData
			// 
			this.m_tabData.Controls.Add(this.m_ctrlRecords);
			resources.ApplyResources(this.m_tabData, "m_tabData");
			this.m_tabData.Name = "m_tabData";
			// 
			// m_ctrlRecords
			// 
			resources.ApplyResources(this.m_ctrlRecords, "m_ctrlRecords");
			this.m_ctrlRecords.IsBeginGroup = false;
			this.m_ctrlRecords.Name = "m_ctrlRecords";
			this.m_ctrlRecords.ShowFilter = false;
			this.m_ctrlRecords.ShowGrouping = false;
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
			this.m_ctrlHead.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(205)), ((System.Byte)(233)), ((System.Byte)(254)));
			resources.ApplyResources(this.m_ctrlHead, "m_ctrlHead");
			this.m_ctrlHead.ForeColor = System.Drawing.SystemColors.InfoText;
			this.m_ctrlHead.Name = "m_ctrlHead";
			this.m_ctrlHead.ShowOperation = true;
			this.m_ctrlHead.ShowReconstruct = true;
			// 
			// RecordLogTRNControl
			// 
			this.ContainerPanel.Controls.Add(this.m_tabView);
			this.ContainerPanel.Controls.Add(this.m_ctrlHead);
			resources.ApplyResources(this, "$this");
			this.Name = "RecordLogTRNControl";
			this.m_tabView.ResumeLayout(false);
			this.m_tabData.ResumeLayout(false);
			this.m_tabUser.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// Reader handed to the record list. It stays null until ResetReader is called, and the
		/// list stays empty while it is null.
		/// </summary>
		private LogReaderSQL m_reader = null;
		private LogTransaction m_logTransaction = null;	
		[System.ComponentModel.Browsable(false)]
		public LogTransaction LogTransaction
		{
			get{return m_logTransaction;}
			// Every child view gets the new value, including null. If no reader is set yet, the
			// record list clears itself instead of loading rows.
			set
			{
				m_logTransaction = value;
				m_ctrlHead.ShowTransaction(m_logTransaction);   
				m_ctrlRecords.ShowTransaction(m_logTransaction, m_reader);
				m_ctrlUser.ShowTransaction(m_logTransaction);
			}
		}

		/// <summary>
		/// A null reader also drops the stored transaction, so a later UpdateReader keeps the list
		/// empty. The header and user tab are not refreshed here and keep whatever they last
		/// showed.
		/// </summary>
		public void ResetReader(LogReaderSQL reader)
		{
			m_reader = reader; 
			if(reader == null)
				m_logTransaction = null;
			m_ctrlRecords.ShowTransaction(m_logTransaction, m_reader);
		}

		/// <summary>
		/// Rebuilds the record list from the current transaction and reader, for example after the
		/// reader's record collection has changed.
		/// </summary>
		public void UpdateReader()
		{
			m_ctrlRecords.ShowTransaction(m_logTransaction, m_reader);
		}
	}
}

/*
 * Shows a database's log summary. It shows the recovery model and auto-shrink flag from the
 * reader's LogSettings, plus one card per log file. Each card has a child view of that file's
 * detail rows. Log data is copied into a DataSet with a master and a detail table joined on
 * fileid, and a LogFileInfoControl is built for each master row. Loading is lazy: ShowControl
 * loads only when no DataSet exists. ResetData clears the data and reloads at once only if the
 * mode is visible.
 */
namespace Quest.LogReader.SqlServer.UI.Modes
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;

	using Quest.LogReader.SqlServer.PL;
	using Quest.LogReader.SqlServer.UI.Modes.LogSummaryControls;
	using Quest.LogReader.SqlServer.UI.Components;
	using Quest.LogReader.SqlServer.UI.Controls;

	/// <summary>
	/// Summary description for ModeLogSummaryControl.
	/// </summary>
	public class ModeLogSummaryControl : ModeControlBase, IModeHandler
	{
		private System.Windows.Forms.Label m_lblRecovery;
		private ExtensionPanel m_pnlData;
		private System.Windows.Forms.Panel m_pnlTop;
		private System.Windows.Forms.Label m_boxRecovery;
		private System.Windows.Forms.Label m_lblAutoSrink;
		private System.Windows.Forms.Label m_lblautoShrink;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private LogReaderSQL m_reader = null;
		/// <summary>
		/// True between ShowControl and HideControl; ResetData reloads immediately only while it is
		/// set.
		/// </summary>
		private bool m_visible = false;
		/// <summary>
		/// Null means nothing is loaded, and ShowControl uses this to decide whether to call
		/// reloadData.
		/// </summary>
		private DataSet m_dataset = null;
		private DataTable m_master = null;
		private DataTable m_detail = null;
		private DataRelation m_relation = null;

		public ModeLogSummaryControl() : this(false)
		{
		}
		public ModeLogSummaryControl(bool beginGroup)
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			ModeHelpPage = @"/SQL_Server/View_database_summary.htm";
			IsBeginGroup = beginGroup;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Clears data before base disposal, so the cards in m_pnlData and the DataSet are
			// disposed even on the finalizer path.
			clearData();
			if( disposing )
			{
				if (components != null) 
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModeLogSummaryControl));
			this.m_pnlTop = new System.Windows.Forms.Panel();
			this.m_boxRecovery = new System.Windows.Forms.Label();
			this.m_lblRecovery = new System.Windows.Forms.Label();
			this.m_lblautoShrink = new System.Windows.Forms.Label();
			this.m_lblAutoSrink = new System.Windows.Forms.Label();
			this.m_pnlData = new Quest.LogReader.SqlServer.UI.Components.ExtensionPanel();
			this.m_pnlTop.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_pnlTop
			// 
			this.m_pnlTop.BackColor = System.Drawing.SystemColors.Window;
			this.m_pnlTop.Controls.Add(this.m_boxRecovery);
			this.m_pnlTop.Controls.Add(this.m_lblRecovery);
			this.m_pnlTop.Controls.Add(this.m_lblautoShrink);
			this.m_pnlTop.Controls.Add(this.m_lblAutoSrink);
			resources.ApplyResources(this.m_pnlTop, "m_pnlTop");
			this.m_pnlTop.Name = "m_pnlTop";
			// 
			// m_boxRecovery
			// 
			resources.ApplyResources(this.m_boxRecovery, "m_boxRecovery");
			this.m_boxRecovery.Name = "m_boxRecovery";
			// 
			// m_lblRecovery
			// 
			resources.ApplyResources(this.m_lblRecovery, "m_lblRecovery");
			this.m_lblRecovery.Name = "m_lblRecovery";
			// 
			// m_lblautoShrink
			// 
			resources.ApplyResources(this.m_lblautoShrink, "m_lblautoShrink");
			this.m_lblautoShrink.Name = "m_lblautoShrink";
			// 
			// m_lblAutoSrink
			// 
			resources.ApplyResources(this.m_lblAutoSrink, "m_lblAutoSrink");
			this.m_lblAutoSrink.Name = "m_lblAutoSrink";
			// 
			// m_pnlData
			// 
			resources.ApplyResources(this.m_pnlData, "m_pnlData");
			this.m_pnlData.BackColor = System.Drawing.SystemColors.Window;
			this.m_pnlData.Name = "m_pnlData";
			this.m_pnlData.ShowBorder = false;
			this.m_pnlData.ShowEdge = true;
			// 
			// ModeLogSummaryControl
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.m_pnlData);
			this.Controls.Add(this.m_pnlTop);
			this.Name = "ModeLogSummaryControl";
			resources.ApplyResources(this, "$this");
			this.m_pnlTop.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void reloadData()
		{
			// Always starts from an empty view; with no reader the page simply stays blank.
			clearData();
			if (m_reader == null)
			{
				return;
			}

			this.showLoading(true);
			try
			{
				createData();
				if (m_reader.LogSettings != null)
				{
					// Trimming and upper-casing make " full " match "FULL". Any unknown model is
					// shown as its trimmed raw text instead of a localized name.
					switch (m_reader.LogSettings.Recovery.Trim().ToUpper())
					{
						case "FULL"			:
							m_boxRecovery.Text = Settings.GetString("DbMode_Full");
							break;
						case "BULK_LOGGED"	:
							m_boxRecovery.Text = Settings.GetString("DbMode_BulkLogged");
							break;
						case "SIMPLE"		:
							m_boxRecovery.Text = Settings.GetString("DbMode_Simple");
							break;
						default				:
							m_boxRecovery.Text = m_reader.LogSettings.Recovery.Trim();
							break;
					}
					m_lblautoShrink.Text = m_reader.LogSettings.IsAutoShrink.ToString();
				}

				if (m_reader.LogFiles != null)
				{
					// Constraints are off while rows are added and turned back on after
					// AcceptChanges. Turning them on checks all rows at once, so a duplicate
					// master fileid throws there, and the catch clears everything.
					m_dataset.EnforceConstraints = false;
					foreach (LogFileInfo lfi in m_reader.LogFiles)
					{
						DataRow newrow = m_master.NewRow();
						newrow["fileid"] = lfi.FileId;
						newrow["name"] = lfi.Name;
						newrow["filename"] = lfi.FileName;
						// Divided by 1024 for display with a KB suffix; 5,242,880 becomes 5120 and
						// shows as "5120 KB".
						newrow["size"] = (lfi.Size / 1024);
						newrow["maxsize"] = lfi.MaxSize;
						newrow["growth"] = lfi.Growth;
						// A negative percentage means no value; it is stored as DBNull, and the
						// card later shows an empty usage.
						if (lfi.UsedPercent < 0)
							newrow["usage_percent"] = System.DBNull.Value;
						else
							newrow["usage_percent"] = lfi.UsedPercent;
						m_master.Rows.Add(newrow);

						foreach (LogDetailInfo ldi in lfi.Details)
						{
							newrow = m_detail.NewRow();
							// Detail rows take the parent file's id, which links them to that
							// master row through m_relation.
							newrow["fileid"] = lfi.FileId;
							newrow["filesize"] = (ldi.Size / 1024);
							newrow["startoffset"] = ldi.Offset;
							newrow["fseqno"] = ldi.SeqNo;
							if (ldi.Status == 0)
							{
								newrow["status"] = string.Empty;
							}
							else
							{
								newrow["status"] = Settings.GetString("Status_VLFActive");
							}
							newrow["createlsn"] = ldi.CreateLsn.ToString();
							newrow["parity"] = ldi.Parity;
							if (ldi.UsedPercent < 0)
								newrow["usage_percent"] = System.DBNull.Value;
							else
								newrow["usage_percent"] = ldi.UsedPercent;
							m_detail.Rows.Add(newrow);
						}
					}
					m_dataset.AcceptChanges();
					m_dataset.EnforceConstraints = true;
				}
				foreach (DataRowView drv in m_master.DefaultView)
				{
					LogFileInfoControl ctrl = new LogFileInfoControl();

					// Each new card is brought to the front and docked last, so it lands below the
					// earlier ones. The cards therefore read top to bottom in DefaultView order.
					ctrl.Dock = DockStyle.Top;
					m_pnlData.Controls.Add(ctrl);
					ctrl.BringToFront();

					ctrl.FileName = drv["name"].ToString();
					ctrl.FilePath = drv["filename"].ToString();
					ctrl.FileSize = drv["size"].ToString() + @" KB";
					ctrl.MaxSize = drv["maxsize"].ToString();
					ctrl.Growth = drv["growth"].ToString();
					if (drv.Row.IsNull("usage_percent"))
						ctrl.Usage = string.Empty;
					else
						ctrl.Usage = Convert.ToDouble(drv["usage_percent"]).ToString("0.00") + @" %";
					// The child view gives each card only the detail rows whose fileid matches its
					// own row.
					ctrl.Detail = drv.CreateChildView(m_relation);
				}
			}
			catch (Exception error)
			{
				// Any failure during loading leaves the page empty rather than half filled.
				clearData();
				showError(error.Message);
			}
			this.showLoading(false);
		}
		private void clearData()
		{
			// Also called from Dispose and from the catch in reloadData, so it must work at any
			// stage. Every failure inside is swallowed.
			showLoading(false);
			try
			{
				m_boxRecovery.Text = string.Empty;
				m_lblautoShrink.Text = string.Empty;
				if (m_dataset != null)
				{
					m_dataset.Dispose();
					m_dataset = null;
					m_master = null;
					m_detail = null;
					m_relation = null;
				}
				// The children are copied to an array first, because disposing a child removes it
				// from Controls and would change the collection while it is enumerated.
				Control[] children = new Control[m_pnlData.Controls.Count];
				m_pnlData.Controls.CopyTo(children, 0);
				foreach (Control child in children)
				{
					try {if (child != null) child.Dispose();} catch {}
				}
				m_pnlData.Controls.Clear();
			}
			catch{}
		}
		private void createData()
		{
			m_dataset = new DataSet();
			m_master = m_dataset.Tables.Add("master");
			m_master.Columns.Add("fileid", typeof(int));
			m_master.Columns.Add("name", typeof(string));
			m_master.Columns.Add("filename", typeof(string));
			m_master.Columns.Add("size", typeof(long));
			m_master.Columns.Add("maxsize", typeof(string));
			m_master.Columns.Add("growth", typeof(string));
			m_master.Columns.Add("usage", typeof(string));
			m_master.Columns.Add("usage_percent", typeof(double));

			m_detail = m_dataset.Tables.Add("detail");
			m_detail.Columns.Add("fileid", typeof(int));
			m_detail.Columns.Add("filesize", typeof(int));
			m_detail.Columns.Add("startoffset", typeof(long));
			m_detail.Columns.Add("fseqno", typeof(int));
			m_detail.Columns.Add("status", typeof(string));
			m_detail.Columns.Add("createlsn", typeof(string));
			m_detail.Columns.Add("parity", typeof(int));
			m_detail.Columns.Add("usage_percent", typeof(double));

			// Relations.Add also creates a unique constraint on master.fileid and a foreign key on
			// detail.fileid; these are the constraints reloadData checks.
			m_relation = m_dataset.Relations.Add("relation", m_master.Columns["fileid"], m_detail.Columns["fileid"]);
		}

		private void showLoading(bool show)
		{
			if (show)
				WaitControl.ShowWait(this);
			else
				WaitControl.HideWait(this);
		}
		private void showError(string error)
		{
		}

		#region IModeHandler Members

		public override string ModeName
		{
			get
			{
				return @"Summary";
			}
		}
		public override string ModeCaption
		{
			get
			{
				return Settings.GetString(@"Title_Summary");
			}
		}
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
		{
			get
			{
				return 1;
			}
		}
		public override bool ConnectionNeed
		{
			get
			{
				return true;
			}
		}

		public override void ShowControl()
		{
			Settings.NotifyActivity("Actions", this.ModeName);
			if (ModesContainer != null)
				ModesContainer.Refresh();
			else
				this.Refresh();
			m_visible = true;
			// A null DataSet means there was never a load, or the last reset or error cleared it;
			// otherwise the existing cards are reused.
			if (m_dataset == null)
				this.reloadData();
		}

		public override bool HideControl()
		{
			m_visible = false;
			showLoading(false);
			return true;
		}

		public override void ResetData(LogReaderSQL reader, ResetDataReason reason)
		{
			m_reader = reader;
			// For a Dispose reset only the reader is stored; clearing is left to Dispose, which
			// calls clearData itself.
			if (reason == ResetDataReason.Dispose)
				return;
			this.clearData();
			// A hidden mode is not reloaded now; its next ShowControl finds m_dataset null and
			// loads then.
			if (m_visible)
			{
				this.Refresh();
				reloadData();
			}
		}

		public override void AppendData(long startIndex)
		{
		}

		public override void SuspendControl()
		{
		}

		public override void ResumeControl()
		{
		}

		#endregion
	}
}

using System;
using System.ComponentModel;
using System.Windows.Forms;

using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Modes.LogRecordControls
{
	/// <summary>
	/// Undo record script control.
	/// </summary>
	public class RecordUndoControl : System.Windows.Forms.UserControl
	{
		private SyncScriptControl m_viewer;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Current object info.
		/// </summary>
		private ObjectInfo m_objectInfo;

		/// <summary>
		/// Log record.
		/// </summary>
		private LogRecord m_logRecord;


		/// <summary>
		/// Contructor.
		/// </summary>
		public RecordUndoControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Ui

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordUndoControl));
			this.m_viewer = new Quest.LogReader.SqlServer.UI.Controls.SyncScriptControl();
			this.SuspendLayout();
			// 
			// m_viewer
			// 
			resources.ApplyResources(this.m_viewer, "m_viewer");
			this.m_viewer.Name = "m_viewer";
			// 
			// RecordUndoControl
			// 
			this.Controls.Add(this.m_viewer);
			resources.ApplyResources(this, "$this");
			this.Name = "RecordUndoControl";
			this.ResumeLayout(false);
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets current ObjectInfo.
		/// </summary>
		public ObjectInfo ObjectInfo
		{
			get { return m_objectInfo; }
		}

		/// <summary>
		/// Gets current log record.
		/// </summary>
		public LogRecord LogRecord
		{
			get { return m_logRecord; }
		}

		#endregion
		#region Methods

		/// <summary>
		/// Shows log record.
		/// </summary>
		/// <param name="logRecord">Log record.</param>
		/// <param name="objectInfo">ObjectInfo for log record.</param>
		public void ShowRecord(LogRecord logRecord, ObjectInfo objectInfo)
		{
			m_logRecord = logRecord;
			m_objectInfo = objectInfo;
			if (m_logRecord != null)
			{
				try
				{
					// An empty result is shown as a commented error message rather than an empty
					// script.
					string commandSQL = ScriptGenerator.GetUndoSQL(m_logRecord);
					if (commandSQL == string.Empty)
					{
						m_viewer.Text = "/*" + Environment.NewLine + Settings.GetString("Error_CannotGenerateScript") + Environment.NewLine + "*/";
					}
					else
					{
						// The undo command is placed between ScriptGenerator's start and stop
						// text.
						m_viewer.Text = ScriptGenerator.ScriptStart 
							+ commandSQL
							+ ScriptGenerator.ScriptStop;
					}
				}
				catch(System.Exception ee)
				{
					// An exception's message is shown inside a SQL comment so the viewer text
					// stays valid SQL.
					m_viewer.Text = "/*" + Environment.NewLine + ee.Message + Environment.NewLine + "*/";
				}
			}
			else
			{
				// A null record empties the viewer so no previous undo script stays visible.
				m_viewer.Text = string.Empty;
			}
		}

		#endregion
	}
}

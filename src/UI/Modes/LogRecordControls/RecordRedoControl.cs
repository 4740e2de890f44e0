using System;
using System.ComponentModel;
using System.Windows.Forms;

using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Modes.LogRecordControls
{
	/// <summary>
	/// Redo record script control.
	/// </summary>
	public class RecordRedoControl : System.Windows.Forms.UserControl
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
		public RecordRedoControl()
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordRedoControl));
			this.m_viewer = new Quest.LogReader.SqlServer.UI.Controls.SyncScriptControl();
			this.SuspendLayout();
			// 
			// m_viewer
			// 
			resources.ApplyResources(this.m_viewer, "m_viewer");
			this.m_viewer.Name = "m_viewer";
			// 
			// RecordRedoControl
			// 
			this.Controls.Add(this.m_viewer);
			resources.ApplyResources(this, "$this");
			this.Name = "RecordRedoControl";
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
					// An empty result means no script could be built; a message is shown in a SQL
					// comment instead.
					string commandSQL = ScriptGenerator.GetRedoSQL(m_logRecord);
					if (commandSQL == string.Empty)
					{
						m_viewer.Text = "/*" + Environment.NewLine + Settings.GetString("Error_CannotGenerateScript") + Environment.NewLine + "*/";
					}
					else
					{
						// A generated script is wrapped in ScriptGenerator's start and stop text.
						m_viewer.Text = ScriptGenerator.ScriptStart 
							+ commandSQL
							+ ScriptGenerator.ScriptStop;
					}
				}
				catch(System.Exception ee)
				{
					// Generation errors show their message inside a SQL comment, so the viewer
					// never throws and the text stays valid SQL.
					m_viewer.Text = "/*" + Environment.NewLine + ee.Message + Environment.NewLine + "*/";
				}
			}
			else
			{
				// A null record clears the viewer so the previous script does not remain.
				m_viewer.Text = string.Empty;
			}
		}

		#endregion
	}
}

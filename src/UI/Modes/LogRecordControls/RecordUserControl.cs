/*
 * A read-only Windows Forms panel showing session details for a log record's transaction: the
 * SPID, database user, application, host, domain, NT user and SQL login. ShowRecord stores the
 * record, which the LogRecord property then returns, and passes the record's transaction to
 * ShowTransaction, which fills or blanks the text boxes. Layout and captions come from the
 * resource file applied in InitializeComponent.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Components;


namespace Quest.LogReader.SqlServer.UI.Modes.LogRecordControls
{
	public class RecordUserControl : System.Windows.Forms.UserControl
	{
		private ExtensionPanel m_pnlControl;
		private System.Windows.Forms.Label m_lblHost;
		private System.Windows.Forms.Label m_lblLogin;
		private System.Windows.Forms.TextBox m_boxLogin;
		private System.Windows.Forms.Label m_lblDUser;
		private System.Windows.Forms.TextBox m_boxDUser;
		private System.Windows.Forms.Label m_lblApp;
		private System.Windows.Forms.TextBox m_boxApp;
		private System.Windows.Forms.Label m_lblSPID;
		private System.Windows.Forms.TextBox m_boxSPID;
		private System.Windows.Forms.Label m_lblDomain;
		private System.Windows.Forms.TextBox m_boxDomain;
		private System.Windows.Forms.TextBox m_boxHost;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox m_boxDbUser;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set only by ShowRecord and may be null.
		/// </summary>
		private LogRecord m_logRecord;

		public RecordUserControl()
		{
			InitializeComponent();
		}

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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordUserControl));
			this.m_pnlControl = new Quest.LogReader.SqlServer.UI.Components.ExtensionPanel();
			this.m_lblHost = new System.Windows.Forms.Label();
			this.m_lblLogin = new System.Windows.Forms.Label();
			this.m_boxLogin = new System.Windows.Forms.TextBox();
			this.m_lblDUser = new System.Windows.Forms.Label();
			this.m_boxDUser = new System.Windows.Forms.TextBox();
			this.m_lblApp = new System.Windows.Forms.Label();
			this.m_boxApp = new System.Windows.Forms.TextBox();
			this.m_lblSPID = new System.Windows.Forms.Label();
			this.m_boxSPID = new System.Windows.Forms.TextBox();
			this.m_lblDomain = new System.Windows.Forms.Label();
			this.m_boxDomain = new System.Windows.Forms.TextBox();
			this.m_boxHost = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_boxDbUser = new System.Windows.Forms.TextBox();
			this.m_pnlControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_pnlControl
			// 
			this.m_pnlControl.Controls.Add(this.label1);
			this.m_pnlControl.Controls.Add(this.m_boxDbUser);
			this.m_pnlControl.Controls.Add(this.m_lblHost);
			this.m_pnlControl.Controls.Add(this.m_lblLogin);
			this.m_pnlControl.Controls.Add(this.m_boxLogin);
			this.m_pnlControl.Controls.Add(this.m_lblDUser);
			this.m_pnlControl.Controls.Add(this.m_boxDUser);
			this.m_pnlControl.Controls.Add(this.m_lblApp);
			this.m_pnlControl.Controls.Add(this.m_boxApp);
			this.m_pnlControl.Controls.Add(this.m_lblSPID);
			this.m_pnlControl.Controls.Add(this.m_boxSPID);
			this.m_pnlControl.Controls.Add(this.m_lblDomain);
			this.m_pnlControl.Controls.Add(this.m_boxDomain);
			this.m_pnlControl.Controls.Add(this.m_boxHost);
			resources.ApplyResources(this.m_pnlControl, "m_pnlControl");
			this.m_pnlControl.Name = "m_pnlControl";
			this.m_pnlControl.ShowBorder = false;
			this.m_pnlControl.ShowEdge = false;
			// 
			// m_lblHost
			// 
			resources.ApplyResources(this.m_lblHost, "m_lblHost");
			this.m_lblHost.Name = "m_lblHost";
			// 
			// m_lblLogin
			// 
			resources.ApplyResources(this.m_lblLogin, "m_lblLogin");
			this.m_lblLogin.Name = "m_lblLogin";
			// 
			// m_boxLogin
			// 
			resources.ApplyResources(this.m_boxLogin, "m_boxLogin");
			this.m_boxLogin.Name = "m_boxLogin";
			this.m_boxLogin.ReadOnly = true;
			// 
			// m_lblDUser
			// 
			resources.ApplyResources(this.m_lblDUser, "m_lblDUser");
			this.m_lblDUser.Name = "m_lblDUser";
			// 
			// m_boxDUser
			// 
			resources.ApplyResources(this.m_boxDUser, "m_boxDUser");
			this.m_boxDUser.Name = "m_boxDUser";
			this.m_boxDUser.ReadOnly = true;
			// 
			// m_lblApp
			// 
			resources.ApplyResources(this.m_lblApp, "m_lblApp");
			this.m_lblApp.Name = "m_lblApp";
			// 
			// m_boxApp
			// 
			resources.ApplyResources(this.m_boxApp, "m_boxApp");
			this.m_boxApp.Name = "m_boxApp";
			this.m_boxApp.ReadOnly = true;
			// 
			// m_lblSPID
			// 
			resources.ApplyResources(this.m_lblSPID, "m_lblSPID");
			this.m_lblSPID.Name = "m_lblSPID";
			// 
			// m_boxSPID
			// 
			resources.ApplyResources(this.m_boxSPID, "m_boxSPID");
			this.m_boxSPID.Name = "m_boxSPID";
			this.m_boxSPID.ReadOnly = true;
			// 
			// m_lblDomain
			// 
			resources.ApplyResources(this.m_lblDomain, "m_lblDomain");
			this.m_lblDomain.Name = "m_lblDomain";
			// 
			// m_boxDomain
			// 
			resources.ApplyResources(this.m_boxDomain, "m_boxDomain");
			this.m_boxDomain.Name = "m_boxDomain";
			this.m_boxDomain.ReadOnly = true;
			// 
			// m_boxHost
			// 
			resources.ApplyResources(this.m_boxHost, "m_boxHost");
			this.m_boxHost.Name = "m_boxHost";
			this.m_boxHost.ReadOnly = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// m_boxDbUser
			// 
			resources.ApplyResources(this.m_boxDbUser, "m_boxDbUser");
			this.m_boxDbUser.Name = "m_boxDbUser";
			this.m_boxDbUser.ReadOnly = true;
			// 
			// RecordUserControl
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.m_pnlControl);
			this.Name = "RecordUserControl";
			this.m_pnlControl.ResumeLayout(false);
			this.m_pnlControl.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		public LogRecord LogRecord
		{
			get
			{
				return m_logRecord;
			}
		}

		/// <summary>
		/// Each call overwrites every box, so nothing from an earlier transaction stays on screen.
		/// The SPID and database user are checked apart from SPIDInfo: a transaction without
		/// SPIDInfo still shows those two while the other five boxes are blanked.
		/// </summary>
		public void ShowTransaction( LogTransaction transaction )
		{
			if( transaction != null )
			{
				m_boxSPID.Text = transaction.SPID.ToString();
				m_boxDbUser.Text = transaction.DbUser;
			}
			else
			{
				m_boxSPID.Text = string.Empty;
				m_boxDbUser.Text = string.Empty;
			}

			if( transaction != null && transaction.SPIDInfo != null )
			{
				m_boxApp.Text = transaction.SPIDInfo.Application;
				m_boxHost.Text = transaction.SPIDInfo.Host;
				m_boxDomain.Text = transaction.SPIDInfo.NtDomain;
				m_boxDUser.Text = transaction.SPIDInfo.NtUser;
				m_boxLogin.Text = transaction.SPIDInfo.SQLLogin;
			}
			else
			{
				m_boxApp.Text = string.Empty;
				m_boxHost.Text = string.Empty;
				m_boxDomain.Text = string.Empty;
				m_boxDUser.Text = string.Empty;
				m_boxLogin.Text = string.Empty;
			}
		}

		public void ShowRecord( LogRecord logRecord, ObjectInfo objectInfo )
		{
			m_logRecord = logRecord;

			// A null record clears all seven boxes through ShowTransaction(null).
			if( m_logRecord == null )
			{
				ShowTransaction( null );
			}
			else
			{
				ShowTransaction( m_logRecord.Transaction );
			}
		}
	}
}

/*
 * Wizard step for reading a live server: it gathers connection settings from a
 * SetConnectionControl and a database name from a combo box whose list is filled from
 * master..sysdatabases on drop-down. OnFirstSelect fills the controls from
 * Wizard.Properties.Online.ConnectParams. Going forward, OnDeselecting validates the values, and
 * in either direction it writes them back. Then, going forward, it checks the server license when
 * Settings asks for it, followed by the agent version returned by testAgentVersion. When the agent
 * is missing or outdated the user can run InstallAgentForm, after which the checks repeat. The
 * m_load flag marks the database list as current and is cleared whenever the server or database
 * text changes.
 */
using System;
using System.Windows.Forms;
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard
{
	/// <summary>
	/// Summary description for InitOnlineStep.
	/// </summary>
	public class InitOnlineStep : BaseStep
	{		
		private Quest.LogReader.SqlServer.UI.Controls.SetConnectionControl m_setConnectionControl;
		private System.Windows.Forms.ComboBox m_dbList;
		private System.Windows.Forms.Label m_lblInfo;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// True after a successful database query; m_dbList_DropDown then skips querying until
		/// m_setConnectionControl_ServerNameChanged clears it.
		/// </summary>
		private bool m_load;
		public InitOnlineStep()
		{            
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			// The connection control's event shares a handler with m_dbList.TextChanged, which
			// InitializeComponent wires up.
			this.m_setConnectionControl.ServerNameChanged += new EventHandler(this.m_setConnectionControl_ServerNameChanged);
			base.StepName = "InitOnline";
			base.BannerCaption = Settings.GetString("Wizard_LoadLog_OnlineTitle");
			base.BannerText = Settings.GetString("Wizard_LoadLog_OnlineDesc");
			base.TopBanner = Settings.Images.WizardSteps.Images[0];            
		}

		/// <summary>
		/// m_dbList.TextChanged is routed to the server name handler, so typing a database name
		/// also re-evaluates the Next button and clears the cached list.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InitOnlineStep));
			this.m_setConnectionControl = new Quest.LogReader.SqlServer.UI.Controls.SetConnectionControl();
			this.m_dbList = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_lblInfo = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// m_setConnectionControl
			// 
			resources.ApplyResources(this.m_setConnectionControl, "m_setConnectionControl");
			this.m_setConnectionControl.BackColor = System.Drawing.SystemColors.Control;
			this.m_setConnectionControl.Name = "m_setConnectionControl";
			// 
			// m_dbList
			// 
			resources.ApplyResources(this.m_dbList, "m_dbList");
			this.m_dbList.Name = "m_dbList";
			this.m_dbList.TextChanged += new System.EventHandler(this.m_setConnectionControl_ServerNameChanged);
			this.m_dbList.DropDown += new System.EventHandler(this.m_dbList_DropDown);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Name = "label1";
			// 
			// m_lblInfo
			// 
			resources.ApplyResources(this.m_lblInfo, "m_lblInfo");
			this.m_lblInfo.ForeColor = System.Drawing.Color.Blue;
			this.m_lblInfo.Name = "m_lblInfo";
			// 
			// InitOnlineStep
			// 
			this.Controls.Add(this.m_lblInfo);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.m_dbList);
			this.Controls.Add(this.m_setConnectionControl);
			this.Name = "InitOnlineStep";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
        #region IWizardControl Members

        public override void OnFirstSelect()
        {
            base.OnFirstSelect();
            this.m_setConnectionControl.ServerName = Wizard.Properties.Online.ConnectParams.Server;
            this.m_setConnectionControl.NTAuth = Wizard.Properties.Online.ConnectParams.NTAuth;
            this.m_setConnectionControl.Login = Wizard.Properties.Online.ConnectParams.Login;
            this.m_setConnectionControl.Password = Wizard.Properties.Online.ConnectParams.Password;
            // A stored database that is blank or whitespace is shown as an empty box rather than
            // as the raw spaces.
            if (Wizard.Properties.Online.ConnectParams.Database.Trim() == string.Empty)
                this.m_dbList.Text = string.Empty;
            else
                this.m_dbList.Text = Wizard.Properties.Online.ConnectParams.Database;
        }

        public override void OnDeselecting(WizardControlEventArgs e)
        {
            // ValidateData is expected to report its own problems, so only the missing database
            // gets a message here; focus moves to the combo box so the user can fill it in.
            if (e.Direction == WizardDirection.Forward)
            {
                if (!this.m_setConnectionControl.ValidateData())
                {
                    e.Cancel = true;
                    return;
                }
                if (this.m_dbList.Text.Trim() == string.Empty)
                {
                    MessageBox.Show(this, Settings.GetString("Error_DbNotSet"), Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.m_dbList.Focus();
                    e.Cancel = true;
                    return;
                }
            }
            // A different server or database makes the collected log backup list stale, so it
            // is cleared before the new values are stored, in either direction.
            if (Wizard.Properties.Online.ConnectParams.Server != this.m_setConnectionControl.ServerName ||
                Wizard.Properties.Online.ConnectParams.Database != this.m_dbList.Text)
            {
                Wizard.Properties.Online.LogBackupFiles.Clear();
            }
            Wizard.Properties.Online.ConnectParams.Server = this.m_setConnectionControl.ServerName;
            Wizard.Properties.Online.ConnectParams.NTAuth = this.m_setConnectionControl.NTAuth;
            Wizard.Properties.Online.ConnectParams.Login = this.m_setConnectionControl.Login;
            Wizard.Properties.Online.ConnectParams.Password = this.m_setConnectionControl.Password;
            Wizard.Properties.Online.ConnectParams.Database = this.m_dbList.Text;
            if (e.Direction == WizardDirection.Forward)
            {
            	// isAgain lets the license and agent checks run once more after the user installs
            	// or updates the agent, so the new agent version is read before the step is left.
            	bool isAgain = true;
                while (isAgain)
                {
                    isAgain = false;

                    // The info label and wait cursor are shown and painted at once with Refresh
                    // because the server calls below run synchronously on this handler; the
                    // finally block hides them again on every pass.
                    this.m_lblInfo.Visible = true;
                    Cursor.Current = Cursors.WaitCursor;
                    this.Refresh();
                    try
                    {
                        if (Settings.CheckLiteSpeedServerLicense)
                        {
                            Quest.LogReader.SqlServer.UI.Wizards.RemoteInstallationWizard.InstallEngine installEngine
                                = new RemoteInstallationWizard.InstallEngine(Wizard.Properties.Online.ConnectParams);
                            Quest.LogReader.SqlServer.UI.Wizards.RemoteInstallationWizard.InstallEngine.LicenseStatus licStatus
                                = installEngine.CheckLiteSpeedServerLicense();
                            // Any status other than Valid cancels; Expired gets its own message
                            // and every other status gets the not-licensed text.
                            if (licStatus != RemoteInstallationWizard.InstallEngine.LicenseStatus.Valid)
                            {
                                switch (licStatus)
                                {
                                    case RemoteInstallationWizard.InstallEngine.LicenseStatus.Expired:
                                        MessageBox.Show(this, Settings.GetString("Error_ServerLicenseExpired", new object[] { m_setConnectionControl.ServerName })
                                            , Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        break;
                                    case RemoteInstallationWizard.InstallEngine.LicenseStatus.NotLicensed:
                                    default:
                                        MessageBox.Show(this, Settings.GetString("Error_ServerIsNotLicensed_NeedEnterpriseForOnLine", new object[] { m_setConnectionControl.ServerName })
                                            , Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        break;
                                }
                                e.Cancel = true;
                                // This break sits outside the switch, so it leaves the while loop
                                // and no agent check runs for an unlicensed server.
                                break;
                            }
                        }
                        string agentVersion = this.testAgentVersion();
                        // An empty string means testAgentVersion found no agent or no Version row,
                        // which leads to the install prompt; a non-empty version is checked with
                        // Settings.TestAgentVersion.
                        if (agentVersion != string.Empty)
                        {
                            if (!Settings.TestAgentVersion(agentVersion))
                            {
                                using (Dialogs.AgentInstallQuery dlg = new Quest.LogReader.SqlServer.UI.Dialogs.AgentInstallQuery())
                                {
                                    dlg.MessageText = Settings.GetString("Error_InvalidAgentVersion", new object[] { agentVersion, Settings.RequiredAgentVersion });
                                    dlg.InstallText = Settings.GetString("Button_UpdateNow");
                                    // CanIgnore is false for an outdated agent, unlike the
                                    // missing-agent case; Cancel stops navigation, Retry opens
                                    // InstallAgentForm, and any other result lets the step be
                                    // left.
                                    dlg.CanIgnore = false;
                                    switch (dlg.ShowDialog(this))
                                    {
                                        case DialogResult.Cancel:
                                            e.Cancel = true;
                                            break;
                                        case DialogResult.Retry:
                                            using (Dialogs.InstallAgentForm form = new Quest.LogReader.SqlServer.UI.Dialogs.InstallAgentForm(Wizard.Properties.Online.ConnectParams))
                                            {
                                                form.ShowDialog(this);
                                                // isAgain is set whatever the install form returns,
                                                // so the checks always rerun after it closes.
                                                isAgain = true;
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            using (Dialogs.AgentInstallQuery dlg = new Quest.LogReader.SqlServer.UI.Dialogs.AgentInstallQuery())
                            {
                                dlg.MessageText = Settings.GetString("Warning_AgentNotInstalled");
                                dlg.InstallText = Settings.GetString("Button_InstallNow");
                                dlg.CanIgnore = true;
                                switch (dlg.ShowDialog(this))
                                {
                                    case DialogResult.Cancel:
                                        e.Cancel = true;
                                        break;
                                    case DialogResult.Retry:
                                        using (Dialogs.InstallAgentForm form = new Quest.LogReader.SqlServer.UI.Dialogs.InstallAgentForm(Wizard.Properties.Online.ConnectParams))
                                        {
                                            form.ShowDialog(this);
                                            isAgain = true;
                                        }
                                        break;
                                    // Ignore continues without an agent and without cancelling
                                    // navigation.
                                    case DialogResult.Ignore:
                                        break;
                                }
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        // Connection and query errors, including a USE on a database that cannot
                        // be opened, cancel the move and show the message.
                        MessageBoxAdv.ShowError(this, x.Message);
                        e.Cancel = true;
                    }
                    finally
                    {
                        this.m_lblInfo.Visible = false;
                        Cursor.Current = Cursors.Default;
                    }
                }                
            }
        }

        #endregion

        /// <summary>
        /// Opens a connection with the configured timeout, switches to the chosen database, then
        /// looks up xp_qlr_version in master and, when found, reads the Value of the row named
        /// Version. Returns an empty string when the procedure is missing, its lookup fails, or no
        /// Version row comes back, and sets Wizard.Properties.Online.IsAgentInstalled along the
        /// way.
        /// </summary>
        private string testAgentVersion()
        {
            string retVal = string.Empty;
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection();
            conn.ConnectionString = Wizard.Properties.Online.ConnectParams.GetConnectionString(Settings.ConnectionTimeout);
            // Open is called before the try, so a failed open throws straight to the caller and
            // Close is not reached.
            conn.Open();
            try
            {

                System.Data.SqlClient.SqlCommand cmd = conn.CreateCommand();
                // The database name is bracketed by PL.ScriptGenerator.GetBracketName; a database
                // that is missing or cannot be opened makes this USE throw before the agent
                // lookup.
                cmd.CommandText = "USE " + PL.ScriptGenerator.GetBracketName(Wizard.Properties.Online.ConnectParams.Database);
                cmd.ExecuteNonQuery();

                Wizard.Properties.Online.IsAgentInstalled = false;
                try
                {
                    cmd.CommandText = "USE master SELECT OBJECT_ID('xp_qlr_version')";
                    // OBJECT_ID yields NULL for a missing object, which arrives as DBNull, so only
                    // a real id counts as installed; any error in the lookup leaves the flag
                    // false.
                    Wizard.Properties.Online.IsAgentInstalled = cmd.ExecuteScalar() != System.DBNull.Value;
                }
                catch
                {
                }

                if (Wizard.Properties.Online.IsAgentInstalled)
                {
                    cmd.CommandText = "EXEC master..xp_qlr_version";
                    System.Data.SqlClient.SqlDataReader r = cmd.ExecuteReader();
                    try
                    {
                        while (r.Read())
                        {
                            // The procedure returns Name/Value rows; scanning stops at the first
                            // row named Version.
                            if (r["Name"].ToString().Trim() == "Version")
                            {
                                retVal = r["Value"].ToString().Trim();
                                break;
                            }
                        }
                    }
                    finally
                    {
                        r.Close();
                    }
                }
            }
            finally
            {
                conn.Close();
            }

            return retVal;
        }

		private void m_setConnectionControl_ServerNameChanged(object sender, EventArgs e)
		{
			// The second call sets the Next button again, so its final state follows the database
			// text being non-empty. The database list is enabled only for valid connection data,
			// and m_load is cleared so the next drop-down queries afresh.
			base.WizardForm.SetButtonEnabled(WizardButtonType.Next,this.m_setConnectionControl.IsValid);
			base.WizardForm.SetButtonEnabled(WizardButtonType.Next, this.m_dbList.Text.Length > 0);
			this.m_dbList.Enabled = this.m_setConnectionControl.IsValid;
			this.m_load = false;
		}

		private void m_dbList_DropDown(object sender, EventArgs e)
		{
			// Queries the server only when no list is cached; tempdb is excluded and names come
			// back sorted by name.
			if (this.m_load)
				return;
			    
			this.Cursor = Cursors.WaitCursor;
			m_dbList.Items.Clear();
			
			string sqlSourceDb = @"
SELECT db.name, db.cmptlevel 
FROM master..sysdatabases db 
WHERE db.name <> 'tempdb' 
ORDER BY db.name ";
			
			System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(this.m_setConnectionControl.GetConnectionString());
			System.Data.SqlClient.SqlCommand  cmdDb = new System.Data.SqlClient.SqlCommand(sqlSourceDb, conn);
			System.Data.SqlClient.SqlDataReader dbReader;
			try
			{
				conn.Open();							
				dbReader = cmdDb.ExecuteReader();
				while (dbReader.Read())
				{					
					// Only the name column is added to the combo box.
					this.m_dbList.Items.Add((string) dbReader["name"]);
				}
				// m_load is set only after every row has been read, so a failed query is tried
				// again on the next drop-down.
				this.m_load = true;
			}				
			catch(Exception pe)
			{
				// The cursor is reset before the message box so the error is not shown under a
				// wait cursor; the finally block resets it again on every path.
				this.Cursor = Cursors.Default;
				MessageBox.Show(this, pe.Message, Wizard.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);						
			}
			finally
			{
				conn.Close();
				this.Cursor = Cursors.Default;
			}							
		}	
	}
}

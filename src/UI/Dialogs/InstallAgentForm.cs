/*
 * Presents a dialog for choosing a SQL Server connection and then checking, installing,
 * uninstalling or repairing an agent on that server. The connection values live in m_param, which
 * setConnectParams refreshes from the connection control; reading ConnParams does this too. Each
 * action handler builds a new InstallEngine through checkStatus, does its work while the wait
 * indicator is shown, and ends in a finally block that calls updateStatus. updateStatus turns the
 * engine's reported state into label text and sets which buttons are enabled. Changing the server
 * name throws the engine away and resets the display to unknown, so a status found for one server
 * is never shown for another.
 */
using System;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.UI.Wizards.RemoteInstallationWizard;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
    public partial class InstallAgentForm : Form
    {
        #region Members

        /// <summary>
        /// Holds the connection values the dialog works with; when the caller passes a non-null
        /// object, its Clone() result is stored here instead of the caller's reference.
        /// </summary>
        private ConnectParams m_param = new ConnectParams();
        /// <summary>
        /// Holds the engine from the latest status check. It stays null until a check runs and is
        /// set back to null when the server name changes; updateStatus reports a null engine as
        /// unknown.
        /// </summary>
        private InstallEngine m_installEngine = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Only builds the controls; the connection control is left unfilled and no help handler is
        /// attached.
        /// </summary>
        public InstallAgentForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the connection control from connParams, or from a new ConnectParams when
        /// connParams is null, and then reads the control back so m_param and the control agree
        /// before the form is shown.
        /// </summary>
        public InstallAgentForm(ConnectParams connParams):
            this()
        {
            if (connParams != null)
            {
                m_param = (ConnectParams)connParams.Clone();
            }

            m_setConnectionControl.ServerName = m_param.Server;
            m_setConnectionControl.NTAuth = m_param.NTAuth;
            m_setConnectionControl.Login = m_param.Login;
            m_setConnectionControl.Password = m_param.Password;

            setConnectParams();

            // F1 reaches this handler through ProcessCmdKey below.
            HelpRequested +=new HelpEventHandler(InstallAgentForm_HelpRequested);            
        }

        private void InstallAgentForm_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            string helpTopic;
            if (Settings.IsPlugin)
            {
                helpTopic = "SQL_Server/Log_Reader_agent.htm";
            }
            else
            {
                helpTopic = "SQL_Server/Log_Reader_agent.htm";
            }
            Settings.ShowHelp(helpTopic);
            // Marking the event handled stops any further help processing for the same request.
            hlpevent.Handled = true;
        }

        /// <summary>
        /// Mono raises HelpRequested on the focused control only, not on the form: F1 is taken here
        /// and raises the form's HelpRequested.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Every key other than F1 gets the standard processing.
            if (keyData != Keys.F1)
                return base.ProcessCmdKey(ref msg, keyData);
            OnHelpRequested(new HelpEventArgs(MousePosition));
            // Returning true tells the form the key was consumed.
            return true;
        }

        #endregion

        #region Properties 

        /// <summary>
        /// The getter copies the control's current values into m_param first, so callers get what
        /// is on screen now rather than the values from construction.
        /// </summary>
        public ConnectParams ConnParams
        {
            get
            {
                setConnectParams();
                return m_param;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Copies the server, authentication mode, login and password from the control into
        /// m_param; runs before every engine is built and again before install, repair or status
        /// work.
        /// </summary>
        private void setConnectParams()
        {
            m_param.Server = m_setConnectionControl.ServerName;
            m_param.NTAuth = m_setConnectionControl.NTAuth;
            m_param.Login = m_setConnectionControl.Login;
            m_param.Password = m_setConnectionControl.Password;
        }

        /// <summary>
        /// A null engine or an unlisted status leaves both actions disabled. Installed shows the
        /// version and turns the Install button into Uninstall. Uninstalled enables Install only.
        /// Error behaves like Installed for the buttons and also shows the engine's exception.
        /// </summary>
        private void updateStatus()
        {
            if ( m_installEngine == null )
                setStatusUnknown();
            else switch (m_installEngine.Status)
            {
                case InstallEngine.AgentStatus.Installed:
                    setStatusInstalled(m_installEngine.Version);
                    break;
                case InstallEngine.AgentStatus.Uninstalled:
                    setStatusNotInstalled();
                    break;
                case InstallEngine.AgentStatus.Error:
                    setStatusCorrupted(m_installEngine.AgentStatusErrorException);
                    break;
                default:
                    setStatusUnknown();
                    break;
            }
        }  

        /// <summary>
        /// Replaces any earlier engine with one built from the current ConnParams. If the settings
        /// require a server license check and it does not return LicenseOK, the form shows not
        /// licensed and CheckStatus is skipped.
        /// </summary>
        private void checkStatus()
        {
            m_installEngine = new InstallEngine(ConnParams);

            // Because of the && short-circuit, the license query runs only when the setting is on.
            if (Settings.CheckLiteSpeedServerLicense && m_installEngine.CheckLiteSpeedServerLicense() != InstallEngine.LSLicenseStatus.LicenseOK)
            {
                setStatusNotLicensed();
            }
            else
            {
                m_installEngine.CheckStatus();
            }
        }

        /// <summary>
        /// With no reliable state, both action buttons are disabled so neither action can start.
        /// </summary>
        private void setStatusUnknown()
        {
            m_lblVersionText.Text = Settings.GetString("Text_Unknown");
            m_lblCheck.Text = Settings.GetString("Text_Unknown");
            btnInstall.Text = Settings.GetString("Button_Install");
            btnInstall.Enabled = false;
            btnRepair.Enabled = false;
        }

        private void setStatusNotLicensed()
        {
            m_lblVersionText.Text = Settings.GetString("Text_Unknown");
            m_lblCheck.Text = Settings.GetString("Text_NotLicensed");
            btnInstall.Text = Settings.GetString("Button_Install");
            btnInstall.Enabled = false;
            btnRepair.Enabled = false;
        }

        private void setStatusInstalled(string version)
        {
            m_lblVersionText.Text = version;
            m_lblCheck.Text = Settings.GetString("Text_Installed");
            btnInstall.Text = Settings.GetString("Button_Uninstall");
            btnInstall.Enabled = true;
            btnRepair.Enabled = true;
        }

        private void setStatusCorrupted(Exception ex)
        {
            m_lblVersionText.Text = Settings.GetString("Text_Unknown");
            m_lblCheck.Text = Settings.GetString("Text_Corrupted");
            btnInstall.Text = Settings.GetString("Button_Uninstall");
            btnInstall.Enabled = true;
            btnRepair.Enabled = true;

            // When the engine supplied no exception, the status changes without a message box.
            if (ex != null)
            {
                MessageBoxAdv.ShowError(this, ex.Message);
            }
        }
        
        private void setStatusNotInstalled()
        {
            m_lblVersionText.Text = Settings.GetString("Text_None");
            m_lblCheck.Text = Settings.GetString("Text_NotInstalled");
            btnInstall.Text = Settings.GetString("Button_Install");
            btnInstall.Enabled = true;
            btnRepair.Enabled = false;
        }
        #endregion

        #region Control events

        /// <summary>
        /// Re-checks the status just before acting, so the choice between install and uninstall
        /// follows the server's current state rather than the labels.
        /// </summary>
        private void btnInstall_Click(object sender, EventArgs e)
        {
            try
            {
                checkStatus();

                // Only Installed leads to uninstall; every other status, Error included, leads to
                // install.
                bool uninstall = (m_installEngine.Status == InstallEngine.AgentStatus.Installed);
                string userName = string.Empty;
                string password = string.Empty;
                // Credentials are asked for only on install; uninstall runs without them.
                if ( !uninstall )
                {
                    // Ask credentials to connect the remote computer
                    bool isLocaHost = false;
                    // If the server name cannot be parsed, the error is ignored and the server is
                    // treated as not local.
                    try
                    {
                        SqlServerStringBuilder b = new SqlServerStringBuilder(m_setConnectionControl.ServerName);
                        isLocaHost = b.IsLocalHost;
                    }
                    catch { }

                    using (RemoteCredentialForm dlg = new RemoteCredentialForm(isLocaHost))
                    {
                        switch (dlg.ShowDialog(this))
                        {
                            case DialogResult.OK:
                                userName = dlg.UserName;
                                password = dlg.Password;
                                break;
                            case DialogResult.Cancel:
                                // The outer finally still runs on this return, so updateStatus
                                // refreshes the form after a cancel.
                                return;
                        }
                    }

                    // Repaint the controls form to fix Aero font rendering issue
                    // when the credential form is closed.
                    Refresh();
                }
                
                WaitControl.ShowWait(this);
                try
                {
                    // A failed connection test throws before the engine is called, and the catch
                    // below reports it.
                    m_setConnectionControl.TestConnection();
                    setConnectParams();
                    
                    if (uninstall)
                        m_installEngine.Uninstall();
                    else
                        m_installEngine.Install(userName, password);
                }
                finally
                {
                    // The wait indicator is hidden even if install or uninstall throws.
                    WaitControl.HideWait(this);
                }
            }
            catch( Exception ex )
            {
                // Errors are logged and shown to the user, not rethrown.
                Settings.WriteLog( ex, false );
                MessageBoxAdv.ShowError( this, ex.Message );
            }
            finally
            {
                // Runs on every exit path (success, cancel or error), so the buttons always match
                // the engine's latest state.
                updateStatus();        
            }
        }

        /// <summary>
        /// Follows the install path but always asks for credentials and always calls Repair,
        /// whatever the status is.
        /// </summary>
        private void btnRepair_Click(object sender, EventArgs e)
        {
            try
            {
                checkStatus();

                // Ask credentials to connect the remote computer
                string userName = string.Empty;
                string password = string.Empty;
                bool isLocaHost = false;
                try
                {
                    SqlServerStringBuilder b = new SqlServerStringBuilder(m_setConnectionControl.ServerName);
                    isLocaHost = b.IsLocalHost;
                }
                catch { }

                using (RemoteCredentialForm dlg = new RemoteCredentialForm(isLocaHost))
                {
                    switch (dlg.ShowDialog(this))
                    {
                        case DialogResult.OK:
                            userName = dlg.UserName;
                            password = dlg.Password;
                            break;
                        case DialogResult.Cancel:
                            return;
                    }
                }

                // Repaint the controls form to fix Aero font rendering issue
                // when the credential form is closed.
                Refresh();

                WaitControl.ShowWait(this);
                try
                {
                    m_setConnectionControl.TestConnection();
                    setConnectParams();
                    m_installEngine.Repair( userName, password );
                }
                finally
                {
                    WaitControl.HideWait(this);
                }
            }
            catch (Exception ex)
            {
                Settings.WriteLog(ex, false);
                MessageBoxAdv.ShowError(this, ex.Message);
            }
            finally
            {
                updateStatus();
            }
        }

        /// <summary>
        /// The connection is tested first; if the test fails, checkStatus is skipped,
        /// m_installEngine keeps its earlier value, and updateStatus shows that earlier state.
        /// </summary>
        private void buttonCheckStatus_Click(object sender, EventArgs e)
        {
            WaitControl.ShowWait(this);
            try
            {
                m_setConnectionControl.TestConnection();
                setConnectParams();
                checkStatus();
            }
            catch(Exception ex)
            {
                Settings.WriteLog(ex, false);
                MessageBoxAdv.ShowError(this, ex.Message);
            }
            finally
            {
                WaitControl.HideWait(this);
                updateStatus();
            }
        }
        #endregion

        /// <summary>
        /// Any edit to the server name makes the previous check invalid, so both actions stay
        /// disabled until the status is checked again.
        /// </summary>
        private void m_setConnectionControl_ServerNameChanged(object sender, EventArgs e)
        {
            m_installEngine = null;
            setStatusUnknown();
        }

        /// <summary>
        /// After construction m_installEngine is still null, so the updateStatus call here opens
        /// the form in the unknown state.
        /// </summary>
        private void InstallAgentForm_Load(object sender, EventArgs e)
        {
            if (ConnParams != null)
            {
                WaitControl.ShowWait(this);
                try
                {
                }
                finally
                {
                    WaitControl.HideWait(this);
                    updateStatus();
                }
            }
            else
            {
                setStatusUnknown();
            }
        }                   
    }
}

/*
 * Wizard page that collects SQL Server connection settings and the target database, fills the
 * database list from the server on demand, and on Next proves the settings by opening a connection
 * and switching to that database. Values are loaded from Wizard.Properties.ConnectParams on first
 * selection and written back each time the page is left.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	public class ConnectionStep : BaseStep
	{
		private SetConnectionControl m_setConnectionControl;
		private ComboBox m_dbList;
		private Label m_lblInfo;
		private Label label1;
		/// <summary>
		/// True once the database list has been filled for the current settings; any text change in
		/// the server or database box clears it, so the next drop-down queries the server again.
		/// </summary>
		private bool m_load;

		public ConnectionStep()
		{
			InitializeComponent();

			m_setConnectionControl.ServerNameChanged += new EventHandler(m_setConnectionControl_ServerNameChanged);

			StepName = "Connection";

			BannerCaption = Settings.GetString("Wizard_UndoRedo_ConnectTitle");
			BannerText = Settings.GetString("Wizard_UndoRedo_ConnectDesc");
			TopBanner = Settings.Images.WizardSteps.Images[0];
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionStep));
			this.m_setConnectionControl = new SetConnectionControl();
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
			// ConnectionStep
			// 
			this.Controls.Add(this.m_lblInfo);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.m_dbList);
			this.Controls.Add(this.m_setConnectionControl);
			this.Name = "ConnectionStep";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public override void OnFirstSelect()
		{
			base.OnFirstSelect();
			m_setConnectionControl.ServerName = Wizard.Properties.ConnectParams.Server;
			m_setConnectionControl.NTAuth = Wizard.Properties.ConnectParams.NTAuth;
			m_setConnectionControl.Login = Wizard.Properties.ConnectParams.Login;
			m_setConnectionControl.Password = Wizard.Properties.ConnectParams.Password;
			// A saved database name made only of whitespace is shown as an empty box.
			if (Wizard.Properties.ConnectParams.Database.Trim() == string.Empty)
				m_dbList.Text = string.Empty;
			else
				m_dbList.Text = Wizard.Properties.ConnectParams.Database;
		}

		public override void OnDeselecting(WizardControlEventArgs e)
		{
			// Checks apply only when moving forward; the early returns leave ConnectParams
			// unchanged when validation fails.
			if (e.Direction == WizardDirection.Forward)
			{
				if (!m_setConnectionControl.ValidateData())
				{
					e.Cancel = true;
					return;
				}
				if (m_dbList.Text.Trim() == string.Empty)
				{
					MessageBox.Show(this, Settings.GetString("Error_DbNotSet"), Settings.AppName, 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
					m_dbList.Focus();
					e.Cancel = true;
					return;
				}
			}
			// Also reached when moving back, so the entered values are kept without being
			// validated.
			Wizard.Properties.ConnectParams.Server = m_setConnectionControl.ServerName;
			Wizard.Properties.ConnectParams.NTAuth = m_setConnectionControl.NTAuth;
			Wizard.Properties.ConnectParams.Login = m_setConnectionControl.Login;
			Wizard.Properties.ConnectParams.Password = m_setConnectionControl.Password;
			Wizard.Properties.ConnectParams.Database = m_dbList.Text;
			if (e.Direction == WizardDirection.Forward)
			{
				m_lblInfo.Visible = true;
				Cursor.Current = Cursors.WaitCursor;
				Refresh();
				try
				{
					// Test connection: a failed open, or a USE on a missing or inaccessible
					// database, cancels the move and shows the server's message. The name goes
					// through GetBracketName before it is put into the USE statement.
					using(SqlConnection cn = new SqlConnection())
					{
						cn.ConnectionString = Wizard.Properties.ConnectParams.GetConnectionString(Settings.ConnectionTimeout);
						cn.Open();
						try
						{
							SqlCommand cmd = cn.CreateCommand();
							cmd.CommandText = "USE " + ScriptGenerator.GetBracketName(Wizard.Properties.ConnectParams.Database);
							cmd.ExecuteNonQuery();
						}
						finally
						{
							cn.Close();
						}
					}
				}
				catch (Exception ex)
				{
					MessageBoxAdv.ShowError(this, ex.Message);
					e.Cancel = true;
				}
				finally
				{
					m_lblInfo.Visible = false;
					Cursor.Current = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Shared by server-name changes and database text changes: enables the database box only
		/// for valid connection settings and resets m_load.
		/// </summary>
		private void m_setConnectionControl_ServerNameChanged(object sender, EventArgs e)
		{
			WizardForm.SetButtonEnabled(WizardButtonType.Next, m_setConnectionControl.IsValid);
			WizardForm.SetButtonEnabled(WizardButtonType.Next, m_dbList.Text.Length > 0);
			m_dbList.Enabled = m_setConnectionControl.IsValid;
			m_load = false;
		}

		private void m_dbList_DropDown(object sender, EventArgs e)
		{
			if (m_load)
				return;
			Cursor = Cursors.WaitCursor;
			m_dbList.Items.Clear();
			// dbid > 4 leaves out the system databases (master, tempdb, model, msdb); cmptlevel is
			// selected but only the name is read.
			string cmdText = "SELECT db.name, db.cmptlevel "+
				"FROM master..sysdatabases db WHERE db.dbid>4 ORDER BY db.name ";
			using(SqlConnection cn = new SqlConnection(m_setConnectionControl.GetConnectionString()))
			{
				try
				{
					cn.Open();
					SqlCommand	cmd = new SqlCommand(cmdText, cn);
					SqlDataReader reader = cmd.ExecuteReader();
					while (reader.Read())
					{
						m_dbList.Items.Add((string)reader["name"]);
					}
					// Set only after a complete read; on failure it stays false, so the next
					// drop-down retries.
					m_load = true;
				}
				catch (Exception ex)
				{
					Cursor = Cursors.Default;
					MessageBox.Show(this, ex.Message, Wizard.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					cn.Close();
					Cursor = Cursors.Default;
				}
			}
		}
	}
}

/*
 * Wizard page that collects the destination SQL Server connection and database for the restored
 * table. OnFirstSelect fills the controls from Wizard.Properties.ConnectParams, and OnDeselecting
 * writes them back. When moving forward it first validates the input and opens a test connection
 * that switches to the chosen database, cancelling the move on any failure. The database combo box
 * fills itself from the server on drop-down, and m_load keeps that list until the server or
 * database text changes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using Quest.Windows.UI;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Wizards.RestoreTableWizard
{
	/// <summary>
	/// Step that selects the destination server and database.
	/// </summary>
	public class ConnectionStep : BaseStep
	{
		private SetConnectionControl m_setConnectionControl;
		private ComboBox m_dbList;
		private Label m_lblInfo;
		private Label label1;
		/// <summary>
		/// True once the database list has been read from the current server; the change handler
		/// resets it so the next drop-down queries again.
		/// </summary>
		private bool m_load;

		public ConnectionStep()
		{
			InitializeComponent();
			this.m_setConnectionControl.ServerNameChanged += new EventHandler(m_setConnectionControl_ServerNameChanged);
			this.StepName = "Connection";
			this.BannerCaption = Settings.GetString("Wizard_Recover_ConnText");
			this.BannerText = Settings.GetString("Wizard_Recover_ConnDesc");
			this.TopBanner = Settings.Images.WizardSteps.Images[0];
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionStep));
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

		public override void OnFirstSelect()
		{
			base.OnFirstSelect();
			this.m_setConnectionControl.ServerName = this.Wizard.Properties.ConnectParams.Server;
			this.m_setConnectionControl.NTAuth = this.Wizard.Properties.ConnectParams.NTAuth;
			this.m_setConnectionControl.Login = this.Wizard.Properties.ConnectParams.Login;
			this.m_setConnectionControl.Password = this.Wizard.Properties.ConnectParams.Password;
			// A blank or whitespace-only saved name leaves the combo box empty instead of keeping
			// the spaces.
			if (this.Wizard.Properties.ConnectParams.Database.Trim() == string.Empty) this.m_dbList.Text = string.Empty;
			else this.m_dbList.Text = this.Wizard.Properties.ConnectParams.Database;
		}

		public override void OnDeselecting(WizardControlEventArgs e)
		{
			// Validation and the test connection run only for Next, so Back always leaves the
			// page.
			if (e.Direction == WizardDirection.Next)
			{
				if (!m_setConnectionControl.ValidateData())
				{
					e.Cancel = true;
					return;
				}

				if (m_dbList.Text.Trim() == string.Empty)
				{
					MessageBox.Show(
						this, Settings.GetString("Error_DbNotSet"), Settings.AppName, 
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					m_dbList.Focus();
					e.Cancel = true;
					return;
				}			
			}

			// These values are saved in both directions, so going Back keeps what was typed even
			// when it is incomplete.
			this.Wizard.Properties.ConnectParams.Server = this.m_setConnectionControl.ServerName;
			this.Wizard.Properties.ConnectParams.NTAuth = this.m_setConnectionControl.NTAuth;
			this.Wizard.Properties.ConnectParams.Login = this.m_setConnectionControl.Login;
			this.Wizard.Properties.ConnectParams.Password = this.m_setConnectionControl.Password;
			this.Wizard.Properties.ConnectParams.Database = this.m_dbList.Text;

			if (e.Direction == WizardDirection.Next)
			{
				this.m_lblInfo.Visible = true;
				Cursor.Current = Cursors.WaitCursor;
				// Repaints now so the info label and wait cursor appear before the blocking
				// connection attempt.
				this.Refresh(); // refresh this control

				try
				{
					SqlConnection cn = new SqlConnection();
					cn.ConnectionString = this.Wizard.Properties.ConnectParams.GetConnectionString(Settings.ConnectionTimeout);
					cn.Open();
					try
					{
						SqlCommand cmd = cn.CreateCommand();
						// Running USE checks that the database exists and that the login can enter
						// it. Any SQL error lands in the catch below and keeps the wizard on this
						// page.
						cmd.CommandText = "USE " + ScriptGenerator.GetBracketName(this.Wizard.Properties.ConnectParams.Database);
						cmd.ExecuteNonQuery();
					}
					finally
					{
						cn.Close();
					}				
				}
				catch (Exception ex)
				{
					MessageBoxAdv.ShowError(this, ex.Message);
					e.Cancel = true;
				}
				finally
				{
					this.m_lblInfo.Visible = false;
					Cursor.Current = Cursors.Default;
				}
			}
		}

		private void m_setConnectionControl_ServerNameChanged(object sender, EventArgs e)
		{
			base.WizardForm.SetButtonEnabled(WizardButtonType.Next, m_setConnectionControl.IsValid);
			base.WizardForm.SetButtonEnabled(WizardButtonType.Next, m_dbList.Text.Length > 0);
			this.m_dbList.Enabled = m_setConnectionControl.IsValid;
			// This handler is also wired to the combo box TextChanged event. Editing either the
			// server or the database text therefore forces the next drop-down to reload the list.
			m_load = false;
		}

		private void m_dbList_DropDown(object sender, EventArgs e)
		{
			if (m_load) return;

			this.Cursor = Cursors.WaitCursor;
			
			m_dbList.Items.Clear();
			// dbid greater than 4 skips the built-in system databases (master, tempdb, model,
			// msdb).
			string sqlQuery = "SELECT db.name, db.cmptlevel FROM master..sysdatabases db WHERE db.dbid>4 ORDER BY db.name ";

			SqlConnection connect = new SqlConnection(m_setConnectionControl.GetConnectionString());
			SqlDataReader reader;

			SqlCommand cmd = new SqlCommand(sqlQuery, connect);

			try
			{
				connect.Open();
				reader = cmd.ExecuteReader();

				while (reader.Read())
				{
					m_dbList.Items.Add((string)reader["name"]);
				}
				// Set only after a full read. On an error the list may stay partly filled, and the
				// next drop-down clears it and queries again.
				m_load = true;
			}
			catch (Exception ex)
			{
				this.Cursor = Cursors.Default;
				MessageBox.Show(this, ex.Message, this.Wizard.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				connect.Close();
				this.Cursor = Cursors.Default;
			}
		}
	}
}

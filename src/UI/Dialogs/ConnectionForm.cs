/*
 * Collects a server name and credentials, tests them by opening a SqlConnection, and hands the
 * result back through ConnParam. Callers may set SelectedServer as a fallback and then call
 * ShowDialog(promt, connParam), which fills the fields from a clone of the given connection. The
 * OK handler builds a new ConnectParams from the fields and stores it in m_connParam before the
 * connection test, whatever the test's outcome. The dialog ends with OK when the connection opens,
 * Abort when it fails, and Cancel from the Cancel button.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using Quest.Windows.Utils.Network;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	/// <summary>
	/// Asks for a server and the credentials to connect to it, and tries the connection on OK.
	/// Returns OK when the connection opened and Abort when it failed.
	/// </summary>
	public class ConnectionForm : Form
	{
		private TextBox m_boxServer;
		private CredentialControl m_credential;
		private ConnectParams m_connParam = new ConnectParams();
		private string m_selectedServer = string.Empty;

		public ConnectionForm()
		{
			Text = Settings.GetString("Title_Connect");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;

			Label lblServer = new Label();
			lblServer.Text = Settings.GetString("Label_Server");
			lblServer.SetBounds(12, 15, 80, 20);
			m_boxServer = new TextBox();
			m_boxServer.SetBounds(96, 12, 200, 20);
			Button btnBrowse = new Button();
			btnBrowse.Text = "...";
			btnBrowse.SetBounds(302, 11, 30, 22);
			btnBrowse.Click += new EventHandler(btnBrowse_Click);

			m_credential = new CredentialControl();
			m_credential.Location = new Point(12, 42);

			// The buttons are placed relative to the credential control's edges. The width is at
			// least 344 because the browse button ends at 332. With a width of 344, OK spans
			// 176–251 and Cancel spans 257–332, leaving a 12-pixel right margin. The height of
			// bottom + 35 leaves 12 pixels below the 23-pixel buttons.
			int bottom = m_credential.Bottom + 12;
			int width = Math.Max(m_credential.Right, btnBrowse.Right) + 12;
			Button btnOk = new Button();
			btnOk.Text = Settings.GetString("btnOk");
			btnOk.SetBounds(width - 168, bottom, 75, 23);
			// OK has no DialogResult of its own, so btnOk_Click decides the result and a failed
			// field check keeps the form open.
			btnOk.Click += new EventHandler(btnOk_Click);
			Button btnCancel = new Button();
			btnCancel.Text = Settings.GetString("btnCancel");
			btnCancel.SetBounds(width - 87, bottom, 75, 23);
			btnCancel.DialogResult = DialogResult.Cancel;

			Controls.AddRange(new Control[] { lblServer, m_boxServer, btnBrowse, m_credential, btnOk, btnCancel });
			ClientSize = new Size(width, bottom + 35);
			AcceptButton = btnOk;
			CancelButton = btnCancel;
		}

		/// <summary>
		/// Server offered when the connection has none.
		/// </summary>
		public string SelectedServer
		{
			get { return m_selectedServer; }
			// Null is stored as an empty string, so the fallback in ShowDialog never reads null.
			set { m_selectedServer = (value == null) ? string.Empty : value; }
		}

		/// <summary>
		/// Whether the credentials are asked for on every connection.
		/// </summary>
		public bool Promt
		{
			get { return m_credential.Promt; }
			set { m_credential.Promt = value; }
		}

		/// <summary>
		/// The connection; after OK it holds what the user entered.
		/// </summary>
		public ConnectParams ConnParam
		{
			get { return m_connParam; }
			set { m_connParam = value; }
		}

		/// <summary>
		/// Shows the form for the connection with the given prompt setting.
		/// </summary>
		public DialogResult ShowDialog(bool promt, ConnectParams connParam)
		{
			Promt = promt;
			if (connParam != null)
				m_connParam = (ConnectParams)connParam.Clone();
			// A connection without a server name shows SelectedServer instead. For example, an
			// empty Server with SelectedServer "SRV1" puts "SRV1" in the box.
			m_boxServer.Text = (m_connParam.Server != null && m_connParam.Server.Length > 0) ? m_connParam.Server : m_selectedServer;
			m_credential.NtAuth = m_connParam.NTAuth;
			if (!m_connParam.NTAuth)
			{
				m_credential.Login = m_connParam.Login;
				m_credential.Password = m_connParam.Password;
			}
			return ShowDialog();
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			using (ServersEnumDialog dlg = new ServersEnumDialog())
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
					m_boxServer.Text = dlg.SelectedServer;
			}
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			if (m_boxServer.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, Settings.GetString("Info_SetServerName"), Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return;
			}
			if (!m_credential.IsValid())
			{
				MessageBox.Show(this, Settings.GetString("Info_SetUserName"), Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return;
			}
			ConnectParams cp = new ConnectParams(m_connParam);
			cp.Server = m_boxServer.Text.Trim();
			cp.NTAuth = m_credential.NtAuth;
			// Under Windows authentication the login and password are stored empty rather than
			// read from the control.
			cp.Login = cp.NTAuth ? string.Empty : m_credential.Login;
			cp.Password = cp.NTAuth ? string.Empty : m_credential.Password;
			m_connParam = cp;
			Cursor = Cursors.WaitCursor;
			try
			{
				using (SqlConnection conn = new SqlConnection(cp.GetConnectionString()))
					conn.Open();
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				Settings.WriteLog(ex, false);
				MessageBoxAdv.ShowError(this, ex.Message);
				// Setting DialogResult closes the modal form, so a failed connection ends the
				// dialog with Abort instead of leaving it open for another try.
				DialogResult = DialogResult.Abort;
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}
	}
}

/*
 * Collects a user name and password and closes with OK or Cancel. When constructed with
 * isLocalHost true, an extra current-account button closes it with Ignore. The caller reads
 * UserName and Password after the dialog closes, and no field is checked here, so OK can return
 * with empty fields.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	/// <summary>
	/// Asks for the Windows account used to install the agent on the server's machine. For the
	/// local machine the current account may be used instead (Ignore: no credentials).
	/// </summary>
	public class RemoteCredentialForm : Form
	{
		private TextBox m_boxUser;
		private TextBox m_boxPassword;

		public RemoteCredentialForm(bool isLocalHost)
		{
			Text = Settings.GetString("Title_RemoteCredential");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(340, 140);

			Label message = new Label();
			message.SetBounds(12, 9, 316, 32);
			message.Text = Settings.GetString("Info_RemoteCredential");
			Label lblUser = new Label();
			lblUser.SetBounds(12, 50, 90, 20);
			lblUser.Text = Settings.GetString("Label_UserName");
			m_boxUser = new TextBox();
			m_boxUser.SetBounds(108, 47, 220, 20);
			Label lblPassword = new Label();
			lblPassword.SetBounds(12, 78, 90, 20);
			lblPassword.Text = Settings.GetString("Label_Password");
			m_boxPassword = new TextBox();
			m_boxPassword.SetBounds(108, 75, 220, 20);
			// Masks the typed characters with the system password character.
			m_boxPassword.UseSystemPasswordChar = true;

			Button btnOk = new Button();
			btnOk.Text = Settings.GetString("btnOk");
			btnOk.SetBounds(172, 107, 75, 23);
			btnOk.DialogResult = DialogResult.OK;
			Button btnCancel = new Button();
			btnCancel.Text = Settings.GetString("btnCancel");
			btnCancel.SetBounds(253, 107, 75, 23);
			btnCancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { message, lblUser, m_boxUser, lblPassword, m_boxPassword, btnOk, btnCancel });
			// The current-account button exists only for the local machine. It closes with Ignore,
			// which the class summary ties to using no credentials.
			if (isLocalHost)
			{
				Button btnCurrent = new Button();
				btnCurrent.Text = Settings.GetString("btnCurrentAccount");
				btnCurrent.SetBounds(12, 107, 140, 23);
				btnCurrent.DialogResult = DialogResult.Ignore;
				Controls.Add(btnCurrent);
			}
			AcceptButton = btnOk;
			CancelButton = btnCancel;
		}

		/// <summary>
		/// Account name, as DOMAIN\user or user.
		/// </summary>
		public string UserName
		{
			// The name is trimmed, so surrounding spaces are dropped, while Password below is
			// returned exactly as typed.
			get { return m_boxUser.Text.Trim(); }
		}

		public string Password
		{
			get { return m_boxPassword.Text; }
		}
	}
}

using System.Drawing;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	/// <summary>
	/// Asks what to do about a missing or outdated server agent: install it (Retry), go on
	/// without it (Ignore, only when CanIgnore) or stop (Cancel).
	/// </summary>
	public class AgentInstallQuery : Form
	{
		private Label m_lblMessage;
		private Button m_btnInstall;
		private Button m_btnIgnore;
		private Button m_btnCancel;

		public AgentInstallQuery()
		{
			Text = Settings.AppName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(400, 130);

			PictureBox picture = new PictureBox();
			picture.SetBounds(12, 12, 32, 32);
			picture.Image = SystemIcons.Warning.ToBitmap();
			m_lblMessage = new Label();
			m_lblMessage.SetBounds(56, 12, 332, 74);
			m_btnInstall = new Button();
			m_btnInstall.SetBounds(120, 96, 100, 23);
			m_btnInstall.DialogResult = DialogResult.Retry;
			m_btnIgnore = new Button();
			m_btnIgnore.Text = Settings.GetString("btnIgnore");
			m_btnIgnore.SetBounds(226, 96, 75, 23);
			m_btnIgnore.DialogResult = DialogResult.Ignore;
			m_btnCancel = new Button();
			m_btnCancel.Text = Settings.GetString("btnCancel");
			m_btnCancel.SetBounds(313, 96, 75, 23);
			m_btnCancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { picture, m_lblMessage, m_btnInstall, m_btnIgnore, m_btnCancel });
			AcceptButton = m_btnInstall;
			CancelButton = m_btnCancel;
		}

		public string MessageText
		{
			get { return m_lblMessage.Text; }
			set { m_lblMessage.Text = value; }
		}

		/// <summary>
		/// Caption of the install button.
		/// </summary>
		public string InstallText
		{
			get { return m_btnInstall.Text; }
			set { m_btnInstall.Text = value; }
		}

		/// <summary>
		/// Whether the user may go on without the agent.
		/// </summary>
		public bool CanIgnore
		{
			get { return m_btnIgnore.Visible; }
			set { m_btnIgnore.Visible = value; }
		}
	}
}

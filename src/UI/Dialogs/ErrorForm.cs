/*
 * Builds a resizable error window for an exception. ShowException puts the message in a label and
 * the full ToString text in a read-only scrolling box, and it is called before the form is shown.
 * The anchors let the details box grow with the window while OK stays in the bottom-right corner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	/// <summary>
	/// Shows an error: its message and, below it, the full exception text that can be copied.
	/// </summary>
	public class ErrorForm : Form
	{
		private PictureBox m_picture;
		private Label m_lblMessage;
		private TextBox m_boxDetails;
		private Button m_btnOk;

		public ErrorForm()
		{
			Text = Settings.AppName;
			FormBorderStyle = FormBorderStyle.Sizable;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(460, 280);
			MinimumSize = new Size(320, 200);

			m_picture = new PictureBox();
			m_picture.SetBounds(12, 12, 32, 32);
			m_picture.Image = SystemIcons.Error.ToBitmap();
			m_lblMessage = new Label();
			m_lblMessage.SetBounds(56, 12, 392, 48);
			m_lblMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			m_lblMessage.AutoEllipsis = true;
			m_boxDetails = new TextBox();
			m_boxDetails.SetBounds(12, 68, 436, 170);
			m_boxDetails.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_boxDetails.Multiline = true;
			m_boxDetails.ReadOnly = true;
			m_boxDetails.ScrollBars = ScrollBars.Both;
			m_boxDetails.WordWrap = false;
			m_btnOk = new Button();
			m_btnOk.Text = Settings.GetString("btnOk");
			m_btnOk.SetBounds(373, 246, 75, 23);
			m_btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			m_btnOk.DialogResult = DialogResult.OK;
			Controls.AddRange(new Control[] { m_picture, m_lblMessage, m_boxDetails, m_btnOk });
			AcceptButton = m_btnOk;
			CancelButton = m_btnOk;
		}

		/// <summary>
		/// Fills the form from the exception; call before ShowDialog.
		/// </summary>
		public void ShowException(Exception ex)
		{
			m_lblMessage.Text = ex.Message;
			// Normalizes line breaks for the multiline TextBox, which breaks lines only at CR LF.
			// A bare "\n" becomes "\r\n", while an existing "\r\n" first turns into "\r\r\n" and
			// the second Replace folds it back to "\r\n".
			m_boxDetails.Text = ex.ToString().Replace("\n", Environment.NewLine).Replace("\r\r", "\r");
		}
	}
}

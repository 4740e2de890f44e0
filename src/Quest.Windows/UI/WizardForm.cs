using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Quest.Windows.UI.Wizard;

namespace Quest.Windows.UI
{
	/// <summary>
	/// Dialog that shows its pages (WizardControl) one at a time, in the order they were added,
	/// with a top banner and the Help, Back, Next, Finish and Cancel buttons. Next on the last
	/// page and Finish on any page close the dialog with DialogResult.OK. Cancel and the close
	/// box close it with DialogResult.Cancel.
	/// </summary>
	public class WizardForm : Form
	{
		protected Panel topPanel;
		protected Label BannerName;
		protected Label BannerText;
		protected PictureBox pbTopBanner;
		protected Label lblLine1;
		protected Panel leftPanel;
		protected Panel userControlPanel;
		protected Label lblLine2;
		protected Button btnHelp;
		protected Button btnBack;
		protected Button btnNext;
		protected Button btnOk;
		protected Button btnCancel;

		private List<WizardControl> m_steps = new List<WizardControl>();
		private WizardControl m_current;
		private bool m_locked;
		private bool m_closing;
		private bool m_closeEnabled = true;
		private bool m_showNavigationPanel = true;
		private string m_exitMessage = string.Empty;
		private bool m_alwaysAskExitMessage;
		private Icon m_wizardIcon;
		private Image m_wizardIconImage;

		/// <summary>
		/// Raised when the user cancels the wizard, before anything else; a handler that sets
		/// Cancel keeps the wizard open.
		/// </summary>
		public event WizardControlEventHandler Canceling;

		/// <summary>
		/// Raised when a cancel was accepted, just before the wizard closes.
		/// </summary>
		public event WizardControlEventHandler Canceled;

		/// <summary>
		/// Raised by the Help button for the shown page.
		/// </summary>
		public event WizardControlEventHandler ShowHelp;

		public WizardForm()
		{
			topPanel = new Panel();
			BannerName = new Label();
			BannerText = new Label();
			pbTopBanner = new PictureBox();
			lblLine1 = new Label();
			leftPanel = new Panel();
			userControlPanel = new Panel();
			lblLine2 = new Label();
			Panel buttonPanel = new Panel();
			btnHelp = createButton("btnHelp", "&Help", 11);
			btnBack = createButton("btnBack", "< &Back", 245);
			btnNext = createButton("btnNext", "&Next >", 320);
			btnOk = createButton("btnOk", "&Finish", 401);
			btnCancel = createButton("btnCancel", "Cancel", 482);

			((ISupportInitialize)pbTopBanner).BeginInit();
			topPanel.SuspendLayout();
			buttonPanel.SuspendLayout();
			SuspendLayout();

			BannerName.Name = "BannerName";
			BannerName.Font = new Font(Font, FontStyle.Bold);
			BannerName.Location = new Point(12, 10);
			BannerName.Size = new Size(480, 18);
			BannerName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			BannerText.Name = "BannerText";
			BannerText.Location = new Point(24, 30);
			BannerText.Size = new Size(468, 28);
			BannerText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			pbTopBanner.Name = "pbTopBanner";
			pbTopBanner.Dock = DockStyle.Right;
			pbTopBanner.Width = 64;
			pbTopBanner.SizeMode = PictureBoxSizeMode.CenterImage;
			topPanel.Name = "topPanel";
			topPanel.BackColor = Color.White;
			topPanel.Dock = DockStyle.Top;
			topPanel.Size = new Size(568, 60);
			topPanel.Controls.Add(BannerText);
			topPanel.Controls.Add(BannerName);
			topPanel.Controls.Add(pbTopBanner);

			lblLine1.Name = "lblLine1";
			lblLine1.BorderStyle = BorderStyle.Fixed3D;
			lblLine1.Dock = DockStyle.Top;
			lblLine1.Height = 2;
			lblLine2.Name = "lblLine2";
			lblLine2.BorderStyle = BorderStyle.Fixed3D;
			lblLine2.Dock = DockStyle.Bottom;
			lblLine2.Height = 2;

			leftPanel.Name = "leftPanel";
			leftPanel.Dock = DockStyle.Left;
			leftPanel.Width = 150;
			leftPanel.BackColor = SystemColors.ControlLight;
			leftPanel.Paint += new PaintEventHandler(leftPanel_Paint);
			userControlPanel.Name = "userControlPanel";
			userControlPanel.Dock = DockStyle.Fill;

			buttonPanel.Dock = DockStyle.Bottom;
			buttonPanel.Size = new Size(568, 46);
			buttonPanel.Controls.AddRange(new Control[] { btnHelp, btnBack, btnNext, btnOk, btnCancel });
			btnHelp.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			btnHelp.Click += new EventHandler(btnHelp_Click);
			btnBack.Click += new EventHandler(btnBack_Click);
			btnNext.Click += new EventHandler(btnNext_Click);
			btnOk.Click += new EventHandler(btnOk_Click);
			btnCancel.Click += new EventHandler(btnCancel_Click);

			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(568, 400);
			Controls.Add(userControlPanel);
			Controls.Add(leftPanel);
			Controls.Add(lblLine1);
			Controls.Add(topPanel);
			Controls.Add(lblLine2);
			Controls.Add(buttonPanel);
			CancelButton = btnCancel;
			// Esc clicks Cancel, but the button must not close the form on its own: a Canceling
			// handler or the user may refuse.
			btnCancel.DialogResult = DialogResult.None;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Name = "WizardForm";

			((ISupportInitialize)pbTopBanner).EndInit();
			topPanel.ResumeLayout(false);
			buttonPanel.ResumeLayout(false);
			ResumeLayout(false);
		}

		private static Button createButton(string name, string text, int x)
		{
			Button button = new Button();
			button.Name = name;
			button.Text = text;
			button.FlatStyle = FlatStyle.System;
			button.Location = new Point(x, 12);
			button.Size = new Size(75, 23);
			button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			return button;
		}

		#region Properties

		/// <summary>
		/// Caption of the wizard window.
		/// </summary>
		public string Title
		{
			get { return Text; }
			set { Text = value; }
		}

		/// <summary>
		/// Question asked before the wizard is cancelled; an empty message closes it without
		/// asking.
		/// </summary>
		public string ExitMessage
		{
			get { return m_exitMessage; }
			set { m_exitMessage = value == null ? string.Empty : value; }
		}

		/// <summary>
		/// Ask ExitMessage on the first page too; otherwise it is asked only once the user has
		/// left the first page.
		/// </summary>
		public bool AlwaysAskExitMessage
		{
			get { return m_alwaysAskExitMessage; }
			set { m_alwaysAskExitMessage = value; }
		}

		/// <summary>
		/// Shows the panel at the left that lists the pages' captions, the current one in bold.
		/// </summary>
		public bool ShowNavigationPanel
		{
			get { return m_showNavigationPanel; }
			set { m_showNavigationPanel = leftPanel.Visible = value; }
		}

		/// <summary>
		/// Picture of the top banner for pages that have no TopBanner of their own.
		/// </summary>
		public Icon WizardIcon
		{
			get { return m_wizardIcon; }
			set
			{
				m_wizardIcon = value;
				m_wizardIconImage = value == null ? null : value.ToBitmap();
				updateBanner();
			}
		}

		#endregion

		#region Pages

		/// <summary>
		/// Appends a page and returns its position.
		/// </summary>
		public int Add(IWizardControl step)
		{
			WizardControl page = (WizardControl)step;
			page.WizardForm = this;
			page.Visible = false;
			page.Dock = DockStyle.Fill;
			m_steps.Add(page);
			userControlPanel.Controls.Add(page);
			return m_steps.Count - 1;
		}

		/// <summary>
		/// Takes the page of that name out of the wizard.
		/// </summary>
		public void Remove(string stepName)
		{
			WizardControl page = findStep(stepName);
			if (page == null)
				return;
			m_steps.Remove(page);
			userControlPanel.Controls.Remove(page);
			page.WizardForm = null;
			leftPanel.Invalidate();
		}

		public void SelectStep(int index)
		{
			moveTo(index, index >= currentIndex ? WizardDirection.Forward : WizardDirection.Back);
		}

		public void SelectStep(string stepName)
		{
			WizardControl page = findStep(stepName);
			if (page != null)
				SelectStep(m_steps.IndexOf(page));
		}

		/// <summary>
		/// Disables the shown page and the Back, Next and Finish buttons, e.g. while the page
		/// works; Cancel stays available.
		/// </summary>
		public void LockSelectedControl()
		{
			m_locked = true;
			if (m_current != null)
				m_current.Enabled = false;
			btnBack.Enabled = false;
			btnNext.Enabled = false;
			btnOk.Enabled = false;
		}

		public void UnlockSelectedControl()
		{
			m_locked = false;
			if (m_current != null)
				m_current.Enabled = true;
			updateButtons();
		}

		public void SetButtonEnabled(WizardButtonType button, bool enabled)
		{
			getButton(button).Enabled = enabled;
		}

		public void SetButtonText(WizardButtonType button, string text)
		{
			getButton(button).Text = text;
		}

		/// <summary>
		/// Whether the window's close box may close the wizard.
		/// </summary>
		public void SetCloseButtonState(bool enabled)
		{
			m_closeEnabled = enabled;
		}

		internal void OnStepChanged(WizardControl page)
		{
			if (page == m_current && !m_locked)
				btnNext.Enabled = page.IsValid(ValidationMode.Refresh);
		}

		internal void OnStepViewChanged(WizardControl page)
		{
			if (page == m_current)
				updateBanner();
			leftPanel.Invalidate();
		}

		private int currentIndex
		{
			get { return m_current == null ? -1 : m_steps.IndexOf(m_current); }
		}

		private WizardControl findStep(string stepName)
		{
			foreach (WizardControl page in m_steps)
			{
				if (page.StepName == stepName)
					return page;
			}
			return null;
		}

		private Button getButton(WizardButtonType button)
		{
			switch (button)
			{
				case WizardButtonType.Back:
					return btnBack;
				case WizardButtonType.Next:
					return btnNext;
				case WizardButtonType.Finish:
					return btnOk;
				default:
					return btnCancel;
			}
		}

		/// <summary>
		/// Leaves the shown page for the page at index. Either page may refuse (Cancel in
		/// OnDeselecting/OnSelecting), and may itself select another page meanwhile.
		/// </summary>
		private void moveTo(int index, WizardDirection direction)
		{
			if (index < 0 || index >= m_steps.Count)
				return;
			WizardControl page = m_steps[index];
			WizardControl previous = m_current;
			if (previous != null)
			{
				WizardControlEventArgs leaving = new WizardControlEventArgs(previous, direction);
				previous.OnDeselecting(leaving);
				if (leaving.Cancel || m_current != previous)
					return;
			}
			WizardControlEventArgs entering = new WizardControlEventArgs(page, direction);
			page.OnSelecting(entering);
			if (entering.Cancel || m_current != previous)
				return;

			m_current = page;
			if (previous != null)
			{
				previous.Visible = false;
				previous.Enabled = true;
				m_locked = false;
				previous.OnDeselected(new WizardControlEventArgs(previous, direction));
			}
			updateBanner();
			page.Visible = true;
			page.Enabled = true;
			page.Select();
			leftPanel.Invalidate();
			updateButtons();
			if (!page.m_wasSelected)
			{
				page.m_wasSelected = true;
				page.OnFirstSelect();
			}
			page.OnSelected(entering);
		}

		private void updateButtons()
		{
			int index = currentIndex;
			btnBack.Enabled = index > 0;
			btnNext.Enabled = m_current != null && m_current.IsValid(ValidationMode.Refresh);
			btnOk.Enabled = index >= 0 && index == m_steps.Count - 1;
			btnCancel.Enabled = true;
		}

		private void updateBanner()
		{
			if (m_current == null)
				return;
			topPanel.Visible = m_current.ShowsCaptionBanner;
			lblLine1.Visible = topPanel.Visible;
			BannerName.Text = m_current.BannerCaption;
			BannerText.Text = m_current.BannerText;
			pbTopBanner.Image = m_current.TopBanner != null ? m_current.TopBanner : m_wizardIconImage;
			userControlPanel.Padding = m_current.DrawsOwnPage ? Padding.Empty : new Padding(8);
		}

		private void leftPanel_Paint(object sender, PaintEventArgs e)
		{
			int y = 12;
			foreach (WizardControl page in m_steps)
			{
				if (page.Caption.Length == 0)
					continue;
				using (Font font = new Font(Font, page == m_current ? FontStyle.Bold : FontStyle.Regular))
				{
					e.Graphics.DrawString(page.Caption, font, SystemBrushes.ControlText, new RectangleF(10, y, leftPanel.Width - 16, font.Height * 2));
					y += font.Height * 2;
				}
			}
		}

		#endregion

		#region Closing

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (m_current == null)
				moveTo(0, WizardDirection.Forward);
		}

		private void finish(DialogResult result)
		{
			m_closing = true;
			DialogResult = result;
			if (!Modal)
				Close();
		}

		/// <summary>
		/// Asks the Canceling handlers, the user (ExitMessage) and the shown page whether the
		/// wizard may be cancelled, and raises Canceled if so.
		/// </summary>
		private bool queryCancel()
		{
			WizardControlEventArgs e = new WizardControlEventArgs(m_current, WizardDirection.Cancel);
			if (Canceling != null)
				Canceling(this, e);
			if (e.Cancel)
				return false;
			if (m_exitMessage.Length > 0 && (m_alwaysAskExitMessage || currentIndex > 0)
				&& MessageBox.Show(this, m_exitMessage, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return false;
			if (m_current != null)
			{
				m_current.OnDeselecting(e);
				if (e.Cancel)
					return false;
			}
			if (Canceled != null)
				Canceled(this, e);
			return true;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!m_closing && e.CloseReason == CloseReason.UserClosing)
			{
				if (m_closeEnabled && queryCancel())
					m_closing = true;
				else
					e.Cancel = true;
			}
			base.OnFormClosing(e);
		}

		#endregion

		#region Buttons

		private void btnHelp_Click(object sender, EventArgs e)
		{
			if (ShowHelp != null && m_current != null)
				ShowHelp(this, new WizardControlEventArgs(m_current));
		}

		/// <summary>
		/// F1 does what the Help button does.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData != Keys.F1)
				return base.ProcessCmdKey(ref msg, keyData);
			btnHelp_Click(btnHelp, EventArgs.Empty);
			return true;
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			if (currentIndex > 0)
				moveTo(currentIndex - 1, WizardDirection.Back);
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			if (m_current == null || !m_current.IsValid(ValidationMode.Next))
				return;
			if (currentIndex < m_steps.Count - 1)
				moveTo(currentIndex + 1, WizardDirection.Forward);
			else
				finish(DialogResult.OK);
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			if (m_current != null && m_current.IsValid(ValidationMode.Finish))
				finish(DialogResult.OK);
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			if (queryCancel())
				finish(DialogResult.Cancel);
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && m_wizardIconImage != null)
				m_wizardIconImage.Dispose();
			base.Dispose(disposing);
		}
	}
}

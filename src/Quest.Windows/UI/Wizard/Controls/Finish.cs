/*
 * Builds the wizard's closing page: a picture docked at the left and a white panel filling the
 * rest, holding a title, a top text, a read-only summary box, an optional link and a bottom text.
 * Each property reads and writes its child control directly. Summary and AdvancedLinkShow also
 * show or hide controls. A click on the link is passed on as AdvancedLinkClicked, with the page as
 * sender. The two overrides make WizardForm hide its top banner and drop its 8-pixel padding, so
 * the page fills the whole area.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Quest.Windows.UI.Wizard.Controls
{
	/// <summary>
	/// Signature of AdvancedLinkClicked, which passes only the sender and empty arguments.
	/// </summary>
	public delegate void FinishEventHandler(object sender, EventArgs e);

	/// <summary>
	/// Last page of a wizard: a picture at the left and, at the right, a title, a text, the
	/// summary of what was done, an optional link and a closing text; drawn over the whole page
	/// without the wizard's top banner.
	/// </summary>
	public class Finish : WizardControl
	{
		protected PictureBox leftPanel;
		protected Panel rightPanel;
		protected Label lblTitle;
		protected Label lblTopText;
		protected Label lblSummary;
		protected TextBox txtSummary;
		protected LinkLabel lnkAdvanced;
		protected Label lblBottom;
		/// <summary>
		/// The getter returns this field rather than lnkAdvanced.Visible, because a control's
		/// Visible reads false while any parent is hidden, and the wizard adds pages hidden.
		/// </summary>
		private bool m_advancedLinkShow;

		/// <summary>
		/// Raised when the user clicks the link (AdvancedLinkShow, AdvancedLinkText).
		/// </summary>
		public event FinishEventHandler AdvancedLinkClicked;

		public Finish()
		{
			leftPanel = new PictureBox();
			rightPanel = new Panel();
			lblTitle = new Label();
			lblTopText = new Label();
			lblSummary = new Label();
			txtSummary = new TextBox();
			lnkAdvanced = new LinkLabel();
			lblBottom = new Label();
			((ISupportInitialize)leftPanel).BeginInit();
			rightPanel.SuspendLayout();
			// Layout is suspended while the children are set up and resumed at the end, so the
			// controls are arranged once instead of after every change.
			SuspendLayout();

			leftPanel.Name = "leftPanel";
			leftPanel.Dock = DockStyle.Left;
			leftPanel.Width = 164;
			leftPanel.SizeMode = PictureBoxSizeMode.StretchImage;

			lblTitle.Name = "lblTitle";
			// Uses the family of the page's font as it is during construction, at 12 points, bold.
			lblTitle.Font = new Font(Font.FontFamily, 12F, FontStyle.Bold);
			lblTitle.Location = new Point(12, 12);
			lblTitle.Size = new Size(360, 52);
			lblTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblTopText.Name = "lblTopText";
			lblTopText.Location = new Point(12, 70);
			lblTopText.Size = new Size(360, 40);
			lblTopText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblSummary.Name = "lblSummary";
			lblSummary.Text = "Summary:";
			lblSummary.Location = new Point(12, 114);
			lblSummary.Size = new Size(360, 16);
			lblSummary.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblSummary.Visible = false;
			txtSummary.Name = "txtSummary";
			txtSummary.Multiline = true;
			txtSummary.ReadOnly = true;
			txtSummary.ScrollBars = ScrollBars.Vertical;
			txtSummary.BackColor = Color.White;
			txtSummary.Location = new Point(12, 132);
			txtSummary.Size = new Size(360, 100);
			txtSummary.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			// The summary box and its caption stay hidden until Summary is given a non-empty
			// value.
			txtSummary.Visible = false;
			lnkAdvanced.Name = "lnkAdvanced";
			lnkAdvanced.AutoSize = true;
			lnkAdvanced.Location = new Point(12, 240);
			lnkAdvanced.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			lnkAdvanced.Visible = false;
			lnkAdvanced.LinkClicked += new LinkLabelLinkClickedEventHandler(lnkAdvanced_LinkClicked);
			lblBottom.Name = "lblBottom";
			lblBottom.Location = new Point(12, 266);
			lblBottom.Size = new Size(360, 20);
			lblBottom.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			rightPanel.Name = "rightPanel";
			rightPanel.BackColor = Color.White;
			rightPanel.Dock = DockStyle.Fill;
			// 388 is the page width minus the picture's width: 552 - 164.
			rightPanel.Size = new Size(388, 296);
			rightPanel.Controls.AddRange(new Control[] { lblTitle, lblTopText, lblSummary, txtSummary, lnkAdvanced, lblBottom });

			Size = new Size(552, 296);
			// The Fill panel is added before the Left picture, so it is docked last and takes only
			// the width the picture leaves.
			Controls.Add(rightPanel);
			Controls.Add(leftPanel);
			Name = "Finish";

			((ISupportInitialize)leftPanel).EndInit();
			rightPanel.ResumeLayout(false);
			ResumeLayout(false);
		}

		public string Title
		{
			get { return lblTitle.Text; }
			set { lblTitle.Text = value; }
		}

		public string TopText
		{
			get { return lblTopText.Text; }
			set { lblTopText.Text = value; }
		}

		/// <summary>
		/// What the wizard did; the summary box is shown only when there is some.
		/// </summary>
		public string Summary
		{
			get { return txtSummary.Text; }
			set
			{
				txtSummary.Text = value;
				// Null or "" hides both the box and its caption; any other text, for example "2
				// files copied", shows both.
				txtSummary.Visible = lblSummary.Visible = !string.IsNullOrEmpty(value);
			}
		}

		public string BottomText
		{
			get { return lblBottom.Text; }
			set { lblBottom.Text = value; }
		}

		/// <summary>
		/// Picture at the left of the page.
		/// </summary>
		public Image LeftBackground
		{
			get { return leftPanel.Image; }
			set { leftPanel.Image = value; }
		}

		public bool AdvancedLinkShow
		{
			get { return m_advancedLinkShow; }
			// Sets the field and the link's visibility to the same value in one assignment.
			set { m_advancedLinkShow = lnkAdvanced.Visible = value; }
		}

		public string AdvancedLinkText
		{
			get { return lnkAdvanced.Text; }
			set { lnkAdvanced.Text = value; }
		}

		protected override bool HasCaptionBanner()
		{
			return false;
		}

		protected override bool IsOwnerDraw()
		{
			return true;
		}

		private void lnkAdvanced_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The check avoids calling the event when it has no subscribers.
			if (AdvancedLinkClicked != null)
				AdvancedLinkClicked(this, EventArgs.Empty);
		}
	}
}

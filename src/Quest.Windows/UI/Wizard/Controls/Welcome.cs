/*
 * Builds the wizard's opening page: a picture docked at the left and a white panel holding a bold
 * title, a description, a fixed "To continue, click Next." line and a hidden check box. Title,
 * Description and LeftBackground write straight to their controls. IsShowCheckBox shows or hides
 * the check box. Like the closing page, it overrides HasCaptionBanner and IsOwnerDraw, so
 * WizardForm hides its banner and padding and the page covers the full area.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Quest.Windows.UI.Wizard.Controls
{
	/// <summary>
	/// First page of a wizard: a picture at the left and a title and description at the right,
	/// drawn over the whole page without the wizard's top banner.
	/// </summary>
	public class Welcome : WizardControl
	{
		protected PictureBox leftPanel;
		protected Panel rightPanel;
		protected Label lblCaption;
		protected Label lblDescription;
		protected Label lblDescriptionBottom;
		private CheckBox m_chkDontShow;
		/// <summary>
		/// The property getter returns this field, because the check box's own Visible reads false
		/// while the page is hidden.
		/// </summary>
		private bool m_isShowCheckBox;

		public Welcome()
		{
			leftPanel = new PictureBox();
			rightPanel = new Panel();
			lblCaption = new Label();
			lblDescription = new Label();
			lblDescriptionBottom = new Label();
			m_chkDontShow = new CheckBox();
			((ISupportInitialize)leftPanel).BeginInit();
			rightPanel.SuspendLayout();
			SuspendLayout();

			leftPanel.Name = "leftPanel";
			leftPanel.Dock = DockStyle.Left;
			leftPanel.Width = 164;
			leftPanel.SizeMode = PictureBoxSizeMode.StretchImage;

			lblCaption.Name = "lblCaption";
			lblCaption.Font = new Font(Font.FontFamily, 12F, FontStyle.Bold);
			lblCaption.Location = new Point(12, 12);
			lblCaption.Size = new Size(360, 52);
			lblCaption.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblDescription.Name = "lblDescription";
			lblDescription.Location = new Point(12, 72);
			lblDescription.Size = new Size(360, 160);
			lblDescription.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblDescriptionBottom.Name = "lblDescriptionBottom";
			lblDescriptionBottom.Text = "To continue, click Next.";
			lblDescriptionBottom.Location = new Point(12, 264);
			lblDescriptionBottom.Size = new Size(360, 20);
			lblDescriptionBottom.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			// The ampersand makes Alt+D toggle the box.
			m_chkDontShow.Text = "&Do not show this page again";
			m_chkDontShow.FlatStyle = FlatStyle.System;
			m_chkDontShow.Location = new Point(12, 290);
			m_chkDontShow.Size = new Size(360, 24);
			m_chkDontShow.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			// The check box stays hidden until IsShowCheckBox is set to true.
			m_chkDontShow.Visible = false;

			rightPanel.Name = "rightPanel";
			rightPanel.BackColor = Color.White;
			rightPanel.Dock = DockStyle.Fill;
			// 388 = 552 - 164, the width left beside the picture.
			rightPanel.Size = new Size(388, 320);
			rightPanel.Controls.AddRange(new Control[] { lblCaption, lblDescription, lblDescriptionBottom, m_chkDontShow });

			Size = new Size(552, 320);
			Controls.Add(rightPanel);
			Controls.Add(leftPanel);
			Name = "Welcome";

			((ISupportInitialize)leftPanel).EndInit();
			rightPanel.ResumeLayout(false);
			ResumeLayout(false);
		}

		public string Title
		{
			get { return lblCaption.Text; }
			set { lblCaption.Text = value; }
		}

		public string Description
		{
			get { return lblDescription.Text; }
			set { lblDescription.Text = value; }
		}

		/// <summary>
		/// Picture at the left of the page.
		/// </summary>
		public Image LeftBackground
		{
			get { return leftPanel.Image; }
			set { leftPanel.Image = value; }
		}

		/// <summary>
		/// Shows a "do not show this page again" check box at the bottom of the page.
		/// </summary>
		public bool IsShowCheckBox
		{
			get { return m_isShowCheckBox; }
			set { m_isShowCheckBox = m_chkDontShow.Visible = value; }
		}

		protected override bool HasCaptionBanner()
		{
			return false;
		}

		protected override bool IsOwnerDraw()
		{
			return true;
		}
	}
}

/*
 * Shows a small tool window with a web link and an email link. Clicking the web link passes the
 * link text to Process.Start, and clicking the email link opens a mailto URI built from the link
 * text. KeyPreview lets the form see Escape before the focused link does, so it can close itself.
 */
namespace Quest.LogReader.SqlServer.UI.Dialogs
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    public class FeedbackDialog : Form
    {
        private IContainer components;
        public Label lblDescription;
        public Label lblVisitSite;
        public Label lblWriteEmail;
        public LinkLabel lnkSiteUrl;
        public LinkLabel lnkEmail;
        protected string m_subject = string.Empty;

        public FeedbackDialog()
        {
            this.InitializeComponent();
            // Takes the default subject from settings; the Subject property can replace it after
            // construction.
            this.m_subject = Settings.GetString("Subject_Feedback");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected void FeedbackDialog_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                base.Close();
            }
        }

        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(FeedbackDialog));
            this.lblDescription = new Label();
            this.lblVisitSite = new Label();
            this.lblWriteEmail = new Label();
            this.lnkSiteUrl = new LinkLabel();
            this.lnkEmail = new LinkLabel();
            base.SuspendLayout();
            this.lblDescription.BackColor = Color.Transparent;
            manager.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.Name = "lblDescription";
            this.lblVisitSite.BackColor = Color.Transparent;
            manager.ApplyResources(this.lblVisitSite, "lblVisitSite");
            this.lblVisitSite.Name = "lblVisitSite";
            this.lblWriteEmail.BackColor = Color.Transparent;
            manager.ApplyResources(this.lblWriteEmail, "lblWriteEmail");
            this.lblWriteEmail.Name = "lblWriteEmail";
            manager.ApplyResources(this.lnkSiteUrl, "lnkSiteUrl");
            this.lnkSiteUrl.BackColor = Color.Transparent;
            this.lnkSiteUrl.Name = "lnkSiteUrl";
            this.lnkSiteUrl.TabStop = true;
            this.lnkSiteUrl.LinkClicked += new LinkLabelLinkClickedEventHandler(this.LinkClicked);
            manager.ApplyResources(this.lnkEmail, "lnkEmail");
            this.lnkEmail.BackColor = Color.Transparent;
            this.lnkEmail.Name = "lnkEmail";
            this.lnkEmail.TabStop = true;
            this.lnkEmail.LinkClicked += new LinkLabelLinkClickedEventHandler(this.MailClicked);
            manager.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            base.Controls.Add(this.lnkEmail);
            base.Controls.Add(this.lnkSiteUrl);
            base.Controls.Add(this.lblWriteEmail);
            base.Controls.Add(this.lblVisitSite);
            base.Controls.Add(this.lblDescription);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            base.KeyPreview = true;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FeedbackDialog";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.KeyDown += new KeyEventHandler(this.FeedbackDialog_KeyDown);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        protected void LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(((LinkLabel) sender).Text);
        }

        protected void MailClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string fileName = "mailto:" + ((LinkLabel) sender).Text;
            // With a null or empty subject, the URI is just mailto plus the address, with no query
            // part.
            if (!string.IsNullOrEmpty(this.m_subject))
            {
                fileName = fileName + "?subject=" + this.m_subject;
            }
            Process.Start(fileName);
        }

        public string Subject
        {
            get
            {
                return this.m_subject;
            }
            set
            {
                this.m_subject = value;
            }
        }
    }
}

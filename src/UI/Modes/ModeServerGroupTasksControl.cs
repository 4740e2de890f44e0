/*
 * Builds the group-level task pane: a panel of three links with icons, whose layout, text and
 * images all come from the control's resource file. The control keeps no state of its own. Each
 * link click passes one action code to MainContainer.ExecuteAction, which does the actual work.
 * The mode properties give a fixed mode name and image, a localized caption, and the current tree
 * node's text as the description. They also report that the pane can be shown without a server
 * connection.
 */
using System.Text;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.TreeObjects;
using Quest.LogReader.SqlServer.UI.Components;
using System.ComponentModel;
using System.Drawing;

namespace Quest.LogReader.SqlServer.UI.Modes
{
    public class ModeServerGroupTasksControl : ModeControlBase, IModeHandler
    {
        #region UI Components
        private System.ComponentModel.Container components;
        private Components.ExtensionPanel m_pnlClient;
        private System.Windows.Forms.Panel m_pnlConf;
        private System.Windows.Forms.PictureBox m_picAddGroup;
        private System.Windows.Forms.LinkLabel m_lnkAddGroup;
        private System.Windows.Forms.PictureBox m_picRegServer;
        private System.Windows.Forms.LinkLabel m_lnkRegServer;
        private System.Windows.Forms.Label m_lblConf;
        private System.Windows.Forms.PictureBox m_picConf;
        private System.Windows.Forms.PictureBox m_picImport;
        private System.Windows.Forms.LinkLabel m_lnkImport;
        private System.Windows.Forms.Label m_lblConfText;
        #endregion

        #region Constructors

        public ModeServerGroupTasksControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Disposes the component container only when called from Dispose(), not from a finalizer,
        /// then lets the base class release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each control's size, position, text and image are loaded from resources by its name key.
        /// Layout stays suspended until every child has been added, so the panels are laid out once
        /// at the end.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModeServerGroupTasksControl));
            this.m_pnlClient = new Quest.LogReader.SqlServer.UI.Components.ExtensionPanel();
            this.m_pnlConf = new System.Windows.Forms.Panel();
            this.m_picAddGroup = new System.Windows.Forms.PictureBox();
            this.m_lnkAddGroup = new System.Windows.Forms.LinkLabel();
            this.m_picRegServer = new System.Windows.Forms.PictureBox();
            this.m_lnkRegServer = new System.Windows.Forms.LinkLabel();
            this.m_lblConf = new System.Windows.Forms.Label();
            this.m_picConf = new System.Windows.Forms.PictureBox();
            this.m_picImport = new System.Windows.Forms.PictureBox();
            this.m_lnkImport = new System.Windows.Forms.LinkLabel();
            this.m_lblConfText = new System.Windows.Forms.Label();
            this.m_pnlClient.SuspendLayout();
            this.m_pnlConf.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_picAddGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_picRegServer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_picConf)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_picImport)).BeginInit();
            this.SuspendLayout();
            // 
            // m_pnlClient
            // 
            resources.ApplyResources(this.m_pnlClient, "m_pnlClient");
            this.m_pnlClient.Controls.Add(this.m_pnlConf);
            this.m_pnlClient.Name = "m_pnlClient";
            this.m_pnlClient.ShowBorder = false;
            this.m_pnlClient.ShowEdge = true;
            // 
            // m_pnlConf
            // 
            this.m_pnlConf.BackColor = System.Drawing.Color.Transparent;
            this.m_pnlConf.Controls.Add(this.m_picAddGroup);
            this.m_pnlConf.Controls.Add(this.m_lnkAddGroup);
            this.m_pnlConf.Controls.Add(this.m_picRegServer);
            this.m_pnlConf.Controls.Add(this.m_lnkRegServer);
            this.m_pnlConf.Controls.Add(this.m_lblConf);
            this.m_pnlConf.Controls.Add(this.m_picConf);
            this.m_pnlConf.Controls.Add(this.m_picImport);
            this.m_pnlConf.Controls.Add(this.m_lnkImport);
            this.m_pnlConf.Controls.Add(this.m_lblConfText);
            resources.ApplyResources(this.m_pnlConf, "m_pnlConf");
            this.m_pnlConf.Name = "m_pnlConf";
            // 
            // m_picAddGroup
            // 
            resources.ApplyResources(this.m_picAddGroup, "m_picAddGroup");
            this.m_picAddGroup.Name = "m_picAddGroup";
            this.m_picAddGroup.TabStop = false;
            // 
            // m_lnkAddGroup
            // 
            resources.ApplyResources(this.m_lnkAddGroup, "m_lnkAddGroup");
            this.m_lnkAddGroup.Name = "m_lnkAddGroup";
            this.m_lnkAddGroup.TabStop = true;
            this.m_lnkAddGroup.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_lnkAddGroup_LinkClicked);
            // 
            // m_picRegServer
            // 
            resources.ApplyResources(this.m_picRegServer, "m_picRegServer");
            this.m_picRegServer.Name = "m_picRegServer";
            this.m_picRegServer.TabStop = false;
            // 
            // m_lnkRegServer
            // 
            resources.ApplyResources(this.m_lnkRegServer, "m_lnkRegServer");
            this.m_lnkRegServer.Name = "m_lnkRegServer";
            this.m_lnkRegServer.TabStop = true;
            this.m_lnkRegServer.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_lnkRegServer_LinkClicked);
            // 
            // m_lblConf
            // 
            resources.ApplyResources(this.m_lblConf, "m_lblConf");
            this.m_lblConf.Name = "m_lblConf";
            // 
            // m_picConf
            // 
            resources.ApplyResources(this.m_picConf, "m_picConf");
            this.m_picConf.Name = "m_picConf";
            this.m_picConf.TabStop = false;
            // 
            // m_picImport
            // 
            resources.ApplyResources(this.m_picImport, "m_picImport");
            this.m_picImport.Name = "m_picImport";
            this.m_picImport.TabStop = false;
            // 
            // m_lnkImport
            // 
            resources.ApplyResources(this.m_lnkImport, "m_lnkImport");
            this.m_lnkImport.Name = "m_lnkImport";
            this.m_lnkImport.TabStop = true;
            this.m_lnkImport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_lnkImport_LinkClicked);
            // 
            // m_lblConfText
            // 
            resources.ApplyResources(this.m_lblConfText, "m_lblConfText");
            this.m_lblConfText.Name = "m_lblConfText";
            // 
            // ModeServerGroupTasksControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.m_pnlClient);
            this.Name = "ModeServerGroupTasksControl";
            resources.ApplyResources(this, "$this");
            this.m_pnlClient.ResumeLayout(false);
            this.m_pnlConf.ResumeLayout(false);
            this.m_pnlConf.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_picAddGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_picRegServer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_picConf)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_picImport)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region IModeHandler Members

        public override string ModeName
        {
            // Fixed key that identifies this mode to the host; it differs from the server pane's
            // "Server".
            get { return "RootTasks"; }
        }

        public override string ModeCaption
        {
            get
            {
                return Settings.GetString("Title_Tasks");
            }
        }

        public override string ModeDescription
        {
            get
            {
                // MainContainer or its current node can be null before the pane is attached or
                // when nothing is selected, and the description is then empty.
                if (MainContainer != null && MainContainer.CurrentNode != null)
                    return MainContainer.CurrentNode.Text;
                return string.Empty;
            }
        }

        public override int ModeImageIndex
        {
            get { return (int)Constants.ModeImageID.ConfigTasks; }
        }

        public override bool ConnectionNeed
        {
            // False lets the host show this pane while no server is connected.
            get { return false; }
        }

        #endregion

        #region Event Handlers
        private void m_lnkImport_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Group import is done by the container; this pane only forwards the request.
            this.MainContainer.ExecuteAction(ActionCode.GroupImport);
        }

        private void m_lnkRegServer_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            this.MainContainer.ExecuteAction(ActionCode.ServerCreate);
        }

        private void m_lnkAddGroup_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            this.MainContainer.ExecuteAction(ActionCode.GroupCreate);
        }
        #endregion

    }
}

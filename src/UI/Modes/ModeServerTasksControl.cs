/*
 * Shows the task pane for one server node: its name, description, platform and SQL description and
 * version. It switches between a connected panel, a disconnected panel, an agent panel and a
 * docked "server does not exist" control according to the node's state. ShowControl, which
 * ChangeNode also calls, stops any running worker and fills the UI through loadData. If the node's
 * ServerInfo is not loaded yet, it starts a thread that calls GetServerInfo and then
 * loadServerInfo. loadServerInfo moves itself onto the UI thread with Invoke. The m_node and
 * m_thread fields are shared between the UI thread and that worker. Link clicks pass action codes
 * to MainContainer.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.TreeObjects;
using Quest.LogReader.SqlServer.UI.Controls;
using Quest.LogReader.SqlServer.UI.Components;
using Quest.Windows.Utils.Logger;

namespace Quest.LogReader.SqlServer.UI.Modes
{
    public class ModeServerTasksControl :  ModeControlBase
    {
        #region UI Components

        private Quest.LogReader.SqlServer.UI.Components.ExtensionPanel m_pnlMain;
        private System.Windows.Forms.Panel m_pnlConnected;
        private System.Windows.Forms.Label m_lblSqlDescr;
        private ExtensionLabel m_boxSqlDescr;
        private System.Windows.Forms.Label m_boxSqlVersion;
        private System.Windows.Forms.Label m_lblSqlVersion;
        private System.Windows.Forms.Panel m_pnlInfo;
        private System.Windows.Forms.Label m_boxPlatform;
        private System.Windows.Forms.Label m_lblPlatform;
        private System.Windows.Forms.Label m_boxDescr;
        private System.Windows.Forms.Label m_lblDescr;
        private System.Windows.Forms.Label m_boxName;
        private System.Windows.Forms.Label m_lblName;
        private System.Windows.Forms.Label m_lblAgentNotInst;
        private System.Windows.Forms.PictureBox m_picInstall;
        private System.Windows.Forms.LinkLabel m_lnkInstall;
        private System.Windows.Forms.Panel m_pnlDisconnected;
        private System.Windows.Forms.PictureBox m_picConnect;
        private System.Windows.Forms.LinkLabel m_lnkConnect;
        private System.ComponentModel.Container components;
        private Panel m_pnlTasks;
        private PictureBox pictureBox1;
        private Label label1;
        private PictureBox pictureBox2;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Panel m_pnlAgent;
        private Label m_lblReadLog;
        private PictureBox pictureBox3;
        private LinkLabel m_linkReadLogFile;

        #endregion 

        #region Controls

        /// <summary>
        /// Added straight to this control, not to m_pnlMain, and docked Fill, so when it is visible
        /// and in front it covers the whole pane.
        /// </summary>
        private ServerDoesNotExist m_serverDoesNot;

        #endregion 

        #region Processing

        /// <summary>
        /// Worker that fetches server info. It is null when no fetch is running; ShowControl sets
        /// it, and stop and start clear it.
        /// </summary>
        System.Threading.Thread m_thread = null;
        /// <summary>
        /// Node whose server info loadServerInfo shows. The worker reads it too, so loadServerInfo
        /// locks on it while reading.
        /// </summary>
        private ServerNode m_node = null;
        private ServerNode m_currentNode = null;

        #endregion

        #region Constructors

        public ModeServerTasksControl()
        {
            InitializeComponent();

            // Both panels start hidden, and loadData decides which panel is shown for each node.
            this.m_pnlConnected.Visible = false;
            this.m_pnlAgent.Visible = false;


            m_serverDoesNot = new Quest.LogReader.SqlServer.UI.Controls.ServerDoesNotExist();
            m_serverDoesNot.Dock = DockStyle.Fill;
            // Sent behind the main panel at startup so it does not cover it until loadData brings
            // it to the front on a connection error.
            m_serverDoesNot.SendToBack();
            this.Controls.Add(m_serverDoesNot);
        }


        #endregion

        #region Methods

        /// <summary>
        /// Chooses one of three states. A connected node shows its SQL details and the agent panel.
        /// A node with a connection error shows only the not-exist control. A null node, or one
        /// that is neither connected nor in error, shows the disconnected panel with the SQL fields
        /// cleared.
        /// </summary>
        private void loadData(ServerNode node)
        {
            m_currentNode = node;

            m_pnlMain.SuspendLayout();
            try
            {
                m_node = node;
                //set server name
                if (node == null)
                    this.m_boxName.Text = string.Empty;
                else
                {
                    string name = node.Text;
                    // Keeps the part before the first backslash. For example "SRV01\\INST" shows
                    // as "SRV01". A name with no backslash, or one whose backslash is the first
                    // character (index 0), is kept whole.
                    if (name.IndexOf('\\') > 0)
                        name = name.Substring(0, name.IndexOf('\\'));
                    this.m_boxName.Text = name;
                }
                //load server info
                loadServerInfo();
                if (node != null && node.IsConnected)
                {
                    this.m_boxSqlDescr.Text = node.Description;
                    this.m_boxSqlVersion.Text = node.Version;

                    this.m_pnlConnected.Visible = true;
                    this.m_pnlDisconnected.Visible = false;
                    this.m_serverDoesNot.Visible = false;

                    this.m_pnlAgent.Visible = true;

                    // The agent label text is looked up in Settings by key, so it is localized
                    // rather than fixed.
                    if (node.HasServerAgent)
                        this.m_lblAgentNotInst.Text = Settings.GetString("Info_AgentInstalled");
                    else
                        this.m_lblAgentNotInst.Text = Settings.GetString("Info_AgentNotInstalled");


                }
                else if (node!=null && node.ConnectionError)
                {
                    this.m_pnlConnected.Visible = false;
                    this.m_pnlDisconnected.Visible = false;
                    this.m_pnlDisconnected.Visible = false;
                    this.m_pnlAgent.Visible = false;

                    this.m_serverDoesNot.Visible = true;
                    // Needed because the not-exist control was sent to the back in the constructor
                    // and would otherwise stay hidden behind m_pnlMain.
                    this.m_serverDoesNot.BringToFront();
                }
                else
                {
                    this.m_boxSqlDescr.Text = string.Empty;
                    this.m_boxSqlVersion.Text = string.Empty;
                    this.m_serverDoesNot.Visible = false;

                    this.m_pnlConnected.Visible = false;
                    this.m_pnlDisconnected.Visible = true;
                    this.m_pnlAgent.Visible = false;
                }
            }
            finally
            {
                // In finally, so layout resumes even if reading a node property throws.
                m_pnlMain.ResumeLayout();
            }

  
        }

        private void loadServerInfo()
        {
            // The worker calls this method from start's finally block. Invoke runs it again on the
            // UI thread and blocks the worker until it finishes.
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Threading.ThreadStart(loadServerInfo));
                return;
            }

            //load server info fields
            if (m_node != null && m_node.ServerInfo != null)
            {
                lock (m_node)
                {
                    this.m_boxDescr.Text = m_node.ServerInfo.Comment;
                    // String concatenation appends the char '.' as text. For example, PlatformId
                    // 500 with version 5 and 2 gives "Windows NT (5.2)", and an id not in the
                    // table gives " (5.2)".
                    this.m_boxPlatform.Text = getPlatformName(m_node.ServerInfo.PlatformId) + " (" + m_node.ServerInfo.VersionMajor + '.' + m_node.ServerInfo.VersionMinor +  ")";
                }
            }
            else
            {
                this.m_boxDescr.Text = string.Empty;
                this.m_boxPlatform.Text = string.Empty;
            }


        }

        /// <summary>
        /// Maps the ids 300, 400, 500, 600 and 700 to names. Any other value gives an empty string.
        /// </summary>
        private string getPlatformName(int platformID)
        {
            switch (platformID)
            {
                case 300:
                    return "DOS";
                case 400:
                    return "OS2";
                case 500:
                    return "Windows NT";
                case 600:
                    return "OSF";
                case 700:
                    return "VMS";    
            }
            return string.Empty;
        }


        /// <summary>
        /// Aborts the worker and ignores any exception Abort throws, then clears the field so
        /// ShowControl can start a new worker.
        /// </summary>
        private void stop()
        {
            try { if (m_thread != null) m_thread.Abort(); }
            catch { };
            m_thread = null;
        }

        /// <summary>
        /// Runs on the worker thread. The finally block clears m_thread and refreshes the info
        /// fields even when GetServerInfo throws.
        /// </summary>
        private void start()
        {
            try
            {
                if (m_node != null)
                    m_node.GetServerInfo();

            }
            finally
            {
                m_thread = null;
                loadServerInfo();
            }
        }

        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModeServerTasksControl));
            this.m_pnlMain = new Quest.LogReader.SqlServer.UI.Components.ExtensionPanel();
            this.m_pnlConnected = new System.Windows.Forms.Panel();
            this.m_lblSqlDescr = new System.Windows.Forms.Label();
            this.m_boxSqlDescr = new Quest.LogReader.SqlServer.UI.Components.ExtensionLabel();
            this.m_boxSqlVersion = new System.Windows.Forms.Label();
            this.m_lblSqlVersion = new System.Windows.Forms.Label();
            this.m_pnlInfo = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.m_boxPlatform = new System.Windows.Forms.Label();
            this.m_lblPlatform = new System.Windows.Forms.Label();
            this.m_boxDescr = new System.Windows.Forms.Label();
            this.m_lblDescr = new System.Windows.Forms.Label();
            this.m_boxName = new System.Windows.Forms.Label();
            this.m_lblName = new System.Windows.Forms.Label();
            this.m_pnlAgent = new System.Windows.Forms.Panel();
            this.m_linkReadLogFile = new System.Windows.Forms.LinkLabel();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.m_lblReadLog = new System.Windows.Forms.Label();
            this.m_picInstall = new System.Windows.Forms.PictureBox();
            this.m_lnkInstall = new System.Windows.Forms.LinkLabel();
            this.m_lblAgentNotInst = new System.Windows.Forms.Label();
            this.m_pnlDisconnected = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.m_picConnect = new System.Windows.Forms.PictureBox();
            this.m_lnkConnect = new System.Windows.Forms.LinkLabel();
            this.m_pnlTasks = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.m_pnlMain.SuspendLayout();
            this.m_pnlConnected.SuspendLayout();
            this.m_pnlInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.m_pnlAgent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_picInstall)).BeginInit();
            this.m_pnlDisconnected.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_picConnect)).BeginInit();
            this.m_pnlTasks.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // m_pnlMain
            // 
            resources.ApplyResources(this.m_pnlMain, "m_pnlMain");
            this.m_pnlMain.BackColor = System.Drawing.Color.White;
            this.m_pnlMain.Controls.Add(this.m_pnlConnected);
            this.m_pnlMain.Controls.Add(this.m_pnlInfo);
            this.m_pnlMain.Controls.Add(this.m_pnlAgent);
            this.m_pnlMain.Controls.Add(this.m_pnlDisconnected);
            this.m_pnlMain.Controls.Add(this.m_pnlTasks);
            this.m_pnlMain.Name = "m_pnlMain";
            this.m_pnlMain.ShowBorder = false;
            this.m_pnlMain.ShowEdge = true;
            // 
            // m_pnlConnected
            // 
            this.m_pnlConnected.BackColor = System.Drawing.Color.Transparent;
            this.m_pnlConnected.Controls.Add(this.m_lblSqlDescr);
            this.m_pnlConnected.Controls.Add(this.m_boxSqlDescr);
            this.m_pnlConnected.Controls.Add(this.m_boxSqlVersion);
            this.m_pnlConnected.Controls.Add(this.m_lblSqlVersion);
            resources.ApplyResources(this.m_pnlConnected, "m_pnlConnected");
            this.m_pnlConnected.Name = "m_pnlConnected";
            // 
            // m_lblSqlDescr
            // 
            resources.ApplyResources(this.m_lblSqlDescr, "m_lblSqlDescr");
            this.m_lblSqlDescr.Name = "m_lblSqlDescr";
            // 
            // m_boxSqlDescr
            // 
            this.m_boxSqlDescr.AutoHeight = true;
            resources.ApplyResources(this.m_boxSqlDescr, "m_boxSqlDescr");
            this.m_boxSqlDescr.Name = "m_boxSqlDescr";
            this.m_boxSqlDescr.Resize += new System.EventHandler(this.m_boxSqlDescr_Resize);
            // 
            // m_boxSqlVersion
            // 
            resources.ApplyResources(this.m_boxSqlVersion, "m_boxSqlVersion");
            this.m_boxSqlVersion.Name = "m_boxSqlVersion";
            // 
            // m_lblSqlVersion
            // 
            resources.ApplyResources(this.m_lblSqlVersion, "m_lblSqlVersion");
            this.m_lblSqlVersion.Name = "m_lblSqlVersion";
            // 
            // m_pnlInfo
            // 
            this.m_pnlInfo.BackColor = System.Drawing.Color.Transparent;
            this.m_pnlInfo.Controls.Add(this.label5);
            this.m_pnlInfo.Controls.Add(this.label3);
            this.m_pnlInfo.Controls.Add(this.label2);
            this.m_pnlInfo.Controls.Add(this.pictureBox2);
            this.m_pnlInfo.Controls.Add(this.m_boxPlatform);
            this.m_pnlInfo.Controls.Add(this.m_lblPlatform);
            this.m_pnlInfo.Controls.Add(this.m_boxDescr);
            this.m_pnlInfo.Controls.Add(this.m_lblDescr);
            this.m_pnlInfo.Controls.Add(this.m_boxName);
            this.m_pnlInfo.Controls.Add(this.m_lblName);
            resources.ApplyResources(this.m_pnlInfo, "m_pnlInfo");
            this.m_pnlInfo.Name = "m_pnlInfo";
            // 
            // label5
            // 
            this.label5.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // pictureBox2
            // 
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // m_boxPlatform
            // 
            resources.ApplyResources(this.m_boxPlatform, "m_boxPlatform");
            this.m_boxPlatform.Name = "m_boxPlatform";
            // 
            // m_lblPlatform
            // 
            resources.ApplyResources(this.m_lblPlatform, "m_lblPlatform");
            this.m_lblPlatform.Name = "m_lblPlatform";
            // 
            // m_boxDescr
            // 
            resources.ApplyResources(this.m_boxDescr, "m_boxDescr");
            this.m_boxDescr.Name = "m_boxDescr";
            // 
            // m_lblDescr
            // 
            resources.ApplyResources(this.m_lblDescr, "m_lblDescr");
            this.m_lblDescr.Name = "m_lblDescr";
            // 
            // m_boxName
            // 
            resources.ApplyResources(this.m_boxName, "m_boxName");
            this.m_boxName.Name = "m_boxName";
            // 
            // m_lblName
            // 
            resources.ApplyResources(this.m_lblName, "m_lblName");
            this.m_lblName.Name = "m_lblName";
            // 
            // m_pnlAgent
            // 
            this.m_pnlAgent.BackColor = System.Drawing.Color.Transparent;
            this.m_pnlAgent.Controls.Add(this.m_linkReadLogFile);
            this.m_pnlAgent.Controls.Add(this.pictureBox3);
            this.m_pnlAgent.Controls.Add(this.m_lblReadLog);
            this.m_pnlAgent.Controls.Add(this.m_picInstall);
            this.m_pnlAgent.Controls.Add(this.m_lnkInstall);
            this.m_pnlAgent.Controls.Add(this.m_lblAgentNotInst);
            resources.ApplyResources(this.m_pnlAgent, "m_pnlAgent");
            this.m_pnlAgent.Name = "m_pnlAgent";
            // 
            // m_linkReadLogFile
            // 
            resources.ApplyResources(this.m_linkReadLogFile, "m_linkReadLogFile");
            this.m_linkReadLogFile.Name = "m_linkReadLogFile";
            this.m_linkReadLogFile.TabStop = true;
            this.m_linkReadLogFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_linkReadLogFile_LinkClicked);
            // 
            // pictureBox3
            // 
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.TabStop = false;
            // 
            // m_lblReadLog
            // 
            resources.ApplyResources(this.m_lblReadLog, "m_lblReadLog");
            this.m_lblReadLog.Name = "m_lblReadLog";
            // 
            // m_picInstall
            // 
            resources.ApplyResources(this.m_picInstall, "m_picInstall");
            this.m_picInstall.Name = "m_picInstall";
            this.m_picInstall.TabStop = false;
            // 
            // m_lnkInstall
            // 
            resources.ApplyResources(this.m_lnkInstall, "m_lnkInstall");
            this.m_lnkInstall.Name = "m_lnkInstall";
            this.m_lnkInstall.TabStop = true;
            this.m_lnkInstall.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_lnkInstall_LinkClicked);
            // 
            // m_lblAgentNotInst
            // 
            resources.ApplyResources(this.m_lblAgentNotInst, "m_lblAgentNotInst");
            this.m_lblAgentNotInst.Name = "m_lblAgentNotInst";
            this.m_lblAgentNotInst.Resize += new System.EventHandler(this.m_lblAgentNotInst_Resize);
            // 
            // m_pnlDisconnected
            // 
            this.m_pnlDisconnected.BackColor = System.Drawing.Color.Transparent;
            this.m_pnlDisconnected.Controls.Add(this.label4);
            this.m_pnlDisconnected.Controls.Add(this.m_picConnect);
            this.m_pnlDisconnected.Controls.Add(this.m_lnkConnect);
            resources.ApplyResources(this.m_pnlDisconnected, "m_pnlDisconnected");
            this.m_pnlDisconnected.Name = "m_pnlDisconnected";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // m_picConnect
            // 
            resources.ApplyResources(this.m_picConnect, "m_picConnect");
            this.m_picConnect.Name = "m_picConnect";
            this.m_picConnect.TabStop = false;
            // 
            // m_lnkConnect
            // 
            resources.ApplyResources(this.m_lnkConnect, "m_lnkConnect");
            this.m_lnkConnect.Name = "m_lnkConnect";
            this.m_lnkConnect.TabStop = true;
            this.m_lnkConnect.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_lnkConnect_LinkClicked);
            // 
            // m_pnlTasks
            // 
            this.m_pnlTasks.Controls.Add(this.label1);
            this.m_pnlTasks.Controls.Add(this.pictureBox1);
            resources.ApplyResources(this.m_pnlTasks, "m_pnlTasks");
            this.m_pnlTasks.Name = "m_pnlTasks";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // ModeServerTasksControl
            // 
            this.Controls.Add(this.m_pnlMain);
            this.Name = "ModeServerTasksControl";
            resources.ApplyResources(this, "$this");
            this.m_pnlMain.ResumeLayout(false);
            this.m_pnlConnected.ResumeLayout(false);
            this.m_pnlConnected.PerformLayout();
            this.m_pnlInfo.ResumeLayout(false);
            this.m_pnlInfo.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.m_pnlAgent.ResumeLayout(false);
            this.m_pnlAgent.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_picInstall)).EndInit();
            this.m_pnlDisconnected.ResumeLayout(false);
            this.m_pnlDisconnected.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_picConnect)).EndInit();
            this.m_pnlTasks.ResumeLayout(false);
            this.m_pnlTasks.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }



        #endregion

        #region IModeHandler Members

        public override string ModeName
        {
            get { return "Server"; }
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
                if (MainContainer != null && MainContainer.CurrentNode != null)
                    return MainContainer.CurrentNode.Text;
                return string.Empty;
            }
        }

        public override void ShowControl()
        {
            stop();
            if (MainContainer != null && MainContainer.CurrentNode != null)
            {
                ServerNode node = MainContainer.CurrentNode as ServerNode;
                loadData(node);

                // Starts a fetch only when the node has no ServerInfo yet. Info that is already
                // loaded is shown by loadData without a new thread.
                if (node != null && node.ServerInfo == null)
                {
                    this.m_thread = new System.Threading.Thread(new System.Threading.ThreadStart(start));
                    this.m_thread.Start();
                }
            }
            else
            {
                loadData(null);
            }
        }

        public override bool HideControl()
        {
            stop();
            // Always allows the pane to be hidden, after stopping any fetch that is still running.
            return true;
        }

        /// <summary>
        /// The node argument is not used. The pane reloads from MainContainer.CurrentNode through
        /// ShowControl.
        /// </summary>
        public override void ChangeNode(System.Windows.Forms.TreeNode node)
        {
            ShowControl();
        }

        #endregion

        #region Pipefitting
        private void m_boxSqlDescr_Resize(object sender, System.EventArgs e)
        {
            // m_boxSqlDescr grows with its text (AutoHeight), so the panel is stretched to its
            // bottom edge. For example, Top 20 and Height 45 give a panel height of 65.
            this.m_pnlConnected.Height = this.m_boxSqlDescr.Top + this.m_boxSqlDescr.Height;
        }

        private void m_lblAgentNotInst_Resize(object sender, System.EventArgs e)
        {
        }
        #endregion

        #region Event Handlers

        private void m_lnkInstall_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // After the install action runs, the current node is reloaded so the agent label
            // matches HasServerAgent again.
            if(this.MainContainer!=null)
                this.MainContainer.ExecuteAction(ActionCode.AgentInstall);

            if (m_currentNode != null)
                loadData(m_currentNode);
        }

        private void m_lnkUninst_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if (this.MainContainer != null)
                this.MainContainer.ExecuteAction(ActionCode.AgentUninstall);
        }

        private void m_lnkReinst_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if (this.MainContainer != null)
                this.MainContainer.ExecuteAction(ActionCode.AgentReinstall);
        }

        private void m_lnkConnect_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if (this.MainContainer != null)
                this.MainContainer.ExecuteAction(ActionCode.ServerConnect);
        }
        #endregion

        private void m_linkReadLogFile_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // No container means no action to run, so the click is ignored.
            if (MainContainer == null)
                return;

            MainContainer.ExecuteAction(ActionCode.ReadLog);
        }
    }
}

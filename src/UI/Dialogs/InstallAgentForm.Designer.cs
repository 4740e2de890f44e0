namespace Quest.LogReader.SqlServer.UI.Dialogs
{
    partial class InstallAgentForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallAgentForm));
            this.m_txt = new System.Windows.Forms.Label();
            this.btnInstall = new System.Windows.Forms.Button();
            this.m_lblCheck = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.m_lblVersion = new System.Windows.Forms.Label();
            this.m_lblVersionText = new System.Windows.Forms.Label();
            this.btnRepair = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.buttonCheckStatus = new System.Windows.Forms.Button();
            this.m_setConnectionControl = new Quest.LogReader.SqlServer.UI.Controls.SetConnectionControl();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // m_txt
            // 
            resources.ApplyResources(this.m_txt, "m_txt");
            this.m_txt.Name = "m_txt";
            // 
            // btnInstall
            // 
            resources.ApplyResources(this.btnInstall, "btnInstall");
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.UseVisualStyleBackColor = true;
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            // 
            // m_lblCheck
            // 
            resources.ApplyResources(this.m_lblCheck, "m_lblCheck");
            this.m_lblCheck.Name = "m_lblCheck";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label2.Name = "label2";
            // 
            // m_lblVersion
            // 
            resources.ApplyResources(this.m_lblVersion, "m_lblVersion");
            this.m_lblVersion.Name = "m_lblVersion";
            // 
            // m_lblVersionText
            // 
            resources.ApplyResources(this.m_lblVersionText, "m_lblVersionText");
            this.m_lblVersionText.Name = "m_lblVersionText";
            // 
            // btnRepair
            // 
            resources.ApplyResources(this.btnRepair, "btnRepair");
            this.btnRepair.Name = "btnRepair";
            this.btnRepair.UseVisualStyleBackColor = true;
            this.btnRepair.Click += new System.EventHandler(this.btnRepair_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // buttonCheckStatus
            // 
            resources.ApplyResources(this.buttonCheckStatus, "buttonCheckStatus");
            this.buttonCheckStatus.Name = "buttonCheckStatus";
            this.buttonCheckStatus.UseVisualStyleBackColor = true;
            this.buttonCheckStatus.Click += new System.EventHandler(this.buttonCheckStatus_Click);
            // 
            // m_setConnectionControl
            // 
            this.m_setConnectionControl.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.m_setConnectionControl, "m_setConnectionControl");
            this.m_setConnectionControl.Name = "m_setConnectionControl";
            this.m_setConnectionControl.ServerNameChanged += new System.EventHandler(this.m_setConnectionControl_ServerNameChanged);
            // 
            // InstallAgentForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.btnClose;
            this.Controls.Add(this.buttonCheckStatus);
            this.Controls.Add(this.m_setConnectionControl);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnRepair);
            this.Controls.Add(this.m_lblVersion);
            this.Controls.Add(this.m_lblVersionText);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_lblCheck);
            this.Controls.Add(this.btnInstall);
            this.Controls.Add(this.m_txt);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallAgentForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.InstallAgentForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label m_txt;
        private System.Windows.Forms.Button btnInstall;
        private System.Windows.Forms.Label m_lblCheck;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label m_lblVersion;
        private System.Windows.Forms.Label m_lblVersionText;
        private System.Windows.Forms.Button btnRepair;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PictureBox pictureBox1;
        private Quest.LogReader.SqlServer.UI.Controls.SetConnectionControl m_setConnectionControl;
        private System.Windows.Forms.Button buttonCheckStatus;
    }
}

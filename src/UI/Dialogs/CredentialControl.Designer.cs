namespace Quest.LogReader.SqlServer.UI.Dialogs
{
	partial class CredentialControl
	{
		private System.Windows.Forms.CheckBox chkAlwaysPromtForLogin;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.TextBox txtLoginName;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.Label lblLoginName;
		private System.Windows.Forms.RadioButton rdbSQLServer;
		private System.Windows.Forms.RadioButton rdbWindows;
		private System.ComponentModel.Container components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CredentialControl));
			this.chkAlwaysPromtForLogin = new System.Windows.Forms.CheckBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.txtLoginName = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.lblLoginName = new System.Windows.Forms.Label();
			this.rdbSQLServer = new System.Windows.Forms.RadioButton();
			this.rdbWindows = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// chkAlwaysPromtForLogin
			// 
			resources.ApplyResources(this.chkAlwaysPromtForLogin, "chkAlwaysPromtForLogin");
			this.chkAlwaysPromtForLogin.Name = "chkAlwaysPromtForLogin";
			// 
			// txtPassword
			// 
			resources.ApplyResources(this.txtPassword, "txtPassword");
			this.txtPassword.Name = "txtPassword";
			// 
			// txtLoginName
			// 
			resources.ApplyResources(this.txtLoginName, "txtLoginName");
			this.txtLoginName.Name = "txtLoginName";
			// 
			// lblPassword
			// 
			resources.ApplyResources(this.lblPassword, "lblPassword");
			this.lblPassword.Name = "lblPassword";
			// 
			// lblLoginName
			// 
			resources.ApplyResources(this.lblLoginName, "lblLoginName");
			this.lblLoginName.Name = "lblLoginName";
			// 
			// rdbSQLServer
			// 
			resources.ApplyResources(this.rdbSQLServer, "rdbSQLServer");
			this.rdbSQLServer.Name = "rdbSQLServer";
			// 
			// rdbWindows
			// 
			this.rdbWindows.Checked = true;
			resources.ApplyResources(this.rdbWindows, "rdbWindows");
			this.rdbWindows.Name = "rdbWindows";
			this.rdbWindows.TabStop = true;
			this.rdbWindows.CheckedChanged += new System.EventHandler(this.rdbWindows_CheckedChanged);
			// 
			// CredentialControl
			// 
			this.Controls.Add(this.chkAlwaysPromtForLogin);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.txtLoginName);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.lblLoginName);
			this.Controls.Add(this.rdbSQLServer);
			this.Controls.Add(this.rdbWindows);
			resources.ApplyResources(this, "$this");
			this.Name = "CredentialControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}

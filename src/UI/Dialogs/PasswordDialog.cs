/*
 * Modal prompt for a backup password that also shows the backup file name. OK stays disabled while
 * the text box is empty. This is re-checked at construction, on each text change and whenever
 * Password is set. OK closes with DialogResult.OK and Cancel with DialogResult.Cancel.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
  /// <summary>
  /// Dialog asking for a backup password.
  /// </summary>
  public class PasswordDialog : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label m_lblPassword;
    private System.Windows.Forms.TextBox m_boxPassword;
    private System.Windows.Forms.Button m_btnOk;
    private System.Windows.Forms.Button m_btnCancel;
    private System.Windows.Forms.Label lblPwd;
    private System.Windows.Forms.PictureBox m_pictureBox;
    private System.Windows.Forms.Label lblFileName;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;
    
    #region Public Members
    

    /// <summary>
    /// Create dialog form instance.
    /// </summary>
    public PasswordDialog()
    {
      InitializeComponent();

      this.validateView();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
          components.Dispose();
      }
      base.Dispose( disposing );
    }


    private void InitializeComponent()
    {
    	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasswordDialog));
    	this.m_lblPassword = new System.Windows.Forms.Label();
    	this.m_boxPassword = new System.Windows.Forms.TextBox();
    	this.m_btnOk = new System.Windows.Forms.Button();
    	this.m_btnCancel = new System.Windows.Forms.Button();
    	this.lblPwd = new System.Windows.Forms.Label();
    	this.m_pictureBox = new System.Windows.Forms.PictureBox();
    	this.lblFileName = new System.Windows.Forms.Label();
    	((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
    	this.SuspendLayout();
    	// 
    	// m_lblPassword
    	// 
    	resources.ApplyResources(this.m_lblPassword, "m_lblPassword");
    	this.m_lblPassword.Name = "m_lblPassword";
    	// 
    	// m_boxPassword
    	// 
    	resources.ApplyResources(this.m_boxPassword, "m_boxPassword");
    	this.m_boxPassword.Name = "m_boxPassword";
    	this.m_boxPassword.TextChanged += new System.EventHandler(this.m_boxPassword_TextChanged);
    	// 
    	// m_btnOk
    	// 
    	resources.ApplyResources(this.m_btnOk, "m_btnOk");
    	this.m_btnOk.Name = "m_btnOk";
    	this.m_btnOk.Click += new System.EventHandler(this.m_btnOk_Click);
    	// 
    	// m_btnCancel
    	// 
    	this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    	resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
    	this.m_btnCancel.Name = "m_btnCancel";
    	// 
    	// lblPwd
    	// 
    	resources.ApplyResources(this.lblPwd, "lblPwd");
    	this.lblPwd.Name = "lblPwd";
    	// 
    	// m_pictureBox
    	// 
    	resources.ApplyResources(this.m_pictureBox, "m_pictureBox");
    	this.m_pictureBox.Name = "m_pictureBox";
    	this.m_pictureBox.TabStop = false;
    	// 
    	// lblFileName
    	// 
    	resources.ApplyResources(this.lblFileName, "lblFileName");
    	this.lblFileName.Name = "lblFileName";
    	// 
    	// PasswordDialog
    	// 
    	this.AcceptButton = this.m_btnOk;
    	resources.ApplyResources(this, "$this");
    	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
    	this.CancelButton = this.m_btnCancel;
    	this.Controls.Add(this.lblFileName);
    	this.Controls.Add(this.m_pictureBox);
    	this.Controls.Add(this.lblPwd);
    	this.Controls.Add(this.m_btnCancel);
    	this.Controls.Add(this.m_btnOk);
    	this.Controls.Add(this.m_boxPassword);
    	this.Controls.Add(this.m_lblPassword);
    	this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
    	this.MaximizeBox = false;
    	this.MinimizeBox = false;
    	this.Name = "PasswordDialog";
    	this.ShowInTaskbar = false;
    	((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
    	this.ResumeLayout(false);
    	this.PerformLayout();
    }

    /// <summary>
    /// Get or set entered password value.
    /// </summary>
    public string Password
    {
      get { return this.m_boxPassword.Text; }
      set 
      {
        // Also called here so the OK state follows the new value even when the assignment raises
        // no TextChanged.
        this.m_boxPassword.Text = value;
        this.validateView();
      }
    }

    /// <summary>
    /// Write-only: the value is only shown in the file-name label.
    /// </summary>
    public string BackupFileName
    {
      set {this.lblFileName.Text = value; }
    }

    #endregion
    #region Private Methods

    private void validateView()
    {
      // Any non-empty text, even a single space, enables OK.
      this.m_btnOk.Enabled = this.m_boxPassword.Text != string.Empty;
    }


    /// <summary>
    /// Setting DialogResult is what closes the modal dialog.
    /// </summary>
    private void m_btnOk_Click(object sender, System.EventArgs e)
    {
      this.DialogResult = System.Windows.Forms.DialogResult.OK;
    }

    private void m_boxPassword_TextChanged(object sender, System.EventArgs e)
    {
      this.validateView();
    }

    #endregion
  }
}

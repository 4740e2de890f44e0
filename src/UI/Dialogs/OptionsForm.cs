/*
 * Modal options dialog hosting the general options page on a single tab. The page loads the stored
 * settings in its own constructor. OK saves them through the page and closes with DialogResult.OK,
 * while Cancel closes through its preset DialogResult without saving. F1 is routed to the form's
 * help handler.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.UI.Dialogs.OptionsControls;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
  /// <summary>
  /// Options dialog.
  /// </summary>
  public class OptionsForm : System.Windows.Forms.Form
  {
    
    private System.Windows.Forms.TabControl m_tabControl;
		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.Button m_btnOK;
    private System.Windows.Forms.TabPage m_pageForToad;
    private Quest.LogReader.SqlServer.UI.Dialogs.OptionsControls.OptionsGeneralControl m_ctrlGeneral;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    

    /// <summary>
    /// Create new form
    /// </summary>
    public OptionsForm()
    {
      // Required designer initialization
      this.InitializeComponent();
      this.HelpRequested += new HelpEventHandler(this.OptionsForm_HelpRequested);
    }

    private void OptionsForm_HelpRequested(object sender, HelpEventArgs hlpevent)
    {      
      string helpTopic;
      if(Settings.IsPlugin)
        helpTopic = "Log_Reader_Options.htm";
      else
        helpTopic = "Log_Reader_Options.htm";
      Settings.ShowHelp(helpTopic);
      
      // Marking the event handled stops it from being passed on for further help processing.
      hlpevent.Handled = true;
    }

    /// <summary>
    /// Mono raises HelpRequested on the focused control only, not on the form: F1 is taken here
    /// and raises the form's HelpRequested.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      // Every key other than F1 keeps its default processing, and returning true marks F1 as
      // consumed.
      if (keyData != Keys.F1)
        return base.ProcessCmdKey(ref msg, keyData);
      OnHelpRequested(new HelpEventArgs(MousePosition));
      return true;
    }

    // <summary>
    // Required method for Designer support - do not modify
    // the contents of this method with the code editor.
    // </summary>
    #region Component Designer generated code
    private void InitializeComponent()
    {
    	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
    	this.m_tabControl = new System.Windows.Forms.TabControl();
    	this.m_pageForToad = new System.Windows.Forms.TabPage();
    	this.m_ctrlGeneral = new Quest.LogReader.SqlServer.UI.Dialogs.OptionsControls.OptionsGeneralControl();
    	this.m_btnCancel = new System.Windows.Forms.Button();
    	this.m_btnOK = new System.Windows.Forms.Button();
    	this.m_tabControl.SuspendLayout();
    	this.m_pageForToad.SuspendLayout();
    	this.SuspendLayout();
    	// 
    	// m_tabControl
    	// 
    	resources.ApplyResources(this.m_tabControl, "m_tabControl");
    	this.m_tabControl.Controls.Add(this.m_pageForToad);
    	this.m_tabControl.Name = "m_tabControl";
    	this.m_tabControl.SelectedIndex = 0;
    	// 
    	// m_pageForToad
    	// 
    	this.m_pageForToad.Controls.Add(this.m_ctrlGeneral);
    	resources.ApplyResources(this.m_pageForToad, "m_pageForToad");
    	this.m_pageForToad.Name = "m_pageForToad";
    	this.m_pageForToad.UseVisualStyleBackColor = true;
    	// 
    	// m_ctrlGeneral
    	// 
    	resources.ApplyResources(this.m_ctrlGeneral, "m_ctrlGeneral");
    	this.m_ctrlGeneral.Name = "m_ctrlGeneral";
    	// 
    	// m_btnCancel
    	// 
    	resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
    	this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    	this.m_btnCancel.Name = "m_btnCancel";
    	// 
    	// m_btnOK
    	// 
    	resources.ApplyResources(this.m_btnOK, "m_btnOK");
    	this.m_btnOK.Name = "m_btnOK";
    	this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
    	// 
    	// OptionsForm
    	// 
    	this.AcceptButton = this.m_btnOK;
    	resources.ApplyResources(this, "$this");
    	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
    	this.CancelButton = this.m_btnCancel;
    	this.Controls.Add(this.m_btnOK);
    	this.Controls.Add(this.m_btnCancel);
    	this.Controls.Add(this.m_tabControl);
    	this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
    	this.MaximizeBox = false;
    	this.MinimizeBox = false;
    	this.Name = "OptionsForm";
    	this.ShowInTaskbar = false;
    	this.m_tabControl.ResumeLayout(false);
    	this.m_pageForToad.ResumeLayout(false);
    	this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// The OK button has no preset DialogResult, so the form closes only after SaveOptions returns;
    /// if saving throws, DialogResult is never set and the dialog stays open.
    /// </summary>
    private void m_btnOK_Click(object sender, System.EventArgs e)
    {
      this.m_ctrlGeneral.SaveOptions();
      DialogResult = DialogResult.OK;
    }
  }
}

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.UI.Controls;

namespace Quest.LogReader.SqlServer.UI.Dialogs
{
  /// <summary>
  /// Progress dialog for long running operations.
  /// </summary>
  public class dmgProgressBar : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components;

    private bool m_isCanceled;
    private bool m_doClose;

    private String m_stepName = String.Empty;    
    private System.Windows.Forms.PictureBox m_pictureBox;
    private System.Drawing.Image m_stepImage;

    public ProgressControl progressCtrl;

    /// <summary>
    /// Standard constructor
    /// </summary>
    public dmgProgressBar()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // This must run after InitializeComponent because it overrides the designer's IsDetermined =
      // false. It also makes Esc press the progress control's cancel button.
      MyInitializeComponent();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if( components != null )
          components.Dispose();
      }
      base.Dispose( disposing );
    }


    #region Component Designer generated code
    private void InitializeComponent()
    {
    	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(dmgProgressBar));
    	this.m_pictureBox = new System.Windows.Forms.PictureBox();
    	this.progressCtrl = new Quest.LogReader.SqlServer.UI.Controls.ProgressControl();
    	((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
    	this.SuspendLayout();
    	// 
    	// m_pictureBox
    	// 
    	resources.ApplyResources(this.m_pictureBox, "m_pictureBox");
    	this.m_pictureBox.Name = "m_pictureBox";
    	this.m_pictureBox.TabStop = false;
    	// 
    	// progressCtrl
    	// 
    	resources.ApplyResources(this.progressCtrl, "progressCtrl");
    	this.progressCtrl.IsDetermined = false;
    	this.progressCtrl.Name = "progressCtrl";
    	// 
    	// dmgProgressBar
    	// 
    	resources.ApplyResources(this, "$this");
    	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
    	this.Controls.Add(this.progressCtrl);
    	this.Controls.Add(this.m_pictureBox);
    	this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
    	this.KeyPreview = true;
    	this.MaximizeBox = false;
    	this.MinimizeBox = false;
    	this.Name = "dmgProgressBar";
    	this.ShowInTaskbar = false;
    	((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
    	this.ResumeLayout(false);
    }
    #endregion

    #region Auxillary Functions
    // Auxillary function
    private void MyInitializeComponent()
    {
      this.progressCtrl.IsDetermined = true;
      this.progressCtrl.label_message.Text = string.Empty;
      this.progressCtrl.pictureBox_logo.Image = null;

      this.CancelButton = progressCtrl.btn_cancel;
    }

    /// <summary>
    /// Close dialog only if all steps are done; otherwise ask the user to cancel the operation.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      // Any close attempt before CloseDialog asks the user to cancel. A confirmed request only
      // raises the Canceled flag and shows a canceling step. The running operation must poll
      // Canceled and then call CloseDialog.
      if(!m_doClose && !m_isCanceled)
      {
        if(MessageBoxAdv.QueryConfirm(this, Settings.GetString("Query_Cancel")))
        {
          this.m_isCanceled = true;
          this.BeginStep(Settings.GetString("Step_Canceling") + @" ...", null);
        }
      }
      // Only doClose lets the form really close. Every other close attempt is refused.
      e.Cancel = !this.m_doClose;
    }

    /// <summary>
    /// Close progress bar safe from client thread. Wait in calling thread
    /// while progress bar calls it own Form.Handle.
    /// </summary>
    public void CloseDialog()
    {
      // The handle is polled every 50 ms. The call blocks until the dialog is shown, so it must
      // only be made once the dialog is on screen.
      while(!this.IsHandleCreated)	 // Ensure the Form.Handle is created.
        System.Threading.Thread.Sleep(50);
      
      // Invoke runs doClose on the form's own thread and waits for it to finish.
      this.Invoke(new System.Threading.ThreadStart(doClose));
    }


    /// <summary>
    /// Close dialog without canceling.
    /// </summary>
    private void doClose()
    {
      this.m_doClose = true;
      this.Close();
    }

    /// <summary>
    /// Check if operation is canceled by user.
    /// </summary>
    public bool Canceled
    {
      get {return this.m_isCanceled;}
      set {this.m_isCanceled = value;}
    }

    /// <summary>
    /// Initialize progress dialog.
    /// </summary>
    /// <param name="stepCount"></param>
    /// <param name="position"></param>
    /// <param name="caption"></param>
    public void Initialize(int stepCount, int position, string caption)
    {
      // The flags are reset so one instance can be reused for several operations.
      this.Text = caption;
      this.m_isCanceled = false;
      this.m_doClose = false;
      
      if(this.IsDetermined)
      {
        this.progressCtrl.ProgressDeterm.Properties.Step = 1;
        this.progressCtrl.ProgressDeterm.Properties.Minimum = 0;
        // With Step fixed at 1 the range is 0..stepCount. For example, 4 steps give 0..4, and each
        // EndStep adds 1.
        this.progressCtrl.ProgressDeterm.Properties.Maximum = this.progressCtrl.ProgressDeterm.Properties.Step * stepCount;
        this.progressCtrl.ProgressDeterm.Position = position;
      }
    }

    /// <summary>
    /// Notify progress bar that new step is started.
    /// </summary>
    /// <param name="StepName"></param>
    /// <param name="StepImage"></param>
    public void BeginStep(string StepName, Image StepImage)
    {
      // An empty name or a null image keeps the previous one, so these arguments cannot clear the
      // display.
      if(StepName != String.Empty)
        m_stepName = StepName;

      if(StepImage != null)
        m_stepImage = StepImage;

      // Before the handle exists there is no window thread to marshal to, so the update runs
      // directly on the calling thread.
      if(IsHandleCreated)
        Invoke(new System.Threading.ThreadStart(beginStep));
      else
        beginStep();
    }
    
    /// <summary>
    /// Notify progress bar that previously started step is ended.
    /// </summary>
    /// <param name="stepOk"></param>
    public void EndStep(bool stepOk)
    {
      if(this.IsHandleCreated)
        Invoke(new System.Threading.ThreadStart(endStep));
      else
        endStep();
    }

    /// <summary>
    /// Get or set progress dialog mode.
    /// </summary>
    public bool IsDetermined
    {
      get {return progressCtrl.IsDetermined;}
      set {progressCtrl.IsDetermined = value;}
    }


    private void beginStep()
    {
      this.progressCtrl.label_message.Text = m_stepName;
      this.progressCtrl.pictureBox_logo.Image = m_stepImage;
    }

    private void endStep()
    {
      this.progressCtrl.ProgressDeterm.PerformStep();
    }
    #endregion
  }
}

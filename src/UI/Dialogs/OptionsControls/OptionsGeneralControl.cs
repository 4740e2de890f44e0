/*
 * Lets the user edit general reading options and writes them to the shared Settings store. These
 * options are the automatic refresh interval, showing uncommitted transactions, DDL parsing, query
 * backup, the maximum blob size, and whether the log is read in full or only to a search depth.
 * The constructor builds the controls and then calls RestoreOptions, so each new instance shows
 * the stored values. SaveOptions maps the controls back and raises the options-changed event even
 * if saving fails, while RestoreDefaults only resets the controls. Two CheckedChanged handlers
 * keep each numeric field enabled only while its mode is active.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.UI.Dialogs;

namespace Quest.LogReader.SqlServer.UI.Dialogs.OptionsControls
{
  /// <summary>
  /// General options page.
  /// </summary>
  public class OptionsGeneralControl : OptionsBaseControl
  {
    private System.Windows.Forms.CheckBox m_checkUSeColorSchema;
    private System.Windows.Forms.GroupBox m_pnlDepth;
    private System.Windows.Forms.RadioButton m_radioReadFull;
    private System.Windows.Forms.Label m_lblsearch;
    private System.Windows.Forms.NumericUpDown m_SearchDept;
    private System.Windows.Forms.RadioButton m_readioSearchDept;
    private System.Windows.Forms.Label m_lblSec;
    private System.Windows.Forms.NumericUpDown m_numSec;
    private System.Windows.Forms.CheckBox m_checkAutoCheck;
    private System.Windows.Forms.Label m_lineTitle;
    private System.Windows.Forms.Label m_lblTitle;
    private System.Windows.Forms.CheckBox m_checkShowUncommited;
    private System.Windows.Forms.CheckBox m_chkParseDDL;
    private System.Windows.Forms.CheckBox m_chkAllowQueryBackup;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label m_lblBlobSize;
    private System.Windows.Forms.NumericUpDown m_MaxBlobSize;
    private System.Windows.Forms.Label m_lblByte;

    // <summary>
    // Required method for Designer support - do not modify
    // the contents of this method with the code editor.
    // </summary>
    #region Component Designer generated code
                private PictureBox m_picTitle;
            /// <summary>
            /// The designer values (refresh 5 s within 1..120, search depth 100000 stepping by
            /// 100000, blob size 8000 with minimum 1) are the same ones RestoreDefaults applies.
            /// </summary>
            private void InitializeComponent()
            {
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsGeneralControl));
                this.m_checkUSeColorSchema = new System.Windows.Forms.CheckBox();
                this.m_pnlDepth = new System.Windows.Forms.GroupBox();
                this.m_radioReadFull = new System.Windows.Forms.RadioButton();
                this.m_lblsearch = new System.Windows.Forms.Label();
                this.m_SearchDept = new System.Windows.Forms.NumericUpDown();
                this.m_readioSearchDept = new System.Windows.Forms.RadioButton();
                this.m_lblSec = new System.Windows.Forms.Label();
                this.m_numSec = new System.Windows.Forms.NumericUpDown();
                this.m_checkAutoCheck = new System.Windows.Forms.CheckBox();
                this.m_lineTitle = new System.Windows.Forms.Label();
                this.m_lblTitle = new System.Windows.Forms.Label();
                this.m_picTitle = new System.Windows.Forms.PictureBox();
                this.m_checkShowUncommited = new System.Windows.Forms.CheckBox();
                this.m_chkParseDDL = new System.Windows.Forms.CheckBox();
                this.m_chkAllowQueryBackup = new System.Windows.Forms.CheckBox();
                this.label3 = new System.Windows.Forms.Label();
                this.label4 = new System.Windows.Forms.Label();
                this.m_lblBlobSize = new System.Windows.Forms.Label();
                this.m_MaxBlobSize = new System.Windows.Forms.NumericUpDown();
                this.m_lblByte = new System.Windows.Forms.Label();
                this.m_pnlDepth.SuspendLayout();
                ((System.ComponentModel.ISupportInitialize)(this.m_SearchDept)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.m_numSec)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.m_picTitle)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.m_MaxBlobSize)).BeginInit();
                this.SuspendLayout();
                // 
                // m_checkUSeColorSchema
                // 
                resources.ApplyResources(this.m_checkUSeColorSchema, "m_checkUSeColorSchema");
                this.m_checkUSeColorSchema.Name = "m_checkUSeColorSchema";
                // 
                // m_pnlDepth
                // 
                resources.ApplyResources(this.m_pnlDepth, "m_pnlDepth");
                this.m_pnlDepth.Controls.Add(this.m_radioReadFull);
                this.m_pnlDepth.Controls.Add(this.m_lblsearch);
                this.m_pnlDepth.Controls.Add(this.m_SearchDept);
                this.m_pnlDepth.Controls.Add(this.m_readioSearchDept);
                this.m_pnlDepth.Name = "m_pnlDepth";
                this.m_pnlDepth.TabStop = false;
                // 
                // m_radioReadFull
                // 
                resources.ApplyResources(this.m_radioReadFull, "m_radioReadFull");
                this.m_radioReadFull.Checked = true;
                this.m_radioReadFull.Name = "m_radioReadFull";
                this.m_radioReadFull.TabStop = true;
                this.m_radioReadFull.CheckedChanged += new System.EventHandler(this.m_radioReadFull_CheckedChanged);
                // 
                // m_lblsearch
                // 
                resources.ApplyResources(this.m_lblsearch, "m_lblsearch");
                this.m_lblsearch.Name = "m_lblsearch";
                // 
                // m_SearchDept
                // 
                this.m_SearchDept.Increment = new decimal(new int[] {
            100000,
            0,
            0,
            0});
                resources.ApplyResources(this.m_SearchDept, "m_SearchDept");
                this.m_SearchDept.Maximum = new decimal(new int[] {
            -1039687680,
            20954,
            0,
            0});
                this.m_SearchDept.Name = "m_SearchDept";
                this.m_SearchDept.Value = new decimal(new int[] {
            100000,
            0,
            0,
            0});
                // 
                // m_readioSearchDept
                // 
                resources.ApplyResources(this.m_readioSearchDept, "m_readioSearchDept");
                this.m_readioSearchDept.Name = "m_readioSearchDept";
                this.m_readioSearchDept.CheckedChanged += new System.EventHandler(this.m_radioReadFull_CheckedChanged);
                // 
                // m_lblSec
                // 
                resources.ApplyResources(this.m_lblSec, "m_lblSec");
                this.m_lblSec.Name = "m_lblSec";
                // 
                // m_numSec
                // 
                resources.ApplyResources(this.m_numSec, "m_numSec");
                this.m_numSec.Maximum = new decimal(new int[] {
            120,
            0,
            0,
            0});
                this.m_numSec.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
                this.m_numSec.Name = "m_numSec";
                this.m_numSec.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
                // 
                // m_checkAutoCheck
                // 
                resources.ApplyResources(this.m_checkAutoCheck, "m_checkAutoCheck");
                this.m_checkAutoCheck.Checked = true;
                this.m_checkAutoCheck.CheckState = System.Windows.Forms.CheckState.Checked;
                this.m_checkAutoCheck.Name = "m_checkAutoCheck";
                this.m_checkAutoCheck.CheckedChanged += new System.EventHandler(this.m_checkAutoCheck_CheckedChanged);
                // 
                // m_lineTitle
                // 
                resources.ApplyResources(this.m_lineTitle, "m_lineTitle");
                this.m_lineTitle.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
                this.m_lineTitle.Name = "m_lineTitle";
                // 
                // m_lblTitle
                // 
                resources.ApplyResources(this.m_lblTitle, "m_lblTitle");
                this.m_lblTitle.Name = "m_lblTitle";
                // 
                // m_picTitle
                // 
                resources.ApplyResources(this.m_picTitle, "m_picTitle");
                this.m_picTitle.Name = "m_picTitle";
                this.m_picTitle.TabStop = false;
                // 
                // m_checkShowUncommited
                // 
                resources.ApplyResources(this.m_checkShowUncommited, "m_checkShowUncommited");
                this.m_checkShowUncommited.Checked = true;
                this.m_checkShowUncommited.CheckState = System.Windows.Forms.CheckState.Checked;
                this.m_checkShowUncommited.Name = "m_checkShowUncommited";
                // 
                // m_chkParseDDL
                // 
                resources.ApplyResources(this.m_chkParseDDL, "m_chkParseDDL");
                this.m_chkParseDDL.Checked = true;
                this.m_chkParseDDL.CheckState = System.Windows.Forms.CheckState.Checked;
                this.m_chkParseDDL.Name = "m_chkParseDDL";
                // 
                // m_chkAllowQueryBackup
                // 
                resources.ApplyResources(this.m_chkAllowQueryBackup, "m_chkAllowQueryBackup");
                this.m_chkAllowQueryBackup.Checked = true;
                this.m_chkAllowQueryBackup.CheckState = System.Windows.Forms.CheckState.Checked;
                this.m_chkAllowQueryBackup.Name = "m_chkAllowQueryBackup";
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
                // m_lblBlobSize
                // 
                resources.ApplyResources(this.m_lblBlobSize, "m_lblBlobSize");
                this.m_lblBlobSize.Name = "m_lblBlobSize";
                // 
                // m_MaxBlobSize
                // 
                resources.ApplyResources(this.m_MaxBlobSize, "m_MaxBlobSize");
                this.m_MaxBlobSize.Maximum = new decimal(new int[] {
            -1,
            2147483647,
            0,
            0});
                this.m_MaxBlobSize.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
                this.m_MaxBlobSize.Name = "m_MaxBlobSize";
                this.m_MaxBlobSize.Value = new decimal(new int[] {
            8000,
            0,
            0,
            0});
                // 
                // m_lblByte
                // 
                resources.ApplyResources(this.m_lblByte, "m_lblByte");
                this.m_lblByte.Name = "m_lblByte";
                // 
                // OptionsGeneralControl
                // 
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
                this.Controls.Add(this.m_lblByte);
                this.Controls.Add(this.m_MaxBlobSize);
                this.Controls.Add(this.m_lblBlobSize);
                this.Controls.Add(this.label4);
                this.Controls.Add(this.label3);
                this.Controls.Add(this.m_chkAllowQueryBackup);
                this.Controls.Add(this.m_chkParseDDL);
                this.Controls.Add(this.m_checkShowUncommited);
                this.Controls.Add(this.m_checkUSeColorSchema);
                this.Controls.Add(this.m_pnlDepth);
                this.Controls.Add(this.m_lblSec);
                this.Controls.Add(this.m_numSec);
                this.Controls.Add(this.m_checkAutoCheck);
                this.Controls.Add(this.m_lineTitle);
                this.Controls.Add(this.m_lblTitle);
                this.Controls.Add(this.m_picTitle);
                resources.ApplyResources(this, "$this");
                this.Name = "OptionsGeneralControl";
                this.m_pnlDepth.ResumeLayout(false);
                this.m_pnlDepth.PerformLayout();
                ((System.ComponentModel.ISupportInitialize)(this.m_SearchDept)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.m_numSec)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.m_picTitle)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.m_MaxBlobSize)).EndInit();
                this.ResumeLayout(false);
                this.PerformLayout();

            }
    #endregion

    // <summary>
    // Create new control
    // </summary>
    public OptionsGeneralControl()
    {
      // Required designer initialization
      this.InitializeComponent();

      // Default values
      this.m_SearchDept.Maximum = new Decimal(int.MaxValue);
      // Together with the line above, this widens the spinner limits to int.MaxValue and
      // long.MaxValue, the ranges of the int and long casts used in SaveOptions.
      this.m_MaxBlobSize.Maximum = new Decimal(long.MaxValue);

      // Retrieve options
      this.RestoreOptions();
    }



    /// <summary>
    /// Restore previous options for the control
    /// </summary>
    public override void RestoreOptions()
    {
      base.RestoreOptions();

      Settings.LoadOptions();

      // A zero interval stands for automatic checking switched off, and the disabled spinner is
      // then parked at 15 seconds.
      if(Settings.RefreshInterval == TimeSpan.Zero)
      {
        this.m_numSec.Enabled = false;
        this.m_checkAutoCheck.Checked = false;
        this.m_numSec.Value = 15;
      }
      else
      {
        this.m_checkAutoCheck.Checked = true;
        this.m_numSec.Enabled = true;
        // Seconds are truncated to int and clamped into the spinner range. With the designer
        // limits of 1..120, 90.7 s shows 90 and 300 s shows 120.
        if((decimal)(int)Settings.RefreshInterval.TotalSeconds < this.m_numSec.Minimum)
          this.m_numSec.Value = this.m_numSec.Minimum;
        else if((decimal)(int)Settings.RefreshInterval.TotalSeconds > this.m_numSec.Maximum)
          this.m_numSec.Value = this.m_numSec.Maximum;
        else
          this.m_numSec.Value = (decimal)(int)Settings.RefreshInterval.TotalSeconds;
      }

      this.m_checkShowUncommited.Checked = Settings.ShowUncommitedTransactions;
      this.m_chkParseDDL.Checked = Settings.ParseDDL;
      this.m_chkAllowQueryBackup.Checked = Settings.AllowQueryBackup;
      // Unlike the clamped fields around it, this assignment needs the stored size to lie within
      // 1..long.MaxValue, since NumericUpDown.Value rejects values outside Minimum..Maximum.
      this.m_MaxBlobSize.Value = (decimal)Settings.BlobMaxSize;
      
			// A depth of 0 stands for reading the full log, which is what SaveOptions writes when
			// the full-read radio is selected; any other depth is clamped into the spinner range.
			if(Settings.SearchDepth == 0)
			{
				this.m_SearchDept.Enabled = false;
				this.m_radioReadFull.Checked = true;
				this.m_readioSearchDept.Checked = false;
				this.m_SearchDept.Value = 100000;
			}
			else
			{
				this.m_SearchDept.Enabled = true;
				this.m_readioSearchDept.Checked = true;
				if((decimal)Settings.SearchDepth < m_SearchDept.Minimum)
					this.m_SearchDept.Value = m_SearchDept.Minimum;
				else if((decimal)Settings.SearchDepth > m_SearchDept.Maximum)
					this.m_SearchDept.Value = m_SearchDept.Maximum;
				else
					this.m_SearchDept.Value = Settings.SearchDepth;
			}
    }

    /// <summary>
    /// Save all options for the control
    /// </summary>
    public override void SaveOptions()
    {
      base.SaveOptions();

      // The finally block raises the options-changed event even when a setter or
      // Settings.SaveOptions throws. The exception still propagates, so the activity notifications
      // after the block run only on success.
      try
      {
        // This is the inverse of RestoreOptions: an unchecked box saves TimeSpan.Zero, and a
        // checked one saves the spinner's whole seconds.
        if(this.m_checkAutoCheck.Checked)
          Settings.RefreshInterval = new TimeSpan(0, 0, (int)this.m_numSec.Value);
        else
          Settings.RefreshInterval = TimeSpan.Zero;

        Settings.ShowUncommitedTransactions = m_checkShowUncommited.Checked;
        Settings.ParseDDL = m_chkParseDDL.Checked;

        Settings.AllowQueryBackup = m_chkAllowQueryBackup.Checked;

        if(m_readioSearchDept.Checked)
          Settings.SearchDepth = (int)m_SearchDept.Value;
        else 
          Settings.SearchDepth = 0;

        Settings.BlobMaxSize = (long)this.m_MaxBlobSize.Value;

        Settings.SaveOptions();
      }
      finally
      {
        Settings.RaiseOptionsChangedEvent();
      }

      Settings.NotifyActivity("Actions", "Options");
      Settings.NotifyActivity("Options", Settings.GetOptionsInfo());
    }

    /// <summary>
    /// Restore default values for the control
    /// </summary>
    public override void RestoreDefaults()
    {
      base.RestoreDefaults();
      // Nothing reaches Settings until SaveOptions is called; the defaults select the search-depth
      // mode with 100000.
      this.m_checkAutoCheck.Checked = true;
      this.m_numSec.Enabled = true;
      this.m_numSec.Value = 5;
      this.m_checkShowUncommited.Checked = true;
      this.m_chkParseDDL.Checked = true;

      this.m_chkAllowQueryBackup.Checked = true;
      this.m_SearchDept.Enabled = true;
      this.m_readioSearchDept.Checked = true;
      this.m_SearchDept.Value = 100000;
      this.m_MaxBlobSize.Value = 8000;
    }

    
    /// <summary>
    /// Removes and disposes the title picture, label and separator, then moves each remaining
    /// top-anchored control up by the separator's bottom edge. For example, Top 40 and Height 2
    /// give delta 42, so a control at 60 moves to 18.
    /// </summary>
    public void HideTitle()
    {
      // After a first call the separator is null, so later calls return here and controls are not
      // shifted twice.
      if(m_lineTitle == null)
        return;

      int delta = m_lineTitle.Top + m_lineTitle.Height;

      if(m_picTitle != null)
      {
        this.Controls.Remove(m_picTitle);
        m_picTitle.Dispose();
        m_picTitle = null;
      }
      if(m_lblTitle != null)
      {
        this.Controls.Remove(m_lblTitle);
        m_lblTitle.Dispose();
        m_lblTitle = null;
      }
      if(m_lineTitle != null)
      {
        this.Controls.Remove(m_lineTitle);
        m_lineTitle.Dispose();
        m_lineTitle = null;
      }
      foreach(Control control in Controls)
        if((control.Anchor & AnchorStyles.Top) != 0)
          control.Top -= delta;
    }

    /// <summary>
    /// Shift panel group with search parameters to bottom 
    /// </summary>
    /// <param name="indent">Distance from the bottom edge.</param>
    public void SetBottomIndent(int indent)
    {
      // Places the group box indent pixels above the bottom edge; for example, Height 300, box
      // height 80 and indent 10 give Top 210.
      m_pnlDepth.Top = this.Height - m_pnlDepth.Height - indent;
    }

    /// <summary>
    /// Both radio buttons share this handler, so the depth spinner is enabled exactly when the
    /// search-depth option is checked.
    /// </summary>
    private void m_radioReadFull_CheckedChanged(object sender, EventArgs e)
    {
      this.m_SearchDept.Enabled = this.m_readioSearchDept.Checked;
    }

    private void m_checkAutoCheck_CheckedChanged(object sender, EventArgs e)
    {
      this.m_numSec.Enabled = this.m_checkAutoCheck.Checked;
    }
  }
}

/*
 * Final page of the undo/redo wizard, deciding what happens to the generated script. Pressing Next
 * is handled in OnDeselecting: the normal move is cancelled and the step picks the next step
 * itself, connection or execute for running, or finish after the script is written to a temp file
 * and opened in an external program, or after setting the plugin flag. A re-entered OnDeselecting
 * call made while the flag is set only clears it and leaves that event uncancelled.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.UI.Dialogs;

namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	public class ActionStep : BaseStep
	{
    private RadioButton m_chkRun;
    private RadioButton m_chkPlugin;
    private RadioButton m_chkOpen;
    /// <summary>
    /// Set while OnDeselecting chooses the next step itself; a call that finds it set clears it and
    /// lets that move through.
    /// </summary>
    private bool m_deselecting;

    private void InitializeComponent()
		{
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActionStep));
      this.m_chkRun = new System.Windows.Forms.RadioButton();
      this.m_chkOpen = new System.Windows.Forms.RadioButton();
      this.m_chkPlugin = new System.Windows.Forms.RadioButton();
      this.SuspendLayout();
      // 
      // m_chkRun
      // 
      this.m_chkRun.Checked = true;
      resources.ApplyResources(this.m_chkRun, "m_chkRun");
      this.m_chkRun.Name = "m_chkRun";
      this.m_chkRun.TabStop = true;
      // 
      // m_chkOpen
      // 
      resources.ApplyResources(this.m_chkOpen, "m_chkOpen");
      this.m_chkOpen.Name = "m_chkOpen";
      // 
      // m_chkPlugin
      // 
      resources.ApplyResources(this.m_chkPlugin, "m_chkPlugin");
      this.m_chkPlugin.Name = "m_chkPlugin";
      // 
      // ActionStep
      // 
      this.Controls.Add(this.m_chkPlugin);
      this.Controls.Add(this.m_chkOpen);
      this.Controls.Add(this.m_chkRun);
      resources.ApplyResources(this, "$this");
      this.Name = "ActionStep";
      this.ResumeLayout(false);
		}

		public ActionStep()
		{
			InitializeComponent();
      StepName = "Action";
      BannerCaption = Settings.GetString("Wizard_UndoRedo_ActionTitle");
      BannerText = Settings.GetString("ScriptRun");
      TopBanner = Settings.Images.WizardSteps.Images[6];
    }

    public override void OnFirstSelect()
    {
      // Plugin mode preselects the plugin option; otherwise that option is hidden and the open
      // option takes its place.
      if (Settings.IsPlugin)
      {
        m_chkPlugin.Checked = true;
        m_chkRun.Checked = false;
        m_chkOpen.Checked = false;
        m_chkPlugin.Visible = true;
      }
      else
      {
        m_chkPlugin.Checked = false;
        m_chkRun.Checked = true;
        m_chkOpen.Checked = false;
        m_chkPlugin.Visible = false;
        m_chkOpen.Location = m_chkPlugin.Location;
      }
      base.OnFirstSelect();
    }

    public override void OnDeselecting(Quest.Windows.UI.WizardControlEventArgs e)
    {
      if (m_deselecting) 
        m_deselecting = false;
      else
      {
        if (e.Direction == Quest.Windows.UI.WizardDirection.Next)
        {
          m_deselecting = true;
          // Next is cancelled here; the step is left only through the SelectStep calls below.
          e.Cancel = true;
          try
          {
            if (m_chkOpen.Checked)
            {
              // The wizard goes to its end only when the editor was started.
              if (openInQueryAnalyzer())
                Wizard.SelectStep("Finish");
            }
            else if (m_chkRun.Checked)
            {
              // A log not loaded online goes to the connection step instead of straight to
              // execution.
              if (Wizard.Properties.LogReader.LoadParameters.LoadMode != LogLoadMode.Online)
                Wizard.SelectStep("Connection");
              else
                Wizard.SelectStep("Execute");
            }
            else if (m_chkPlugin.Checked)
            {
              Wizard.Properties.IsOpenToad = true;
              Wizard.SelectStep("Finish");
            }
            else
              MessageBox.Show(this, Settings.GetString("Error_NotImplemented"), Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
          catch (Exception ex)
          {
            MessageBox.Show(this, ex.Message, Settings.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
          // Cleared after the try so a later Next press is handled again.
          m_deselecting = false;
        }
        else
          base.OnDeselecting (e);
      }
    }

    /// <summary>
    /// Wraps in double quotes and backslash-escapes inner quotes, e.g. my"db becomes "my\"db".
    /// </summary>
    private static string quoteArgument(string value)
    {
      return "\"" + value.Replace("\"", "\\\"") + "\"";
    }

    private bool openInQueryAnalyzer()
    {
      try
      {
        // The temp file name is made once and reused, so a second write overwrites the same file.
        if (Wizard.Properties.TempFileName == string.Empty)
        {
          Wizard.Properties.TempFileName = Path.GetTempFileName();
        }
        StreamWriter fs = File.CreateText(Wizard.Properties.TempFileName);
        try
        {
          ProgressDialog dlg = new ProgressDialog();
          dlg.Text = Settings.GetString("Title_SaveScript");
          Exception exception = null;
          // A pool thread writes the script while the progress dialog runs modally; the worker
          // closes the dialog, and an exception it caught is rethrown after ShowDialog returns.
          ThreadPool.QueueUserWorkItem(delegate(object state)
          {
            try
            {
              try
              {
                Wizard.Properties.WriteScript(fs, dlg);
              }
              catch (Exception ex)
              {
                exception = ex;
              }
              finally
              {
                dlg.CloseDialog();
              }
            }
            catch (Exception ex)
            {
              exception = ex;
            }
          });
          dlg.ShowDialog(this);   
          if (exception != null)
            throw exception;
        }
        finally
        {
          fs.Close();
        }
        
        string args = string.Empty;
        // Server, login and database options are added only for a log loaded from a database; a
        // blank login means Windows authentication (-E).
        if (Wizard.Properties.LogReader.LoadParameters.LoadMode == LogLoadMode.Online)
        {
          args += " -S " + quoteArgument(Wizard.Properties.LogReader.ConnectParams.Server);
          if (Wizard.Properties.LogReader.ConnectParams.Login.Trim() != string.Empty)
          {
            args += " -U " + quoteArgument(Wizard.Properties.LogReader.ConnectParams.Login);
            args += " -P " + quoteArgument(Wizard.Properties.LogReader.ConnectParams.Password);
          }
          else
            args += " -E";
          // The database name is bracketed before quoting, e.g. Sales becomes "[Sales]".
          args += " -d " + quoteArgument("[" + Wizard.Properties.LogReader.ConnectParams.Database + "]");
        }
        args += " -f " + quoteArgument(Wizard.Properties.TempFileName);
        Process.Start("isqlw.exe", args);
        return true;
      }
      catch (System.Exception err)
      {
        Settings.WriteLog (err, false);
        MessageBoxAdv.ShowError(this, err.Message);
        return false;
      }
    }
	}
}

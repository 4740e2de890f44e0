/*
 * Wizard form for restoring a dropped table. It holds the shared WizardProperties built from the
 * log reader and the ordered list of steps that the pages read and write. The constructor chooses
 * the exit prompt from the confirmation setting and adds the steps, adding the connection step
 * only when the log is not loaded online. Each step's Index equals its position, and pages
 * navigate by Index plus or minus one, so AddStep and RemoveStep keep those indices in line.
 * Helper methods lock, unlock and freeze the navigation buttons and find child controls by name.
 */
using System;
using System.Collections;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.RestoreTableWizard
{
	/// <summary>
	///	Describes logic of the "Restore dropped table" wizard.
	/// </summary>
    public class RestoreTableWizard : WizardForm
    {
		/// <summary>
		/// Becomes true only in FixFinishStep, that is, once the finish page has been reached.
		/// </summary>
		private bool m_wizardResult;
		private WizardProperties m_properties;
		private ArrayList m_steps = new ArrayList();

		public RestoreTableWizard(LogReaderSQL reader) : base()
		{
			this.m_properties = new WizardProperties(reader);

			this.Title = Settings.GetString("Wizard_Recover_Title");
			if (Settings.ShowConfirmations)
			{
				this.ExitMessage = Settings.GetString("DoYouWantToExitFrom") + " " + this.Title + "?";
				this.AlwaysAskExitMessage = true;
			}
			else 
			{
				this.ExitMessage = string.Empty;
				this.AlwaysAskExitMessage = false;
			}

			this.ShowNavigationPanel = false;

			AddStep(new WelcomeStep());
			AddStep(new TableStep());
			// In Online mode no ConnectionStep is added, so ConnectParams cannot be edited within
			// the wizard.
			if (reader.LoadParameters.LoadMode != LogLoadMode.Online) AddStep(new ConnectionStep());
			AddStep(new RestoreStep());
			AddStep(new FinishStep());

            this.Canceled += new WizardControlEventHandler(this.RestoreTableWizard_Canceled);
            this.ShowHelp += new WizardControlEventHandler(this.RestoreTableWizard_ShowHelp);
			this.btnHelp.Visible = false;
		}

        void RestoreTableWizard_ShowHelp(object sender, WizardControlEventArgs e)
        {
            string help = e.Control.HelpPageName;
            // Pages without their own help page fall back to the restore-dropped-table topic.
            if (help == string.Empty)
            {
                if (Settings.IsPlugin)
                	help = "SQL_Server/Restore_Dropped_Table_.htm#Use_undo_or_redo_wizard";
                else
           			help = "SQL_Server/Restore_Dropped_Table_.htm#Use_undo_or_redo_wizard";
            }
            Settings.ShowHelp(help);
        }

		#region Public methods

		/// <summary>
		///	Result of wizard (true - restore completed, false - not completed).
		/// </summary>
		public virtual bool WizardResult
		{
			get { return m_wizardResult; }
		}		

		public WizardProperties Properties
		{
			get { return this.m_properties; }
		}

		public void LockWizard()
		{
			this.LockSelectedControl();
			this.SetButtonEnabled(WizardButtonType.Back, false);
		}

		public void UnlockWizard()
		{
			this.UnlockSelectedControl();
			this.SetButtonEnabled(WizardButtonType.Back, true);
		}

		public void FixFinishStep()
		{
			// Disables Cancel, Back and the close button, and hides Back and Help, so the user can
			// no longer go back or cancel from the finish page.
			this.SetButtonEnabled(WizardButtonType.Cancel, false);
			this.SetButtonEnabled(WizardButtonType.Back, false);
			this.SetCloseButtonState(false);
			this.DoButtonVisible("btnBack", false);
			this.DoButtonVisible("btnHelp", false);
			this.ExitMessage = string.Empty;
			this.m_wizardResult = true;
		}

		public void CancelWizard()
		{
			// Clears the exit question before closing so the close is not prompted.
			this.ExitMessage = string.Empty;
			this.Close();
		}
		#endregion Public methods

		#region Internal methods
		public void SetRecord(LogRecord record)
		{
			this.m_properties.RecordIndex = record.Index;			
		}

		protected virtual void AddStep(IWizardControl step)
		{
			// Index is taken from the result of the base Add, which is the position the pages
			// navigate by.
			int index = this.Add(step);
			step.Index = index;
			this.m_steps.Add(step);
		}

		protected virtual void RemoveStep(string stepName)
		{
			for (int ii=0; ii<m_steps.Count; ii++)
			{
				IWizardControl step = (IWizardControl)m_steps[ii];
				// Compares lower-cased names so matching ignores case; only the first match is
				// removed.
				if (step.StepName.ToLower() == stepName.ToLower())
				{
					this.Remove(step.StepName);
					this.m_steps.RemoveAt(ii);
					break;
				}
			}
			// Renumbers all remaining steps so that each Index again equals its list position. For
			// example, removing step 2 of 5 turns indices 3 and 4 into 2 and 3.
			for (int ii=0; ii<m_steps.Count; ii++)
			{
				IWizardControl step = (IWizardControl)m_steps[ii];
				step.Index = ii;
			}
		}

		protected virtual void DoButtonVisible(string name, bool visible)
		{
			Control control = FindControl(this, name);
			if (control != null)
				control.Visible = visible;
		}

		protected virtual void DoButtonEnabled(string name, bool enabled)
		{
			Control control = FindControl(this, name);
			if (control != null)
				control.Enabled = enabled;
		}

		protected Control FindControl(Control container, string name)
		{
			Control result = null;
			// Depth-first search in Controls order. A matching child is returned before its own
			// children are searched, and a match inside an earlier child wins over a later
			// sibling. Returns null when nothing matches.
			foreach(Control cont in container.Controls)
			{
				if (cont.Name != null && cont.Name == name)
				{
					result = cont;
					break;
				}
				else
				{
					Control found = FindControl(cont, name);
					if (found != null)
					{
						result = found;
						break;
					}
				}
			}
			return result;
		}
		#endregion Internal methods
		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RestoreTableWizard));
			this.topPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbTopBanner)).BeginInit();
			this.SuspendLayout();
			resources.ApplyResources(this, "$this");
			this.Name = "RestoreTableWizard";
			this.topPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pbTopBanner)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

        private void RestoreTableWizard_Canceled(object sender, WizardControlEventArgs e)
        {
        }
	}
}

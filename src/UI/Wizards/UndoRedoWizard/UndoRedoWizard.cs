/*
 * Hosts the nine undo/redo steps in a fixed order, and the steps move between each other by
 * StepName through SelectStep. The form owns the shared WizardParams, exposed as Properties, and
 * disposes it with the form. Button helpers find controls by name anywhere in the control tree.
 * FixFinishStep turns the last page into a Finish-only screen and sets WizardResult to true.
 */
using System;
using System.Windows.Forms;

using Quest.DatabaseReader.SqlServer.PL;
using Quest.Windows.UI;
using Quest.Windows.UI.Wizard.Controls;
using Quest.LogReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	/// <summary>
	/// UndoWizard Class
	/// </summary>
	public class UndoRedoWizard : WizardForm
	{
		/// <summary>
		/// Becomes true only through FixFinishStep, and nothing here resets it.
		/// </summary>
		private bool m_wizardResult = false;
		//=====================================================================

		public UndoRedoWizard()
		{
			Title = Settings.GetString("Wizard_UndoRedo_Title");


			// With confirmations off, the exit message is empty and no prompt is forced.
			if (Settings.ShowConfirmations)
			{
				ExitMessage = Settings.GetString("DoYouWantToExitFrom") + " " + Title + "?";
				AlwaysAskExitMessage = true;
			}
			else
			{
				ExitMessage = string.Empty;
				AlwaysAskExitMessage = false;
			}

			ShowNavigationPanel = false;

			// The order of these calls sets each step's Index and the default Next/Back sequence.
			AddStep(new WelcomeStep());
			AddStep(new DirectionStep());
			AddStep(new GenerateScriptStep());
			AddStep(new CheckScriptStep());
			AddStep(new ActionStep());
			AddStep(new ConnectionStep());
			AddStep(new ExecuteStep());
			AddStep(new ReportStep());
			AddStep(new FinishStep());

			ShowHelp += new Quest.Windows.UI.WizardControlEventHandler(UndoRedoWizard_ShowHelp);
			btnHelp.Visible = false;
		}
        //----------------------------------------------------------------------

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Params are disposed after the base form and set to null, so a repeated Dispose skips
            // them.
            if (disposing && m_params != null)
            {
                m_params.Dispose();
                m_params = null;
            }
        }
		//----------------------------------------------------------------------

		private void UndoRedoWizard_ShowHelp(object sender, WizardControlEventArgs e)
		{
			string url = e.Control.HelpPageName;
			// A step that names no help page falls back to a fixed topic.
			if (url == string.Empty)
			{
				if (Settings.IsPlugin)
                    url = "DB2/Undo_or_Redo_DML_or_DDL_Commands.htm#Use_undo_or_redo_wizard";
				else
					url = "DB2/Undo_or_Redo_DML_or_DDL_Commands.htm#Use_undo_or_redo_wizard";

			}
			Settings.ShowHelp(url);
		}
        //----------------------------------------------------------------------

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UndoRedoWizard));
            this.topPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbTopBanner)).BeginInit();
            this.SuspendLayout();
            // 
            // UndoRedoWizard
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "UndoRedoWizard";
            this.topPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbTopBanner)).EndInit();
            this.ResumeLayout(false);

        }
        //======================================================================

        public virtual bool WizardResult
		{
			get { return m_wizardResult; }
		}
		//----------------------------------------------------------------------

		private WizardParams m_params = new WizardParams();
		public WizardParams Properties
		{
			get { return m_params; }
		}
		//======================================================================

		protected void AddStep(IWizardControl step)
		{
			// Add returns the step's position, which is stored back on the step.
			int i = Add(step);
			step.Index = i;
		}
		//----------------------------------------------------------------------

		protected virtual void DoButtonVisible(string name, bool visible)
		{
			Control ctrl = FindControl(this, name);
			if (ctrl != null)
				ctrl.Visible = visible;
		}
		//----------------------------------------------------------------------

		protected virtual void DoButtonEnabled(string name, bool enabled)
		{
			Control ctrl = FindControl(this, name);
			if (ctrl != null)
				ctrl.Enabled = enabled;
		}
		//----------------------------------------------------------------------

		protected Control FindControl(Control container, string name)
		{
			// Searches depth first. The first match in Controls order wins, and null is returned
			// if no control has that name.
			foreach (Control ctrl in container.Controls)
			{
				if (ctrl.Name != null && ctrl.Name == name)
					return ctrl;

				Control found = FindControl(ctrl, name);
				if (found != null)
					return found;
			}

			return null;
		}
		//======================================================================

		public void LockWizard()
		{
			// Unlike a plain lock, this also disables Cancel, and UnlockWizard re-enables it.
			LockSelectedControl();
			SetButtonEnabled(WizardButtonType.CancelButton, false);
		}
		//----------------------------------------------------------------------

		public void UnlockWizard()
		{
			UnlockSelectedControl();
			SetButtonEnabled(WizardButtonType.CancelButton, true);
		}
		//----------------------------------------------------------------------

		public void FixFinishStep()
		{
			SetButtonEnabled(WizardButtonType.NextButton, false);
			DoButtonEnabled("btnCancel", false);
			DoButtonVisible("btnBack", false);
			DoButtonVisible("btnHelp", false);

			// Clears the exit prompt text, the same as the constructor does when confirmations are
			// off.
			ExitMessage = string.Empty;
			m_wizardResult = true;
		}
	}
}

/*
 * Wizard form that builds a filtered log view for one table. It has five steps in a fixed order:
 * Welcome, Table, Condition, Create and Finish. All steps share one WizardProperties object
 * through Properties, which carries the reader, the chosen filter and the generated view. The form
 * also sets up the exit prompt and help, and offers helpers to lock the wizard, freeze it once it
 * has finished, add or remove steps while keeping their indexes in order, and find buttons by name
 * anywhere in the control tree.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Quest.LogReader.SqlServer.PL;

using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.TableViewWizard
{
    public class TableViewWizard : WizardForm
    {
        public TableViewWizard(LogReaderSQL reader)
            : base()
        {
            // The single shared state object that every step reaches through Properties.
            m_properties = new WizardProperties(reader);

            Title = Settings.GetString("Wizard_TabView_Title");
            // An exit question is set only when the settings ask for confirmations; otherwise the
            // message is cleared and is not always asked.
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


            // The order matters because CreateStep navigates with Index ± 1, so Create must sit
            // between Condition and Finish.
            AddStep(new WelcomeStep());
            AddStep(new TableStep());
            AddStep(new ConditionStep());
            AddStep(new CreateStep());
            AddStep(new FinishStep());

            Canceled += new WizardControlEventHandler(TableViewWizard_Canceled);

            ShowHelp += new WizardControlEventHandler(TableViewWizard_ShowHelp);

            btnHelp.Visible = false;
            
		}
        private void TableViewWizard_ShowHelp(object sender, WizardControlEventArgs e)
        {
            string path = e.Control.HelpPageName;
            // Steps without their own help page fall back to one fixed page.
            if (path == string.Empty)
            {
                if (Settings.IsPlugin)
                {
                    path = "Advanced_Search.htm";
                }
                else
                {
                    path = "Advanced_Search.htm";
                }
            }
            Settings.ShowHelp(path);
        }

        virtual public bool WizardResult
        {
            get { return m_wizardResult; }
        }

        public WizardProperties Properties
        {
            get { return m_properties; }
        }

        public void LockWizard()
        {
            LockSelectedControl();
            SetButtonEnabled(WizardButtonType.Finish, false);
        }
        public void UnlockWizard()
        {
            UnlockSelectedControl();
            SetButtonEnabled(WizardButtonType.Finish, true);
        }

        /// <summary>
        /// Called by FinishStep on first selection: it disables Cancel, Finish and the close
        /// button, hides Back and Help, clears the exit prompt text and records a successful
        /// result.
        /// </summary>
        public void FixFinishStep()
        {
            SetButtonEnabled(WizardButtonType.Cancel, false);
            SetButtonEnabled(WizardButtonType.Finish, false);
            SetCloseButtonState(false);

            DoButtonVisible("btnBack", false);
            DoButtonVisible("btnHelp", false);

            ExitMessage = string.Empty;
            m_wizardResult = true;
        }

        public void CancelWizard()
        {
            ExitMessage = string.Empty;
            Close();
        }
		/// <summary>
		/// Stores the index returned by Add on the step and keeps the step in m_steps so RemoveStep
		/// can renumber later.
		/// </summary>
		protected virtual void AddStep(IWizardControl step)
		{
            int index = Add(step);
            step.Index = index;
            m_steps.Add(step);
		}

        /// <summary>
        /// Matches StepName without regard to case and removes only the first match. The remaining
        /// steps are then renumbered by their position; for example, removing the second of five
        /// steps leaves indexes 0 to 3.
        /// </summary>
        protected virtual void RemoveStep(string stepName)
        {
            for (int i = 0; i < m_steps.Count; i++)
            {
                IWizardControl step = (IWizardControl)m_steps[i];
                if ((step.StepName.ToLower() == stepName.ToLower()))
                {
                    Remove(step.StepName);
                    m_steps.RemoveAt(i);
                    break;
                }
            }

            for (int i = 0; i < m_steps.Count; i++)
            {
                IWizardControl step = (IWizardControl)m_steps[i];
                step.Index = i;
            }
        }

        protected virtual void DoButtonVisible(string name, bool visible)
        {
            // Searches nested containers, so buttons placed inside panels are found too; an
            // unknown name does nothing.
            Control btn = FindControl(this, name);
            if (btn != null)
            {
                btn.Visible = visible;
            }
        }
        protected virtual void DoButtonEnabled(string name, bool enabled)
        {
            Control btn = FindControl(this, name);
            if (btn != null)
            {
                btn.Enabled = enabled;
            }
        }

        /// <summary>
        /// Depth-first search: each child is checked by name, then searched inside before moving to
        /// the next sibling. It returns the first match, or null if none is found.
        /// </summary>
        protected Control FindControl(Control container, string name)
        {
            Control ret = null;
            foreach (Control ctrl in container.Controls)
            {
                if (ctrl.Name != null && ctrl.Name == name)
                {
                    ret = ctrl;
                    break;
                }
                Control cnt = FindControl(ctrl, name);
                if (cnt != null)
                {
                    ret = cnt;
                    break;
                }
            }

            return ret;
        }

        #region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableViewWizard));
			this.topPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbTopBanner)).BeginInit();
			this.SuspendLayout();
			// 
			// TableViewWizard
			// 
			resources.ApplyResources(this, "$this");
			this.Name = "TableViewWizard";
			this.topPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pbTopBanner)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

        private void TableViewWizard_Canceled(object sender, WizardControlEventArgs e)
        {
        }

        #region Private members
        /// <summary>
        /// Stays false until FixFinishStep runs.
        /// </summary>
        private bool m_wizardResult = false;
        private WizardProperties m_properties;
        #endregion
        private ArrayList m_steps = new ArrayList();
    }
}

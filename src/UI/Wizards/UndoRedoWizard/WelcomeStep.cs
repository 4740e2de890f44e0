/*
 * Opening page of the wizard, with a localized description and side image. Its title is built on
 * first display from the hosting wizard's title.
 */
using System.Windows.Forms;

using Quest.Windows.UI.Wizard.Controls;

namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	public class WelcomeStep : Welcome
	{
		//======================================================================

		public WelcomeStep()
		{
			Description = Settings.GetString("Wizard_UndoRedo_WelcomeDesc");
			LeftBackground = Settings.Images.WizardLeft;
		}
        //----------------------------------------------------------------------

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this.leftPanel)).BeginInit();
            this.rightPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // WelcomeStep
            // 
            this.IsShowCheckBox = true;
            this.Name = "WelcomeStep";
            ((System.ComponentModel.ISupportInitialize)(this.leftPanel)).EndInit();
            this.rightPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        //======================================================================

        public override void OnFirstSelect()
		{
			base.OnFirstSelect ();
			// Set here rather than in the constructor because WizardForm is only reachable once
			// the step has been added to the wizard.
			Title = Settings.GetString("WelcomeToThe") + " " + WizardForm.Title;
		}
	}
}

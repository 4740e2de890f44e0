/*
 * First wizard page; it sets its name, description and background, and builds its title from the
 * wizard title on first selection. It draws itself without a caption banner, always counts as
 * valid, and does nothing when selected.
 */
using System.ComponentModel;
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.TableViewWizard
{
    public class WelcomeStep : Quest.Windows.UI.Wizard.Controls.Welcome
	{
        public WelcomeStep()
            : base()
        {
            StepName = "Welcome";
            Description = Settings.GetString("Wizard_TabView_WelcomeDesc");
            LeftBackground = Settings.Images.WizardLeft;
        }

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


        public override void OnFirstSelect()
        {
            base.OnFirstSelect();

            this.Title = Settings.GetString("WelcomeToThe")
                + " " + WizardForm.Title;
        }

        protected override bool HasCaptionBanner()
        {
            return false;
        }
        protected override bool IsOwnerDraw()
        {
            return true;
        }
        /// <summary>
        /// Left empty so the base selection behaviour does not run for this page.
        /// </summary>
        public override void OnSelected(WizardControlEventArgs e)
        {
        }

        public override bool IsValid()
        {
            return true;
        }
    }
}

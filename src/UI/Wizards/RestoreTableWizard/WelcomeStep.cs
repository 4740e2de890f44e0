/*
 * Welcome page of the restore wizard: text and image come from settings, the title is built on
 * first visit from the wizard form's title, it draws itself without a caption banner and is always
 * valid.
 */
using Quest.Windows.UI;

namespace Quest.LogReader.SqlServer.UI.Wizards.RestoreTableWizard
{
	public class WelcomeStep : Quest.Windows.UI.Wizard.Controls.Welcome
	{
		public WelcomeStep()
		{
			StepName = "Welcome";
			Description = Settings.GetString("Wizard_Recover_WelcomeDesc");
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
      base.OnFirstSelect ();
      Title = Settings.GetString("WelcomeToThe") + " " + WizardForm.Title;
    }

		protected override bool HasCaptionBanner()
		{
			return false;
		}

		protected override bool IsOwnerDraw()
		{
			return true;
		}

    public override void OnSelected(WizardControlEventArgs e)
		{
		}

    public override bool IsValid()
    {
      return true;
    }
  }
}

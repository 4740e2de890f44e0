/*
 * Serves as the first page of the log-loading wizard. It sets its name, localized description and
 * left-side image when constructed. The first time the page is selected, it builds its title from
 * the wizard form's title. It draws itself without a caption banner and always reports itself
 * valid, so it never blocks moving on.
 */
#region Using directives
using System.Drawing;
using System.Windows.Forms;

using Quest.Windows.UI;
using Quest.Windows.UI.Wizard;
using Quest.Windows.UI.Wizard.Controls;
#endregion

namespace Quest.LogReader.SqlServer.UI.Wizards.LoadLogWizard
{
	/// <summary>
	/// Wizard Welcome Step
	/// </summary>
	public class WelcomeStep : Welcome
	{
		public WelcomeStep()
		{
			StepName = "Welcome";			
			Description = Settings.GetString( "Wizard_LoadLog_WelcomeDesc" );
			LeftBackground = Settings.Images.WizardLeft;
		}

		private void InitializeComponent()
		{
			((System.ComponentModel.ISupportInitialize)(this.leftPanel)).BeginInit();
			this.rightPanel.SuspendLayout();
			this.SuspendLayout();
			this.IsShowCheckBox = true;
			this.Name = "WelcomeStep";
			((System.ComponentModel.ISupportInitialize)(this.leftPanel)).EndInit();
			this.rightPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		public override void OnFirstSelect()
		{
			base.OnFirstSelect ();
			Title = Settings.GetString( "WelcomeToThe" ) + " " + WizardForm.Title;			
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
		{}

		public override bool IsValid()
		{
			return true;
		}
	}
}

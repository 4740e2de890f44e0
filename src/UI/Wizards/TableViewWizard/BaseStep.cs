using Quest.Windows.UI.Wizard;

namespace Quest.LogReader.SqlServer.UI.Wizards.TableViewWizard
{
	public class BaseStep : WizardControl
	{
		/// <summary>
		/// Null when the hosting form is not a TableViewWizard.
		/// </summary>
		protected TableViewWizard Wizard
		{
			get { return WizardForm as TableViewWizard; }
		}
	}
}

namespace Quest.Windows.UI
{
	/// <summary>
	/// A page of a WizardForm.
	/// </summary>
	public interface IWizardControl
	{
		/// <summary>
		/// Position of the page in its wizard.
		/// </summary>
		int Index { get; set; }

		/// <summary>
		/// Name the wizard finds the page by (SelectStep, Remove).
		/// </summary>
		string StepName { get; set; }
	}
}

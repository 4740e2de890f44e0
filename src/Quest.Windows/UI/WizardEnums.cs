namespace Quest.Windows.UI
{
	/// <summary>
	/// Way the wizard moves from one page to another.
	/// </summary>
	public enum WizardDirection
	{
		Forward,
		Next = Forward,
		Back,
		Cancel
	}

	/// <summary>
	/// Buttons of the wizard's button bar.
	/// </summary>
	public enum WizardButtonType
	{
		Back,
		Next,
		Finish,
		Cancel,
		BackButton = Back,
		NextButton = Next,
		FinishButton = Finish,
		CancelButton = Cancel
	}

	/// <summary>
	/// Why the wizard asks a page whether it is valid.
	/// </summary>
	public enum ValidationMode
	{
		/// <summary>The wizard updates the state of its Next button.</summary>
		Refresh,
		/// <summary>The user pressed Next.</summary>
		Next,
		/// <summary>The user pressed Finish.</summary>
		Finish
	}

	/// <summary>
	/// Sources registered servers are imported from.
	/// </summary>
	public enum ImportTypeList
	{
		EnterpriseManager,
		/// <summary>Same as EnterpriseManager: the source step names the choice so, the server
		/// list step loads it (Management Studio's file and Enterprise Manager's registry keys).</summary>
		FromRegistry = EnterpriseManager,
		FromFile,
		QuestCentral
	}
}

namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	/// <summary>
	/// Values of WizardParams.LogRecordDescriptor.ScriptStatus.
	/// </summary>
	public enum ScriptStatus
	{
		Ok = 0,
		Error = 1,
		Warning = 2
	}
}

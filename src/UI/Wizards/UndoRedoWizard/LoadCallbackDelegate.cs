namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	/// <summary>
	/// Reports the percent done; returns false to stop the work.
	/// </summary>
	public delegate bool LoadCallbackDelegate(object sender, int totalLoad);
}

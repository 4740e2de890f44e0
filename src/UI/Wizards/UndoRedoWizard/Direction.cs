namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	/// <summary>
	/// Whether the wizard scripts the selected records back (Undo) or again (Redo).
	/// </summary>
	public enum Direction
	{
		Undo,
		Redo
	}
}

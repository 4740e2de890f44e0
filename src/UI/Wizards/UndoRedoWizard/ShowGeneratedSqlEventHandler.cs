/*
 * A delegate type for handlers that receive ShowGeneratedSqlEventArgs.
 */
namespace Quest.LogReader.SqlServer.UI.Wizards.UndoRedoWizard
{
	public delegate void ShowGeneratedSqlEventHandler(object sender, ShowGeneratedSqlEventArgs e);
}

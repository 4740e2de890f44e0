namespace Quest.LogReader.SqlServer.UI
{
	/// <summary>
	/// Summary description for ActionExecuteEventHandler.
	/// </summary>
	public delegate void ActionExecuteEventHandler(object sender, ActionExecuteEventArgs e);
}

namespace Quest.LogReader.SqlServer.UI
{
	/// <summary>
	/// Summary description for ModeChangingEventHandler.
	/// </summary>
	public delegate void ModeChangingEventHandler(object sender, ModeChangingEventArgs e);
}

namespace Quest.LogReader.SqlServer.UI
{
	/// <summary>
	/// Summary description for NodeChangedEventHandler.
	/// </summary>
	public delegate void NodeChangedEventHandler(object sender, NodeChangedEventArgs e);
}

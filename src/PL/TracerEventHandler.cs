namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for TracerEventHandler.
	/// </summary>
	public delegate void TracerEventHandler(object sender, TracerEventArgs e);
}

namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for TracerDataHandler.
	/// </summary>
	public delegate void TracerDataHandler(object sender,TracerDataArgs e);
}

namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Load modes as the reader compares them with LoadParameters.LoadMode.
	/// </summary>
	public static class LoadingMode
	{
		public const LogLoadMode OnLine = LogLoadMode.Online;
	}
}

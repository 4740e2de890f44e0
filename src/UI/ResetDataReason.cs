namespace Quest.LogReader.SqlServer.UI
{
	/// <summary>
	/// Summary description for ResetDataReason.
	/// </summary>
	public enum ResetDataReason
	{
		/// <summary>
		/// Passed to IModeHandler.ResetData.
		/// </summary>
		Open,
		Close,
		Refresh,
		Dispose
	}
}

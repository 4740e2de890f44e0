namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for LogLoadMode.
	/// </summary>
	public enum LogLoadMode
	{
		/// <summary>
		/// WriteScript emits a USE line only for Online.
		/// </summary>
		Online,
		Offline,
		Backup
	}
}

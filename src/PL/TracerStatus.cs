namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for TracerStatus.
	/// </summary>
	public enum TracerStatus
	{
		/// <summary>
		/// Stop is 0 and so the default.
		/// </summary>
		Stop,
		Start,
		Remove
	}
}

namespace Quest.LogReader.SqlServer
{
	/// <summary>
	/// Summary description for LogSeverityLevel.
	/// </summary>
	public enum LogSeverityLevel
	{
		/// <summary>
		/// Implicit values 0 to 2, in order of rising severity.
		/// </summary>
		Information,
		Warning,
		Error
	}
}

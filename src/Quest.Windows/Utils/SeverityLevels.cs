namespace Quest.Windows.Utils
{
	/// <summary>
	/// Severity of a log entry.
	/// </summary>
	public enum SeverityLevels
	{
		Error,
		Warning,
		Info
	}
}

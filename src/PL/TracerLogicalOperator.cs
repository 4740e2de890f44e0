namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for TracerLogicalOperator.
	/// </summary>
	public enum TracerLogicalOperator
	{
		/// <summary>
		/// AND is 0 and the default.
		/// </summary>
		AND,
		OR
	}
}

namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for ENUM_TransactionType.
	/// </summary>
	public enum TransactionType
	{
		/// <summary>
		/// Value 2 has no member.
		/// </summary>
		UNKNOWN = 0,
		DATABASE= 1,
		SYSTEM  = 3
	}
}

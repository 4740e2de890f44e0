namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for DDLCommandType.
	/// </summary>
	public enum DDLCommandType
	{
		/// <summary>
		/// None is 0, so an unset field reads as None.
		/// </summary>
		None,
		Create,
		Alter,
		Drop
	}
}

namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for TracerComparisionOperator.
	/// </summary>
	public enum TracerComparisionOperator
	{
		/// <summary>
		/// LIKE and NotLIKE are pattern matches; the rest compare values.
		/// </summary>
		Equal          ,
		NotEqual       ,
		Greater        ,
		Less           ,
		GreaterOrEqual ,
		LessOrEqual    ,
		LIKE           ,
		NotLIKE        
	}
}

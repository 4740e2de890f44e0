/*
 * Numbers the columns a trace event can carry, such as text, session, timing, object and login
 * data, with explicit values from 0 to 44.
 */
namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for TracerColumn.
	/// </summary>
	public enum TracerColumn
	{
		Unknown=0,
		TextData = 1,
		BinaryData=2,
		DatabaseID=3,
		TransactionID=4,
		/// <summary>
		/// Reserved5 takes value 5 so that no number between 4 and 6 is left without a name.
		/// </summary>
		Reserved5=5,
		NTUserName=6,
		NTDomainName=7,
		ClientHostName=8,
		ClientProcessID=9,
		ApplicationName=10,
		SQLLoginName=11,
		SPID=12,
		Duration=13,
		StartTime=14,
		EndTime=15,
		Reads=16,
		Writes=17,
		CPU=18,
		Permissions=19,
		Severity=20,
		EventSubClass=21,
		ObjectID=22,
		Success=23,
		IndexID=24,
		IntegerData=25,
		ServerName=26,
		EventClass=27,
		ObjectType=28,
		NestLevel=29,
		State=30,
		Error=31,
		LockMode=32,
		ObjectHandle =33,
		ObjectName=34,
		DatabaseName=35,
		Filename=36,
		ObjectOwner=37,
		TargetRoleName=38,
		TargetUserName=39,
		DatabaseUserName=40,
		LoginSID=41,
		TargetLoginName=42,
		TargetLoginSID=43,
		ColumnPermissions=44
	}
}

using System;

namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for ENUM_InsDelType.
	/// </summary>
	[Flags()]
	public enum InsDelType
	{
		/// <summary>
		/// Normal is 0, so HasFlag(Normal) is always true. Compare it with == instead.
		/// </summary>
		Normal        = 0x00,
		ForUpdate     = 0x01,
		WithExpunge   = 0x02
	}
}

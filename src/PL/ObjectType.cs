/*
 * Lists kinds of database object, from constraints and keys through procedures, functions,
 * triggers, tables and views to indexes, types and statistics, with explicit values 0x00 to 0x15.
 */
using System;

namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for ObjectType.
	/// </summary>
	public enum ObjectType
	{
		/// <summary>
		/// Zero, the default for an unset value.
		/// </summary>
		Unknown = 0x00,
		CheckConstaraint   =0x01,
		DefaultConstaraint =0x02,
		ForeignKey         =0x03,
		PrimaryKey	       =0x04,
		Log				   =0x05,
		StoredProcedure    =0x06,
		ReplicationProcedure=0x07,
		ExtendedProcedure  =0x08,
		ScalarFunction     =0x09,
		InlineFunction     =0x0A,
		TableFunction      =0x0B,
		Rule               =0x0C,
		Trigger            =0x0D,
		TriggerDatabase    =0x0E,
		TriggerServer      =0x0F,
		SystemTable        =0x10,
		UserTable          =0x11,
		View               =0x12,
		Index              =0x13,
		Type               =0x14,
		Statistics         =0x15
	}
}

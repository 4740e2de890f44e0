/*
 * Enumerates the kinds of change a log record can be classed as: row inserts, updates and deletes,
 * then create, drop, alter and other schema operations for each object kind.
 */
namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for ENUM_LogCommandType.
	/// </summary>
	public enum LogCommandType
	{
		/// <summary>
		/// Zero, so a default-initialised value reads as Unknown.
		/// </summary>
		Unknown = 0x00,

		RowInsert = 0x01,
		RowUpdate = 0x02,
		RowDelete = 0x03,

		/// <summary>
		/// Values are explicit and run without gaps up to 0x29, but not every object kind has all
		/// three operations; indexes, for example, have only create and drop.
		/// </summary>
		TableCreate   = 0x04,
		TableDrop     = 0x05,
		TableAlter    = 0x06,
		TableTruncate = 0x07,

		ViewCreate  = 0x08,
		ViewDrop    = 0x09,
		ViewAlter   = 0x0A,

		ProcCreate  = 0x0B,
		ProcDrop    = 0x0C,
		ProcAlter   = 0x0D,

		IndexCreate = 0x0E,
		IndexDrop   = 0x0F,

		FuncCreate  = 0x10,
		FuncDrop    = 0x11,
		FuncAlter   = 0x12,

		TriggerCreate = 0x13,
		TriggerDrop   = 0x14,
		TriggerAlter  = 0x15,

		RuleCreate  = 0x16,
		RuleDrop    = 0x17,

		Rename      = 0x18,

		PrimaryKeyCreate = 0x19,
		PrimaryKeyDrop   = 0x1A,

		ForeignKeyCreate = 0x1B,
		ForeignKeyDrop   = 0x1C,

		DefaultCreate = 0x1D,
		DefaultDrop   = 0x1E,

		DefaultConstraintCreate = 0x1F,
		DefaultConstraintDrop   = 0x20,

		CheckConstraintCreate = 0x21,
		CheckConstraintDrop   = 0x22,

		UddtCreate = 0x23,
		UddtDrop   = 0x24,

		StatisticsCreate = 0x25,
		StatisticsDrop   = 0x26,

		LoginCreate = 0x27,
		LoginDrop   = 0x28,
		LoginAlter  = 0x29,
	}
}

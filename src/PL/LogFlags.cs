namespace Quest.LogReader.SqlServer.PL
{
	// The engine tests the header flag byte of a log record (LogRecord.FlagBits) under several
	// names. In SQL Server 2008 logs every record written inside a transaction (row changes of
	// user and catalog tables included) carries IN_XACT (0x02), while ghost cleanup, PFS,
	// checkpoint and count-delta records carry no flag; LOGFLAGBIT_SYSTEM_DATA and
	// FlagBits.IsMemoryObject name that bit. Every other name stands for a record written while
	// undoing a change (COMPENSATION, 0x01), whose row image is found through the record it
	// compensates.

	/// <summary>
	/// Flags telling that the row image is kept by the compensated record.
	/// </summary>
	public static class LogFlag
	{
		public const FlagBits FLAG_HAS_4_BYTE_XACT_ID = FlagBits.COMPENSATION;
	}

	/// <summary>
	/// Flags used when replaying records on pages and catalog rows.
	/// </summary>
	public static class LogFlagBits
	{
		public const FlagBits ForwardLogOperation = FlagBits.COMPENSATION;
		public const FlagBits LOGFLAGBIT_SYSTEM_DATA = FlagBits.IN_XACT;
	}

	/// <summary>
	/// Flags used when pairing compensation records with their originals.
	/// </summary>
	public static class LogRecordFlags
	{
		public const FlagBits LOG_COMPENSATION = FlagBits.COMPENSATION;
		public const FlagBits FLAG_HAS_2_LSNS = FlagBits.COMPENSATION;
	}

	/// <summary>
	/// Flags used when applying catalog row changes.
	/// </summary>
	public static class RecordFlagBits
	{
		public const FlagBits CompensationHasPostImage = FlagBits.COMPENSATION;
	}

	public partial class LogRecord
	{
		/// <summary>
		/// Flags used when rebuilding row images.
		/// </summary>
		public static class E_LOG_FLAGS
		{
			public const FlagBits BITMAP_CHANGE = FlagBits.COMPENSATION;
		}

		/// <summary>
		/// Flags used when telling DDL statements from other catalog changes.
		/// </summary>
		public static class LogRecordFlagBits
		{
			public const FlagBits LOGFLAG_DDL = FlagBits.COMPENSATION;
		}
	}
}

using System;
namespace Quest.LogReader.SqlServer.PL {
	/// <summary>
	/// Summary description for ENUM_FlagBits.
	/// </summary>
	[Flags()]
	public enum FlagBits : byte {
		/// <summary>
		/// Byte-sized flags that combine with | and are tested with &amp;. Bit 0x80 is unnamed.
		/// </summary>
		None            = 0x00,
		COMPENSATION    = 0x01,  /* Compensation log record                                    */
		IN_XACT         = 0x02,  /* In a user transaction                                      */
		REPLICATE       = 0x04,  /* Should be replicated. Only set for replicated databases    */
		IDENTITY        = 0x08,  /* Session has identity column info                           */
		TRIGGER         = 0x10,  /* Inside a trigger                                           */
		PREV_NONLOG     = 0x20,  /* Prev log operation was a non-logged operation              */
		Ghost           = 0x40,  /* Ghost record housekeeping, not a user change               */
		IsMemoryObject  = IN_XACT,          /* row change made by a transaction                */
		LOGFLAG_ROLLBACK = COMPENSATION     /* written while rolling back                      */
	}
}

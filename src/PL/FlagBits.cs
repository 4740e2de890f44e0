using System;
namespace Quest.LogReader.SqlServer.PL {
	/// <summary>
	/// Summary description for ENUM_FlagBits.
	/// </summary>
	[Flags()]
	public enum FlagBits : byte {
		/// <summary>
		/// Byte-sized flags that combine with | and are tested with &amp;. Bits 0x40 and 0x80 are
		/// unnamed.
		/// </summary>
		COMPENSATION    = 0x01,  /* Compensation log record                                    */
		IN_XACT         = 0x02,  /* In a user transaction                                      */
		REPLICATE       = 0x04,  /* Should be replicated. Only set for replicated databases    */
		IDENTITY        = 0x08,  /* Session has identity column info                           */
		TRIGGER         = 0x10,  /* Inside a trigger                                           */
		PREV_NONLOG     = 0x20   /* Prev log operation was a non-logged operation              */
	}
}

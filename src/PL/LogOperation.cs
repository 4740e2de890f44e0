using System;

namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for ENUM_LogOperation.
	/// </summary>
	public enum LogOperation : byte
	{
		/// <summary>
		/// Byte-sized, with explicit values that are not contiguous; 0x08 has no member. A byte
		/// with no matching member casts to an unnamed value, and Enum.IsDefined returns false for
		/// it.
		/// </summary>
		LOP_NULL                =0x00,   // NULL operation - no op for 0 filled log block fill
		LOP_FORMAT_PAGE			=0x01,
		LOP_INSERT_ROWS			=0x02,
		LOP_DELETE_ROWS			=0x03,
		LOP_MODIFY_ROW          =0x04,
		LOP_MODIFY_HEADER		=0x05,
		LOP_MODIFY_COLUMNS	    =0x06,
		LOP_SET_BITS			=0x07,
		LOP_DELTA_SYSIND		=0x09,
		LOP_SET_FREE_SPACE		=0x0a,
		LOP_DELETE_SPLIT		=0x0b,
		LOP_UNDO_DELETE_SPLIT	=0x0c,
		LOP_EXPUNGE_ROWS	    =0x0d,			// expunge row from a delete queue				
		LOP_CREATE_FILE_70	    =0x0e,			// create a database file		
		LOP_DROP_FILE_70	    =0x0f,			// drop a database file			
		LOP_FILE_HDR_MODIFY	    =0x10,
		LOP_SET_GAM_BITS		=0x11,
		LOP_COUNT_DELTA			=0x12,
		LOP_ROOT_CHANGE			=0x13,
		/// <summary>
		/// Divides the range: values up to 0x7f are page operations, and 0x80 and above are not.
		/// </summary>
		LOP_MAX_PAGE_OP         =0x7f,		    // highest page operation with a real page id (non-page ops below)

		LOP_BEGIN_XACT			=0x80,
		LOP_COMMIT_XACT			=0x81,
		LOP_ABORT_XACT			=0x82,
		LOP_PREP_XACT			=0x83,
		LOP_MARK_SAVEPOINT		=0x84,
		LOP_FORGET_XACT			=0x85,
		LOP_CREATE_FILE		    =0x86,			// create a database file		
		LOP_DROP_FILE		    =0x87,			// drop a database file		
		LOP_MARK_DDL			=0x88,
		LOP_HOBT_DDL			=0x89,
		LOP_IDENT_NEWVAL		=0x8a,			// identity value - new value attached		
		LOP_IDENT_SENTVAL		=0x8b,			// identity value - used value attached		
		LOP_HOBT_DELTA	        =0x8c,          // per hobt count delta
		LOP_LOCK_XACT	        =0x8d,          // lock info for a prepared transaction	

		/// <summary>
		/// 0x97 and the spans 0x8e–0x95, 0x9c–0x9f, 0xa3–0xa9, 0xb1–0xc7 and 0xd0–0xd2 have no
		/// member.
		/// </summary>
		LOP_BEGIN_CKPT			=0x96,
		LOP_XACT_CKPT			=0x98, 			// individual transaction info at checkpoint time	
		LOP_END_CKPT			=0x99,
		LOP_BUF_WRITE		    =0x9a,          // buffer has been written	
		LOP_IDENTITY_TYPE	    =0x9b,          // "there is identity present" marker log rec'd at first insert into new session's identity temp table	
		LOP_BEGIN_RECOVERY		=0xa0,
		LOP_END_RECOVERY		=0xa1,
		LOP_NONLOGGED_OP	    =0xa2,          // filler - put into the log to direct compensating log recs 	
		LOP_SORT_BEGIN	        =0xaa,          // Sort lifetime	
		LOP_SORT_END		    =0xab,          // Sort lifetime	
		LOP_SORT_EXTENT			=0xac,          // Sort extent
		LOP_CREATE_INDEX		=0xad,          // create index
		LOP_DROP_INDEX			=0xae,          // drop index
		LOP_SORT_MEMORY	        =0xaf,          // Memory Sort
		LOP_CREATE_ALLOCCHAIN	=0xb0,
		LOP_REPL_COMMAND		=0xc8,
		LOP_BEGIN_UPDATE		=0xc9,
		LOP_END_UPDATE			=0xca,
		LOP_TEXT_POINTER		=0xcb, 
		LOP_TEXT_INFO_BEGIN		=0xcc, 
		LOP_TEXT_INFO_END		=0xcd,
		LOP_REPL_NOOP			=0xce,
		LOP_TEXT_VALUE			=0xcf,
		LOP_SHRINK_NOOP			=0xd3   //shrink a db
	}
}

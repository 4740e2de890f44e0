namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Summary description for ENUM_LogContext.
	/// </summary>
	public enum LogContext : byte
	{
		/// <summary>
		/// Byte-sized with explicit values. LCX_7 only names the unused 0x07 slot so the sequence
		/// has no hole. Each value must fit in a byte.
		/// </summary>
		LCX_NULL                =0x00,     
		LCX_HEAP                =0x01,
		LCX_CLUSTERED           =0x02,
		LCX_INDEX_LEAF          =0x03,
		LCX_INDEX_INTERIOR      =0x04,
		LCX_TEXT_MIX            =0x05,
		LCX_TEXT_TREE           =0x06,
		LCX_7                   =0x07,      // not yet assigned
		LCX_GAM                 =0x08,
		LCX_SGAM                =0x09,
		LCX_IAM                 =0x0a ,
		LCX_PFS                 =0x0b,
		LCX_IDENTITY_VALUE      =0x0c,
		LCX_OBJECT_ID           =0x0d,
		LCX_NONSYS_SPLIT        =0x0e,
		LCX_CLUSTERED_BULK      =0x0f,
		LCX_INDEX_LEAF_BULK     =0x10,
		LCX_FILE_HEADER         =0x11,
		LCX_SCHEMA_VERSION      =0x12,
		LCX_MARK_AS_GHOST       =0x13,     //ghost bookmark v/s columns may have been deleted
		LCX_BOOT_PAGE           =0x14,
		LCX_SYSCONFIG_PAGE      =0x15,
		LCX_SORT_MIX            =0x16,     //sorts can have a variety of pages
		LCX_BOOT_PAGE_CKPT      =0x17,     //Boot Page during periodic async checkpoint
		LCX_DIFF_MAP            =0x18,
		LCX_ML_MAP              =0x19,   //minimally logged                        
		LCX_REMOVE_VERSION_INFO =0x1A   //remove persistent version store        
	}
}

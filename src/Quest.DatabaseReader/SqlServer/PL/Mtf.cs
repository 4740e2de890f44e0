using System;
using System.Runtime.InteropServices;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// Kind of a backup file as the load wizard and the log reader tell them apart.
	/// </summary>
	public enum BackupType
	{
		None,
		NonBackup = None,
		/// <summary>
		/// A native backup in Microsoft Tape Format.
		/// </summary>
		SQLSERVER,
		/// <summary>
		/// The maker's own compressed or encrypted format (see SlsStream).
		/// </summary>
		LITESPEED,
		/// <summary>
		/// A backup compressed by SQL Server itself; its pages cannot be read.
		/// </summary>
		NativeCompressed
	}

	/// <summary>
	/// Backup types of a backup set's configuration record, numbered as RESTORE HEADERONLY
	/// numbers them.
	/// </summary>
	public static class SQL_BACKUP_TYPE
	{
		public const int BACKUP_DATABASE = 1;
		public const int Full = BACKUP_DATABASE;
		public const int Differential = 5;
	}

	/// <summary>
	/// Ids of the descriptor blocks (DBLK) of a backup: the 4 ASCII characters read as a
	/// little-endian number.
	/// </summary>
	public static class BlockHdrType
	{
		public const uint BLOCK_HDR_MAGIC_TAPE = 0x45504154;
		public const uint BLOCK_HDR_MAGIC_SSET = 0x54455353;
		public const uint BLOCK_HDR_MAGIC_VOLB = 0x424C4F56;
		public const uint BLOCK_HDR_MAGIC_SFMB = 0x424D4653;
		public const uint BLOCK_HDR_MAGIC_ESET = 0x54455345;
		public const uint BLOCK_HDR_MAGIC_EOTM = 0x4D544F45;
		/// <summary>
		/// SQL Server's configuration block; its MQCI stream holds SQL_HEADER records.
		/// </summary>
		public const uint BLOCK_HDR_MAGIC_MSCI = 0x4943534D;
		/// <summary>
		/// SQL Server's data block; its MQDA stream holds the pages of the data files.
		/// </summary>
		public const uint BLOCK_HDR_MAGIC_MSDA = 0x4144534D;
		/// <summary>
		/// SQL Server's log block: one virtual log file, its MQTL stream holds the log blocks.
		/// </summary>
		public const uint BLOCK_HDR_MAGIC_MSTL = 0x4C54534D;
		public const uint BLOCK_HDR_MAGIC_MSLS = 0x534C534D;
	}

	/// <summary>
	/// Sizes the TAPE block of the file being read gives (set by the log reader).
	/// </summary>
	public static class MediaInfo
	{
		/// <summary>
		/// Bytes of a soft filemark block (SFMB).
		/// </summary>
		public static int SFMB_Size { get; set; }

		/// <summary>
		/// Format logical block size.
		/// </summary>
		public static int Format_Size { get; set; }
	}

	/// <summary>
	/// Place of a string or other variable part of a block: size and offset from the block start.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct MTF_TAPE_ADDRESS
	{
		private ushort m_size;
		private ushort m_offset;

		public int Size { get { return m_size; } }
		public int Offset { get { return m_offset; } }
	}

	/// <summary>
	/// The MTF common block header without its leading 4-byte block id (which the readers take
	/// first): attributes at 0, offset to the first stream (from the block start) at 4, OS id,
	/// displayable size, format logical address, control block id, OS data, string type (1 ASCII,
	/// 2 UTF-16) at 44, checksum.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 48)]
	public struct MTF_DB_HDR
	{
		[FieldOffset(4)] private ushort m_offsetToFirstEvent;
		[FieldOffset(44)] private byte m_stringType;

		public int OffsetToFirstEvent { get { return m_offsetToFirstEvent; } }
		public byte StringType { get { return m_stringType; } }
	}

	/// <summary>
	/// The TAPE block (media header) after its block id: the common header, media family id,
	/// TAPE attributes (4: a RAID stream follows), media sequence number, password algorithm,
	/// soft filemark block size (in 512-byte units), catalog type, names, format logical block
	/// size, vendor id, date and MTF version.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 90)]
	public class MTF_TAPE_DBLK
	{
		[FieldOffset(0)] private MTF_DB_HDR m_header;
		[FieldOffset(52)] private int m_attributes;
		[FieldOffset(60)] private ushort m_softFilemarkBlockSize;
		[FieldOffset(80)] private ushort m_formatLogicalBlockSize;

		public MTF_DB_HDR Header { get { return m_header; } }
		public int Attributes { get { return m_attributes; } }
		public int SoftFilemarkBlockSize { get { return m_softFilemarkBlockSize; } }
		public int FormatLogicalBlockSize { get { return m_formatLogicalBlockSize; } }
	}

	/// <summary>
	/// SQL Server's configuration block (MSCI) after its block id.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class MTF_MSCI_DBLK
	{
		private MTF_DB_HDR m_header;

		public MTF_DB_HDR Header { get { return m_header; } }
	}

	/// <summary>
	/// SQL Server's log block (MSTL) after its block id: the common header, the I/O size of the
	/// log stream, the range of the file it copies, the log file id and the place of the
	/// virtual log file header (MSTL_LOG_HEADER_80) in the block.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 80)]
	public class MTF_MSTL_DBLK
	{
		[FieldOffset(0)] private MTF_DB_HDR m_header;
		[FieldOffset(52)] private int m_ioSize;
		[FieldOffset(72)] private int m_fileNumber;
		[FieldOffset(76)] private MTF_TAPE_ADDRESS m_logHeader;

		public MTF_DB_HDR Header { get { return m_header; } }
		public int IO_Size { get { return m_ioSize; } }
		public int FileNumber { get { return m_fileNumber; } }
		public MTF_TAPE_ADDRESS LogHeader { get { return m_logHeader; } }
	}

	/// <summary>
	/// The header of the virtual log file an MSTL block holds.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class MSTL_LOG_HEADER_80
	{
		private uint m_sequenceNumber;
		private long m_fileSize;
		private long m_startOffset;
		private ushort m_status;
		private byte m_parity;
		private byte m_reserved;
		private SQL_LSN m_creationLsn;

		/// <summary>
		/// Sequence number of the virtual log file (0 when unused).
		/// </summary>
		public uint SequenceNumber { get { return m_sequenceNumber; } }
		public long FileSize { get { return m_fileSize; } }
		public long StartOffset { get { return m_startOffset; } }
		/// <summary>
		/// Parity bits (0x40 or 0x80) of the log blocks of this pass.
		/// </summary>
		public byte Parity { get { return m_parity; } }
		public SQL_LSN CreationLsn { get { return m_creationLsn; } }
	}

	/// <summary>
	/// An MTF stream header after its 4-byte stream id: file system attributes, media format
	/// attributes, length of the data that follows (the next stream starts at the next 4-byte
	/// boundary), encryption and compression algorithms, checksum.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 18)]
	public class MTF_STREAM_HDR
	{
		/// <summary>
		/// SQL Server's media format bit: the data starts with 2 bytes that are not part of it.
		/// </summary>
		internal const int STREAM_PREFIXED = 0x100;

		[FieldOffset(2)] private ushort m_mediaFormatAttributes;
		[FieldOffset(4)] private long m_length;

		internal int MediaFormatAttributes { get { return m_mediaFormatAttributes; } }

		/// <summary>
		/// The low 32 bits of the data length, as the log reader adds it to positions and
		/// compares it with unsigned counts.
		/// </summary>
		public uint Length { get { return (uint)m_length; } }

		internal long FullLength { get { return m_length; } }
	}

	/// <summary>
	/// Header of a record of SQL Server's configuration stream (MQCI): its type ("SCIN" the
	/// backup set, "SFIN" a database file...) and its size, this header included.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class SQL_HEADER
	{
		public const int SCIN = 0x4E494353;

		private int m_type;
		private uint m_size;

		public int Type { get { return m_type; } }
		public uint Size { get { return m_size; } }
	}

	/// <summary>
	/// The backup set record (SCIN) after its SQL_HEADER. Its fields follow the order of
	/// RESTORE HEADERONLY: backup type, server version, first, last, checkpoint and database
	/// backup LSN, dates, ..., collation, family GUID.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 0xE8)]
	public class SQL_CONFIG_INFO
	{
		[FieldOffset(0x08)] private int m_backupType;
		[FieldOffset(0x10)] private ushort m_build;
		[FieldOffset(0x12)] private byte m_minor;
		[FieldOffset(0x13)] private byte m_major;
		[FieldOffset(0x18)] private SQL_LSN m_firstLsn;
		[FieldOffset(0x22)] private SQL_LSN m_lastLsn;
		[FieldOffset(0xD8)] private Guid m_familyGuid;

		/// <summary>
		/// One of SQL_BACKUP_TYPE (2 for a log backup).
		/// </summary>
		public int BackupType { get { return m_backupType; } }

		/// <summary>
		/// Version of the server that wrote the backup, e.g. 10.50.1600.
		/// </summary>
		public Version ServerVersion { get { return new Version(m_major, m_minor, m_build); } }

		public SQL_LSN FirstLsn { get { return m_firstLsn; } }
		public SQL_LSN LastLsn { get { return m_lastLsn; } }

		/// <summary>
		/// The database family the backup belongs to (the boot page's family GUID); never null.
		/// </summary>
		public Guid? DatabaseFamilyID { get { return m_familyGuid; } }
	}

	/// <summary>
	/// A database file record (SFIN) after its SQL_HEADER; names are addressed from the start of
	/// the record (its SQL_HEADER included).
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 0x5E)]
	public class SQL_FILE_INFO
	{
		[FieldOffset(0x00)] private int m_flags;
		[FieldOffset(0x0C)] private int m_fileNumber;
		[FieldOffset(0x14)] private int m_fileType;
		[FieldOffset(0x20)] private long m_fileSize;
		[FieldOffset(0x28)] private MTF_TAPE_ADDRESS m_logicalName;
		[FieldOffset(0x2C)] private MTF_TAPE_ADDRESS m_physicalName;
		[FieldOffset(0x4E)] private long m_maximumSize;
		[FieldOffset(0x56)] private long m_growthIncrement;

		/// <summary>
		/// 0x8: the growth is in percent.
		/// </summary>
		public int Flags { get { return m_flags; } }
		public int FileNumber { get { return m_fileNumber; } }
		/// <summary>
		/// 1 data file, 2 log file.
		/// </summary>
		public int FileType { get { return m_fileType; } }
		public long FileSize { get { return m_fileSize; } }
		public MTF_TAPE_ADDRESS LogicalName { get { return m_logicalName; } }
		public MTF_TAPE_ADDRESS PhysicalName { get { return m_physicalName; } }
		/// <summary>
		/// Bytes.
		/// </summary>
		public long MaximumSize { get { return m_maximumSize; } }
		/// <summary>
		/// Bytes, or percent (see Flags).
		/// </summary>
		public long GrowthIncrement { get { return m_growthIncrement; } }
	}
}

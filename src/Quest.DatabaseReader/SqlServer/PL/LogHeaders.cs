using System;
using System.Runtime.InteropServices;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// Header of a virtual log file (at its start offset in the log file).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class LOG_FILE_HEADER
	{
		private byte m_type;
		private byte m_parity;
		private ushort m_reserved;
		private uint m_fileSeqNo;
		private uint m_reserved2;
		private uint m_status;
		private long m_fileSize;
		private long m_startOffset;

		/// <summary>
		/// Parity bits (0x40 or 0x80) the log blocks of this pass over the file carry.
		/// </summary>
		public int Parity { get { return m_parity; } }

		public uint FileSeqNo { get { return m_fileSeqNo; } }

		/// <summary>
		/// Size of the virtual log file in bytes, this header included.
		/// </summary>
		public long FileSize { get { return m_fileSize; } }

		/// <summary>
		/// Offset of the virtual log file in the log file.
		/// </summary>
		public long StartOffset { get { return m_startOffset; } }
	}

	/// <summary>
	/// Header of a log block (a multiple of 512-byte sectors). The first byte of each sector
	/// holds the parity flags; the bytes it replaced are kept at the end of the block.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class LOG_BLOCK_HEADER
	{
		private byte m_flags;
		private byte m_reserved;
		private ushort m_noOfRecords;
		private ushort m_offsetSlotArray;
		private ushort m_totalSize;
		private ushort m_reserved2;
		private ushort m_prevBlockSize;
		private SQL_LSN m_startLsn;
		private int m_serverVersion;

		/// <summary>
		/// Sector flags: 0x40 or 0x80 parity, 0x10 for the first sector of a block.
		/// </summary>
		public int Parity { get { return m_flags; } }

		public int NoOfRecords { get { return m_noOfRecords; } }

		/// <summary>
		/// End of the slot array, which grows backwards from here with one offset per record.
		/// </summary>
		public int OffsetSlotArray { get { return m_offsetSlotArray; } }

		public int TotalSize { get { return m_totalSize; } }

		public SQL_LSN StartLsn { get { return m_startLsn; } }

		/// <summary>
		/// Not on disk: set by the reader from the restored first bytes of the block.
		/// </summary>
		public int ServerVersion
		{
			get { return m_serverVersion; }
			set { m_serverVersion = value; }
		}
	}

	/// <summary>
	/// The start of a log record written by SQL Server 2000: the operation at offset 14.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class LOG_RECORD_HEADER
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
		private byte[] m_prefix;
		private byte m_operation;

		public int Operation { get { return m_operation; } }
	}

	/// <summary>
	/// The start of a log record written by SQL Server 2005 and later: the operation at offset 22.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class LOG_RECORD_HEADER_v9
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
		private byte[] m_prefix;
		private byte m_operation;

		public int Operation { get { return m_operation; } }
	}

	/// <summary>
	/// Flag bits of a log record header read beside the named ones: 0x80 marks a record a
	/// backup leaves out because it was undone.
	/// </summary>
	[Flags]
	public enum NTFlags : byte
	{
		None = 0,
		BackupIgnoreRecord = 0x80
	}
}

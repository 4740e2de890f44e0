using System;
using System.Runtime.InteropServices;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// Page types of the 96-byte page header (m_type).
	/// </summary>
	public enum PageType : byte
	{
		DATA = 1,
		PAGE_DATA = DATA,
		INDEX = 2,
		TEXT_MIX = 3,
		TEXT_TREE = 4,
		SORT = 7,
		GAM_PAGE = 8,
		SGAM_PAGE = 9,
		IAM_PAGE = 10,
		PFS_PAGE = 11,
		BOOT_PAGE = 13,
		FILE_HEADER = 15,
		DIFF_MAP = 16,
		ML_MAP = 17
	}

	/// <summary>
	/// Record type in bits 1-3 of a row's first status byte.
	/// </summary>
	public enum RecordType
	{
		PRIMARY_RECORD = 0,
		FORWARDED_RECORD = 1,
		FORWARDING_STUB = 2,
		INDEX_RECORD = 3,
		BLOB_FRAGMENT = 4,
		GHOST_INDEX_RECORD = 5,
		GHOST_DATA_RECORD = 6,
		GHOST_VERSION_RECORD = 7
	}

	/// <summary>
	/// The 96-byte header at the start of every 8 KB page.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class PAGE_HEADER
	{
		private byte m_headerVersion;
		private byte m_type;
		private byte m_typeFlagBits;
		private byte m_level;
		private ushort m_flagBits;
		private ushort m_indexId;
		private PAGE_ID m_prevPage;
		private ushort m_pminlen;
		private PAGE_ID m_nextPage;
		private ushort m_slotCnt;
		private int m_objId;
		private ushort m_freeCnt;
		private ushort m_freeData;
		private PAGE_ID m_pageId;
		private ushort m_reservedCnt;
		private SQL_LSN m_lsn;
		private ushort m_xactReserved;
		private uint m_xdesIdLow;
		private ushort m_xdesIdHigh;
		private ushort m_ghostRecCnt;
		private int m_tornBits;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		private byte[] m_reserved = new byte[32];

		public PageType Type
		{
			get { return (PageType)m_type; }
		}

		/// <summary>
		/// Up to version 8 the object id of the page's owner; later the middle part of the allocation unit id.
		/// </summary>
		public int ObjectID
		{
			get { return m_objId; }
		}

		/// <summary>
		/// Allocation unit id (versions 9 and later) as composed from m_indexId and m_objId.
		/// </summary>
		public long AllocUnitID
		{
			get { return ((long)m_indexId << 48) | ((long)(uint)m_objId << 16); }
		}

		public PAGE_ID PageID
		{
			get { return m_pageId; }
		}

		public PAGE_ID PrevPageID
		{
			get { return m_prevPage; }
		}

		public PAGE_ID NextPageID
		{
			get { return m_nextPage; }
		}

		public int SlotCount
		{
			get { return m_slotCnt; }
		}

		public int FreeData
		{
			get { return m_freeData; }
		}

		public SQL_LSN Lsn
		{
			get { return m_lsn; }
		}
	}

	/// <summary>
	/// An 8 KB page read from a data file, a backup or a server: the header and the rows found
	/// through the slot array at the page end.
	/// </summary>
	public class Page
	{
		public const int Size = 8192;
		public const int HeaderSize = 96;

		private byte[] m_data;
		private PAGE_HEADER m_header;

		protected Page()
		{
		}

		public Page(byte[] pageData)
		{
			m_data = pageData;
			m_header = (PAGE_HEADER)DataReader.ReadStruct(pageData, 0, typeof(PAGE_HEADER));
		}

		public virtual byte[] Data
		{
			get { return m_data; }
		}

		public virtual PAGE_HEADER Header
		{
			get { return m_header; }
		}

		/// <summary>
		/// The row of a slot as a view into the page buffer, or null for an empty or missing slot.
		/// </summary>
		public virtual PageRow GetRow(int slotId)
		{
			if (slotId < 0 || slotId >= m_header.SlotCount)
				return null;
			int offset = DataReader.ReadInt16(m_data, Size - 2 * (slotId + 1));
			if (offset < HeaderSize || offset >= Size)
				return null;
			return new PageRow(m_data, offset, rowLength(offset));
		}

		/// <summary>
		/// The row of a slot copied to its own buffer.
		/// </summary>
		public virtual PageRow ExtractRow(int slotId)
		{
			PageRow row = GetRow(slotId);
			if (row == null)
				return null;
			byte[] data = row.GetRecordData();
			return new PageRow(data, 0, data.Length);
		}

		/// <summary>
		/// Length from the record's own structure; for index rows, whose fixed part length comes
		/// from the header, and for anything unreadable the distance to the next row is used.
		/// </summary>
		private int rowLength(int offset)
		{
			int length = PageRow.GetLength(m_data, offset, Size - offset);
			if (length > 0)
				return length;
			int next = m_header.FreeData > offset ? m_header.FreeData : Size;
			for (int i = 0; i < m_header.SlotCount; i++)
			{
				int other = DataReader.ReadInt16(m_data, Size - 2 * (i + 1));
				if (other > offset && other < next)
					next = other;
			}
			return next - offset;
		}
	}

	/// <summary>
	/// One record: a view of Length bytes at Offset in Data.
	/// </summary>
	public class PageRow
	{
		/// <summary>
		/// Status byte A bits.
		/// </summary>
		public const byte HasNullBitmap = 0x10;
		public const byte HasVariableColumns = 0x20;
		public const byte HasVersionInfo = 0x40;

		private byte[] m_data;
		private int m_offset;
		private int m_length;

		public PageRow(byte[] data, int offset, int length)
		{
			m_data = data;
			m_offset = offset;
			m_length = length;
		}

		protected PageRow(PageRow row)
			: this(row.m_data, row.m_offset, row.m_length)
		{
		}

		public byte[] Data
		{
			get { return m_data; }
		}

		public int Offset
		{
			get { return m_offset; }
		}

		public int Length
		{
			get { return m_length; }
		}

		public RecordType RowType
		{
			get { return (RecordType)((m_data[m_offset] >> 1) & 7); }
		}

		/// <summary>
		/// End of the fixed-length part of a data record, where the null bitmap starts.
		/// </summary>
		public int NullOffset
		{
			get { return DataReader.ReadInt16(m_data, m_offset + 2); }
		}

		public byte[] GetRecordData()
		{
			return DataReader.ExtractBytes(m_data, m_offset, m_length);
		}

		/// <summary>
		/// Length of a record from its own structure, or 0 where the structure does not tell it
		/// (index records). Never more than max.
		/// </summary>
		internal static int GetLength(byte[] data, int offset, int max)
		{
			byte status = data[offset];
			int length;
			switch ((RecordType)((status >> 1) & 7))
			{
				case RecordType.FORWARDING_STUB:
					length = 9;
					break;
				case RecordType.BLOB_FRAGMENT:
					length = DataReader.ReadInt16(data, offset + 2);
					break;
				case RecordType.PRIMARY_RECORD:
				case RecordType.FORWARDED_RECORD:
				case RecordType.GHOST_DATA_RECORD:
					length = DataReader.ReadInt16(data, offset + 2);
					if (length < 4 || length > max)
						return 0;
					if ((status & HasNullBitmap) != 0)
						length += 2 + (DataReader.ReadInt16(data, offset + length) + 7) / 8;
					if ((status & HasVariableColumns) != 0 && length + 2 <= max)
					{
						int count = DataReader.ReadInt16(data, offset + length);
						int end = length + 2 + 2 * count;
						if (count > 0 && length + 2 * count + 2 <= max)
							end = DataReader.ReadInt16(data, offset + length + 2 * count) & 0x7FFF;
						length = end;
					}
					if ((status & HasVersionInfo) != 0)
						length += 14;
					break;
				default:
					return 0;
			}
			return length > 0 && length <= max ? length : 0;
		}
	}
}

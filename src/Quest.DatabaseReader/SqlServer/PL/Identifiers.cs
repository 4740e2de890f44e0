using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// A log sequence number as SQL Server stores it (10 bytes): virtual log file sequence number,
	/// log block offset in 512-byte sectors, slot in the block.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SQL_LSN
	{
		private uint m_fileId;
		private uint m_blockOffset;
		private ushort m_slotId;

		public SQL_LSN(uint fileId, uint blockOffset, ushort slotId)
		{
			m_fileId = fileId;
			m_blockOffset = blockOffset;
			m_slotId = slotId;
		}

		/// <summary>
		/// Sequence number of the virtual log file.
		/// </summary>
		public uint FileId
		{
			get { return m_fileId; }
		}

		public uint BlockOffset
		{
			get { return m_blockOffset; }
		}

		public ushort SlotId
		{
			get { return m_slotId; }
		}

		private static int compare(SQL_LSN a, SQL_LSN b)
		{
			int result = a.m_fileId.CompareTo(b.m_fileId);
			if (result == 0)
				result = a.m_blockOffset.CompareTo(b.m_blockOffset);
			if (result == 0)
				result = a.m_slotId.CompareTo(b.m_slotId);
			return result;
		}

		public static bool operator <(SQL_LSN a, SQL_LSN b) { return compare(a, b) < 0; }
		public static bool operator >(SQL_LSN a, SQL_LSN b) { return compare(a, b) > 0; }
		public static bool operator <=(SQL_LSN a, SQL_LSN b) { return compare(a, b) <= 0; }
		public static bool operator >=(SQL_LSN a, SQL_LSN b) { return compare(a, b) >= 0; }
		public static bool operator ==(SQL_LSN a, SQL_LSN b) { return compare(a, b) == 0; }
		public static bool operator !=(SQL_LSN a, SQL_LSN b) { return compare(a, b) != 0; }

		public override bool Equals(object obj)
		{
			return obj is SQL_LSN && compare(this, (SQL_LSN)obj) == 0;
		}

		public override int GetHashCode()
		{
			return (int)(m_fileId * 397 ^ m_blockOffset * 31 ^ m_slotId);
		}

		public override string ToString()
		{
			return String.Format("{0:x8}:{1:x8}:{2:x4}", m_fileId, m_blockOffset, m_slotId);
		}
	}

	/// <summary>
	/// Page address as stored in page headers and pointers (6 bytes): page number, then file id.
	/// Ordered by file, then page.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct PAGE_ID : IComparable<PAGE_ID>
	{
		private int m_pageNo;
		private short m_fileId;

		public PAGE_ID(int pageNo, short fileId)
		{
			m_pageNo = pageNo;
			m_fileId = fileId;
		}

		public int PageNo
		{
			get { return m_pageNo; }
		}

		public short FileID
		{
			get { return m_fileId; }
		}

		/// <summary>
		/// (0:0) stands for "no page", as in an unused next/previous page pointer.
		/// </summary>
		public bool IsEmpty
		{
			get { return m_pageNo == 0 && m_fileId == 0; }
		}

		public int CompareTo(PAGE_ID other)
		{
			int result = m_fileId.CompareTo(other.m_fileId);
			return result != 0 ? result : m_pageNo.CompareTo(other.m_pageNo);
		}

		public static bool operator ==(PAGE_ID a, PAGE_ID b)
		{
			return a.m_pageNo == b.m_pageNo && a.m_fileId == b.m_fileId;
		}

		public static bool operator !=(PAGE_ID a, PAGE_ID b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is PAGE_ID && this == (PAGE_ID)obj;
		}

		public override int GetHashCode()
		{
			return m_pageNo ^ (m_fileId << 24);
		}

		/// <summary>
		/// Same form as the Page ID column of fn_dblog, e.g. "0001:0000009a".
		/// </summary>
		public override string ToString()
		{
			return String.Format("{0:x4}:{1:x8}", m_fileId, m_pageNo);
		}
	}

	/// <summary>
	/// Address of a row: page and slot. A value type: copies are changed independently.
	/// </summary>
	public struct RECORD_ID
	{
		private PAGE_ID m_pageId;
		private short m_slotId;

		public RECORD_ID(PAGE_ID pageID, short slotID)
		{
			m_pageId = pageID;
			m_slotId = slotID;
		}

		public PAGE_ID PageID
		{
			get { return m_pageId; }
			set { m_pageId = value; }
		}

		public short SlotID
		{
			get { return m_slotId; }
			set { m_slotId = value; }
		}

		public override string ToString()
		{
			return m_pageId.ToString() + ":" + m_slotId.ToString("x4");
		}
	}

	/// <summary>
	/// Transaction id of a log record (6 bytes: low 4 bytes, then high 2 bytes), written as
	/// "0000:000002c0" like fn_dblog does.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class SQLXDES : IComparable<SQLXDES>
	{
		private uint m_low;
		private ushort m_high;

		public SQLXDES()
		{
		}

		public SQLXDES(BinaryReader reader)
		{
			m_low = reader.ReadUInt32();
			m_high = reader.ReadUInt16();
		}

		public bool IsEmpty
		{
			get { return m_low == 0 && m_high == 0; }
		}

		public void Serialize(BinaryWriter writer)
		{
			writer.Write(m_low);
			writer.Write(m_high);
		}

		public int CompareTo(SQLXDES other)
		{
			if ((object)other == null)
				return 1;
			int result = m_high.CompareTo(other.m_high);
			return result != 0 ? result : m_low.CompareTo(other.m_low);
		}

		public static bool operator ==(SQLXDES a, SQLXDES b)
		{
			if ((object)a == null)
				return (object)b == null;
			return a.CompareTo(b) == 0;
		}

		public static bool operator !=(SQLXDES a, SQLXDES b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return this == obj as SQLXDES;
		}

		public override int GetHashCode()
		{
			return (int)m_low ^ (m_high << 16);
		}

		public override string ToString()
		{
			return String.Format("{0:x4}:{1:x8}", m_high, m_low);
		}
	}
}

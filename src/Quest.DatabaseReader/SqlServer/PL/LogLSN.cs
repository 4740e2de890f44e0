using System;
using System.Globalization;
using System.IO;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Memory;

namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Position of a log record: virtual log file sequence, block offset (in 512-byte sectors) and
	/// slot in the block. Stored on disk as 10 bytes in that order; written as "0000001a:0000004f:0002".
	/// </summary>
	public class LogLSN : IComparable<LogLSN>
	{
		private uint m_fileSeq;
		private uint m_blockOffset;
		private ushort m_slot;

		public static readonly LogLSN MinValue = new LogLSN(0, 0, 0);
		public static readonly LogLSN MaxValue = new LogLSN(uint.MaxValue, uint.MaxValue, ushort.MaxValue);

		/// <summary>
		/// Required by the paged collections (key type with a default constructor); equals MinValue.
		/// </summary>
		public LogLSN()
		{
		}

		public LogLSN(uint fileSeq, uint blockOffset, ushort slot)
		{
			m_fileSeq = fileSeq;
			m_blockOffset = blockOffset;
			m_slot = slot;
		}

		public LogLSN(byte[] data)
			: this(data, 0)
		{
		}

		public LogLSN(byte[] data, int offset)
			: this(BitConverter.ToUInt32(data, offset), BitConverter.ToUInt32(data, offset + 4), BitConverter.ToUInt16(data, offset + 8))
		{
		}

		public LogLSN(MemoryLink data, int offset)
			: this(data.Data, data.Offset + offset)
		{
		}

		public LogLSN(BinaryReader reader)
			: this(reader.ReadUInt32(), reader.ReadUInt32(), reader.ReadUInt16())
		{
		}

		public LogLSN(SQL_LSN lsn)
			: this(lsn.FileId, lsn.BlockOffset, lsn.SlotId)
		{
		}

		/// <summary>
		/// Parses the three hexadecimal parts of the string form, as fn_dblog shows them.
		/// </summary>
		public LogLSN(string lsn)
		{
			string[] parts = lsn.Trim().Split(':');
			if (parts.Length != 3)
				throw new FormatException("Invalid LSN: " + lsn);
			m_fileSeq = uint.Parse(parts[0], NumberStyles.HexNumber);
			m_blockOffset = uint.Parse(parts[1], NumberStyles.HexNumber);
			m_slot = ushort.Parse(parts[2], NumberStyles.HexNumber);
		}

		public SQL_LSN ToSqlLsn()
		{
			return new SQL_LSN(m_fileSeq, m_blockOffset, m_slot);
		}

		/// <summary>
		/// The next slot of the same block; records of a block get consecutive slots.
		/// </summary>
		public LogLSN NextRecord()
		{
			if (m_slot < ushort.MaxValue)
				return new LogLSN(m_fileSeq, m_blockOffset, (ushort)(m_slot + 1));
			if (m_blockOffset < uint.MaxValue)
				return new LogLSN(m_fileSeq, m_blockOffset + 1, 0);
			return new LogLSN(m_fileSeq + 1, 0, 0);
		}

		/// <summary>
		/// The greatest position below this one, so a range ending there meets one starting here.
		/// </summary>
		public LogLSN PrevRecord()
		{
			if (m_slot > 0)
				return new LogLSN(m_fileSeq, m_blockOffset, (ushort)(m_slot - 1));
			if (m_blockOffset > 0)
				return new LogLSN(m_fileSeq, m_blockOffset - 1, ushort.MaxValue);
			return new LogLSN(m_fileSeq - 1, uint.MaxValue, ushort.MaxValue);
		}

		public void serialize(BinaryWriter writer)
		{
			writer.Write(m_fileSeq);
			writer.Write(m_blockOffset);
			writer.Write(m_slot);
		}

		public int CompareTo(LogLSN other)
		{
			if ((object)other == null)
				return 1;
			int result = m_fileSeq.CompareTo(other.m_fileSeq);
			if (result == 0)
				result = m_blockOffset.CompareTo(other.m_blockOffset);
			if (result == 0)
				result = m_slot.CompareTo(other.m_slot);
			return result;
		}

		public override bool Equals(object obj)
		{
			LogLSN other = obj as LogLSN;
			return (object)other != null && CompareTo(other) == 0;
		}

		public override int GetHashCode()
		{
			return (int)(m_fileSeq * 397 ^ m_blockOffset * 31 ^ m_slot);
		}

		public override string ToString()
		{
			return String.Format("{0:x8}:{1:x8}:{2:x4}", m_fileSeq, m_blockOffset, m_slot);
		}

		private static int compare(LogLSN a, LogLSN b)
		{
			if ((object)a == null)
				return (object)b == null ? 0 : -1;
			return a.CompareTo(b);
		}

		public static bool operator ==(LogLSN a, LogLSN b)
		{
			return compare(a, b) == 0;
		}

		public static bool operator !=(LogLSN a, LogLSN b)
		{
			return compare(a, b) != 0;
		}

		public static bool operator <(LogLSN a, LogLSN b)
		{
			return compare(a, b) < 0;
		}

		public static bool operator >(LogLSN a, LogLSN b)
		{
			return compare(a, b) > 0;
		}

		public static bool operator <=(LogLSN a, LogLSN b)
		{
			return compare(a, b) <= 0;
		}

		public static bool operator >=(LogLSN a, LogLSN b)
		{
			return compare(a, b) >= 0;
		}
	}
}

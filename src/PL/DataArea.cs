/*
 * A value type describing a byte range by start offset and length, with tests for whether other
 * ranges cover or overlap it.
 */
namespace Quest.LogReader.SqlServer.PL
{
	public struct DataArea
	{
		private static DataArea m_empty = new DataArea(0, 0);
		
		private int m_offset;
		private int m_length;

		public DataArea(int offset, int length)
		{
			m_offset = offset;
			m_length = length;
		}

		public int Offset
		{
			get
			{
				return m_offset;
			}
		}

		public int Length
		{
			get
			{
				return m_length;
			}
		}

		public static DataArea Empty
		{
			get
			{
				return m_empty;
			}
		}

		/// <summary>
		/// Only (0,0) counts as empty; a zero-length area at a nonzero offset does not.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return (m_length == 0) && (m_offset == 0);
			}
		}

		/// <summary>
		/// Walks each byte of this area and, on finding an area that contains it, jumps to that
		/// area's last byte so the loop's increment resumes just past it. Example: this (0,10) with
		/// areas (0,4) and (4,6): i=0 hits (0,4) and jumps to 3, then i=4 hits (4,6) and jumps to
		/// 9, the loop ends and the result is true. A zero-length area is always covered.
		/// </summary>
		public bool IsCovered(params DataArea[] areas)
		{
			for (int i=m_offset; i<m_offset+m_length; i++)
			{
				bool isFound = false;
				foreach (DataArea area in areas)
				{
					if ((i >= area.m_offset) && (i < area.m_offset + area.m_length))
					{
						i = (area.m_offset + area.m_length) - 1;
						isFound = true;
						break;
					}
				}
				if (!isFound)
					return false;
			}
			return true;
		}

		/// <summary>
		/// True when any area overlaps this one: either it starts at or before this offset and
		/// extends past it, or it starts inside this range.
		/// </summary>
		public bool IsOverflow(params DataArea[] areas)
		{
			foreach (DataArea area in areas)
			{
				if ((area.m_offset <= m_offset) && (area.m_offset + area.m_length > m_offset))
					return true;
				if ((area.m_offset > m_offset) && (area.m_offset < m_offset + m_length))
					return true;
			}
			return false;
		}

		public bool IsContains(int offset)
		{
			return ((offset >= m_offset) && (offset < m_offset + m_length));
		}

		public override string ToString()
		{
			return (m_offset.ToString() + "," + m_length.ToString());
		}

		public override bool Equals(object obj)
		{
			return ((obj != null) && (obj is DataArea) && (((DataArea)obj).m_offset == m_offset) && (((DataArea)obj).m_length == m_length));
		}

		public override int GetHashCode()
		{
			return ((((ulong)m_offset) << 32) & (ulong)m_length).GetHashCode();
		}

		public static bool operator == (DataArea area1, DataArea area2)
		{
			return (area1.m_offset == area2.m_offset) && (area1.m_length == area2.m_length);
		}

		public static bool operator != (DataArea area1, DataArea area2)
		{
			return (area1.m_offset != area2.m_offset) || (area1.m_length != area2.m_length);
		}
	}
}

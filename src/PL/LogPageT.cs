/*
 * Holds one page of a paged, key-ordered collection, keeping its records either in a list or
 * serialized into a block of the owner's memory pool. While the page is in memory, its key, date,
 * index and count summaries are computed from the list. Unload copies them into fields before
 * clearing the list so they can still be answered, and Restore deserializes the records back. Each
 * record's Index is the page's StartIndex plus its position, kept in step by AddRecord and Split.
 * Records changed from outside must be followed by FixChanged so the next Unload rewrites the
 * block.
 */
using System;
using System.Collections.Generic;
using static Quest.LogReader.SqlServer.PL.Memory.MemoryPool;
using System.IO;

namespace Quest.LogReader.SqlServer.PL
{
	public class LogPageT<T,K> : ILRPage where T : LRObjectT<K>, ILRSerializable, new() where K : IComparable<K>, new()
	{
		private LogPagedCollectionT<T,K> m_owner;
		private bool m_changed;
		private long m_readSeq;
		private K m_firstKey;
		private K m_lastKey;
		private DateTime m_firstDate;
		private DateTime m_lastDate;
		private long m_startIndex;
		private long m_firstIndex;
		private long m_lastIndex;
		private int m_recordCount;
		private bool m_isInMemory;
		private long m_memoryBlockOffset;
		private List<T> m_records;

		public LogPageT(LogPagedCollectionT<T,K> owner, long startIndex)
		{
			// A new page starts as changed so its first Unload always writes a block.
			m_changed = true;
			// For a reference-type key default(K) is null, so a new K() is used instead;
			// value-type keys keep their default.
			m_firstKey = (default(K) != null) ? (default(K)) : (new K());
			m_lastKey = (default(K) != null) ? (default(K)) : (new K());
			m_firstDate = DateTime.MinValue;
			m_lastDate = DateTime.MinValue;
			m_isInMemory = true;
			m_memoryBlockOffset = -1;
			m_records = new List<T>();
			m_owner = owner;
			m_startIndex = startIndex;
		}

		public LogReaderSQL Reader
		{
			get
			{
				return m_owner.Reader;
			}
		}

		public long StartIndex
		{
			get
			{
				return m_startIndex;
			}
		}

		public long ReadSeq
		{
			get
			{
				return m_readSeq;
			}
			set
			{
				m_readSeq = value;
			}
		}

		public K FirstKey
		{
			get
			{
				if (m_isInMemory)
				{
					if (m_records.Count > 0)
					{
						return m_records[0].CurrentKey;
					}
					else
					{
						return (default(K) != null) ? (default(K)) : (new K());
					}
				}
				else
				{
					return m_firstKey;
				}
			}
		}

		public K LastKey
		{
			get
			{
				if (m_isInMemory)
				{
					if (m_records.Count > 0)
					{
						return m_records[m_records.Count-1].CurrentKey;
					}
					else
					{
						return (default(K) != null) ? (default(K)) : (new K());
					}
				}
				else
				{
					return m_lastKey;
				}
			}
		}

		/// <summary>
		/// Skips records whose date is DateTime.MinValue and returns the first real date, or
		/// MinValue if no record has one.
		/// </summary>
		public DateTime FirstDate
		{
			get
			{
				if (m_isInMemory)
				{
					foreach (LRObjectT<K> record in m_records)
					{
						if (record.CurrentDate != DateTime.MinValue)
							return record.CurrentDate;
					}
					return DateTime.MinValue;
				}
				else
				{
					return m_firstDate;
				}
			}
		}

		public DateTime LastDate
		{
			get
			{
				if (m_isInMemory)
				{
					for (int i = m_records.Count - 1; i >= 0; i--)
					{
						if (m_records[i].CurrentDate != DateTime.MinValue)
							return m_records[i].CurrentDate;
					}
					return DateTime.MinValue;
				}
				else
				{
					return m_lastDate;
				}
			}
		}

		public long FirstIndex
		{
			get
			{
				if (m_isInMemory)
				{
					if (m_records.Count > 0)
					{
						return m_records[0].Index;
					}
					else
					{
						return -1;
					}
				}
				else
				{
					return m_firstIndex;
				}
			}
		}

		public long LastIndex
		{
			get
			{
				if (m_isInMemory)
				{
					if (m_records.Count > 0)
						return m_records[m_records.Count-1].Index;
					else
						return -1;
				}
				else
				{
					return m_lastIndex;
				}
			}
		}

		public int RecordCount
		{
			get
			{
				if (m_isInMemory)
				{
					return m_records.Count;
				}
				else
				{
					return m_recordCount;
				}
			}
		}

		public bool IsInMemory
		{
			get
			{
				return m_isInMemory;
			}
		}

		public List<T> Records
		{
			get
			{
				return m_records;
			}
		}

		public void FixChanged()
		{
			m_changed = true;
		}

		/// <summary>
		/// Keeps the first PageMinSize records and moves the rest to a new page starting at
		/// StartIndex plus PageMinSize, so moved records keep their Index. Example: with
		/// PageMinSize 100 and 150 records from index 0, this page keeps 0 to 99 and the new page
		/// starts at 100 with 50. Returns null if nothing would move.
		/// </summary>
		public LogPageT<T,K> Split()
		{
			if (m_records.Count <= m_owner.PageMinSize)
			{
				return null;
			}
			else
			{
				LogPageT<T,K> newPage = new LogPageT<T,K>(m_owner, m_startIndex+m_owner.PageMinSize);
				for (int i=m_owner.PageMinSize; i<m_records.Count; i++)
				{
					newPage.m_records.Add(m_records[i]);
				}
				m_records.RemoveRange(m_owner.PageMinSize, m_records.Count-m_owner.PageMinSize);
				// Sets the new page's stored last key so its AddRecord fast path compares against
				// it.
				newPage.m_lastKey = newPage.LastKey;
				return newPage;
			}
		}

		public void AddRecord(T record)
		{
			K key = record.CurrentKey;
			// Fast path: a key not below the last one is appended. Otherwise the loop finds the
			// last record whose key is not greater, inserts after it so equal keys keep arrival
			// order, and renumbers the rest. Example: keys 10, 20, 30 plus 25 stops at 20 and
			// inserts at position 2, and 25 and 30 get StartIndex+2 and StartIndex+3.
			if (key.CompareTo(m_lastKey) >= 0)
			{
				m_records.Add(record);
				record.Index = m_startIndex + m_records.Count-1;
				m_lastKey = record.CurrentKey;
			}
			else
			{
				int i;
				for (i=m_records.Count-1; i>=0; i--)
				{
					if (record.CurrentKey.CompareTo(m_records[i].CurrentKey) >= 0)
						break;
				}
				m_records.Insert(i+1, record);
				for (i=i+1; i<m_records.Count; i++)
				{
					m_records[i].Index = m_startIndex + i;
				}	
			}
		}

		public void Unload()
		{
			// The summaries must be captured while m_isInMemory is still true, since the
			// properties read the list until then.
			m_firstKey = FirstKey;
			m_lastKey = LastKey;
			m_firstDate = FirstDate;
			m_lastDate = LastDate;
			m_firstIndex = FirstIndex;
			m_lastIndex = LastIndex;
			m_recordCount = RecordCount;

			try
			{
				// The block is written only the first time or after a change; an unchanged page
				// reuses its existing block and just drops the list.
				if (m_memoryBlockOffset < 0 || m_changed)
				{
					Memory.MemoryPool.MemoryBlock block;
					if (m_memoryBlockOffset < 0)
					{
						block = m_owner.Memory.CreateBlock();
						m_memoryBlockOffset = block.BlockOffset;
					}
					else
					{
						block = m_owner.Memory.OpenBlock(m_memoryBlockOffset);
					}
					BinaryWriter writer = new BinaryWriter(block);
					try
					{
						foreach (T record in m_records)
						{
							record.Serialize(writer);
						}
					}
					finally
					{
						writer.Close();
					}
					m_changed = false;
				}
				m_records.Clear();
				m_isInMemory = false;
			}
			catch (Exception ex)
			{
				throw (new Exception(Settings.GetString("Error_InvalidCacheOper", ex.Message)));
			}
		}

		public void Restore()
		{
			if (m_isInMemory)
				return;

			if (m_memoryBlockOffset < 0)
				throw (new Exception(Settings.GetString("Error_InvalidCacheOper", Settings.GetString("Error_CacheFileNotSet"))));
			try
			{
				Stream stream = m_owner.Memory.OpenBlock(m_memoryBlockOffset);
				BinaryReader reader = new BinaryReader(stream);
				try
				{
					m_records.Clear();
					// Reads exactly the count saved by Unload, creating each record with new T()
					// and then filling it with Deserialize.
					for (int i = 0; i < m_recordCount; i++)
					{
						T record = new T();
						record.Deserialize(m_owner.Reader, reader);
						m_records.Add(record);
					}
					m_isInMemory = true;
					m_changed = false;
				}
				finally
				{
					reader.Close();
				}
			}
			catch (Exception ex)
			{
				throw (new Exception(Settings.GetString("Error_InvalidCacheOper", ex.Message), ex));
			}
		}
	}
}

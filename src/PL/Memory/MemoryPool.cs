/*
 * Keeps variable-length records and growable byte streams in 64 KiB pages addressed by absolute
 * byte offset, holding a capped number of pages in memory and spilling the rest to a temporary
 * file. Write appends length-prefixed records, and Read returns them by the offset that Write gave
 * back. CreateBlock and MemoryBlock build chains of whole pages that read and write like a
 * forward-only stream. Every access goes through readPage, which evicts the least recently read
 * page other than the one holding the append point. All allocation moves one shared append offset
 * forward.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL.Memory
{
	public class MemoryPool : IDisposable
	{
		/// <summary>
		/// Pages start at multiples of this size. A record plus its 2-byte length prefix must fit
		/// in one page, so a record is at most 65534 bytes.
		/// </summary>
		private const int PageSize = 64 * 1024;
		/// <summary>
		/// Once this many pages are cached, each miss reuses the buffer of an evicted page.
		/// </summary>
		private readonly int PagesInMemory = 1000;
		/// <summary>
		/// Cached pages, keyed by their start offset in the pool's address space.
		/// </summary>
		private Dictionary<long, PageData> m_pages = new Dictionary<long,PageData>();
		private string m_tempFileName = Settings.GetTempFileName();
		/// <summary>
		/// Shared append point: the next free byte for Write, CreateBlock and block growth.
		/// </summary>
		private long m_nextOffset;
		/// <summary>
		/// Stamped on a page at each access. The smallest stamp marks the eviction candidate.
		/// </summary>
		private long m_readSeq;
		private FileStream m_stream;
		/// <summary>
		/// End of the data written to the temp file. Pages at or beyond it are not read back from
		/// the file.
		/// </summary>
		private long m_streamLength;

		public MemoryPool()
		{
		}

		public MemoryPool(int pagesInMemory)
		{
            PagesInMemory = pagesInMemory;
		}

		~MemoryPool()
		{
			Dispose();
		}

		public long Write(byte[] data, int offset, int length)
		{
			if (length + 2 > PageSize)
				throw new Exception("Invalid size");
			long nextOffset;
			// If the rest of the current page cannot hold the prefix plus the data, the record
			// moves to the next page start. Example: with the append point at 65530 and length 10,
			// only 6 bytes remain against 12 needed, so the record goes at 65536.
			if ((PageSize - (m_nextOffset % PageSize)) < (length + 2))
			{
				m_nextOffset = getPageOffset(m_nextOffset) + PageSize;
				nextOffset = m_nextOffset;
			}
			else
				nextOffset = getPageOffset(m_nextOffset);
			PageData pageData = readPage(nextOffset);
			int pageOffset = (int)(m_nextOffset % PageSize);
			DataReader.WriteInt16(pageData.data, pageOffset, (ushort)length);
			Array.Copy(data, offset, pageData.data, pageOffset + 2, length);
			pageData.changed = true;
			m_nextOffset += length + 2;
			// Equals the append point before this call's advance, which is the absolute offset of
			// the length prefix that Read expects.
			return nextOffset + pageOffset;
		}
		/// <summary>
		/// Reads the 2-byte length at the offset and returns a view of the bytes after it in the
		/// cached page.
		/// </summary>
		public MemoryLink Read(long offset)
		{
			long pageOffset = getPageOffset(offset);
			PageData pageData = readPage(pageOffset);
			int rowOffset = (int)(offset % PageSize);
			int rowSize = DataReader.ReadInt16(pageData.data, rowOffset);
            return new MemoryLink(pageData.data, rowOffset + 2, rowSize);
		}

		public MemoryBlock CreateBlock()
		{
			// Blocks start on a page boundary. Any unused rest of the current page is skipped.
			if (m_nextOffset % PageSize != 0)
				m_nextOffset = getPageOffset(m_nextOffset) + PageSize;
			long nextOffset = m_nextOffset;
			PageData pageData = readPage(nextOffset);
			// Block header: bytes 0-7 hold the next page's offset (0 for none) and bytes 8-15 hold
			// the block length, both zero for a new block.
			DataReader.WriteInt64(pageData.data, 0, 0);
			DataReader.WriteInt64(pageData.data, 8, 0);
			pageData.changed = true;
			m_nextOffset += PageSize;
			return new MemoryBlock(this, nextOffset);
		}

		/// <summary>
		/// Expects a header page offset as returned by BlockOffset. The constructor reloads the
		/// next pointer and the length from that page.
		/// </summary>
		public MemoryBlock OpenBlock(long blockOffset)
		{
			return new MemoryBlock(this, blockOffset);
		}

		private long getPageOffset(long offset)
		{
			return (offset / PageSize) * PageSize;
		}
		/// <summary>
		/// Returns the page for a page-aligned offset. While under the cap it creates a zero-filled
		/// page marked changed, so evicting it writes it out.
		/// </summary>
		private PageData readPage(long offset)
		{
			m_readSeq++;
			PageData pageData;
			if (m_pages.TryGetValue(offset, out pageData))
			{
				pageData.readSeq = m_readSeq;
				return pageData;
			}
			if (m_pages.Count < PagesInMemory)
			{
				pageData = new PageData();
				pageData.pageOffset = offset;
				pageData.readSeq = m_readSeq;
				pageData.changed = true;
				m_pages.Add(offset, pageData);
				return pageData;
			}
			pageData = null;
			// The page holding the append point is skipped. Among the rest, the lowest readSeq is
			// chosen.
			long currentPage = getPageOffset(m_nextOffset);
			foreach (PageData d in m_pages.Values)
			{
				if (d.pageOffset == currentPage)
					continue;
				if (pageData == null || d.readSeq < pageData.readSeq)
					pageData = d;
			}
			if (m_stream == null)
				m_stream = File.Create(m_tempFileName, PageSize, FileOptions.DeleteOnClose);
			if (pageData.changed)
			{
				// Extends the file up to the page start when the page lies past the current end,
				// then writes the page at its own offset.
				if (m_streamLength < pageData.pageOffset)
					m_stream.SetLength(pageData.pageOffset);
				m_stream.Position = pageData.pageOffset;
				m_stream.Write(pageData.data, 0, PageSize);
				if (m_streamLength < pageData.pageOffset + PageSize)
					m_streamLength = pageData.pageOffset + PageSize;
			}
			if (offset < m_streamLength)
			{
				m_stream.Position = offset;
				m_stream.Read(pageData.data, 0, PageSize);
			}
			// The reused buffer is rekeyed under the requested offset and marked unchanged.
			m_pages.Remove(pageData.pageOffset);
			pageData.pageOffset = offset;
			pageData.readSeq = m_readSeq;
			pageData.changed = false;
            m_pages.Add(pageData.pageOffset, pageData);
			return pageData;
		}

		/// <summary>
		/// Size of the spill file, 0 until the first eviction.
		/// </summary>
		public long Length
		{
			get
			{
				if (m_stream == null)
					return 0;
				return m_stream.Length;
			}
		}
		/// <summary>
		/// Closes and deletes the spill file. Errors are swallowed, so a call from the finalizer
		/// cannot throw.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			try
			{
				if (m_stream != null)
				{
					m_stream.Dispose();
					m_stream = null;
					if (File.Exists(m_tempFileName))
						File.Delete(m_tempFileName);
				}
			}
			catch
			{
			}
		}

		private class PageData
		{
			public long pageOffset;
			public long readSeq;
			public byte[] data = new byte[PageSize];
			public bool changed;
		}

		/// <summary>
		/// Forward-only stream over a chain of pages that starts at a header page. A changed length
		/// reaches the header only through Close.
		/// </summary>
		public class MemoryBlock : Stream
		{
			private MemoryPool m_memory;
			private long m_blockOffset;
			/// <summary>
			/// Page currently being read or written.
			/// </summary>
			private long m_currPageOffset;
			/// <summary>
			/// Next page in the chain, read from the current page's first 8 bytes; 0 at the chain
			/// end.
			/// </summary>
			private long m_nextPageOffset;
			/// <summary>
			/// Position within the current page: data starts at 16 on the header page and at 8 on
			/// continuation pages.
			/// </summary>
			private int m_pageOffset;
			private long m_position;
			private long m_length;
			/// <summary>
			/// Length at open time, so Close rewrites the header only when it changed.
			/// </summary>
			private long m_originalLength;

			internal MemoryBlock(MemoryPool memory, long blockOffset)
			{
				m_memory = memory;
				m_blockOffset = blockOffset;
				m_currPageOffset = blockOffset;
				PageData pageData = m_memory.readPage(m_blockOffset);
				m_nextPageOffset = (long)DataReader.ReadInt64(pageData.data, 0);
				m_length = (long)DataReader.ReadInt64(pageData.data, 8);
				m_originalLength = m_length;
				m_position = 0;
				m_pageOffset = 16;
			}

			public long BlockOffset
			{
				get { return m_blockOffset; }
			}

			/// <summary>
			/// Count is clipped to the remaining length. A span crossing a page end copies up to
			/// that end and recurses for the rest. Example: at page offset 65530, a read of 10
			/// copies 6 bytes, then 4 bytes from offset 8 of the next page.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count)
			{
				if (m_position + count > m_length)
				{
					count = (int) (m_length - m_position);
					if (count <= 0)
						return 0;
				}
				PageData pageData = readPage();
				int chunk;
				if (m_pageOffset + count > PageSize)
					chunk = PageSize - m_pageOffset;
				else
					chunk = count;
				Array.Copy(pageData.data, m_pageOffset, buffer, offset, chunk);
				m_pageOffset += chunk;
				m_position += chunk;
				if (chunk < count)
					chunk += Read(buffer, offset + chunk, count - chunk);
				return chunk;
			}

			/// <summary>
			/// Overwrites from the current position and raises Length past it. Crossing a page end
			/// recurses like Read, and readPage appends a page when the chain ends.
			/// </summary>
			public override void Write(byte[] buffer, int offset, int count)
			{
				PageData pageData = readPage();
				int chunk;
				if (m_pageOffset + count > PageSize)
					chunk = PageSize - m_pageOffset;
				else
					chunk = count;
				Array.Copy(buffer, offset, pageData.data, m_pageOffset, chunk);
				pageData.changed = true;
				m_pageOffset += chunk;
				m_position += chunk;
				if (m_position > m_length)
					m_length = m_position;
				if (chunk < count)
					Write(buffer, offset + chunk, count - chunk);
			}

			public override void Close()
			{
				if (m_originalLength != m_length)
				{
					PageData pageData = m_memory.readPage(m_blockOffset);
					DataReader.WriteInt64(pageData.data, 8, (ulong)m_length);
					pageData.changed = true;
				}
			}

			private PageData readPage()
			{
				PageData pageData;
				if (m_pageOffset >= PageSize)
				{
					if (m_nextPageOffset == 0)
					{
						pageData = m_memory.readPage(m_currPageOffset);

						// The new page goes at the next page boundary of the shared append point.
						// Its offset is stored in the current page's next pointer before the block
						// moves to it.
						if (m_memory.m_nextOffset % PageSize != 0)
							m_memory.m_nextOffset = m_memory.getPageOffset(m_memory.m_nextOffset) + PageSize;
						m_currPageOffset = m_memory.m_nextOffset;
						DataReader.WriteInt64(pageData.data, 0, (ulong)m_currPageOffset);
						pageData.changed = true;

						pageData = m_memory.readPage(m_currPageOffset);
						m_memory.m_nextOffset += PageSize;
						m_nextPageOffset = 0;

						// The new page ends the chain with a zero next pointer.
						DataReader.WriteInt64(pageData.data, 0, (ulong)m_nextPageOffset);
						pageData.changed = true;
					}
					else
					{
						m_currPageOffset = m_nextPageOffset;
						pageData = m_memory.readPage(m_currPageOffset);
						m_nextPageOffset = (long)DataReader.ReadInt64(pageData.data, 0);
					}
					m_pageOffset = 8;
				}
				else
					pageData = m_memory.readPage(m_currPageOffset);
				// Every page except the header gets readSeq 0, so eviction picks block data pages
				// before others.
				if (pageData.pageOffset != m_blockOffset)
					pageData.readSeq = 0;
				return pageData;
			}
			public override bool CanRead
			{
				get { return true; }
			}

			public override bool CanWrite
			{
				get { return true; }
			}

			public override bool CanSeek
			{
				get { return false; }
			}

			public override long Length
			{
				get { return m_length; }
			}

			public override long Position
			{
				get
				{
					return m_position;
				}
				set
				{
					throw new Exception("The method or operation is not implemented.");
				}
			}

			public override void Flush()
			{
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public override void SetLength(long value)
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}
	}
}

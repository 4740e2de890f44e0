using System;
using System.Collections.Generic;
using System.IO;

namespace Quest.DatabaseReader.SqlServer.PL.Memory
{
	/// <summary>
	/// Store of 8 KB pages by page id (e.g. the pages of a backup), kept in a temporary file.
	/// A page added again replaces the earlier image.
	/// </summary>
	public class MemoryPages : IPageReader, IDisposable
	{
		private string m_fileName;
		private FileStream m_stream;
		private Dictionary<PAGE_ID, long> m_offsets = new Dictionary<PAGE_ID, long>();

		public MemoryPages(string tempFileName)
		{
			m_fileName = tempFileName;
		}

		/// <summary>
		/// Bytes stored.
		/// </summary>
		public long Length
		{
			get { return m_stream == null ? 0 : m_stream.Length; }
		}

		public void Add(byte[] pageData)
		{
			lock (m_offsets)
			{
				if (m_stream == null)
					m_stream = new FileStream(m_fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
				PAGE_ID id = new Page(pageData).Header.PageID;
				long offset;
				if (!m_offsets.TryGetValue(id, out offset))
				{
					offset = m_stream.Length;
					m_offsets[id] = offset;
				}
				m_stream.Position = offset;
				m_stream.Write(pageData, 0, Page.Size);
			}
		}

		/// <summary>
		/// The stored page, or null.
		/// </summary>
		public Page GetPage(PAGE_ID pageId)
		{
			lock (m_offsets)
			{
				long offset;
				if (!m_offsets.TryGetValue(pageId, out offset))
					return null;
				byte[] data = new byte[Page.Size];
				m_stream.Position = offset;
				m_stream.Read(data, 0, data.Length);
				return new Page(data);
			}
		}

		public void Dispose()
		{
			lock (m_offsets)
			{
				if (m_stream != null)
					m_stream.Dispose();
				m_stream = null;
				m_offsets.Clear();
			}
		}
	}
}

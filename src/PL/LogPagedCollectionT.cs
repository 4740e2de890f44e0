/*
 * Stores log records in pages so that only a limited number of pages are held in memory at once.
 * Records are appended to the last page, which splits once it grows past PageMaxSize. A record
 * index is mapped to a page by dividing it by PageMinSize. Every page access goes through
 * ReadPage, which stamps the page with an increasing read sequence and restores it if it was
 * unloaded. After a restore or split, collect unloads the least recently read pages, never the
 * last or active page, until no more than MaxLoadedPages remain. Key searches do a binary search
 * over page key ranges, then within the page.
 */
using System;
using System.Collections.Generic;

using Quest.LogReader.SqlServer.PL.Memory;

namespace Quest.LogReader.SqlServer.PL
{
  public class LogPagedCollectionT<T, K> : ILRPagedCollection
    where T : LRObjectT<K>, ILRSerializable, new()
    where K : IComparable<K>, new()
  {
    private LogReaderSQL m_reader;
    private MemoryPool m_memory;

    private List<LogPageT<T, K>> m_pages = new List<LogPageT<T, K>>();

    /// <summary>
    /// Starts at -1, meaning "no explicit choice": the getters then treat the last page as active.
    /// </summary>
    private int m_activePageIndex = -1;

    public LogPagedCollectionT(LogReaderSQL reader)
      :this(reader, (MemoryPool)null)
    {
    }

    public LogPagedCollectionT(LogReaderSQL reader, MemoryPool memory)
    {
      m_reader = reader;
      m_memory = memory;
      LogPageT<T, K> p = new LogPageT<T, K>(this, 0);
      m_pages.Add(p);
    }

    /// <summary>
    /// Page-size limits and the loaded-page cap come from LogReaderSQL but are virtual so a
    /// subclass can change them.
    /// </summary>
    protected internal virtual int PageMinSize
    {
      get { return LogReaderSQL.PageMinSize; }
    }

    protected internal virtual int PageMaxSize
    {
      get { return LogReaderSQL.PageMaxSize; }
    }

    protected internal virtual int MaxLoadedPages
    {
      get { return LogReaderSQL.MaxLoadedPages; }
    }

    public LogReaderSQL Reader
    {
      get { return m_reader; }
    }

    protected internal MemoryPool Memory
    {
      get
      {
        // Without its own pool, the collection uses the reader's shared memory pool.
        return m_memory != null ? m_memory : m_reader.Memory;
      }
    }

    /// <summary>
    /// Increasing counter stamped on each page by ReadPage; collect treats the lowest stamp as
    /// least recently used.
    /// </summary>
    private Int64 m_pageReadSeq = 0;

    public T this[Int64 index]
    {
      get
      {
        lock (this)
        {
          // This lookup holds only while page i begins at i × PageMinSize. An index beyond the
          // last full multiple falls back one page: with PageMinSize 1000 and 3 pages, index 3500
          // gives 3, which becomes page 2.
          int pageIndex = (int)(index / PageMinSize);
          if (pageIndex >= m_pages.Count) pageIndex--;

          LogPageT<T, K> page = m_pages[pageIndex];
          // The page is reloaded if it was unloaded before its records are read.
          ReadPage(page);
          return page.Records[(int)(index - page.StartIndex)];
        }
      }
    }

    public LogPageT<T, K>[] Pages
    {
      get
      {
        lock (this)
        {
          return m_pages.ToArray();
        }
      }
    }

    /// <summary>
    /// Explicit interface version returns the same snapshot array without taking the lock.
    /// </summary>
    ILRPage[] ILRPagedCollection.Pages
    {
      get
      {
        return m_pages.ToArray();
      }
    }

    public LogPageT<T, K> ActivePage
    {
      get
      {
        // Falls back to the last page when no page was chosen or the chosen index is out of range,
        // e.g. after Clear.
        if ((m_activePageIndex < 0) || (m_activePageIndex >= m_pages.Count))
          return m_pages[m_pages.Count - 1];

        return m_pages[m_activePageIndex];
      }
    }

    public int ActivePageIndex
    {
      get
      {
        if (m_activePageIndex < 0)
          return m_pages.Count - 1;
        return m_activePageIndex;
      }
      set
      {
        lock (this)
        {
          // Values past the end clamp to the last page, and negative values reset to "use the last
          // page". Only an in-range choice loads that page.
          if (value >= m_pages.Count)
            m_activePageIndex = m_pages.Count - 1;
          else if (value < 0)
            m_activePageIndex = -1;
          else
          {
            m_activePageIndex = value;
            ReadPage(m_pages[m_activePageIndex]);
          }
        }
      }
    }

    public int GetRecordPageIndex(Int64 recordIndex)
    {
      lock (this)
      {
        int pageIndex = (int)(recordIndex / PageMinSize);
        if (pageIndex >= m_pages.Count) pageIndex--;

        return pageIndex;
      }
    }

    /// <summary>
    /// Appends to the last page, loading it first. When the page then holds more than PageMaxSize
    /// records, it is split and the new page is added. The new page is read and collect runs to
    /// keep the loaded count in bounds. Returns the record's Index as it stands after AddRecord.
    /// </summary>
    public virtual Int64 Add(T record)
    {
      lock (this)
      {
        LogPageT<T, K> page = m_pages[m_pages.Count - 1];
        ReadPage(page);

        page.AddRecord(record);

        if (page.Records.Count > PageMaxSize)
        {
          LogPageT<T, K> newPage = page.Split();
          m_pages.Add(newPage);
          ReadPage(newPage);
          collect();
        }

        return record.Index;
      }
    }

    public void FixChanged(Int64 index)
    {
      int pageIndex = GetRecordPageIndex(index);
      m_pages[pageIndex].FixChanged();
    }

    /// <summary>
    /// Drops all pages and leaves one empty page starting at index 0, restoring the state right
    /// after construction.
    /// </summary>
    public virtual void Clear()
    {
      lock (this)
      {
        m_pages.Clear();
        LogPageT<T, K> p = new LogPageT<T, K>(this, 0);
        m_pages.Add(p);
        m_activePageIndex = -1;
      }
    }

    public K FirstKey
    {
      get
      {
        lock (this)
        {
          return m_pages[0].FirstKey;
        }
      }
    }

    public K LastKey
    {
      get
      {
        lock (this)
        {
          return m_pages[m_pages.Count - 1].LastKey;
        }
      }
    }

    public DateTime FirstDate
    {
      get
      {
        lock (this)
        {
          return m_pages[0].FirstDate;
        }
      }
    }

    public DateTime LastDate
    {
      get
      {
        lock (this)
        {
          return m_pages[m_pages.Count - 1].LastDate;
        }
      }
    }

    public Int64 Count
    {
      get
      {
        lock (this)
        {
          // Total count is the last page's start index plus its record count, since pages are
          // contiguous.
          return m_pages[m_pages.Count - 1].StartIndex + m_pages[m_pages.Count - 1].Records.Count;
        }
      }
    }

    public Int32 PagesCount
    {
      get
      {
        return m_pages.Count;
      }
    }

    /// <summary>
    /// Every page access should pass through here so the read stamp stays current for eviction.
    /// Collect runs only when a page was actually restored.
    /// </summary>
    public void ReadPage(LogPageT<T, K> page)
    {
      m_pageReadSeq++;
      page.ReadSeq = m_pageReadSeq;

      if (!page.IsInMemory)
      {
        page.Restore();
        collect();
      }
    }

    /// <summary>
    /// Returns the position of the first record whose key is not less than the given key: 0 before
    /// the first key, Count after the last. Keys in a gap between pages give that page's start or
    /// the index after its last record. Inside a page, the binary search may land next to equal
    /// keys, so the loop steps forward past smaller keys. For example, page keys 10, 20, 30 and key
    /// 25 give the index of 30.
    /// </summary>
    public Int64 FindKeyIndex(K key)
    {
      lock (this)
      {
        if (key.CompareTo(m_pages[0].FirstKey) < 0) return 0;
        if (key.CompareTo(m_pages[m_pages.Count - 1].LastKey) > 0) return Count;

        LogPageT<T, K> page = findKeyPage(key, 0, m_pages.Count - 1);

        if (key.CompareTo(page.FirstKey) < 0)
          return page.StartIndex;

        if (key.CompareTo(page.LastKey) > 0)
          return page.LastIndex + 1;

        ReadPage(page);

        Int64 index = page.StartIndex + findKeyIndex(key, page, 0, page.Records.Count - 1);

        while ((index < Count) && (key.CompareTo(this[index].CurrentKey) > 0))
          index++;

        return index;

      }
    }

    /// <summary>
    /// Returns the record only on an exact key match; a key outside the stored range, or one that
    /// falls between records, gives null.
    /// </summary>
    public T FindByKey(K key)
    {
      lock (this)
      {
        if (key.CompareTo(m_pages[0].FirstKey) < 0) return null;
        if (key.CompareTo(m_pages[m_pages.Count - 1].LastKey) > 0) return null;

        Int64 index = FindKeyIndex(key);
        if ((index < 0) || (index >= Count))
          return null;

        T record = this[index];
        if (key.CompareTo(record.CurrentKey) != 0)
          return null;

        return record;
      }
    }

    /// <summary>
    /// Binary search over pages by their key ranges; it returns the page containing the key or the
    /// nearest page checked, which FindKeyIndex then corrects.
    /// </summary>
    protected LogPageT<T, K> findKeyPage(K key, Int32 begIndex, Int32 endIndex)
    {
      if (begIndex == endIndex) return m_pages[begIndex];

      int middleIndex = begIndex + (endIndex - begIndex) / 2;

      if (key.CompareTo(m_pages[middleIndex].FirstKey) < 0)
      {
        if (middleIndex == begIndex)
          return m_pages[middleIndex];
        else
          return findKeyPage(key, begIndex, middleIndex - 1);
      }
      else if (key.CompareTo(m_pages[middleIndex].LastKey) > 0)
        return findKeyPage(key, middleIndex + 1, endIndex);

      return m_pages[middleIndex];
    }

    /// <summary>
    /// Binary search within a page's records; when the key is missing it returns a neighbouring
    /// position, not always the insertion point.
    /// </summary>
    protected Int64 findKeyIndex(K key, LogPageT<T, K> page, Int32 begIndex, Int32 endIndex)
    {
      if (begIndex == endIndex) return begIndex;

      int middleIndex = begIndex + (endIndex - begIndex) / 2;

      K val = page.Records[middleIndex].CurrentKey;
      if (val.CompareTo(key) > 0)
      {
        if (middleIndex == begIndex)
          return middleIndex;
        else
          return findKeyIndex(key, page, begIndex, middleIndex - 1);
      }
      else if (val.CompareTo(key) < 0)
        return findKeyIndex(key, page, middleIndex + 1, endIndex);

      return middleIndex;
    }

    /// <summary>
    /// Counts loaded pages and picks the one with the lowest read stamp, skipping the last page and
    /// the active page. While the count exceeds MaxLoadedPages, it unloads that page and recounts
    /// recursively, unloading one page per pass.
    /// </summary>
    protected void collect()
    {
      int nLoadedCount = 0;
      LogPageT<T, K> collectCandidate = null;

      for (int i = 0; i < m_pages.Count; i++)
      {
        LogPageT<T, K> page = m_pages[i];
        if (!page.IsInMemory) continue;

        nLoadedCount++;

        if (i == m_pages.Count - 1) continue;
        if (i == m_activePageIndex) continue;

        if ((collectCandidate == null) || (page.ReadSeq < collectCandidate.ReadSeq))
          collectCandidate = page;
      }

      if(nLoadedCount > MaxLoadedPages)
      {
        collectCandidate.Unload();
        collect();
      }
    }

    /// <summary>
    /// Reports whether the record's page is loaded without loading it or changing its read stamp.
    /// </summary>
    internal bool testRecordInMemory(Int64 index)
    {
      int pageIndex = (int)(index / PageMinSize);
      if (pageIndex >= m_pages.Count) pageIndex--;
      LogPageT<T, K> page = m_pages[pageIndex];
      return page.IsInMemory;
    }
  }
}

/*
 * Presents records from a paged collection, or from another view stacked on one, optionally
 * narrowed by a filter. Without a filter, every member passes straight through to the base.
 * SetFilter scans the base records and stores, for each match, a small link record holding the
 * base index and date. The links go in an inner paged collection with its own memory pool.
 * Indexing a filtered view reads the link and fetches the base record at that index. Views can be
 * chained, each filtering the one below. Add and FindRecordIndex translate positions down the
 * chain, and all filtering locks the root collection.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Quest.LogReader.SqlServer.PL.Memory;

namespace Quest.LogReader.SqlServer.PL
{
  public class LogPagedViewT<T, K> : ILRPagedCollection
    where T : LRObjectT<K>, ILRSerializable, new()
    where K : IComparable<K>, new()
  {
    /// <summary>
    /// Only one of these two sources is set, by whichever constructor was used.
    /// </summary>
    private LogPagedCollectionT<T, K> m_baseCollection = null;
    private LogPagedViewT<T, K> m_baseView = null;
    /// <summary>
    /// Null while unfiltered; otherwise holds links whose keys are base indices in ascending scan
    /// order.
    /// </summary>
    private LogPagedCollectionT<LogRecordLinkT<K>, Int64> m_innerCollection = null;
    private ILRFilterT<T> m_filter = null;

    public LogPagedViewT(LogPagedCollectionT<T, K> baseCollection)
    {
      m_baseCollection = baseCollection;
    }

    public LogPagedViewT(LogPagedViewT<T, K> baseView)
    {
      m_baseView = baseView;
    }

    public ILRFilterT<T> Filter
    {
      get { return m_filter; }
    }

    /// <summary>
    /// A null or clear filter just drops the current filtered list. Otherwise base pages whose date
    /// range lies outside the filter's dates are skipped, with DateTime.MinValue meaning no bound.
    /// Each remaining record is tested and matches are stored as links. The old filtered list is
    /// replaced only after a full, uncancelled scan. On cancel or exception the new list is
    /// discarded and the previous filter stays in effect.
    /// </summary>
    public void SetFilter(ILRFilterT<T> filter, Quest.DatabaseReader.SqlServer.PL.ICallbackHandler callback)
    {
      if ((filter == null) || filter.IsClear)
      {
        innerClear();
        m_filter = filter;
        return;
      }

      Settings.NotifyActivity("Filter", filter.GetInfo());
      Settings.WriteLog(LogSeverityLevel.Information, "Set Filter: " + filter.ToString());

      List<ILRPage> pages = new List<ILRPage>();
      ILRPage[] baseCollectionPages = null;
      if(m_baseCollection != null)
        baseCollectionPages = m_baseCollection.Pages;
      else if(m_baseView != null)
        baseCollectionPages = m_baseView.Pages;

      if (baseCollectionPages != null)
      {
        foreach (ILRPage p in baseCollectionPages)
        {
          if ((filter.DateBeg != DateTime.MinValue) && (p.LastDate < filter.DateBeg)) continue;
          if ((filter.DateEnd != DateTime.MinValue) && (p.FirstDate > filter.DateEnd)) continue;
          pages.Add(p);
        }
      }

      // Uses the root collection's reader; the links get their own pool so the whole list can be
      // freed with one Dispose.
      LogPagedCollectionT<LogRecordLinkT<K>, Int64> innerCollection = new LogPagedCollectionT<LogRecordLinkT<K>, Int64>(baseCollection.Reader, new MemoryPool(10));

      try
      {
        if (callback != null)
        {
          callback.InitSteps(
            new string[] { Settings.GetString("Info_Filtering") }
          );
          callback.StartStep(0, Settings.GetString("Info_Filtering"));
        }

        // Locks the root collection for the whole scan, even when reading through an intermediate
        // view.
        lock (baseCollection)
        {
          int curPercent = 0;
          Int64 totalProcessCount = 0, curProcessCount = 0;

          foreach (ILRPage p in pages)
          {
            totalProcessCount += p.RecordCount;
          }

          for (int i = 0; i < pages.Count; i++)
          {
            ILRPage p = pages[i];

            for (int j = 0; j < p.RecordCount; j++)
            {
              // Indices are positions in the source's own pages, so for a filtered base view they
              // are that view's positions, not root positions.
              long index = p.StartIndex + j;

              T record;
              if (m_baseCollection != null)
              {
                record = m_baseCollection[index];
              }
              else if (m_baseView != null)
              {
                record = m_baseView[index];
              }
              else continue;

              if (filter.IsInFilter(record))
              {
                // store only link to record
                LogRecordLinkT<K> rec = new LogRecordLinkT<K>(record, index);
                innerCollection.Add(rec);
              }

              curProcessCount++;

              if (callback != null)
              {
                // Progress is reported only when the whole percentage changes; e.g. 250 of 1000
                // records reports 25 once.
                int percent = (int)(curProcessCount * 100 / totalProcessCount);
                if (percent != curPercent)
                {
                  curPercent = percent;
                  callback.ProgressStep(curPercent);
                }

                if (callback.IsCanceled)
                {
                  innerCollection.Memory.Dispose();
                  innerCollection.Clear();
                  return;
                }
              }
            } // for(j)
          } // for(i)
        } // lock()

        if (callback != null)
        {
          callback.FinishStep();
        }
      }
      catch
      {
        innerCollection.Memory.Dispose();
        innerCollection.Clear();
        throw;
      }

      innerClear();

      m_filter = filter;
      m_innerCollection = innerCollection;
    }

    /// <summary>
    /// For a chained view, the base view must accept the record first, so each level sees it in
    /// order. With a base collection the record is not added to it here. Its Index is taken as its
    /// base position, so it must already be in that collection. Returns true when the view is
    /// unfiltered, or when the record passes the filter.
    /// </summary>
    public bool Add(T record)
    {
      if ((m_baseView != null) && !m_baseView.Add(record))
        return false;

      if (m_innerCollection != null)
      {
        Int64 index = findBaseIndex(record);
        if (index < 0) return false;

        if (m_filter.IsInFilter(record))
        {
          LogRecordLinkT<K> link = new LogRecordLinkT<K>(record, index);
          m_innerCollection.Add(link);
          return true;
        }
        return false;
      }

      return true;
    }

    #region ILRPagedCollection Members

    public DateTime FirstDate
    {
      get
      {
        if (m_innerCollection != null)
          return m_innerCollection.FirstDate;
        else if(m_baseCollection != null)
          return m_baseCollection.FirstDate;
        else if (m_baseView != null)
          return m_baseView.FirstDate;
        return DateTime.MinValue;
      }
    }

    public DateTime LastDate
    {
      get
      {
        if (m_innerCollection != null)
          return m_innerCollection.LastDate;
        else if (m_baseCollection != null)
          return m_baseCollection.LastDate;
        else if (m_baseView != null)
          return m_baseView.LastDate;
        return DateTime.MinValue;
      }
    }

    public int PageCount
    {
      get
      {
        if (m_innerCollection != null)
          return m_innerCollection.PagesCount;
        if (m_baseCollection != null)
          return m_baseCollection.PagesCount;
        else if (m_baseView != null)
          return m_baseView.PageCount;
        return 0;
      }
    }

    public ILRPage[] Pages
    {
      get
      {
        if (m_innerCollection != null)
          return ((ILRPagedCollection)m_innerCollection).Pages;
        else if (m_baseCollection != null)
          return ((ILRPagedCollection)m_baseCollection).Pages;
        else if (m_baseView != null)
          return m_baseView.Pages;
        return new ILRPage[] { };
      }
    }

    public ILRPage ActivePage
    {
      get
      {
        if (m_innerCollection != null)
          return m_innerCollection.ActivePage;
        if (m_baseCollection != null)
          return m_baseCollection.ActivePage;
        else if (m_baseView != null)
          return m_baseView.ActivePage;
        return null;
      }
    }

    public int ActivePageIndex
    {
      get
      {
        if (m_innerCollection != null)
          return m_innerCollection.ActivePageIndex;
        if (m_baseCollection != null)
          return m_baseCollection.ActivePageIndex;
        else if (m_baseView != null)
          return m_baseView.ActivePageIndex;
        return -1;
      }
      set
      {
        if (m_innerCollection != null)
          m_innerCollection.ActivePageIndex = value;
        else if (m_baseCollection != null)
          m_baseCollection.ActivePageIndex = value;
        else if (m_baseView != null)
          m_baseView.ActivePageIndex = value;
      }
    }

    public Int64 Count
    {
      get
      {
        if (m_innerCollection != null)
          return m_innerCollection.Count;
        if (m_baseCollection != null)
          return m_baseCollection.Count;
        else if (m_baseView != null)
          return m_baseView.Count;
        return 0;
      }
    }

    /// <summary>
    /// In a filtered view the link's key is the base index. For example, if the filter kept base
    /// records 3, 7 and 12, view index 1 yields base record 7.
    /// </summary>
    public T this[Int64 index]
    {
      get
      {
        if (m_innerCollection != null)
        {
          if (m_baseCollection != null)
            return m_baseCollection[m_innerCollection[index].CurrentKey];
          else if (m_baseView != null)
            return m_baseView[m_innerCollection[index].CurrentKey];
          return null;
        }
        else if (m_baseCollection != null)
        {
          return m_baseCollection[index];
        }
        else if (m_baseView != null)
          return m_baseView[index];

        return null;
      }
    }

    #endregion

    /// <summary>
    /// Clears this view's filtered list and cascades down through base views; the root collection
    /// itself is never cleared.
    /// </summary>
    public void Clear()
    {
      innerClear();
      if (m_baseView != null)
        m_baseView.Clear();
    }

    /// <summary>
    /// Frees the inner pool before clearing, so the pages' memory is released along with the links.
    /// </summary>
    private void innerClear()
    {
      if (m_innerCollection != null)
      {
        m_innerCollection.Memory.Dispose();
        m_innerCollection.Clear();
        m_innerCollection = null;
      }
    }

    /// <summary>
    /// Maps the record to its base position, then finds it among the link keys by key search, since
    /// those keys are ascending base indices. Returns -1 if the record is not present or does not
    /// pass the filter.
    /// </summary>
    public Int64 FindRecordIndex(T record)
    {
      Int64 baseIndex = findBaseIndex(record);
      if (baseIndex < 0) return -1;

      if(m_innerCollection != null)
      {
        Int64 ind = m_innerCollection.FindKeyIndex(baseIndex);
        if ((ind < 0) || (ind >= m_innerCollection.Count)) return -1;

        if (m_innerCollection[ind].CurrentKey != baseIndex) return -1;
        return ind;
      }

      return baseIndex;
    }

    private Int64 findBaseIndex(T record)
    {
      if (m_baseCollection != null)
        return record.Index;

      if (m_baseView != null)
        return m_baseView.FindRecordIndex(record);

      return -1;
    }

    public int GetRecordPageIndex(Int64 recordIndex)
    {
      if (m_innerCollection != null)
        return m_innerCollection.GetRecordPageIndex(recordIndex);
      if (m_baseCollection != null)
        return m_baseCollection.GetRecordPageIndex(recordIndex);

      if (m_baseView != null)
        return m_baseView.GetRecordPageIndex(recordIndex);

      return -1;
    }

    /// <summary>
    /// Walks down chained views to the root paged collection.
    /// </summary>
    protected LogPagedCollectionT<T, K> baseCollection
    {
      get
      {
        if (m_baseCollection != null)
          return m_baseCollection;
        if (m_baseView != null)
          return m_baseView.baseCollection;
        return null;
      }
    }

    #region LogRecordLinkT class
    /// <summary>
    /// Stores just a base index as its key and the record's date, letting date-range page skipping
    /// and first/last dates work on filtered views. The parameterless constructor satisfies the
    /// new() constraint used by the collection.
    /// </summary>
    private class LogRecordLinkT<T2> : LRObjectT<Int64>, ILRSerializable where T2 : IComparable<T2>
    {
      private Int64 m_key;
      private DateTime m_date;

      public LogRecordLinkT()
        : base(null)
      {
      }

      public LogRecordLinkT(LRObjectT<T2> record, Int64 index)
        : base(record.Reader)
      {
        m_key = index;
        m_date = record.CurrentDate;
      }

      public override Int64 CurrentKey
      {
        get
        {
          return m_key;
        }
      }

      public override DateTime CurrentDate
      {
        get
        {
          return m_date;
        }
      }

      #region ILRSerializable Members

      /// <summary>
      /// Writes the key then the date ticks; Deserialize must read them in the same order.
      /// </summary>
      public void Serialize(System.IO.BinaryWriter writerStream)
      {
        writerStream.Write(m_key);
        writerStream.Write(m_date.Ticks);
      }

      public void Deserialize(LogReaderSQL reader, System.IO.BinaryReader readerStream)
      {
        m_key = readerStream.ReadInt64();
        m_date = new DateTime(readerStream.ReadInt64());
      }

      #endregion
    }
    #endregion
  }
}

/*
 * Abstract base for records read through a LogReaderSQL. Each record exposes a comparable key and
 * a date, which paged collections use to order, search and range-skip records.
 */
using System;

namespace Quest.LogReader.SqlServer.PL
{
  public abstract class LRObjectT<K> where K : IComparable<K>
  {
    protected LogReaderSQL m_reader;
    protected Int64 m_index;

    public LRObjectT(LogReaderSQL reader) 
    {
      m_reader = reader;
    }

    public LogReaderSQL Reader
    {
      get { return m_reader; }
    }

    public Int64 Index
    {
      get { return m_index; }
      internal set { m_index = value; }
    }

    public abstract K CurrentKey
    {
      get;
    }

    public abstract DateTime CurrentDate
    {
      get;
    }
  }
}

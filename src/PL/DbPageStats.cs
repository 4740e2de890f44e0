/*
 * Records, for each database page, which log records touched it. DbPageStatCollection keeps pages
 * in a list sorted by PAGE_ID; FixPageChange creates a page entry the first time a page is seen
 * and hands each record to DbPageStat.UpdateInfo. Every page holds a list of spans, one started by
 * each format-page record, and each span stores its format LSN plus the first and last LSN and
 * record index. GetInfo assumes that list is ordered by FormatLsn, which holds when records arrive
 * in ascending LSN order.
 */
using System.Collections.Generic;
using System;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{

    class DbPageStat
    {

        private PAGE_ID m_pageId;
        private List<DbPageStatInfo> m_infos = new List<DbPageStatInfo>();

        public DbPageStat(PAGE_ID pageId)
        {
            m_pageId = pageId;
        }

        public PAGE_ID PageID
        {
            get { return m_pageId; }
        }

        /// <summary>
        /// Scans from newest to oldest and returns the last span formatted at or before lsn. For
        /// example, with spans at Min, 100 and 200, an lsn of 150 yields the span at 100; a value
        /// below every span returns null.
        /// </summary>
        public DbPageStatInfo GetInfo(LogLSN lsn)
        {
            for (int infoIndex = m_infos.Count - 1; infoIndex >= 0; infoIndex--)
            {
                if (m_infos[infoIndex].FormatLsn <= lsn)
                {
                    return m_infos[infoIndex]; 
                }
            }
            return null;
        }

        public DbPageStatInfo UpdateInfo(LogRecord record)
        {
            // A format record always starts a new span keyed by its own LSN, even if the page
            // already has spans.
            if (record.Operation == LogOperation.LOP_FORMAT_PAGE)
            {
                DbPageStatInfo info = new DbPageStatInfo(record.CurrentLSN, record);
                m_infos.Add(info);
                return info;
            }

                DbPageStatInfo dbInfo = this.GetInfo(record.CurrentLSN);
                // When a page appears before any format record, a span anchored at MinValue is
                // created so that later lookups still find it.
                if (dbInfo == null)
                {
                    dbInfo = new DbPageStatInfo(LogLSN.MinValue, record);
                    m_infos.Add(dbInfo);
                }
                else
                {
                    // Only the last LSN and index advance; the span's first values stay fixed.
                    dbInfo.Update(record);
                }

                return dbInfo;
            }
    }

    class DbPageStatCollection
    {

        private LogReaderSQL m_reader;
        private SortedList<PAGE_ID, DbPageStat> m_index = new SortedList<PAGE_ID, DbPageStat>();

        public DbPageStatCollection(LogReaderSQL reader)
        {
            m_reader = reader;
        }

        public LogReaderSQL Reader
        {
            get { return m_reader; }
        }

        public DbPageStat this[PAGE_ID pageId]
        {
            get
            {
                DbPageStat ps;
                if (m_index.TryGetValue(pageId, out ps))
                {
                    return ps;
                }
                else
                {
                    return null;
                }
            }
        }

        public void FixPageChange(LogRecord record)
        {
            PAGE_ID pageId = record.PageID;

            DbPageStat ps = this[pageId];
            if (ps == null)
            {
                ps = new DbPageStat(pageId);
                // Add would throw on a duplicate key, but the lookup just above has confirmed the
                // page is absent.
                m_index.Add(pageId, ps);
            }

            ps.UpdateInfo(record);
        }

        public void Clear()
        {
            m_index.Clear();
        }

        public int Count
        {
            get { return m_index.Count; }
        }
    }

    class DbPageStatInfo
    {

        private LogLSN m_formatLsn;
        private LogLSN m_firstLsn;
        private Int64 m_firstRecordIndex;
        private LogLSN m_lastLsn;
        private Int64 m_lastRecordIndex;

        /// <summary>
        /// Leaves every field at its default value.
        /// </summary>
        internal DbPageStatInfo()
        {
        }

        public DbPageStatInfo(LogLSN formatLsn, LogRecord record)
        {
            m_formatLsn = formatLsn;
            m_firstLsn = record.CurrentLSN;
            m_firstRecordIndex = record.Index;
            m_lastLsn = record.CurrentLSN;
            m_lastRecordIndex = record.Index;
        }

        public LogLSN FormatLsn
        {
            get { return m_formatLsn; }
        }

        public LogLSN FirstLsn
        {
            get { return m_firstLsn; }
        }

        public Int64 FirstRecordIndex
        {
            get { return m_firstRecordIndex; }
        }

        public LogLSN LastLsn
        {
            get { return m_lastLsn; }
        }

        public Int64 LastRecordIndex
        {
            get { return m_lastRecordIndex; }
        }

        public void Update(LogRecord record)
        {
            m_lastLsn = record.CurrentLSN;
            m_lastRecordIndex = record.Index;
        }
    }
}

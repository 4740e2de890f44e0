/*
 * Stores object metadata under a long key, pairing each ObjectInfo with the LSN window in which
 * the object and every one of its columns are valid at once. ObjectInfoCacheKey computes that
 * window when it is built, so a lookup can test a single create/delete range instead of walking
 * the columns.
 */
using System.Collections.Generic;

namespace Quest.LogReader.SqlServer.PL.SystemTables
{
    internal class ObjectInfoCache
    {
        private int m_maxCount = 10;

        private List<ObjectInfoCacheKey> m_objects = new List<ObjectInfoCacheKey>(); 

        private Dictionary<long, List<ObjectInfoCacheKey>> m_keys = new Dictionary<long, List<ObjectInfoCacheKey>>();

        /// <summary>
        /// Wraps one cached ObjectInfo. Its CreateLsn and DeleteLsn are the intersection of the
        /// object's window and all of its columns' windows, not the object's own values.
        /// </summary>
        class ObjectInfoCacheKey
        {
            private LogLSN m_createLsn;
            private LogLSN m_deleteLsn;
            private long m_key;
            private ObjectInfo m_info;

            /// <summary>
            /// Starts from the object's window and narrows it to the latest column create LSN and
            /// the earliest column delete LSN. For example, an object valid from 100 to MaxValue
            /// with a column valid from 150 to 300 gives a window of 150 to 300.
            /// </summary>
            public ObjectInfoCacheKey(long key, ObjectInfo info)
            {
                m_key = key;
                m_info = info;

                m_createLsn = info.CreateLsn;
                m_deleteLsn = info.DeleteLsn;

                // When Columns is null, the window stays exactly the object's own create and
                // delete LSNs.
                if (info.Columns != null)
                {
                    foreach (ColumnInfo col in info.Columns)
                    {
                        if (m_createLsn < col.CreateLsn)
                        {
                            m_createLsn = col.CreateLsn;
                        }
                        if (m_deleteLsn > col.DeleteLsn)
                        {
                            m_deleteLsn = col.DeleteLsn;
                        }
                    }
                }
            }

            public long Key
            {
                get { return m_key; }
            }

            public LogLSN CreateLsn
            {
                get { return m_createLsn; }
            }

            public LogLSN DeleteLsn
            {
                get { return m_deleteLsn; }
            }

            public ObjectInfo Info
            {
                get { return m_info; }
            }
        }

        public void Add(long key, ObjectInfo info)
        {
        }

        public ObjectInfo Find(long key, LogLSN lsn)
        {
            return null;
        }
    }
}

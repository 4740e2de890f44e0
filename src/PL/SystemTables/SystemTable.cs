/*
 * Loads one system table into memory and keeps every row as a SystemTableRowVersion, grouped by
 * the long value of a chosen key column. The constructor consumes the whole ITableDataReader, so
 * all data is present once it returns. Lookups then pick the versions whose CreateLsn..DeleteLsn
 * range contains a given LSN, with both ends inclusive. Each stored version writes its row bytes
 * into the shared MemoryPool.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Memory;

namespace Quest.LogReader.SqlServer.PL.SystemTables
{
    internal class SystemTable
    {
        private int m_id;
        private string m_name = string.Empty;
        private bool m_fixChanges = true;

        /// <summary>
        /// Maps each key value, in ascending order, to its versions in the order they were added. A
        /// key may hold several versions, so lookups scan the whole list.
        /// </summary>
        private SortedList<long, List<SystemTableRowVersion>> m_rows = new SortedList<long, List<SystemTableRowVersion>>();

        private ColumnInfo[] m_columns;
        private ColumnInfo m_keyColumn;
        /// <summary>
        /// Holds the columns whose KeyId is above zero, in the order of the table's Columns array.
        /// </summary>
        private ColumnInfo[] m_clusterKeys;

        private MemoryPool m_memory;

        /// <summary>
        /// Throws if no column's Name equals keyColumnName. The read loop then drains the reader,
        /// and the caller is left to close it.
        /// </summary>
        public SystemTable(MemoryPool memory, ITableDataReader reader, string keyColumnName, bool fixChanges)
        {
            m_memory = memory;
            m_id = reader.Table.ObjectID;
            m_name = reader.Table.Name;
            m_columns = reader.Table.Columns;
            m_fixChanges = fixChanges;

            List<ColumnInfo> keys = new List<ColumnInfo>();
            foreach (ColumnInfo column in m_columns)
            {
                if (column.Name == keyColumnName)
                {
                    m_keyColumn = column;
                }
                if (column.KeyId > 0)
                {
                    keys.Add(column);
                }
            }
            if (m_keyColumn == null)
            {
                throw new Exception(Settings.GetString("Error_ColumnNotFound", keyColumnName, reader.Table.Name));
            }

            m_clusterKeys = keys.ToArray();

            while (reader.Read())
            {
                TableRow row = reader.CurrentRow;

                // The key column's value is converted to long, so different key column types all
                // index the same SortedList.
                long keyValue = Convert.ToInt64(row[keyColumnName]);

                List<SystemTableRowVersion> rowVersions;
                if (!m_rows.TryGetValue(keyValue, out rowVersions))
                {
                    rowVersions = new List<SystemTableRowVersion>();
                    m_rows[keyValue] = rowVersions;
                }

                // Rows that share a key value are appended rather than replaced, which keeps every
                // version of a catalog row.
                rowVersions.Add(new SystemTableRowVersion(m_memory, this, row, keyValue));
            }
        }

        public int ID
        {
            get { return m_id; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public bool FixChanges
        {
            get { return m_fixChanges; }
        }

        internal SortedList<long, List<SystemTableRowVersion>> RowVersions
        {
            get { return m_rows; }
        }

        public ColumnInfo[] Columns
        {
            get
            {
                return m_columns;
            }
        }

        public ColumnInfo KeyColumn
        {
            get
            {
                return m_keyColumn;
            }
        }

        public ColumnInfo[] ClusterKeys
        {
            get
            {
                return m_clusterKeys;
            }
        }

        /// <summary>
        /// Unlike FindRows, a key that is missing gets an empty list stored under it. Versions the
        /// caller adds to the returned list are therefore seen by later lookups.
        /// </summary>
        internal List<SystemTableRowVersion> GetAllRows(long key)
        {
            List<SystemTableRowVersion> rows;
            if (!m_rows.TryGetValue(key, out rows))
            {
                rows = new List<SystemTableRowVersion>();
                m_rows[key] = rows;
            }
            return rows;
        }

        /// <summary>
        /// Walks every key in ascending key order and collects each version visible at lsn, with
        /// both bounds inclusive.
        /// </summary>
        internal List<SystemTableRowVersion> GetAllRows(LogLSN lsn)
        {
            List<SystemTableRowVersion> rows = new List<SystemTableRowVersion>();

            foreach (List<SystemTableRowVersion> vers in m_rows.Values)
            {
                foreach (SystemTableRowVersion row in vers)
                {
                    if (row.CreateLsn <= lsn
                        && row.DeleteLsn >= lsn)
                    {
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }
        
        /// <summary>
        /// Returns an empty list, never null, when the key is unknown or no version covers lsn. A
        /// version from 10 to 20 matches at 10, at 20 and at every LSN between.
        /// </summary>
        public List<SystemTableRowVersion> FindRows(long key, LogLSN lsn)
        {
            List<SystemTableRowVersion> rows = new List<SystemTableRowVersion>();

            List<SystemTableRowVersion> vers;
            if (m_rows.TryGetValue(key, out vers))
            {
                foreach (SystemTableRowVersion row in vers)
                {
                    if (row.CreateLsn <= lsn
                        && row.DeleteLsn >= lsn)
                    {
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Returns the first matching version in insertion order, or null. Later versions that also
        /// cover lsn are ignored.
        /// </summary>
        public SystemTableRowVersion FindRow(long key, LogLSN lsn)
        {
            List<SystemTableRowVersion> vers;
            if (m_rows.TryGetValue(key, out vers))
            {
                foreach (SystemTableRowVersion row in vers)
                {
                    if (row.CreateLsn <= lsn
                        && row.DeleteLsn >= lsn)
                    {
                        return row;
                    }
                }
            }
            return null;
        }
    }
}

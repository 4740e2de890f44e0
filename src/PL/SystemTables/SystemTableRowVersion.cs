/*
 * Holds one version of a system table row. The row's bytes are copied into a MemoryPool, and the
 * parsed TableRow is kept only through a weak reference. Row gives back the live object while it
 * survives and otherwise rebuilds it from the pool. Every instance takes a sequence number from a
 * counter shared by all tables.
 */
using System;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Memory;

namespace Quest.LogReader.SqlServer.PL.SystemTables
{
    /// <summary>
    /// internal use, structure of the row
    /// </summary>
    internal class SystemTableRowVersion
    {
        /// <summary>
        /// Shared by all instances. It is incremented before use, so the first version created gets
        /// 1.
        /// </summary>
        private static long s_versionId;

        private SystemTable m_table;
        private long m_rowMemOffset;
        /// <summary>
        /// Lets the garbage collector reclaim the parsed row. m_rowMemOffset keeps the bytes so Row
        /// can rebuild it.
        /// </summary>
        private WeakReference m_rowRef;
        private VersionID m_versionId;
        /// <summary>
        /// Until the LSNs are changed through the setters, a new version covers MinValue to
        /// MaxValue and so matches every LSN in the table lookups.
        /// </summary>
        private LogLSN m_createLsn = LogLSN.MinValue;
        private LogLSN m_deleteLsn = LogLSN.MaxValue;
        private MemoryPool m_memory;

        public SystemTableRowVersion(MemoryPool memory, SystemTable table, TableRow row, long key)
        {
            m_memory = memory;
            m_table = table;
            m_rowMemOffset = m_memory.Write(row.Data, row.Offset, row.Length);
            m_rowRef = new WeakReference(row);

            s_versionId++;
            m_versionId = new VersionID(table.ID, key, s_versionId);
        }

        public VersionID VersionID
        {
            get { return m_versionId; }
        }

        public LogLSN CreateLsn
        {
            get { return m_createLsn; }
            set { m_createLsn = value; }
        }

        public LogLSN DeleteLsn
        {
            get { return m_deleteLsn; }
            set { m_deleteLsn = value; }
        }

        public SystemTable Table
        {
            get { return m_table; }
        }

        /// <summary>
        /// A reclaimed row is rebuilt against the table's current Columns and stored in the weak
        /// reference again. Repeated reads reuse it for as long as it stays alive.
        /// </summary>
        public TableRow Row
        {
            get
            {
                TableRow row = null;
                if (m_rowRef.IsAlive)
                {
                    row = m_rowRef.Target as TableRow;
                }
                if (row == null)
                {
                    using (MemoryLink link = m_memory.Read(m_rowMemOffset))
                    {
                        // Copies the bytes into a new array starting at zero, so the new row does
                        // not refer to the link's buffer once the link is disposed.
                        byte[] data = new byte[link.Length];
                        Array.Copy(link.Data, link.Offset, data, 0, link.Length);

                        row = new TableRow(data, 0, data.Length, m_table.Columns);
                        m_rowRef.Target = row;
                    }
                }
                return row;
            }
        }
    }
}

/*
 * Holds one version of a boot page row as raw bytes, together with the LSN range in which that
 * version is valid, and decodes the bytes into a DatabaseInfo on demand. A version built from a
 * page row is valid over the whole log, LogLSN.MinValue to MaxValue; the other constructor takes
 * an explicit range.
 */
using System;
using System.Runtime.InteropServices;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL.SystemTables
{
    internal class BootRowVersion
    {
        private LogLSN          m_createLsn;
        private LogLSN          m_deleteLsn;
        private byte[]          m_data;

        public BootRowVersion(PageRow row)
        {
            // Copies at least the size of DBINFO even when the row's null offset is smaller, so
            // the buffer always spans a whole structure.
            int size = Math.Max(row.NullOffset, Marshal.SizeOf(typeof(DBINFO)));
            m_data = DataReader.ExtractBytes(row.Data, row.Offset, size);
            
            m_createLsn = LogLSN.MinValue;
            m_deleteLsn = LogLSN.MaxValue;
        }   
        
        public BootRowVersion(byte[] data, LogLSN createLsn, LogLSN deleteLsn)
        {
            m_data      = data;
            m_createLsn = createLsn;
            m_deleteLsn = deleteLsn;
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

        public byte[] Data
        {
            get { return m_data; }
        }
        
        public DatabaseInfo DbInfo
        {
            get 
            { 
                // Decodes the bytes again on each read and returns a new DatabaseInfo every time.
                DBINFO dbinfo = (DBINFO)DataReader.ReadStruct(m_data, 0, typeof(DBINFO));
                return new DatabaseInfo(dbinfo);
            }
        }
    }
}

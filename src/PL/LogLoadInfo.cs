/*
 * Carries what is needed to load one log segment: the kind of source, the LogDetailInfo it came
 * from, and position, size, stream or SQL connection, handle and media id. FileID and Parity are
 * copied from the detail at construction. FileID is read-only afterwards, while Parity can still
 * be set here without touching the detail. Close releases only the stream. CompareTo orders loads
 * by FileID, then first LSN, then record count.
 */
namespace Quest.LogReader.SqlServer.PL
{
    using System;
    using System.IO;
    using System.Data.SqlClient;

    internal class LogLoadInfo : IComparable
    {
        /// <summary>
        /// Source kinds; Unknown is 0, so it is also the default value of an unset field of this
        /// type.
        /// </summary>
        public enum LogLoadType
        {
            Unknown = 0,
            Database = 1,
            LogFile = 2,
            NativeBackup = 3,
            SlsBackup = 4,
        }

        #region Private fields...
        private LogLoadType m_loaderType;
        private LogDetailInfo m_detail;
        private int m_fileId;
        private int m_handle;
        private int m_mediaId;
        private long m_offset;
        private long m_size;
        private Stream m_stream;
        private int m_parity;
        private long m_recordCount;
        private SqlConnection m_connection;
        /// <summary>
        /// Defaults to MinValue, so a load whose first LSN was never set sorts ahead of others with
        /// the same FileID.
        /// </summary>
        private LogLSN m_firstLsn = LogLSN.MinValue;
        #endregion

        public LogLoadInfo(LogLoadType loaderType, LogDetailInfo detail)
        {
            this.m_loaderType = loaderType;
            this.m_detail = detail;
            // A snapshot of SeqNo; a later change to the detail's SeqNo does not change FileID or
            // the sort order.
            this.m_fileId = detail.SeqNo;
            this.m_parity = detail.Parity;
        }

        #region Public properties...
        public LogLoadType LoaderType
        {
            get { return this.m_loaderType; }
        }

        public LogDetailInfo Detail
        {
            get { return this.m_detail; }
        }

        public int FileID
        {
            get { return this.m_fileId; }
        }

        public int MediaId
        {
            get { return this.m_mediaId; }
            set { this.m_mediaId = value; }
        }

        public long Offset
        {
            get { return this.m_offset; }
            set { this.m_offset = value; }
        }

        public long Size
        {
            get { return this.m_size; }
            set { this.m_size = value; }
        }

        public Stream Stream
        {
            get { return m_stream; }
            set { m_stream = value; }
        }

        public int Handle
        {
            get { return this.m_handle; }
            set { this.m_handle = value; }
        }

        public SqlConnection Connection
        {
            get { return this.m_connection; }
            set { this.m_connection = value; }
        }

         public int Parity
        {
            get { return this.m_parity; }
            set { this.m_parity = value; }
        }

        public long RecordCount
        {
            get { return this.m_recordCount; }
            set { this.m_recordCount = value; }
        }

        public LogLSN FirstLsn
        {
            get { return this.m_firstLsn; }
            set { this.m_firstLsn = value; }
        }
        #endregion

        /// <summary>
        /// Clears the field after closing, so calling Close again does nothing. Connection is left
        /// open and stays the caller's to dispose.
        /// </summary>
        public void Close()
        {
            if (m_stream != null)
                m_stream.Close();
            m_stream = null;
        }

        #region IComparable Members

        /// <summary>
        /// Three-level order: FileID, then FirstLsn, then RecordCount. For example, two loads with
        /// FileID 3 and equal LSNs are ordered by record count, so the one with 10 records comes
        /// before the one with 20.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is LogLoadInfo)
            {
                int result = this.m_fileId.CompareTo(((LogLoadInfo)obj).m_fileId);
                if (result == 0)
                {
                    result = this.m_firstLsn.CompareTo(((LogLoadInfo)obj).m_firstLsn);
                    if (result == 0)
                        return this.m_recordCount.CompareTo(((LogLoadInfo)obj).m_recordCount);
                    return result;
                }
                else
                    return result;
            }
            // Any object that is not a LogLoadInfo, null included, makes this instance sort first.
            return -1;
        }

        #endregion
    }
}

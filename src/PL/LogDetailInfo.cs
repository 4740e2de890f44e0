/*
 * Describes one numbered segment inside a log file: its owning LogFileInfo, sequence number,
 * offset, size, status, parity, and first LSN and date. UsedSize and RecordCount start at -1,
 * meaning not yet known, and UsedPercent passes that state on as -1. The natural order compares
 * SeqNo only; the nested OffsetComparer orders by Offset, then SeqNo, which LogFileInfo relies on
 * before removing duplicate offsets.
 */
namespace Quest.LogReader.SqlServer.PL
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class LogDetailInfo : IComparable
    {
        private LogFileInfo m_owner;
        private int m_seqno;
        private long m_size;
        private long m_offset;
        private int m_status;
        private int m_parity;
        private bool m_loaded;
        /// <summary>
        /// -1 marks a used size that has not been read; UsedPercent and LogFileInfo's totals check
        /// for it.
        /// </summary>
        private long m_usesize = -1;
        /// <summary>
        /// -1 until a record count is known.
        /// </summary>
        private long m_recCount = -1;
        private string m_createlsn = String.Empty;
        /// <summary>
        /// Defaults to LogLSN.MinValue, so an unset LSN sorts before every real one.
        /// </summary>
        private LogLSN m_firstlsn = LogLSN.MinValue;
        private DateTime m_firstdate = DateTime.MinValue;

        /// <summary>
        /// Internal, so segments are created through LogFileInfo.AddDetail, which also registers
        /// them in the owner's list.
        /// </summary>
        internal LogDetailInfo(LogFileInfo owner)
        {
            this.m_owner = owner;
        }

        #region Public properties
        public LogFileInfo Owner
        {
            get { return m_owner; }
            // Internal setter, used when LogFileInfo.AddDetail(LogDetailInfo) takes over an
            // existing segment.
            internal set { m_owner = value; }
        }

        public int SeqNo
        {
            get { return m_seqno; }
            set { m_seqno = value; }
        }

        public long Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public long Offset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }

        public long UsedSize
        {
            get { return this.m_usesize; }
            set { this.m_usesize = value; }
        }

        public long RecordCount
        {
            get { return this.m_recCount; }
            set { this.m_recCount = value; }
        }

        public int Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        public int Parity
        {
            get { return this.m_parity; }
            set { this.m_parity = value; }
        }

        /// <summary>
        /// Percentage of the segment's space after its first 8192 bytes. For example, Size 16384
        /// and UsedSize 4096 give 4096 / 8192 * 100 = 50. Size 0 returns 0 before the unknown
        /// check, so a zero-size segment reports 0 even when its used size is -1.
        /// </summary>
        public double UsedPercent
        {
            get
            {
                if (this.m_size == 0)
                    return 0;
                if (UsedSize < 0)
                    return -1;

                return (((double)(this.m_usesize)) / ((double)(this.m_size - 8192))) * (double)100;
            }
        }

        public string CreateLsn
        {
            get { return m_createlsn; }
            set { m_createlsn = value; }
        }

        public LogLSN FirstLsn
        {
            get { return m_firstlsn; }
            set { m_firstlsn = value; }
        }

        public DateTime FirstDate
        {
            get { return m_firstdate; }
            set { m_firstdate = value; }
        }

        /// <summary>
        /// Internal flag with no logic of its own; its value is set and read by other code in the
        /// assembly.
        /// </summary>
        internal bool Loaded
        {
            get { return m_loaded; }
            set { m_loaded = value; }
        }
        #endregion Public properties

        #region IComparable Members

        /// <summary>
        /// Orders by SeqNo alone, so two segments at different offsets with the same SeqNo compare
        /// as equal. Anything that is not a LogDetailInfo, null included, sorts as greater.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is LogDetailInfo)
            {
                LogDetailInfo detail = (LogDetailInfo)obj;
                return m_seqno.CompareTo(detail.m_seqno);
            }
            return -1;
        }

        #endregion

        #region Private Classes...
        internal class OffsetComparer : IComparer, IComparer<LogDetailInfo>
        {
            #region IComparer Members

            /// <summary>
            /// Non-generic entry point for List.Sort and ArrayList; it casts with as and forwards
            /// to the typed overload.
            /// </summary>
            public int Compare(object x, object y)
            {
                return this.Compare(x as LogDetailInfo, y as LogDetailInfo);
            }

            #endregion

            #region IComparer<LogDetailInfo> Members
            public int Compare(LogDetailInfo x, LogDetailInfo y)
            {
                // Offset is the primary key and SeqNo the tiebreaker. Equal offsets therefore end
                // up with the highest SeqNo last, which SqueezeDetails keeps.
                int result = x.Offset.CompareTo(y.Offset);
                if (result == 0)
                    return x.SeqNo.CompareTo(y.SeqNo);
                return result;
            }
            #endregion
        }
        #endregion
    }
}

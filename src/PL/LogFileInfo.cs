/*
 * Holds one log file's identity and size settings together with its list of segment details. It
 * totals used space over those segments. The internal methods build the list, sort it by offset
 * and squeeze out entries that share an offset. The squeeze only compares neighbours, so
 * SortDetailsByOffset must run before it. UsedSize and UsedPercent give -1 as soon as any counted
 * segment's used size is still unknown.
 */
namespace Quest.LogReader.SqlServer.PL
{
    using System;
    using System.Collections.Generic;

    public class LogFileInfo
    {
        // Fields...
        private int m_handle;
        private string m_name = String.Empty;
        private string m_filename = String.Empty;
        private int m_fileid;
        private long m_size;
        private string m_maxsize = String.Empty;
        private string m_growth = String.Empty;
        /// <summary>
        /// Owned list; Details hands out only copies, so changes go through the internal methods.
        /// </summary>
        private List<LogDetailInfo> m_details = new List<LogDetailInfo>();

        public LogFileInfo()
        {
        }

        #region Properties
        public int Handle
        {
            get { return m_handle; }
            set { m_handle = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string FileName
        {
            get { return m_filename; }
            set { m_filename = value; }
        }

        public int FileId
        {
            get { return m_fileid; }
            set { m_fileid = value; }
        }

        public long Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public string MaxSize
        {
            get { return m_maxsize; }
            set { m_maxsize = value; }
        }

        /// <summary>
        /// Sums used space over segments with SeqNo above zero; segments with SeqNo zero or below
        /// are skipped entirely. A single counted segment still at -1 makes the whole result -1
        /// rather than a partial sum.
        /// </summary>
        public long UsedSize
        {
            get
            {
                long size = 0;
                foreach(LogDetailInfo detail in this.m_details)
                    if (detail.SeqNo > 0)
                    {
                        if (detail.UsedSize < 0)
                            return -1;
                        size += detail.UsedSize;
                    }
                return size;
            }
        }

        /// <summary>
        /// Counts used space only from segments with SeqNo above zero, but the capacity takes every
        /// segment minus its 8192-byte first part. Example: two 16384-byte segments, SeqNo 1 using
        /// 4096 and SeqNo 0, give 4096 / (8192 + 8192) * 100 = 25.
        /// </summary>
        public double UsedPercent
        {
            get
            {
                long size = 0;
                long usedsize = 0;
                foreach(LogDetailInfo detail in this.m_details)
                {
                    if (detail.SeqNo > 0)
                    {
                        if (detail.UsedSize < 0)
                            return -1;
                        usedsize += detail.UsedSize;
                    }
                    size += (detail.Size - 8192L);
                }
                // Guards the division when there are no segments or their capacity sums to zero.
                if (size == 0)
                    return 0;
                return (((double)usedsize) / ((double)size)) * (double)100;
            }
        }

        public string Growth
        {
            get { return m_growth; }
            set { m_growth = value; }
        }

        /// <summary>
        /// Returns a fresh array each call, so callers cannot add or remove entries in the internal
        /// list.
        /// </summary>
        public LogDetailInfo[] Details
        {
            get { return this.m_details.ToArray(); }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Returns an existing segment matching both offset and SeqNo rather than adding a
        /// duplicate; the lookup is a linear scan, so a match takes no extra list entry.
        /// </summary>
        internal LogDetailInfo AddDetail(long offset, int seqNo)
        {
            foreach ( LogDetailInfo detail in this.m_details )
                if (detail.Offset == offset && detail.SeqNo == seqNo)
                    return detail;

            LogDetailInfo detailInfo = new LogDetailInfo(this);
            detailInfo.Offset = offset;
            detailInfo.SeqNo = seqNo;
            this.m_details.Add(detailInfo);
            return detailInfo;
        }

        /// <summary>
        /// Appends without a duplicate check and takes ownership by setting Owner, even if the
        /// detail belonged to another file.
        /// </summary>
        internal void AddDetail(LogDetailInfo detailInfo)
        {
            this.m_details.Add(detailInfo);
            detailInfo.Owner = this;
        }

        internal void ClearDetails()
        {
            this.m_details.Clear();
        }

        internal void SortDetailsByOffset()
        {
            this.m_details.Sort(new LogDetailInfo.OffsetComparer());
        }

        /// <summary>
        /// Walks from the end so that RemoveAt does not shift entries still to be visited. For each
        /// run of equal offsets it keeps the last entry, which after sorting is the highest SeqNo.
        /// Example: [0/seq 3, 0/seq 5, 8192/seq 6] becomes [0/seq 5, 8192/seq 6].
        /// </summary>
        internal void SqueezeDetails()
        {
            LogDetailInfo prior = null;
            for ( int index = this.m_details.Count - 1; index >= 0; index-- )
            {
                LogDetailInfo detail = this.m_details[index];
                if (prior != null && prior.Offset == detail.Offset)
                {
                    this.m_details.RemoveAt(index);
                    continue;
                }
                prior = detail;
            }
        }
        #endregion
    }
}

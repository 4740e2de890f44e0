/*
 * Counts transaction log records: all records seen, row inserts, updates and deletes both in total
 * and per table, table create, alter and drop commands, and begun, committed and aborted
 * transactions. Calculate resets everything, sets a date window, and passes every reader record
 * inside the window to Append(LogRecord), reporting progress and stopping on cancellation. Append
 * with a start index extends an existing result over later records using the same window.
 * Per-table counts live in TableInfo objects held both in a list for output and in a name index
 * for lookup, which Copy and Clear keep in step.
 */
using System;
using System.Collections.Generic;

using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
    public class StatisticInfo
    {
        //=========================================================================
        private LogLSN   m_lsnFirst = null;
        private LogLSN   m_lsnLast  = null;
        /// <summary>
        /// Counts every appended record of any kind, not only data changes.
        /// </summary>
        private int m_recTotal    = 0;
        private int m_recInsert   = 0;
        private int m_recUpdate   = 0;
        private int m_recDelete   = 0;
        private int m_objInsert   = 0;
        private int m_objUpdate   = 0;
        private int m_objDelete   = 0;
        private int m_transTotal  = 0;
        private int m_transCommit = 0;
        private int m_transAbort  = 0;
        private int m_transUser   = 0;
        private int m_transSystem = 0;
        /// <summary>
        /// The default window MinValue..MaxValue admits every date; Clear(true) restores it.
        /// </summary>
        private DateTime m_dateFirst = DateTime.MinValue;
        private DateTime m_dateLast  = DateTime.MaxValue;
        private List<TableInfo>           m_tables     = new List<TableInfo>();
        /// <summary>
        /// Keyed by the owner-qualified name and holding the same TableInfo instances as m_tables,
        /// so increments made through the index show up in the list.
        /// </summary>
        private Dictionary<string,TableInfo> m_tableIndex = new Dictionary<string,TableInfo>();

        //=========================================================================
        public DateTime DateFirst  { get { return m_dateFirst; } }
        public DateTime DateLast   { get { return m_dateLast; } }
        public LogLSN    LsnFirst   { get { return m_lsnFirst; } }
        public LogLSN    LsnLast    { get { return m_lsnLast; } }
        public int  RecTotal     { get { return m_recTotal; } }
        public int  RecInsert    { get { return m_recInsert; } }
        public int  RecUpdate    { get { return m_recUpdate; } }
        public int  RecDelete    { get { return m_recDelete; } }
        public int  ObjInsert    { get { return m_objInsert; } }
        public int  ObjUpdate    { get { return m_objUpdate; } }
        public int  ObjDelete    { get { return m_objDelete; } }
        public int  TransTotal   { get { return m_transTotal; } }
        public int  TransCommit  { get { return m_transCommit; } }
        public int  TransAbort   { get { return m_transAbort; } }
        public int  TransUser    { get { return m_transUser; } }
        public int  TransSystem  { get { return m_transSystem; } }
        /// <summary>
        /// Returns the live list, not a copy; Calculate sorts it by name only when it finishes.
        /// </summary>
        public List<TableInfo> TableChanges { get { return m_tables; } }

        public StatisticInfo()
        {
        }

        /// <summary>
        /// Shares the source's LSN and TableInfo objects instead of cloning them, so a later Append
        /// on either instance changes table counts seen by both.
        /// </summary>
        public void Copy(StatisticInfo source)
        {
            m_dateFirst  = source.m_dateFirst;
            m_dateLast   = source.m_dateLast;
            m_lsnFirst   = source.m_lsnFirst;
            m_lsnLast    = source.m_lsnLast;
            m_recTotal    = source.m_recTotal;
            m_recInsert   = source.m_recInsert;
            m_recUpdate   = source.m_recUpdate;
            m_recDelete   = source.m_recDelete;
            m_objInsert   = source.m_objInsert;
            m_objUpdate   = source.m_objUpdate;
            m_objDelete   = source.m_objDelete;
            m_transTotal  = source.m_transTotal;
            m_transCommit = source.m_transCommit;
            m_transAbort  = source.m_transAbort;
            m_transUser   = source.m_transUser;
            m_transSystem = source.m_transSystem;
            m_tables.Clear();
            m_tableIndex.Clear();
            m_tables.AddRange(source.m_tables);
            // Rebuilds the index from the copied list; a repeated name in the source list makes
            // Dictionary.Add throw.
            foreach (TableInfo table in m_tables)
                m_tableIndex.Add(table.Name, table);
        }

        public void Clear(bool clearDates)
        {
            // Passing false keeps the date window, so a later Append(reader, startIndex) still
            // filters by it.
            if (clearDates == true)
            {
                m_dateFirst = DateTime.MinValue;
                m_dateLast  = DateTime.MaxValue;
            }

            m_lsnFirst   = null;
            m_lsnLast    = null;
            m_recTotal    = 0;
            m_recInsert   = 0;
            m_recUpdate   = 0;
            m_recDelete   = 0;
            m_objInsert   = 0;
            m_objUpdate   = 0;
            m_objDelete   = 0;
            m_transTotal  = 0;
            m_transCommit = 0;
            m_transAbort  = 0;
            m_transUser   = 0;
            m_transSystem = 0;
            m_tables.Clear();
            m_tableIndex.Clear();
        }
        
        public void Calculate(LogReaderSQL reader, DateTime dateFirst, DateTime dateLast, ICallbackHandler callback)
        {
            // Clearing first means no earlier run leaves anything behind; on cancellation or any
            // exception the object is cleared again, so a caller never sees a partial result.
            Clear(true);
            try
            {
                m_dateFirst = dateFirst;
                m_dateLast  = dateLast;

                int  percent = 0;
                long fullcnt = reader.Records.Count;
                for (long i = 0; i < fullcnt; i++)
                {
                    LogRecord record = reader.Records[i];
                    if (record.OperationDate >= m_dateFirst && record.OperationDate <= m_dateLast)
                        Append(record);
                
                    if (callback != null)
                    {
                        // Example: with 200 records, i = 37 gives 18. ProgressStep fires only when
                        // this integer changes, so at most about 100 times, and 100 itself is
                        // never reported because i stays below fullcnt. With no records the loop
                        // never runs, so there is no division by zero.
                        int value = (int)((i * 100) / fullcnt);
                        if (value != percent)
                        {
                            percent = value;
                            callback.ProgressStep(percent);
                        }

                        if (callback.IsCanceled == true)
                            break;
                    }
                }
                
                if (callback != null && callback.IsCanceled == true)
                {
                    Clear(true);
                    return;
                }
                // Sorting uses TableInfo.CompareTo, which orders by name ignoring case.
                m_tables.Sort();
            }
            catch
            {
                Clear(true);
                throw;
            }
        }
        
        public void Append(LogReaderSQL reader, long startIndex)
        {
            // Neither resets nor sorts, so tables first seen here are added at the end of
            // TableChanges.
            for (long i = startIndex; i < reader.Records.Count; i++)
            {
                LogRecord record = reader.Records[i];
                if (record.OperationDate >= m_dateFirst && record.OperationDate <= m_dateLast)
                    Append(record);
            }
        }

        public void Append(LogRecord record)
        {
            m_recTotal++;
            // The first appended record sets LsnFirst and each record overwrites LsnLast, so both
            // follow the order of appending.
            if (m_lsnFirst == (LogLSN)null)
                m_lsnFirst = record.CurrentLSN;
            m_lsnLast = record.CurrentLSN;

            if (record.IsDML)
            {
                // Example: owner dbo and object Orders give the key dbo.Orders, while an empty
                // owner leaves just Orders. The entry is created before the switch, so it appears
                // even when the operation changes no counter.
                string dboName = record.Owner != String.Empty ? record.Owner + '.' + record.ObjectName : record.ObjectName;
                TableInfo tableInfo;
                if (!m_tableIndex.TryGetValue(dboName, out tableInfo))
                {
                    tableInfo = new TableInfo(dboName);
                    m_tableIndex[dboName] = tableInfo;
                    m_tables.Add(tableInfo);
                }

                // Both kinds of row modification count as updates; header modifications and other
                // DML operations change no counter.
                switch (record.Operation)
                {
                    case LogOperation.LOP_INSERT_ROWS   : m_recInsert++; tableInfo.m_insert++; break;
                    case LogOperation.LOP_DELETE_ROWS   : m_recDelete++; tableInfo.m_delete++; break;
                    case LogOperation.LOP_MODIFY_ROW    : 
                    case LogOperation.LOP_MODIFY_COLUMNS: m_recUpdate++; tableInfo.m_update++; break;
                    case LogOperation.LOP_MODIFY_HEADER :
                    {
                        break;
                    }
                }
                // DML records return here and never reach the transaction counters.
                return;
            }

            if (record.IsDDL)
            {
                // Command types other than table create, drop and alter are ignored.
                switch (record.CommandType)
                {
                    case LogCommandType.TableCreate:
                    {
                        m_objInsert++;
                        break;
                    }
                    case LogCommandType.TableDrop:
                    {
                        m_objDelete++;
                        break;
                    }
                    case LogCommandType.TableAlter:
                    {
                        m_objUpdate++;
                        break;
                    }
                }
                return;
            }
            
            // Only records that are neither DML nor DDL reach here. A begin counts as user when
            // its type is DATABASE and as system otherwise, so TransUser plus TransSystem always
            // equals TransTotal.
            switch (record.Operation)
            {
                case LogOperation.LOP_BEGIN_XACT  : 
                    m_transTotal++; 
                    if (record.LOP_BEGIN_XACT_Type == TransactionType.DATABASE)
                        m_transUser++;
                    else
                        m_transSystem++;
                    break;
                case LogOperation.LOP_COMMIT_XACT : m_transCommit++; break;
                case LogOperation.LOP_ABORT_XACT  : m_transAbort++;  break;
            }
        }

        //===================================================================
        public class TableInfo : System.IComparable
        {
            private string m_name;
            /// <summary>
            /// Internal so StatisticInfo.Append can increment these directly while outside code can
            /// only read them through the properties.
            /// </summary>
            internal int m_insert;
            internal int m_update;
            internal int m_delete;

            //=========================================================================
            public string Name   { get { return m_name; } }
            public int Insert { get { return m_insert; } }
            public int Update { get { return m_update; } }
            public int Delete { get { return m_delete; } }

            public TableInfo(string name)
            {
                m_name = name;
            }

            public int CompareTo(object obj)
            {
                // Ignores case, so dbo.Orders and DBO.orders sort as equal; comparing with
                // anything but a TableInfo throws from the cast.
                return String.Compare(m_name, ((TableInfo)obj).m_name, true);
            }
        }
    }
}

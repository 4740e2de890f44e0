/*
 * Provides a light reference to a log record by index, the paged record collection whose page
 * limits depend on the reader's memory mode, and a holder for log settings. The referer and the
 * collection both resolve records through the LogReaderSQL they were given.
 */
using System;

using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Memory;
using Quest.Windows.Utils.Logger;


namespace Quest.LogReader.SqlServer.PL
{
    /// <summary>
    /// Keeps the record's index rather than the record itself, and looks it up in m_reader.Records
    /// on each Record access.
    /// </summary>
    public class LogRecordReferer
    {
        private long m_recordIndex;
        private LogCommandType m_commandType;
        private string m_tableName;
        private LogReaderSQL m_reader;

        public LogRecordReferer(LogRecord record, LogReaderSQL reader)
        {
            m_recordIndex = record.Index;
            m_reader = reader;
            m_commandType = record.CommandType;
            // DML records use ObjectName. DDL records take the parent object's name, else the old
            // object's, else the new object's. Any other record keeps the empty string.
            m_tableName = string.Empty; 
            // find related table name according operation type
            if (record.IsDML)
                m_tableName = record.ObjectName;
            else if (record.IsDDL)
            {
                if (record.DDLInfo.ParentInfo != null)
                    m_tableName = record.DDLInfo.ParentInfo.Name;
                else if (record.DDLInfo.OldObjectInfo != null)
                    m_tableName = record.DDLInfo.OldObjectInfo.Name;
                else if (record.DDLInfo.NewObjectInfo != null)
                    m_tableName = record.DDLInfo.NewObjectInfo.Name;
            }
        }
        public LogRecord Record
        {
            get { return m_reader.Records[m_recordIndex]; }
        }
    }
    /// <summary>
    /// Class represents paged collection of operations from transaction log.
    /// </summary>
    public class LogRecordCollection : LogPagedCollectionT<LogRecord, LogLSN>
	{
		public LogRecordCollection(LogReaderSQL reader)
			: base(reader)
		{
		}
		protected internal override int PageMaxSize
		{
			get
			{
				// With MinimalMemoryUsage the limits are fixed at 17500 and 10000 instead of the
				// LogReaderSQL defaults.
				if (Reader.MinimalMemoryUsage)
					return 17500;
				return LogReaderSQL.PageMaxSize;
			}
		}
		protected internal override int PageMinSize
		{
			get
			{
				if (Reader.MinimalMemoryUsage)
					return 10000;
				return LogReaderSQL.PageMinSize;
			}
		}
	}
    /// <summary>
    /// Plain holder for two values; nothing here reads or checks them.
    /// </summary>
    public class LogSettings
    {
        private bool m_autoSrink = false;
        private string m_recovery = string.Empty;
        public LogSettings()
        { }
        public bool IsAutoShrink
        {
            get { return m_autoSrink; }
            set { m_autoSrink = value; }
        }
        public string Recovery
        {
            get { return m_recovery; }
            set { m_recovery = value; }
        }
    }
}

/*
 * Wraps the log reader's objects for callers, turning most values into strings or plain numbers.
 * LogReaderSSWrapper owns the LogReaderSQL and is the way in. Its Enum methods hand each log file,
 * command, record or transaction, wrapped, to an EnumDelegate callback that returns false to stop.
 * After Close clears the reader, its data properties throw ArgumentException, OpenMode reports
 * "Not Open" and the Enum methods return without calling back. The other wrappers hold a reference
 * to what they wrap and read through it on each property access.
 */
namespace Quest.LogReader.SqlServer.Wrappers
{
    #region Using directives

    using System;
    using System.IO;

    using Quest.LogReader.SqlServer.PL;

    #endregion Using directives

    /// <summary>
    /// Exposes one physical log file; its virtual log files come from the Details array.
    /// </summary>
    public class LogFileWrapper
    {
        #region Public Methods
        internal LogFileWrapper(LogFileInfo logFile)
        {
            m_logFile = logFile;
        }

        #endregion Public Methods

        #region Properties

        internal LogFileInfo LogFile
        {
            get { return m_logFile; }
        }

        public int FileID
        {
            get { return m_logFile.FileId; }
        }

        public string Name
        {
            get { return m_logFile.Name; }
        }

        public string Path
        {
            get { return m_logFile.FileName; }
        }

        public string Growth
        {
            get { return m_logFile.Growth; }
        }

        public string MaxSize
        {
            get { return m_logFile.MaxSize; }
        }

        public long Size
        {
            get { return m_logFile.Size; }
        }

        #endregion Properties

        #region Enumeration methods

        /// <summary>
        /// Visits Details in array order, wrapping each entry in a new VirtualLogFileWrapper, and
        /// stops at the first callback that returns false.
        /// </summary>
        public void EnumVirtualFiles(EnumDelegate callback)
        {
            for (int i = 0; i < m_logFile.Details.Length; i++)
            {
                if (!callback(new VirtualLogFileWrapper(m_logFile.Details[i])))
                {
                    break;
                }
            }
        }

        #endregion Enumeration methods

        #region Private Fields

        private LogFileInfo m_logFile;

        #endregion Private Fields
    }


    /// <summary>
    /// The reader is taken as given, and the wrapper counts as open for as long as it holds the
    /// reference.
    /// </summary>
    public class LogReaderSSWrapper
    {
        #region Public Methods

        public LogReaderSSWrapper(LogReaderSQL reader)
        {
            m_reader = reader;
        }

        /// <summary>
        /// Releases the reader once. Clearing the field makes a second Close do nothing and puts
        /// the wrapper into the closed state that every property checks.
        /// </summary>
        public void Close()
        {
            if (m_reader != null)
            {
                m_reader.UnInitialize();
                m_reader = null;
            }
        }

        #endregion Public Methods

        #region Properties

        internal LogReaderSQL Reader
        {
            get { return m_reader; }
        }

        public string OpenMode
        {
            get
            {
                // Reports the closed state as text instead of throwing, unlike the other data
                // properties.
                if (m_reader == null)
                {
                    return "Not Open";
                }

                return m_reader.LoadParameters.LoadMode.ToString();
            }
        }

        public string OpenSource
        {
            get
            {
                if (m_reader == null)
                {
                    // Every data property below throws this same ArgumentException once Close has
                    // run.
                    throw new ArgumentException("Log Reader is closed.");
                }

                return m_reader.Server;
            }
        }

        public string DatabaseName
        {
            get
            {
                if (m_reader == null)
                {
                    throw new ArgumentException("Log Reader is closed.");
                }

                return m_reader.Database;
            }
        }

        public string FirstLSN
        {
            get
            {
                if (m_reader == null)
                {
                    throw new ArgumentException("Log Reader is closed.");
                }

                return m_reader.Records.FirstKey.ToString();
            }
        }

        public string LastLSN
        {
            get
            {
                if (m_reader == null)
                {
                    throw new ArgumentException("Log Reader is closed.");
                }

                return m_reader.Records.LastKey.ToString();
            }
        }

        public DateTime FirstDate
        {
            get
            {
                if (m_reader == null)
                {
                    throw new ArgumentException("Log Reader is closed.");
                }

                return m_reader.Records.FirstDate;
            }
        }

        public DateTime LastDate
        {
            get
            {
                if (m_reader == null)
                {
                    throw new ArgumentException("Log Reader is closed.");
                }

                return m_reader.Records.LastDate;
            }
        }

        public long RecordCount
        {
            get
            {
                if (m_reader == null)
                {
                    throw new ArgumentException("Log Reader is closed.");
                }

                return m_reader.Records.Count;
            }
        }

        public long CommandCount
        {
            get
            {
                if (m_reader == null)
                {
                    throw new ArgumentException("Log Reader is closed.");
                }

                return m_reader.Commands.Count;
            }
        }

        public long TransactionCount
        {
            get
            {
                if (m_reader == null)
                {
                    throw new ArgumentException("Log Reader is closed.");
                }

                return m_reader.Transactions.Count;
            }
        }

        /// <summary>
        /// The Enum methods check this, so a closed wrapper yields nothing rather than throwing.
        /// </summary>
        public bool IsOpen
        {
            get { return m_reader != null; }
        }

        #endregion Properties

        #region Enumeration methods

        /// <summary>
        /// Visits every command by index in order and stops at the first false from the callback.
        /// </summary>
        public void EnumCommands(EnumDelegate callback)
        {
            if (!IsOpen)
            {
                return;
            }

            for (long i = 0; i < m_reader.Commands.Count; i++)
            {
                if (!callback(new CommandWrapper(m_reader.Commands[i])))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Filters by date in two steps. Whole pages whose date range lies entirely outside the
        /// window are skipped without being read; pages that overlap are loaded with ReadPage, and
        /// then each command is tested on its own. Both bounds are inclusive, and DateTime.MinValue
        /// for after or DateTime.MaxValue for before switches that bound off. For example, with
        /// after at 10:00 a page ending at 09:59 is never read, while a command at exactly 10:00 is
        /// reported.
        /// </summary>
        public void EnumCommands(EnumDelegate callback, DateTime after, DateTime before)
        {
            if (!IsOpen)
            {
                return;
            }

            for (int i = 0; i < m_reader.Commands.PagesCount; i++)
            {
                LogPageT<LogCommand, LogLSN> page = m_reader.Commands.Pages[i];
                if (after != DateTime.MinValue && page.LastDate < after)
                {
                    continue;
                }
                if (before != DateTime.MaxValue && page.FirstDate > before)
                {
                    continue;
                }

                // Loads the page's records before they are read from page.Records; skipped pages
                // are never loaded.
                m_reader.Commands.ReadPage(page);

                for (int j = 0; j < page.RecordCount; j++)
                {
                    LogCommand command = page.Records[j];
                    if (after != DateTime.MinValue && command.CurrentDate < after)
                    {
                        continue;
                    }
                    if (before != DateTime.MaxValue && command.CurrentDate > before)
                    {
                        continue;
                    }

                    if (!callback(new CommandWrapper(command)))
                    {
                        // Uses return rather than break, so a stop request also ends the outer
                        // page loop.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Visits every record by index in order and stops at the first false from the callback.
        /// </summary>
        public void EnumRecords(EnumDelegate callback)
        {
            if (!IsOpen)
            {
                return;
            }

            for (long i = 0;  i < m_reader.Records.Count; i++)
            {
                if (!callback(new RecordWrapper(m_reader.Records[i])))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same two-step filter as the dated EnumCommands. Pages outside the window are
        /// skipped unread, then each record in a loaded page is tested against inclusive bounds,
        /// with MinValue and MaxValue meaning no bound.
        /// </summary>
        public void EnumRecords(EnumDelegate callback, DateTime after, DateTime before)
        {
            if (!IsOpen)
            {
                return;
            }

            for (int i = 0; i < m_reader.Records.PagesCount; i++)
            {
                LogPageT<LogRecord, LogLSN> page = m_reader.Records.Pages[i];
                if (after != DateTime.MinValue && page.LastDate < after)
                {
                    continue;
                }
                if (before != DateTime.MaxValue && page.FirstDate > before)
                {
                    continue;
                }

                m_reader.Records.ReadPage(page);

                for (int j = 0; j < page.RecordCount; j++)
                {
                    LogRecord record = page.Records[j];
                    if (after != DateTime.MinValue && record.CurrentDate < after)
                    {
                        continue;
                    }
                    if (before != DateTime.MaxValue && record.CurrentDate > before)
                    {
                        continue;
                    }

                    if (!callback(new RecordWrapper(record)))
                    {
                        return;
                    }
                }
            }
        }

        public void EnumTransactions(EnumDelegate callback)
        {
            if (!IsOpen)
            {
                return;
            }

            for (long i = 0; i < m_reader.Transactions.Count; i++)
            {
                if (!callback(new TransactionWrapper(m_reader.Transactions[i])))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Keeps transactions that overlap the window, not only those inside it. One is dropped
        /// only when it ended at or before after, or began at or after before. A time equal to
        /// DateTime.MinValue counts as unknown and never excludes. For example, with after at
        /// 10:00, a transaction ending at 10:00 is dropped, one ending at 10:01 is kept even if it
        /// began at 09:00, and one with no end time is kept.
        /// </summary>
        public void EnumTransactions(EnumDelegate callback, DateTime after, DateTime before)
        {
            if (!IsOpen)
            {
                return;
            }

            for (long i = 0; i < m_reader.Transactions.Count; i++)
            {
                LogTransaction transaction = m_reader.Transactions[i];
                if (after != DateTime.MinValue && transaction.EndTime != DateTime.MinValue && transaction.EndTime <= after)
                {
                    continue;
                }
                if (before != DateTime.MaxValue && transaction.BeginTime != DateTime.MinValue && transaction.BeginTime >= before)
                {
                    continue;
                }

                if (!callback(new TransactionWrapper(transaction)))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Visits the reader's log files in array order, wrapping each in a LogFileWrapper.
        /// </summary>
        public void EnumLogFiles(EnumDelegate callback)
        {
            if (!IsOpen)
            {
                return;
            }

            for (int i = 0; i < m_reader.LogFiles.Length; i++)
            {
                if (!callback(new LogFileWrapper(m_reader.LogFiles[i])))
                {
                    break;
                }
            }
        }

        #endregion Enumeration methods

        #region Private Fields

        private LogReaderSQL m_reader;

        #endregion Private Fields
    }

    public class RecordWrapper
    {
        #region Public Methods

        internal RecordWrapper(LogRecord record)
        {
            m_record = record;
        }

        #endregion Public Methods

        #region Properties

        internal LogRecord Record
        {
            get { return m_record; }
        }

        public string Operation
        {
            get { return m_record.Operation.ToString(); }
        }

        public string Context
        {
            get { return m_record.Context.ToString(); }
        }

        public string Flags
        {
            get
            {
                // A zero flag value gives an empty string rather than the enum's text for zero.
                if ((byte)m_record.FlagBits == 0)
                {
                    return string.Empty;
                }

                return m_record.FlagBits.ToString();
            }
        }

        public string Lsn
        {
            get { return m_record.CurrentKey.ToString(); }
        }

        public string PreviousLsn
        {
            get { return m_record.PreviousLSN.ToString(); }
        }

        public string TransactionID
        {
            get { return m_record.TransactionID.ToString(); }
        }

        public DateTime Date
        {
            get { return m_record.CurrentDate; }
        }

        public int ObjectID
        {
            get { return m_record.ObjectID; }
        }

        public string ObjectName
        {
            get
            {
                // Joins the owner and object name with a dot, so owner "dbo" and object "Orders"
                // give "dbo.Orders"; with no owner the bare name is returned.
                if (m_record.Owner == string.Empty)
                {
                    return m_record.ObjectName;
                }
                else
                {
                    return m_record.Owner + '.' + m_record.ObjectName;
                }
            }
        }

        public int IndexID
        {
            get { return m_record.IndexID; }
        }

        public string PreviousPageLsn
        {
            get
            {
                // Page fields apply only to records that change a page. For other records the
                // string fields are empty and SlotID is 0.
                if (m_record.IsPageChange)
                {
                    return m_record.PreviousPageLSN.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string PageID
        {
            get
            {
                if (m_record.IsPageChange)
                {
                    return m_record.PageID.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public int SlotID
        {
            get
            {
                if (m_record.IsPageChange)
                {
                    return m_record.SlotID;
                }
                else
                {
                    return 0;
                }
            }
        }

        public bool Commited
        {
            get
            {
                // A record with no linked transaction reports false.
                if (m_record.Transaction == null)
                {
                    return false;
                }
                else
                {
                    return m_record.Transaction.Commited;
                }
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Returns the collection exactly as the record's GetCustomProperties gives it.
        /// </summary>
        public System.Collections.Specialized.NameValueCollection GetRecordProperties()
        {
            System.Collections.Specialized.NameValueCollection ret = m_record.GetCustomProperties();

            return ret;
        }

        #endregion Public Methods

        #region Private Fields

        private LogRecord m_record;

        #endregion Private Fields
    }

    /// <summary>
    /// Holds one server's connection settings plus the backslash-joined group path it was listed
    /// under. ConfigWrapper builds these while enumerating, and reads Group and Name to find the
    /// server's XML element.
    /// </summary>
    public class ServerWrapper
    {
        #region Public Methods

        public ServerWrapper(ConnectParams connect, string groupName)
        {
            m_connect = connect;
            m_group = groupName;
        }

        #endregion Public Methods

        #region Properties

        internal ConnectParams Connect
        {
            get { return m_connect; }
        }

        public string Group
        {
            get { return m_group; }
        }

        public string Name
        {
            get { return m_connect.Server; }
        }

        public AuthMode LoginMode
        {
            get
            {
                if (m_connect.NTAuth)
                {
                    return AuthMode.Windows;
                }
                else
                {
                    return AuthMode.SQLServer;
                }
            }
        }

        /// <summary>
        /// Empty under Windows authentication, even if ConnectParams holds a login.
        /// </summary>
        public string Login
        {
            get
            {
                if (m_connect.NTAuth)
                {
                    return string.Empty;
                }
                else
                {
                    return m_connect.Login;
                }
            }
        }

        #endregion Properties

        #region Private Fields

        private ConnectParams m_connect;
        private string m_group = string.Empty;

        #endregion Private Fields
    }

    /// <summary>
    /// Presents one transaction; its LSN values come from the transaction's begin and end records.
    /// </summary>
    public class TransactionWrapper
    {
        #region Public Methods

        internal TransactionWrapper(LogTransaction transaction)
        {
            m_transaction = transaction;
        }

        #endregion Public Methods

        #region Properties

        internal LogTransaction Transaction
        {
            get { return m_transaction; }
        }

        public string TransactionID
        {
            get { return m_transaction.TransactionID.ToString(); }
        }

        public string Type
        {
            get { return m_transaction.TransactionType.ToString(); }
        }

        public string Name
        {
            get { return m_transaction.Name; }
        }

        public DateTime BeginTime
        {
            get { return m_transaction.BeginTime; }
        }

        public DateTime EndTime
        {
            get { return m_transaction.EndTime; }
        }

        public string DbUser
        {
            get { return m_transaction.DbUser; }
        }

        public string BeginLsn
        {
            get
            {
                // With no begin record the LSN is an empty string; EndLsn does the same for a
                // missing end record.
                if (m_transaction.BegRecord == null)
                {
                    return string.Empty;
                }
                else
                {
                    return m_transaction.BegRecord.CurrentLSN.ToString();
                }
            }
        }

        public string EndLsn
        {
            get
            {
                if (m_transaction.EndRecord == null)
                {
                    return string.Empty;
                }
                else
                {
                    return m_transaction.EndRecord.CurrentLSN.ToString();
                }
            }
        }

        public bool Commited
        {
            get { return m_transaction.Commited; }
        }

        public int RecordCount
        {
            get { return m_transaction.RecordCount; }
        }

        /// <summary>
        /// Reports the transaction's DmlDdlCount under this name.
        /// </summary>
        public int CommandCount
        {
            get { return m_transaction.DmlDdlCount; }
        }

        #endregion Properties

        #region Private Fields

        private LogTransaction m_transaction;

        #endregion Private Fields
    }

    /// <summary>
    /// Presents one virtual log file entry of a physical log file.
    /// </summary>
    public class VirtualLogFileWrapper
    {
        #region Public Methods
        #region Public Methods



        internal VirtualLogFileWrapper(LogDetailInfo logFile)
        {
            m_logFile = logFile;
        }

        #endregion Public Methods



        #endregion Public Methods

        #region Properties

        internal LogDetailInfo VirtualLogFile
        {
            get { return m_logFile; }
        }

        public int FileID
        {
            // The file ID is taken from the owning log file, not from the entry itself.
            get { return m_logFile.Owner.FileId; }
        }

        public int SeqNo
        {
            get { return m_logFile.SeqNo; }
        }

        public int Parity
        {
            get { return m_logFile.Parity; }
        }

        public int Status
        {
            get { return m_logFile.Status; }
        }

        public string CreateLSN
        {
            get { return m_logFile.CreateLsn; }
        }

        public string FirstLSN
        {
            get { return m_logFile.FirstLsn.ToString(); }
        }

        public long Offset
        {
            get { return m_logFile.Offset; }
        }

        public long Size
        {
            get { return m_logFile.Size; }
        }

        #endregion Properties


        #region Private Fields

        private LogDetailInfo m_logFile;

        #endregion Private Fields
    }
}

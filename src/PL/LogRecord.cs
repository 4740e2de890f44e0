/*
 * Decodes one SQL Server transaction-log record. The constructor stores the raw bytes through the
 * parent reader's Memory store. It then reads the operation, context, flags, transaction ID and,
 * for page-changing operations, page, slot and object or allocation-unit identity from fixed byte
 * positions that depend on the server version. Other properties either re-read the stored bytes on
 * demand or resolve a value once and cache it in a field, using -1 or null as "not yet resolved"
 * markers. Object, index, transaction and name lookups go through the reader (SysTables,
 * FindTransaction, GetObjectInfo), so those properties need the reader that built the record.
 */
using System;
using System.Collections.Specialized;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Memory;

namespace Quest.LogReader.SqlServer.PL
{
    /// <summary>
    /// Represent log record
    /// </summary>
	public partial class LogRecord : LRObjectT<LogLSN> , ILRSerializable
	{
        /// <summary>
        /// DateTime.MinValue marks "not cached yet"; OperationDate fills this from the
        /// transaction's end time and checks for this value before looking again.
        /// </summary>
        private DateTime m_operDate = DateTime.MinValue;
	    private LogLSN m_lsn;
	    private LogOperation m_operation;
	    private LogContext m_context;
	    private PAGE_ID m_pageId;
	    private short m_slotId;
	    private FlagBits m_flags;
	    private SQLXDES m_transactionId;
	    private bool m_isSplit;
        /// <summary>
        /// Indexes of the previous and next records that touch the same page; -1 means there is no
        /// such record. Only code inside the assembly can set them, through the internal setters
        /// below.
        /// </summary>
        private long m_prevPageRecord = -1;
        private long m_nextPageRecord = -1;
        /// <summary>
        /// Positions returned by the reader's Memory.Write for the raw record, the old row image
        /// and the new row image. -1 means nothing is stored, and the matching Data, DataOld or
        /// DataNew getter then returns null.
        /// </summary>
        private long m_dataOffset = -1;
        private long m_dataOldOffset = -1;
        private long m_dataNewOffset = -1;
        private LogTransaction m_transaction;

        private StringCollection m_warnings;
        private long m_allocUnitId;

        /// <summary>
        /// -1 means "not resolved yet", which lets ObjectID and IndexID decide whether to read the
        /// bytes or query SysTables. A resolved value of 0 is final and stops further lookups.
        /// </summary>
        private int m_objectID = -1;
        private int m_indexID = -1;
        /// <summary>
        /// Null means the name has not been worked out yet; the ObjectName getter fills it together
        /// with m_owner.
        /// </summary>
        private string m_objectName;
	    private string m_owner;
        private DDLInfo m_ddlInfo;
        /// <summary>
        /// Index into the reader's Records list. Any value of 0 or more makes Commited return false
        /// and CompensationRecord return that record; -1 means there is none.
        /// </summary>
        private long m_compensRecordIndex = -1;

        private ReconstructState m_reconstructState;
        /// <summary>
        /// Starts as Undefined. IsDML, IsDDL and CommandType call testChangeType on first use,
        /// which is expected to set this field and m_commandType.
        /// </summary>
        private ChangeType m_changeType;
        private LogCommandType m_commandType;

        #region Inner Classes

        /// <summary>
        /// Undefined is the default value of the field, so a new record always starts unclassified
        /// until one of the classification properties runs.
        /// </summary>
        private enum ChangeType
        {
            Undefined,
            DML,
            DDL,
            System
        }

        #endregion Inner Classes

        /// <summary>
        /// Creates log record.
        /// </summary>
        /// <param name="reader">Parent log reader.</param>
        /// <param name="data">Serialized data.</param>
        /// <param name="offset">Serialized data offset.</param>
        /// <param name="length">Serialized data length.</param>
        /// <param name="lsn">Log sequence number</param>
        public LogRecord(LogReaderSQL reader, byte[] data, int offset, int length, LogLSN lsn)
            : this(reader, data, offset, length, lsn, 0)
        { }

        /// <summary>
        /// Создаёт запись журнала.
        /// </summary>
        /// <param name="reader">Читатель журнала.</param>
        /// <param name="data">Данные с записью о модификации.</param>
        /// <param name="offset">Смещение с массиве <paramref name="data"/>, начиная с которого в нём содержится запись о модификации.</param>
        /// <param name="length">Длина записи о модификации.</param>
        /// <param name="lsn">Номер записи</param>
        /// <param name="serverVersion">Версия сервера MS SQL, породившего журнал</param>
        public LogRecord(LogReaderSQL reader, byte[] data, int offset, int length, LogLSN lsn, int serverVersion)
            : base(reader)
        {
            // Keep the LSN before any decoding; CurrentKey and the SysTables lookups use it later.
            m_lsn = lsn;
            // Only the position returned by the memory store is kept. Every later property reads
            // the record back through this position, never through the caller's array.
            m_dataOffset = reader.Memory.Write(data, offset, length);

            // A serverVersion of 0, which the shorter constructor passes, means "take the reader's
            // version". This must be set before the using block because every decoding branch
            // below depends on it.
            ServerVersion = serverVersion != 0 ? serverVersion : reader.ServerVersion;
            using (var memory = reader.Memory.Read(m_dataOffset))
            {
                // Versions 8 and lower place the operation and context bytes at 14 and 15 and the
                // flags at 22. Later versions place the operation and context at 22 and 23 and the
                // flags at 14. Each field falls back to its null or empty value when the record is
                // too short to contain it.
                if (ServerVersion <= 8)
                {
                    if (memory.Length < 15)
                    {
                        m_operation = LogOperation.LOP_NULL;
                    }
                    else
                    {
                        // The operation must be decoded first, because IsPageChange further down
                        // switches on it to decide whether page fields exist.
                        m_operation = (LogOperation)(memory.Data[memory.Offset + 14]);
                    }

                    if (memory.Length < 16)
                    {
                        m_context = LogContext.LCX_NULL;
                    }
                    else
                    {
                        m_context = (LogContext)(memory.Data[memory.Offset + 15]);
                    }

                    // The flags are read as a 16-bit value, but the cast to Byte keeps only its
                    // low 8 bits.
                    if (memory.Length < 24)
                    {
                        m_flags = FlagBits.None;
                    }
                    else
                        m_flags = (FlagBits)(Byte)DataReader.ReadInt16(memory, 22);
                }
                else
                {
                    // For newer versions the operation byte at 22 needs at least 23 bytes. For
                    // example, a 22-byte record gets LOP_NULL and is then never treated as a page
                    // change.
                    if (memory.Length < 23)
                    {
                        m_operation = LogOperation.LOP_NULL;
                    }
                    else
                    {
                        m_operation = (LogOperation)(memory.Data[memory.Offset + 22]);
                    }

                    if (memory.Length < 24)
                    {
                        m_context = LogContext.LCX_NULL;
                    }
                    else
                    {
                        m_context = (LogContext)(memory.Data[memory.Offset + 23]);
                    }

                    // For newer versions the flags sit at 14, so 16 bytes are enough, whereas the
                    // older layout needs 24.
                    if (memory.Length < 16)
                    {
                        m_flags = FlagBits.None;
                    }
                    else
                    {
                        m_flags = (FlagBits)(Byte)DataReader.ReadInt16(memory, 14);
                    }
                }

                // Transaction ID
                if (memory.Length < 22)
                {
                    // Records too short to hold a transaction ID get an empty SQLXDES. The
                    // Transaction property then skips the lookup for them because
                    // TransactionID.IsEmpty holds.
                    m_transactionId = new SQLXDES();
                }
                else
                {
                    // The transaction ID is read as a structure starting at byte 16 in both
                    // layouts.
                    m_transactionId = (SQLXDES)DataReader.ReadStruct(memory, 16, typeof(SQLXDES));
                }

                // Page data
                if (IsPageChange)
                {
                    if (memory.Length < 30)
                        m_pageId = new PAGE_ID();
                    else
                    {
                        // The page ID is built from a 32-bit value at 24 and a 16-bit value at 28,
                        // so this needs 30 bytes.
                        m_pageId = new PAGE_ID(
                            (Int32)DataReader.ReadInt32(memory, 24),
                            (Int16)DataReader.ReadInt16(memory, 28));
                    }

                    // The slot number is a 16-bit value at 30; shorter records fall back to slot
                    // 0.
                    if (memory.Length < 32)
                        m_slotId = 0;
                    else
                        m_slotId = (Int16)DataReader.ReadInt16(memory, 30);

                    // Old versions keep the object ID at 32 and the index ID at 46 directly in the
                    // record. Because these are filled here, ObjectID and IndexID later find them
                    // already set and do not query SysTables.
                    if (ServerVersion <= 8)
                    {
                        if (memory.Length >= 36)
                        {
                            m_objectID = (int)DataReader.ReadInt32(memory, 32);
                        }
                        else
                        {
                            m_objectID = 0;
                        }

                        if (memory.Length >= 48)
                        {
                            m_indexID = DataReader.ReadInt16(memory, 46);
                        }
                        else
                        {
                            m_indexID = 0;
                        }
                    }
                    else
                    {
                        // Newer versions store an allocation unit ID instead. Object and index are
                        // left at -1 so that ObjectID and IndexID resolve them later through
                        // SysTables using this value.
                        if (memory.Length >= 48)
                        {
                            // The 8-byte buffer is filled with bytes 32–35 and 46–47 of the record
                            // in positions 2 to 7, while positions 0 and 1 stay zero. For example,
                            // record bytes 01 02 03 04 and 05 06 give the buffer 00 00 01 02 03 04
                            // 05 06. The result therefore depends only on those six record bytes.
                            byte[] bytes = new byte[8];
                            bytes[0] = 0x00;
                            bytes[1] = 0x00;
                            bytes[2] = memory.Data[memory.Offset + 32];
                            bytes[3] = memory.Data[memory.Offset + 33];
                            bytes[4] = memory.Data[memory.Offset + 34];
                            bytes[5] = memory.Data[memory.Offset + 35];
                            bytes[6] = memory.Data[memory.Offset + 46];
                            bytes[7] = memory.Data[memory.Offset + 47];

                            m_allocUnitId = (long)DataReader.ReadInt64(bytes, 0);
                        }
                        else
                        {
                            // A record shorter than 48 bytes gets allocation unit 0.
                            // IsDataChangeOrRollback then rejects it for newer versions.
                            m_allocUnitId = 0;
                        }
                    }
                }
                else
                {
                    // Records that do not change a page keep m_objectID and m_indexID at -1. They
                    // also keep m_allocUnitId at its default of 0.
                    m_pageId = new PAGE_ID();
                    m_slotId = 0;
                }
            }//using
        }

        /// <summary>
        /// Для сериализации
        /// </summary>
        public LogRecord()
            : base(null)
        {
        }

        #region OperationDate
        /// <summary>
        /// Date of operation
        /// </summary>
        public override DateTime CurrentDate
        {
            // Records are dated by OperationDate, so the date may need a transaction lookup on
            // first access.
            get { return OperationDate; }
        }
        #endregion OperationDate

        /// <summary>
        /// Номер журналу
        /// </summary>
        public override LogLSN CurrentKey
        {
            // Records are keyed by their LSN.
            get { return CurrentLSN; }
        }

        /// <summary>
        /// Return log data
        /// </summary>
        public byte[] Data
        {
            get
            {
                // A record built with the parameterless constructor has nothing stored, so this
                // returns null instead of reading.
                if (m_dataOffset < 0)
                    return null;

                using (var memory = m_reader.Memory.Read(m_dataOffset))
                {
                    // The byte array comes from Detach on the memory view, and the view is
                    // disposed on leaving the using block.
                    return memory.Detach();
                }
            }
        }

        /// <summary>
        /// Return old data
        /// </summary>
        public byte[] DataOld
        {
            set
            {
                // Assigning null clears the stored position. Any other value is written to the
                // reader's memory store, and the new position replaces the old one.
                if (value == null)
                    m_dataOldOffset = -1;
                else
                    m_dataOldOffset = m_reader.Memory.Write(value, 0, value.Length);
                // Any change to the stored old image is followed by fixChanged.
                fixChanged();
            }
            get
            {
                if (m_dataOldOffset < 0)
                    return null;

                using (var memory = m_reader.Memory.Read(m_dataOldOffset))
                {
                    return memory.Detach();
                }
            }
        }

        /// <summary>
        /// Return new data
        /// </summary>
        public byte[] DataNew
        {
            set
            {
                // Same pattern as DataOld: null clears the position, anything else is written and
                // the new position kept, then fixChanged runs.
                if (value == null)
                    m_dataNewOffset = -1;
                else
                    m_dataNewOffset = m_reader.Memory.Write(value, 0, value.Length);

                fixChanged();
            }
            get
            {
                if (m_dataNewOffset < 0)
                    return null;

                using (var memory = m_reader.Memory.Read(m_dataNewOffset))
                {
                    return memory.Detach();
                }
            }
        }

        /// <summary>
        /// Return data offset
        /// </summary>
        public Int32 DataOffset
        {
            get
            {
                // The value depends only on ServerVersion, not on the stored bytes.
                if (ServerVersion <= 8)
                    return 48;
                else
                    return 58;
            }
        }

        /// <summary>
        /// Is change data 
        /// </summary>
        public Boolean IsDataChange
        {
            get
            {
                // A data change is a data-change-or-rollback record whose flags do not include
                // Ghost.
                if (!IsDataChangeOrRollback)
                    return false;

                // Any record carrying the Ghost flag is excluded here, even if every check in
                // IsDataChangeOrRollback passed.
                if ((FlagBits & FlagBits.Ghost) != FlagBits.None)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Is change data or rollback
        /// </summary>
        public Boolean IsDataChangeOrRollback
        {
            get
            {
                // Only the four row operations qualify; every other operation returns false before
                // the context is even examined.
                switch (Operation)
                {
                    case LogOperation.LOP_MODIFY_ROW:
                    case LogOperation.LOP_INSERT_ROWS:
                    case LogOperation.LOP_DELETE_ROWS:
                    case LogOperation.LOP_MODIFY_COLUMNS:
                        break;
                    default:
                        return false;
                }

                // The context must be heap, clustered or mark-as-ghost.
                switch (Context)
                {
                    case LogContext.LCX_HEAP:
                    case LogContext.LCX_CLUSTERED:
                    case LogContext.LCX_MARK_AS_GHOST:
                        break;
                    default:
                        return false;
                }

                // Records without the IsMemoryObject flag are rejected.
                if ((FlagBits & FlagBits.IsMemoryObject) == FlagBits.None)
                {
                    return false;
                }

                // For newer versions reading IndexID can trigger a SysTables lookup, because
                // m_indexID starts at -1 there. Version 8 and lower accept only index 0, while
                // later versions accept 0 or 1. For example, a version 9 LOP_INSERT_ROWS in
                // LCX_CLUSTERED with IsMemoryObject set and index 1 passes, but index 2 fails.
                if (ServerVersion <= 8)
                {
                    if (IndexID != 0) return false;
                }
                else
                {
                    if (IndexID > 1) return false;
                }

                // The final check requires a nonzero object ID on old versions, or a nonzero
                // allocation unit on newer ones.
                if (ServerVersion <= 8)
                {
                    if (ObjectID == 0) return false;
                }
                else
                {
                    if (AllocUnitID == 0) return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Record is split of other record
        /// </summary>
        public bool IsSplit
        {
            get { return m_isSplit; }
        }

        /// <summary>
        /// Is change data modification language
        /// </summary>
        public bool IsDML
        {
            get
            {
                // Classification is computed once by testChangeType; later calls read the cached
                // m_changeType.
                if (m_changeType == ChangeType.Undefined)
                    testChangeType();
                return m_changeType == ChangeType.DML;
            }
        }

        /// <summary>
        /// Is change data definition language
        /// </summary>
        public bool IsDDL
        {
            get
            {
                if (m_changeType == ChangeType.Undefined)
                    testChangeType();
                return m_changeType == ChangeType.DDL;
            }
        }

        /// <summary>
        /// Is change boot page
        /// </summary>
        public bool IsBootChange
        {
            get
            {
                // Only three operations can count as a boot-page change, and only when their
                // decoded PageID equals DatabaseInfo.BootPage.
                switch (Operation)
                {
                    case LogOperation.LOP_MODIFY_ROW:
                    case LogOperation.LOP_MODIFY_COLUMNS:
                    case LogOperation.LOP_SET_BITS:
                        return (PageID == DatabaseInfo.BootPage);
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Return DDL info
        /// </summary>
        public DDLInfo DDLInfo
        {
            get { return m_ddlInfo; }
        }

        /// <summary>
        /// Return compensation log record
        /// </summary>
        public LogRecord CompensationRecord
        {
            get
            {
                // A negative index means no compensation record; otherwise the record is fetched
                // from the reader's Records list.
                if (m_compensRecordIndex < 0) return null;
                return m_reader.Records[m_compensRecordIndex];
            }
        }

        /// <summary>
        /// Return transaction
        /// </summary>
        public LogTransaction Transaction
        {
            get
            {
                // The lookup runs only while no transaction is cached and the ID is not empty. If
                // FindTransaction returns null, the field stays null and the lookup is repeated on
                // the next access.
                if (m_transaction == null)
                {
                    if (!TransactionID.IsEmpty)
                    {
                        m_transaction = m_reader.FindTransaction(TransactionID);
                    }
                }
                return m_transaction;
            }
        }

        /// <summary>
        /// Return SPID info
        /// </summary>
        public SPIDRecord SPIDInfo
        {
            get
            {
                // Without a resolved transaction there is no SPID information.
                if (Transaction != null) return Transaction.SPIDInfo;
                return null;
            }
        }

        /// <summary>
        /// Возвращает тип команды, к которой относится данная запись журнала
        /// </summary>
        public LogCommandType CommandType
        {
            get
            {
                // This also triggers testChangeType on first use, so m_commandType is filled
                // before it is returned.
                if (m_changeType == ChangeType.Undefined)
                    testChangeType();
                return m_commandType;
            }
        }

        /// <summary>
        /// Return command name
        /// </summary>
        public string CommandName
        {
            get
            {
                // Unknown commands get an empty name instead of a lookup.
                if (CommandType == LogCommandType.Unknown)
                    return string.Empty;
                // The name lookup is delegated to LogCommandName for every known command type.
                return LogCommandName.GetCommandName(CommandType);
            }
        }

        #region Operation Date

        /// <summary>
        /// Return operation date
        /// </summary>
        public DateTime OperationDate
        {
            get
            {
                // Transaction-boundary and checkpoint records return times taken from their own
                // payload properties. These are checked before the cache, so they are never stored
                // in m_operDate.
                if (Operation == LogOperation.LOP_BEGIN_XACT) return LOP_BEGIN_XACT_BeginTime;

                if (Operation == LogOperation.LOP_COMMIT_XACT) return LOP_COMMIT_XACT_EndTime;

                // An abort record uses the same end-time property as a commit record.
                if (Operation == LogOperation.LOP_ABORT_XACT) return LOP_COMMIT_XACT_EndTime;

                if (Operation == LogOperation.LOP_BEGIN_CKPT) return LOP_BEGIN_CKPT_BeginTime;

                if (Operation == LogOperation.LOP_END_CKPT) return LOP_END_CKPT_EndTime;

                // Other records reuse the cached date, if one has been stored.
                if (m_operDate != DateTime.MinValue)
                    return m_operDate;

                // Otherwise the date is the end time of the owning transaction, which is cached.
                // If that end time is itself DateTime.MinValue, the cache check above never
                // matches and the transaction is consulted on every call.
                if (Transaction != null)
                {
                    m_operDate = Transaction.EndTime;
                    return m_operDate;
                }
                // Records with no resolvable transaction report DateTime.MinValue.
                return DateTime.MinValue;
            }
        }

        #endregion Operation Date

        /// <summary>
        /// Prev page record with same PageID
        /// </summary>
        public long PrevPageRecordIndex
        {
            // Stays -1 until code inside the assembly links the records on the same page.
            get { return m_prevPageRecord; }
            internal set { m_prevPageRecord = value; }
        }

        /// <summary>
        /// Next page record with same PageID
        /// </summary>
        public long NextPageRecordIndex
        {
            get { return m_nextPageRecord; }
            internal set { m_nextPageRecord = value; }
        }

        /// <summary>
        /// Reconstructed state
        /// </summary>
        public ReconstructState ReconstructState
        {
            get
            {
                return m_reconstructState;
            }
            set
            {
                // Changing the reconstruct state is followed by fixChanged, the same as for the
                // data images.
                m_reconstructState = value;
                fixChanged();
            }
        }

        /// <summary>
        /// Record Commited
        /// </summary>
        public bool Commited
        {
            get
            {
                // Если есть компенсирующая запись - значит эта запись откатана
                if (m_compensRecordIndex >= 0) return false;

                // Without a compensation record, the record counts as committed only when its
                // transaction was found and reports Commited. Records with an empty transaction ID
                // are therefore never committed.
                return ((Transaction != null) && Transaction.Commited);
            }
        }

        /// <summary>
        /// Log sequence number
        /// </summary>
        public LogLSN CurrentLSN
        {
            get { return m_lsn; }
        }

        /// <summary>
        /// Return previous LSN
        /// </summary>
        public LogLSN PreviousLSN
        {
            get
            {
                // The previous LSN is read from byte 4 each time and is not cached; records
                // shorter than 14 bytes return null.
                using (var memory = m_reader.Memory.Read(m_dataOffset))
                {
                    if (memory.Length < 14) return null;
                    return new LogLSN(memory, 4);
                }
            }
        }

        /// <summary>
        /// Return transaction ID
        /// </summary>
        public SQLXDES TransactionID
        {
            get { return m_transactionId; }
        }

        /// <summary>
        /// Return flag bits
        /// </summary>
        public FlagBits FlagBits
        {
            get { return m_flags; }
        }

        /// <summary>
        /// Return LOP field
        /// </summary>
        public LogOperation Operation
        {
            get { return m_operation; }
        }

        /// <summary>
        /// Return LOP_CONTEXT field
        /// </summary>
        public LogContext Context
        {
            get { return m_context; }
        }

        /// <summary>
        /// Возвращает индекс версии сервера, породившей данный журнал.
        /// </summary>
        public int ServerVersion { get; private set; }

        /// <summary>
        /// Return page change operation
        /// </summary>
        public bool IsPageChange
        {
            get
            {
                switch (Operation)
                {
                    case LogOperation.LOP_FORMAT_PAGE:
                    case LogOperation.LOP_INSERT_ROWS:
                    case LogOperation.LOP_DELETE_ROWS:
                    case LogOperation.LOP_MODIFY_ROW:
                    case LogOperation.LOP_MODIFY_HEADER:
                    case LogOperation.LOP_MODIFY_COLUMNS:
                    case LogOperation.LOP_SET_BITS:
                    case LogOperation.LOP_DELTA_SYSIND:
                    case LogOperation.LOP_SET_FREE_SPACE:
                    case LogOperation.LOP_DELETE_SPLIT:
                    case LogOperation.LOP_UNDO_DELETE_SPLIT:
                    case LogOperation.LOP_EXPUNGE_ROWS:
                    case LogOperation.LOP_FILE_HDR_MODIFY:
                    case LogOperation.LOP_SET_GAM_BITS:
                    case LogOperation.LOP_COUNT_DELTA:
                    case LogOperation.LOP_ROOT_CHANGE:
                        return true;
                    default:
                        return false;
                }
            }
        }

        #region Properties

        /// <summary>
        /// Page ID(FileNo:PageNo Pair, see PAGE_ID definition)
        /// </summary>
        [LogRecordProperty("Page ID",
            LogOperation.LOP_FORMAT_PAGE, LogOperation.LOP_INSERT_ROWS, LogOperation.LOP_MODIFY_ROW,
            LogOperation.LOP_MODIFY_COLUMNS, LogOperation.LOP_DELETE_ROWS, LogOperation.LOP_MODIFY_HEADER,
            LogOperation.LOP_SET_BITS, LogOperation.LOP_DELTA_SYSIND, LogOperation.LOP_COUNT_DELTA,
            LogOperation.LOP_SET_FREE_SPACE, LogOperation.LOP_DELETE_SPLIT, LogOperation.LOP_UNDO_DELETE_SPLIT,
            LogOperation.LOP_EXPUNGE_ROWS, LogOperation.LOP_FILE_HDR_MODIFY, LogOperation.LOP_SET_GAM_BITS,
            LogOperation.LOP_ROOT_CHANGE)]
        public PAGE_ID PageID
        {
            get { return m_pageId; }
        }

        /// <summary>
        /// Page slot id
        /// </summary>
        [LogRecordProperty("Slot ID",
            LogOperation.LOP_FORMAT_PAGE, LogOperation.LOP_INSERT_ROWS, LogOperation.LOP_MODIFY_ROW,
            LogOperation.LOP_MODIFY_COLUMNS, LogOperation.LOP_DELETE_ROWS, LogOperation.LOP_MODIFY_HEADER,
            LogOperation.LOP_SET_BITS, LogOperation.LOP_DELTA_SYSIND, LogOperation.LOP_COUNT_DELTA,
            LogOperation.LOP_SET_FREE_SPACE, LogOperation.LOP_DELETE_SPLIT, LogOperation.LOP_UNDO_DELETE_SPLIT,
            LogOperation.LOP_EXPUNGE_ROWS, LogOperation.LOP_FILE_HDR_MODIFY, LogOperation.LOP_SET_GAM_BITS,
            LogOperation.LOP_ROOT_CHANGE)]
        public Int16 SlotID
        {
            get { return m_slotId; }
        }

        /// <summary>
        /// Page LSN
        /// </summary>
        [LogRecordProperty("Previous Page LSN",
            LogOperation.LOP_FORMAT_PAGE, LogOperation.LOP_INSERT_ROWS, LogOperation.LOP_MODIFY_ROW,
            LogOperation.LOP_MODIFY_COLUMNS, LogOperation.LOP_DELETE_ROWS, LogOperation.LOP_MODIFY_HEADER,
            LogOperation.LOP_SET_BITS, LogOperation.LOP_DELTA_SYSIND, LogOperation.LOP_COUNT_DELTA,
            LogOperation.LOP_SET_FREE_SPACE, LogOperation.LOP_DELETE_SPLIT, LogOperation.LOP_UNDO_DELETE_SPLIT,
            LogOperation.LOP_EXPUNGE_ROWS, LogOperation.LOP_FILE_HDR_MODIFY, LogOperation.LOP_SET_GAM_BITS,
            LogOperation.LOP_ROOT_CHANGE)]
        public LogLSN PreviousPageLSN
        {
            get
            {
                using (var memory = m_reader.Memory.Read(m_dataOffset))
                {
                    // The previous page LSN is read at byte 36 on every call; records shorter than
                    // 46 bytes return null.
                    if (memory.Length < 46) return null;
                    return new LogLSN(memory, 36);
                }
            }
        }

        /// <summary>
        /// Object ID
        /// </summary>
        [LogRecordProperty("Object ID",
            LogOperation.LOP_FORMAT_PAGE, LogOperation.LOP_INSERT_ROWS, LogOperation.LOP_MODIFY_ROW,
            LogOperation.LOP_MODIFY_COLUMNS, LogOperation.LOP_DELETE_ROWS, LogOperation.LOP_MODIFY_HEADER,
            LogOperation.LOP_SET_BITS, LogOperation.LOP_DELTA_SYSIND, LogOperation.LOP_COUNT_DELTA,
            LogOperation.LOP_SET_FREE_SPACE, LogOperation.LOP_DELETE_SPLIT, LogOperation.LOP_UNDO_DELETE_SPLIT,
            LogOperation.LOP_EXPUNGE_ROWS, LogOperation.LOP_FILE_HDR_MODIFY, LogOperation.LOP_SET_GAM_BITS,
            LogOperation.LOP_ROOT_CHANGE)]
        public int ObjectID
        {
            get
            {
                // The page-changing cases match the list in IsPageChange. LOP_MARK_DDL and
                // LOP_HOBT_DDL delegate to their own initializers, and every other operation
                // reports 0 without caching anything.
                switch (Operation)
                {
                    case LogOperation.LOP_FORMAT_PAGE:
                    case LogOperation.LOP_INSERT_ROWS:
                    case LogOperation.LOP_DELETE_ROWS:
                    case LogOperation.LOP_MODIFY_ROW:
                    case LogOperation.LOP_MODIFY_HEADER:
                    case LogOperation.LOP_MODIFY_COLUMNS:
                    case LogOperation.LOP_SET_BITS:
                    case LogOperation.LOP_DELTA_SYSIND:
                    case LogOperation.LOP_SET_FREE_SPACE:
                    case LogOperation.LOP_DELETE_SPLIT:
                    case LogOperation.LOP_UNDO_DELETE_SPLIT:
                    case LogOperation.LOP_EXPUNGE_ROWS:
                    case LogOperation.LOP_FILE_HDR_MODIFY:
                    case LogOperation.LOP_SET_GAM_BITS:
                    case LogOperation.LOP_COUNT_DELTA:
                    case LogOperation.LOP_ROOT_CHANGE:
                        // Only a value still at -1 is resolved here. This happens for newer
                        // versions, because the constructor does not decode the object ID for
                        // them.
                        if (m_objectID < 0)
                        {
                            if (ServerVersion <= 8)
                            {
                                using (var memory = m_reader.Memory.Read(m_dataOffset))
                                {
                                    // Old versions read the ID straight from byte 32, or use 0 if
                                    // the record is too short.
                                    if (memory.Length < 36) m_objectID = 0;
                                    else
                                        m_objectID = (int)DataReader.ReadInt32(memory, 32);
                                }
                            }
                            else
                            {
                                // Newer versions resolve the allocation unit at this LSN through
                                // SysTables. The call fills both m_objectID and m_indexID, so a
                                // later IndexID call finds its value already set. The returned
                                // allocation unit ID is discarded.
                                long allocUnitId;
                                if (!m_reader.SysTables.GetAuidInfo(CurrentLSN, AllocUnitID, out allocUnitId, out m_objectID,
                                                                    out m_indexID))
                                {
                                    // A failed lookup stores 0 for both IDs. Being 0 rather than
                                    // -1, they are not looked up again.
                                    m_objectID = 0;
                                    m_indexID = 0;
                                }
                            }
                            // fixChanged runs after the IDs have been resolved.
                            fixChanged();
                        }
                        return m_objectID;

                    case LogOperation.LOP_MARK_DDL:
                        if (m_objectID < 0)
                        {
                            // LOP_MARK_DDL records get their object identity from
                            // LOP_MARK_DDL_InitObject, which runs only while m_objectID is still
                            // -1.
                            LOP_MARK_DDL_InitObject();
                        }

                        return m_objectID;

                    case LogOperation.LOP_HOBT_DDL:
                        if (m_objectID < 0)
                        {
                            LOP_HOBT_DDL_InitObject();
                        }

                        return m_objectID;

                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Index ID
        /// </summary>
        [LogRecordProperty("Index ID",
            LogOperation.LOP_FORMAT_PAGE, LogOperation.LOP_INSERT_ROWS, LogOperation.LOP_MODIFY_ROW,
            LogOperation.LOP_MODIFY_COLUMNS, LogOperation.LOP_DELETE_ROWS, LogOperation.LOP_MODIFY_HEADER,
            LogOperation.LOP_SET_BITS, LogOperation.LOP_DELTA_SYSIND, LogOperation.LOP_COUNT_DELTA,
            LogOperation.LOP_SET_FREE_SPACE, LogOperation.LOP_DELETE_SPLIT, LogOperation.LOP_UNDO_DELETE_SPLIT,
            LogOperation.LOP_EXPUNGE_ROWS, LogOperation.LOP_FILE_HDR_MODIFY, LogOperation.LOP_SET_GAM_BITS,
            LogOperation.LOP_ROOT_CHANGE)]
        public Int16 IndexID
        {
            get
            {
                // This mirrors ObjectID, and the same SysTables call fills both IDs. The stored
                // int is cast to Int16 on return.
                switch (Operation)
                {
                    case LogOperation.LOP_FORMAT_PAGE:
                    case LogOperation.LOP_INSERT_ROWS:
                    case LogOperation.LOP_DELETE_ROWS:
                    case LogOperation.LOP_MODIFY_ROW:
                    case LogOperation.LOP_MODIFY_HEADER:
                    case LogOperation.LOP_MODIFY_COLUMNS:
                    case LogOperation.LOP_SET_BITS:
                    case LogOperation.LOP_DELTA_SYSIND:
                    case LogOperation.LOP_SET_FREE_SPACE:
                    case LogOperation.LOP_DELETE_SPLIT:
                    case LogOperation.LOP_UNDO_DELETE_SPLIT:
                    case LogOperation.LOP_EXPUNGE_ROWS:
                    case LogOperation.LOP_FILE_HDR_MODIFY:
                    case LogOperation.LOP_SET_GAM_BITS:
                    case LogOperation.LOP_COUNT_DELTA:
                    case LogOperation.LOP_ROOT_CHANGE:
                        if (m_indexID < 0)
                        {
                            if (ServerVersion <= 8)
                            {
                                using (var memory = m_reader.Memory.Read(m_dataOffset))
                                {
                                    if (memory.Length < 48) m_indexID = 0;
                                    else
                                        m_indexID = DataReader.ReadInt16(memory, 46);
                                }
                            }
                            else
                            {
                                long allocUnitId;
                                if (!m_reader.SysTables.GetAuidInfo(CurrentLSN, AllocUnitID, out allocUnitId, out m_objectID,
                                                                    out m_indexID))
                                {
                                    m_objectID = 0;
                                    m_indexID = 0;
                                }
                            }
                            fixChanged();
                        }
                        return (Int16)m_indexID;

                    // LOP_HOBT_DDL records resolve identity from their rowset ID through
                    // GetRowsetInfo instead of the allocation unit. That call also fills
                    // m_objectID, and a failure stores 0 for both IDs.
                    case LogOperation.LOP_HOBT_DDL:
                        if (m_indexID < 0)
                        {
                            if (!m_reader.SysTables.GetRowsetInfo(CurrentLSN, LOP_HOBT_DDL_RowsetID,
                                                                  out m_objectID, out m_indexID))
                            {
                                m_objectID = 0;
                                m_indexID = 0;
                            }
                            fixChanged();
                        }
                        return (Int16)m_indexID;

                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Allocation unit ID
        /// </summary>
        [LogRecordProperty("Allocation Unit ID",
            LogOperation.LOP_FORMAT_PAGE, LogOperation.LOP_INSERT_ROWS, LogOperation.LOP_MODIFY_ROW,
            LogOperation.LOP_MODIFY_COLUMNS, LogOperation.LOP_DELETE_ROWS, LogOperation.LOP_MODIFY_HEADER,
            LogOperation.LOP_SET_BITS, LogOperation.LOP_DELTA_SYSIND, LogOperation.LOP_COUNT_DELTA,
            LogOperation.LOP_SET_FREE_SPACE, LogOperation.LOP_DELETE_SPLIT, LogOperation.LOP_UNDO_DELETE_SPLIT,
            LogOperation.LOP_EXPUNGE_ROWS, LogOperation.LOP_FILE_HDR_MODIFY, LogOperation.LOP_SET_GAM_BITS,
            LogOperation.LOP_ROOT_CHANGE)]
        [LogPropertyVersion(9, int.MaxValue)]
        public long AllocUnitID
        {
            get { return m_allocUnitId; }
        }

        /// <summary>
        /// Имя объекта БД
        /// </summary>
        [LogRecordProperty("Object Name",
            LogOperation.LOP_FORMAT_PAGE, LogOperation.LOP_INSERT_ROWS, LogOperation.LOP_MODIFY_ROW,
            LogOperation.LOP_MODIFY_COLUMNS, LogOperation.LOP_DELETE_ROWS, LogOperation.LOP_MODIFY_HEADER,
            LogOperation.LOP_SET_BITS, LogOperation.LOP_DELTA_SYSIND, LogOperation.LOP_COUNT_DELTA,
            LogOperation.LOP_SET_FREE_SPACE, LogOperation.LOP_DELETE_SPLIT, LogOperation.LOP_UNDO_DELETE_SPLIT,
            LogOperation.LOP_EXPUNGE_ROWS, LogOperation.LOP_FILE_HDR_MODIFY, LogOperation.LOP_SET_GAM_BITS,
            LogOperation.LOP_ROOT_CHANGE)]
        public string ObjectName
        {
            get
            {
                switch (Operation)
                {
                    case LogOperation.LOP_FORMAT_PAGE:
                    case LogOperation.LOP_INSERT_ROWS:
                    case LogOperation.LOP_DELETE_ROWS:
                    case LogOperation.LOP_MODIFY_ROW:
                    case LogOperation.LOP_MODIFY_HEADER:
                    case LogOperation.LOP_MODIFY_COLUMNS:
                    case LogOperation.LOP_SET_BITS:
                    case LogOperation.LOP_DELTA_SYSIND:
                    case LogOperation.LOP_SET_FREE_SPACE:
                    case LogOperation.LOP_DELETE_SPLIT:
                    case LogOperation.LOP_UNDO_DELETE_SPLIT:
                    case LogOperation.LOP_EXPUNGE_ROWS:
                    case LogOperation.LOP_FILE_HDR_MODIFY:
                    case LogOperation.LOP_SET_GAM_BITS:
                    case LogOperation.LOP_COUNT_DELTA:
                    case LogOperation.LOP_ROOT_CHANGE:
                        // Name and owner are resolved together on first use and kept until
                        // m_objectName is reset to null.
                        if (m_objectName == null)
                        {
                            if (ServerVersion <= 8)
                            {
                                // Reading ObjectID here may itself trigger its lazy fill. Object
                                // ID 99 gets the fixed name "<Allocation>" with no lookup.
                                if (ObjectID == 99)
                                {
                                    m_objectName = "<Allocation>";
                                    m_owner = string.Empty;
                                }
                                else if (ObjectID > 0)
                                {
                                    // A positive ID is looked up through GetObjectInfo(true); if
                                    // nothing is found, the name becomes "#" plus the ID. For
                                    // example, object 1234 with no info becomes "#1234" with an
                                    // empty owner.
                                    var objInfo = GetObjectInfo(true);
                                    if (objInfo != null)
                                    {
                                        m_objectName = objInfo.Name;
                                        m_owner = objInfo.Owner;
                                    }
                                    else
                                    {
                                        m_objectName = "#" + ObjectID.ToString();
                                        m_owner = string.Empty;
                                    }
                                }
                                else
                                {
                                    m_objectName = string.Empty;
                                    m_owner = string.Empty;
                                }
                            }
                            else
                            {
                                // For newer versions, allocation unit 6488064 is reported as
                                // object 99 named "<Allocation>". This overwrites m_objectID, so
                                // ObjectID returns 99 afterwards.
                                if (AllocUnitID == 6488064)
                                {
                                    m_objectID = 99;
                                    m_objectName = "<Allocation>";
                                    m_owner = string.Empty;
                                }
                                else if (AllocUnitID > 0)
                                {
                                    // A successful lookup also overwrites m_objectID with the ID
                                    // from the object info. As a result, ObjectID read after
                                    // ObjectName can differ from what GetAuidInfo returned.
                                    var objInfo = GetObjectInfo(true);
                                    if (objInfo != null)
                                    {
                                        m_objectID = objInfo.ID;
                                        m_objectName = objInfo.Name;
                                        m_owner = objInfo.Owner;
                                    }
                                    else
                                    {
                                        // A failed lookup sets m_objectID to 0 and builds the name
                                        // from the allocation unit instead, for example
                                        // "#72057594038321152".
                                        m_objectID = 0;
                                        m_objectName = "#" + AllocUnitID.ToString();
                                        m_owner = string.Empty;
                                    }
                                }
                                else
                                {
                                    // An allocation unit of 0 or less gives an empty name and
                                    // owner.
                                    m_objectName = string.Empty;
                                    m_owner = string.Empty;
                                }
                            }
                            // fixChanged runs once, after both name and owner have been set.
                            fixChanged();
                        }
                        return m_objectName;

                    case LogOperation.LOP_MARK_DDL:
                        if (m_objectName == null)
                        {
                            LOP_MARK_DDL_InitObject();
                        }

                        return m_objectName;

                    case LogOperation.LOP_HOBT_DDL:
                        if (m_objectName == null)
                        {
                            LOP_HOBT_DDL_InitObject();
                        }

                        return m_objectName;

                    default:
                        // Operations without object identity get an empty name and owner, without
                        // calling fixChanged.
                        if (m_objectName == null)
                        {
                            m_objectName = string.Empty;
                            m_owner = string.Empty;
                        }
                        return m_objectName;
                }
            }
        }

        /// <summary>
        /// Владелец объекта БД
        /// </summary>
        public string Owner
        {
            get
            {
                // The owner is filled only as a side effect of ObjectName, so the getter is read
                // here just to run that fill. For the DDL operations the owner depends on what
                // their initializer sets.
                if (m_owner == null)
                {
                    var dummy = ObjectName;
                }
                return m_owner;
            }
        }

        /// <summary>
        /// Page type (see PageType definition)
        /// </summary>
        [LogRecordProperty("Page Type",
            LogOperation.LOP_FORMAT_PAGE)]
        public PageType LOP_FORMAT_PAGE_PageType
        {
            get
            {
                using (var memory = m_reader.Memory.Read(m_dataOffset))
                {
                    // The LOP_FORMAT_PAGE fields start at byte 48 in either layout and are read on
                    // every call. A record too short for a field returns a fallback instead: 0xFF
                    // cast to PageType here, 0 for the numeric fields, an empty PAGE_ID or an
                    // empty string.
                    if (memory.Length < 49) return (PageType)0xFF;
                    return (PageType)memory.Data[memory.Offset + 48];
                }
            }
        }

        /// <summary>
        /// Index level
        /// </summary>
        [LogRecordProperty("Level",
            LogOperation.LOP_FORMAT_PAGE)]
        public Byte LOP_FORMAT_PAGE_Level
        {
            get
            {
                using (var memory = m_reader.Memory.Read(m_dataOffset))
                {
                    if (memory.Length < 50) return 0;
                    return memory.Data[memory.Offset + 49];
                }
            }
        }

        /// <summary>
        /// Pad 1
        /// </summary>
        [LogRecordProperty("Pad 1",
            LogOperation.LOP_FORMAT_PAGE)]
        public UInt16 LOP_FORMAT_PAGE_Pad1
        {
            get
            {
                using (var memory = m_reader.Memory.Read(m_dataOffset))
                {
                    if (memory.Length < 52) return 0;
                    else
                        return DataReader.ReadInt16(memory, 50);
                }
            }
        }

        /// <summary>
        /// Previous page ID for index
        /// </summary>
        [LogRecordProperty("Prev Page ID",
            LogOperation.LOP_FORMAT_PAGE)]
        public PAGE_ID LOP_FORMAT_PAGE_PrevPageId
        {
            get
            {
                using (var memory = m_reader.Memory.Read(m_dataOffset))
                {
                    // The previous page ID uses the same 4-byte plus 2-byte shape as PageID, at
                    // bytes 52 and 56, so it needs 58 bytes.
                    if (memory.Length < 58) return new PAGE_ID();
                    else
                        return new PAGE_ID(
                            (Int32)DataReader.ReadInt32(memory, 52),
                            (Int16)DataReader.ReadInt16(memory, 56));
                }
            }
        }

        /// <summary>
        /// Minimum rows in page
        /// </summary>
        [LogRecordProperty("Min Length",
            LogOperation.LOP_FORMAT_PAGE)]
        public UInt16 LOP_FORMAT_PAGE_MinLength
        {
            get
            {
                using (var memory = m_reader.Memory.Read(m_dataOffset))
                {
                    if (memory.Length < 60) return 0;
                    else
                        return DataReader.ReadInt16(memory, 58);
                }
            }
        }

        /// <summary>
        /// Next page ID for index
        /// </summary>
        [LogRecordProperty("Next Page ID",
            LogOperation.LOP_FORMAT_PAGE)]
        public PAGE_ID LOP_FORMAT_PAGE_NextPageId
        {
            get
            {
                using (var memory = m_reader.Memory.Read(m_dataOffset))
                {
                    // The next page ID is read at bytes 60 and 64 and needs 66 bytes.
                    if (memory.Length < 66) return new PAGE_ID();
                    else
                        return new PAGE_ID(
                            (Int32)DataReader.ReadInt32(memory, 60),
                            (Int16)DataReader.ReadInt16(memory, 64));
                }
            }
        }

        /// <summary>
        /// Page status
        /// </summary>
        [LogRecordProperty("Page Stat",
            LogOperation.LOP_FORMAT_PAGE)]
        public String LOP_FORMAT_PAGE_PageStat
        {
            get
            {
                using (var memory = m_reader.Memory.Read(m_dataOffset))
                {
                    // The status is a 16-bit value at 66, formatted as "0x" followed by the text
                    // from DataReader.IntToHex with width argument 2.
                    if (memory.Length < 68) return string.Empty;
                    else
                        return "0x" + DataReader.IntToHex(DataReader.ReadInt16(memory, 66), 2);
                }
            }
        }
        #endregion Properties

    }//public class LogRecord
}//namespace Quest.LogReader.SqlServer.PL

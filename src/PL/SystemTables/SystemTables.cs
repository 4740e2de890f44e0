/*
 * Keeps metadata versioned by LSN so that log records can be read against the metadata in force at
 * their own place in the log. That metadata is the boot page row plus the registered system
 * tables. CreateInstance picks a version-specific subclass from the reader's ServerVersion.
 * Initialize then runs beforeInitialize (seeds the first boot row), the subclass's
 * executeInitialize and afterInitialize, in that order. While the log is walked,
 * ApplySystemChangeBackward or ApplySystemChangeForward turns each boot or system-table change
 * into row versions, each with an inclusive CreateLsn..DeleteLsn window. Lookups pick the version
 * whose window holds an LSN, and ExtractState copies every row visible at one LSN into a separate
 * snapshot object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL.SystemTables
{
    /// <summary>
    /// Implement Version dependent class of update System Tables
    /// </summary>
    internal abstract class SystemTables
    {
        /// <summary>
        /// The reader given to CreateInstance. Its Memory is passed to every SystemTableRowVersion
        /// this class creates, and subclasses reach it through Reader.
        /// </summary>
        private LogReaderSQL m_reader;

        /// <summary>
        /// Read system tables from current position of database reader
        /// </summary>
        protected abstract void executeInitialize(IDatabaseReader reader, ICallbackHandler callback);

        /// <summary>
        /// Current version of SQL Server
        /// </summary>
        public abstract int ServerVersion { get; }

        /// <summary>
        /// Get defition of object (Function, SP, Trigger)
        /// </summary>
        public abstract string GetSyscomment(LogLSN lsn, int objectID, int columnId);

        /// <summary>
        /// Return object value from system metadata tables
        /// </summary>
        /// <param name="lsn">LSN log record</param>
        /// <param name="valclass">Metatada class of object</param>
        /// <param name="objectID">ObjectId of table</param>
        /// <param name="subobjId">ColumnId or IndexId of object</param>
        /// <param name="valnum">Metadata property</param>
        public abstract object GetObjectValue(LogLSN lsn, int valclass, int objectID, int subobjId, int valnum);

        /// <summary>
        /// Check if object exists id sysschobjs
        /// </summary>
        public abstract bool TestObjectExists(LogLSN lsn, int objectId);

        /// <summary>
        /// Get list of indexes of object
        /// </summary>
        public abstract IndexInfo[] GetObjectIndexes(LogLSN lsn, int objectId);

        /// <summary>
        /// Return index information
        /// </summary>
        public abstract IndexInfo GetIndexInfo(LogLSN lsn, int objectId, int indexId);

        /// <summary>
        /// Return primary key information
        /// </summary>
        public abstract IndexInfo GetPrimaryKeyInfo(LogLSN lsn, int objectId);

        /// <summary>
        /// Return information about foreign keys
        /// </summary>
        public abstract ForeignKeyInfo GetForeignKeyInfo(LogLSN lsn, int objectId);

        /// <summary>
        /// Get information about object by object Id
        /// </summary>
        public abstract ObjectInfo GetObjectInfoById(LogLSN lsn, int objectId, bool headOnly);

        /// <summary>
        /// Get information about object by AUID
        /// </summary>
        public abstract ObjectInfo GetObjectInfoByAuid(LogLSN lsn, long allocUnitId, bool headOnly);

        /// <summary>
        /// Get information about object by Rowset Id
        /// </summary>
        public abstract ObjectInfo GetObjectInfoByRowsetId(LogLSN lsn, long rowsetId, bool headOnly);

        /// <summary>
        /// Get information about type
        /// </summary>
        public abstract TypeInfo GetTypeInfo(LogLSN lsn, int typeId);

        /// <summary>
        /// Get Info by AUID
        /// </summary>
        public abstract bool GetAuidInfo(LogLSN lsn, long allocUnitId, out long rowsetId, out int objectId, out int indexId);

        /// <summary>
        /// Test if AUID Type is BLOB
        /// </summary>
        public abstract bool IsBlob(LogLSN lsn, long allocUnitId);

        /// <summary>
        /// Get ObjectId and IndexId by Rowset Id
        /// </summary>
        public abstract bool GetRowsetInfo(LogLSN lsn, long rowsetId, out int objectId, out int indexId);

        /// <summary>
        /// Lookups of user records by numeric uid or by sid bytes, resolved at a given lsn and
        /// supplied by the subclass chosen in CreateInstance.
        /// </summary>
        public abstract SysUserRecord FindUID(LogLSN lsn, int uid);
        public abstract SysUserRecord FindSID(LogLSN lsn, byte[] sid);

        public abstract ObjectInfo[] GetAllObjects();
        public abstract SysUserRecord[] GetAllUsers();

        /// <summary>
        /// Unlike most members here, these take an object id and a starting lsn and return an LSN
        /// rather than metadata.
        /// </summary>
        public abstract LogLSN GetPrevObjectChange(int id, LogLSN startLsn);
        public abstract LogLSN GetNextObjectChange(int id, LogLSN startLsn);

        public abstract bool TestColumnsChanged(int id, LogLSN begLsn, LogLSN endLsn);


        /// <summary>
        /// Registered system tables keyed by ID. Only tables found here are changed by the Apply
        /// methods or copied by ExtractState.
        /// </summary>
        private Dictionary<int, SystemTable> m_tables = new Dictionary<int, SystemTable>();
        /// <summary>
        /// Boot row versions kept oldest first: the backward path inserts at index 0 and the
        /// forward path appends. getBootRowVersion returns the first entry whose window holds an
        /// LSN, so list order decides which one wins if windows overlap.
        /// </summary>
        private List<BootRowVersion> m_bootRows = new List<BootRowVersion>();

        protected SystemTables(LogReaderSQL reader)
        {
            m_reader = reader;
        }

        /// <summary>
        /// Example: ServerVersion 7 or 8 gives SystemTables_2000, 9 gives SystemTables_2005, and 10
        /// or any higher value falls through to SystemTables_2008.
        /// </summary>
        public static SystemTables CreateInstance(LogReaderSQL reader)
        {
            if (reader.ServerVersion <= 8)
                return new SystemTables_2000(reader);
            else if (reader.ServerVersion <= 9)
                return new SystemTables_2005(reader);
            return new SystemTables_2008(reader);
        }

        protected LogReaderSQL Reader
        {
            get { return m_reader; }
        }

        /// <summary>
        /// The order matters: beforeInitialize seeds m_bootRows before the subclass reads its
        /// tables, and afterInitialize runs only after both.
        /// </summary>
        public void Initialize(IDatabaseReader reader, ICallbackHandler callback)
        {
            beforeInitialize(reader, callback);
            executeInitialize(reader, callback);
            afterInitialize(reader, callback);
        }

        /// <summary>
        /// Implement functionality before read tables from database
        /// </summary>
        protected virtual void beforeInitialize(IDatabaseReader reader, ICallbackHandler callback)
        {
            // If the boot page or its row 0 is missing, m_bootRows stays empty. GetDatabaseInfo
            // then returns null, and both Apply methods skip every boot change because
            // getBootRowVersion finds nothing.
            Page page = reader.GetPage(DatabaseInfo.BootPage);
            if (page != null)
            {
                PageRow row = page.GetRow(0);
                if (row != null)
                {
                    m_bootRows.Add(new BootRowVersion(row));
                }
            }
        }

        /// <summary>
        /// Implement functionality after read tables from database
        /// </summary>
        protected virtual void afterInitialize(IDatabaseReader reader, ICallbackHandler callback) { }

        /// <summary>
        /// Add table to Dictionary of System Tables
        /// </summary>
        protected void RegisterTable(SystemTable table)
        {
            // Assigning through the indexer means a second table with the same ID replaces the
            // first instead of throwing.
            m_tables[table.ID] = table;
        }

        /// <summary>
        /// Get system table by ID
        /// </summary>
        public SystemTable this[int tableId]
        {
            get
            {
                SystemTable table = null;
                // An unknown ID gives null rather than an exception; the Apply methods rely on
                // this to skip records on untracked objects.
                if (!m_tables.TryGetValue(tableId, out table))
                    return null;
                return table;
            }
        }

        /// <summary>
        /// Get definition of object (Function, SP, Trigger)
        /// </summary>
        public string GetSyscomment(LogLSN lsn, int objectID)
        {
            // Shortcut that asks the subclass with column id 0.
            return GetSyscomment(lsn, objectID, 0);
        }

        /// <summary>
        /// Get boot info
        /// </summary>
        public DatabaseInfo GetDatabaseInfo(LogLSN lsn)
        {
            // Null when no boot version's window contains lsn, including when none was ever
            // loaded.
            BootRowVersion info = getBootRowVersion(lsn);
            if (info == null)
                return null;
            return info.DbInfo;
        }

        /// <summary>
        /// Test log record if it changes Systems tables
        /// </summary>
        public virtual bool IsSystemChange(LogRecord record)
        {
            // As written here, only boot-page changes count as system changes.
            return record.IsBootChange;
        }

        /// <summary>
        /// Apply changes of single log record to system tables (move back)
        /// </summary>
        public virtual void ApplySystemChangeBackward(LogRecord record)
        {
            // Split inserts are ignored in both directions, so they never create or move a row
            // version.
            if (record.Operation == LogOperation.LOP_INSERT_ROWS && record.IsSplit)
                return;

            LogLSN lsn = record.CurrentLSN;

            // Check Boot changes            
            if (record.IsBootChange)
            {
                // Going backward, the version covering lsn is the state this record produced.
                // Undoing the record against a copy of its bytes yields the state before it.
                BootRowVersion oldVersion = getBootRowVersion(lsn);
                if (oldVersion != null)
                {
                    byte[] data = DataReader.ExtractBytes(oldVersion.Data, 0, oldVersion.Data.Length);
                    // ApplyChanges runs with its third argument false here; the forward path
                    // passes true. A null result is only logged as a warning, and the list is left
                    // unchanged.
                    byte[] newData = RecordParser.ApplyChanges(data, record, false, false);
                    if (newData != null)
                    {
                        // Example: the old version held [MinValue, MaxValue]. It becomes [lsn,
                        // MaxValue], and the rebuilt version, placed at index 0, covers [MinValue,
                        // lsn.PrevRecord()].
                        BootRowVersion newVersion = new BootRowVersion(newData, LogLSN.MinValue, lsn.PrevRecord());
                        oldVersion.CreateLsn = lsn;
                        m_bootRows.Insert(0, newVersion);
                    }
                    else
                        Settings.WriteLog(LogSeverityLevel.Warning, "Invalid Boot Reconstruction (Invalid ApplyChanges): " + lsn);
                }
                // Boot records stop here and never reach the system-table handling below.
                return;
            }

            // Check System Tables
            SystemTable table = this[record.ObjectID];
            // Records on objects not registered through RegisterTable are ignored.
            if (table == null)
                return;

            LogRecord rec = record;
            // op always comes from the record itself. When the record carries a compensation
            // post-image, the row or key images are read from its CompensationRecord instead, and
            // a missing one skips the record.
            LogOperation op = record.Operation; if ((record.FlagBits & RecordFlagBits.CompensationHasPostImage) != 0)
            {
                rec = record.CompensationRecord;
                if (rec == null)
                    return;
            }
            if (op == LogOperation.LOP_INSERT_ROWS || op == LogOperation.LOP_DELETE_ROWS)
            {
                // For inserts and deletes, element 0 is the row image. Its KeyColumn value selects
                // the version list, and ClusterKeys tell apart rows under the same key.
                byte[] buf = rec.LOP_MODIFY_GetElement(0); TableRow row = new TableRow(buf, 0, buf.Length, table.Columns);
                long key = Convert.ToInt64(row[table.KeyColumn]);
                List<SystemTableRowVersion> rows = table.GetAllRows(key);
                SystemTableRowVersion current = null;
                // The scan runs from the oldest version. The first row with equal cluster keys
                // counts as current only if it was created before lsn. If that first match was
                // created at or after lsn, the loop stops and the record is treated as having no
                // earlier version.
                int i; for (i = 0; i < rows.Count; i++)
                {
                    if (RecordParser.CompareByKeys(rows[i].Row, row, table.ClusterKeys))
                    {
                        if (rows[i].CreateLsn < lsn)
                        {
                            current = rows[i];
                            break;
                        }
                        else
                            break;
                    }
                }
                if (current != null)
                {
                    // Undoing an insert: the row came into being at this record, so its window now
                    // starts at lsn. OnObjectChanged always receives the state before the record
                    // and the state after it, in log order, whichever way the log is walked.
                    if (op == LogOperation.LOP_INSERT_ROWS)
                    {
                        current.CreateLsn = lsn;
                        OnObjectChanged(table, record, null, current);
                    }
                    else
                    {
                        // A delete going backward should find no older version. Here the deleted
                        // image is rebuilt as [MinValue, lsn], and current is pushed to start at
                        // lsn.NextRecord().
                        Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction (Old row version already exists): " + lsn);
                        SystemTableRowVersion prev = new SystemTableRowVersion(m_reader.Memory, table, row, key);
                        current.CreateLsn = lsn.NextRecord();
                        prev.DeleteLsn = lsn;
                        prev.CreateLsn = LogLSN.MinValue;
                        rows.Insert(0, prev);
                        OnObjectChanged(table, record, prev, null);
                    }
                }
                else
                {
                    // With no matching version, a new version is built from the record's row image
                    // in either case.
                    SystemTableRowVersion prev = new SystemTableRowVersion(m_reader.Memory, table, row, key);
                    if (op == LogOperation.LOP_INSERT_ROWS)
                    {
                        // Undoing an insert with no version to close: one is made from the
                        // inserted image covering [lsn, MaxValue].
                        Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction (Old row version not found): " + lsn);
                        prev.DeleteLsn = LogLSN.MaxValue;
                        prev.CreateLsn = lsn;
                        rows.Insert(0, prev);
                        OnObjectChanged(table, record, null, prev);
                    }
                    else
                    {
                        // Undoing a delete: the deleted row existed up to and including lsn, so it
                        // covers [MinValue, lsn].
                        prev.DeleteLsn = lsn;
                        prev.CreateLsn = LogLSN.MinValue;
                        rows.Insert(0, prev);
                        OnObjectChanged(table, record, prev, null);
                    }
                }
            }
            else if (table.FixChanges)
            {
                // Only tables flagged FixChanges track row updates; on other tables, modifications
                // leave versions untouched.
                if (op == LogOperation.LOP_MODIFY_ROW || op == LogOperation.LOP_MODIFY_COLUMNS)
                {
                    // For modify records, element 2 holds the clustered key of the changed row.
                    // Without it, the row cannot be located, so the record is skipped with a
                    // warning.
                    byte[] keyBuf = rec.LOP_MODIFY_GetElement(2);
                    if (keyBuf == null || keyBuf.Length == 0)
                    {
                        Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction: " + lsn);
                        return;
                    }
                    KeyData key = new KeyData(keyBuf, 0, table.ClusterKeys);
                    long tableId = Convert.ToInt64(key[table.KeyColumn]);
                    List<SystemTableRowVersion> rows = table.GetAllRows(tableId);
                    SystemTableRowVersion current = null;
                    int i; for (i = 0; i < rows.Count; i++)
                    {
                        if (RecordParser.CompareByKeys(rows[i].Row, key, table.ClusterKeys))
                        {
                            if (rows[i].CreateLsn < lsn)
                            {
                                current = rows[i];
                                break;
                            }
                            else
                                break;
                        }
                    }

                    if (current != null)
                    {
                        TableRow newRow;
                        // A compensation record reverses its original, so the direction of
                        // ApplyChanges is swapped when its post-image is used.
                        if ((record.FlagBits & RecordFlagBits.CompensationHasPostImage) == 0)
                            newRow = RecordParser.ApplyChangesBackward(current.Row, rec);
                        else
                            newRow = RecordParser.ApplyChangesForward(current.Row, rec);
                        if (newRow == null)
                        {
                            Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction (Invalid ApplyChanges): " + lsn);
                            return;
                        }
                        // Example: current covered [C, D]. Afterwards the rebuilt earlier state
                        // covers [C, lsn.PrevRecord()], and current covers [lsn, D].
                        SystemTableRowVersion prev = new SystemTableRowVersion(m_reader.Memory, table, newRow, tableId);
                        prev.CreateLsn = current.CreateLsn;
                        current.CreateLsn = lsn;
                        prev.DeleteLsn = lsn.PrevRecord();
                        rows.Insert(0, prev);
                        OnObjectChanged(table, record, prev, current);
                    }
                    else
                    {
                        Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction (Old row version not found): " + lsn);
                    }
                }
            }
        }

        /// <summary>
        /// Apply changes of single log record to system tables (move forward)
        /// </summary>
        public virtual void ApplySystemChangeForward(LogRecord record)
        {
            // Mirrors ApplySystemChangeBackward, but each change closes the newest version and
            // appends its successor.
            if (record.Operation == LogOperation.LOP_INSERT_ROWS && record.IsSplit)
                return;

            LogLSN lsn = record.CurrentLSN;

            // Check Boot changes
            if (record.IsBootChange)
            {
                BootRowVersion oldVersion = getBootRowVersion(lsn);
                if (oldVersion != null)
                {
                    byte[] data = DataReader.ExtractBytes(oldVersion.Data, 0, oldVersion.Data.Length);
                    // Forward uses true for the third argument to move the boot bytes past this
                    // record.
                    byte[] newData = RecordParser.ApplyChanges(data, record, true, false);
                    if (newData != null)
                    {
                        // Example: the covering version ends at lsn.PrevRecord(), and the appended
                        // version covers [lsn, MaxValue].
                        BootRowVersion newVersion = new BootRowVersion(newData, lsn, LogLSN.MaxValue);
                        oldVersion.DeleteLsn = lsn.PrevRecord();
                        m_bootRows.Add(newVersion);
                    }
                    else
                        Settings.WriteLog(LogSeverityLevel.Warning, "Invalid Boot Reconstruction (Invalid ApplyChanges): " + lsn);
                }
                return;
            }

            // Check System Tables
            SystemTable table = this[record.ObjectID];
            if (table == null)
                return;

            LogRecord rec = record;
            LogOperation op = record.Operation; if ((record.FlagBits & RecordFlagBits.CompensationHasPostImage) != 0)
            {
                rec = record.CompensationRecord;
                if (rec == null)
                    return;
            }
            if (op == LogOperation.LOP_INSERT_ROWS || op == LogOperation.LOP_DELETE_ROWS)
            {
                byte[] buf = rec.LOP_MODIFY_GetElement(0); TableRow row = new TableRow(buf, 0, buf.Length, table.Columns);
                long key = Convert.ToInt64(row[table.KeyColumn]);
                List<SystemTableRowVersion> rows = table.GetAllRows(key);
                SystemTableRowVersion current = null;
                // The scan runs from the newest version, so the most recent row with equal cluster
                // keys decides; it is current only if created before lsn.
                int i; for (i = rows.Count - 1; i >= 0; i--)
                {
                    if (RecordParser.CompareByKeys(rows[i].Row, row, table.ClusterKeys))
                    {
                        if (rows[i].CreateLsn < lsn)
                        {
                            current = rows[i];
                            break;
                        }
                        else
                            break;
                    }
                }
                if (current != null)
                {
                    if (op == LogOperation.LOP_INSERT_ROWS)
                    {
                        SystemTableRowVersion next = new SystemTableRowVersion(m_reader.Memory, table, row, key);
                        next.CreateLsn = lsn; next.DeleteLsn = LogLSN.MaxValue;
                        // An insert while the current version is still open at lsn means a version
                        // was never closed. It is closed at lsn.PrevRecord() so that the windows
                        // don't overlap.
                        if (current.DeleteLsn >= lsn)
                        {
                            Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction: " + lsn);
                            current.DeleteLsn = lsn.PrevRecord();
                        }
                        rows.Add(next);
                        OnObjectChanged(table, record, null, next);
                    }
                    else
                    {
                        // A delete ends the row's window at lsn inclusive.
                        current.DeleteLsn = lsn;
                        OnObjectChanged(table, record, current, null);
                    }
                }
                else
                {
                    if (op == LogOperation.LOP_INSERT_ROWS)
                    {
                        SystemTableRowVersion next = new SystemTableRowVersion(m_reader.Memory, table, row, key);
                        next.CreateLsn = lsn;
                        next.DeleteLsn = LogLSN.MaxValue;
                        rows.Add(next);
                        OnObjectChanged(table, record, null, next);
                    }
                    else
                    {
                        // A delete with no known version: a version covering [MinValue, lsn] is
                        // made from the deleted image so that earlier LSNs can still see it.
                        Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction: " + lsn);
                        SystemTableRowVersion next = new SystemTableRowVersion(m_reader.Memory, table, row, key);
                        next.CreateLsn = LogLSN.MinValue;
                        next.DeleteLsn = lsn;
                        rows.Add(next);
                        OnObjectChanged(table, record, next, null);
                    }
                }
            }
            else if (table.FixChanges)
            {
                if (op == LogOperation.LOP_MODIFY_ROW || op == LogOperation.LOP_MODIFY_COLUMNS)
                {
                    byte[] keyBuf = rec.LOP_MODIFY_GetElement(2);
                    if (keyBuf == null || keyBuf.Length == 0)
                    {
                        Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction: " + lsn);
                        return;
                    }
                    KeyData key = new KeyData(keyBuf, 0, table.ClusterKeys);
                    long tableId = Convert.ToInt64(key[table.KeyColumn]);
                    List<SystemTableRowVersion> rows = table.GetAllRows(tableId);
                    SystemTableRowVersion current = null;
                    int i; for (i = rows.Count - 1; i >= 0; i--)
                    {
                        if (RecordParser.CompareByKeys(rows[i].Row, key, table.ClusterKeys))
                        {
                            if (rows[i].CreateLsn < lsn)
                            {
                                current = rows[i];
                                break;
                            }
                            else
                                break;
                        }
                    }
                    if (current != null)
                    {
                        TableRow newRow;
                        // As in the backward path, a compensation post-image swaps the direction
                        // of ApplyChanges.
                        if ((record.FlagBits & RecordFlagBits.CompensationHasPostImage) == 0)
                            newRow = RecordParser.ApplyChangesForward(current.Row, rec);
                        else
                            newRow = RecordParser.ApplyChangesBackward(current.Row, rec);

                        if (newRow == null)
                        {
                            Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction: " + lsn);
                            return;
                        }
                        // Example: current covered [C, D]. It now covers [C, lsn.PrevRecord()],
                        // and the new version, despite its variable name, covers [lsn, D] and is
                        // appended last.
                        SystemTableRowVersion prev = new SystemTableRowVersion(m_reader.Memory, table, newRow, tableId);
                        prev.DeleteLsn = current.DeleteLsn;
                        current.DeleteLsn = lsn.PrevRecord();
                        prev.CreateLsn = lsn;
                        rows.Add(prev);
                        OnObjectChanged(table, record, current, prev);
                    }
                    else
                    {
                        Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction: " + lsn);
                    }
                }
            }
        }

        /// <summary>
        /// Get boot version by log record LSN
        /// </summary>
        private BootRowVersion getBootRowVersion(LogLSN lsn)
        {
            // Windows are inclusive at both ends, and the first matching entry in list order is
            // returned.
            foreach (BootRowVersion row in m_bootRows)
            {
                if (lsn >= row.CreateLsn && lsn <= row.DeleteLsn)
                    return row;
            }
            return null;
        }

        /// <summary>
        /// Called when a row version of a system table has changed
        /// </summary>
        protected virtual void OnObjectChanged(SystemTable table, LogRecord record, SystemTableRowVersion oldVersion, SystemTableRowVersion newVersion)
        {
        }


        /// <summary>
        /// Make copy of system tables for specified LSN
        /// </summary>
        public Quest.DatabaseReader.SqlServer.PL.SystemTables ExtractState(LogLSN lsn)
        {
            // Visibility is decided once at construction, so later Apply calls don't change which
            // rows the snapshot holds.
            return new SystemTablesState(this, lsn);
        }

        /// <summary>
        /// Finds one stored version by its table ID, key and version ID. It throws instead of
        /// returning null when either the table or the version is missing.
        /// </summary>
        public TableRow GetRowByVersion(VersionID versionId)
        {
            SystemTable table = this[versionId.TableID];
            if (table == null)
                throw new Exception(Settings.GetString("Error_CachedTableNotFound"));
            List<SystemTableRowVersion> rows = table.GetAllRows(versionId.Key);
            // Compares only VersionID.ID within the list for versionId.Key.
            foreach (SystemTableRowVersion version in rows)
            {
                if (version.VersionID.ID == versionId.ID)
                {
                    return version.Row;
                }
            }
            throw new Exception(Settings.GetString("Error_CachedRowNotFound"));
        }

        /// <summary>
        /// Internal class to hold state of System Tables for specific log record LSN
        /// </summary>
        private class SystemTablesState : Quest.DatabaseReader.SqlServer.PL.SystemTables
        {
            /// <summary>
            /// Snapshot tables keyed by object ID, each holding only the rows visible at the chosen
            /// LSN.
            /// </summary>
            private Dictionary<int, Table> m_tables;
            /// <summary>
            /// ServerVersion of the source, captured so that Version works without the source
            /// object.
            /// </summary>
            private int m_version;

            /// <summary>
            /// Make copy of System Tables for specified log record LSN
            /// </summary>
            public SystemTablesState(SystemTables systables, LogLSN lsn)
                : base(null)
            {
                m_version = systables.ServerVersion;

                m_tables = new Dictionary<int, Table>();
                // Every registered table is copied, even if none of its rows are visible at lsn,
                // so the schema lookups still succeed for it.
                foreach (SystemTable table in systables.m_tables.Values)
                {
                    Table t = new Table(table.ID, table.Name, table.Columns);
                    m_tables[t.ObjectID] = t;
                    foreach (List<SystemTableRowVersion> rowList in table.RowVersions.Values)
                    {
                        foreach (SystemTableRowVersion row in rowList)
                        {
                            // Same inclusive window test as getBootRowVersion, applied to every
                            // version under every key.
                            if (row.CreateLsn <= lsn && row.DeleteLsn >= lsn)
                            {
                                t.Rows.Add(row.Row);
                            }
                        }
                    }
                }
            }

            public override int Version
            {
                get { return m_version; }
            }

            /// <summary>
            /// Returns the snapshot table with its visible rows, and throws for IDs that were not
            /// registered in the source.
            /// </summary>
            public override Table GetInternalTable(int objectId)
            {
                Table t;
                if (m_tables.TryGetValue(objectId, out t))
                {
                    return t;
                }
                else
                    throw new Exception(Settings.GetString("Error_SysTableNotSupported"));
            }

            /// <summary>
            /// Returns the same object as GetInternalTable, so schema and rows come from a single
            /// snapshot table.
            /// </summary>
            public override Table GetInternalTableSchema(int objectId)
            {
                Table t;
                if (m_tables.TryGetValue(objectId, out t))
                {
                    return t;
                }
                else                
                    throw new Exception(Settings.GetString("Error_SysTableNotSupported"));
            }

        }
    }
}

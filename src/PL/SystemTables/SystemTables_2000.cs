/*
 * Answers catalog queries for one table layout by loading seven system tables from the database
 * reader, then looking up the row versions that are live at a given log sequence number.
 * executeInitialize must run first: it opens each table by a numeric ID, registers it keyed on one
 * of its columns, and reports progress after each table. Later calls fetch the registered tables
 * through the indexer and use FindRow or FindRows with an LSN to read the catalog as it stood at
 * that point in the log. Object lookups that include columns are cached in m_objectCache, and
 * column key positions are merged in from index rows. Several allocation-unit and rowset queries
 * throw for this layout.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Quest.DatabaseReader.SqlServer.PL;


namespace Quest.LogReader.SqlServer.PL.SystemTables
{
    internal class SystemTables_2000 : SystemTables
    {
        /// <summary>
        /// Bit masks tested against status values: the first two against comment rows,
        /// INDEX_PRIMARY_KEY against index rows, the cascade flags against an object's Status, and
        /// DROPPED_COLUMN against a key entry's KeyStatus, which is compared for equality rather
        /// than masked.
        /// </summary>
        private const int SYSCOMMENTS_ENCRYPTED = 1;
        private const int SYSCOMMENTS_COMPRESSED = 2;
        private const int INDEX_PRIMARY_KEY = 2048;
        private const int OBJ_DELCASCADE = 4096;
        private const int OBJ_UPDCASCADE = 8192;
        private const int DROPPED_COLUMN = 1;

        public SystemTables_2000(LogReaderSQL reader)
            : base(reader)
        {
        }

        public override int ServerVersion
        {
            get { return 8; }
        }

        /// <summary>
        /// Loads the tables in a fixed order and closes each reader right after its table is
        /// registered. Progress is reported as integer step*100/7, giving 14, 28, 42, 57, 71, 85
        /// and 100. A canceled callback stops loading after the current table, so the tables after
        /// it are not registered.
        /// </summary>
        protected override void executeInitialize(IDatabaseReader reader, ICallbackHandler callback)
        {
            ITableDataReader readerData;


	 readerData = reader.OpenReader(1);
	 RegisterTable(new SystemTable(Reader.Memory, readerData, "id", true));
	 readerData.Close();

	if (callback != null)
	{
		callback.ProgressStep(1 * 100 / 7);
		if (callback.IsCanceled)
			return;
	}

 readerData = reader.OpenReader(3);
	 RegisterTable(new SystemTable(Reader.Memory, readerData, "id", true));
	 readerData.Close();

	if (callback != null)
	{
		callback.ProgressStep(2 * 100 / 7);
		if (callback.IsCanceled)
			return;
	}

 readerData = reader.OpenReader(2);
	 RegisterTable(new SystemTable(Reader.Memory, readerData, "id", true));
	 readerData.Close();

	if (callback != null)
	{
		callback.ProgressStep(3 * 100 / 7);
		if (callback.IsCanceled)
			return;
	}

 readerData = reader.OpenReader(10);
	 RegisterTable(new SystemTable(Reader.Memory, readerData, "uid", true));
	 readerData.Close();

	if (callback != null)
	{
		callback.ProgressStep(4 * 100 / 7);
		if (callback.IsCanceled)
			return;
	}

 readerData = reader.OpenReader(6);
	 RegisterTable(new SystemTable(Reader.Memory, readerData, "id", true));
	 readerData.Close();

	if (callback != null)
	{
		callback.ProgressStep(5 * 100 / 7);
		if (callback.IsCanceled)
			return;
	}

 readerData = reader.OpenReader(4);
	 RegisterTable(new SystemTable(Reader.Memory, readerData, "xusertype", false));
	 readerData.Close();

	if (callback != null)
	{
		callback.ProgressStep(6 * 100 / 7);
		if (callback.IsCanceled)
			return;
	}

 readerData = reader.OpenReader(14);
	 RegisterTable(new SystemTable(Reader.Memory, readerData, "constid", true));
	 readerData.Close();

		if (callback != null)
		{
			callback.ProgressStep(7 * 100 / 7);
			if (callback.IsCanceled)
				return;
		}
	}

  /// <summary>
  /// Rebuilds an object's source text by appending, in the order FindRows returns them, the ctext
  /// of each comment row for objectID that is live at lsn. A columnId of 0 takes all rows; any
  /// other value takes only rows whose "number" equals it. The result is an empty string when the
  /// table is not loaded or no row matches.
  /// </summary>
  public override string GetSyscomment(LogLSN lsn, int objectID, int columnId)
        {
            SystemTable syscomments = this[6];
            if (syscomments == null)
                return String.Empty;

            StringBuilder editor = new StringBuilder();
            List<SystemTableRowVersion> rows = syscomments.FindRows(objectID, lsn);
            foreach (SystemTableRowVersion row in rows)
            {
                if (columnId == 0 || Convert.ToInt32(row.Row["number"]) == columnId)
                {
                    // An encrypted row aborts the whole call with ObjectEncryptedException, and
                    // any text already appended is discarded.
                    int status = Convert.ToInt16(row.Row["status"]);
                    if ((status & SYSCOMMENTS_ENCRYPTED) != 0)
                        throw new ObjectEncryptedException();
                    byte[] data = (byte[]) row.Row["ctext"];
                    // With the compressed bit set, the bytes are decoded as code page 1252, with
                    // ASCII as a fallback if that throws; otherwise they are decoded as UTF-16
                    // (Encoding.Unicode).
                    if ((status & SYSCOMMENTS_COMPRESSED) != 0)
                    {
                        try
                        {
                            editor.Append(Encoding.GetEncoding(1252).GetString(data));
                        }
                        catch
                        {
                            editor.Append(Encoding.ASCII.GetString(data));
                        }
                    }
                    else
                    {
                        editor.Append(Encoding.Unicode.GetString(data));
                    }
                }
            }
            return editor.ToString();
        }

        public override object GetObjectValue(LogLSN lsn, int valclass, int objectID, int subobjId, int valnum)
        {
            throw new System.Exception(Settings.GetString("Error_NotImplemented"));
        }

        public override bool TestObjectExists(LogLSN lsn, int objectId)
        {
            SystemTable sysobjects = this[SystemTableSQL2000.sysobjects];
            if (sysobjects == null)
                return false;
            return (sysobjects.FindRow(objectId, lsn) != null);
        }

        /// <summary>
        /// Builds the result by calling GetIndexInfo once for each index row's indid, and
        /// GetIndexInfo looks the row up again. Returns null, not an empty array, when the index
        /// table is not loaded.
        /// </summary>
        public override IndexInfo[] GetObjectIndexes(LogLSN lsn, int objectId)
        {
            SystemTable sysindexes = this[SystemTableSQL2000.sysindexes];
            if (sysindexes == null)
                return null;

            List<IndexInfo> result = new List<IndexInfo>();
            List<SystemTableRowVersion> rows = sysindexes.FindRows(objectId, lsn);
            foreach (SystemTableRowVersion row in rows)
            {
                int indexId = Convert.ToInt32(row.Row["indid"]);

                result.Add(GetIndexInfo(lsn, objectId, indexId));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Finds the index row whose indid matches, stamps key positions onto a fresh column list
        /// from getTableColumns, and then drops every column with KeyId 0, so only key columns
        /// remain, in the order getTableColumns sorted them. The loop walks backwards so that
        /// RemoveAt does not shift entries it has not yet visited. Returns null when no row
        /// matches.
        /// </summary>
        public override IndexInfo GetIndexInfo(LogLSN lsn, int objectId, int indexId)
        {
            SystemTable sysindexes = this[SystemTableSQL2000.sysindexes];
            if (sysindexes == null)
                return null;
            List<SystemTableRowVersion> rows = sysindexes.FindRows(objectId, lsn);
            foreach (SystemTableRowVersion row in rows)
            {
                int indid = Convert.ToInt32(row.Row["indid"]);
                if (indexId == indid)
                {
                    List<ColumnInfo> columns = getTableColumns(lsn, objectId);
                    setIndexColumnsKeys(row, columns);
                    for (int i = columns.Count-1; i >= 0 ; i--)
                    {
                        if (columns[i].KeyId == 0)
                            columns.RemoveAt(i);
                    }
                    return new IndexInfo_2000(row.Row, columns.ToArray());
                }
            }
            return null;
        }

        /// <summary>
        /// Works like GetIndexInfo, but takes the first index row at lsn whose status has the
        /// INDEX_PRIMARY_KEY bit set.
        /// </summary>
        public override IndexInfo GetPrimaryKeyInfo(LogLSN lsn, int objectId)
        {
            SystemTable sysindexes = this[SystemTableSQL2000.sysindexes];
            if (sysindexes == null)
                return null;
            List<SystemTableRowVersion> rows = sysindexes.FindRows(objectId, lsn);
            foreach (SystemTableRowVersion row in rows)
            {
                int status = Convert.ToInt32(row.Row["status"]);
                if ((status & INDEX_PRIMARY_KEY) != 0)
                {
                    List<ColumnInfo> columns = getTableColumns(lsn, objectId);
                    setIndexColumnsKeys(row, columns);
                    for (int i = columns.Count - 1; i >= 0; i--)
                    {
                        if (columns[i].KeyId == 0)
                            columns.RemoveAt(i);
                    }
                    return new IndexInfo_2000(row.Row, columns.ToArray());
                }
            }
            return null;
        }

        /// <summary>
        /// Assembles foreign key metadata from four parts: the constraint object itself (head
        /// only), its reference row, and the referencing and referenced tables with their columns.
        /// Any missing part or inconsistent key data returns null instead of throwing.
        /// </summary>
        public override ForeignKeyInfo GetForeignKeyInfo(LogLSN lsn, int objectId)
        {
            ObjectInfo fkInfo = GetObjectInfoById(lsn, objectId, true);
            if (fkInfo == null)
                return null;
            SystemTable sysreferences = this[SystemTableSQL2000.sysreferences];
            if (sysreferences == null)
                return null;
            SystemTableRowVersion sysReference = sysreferences.FindRow(objectId, lsn);
            if (sysReference == null)
                return null;

            // fkeyid gives the referencing table (rkInfo) and rkeyid the referenced root table.
            // Both need full column lists so that key column IDs can be resolved.
            ObjectInfo rkInfo = GetObjectInfoById(lsn, Convert.ToInt32(sysReference.Row["fkeyid"]), false);
            if (rkInfo == null || rkInfo.Columns == null)
                return null;
            ObjectInfo rootInfo = GetObjectInfoById(lsn, Convert.ToInt32(sysReference.Row["rkeyid"]), false);
            if (rootInfo == null || rootInfo.Columns == null)
                return null;

            int keycnt = Convert.ToInt32(sysReference.Row["keycnt"]);
            if (keycnt <= 0)
                return null;

            // Each key column ID is stored as a 2-byte integer, so both arrays must be exactly
            // keycnt*2 bytes long; for keycnt 3, that is 6 bytes each.
            byte[] fkeys = sysReference.Row["forkeys"] as byte[];
            if (fkeys == null || fkeys.Length != keycnt * 2)
                return null;
            byte[] rkeys = sysReference.Row["refkeys"] as byte[];
            if (rkeys == null || rkeys.Length != keycnt*2)
                return null;

            List<ColumnInfo> rkColumns = new List<ColumnInfo>();
            List<ColumnInfo> rootColumns = new List<ColumnInfo>();
            for (int i = 0; i < keycnt; i++)
            {
                // Entry i of forkeys pairs with entry i of refkeys, both read at byte offset i*2,
                // mapping the i-th referencing column to the i-th referenced column.
                int cindex = DataReader.ReadInt16(fkeys, i * 2);
                int cparent = DataReader.ReadInt16(rkeys, i * 2);
                ColumnInfo rkColumn = null;
                foreach (ColumnInfo column in rkInfo.Columns)
                {
                    if (column.Id == cindex)
                    {
                        rkColumn = column;
                        break;
                    }
                }
                if (rkColumn == null)
                    return null;

                ColumnInfo rootColumn = null;
                foreach (ColumnInfo column in rootInfo.Columns)
                {
                    if (column.Id == cparent)
                    {
                        rootColumn = column;
                        break;
                    }
                }
                if (rootColumn == null)
                    return null;
                rkColumns.Add(rkColumn);
                rootColumns.Add(rootColumn);
            }

            // The cascade flags are read from the constraint object's Status; when a flag is
            // absent, that action stays NO_ACTION.
            ForeignKeyInfo.ActionType updateAction = ForeignKeyInfo.ActionType.NO_ACTION;
            if ((fkInfo.Status & OBJ_UPDCASCADE) != 0)
                updateAction = ForeignKeyInfo.ActionType.CASCADE;
            ForeignKeyInfo.ActionType deleteAction = ForeignKeyInfo.ActionType.NO_ACTION;
            if ((fkInfo.Status & OBJ_DELCASCADE) != 0)
                deleteAction = ForeignKeyInfo.ActionType.CASCADE;
            return new ForeignKeyInfo(fkInfo, rootInfo, rkInfo, rootColumns.ToArray(), rkColumns.ToArray(), updateAction, deleteAction);
        }

        /// <summary>
        /// Holds only full, column-bearing ObjectInfo results, looked up by object ID and LSN.
        /// </summary>
        private ObjectInfoCache m_objectCache = new ObjectInfoCache();
        /// <summary>
        /// Returns the object row version live at lsn, together with its owner's user row when one
        /// is found and, unless headOnly is set, its columns with key positions taken from the
        /// index row with indid 1. A cache hit is returned whatever headOnly is, so a head-only
        /// request may receive an object with columns.
        /// </summary>
        public override ObjectInfo GetObjectInfoById(LogLSN lsn, int objectId, bool headOnly)
        {
            ObjectInfo info = m_objectCache.Find(objectId, lsn);
            if (info != null)
                return info;

            SystemTable sysobjects = this[SystemTableSQL2000.sysobjects];
            if (sysobjects == null)
                return null;
            SystemTableRowVersion objects = sysobjects.FindRow(objectId, lsn);
            if (objects == null)
                return null;

            SystemTableRowVersion sysusers = null;
            // A missing user table or user row is tolerated: the object is then built with a null
            // user row.
            int uid = Convert.ToInt32(objects.Row["uid"]);
            SystemTable sysusersTable = this[SystemTableSQL2000.sysusers];
            if (sysusersTable != null)
                sysusers = sysusersTable.FindRow(uid, lsn);

            List<ColumnInfo> columns = null;
            if (!headOnly)
            {
                columns = getTableColumns(lsn, objectId);
                setTableColumnsKeys(lsn, objectId, columns);
            }
            info = new ObjectInfo_2000(objects.Row, sysusers == null ? null : sysusers.Row, columns);
            // The object carries the lifetime of its row version, so callers can tell when it
            // existed.
            info.CreateLsn = objects.CreateLsn;
            info.DeleteLsn = objects.DeleteLsn;
            if (!headOnly) // always keep the object with columns
                m_objectCache.Add(objectId, info);
            return info;
        }

        public override ObjectInfo GetObjectInfoByAuid(LogLSN lsn, long allocUnitId, bool headOnly)
        {
            throw new System.Exception(Settings.GetString("Error_NotImplemented"));
        }

        public override ObjectInfo GetObjectInfoByRowsetId(LogLSN lsn, long rowsetId, bool headOnly)
        {
            throw new System.Exception(Settings.GetString("Error_NotImplemented"));
        }

        /// <summary>
        /// Like GetObjectInfoById but without columns or caching: it returns the type row at lsn
        /// plus its owner's user row when one is found.
        /// </summary>
        public override Quest.DatabaseReader.SqlServer.PL.TypeInfo GetTypeInfo(LogLSN lsn, int typeId)
        {
            SystemTable systypes = this[SystemTableSQL2000.systypes];
            if (systypes == null)
                return null;

            SystemTableRowVersion types = systypes.FindRow(typeId, lsn);
            if (types == null)
                return null;

            SystemTableRowVersion sysusers = null;
            int uid = Convert.ToInt32(types.Row["uid"]);
            SystemTable sysusersTable = this[SystemTableSQL2000.sysusers];
            if (sysusersTable != null)
                sysusers = sysusersTable.FindRow(uid, lsn);

            return new TypeInfo_2000(types.Row, sysusers == null ? null : sysusers.Row);
        }

        public override bool GetAuidInfo(LogLSN lsn, long allocUnitId, out long rowsetId, out int objectId, out int indexId)
        {
            throw new System.Exception(Settings.GetString("Error_NotImplemented"));
        }

        public override bool IsBlob(LogLSN lsn, long allocUnitId)
        {
            throw new System.Exception(Settings.GetString("Error_NotImplemented"));
        }

        public override bool GetRowsetInfo(LogLSN lsn, long rowsetId, out int objectId, out int indexId)
        {
            throw new System.Exception(Settings.GetString("Error_NotImplemented"));
        }

        /// <summary>
        /// Returns the object's column rows live at lsn, each stamped with its row version's
        /// lifetime and sorted by ColumnInfo's own ordering. Returns an empty list, never null,
        /// when the column table is not loaded.
        /// </summary>
        private List<ColumnInfo> getTableColumns(LogLSN lsn, int objectId)
        {
            List<ColumnInfo> columns = new List<ColumnInfo>();
            SystemTable syscolumns = this[SystemTableSQL2000.syscolumns];
            if (syscolumns == null)
                return columns;
            List<SystemTableRowVersion> rows = syscolumns.FindRows(objectId, lsn);
            ColumnInfo column;
            foreach (SystemTableRowVersion row in rows)
            {
                column = new ColumnInfo_2000(row.Row);
                column.CreateLsn = row.CreateLsn;
                column.DeleteLsn = row.DeleteLsn;
                columns.Add(column);
            }
            columns.Sort();
            return columns;
        }

        /// <summary>
        /// Applies key positions only from the first index row of the object whose indid is 1;
        /// other index rows are ignored.
        /// </summary>
        private void setTableColumnsKeys(LogLSN lsn, int objectId, List<ColumnInfo> columns)
        {
            SystemTable sysindexes = this[SystemTableSQL2000.sysindexes];
            if (sysindexes == null)
                return;
            List<SystemTableRowVersion> rows = sysindexes.FindRows(objectId, lsn);
            foreach (SystemTableRowVersion row in rows)
            {
                int indid = Convert.ToInt32(row.Row["indid"]);
                if (indid == 1)
                {
                    setIndexColumnsKeys(row, columns);
                    break;
                }
            }
        }

        /// <summary>
        /// Parses keycnt KEYINFO structs laid end to end in the "keys" blob, entry i at offset i *
        /// Marshal.SizeOf(KEYINFO), and gives each matching column key position i+1, so KeyId 0
        /// means the column is not in the key. Dropped-column entries are skipped but still use up
        /// a position. A matched column's lifetime is narrowed to fit the index row's: its
        /// CreateLsn is raised and its DeleteLsn lowered to the row's when needed.
        /// </summary>
        private void setIndexColumnsKeys(SystemTableRowVersion row, List<ColumnInfo> columns)
        {
            int keycnt = Convert.ToInt16(row.Row["keycnt"]);
            byte[] keys = (byte[]) row.Row["keys"];
            for (int i = 0; i < keycnt ; i++)
            {
                KEYINFO info = (KEYINFO)DataReader.ReadStruct(keys, i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(KEYINFO)), typeof(KEYINFO));
                if (info.KeyStatus == DROPPED_COLUMN)
                    continue;
                foreach (ColumnInfo_2000 col in columns)
                {
                    if (col.Id == info.Colid)
                    {
                        col.SetKeyInfo(i + 1, info);
                        if (col.CreateLsn < row.CreateLsn)
                            col.CreateLsn = row.CreateLsn;
                        if (col.DeleteLsn > row.DeleteLsn)
                            col.DeleteLsn = row.DeleteLsn;
                        break;
                    }
                }
            }
        }

        public override SysUserRecord FindUID(LogLSN lsn, int uid)
        {
            SystemTable sysusers = this[SystemTableSQL2000.sysusers];
            if (sysusers == null)
                return null;
            SystemTableRowVersion user = sysusers.FindRow(uid, lsn);
            if (user == null)
                return null;
            return new SysUserRecord_2000(user.Row);
        }

        /// <summary>
        /// Scans all user rows at lsn and compares each SID with DataReader.IsEqual. Rows without a
        /// binary SID are skipped, and the first match is returned.
        /// </summary>
        public override SysUserRecord FindSID(LogLSN lsn, byte[] sid)
        {
            SystemTable sysusers = this[SystemTableSQL2000.sysusers];
            if (sysusers == null)
                return null;
            List<SystemTableRowVersion> users = sysusers.GetAllRows(lsn);
            foreach (SystemTableRowVersion user in users)
            {
                object value = user.Row["sid"];
                if (value is byte[] && DataReader.IsEqual(sid, (byte[])value))
                    return new SysUserRecord_2000(user.Row);
            }
            return null;
        }
        /// <summary>
        /// Walks every stored version of every object row and resolves each one at its own
        /// CreateLsn, head only, so an object with several versions can appear several times.
        /// </summary>
        public override ObjectInfo[] GetAllObjects()
        {
            SystemTable sysobjects = this[SystemTableSQL2000.sysobjects];
            if (sysobjects == null)
                return new ObjectInfo[0];
            List<ObjectInfo> result = new List<ObjectInfo>();
            foreach (List<SystemTableRowVersion> versions in sysobjects.RowVersions.Values)
            {
                foreach (SystemTableRowVersion version in versions)
                {
                    ObjectInfo obj = GetObjectInfoById(version.CreateLsn, Convert.ToInt32(version.Row["id"]), true);
                    if (obj != null)
                        result.Add(obj);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns one record per stored user row version, not per distinct user.
        /// </summary>
        public override SysUserRecord[] GetAllUsers()
        {
            SystemTable sysusers = this[SystemTableSQL2000.sysusers];
            if (sysusers == null)
                return new SysUserRecord[0];
            List<SysUserRecord> result = new List<SysUserRecord>();
            foreach (List<SystemTableRowVersion> versions in sysusers.RowVersions.Values)
            {
                foreach (SystemTableRowVersion version in versions)
                {
                    result.Add(new SysUserRecord_2000(version.Row));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Scans the object's versions from the first and returns the latest boundary before
        /// startLsn: the CreateLsn of a version alive at startLsn, or else the DeleteLsn of the
        /// last version that ended before it, or else MinValue. For versions [10,20) and [30,50),
        /// startLsn 40 gives 30 and startLsn 25 gives 20.
        /// </summary>
        public override LogLSN GetPrevObjectChange(int id, LogLSN startLsn)
        {
            SystemTable sysobjects = this[SystemTableSQL2000.sysobjects];
            if (sysobjects == null)
                return LogLSN.MinValue;
            List<SystemTableRowVersion> versions = sysobjects.RowVersions[id];
            LogLSN result = LogLSN.MinValue;
            for (int i = 0; i < versions.Count; i++)
            {
                SystemTableRowVersion version = versions[i];
                if (version.CreateLsn >= startLsn)
                    break;
                if (version.DeleteLsn >= startLsn)
                {
                    result = version.CreateLsn;
                    break;
                }
                result = version.DeleteLsn;
            }
            return result;
        }

        /// <summary>
        /// Mirrors GetPrevObjectChange, scanning from the last version: it returns the DeleteLsn of
        /// a version alive at startLsn, or else the CreateLsn of the earliest version starting
        /// after it, or else MaxValue. For versions [10,20) and [30,50), startLsn 25 gives 30 and
        /// startLsn 40 gives 50.
        /// </summary>
        public override LogLSN GetNextObjectChange(int id, LogLSN startLsn)
        {
            SystemTable sysobjects = this[SystemTableSQL2000.sysobjects];
            if (sysobjects == null)
                return LogLSN.MaxValue;
            List<SystemTableRowVersion> versions = sysobjects.RowVersions[id];
            LogLSN result = LogLSN.MaxValue;
            for (int i = versions.Count - 1; i >= 0; i--)
            {
                SystemTableRowVersion version = versions[i];
                if (version.DeleteLsn <= startLsn)
                    break;
                if (version.CreateLsn <= startLsn)
                {
                    result = version.DeleteLsn;
                    break;
                }
                result = version.CreateLsn;
            }
            return result;
        }

        /// <summary>
        /// Compares the column lists at the two LSNs position by position, which relies on
        /// getTableColumns sorting both lists the same way. A different count, a change reported by
        /// ColumnInfo.TestChanged, or a different default or check ID counts as changed. Key
        /// positions are not loaded here, so they are not compared.
        /// </summary>
        public override bool TestColumnsChanged(int id, LogLSN begLsn, LogLSN endLsn)
        {
            List<ColumnInfo> columns1 = getTableColumns(begLsn, id);
            List<ColumnInfo> columns2 = getTableColumns(endLsn, id);
            if (columns1.Count != columns2.Count)
                return true;
            for (int i = 0; i < columns1.Count; i++)
            {
                if (ColumnInfo.TestChanged(columns1[i], columns2[i]) ||
                    columns1[i].DefaultId != columns2[i].DefaultId ||
                    columns1[i].CheckId != columns2[i].CheckId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Beyond the base rules, a data change or rollback counts as a system change when the
        /// indexer resolves the record's ObjectID to a table.
        /// </summary>
        public override bool IsSystemChange(LogRecord record)
        {
            if (base.IsSystemChange(record))
                return true;

            if (record.IsDataChangeOrRollback && this[record.ObjectID] != null)
                return true;

            return false;
        }

        /// <summary>
        /// After the base handling, the record is marked as DDL with the changed table's ID and its
        /// before and after row versions.
        /// </summary>
        protected override void OnObjectChanged(SystemTable table, LogRecord record, SystemTableRowVersion oldVersion, SystemTableRowVersion newVersion)
        {
            base.OnObjectChanged(table, record, oldVersion, newVersion);
            record.MarkDDL(new DDLInfo(record, table.ID, oldVersion, newVersion));
        }
    }
}

/*
 * Reads a fixed set of SQL Server system tables through a database reader into versioned
 * SystemTable objects, then answers metadata questions as of a given log LSN: objects, columns,
 * indexes, keys, types, users and allocation units. executeInitialize loads the tables.
 * afterInitialize then derives an allocation-unit-to-rowset map from sysallocunits and sysrowsets,
 * which IsSystemChange relies on. Lookups chain through the tables: an allocation unit id resolves
 * to a rowset id, the rowset to an object id, and the object to its sysschobjs row, schema,
 * columns and index keys, with each step narrowing the result's CreateLsn/DeleteLsn window. Object
 * results built with full column detail are cached per object id and per allocation unit id.
 * ApplySystemChangeForward and ApplySystemChangeBackward extend the sysallocunits row history for
 * root-change records and report each new version through OnObjectChanged, which tags the record
 * as DDL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL.SystemTables
{
  /// <summary>
  /// Each query reads the system-table row versions visible at the LSN passed in, so the same call
  /// can answer differently for different points in the log.
  /// </summary>
  class SystemTables_2005 : SystemTables
  {
    /// <summary>
    /// Maps an allocation unit id to the rowset, object and index id of its owner; filled by
    /// afterInitialize and read by IsSystemChange.
    /// </summary>
    Dictionary<long, RowsetInfo> m_sysAllocUnits = new Dictionary<long, RowsetInfo>();
    /// <summary>
    /// Full (non-headOnly) ObjectInfo results keyed by object id and looked up together with an
    /// LSN.
    /// </summary>
    ObjectInfoCache m_objectCacheId = new ObjectInfoCache();
    /// <summary>
    /// Like m_objectCacheId but keyed by allocation unit id; filled by GetObjectInfoByAuid.
    /// </summary>
    ObjectInfoCache m_objectCacheAuid = new ObjectInfoCache();

    public SystemTables_2005(LogReaderSQL reader)
      : base(reader)
    {
    }

    public override int ServerVersion
    {
      get { return 9; }
    }

    /// <summary>
    /// Opens, loads and closes each system table in turn, registering it under the key column named
    /// as the third argument, which is the value FindRow and FindRows later match. Progress is an
    /// integer percent: step 1 reports 1*100/14 = 7 and step 14 reports 100. If the callback
    /// reports cancellation after a step, the method returns at once and the later tables stay
    /// unregistered, so lookups on them see a null table and return their empty results.
    /// </summary>
    protected override void executeInitialize(IDatabaseReader reader, ICallbackHandler callback)
    {
      // Must equal the number of tables loaded below, or progress won't end at 100.
      int count = 14;
      int i = 1;
      ITableDataReader r;

      r = reader.OpenReader((int)SystemTableID.sysschobjs);
      this.RegisterTable(new SystemTable(this.Reader.Memory, r, "id", true));
      r.Close();
      if (callback != null)
      {
        callback.ProgressStep(i++ * 100 / count);
        if (callback.IsCanceled) return;
      }

      r = reader.OpenReader((int)SystemTableID.sysclsobjs);
      this.RegisterTable(new SystemTable(this.Reader.Memory, r, "id", true));
      r.Close();
      if (callback != null)
      {
        callback.ProgressStep(i++ * 100 / count);
        if (callback.IsCanceled) return;
      }

      r = reader.OpenReader((int)SystemTableID.syscolpars);
      this.RegisterTable(new SystemTable(this.Reader.Memory, r, "id", true));
      r.Close();
      if (callback != null)
      {
        callback.ProgressStep(i++ * 100 / count);
        if (callback.IsCanceled) return;
      }

      r = reader.OpenReader((int)SystemTableID.sysallocunits);
      this.RegisterTable(new SystemTable(this.Reader.Memory, r, "auid", true));
      r.Close();
      if (callback != null)
      {
        callback.ProgressStep(i++ * 100 / count);
        if (callback.IsCanceled) return;
      }

      r = reader.OpenReader((int)SystemTableID.sysrowsets);
      this.RegisterTable(new SystemTable(this.Reader.Memory, r, "rowsetid", true));
      r.Close();
      if (callback != null)
      {
        callback.ProgressStep(i++ * 100 / count);
        if (callback.IsCanceled) return;
      }

      r = reader.OpenReader((int)SystemTableID.syshobts);
      this.RegisterTable(new SystemTable(this.Reader.Memory, r, "hobtid", true));
      r.Close();
      if (callback != null)
      {
        callback.ProgressStep(i++ * 100 / count);
        if (callback.IsCanceled) return;
      }

      r = reader.OpenReader((int)SystemTableID.sysrowsetcolumns);
      this.RegisterTable(new SystemTable(this.Reader.Memory, r, "rowsetid", true));
      r.Close();
      if (callback != null)
      {
        callback.ProgressStep(i++ * 100 / count);
        if (callback.IsCanceled) return;
      }

      r = reader.OpenReader((int)SystemTableID.syshobtcolumns);
      this.RegisterTable(new SystemTable(this.Reader.Memory, r, "hobtid", true));
      r.Close();
      if (callback != null)
      {
        callback.ProgressStep(i++ * 100 / count);
        if (callback.IsCanceled) return;
      }

      r = reader.OpenReader((int)SystemTableID.sysobjvalues);
      this.RegisterTable(new SystemTable(this.Reader.Memory, r, "objid", true));
      r.Close();
      if (callback != null)
      {
        callback.ProgressStep(i++ * 100 / count);
        if (callback.IsCanceled) return;
      }

      r = reader.OpenReader((int)SystemTableID.sysidxstats);
      this.RegisterTable(new SystemTable(this.Reader.Memory, r, "id", true));
      r.Close();
      if (callback != null)
      {
        callback.ProgressStep(i++ * 100 / count);
        if (callback.IsCanceled) return;
      }

      r = reader.OpenReader((int)SystemTableID.sysiscols);
      this.RegisterTable(new SystemTable(this.Reader.Memory, r, "idmajor", true));
      r.Close();
      if (callback != null)
      {
        callback.ProgressStep(i++ * 100 / count);
        if (callback.IsCanceled) return;
      }

      r = reader.OpenReader((int)SystemTableID.sysscalartypes);
      this.RegisterTable(new SystemTable(this.Reader.Memory, r, "id", true));
      r.Close();
      if (callback != null)
      {
        callback.ProgressStep(i++ * 100 / count);
        if (callback.IsCanceled) return;
      }

      r = reader.OpenReader((int)SystemTableID.syssingleobjrefs);
      this.RegisterTable(new SystemTable(this.Reader.Memory, r, "depid", true));
      r.Close();
      if (callback != null)
      {
        callback.ProgressStep(i++ * 100 / count);
        if (callback.IsCanceled) return;
      }

      r = reader.OpenReader((int)SystemTableID.sysowners);
      this.RegisterTable(new SystemTable(this.Reader.Memory, r, "id", true));
      r.Close();
      if (callback != null)
      {
        callback.ProgressStep(i++ * 100 / count);
        if (callback.IsCanceled) return;
      }

    }

    /// <summary>
    /// Builds m_sysAllocUnits by joining every sysallocunits row version to the sysrowsets versions
    /// stored under its ownerid. Each match overwrites the entry for that auid, so when several
    /// versions exist the last one visited wins. Builds nothing if either table wasn't loaded, for
    /// instance after a cancelled initialization.
    /// </summary>
    protected override void afterInitialize(IDatabaseReader reader, ICallbackHandler callback)
    {
      SystemTable rowsets = this[(int)SystemTableID.sysrowsets];
      SystemTable allocUnits = this[(int)SystemTableID.sysallocunits];
      if (rowsets == null || allocUnits == null) return;

      foreach (List<SystemTableRowVersion> rowVersions in allocUnits.RowVersions.Values)
      {
        foreach (SystemTableRowVersion rowVersion in rowVersions)
        {
          long auid = Convert.ToInt64(rowVersion.Row["auid"]);
          long ownerId = Convert.ToInt64(rowVersion.Row["ownerid"]);
          List<SystemTableRowVersion> rowsetRowVersions;
          if (rowsets.RowVersions.TryGetValue(ownerId, out rowsetRowVersions))
          {
            foreach (SystemTableRowVersion rowsetVersion in rowsetRowVersions)
            {
              RowsetInfo info = new RowsetInfo();
              info.RowsetID = ownerId;
              info.ObjectID = Convert.ToInt32(rowsetVersion.Row["idmajor"]);
              info.IndexID = Convert.ToInt32(rowsetVersion.Row["idminor"]);
              m_sysAllocUnits[auid] = info;
            }
          }
        }
      }
    }

    /// <summary>
    /// Concatenates sysobjvalues text for an object (columnId 0) or one of its columns (columnId
    /// non-zero), in the order FindRows returns the rows. Rows with valclass 1 serve the object
    /// case, and valclass 2 the column case, which is also filtered by subobjid. In the object case
    /// a valclass 5 row returns its value text at once, dropping anything already collected. A
    /// matching row whose value isn't a boxed int ends the call with an empty string.
    /// </summary>
    public override string GetSyscomment(LogLSN lsn, int objectID, int columnId)
    {
      SystemTable table = this[(int)SystemTableID.sysobjvalues];
      if (table == null) return string.Empty;

      StringBuilder sb = new StringBuilder();

      List<SystemTableRowVersion> commentValues = table.FindRows(objectID, lsn);
      foreach (SystemTableRowVersion row in commentValues)
      {
        int valclass = Convert.ToInt32(row.Row["valclass"]);
        if ((valclass == 1 && columnId == 0) || (valclass == 2 && columnId != 0))
        {
          if (columnId == 0 || Convert.ToInt32(row.Row["subobjid"]) == columnId)
          {
            if (!(row.Row["value"] is int)) return string.Empty;

            int value = (int)row.Row["value"];
            object v = row.Row["imageval"];
            // A value stored as a blob pointer is read out of the log at the same LSN before
            // decoding.
            if (v is BlobPointer)
              v = Reader.ReadBlob(lsn, v as BlobPointer, null);
            if (v is byte[])
            {
              // Bit 2 of value picks single-byte text, decoded as code page 1252 with ASCII as the
              // fallback if that throws; otherwise the bytes are decoded as UTF-16 little-endian.
              if ((value & 2) != 0)
              {
                try { sb.Append(Encoding.GetEncoding(1252).GetString((byte[])v)); }
                catch { sb.Append(Encoding.ASCII.GetString((byte[])v)); }
              }
              else
              {
                sb.Append(Encoding.Unicode.GetString((byte[])v));
              }
            }
          }
        }
        else if (valclass == 5 && columnId == 0)
        {
          return row.Row["value"].ToString();
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Returns the value column of the first row visible at lsn whose valclass, objid, subobjid and
    /// valnum all equal the arguments, or null when none does. When sysobjvalues isn't loaded the
    /// result is string.Empty, not null.
    /// </summary>
    public override object GetObjectValue(LogLSN lsn, int valclass, int objectID, int subobjId, int valnum)
    {
      SystemTable table = this[(int)SystemTableID.sysobjvalues];
      if (table == null) return string.Empty;

      List<SystemTableRowVersion> commentValues = table.FindRows(objectID, lsn);
      foreach (SystemTableRowVersion row in commentValues)
      {
        int rValclass = Convert.ToInt32(row.Row["valclass"]);
        int rObjid = Convert.ToInt32(row.Row["objid"]);
        int rSubobjid = Convert.ToInt32(row.Row["subobjid"]);
        int rValnum = Convert.ToInt32(row.Row["valnum"]);
        if (rValclass == valclass && rObjid == objectID && rSubobjid == subobjId && rValnum == valnum)
        {
          return row.Row["value"];
        }
      }
      return null;
    }

    public override bool TestObjectExists(LogLSN lsn, int objectId)
    {
      SystemTable objectsTable = this[(int)SystemTableID.sysschobjs];
      if (objectsTable == null) return false;

      return objectsTable.FindRow(objectId, lsn) != null;
    }

    /// <summary>
    /// Builds one IndexInfo per sysidxstats row of the object by calling GetIndexInfo, which
    /// repeats the FindRows lookup for each index id. Returns null rather than an empty array when
    /// the table isn't loaded.
    /// </summary>
    public override IndexInfo[] GetObjectIndexes(LogLSN lsn, int objectId)
    {
      SystemTable indTable = this[(int)SystemTableID.sysidxstats];
      if (indTable == null) return null;

      List<IndexInfo> indexes = new List<IndexInfo>();
      List<SystemTableRowVersion> indRows = indTable.FindRows(objectId, lsn);
      foreach (SystemTableRowVersion row in indRows)
      {
        int indid = Convert.ToInt32(row.Row["indid"]);
        indexes.Add(GetIndexInfo(lsn, objectId, indid));
      }
      return indexes.ToArray();
    }

    /// <summary>
    /// Loads all of the table's columns and lets setIndexKeys assign key numbers for this index
    /// with allKeys set. It then keeps only the columns that took part in the index.
    /// </summary>
    public override IndexInfo GetIndexInfo(LogLSN lsn, int objectId, int indexId)
    {
      SystemTable indTable = this[(int)SystemTableID.sysidxstats];
      if (indTable == null) return null;

      List<SystemTableRowVersion> indRows = indTable.FindRows(objectId, lsn);
      foreach (SystemTableRowVersion row in indRows)
      {
        int indid = Convert.ToInt32(row.Row["indid"]);
        if (indid == indexId)
        {
          int status = Convert.ToInt32(row.Row["status"]);
          List<ColumnInfo> columns = getTableColumns(lsn, objectId);
          setIndexKeys(lsn, objectId, indexId, columns.ToArray(), status, true);
          // Walks backwards so RemoveAt doesn't shift entries still to be visited. A KeyId of 0
          // drops the column. A KeyId of -1, the number setIndexKeys passes for an otherwise
          // unnumbered column when allKeys is true, keeps the column but resets KeyId to 0.
          for (int i = columns.Count - 1; i >= 0; i--)
          {
            if (columns[i].KeyId == 0) columns.RemoveAt(i);
            else if (columns[i].KeyId == -1) columns[i].KeyId = 0;
          }
          IndexInfo info = new IndexInfo_2005(row.Row, columns.ToArray());

          return info;
        }
      }
      return null;
    }

    /// <summary>
    /// Picks the first sysidxstats row of the object whose status has bit 32 set and describes it
    /// like GetIndexInfo. Because setIndexKeys runs with allKeys false, no -1 marker arises and
    /// only columns with a non-zero key number remain. Returns null when no row has that bit.
    /// </summary>
    public override IndexInfo GetPrimaryKeyInfo(LogLSN lsn, int objectId)
    {
      SystemTable indTable = this[(int)SystemTableID.sysidxstats];
      if (indTable == null) return null;

      List<SystemTableRowVersion> indRows = indTable.FindRows(objectId, lsn);
      foreach (SystemTableRowVersion row in indRows)
      {
        int status = Convert.ToInt32(row.Row["status"]);
        if ((status & 32) != 0)
        {
          int indid = Convert.ToInt32(row.Row["indid"]);
          List<ColumnInfo> columns = getTableColumns(lsn, objectId);
          setIndexKeys(lsn, objectId, indid, columns.ToArray(), status, false);
          for (int i = columns.Count - 1; i >= 0; i--)
          {
            if (columns[i].KeyId == 0) columns.RemoveAt(i);
          }
          IndexInfo info = new IndexInfo_2005(row.Row, columns.ToArray());

          return info;
        }
      }
      return null;
    }

    /// <summary>
    /// Rebuilds one foreign key from the syssingleobjrefs rows stored under objectId. The class 27
    /// row with depsubid 0 names the referenced object in indepid, and the parent is
    /// thisTable.ParentId. Each class 28 row gives a key position in depsubid and a parent column
    /// id in indepsubid; the class 29 row with the same depsubid gives the referenced column id.
    /// The result is null if any piece is absent: no class 27 row, a parent or referenced object
    /// without columns, a class 28 row without its partner, no key rows, or a column id not found.
    /// </summary>
    public override ForeignKeyInfo GetForeignKeyInfo(LogLSN lsn, int objectId)
    {
      ObjectInfo thisTable = this.GetObjectInfoById(lsn, objectId, true);
      SystemTable deptable = this[(int)SystemTableID.syssingleobjrefs];
      if (deptable == null)
        return null;

      List<SystemTableRowVersion> depRows = deptable.FindRows(objectId, lsn);
      SystemTableRowVersion fkeyrow = null;
      foreach (SystemTableRowVersion depRow in depRows)
      {
        if (Convert.ToInt32(depRow.Row["class"]) == 27 && Convert.ToInt32(depRow.Row["depsubid"]) == 0)
        {
          fkeyrow = depRow;
          break;
        }
      }
      if (fkeyrow == null)
        return null;

      // thisTable was loaded headOnly since only its ParentId and Status are read, while the
      // parent and referenced objects need their columns.
      ObjectInfo parentTable = this.GetObjectInfoById(lsn, thisTable.ParentId, false);
      if (parentTable == null || parentTable.Columns == null)
        return null;

      ObjectInfo referenceTable = this.GetObjectInfoById(lsn, Convert.ToInt32(fkeyrow.Row["indepid"]), false);
      if (referenceTable == null || referenceTable.Columns == null)
        return null;

      List<ForeignKey> keys = new List<ForeignKey>();
      foreach (SystemTableRowVersion depRow in depRows)
      {
        if (Convert.ToInt32(depRow.Row["class"]) == 28)
        {
          int keyNo = Convert.ToInt32(depRow.Row["depsubid"]);
          int fkeyId = Convert.ToInt32(depRow.Row["indepsubid"]);
          int rkeyId = 0;
          foreach (SystemTableRowVersion depRow1 in depRows)
          {
            if (Convert.ToInt32(depRow1.Row["depsubid"]) == keyNo && Convert.ToInt32(depRow1.Row["class"]) == 29)
            {
              rkeyId = Convert.ToInt32(depRow1.Row["indepsubid"]);
              break;
            }
          }
          if (rkeyId == 0)
            return null;
          keys.Add(new ForeignKey(keyNo, fkeyId, rkeyId));
        }
      }
      if (keys.Count == 0)
        return null;

      // Sorts by KeyNo through ForeignKey.CompareTo, so both column arrays list the key columns in
      // key order whatever order the rows came in.
      keys.Sort();
      List<ColumnInfo> parentColumns = new List<ColumnInfo>();
      List<ColumnInfo> referenceColumns = new List<ColumnInfo>();
      foreach (ForeignKey key in keys)
      {
        foreach (ColumnInfo parentColumn in parentTable.Columns)
        {
          if (parentColumn.Id == key.FKeyId)
          {
            parentColumns.Add(parentColumn);
            break;
          }
        }
        foreach (ColumnInfo referenceColumn in referenceTable.Columns)
        {
          if (referenceColumn.Id == key.RKeyId)
          {
            referenceColumns.Add(referenceColumn);
            break;
          }
        }
      }
      // A column id absent from its table leaves that list short, so unequal counts mean the key
      // can't be fully resolved.
      if (parentColumns.Count != referenceColumns.Count || parentColumns.Count != keys.Count)
        return null;

      // Two-bit fields of the constraint's Status: bits 14-15 give the delete action and bits
      // 12-13 the update action. For Status 0x5000, (0x5000 >> 14) & 3 = 1 and (0x5000 >> 12) & 3
      // = 5 & 3 = 1.
      ForeignKeyInfo.ActionType deleteAction = (ForeignKeyInfo.ActionType)((thisTable.Status >> 14) & 3);
      ForeignKeyInfo.ActionType updateAction = (ForeignKeyInfo.ActionType)((thisTable.Status >> 12) & 3);

      ForeignKeyInfo result = new ForeignKeyInfo(
        thisTable, referenceTable, parentTable,
        referenceColumns.ToArray(), parentColumns.ToArray(),
        updateAction, deleteAction);

      return result;
    }

    /// <summary>
    /// Builds an ObjectInfo_2005 from three sources: the object's sysschobjs row, the first class
    /// 50 sysclsobjs row under its nsid as the schema row, and, unless headOnly, its columns. Only
    /// full results are cached, so a cache hit can return columns even when headOnly is requested,
    /// while headOnly calls are rebuilt every time. setIndexInfo then narrows the lifetime window
    /// to the base index row.
    /// </summary>
    public override ObjectInfo GetObjectInfoById(LogLSN lsn, int objectId, bool headOnly)
    {
      ObjectInfo info = m_objectCacheId.Find(objectId, lsn);
      if (info != null)
        return info;

      SystemTable objectsTable = this[(int)SystemTableID.sysschobjs];
      if (objectsTable == null) return null;

      SystemTableRowVersion objectRow = objectsTable.FindRow(objectId, lsn);
      if (objectRow == null) return null;

      SystemTableRowVersion schemaRow = null;
      int nsid = Convert.ToInt32(objectRow.Row["nsid"]);
      SystemTable schemaTable = this[(int)SystemTableID.sysclsobjs];
      if (schemaTable != null)
      {
        List<SystemTableRowVersion> schemaRows = schemaTable.FindRows(nsid, lsn);
        foreach (SystemTableRowVersion row in schemaRows)
        {
          if (Convert.ToInt32(row.Row["class"]) == 50)
          {
            schemaRow = row;
            break;
          }
        }
      }

      List<ColumnInfo> columns = null;
      if (!headOnly)
        columns = getTableColumns(lsn, objectId);

      ObjectInfo_2005 result = new ObjectInfo_2005(objectRow.Row,
        schemaRow == null ? null : schemaRow.Row, columns);
      result.CreateLsn = objectRow.CreateLsn;
      result.DeleteLsn = objectRow.DeleteLsn;
      setIndexInfo(lsn, result);
      if (!headOnly)
        m_objectCacheId.Add(objectId, result);

      return result;
    }

    /// <summary>
    /// Returns one ColumnInfo_2005 per syscolpars row version visible at lsn, each carrying that
    /// version's lifetime, sorted by ColumnInfo's own ordering. The list is empty, never null, when
    /// the table isn't loaded or has no rows; TestColumnsChanged and the index methods depend on
    /// that.
    /// </summary>
    protected virtual List<ColumnInfo> getTableColumns(LogLSN lsn, int objectId)
    {
      List<ColumnInfo> columns = new List<ColumnInfo>();
      SystemTable colTable = this[(int)SystemTableID.syscolpars];
      if (colTable == null) return columns;

      List<SystemTableRowVersion> colRows = colTable.FindRows(objectId, lsn);
      foreach (SystemTableRowVersion row in colRows)
      {
        ColumnInfo_2005 info = new ColumnInfo_2005(row.Row);
        info.CreateLsn = row.CreateLsn;
        info.DeleteLsn = row.DeleteLsn;
        columns.Add(info);
      }
      columns.Sort();
      return columns;
    }

    /// <summary>
    /// Applies the first sysidxstats row with index id 0 or 1 to the object, and the object's
    /// window becomes the overlap of both. With the object created at LSN 100 and the index row at
    /// 150, CreateLsn becomes 150; DeleteLsn likewise drops to the earlier of the two. Key numbers
    /// are filled only for index id 1, and only when columns were loaded.
    /// </summary>
    private void setIndexInfo(LogLSN lsn, ObjectInfo_2005 info)
    {
      SystemTable indTable = this[(int)SystemTableID.sysidxstats];
      if (indTable == null) return;

      List<SystemTableRowVersion> indRows = indTable.FindRows(info.ID, lsn);
      foreach (SystemTableRowVersion row in indRows)
      {
        int indid = Convert.ToInt32(row.Row["indid"]);
        if (indid == 0 || indid == 1)
        {
          int status = Convert.ToInt32(row.Row["status"]);
          info.SetIndexInfo(row.Row);
          if (info.CreateLsn < row.CreateLsn)
            info.CreateLsn = row.CreateLsn;
          if (info.DeleteLsn > row.DeleteLsn)
            info.DeleteLsn = row.DeleteLsn;
          if (indid == 1 && info.Columns != null)
          {
            setIndexKeys(lsn, info.ID, indid, info.Columns, status, false);
          }
          break;
        }
      }
    }

    /// <summary>
    /// Assigns key numbers to the given columns from the object's sysiscols rows whose idminor
    /// equals indexId, matching each row's intprop to a column Id. When bit 1 of the index status
    /// is set, only rows with status bit 2 count and the number comes from tinyprop1. Otherwise
    /// every row counts and the number comes from subid. Columns with no matching row keep whatever
    /// key state they had.
    /// </summary>
    private void setIndexKeys(LogLSN lsn, int objectId, int indexId,
      ColumnInfo[] columns, int indexStatus, bool allKeys)
    {
      SystemTable colTable = this[(int)SystemTableID.sysiscols];
      if (colTable == null) return;

      List<SystemTableRowVersion> colRows = colTable.FindRows(objectId, lsn);
      foreach (SystemTableRowVersion row in colRows)
      {
        int idminor = Convert.ToInt32(row.Row["idminor"]);
        if (idminor == indexId)
        {
          if ((indexStatus & 1) != 0)
          {
            int status = Convert.ToInt32(row.Row["status"]);
            if ((status & 2) != 0)
            {
              int keyNo = Convert.ToInt32(row.Row["tinyprop1"]);
              // A zero tinyprop1 becomes 1 for index ids of 32000 and up (index 32001 gets key 1)
              // and -1 when allKeys is set. Otherwise it stays 0 and the column is skipped.
              if (keyNo == 0)
              {
                if (indexId >= 32000)
                  keyNo = 1;
                else if (allKeys)
                  keyNo = -1;
              }
              if (keyNo != 0)
              {
                int intprop = Convert.ToInt32(row.Row["intprop"]);
                foreach (ColumnInfo column in columns)
                {
                  if (column.Id == intprop)
                  {
                    column.SetKeyInfo_2005(keyNo, row.Row);
                    break;
                  }
                }
              }
            }
          }
          else
          {
            int subid = Convert.ToInt32(row.Row["subid"]);
            int intprop = Convert.ToInt32(row.Row["intprop"]);
            foreach (ColumnInfo column in columns)
            {
              if (column.Id == intprop)
              {
                column.SetKeyInfo_2005(subid, row.Row);
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Joins the rowset's sysrowsetcolumns rows to syshobtcolumns, whose rows are searched with the
    /// rowset id as their hobtid key. A rowset column whose rowsetcolid equals a column Id gets the
    /// hobt column with the matching hobtcolumnid, and the column's lifetime is narrowed to overlap
    /// that row's. Every entry of columns must be a ColumnInfo_2005 or the cast throws.
    /// </summary>
    protected virtual void setTableColumnsOffset(LogLSN lsn, long rowsetid, 
      ColumnInfo[] columns)
    {
      SystemTable hobtTable = this[(int)SystemTableID.syshobtcolumns];
      if (hobtTable == null) return;

      SystemTable rowTable = this[(int)SystemTableID.sysrowsetcolumns];
      if (rowTable == null) return;

      List<SystemTableRowVersion> rowRows = rowTable.FindRows(rowsetid, lsn);
      List<SystemTableRowVersion> hobtRows = hobtTable.FindRows(rowsetid, lsn);

      foreach (SystemTableRowVersion rowRow in rowRows)
      {
        int rowsetcolid = Convert.ToInt32(rowRow.Row["rowsetcolid"]);
        int hobtcolid = Convert.ToInt32(rowRow.Row["hobtcolid"]);
        ColumnInfo_2005 column = null;
        foreach (ColumnInfo info1 in columns)
        {
          ColumnInfo_2005 info = (ColumnInfo_2005)info1;
          if (info.Id == rowsetcolid)
          {
            column = info;
            break;
          }
        }
        if (column != null)
        {
          foreach (SystemTableRowVersion hobtRow in hobtRows)
          {
            if (Convert.ToInt32(hobtRow.Row["hobtcolumnid"]) == hobtcolid)
            {
              column.SetHobtInfo(hobtRow.Row);
              if (column.CreateLsn < hobtRow.CreateLsn)
                column.CreateLsn = hobtRow.CreateLsn;
              if (column.DeleteLsn > hobtRow.DeleteLsn)
                column.DeleteLsn = hobtRow.DeleteLsn;
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Resolves an allocation unit to its owning rowset through sysallocunits.ownerid, then to the
    /// object, and narrows the object's lifetime window to the allocation unit row's. Full results
    /// are cached under the auid; headOnly results are not.
    /// </summary>
    public override ObjectInfo GetObjectInfoByAuid(LogLSN lsn, long allocUnitId, bool headOnly)
    {
      ObjectInfo info = m_objectCacheAuid.Find(allocUnitId, lsn);
      if (info != null)
        return info;

      SystemTable allocTable = this[(int)SystemTableID.sysallocunits];
      if (allocTable == null) return null;

      SystemTableRowVersion allocRow = allocTable.FindRow(allocUnitId, lsn);
      if (allocRow == null) return null;

      long rowsetId = Convert.ToInt64(allocRow.Row["ownerid"]);
      ObjectInfo_2005 result = (ObjectInfo_2005)this.GetObjectInfoByRowsetId(lsn, rowsetId, headOnly);
      if (result == null) return null;

      if (result.CreateLsn < allocRow.CreateLsn)
        result.CreateLsn = allocRow.CreateLsn;
      if (result.DeleteLsn > allocRow.DeleteLsn)
        result.DeleteLsn = allocRow.DeleteLsn;

      if (!headOnly)
        m_objectCacheAuid.Add(allocUnitId, result);

      return result;
    }

    /// <summary>
    /// Maps a rowset to its object through sysrowsets.idmajor, where 0 yields null. Column offsets
    /// are added only for full results, since headOnly objects carry no column list.
    /// </summary>
    public override ObjectInfo GetObjectInfoByRowsetId(LogLSN lsn, long rowsetId, bool headOnly)
    {
      SystemTable rowTable = this[(int)SystemTableID.sysrowsets];
      if (rowTable == null) return null;

      SystemTableRowVersion rowRow = rowTable.FindRow(rowsetId, lsn);
      if (rowRow == null) return null;

      int objectId = Convert.ToInt32(rowRow.Row["idmajor"]);
      if (objectId == 0) return null;

      ObjectInfo_2005 result = (ObjectInfo_2005)this.GetObjectInfoById(lsn, objectId, headOnly);
      if (result == null) return null;

      if (result.CreateLsn < rowRow.CreateLsn)
        result.CreateLsn = rowRow.CreateLsn;
      if (result.DeleteLsn > rowRow.DeleteLsn)
        result.DeleteLsn = rowRow.DeleteLsn;

      if (!headOnly)
        setTableColumnsOffset(lsn, rowsetId, result.Columns);
      return result;
    }

    /// <summary>
    /// Builds type info from the sysscalartypes row and, as for objects, the first class 50
    /// sysclsobjs row under its schid; if there is no such schema row, null is passed.
    /// </summary>
    public override TypeInfo GetTypeInfo(LogLSN lsn, int typeId)
    {
      SystemTable typeTable = this[(int)SystemTableID.sysscalartypes];
      if (typeTable == null) return null;

      SystemTableRowVersion typeRow = typeTable.FindRow(typeId, lsn);
      if (typeRow == null) return null;

      SystemTableRowVersion schemaRow = null;
      int schid = Convert.ToInt32(typeRow.Row["schid"]);
      SystemTable schemaTable = this[(int)SystemTableID.sysclsobjs];
      if (schemaTable != null)
      {
        List<SystemTableRowVersion> schemaRows = schemaTable.FindRows(schid, lsn);
        foreach (SystemTableRowVersion row in schemaRows)
        {
          if (Convert.ToInt32(row.Row["class"]) == 50)
          {
            schemaRow = row;
            break;
          }
        }
      }

      return new TypeInfo_2005(typeRow.Row, schemaRow == null ? null : schemaRow.Row);
    }

    /// <summary>
    /// The out values are zeroed first, so a false return leaves them at 0. The exception is
    /// rowsetId, which keeps the owner id when the allocation unit exists but its rowset row
    /// doesn't.
    /// </summary>
    public override bool GetAuidInfo(LogLSN lsn, long allocUnitId, out long rowsetId, 
      out int objectId, out int indexId)
    {
      rowsetId = 0;
      objectId = 0;
      indexId = 0;

      SystemTable allocInfo = this[(int)SystemTableID.sysallocunits];
      if (allocInfo == null) return false;

      SystemTableRowVersion row = allocInfo.FindRow(allocUnitId, lsn);
      if (row == null) return false;

      rowsetId = Convert.ToInt64(row.Row["ownerid"]);
      return this.GetRowsetInfo(lsn, rowsetId, out objectId, out indexId);
    }

    /// <summary>
    /// Only an allocation unit row whose type column is 2 gives true; an unloaded table or an
    /// absent row gives false.
    /// </summary>
    public override bool IsBlob(LogLSN lsn, long allocUnitId)
    {
      SystemTable allocInfo = this[(int)SystemTableID.sysallocunits];
      if (allocInfo == null) return false;

      SystemTableRowVersion row = allocInfo.FindRow(allocUnitId, lsn);
      if (row == null) return false;

      int type = Convert.ToInt32(row.Row["type"]);
      return type == 2;
    }

    public override bool GetRowsetInfo(LogLSN lsn, long rowsetId, 
      out int objectId, out int indexId)
    {
      objectId = 0;
      indexId = 0;

      SystemTable rowsetIdInfo = this[(int)SystemTableID.sysrowsets];
      if (rowsetIdInfo == null) return false;

      SystemTableRowVersion row = rowsetIdInfo.FindRow(rowsetId, lsn);
      if (row == null) return false;

      objectId = Convert.ToInt32(row.Row["idmajor"]);
      indexId = Convert.ToInt32(row.Row["idminor"]);
      return true;
    }

    public override SysUserRecord FindUID(LogLSN lsn, int uid)
    {
      SystemTable table = this[(int)SystemTableID.sysowners];
      if (table == null)
        return null;

      SystemTableRowVersion row = table.FindRow(uid, lsn);
      if (row == null)
        return null;

      return new SysUserRecord_2005(row.Row);
    }

    /// <summary>
    /// Scans every sysowners row visible at lsn and returns the first whose sid is a byte array
    /// equal to the argument by DataReader.IsEqual; rows with a non-array sid are skipped.
    /// </summary>
    public override SysUserRecord FindSID(LogLSN lsn, byte[] sid)
    {
      SystemTable table = this[(int)SystemTableID.sysowners];
      if (table == null) 
        return null;

      List<SystemTableRowVersion> allRows = table.GetAllRows(lsn);
      foreach (SystemTableRowVersion row in allRows)
      {
        object obj = row.Row["sid"];
        if (obj is byte[] && DataReader.IsEqual(sid, (byte[])obj))
        {
          return new SysUserRecord_2005(row.Row);
        }
      }
      return null;
    }

    /// <summary>
    /// Lists every version of every sysschobjs row, each resolved headOnly at its own CreateLsn, so
    /// an object appears once per version that still resolves.
    /// </summary>
    public override ObjectInfo[] GetAllObjects()
    {
      SystemTable table = this[(int)SystemTableID.sysschobjs];
      if (table == null) return new ObjectInfo[0];

      List<ObjectInfo> objects = new List<ObjectInfo>();
      foreach (List<SystemTableRowVersion> rows in table.RowVersions.Values)
      {
        foreach (SystemTableRowVersion row in rows)
        {
          ObjectInfo obj = GetObjectInfoById(row.CreateLsn, Convert.ToInt32(row.Row["id"]), true);
          if (obj != null)
            objects.Add(obj);
        }
      }
      return objects.ToArray();
    }


    /// <summary>
    /// Returns one record per stored sysowners row version with no LSN filter, so a user changed in
    /// the log appears once per version.
    /// </summary>
    public override SysUserRecord[] GetAllUsers()
    {
      SystemTable table = this[(int)SystemTableID.sysowners];
      if (table == null) return new SysUserRecord[0];

      List<SysUserRecord> users = new List<SysUserRecord>();
      foreach (List<SystemTableRowVersion> rows in table.RowVersions.Values)
      {
        foreach (SystemTableRowVersion row in rows)
        {
          users.Add(new SysUserRecord_2005(row.Row));
        }
      }
      return users.ToArray();
    }

    /// <summary>
    /// Walks the object's sysschobjs versions from the first, expecting them ordered by CreateLsn,
    /// to find the latest change at or before startLsn. That is the CreateLsn of the version
    /// spanning startLsn, else the DeleteLsn of the last version that ended before it. With
    /// versions [10,20] and [30,40], startLsn 35 gives 30 and startLsn 25 gives 20; LogLSN.MinValue
    /// means none.
    /// </summary>
    public override LogLSN GetPrevObjectChange(int id, LogLSN startLsn)
    {
      SystemTable table = this[(int)SystemTableID.sysschobjs];
      if (table == null) return LogLSN.MinValue;

      List<SystemTableRowVersion> values = table.RowVersions[id];
      LogLSN changeLsn = LogLSN.MinValue;
      for (int i = 0; i < values.Count; i++)
      {
        SystemTableRowVersion value = values[i];
        if (value.CreateLsn >= startLsn)
          break;
        if (value.DeleteLsn >= startLsn)
        {
          changeLsn = value.CreateLsn;
          break;
        }
        changeLsn = value.DeleteLsn;
      }
      return changeLsn;
    }

    /// <summary>
    /// Mirror of GetPrevObjectChange, walking from the last version. It returns the DeleteLsn of
    /// the version spanning startLsn, else the CreateLsn of the earliest version starting after it.
    /// With [10,20] and [30,40], startLsn 15 gives 20 and startLsn 25 gives 30; LogLSN.MaxValue
    /// means none.
    /// </summary>
    public override LogLSN GetNextObjectChange(int id, LogLSN startLsn)
    {
      SystemTable table = this[(int)SystemTableID.sysschobjs];
      if (table == null) return LogLSN.MaxValue;

      List<SystemTableRowVersion> values = table.RowVersions[id];
      LogLSN changeLsn = LogLSN.MaxValue;
      for (int i = values.Count - 1; i >= 0; i--)
      {
        SystemTableRowVersion value = values[i];
        if (value.DeleteLsn <= startLsn)
          break;
        if (value.CreateLsn <= startLsn)
        {
          changeLsn = value.DeleteLsn;
          break;
        }
        changeLsn = value.CreateLsn;
      }
      return changeLsn;
    }

    /// <summary>
    /// Compares the column lists at the two LSNs position by position, relying on getTableColumns
    /// sorting both the same way. A different count, ColumnInfo.TestChanged, or a changed default
    /// or check id counts as a change.
    /// </summary>
    public override bool TestColumnsChanged(int id, LogLSN begLsn, LogLSN endLsn)
    {
      List<ColumnInfo> change1 = getTableColumns(begLsn, id);
      List<ColumnInfo> change2 = getTableColumns(endLsn, id);
      if (change1.Count != change2.Count) return true;

      for (int i = 0; i < change1.Count; i++)
      {
        if (ColumnInfo.TestChanged(change1[i], change2[i]) ||
            change1[i].DefaultId != change2[i].DefaultId ||
            change1[i].CheckId != change2[i].CheckId)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Beyond the base rules, a row insert, delete or modify on a heap, clustered or ghost-marking
    /// context is a system change only if all of these hold: the record carries the system-data
    /// flag, its allocation unit is in m_sysAllocUnits with index id 0 or 1, and the object id is
    /// from 0 to 99 and is itself a registered table id. LOP_ROOT_CHANGE is always a system change;
    /// LOP_MODIFY_HEADER and all other operations are not.
    /// </summary>
    public override bool IsSystemChange(LogRecord record)
    {
      if (base.IsSystemChange(record))
        return true;

      switch (record.Operation)
      {
        case LogOperation.LOP_INSERT_ROWS:
        case LogOperation.LOP_DELETE_ROWS:
        case LogOperation.LOP_MODIFY_ROW:
        case LogOperation.LOP_MODIFY_COLUMNS:
          switch (record.Context)
          {
            case LogContext.LCX_HEAP:
            case LogContext.LCX_CLUSTERED:
            case LogContext.LCX_MARK_AS_GHOST:
              {
                if ((record.FlagBits & LogFlagBits.LOGFLAGBIT_SYSTEM_DATA) == 0)
                  return false;

                long allocUnitID = record.AllocUnitID;
                if (allocUnitID == 0) return false;

                RowsetInfo info;
                if (m_sysAllocUnits.TryGetValue(allocUnitID, out info))
                {
                  if (info.IndexID >= 0 && info.IndexID <= 1 && 
                    info.ObjectID >= 0 && info.ObjectID < 100 &&
                    this[info.ObjectID] != null)
                    return true;
                }
                return false;
              }
          }
          return false;
        case LogOperation.LOP_MODIFY_HEADER:
          break;
        case LogOperation.LOP_ROOT_CHANGE:
          return true;
      }
      return false;
    }

    /// <summary>
    /// After the base handling, every system-table change seen here marks its log record as DDL,
    /// carrying the table id and the old and new row versions.
    /// </summary>
    protected override void OnObjectChanged(SystemTable table,
      LogRecord record, SystemTableRowVersion oldVersion, SystemTableRowVersion newVersion)
    {
      base.OnObjectChanged(table, record, oldVersion, newVersion);
      record.MarkDDL(new DDLInfo(record, table.ID, oldVersion, newVersion));
    }

    /// <summary>
    /// One column pair of a foreign key: KeyNo orders the pairs, FKeyId is the parent column id and
    /// RKeyId the referenced column id.
    /// </summary>
    private class ForeignKey : IComparable
    {
      private int m_keyNo;
      private int m_fkeyId;
      private int m_rkeyId;

      public ForeignKey(int keyNo, int fkeyId, int rkeyId)
      {
        m_keyNo = keyNo;
        m_fkeyId = fkeyId;
        m_rkeyId = rkeyId;
      }

      public int KeyNo { get { return m_keyNo; } }
      public int FKeyId { get { return m_fkeyId; } }
      public int RKeyId { get { return m_rkeyId; } }

      #region IComparable Members

      /// <summary>
      /// Orders by KeyNo; against anything that isn't a ForeignKey it returns -1, so this instance
      /// sorts first.
      /// </summary>
      public int CompareTo(object obj)
      {
        if (obj is ForeignKey)
          return m_keyNo.CompareTo(((ForeignKey)obj).m_keyNo);
        return -1;
      }

      #endregion
    }

    /// <summary>
    /// Handles LOP_ROOT_CHANGE here and passes every other operation to the base class. A root
    /// change whose new and old page ids are equal changes nothing and is ignored.
    /// </summary>
    public override void ApplySystemChangeForward(LogRecord record)
    {
      if (record.Operation == LogOperation.LOP_ROOT_CHANGE)
      {
        if (record.LOP_ROOT_CHANGE_NewPageId == record.LOP_ROOT_CHANGE_OldPageId)
          return;

        // This operation is a part of many other system tables operations!
        // The main record (last in the chain) will process objects change,
        // here we just reconstruct sysallocunits forwards.

        LogLSN csLsn = record.CurrentLSN; // Unique operation ID
        long auid = record.LOP_ROOT_CHANGE_Auid;
        if (auid == 0)
        {
          Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction (LOP_ROOT_CHANGE_Auid is empty): " + csLsn.ToString());
          return;
        }

        SystemTable sysAllocUnits = this[(int)SystemTableID.sysallocunits];
        if (sysAllocUnits == null)
        {
          Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction (Cannot find sysallocunuts): " + csLsn.ToString());
          return;
        }
        List<SystemTableRowVersion> values = sysAllocUnits.GetAllRows(auid);
        SystemTableRowVersion prevRow = null;
        // The latest stored version must have started before this record; otherwise the record
        // can't be applied on top of it, and only a warning is logged.
        if (values.Count > 0 && values[values.Count - 1].CreateLsn < csLsn)
          prevRow = values[values.Count - 1];
        if (prevRow == null)
        {
          Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction: " + csLsn.ToString());
          return;
        }

        // Create new version
        TableRow newRow = RecordParser.ApplyChangesForward(prevRow.Row, record);
        SystemTableRowVersion rowVersion = new SystemTableRowVersion(Reader.Memory, sysAllocUnits, newRow, auid);
        // The new version takes over the old one's end and the old one now ends just before this
        // record. The versions stay contiguous and ordered with the new one appended at the end.
        rowVersion.DeleteLsn = prevRow.DeleteLsn;
        prevRow.DeleteLsn = csLsn.PrevRecord();
        rowVersion.CreateLsn = csLsn;
        values.Add(rowVersion);
        OnObjectChanged(sysAllocUnits, record, prevRow, rowVersion);
        return;
      }
      base.ApplySystemChangeForward(record);
    }

    /// <summary>
    /// Backward counterpart for LOP_ROOT_CHANGE: it derives the row as it was before this record
    /// from the earliest stored version and inserts it in front. Other operations go to the base
    /// class.
    /// </summary>
    public override void ApplySystemChangeBackward(LogRecord record)
    {
      if (record.Operation == LogOperation.LOP_ROOT_CHANGE)
      {
        if (record.LOP_ROOT_CHANGE_NewPageId == record.LOP_ROOT_CHANGE_OldPageId)
          return;

        // This operation is a part of many other system tables operations!
        // The main record (last in the chain) will process objects change,
        // here we just reconstruct sysallocunits backwards.

        LogLSN csLsn = record.CurrentLSN; // Unique operation ID
        long auid = record.LOP_ROOT_CHANGE_Auid;
        if (auid == 0)
        {
          Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction (LOP_ROOT_CHANGE_Auid is empty): " + csLsn.ToString());
          return;
        }
        // Bits 16 to 47 of the record's own allocation unit id must equal 7, or the record is
        // logged and skipped. For example, 7 << 16 = 458752 passes, since (458752 >> 16) &
        // 0xFFFFFFFF = 7.
        if (((record.AllocUnitID >> 16) & 0xFFFFFFFF) != 7)
        {
          Settings.WriteLog(LogSeverityLevel.Warning, string.Format("Invalid System Table Reconstruction on LOP_ROOT_CHANGE: auid={0}, lsn={1}", record.AllocUnitID, record.CurrentLSN));
          return;
        }

        SystemTable sysAllocUnits = this[(int)SystemTableID.sysallocunits];
        if (sysAllocUnits == null)
        {
          Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction (Cannot find sysallocunits): " + csLsn.ToString());
          return;
        }
        List<SystemTableRowVersion> values = sysAllocUnits.GetAllRows(auid);
        SystemTableRowVersion newRow = null;
        if (values.Count > 0 && values[0].CreateLsn < csLsn)
          newRow = values[0];
        if (newRow == null)
        {
          Settings.WriteLog(LogSeverityLevel.Warning, "Invalid System Table Reconstruction: " + csLsn.ToString());
          return;
        }

        TableRow oldFields = RecordParser.ApplyChangesBackward(newRow.Row, record);
        SystemTableRowVersion oldRow = new SystemTableRowVersion(Reader.Memory, sysAllocUnits, oldFields, auid);
        // The rebuilt old version takes over the earliest start and ends just before this record,
        // while the existing version now starts at it. Inserting at index 0 keeps the list ordered
        // by CreateLsn.
        oldRow.CreateLsn = newRow.CreateLsn;
        newRow.CreateLsn = csLsn;
        oldRow.DeleteLsn = csLsn.PrevRecord();
        values.Insert(0, oldRow);
        OnObjectChanged(sysAllocUnits, record, oldRow, newRow);
        return;
      }
      base.ApplySystemChangeBackward(record);
    }

    /// <summary>
    /// Owner details of an allocation unit taken from sysrowsets: the rowset id, with idmajor as
    /// object id and idminor as index id.
    /// </summary>
    struct RowsetInfo
    {
      public long RowsetID;
      public int ObjectID;
      public int IndexID;
    }
  }
}

/*
 * Manages a loaded transaction-log session: it tears down load state, pulls newer records from a
 * live server through DBCC LOG, attaches full and differential backups, and answers lookups over
 * the loaded records, transactions, sessions and schema. Most public methods lock on the reader
 * instance. Those that touch the SQL connection also lock the connection, so nested calls such as
 * AppendFromDBCC into RefreshSPIDFromServer re-enter monitors the thread already holds. The
 * row-history methods walk per-page record chains through PrevPageRecordIndex and
 * NextPageRecordIndex, shifting the tracked slot as rows are inserted or removed around it.
 * ParseRecordData decodes row images into each column's OldValue and NewValue through a shared
 * parse buffer, and TextExists searches those decoded values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

using Quest.DatabaseReader.SqlServer.PL;
using Quest.DatabaseReader.SqlServer.PL.Memory;
using Quest.LogReader.SqlServer.PL.Memory;

namespace Quest.LogReader.SqlServer.PL {
  public partial class LogReaderSQL {

    /// <summary>
    /// Releases the resources held while a load runs. When success is true it also reports load
    /// time, dump sizes and collection counts through Settings.NotifyActivity. UnInitialize calls
    /// it with false, so tearing down reports no statistics.
    /// </summary>
    void finishLoad(bool success) {

      if (m_loadQueue != null) {
        // The queue is stopped and its field nulled before the streams and loaders below are
        // closed, so a repeated call skips this step.
        m_loadQueue.Stop(true);
        m_loadQueue = null;
      }

      // Each open stream and loader is closed and its list is emptied, so a second call finds
      // nothing left to close.
      foreach (Stream s in m_openStreams) {
        s.Close();
      }
      m_openStreams.Clear();

      foreach (LogLoadInfo li in m_openLoaders) {
        li.Close();
      }
      m_openLoaders.Clear();

      // Each log file's details are put in offset order before SqueezeDetails runs on them.
      if (m_logfiles != null) {
        foreach (LogFileInfo file in m_logfiles) {
          file.SortDetailsByOffset();
          file.SqueezeDetails();
        }
      }

      if (m_logAreas != null) {
        m_logAreas = null;
      }

      // Statistics are reported only for a completed load. The TimeSpan since m_startLoadTime and
      // the Length of both memory dumps are read here, so those fields must be set whenever
      // success is true.
      if (success) {
        Settings.NotifyActivity("Statistic",
          "LoadTime: " + (DateTime.Now - m_startLoadTime) +
          ", LogDumpSize: " + m_memoryLog.Length +
          ", DataDumpSize: " + m_memoryData.Length +
          ", Records: " + m_records.Count +
          ", Commands: " + m_commands.Count +
          ", Transactions: " + m_transactions.Count);
      }
    }

    /// <summary>
    /// Returns the reader to an empty state: it ends any load, closes the connection and both
    /// database readers, clears the collections and disposes the memory dumps. The whole teardown
    /// holds the instance lock, so no locked lookup runs against half-cleared state.
    /// </summary>
    public void UnInitialize() {

      // Finalization is suppressed before any teardown step, so the finalizer will not run for
      // this instance even if a later step throws.
      GC.SuppressFinalize(this);

      lock (this) {

        finishLoad(false);

        if (m_connection != null) {
          lock (m_connection) {
            // Close errors are swallowed so teardown continues, and the field is cleared either
            // way.
            try {
              m_connection.Close();
            }
            catch { }
            m_connection = null;
          }
        }

        // Each reader is closed only while it is still open, and its field is nulled regardless.
        if (m_dbEndReader != null && m_dbEndReader.IsOpen) {
          m_dbEndReader.Close();
        }
        m_dbEndReader = null;

        if (m_dbBegReader != null && m_dbBegReader.IsOpen) {
          m_dbBegReader.Close();
        }
        m_dbBegReader = null;

        m_dbInfo = null;
        m_forwardLsn = null;

        m_connParams = null;
        m_dbname = String.Empty;
        m_server = String.Empty;
        m_loadParameters = null;

        // Collections are cleared and then dropped. Afterwards FindSPID and FindTransaction return
        // null and GetAllSPIDs returns an empty array.
        if (m_records != null) {
          m_records.Clear();
        }
        m_records = null;

        if (m_commands != null) {
          m_commands.Clear();
        }
        m_commands = null;

        if (m_transactions != null) {
          m_transactions.Clear();
        }
        m_transactions = null;

        if (m_pageStat != null) {
          m_pageStat.Clear();
        }
        m_pageStat = null;

        if (m_spids != null) {
          m_spids.Clear();
        }
        m_spids = null;

        m_systables = null;
        m_objddls = null;
        m_logfiles = null;
        m_settings = null;
        m_statistic = null;

        // The memory dumps are disposed, not just dropped. AttachBackup builds its backup reader
        // over m_memoryData, so a reader attached earlier must not be used after this.
        if (m_memoryLog != null) {
          m_memoryLog.Dispose();
          m_memoryLog = null;
        }

        if (m_memoryData != null) {
          m_memoryData.Dispose();
          m_memoryData = null;
        }

        // The attachment flags, server version and first truncated LSN are reset to false, 0 and
        // LogLSN.MinValue.
        m_attachedForward = false;
        m_attachedBackward = false;
        m_serverVersion = 0;
        m_firstTruncatedLsn = LogLSN.MinValue;
      }
    }

    /// <summary>
    /// Reads every row of master..sysprocesses. It passes each spid and login time to m_spids.Add,
    /// then fills the returned record with user id, host, application, Windows domain and user, and
    /// SQL login. It does nothing without a connection, and m_spids must already exist.
    /// </summary>
    public void RefreshSPIDFromServer() {

      lock (this) {

        if (m_connection == null) {
          return;
        }

        lock (m_connection) {

          // SqlDataAdapter.Fill opens a closed connection itself and closes it afterwards, so this
          // works whether or not the caller opened the connection.
          DataTable data = new DataTable();
          SqlCommand cmd = m_connection.CreateCommand();
          cmd.CommandTimeout = Settings.CommandTimeout;
          cmd.CommandType = CommandType.Text;
          cmd.CommandText = "SELECT " +
            "\tspid, " +
            "\tlogin_time, " +
            "   uid, " +
            "\thostname, " +
            "\tprogram_name, " +
            "\tnt_domain, " +
            "\tnt_username, " +
            "\tloginame " +
            "FROM master..sysprocesses";

          SqlDataAdapter adapter = new SqlDataAdapter(cmd);
          adapter.Fill(data);

          // Convert.ToInt32 and Convert.ToDateTime throw on a DBNull in spid, login_time or uid,
          // while ToString on a DBNull text column yields an empty string.
          foreach (DataRow row in data.Rows) {
            int spid = Convert.ToInt32(row["spid"]);
            DateTime loginTime = Convert.ToDateTime(row["login_time"]);
            SPIDRecord r = m_spids.Add(spid, loginTime);
            r.UID = Convert.ToInt32(row["uid"]);
            r.Host = row["hostname"].ToString();
            r.Application = row["program_name"].ToString();
            r.NtDomain = row["nt_domain"].ToString();
            r.NtUser = row["nt_username"].ToString();
            r.SQLLogin = row["loginame"].ToString();
          }
        }
      }
    }

    /// <summary>
    /// Reads log records from the live server with DBCC LOG, appends them, applies their DDL
    /// effects and initializes them, then returns how many records were added. Returns 0 when there
    /// is no connection.
    /// </summary>
    public long AppendFromDBCC() {

      lock (this) {

        if (m_connection == null) {
          return 0;
        }

        lock (m_connection) {

          DataTable data = new DataTable();
          // The connection is opened here only if it was closed. needClose lets the finally block
          // restore that closed state even when the query throws.
          bool needClose = false;

          if (m_connection.State != ConnectionState.Open) {
            m_connection.Open();
            needClose = true;
          }

          try {

            // Session rows are refreshed before the log query runs. The call takes the instance
            // and connection locks already held here, which the same thread may re-enter.
            RefreshSPIDFromServer();

            // LastKey is the highest loaded LSN. A value above LogLSN.MinValue makes the query
            // start from that LSN; otherwise the whole log is requested.
            LogLSN start = m_records.LastKey;
            SqlCommand cmd = m_connection.CreateCommand();
            cmd.CommandTimeout = Settings.CommandTimeout;
            cmd.CommandType = CommandType.Text;
            int level;
            // The second DBCC LOG argument is 4 for ServerVersion 8 or lower and -1 for any later
            // version.
            if (ServerVersion <= 8) {
              level = 4;
            }
            else {
              level = -1;
            }

            if (start > LogLSN.MinValue) {
              // Single quotes in the database name are doubled so the name stays inside the N'...'
              // literal. The start LSN follows the 'lsn' keyword as a 0x-prefixed string.
              cmd.CommandText =
                "DBCC LOG (" +
                "N'" + m_dbname.Replace("'", "''") + "', " +
                level + ", " +
                "'lsn', " +
                "'0x" + start.ToString() + "')";
            }
            else {
              cmd.CommandText =
                "DBCC LOG (" +
                "N'" + m_dbname.Replace("'", "''") + "', " +
                level + ")";
            }

            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            adapter.Fill(data);
          }
          finally {
            if (needClose) {
              m_connection.Close();
            }
          }

          // The flag is set only after the query succeeded; an exception above leaves it
          // unchanged.
          m_attachedForward = true;

          // Counts taken before and after addRecords give the range of new indices. Example: 100
          // records before and 130 after means DDL is applied over indices 100 to 129, those 30
          // records are initialized, and 30 is returned.
          long oldCount = m_records.Count;

          addRecords(data, null);
          long newCount = m_records.Count;
          if (newCount > oldCount) {
            // DDL effects are applied over the whole new range before any of its records is
            // initialized. The upper bound passed is the last new index.
            applyDDLForward(oldCount, newCount - 1, null);
            for (long i = oldCount; i < newCount; i++) {
              m_records[i].Initialize();
            }
          }

          return newCount - oldCount;
        }
      }
    }

    /// <summary>
    /// Attaches a full backup plus differentials, appended in the order given. The result must be a
    /// full backup of the same database family that m_dbEndReader reports. Its last LSN must fall
    /// between the first and last loaded record LSNs, or an exception with a localized message is
    /// thrown. Cancelling at any step closes the reader and returns without attaching.
    /// </summary>
    public void AttachBackup(string fullBackupFile, string[] diffBackupFiles, ICallbackHandler callback) {
      BackupDataReader bdr = new BackupDataReader(m_memoryData);
      if (callback != null) {
        callback.StartStep(0,
          Settings.GetString("Step_LoadBackup",
            Path.GetFileName(fullBackupFile)) +
            " ...");
      }
      // Opening happens before the try block, so the checks below run only once the full backup
      // has been read.
      bdr.Open(fullBackupFile, 0, callback);
      if (callback != null && callback.IsCanceled) {
        bdr.Close();
        return;
      }
      try {
        DatabaseInfo info = m_dbEndReader.GetDatabaseInfo();
        // Check for Full backup
        if (bdr.BackupInfo.BackupType != SQL_BACKUP_TYPE.Full) {
          throw new Exception(Settings.GetString("Error_FileNotFullBackup", fullBackupFile));
        }
        // A backup of another database family is refused even when its type is Full.
        if (info.DatabaseFamilyID != bdr.BackupInfo.DatabaseFamilyID) {
          throw new Exception(Settings.GetString("Error_BackupDiffDb", fullBackupFile));
        }
        if (callback != null && callback.IsCanceled) {
          bdr.Close();
          return;
        }
        // diffBackupFiles must not be null; pass an empty array when there are none.
        foreach (string file in diffBackupFiles) {
          if (callback != null) {
            callback.StartStep(0,
              Settings.GetString("Step_AppendBackup",
                Path.GetFileName(file)) +
                " ...");
          }
          bdr.Append(file, 0, callback);
          if (callback != null && callback.IsCanceled) {
            bdr.Close();
            return;
          }
        }

        // The backup's last LSN must lie within the loaded record range, compared as SQL LSNs.
        // Example: with records spanning LSNs A to Z, a backup ending at M is accepted, but one
        // ending before A or after Z is rejected.
        if (bdr.BackupInfo.LastLsn < m_records.FirstKey.ToSqlLsn() ||
            bdr.BackupInfo.LastLsn > m_records.LastKey.ToSqlLsn()) {
          throw new Exception(Settings.GetString("Error_GapFromFullBackup"));
        }

        // Only after every check passes does the reader replace m_dbBegReader and set
        // m_attachedBackward.
        m_dbBegReader = bdr;
        m_attachedBackward = true;
      }
      catch {
        // Any failure inside the try closes the backup reader before rethrowing.
        bdr.Close();
        throw;
      }
    }

    /// <summary>
    /// Returns null before any sessions are loaded. Otherwise it delegates to FindWithin with the
    /// spid and the time at which the session was active.
    /// </summary>
    public SPIDRecord FindSPID(int spid, DateTime activeTime) {

      if (m_spids == null) {
        return null;
      }

      return m_spids.FindWithin(spid, activeTime);
    }

    public LogTransaction FindTransaction(SQLXDES transactionID) {

      if (m_transactions == null) {
        return null;
      }

      return m_transactions.FindByKey(transactionID);
    }

    /// <summary>
    /// Returns the first loaded record whose CurrentLSN equals lsn exactly, or null if there is
    /// none.
    /// </summary>
    public LogRecord FindRecord(LogLSN lsn) {

      // An out-of-range index or a record with a different LSN means the exact LSN is not loaded.
      long index = m_records.FindKeyIndex(lsn);
      if (index < 0 || index >= m_records.Count) {
        return null;
      }

      // Several records can share one LSN, so the loop below walks backwards from rec.Index while
      // the LSN still matches. This needs each record's Index to equal its position in the records
      // collection. Example: records 10, 11 and 12 share the LSN and the lookup lands on 12; the
      // walk moves to 11, then 10, and stops at 9.
      LogRecord rec = m_records[index];
      if (rec.CurrentLSN != lsn) {
        return null;
      }

      // Find first record with current LSN
      for (long i = rec.Index - 1; i >= 0; i--) {
        if (Records[i].CurrentLSN != lsn) {
          break;
        }
        rec = Records[i];
      }

      return rec;
    }

    /// <summary>
    /// Looks for the earlier log record that last changed the row given by recordId and returns
    /// true when one is found. record and recordId are replaced only on a true result.
    /// </summary>
    public bool FindPrevRowChange(ref LogRecord record, ref RECORD_ID recordId) {

      // A split insert is traced to the LOP_DELETE_SPLIT whose PreviousLSN points at the insert.
      // The slot is offset by that record's SlotID. Example: insert slot 3 and split slot 40 give
      // slot 43 on the split record's page.
      if (record.Operation == LogOperation.LOP_INSERT_ROWS) {

        if (!record.IsSplit) {
          return false;
        }

        for (long i = record.Index; i < m_records.Count; i++) {
          LogRecord rec = m_records[i];
          if (rec.PreviousLSN == record.CurrentLSN) {
            if (rec.Operation == LogOperation.LOP_DELETE_SPLIT) {
              // Compute adjusted RECORD_ID
              recordId = new RECORD_ID(rec.PageID, (short)(rec.SlotID + recordId.SlotID));
              record = rec;
              return true;
            }
          }
          // No more chain
          else if (rec.CurrentLSN > record.CurrentLSN) {
            // The scan stops at the first record with a later LSN that is not chained to the
            // insert, so the split record must come before any such record.
            return false;
          }
        }
        return false;
      }

      // A page format has no earlier row version, and a record with no earlier record on its page
      // leaves nowhere to look.
      if (record.Operation == LogOperation.LOP_FORMAT_PAGE) {
        return false;
      }

      if (record.PrevPageRecordIndex < 0) {
        return false;
      }

      // Walks backwards along the per-page chain. prevRecordId tracks where the row sat before
      // each change met on the way.
      LogRecord prec = m_records[record.PrevPageRecordIndex];
      RECORD_ID prevRecordId = recordId;
      while (true) {

        switch (prec.Operation) {

          case LogOperation.LOP_MODIFY_ROW:
          case LogOperation.LOP_MODIFY_COLUMNS:
            if (prec.SlotID == prevRecordId.SlotID) {
              record = prec;
              recordId = prevRecordId;
              return true;
            }
            break;

          case LogOperation.LOP_INSERT_ROWS:
            // The clustered test reads the starting record, not prec. Going backwards, an insert
            // below the tracked slot means the row sat one slot lower before it. Example: tracked
            // slot 5 and an insert at slot 2 mean slot 4 is tracked before that insert.
            if (record.Context == LogContext.LCX_CLUSTERED) {
              if (prec.SlotID == prevRecordId.SlotID) {
                record = prec;
                recordId = prevRecordId;
                return true;
              }
              else if (prec.SlotID < prevRecordId.SlotID) {
                prevRecordId.SlotID--;
              }
            }
            else if (prec.SlotID == prevRecordId.SlotID) {
              record = prec;
              recordId = prevRecordId;
              return true;
            }
            break;

          // A delete at the tracked slot ends the search with no match.
          case LogOperation.LOP_DELETE_ROWS:
            if (prec.SlotID == prevRecordId.SlotID) {
              return false;
            }
            break;

          // Going backwards past an expunge at or below the tracked slot, the row sat one slot
          // higher. Example: slot 5 and an expunge at slot 5 give slot 6 before it.
          case LogOperation.LOP_EXPUNGE_ROWS:
            if (prec.SlotID <= prevRecordId.SlotID) {
              prevRecordId.SlotID++;
            }
            break;

          // A data page formatted at the full Page.Size is returned as the row's starting point.
          // Any other format ends the search with no match.
          case LogOperation.LOP_FORMAT_PAGE:
            if (prec.LOP_FORMAT_PAGE_PageType == PageType.PAGE_DATA &&
                prec.LOP_FORMAT_PAGE_PageLength == Page.Size) {
              record = prec;
              recordId = prevRecordId;
              return true;
            }
            return false;
        }

        if (prec.PrevPageRecordIndex < 0) {
          break;
        }
        prec = m_records[prec.PrevPageRecordIndex];
      }

      return false;
    }

    /// <summary>
    /// Forward counterpart of FindPrevRowChange along NextPageRecordIndex. It finds the next record
    /// that modifies or deletes the tracked row, follows the row through page splits, and returns
    /// true with record and recordId moved to that record. A deleted row has no later change.
    /// </summary>
    public bool FindNextRowChange(ref LogRecord record, ref RECORD_ID recordId) {

      if (record.Operation == LogOperation.LOP_DELETE_ROWS) {
        return false;
      }

      if (record.NextPageRecordIndex < 0) {
        return false;
      }

      LogRecord nrec = m_records[record.NextPageRecordIndex];
      RECORD_ID nextRecordId = recordId;
      while (true) {

        switch (nrec.Operation) {

          case LogOperation.LOP_MODIFY_ROW:
          case LogOperation.LOP_MODIFY_COLUMNS:
            if (nrec.SlotID == nextRecordId.SlotID) {
              record = nrec;
              recordId = nextRecordId;
              return true;
            }
            break;

          // For a clustered starting record, an insert at or below the tracked slot pushes the row
          // one slot up. For a non-clustered one, an insert at the same slot ends the search.
          // Example: slot 5 and a clustered insert at slot 5 give slot 6 afterwards.
          case LogOperation.LOP_INSERT_ROWS:
            if (record.Context == LogContext.LCX_CLUSTERED) {
              if (nrec.SlotID <= nextRecordId.SlotID) {
                nextRecordId.SlotID++;
              }
            }
            else if (nrec.SlotID == nextRecordId.SlotID) {
              return false;
            }
            break;

          // Reaching the delete at the tracked slot is a result: the row's next change is its
          // deletion.
          case LogOperation.LOP_DELETE_ROWS:
            if (nrec.SlotID == nextRecordId.SlotID) {
              record = nrec;
              recordId = nextRecordId;
              return true;
            }
            break;

          // An expunge strictly below the tracked slot moves the row one slot down; one at the
          // tracked slot leaves it as is.
          case LogOperation.LOP_EXPUNGE_ROWS:
            if (nrec.SlotID < nextRecordId.SlotID) {
              nextRecordId.SlotID--;
            }
            break;

          // A split covering slots SlotID through SlotID + RowCount - 1 moves the tracked row when
          // it falls in that range. The page comes from the record at the split's PreviousLSN and
          // the slot becomes relative to the split start. Records from there up to the split are
          // then scanned for the matching insert. Example: a split at slot 30 with 10 rows and
          // tracked slot 34 give slot 4 on that page.
          case LogOperation.LOP_DELETE_SPLIT:
            if (nextRecordId.SlotID >= nrec.SlotID &&
                nextRecordId.SlotID < nrec.SlotID + nrec.LOP_DELETE_SPLIT_RowCount) {
              LogRecord srec = FindRecord(nrec.PreviousLSN);
              if (srec == null) {
                return false;
              }
              nextRecordId.PageID = srec.PageID;
              nextRecordId.SlotID -= nrec.SlotID;
              for (long i = srec.Index; i < nrec.Index; i++) {
                srec = m_records[i];
                if (srec.Operation == LogOperation.LOP_INSERT_ROWS &&
                    srec.PageID == nextRecordId.PageID &&
                    srec.SlotID == nextRecordId.SlotID
                ) {
                  record = srec;
                  recordId = nextRecordId;
                  return true;
                }
              }
              return false;
            }
            break;
        }

        if (nrec.NextPageRecordIndex < 0) {
          return false;
        }
        nrec = m_records[nrec.NextPageRecordIndex];
      }
    }

    /// <summary>
    /// True only when m_objddls holds an LSN for the rowset later than lsn. An unknown rowset
    /// counts as unmodified.
    /// </summary>
    public bool TestObjectModified(LogLSN lsn, long rowsetID) {
      LogLSN ddl;
      if (m_objddls.TryGetValue(rowsetID, out ddl)) {
        return ddl > lsn;
      }
      return false;
    }

    /// <summary>
    /// Keeps the latest DDL LSN per rowset; an equal or smaller lsn leaves the entry alone.
    /// Example: with 200 stored, FixDDL(150) keeps 200 and FixDDL(300) stores 300.
    /// </summary>
    public void FixDDL(LogLSN lsn, long rowsetID) {
      LogLSN ddl;
      if (m_objddls.TryGetValue(rowsetID, out ddl)) {
        if (ddl < lsn) {
          m_objddls[rowsetID] = lsn;
        }
      }
      else {
        m_objddls[rowsetID] = lsn;
      }
    }

    public ObjectInfo[] GetAllObjects() {
      lock (this) {
        return m_systables.GetAllObjects();
      }
    }

    /// <summary>
    /// Returns an empty array, not null, before sessions are loaded.
    /// </summary>
    public SPIDRecord[] GetAllSPIDs() {
      lock (this) {

        if (m_spids == null) {
          return new SPIDRecord[0];
        }

        return m_spids.GetAllValues();
      }
    }

    public SysUserRecord[] GetAllUsers() {
      lock (this) {
        return m_systables.GetAllUsers();
      }
    }

    /// <summary>
    /// Decodes the row images of a data-change record into each column's OldValue and NewValue.
    /// Without usable columns it fetches the record's own schema, and if there is still none it
    /// marks the record NotReconstruable. DBEmpty marks a side with no row and DBUnknown a side
    /// whose data the record lacks. DBComputed stands in for computed columns, keyed by LSN, object
    /// ID and column ID.
    /// </summary>
    public void ParseRecordData(ref LogRecord record, ref ObjectInfo info) {

      // The instance lock guards parseBuffer, which each full-image branch fills and then zeroes.
      lock (this) {

        if (record == null) {
          return;
        }

        if (!record.IsDataChange) {
          return;
        }

        if (info == null || info.Columns == null) {
          info = record.GetObjectInfo(false);
        }

        if (info == null || info.Columns == null || info.Columns.Length == 0) {
          if (record.ReconstructState != ReconstructState.NotReconstruable) {
            record.ReconstructState = ReconstructState.NotReconstruable;
          }
          return;
        }

        // Every column starts as DBEmpty, so values left by a previous call never carry over.
        foreach (ColumnInfo col in info.Columns) {
          col.OldValue = DBEmpty.Value;
          col.NewValue = DBEmpty.Value;
        }

        switch (record.Operation) {

          case LogOperation.LOP_DELETE_ROWS: {
              // With no element the deleted row is unknown. An empty element gives an unknown old
              // side and an empty new side.
              if (record.LOP_MODIFY_ElementCount < 1) {
                foreach (ColumnInfo col in info.Columns) {
                  col.OldValue = DBUnknown.Value;
                  col.NewValue = DBUnknown.Value;
                }
              }
              else {
                byte[] data = record.LOP_MODIFY_GetElement(0);
                if (data.Length == 0) {
                  foreach (ColumnInfo col in info.Columns) {
                    col.OldValue = DBUnknown.Value;
                    col.NewValue = DBEmpty.Value;
                  }
                  return;
                }
                // The row is copied into the shared parseBuffer, which must be at least as long as
                // the image. Columns are then read over the whole buffer length.
                for (int i = 0; i < data.Length; i++) {
                  parseBuffer[i] = data[i];
                }

                foreach (ColumnInfo col in info.Columns) {
                  if (!col.IsComputed) {
                    col.OldValue = readColumnValue(col, parseBuffer, new DataArea(0, parseBuffer.Length));
                  }
                  else {
                    col.OldValue = new DBComputed(record.CurrentLSN, info.ID, col.Id);
                  }
                  col.NewValue = DBEmpty.Value;
                }

                if (info.Reconstructed) {
                  record.ReconstructState = ReconstructState.Reconstructed;
                }
                // Zeroing exactly the copied bytes restores an all-zero buffer, so a shorter row
                // parsed later cannot read leftover bytes of this one.
                for (int i = 0; i < data.Length; i++) {
                  parseBuffer[i] = 0;
                }
              }
            }
            break;

          // Mirrors the delete case with the sides swapped: the inserted image becomes NewValue
          // and the old side stays DBEmpty.
          case LogOperation.LOP_INSERT_ROWS: {
              if (record.LOP_MODIFY_ElementCount < 1) {
                foreach (ColumnInfo col in info.Columns) {
                  col.OldValue = DBUnknown.Value;
                  col.NewValue = DBUnknown.Value;
                }
              }
              else {
                byte[] data = record.LOP_MODIFY_GetElement(0);
                if (data.Length == 0) {
                  foreach (ColumnInfo col in info.Columns) {
                    col.OldValue = DBEmpty.Value;
                    col.NewValue = DBUnknown.Value;
                  }
                  return;
                }
                for (int i = 0; i < data.Length; i++) {
                  parseBuffer[i] = data[i];
                }

                foreach (ColumnInfo col in info.Columns) {
                  col.OldValue = DBEmpty.Value;
                  if (!col.IsComputed) {
                    col.NewValue = readColumnValue(col, parseBuffer, new DataArea(0, parseBuffer.Length));
                  }
                  else {
                    col.NewValue = new DBComputed(record.CurrentLSN, info.ID, col.Id);
                  }
                }

                if (info.Reconstructed) {
                  record.ReconstructState = ReconstructState.Reconstructed;
                }
                for (int i = 0; i < data.Length; i++) {
                  parseBuffer[i] = 0;
                }
              }
            }
            break;

          case LogOperation.LOP_MODIFY_ROW: {
              // When the record carries both full before and after images, each is parsed directly
              // through the same copy, read and zero sequence.
              if (record.DataOld != null && record.DataNew != null) {
                byte[] data = record.DataOld;
                for (int i = 0; i < data.Length; i++) {
                  parseBuffer[i] = data[i];
                }
                foreach (ColumnInfo col in info.Columns) {
                  if (!col.IsComputed) {
                    col.OldValue = readColumnValue(col, parseBuffer, new DataArea(0, parseBuffer.Length));
                  }
                  else {
                    col.OldValue = new DBComputed(record.CurrentLSN, info.ID, col.Id);
                  }
                }
                for (int i = 0; i < data.Length; i++) {
                  parseBuffer[i] = 0;
                }

                data = record.DataNew;
                for (int i = 0; i < data.Length; i++) {
                  parseBuffer[i] = data[i];
                }
                foreach (ColumnInfo col in info.Columns) {
                  if (!col.IsComputed) {
                    col.NewValue = readColumnValue(col, parseBuffer, new DataArea(0, parseBuffer.Length));
                  }
                  else {
                    col.NewValue = new DBComputed(record.CurrentLSN, info.ID, col.Id);
                  }
                }
                for (int i = 0; i < data.Length; i++) {
                  parseBuffer[i] = 0;
                }
              }
              else
              if (record.LOP_MODIFY_ElementCount < 2) {
                foreach (ColumnInfo col in info.Columns) {
                  col.OldValue = DBUnknown.Value;
                  col.NewValue = DBUnknown.Value;
                }
              }
              else {
                DataReader.ShiftToWord(record.DataOffset + 6 + record.LOP_MODIFY_ElementCount * 2);
                // Both areas start at the row offset of the change, sized by the old and new byte
                // elements. ApplyChanges is called with false for the old row and true for the new
                // one.
                int modOffset = record.LOP_MODIFY_ROW_Offset;
                DataArea oldData = new DataArea(modOffset, record.LOP_MODIFY_GetElementArea(0).Length);
                DataArea newData = new DataArea(modOffset, record.LOP_MODIFY_GetElementArea(1).Length);
                byte[] oldRow = RecordParser.ApplyChanges(parseBuffer, record, false, false);
                byte[] newRow = RecordParser.ApplyChanges(parseBuffer, record, true, false);
                byte[] keys = record.LOP_MODIFY_GetElement(2);

                // For records still to be reconstructed, testColumnChanged uses the fixed-length
                // total and the changed areas to decide whether a column was touched. Untouched
                // columns become DBUnchanged on both sides and are not read.
                int fixedLength = getFixedLength(info.Columns);

                foreach (ColumnInfo col in info.Columns) {
                  if (!col.IsComputed) {
                    if (record.ReconstructState == ReconstructState.Reconstruct) {
                      {
                        bool found = testColumnChanged(col, fixedLength, oldRow, new DataArea[] { oldData }, newRow, new DataArea[] { newData });
                        if (!found) {
                          col.OldValue = DBUnchanged.Value;
                          col.NewValue = DBUnchanged.Value;
                          continue;
                        }
                      }
                    }
                    col.OldValue = readColumnValue(col, oldRow, oldData);
                    col.NewValue = readColumnValue(col, newRow, newData);
                  }
                  else {
                    col.OldValue = new DBComputed(record.CurrentLSN, info.ID, col.Id);
                    col.NewValue = new DBComputed(record.CurrentLSN, info.ID, col.Id);
                  }
                }

                // Element 2 goes to readKeyValues only when it has bytes, after every column has
                // been read.
                if (keys.Length > 0) {
                  readKeyValues(info.Columns, keys);
                }
              }
              // Here the Reconstructed state is set whenever info is marked Reconstructed, even if
              // both sides stayed unknown.
              if (info.Reconstructed) {
                record.ReconstructState = ReconstructState.Reconstructed;
              }
            }
            break;

          case LogOperation.LOP_MODIFY_COLUMNS: {
              if (record.DataOld != null && record.DataNew != null) {
                byte[] data = record.DataOld;
                for (int i = 0; i < data.Length; i++) {
                  parseBuffer[i] = data[i];
                }
                foreach (ColumnInfo col in info.Columns) {
                  if (!col.IsComputed) {
                    col.OldValue = readColumnValue(col, parseBuffer, new DataArea(0, parseBuffer.Length));
                  }
                  else {
                    col.OldValue = new DBComputed(record.CurrentLSN, info.ID, col.Id);
                  }
                }
                for (int i = 0; i < data.Length; i++) {
                  parseBuffer[i] = 0;
                }

                data = record.DataNew;
                for (int i = 0; i < data.Length; i++) {
                  parseBuffer[i] = data[i];
                }
                foreach (ColumnInfo col in info.Columns) {
                  if (!col.IsComputed) {
                    col.NewValue = readColumnValue(col, parseBuffer, new DataArea(0, parseBuffer.Length));
                  }
                  else {
                    col.NewValue = new DBComputed(record.CurrentLSN, info.ID, col.Id);
                  }
                }
                for (int i = 0; i < data.Length; i++) {
                  parseBuffer[i] = 0;
                }
              }
              else
              if (record.LOP_MODIFY_ElementCount < 3) {
                foreach (ColumnInfo col in info.Columns) {
                  col.OldValue = DBUnknown.Value;
                  col.NewValue = DBUnknown.Value;
                }
              }
              else {
                byte[] offsets = record.LOP_MODIFY_GetElement(0);
                record.LOP_MODIFY_GetElement(1);
                byte[] keys = record.LOP_MODIFY_GetElement(2);
                // Each changed area uses two elements and four bytes of the offsets table: the old
                // offset at i*4 and the new offset at i*4+2. Example: 7 elements give count 2,
                // using elements 3 and 4 with offsets at bytes 0 and 2, then elements 5 and 6 with
                // offsets at bytes 4 and 6.
                int count = (record.LOP_MODIFY_ElementCount - 3) / 2;
                DataArea[] oldAreas = new DataArea[count];
                DataArea[] newAreas = new DataArea[count];
                for (int i = 0; i < count; i++) {
                  oldAreas[i] = new DataArea(DataReader.ReadInt16(offsets, i * 4), record.LOP_MODIFY_GetElementArea(3 + i * 2).Length);
                  newAreas[i] = new DataArea(DataReader.ReadInt16(offsets, i * 4 + 2), record.LOP_MODIFY_GetElementArea(3 + i * 2 + 1).Length);
                }
                byte[] oldRow = RecordParser.ApplyChanges(parseBuffer, record, false, false);
                byte[] newRow = RecordParser.ApplyChanges(parseBuffer, record, true, false);

                int fixedLength = getFixedLength(info.Columns);

                foreach (ColumnInfo col in info.Columns) {
                  if (!col.IsComputed) {
                    if (record.ReconstructState == ReconstructState.Reconstruct) {
                      {
                        bool found = testColumnChanged(col, fixedLength, oldRow, oldAreas, newRow, newAreas);
                        if (!found) {
                          col.OldValue = DBUnchanged.Value;
                          col.NewValue = DBUnchanged.Value;
                          continue;
                        }
                      }
                    }
                    col.OldValue = readColumnValue(col, oldRow, oldAreas);
                    col.NewValue = readColumnValue(col, newRow, newAreas);
                  }
                  else {
                    col.OldValue = new DBComputed(record.CurrentLSN, info.ID, col.Id);
                    col.NewValue = new DBComputed(record.CurrentLSN, info.ID, col.Id);
                  }
                }

                if (keys.Length > 0) {
                  readKeyValues(info.Columns, keys);
                }
              }
              if (info.Reconstructed) {
                record.ReconstructState = ReconstructState.Reconstructed;
              }
            }
            break;
        }
      }
    }

    /// <summary>
    /// Reports whether text occurs, ignoring case, in any decoded old or new column value of a DML
    /// record. Other records give false. text must not be null.
    /// </summary>
    public bool TextExists(ref LogRecord record, string text) {

      text = text.ToLower();
      if (record.IsDML) {
        ObjectInfo info = record.GetObjectInfo(false);
        if (info == null || info.Columns == null) {
          return false;
        }

        try {
          // Records still to be reconstructed go through ReconstructRecord and others through
          // ParseRecordData. Failures are swallowed, so values decoded before an error are still
          // searched.
          if (record.ReconstructState == ReconstructState.Reconstruct) {
            ReconstructRecord(ref record, ref info, null);
          }
          else {
            ParseRecordData(ref record, ref info);
          }
        }
        catch { }

        if (info.Columns != null) {
          foreach (ColumnInfo col in info.Columns) {
            // DBUnknown and DBEmpty markers are skipped; every other value, including DBComputed
            // and DBUnchanged, is matched on its ToString text.
            if (col.OldValue != null && col.OldValue != DBUnknown.Value && col.OldValue != DBEmpty.Value &&
                col.OldValue.ToString().ToLower().IndexOf(text) >= 0
            ) {
              return true;
            }
            if (col.NewValue != null && col.NewValue != DBUnknown.Value && col.NewValue != DBEmpty.Value &&
                col.NewValue.ToString().ToLower().IndexOf(text) >= 0
            ) {
              return true;
            }
          }
        }
      }
      return false;
    }
  }
}

/*
 * Reads SQL Server transaction log data, either as raw 512-byte log blocks from a stream or as
 * rows of a DataTable, and turns each log record into a LogRecord kept in the shared m_records
 * collection. The block readers check each block header for parity, file id and size. Accepted
 * blocks go either to m_loadQueue or straight to readBlockDataEx, which walks the block's slot
 * array; table rows go through addRecords, which first reassembles records spread over several
 * rows. addRecord splits multirow inserts and deletes and skips any LSN not above the last stored
 * key, so m_records only grows in ascending LSN order; addRecordEx then links each record into
 * transactions, compensation pairs, split chains and page chains. Later passes replay system-table
 * changes forward or backward and initialize records for reports, and the helpers at the end
 * decode column values from row images.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Text;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.SystemTables;

namespace Quest.LogReader.SqlServer.PL
{
    public partial class LogReaderSQL
    {
        #region Methods

        /// <summary>
        /// Reads log blocks until `length` bytes are used up. readBlockData returns a negative size
        /// for a block whose parity is zero, 0 for a rejected block, and TotalSize otherwise.
        /// Zero-parity blocks count toward the total only while no real block has been read. After
        /// that, a zero-parity block or a rejected block ends the loop. Example: with length 2048,
        /// a leading zero-parity block adds 512 and a 1024-byte block adds 1024, so total is 1536
        /// and reading continues.
        /// </summary>
        private void readMQTL_DataBlock(System.IO.Stream stream, long length, byte parity, int fileId)
        {
            long total = 0;
            bool isFirst = true; //zero blocks are skipped in the beginning of file
            while (total < length)
            {
                // A null callback means the upgraded-database warning in readBlockData is never
                // shown from this path.
                int counter = readBlockData(stream, parity, fileId, null);
                if (counter < 0)
                {
                    if (!isFirst)
                        return;
                    total += -counter;
                    continue;
                }
                // Only 0 reaches this test, because negative values were handled above; a rejected
                // header stops reading.
                if (counter <= 0)
                    return;
                total += counter;
                isFirst = false;
            }
        }

        /// <summary>
        /// Applies the same header checks as readBlockData, but only records the first accepted LSN
        /// and, when calcStat is set, adds size and record counts; the block body is skipped with
        /// Seek instead of being read. It uses the same return convention as readBlockData: -512
        /// for a zero-parity block, 0 for a rejected one, and TotalSize for an accepted one. After
        /// a rejected block the stream sits 512 bytes past the block start.
        /// </summary>
        private int readBlockInfo(System.IO.Stream stream, LogDetailInfo info, LogLoadInfo loadInfo, bool calcStat)
        {
            byte[] fixedLengthData = new byte[512];
            stream.Read(fixedLengthData, 0, fixedLengthData.Length);
            LOG_BLOCK_HEADER recordHeader = (LOG_BLOCK_HEADER)DataReader.ReadStruct(fixedLengthData, 0, typeof(LOG_BLOCK_HEADER));

            // A zero parity byte marks an unused block. The negative size lets the caller step
            // over its 512 bytes and go on.
            if (recordHeader.Parity == 0)
                return -fixedLengthData.Length;

            // The block's parity must share at least one bit with the expected parity, and bit
            // 0x10 must also be set (next check); otherwise the block is rejected.
            if ((recordHeader.Parity & loadInfo.Parity) == 0)
                return 0;

            if ((recordHeader.Parity & 0x10) == 0)
                return 0;

            // A block whose start LSN names another log file belongs elsewhere and is rejected.
            if (recordHeader.StartLsn.FileId != loadInfo.FileID)
                return 0;

            if (recordHeader.TotalSize == 0)
                return 0;

            LogLSN blockLSN = new LogLSN( recordHeader.StartLsn );
            // FirstLsn is set only once, from the first block that passes every check, for both
            // the load-wide and the per-file info.
            if (loadInfo.FirstLsn == LogLSN.MinValue)
                loadInfo.FirstLsn = blockLSN;

            if (info.FirstLsn == LogLSN.MinValue)
                info.FirstLsn = blockLSN;

            if (calcStat)
            {
                //calculate statistics
                info.UsedSize += recordHeader.TotalSize;
                info.RecordCount += recordHeader.NoOfRecords;
                loadInfo.RecordCount += recordHeader.NoOfRecords;
            }

            //now move to next log block
            if (recordHeader.TotalSize > fixedLengthData.Length)
                stream.Seek(recordHeader.TotalSize - fixedLengthData.Length, SeekOrigin.Current);

            // The full block size is returned so the caller can advance its running total, even
            // though the 512-byte header was read and the rest skipped by Seek.
            return recordHeader.TotalSize;
        }

        /// <summary>
        /// Reads a complete log block into memory and validates it with the same rules and return
        /// convention as readBlockInfo. It takes the server version from the first two bytes and,
        /// unless the block lies before the database's version-change LSN, passes the header and
        /// bytes on for record parsing. The callback is used only for the one-time upgrade warning.
        /// </summary>
        private int readBlockData(System.IO.Stream stream, byte parity, int fileId, ICallbackHandler callback)
        {
            byte[] fixedLengthData = new byte[512];
            stream.Read(fixedLengthData, 0, fixedLengthData.Length);
            LOG_BLOCK_HEADER recordHeader = (LOG_BLOCK_HEADER)DataReader.ReadStruct(fixedLengthData, 0, typeof(LOG_BLOCK_HEADER));

            if (recordHeader.Parity == 0)
                return -fixedLengthData.Length;

            if ((recordHeader.Parity & parity) == 0)
                return 0;

            if ((recordHeader.Parity & 0x10) == 0)
                return 0;

            if (recordHeader.StartLsn.FileId != fileId)
                return 0;

            if (recordHeader.TotalSize == 0)
                return 0;

            //Read log block data

            if (recordHeader.TotalSize > fixedLengthData.Length)
            {
                // When the block is larger than one 512-byte sector, the buffer is replaced by one
                // of TotalSize bytes that starts with the header sector already read; the rest is
                // read in at offset 512 below.
                byte[] blockData = new byte[recordHeader.TotalSize];
                for (int i = 0; i < fixedLengthData.Length; i++)
                    blockData[i] = fixedLengthData[i];

                fixedLengthData = blockData;
            }

            // From here on the buffer holds at least TotalSize bytes. After the read, the loop
            // below overwrites the first byte of sector i with the byte i positions from the end;
            // for TotalSize 1024, byte 0 takes byte 1023 and byte 512 takes byte 1022.
            if (recordHeader.TotalSize > 512)
                stream.Read(fixedLengthData, 512, recordHeader.TotalSize - 512);

            //Read log block data: swap bytes order
            for (int i = 0; i < recordHeader.TotalSize / 512; i++)
                fixedLengthData[i * 512] = fixedLengthData[recordHeader.TotalSize - 1 - i];

            //sinse SQL2005 defined serverVersionId as bigint this 
            //written correcrt value(SQL2000/SQL2005 differt too)
            //so now to continue
            recordHeader.ServerVersion = DataReader.ReadInt16(fixedLengthData, 0);

            // Blocks before DBInfo.VersionChangeLSN are not parsed, but TotalSize is still
            // returned so the caller advances past them. The warning appears only once, because
            // m_WarningAboutUpgradedDatabaseShown stays set afterwards.
            if (recordHeader.StartLsn < DBInfo.VersionChangeLSN)
            {
                if (callback != null && !m_WarningAboutUpgradedDatabaseShown)
                {
                    callback.ShowWarning(String.Format(
                        "The database {0} was upgraded" + Environment.NewLine +
                        "All records prior to upgrade LSN {1} will not be shown.",
                        DBInfo.DatabaseName,
                        DBInfo.VersionChangeLSN));
                    m_WarningAboutUpgradedDatabaseShown = true;
                }
                return recordHeader.TotalSize;
            }
            // With a load queue the header and buffer are handed to a LoadTask and parsed later;
            // without one they are parsed at once. In both cases the buffer passes on and is not
            // reused here.
            if (m_loadQueue != null)
            {
                m_loadQueue.AddTask(new LoadTask(this, recordHeader, fixedLengthData));
            }
            else
            {
                readBlockDataEx(recordHeader, fixedLengthData);
            }

            return recordHeader.TotalSize;
        }

        /// <summary>
        /// Splits one block into records using the slot array, which grows backward from
        /// OffsetSlotArray: slot i holds a 2-byte offset at OffsetSlotArray - (i+1)*2. A record
        /// ends where the next slot's record starts, and the last record ends where the slot array
        /// begins. Example: with OffsetSlotArray 1000 and 2 records, record 0 starts at the value
        /// at 998 and ends at the value at 996; record 1 ends at 996. Each record's LSN comes from
        /// the block's start LSN advanced once per record.
        /// </summary>
        private void readBlockDataEx(LOG_BLOCK_HEADER bhead, byte[] data)
        {
            LogLSN blockLSN = new LogLSN(bhead.StartLsn);
            for (int i = 0; i < bhead.NoOfRecords; i++)
            {
                int recordOffset = DataReader.ReadInt16(data, bhead.OffsetSlotArray - (i + 1) * 2);
                int recordNextOffset;
                
                if (i < bhead.NoOfRecords - 1)
                    recordNextOffset = DataReader.ReadInt16(data, bhead.OffsetSlotArray - (i + 2) * 2);
                else
                    recordNextOffset = bhead.OffsetSlotArray - (i + 1) * 2;

                int recordLength = recordNextOffset - recordOffset;

                // A slot length under 24 bytes ends parsing of the whole block, so any later
                // records in it are dropped.
                if (recordLength < 24)
                    return;

                int recordHeaderLength = recordLength;

                // Versions 1 and 2 use the older header layout and other versions use the v9
                // layout. Only Operation is read from either; for operation 211 the length passed
                // on is 24 rather than the slot length.
                if (bhead.ServerVersion == 1 || bhead.ServerVersion == 2)
                {
                    LOG_RECORD_HEADER header = (LOG_RECORD_HEADER)DataReader.ReadStruct(data, recordOffset, typeof(LOG_RECORD_HEADER));
                    if (header.Operation == 211)
                        recordHeaderLength = 24;
                }
                else
                {
                    LOG_RECORD_HEADER_v9 header = (LOG_RECORD_HEADER_v9)DataReader.ReadStruct(data, recordOffset, typeof(LOG_RECORD_HEADER_v9));
                    if (header.Operation == 211)
                        recordHeaderLength = 24;
                }

                // For example, server version 1 gives 7 and version 2 gives 8.
                int logRecordHeaderLength = bhead.ServerVersion + 6;
                addRecord(new LogRecord(this, data, recordOffset, recordHeaderLength, blockLSN, logRecordHeaderLength));
                blockLSN = blockLSN.NextRecord();
            }
        }

        /// <summary>
        /// Requires the extended procedure xp_qlr_version in master, where OBJECT_ID yields NULL
        /// (read back as DBNull) when it is absent. It then runs the procedure and scans its
        /// Name/Value rows for the "Version" entry. If no such row exists, an empty string is
        /// checked, and a failed check throws with the found and required versions.
        /// </summary>
        private void testAgentVersion()
        {
            SqlCommand command = m_connection.CreateCommand();
            command.CommandText = "USE master SELECT OBJECT_ID('xp_qlr_version')";
            if (command.ExecuteScalar() == DBNull.Value)
                throw new Exception(Settings.GetString("Error_AgentNotInstalled"));

            // The earlier USE master switched the connection's current database; this switches it
            // back to the target database, with the name bracketed.
            command.CommandText = "USE " + ScriptGenerator.GetBracketName(m_dbname);
            command.ExecuteNonQuery();

            string version = string.Empty;
            command.CommandText = "EXEC master..xp_qlr_version";
            SqlDataReader dr = command.ExecuteReader();
            try
            {
                while (dr.Read())
                {
                    if (dr["Name"].ToString().Trim() == "Version")
                    {
                        version = dr["Value"].ToString().Trim();
                        break;
                    }
                }
            }
            finally
            {
                // The reader is closed in finally so the connection can run commands again even if
                // reading a row throws.
                dr.Close();
            }

            if (!testAgentVersion(version))
                throw new Exception(Settings.GetString(
                    "Error_InvalidAgentVersion", version, Settings.RequiredAgentVersion));
        }

        private bool testAgentVersion(string version)
        {
            return Settings.TestAgentVersion(version);
        }

        /// <summary>
        /// When m_records is null nothing else is cleared, including the attach flags. Otherwise
        /// records, transactions, page statistics and spids are emptied, and both attach flags
        /// reset so the next load starts from scratch.
        /// </summary>
        private void clearRecords()
        {
            if (m_records == null) return;
            m_records.Clear();

            if(m_transactions  != null)
                m_transactions.Clear();

            if (m_pageStat != null)
                m_pageStat.Clear();

            if (m_spids != null)
                m_spids.Clear();

            m_attachedForward = false;
            m_attachedBackward = false;
        }

        /// <summary>
        /// Converts rows of a log query into records and returns the count actually stored, which
        /// can exceed the row count when multirow operations are split. Version 8 and below spread
        /// one record over consecutive rows with the same "Current LSN"; later versions use one
        /// row, possibly completed from "RowLog Contents 0"-"4". Rows whose LSN is not above the
        /// last stored key are skipped. When the final byte count differs from the declared length,
        /// the record gets a truncation warning, and the first such LSN is kept in
        /// m_firstTruncatedLsn.
        /// </summary>
        private int addRecords(DataTable tab, ICallbackHandler callback)
        {
            string logRecordRowName, logRecordRowLengthName;
            if (ServerVersion <= 8)
            {
                logRecordRowName = "Record Data";
                logRecordRowLengthName = "Log Record Length";
            }
            else
            {
                logRecordRowName = "Log Record";
                logRecordRowLengthName = "Log Record Length";
            }
            int callBackPercent = 0;
            int totalRecordsAdded = 0;

            for (int rowID = 0; rowID < tab.Rows.Count; rowID++)
            {
                string sLsn = tab.Rows[rowID]["Current LSN"].ToString();
                LogLSN lsn = new LogLSN(sLsn);
                // Already loaded.
                if (lsn <= m_records.LastKey)
                    continue;

                int actualLogRecordLength = System.Convert.ToInt32(tab.Rows[rowID][logRecordRowLengthName]);

                int lines = ((byte[])tab.Rows[rowID][logRecordRowName]).Length;

                int subrows = 0;
                byte[] logRecord;
                if (ServerVersion <= 8)
                {
                    // Collects the following rows that share this LSN. Example: rows with LSNs A,
                    // A, A, B give subrows 2 and lines equal to the three rows' byte sum; rowID +=
                    // subrows below then skips the two extra rows.
                    for (int i = 1; rowID + i < tab.Rows.Count; i++)
                    {
                        if (tab.Rows[rowID + i]["Current LSN"].ToString() != sLsn)
                            break;

                        subrows++;
                        lines += ((byte[])tab.Rows[rowID + i][logRecordRowName]).Length;
                    }

                    logRecord = new byte[lines];
                    int xid = 0;
                    for (int i = 0; i <= subrows; i++)
                    {
                        byte[] subrow = (byte[])tab.Rows[rowID + i][logRecordRowName];
                        for (int j = 0; j < subrow.Length; j++)
                            logRecord[xid + j] = subrow[j];

                        xid += subrow.Length;
                    }
                }
                else
                {
                    logRecord = (byte[])tab.Rows[rowID][logRecordRowName];
                    // Reconstruction is tried only when the declared length exceeds the bytes in
                    // the row; if it fails, lines keeps the row length and the truncation warning
                    // applies.
                    if (actualLogRecordLength > lines)
                    {
                        var rowLogContents = new byte[5][];
                        for (int i = 0; i < 5; i++)
                        {
                            if (tab.Rows[rowID].IsNull("RowLog Contents " + i))
                                rowLogContents[i] = null;
                            else
                                rowLogContents[i] = (byte[]) tab.Rows[rowID]["RowLog Contents " + i];
                        }
                        if (reconstructLogRecord2005(ref logRecord, rowLogContents))
                            lines = logRecord.Length;
                    }
                }

                LogRecord lrecord = new LogRecord(this, logRecord, 0, logRecord.Length, lsn);
                // For version 8 and below, lines is the sum of all pieces, so a mismatch means the
                // concatenated pieces do not reach the declared length.
                if (lines != actualLogRecordLength)
                {
                    //data truncated
                    lrecord.AddWarning(Settings.GetString("Warning_TruncatedRecord"));
                    if (m_firstTruncatedLsn == LogLSN.MinValue)
                        m_firstTruncatedLsn = lrecord.CurrentLSN;
                }
                totalRecordsAdded += addRecord(lrecord);
                rowID += subrows;

                if (callback != null)
                {
                    // The percentage uses rowID after the extra rows were skipped, and
                    // ProgressStep is called only when the whole-number value changes. On cancel
                    // the count so far is returned and the remaining rows are not read.
                    int curPercent = (int)((double)(rowID) / (double)(tab.Rows.Count) * 100);
                    if (callBackPercent != curPercent)
                    {
                        callBackPercent = curPercent;
                        callback.ProgressStep(callBackPercent);
                    }

                    if (callback.IsCanceled)
                        return totalRecordsAdded;
                }
            }
            return totalRecordsAdded;
        }

        /// <summary>
        /// Extends a version-9 row log record for insert, delete, modify-row and modify-columns
        /// operations. The 2-byte count at offset 62 is followed by one 2-byte length per area, and
        /// each area starts word-shifted after the previous one. Leading elements whose length
        /// matches their area are copied into a buffer that is grown to the end of the last such
        /// area. Example: with count 2 and lengths L0 and L1, area 0 starts at ShiftToWord(68) and
        /// area 1 at ShiftToWord(start0 + L0). Returns false, leaving data unchanged, when the
        /// operation does not match, no element matches, or nothing would grow.
        /// </summary>
        private bool reconstructLogRecord2005(ref byte[] data, params byte[][] elements)
        {
            // The operation code is read as the byte at offset 22 of the record.
            var operation = (LogOperation) data[22];
            switch (operation)
            {
                case LogOperation.LOP_INSERT_ROWS:
                case LogOperation.LOP_DELETE_ROWS:
                case LogOperation.LOP_MODIFY_ROW:
                case LogOperation.LOP_MODIFY_COLUMNS:
                    break;
                default:
                    return false;
            }

            //offset to RowFlags in LOG_RECORD_HEADER_v9
            int offsetInRowO = 62;

            //Read OffsetInRow and Areas from Log record
            int RowFlags = DataReader.ReadInt16(data, offsetInRowO);

            var areas = new DataArea[RowFlags];
            int offset = offsetInRowO;

            int modOffset = DataReader.ShiftToWord(offsetInRowO + (2 + RowFlags*2));
            int modLength = 0;
            for (int i = 0; i < RowFlags; i++)
            {
                modOffset = DataReader.ShiftToWord(modOffset + modLength);
                offset += 2;
                modLength = DataReader.ReadInt16(data, offset);
                areas[i] = new DataArea(modOffset, modLength);
            }

            //find candidates: areas with known contents (provided in elements array)
            int candidateCount = 0;
            // Matching stops at the first null or length-mismatched element, so later matching
            // elements are not used.
            for (int i = 0; (i < RowFlags) && (i < elements.Length); i++)
            {
                if (elements[i] == null || elements[i].Length != areas[i].Length)
                    break;
                candidateCount++;
            }

            if (candidateCount == 0)
                return false;

            //Reconstruct Log Record from Areas of known contents
            //appending the their contents to record content
            int lastModOffset = DataReader.ShiftToWord(areas[candidateCount - 1].Offset +
                                                       areas[candidateCount - 1].Length);

            // If the record already reaches the end of the last candidate area, there is nothing
            // to append.
            if (lastModOffset <= data.Length)
                return false;

            var newData = new byte[lastModOffset];
            Array.Copy(data, 0, newData, 0, data.Length);

            for (int i = 0; i < candidateCount; i++)
            {
                Array.Copy(elements[i], 0, newData, areas[i].Offset, areas[i].Length);
            }
            
            data = newData;
            return true;
        }

        /// <summary>
        /// Returns how many records were stored: 0 for null or an LSN not above the last key,
        /// otherwise 1, or the number of split parts for multirow operations. For version 9 and
        /// later, inserts carry 2 extra elements and deletes carry 1, and these are not turned into
        /// records. Example: an insert with 5 elements gives 3 records and returns 3; an insert
        /// with 3 elements fails the test (3 &gt; 3 is false) and is stored as one record.
        /// </summary>
        private int addRecord(LogRecord record)
        {
            if (record == null)
                return 0;

            // The comparison against LastKey keeps m_records in ascending LSN order, which the
            // index-based linking in addRecordEx relies on.
            if (record.CurrentLSN <= m_records.LastKey)
                return 0; //already exists

            //
            // Check for multirow operations
            //

            if (record.Operation == LogOperation.LOP_DELETE_ROWS ||
                record.Operation == LogOperation.LOP_INSERT_ROWS)
            {
                //In SQL2005 multirow operation include 1 or 2 "extra" element
                //with RowFlags = 2 (seems to be "start condition" and "end condition")
                int extraElements;
                if (ServerVersion >= 9)
                    extraElements = (record.Operation == LogOperation.LOP_INSERT_ROWS) ? 2 : 1;
                else
                    extraElements = 0;

                if (record.LOP_MODIFY_ElementCount > 1 + extraElements)
                {
                    for (int i = 0; i < record.LOP_MODIFY_ElementCount - extraElements; i++)
                        addRecordEx(record.ExtractMultiRecord(i));

                    return record.LOP_MODIFY_ElementCount - extraElements;
                }
            }

            //
            // Execute add opeartion
            //
            addRecordEx(record);

            return 1;
        }

        /// <summary>
        /// Appends the record and links it to related records by index, which assumes everything
        /// stored earlier has a lower index. A begin record creates a transaction; any other record
        /// with a transaction id joins that transaction, or creates it when its begin record was
        /// never loaded. Commit and abort records close their transaction. The record is then
        /// handled for compensation, page splits and per-page chains, and 1 is always returned.
        /// </summary>
        private int addRecordEx(LogRecord record)
        {
            m_records.Add(record);

            //Process transactions
            LogTransaction ltran = null;
            if (record.Operation == LogOperation.LOP_BEGIN_XACT)
            {
                ltran = new LogTransaction(record);
                m_transactions.Add(ltran);
            }
            else if (!record.TransactionID.IsEmpty)
            {
                //if LogRecord does not contain LOP_BEGIN(ABORT,COMMIT)_XACT
                ltran = m_transactions.FindByKey(record.TransactionID);
                if (ltran == null)
                {
                    ltran = new LogTransaction(record);
                    m_transactions.Add(ltran);
                }
            }

            //if it is any transaction-related record
            if (ltran != null)
            {
                if (record.Operation == LogOperation.LOP_COMMIT_XACT ||
                    record.Operation == LogOperation.LOP_ABORT_XACT)
                    ltran.EndTransaction(record);
            }

            //Process Compensation Records:
            //Original record is right before or right after compensation record
            //which has the same transaction id
            if ((record.FlagBits & LogRecordFlags.LOG_COMPENSATION) != 0)
            {
                // The search runs over the records stored after the one at PreviousLSN, up to this
                // record, and pairs the first one with the same transaction id, linking the two
                // both ways. When none matches, nothing is linked.
                LogRecord original = FindRecord(record.PreviousLSN);
                if (original != null)
                {
                    for (long i = original.Index + 1; i < record.Index; i++)
                    {
                        original = m_records[i];
                        if (original.TransactionID == record.TransactionID)
                        {
                            original.SetCompensationRecord(record);
                            record.SetCompensationRecord(original);
                            break;
                        }
                    }
                }
                else
                {
                    Settings.WriteLog(LogSeverityLevel.Information, "Original record not found (COMPENSATION): " + record.CurrentLSN);
                }
            }

            //Process Split pages
            //first record in split chain is "LOP_DELETE_SPLIT" -> mark it from original record
            if (record.Operation == LogOperation.LOP_DELETE_SPLIT)
            {
                // Starting at the first record stored at PreviousLSN, marks as split at most
                // LOP_DELETE_SPLIT_RowCount consecutive records that share that LSN; parts of a
                // split multirow record share one LSN.
                LogRecord original = FindRecord(record.PreviousLSN);
                if (original != null)
                {
                    for (long j = original.Index, i = 0; i < record.LOP_DELETE_SPLIT_RowCount && m_records[j].CurrentLSN == record.PreviousLSN; j++, i++)
                    {
                        m_records[j].MarkAsSplit();
                    }
                }
                else
                {
                    Settings.WriteLog(LogSeverityLevel.Information, "Original record not found (DELETE_SPLIT): " + record.CurrentLSN);
                }
            }

            if (record.IsPageChange)
            {
                if (m_pageStat != null)
                {
                    // Once the page count reaches PageMinSize, the statistics are dropped and
                    // m_pageStat is set to null, so the null check above skips page statistics for
                    // all following records.
                    m_pageStat.FixPageChange(record);
                    //Protect against OutOfMemory errors
                    //Clean Page statictics if there are too many pages
                    if (m_pageStat.Count >= PageMinSize)
                    {
                        m_pageStat.Clear();
                        m_pageStat = null;
                        Settings.WriteLog(LogSeverityLevel.Warning, "Clean page statistics");
                    }
                }

                //do not trace singlepage allocation
                if (record.Operation != LogOperation.LOP_FORMAT_PAGE)
                {
                    //First of all in attempt to avoid unnecessary calls to 
                    //FindRecord function which is expensive consider 
                    //a special typial case of consequental records:
                    if ((record.Index > 0) && (m_records[record.Index - 1].CurrentLSN == record.CurrentLSN))
                    {
                        // The previous record has the same LSN (parts of one multirow record), so
                        // the two are chained directly without a FindRecord lookup.
                        m_records[record.Index - 1].NextPageRecordIndex = record.Index;
                        record.PrevPageRecordIndex = record.Index - 1;
                    }
                    else
                    {
                        //Connect this record with previous record in the same page chain
                        LogLSN prevLsn = record.PreviousPageLSN;
                        // Otherwise the previous change to the same page is looked up by LSN. The
                        // loop then moves to the last stored record sharing that LSN before this
                        // one, so the chain links to the final part of a split record.
                        if (prevLsn != null)
                        {
                            LogRecord prevRecord = FindRecord(prevLsn);
                            if (prevRecord != null)
                            {
                                while ((prevRecord.Index + 1 < record.Index) &&
                                    (prevRecord.CurrentLSN == m_records[prevRecord.Index + 1].CurrentLSN))
                                    prevRecord = m_records[prevRecord.Index + 1];

                                prevRecord.NextPageRecordIndex = record.Index;
                                record.PrevPageRecordIndex = prevRecord.Index;
                            }
                        }
                    }
                }
            }

            return 1;
        }

        /// <summary>
        /// Replays system-table changes over the inclusive index range in ascending order, skipping
        /// records marked as split. Progress is recindex*100/total; with total 200, for example, it
        /// advances one percent every 2 records. Cancelling leaves the changes applied so far in
        /// place.
        /// </summary>
        private void applyDDLForward(long begIndex, long endIndex, ICallbackHandler callback)
        {
            long total = endIndex - begIndex + 1;
            long recindex = 0;
            int callBackPercent = 0;

            for( long i = begIndex; i <= endIndex; i ++ )
            {
                LogRecord r = m_records[ i ];
                if( !r.IsSplit && m_systables.IsSystemChange(r) )
                    m_systables.ApplySystemChangeForward(r);

                if( callback != null )
                {
                    recindex ++;
                    int curPercent = (int)(recindex * 100 / total);
                    if( callBackPercent != curPercent)
                    {
                        callBackPercent = curPercent;
                        callback.ProgressStep(callBackPercent);
                    }
                    
                    if(callback.IsCanceled)
                        return;
                }

            }
        }

        /// <summary>
        /// Mirror of applyDDLForward that walks the range from endIndex down to begIndex and
        /// applies each system change backward, so changes are undone in reverse log order.
        /// </summary>
        private void applyDDLBackward(long begIndex, long endIndex, ICallbackHandler callback)
        {
            long total = endIndex - begIndex + 1;
            long recindex = 0;
            int callBackPercent = 0;

            for( long i = endIndex; i >= begIndex; i -- )
            {
                LogRecord r = m_records[ i ];
                if( !r.IsSplit && m_systables.IsSystemChange(r) )
                    m_systables.ApplySystemChangeBackward(r);

                if( callback != null )
                {
                    recindex ++;
                    int curPercent = (int)(recindex * 100 / total);
                    if( callBackPercent != curPercent)
                    {
                        callBackPercent = curPercent;
                        callback.ProgressStep(callBackPercent);
                    }
                    
                    if(callback.IsCanceled)
                        return;
                }

            }
        }

        /// <summary>
        /// Process log records starting from the specified 
        /// index as needed for Viewer Reports
        /// </summary>
        /// <param name="begIndex"></param>
        private void prepareRecords(long begIndex, ICallbackHandler callback)
        {
            // The total is taken once before the loop. When begIndex equals Count the loop never
            // runs, so the division below is never reached with a zero total.
            long total = m_records.Count - begIndex;
            long recindex = 0;
            int callBackPercent = 0;

            for( long i = begIndex; i < m_records.Count ; i ++ )
            {
                LogRecord r = m_records[ i ];
                r.Initialize();
                if( callback != null )
                {
                    recindex ++;
                    int curPercent = (int)(recindex * 100 / total);
                    if( callBackPercent != curPercent)
                    {
                        callBackPercent = curPercent;
                        callback.ProgressStep(callBackPercent);
                    }
                    
                    if(callback.IsCanceled)
                        return;
                }
            }
        }



        /// <summary>
        /// Asks the record collection whether the record at this index is currently held in memory.
        /// </summary>
        internal bool testRecordInCache(long recordIndex)
        {
            return m_records.testRecordInMemory(recordIndex);
        }

        #region Private functions for record reconstruction

        /// <summary>
        /// Returns the largest Offset + LengthX among columns with a positive offset; other columns
        /// are ignored. Example: columns at 4 (length 4) and 8 (length 8) give 16. An empty array
        /// gives 0.
        /// </summary>
        private int getFixedLength(ColumnInfo[] columns)
        {
            int max = 0;
            foreach (ColumnInfo column in columns)
            {
                if (column.Offset > 0 && column.Offset + column.LengthX > max)
                    max = column.Offset + column.LengthX;
            }
            return max;
        }

        /// <summary>
        /// Positive offsets are treated as fixed columns, negative ones as variable columns, and 0
        /// returns false. A fixed column counts as changed only when an IsOverflow test holds for
        /// its range in either image and some byte covered in both images differs. A variable
        /// column counts as unchanged when both images have status 16, when both null bits are set,
        /// or when the region past the bitmap passes neither IsOverflow test; otherwise it counts
        /// as changed.
        /// </summary>
        private bool testColumnChanged(ColumnInfo column, int desiredNullOffset,
            byte[] dataOld, DataArea[] areasOld, byte[] dataNew, DataArea[] areasNew)
        {
            if (column.Offset > 0)
            {
                if (!new DataArea(column.Offset, column.LengthX).IsOverflow(areasOld) &&
                    !new DataArea(column.Offset, column.LengthX).IsOverflow(areasNew))
                    return false;

                for (int i = 0; i < column.LengthX; i++)
                    if (new DataArea(column.Offset + i, 1).IsCovered(areasOld)
                        && new DataArea(column.Offset + i, 1).IsCovered(areasNew)
                        && dataOld[column.Offset + i] != dataNew[column.Offset + i])
                        return true;

                return false;
            }
            else if (column.Offset < 0)
            {
                //Either location haven't moved
                //Or at least one is overflowed
                if (!new DataArea(desiredNullOffset, ushort.MaxValue).IsOverflow(areasOld) &&
                    !new DataArea(desiredNullOffset, ushort.MaxValue).IsOverflow(areasNew))
                    return false;

                //A Fixed column MAY be a NULL value if it's located in die NULL BITMAP
                //However a fixed column value can be clear even if column value is NULL 
                if (new DataArea(0, 2).IsCovered(areasOld) && new DataArea(0, 2).IsCovered(areasNew))
                {
                    ushort statusOld = DataReader.ReadInt16(dataOld, 0);
                    ushort statusNew = DataReader.ReadInt16(dataNew, 0);
                    if ((statusOld == 16) && (statusNew == 16))
                        return false;
                }

                if (new DataArea(2, 2).IsCovered(areasOld) && new DataArea(2, 2).IsCovered(areasNew))
                {
                    int offsetOld = DataReader.ReadInt16(dataOld, 2);
                    int offsetNew = DataReader.ReadInt16(dataNew, 2);
                    if (new DataArea(offsetOld, 2).IsCovered(areasOld) &&
                        new DataArea(offsetNew, 2).IsCovered(areasNew))
                    {
                        int fixedLength = DataReader.ReadInt16(dataOld, offsetOld);
                        // Bitmap size plus 2 from the fixed length read in the old image; for
                        // fixedLength 10, (10+7)/8 + 2 gives 4.
                        int bitblockOffset = (fixedLength + 7)/8 + 2;
                        if (column.Nullable)
                        {
                            // The bitmap byte comes from column.Id; for Id 9 the index is (8)/8 +
                            // 2 = 3 and the mask is 1 << 0 = 1.
                            int bitblockIndex = (column.Id - 1)/8 + 2;
                            if (new DataArea(offsetOld + bitblockIndex, 1).IsCovered(areasOld) &&
                                new DataArea(offsetNew + bitblockIndex, 1).IsCovered(areasNew))
                            {
                                var bitmask = (byte) (1 << (column.Id - 1)%8);
                                bool isNullOld = ((bitmask & dataOld[offsetOld + bitblockIndex]) != 0);
                                bool isNullNew = ((bitmask & dataNew[offsetNew + bitblockIndex]) != 0);
                                if (isNullOld && isNullNew)
                                    return false;
                            }
                        }

                        if (!new DataArea(offsetOld + bitblockOffset, ushort.MaxValue).IsOverflow(areasOld) &&
                            !new DataArea(offsetNew + bitblockOffset, ushort.MaxValue).IsOverflow(areasNew))
                            return false;
                    }
                }

                return true;
            }

            //Column.Offset == 0
            return false;
        }

        /// <summary>
        /// Decodes one column from a row image, using only bytes covered by areas. It returns
        /// DBNull.Value for a null or absent column and DBUnknown.Value when the needed bytes are
        /// not covered, the offset is 0, or parsing throws. The word at 2 points to a column count
        /// followed by the null bitmap. Fixed columns are read at column.Offset. Variable columns
        /// are found by walking the end-offset array that follows the variable-column count.
        /// </summary>
        private object readColumnValue(ColumnInfo column, byte[] data, params DataArea[] areas)
        {
            try
            {
                if (column.Offset == 0)
                    return DBUnknown.Value;

                if (column.Nullable)
                {
                    if (!new DataArea(2, 2).IsCovered(areas))
                        return DBUnknown.Value;

                    int offset = DataReader.ReadInt16(data, 2);
                    if ( new DataArea(offset, 2).IsCovered(areas) )
                    {
                        ushort colsFGB = DataReader.ReadInt16(data, offset);
                        // A Nullbit beyond the row's stored column count means the column is not
                        // in the row; for example, count 3 and Nullbit 5 gives DBNull.
                        if (column.Nullbit > colsFGB)
                            return DBNull.Value;
                    }
                    // The null bit sits in the bitmap after the 2-byte count; for Nullbit 10 that
                    // is byte offset + 3 with mask 1 << 1 = 2.
                    int index = offset + 2 + (column.Nullbit - 1)/8;
                    if (!new DataArea(index, 1).IsCovered(areas))
                        return DBUnknown.Value;

                    var bitmask = (byte) (1 << (column.Nullbit - 1)%8);
                    if ((bitmask & data[index]) != 0)
                        return DBNull.Value;
                }

                if (column.Offset > 0)
                {
                    if (new DataArea(2, 2).IsCovered(areas))
                    {
                        // Here the word at 2 also bounds the fixed part: a column starting at or
                        // past it is reported as DBNull.
                        ushort colFGB = DataReader.ReadInt16(data, 2);
                        if (column.Offset >= colFGB)
                            return DBNull.Value;
                    }

                    if (!new DataArea(column.Offset, column.LengthX).IsCovered(areas))
                        return DBUnknown.Value;

                    return DataReader.ReadSqlValue(data, column.Offset, column.Bitpos/*bitpos*/,
                                                   column.LengthX,
                                                   column.Xtype, column.Precision,
                                                   column.Scale, column.CollationId);
                }
                else if (column.Offset < 0)
                {
                    if (!new DataArea(0, 4).IsCovered(areas))
                        return DBUnknown.Value;

                    ushort colFstatus = DataReader.ReadInt16(data, 0);
                    if ((colFstatus & 0x0020) == 0) //VARIABLES are HERE flag
                        return DataReader.ReadSqlValue(new byte[0], 0, 0 /*bitpos*/, 0, column.Xtype,
                                                       column.Precision, column.Scale, column.CollationId);

                    // The word at 2 is reused here as the start of the column-count block that
                    // precedes the null bitmap and the variable-column data.
                    int offset0fVDataOffset = DataReader.ReadInt16(data, 2);
                    int dataBlockOffset = offset0fVDataOffset;
                    if (!new DataArea(dataBlockOffset, 2).IsCovered(areas))
                        return DBUnknown.Value;

                    ushort cVars = DataReader.ReadInt16(data, dataBlockOffset);
                    // One bitmap bit per column; for example, cVars 9 gives 2 bytes.
                    int NullBitmapLength = (cVars + 7)/8;
                    int diffMapOffset = dataBlockOffset + 2 + NullBitmapLength;
                    if (!new DataArea(diffMapOffset, 2).IsCovered(areas))
                        return DBUnknown.Value;

                    ushort desiredCVars = DataReader.ReadInt16(data, diffMapOffset);
                    int desiredIndex = -column.Offset;

                    // A column index past the stored variable count is decoded from an empty array
                    // rather than reported as unknown.
                    if (desiredIndex > desiredCVars)
                        return DataReader.ReadSqlValue(new byte[0], 0, 0 /*bitpos*/, 0, column.Xtype, column.Precision,
                                                       column.Scale, column.CollationId);

                    int tgtOffset = diffMapOffset;
                    // iStart begins at the first variable data byte, just past the end-offset
                    // array. Each pass moves iEnd to the previous end and iStart to the next end
                    // with the top bit masked off, so after desiredIndex passes the value spans
                    // iEnd..iStart. Example: for index 2, the value runs from the end of column 1
                    // to the end of column 2.
                    int iStart = diffMapOffset + 2 + desiredCVars*2;
                    int iEnd = iStart;
                    bool complex = false;
                    for (int i = 0; i < desiredIndex; i++)
                    {
                        tgtOffset += 2;
                        iEnd = iStart;
                        if (!new DataArea(tgtOffset, 2).IsCovered(areas))
                            return DBUnknown.Value;

                        iStart = DataReader.ReadInt16(data, tgtOffset) & 0x7FFF;
                        if (i == desiredIndex - 1)
                        {
                            // The top bit of the last end offset read marks the value as complex,
                            // and it is then decoded as a blob.
                            complex = ((DataReader.ReadInt16(data, tgtOffset) & 0x8000) != 0);
                        }
                    }

                    if (!new DataArea(iEnd, iStart - iEnd).IsCovered(areas))
                        return DBUnknown.Value;

                    if (complex)
                        return DataReader.ReadSqlBlob(data, iEnd, iStart - iEnd,
                                                        column.Xtype, column.CollationId);

                    return DataReader.ReadSqlValue(data, iEnd, 0 /*bitpos*/, iStart - iEnd,
                                                   column.Xtype, column.Precision, column.Scale, column.CollationId);

                }
            }
            catch
            {
            }

            // Reached after an exception is caught above, or when no branch returned a value.
            return DBUnknown.Value;
        }

        /// <summary>
        /// Fills OldValue and NewValue of key columns from a key image. Key columns with a nonzero
        /// offset first become DBUnknown. Fixed keys are read at KeyOffset, while i tracks the
        /// furthest end. Then a word-aligned count of variable keys follows, with one end offset
        /// per key and the values packed after them. Variable key j is the column whose KeyOffset
        /// is -(j+1). Any bounds failure returns early, leaving later columns as DBUnknown.
        /// </summary>
        private void readKeyValues(ColumnInfo[] columns, byte[] data)
        {
            foreach (ColumnInfo column in columns)
            {
                if (column.KeyId > 0 && column.Offset != 0)
                {
                    column.OldValue = DBUnknown.Value;
                    column.NewValue = DBUnknown.Value;
                }
            }

            int i = 1;
            foreach (ColumnInfo column in columns)
            {
                if (column.KeyId > 0 && column.KeyOffset > 0)
                {
                    if (column.KeyOffset + column.LengthX > data.Length)
                        return;

                    object val = DataReader.ReadSqlValue(data, column.KeyOffset, column.KeyBitpos /*bitpos*/, column.Length,
                        column.Xtype, column.Precision, column.Scale, column.CollationId);

                    column.OldValue = val;
                    column.NewValue = val;
                    
                    if( i < column.KeyOffset + column.LengthX )
                        i = column.KeyOffset + column.LengthX;
                }
            }

            // For example, fixed keys ending at 7 put the variable-key count at ShiftToWord(7);
            // when no fixed key exists, i stays at 1.
            i = DataReader.ShiftToWord( i );
            if (i + 2 > data.Length)
                return;

            int cKeyCols = DataReader.ReadInt16(data, i);
            i += 2;
            if (cKeyCols <= 0)
                return;

            // Values start after the end-offset array; for example, with i at 8 after the count
            // and cKeyCols 2, the first value starts at 12.
            int iColOffset = i + cKeyCols * 2;
            for (int j = 0; j < cKeyCols; j++)
            {
                foreach (ColumnInfo column in columns)
                {
                    if (column.KeyId > 0 && column.KeyOffset == (-j - 1))
                    {
                        if (i + 2 > data.Length)
                            return;
                        // Each entry is the end of its value, and that end becomes the start of
                        // the next value.
                        int iColEnd = DataReader.ReadInt16(data, i);
                        i += 2;
                        if (iColEnd > data.Length)
                            return;
                        var val = (DataReader.ReadSqlValue(data, iColOffset, 0 /*bitpos*/, iColEnd - iColOffset,
                            column.Xtype, column.Precision, column.Scale, column.CollationId));
                        column.OldValue = val;
                        column.NewValue = val;
                        iColOffset = iColEnd;
                        break;
                    }
                }
            }
        }
        #endregion

        #endregion

    }
}

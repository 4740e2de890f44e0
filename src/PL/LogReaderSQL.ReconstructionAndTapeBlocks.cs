namespace Quest.LogReader.SqlServer.PL
{
    using Quest.DatabaseReader.SqlServer.PL;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Runtime.InteropServices;

    public partial class LogReaderSQL
    {
        /// <summary>
        /// Reconstructs the record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="info">The information.</param>
        /// <param name="callback">The call back.</param>
        public void ReconstructRecord(ref LogRecord record, ref ObjectInfo info, ICallbackHandler callback)
        {
            // A caller may pass a missing or column-less schema. In that case the schema is looked
            // up from the record, and a record without one cannot be rebuilt.
            if (info == null || info.Columns == null)
                info = record.GetObjectInfo(false);

            if (info == null || info.Columns == null)
            {
                record.ReconstructState = ReconstructState.NotReconstruable;
                return;
            }

            try
            {
                Settings.NotifyActivity("Actions", "ReconstructRow");

                if (((record.Operation == LogOperation.LOP_MODIFY_COLUMNS) || (record.Operation == LogOperation.LOP_MODIFY_ROW)))
                {
                    // Neither image was logged, so the row is read from the page as it was at this
                    // LSN. Applying the record in reverse then gives the other image, and the two
                    // are swapped into DataOld and DataNew.
                    if (record.DataOld == null && record.DataNew == null)
                    {
                        //We must get temperroy row
                        TABLE_RowReader rowReader = new TABLE_RowReader(record.CurrentLSN, this, true, callback);
                        PageRow row = rowReader.GetRow(new RECORD_ID(record.PageID, record.SlotID));
                        // Reading the row can reload the record list, so the record is fetched
                        // again by index to keep later changes on the stored instance.
                        record = m_records[record.Index];

                        if (row != null)
                        {
                            TableRow tblRow = new TableRow(row, info.Columns);

                            byte[] newData = tblRow.GetRecordData();

                            byte[] oldData = RecordParser.ApplyChanges(newData, record, true, true);

                            if (oldData != null)
                            {
                                record.DataOld = newData;
                                record.DataNew = oldData;
                            }
                        }
                    }
                    else if (record.DataOld != null)
                    {
                        //Apply changes forward
                        record.DataNew = RecordParser.ApplyChanges(record.DataOld, record, true, true);
                    }
                    else if (record.DataNew != null)
                    {
                        //Apply changes back
                        record.DataOld = RecordParser.ApplyChanges(record.DataNew, record, false, true);
                    }
                }
            }
            finally
            {
                //Parse - fill another fields
                ParseRecordData(ref record, ref info);
                // ParseRecordData runs even when change application throws, so the parsed fields
                // stay consistent. The state is set only when parsing reports success.
                if (info.Reconstructed)
                    record.ReconstructState = ReconstructState.Reconstructed;
            }
        }

        /// <summary>
        /// Reads the BLOB.
        /// </summary>
        /// <param name="lsn">The LSN.</param>
        /// <param name="image">The image.</param>
        /// <param name="callback">The call back.</param>
        /// <returns></returns>
        public object ReadBlob(LogLSN lsn, BlobPointer image, ICallbackHandler callback)
        {
            TEXT_MIX_RowReader rowReader = new TEXT_MIX_RowReader(lsn, this, true, callback);
            return image.ReadByType(rowReader);
        }

        /// <summary>
        /// Writes the BLOB.
        /// </summary>
        /// <param name="lsn">The LSN.</param>
        /// <param name="image">The image.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="callback">The call back.</param>
        /// <returns></returns>
        public bool WriteBlob(LogLSN lsn, BlobPointer image, System.IO.Stream stream, ICallbackHandler callback)
        {
            TEXT_MIX_RowReader rowReader = new TEXT_MIX_RowReader(lsn, this, true, callback);
            return image.Write(rowReader, stream);
        }

        /// <summary>
        /// Reads the size of the BLOB.
        /// </summary>
        /// <param name="lsn">The LSN.</param>
        /// <param name="image">The image.</param>
        /// <param name="callback">The call back.</param>
        /// <returns></returns>
        public long ReadBlobSize(LogLSN lsn, BlobPointer image, ICallbackHandler callback)
        {
            TEXT_MIX_RowReader rowReader = new TEXT_MIX_RowReader(lsn, this, true, callback);
            return image.ReadSize(rowReader);
        }

        /// <summary>
        /// Extracts row data from old row and decomose large object fields to separate pages.
        /// </summary>
        /// <param name="record">Record that contain information that need to be decomposed.</param>
        /// <returns>
        /// Object that represent row data
        /// </returns>
        public BlobNodeRow GetBlobNodeOld(LogRecord record)
        {
            if (record.Context != LogContext.LCX_TEXT_MIX && record.Context != LogContext.LCX_TEXT_TREE)
                return null;

            if (record.Operation != LogOperation.LOP_DELETE_ROWS && record.Operation != LogOperation.LOP_MODIFY_ROW && record.Operation != LogOperation.LOP_MODIFY_COLUMNS)
                return null;

            PageRow row = null;
            // Records marked to be ignored by backup were undone, so their images come from the
            // compensation record with old and new swapped.
            if (((NTFlags)record.FlagBits & NTFlags.BackupIgnoreRecord) != 0) //Skip reconstruction if necessary
            {

                if (record.CompensationRecord == null)
                    return null;
                return GetBlobNodeNew(record.CompensationRecord);
            }

            if (record.Operation == LogOperation.LOP_DELETE_ROWS)
            {
                //Get row from Data[0]
                DataArea elem = record.LOP_MODIFY_GetElementArea(0);
                row = new PageRow(record.Data, elem.Offset, elem.Length);
            }
            else
            {
                //We must get temperroy row
                TEXT_MIX_RowReader rowReader = new TEXT_MIX_RowReader(record.CurrentLSN, this, false, null);
                row = rowReader.GetRow(new RECORD_ID(record.PageID, record.SlotID));
            }

            if (row == null)
                return null;

            BlobNodeRow blobRow = new BlobNodeRow(row);

            return blobRow;
        }

        /// <summary>
        /// Extracts row data from new row and decomose large object fields to separate pages.
        /// </summary>
        /// <param name="record">Record.</param>
        /// <returns>
        /// Object that represent row data
        /// </returns>
        public BlobNodeRow GetBlobNodeNew(LogRecord record)
        {
            if (record.Context != LogContext.LCX_TEXT_MIX && record.Context != LogContext.LCX_TEXT_TREE)
                return null;

            if (record.Operation != LogOperation.LOP_INSERT_ROWS && record.Operation != LogOperation.LOP_MODIFY_ROW && record.Operation != LogOperation.LOP_MODIFY_COLUMNS)
                return null;

            PageRow row = null;
            if (((NTFlags)record.FlagBits & NTFlags.BackupIgnoreRecord) != 0) //Skip reconstruction if necessary
            {

                if (record.CompensationRecord == null)
                    return null;
                return GetBlobNodeOld(record.CompensationRecord);
            }

            if (record.Operation == LogOperation.LOP_INSERT_ROWS)
            {
                //Get row from Data[0]
                DataArea elem = record.LOP_MODIFY_GetElementArea(0);
                row = new PageRow(record.Data, elem.Offset, elem.Length);
            }
            else
            {
                //We must get temperroy row
                TEXT_MIX_RowReader rowReader = new TEXT_MIX_RowReader(record.CurrentLSN, this, false, null);
                row = rowReader.GetRow(new RECORD_ID(record.PageID, record.SlotID));
                if (row != null)
                { //we must apply changes
                    byte[] origData = row.GetRecordData();
                    byte[] newData = RecordParser.ApplyChanges(origData, record, true, true);
                    if (newData != null) //fake row :)
                    {
                        // Offset 2 holds the row length field. It is rewritten so a PageRow built
                        // over the changed bytes sees the new size.
                        DataReader.WriteInt16(newData, 2, (UInt16)newData.Length); //Slot size 
                        row = new PageRow(newData, 0, newData.Length);
                    }
                    else row = null;
                }
            }

            if (row == null)
                return null;

            BlobNodeRow blobRow = new BlobNodeRow(row);

            return blobRow;
        }

        /// <summary>
        /// Restores the table.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="fullSchema">if set to <c>true</c> [full schema].</param>
        /// <param name="callback">The call back.</param>
        /// <returns></returns>
        public IDataReader RestoreTable(LogRecord record, bool fullSchema, ICallbackHandler callback)
        {
            LogLSN LSN = record.CurrentLSN;
            Dictionary<PAGE_ID, Page> pages = new Dictionary<PAGE_ID, Page>(); //Container for virtual pages


            // The scan walks backwards from the drop record, only through the same transaction,
            // until it reaches BEGIN_XACT or a data-row change of the dropped object. LSN ends at
            // the earliest point before the table was removed.
            for (long i = record.Index - 1; i >= 0; --i)
            {
                LogRecord rec = m_records[i]; //record

                bool cont = true;
                if (rec.TransactionID == record.TransactionID) //Performance optimization
                {
                    switch (rec.Operation)
                    {
                        case LogOperation.LOP_FORMAT_PAGE:
                        case LogOperation.LOP_INSERT_ROWS:
                        case LogOperation.LOP_DELETE_ROWS:
                        case LogOperation.LOP_MODIFY_ROW:
                        case LogOperation.LOP_MODIFY_HEADER:
                        case LogOperation.LOP_MODIFY_COLUMNS:
                        case LogOperation.LOP_SET_BITS:
                        case LogOperation.LOP_DELETE_SPLIT:
                        case LogOperation.LOP_UNDO_DELETE_SPLIT:
                        case LogOperation.LOP_EXPUNGE_ROWS:
                            {

                                #region Remove Table

                                // LCX_HEAP, LCX_CLUSTERED - PlaceHolder check fo it
                                if (rec.Context == LogContext.LCX_HEAP ||
                                    rec.Context == LogContext.LCX_CLUSTERED ||
                                    rec.Context == LogContext.LCX_CLUSTERED_BULK ||
                                    rec.Context == LogContext.LCX_MARK_AS_GHOST)
                                    if (rec.ObjectID == record.DDLInfo.OldObjectInfo.ID)
                                    {
                                        // A data change to the dropped object in the heap or
                                        // clustered context means its rows still existed there, so
                                        // the scan stops.
                                        cont = false;
                                        break;
                                    }

                                #endregion

                                #region Restore PFS

                                if (rec.Context == LogContext.LCX_PFS && rec.ObjectID == record.DDLInfo.OldObjectInfo.ID)
                                {
                                    LSN = rec.CurrentLSN;
                                    Page page;
                                    if (!pages.TryGetValue(rec.PageID, out page)) //Create if required
                                        pages[(page = new VirtualPage(rec.PageID, PageType.PFS_PAGE)).Header.PageID] = page;

                                    ((VirtualPage)page).ApplyChangesBackward(rec);
                                    break;
                                }

                                #endregion

                                #region Restore IAM

                                bool restoreState;
                                if (rec.Context == LogContext.LCX_IAM && rec.ObjectID == record.DDLInfo.OldObjectInfo.ID)
                                {
                                    LSN = rec.CurrentLSN;
                                    // On newer servers, IAM changes of blob allocation units are
                                    // excluded, because only heap or clustered index allocation
                                    // (index id 0 or 1) is needed to find the data pages.
                                    if (m_serverVersion <= 8)
                                        restoreState = rec.IndexID <= 1;
                                    else
                                        restoreState = (rec.IndexID <= 1) && !m_systables.IsBlob(rec.CurrentLSN, rec.AllocUnitID); //Blob and heap fix

                                    if (!restoreState)
                                        break;
                                    Page page;
                                    if (!pages.TryGetValue(rec.PageID, out page)) //Create if required
                                    {
                                        page = new VirtualPage(rec.PageID, PageType.IAM_PAGE);
                                        // IAM pages are met newest-first. A new one is linked as
                                        // the previous page of the current chain head: offset 8 of
                                        // the old head gets the new page id, and offset 16 of the
                                        // new page gets the old head id.
                                        foreach (Page pg in pages.Values) // link to the IAM page already added that has no previous page
                                            if (pg.Header.Type == PageType.IAM_PAGE)
                                            {
                                                PAGE_ID pi = pg.Header.PrevPageID;
                                                if (pi.IsEmpty)
                                                {
                                                    Quest.DatabaseReader.SqlServer.PL.DataReader.WriteStruct(((VirtualPage)pg).HeaderData, 8, page.Header.PageID);
                                                    Quest.DatabaseReader.SqlServer.PL.DataReader.WriteStruct(((VirtualPage)page).HeaderData, 16, pg.Header.PageID);
                                                    break;
                                                }
                                            }
                                        pages[page.Header.PageID] = page;
                                    }

                                    ((VirtualPage)page).ApplyChangesBackward(rec);

                                    if (rec.Operation == LogOperation.LOP_SET_BITS)
                                    {
                                        ExtentPageHeaderRow ep = new ExtentPageHeaderRow(page.GetRow(0));
                                        // A set-bits change on an IAM page whose extent start page
                                        // is empty is paired with the following PFS change to work
                                        // out the start page.
                                        if (!ep.StartPage.IsEmpty) //When startPage is empty our SetBits commands affect only CI data rows
                                            break;


                                        //Try to get next LOP_MODIFY_ROW, with Context LCX_PFS and same table
                                        LogRecord pf = m_records[rec.Index + 1];

                                        if (pf.Operation != LogOperation.LOP_MODIFY_ROW ||
                                            pf.Context != LogContext.LCX_PFS ||
                                            pf.ObjectID != record.DDLInfo.OldObjectInfo.ID)
                                            break;


                                        int fpage = pf.PageID.PageNo; //Get First page affected
                                        if (fpage == 1)
                                            fpage = 0;

                                        // The PFS change offset minus 4 gives a page distance from
                                        // the first affected page, and each bit step back from bit
                                        // 32 moves 8 pages. For example, page 1 (taken as 0),
                                        // offset 12 and first bit 33 give 0 + 8 - 8 = 0.
                                        int shift = pf.LOP_MODIFY_ROW_Offset - 4;

                                        int start = fpage + shift;

                                        int offset = (start) - ((rec.LOP_SET_BITS_FirstBit - 32) * 8); // PAGE 

                                        //Write first Page to PFS_GAM
                                        Quest.DatabaseReader.SqlServer.PL.DataReader.WriteStruct(ep.Data, ep.Offset + 40, new PAGE_ID(offset, pf.PageID.FileID));
                                        break;
                                    }
                                    break;
                                }

                                #endregion


                                LSN = rec.CurrentLSN;
                                break;

                            }
                        case LogOperation.LOP_BEGIN_XACT:
                            LSN = rec.CurrentLSN;
                            cont = false;
                            break;
                        default:
                            LSN = rec.CurrentLSN;
                            break;
                    }
                }

                if (!cont)
                    break;
            }

            //Initialize all readers
            Quest.DatabaseReader.SqlServer.PL.SystemTables systemState = m_systables.ExtractState(LSN);
            IPageReader temReader = new RESTORE_PageReader(this, LSN, pages, callback);

            Table table = TableReader.CreateTable(systemState, record.DDLInfo.OldObjectInfo.ID, fullSchema);
            if (table == null)
                throw new Exception(Settings.GetString("Error_CannotRecoverTable"));

            TEXT_MIX_RowReader blobReader = new TEXT_MIX_RowReader(LSN, this, true, callback);
            IDataReader reader = new TableDataReaderEx(systemState, table, temReader, blobReader, callback);

            return reader;
        }

        /// <summary>
        /// Reads the type of the block.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        private uint readBlockType(Stream stream)
        {
            //Read block type
            byte[] b = new byte[4];
            // The bytes read are not checked, so at end of stream the type is read from a
            // zero-filled buffer.
            stream.Read(b, 0, 4);
            return DataReader.ReadInt32(b, 0);
        }

        /// <summary>
        /// Reads the string.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="addr">The address.</param>
        /// <param name="strType">Type of the string.</param>
        /// <returns></returns>
        private string readString(byte[] data, MTF_TAPE_ADDRESS addr, byte strType)
        {
            switch (strType)
            {
                //Single Byte Ascii
                case 0x01:
                    return System.Text.Encoding.ASCII.GetString(data, addr.Offset, addr.Size);

                //Unicode
                case 0x02:
                    return System.Text.Encoding.Unicode.GetString(data, addr.Offset, addr.Size);
            }

            // Only string types 1 (ASCII) and 2 (UTF-16) are decoded; any other type gives an
            // empty name.
            return string.Empty;
        }

        /// <summary>
        /// Skips the block.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="blkType">Type of the BLK.</param>
        private void skipBlock(Stream stream, uint blkType)
        {
            // The block type was already consumed, so the block starts 4 bytes back. All header
            // offsets are relative to that start.
            long off = stream.Position - 4;

            //Jump to firstEvent offset 
            MTF_DB_HDR blkHeader = (MTF_DB_HDR)DataReader.ReadStruct(stream, typeof(MTF_DB_HDR));
            // When the header's first-event offset is smaller than the header itself, the offset
            // cannot be trusted. Only an SFMB block with a known soft filemark size can still be
            // skipped, by using that size instead.
            if (blkHeader.OffsetToFirstEvent < Marshal.SizeOf(typeof(MTF_DB_HDR))) //SQL backup or data provessed by DoubleTake
            {
                // SFMB_Size is set by readTAPE as 512 times the soft filemark block count, so it
                // stays 0 until a TAPE block has been read.
                if (blkType == 0x424D4653 && MediaInfo.SFMB_Size > 0) //SQL backup, SFMB block offset compansation
                    off = DataReader.ShiftToWord(off + MediaInfo.SFMB_Size);
                else
                    throw new Exception(Settings.GetString("Error_UnknownBackupStructure"));
            }
            else
                off = DataReader.ShiftToWord(off + blkHeader.OffsetToFirstEvent);
            stream.Seek(off, SeekOrigin.Begin);

            //Skip events
            while (stream.Position < stream.Length)
            {

                //Skip all unknown blocks - We need jump to Status Block
                long start = stream.Position;

                uint t = readBlockType(stream);
                // The known descriptor block types end the skip: the stream is moved back 4 bytes
                // so the caller reads the block type again.
                switch (t)
                {
                    case 0x4144534D: //MSDA
                    case 0x424C4F56: //VOLB
                    case 0x424D4653: //SFMB
                    case 0x45504154: //TAPE
                    case 0x4943534D: //MSCI
                    case 0x4C54534D: //MSTL
                    case 0x4D544F45: //EOTM
                    case 0x534C534D: //MSLS
                    case 0x54455345: //ESET
                    case 0x54455353: //SSET


                        //Get next stream return back
                        stream.Seek(-4, SeekOrigin.Current);
                        return;


                    case 0x44415053: //SPAD - Pad stream

                        skipStream(stream, t);
                        return;

                    case 0x4D555343: //CSUM - Checksum stream

                        skipStream(stream, t);
                        break;
                    default: //Skip as stream

                        skipStream(stream, t);
                        break;
                }

                long end = stream.Position;

                // A stream header that does not move the position forward would otherwise loop
                // forever.
                if (start >= end) //Force exit on wrong offset
                    return;
            }
        }

        /// <summary>
        /// Skips the stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="stmType">Type of the STM.</param>
        private void skipStream(Stream stream, uint stmType)
        {
            long off = stream.Position - 4;
            MTF_STREAM_HDR strHeader = (MTF_STREAM_HDR)DataReader.ReadStruct(stream, typeof(MTF_STREAM_HDR));

            // Stream data follows the header and is padded to an alignment boundary, so the next
            // stream begins at the rounded-up end.
            off = DataReader.ShiftToWord(stream.Position + strHeader.Length);

            stream.Seek(off, SeekOrigin.Begin);
        }

        /// <summary>
        /// Reads the TAPE block.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="blkType">Type of the BLK.</param>
        private void readTAPE(Stream stream, uint blkType)
        {
            long off = stream.Position - 4;

            //Jump to firstEvent offset 
            MTF_TAPE_DBLK blkHeader = (MTF_TAPE_DBLK)DataReader.ReadStruct(stream, typeof(MTF_TAPE_DBLK));

            MediaInfo.SFMB_Size = 512 * blkHeader.SoftFilemarkBlockSize;
            MediaInfo.Format_Size = blkHeader.FormatLogicalBlockSize;

            off = DataReader.ShiftToWord(off + blkHeader.Header.OffsetToFirstEvent);
            stream.Seek(off, SeekOrigin.Begin);

            //Check RAIDSTRIPE
            if ((blkHeader.Attributes & 0x4) != 0)
            {
                uint t = readBlockType(stream);
                if (t == 0x44494152) //RAID
                {
                    readRAID(stream, t);
                    return;
                }
                else //Return back
                    stream.Seek(off, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Reads the RAID.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="stmType">Type of the STM.</param>
        private void readRAID(Stream stream, uint stmType)
        {
            MTF_STREAM_HDR strHeader = (MTF_STREAM_HDR)DataReader.ReadStruct(stream, typeof(MTF_STREAM_HDR));

            //Get to end of Stream
            long off = DataReader.ShiftToWord(stream.Position + strHeader.Length);

            //Jump
            stream.Seek(off, SeekOrigin.Begin);
        }

        /// <summary>
        /// Reads the MSCI.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="blkType">Type of the BLK.</param>
        private void readMSCI(Stream stream, uint blkType)
        {
            long off = stream.Position - 4;
            MTF_MSCI_DBLK blkHeader = (MTF_MSCI_DBLK)DataReader.ReadStruct(stream, typeof(MTF_MSCI_DBLK));

            off = DataReader.ShiftToWord(off + blkHeader.Header.OffsetToFirstEvent);
            stream.Seek(off, SeekOrigin.Begin);

            uint type = readBlockType(stream);

            if (type == 0x4943514D) // MQCI - stream
            {
                MTF_STREAM_HDR strHeader = (MTF_STREAM_HDR)DataReader.ReadStruct(stream, typeof(MTF_STREAM_HDR));

                //Get to end of Stream
                off = DataReader.ShiftToWord(stream.Position + strHeader.Length);

                // Each embedded record begins with an SQL_HEADER whose Size counts the header
                // itself, so the loop advances by Size and ends when the whole MQCI stream length
                // has been walked.
                for (ulong i = 0; i < strHeader.Length;)
                {
                    SQL_HEADER mm = (SQL_HEADER)DataReader.ReadStruct(stream, typeof(SQL_HEADER));
                    ulong recSize = (ulong)mm.Size;
                    ulong hdrSize = (ulong)Marshal.SizeOf(mm);
                    // A record is rejected when its size is smaller than its header, too large for
                    // an int allocation, longer than what is left of the stream, or longer than
                    // the bytes remaining in the file. Without this, a corrupt size could allocate
                    // a huge buffer or loop forever.
                    if (recSize < hdrSize || recSize > int.MaxValue || recSize > strHeader.Length - i ||
                        recSize - hdrSize > (ulong)Math.Max(0L, stream.Length - stream.Position))
                        throw new Exception(Settings.GetString("Error_UnknownBackupStructure"));
                    byte[] b = new byte[(long)mm.Size];
                    // The payload is read into the buffer after the header area, so offsets inside
                    // the record, such as string addresses, stay relative to the record start. The
                    // header bytes themselves are left as zero in the buffer.
                    stream.Read(b, Marshal.SizeOf(mm), (int)mm.Size - Marshal.SizeOf(mm));

                    switch (mm.Type)
                    {
                        case 0x4E494353: //SCIN
                            if (m_dbInfo != null)
                            {
                                SQL_CONFIG_INFO config = (SQL_CONFIG_INFO)DataReader.ReadStruct(b, Marshal.SizeOf(mm), typeof(SQL_CONFIG_INFO));
                                // An empty family id means no backup has been accepted yet, so the
                                // first backup sets no constraint here and later ones must match
                                // it.
                                if (m_dbInfo.DatabaseFamilyID != Guid.Empty)
                                    if (m_dbInfo.DatabaseFamilyID != config.DatabaseFamilyID.Value)
                                        throw new Exception(Settings.GetString("Error_BackupDiffDb1"));


                                // All media must come from the same major server version, because
                                // record parsing elsewhere branches on m_serverVersion.
                                if (config.ServerVersion.Major != m_serverVersion)
                                    throw new Exception(Settings.GetString("Error_MixedServerVersions"));

                                m_logAreas.Add(new LogArea(new LogLSN(config.FirstLsn), new LogLSN(config.LastLsn), (stream is IFileStream) ? (stream as IFileStream).FileName : string.Empty));
                            }
                            break;
                        case 0x4E494653: //SFIN (Every file tag)

                            SQL_FILE_INFO flinfo = (SQL_FILE_INFO)DataReader.ReadStruct(b, Marshal.SizeOf(mm), typeof(SQL_FILE_INFO));
                            // Only entries with file type 2 are treated as log files here; data
                            // file entries are read and then ignored.
                            if (flinfo.FileType == 2)  //log
                            {
                                LogFileInfo info = new LogFileInfo();
                                info.FileId = flinfo.FileNumber;
                                info.Name = readString(b, flinfo.LogicalName, blkHeader.Header.StringType);
                                info.FileName = readString(b, flinfo.PhysicalName, blkHeader.Header.StringType);
                                if ((flinfo.Flags & 0x8) != 0)
                                    info.Growth = flinfo.GrowthIncrement.ToString() + " %";
                                else
                                    info.Growth = (flinfo.GrowthIncrement / 1024).ToString() + " KB";
                                info.MaxSize = (flinfo.MaximumSize / 1024).ToString() + " KB";
                                info.Size = flinfo.FileSize;

                                //Add Info - synchronization is not requered, but good practice
                                lock (m_logfiles)
                                {
                                    //Check if file already added
                                    bool found = false;
                                    // The same log file id can be reported by several backup sets,
                                    // and only the first report is kept, so the list holds each
                                    // file id at most once.
                                    foreach (LogFileInfo f in m_logfiles)
                                        if (f.FileId == info.FileId)
                                        {
                                            found = true;
                                            break;
                                        }

                                    //Add if required
                                    if (!found)
                                        m_logfiles.Add(info);
                                }
                            }
                            break;
                    }
                    i += mm.Size;
                }

                stream.Seek(off, SeekOrigin.Begin);
            }
            else
                skipStream(stream, type);
        }

        /// <summary>
        /// Reads the MSTL info.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="blkType">Type of the BLK.</param>
        /// <param name="calcStat">if set to <c>true</c> [calc stat].</param>
        private void readMSTL_Info(Stream stream, uint blkType, bool calcStat)
        {
            long off = stream.Position - 4; //SFB block place
            MTF_MSTL_DBLK blkHeader = (MTF_MSTL_DBLK)DataReader.ReadStruct(stream, typeof(MTF_MSTL_DBLK));

            //Where ar can find media file with id FileNumber
            LogFileInfo fileInfo = null;
            lock (m_logfiles)
                foreach (LogFileInfo f in m_logfiles)
                    if (f.FileId == blkHeader.FileNumber)
                    {
                        fileInfo = f;
                        break;
                    }
            // A log block whose file id was never announced by an SFIN entry cannot be attached to
            // a LogFileInfo. The stream is put back just after the block type so skipBlock can
            // compute the block start again.
            if (fileInfo == null)
            { //we didn't catch the header, or something else, just skip file
                stream.Seek(off + 4, SeekOrigin.Begin);
                skipBlock(stream, blkType);
                return;
            }

            //Jump to offset
            stream.Seek(off + blkHeader.LogHeader.Offset, SeekOrigin.Begin);

            MSTL_LOG_HEADER_80 fileHeader = (MSTL_LOG_HEADER_80)DataReader.ReadStruct(stream, typeof(MSTL_LOG_HEADER_80));

            LogDetailInfo detailInfo = null;
            LogLoadInfo loadInfo = null;

            lock (m_logfiles) //This save is not required but good
            {
                //Add info section
                detailInfo = fileInfo.AddDetail(fileHeader.StartOffset, (int)fileHeader.SequenceNumber);
                //Fill order information
                detailInfo.Offset = fileHeader.StartOffset; 
                detailInfo.Parity = fileHeader.Parity;
                detailInfo.SeqNo = (int)fileHeader.SequenceNumber;
                detailInfo.Size = fileHeader.FileSize;
                detailInfo.CreateLsn = new LogLSN(fileHeader.CreationLsn).ToString(); //Convert to String - but should be in previous format!!

                if (stream is Quest.DatabaseReader.SqlServer.PL.IRaidStream) //RAIDSTREAM
                {
                    //Check existed loaders for reusing them
                    foreach (LogLoadInfo l in m_openLoaders)
                    {
                        // A striped backup delivers one log file across several media. Loaders are
                        // reused per detail and recordset so all stripes write into one RaidStream
                        // instead of opening a new one each time.
                        if (l.Detail == detailInfo && l.MediaId == (stream as Quest.DatabaseReader.SqlServer.PL.IRaidStream).RecordsetID)
                        {
                            loadInfo = l;
                            break;
                        }
                    }

                    if (loadInfo == null)  //if not found have to create it
                    {
                        //Create SlsReader
                        RaidStream ss = new RaidStream(blkHeader.IO_Size, (stream as Quest.DatabaseReader.SqlServer.PL.IRaidStream).RecordsetID);
                        ss.Open();
                        loadInfo = new LogLoadInfo(LogLoadInfo.LogLoadType.SlsBackup, detailInfo);
                        loadInfo.MediaId = ss.RecordsetID;
                        loadInfo.Stream = ss;
                        m_openLoaders.Add(loadInfo); //Save info
                    }

                }
                else //Standart reader
                {
                    //Create file
                    loadInfo = new LogLoadInfo(LogLoadInfo.LogLoadType.NativeBackup, detailInfo);
                    // For native backups the loader keeps the block start offset and shares the
                    // caller's stream, so this stream must stay open while the loader is in use.
                    loadInfo.Offset = off; //That's should be fine
                    loadInfo.Stream = stream;
                    m_openLoaders.Add(loadInfo); //Save info
                }
            }


            //jump to first event
            off = DataReader.ShiftToWord(off + blkHeader.Header.OffsetToFirstEvent);
            stream.Seek(off, SeekOrigin.Begin);


            //Skip events
            while (stream.Position < stream.Length)
            {
                //Skip all unknown blocks
                uint t = readBlockType(stream);

                switch (t)
                {
                    case 0x4C54514D: //MQTL

                        readMQTL_Info(stream, t, detailInfo, loadInfo, calcStat);
                        break;
                    case 0x44415053: //SPAD - Pad stream

                        skipStream(stream, t);
                        return;

                    case 0x4D555343: //CSUM - Checksum stream
                        skipStream(stream, t);
                        break;
                    default: //Skip as stream

                        skipStream(stream, t);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the MQTL info.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="stmType">Type of the STM.</param>
        /// <param name="info">The information.</param>
        /// <param name="loadInfo">The load information.</param>
        /// <param name="calcStat">if set to <c>true</c> [calc stat].</param>
        private void readMQTL_Info(Stream stream, uint stmType, LogDetailInfo info, LogLoadInfo loadInfo, bool calcStat)
        {
            long off = stream.Position - 4;
            MTF_STREAM_HDR strHeader = (MTF_STREAM_HDR)DataReader.ReadStruct(stream, typeof(MTF_STREAM_HDR));

            //Get to end of Stream
            off = DataReader.ShiftToWord(stream.Position + strHeader.Length);

            //This attribute don't matter for us 
            stream.Seek(2, SeekOrigin.Current);


            if (stream is Quest.DatabaseReader.SqlServer.PL.SlsStream.SlsMediaStream) //fill media
            {
                RaidStream dest = (RaidStream)loadInfo.Stream;
                Quest.DatabaseReader.SqlServer.PL.SlsStream.SlsMediaStream src = (stream as Quest.DatabaseReader.SqlServer.PL.SlsStream.SlsMediaStream);
                // The 2 bytes of stream attributes skipped above are not part of the payload, so
                // they are removed from the copy length.
                long flen = (long)strHeader.Length - 2;
                dest.Write(src.ActiveMedia, src.FileStream, stream.Position, flen);
            }
            else
            {
                readMQTL_InfoBlock(stream, (long)strHeader.Length - 2, info, loadInfo, calcStat);
            }


            //Jump to the end
            stream.Seek(off, SeekOrigin.Begin);
        }

        /// <summary>
        /// Reads the MQTL info block.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="length">The length.</param>
        /// <param name="info">The information.</param>
        /// <param name="loadInfo">The load information.</param>
        /// <param name="calcStat">if set to <c>true</c> [calc stat].</param>
        private void readMQTL_InfoBlock(Stream stream, long length, LogDetailInfo info, LogLoadInfo loadInfo, bool calcStat)
        {
            long mstart = 0; //addtional stop for while file blocks
            bool bstart = true;
            // A negative result from readBlockInfo is a skip of that many bytes. It is tolerated
            // only before the first real block; once data has been seen, a negative result ends
            // the scan.
            while (mstart < length)
            {
                //176 - 68 start of block file data (64kb)
                //4 + 4 bytes of marker - - if (sfmb > 0 && offset16kb == 0)
                int i = readBlockInfo(stream, info, loadInfo, calcStat);
                if (i < 0)
                {
                    if (!bstart)
                        return;
                    mstart -= i;
                }
                else
                {
                    // Without calcStat only the first block is examined, so the data is only
                    // sampled rather than walked in full.
                    if (i > 0 && calcStat)
                    {
                        mstart += i;
                        bstart = false;
                    }
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the MSTL data.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="blkType">Type of the BLK.</param>
        private void readMSTL_Data(Stream stream, uint blkType)
        {
            long off = stream.Position - 4;
            MTF_MSTL_DBLK blkHeader = (MTF_MSTL_DBLK)DataReader.ReadStruct(stream, typeof(MTF_MSTL_DBLK));

            //Jump to offset
            stream.Seek(off + blkHeader.LogHeader.Offset, SeekOrigin.Begin);

            MSTL_LOG_HEADER_80 fileHeader = (MSTL_LOG_HEADER_80)DataReader.ReadStruct(stream, typeof(MSTL_LOG_HEADER_80));


            //jump to first event
            off = DataReader.ShiftToWord(off + blkHeader.Header.OffsetToFirstEvent);
            stream.Seek(off, SeekOrigin.Begin);


            //Skip events
            while (stream.Position < stream.Length)
            {
                //Skip all unknown blocks
                uint t = readBlockType(stream);

                switch (t)
                {
                    case 0x4C54514D: //MQTL
                        readMQTL_Data(stream, t, fileHeader);
                        break;
                    case 0x44415053: //SPAD - Pad stream
                        skipStream(stream, t);
                        return;


                    case 0x4D555343: //CSUM - Checksum stream
                        skipStream(stream, t);
                        break;
                    default: //Skip as stream
                        skipStream(stream, t);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the MQTL data.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="stmType">Type of the STM.</param>
        /// <param name="fhead">The fhead.</param>
        private void readMQTL_Data(Stream stream, uint stmType, MSTL_LOG_HEADER_80 fhead)
        {
            long off = stream.Position - 4;
            MTF_STREAM_HDR strHeader = (MTF_STREAM_HDR)DataReader.ReadStruct(stream, typeof(MTF_STREAM_HDR));

            //Get to end of Stream
            off = DataReader.ShiftToWord(stream.Position + strHeader.Length);

            //This attribute don't matter for us 
            stream.Seek(2, SeekOrigin.Current);

            readMQTL_DataBlock(stream, (long)strHeader.Length - 2, fhead.Parity, (int)fhead.SequenceNumber);
            //Jump to the end
            stream.Seek(off, SeekOrigin.Begin);
        }
    }
}

/*
 * Rebuilds a row or a whole page as it stood at a given log position. It walks the in-memory log
 * records of one page, using each record's links to the previous and next records on the same
 * page. The table reader searches backward for a full row image and then replays the partial
 * modifications it passed. The text reader tries backward, then forward, and can then fall back to
 * the page restorer. The page restorer starts from a format record or a database page image and
 * moves it forward or backward to the target LSN. The walks check the callback and give up with
 * null once it reports cancellation.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL;
using Quest.Windows.Utils.Logger;

namespace Quest.LogReader.SqlServer.PL
{
    public partial class LogReaderSQL
    {
        private partial class TABLE_RowReader : IRowReader
        {
			/// <summary>
			/// Walks the page's chain backward until a record holds a complete image of the slot:
			/// an insert, a modify carrying full data, or a format page. It then replays, oldest
			/// first, the modifications it had to skip. It returns null on a delete of the slot, on
			/// a missing compensation record, at the end of the chain, or on cancellation. The
			/// tracked slot is adjusted as inserts and expunges that shifted rows are passed.
			/// </summary>
			private PageRow findBackward(long startIndex, RECORD_ID recordId)
			{
				// The start record itself is not used: if it is on this page's chain the walk
				// follows its previous-page link, otherwise it steps to the preceding record in
				// log order.
				LogRecord record = m_reader.m_records[startIndex];

				// skip to previous data modification record or page change operation that affected this page:
				if (record.IsPageChange && record.PageID == recordId.PageID)
				{
					if (record.PrevPageRecordIndex < 0) return null;

					record = m_reader.Records[record.PrevPageRecordIndex];
				}
				else
				{
					if (record.Index <= 0) return null;

					record = m_reader.Records[record.Index - 1];
				}

				PageRow row = null;
				// Modify records passed before a full image is found, collected newest first.
				List<long> fwdList = new List<long>();

				while (true)
				{
					if (m_callback != null && m_callback.IsCanceled) break;

					// Until the walk lands on this page's chain it steps back one record at a
					// time; after that it follows PrevPageRecordIndex links.
					if (!record.IsPageChange || record.PageID != recordId.PageID)
					{
						if (record.Index - 1 < 0) return null;

						record = m_reader.Records[record.Index - 1];
						continue;
					}

					switch (record.Operation)
					{
						// An insert into the tracked slot carries the whole row. An earlier
						// clustered insert at a lower slot pushed the row up by one. For example,
						// tracking slot 5 past an insert at slot 2 means looking for slot 4 from
						// then on.
						case LogOperation.LOP_INSERT_ROWS:
							if (record.SlotID == recordId.SlotID)
							{
								// With BITMAP_CHANGE set the image is taken from the compensation
								// record; without one the row cannot be rebuilt.
								if ((record.FlagBits & LogRecord.E_LOG_FLAGS.BITMAP_CHANGE) != 0)
								{
									// try fetch uncommitted transaction:
									if (record.CompensationRecord != null)
									{
										record = record.CompensationRecord;
									}
									else
									{
										return null;
									}
								}

								DataArea area = record.LOP_MODIFY_GetElementArea(0);
								row = new PageRow(record.Data, area.Offset, area.Length);
							}
							else if (record.Context == LogContext.LCX_CLUSTERED && record.SlotID < recordId.SlotID)
							{
								// compensate shifted id:
								recordId.SlotID -= 1;
							}
							break;

						// Meeting the slot's delete before any insert means the slot held no row
						// at the start position.
						case LogOperation.LOP_DELETE_ROWS:
							if (record.SlotID == recordId.SlotID)
							{
								// data was deleted at this operation:
								return null;
							}
							break;

						// An expunge at or below the tracked slot moved the row down by one.
						// Tracking slot 3 past an expunge at slot 2 means looking for slot 4.
						case LogOperation.LOP_EXPUNGE_ROWS:
							if (record.SlotID <= recordId.SlotID)
							{
								// compensate shifted id:
								recordId.SlotID += 1;
							}
							break;

						// A modify restores the row only if it carries the full new image (redo)
						// or its compensation carries the old one (undo). Otherwise it is queued
						// in fwdList so that its change can be applied to an older image found
						// further back.
						case LogOperation.LOP_MODIFY_ROW:
						case LogOperation.LOP_MODIFY_COLUMNS:
						case LogOperation.LOP_ROOT_CHANGE:
							if (record.SlotID == recordId.SlotID)
							{
								LogRecord useRecord;
								bool isRedo;
								if ((record.FlagBits & LogRecord.E_LOG_FLAGS.BITMAP_CHANGE) == 0)
								{
									useRecord = record;
									isRedo = true;
								}
								else
								{
									useRecord = record.CompensationRecord;
									isRedo = false;
								}

								if (useRecord != null)
								{
									Byte[] data = isRedo ? useRecord.DataNew : useRecord.DataOld;
									if (data != null)
									{
										row = new PageRow(data, 0, data.Length);
										break;
									}
								}

								fwdList.Add(record.Index);
							}
							break;

						// A format record holds the page image, so the slot's row is read straight
						// from it.
						case LogOperation.LOP_FORMAT_PAGE:
							Page page = record.LOP_FORMAT_PAGE_GetPage();
							if (page == null) return null;
							row = page.GetRow((int)recordId.SlotID);
							break;
					}

					if (row != null) break;

					if (record.PrevPageRecordIndex < 0) return null;

					record = m_reader.m_records[record.PrevPageRecordIndex];
				}

				// replay forward:
				if (row != null)
				{
					// fwdList is newest first, so iterating from its end applies the skipped
					// changes in log order.
					for (int i = fwdList.Count - 1; i >= 0; i--)
					{
						record = m_reader.Records[fwdList[i]];
						LogRecord useRecord;
						bool isRedo;
						if ((record.FlagBits & LogRecord.E_LOG_FLAGS.BITMAP_CHANGE) == 0)
						{
							useRecord = record;
							isRedo = true;
						}
						else
						{
							useRecord = record.CompensationRecord;
							isRedo = false;
						}

						// A BITMAP_CHANGE record is replayed as undo through its compensation
						// record; a missing compensation aborts the rebuild.
						if (useRecord == null) return null;

						// The row is decoded with the object's columns so that RecordParser can
						// apply the change and return the new record bytes; a null result aborts
						// the rebuild.
						ObjectInfo objInfo = record.GetObjectInfo(false);
						TableRow tableRow = new TableRow(row, objInfo.Columns);

						Byte[] rowData = RecordParser.ApplyChanges(tableRow.GetRecordData(), useRecord, isRedo, true);
						if (rowData == null) return null;

						row = new PageRow(rowData, 0, rowData.Length);
					}
				}

				return row;
			}
		}

        /// <summary>
        /// Reads rows of text-context pages as of a fixed LSN by searching the page's log chain in
        /// both directions, optionally falling back to the page restorer.
        /// </summary>
        private class TEXT_MIX_RowReader : IRowReader
        {
            private LogLSN m_lsn;

            private LogReaderSQL m_reader;

            private long m_lsnIndex;

            private bool m_allowDbQuery;

            private ICallbackHandler m_callback;

            public TEXT_MIX_RowReader(LogLSN lsn, LogReaderSQL reader, bool allowDbQuery, ICallbackHandler callback)
            {
                m_lsn = lsn;
                m_reader = reader;
                // Index of the target LSN in the record list; both searches start here.
                m_lsnIndex = m_reader.m_records.FindKeyIndex(lsn);
                m_allowDbQuery = allowDbQuery;
                m_callback = callback;
            }

            //################################################################################################

            public PageRow GetRow(RECORD_ID recordId)
            {
                PageRow row = findBackward(m_lsnIndex, recordId);
                if (row == null) row = findForward(m_lsnIndex, recordId);

                if (row == null && m_allowDbQuery)
                {
                    // weak effort: try retrieve from original DB:
                    RESTORE_PageReader dbReader = new RESTORE_PageReader(m_reader, m_lsn, null, m_callback);
                    // Errors from the fallback are swallowed and treated as not found.
                    try
                    {
                        row = dbReader.GetRow(recordId);
                    }
                    catch
                    {
                        row = null;
                    }
                }

                return row;
            }

            //################################################################################################

            private PageRow findForward(long startIndex, RECORD_ID recordId)
            {
                // Walks forward from startIndex, inclusive, for the first later record that shows
                // the slot's earlier content: a delete's row image, or a modify undone against the
                // row found further on. An insert into the slot means it was empty at the start. A
                // format record discards what came before. Both of these end the search with null.
                LogRecord record = m_reader.m_records[startIndex];

                while (true)
                {
                    if (m_callback != null && m_callback.IsCanceled) break;

                    if (!record.IsPageChange || record.PageID != recordId.PageID)
                    {
                        if (record.Index + 1 >= m_reader.Records.Count) return null;

                        record = m_reader.Records[record.Index + 1];
                        continue;
                    }

                    if (record.Operation == LogOperation.LOP_FORMAT_PAGE) return null;

                    if (record.Context == LogContext.LCX_TEXT_MIX || record.Context == LogContext.LCX_TEXT_TREE)
                    {
                        switch (record.Operation)
                        {
                            case LogOperation.LOP_DELETE_ROWS:
                                if (record.SlotID == recordId.SlotID)
                                {
                                    // For a BITMAP_CHANGE record the image comes from its
                                    // compensation record; without one the row is lost.
                                    if ((record.FlagBits & LogRecord.E_LOG_FLAGS.BITMAP_CHANGE) != 0)
                                    {
                                        // try fetch uncommitted transaction:
                                        if (record.CompensationRecord != null)
                                        {
                                            record = record.CompensationRecord;
                                        }
                                        else
                                        {
                                            return null;
                                        }
                                    }

                                    DataArea area = record.LOP_MODIFY_GetElementArea(0);
                                    return new PageRow(record.Data, area.Offset, area.Length);
                                }
                                break;

                            case LogOperation.LOP_INSERT_ROWS:
                                if (record.SlotID == recordId.SlotID) return null;
                                break;

                            // The row after this modify is rebuilt first by recursing forward from
                            // the next chain record, and this change is then reversed to get the
                            // row as it was before it.
                            case LogOperation.LOP_MODIFY_ROW:
                            case LogOperation.LOP_MODIFY_COLUMNS:
                                if (record.SlotID == recordId.SlotID)
                                {
                                    if (record.NextPageRecordIndex < 0) return null;

                                    PageRow prow = findForward(record.NextPageRecordIndex, recordId);
                                    if (prow == null) return null;

                                    LogRecord useRecord;
                                    bool isRedo;
                                    // The flags are the inverse of the backward walk: a plain
                                    // record is applied as undo and a compensation record as redo,
                                    // because here the change is rolled back.
                                    if ((record.FlagBits & LogRecord.E_LOG_FLAGS.BITMAP_CHANGE) == 0)
                                    {
                                        useRecord = record;
                                        isRedo = false;
                                    }
                                    else
                                    {
                                        useRecord = record.CompensationRecord;
                                        isRedo = true;
                                    }

                                    if (useRecord == null) return null;

                                    BlobNodeRow blRow = new BlobNodeRow(prow);
                                    Byte[] newRowData = RecordParser.ApplyChanges(blRow.GetRecordData(), useRecord, isRedo, true);
                                    if (newRowData == null) return null;

                                    // Applying changes can alter the size, so the new byte length
                                    // is written as a 16-bit value at offset 2 of the rebuilt
                                    // record.
                                    DataReader.WriteInt16(newRowData, 2, (UInt16)newRowData.Length);

                                    return new PageRow(newRowData, 0, newRowData.Length);
                                }
                                break;
                        }
                    }

                    if (record.NextPageRecordIndex < 0) return null;

                    record = m_reader.m_records[record.NextPageRecordIndex];
                }

                return null;
            }

            //################################################################################################

            private PageRow findBackward(long startIndex, RECORD_ID recordId)
            {
                // Uses the same start rule as the table reader. Unlike that walk, it does not
                // track slot shifts, and it returns as soon as one record resolves the slot.
                LogRecord record = m_reader.m_records[startIndex];

                // skip to previous data modification record or page change operation that affected this page:
                if (record.IsPageChange && record.PageID == recordId.PageID)
                {
                    if (record.PrevPageRecordIndex < 0) return null;

                    record = m_reader.Records[record.PrevPageRecordIndex];
                }
                else
                {
                    if (record.Index <= 0) return null;

                    record = m_reader.Records[record.Index - 1];
                }

                while (true)
                {
                    if (m_callback != null && m_callback.IsCanceled) break;

                    if (!record.IsPageChange || record.PageID != recordId.PageID)
                    {
                        if (record.Index - 1 < 0) return null;

                        record = m_reader.Records[record.Index - 1];
                        continue;
                    }

                    if (record.Context == LogContext.LCX_TEXT_MIX || record.Context == LogContext.LCX_TEXT_TREE)
                    {
                        switch (record.Operation)
                        {
                            // Insert and delete records both carry the full row in element 0,
                            // which is returned directly.
                            case LogOperation.LOP_INSERT_ROWS:
                            case LogOperation.LOP_DELETE_ROWS:
                                if (record.SlotID == recordId.SlotID)
                                {
                                    if ((record.FlagBits & LogRecord.E_LOG_FLAGS.BITMAP_CHANGE) != 0)
                                    {
                                        // try fetch uncommitted transaction:
                                        if (record.CompensationRecord != null)
                                        {
                                            record = record.CompensationRecord;
                                        }
                                        else
                                        {
                                            return null;
                                        }
                                    }

                                    DataArea area = record.LOP_MODIFY_GetElementArea(0);
                                    return new PageRow(record.Data, area.Offset, area.Length);
                                }
                                break;

                            case LogOperation.LOP_MODIFY_ROW:
                            case LogOperation.LOP_MODIFY_COLUMNS:
                                if (record.SlotID == recordId.SlotID)
                                {
                                    // The recursive call starts at this record, which is on the
                                    // chain, so it continues from the previous page record. The
                                    // change is then replayed as redo on the older image, or as
                                    // undo through its compensation record.
                                    if (record.PrevPageRecordIndex < 0) return null;

                                    PageRow prow = findBackward(record.Index, recordId);
                                    if (prow == null) return null;

                                    LogRecord useRecord;
                                    bool isRedo;
                                    if ((record.FlagBits & LogRecord.E_LOG_FLAGS.BITMAP_CHANGE) == 0)
                                    {
                                        useRecord = record;
                                        isRedo = true;
                                    }
                                    else
                                    {
                                        useRecord = record.CompensationRecord;
                                        isRedo = false;
                                    }

                                    if (useRecord == null) return null;

                                    BlobNodeRow blRow = new BlobNodeRow(prow);
                                    Byte[] newRowData = RecordParser.ApplyChanges(blRow.GetRecordData(), useRecord, isRedo, true);
                                    if (newRowData == null) return null;

                                    DataReader.WriteInt16(newRowData, 2, (UInt16)newRowData.Length);

                                    return new PageRow(newRowData, 0, newRowData.Length);
                                }
                                break;

                            // A format record gives the page image; a null image ends the search.
                            case LogOperation.LOP_FORMAT_PAGE:
                                Page page = record.LOP_FORMAT_PAGE_GetPage();
                                if (page == null) return null;
                                return page.GetRow((int)recordId.SlotID);
                        }
                    }

                    if (record.PrevPageRecordIndex < 0) return null;

                    record = m_reader.m_records[record.PrevPageRecordIndex];
                }

                return null;
            }
        }

        /// <summary>
        /// Rebuilds whole pages as of a target LSN. Pages come from a caller-supplied set, from the
        /// log alone when a format record is known, or from a database image moved forward or
        /// backward along the page's chain. Rows are read from the rebuilt page.
        /// </summary>
        private class RESTORE_PageReader : IPageReader, IRowReader
        {
            private Dictionary<PAGE_ID, Page> m_pages;

            private LogReaderSQL m_reader;

            private ICallbackHandler m_callback;

            private LogLSN m_lsn;

            private long m_lsnIndex;

            //################################################################################################

            public RESTORE_PageReader(LogReaderSQL reader, LogLSN lsn, Dictionary<PAGE_ID, Page> pages, ICallbackHandler callback)
            {
                m_reader = reader;
                m_pages = pages;
                m_lsn = lsn;
                m_lsnIndex = m_reader.m_records.FindKeyIndex(lsn);
                m_callback = callback;
            }

            //################################################################################################

            public Page GetPage(PAGE_ID pageId)
            {
                Page page;

                if (m_pages != null)
                {
                    if (m_pages.TryGetValue(pageId, out page)) return page;
                }

                page = getPage(pageId);
                if (page == null && m_callback != null)
                {
                    // A second attempt is made only if not canceled, not attached backward, and
                    // the callback's QueryData returns true.
                    if (!m_callback.IsCanceled && !m_reader.m_attachedBackward && m_callback.QueryData())
                    {
                        page = getPage(pageId);
                    }
                }

                return page;
            }

            //################################################################################################

            private Page getPage(PAGE_ID pageId)
            {
                // Oldest known change record for this page at or before the target, or -1; used to
                // line the database image up with the log chain.
                long pageChangeRecordIndex = -1;

                // try find page format operation for this page:
                if (m_reader.m_pageStat == null)
                {
                    // Without page statistics, scan back from the target: step one record at a
                    // time until on the page's chain, then jump along its previous-page links.
                    long i = m_lsnIndex;
                    while (i >= 0)
                    {
                        if (m_callback != null && m_callback.IsCanceled) return null;

                        LogRecord record = m_reader.m_records[i];

                        // The page can be built from the log alone: start from the format image
                        // and apply each later chain change that lies before the target index.
                        if (record.Operation == LogOperation.LOP_FORMAT_PAGE && record.PageID == pageId)
                        {
                            VirtualPage vp = new VirtualPage(record);
                            while (record.NextPageRecordIndex >= 0 && record.NextPageRecordIndex < m_lsnIndex)
                            {
                                record = m_reader.m_records[record.NextPageRecordIndex];
                                vp.ApplyChangesForward(record);

                                if (m_callback != null && m_callback.IsCanceled) return null;
                            }

                            return vp;
                        }

                        if (record.IsPageChange && record.PageID == pageId)
                        {
                            pageChangeRecordIndex = record.Index;
                            if (record.PrevPageRecordIndex < 0) break;
                            i = record.PrevPageRecordIndex;
                        }
                        else
                        {
                            i--;
                        }
                    }
                }
                else
                {
                    // With statistics, the page's info at the target LSN tells directly whether a
                    // format record exists and where its chain starts.
                    DbPageStat pageStat = m_reader.m_pageStat[pageId];
                    if (pageStat != null)
                    {
                        DbPageStatInfo pgInfo = pageStat.GetInfo(m_lsn);
                        if (pgInfo != null && pgInfo.FormatLsn != LogLSN.MinValue)
                        {
                            LogRecord record = m_reader.m_records[pgInfo.FirstRecordIndex];

                            VirtualPage vp = new VirtualPage(record);
                            while (record.NextPageRecordIndex >= 0 && record.NextPageRecordIndex < m_lsnIndex)
                            {
                                record = m_reader.m_records[record.NextPageRecordIndex];
                                vp.ApplyChangesForward(record);

                                if (m_callback != null && m_callback.IsCanceled) return null;
                            }

                            return vp;
                        }

                        if (m_reader.m_attachedBackward)
                        {
                            if (pgInfo != null && pgInfo.FirstRecordIndex <= m_lsnIndex)
                            {
                                pageChangeRecordIndex = pgInfo.FirstRecordIndex;
                            }
                        }
                        else if (m_reader.m_attachedForward)
                        {
                            pgInfo = pageStat.GetInfo(LogLSN.MaxValue);
                            if (pgInfo != null && pgInfo.FormatLsn >= m_lsn)
                            {
                                // format operation must be found within the matched range of the log file
                                return null;
                            }
                        }
                    }
                }

                // fetch initial image of the page from SQL Server:
                Page dbPage = null;

                IPageReader dbReader = null;

                // The database image comes from the reader at the log's start when attached
                // backward, or at its end when attached forward; with neither the result is null.
                if (m_reader.m_attachedBackward)
                {
                    dbReader = m_reader.m_dbBegReader;
                    dbPage = dbReader.GetPage(pageId);
                }
                else if (m_reader.m_attachedForward)
                {
                    dbReader = m_reader.m_dbEndReader;
                    dbPage = dbReader.GetPage(pageId);
                }

                if (dbPage == null) return null;

                // The header LSN marks the last change already in the image and decides whether to
                // roll it forward or backward.
                LogLSN dbLsn = new LogLSN(dbPage.Header.Lsn);
                if (dbLsn < m_lsn)
                {
                    if (pageChangeRecordIndex < 0) return dbPage;

                    LogRecord record = m_reader.Records[pageChangeRecordIndex];
                    // Skip chain records already in the image. Example: with chain LSNs 10, 20, 30
                    // and image LSN 20, the loop stops at 30, whose PreviousPageLSN must be 20. If
                    // the chain ends first, the image counts as current only if the last LSN
                    // equals the image LSN.
                    while (record.CurrentLSN <= dbLsn)
                    {
                        if (record.NextPageRecordIndex < 0)
                        {
                            if (record.CurrentLSN == dbLsn)
                            {
                                // no changes after this point
                                return dbPage;
                            }

                            return null;
                        }

                        record = m_reader.Records[record.NextPageRecordIndex];
                    }

                    if (record.PreviousPageLSN != dbLsn) return null;
                    // The first unapplied change lies at or after the target, so the image already
                    // matches it.
                    if (record.Index >= m_lsnIndex) return dbPage;

                    // The cast throws if the database reader does not implement IRowReader.
                    VirtualPage vp = new VirtualPage(dbPage, (IRowReader)dbReader);
                    while (record.Index < m_lsnIndex)
                    {
                        if (m_callback != null && m_callback.IsCanceled) return null;

                        vp.ApplyChangesForward(record);
                        if (record.NextPageRecordIndex < 0 || record.NextPageRecordIndex >= m_lsnIndex) break;

                        record = m_reader.Records[record.NextPageRecordIndex];
                    }

                    return vp;
                }

                // Restore backward:
                LogRecord startRecord = m_reader.FindRecord(dbLsn);
                if (startRecord == null) return null;

                // Image newer than the target: undo changes back along the chain from the record
                // at the image LSN while they lie at or after the target index. A format record in
                // the way, or no record at the image LSN, gives null.
                VirtualPage vpFwd = new VirtualPage(dbPage, (IRowReader)dbReader);
                while (startRecord.Index >= m_lsnIndex)
                {
                    if (m_callback != null && m_callback.IsCanceled) return null;

                    if (startRecord.Operation == LogOperation.LOP_FORMAT_PAGE)
                    {
                        return null;
                    }

                    vpFwd.ApplyChangesBackward(startRecord);
                    // Stops after undoing the target record, or once the page's previous change
                    // predates the target LSN.
                    if ((startRecord.Index == m_lsnIndex) || startRecord.PreviousPageLSN < m_lsn) break;
                    if (startRecord.PrevPageRecordIndex < 0) return null;

                    if (startRecord.PrevPageRecordIndex < m_lsnIndex) break;

                    startRecord = m_reader.Records[startRecord.PrevPageRecordIndex];
                }

                return vpFwd;
            }

            //#########################################################################################

            public PageRow GetRow(RECORD_ID recordId)
            {
                Page page = GetPage(recordId.PageID);
                if (page == null) return null;
                if (page.Header.SlotCount <= recordId.SlotID) return null;

                return page.GetRow((int)recordId.SlotID);
            }
        }

    }
}

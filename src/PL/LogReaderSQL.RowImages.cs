/*
 * Rebuilds the image of one table row as it stood next to a given log record. It combines row
 * images carried in log records, before- and after-images cached on records (DataOld/DataNew), and
 * pages read either from the database's current state or from a state restored to the start of the
 * log. The backward helper yields the row after a record, and the forward helper yields the row
 * before it. Each recurses along changes to the same row until a cached image, an insert, a delete
 * or a page read supplies a base, then replays RecordParser.ApplyChanges and caches what it builds
 * so later calls stop sooner. Compensation records (FLAG_HAS_2_LSNS) are resolved through their
 * CompensationRecord. TABLE_RowReader uses the same cached images to answer row lookups at a fixed
 * log position.
 */
using System;
using System.Collections;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.SystemTables;

namespace Quest.LogReader.SqlServer.PL
{
	public partial class LogReaderSQL 
	{
        #region Handling page readers

        /// <summary>
        /// Returns the row as it stands after the record: a TableRow, a KeyData when the table has
        /// a clustered key and canReturnKey is set, or null when no image can be built.
        /// </summary>
        object getRecordDataOrKeyBackward(LogRecord record, RECORD_ID recordId, bool canReturnKey)
		{
 			switch( record.Operation )
			{
				// The inserted row is the after-image and sits in element 0 of the record's data.
				// A compensation record is read through its CompensationRecord, and if that is
				// missing the result is null.
				case LogOperation.LOP_INSERT_ROWS:
                    {
                        ObjectInfo obi = record.GetObjectInfo(false);
                        if (obi == null)
                            return null;

                        if ((record.FlagBits & LogRecordFlags.FLAG_HAS_2_LSNS) != 0)
                        {
                            if (record.CompensationRecord == null)
                                return null;
                            record = record.CompensationRecord;
                        }

                        DataArea area = record.LOP_MODIFY_GetElementArea(0);
                        return new TableRow(record.Data, area.Offset, area.Length, obi.Columns);
			        }

				// A deleted row no longer exists after the delete, so there is no after-image.
				case LogOperation.LOP_DELETE_ROWS:
					return null;

				case LogOperation.LOP_MODIFY_ROW:
				case LogOperation.LOP_MODIFY_COLUMNS:
                    {
                        ObjectInfo obi = record.GetObjectInfo(false);
                        if (obi == null)
                            return null;

                        // On a clustered table the key in element 2 identifies the row. Recursive
                        // calls pass false so that a full row image is built instead.
                        if (obi.HasClusterKey && canReturnKey)
                        {
                            if ((record.FlagBits & LogRecordFlags.FLAG_HAS_2_LSNS) != 0)
                            {
                                if (record.CompensationRecord == null)
                                    return null;
                                record = record.CompensationRecord;
                            }

					        return new KeyData(record.Data, record.LOP_MODIFY_GetElementArea(2).Offset, obi.Columns);
                        }

						// An after-image cached by an earlier call ends the search at once.
						if (record.DataNew != null)
                        {
							return new TableRow(record.DataNew, 0, record.DataNew.Length, obi.Columns);
                        }
                        else if ((record.FlagBits & LogRecordFlags.FLAG_HAS_2_LSNS) == 0)
						{
							// For an ordinary record the before-image is obtained first and stored
							// as DataOld. This record's changes are then applied forward to
							// produce DataNew.
							LogRecord rRec = record;
							RECORD_ID rid = recordId;
							// If the log holds no earlier change to this row, the before-image
							// comes from the page as restored at the start of the log.
							if (!FindPrevRowChange(ref rRec, ref rid))
							{
								TableRow tr0 = getCurrentDataBackward(record, recordId);
                                if (tr0 == null)
                                    return null;

								byte[] data0 = tr0.GetRecordData();

                                record.DataOld = data0;

								data0 = RecordParser.ApplyChanges(data0, record, true, true);

								if (data0 != null)
								{
                                    record.DataNew = data0;
									return new TableRow(data0, 0, data0.Length, obi.Columns);
								}
							}
							else
							{
								// Otherwise the previous change's after-image is this record's
								// before-image. The recursion walks back until a cached image, an
								// insert or a page read supplies one.
								object obj = getRecordDataOrKeyBackward(rRec, rid, false);

								if (obj is TableRow)
								{
									byte[] data = (obj as TableRow).GetRecordData();

                                    record.DataOld = data;

									data = RecordParser.ApplyChanges(data, record, true, true);

									if (data != null)
									{
                                        record.DataNew = data;
										return new TableRow(data, 0, data.Length, obi.Columns);
									}
								}
							}
						}
						else if (record.CompensationRecord != null)
						{
							// A compensation record undoes its CompensationRecord, so its
							// after-image equals that record's before-image (DataOld).
							if (record.CompensationRecord.DataOld != null)
							{
								return new TableRow(record.CompensationRecord.DataOld, 0, record.CompensationRecord.DataOld.Length, obi.Columns);
							}
							else
							{
								LogRecord rRec = record;
								RECORD_ID rid = recordId;
								// The previous change's after-image is the state before the
								// compensation, which is the compensated record's after-image.
								// Undoing its changes (false) gives its DataOld. If there is no
								// previous change, this branch falls through to null.
								if (FindPrevRowChange(ref rRec, ref rid))
								{
									object obj = getRecordDataOrKeyBackward(rRec, rid, false);
									if (obj is TableRow)
									{
										byte[] data = (obj as TableRow).GetRecordData();
										if (record.CompensationRecord.DataNew == null)
											record.CompensationRecord.DataNew = data;
										if (record.CompensationRecord.DataOld == null)
										{
											data = RecordParser.ApplyChanges(data, record.CompensationRecord, false, true);
											record.CompensationRecord.DataOld = data;
										}
                                        return new TableRow(record.CompensationRecord.DataOld, 0, record.CompensationRecord.DataOld.Length, obi.Columns);
									}
								}
							}
						}
						return null;
                    }

				case LogOperation.LOP_FORMAT_PAGE:
                    {
                        ObjectInfo obi = record.GetObjectInfo(false);
                        if (obi == null)
                            return null;

                        // Only a full-size data page image is parsed, and only a slot below its
                        // slot count holds a row.
                        if (record.LOP_FORMAT_PAGE_PageType == PageType.DATA &&
                            record.LOP_FORMAT_PAGE_PageLength == Page.Size)
                            {
                            Page page = record.LOP_FORMAT_PAGE_GetPage();
                            if (recordId.SlotID < page.Header.SlotCount)
                                return new TableRow(page.GetRow(recordId.SlotID), obi.Columns);
                        }

                        return null;
                    }

				default:
					return null;
			}
		}

		/// <summary>
		/// Mirror of the backward method: returns the row as it stood before the record. It
		/// recurses to later changes, and when none remain it reads the page from the database's
		/// current state.
		/// </summary>
		private object getRecordDataOrKeyForward(LogRecord record, RECORD_ID recordId, bool canReturnKey)
		{
			switch( record.Operation )
			{
				// The deleted row in element 0 is the before-image. A compensation record is read
				// through its CompensationRecord.
				case LogOperation.LOP_DELETE_ROWS:
                    {
                        ObjectInfo obi = record.GetObjectInfo(false);
                        if (obi == null)
                            return null;

                        if ((record.FlagBits & LogRecordFlags.FLAG_HAS_2_LSNS) != 0)
                        {
                            if (record.CompensationRecord == null)
                                return null;
                            record = record.CompensationRecord;
                        }

                        DataArea area = record.LOP_MODIFY_GetElementArea(0);
                        return new TableRow(record.Data, area.Offset, area.Length, obi.Columns);
			        }

				// The row did not exist before its insert.
				case LogOperation.LOP_INSERT_ROWS:
					return null;

				case LogOperation.LOP_MODIFY_ROW:
				case LogOperation.LOP_MODIFY_COLUMNS:
                    {
                        ObjectInfo obi = record.GetObjectInfo(false);
                        if (obi == null)
                            return null;

						if (obi.HasClusterKey && canReturnKey)
                        {
                            if ((record.FlagBits & LogRecordFlags.FLAG_HAS_2_LSNS) != 0)
                            {
                                if (record.CompensationRecord == null)
                                    return null;
                                record = record.CompensationRecord;
                            }

					        return new KeyData(record.Data, record.LOP_MODIFY_GetElementArea(2).Offset, obi.Columns);
                        }

						if (record.DataOld != null)
						{
							return new TableRow(record.DataOld, 0, record.DataOld.Length, obi.Columns);
						}
						else if ((record.FlagBits & LogRecordFlags.FLAG_HAS_2_LSNS) == 0)
						{
							// For an ordinary record the after-image is found first and stored as
							// DataNew. Undoing this record's changes (false) then gives DataOld.
							LogRecord rRec = record;
							RECORD_ID rid = recordId;
							if (!FindNextRowChange(ref rRec, ref rid))
							{
								TableRow tr0 = getCurrentDataForward(record, recordId);
                                if (tr0 == null)
                                    return null;

								byte[] data0 = tr0.GetRecordData();

                                record.DataNew = data0;

								data0 = RecordParser.ApplyChanges(data0, record, false, true);

								if (data0 != null)
								{
                                    record.DataOld = data0;
									return new TableRow(data0, 0, data0.Length, obi.Columns);
								}
							}
							else
							{
								// The next change's before-image equals this record's after-image.
								object obj = getRecordDataOrKeyForward(rRec, rid, false);

								if (obj is TableRow)
								{
									byte[] data = (obj as TableRow).GetRecordData();

									record.DataNew = data;

									data = RecordParser.ApplyChanges(data, record, false, true);

									if (data != null)
									{
                                        record.DataOld = data;
										return new TableRow(data, 0, data.Length, obi.Columns);
									}
								}
							}
						}
						else if (record.CompensationRecord != null)
						{
							// A compensation record's before-image equals its CompensationRecord's
							// after-image (DataNew).
							if (record.CompensationRecord.DataNew != null)
							{
								return new TableRow(record.CompensationRecord.DataNew, 0, record.CompensationRecord.DataNew.Length, obi.Columns);
							}
							else
							{
								LogRecord rRec = record;
								RECORD_ID rid = recordId;
								// With no later change, the current page holds the state after the
								// compensation record, and the original record (its CompensationRecord)
								// is replayed onto it.
								if (!FindNextRowChange(ref rRec, ref rid))
								{
									TableRow tr0 = getCurrentDataForward(record, recordId);
                                    if (tr0 == null)
                                        return null;

									byte[] data0 = tr0.GetRecordData();

									record.CompensationRecord.DataOld = data0;

									data0 = RecordParser.ApplyChanges(data0, record.CompensationRecord, true, true);

									if (data0 != null)
                                    {
										record.CompensationRecord.DataNew = data0;
										return new TableRow(data0, 0, data0.Length, obi.Columns);
                                    }
								}
								else
								{
									// The next change's before-image is the state after the
									// compensation, which is the compensated record's DataOld.
									// Applying its changes forward gives its DataNew.
									object obj = getRecordDataOrKeyForward(rRec, rid, false);
									if (obj is TableRow)
									{
										byte[] data = (obj as TableRow).GetRecordData();
										record.CompensationRecord.DataOld = data;

										data = RecordParser.ApplyChanges(data, record.CompensationRecord, true, true);

										if (data != null)
										{
                                            record.CompensationRecord.DataNew = data;

                                            return new TableRow(data, 0, data.Length, obi.Columns);
										}
									}
								}
							}
						}
						return null;
                    }

				case LogOperation.LOP_FORMAT_PAGE:
                    {
                        ObjectInfo obi = record.GetObjectInfo(false);
                        if (obi == null)
                            return null;

                        if (record.LOP_FORMAT_PAGE_PageType == PageType.DATA &&
                            record.LOP_FORMAT_PAGE_PageLength == Page.Size)
                        {
                            Page page = record.LOP_FORMAT_PAGE_GetPage();
                            if (recordId.SlotID < page.Header.SlotCount)
                                return new TableRow(page.GetRow(recordId.SlotID), obi.Columns);
                        }

                        return null;
                    }

				default:
					return null;
			}
		}

		/// <summary>
		/// Reads the row at recordId from the database's current pages. It returns null when not
		/// attached forward, when metadata is missing, when the page belongs to another owner, when
		/// the slot is out of range, when the clustered key differs, or when any exception is
		/// thrown.
		/// </summary>
		private TableRow getCurrentDataForward(LogRecord record, RECORD_ID recordId)
		{
			try
			{
				if (!m_attachedForward)
					return null;

				// Metadata at LogLSN.MaxValue gives the newest schema. Versions up to 8 key it by
				// object id and later ones by allocation unit id, and the page owner check below
				// follows the same split.
				ObjectInfo obi = this.ServerVersion <= 8 ?
					m_systables.GetObjectInfoById(LogLSN.MaxValue, record.ObjectID, false) :
					m_systables.GetObjectInfoByAuid(LogLSN.MaxValue, record.AllocUnitID, false);

				if (obi == null)
					return null;

				Page page = m_dbEndReader.GetPage(recordId.PageID);

				if (page == null)
					return null;

				if (this.ServerVersion <= 8)
				{
					if (page.Header.ObjectID != record.ObjectID)
						return null;
				}
				else
				{
					if (page.Header.AllocUnitID != record.AllocUnitID)
						return null;
				}

				// SlotCount is compared to SlotID directly, so for example slot 5 on a page with 5
				// slots gives null.
				if (page.Header.SlotCount <= recordId.SlotID)
					return null;

				TableRow tr = new TableRow(page.GetRow(recordId.SlotID), obi.Columns);

				// Slots shift as rows come and go, so on a clustered table the row found must
				// carry the modify record's key (or its CompensationRecord's key). Otherwise the
				// slot now holds another row and the result is null.
				if (obi.HasClusterKey)
				{
					if (record.Operation == LogOperation.LOP_MODIFY_ROW ||
						record.Operation == LogOperation.LOP_MODIFY_COLUMNS)
					{
						KeyData keyData = null;
						if ((record.FlagBits & LogRecordFlags.FLAG_HAS_2_LSNS) == 0)
						{
							keyData = new KeyData(record.Data, record.LOP_MODIFY_GetElementArea(2).Offset, obi.Columns);
						}
						else if (record.CompensationRecord != null)
						{
							keyData = new KeyData(record.CompensationRecord.Data, record.CompensationRecord.LOP_MODIFY_GetElementArea(2).Offset, obi.Columns);
						}

						if (keyData != null && !RecordParser.CompareByKeys(tr, keyData, obi.Columns))
							return null;
					}
				}

				return tr;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Same checks as getCurrentDataForward, but against the start of the log: metadata at
		/// LogLSN.MinValue and the page from a RESTORE_PageReader at that LSN.
		/// </summary>
		private TableRow getCurrentDataBackward(LogRecord record, RECORD_ID recordId)
		{
			try
			{
                if (!m_attachedBackward)
                    return null;

				ObjectInfo obi = this.ServerVersion <= 8 ?
					m_systables.GetObjectInfoById(LogLSN.MinValue, record.ObjectID, false) :
					m_systables.GetObjectInfoByAuid(LogLSN.MinValue, record.AllocUnitID, false);
				if (obi == null)
					return null;

				// A new restore reader is built on every call.
				Page page = new RESTORE_PageReader(this, LogLSN.MinValue, null, null).GetPage(recordId.PageID);

				if (page == null)
					return null;

				if (this.ServerVersion <= 8)
				{
					if (page.Header.ObjectID != record.ObjectID)
						return null;
				}
				else
				{
					if (page.Header.AllocUnitID != record.AllocUnitID)
						return null;
				}

				if (page.Header.SlotCount <= recordId.SlotID)
					return null;

				TableRow tr = new TableRow(page.GetRow(recordId.SlotID), obi.Columns);

				if (obi.HasClusterKey)
				{
					if (record.Operation == LogOperation.LOP_MODIFY_ROW ||
						record.Operation == LogOperation.LOP_MODIFY_COLUMNS)
					{
						KeyData keyData = null;
						if ((record.FlagBits & LogRecordFlags.FLAG_HAS_2_LSNS) == 0)
						{
							keyData = new KeyData(record.Data, record.LOP_MODIFY_GetElementArea(2).Offset, obi.Columns);
						}
						else if (record.CompensationRecord != null)
						{
							keyData = new KeyData(record.CompensationRecord.Data, record.CompensationRecord.LOP_MODIFY_GetElementArea(2).Offset, obi.Columns);
						}

						if (keyData != null && !RecordParser.CompareByKeys(tr, keyData, obi.Columns))
							return null;
					}
				}

				return tr;
			}
			catch
			{
				return null;
			}
		}

        /// <summary>
        /// Queue work item that passes one log block's header and bytes to readBlockDataEx when it
        /// runs; Size reports the block's byte count.
        /// </summary>
        class LoadTask : ProcessQueueTask
        {
            LOG_BLOCK_HEADER m_header;
            byte[] m_data;
            LogReaderSQL m_reader;

            public LoadTask(LogReaderSQL reader, LOG_BLOCK_HEADER header, byte[] data)
            {
                m_reader = reader;
                m_header = header;
                m_data = data;
            }

            public override void Execute()
            {
                m_reader.readBlockDataEx(m_header, m_data);
            }

            public override int Size
            {
                get
                {
                    return m_data.Length;
                }
            }
        }

        /// <summary>
        /// Named LSN range, ordered by begin LSN and then by end LSN. ToString shows the name and
        /// both bounds.
        /// </summary>
        class LogArea : IComparable, IComparable<LogArea>
        {
            LogLSN m_begLsn;
            LogLSN m_endLsn;
            string m_name;

            public LogArea(LogLSN begLsn, LogLSN endLsn, string name)
            {
                m_begLsn = begLsn;
                m_endLsn = endLsn;
                m_name = name;
            }

            public LogLSN BegLsn { get { return m_begLsn; } }
            public LogLSN EndLsn { get { return m_endLsn; } }
            public string Name { get { return m_name; } }

            public int CompareTo(object obj)
            {
                return this.CompareTo(obj as LogArea);
            }

            public int CompareTo(LogArea other)
            {
                int res = m_begLsn.CompareTo(other.m_begLsn);
                if (res != 0)
                    return res;

                return m_endLsn.CompareTo(other.m_endLsn);
            }

            public override string ToString()
            {
                return String.Concat(m_name, "(", m_begLsn, " - ", m_endLsn, ")");
            }
        }

		partial class TABLE_RowReader : IRowReader
		{
			/// <summary>
			/// m_lsnIndex is the position of m_lsn in the reader's record list, looked up once in
			/// the constructor.
			/// </summary>
			LogLSN m_lsn;
			LogReaderSQL m_reader;
			long m_lsnIndex;
			bool m_allowDbQuery;
            ICallbackHandler m_callback;

			public TABLE_RowReader(LogLSN lsn, LogReaderSQL reader, bool allowDbQuery, ICallbackHandler callback)
			{
				m_lsn = lsn;
				m_reader = reader;
				m_lsnIndex = reader.Records.FindKeyIndex(lsn);
                m_allowDbQuery = allowDbQuery;
                m_callback = callback;
			}

			/// <summary>
			/// Searches the log before the position first, then the log after it, and only if
			/// m_allowDbQuery is set reads the page restored to m_lsn. A cancel signal returns null
			/// between steps, and restore exceptions give null.
			/// </summary>
			public PageRow GetRow(RECORD_ID recordId)
			{
				PageRow pr = findBackward(m_lsnIndex, recordId);

                if (m_callback != null && m_callback.IsCanceled)
                    return null;

				if (pr == null)
				{
					pr = findForward(m_lsnIndex, recordId);

                    if (m_callback != null && m_callback.IsCanceled)
                        return null;
                }

				if (pr == null && m_allowDbQuery)
				{
					RESTORE_PageReader prdr = new RESTORE_PageReader(m_reader, m_lsn, null, m_callback);
					try
					{
						pr = prdr.GetRow(recordId);
                    }
                    catch
                    {
						pr = null;
					}
				}
				return pr;
			}

			/// <summary>
			/// Rebuilds the row as it stood before the record at startIndex by walking forward
			/// through later changes to its page. The walk stops at the first change that supplies
			/// a full image, then undoes the skipped modifies newest first.
			/// </summary>
			PageRow findForward(long startIndex, RECORD_ID recordId)
			{
				LogRecord record = m_reader.m_records[startIndex];

				PageRow pr = null;
				ArrayList indicies = new ArrayList();

				long nRecords = m_reader.Records.Count;

				while (true)
				{
                    if (m_callback != null && m_callback.IsCanceled)
                        break;

					// Records are scanned one by one until the first change to the target page.
					// After that the page's own NextPageRecordIndex chain is followed.
					if (!record.IsPageChange || record.PageID != recordId.PageID)
					{
						if (record.Index + 1 >= nRecords)
							return null;

						record = m_reader.Records[record.Index + 1];
						continue;
					}
					else
					{
                        switch (record.Operation)
						{
							case LogOperation.LOP_MODIFY_ROW:
							case LogOperation.LOP_MODIFY_COLUMNS:
                            case LogOperation.LOP_ROOT_CHANGE:
                                {
						            // A cached before-image of the row ends the walk: DataOld, or
						            // for a compensation record its CompensationRecord's DataNew.
						            // A record without one is remembered for replay.
						            if (record.SlotID == recordId.SlotID)
                                    {
						                LogRecord rec;
						                bool bUseDataNew;
						                if ((record.FlagBits & LogRecordFlags.FLAG_HAS_2_LSNS) == 0)
						                {
							                rec = record;
							                bUseDataNew = false;
						                }
						                else
						                {
							                rec = record.CompensationRecord;
							                bUseDataNew = true;
						                }

						                if (rec != null)
						                {
							                byte[] data = bUseDataNew ? rec.DataNew : rec.DataOld;
							                if (data != null)
							                {
								                pr = new PageRow(data, 0, data.Length);
								                // This break only leaves the switch; the pr check
								                // after the switch ends the loop.
								                break;
							                }
						                }

						                indicies.Add(record.Index);
					                }
                               
						            break;
                                }

							case LogOperation.LOP_INSERT_ROWS:
								{
									// Clustered inserts at or before the tracked slot push the row
									// up by one. For example, slot 3 with an insert at slot 2
									// becomes slot 4. Compensation and WithExpunge inserts are
									// skipped.
									if (record.Context == LogContext.LCX_CLUSTERED)
									{
										if ((record.FlagBits & LogRecordFlags.FLAG_HAS_2_LSNS) != 0 ||
											(record.LOP_INSERT_ROWS_InsType & InsDelType.WithExpunge) != 0)
											break;

										if (record.SlotID <= recordId.SlotID)
											++recordId.SlotID;
									}
									else if (record.SlotID == recordId.SlotID)
									{
										// A non-clustered insert at this slot means the row was
										// not there earlier, so there is no image.
										return null;
									}
									break;
								}

							case LogOperation.LOP_DELETE_ROWS:
								// The deleted row image is the row exactly as it stood before the
								// delete, so it becomes the result.
								if (record.SlotID == recordId.SlotID)
								{
									if ((record.FlagBits & LogRecordFlags.FLAG_HAS_2_LSNS) != 0)
									{
										if (record.CompensationRecord != null)
											record = record.CompensationRecord;
										else
											return null;
									}

									DataArea area = record.LOP_MODIFY_GetElementArea(0);
									pr = new PageRow(record.Data, area.Offset, area.Length);
								}
								break;

							case LogOperation.LOP_EXPUNGE_ROWS:
								{
									// Removing a row below the slot pulls the row down by one, for
									// example slot 3 after an expunge at slot 1 becomes slot 2.
									if (record.SlotID < recordId.SlotID)
										--recordId.SlotID;
									break;
								}

							case LogOperation.LOP_DELETE_SPLIT:
								{
									// A split moves slots SlotID to SlotID+RowCount-1 to another
									// page. For example, with SlotID 10 and RowCount 5, slot 12
									// becomes slot 2 on the page of the record at PreviousLSN.
									if (recordId.SlotID < record.SlotID ||
										recordId.SlotID >= record.SlotID + record.LOP_DELETE_SPLIT_RowCount)
										break;

									LogRecord beg = m_reader.FindRecord(record.PreviousLSN);
									if (beg == null)
										return null;

									recordId.PageID = beg.PageID;
									recordId.SlotID = (short)(recordId.SlotID - record.SlotID);

									// The moved row's image is taken from the clustered insert
									// that placed it at that page and slot between the start
									// record and the split.
									for (long index = beg.Index; index < record.Index; ++index)
									{
										beg = m_reader.Records[index];
										if (beg.Operation == LogOperation.LOP_INSERT_ROWS &&
											beg.Context == LogContext.LCX_CLUSTERED &&
											beg.PageID == recordId.PageID &&
											beg.SlotID == recordId.SlotID)
										{
											DataArea area = beg.LOP_MODIFY_GetElementArea(0);
											pr = new PageRow(beg.Data, area.Offset, area.Length);
											break;
										}
									}
									// Without a matching insert the search ends with null.
									if (pr == null)
										return null;
									break;
								}

							case LogOperation.LOP_FORMAT_PAGE:
								return null;
						}
					}
					if (pr != null)
						break;

					// The end of the page chain without an image means the row cannot be rebuilt.
					if (record.NextPageRecordIndex < 0)
						return null;

					record = m_reader.m_records[record.NextPageRecordIndex];
				}

				if (pr != null)
				{
					// The remembered modifies are undone from the latest back to the earliest.
					// Each step turns the image into the state before that record, and a failure
					// at any step gives null.
					for (int i = indicies.Count - 1; i >= 0; --i)
					{
						record = m_reader.Records[(long)indicies[i]];

						LogRecord r;
                        bool bForDataNew;
						if ((record.FlagBits & LogRecordFlags.FLAG_HAS_2_LSNS) == 0)
						{
							r = record;
                            bForDataNew = false;
						}
						else
						{
							r = record.CompensationRecord;
                            bForDataNew = true;
						}
						if (r == null)
							return null;

						ObjectInfo obi = record.GetObjectInfo(false);
						TableRow tr = new TableRow(pr, obi.Columns);
						byte[] data = RecordParser.ApplyChanges(tr.GetRecordData(), r, bForDataNew, true);
						if (data == null)
							return null;

						pr = new PageRow(data, 0, data.Length);
					}
				}

				return pr;
			}
		}
        #endregion
    } // class LogReaderSQL
} // namespace Quest.LogReader.SqlServer.PL

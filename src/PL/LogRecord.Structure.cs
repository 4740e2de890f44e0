/*
 * Classifies one parsed log record as a DDL, DML or system change and, for DDL, fills its DDLInfo
 * with the command kind, begin and end LSNs, and before/after object metadata. testChangeType
 * works in three stages. A record that changed a row of a known system table, and is not flagged
 * LOGFLAG_DDL, is matched against row-change patterns per server version. Otherwise LOP_MARK_DDL
 * markers are decoded from their command. Last, data changes on non-system objects become row
 * insert, delete or update. Statement bounds come from scanning m_reader.Records around this
 * record's Index for the same transaction, then reading metadata from m_reader.SysTables at those
 * LSNs.
 */
using System;
using System.IO;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Log record description - part of log block.
	/// </summary>
	public partial class LogRecord : LRObjectT<LogLSN>, ILRSerializable
	{
		#region Private test change type
		/// <summary>
		/// Reads Index, TransactionID, Operation, CurrentLSN and m_ddlInfo of neighbouring entries
		/// in m_reader.Records, so those records must already be parsed and indexed when this runs.
		/// Only m_changeType is reset on entry. m_commandType, m_ddlInfo's fields and m_objectID
		/// are assigned only on branches that match, so a record that matches nothing keeps
		/// ChangeType.System and whatever m_commandType it already held.
		/// </summary>
		private void testChangeType()
		{
			fixChanged();
			// System is the starting classification; later branches either raise it to DDL or DML
			// or leave it untouched.
			m_changeType = LogRecord.ChangeType.System;

			// Cached once because the final DML stage switches on it after all DDL handling.
			LogOperation lop = Operation;

			// System-table path: m_ddlInfo carries the old and new images of a catalog row this
			// record touched (old only for a delete, new only for an insert, both for an update).
			// Records flagged LOGFLAG_DDL, records without DDL info and those with SystemTableID
			// of zero or less go to the marker branch at the bottom instead.
			if (
				m_ddlInfo != null && 
				m_ddlInfo.SystemTableID > 0 &&
				(FlagBits & LogRecord.LogRecordFlagBits.LOGFLAG_DDL) == 0
				)
			{
				// With ParseDDL off nothing inside runs and the record stays System, but the DML
				// stage at the end still runs.
				if (m_reader.ParseDDL)
				{
					// Version 8 and lower use system table IDs 1, 2 and 4 with the *_2000 info
					// classes; later versions use IDs 34, 54, 5 and 50 with the *_2005 classes in
					// the else branch.
					if (ServerVersion <= 8)
					{
						// Only an update of a sysobjects row is examined here (both images
						// present); a sysobjects insert or delete produces no classification on
						// this path.
						if (m_ddlInfo.SystemTableID == 1) // sysobjects
						{
							TableRow oldRow = m_ddlInfo.OldSystemTableRow;
							TableRow newRow = m_ddlInfo.NewSystemTableRow;
							if (oldRow != null && newRow != null)
							{
								ObjectInfo objectOld = new ObjectInfo_2000(oldRow, null, null);
								ObjectInfo objectNew = new ObjectInfo_2000(newRow, null, null);
								// Names are compared from the logged row images, so no catalog
								// lookup is needed to detect the rename itself.
								if (objectOld.Name != objectNew.Name)
								{
									m_changeType = ChangeType.DDL;
									m_commandType = LogCommandType.Rename;
									m_ddlInfo.Command = m_commandType;
									// A rename spans one record either side, so the old object is
									// read just before the change and the new one just after. The
									// third lookup argument is true for every object kind except
									// user tables.
									m_ddlInfo.BegLsn = CurrentLSN.PrevRecord();
									m_ddlInfo.EndLsn = CurrentLSN.NextRecord();
									m_ddlInfo.OldObjectInfo = m_reader.SysTables.GetObjectInfoById(
										m_ddlInfo.BegLsn, objectOld.ID,
										(objectOld.Type != ObjectType.UserTable) ? true : false);
									m_ddlInfo.NewObjectInfo = m_reader.SysTables.GetObjectInfoById(
										m_ddlInfo.EndLsn, objectNew.ID,
										(objectOld.Type != ObjectType.UserTable) ? true : false);
								}
							}
						}
						else if (m_ddlInfo.SystemTableID == 2) // sysindexes
						{
							TableRow oldRow = m_ddlInfo.OldSystemTableRow;
							TableRow newRow = m_ddlInfo.NewSystemTableRow;
							// Row inserted into sysindexes means an index or statistics create.
							// Index IDs 1 to 254 are accepted; 0, 255 and anything outside that
							// range are ignored.
							if (oldRow == null && newRow != null)
							{
								// The indid, id and status columns are read from the new image by
								// name; Convert.ToInt32 throws if a column value cannot be
								// converted.
								int indexID = Convert.ToInt32(newRow["indid"]);						
								if (indexID > 0 && indexID < 255) // index id
								{
									int objectID = Convert.ToInt32(newRow["id"]);
									int status = Convert.ToInt32(newRow["status"]);
									// Only rows without bit 0x0800 continue (hypothetical per the
									// inline note); others leave the record System.
									if ((status & 0x0800) == 0) // not hypothetical
									{
										// The create ends at the first same-transaction
										// LOP_MARK_DDL naming this object, searched forward until
										// commit or abort. Example: this record at Index 20,
										// record 21 belongs to another transaction and is skipped,
										// record 23 is a MARK_DDL of the same transaction for the
										// same object, so end is record 23's LSN. With no such
										// marker, end stays one record past this one.
										LogLSN beg = CurrentLSN;
										LogLSN end = CurrentLSN.NextRecord();
										for (long i = Index + 1; i < m_reader.Records.Count; ++i)
										{
											LogRecord log = m_reader.Records[i];
											if (log.TransactionID != this.TransactionID)
												continue;
											if (log.Operation == LogOperation.LOP_COMMIT_XACT
												|| log.Operation == LogOperation.LOP_ABORT_XACT)
												break;
											if (log.Operation == LogOperation.LOP_MARK_DDL
												&& (long)log.LOP_MARK_DDL_ObjectID == objectID)
											{
												end = log.CurrentLSN;
												break;
											}
										}
										// Reading at end sees the index as it stands after the
										// whole statement; bit 0x2000 clear (not internal per the
										// inline note) is required to report it.
										IndexInfo indexInfo = m_reader.SysTables.GetIndexInfo(end, objectID, indexID);
										if ((indexInfo.Status & 0x2000) == 0) // not internal
										{
											m_changeType = ChangeType.DDL;
											// Bit 0x20000000 chooses between the two commands: set
											// gives StatisticsCreate, clear gives IndexCreate. The
											// same test picks the drop command below.
											if ((indexInfo.Status & 0x20000000) != 0)
												m_commandType = LogCommandType.StatisticsCreate;
											else
												m_commandType = LogCommandType.IndexCreate;
											m_ddlInfo.Command = m_commandType;
											m_ddlInfo.BegLsn = beg;
											m_ddlInfo.EndLsn = end;
											// NewObjectInfo wraps the index itself, while
											// ParentInfo is the owning table read at beg.
											m_ddlInfo.NewObjectInfo = new ObjectInfo_2000(indexInfo);
											m_ddlInfo.IndexInfo = indexInfo;
											m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(beg, objectID, false);
										}
									}
								}
							}
							else if (oldRow != null && newRow == null)
							{
								// Row deleted from sysindexes: an index or statistics drop. The
								// index is read at CurrentLSN; a null result, bit 0x0020 or bit
								// 0x2000 set leaves the record unclassified.
								int indexID = Convert.ToInt32(oldRow["indid"]);						
								if (indexID > 0 && indexID < 255) // index id
								{
									int objectID = Convert.ToInt32(oldRow["id"]);
									IndexInfo indexInfo = m_reader.SysTables.GetIndexInfo(CurrentLSN, objectID, indexID);
									if (indexInfo != null && (indexInfo.Status & 0x0020) == 0 // not cluster index - drop table log
										&& (indexInfo.Status & 0x2000) == 0 // not internal
										)
									{
										m_changeType = ChangeType.DDL;
										if ((indexInfo.Status & 0x20000000) != 0)
											m_commandType = LogCommandType.StatisticsDrop;
										else
											m_commandType = LogCommandType.IndexDrop;
										m_ddlInfo.Command = m_commandType;
										// A drop covers the previous record up to this one.
										m_ddlInfo.BegLsn = CurrentLSN.PrevRecord();
										m_ddlInfo.EndLsn = CurrentLSN;
										m_ddlInfo.NewObjectInfo = new ObjectInfo_2000(indexInfo);
										m_ddlInfo.IndexInfo = indexInfo;
										m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(CurrentLSN, objectID, false);
									}
								}
							}
							else if (oldRow != null && newRow != null)
							{
								// Both images present: only a name change on a row without bit
								// 0x0020 is reported as Rename. Both IndexInfo_2000 objects are
								// built straight from the logged row images rather than from the
								// catalog, and the parent table is read at CurrentLSN with the
								// third argument true.
								int indexOldID = Convert.ToInt32(oldRow["indid"]);						
								if (indexOldID > 0 && indexOldID < 255) // index id
								{
									int objectID = Convert.ToInt32(oldRow["id"]);
									IndexInfo indexInfoOld = new IndexInfo_2000(m_ddlInfo.OldSystemTableRow, null);
									IndexInfo indexInfoNew = new IndexInfo_2000(m_ddlInfo.NewSystemTableRow, null);
									
									if ((indexInfoOld.Status & 0x0020) == 0 // not cluster index - drop table log
										&& indexInfoOld.Name != indexInfoNew.Name)
									{
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.Rename;
										m_ddlInfo.Command = m_commandType;
										m_ddlInfo.BegLsn = CurrentLSN.PrevRecord();
										m_ddlInfo.EndLsn = CurrentLSN.NextRecord();
										m_ddlInfo.OldObjectInfo = new ObjectInfo_2000(indexInfoOld);
										m_ddlInfo.NewObjectInfo = new ObjectInfo_2000(indexInfoNew);
										m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(CurrentLSN, objectID, true);
									}
								}
							}
						}
						else if (m_ddlInfo.SystemTableID == 4) // systypes
						{
							TableRow oldRow = m_ddlInfo.OldSystemTableRow;
							TableRow newRow = m_ddlInfo.NewSystemTableRow;
							// systypes insert becomes UddtCreate when the type resolves at
							// CurrentLSN; the span is this record to the next.
							if (oldRow == null && newRow != null)
							{
								int userTypeID = Convert.ToInt32(newRow["xusertype"]);
								TypeInfo typeInfo = m_reader.SysTables.GetTypeInfo(CurrentLSN, userTypeID);
								if (typeInfo != null)
								{
									m_changeType = ChangeType.DDL;
									m_commandType = LogCommandType.UddtCreate;
									m_ddlInfo.Command = m_commandType;
									m_ddlInfo.BegLsn = CurrentLSN;
									m_ddlInfo.EndLsn = CurrentLSN.NextRecord();
									m_ddlInfo.NewObjectInfo = new ObjectInfo_2000(typeInfo);
								}
							}
							else if (oldRow != null && newRow == null)
							{
								int userTypeID = Convert.ToInt32(oldRow["xusertype"]);
								// For a drop the type is read one record earlier, before its row
								// was removed; a null result leaves the record unclassified.
								TypeInfo typeInfo = m_reader.SysTables.GetTypeInfo(CurrentLSN.PrevRecord(), userTypeID);
								if (typeInfo != null)
								{
									m_changeType = ChangeType.DDL;
									m_commandType = LogCommandType.UddtDrop;
									m_ddlInfo.Command = m_commandType;
									m_ddlInfo.BegLsn = CurrentLSN.PrevRecord();
									m_ddlInfo.EndLsn = CurrentLSN;
									m_ddlInfo.OldObjectInfo = new ObjectInfo_2000(typeInfo);
								}
							}
							else if (oldRow != null && newRow != null)
							{
								int userTypeOld = Convert.ToInt32(oldRow["xusertype"]);
								// The rename is detected from the row images; the reported old and
								// new type info is then reread from the catalog at the LSNs on
								// either side.
								TypeInfo typeOld = new TypeInfo_2000(m_ddlInfo.OldSystemTableRow, null);
								TypeInfo typeNew = new TypeInfo_2000(m_ddlInfo.NewSystemTableRow, null);
								if (typeOld.Name != typeNew.Name)
								{
									m_changeType = ChangeType.DDL;
									m_commandType = LogCommandType.Rename;
									m_ddlInfo.Command = m_commandType;
									m_ddlInfo.BegLsn = CurrentLSN.PrevRecord();
									m_ddlInfo.EndLsn = CurrentLSN.NextRecord();
									m_ddlInfo.OldObjectInfo = new ObjectInfo_2005(m_reader.SysTables.GetTypeInfo(m_ddlInfo.BegLsn, typeOld.ID));
									m_ddlInfo.NewObjectInfo = new ObjectInfo_2005(m_reader.SysTables.GetTypeInfo(m_ddlInfo.EndLsn, typeNew.ID));
								}
							}
						}
					}
					else
					{
						// SystemTableID 34 is sys.objects. The insert, delete and update cases
						// below are separate if statements, but their null checks let at most one
						// of them match.
						if (m_ddlInfo.SystemTableID == 34) // sys.objects
						{
							TableRow oldRow = m_ddlInfo.OldSystemTableRow;
							TableRow newRow = m_ddlInfo.NewSystemTableRow;

							if (oldRow == null && newRow != null)
							{
								// Only the logged new row is decoded; its Type picks how the end
								// of the create statement is found. Unknown and any type not
								// listed produce no classification.
								ObjectInfo objectInfo = new ObjectInfo_2005(newRow, null, null);

								switch (objectInfo.Type)
								{
									case ObjectType.Unknown:
										break;

									case ObjectType.UserTable:
										{
											// Table create scans forward in this transaction,
											// stopping at commit, abort or a delete from
											// sys.objects, and ends at the first insert into table
											// 54. Example: this record at Index 40, record 41 from
											// another transaction is skipped, record 42 inserts
											// into table 54, so end is record 42's LSN. Without
											// such an insert end stays CurrentLSN.
											LogLSN beg = CurrentLSN;
											LogLSN end = CurrentLSN;
											for (long i = Index + 1; i < m_reader.Records.Count; ++i)
											{
												LogRecord log = m_reader.Records[i];
												if (log.TransactionID != this.TransactionID)
													continue;
												if (log.Operation == LogOperation.LOP_COMMIT_XACT
													|| log.Operation == LogOperation.LOP_ABORT_XACT
													|| ((log.Operation == LogOperation.LOP_DELETE_ROWS
														&& (log.m_ddlInfo != null
														&& log.m_ddlInfo.SystemTableID == 34))))
												{
													break;
												}
												if (log.Operation == LogOperation.LOP_INSERT_ROWS
													&& (log.m_ddlInfo != null
													&& log.m_ddlInfo.SystemTableID == 54))
												{
													end = log.CurrentLSN;
													break;
												}
											}

											m_changeType = ChangeType.DDL;
											m_commandType = LogCommandType.TableCreate;
											m_ddlInfo.Command = m_commandType;
											m_ddlInfo.BegLsn = beg;
											m_ddlInfo.EndLsn = end;
											// The table is read at end, after the last matched
											// record of the statement, rather than decoded from
											// this row.
											m_ddlInfo.NewObjectInfo = m_reader.SysTables.GetObjectInfoById(end, objectInfo.ID, false);
										}
										break;

									case ObjectType.PrimaryKey:
										{
											LogLSN beg = CurrentLSN;
											LogLSN end = CurrentLSN;
											for (long i = Index + 1; i < m_reader.Records.Count; ++i)
											{
												LogRecord log = m_reader.Records[i];
												if (log.TransactionID != this.TransactionID)
													continue;
												if (log.Operation == LogOperation.LOP_COMMIT_XACT
													|| log.Operation == LogOperation.LOP_ABORT_XACT
													|| ((log.Operation == LogOperation.LOP_DELETE_ROWS
														&& (log.m_ddlInfo != null
														&& log.m_ddlInfo.SystemTableID == 34))))
												{
													break;
												}
												// The primary key create ends at the first
												// same-transaction update of table 54 whose new
												// status has bit 0x020 set. NewSystemTableRow is
												// indexed without a null check, so such updates must
												// carry a new image.
												if (log.Operation == LogOperation.LOP_MODIFY_ROW
													&& (log.m_ddlInfo != null
													&& log.m_ddlInfo.SystemTableID == 54) // sysidxstats
													&& (Convert.ToInt32(log.m_ddlInfo.NewSystemTableRow["status"]) & 0x020) != 0) // SLO_PKCNSTR
												{
													end = log.CurrentLSN;
													break;
												}
											}

											m_changeType = ChangeType.DDL;
											m_commandType = LogCommandType.PrimaryKeyCreate;
											m_ddlInfo.Command = m_commandType;
											m_ddlInfo.BegLsn = beg;
											m_ddlInfo.EndLsn = end;
											m_ddlInfo.NewObjectInfo = m_reader.SysTables.GetObjectInfoById(end, objectInfo.ID, false);
											// ParentInfo is the table carrying the key, found
											// through ParentId.
											m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(end, objectInfo.ParentId, false);
										}
										break;

									case ObjectType.ForeignKey:
										{
											// Unlike the cases above, a delete from sys.objects
											// does not stop this scan. A same-transaction
											// sys.objects update moves end and stops once its row
											// is this key's own ID, and an insert into table 74
											// moves end. Any other operation on either table stops
											// the scan; records without DDL info are passed over.
											// Example: 51 updates id 300, 52 inserts into 74, 53
											// updates this key's id, giving end at 53.
											LogLSN beg = CurrentLSN;
											LogLSN end = CurrentLSN;
											for (long i = Index + 1; i < m_reader.Records.Count; ++i)
											{
												LogRecord log = m_reader.Records[i];
												if (log.TransactionID != this.TransactionID)
													continue;
												if (log.Operation == LogOperation.LOP_COMMIT_XACT
													|| log.Operation == LogOperation.LOP_ABORT_XACT)
												{
													break;
												}
												if (log.m_ddlInfo != null)
												{
													if (log.m_ddlInfo.SystemTableID == 34)
													{
														if (log.Operation != LogOperation.LOP_MODIFY_ROW) // sys.objects
															break;
														end = log.CurrentLSN;
														if (Convert.ToInt32(log.m_ddlInfo.NewSystemTableRow["id"]) == objectInfo.ID) // find out if it was child table
															break;
													}
													if (log.m_ddlInfo.SystemTableID == 74) // rowset$5
													{
														if (log.Operation != LogOperation.LOP_INSERT_ROWS) // creation
															break;
														end = log.CurrentLSN;
													}
												}
											}

											m_changeType = ChangeType.DDL;
											m_commandType = LogCommandType.ForeignKeyCreate;
											m_ddlInfo.Command = m_commandType;
											m_ddlInfo.BegLsn = beg;
											m_ddlInfo.EndLsn = end;
											// When GetForeignKeyInfo returns null the generic
											// object info, read with the third argument true, is
											// used instead.
											ForeignKeyInfo foreign = m_reader.SysTables.GetForeignKeyInfo(end, objectInfo.ID);
											if (foreign != null)
												m_ddlInfo.NewObjectInfo = foreign;
											else
												m_ddlInfo.NewObjectInfo = m_reader.SysTables.GetObjectInfoById(end, objectInfo.ID, true); // from sys.objects
											m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(end, objectInfo.ParentId, false);
										}
										break;

									// Module and constraint creates share one scan: the statement
									// ends at the first same-transaction insert into table 60
									// (sys.sysobjvalues), and a delete from sys.objects stops the
									// search first.
									case ObjectType.CheckConstaraint:
									case ObjectType.DefaultConstaraint:
									case ObjectType.StoredProcedure:
									case ObjectType.ReplicationProcedure:
									case ObjectType.ExtendedProcedure:
									case ObjectType.ScalarFunction:
									case ObjectType.InlineFunction:
									case ObjectType.TableFunction:
									case ObjectType.Rule:
									case ObjectType.Trigger:
									case ObjectType.TriggerDatabase:
									case ObjectType.TriggerServer:
									case ObjectType.View:
										{
											LogLSN beg = CurrentLSN;
											LogLSN end = CurrentLSN;
											for (long i = Index + 1; i < m_reader.Records.Count; ++i)
											{
												LogRecord log = m_reader.Records[i];
												if (log.TransactionID != this.TransactionID)
													continue;
												if (log.Operation == LogOperation.LOP_COMMIT_XACT
													|| log.Operation == LogOperation.LOP_ABORT_XACT
													|| ((log.Operation == LogOperation.LOP_DELETE_ROWS)
														&& (log.m_ddlInfo != null
														&& log.m_ddlInfo.SystemTableID == 34))) // delete - exit from constraint creation
												{
													break;
												}
												if ((log.Operation == LogOperation.LOP_INSERT_ROWS)
													&& (log.m_ddlInfo != null
													&& log.m_ddlInfo.SystemTableID == 60)) // sys.sysobjvalues
												{
													end = log.CurrentLSN;
													// The nested loop does not skip other transactions:
													// the first record that is not a non-DDL-flagged
													// update of this object's sys.objects row ends it,
													// whoever owns it. Example: insert into 60 at Index
													// 71, records 72 and 73 update this object's
													// sys.objects row, record 74 is a commit, so end is
													// record 73's LSN.
													for (long j = i + 1; j < m_reader.Records.Count; ++j) // find out next modify to sys.objects - non-data
													{
														LogRecord l = m_reader.Records[j];
														if (l.Operation != LogOperation.LOP_MODIFY_ROW
															|| ((l.FlagBits & LogRecord.LogRecordFlagBits.LOGFLAG_DDL) != 0) // хак - проверять FlagBits надо согласно его значениям
															|| (l.m_ddlInfo == null
															|| l.m_ddlInfo.SystemTableID != 34)
															|| l.m_ddlInfo.NewSystemTableRow == null
															|| Convert.ToInt32(l.m_ddlInfo.NewSystemTableRow["id"]) != objectInfo.ID)
															break;
														end = l.CurrentLSN;
													}
													break;
												}
											}

											m_changeType = ChangeType.DDL;
											// Maps the object type to a create command. For
											// defaults, ParentId 0 gives DefaultCreate and any
											// other value DefaultConstraintCreate.
											switch (objectInfo.Type)
											{
												case ObjectType.View:
													m_commandType = LogCommandType.ViewCreate;
													break;
												case ObjectType.Trigger:
												case ObjectType.TriggerDatabase:
												case ObjectType.TriggerServer:
													m_commandType = LogCommandType.TriggerCreate;
													break;
												case ObjectType.Rule:
													m_commandType = LogCommandType.RuleCreate;
													break;
												case ObjectType.StoredProcedure:
												case ObjectType.ReplicationProcedure:
												case ObjectType.ExtendedProcedure:
													m_commandType = LogCommandType.ProcCreate;
													break;
												case ObjectType.ScalarFunction:
												case ObjectType.InlineFunction:
												case ObjectType.TableFunction:
													m_commandType = LogCommandType.FuncCreate;
													break;
												case ObjectType.DefaultConstaraint:
													if (objectInfo.ParentId != 0)
														m_commandType = LogCommandType.DefaultConstraintCreate;
													else
														m_commandType = LogCommandType.DefaultCreate;
													break;
												case ObjectType.CheckConstaraint:
													m_commandType = LogCommandType.CheckConstraintCreate;
													break;
											}
											m_ddlInfo.Command = m_commandType;
											m_ddlInfo.BegLsn = beg;
											m_ddlInfo.EndLsn = end;
											m_ddlInfo.NewObjectInfo = m_reader.SysTables.GetObjectInfoById(end, objectInfo.ID, false);
											// ParentInfo is filled only for objects with a
											// non-zero ParentId; otherwise it is left as it was.
											if (objectInfo.ParentId != 0)
												m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(end, objectInfo.ParentId, false);
										}
										break;
								}
							}

							// sys.objects row deleted: the old image's Type chooses how far back
							// the statement began; in every case below end is this record.
							if (oldRow != null && newRow == null)
							{
								ObjectInfo objectInfo = new ObjectInfo_2005(m_ddlInfo.OldSystemTableRow, null, null);

								switch (objectInfo.Type)
								{
									case ObjectType.Unknown:
										break;

									case ObjectType.UserTable:
										{
											LogLSN beg = CurrentLSN;
											LogLSN end = CurrentLSN;
											// beg is assigned before the transaction check, so it
											// follows every record visited and ends on the one
											// where the scan stops, or on record 0. The scan stops
											// at this transaction's LOP_BEGIN_XACT or at its
											// delete from table 54. In the second case the inner
											// scan moves beg forward to the first delete from
											// table 41 or 60 before this record, or to the record
											// just before this one. Example: Index 30, 29 deletes
											// from 41, 28 deletes from 54, giving beg at 29.
											for (long i = Index - 1; i >= 0; --i)
											{
												LogRecord log = m_reader.Records[i];
												beg = log.CurrentLSN;
												if (log.TransactionID != this.TransactionID)
													continue;
												if (log.Operation == LogOperation.LOP_BEGIN_XACT)
													break;

												if (log.Operation == LogOperation.LOP_DELETE_ROWS
													&& (log.m_ddlInfo != null
													&& log.m_ddlInfo.SystemTableID == 54)) // sysidxstats
												{
													// This inner scan does not filter by transaction, so
													// a matching delete from another transaction also
													// stops it.
													for (long j = log.Index + 1; j < Index; ++j)
													{
														LogRecord l = m_reader.Records[j];
														beg = l.CurrentLSN;
														if (l.Operation == LogOperation.LOP_DELETE_ROWS
															&& (l.m_ddlInfo != null
															&& (l.m_ddlInfo.SystemTableID == 41 // syscolpars
															|| l.m_ddlInfo.SystemTableID == 60))) // sysobjvalues
														{
															break;
														}
													}
													break;
												}
											}

											m_changeType = ChangeType.DDL;
											m_commandType = LogCommandType.TableDrop;
											m_ddlInfo.Command = m_commandType;
											m_ddlInfo.BegLsn = beg;
											m_ddlInfo.EndLsn = end;
											// The old table is read at beg so it reflects the
											// catalog before the drop began.
											m_ddlInfo.OldObjectInfo = m_reader.SysTables.GetObjectInfoById(beg, objectInfo.ID, false);
										}
										break;

									case ObjectType.PrimaryKey:
										{
											LogLSN beg = CurrentLSN;
											LogLSN end = CurrentLSN;
											// Walks back to this transaction's LOP_BEGIN_XACT, or
											// to its delete from table 54 of the parent table's
											// row with status bit 0x020. beg ends on that record.
											// OldSystemTableRow is indexed without a null check.
											for (long i = Index - 1; i >= 0; --i) // creation
											{
												LogRecord log = m_reader.Records[i];
												beg = log.CurrentLSN;
												if (log.TransactionID != this.TransactionID)
													continue;
												if (log.Operation == LogOperation.LOP_BEGIN_XACT
													|| (log.Operation == LogOperation.LOP_DELETE_ROWS
														&& (log.m_ddlInfo != null
														&& log.m_ddlInfo.SystemTableID == 54) // sysidxstats
														&& Convert.ToInt32(log.m_ddlInfo.OldSystemTableRow["id"]) == objectInfo.ParentId
														&& (Convert.ToInt32(log.m_ddlInfo.OldSystemTableRow["status"]) & 0x020) != 0 // SLO_PKCNSTR
														))
													break;
											}

											m_changeType = ChangeType.DDL;
											m_commandType = LogCommandType.PrimaryKeyDrop;
											m_ddlInfo.Command = m_commandType;
											m_ddlInfo.BegLsn = beg;
											m_ddlInfo.EndLsn = end;
											m_ddlInfo.OldObjectInfo = m_reader.SysTables.GetObjectInfoById(beg, objectInfo.ID, false);
											m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(beg, objectInfo.ParentId, false);
										}
										break;

									case ObjectType.ForeignKey:
										{
											// Mirror of the foreign key create scan, walking
											// backward. A sys.objects update of another ID moves
											// beg and continues, one for this key's ID stops
											// there, and deletes from table 74 move beg. Any other
											// operation on those tables stops the scan. beg is
											// also set at the top of each iteration, so it always
											// ends on the record where the loop stops.
											LogLSN beg = CurrentLSN;
											LogLSN end = CurrentLSN;
											for (long i = Index - 1; i >= 0; --i) // creation
											{
												LogRecord log = m_reader.Records[i];
												beg = log.CurrentLSN;
												if (log.TransactionID != this.TransactionID)
													continue;
												if (log.Operation == LogOperation.LOP_BEGIN_XACT)
													break;
												if (log.m_ddlInfo != null)
												{
													if (log.m_ddlInfo.SystemTableID == 34)
													{
														if (log.Operation != LogOperation.LOP_MODIFY_ROW) // sys.objects
															break;
														beg = log.CurrentLSN;
														if (Convert.ToInt32(log.m_ddlInfo.NewSystemTableRow["id"]) != objectInfo.ID) // find out if it was child table
															continue;
														break;
													}
													if (log.m_ddlInfo.SystemTableID == 74) // rowset$5
													{
														if (log.Operation != LogOperation.LOP_DELETE_ROWS) // drop
															break;
														beg = log.CurrentLSN;
													}
												}
											}

											m_changeType = ChangeType.DDL;
											m_commandType = LogCommandType.ForeignKeyDrop;
											m_ddlInfo.Command = m_commandType;
											m_ddlInfo.BegLsn = beg;
											m_ddlInfo.EndLsn = end;
											// The key is read at beg, while it still exists; a
											// null result falls back to the generic object info.
											ForeignKeyInfo foreign = m_reader.SysTables.GetForeignKeyInfo(beg, objectInfo.ID);
											if (foreign != null)
												m_ddlInfo.OldObjectInfo = foreign;
											else
												m_ddlInfo.OldObjectInfo = m_reader.SysTables.GetObjectInfoById(beg, objectInfo.ID, true); // from sys.objects
											m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(beg, objectInfo.ParentId, false);
										}
										break;

									case ObjectType.CheckConstaraint:
									case ObjectType.DefaultConstaraint:
									case ObjectType.StoredProcedure:
									case ObjectType.ReplicationProcedure:
									case ObjectType.ExtendedProcedure:
									case ObjectType.ScalarFunction:
									case ObjectType.InlineFunction:
									case ObjectType.TableFunction:
									case ObjectType.Rule:
									case ObjectType.Trigger:
									case ObjectType.TriggerDatabase:
									case ObjectType.TriggerServer:
									case ObjectType.View:
										{
											LogLSN beg = CurrentLSN;
											LogLSN end = CurrentLSN;
											for (long i = Index - 1; i >= 0; --i) // creation
											{
												LogRecord log = m_reader.Records[i];
												beg = log.CurrentLSN;
												if (log.TransactionID != this.TransactionID)
													continue;
												if (log.Operation == LogOperation.LOP_BEGIN_XACT)
													break;
												// Objects with ParentId 0 start at the delete from
												// table 60; objects with a parent start at the
												// preceding sys.objects update, per the inline
												// notes. beg ends on the stopping record or on
												// record 0.
												if (objectInfo.ParentId == 0) // constraint delete deletes sysobjvals
												{
													if (log.Operation == LogOperation.LOP_DELETE_ROWS
														&& (log.m_ddlInfo != null
														&& log.m_ddlInfo.SystemTableID == 60)) // sys.sysobjvalues
													{
														break;
													}
												}
												else // constraint - delete not delete sysobjvals
												{
													if ((log.Operation == LogOperation.LOP_MODIFY_ROW
														&& (log.m_ddlInfo != null
														&& log.m_ddlInfo.SystemTableID == 34)) // sys.objects
														)
													{
														break;
													}
												}
											}

											// Same type mapping as the create case, with drop
											// commands.
											m_changeType = ChangeType.DDL;
											switch (objectInfo.Type)
											{
												case ObjectType.View:
													m_commandType = LogCommandType.ViewDrop;
													break;
												case ObjectType.Trigger:
												case ObjectType.TriggerDatabase:
												case ObjectType.TriggerServer:
													m_commandType = LogCommandType.TriggerDrop;
													break;
												case ObjectType.Rule:
													m_commandType = LogCommandType.RuleDrop;
													break;
												case ObjectType.StoredProcedure:
												case ObjectType.ReplicationProcedure:
												case ObjectType.ExtendedProcedure:
													m_commandType = LogCommandType.ProcDrop;
													break;
												case ObjectType.ScalarFunction:
												case ObjectType.InlineFunction:
												case ObjectType.TableFunction:
													m_commandType = LogCommandType.FuncDrop;
													break;
												case ObjectType.DefaultConstaraint:
													if (objectInfo.ParentId != 0)
														m_commandType = LogCommandType.DefaultConstraintDrop;
													else
														m_commandType = LogCommandType.DefaultDrop;
													break;
												case ObjectType.CheckConstaraint:
													m_commandType = LogCommandType.CheckConstraintDrop;
													break;
											}
											m_ddlInfo.Command = m_commandType;
											m_ddlInfo.BegLsn = beg;
											m_ddlInfo.EndLsn = end;
											m_ddlInfo.OldObjectInfo = m_reader.SysTables.GetObjectInfoById(beg, objectInfo.ID, false);
											if (objectInfo.ParentId != 0)
												m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(beg, objectInfo.ParentId, false);
										}
										break;
								}
							}

							// sys.objects row updated: a name change is a rename. Otherwise a
							// non-DDL-flagged LOP_MODIFY_ROW whose LOP_MODIFY_ROW_Offset is 36 or
							// more may be a module or table ALTER, confirmed by scanning forward.
							if (oldRow != null && newRow != null)
							{
								ObjectInfo objectOld = new ObjectInfo_2005(m_ddlInfo.OldSystemTableRow, null, null);
								ObjectInfo objectNew = new ObjectInfo_2005(m_ddlInfo.NewSystemTableRow, null, null);
								if (objectOld.Name != objectNew.Name)
								{
									m_changeType = ChangeType.DDL;
									m_commandType = LogCommandType.Rename;
									m_ddlInfo.Command = m_commandType;
									m_ddlInfo.BegLsn = CurrentLSN.PrevRecord();
									m_ddlInfo.EndLsn = CurrentLSN.NextRecord();
									m_ddlInfo.OldObjectInfo = m_reader.SysTables.GetObjectInfoById(
										m_ddlInfo.BegLsn, objectOld.ID,
										(objectOld.Type != ObjectType.UserTable) ? true : false);
									m_ddlInfo.NewObjectInfo = m_reader.SysTables.GetObjectInfoById(
										m_ddlInfo.EndLsn, objectNew.ID,
										(objectOld.Type != ObjectType.UserTable) ? true : false);
								}
								else if (Operation == LogOperation.LOP_MODIFY_ROW 
									&& ((FlagBits & LogRecord.LogRecordFlagBits.LOGFLAG_DDL) == 0) // хак - проверять FlagBits надо согласно его значениям
									&& LOP_MODIFY_ROW_Offset >= 36) // alter changes another row in sysschobjs
								{
									switch (objectOld.Type)
									{
										case ObjectType.StoredProcedure:
										case ObjectType.ReplicationProcedure:
										case ObjectType.ScalarFunction:
										case ObjectType.InlineFunction:
										case ObjectType.TableFunction:
										case ObjectType.Trigger:
										case ObjectType.TriggerDatabase:
										case ObjectType.TriggerServer:
										case ObjectType.View:
											{
												// Module alter is confirmed only by this pattern
												// later in the transaction: a delete from table 60
												// of this object's row with valclass 1, followed in
												// the same transaction directly by an insert into
												// table 60 with the same objid and valclass. Any
												// other same-transaction record on table 60 or 34
												// first, or a commit or abort, ends the search with
												// alter false.
												bool alter = false;
												LogLSN beg = CurrentLSN;
												LogLSN end = CurrentLSN;
												for (long i = Index + 1; i < m_reader.Records.Count; ++i)
												{
													LogRecord log = m_reader.Records[i];
													end = log.CurrentLSN;
													if (log.TransactionID != this.TransactionID)
														continue;
													if (log.Operation == LogOperation.LOP_COMMIT_XACT
														|| (log.Operation == LogOperation.LOP_ABORT_XACT))
														break;
													if ((log.Operation == LogOperation.LOP_DELETE_ROWS)
														&& (log.m_ddlInfo != null
														&& log.m_ddlInfo.SystemTableID == 60)
														&& Convert.ToInt32(log.m_ddlInfo.OldSystemTableRow["objid"]) == objectOld.ID
														&& Convert.ToInt32(log.m_ddlInfo.OldSystemTableRow["valclass"]) == 1
														)
													{
														// end follows each record visited here, including
														// other-transaction ones, and is then extended over
														// directly following same-transaction updates of
														// this object's sys.objects row. Example: 101
														// deletes from 60, 102 inserts into 60, 103 updates
														// this object's sys.objects row, 104 commits, so end
														// is 103's LSN.
														for (long j = log.Index + 1; j < m_reader.Records.Count; ++j)
														{
															LogRecord l = m_reader.Records[j];
															end = l.CurrentLSN;
															if (l.TransactionID != this.TransactionID)
																continue;
															if (l.m_ddlInfo == null
																|| l.Operation != LogOperation.LOP_INSERT_ROWS
																|| l.m_ddlInfo.SystemTableID != 60
																|| Convert.ToInt32(l.m_ddlInfo.NewSystemTableRow["objid"]) != objectOld.ID
																|| Convert.ToInt32(l.m_ddlInfo.NewSystemTableRow["valclass"]) != 1
																)
																break;
															alter = true;
															for (long k = j + 1; k < m_reader.Records.Count; ++k)
															{
																LogRecord m = m_reader.Records[k];
																if (m.TransactionID != this.TransactionID)
																	continue;
																if ((m.Operation != LogOperation.LOP_MODIFY_ROW
																	|| ((m.FlagBits & LogRecord.LogRecordFlagBits.LOGFLAG_DDL) != 0) // хак - проверять FlagBits надо согласно его значениям
																	|| m.m_ddlInfo == null
																	|| m.m_ddlInfo.SystemTableID != 34 // sys.objects
																	|| Convert.ToInt32(m.m_ddlInfo.NewSystemTableRow["id"]) != objectNew.ID)
																	)
																	break;
																end = m.CurrentLSN;
															}
															break;
														}
														break;
													}
													if (log.m_ddlInfo != null
														&& (log.m_ddlInfo.SystemTableID == 60 || log.m_ddlInfo.SystemTableID == 34)
														)
													{
														break;
													}
												}
												// This break leaves the type switch, so without the
												// pattern the record keeps System.
												if (!alter)
													break;

												m_changeType = ChangeType.DDL;
												switch (objectOld.Type)
												{
													case ObjectType.View:
														m_commandType = LogCommandType.ViewAlter;
														break;
													case ObjectType.Trigger:
													case ObjectType.TriggerDatabase:
													case ObjectType.TriggerServer:
														m_commandType = LogCommandType.TriggerAlter;
														break;
													case ObjectType.StoredProcedure:
													case ObjectType.ReplicationProcedure:
														m_commandType = LogCommandType.ProcAlter;
														break;
													case ObjectType.ScalarFunction:
													case ObjectType.InlineFunction:
													case ObjectType.TableFunction:
														m_commandType = LogCommandType.FuncAlter;
														break;
												}
												m_ddlInfo.Command = m_commandType;
												m_ddlInfo.BegLsn = beg;
												m_ddlInfo.EndLsn = end;
												m_ddlInfo.OldObjectInfo = m_reader.SysTables.GetObjectInfoById(beg, objectOld.ID, true);
												m_ddlInfo.NewObjectInfo = m_reader.SysTables.GetObjectInfoById(end, objectNew.ID, true);
											}
											break;

										case ObjectType.UserTable:
											{
												bool alter = false;
												LogLSN beg = CurrentLSN;
												LogLSN end = CurrentLSN;
												// The pre-scan examines only the first
												// same-transaction record after this one. Its
												// allocation unit must map through GetAuidInfo to
												// object 41, and its operation picks the column
												// command: insert gives Create, delete gives Drop,
												// either modify gives Alter. Any other operation, a
												// failed lookup or another object leaves None, and
												// nothing is classified.
												DDLCommandType commandType = DDLCommandType.None;
												// pre scan and find out type of ddl command
												for (long i = Index + 1; i < m_reader.Records.Count; ++i)
												{
													LogRecord log = m_reader.Records[i];
													if (log.TransactionID != this.TransactionID)
														continue;
													if (log.Operation != LogOperation.LOP_MODIFY_COLUMNS
														&& log.Operation != LogOperation.LOP_MODIFY_ROW
														&& log.Operation != LogOperation.LOP_INSERT_ROWS
														&& log.Operation != LogOperation.LOP_DELETE_ROWS)
														break;
													long allocUnitID;
													int objectID;
													int indexID;
													if (!m_reader.SysTables.GetAuidInfo(log.CurrentLSN, log.AllocUnitID, out allocUnitID, out objectID, out indexID))
														break;
													if (objectID != 41) // column
														break;
													switch (log.Operation)
													{
														case LogOperation.LOP_INSERT_ROWS:
															commandType = DDLCommandType.Create;
															break;
														case LogOperation.LOP_DELETE_ROWS:
															commandType = DDLCommandType.Drop;
															break;
														default:
															commandType = DDLCommandType.Alter;
															break;
													}
													break;
												}

												// Column alter: the first same-transaction record
												// must be a modify of table 41, and end becomes its
												// LSN. alter is true only if ColumnInfo.TestChanged
												// reports a difference or the default or check
												// constraint ID changed.
												if (commandType == DDLCommandType.Alter)
												{
													for (long i = Index + 1; i < m_reader.Records.Count; ++i)
													{
														LogRecord log = m_reader.Records[i];
														end = log.CurrentLSN;
														if (log.TransactionID != this.TransactionID)
															continue;
														if (log.Operation != LogOperation.LOP_MODIFY_COLUMNS
															&& log.Operation != LogOperation.LOP_MODIFY_ROW)
															break;
														if (log.m_ddlInfo == null
															|| log.m_ddlInfo.SystemTableID != 41) // syscolpars
															break;
														ColumnInfo oldCol = new ColumnInfo_2005(log.m_ddlInfo.OldSystemTableRow);
														ColumnInfo newCol = new ColumnInfo_2005(log.m_ddlInfo.NewSystemTableRow);
														alter = (ColumnInfo.TestChanged(oldCol, newCol)
															|| (oldCol.DefaultId != newCol.DefaultId)
															|| (oldCol.CheckId != newCol.CheckId)
														);
														break;
													}
												}
												else if (commandType == DDLCommandType.Create)
												{
													// Column add: each same-transaction insert into 41
													// sets alter and moves end, and inserts into 60 move
													// end. Other records on 34 or 41 stop the scan,
													// except a sys.objects update, which starts the
													// nested scan below before stopping. Records on
													// other tables are passed over.
													for (long i = Index + 1; i < m_reader.Records.Count; ++i)
													{
														LogRecord log = m_reader.Records[i];
														if (log.TransactionID != this.TransactionID)
															continue;
														if (log.Operation == LogOperation.LOP_COMMIT_XACT
															|| (log.Operation == LogOperation.LOP_ABORT_XACT))
															break;
														if (log.Operation == LogOperation.LOP_INSERT_ROWS
															&& log.m_ddlInfo != null
															&& log.m_ddlInfo.SystemTableID == 41)
														{
															alter = true;
															end = log.CurrentLSN;
														}
														else if (log.Operation == LogOperation.LOP_INSERT_ROWS
															&& log.m_ddlInfo != null
															&& log.m_ddlInfo.SystemTableID == 60)
														{
															end = log.CurrentLSN;
														}
														else
														{
															if (log.m_ddlInfo != null
																&& (log.m_ddlInfo.SystemTableID == 34
																|| log.m_ddlInfo.SystemTableID == 41))
															{
																if (log.Operation != LogOperation.LOP_MODIFY_ROW
																	|| log.m_ddlInfo.SystemTableID != 34)
																	break;
																// Skips further sys.objects updates and takes end
																// from an insert into table 60 if that is the next
																// same-transaction record; anything else stops it
																// unchanged.
																for (long j = i + 1; j < m_reader.Records.Count; ++j)
																{
																	LogRecord l = m_reader.Records[j];
																	if (l.TransactionID != this.TransactionID)
																		continue;
																	if (l.Operation == LogOperation.LOP_MODIFY_ROW
																		&& l.m_ddlInfo != null
																		&& l.m_ddlInfo.SystemTableID == 34)
																	{
																		continue;
																	}
																	if (l.Operation == LogOperation.LOP_INSERT_ROWS
																		&& l.m_ddlInfo != null
																		&& l.m_ddlInfo.SystemTableID == 60)
																	{
																		end = l.CurrentLSN;
																		break;
																	}
																	break;
																}
																break;
															}
														}
													}
												}
												else if (commandType == DDLCommandType.Drop)
												{
													// Column drop: each same-transaction delete from
													// table 41 sets alter, and any other record on table
													// 34 or 41 stops the scan, as do commit and abort.
													for (long i = Index + 1; i < m_reader.Records.Count; ++i)
													{
														LogRecord log = m_reader.Records[i];
														if (log.TransactionID != this.TransactionID)
															continue;
														if (log.Operation == LogOperation.LOP_COMMIT_XACT
															|| (log.Operation == LogOperation.LOP_ABORT_XACT))
															break;
														if (log.Operation == LogOperation.LOP_DELETE_ROWS
															&& (log.m_ddlInfo != null
															&& log.m_ddlInfo.SystemTableID == 41)
															)
														{
															alter = true;
															// end is placed one record past the last column
															// delete, not on it.
															end = log.CurrentLSN.NextRecord();
														}
														else
														{
															if (log.m_ddlInfo != null
																&& (log.m_ddlInfo.SystemTableID == 34
																|| log.m_ddlInfo.SystemTableID == 41)
																)
															{
																break;
															}
														}
													}
												}

												// Break leaves the switch, so a pattern that set no
												// alter keeps the record System.
												if (!alter)
													break;

												m_changeType = ChangeType.DDL;
												m_commandType = LogCommandType.TableAlter;
												m_ddlInfo.Command = m_commandType;
												m_ddlInfo.BegLsn = beg;
												m_ddlInfo.EndLsn = end;
												m_ddlInfo.OldObjectInfo = m_reader.SysTables.GetObjectInfoById(beg, objectOld.ID, false);
												m_ddlInfo.NewObjectInfo = m_reader.SysTables.GetObjectInfoById(end, objectNew.ID, false);
											}
											break;

									}
								}
							}
						}
						else if (m_ddlInfo.SystemTableID == 54) // sys.sysidxstats
						{
							// Index or statistics create on later versions; index ID 0 is ignored.
							// The forward scan extends end over updates of this index's row in
							// table 54 and over any change keyed to the same object and index in
							// tables 60 and 55. An insert or delete of that table 54 row stops the
							// scan.
							if (m_ddlInfo.OldSystemTableRow == null
								&& m_ddlInfo.NewSystemTableRow != null)
							{
								int indexID = Convert.ToInt32(m_ddlInfo.NewSystemTableRow["indid"]);
								if (indexID >= 1) // index id
								{
									int objectID = Convert.ToInt32(m_ddlInfo.NewSystemTableRow["id"]);
									LogLSN beg = CurrentLSN;
									LogLSN end = CurrentLSN;
									for (long i = Index + 1; i < m_reader.Records.Count; ++i)
									{
										LogRecord log = m_reader.Records[i];
										if (log.TransactionID != this.TransactionID)
											continue;
										if (log.Operation == LogOperation.LOP_COMMIT_XACT
											|| log.Operation == LogOperation.LOP_ABORT_XACT)
											break;
										// Deletes carry only an old image and other operations a
										// new one, so the row to test is chosen by operation.
										TableRow row = null;
										if (log.m_ddlInfo != null
											&& log.m_ddlInfo.SystemTableID == 54)
										{
											if (log.Operation == LogOperation.LOP_DELETE_ROWS)
												row = log.m_ddlInfo.OldSystemTableRow;
											else
												row = log.m_ddlInfo.NewSystemTableRow;
											if (Convert.ToInt32(row["id"]) == objectID
												&& Convert.ToInt32(row["indid"]) == indexID)
											{
												if (log.Operation == LogOperation.LOP_INSERT_ROWS
													|| log.Operation == LogOperation.LOP_DELETE_ROWS)
													break;
												end = log.CurrentLSN;
											}
										}
										else if (log.m_ddlInfo != null
											&& log.m_ddlInfo.SystemTableID == 60)
										{
											if (log.Operation == LogOperation.LOP_DELETE_ROWS)
												row = log.m_ddlInfo.OldSystemTableRow;
											else
												row = log.m_ddlInfo.NewSystemTableRow;
											if (Convert.ToInt32(row["objid"]) == objectID
												&& Convert.ToInt32(row["subobjid"]) == indexID)
											{
												end = log.CurrentLSN;
											}
										}
										else if (log.m_ddlInfo != null
											&& log.m_ddlInfo.SystemTableID == 55)
										{
											if (log.Operation == LogOperation.LOP_DELETE_ROWS)
												row = log.m_ddlInfo.OldSystemTableRow;
											else
												row = log.m_ddlInfo.NewSystemTableRow;
											if (Convert.ToInt32(row["idmajor"]) == objectID
												&& Convert.ToInt32(row["idminor"]) == indexID)
											{
												end = log.CurrentLSN;
											}
										}
									}
									IndexInfo indexInfo = m_reader.SysTables.GetIndexInfo(end, objectID, indexID);
									// The index is reported if bit 0x01 is set, or bit 0x20000000
									// is set with 0x2000 clear, and it is a heap or has bit 0x20
									// clear. Its parent must also resolve and not be a system
									// object.
									if (((indexInfo.Status & 0x01) != 0
										|| ((indexInfo.Status & 0x20000000) != 0 && (indexInfo.Status & 0x2000) == 0))
										&& (indexInfo.Type == IndexType.HEAP
										|| (indexInfo.Status  & 0x20) == 0)) // heap or non-internal and non pk constraint
									{
										m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(end, objectID, false);
										if (m_ddlInfo.ParentInfo != null && m_ddlInfo.ParentInfo.IsSystem == false)
										{
											m_changeType = ChangeType.DDL;
											if ((indexInfo.Status & 0x20000000) != 0)
												m_commandType = LogCommandType.StatisticsCreate;
											else
												m_commandType = LogCommandType.IndexCreate;
											m_ddlInfo.Command = m_commandType;
											m_ddlInfo.BegLsn = beg;
											m_ddlInfo.EndLsn = end;
											m_ddlInfo.IndexInfo = indexInfo;
											m_ddlInfo.NewObjectInfo = new ObjectInfo_2005(indexInfo);
										}
									}
								}
							}
							else if (m_ddlInfo.OldSystemTableRow != null
								&& m_ddlInfo.NewSystemTableRow == null)
							{
								// The index is read one record before this delete, while it still
								// exists, and must pass the same status test as the create case.
								int objectID = Convert.ToInt32(m_ddlInfo.OldSystemTableRow["id"]);
								int indexID = Convert.ToInt32(m_ddlInfo.OldSystemTableRow["indid"]);
								IndexInfo indexInfo = m_reader.SysTables.GetIndexInfo(CurrentLSN.PrevRecord(), objectID, indexID);
								if (indexID >= 1
									&& (((indexInfo.Status & 0x01) != 0
									|| ((indexInfo.Status & 0x20000000) != 0 && (indexInfo.Status & 0x2000) == 0))
									&& (indexInfo.Type == IndexType.HEAP
									|| (indexInfo.Status  & 0x20) == 0)))
								{
									LogLSN beg = CurrentLSN;
									LogLSN end = CurrentLSN.NextRecord();
									// end starts one record past this one and moves to the first
									// same-transaction delete from table 60 for this object.
									// Commit, abort or a new insert into table 54 stop the search
									// first.
									for (long i = Index + 1; i < m_reader.Records.Count; ++i)
									{
										LogRecord log = m_reader.Records[i];
										if (log.TransactionID != this.TransactionID)
											continue;
										if (log.Operation == LogOperation.LOP_COMMIT_XACT
											|| log.Operation == LogOperation.LOP_ABORT_XACT
											|| (log.Operation == LogOperation.LOP_INSERT_ROWS
												&& (log.m_ddlInfo != null
												&& log.m_ddlInfo.SystemTableID == 54)))
											break;
										if (log.Operation == LogOperation.LOP_DELETE_ROWS
											&& log.m_ddlInfo != null
											&& log.m_ddlInfo.SystemTableID == 60
											&& Convert.ToInt32(log.m_ddlInfo.OldSystemTableRow["objid"]) == objectID)
										{
											end = log.CurrentLSN;
											break;
										}
									}
									// The parent is read at beg and must be non-system; otherwise
									// the record stays System even though the index passed.
									m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(beg, objectID, false);
									if (m_ddlInfo.ParentInfo != null && m_ddlInfo.ParentInfo.IsSystem == false)
									{
										m_changeType = ChangeType.DDL;
										if ((indexInfo.Status & 0x20000000) != 0)
											m_commandType = LogCommandType.StatisticsDrop;
										else
											m_commandType = LogCommandType.IndexDrop;
										m_ddlInfo.Command = m_commandType;
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.IndexInfo = indexInfo;
										m_ddlInfo.OldObjectInfo = new ObjectInfo_2005(indexInfo);
									}
								}
							}
							else if (m_ddlInfo.OldSystemTableRow != null
								&& m_ddlInfo.NewSystemTableRow != null)
							{
								IndexInfo indexInfoOld = new IndexInfo_2005(m_ddlInfo.OldSystemTableRow, null);
								IndexInfo indexInfoNew = new IndexInfo_2005(m_ddlInfo.NewSystemTableRow, null);
								// The rename test is stricter than create and drop: only bit 0x01
								// qualifies, and the parent is read at CurrentLSN.
								if (indexInfoOld.IndexID >= 1
									&& (indexInfoOld.Status & 0x01) != 0
									&& (indexInfoOld.Type == IndexType.HEAP
									|| (indexInfoOld.Status & 0x20) == 0))
								{
									ObjectInfo objectInfo = m_reader.SysTables.GetObjectInfoById(CurrentLSN, indexInfoOld.ParentID, false);
									if (objectInfo != null && objectInfo.IsSystem == false
										&& indexInfoOld.Name != indexInfoNew.Name)
									{
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.Rename;
										m_ddlInfo.Command = m_commandType;
										m_ddlInfo.BegLsn = CurrentLSN.PrevRecord();
										m_ddlInfo.EndLsn = CurrentLSN.NextRecord();
										m_ddlInfo.OldObjectInfo = new ObjectInfo_2005(indexInfoOld);
										m_ddlInfo.NewObjectInfo = new ObjectInfo_2005(indexInfoNew);
										m_ddlInfo.ParentInfo = objectInfo;
									}
								}
							}
						}
						else if (m_ddlInfo.SystemTableID == 5) // sys.sysallocunits
						{
							// An update of an allocation unit row with LOP_MODIFY_ROW_Offset of 31
							// or more is checked as a truncate. The rowset must map to index ID 0
							// or 1, and the new rcrows must be 0. Example: old rcrows 500, new
							// rcrows 0, index ID 1 gives TableTruncate; new rcrows 3 gives
							// nothing.
							if (m_ddlInfo.OldSystemTableRow != null
								&& m_ddlInfo.NewSystemTableRow != null
								&& Operation == LogOperation.LOP_MODIFY_ROW
								&& LOP_MODIFY_ROW_Offset >= 31)
							{
								// truncate e.g.
								long rowsetID = Convert.ToInt64(m_ddlInfo.OldSystemTableRow["rowsetid"]);
								int dummyObjectID;
								int dummyIndexID;
								// Only the index ID is used; the object is found afterwards
								// through GetObjectInfoByRowsetId.
								m_reader.SysTables.GetRowsetInfo(CurrentLSN, rowsetID, out dummyObjectID, out dummyIndexID);
								if (dummyIndexID <= 1) // 0 - heap, 1 - clustered index
								{
									Convert.ToInt32(m_ddlInfo.OldSystemTableRow["rcrows"]);
									int newTotalRows =  Convert.ToInt32(m_ddlInfo.NewSystemTableRow["rcrows"]);
									if (newTotalRows == 0)
									{
										ObjectInfo objectInfo = m_reader.SysTables.GetObjectInfoByRowsetId(CurrentLSN, rowsetID, false);
										if (objectInfo != null)
										{
											m_changeType = ChangeType.DDL;
											m_commandType = LogCommandType.TableTruncate;
											m_ddlInfo.Command = m_commandType;
											m_ddlInfo.BegLsn = CurrentLSN;
											m_ddlInfo.EndLsn = CurrentLSN;
											m_ddlInfo.OldObjectInfo = objectInfo;
											m_ddlInfo.NewObjectInfo = objectInfo;
										}
									}
								}
							}
						}
						else if (m_ddlInfo.SystemTableID == 50) // sys.systypes
						{
							// systypes insert: end starts one record past and moves to the first
							// same-transaction insert into table 60 for this type ID, stopping at
							// commit or abort. The type is then read at end.
							if (m_ddlInfo.OldSystemTableRow == null
								&& m_ddlInfo.NewSystemTableRow != null)
							{
								int userTypeID = Convert.ToInt32(m_ddlInfo.NewSystemTableRow["id"]);
								LogLSN beg = CurrentLSN;
								LogLSN end = CurrentLSN.NextRecord();
								for (long i = Index + 1; i < m_reader.Records.Count; ++i)
								{
									LogRecord log = m_reader.Records[i];
									if (log.TransactionID != this.TransactionID)
										continue;
									if (log.Operation == LogOperation.LOP_COMMIT_XACT
										|| log.Operation == LogOperation.LOP_ABORT_XACT)
										break;
									if (log.Operation == LogOperation.LOP_INSERT_ROWS
										&& log.m_ddlInfo != null
										&& log.m_ddlInfo.SystemTableID == 60
										&& Convert.ToInt32(log.m_ddlInfo.NewSystemTableRow["objid"]) == userTypeID)
									{
										end = log.CurrentLSN;
										break;
									}
								}
								TypeInfo typeInfo = m_reader.SysTables.GetTypeInfo(end, userTypeID);
								if (typeInfo != null)
								{
									m_changeType = ChangeType.DDL;
									m_commandType = LogCommandType.UddtCreate;
									m_ddlInfo.Command = m_commandType;
									m_ddlInfo.BegLsn = beg;
									m_ddlInfo.EndLsn = end;
									m_ddlInfo.NewObjectInfo = new ObjectInfo_2005(typeInfo);
								}
							}
							else if (m_ddlInfo.OldSystemTableRow != null
								&& m_ddlInfo.NewSystemTableRow == null)
							{
								// Unlike the other backward scans, beg moves only on a match: the
								// first same-transaction delete from table 60 for this type,
								// searched back to LOP_BEGIN_XACT. Otherwise it stays one record
								// back.
								int userTypeID = Convert.ToInt32(m_ddlInfo.OldSystemTableRow["id"]);
								LogLSN beg = CurrentLSN.PrevRecord();
								LogLSN end = CurrentLSN;
								for (long i = Index - 1; i >= 0; --i)
								{
									LogRecord log = m_reader.Records[i];
									if (log.TransactionID != this.TransactionID)
										continue;
									if (log.Operation == LogOperation.LOP_BEGIN_XACT)
										break;
									if (log.Operation == LogOperation.LOP_DELETE_ROWS
										&& log.m_ddlInfo != null
										&& log.m_ddlInfo.SystemTableID == 60
										&& Convert.ToInt32(log.m_ddlInfo.OldSystemTableRow["objid"]) == userTypeID)
									{
										beg = log.CurrentLSN;
										break;
									}
								}
								TypeInfo typeInfo = m_reader.SysTables.GetTypeInfo(beg, userTypeID);
								if (typeInfo != null)
								{
									m_changeType = ChangeType.DDL;
									m_commandType = LogCommandType.UddtDrop;
									m_ddlInfo.Command = m_commandType;
									m_ddlInfo.BegLsn = beg;
									m_ddlInfo.EndLsn = end;
									m_ddlInfo.OldObjectInfo = new ObjectInfo_2005(typeInfo);
								}
							}
							else if (m_ddlInfo.OldSystemTableRow != null
								&& m_ddlInfo.NewSystemTableRow != null)
							{
								// Rename is found from the row images, then the old and new types
								// are reread from the catalog on either side.
								TypeInfo typeInfoOld = new TypeInfo_2005(m_ddlInfo.OldSystemTableRow, null);
								TypeInfo typeInfoNew = new TypeInfo_2005(m_ddlInfo.NewSystemTableRow, null);
								if (typeInfoOld.Name != typeInfoNew.Name)
								{
									m_changeType = ChangeType.DDL;
									m_commandType = LogCommandType.Rename;
									m_ddlInfo.Command = m_commandType;
									m_ddlInfo.BegLsn = CurrentLSN.PrevRecord();
									m_ddlInfo.EndLsn = CurrentLSN.NextRecord();
									m_ddlInfo.OldObjectInfo = new ObjectInfo_2005(m_reader.SysTables.GetTypeInfo(m_ddlInfo.BegLsn, typeInfoOld.ID));
									m_ddlInfo.NewObjectInfo = new ObjectInfo_2005(m_reader.SysTables.GetTypeInfo(m_ddlInfo.EndLsn, typeInfoNew.ID));
								}
							}
						}
					}
				}
			}
			else
			{
				// Marker path: a LOP_MARK_DDL record names the object and the command directly.
				// Both fields are reset, so an unmatched marker reports System/Unknown.
				if (lop == LogOperation.LOP_MARK_DDL)
				{
					m_changeType = ChangeType.System;
					m_commandType = LogCommandType.Unknown;

					if (!m_reader.ParseDDL)
						return;

					// A zero object ID returns here, which also skips the DML stage.
					m_objectID = (int)LOP_MARK_DDL_ObjectID;
					if (m_objectID == 0)
						return;
					// The statement span comes from getModifyBegLsn and getModifyEndLsn;
					// before-states are read at beg and after-states at end.
					LogLSN beg = getModifyBegLsn();
					LogLSN end = getModifyEndLsn();
					switch (LOP_MARK_DDL_Command)
					{
						case MARK_DDLCommandType.INSERT:
							{
								// INSERT reads the object at end, after creation; a null result
								// classifies nothing.
								ObjectInfo objectInfo = m_reader.SysTables.GetObjectInfoById(end, m_objectID, true); // after
								if (objectInfo == null)
									break;

								switch (objectInfo.Type)
								{
									case ObjectType.CheckConstaraint:
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.CheckConstraintCreate;
										// Each marker case builds a fresh DDLInfo, replacing any
										// m_ddlInfo the record carried.
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.NewObjectInfo = objectInfo;
										m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(end, objectInfo.ParentId, false);
										break;

									case ObjectType.DefaultConstaraint:
										m_changeType = ChangeType.DDL;
										if (objectInfo.ParentId != 0)
											m_commandType = LogCommandType.DefaultConstraintCreate;
										else
											m_commandType = LogCommandType.DefaultCreate;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.NewObjectInfo = objectInfo;
										if (objectInfo.ParentId != 0)
											m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(end, objectInfo.ParentId, false);
										break;

									case ObjectType.PrimaryKey:
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.PrimaryKeyCreate;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.NewObjectInfo = objectInfo;
										m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(end, objectInfo.ParentId, false);
										break;

									case ObjectType.ForeignKey:
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.ForeignKeyCreate;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										// The foreign key description is preferred, with the
										// generic object info as the fallback when it is null.
										ForeignKeyInfo foreign = m_reader.SysTables.GetForeignKeyInfo(end, objectInfo.ID);
										if (foreign != null)
											m_ddlInfo.NewObjectInfo = foreign;
										else
											m_ddlInfo.NewObjectInfo = objectInfo;
										m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(end, objectInfo.ParentId, false);
										break;

									case ObjectType.SystemTable:
									case ObjectType.UserTable:
										// Tables, user or system, are reported only when
										// testCreateTableValid_2000 accepts the record.
										if (!testCreateTableValid_2000())
											break;
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.TableCreate;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.NewObjectInfo = m_reader.SysTables.GetObjectInfoById(end, m_objectID, false);
										break;

									case ObjectType.View:
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.ViewCreate;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.NewObjectInfo = objectInfo;
										break;

									case ObjectType.StoredProcedure:
									case ObjectType.ReplicationProcedure:
									case ObjectType.ExtendedProcedure:
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.ProcCreate;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.NewObjectInfo = objectInfo;
										break;

									case ObjectType.ScalarFunction:
									case ObjectType.InlineFunction:
									case ObjectType.TableFunction:
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.FuncCreate;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.NewObjectInfo = objectInfo;
										break;

									case ObjectType.Rule:
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.RuleCreate;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.NewObjectInfo = objectInfo;
										break;

									case ObjectType.Trigger:
									case ObjectType.TriggerDatabase:
									case ObjectType.TriggerServer:
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.TriggerCreate;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.NewObjectInfo = objectInfo;
										// Triggers read their parent at CurrentLSN rather than at
										// end, with the third argument true.
										m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(CurrentLSN, objectInfo.ParentId, true);
										break;
								}
							}
							break;

						case MARK_DDLCommandType.DELETE:
							{
								// DELETE reads the object at beg, before removal. Check
								// constraints, foreign keys, primary keys and triggers are
								// reported only if their parent still exists at CurrentLSN.
								ObjectInfo objectInfo = m_reader.SysTables.GetObjectInfoById(beg, m_objectID, true); // before
								if (objectInfo == null)
									break;

								switch (objectInfo.Type)
								{
									case ObjectType.CheckConstaraint:
										if (!m_reader.SysTables.TestObjectExists(CurrentLSN, objectInfo.ParentId))
											break;
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.CheckConstraintDrop;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.OldObjectInfo = objectInfo;
										m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(beg, objectInfo.ParentId, false);
										break;

									case ObjectType.DefaultConstaraint:
										// A default with ParentId 0 skips the parent-exists test;
										// one with a parent needs it.
										if (objectInfo.ParentId != 0 && !m_reader.SysTables.TestObjectExists(CurrentLSN, objectInfo.ParentId))
											break;
										m_changeType = ChangeType.DDL;
										if (objectInfo.ParentId != 0)
											m_commandType = LogCommandType.DefaultConstraintDrop;
										else
											m_commandType = LogCommandType.DefaultDrop;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.OldObjectInfo = objectInfo;
										if (objectInfo.ParentId != 0)
											m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(beg, objectInfo.ParentId, false);
										break;

									case ObjectType.ForeignKey:
										if (!m_reader.SysTables.TestObjectExists(CurrentLSN, objectInfo.ParentId))
											break;
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.ForeignKeyDrop;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										ForeignKeyInfo foreign = m_reader.SysTables.GetForeignKeyInfo(beg, objectInfo.ID);
										if (foreign != null)
											m_ddlInfo.OldObjectInfo = foreign;
										else
											m_ddlInfo.OldObjectInfo = objectInfo;
										m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(beg, objectInfo.ParentId, false);
										break;

									case ObjectType.PrimaryKey:
										if (!m_reader.SysTables.TestObjectExists(CurrentLSN, objectInfo.ParentId))
											break;
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.PrimaryKeyDrop;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.OldObjectInfo = objectInfo;
										m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(beg, objectInfo.ParentId, false);
										break;

									case ObjectType.SystemTable:
									case ObjectType.UserTable:
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.TableDrop;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.OldObjectInfo = m_reader.SysTables.GetObjectInfoById(beg, m_objectID, false);
										break;

									case ObjectType.View:
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.ViewDrop;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.OldObjectInfo = objectInfo;
										break;

									case ObjectType.StoredProcedure:
									case ObjectType.ReplicationProcedure:
									case ObjectType.ExtendedProcedure:
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.ProcDrop;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.OldObjectInfo = objectInfo;
										break;

									case ObjectType.ScalarFunction:
									case ObjectType.InlineFunction:
									case ObjectType.TableFunction:
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.FuncDrop;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.OldObjectInfo = objectInfo;
										break;

									case ObjectType.Rule:
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.RuleDrop;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.OldObjectInfo = objectInfo;
										break;

									case ObjectType.Trigger:
									case ObjectType.TriggerDatabase:
									case ObjectType.TriggerServer:
										if (!m_reader.SysTables.TestObjectExists(CurrentLSN, objectInfo.ParentId))
											break;
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.TriggerDrop;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.OldObjectInfo = objectInfo;
										m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(CurrentLSN, objectInfo.ParentId, true);
										break;
								}
							}
							break;

						case MARK_DDLCommandType.ALTERTAB:
							{
								// Both the before and after views must resolve; the switch uses
								// the after type, and the listed constraint, key, log and unknown
								// types classify nothing.
								ObjectInfo objectOld = m_reader.SysTables.GetObjectInfoById(beg, m_objectID, true); // before
								ObjectInfo objectNew = m_reader.SysTables.GetObjectInfoById(end, m_objectID, true); // after
								if (objectOld == null || objectNew == null)
									break;
								switch (objectNew.Type)
								{
									case ObjectType.Unknown:
										break;
									case ObjectType.CheckConstaraint:
										break;
									case ObjectType.DefaultConstaraint:
										break;
									case ObjectType.ForeignKey:
										break;
									case ObjectType.PrimaryKey:
										break;
									case ObjectType.Log:
										break;

									case ObjectType.UserTable:
										// Tables need testAlterTableValid_2000 over the span;
										// views, procedures, functions and triggers each need
										// testAlterObjectValid_2000.
										if (!testAlterTableValid_2000(m_objectID, beg, end))
											break;
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.TableAlter;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.OldObjectInfo = m_reader.SysTables.GetObjectInfoById(beg, m_objectID, false);
										m_ddlInfo.NewObjectInfo = m_reader.SysTables.GetObjectInfoById(end, m_objectID, false);
										break;

									case ObjectType.View:
										if (!testAlterObjectValid_2000())
											break;
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.ViewAlter;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.OldObjectInfo = objectOld;
										m_ddlInfo.NewObjectInfo = objectNew;
										break;

									case ObjectType.StoredProcedure:
									case ObjectType.ReplicationProcedure:
									case ObjectType.ExtendedProcedure:
										if (!testAlterObjectValid_2000())
											break;
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.ProcAlter;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.OldObjectInfo = objectOld;
										m_ddlInfo.NewObjectInfo = objectNew;
										break;

									case ObjectType.ScalarFunction:
									case ObjectType.InlineFunction:
									case ObjectType.TableFunction:
										if (!testAlterObjectValid_2000())
											break;
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.FuncAlter;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.OldObjectInfo = objectOld;
										m_ddlInfo.NewObjectInfo = objectNew;
										break;

									case ObjectType.Trigger:
									case ObjectType.TriggerDatabase:
									case ObjectType.TriggerServer:
										if (!testAlterObjectValid_2000())
											break;
										m_changeType = ChangeType.DDL;
										m_commandType = LogCommandType.TriggerAlter;
										m_ddlInfo = new DDLInfo(this, m_commandType);
										m_ddlInfo.BegLsn = beg;
										m_ddlInfo.EndLsn = end;
										m_ddlInfo.OldObjectInfo = objectOld;
										m_ddlInfo.NewObjectInfo = objectNew;
										m_ddlInfo.ParentInfo = m_reader.SysTables.GetObjectInfoById(CurrentLSN, objectNew.ParentId, true);
										break;
								}
							}
							break;

						case MARK_DDLCommandType.TRUNCATETABLE:
							{
								// Truncate reads the table at CurrentLSN and spans only this
								// record.
								ObjectInfo objectInfo = m_reader.SysTables.GetObjectInfoById(CurrentLSN, m_objectID, false); // after
								if (objectInfo == null)
									break;
								m_changeType = ChangeType.DDL;
								m_commandType = LogCommandType.TableTruncate;
								m_ddlInfo = new DDLInfo(this, m_commandType);
								m_ddlInfo.BegLsn = CurrentLSN;
								m_ddlInfo.EndLsn = CurrentLSN;
								m_ddlInfo.OldObjectInfo = objectInfo;
								m_ddlInfo.NewObjectInfo = objectInfo;
							}
							break;
					}
				}
				else if (lop == LogOperation.LOP_HOBT_DDL)
				{
					// LOP_HOBT_DDL returns early when ParseDDL is off, skipping the DML stage;
					// otherwise it keeps the System value set at entry.
					if (!m_reader.ParseDDL)
						return;
				}
				else
				{
					// Any other record outside the system-table path is System/Unknown before the
					// DML stage.
					m_changeType = ChangeType.System;
					m_commandType = LogCommandType.Unknown;
				}
			}

			// DML operations
			if (IsDataChange)
			{
				// Runs for every record not returned from early, after the DDL logic, so it can
				// overwrite a DDL classification made above.
				ObjectInfo objectInfo = GetObjectInfo(true);
				if (objectInfo != null)
				{
					m_objectID = objectInfo.ID;
					m_objectName = objectInfo.Name;
					m_owner = objectInfo.Owner;
				}
				else
				{
					// With no object found, the name is '#' plus ObjectID on version 8 and lower,
					// or '#' plus AllocUnitID later. For example, AllocUnitID 72057594038386688
					// gives '#72057594038386688'. The owner becomes an empty string.
					m_objectID = 0;
					if (ServerVersion <= 8)
						m_objectName = "#" + ObjectID;
					else
						m_objectName = "#" + AllocUnitID;
					m_owner = String.Empty;
				}
				// Only records with ObjectID above 100, not split, whose object is unresolved or
				// not system, become DML; an unresolved object passes the system test.
				if (ObjectID > 100)
				{
					if (objectInfo == null || objectInfo.IsSystem == false)
					{
						if (m_isSplit == false)
						{
							m_changeType = ChangeType.DML;

							// Insert, delete and the two modify operations map to row commands;
							// any other operation falls back to System/Unknown.
							switch (lop)
							{
								case LogOperation.LOP_INSERT_ROWS:
									m_commandType = LogCommandType.RowInsert;
									break;
								case LogOperation.LOP_DELETE_ROWS:
									m_commandType = LogCommandType.RowDelete;
									break;
								case LogOperation.LOP_MODIFY_ROW:
								case LogOperation.LOP_MODIFY_COLUMNS:
									m_commandType = LogCommandType.RowUpdate;
									break;
								default:
									m_changeType = ChangeType.System;
									m_commandType = LogCommandType.Unknown;
									break;
							}
						}
					}
				}
			}
		}
		#endregion
	}
}

/*
 * Exposes fields of a log record as typed properties read at fixed byte offsets from the record's
 * data in reader memory, each tagged with a display name and the log operations it applies to.
 * GetCustomProperties and IsPropertyValid use reflection over those attributes, filtered by
 * ServerVersion and Context, to choose what is shown for this record. ExtractMultiRecord splits a
 * multi-element insert or delete into single-element records, and Initialize registers a record
 * with its transaction, the command list and statistics. For DDL records, GetObjectInfo scans
 * other records of the same transaction in m_reader.Records to pick the LSN used to query the
 * system tables.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using System.Reflection;
using Quest.LogReader.SqlServer.PL.Memory;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
	public partial class LogRecord : LRObjectT<LogLSN>, ILRSerializable
	{
		/// <summary>
		/// Reads an 8-byte value at offset 76 of the record data; records shorter than 84 bytes
		/// yield 0 instead of a partial read.
		/// </summary>
		[LogRecordProperty("New Size", new LogOperation[] { LogOperation.LOP_TEXT_INFO_BEGIN })]
		public ulong LOP_TEXT_INFO_BEGIN_NewSize
		{
			get
			{
				using (MemoryLink mlink = m_reader.Memory.Read(m_dataOffset))
				{
					if (mlink.Length < 76 + 8)
						return 0;

					return DataReader.ReadInt64(mlink, 76);
				}
			}
		}

		/// <summary>
		/// A 4-byte object id at offset 24, guarded by a 28-byte minimum length, with 0 when the
		/// data is too short.
		/// </summary>
		[LogRecordProperty("Object ID", new LogOperation[] { LogOperation.LOP_TEXT_INFO_END })]
		public int LOP_TEXT_INFO_END_ObjectId
		{
			get
			{
				using (MemoryLink mlink = m_reader.Memory.Read(m_dataOffset))
				{
					if (mlink.Length < 24 + 4)
						return 0;

					return (int)DataReader.ReadInt32(mlink, 24);
				}
			}
		}

		[LogRecordProperty("Object Name", new LogOperation[] { LogOperation.LOP_TEXT_INFO_END })]
		public string LOP_TEXT_INFO_END_ObjectName
		{
			get
			{
				// The id comes from LOP_TEXT_POINTER_ObjectId, not from
				// LOP_TEXT_INFO_END_ObjectId; an id of 0 or an unknown object gives an empty name.
				int objId = LOP_TEXT_POINTER_ObjectId;
				if (objId == 0)
					return string.Empty;

				// The lookup is made at this record's LSN, so the name reflects the system tables
				// as they stood at this point in the log.
				ObjectInfo info = m_reader.SysTables.GetObjectInfoById(CurrentLSN, objId, true);
				if (info == null)
					return string.Empty;

				return info.Name;
			}
		}

		/// <summary>
		/// Copies 16 bytes starting at offset 28, right after the object id; data shorter than 44
		/// bytes gives an empty array rather than null.
		/// </summary>
		[LogRecordProperty("Text Pointer", new LogOperation[] { LogOperation.LOP_TEXT_INFO_END })]
		public byte[] LOP_TEXT_INFO_END_TextPointer
		{
			get
			{
				using (MemoryLink mlink = m_reader.Memory.Read(m_dataOffset))
				{
					if (mlink.Length < 28 + 16)
						return new byte[0];

					return DataReader.ExtractBytes(mlink, 28, 16);
				}
			}
		}

		/// <summary>
		/// Same layout as the TEXT_INFO_END object id: 4 bytes at offset 24, 0 when the data is
		/// shorter than 28 bytes.
		/// </summary>
		[LogRecordProperty("Object ID", new LogOperation[] { LogOperation.LOP_TEXT_VALUE })]
		public int LOP_TEXT_VALUE_ObjectId
		{
			get
			{
				using (MemoryLink mlink = m_reader.Memory.Read(m_dataOffset))
				{
					if (mlink.Length < 24 + 4)
						return 0;

					return (int)DataReader.ReadInt32(mlink, 24);
				}
			}
		}

		[LogRecordProperty("Object Name", new LogOperation[] { LogOperation.LOP_TEXT_VALUE })]
		public string LOP_TEXT_VALUE_ObjectName
		{
			get
			{
				// Like LOP_TEXT_INFO_END_ObjectName, this resolves the id read by
				// LOP_TEXT_POINTER_ObjectId.
				int objId = LOP_TEXT_POINTER_ObjectId;
				if (objId == 0)
					return string.Empty;

				ObjectInfo info = m_reader.SysTables.GetObjectInfoById(CurrentLSN, objId, true);
				if (info == null)
					return string.Empty;

				return info.Name;
			}
		}

		/// <summary>
		/// Returns element 0 of the element table that begins at offset 28, immediately after the
		/// 4-byte object id at 24.
		/// </summary>
		[LogRecordProperty("Value", new LogOperation[] { LogOperation.LOP_TEXT_VALUE })]
		public byte[] LOP_TEXT_VALUE_TextPointer
		{
			get
			{
				return getElement(24 + 4, 0);
			}
		}

		/// <summary>
		/// The AUID of the root that is being changed.
		/// </summary>
		[LogRecordProperty("Changed Allocation Unit ID", new LogOperation[] { LogOperation.LOP_ROOT_CHANGE })]
		public long LOP_ROOT_CHANGE_Auid
		{
			get
			{
				// All LOP_ROOT_CHANGE properties share the same 90-byte minimum (80 + 8 + 2),
				// which covers the 2-byte column offset read at 88.
				using (MemoryLink mlink = m_reader.Memory.Read(m_dataOffset))
				{
					if (mlink.Length < 80 + 8 + sizeof(ushort))
						return 0;

					// Only six bytes from offset 64 are stored; they are placed after two zero
					// bytes so the 8-byte array can be read as one 64-bit value.
					byte[] bytes = new byte[] {
						0,0,
						mlink.Data[mlink.Offset + 64 + 0],
						mlink.Data[mlink.Offset + 64 + 1],
						mlink.Data[mlink.Offset + 64 + 2],
						mlink.Data[mlink.Offset + 64 + 3],
						mlink.Data[mlink.Offset + 64 + 4],
						mlink.Data[mlink.Offset + 64 + 5],
					};
					return (long)DataReader.ReadInt64(bytes, 0);
				}
			}
		}

		[LogRecordProperty("Changed Object Name", new LogOperation[] { LogOperation.LOP_ROOT_CHANGE })]
		public string LOP_ROOT_CHANGE_ChangedObjectName
		{
			get
			{
				// An id of 0, which is also what a too-short record gives, produces an empty name;
				// an id with no matching object is shown as "#" followed by the number.
				long auid = LOP_ROOT_CHANGE_Auid;
				if (auid == 0)
					return string.Empty;

				ObjectInfo info = m_reader.SysTables.GetObjectInfoByAuid(CurrentLSN, auid, true);
				if (info != null)
					return info.FullName;

				return "#" + auid;
			}
		}

		/// <summary>
		/// The old root page id
		/// </summary>
		[LogRecordProperty("Old Page ID", new LogOperation[] { LogOperation.LOP_ROOT_CHANGE })]
		public PAGE_ID LOP_ROOT_CHANGE_OldPageId
		{
			get
			{
				// The old page id is read at offset 80 and the new one at 72, so the old value
				// follows the new one in the data.
				using (MemoryLink mlink = m_reader.Memory.Read(m_dataOffset))
				{
					if (mlink.Length < 80 + 8 + sizeof(ushort))
						return new PAGE_ID();
					return (PAGE_ID)DataReader.ReadStruct(mlink, 80, typeof(PAGE_ID));
				}
			}
		}

		/// <summary>
		/// The new root page id
		/// </summary>
		[LogRecordProperty("New Page ID", new LogOperation[] { LogOperation.LOP_ROOT_CHANGE })]
		public PAGE_ID LOP_ROOT_CHANGE_NewPageId
		{
			get
			{
				// A too-short record yields a default PAGE_ID rather than an exception.
				using (MemoryLink mlink = m_reader.Memory.Read(m_dataOffset))
				{
					if (mlink.Length < 80 + 8 + sizeof(ushort))
						return new PAGE_ID();
					return (PAGE_ID)DataReader.ReadStruct(mlink, 72, typeof(PAGE_ID));
				}
			}
		}

		/// <summary>
		/// column number corresponding to the new root page pointer
		/// </summary>
		[LogRecordProperty("Column Offset", new LogOperation[] { LogOperation.LOP_ROOT_CHANGE })]
		public int LOP_ROOT_CHANGE_Offset
		{
			get
			{
				// ReadInt16 returns an unsigned 16-bit value, so the result is in 0 to 65535 and
				// never negative.
				using (MemoryLink mlink = m_reader.Memory.Read(m_dataOffset))
				{
					if (mlink.Length < 80 + 8 + sizeof(ushort))
						return 0;

					return DataReader.ReadInt16(mlink, 80 + 8);
				}
			}
		}

		[LogRecordProperty("Page Type", new LogOperation[] { LogOperation.LOP_ROOT_CHANGE })]
		public string LOP_ROOT_CHANGE_ColumnName
		{
			get
			{
				// The names apply only from server version 9; for older versions, or any offset
				// other than 0x1B, 0x21 or 0x27, the property is empty.
				if (ServerVersion >= 9)
				{
					switch (LOP_ROOT_CHANGE_Offset)
					{
						case  0x1B: 
							return "First";
						case 0x21:
							return "Root";
						case 0x27:
							return "First IAM";
					}
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// LogPropertyVersion hides this property from GetCustomProperties and IsPropertyValid
		/// below version 9, matching the ServerVersion &gt; 8 test in the getter.
		/// </summary>
		[LogPropertyVersion(9, int.MaxValue)]
		[LogRecordProperty("Rowset ID", new LogOperation[] {
			LogOperation.LOP_INSERT_ROWS,
			LogOperation.LOP_MODIFY_ROW,
			LogOperation.LOP_MODIFY_COLUMNS,
			LogOperation.LOP_DELETE_ROWS,
			LogOperation.LOP_MODIFY_HEADER,
			LogOperation.LOP_EXPUNGE_ROWS,
			LogOperation.LOP_FILE_HDR_MODIFY })]
		public long RowsetID
		{
			get
			{
				switch (Operation)
				{
					case LogOperation.LOP_INSERT_ROWS:
					case LogOperation.LOP_DELETE_ROWS:
					case LogOperation.LOP_MODIFY_ROW:
					case LogOperation.LOP_MODIFY_HEADER:
					case LogOperation.LOP_MODIFY_COLUMNS:
					case LogOperation.LOP_EXPUNGE_ROWS:
					case LogOperation.LOP_FILE_HDR_MODIFY:
						// For version 8 and lower, and for any other operation, control falls
						// through to return 0.
						if (ServerVersion > 8)
						{
							using (MemoryLink mlink = m_reader.Memory.Read(m_dataOffset))
							{
								// The rowset id is 8 bytes at offset 48, so at least 56 bytes of
								// data are needed.
								if (mlink.Length < 48 + 8)
									return 0;
								return (long)DataReader.ReadInt64(mlink, 48);
							}
						}
						break;
				}

				return 0;
			}
		}

		public int LOP_MODIFY_ElementCount
		{
			get
			{
				// The element count is a 16-bit value at DataOffset + 4, and the guard requires
				// those two bytes to be present.
				using (MemoryLink mlink = m_reader.Memory.Read(m_dataOffset))
				{
					if (mlink.Length < DataOffset + 6)
						return 0;
					return DataReader.ReadInt16(mlink, DataOffset + 4);
				}
			}
		}

		/// <summary>
		/// The element table shares its start with the count at DataOffset + 4, so the same base
		/// offset is passed to getElement.
		/// </summary>
		public byte[] LOP_MODIFY_GetElement(int index)
		{
			return getElement(DataOffset + 4, index);
		}
		
		public DataArea LOP_MODIFY_GetElementArea(int index)
		{
			return getElementArea(DataOffset + 4, index);
		}

		/// <summary>
		/// Builds a standalone record for element index of a multi-row insert or delete; other
		/// operations, or an index at or past the element count, give null.
		/// </summary>
		public LogRecord ExtractMultiRecord(int index)
		{
			if (Operation != LogOperation.LOP_DELETE_ROWS
				&& Operation != LogOperation.LOP_INSERT_ROWS)
				return null;
			
			if (index >= LOP_MODIFY_ElementCount)
				return null;
				
			using (MemoryLink mlink = m_reader.Memory.Read(m_dataOffset))
			{
				byte[] baData = LOP_MODIFY_GetElement(index);
				
				// The new buffer keeps the original bytes up to DataOffset + 8 rounded by
				// ShiftToWord, then appends only the chosen element.
				int offset = DataReader.ShiftToWord(DataOffset + 8);
				byte[] tmpBytes = DataReader.ConcatBytes(mlink.Data, mlink.Offset, offset, baData, 0, baData.Length);

				// The slot at offset 30 is moved forward by the element index, so element 2 of a
				// record starting at slot 5 gets slot 7; the ushort addition wraps past 65535.
				ushort slot = DataReader.ReadInt16(mlink, 30);
				slot += (ushort)index;
				DataReader.WriteInt16(tmpBytes, 30, slot);

				// The copied header is rewritten to describe one element whose length is the
				// extracted element's length, so the new record parses as a single-row operation.
				DataReader.WriteInt16(tmpBytes, DataOffset + 4, 1);
				DataReader.WriteInt16(tmpBytes, DataOffset + 6, (ushort)baData.Length);

				// The new record takes this record's LSN and server version, inherits its warnings
				// and gets an extra warning marking it as split.
				LogRecord record = new LogRecord(m_reader, tmpBytes, 0, tmpBytes.Length, CurrentLSN, ServerVersion);
				if (m_warnings != null)
					foreach (string warning in m_warnings)
						record.AddWarning(warning);
						
				record.AddWarning(Settings.GetString("Warning_SplitMultiElements"));
				
				return record;
			}
		}
		
		public void Initialize()
		{
			// The steps run in order inside one try: if testChangeType or any later step throws,
			// the remaining registrations are skipped and the exception is only logged.
			try
			{
				testChangeType();
				if (Transaction != null)
					Transaction.AddRecord(this);

				// Only DDL or DML records become LogCommand entries; every record that gets this
				// far is passed to the statistics.
				if (IsDDL || IsDML)
					m_reader.Commands.Add(new LogCommand(this));

				m_reader.Statistic.Append(this);
			}
			catch (Exception ex)
			{
				Settings.WriteLog(ex, false);
			}
		}
		
		public void SetCompensationRecord(LogRecord record)
		{
			// Stores the compensating record's Index rather than the record itself, then calls
			// fixChanged.
			m_compensRecordIndex = record.Index;
			fixChanged();
		}
		
		public void SetTransaction(LogTransaction transaction)
		{
			m_transaction = transaction;
		}
		
		/// <summary>
		/// Search DDL object information
		/// </summary>
		public ObjectInfo GetObjectInfo(bool headOnly)
		{
			LogLSN lsn = CurrentLSN;
			
			if (Operation == LogOperation.LOP_MARK_DDL)
			{
				//Original lsn is not uaful to get object schema for Mark DDL operation,
				//so set correct lsn for each Mark DDL operation type

				if (LOP_MARK_DDL_Command == MARK_DDLCommandType.INSERT)
					lsn = getModifyEndLsn();
				else if (LOP_MARK_DDL_Command == MARK_DDLCommandType.DELETE)
					lsn = getModifyBegLsn();
			}
			else if (Operation == LogOperation.LOP_HOBT_DDL)
			{
				//Original lsn is not uaful to get object schema for HOBT DDL operation,
				//so set correct lsn for each HOBT DDL operation type

				if (LOP_HOBT_DDL_Action == HOBT_DDLCommandType.INSERT)
					lsn = getModifyEndLsn();
				else if (LOP_HOBT_DDL_Action == HOBT_DDLCommandType.DELETE)
					lsn = getModifyBegLsn();

				// HOBT_DDL records are always resolved by rowset id and never reach the
				// version-based lookups below.
				return m_reader.SysTables.GetObjectInfoByRowsetId(lsn, LOP_HOBT_DDL_RowsetID, headOnly);
			}
			
			//Search for object information

			if (ServerVersion <= 8)
				return m_reader.SysTables.GetObjectInfoById(lsn, ObjectID, headOnly);
					
			return m_reader.SysTables.GetObjectInfoByAuid(lsn, AllocUnitID, headOnly);
		}

		/// <summary>
		/// Search for some data change record in first or last modify datablocks
		/// </summary>
		private LogLSN getModifyRecordLsn()
		{
			LogLSN purposeLsn = CurrentLSN;

			//Old storage - Server7, Server2k
			if (ServerVersion <= 8)
			{
				//Mark DDL - for object in list
				if (Operation == LogOperation.LOP_MARK_DDL &&
					(LOP_MARK_DDL_Command == MARK_DDLCommandType.INSERT ||
					LOP_MARK_DDL_Command == MARK_DDLCommandType.DELETE))
				{
					//Find record for LOP_INSERT_ROWS or LOP_DELETE_ROWS operation on SysObjects
					int objectId = 1;
					// Scans forward from the next record, skipping other transactions and stopping
					// at this transaction's commit or abort.
					for (long i = Index + 1; i < m_reader.Records.Count; i++)
					{
						LogRecord record = m_reader.Records[i];

						if (record.TransactionID != this.TransactionID)
							continue;
							
						if (record.Operation == LogOperation.LOP_ABORT_XACT ||
							record.Operation == LogOperation.LOP_COMMIT_XACT)
							break;

						// Only insert or delete rows on object id 1 count here, and the first
						// match ends the scan.
						if (record.IsDataChangeOrRollback && record.ObjectID == objectId &&
							(record.Operation == LogOperation.LOP_INSERT_ROWS ||
							record.Operation == LogOperation.LOP_DELETE_ROWS))
						{
							purposeLsn = record.CurrentLSN;
							break;
						}
					}
				}
			}
			//New storage - Server2k5
			else
			{
				//HOBT DDL - for object in list
				if (Operation == LogOperation.LOP_HOBT_DDL)
				{
					int objectId = 34;

					if (LOP_HOBT_DDL_Action == HOBT_DDLCommandType.INSERT)
					{
						// For HOBT_DDL inserts the scan runs backward and only stops at a commit
						// or abort of this transaction, so with no match it goes back to the first
						// record.
						for (long i = Index - 1; i >= 0; i--)
						{
							LogRecord record = m_reader.Records[i];

							if (record.TransactionID != this.TransactionID)
								continue;

							if (record.Operation == LogOperation.LOP_ABORT_XACT ||
								record.Operation == LogOperation.LOP_COMMIT_XACT)
								break;

							if (record.IsDataChange && record.ObjectID == objectId &&
								record.Operation == LogOperation.LOP_INSERT_ROWS)
							{
								purposeLsn = record.CurrentLSN;
								break;
							}
						}
					}
				}
			}
			
			return purposeLsn;
		}
		
		/// <summary>
		/// Search log record for first data modify block related to this DDL record
		/// </summary>
		private LogLSN getModifyBegLsn()
		{
			LogLSN purposeLsn = CurrentLSN;

			//Old storage - Server7, Server2k
			if (ServerVersion <= 8)
			{
				if (Operation == LogOperation.LOP_MARK_DDL)
				{
					// m_objectID is filled from the MARK_DDL object id only when negative, so
					// later calls reuse the cached value.
					if (m_objectID < 0)
						m_objectID = (int)LOP_MARK_DDL_ObjectID;

					// The object type is looked up at the LSN from getModifyRecordLsn; if no
					// object is found, the record's own LSN is kept.
					LogLSN recordLsn = getModifyRecordLsn();
					ObjectInfo info = m_reader.SysTables.GetObjectInfoById(recordLsn, m_objectID, true);
					if (info == null)
					    return purposeLsn;
							
					switch (info.Type)
					{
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
							// Only ALTERTAB changes the LSN here; for other commands on these
							// types the record's own LSN is returned.
							if (LOP_MARK_DDL_Command == MARK_DDLCommandType.ALTERTAB)
							{
								//For INSERT and DELETE operation we have one string representation 
								//In SyaComments.text field (stub for correct ALTER command name)
								//Unfortunately there is no information about correct beginning record

								int sysComments = 6;

								// Walking backward, reaching BEGIN_XACT first gives the record
								// after it, while an insert or delete on object id 6 gives the
								// record before that change.
								for (long i = Index - 1; i >= 0; i--)
								{
									LogRecord record = m_reader.Records[i];

									if (record.TransactionID != this.TransactionID)
										continue;

									if (record.Operation == LogOperation.LOP_BEGIN_XACT)
									{
										purposeLsn = record.CurrentLSN.NextRecord();
										break;
									}
									if ((record.Operation == LogOperation.LOP_INSERT_ROWS ||
										record.Operation == LogOperation.LOP_DELETE_ROWS) 
										&& record.ObjectID == sysComments &&
										record.IsDataChangeOrRollback)
									{
										purposeLsn = record.CurrentLSN.PrevRecord();
										break;
									}
								}
							}
							break;

						case ObjectType.CheckConstaraint:
							// Same backward walk as above, but only insert rows on object id 6 are
							// matched, and DELETE commands are left at the record's own LSN.
							if (LOP_MARK_DDL_Command != MARK_DDLCommandType.DELETE)
							{
								int sysComments = 6;

								for (long i = Index - 1; i >= 0; i--)
								{
									LogRecord record = m_reader.Records[i];

									if (record.TransactionID != this.TransactionID)
										continue;
									if (record.Operation == LogOperation.LOP_BEGIN_XACT)
									{
										purposeLsn = record.CurrentLSN.NextRecord();
										break;
									}
									if (record.Operation == LogOperation.LOP_INSERT_ROWS)
									{
										if (record.ObjectID == sysComments && record.IsDataChangeOrRollback)
										{
											purposeLsn = record.CurrentLSN.PrevRecord();
											break;
										}
									}
								}
							}
							break;

						case ObjectType.DefaultConstaraint:
							if (info.ParentId > 0)
							{
								int sysColumns = 3;

								// Here reaching BEGIN_XACT ends the walk without changing the LSN;
								// a modify-row on object id 3 gives the record before it.
								for (long i = Index - 1; i >= 0; i--)
								{
									LogRecord record = m_reader.Records[i];

									if (record.TransactionID != this.TransactionID)
										continue;
									if (record.Operation == LogOperation.LOP_BEGIN_XACT)
										break;
									if (record.Operation == LogOperation.LOP_MODIFY_ROW)
									{
										if (record.ObjectID == sysColumns && record.IsDataChangeOrRollback)
										{
											purposeLsn = record.CurrentLSN.PrevRecord();
											break;
										}
									}
								}
							}
							break;

						case ObjectType.PrimaryKey:
							{
								int sysIndexeTmObjid = 2;

								for (long i = Index - 1; i >= 0; i--)
								{
									LogRecord record = m_reader.Records[i];

									if (record.TransactionID != this.TransactionID)
										continue;
									if (record.Operation == LogOperation.LOP_BEGIN_XACT)
										break;
									// The row operation must match the DDL command: inserts for
									// INSERT, deletes for DELETE, both on object id 2.
									if (((record.Operation == LogOperation.LOP_INSERT_ROWS &&
										LOP_MARK_DDL_Command == MARK_DDLCommandType.INSERT) || (
										record.Operation == LogOperation.LOP_DELETE_ROWS &&
										LOP_MARK_DDL_Command == MARK_DDLCommandType.DELETE)) &&
										record.ObjectID == sysIndexeTmObjid && record.IsDataChangeOrRollback)
									{
										TableRow systemTableRow = null;

										// The new system-table row is preferred and the old row is
										// used only when there is no new one; with neither, the
										// record is passed over.
										if (record.m_ddlInfo != null && record.m_ddlInfo.NewSystemTableRow != null)
											systemTableRow = record.m_ddlInfo.NewSystemTableRow;
										else if (record.m_ddlInfo != null && record.m_ddlInfo.OldSystemTableRow != null)
											systemTableRow = record.m_ddlInfo.OldSystemTableRow;

										if (systemTableRow != null)
										{
											//Extract status field from dataset row
											int status = Convert.ToInt32(systemTableRow["status"]);

											// Only a row whose status has bit 2048 set ends the
											// search.
											if ((status & 2048) != 0)
											{
												purposeLsn = record.CurrentLSN.PrevRecord();
												break;
											}
										}
									}
								}
							}
							break;

						case ObjectType.ForeignKey:
							if (LOP_MARK_DDL_Command == MARK_DDLCommandType.INSERT)
							{
								int sysReferences = 14;

								for (long i = Index - 1; i >= 0; i--)
								{
									LogRecord record = m_reader.Records[i];

									if (record.TransactionID != this.TransactionID)
										continue;
									if (record.Operation == LogOperation.LOP_BEGIN_XACT)
										break;
									if (record.Operation == LogOperation.LOP_INSERT_ROWS)
									{
										if (record.ObjectID == sysReferences && record.IsDataChangeOrRollback)
										{
											// Unlike the other cases, the matching insert's own
											// LSN is used, not the record before it.
											purposeLsn = record.CurrentLSN;
											break;
										}
									}
								}
							}
							break;

						case ObjectType.UserTable:
							if (LOP_MARK_DDL_Command == MARK_DDLCommandType.INSERT ||
								LOP_MARK_DDL_Command == MARK_DDLCommandType.DELETE)
							{
								//For table from dll command set as purpose lsn first modify record
								LogLSN maxSysColumnsLsn = m_reader.SysTables.GetPrevObjectChange(m_objectID, CurrentLSN);
								LogRecord lastColumnModify = this;

								for (long i = Index - 1; i >= 0; i--)
								{
									LogRecord record = m_reader.Records[i];

									if (record.TransactionID != this.TransactionID)
										continue;
									if (record.Operation == LogOperation.LOP_BEGIN_XACT)
										break;
									if (record.CurrentLSN.CompareTo(maxSysColumnsLsn) <= 0)
										break;
									if (record.IsDataChangeOrRollback && record.ObjectID == m_objectID)
										break;
									if (record.Operation == LogOperation.LOP_MARK_DDL &&
										record.LOP_MARK_DDL_ObjectID == m_objectID)
										break;

									// Each record passed over moves the result back, so if the
									// records at Index-1 and Index-2 belong to the transaction and
									// Index-3 is BEGIN_XACT, the result is the LSN at Index-2.
									lastColumnModify = record;
								}

								purposeLsn = lastColumnModify.CurrentLSN;
							}
							break;

						default:

							//For other unknown object types best purpose lsn is record, next to BEGIN XACT
							if (Transaction != null && Transaction.BegRecord != null)
							    purposeLsn = Transaction.BegRecord.CurrentLSN.NextRecord();
							else
							    purposeLsn = m_reader.Records[0].CurrentLSN;

							break;
					}
				}

				return purposeLsn;
			}

			//New storage - Server2k5
			//HOBT DDL - for object in list
			if (Operation == LogOperation.LOP_HOBT_DDL)
			{
				// On newer servers only HOBT_DDL inserts move the LSN; everything else keeps this
				// record's own LSN.
				if (LOP_HOBT_DDL_Action == HOBT_DDLCommandType.INSERT)
					purposeLsn = getModifyRecordLsn();
			}
			
			return purposeLsn;
		}

		/// <summary>
		/// Search log record for last data modify block related to this DDL record
		/// </summary>
		private LogLSN getModifyEndLsn()
		{
			LogLSN purposeLsn = CurrentLSN;

			//Old storage - Server7, Server2k
			if (ServerVersion <= 8)
			{
				if (Operation == LogOperation.LOP_MARK_DDL)
				{
					if (m_objectID < 0)
						m_objectID = (int)LOP_MARK_DDL_ObjectID;

					LogLSN recordLsn = getModifyRecordLsn();
					ObjectInfo info = m_reader.SysTables.GetObjectInfoById(recordLsn, m_objectID, true);
					if (info == null)
					    return purposeLsn;
							
					switch (info.Type)
					{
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
							// Unlike getModifyBegLsn, this case applies to every command, not only
							// ALTERTAB.
							int sysComments = 6;

							for (long i = Index + 1; i < m_reader.Records.Count; i++)
							{
								LogRecord record = m_reader.Records[i];

								if (record.TransactionID != this.TransactionID)
									continue;

								// Reaching this transaction's commit or abort gives the record
								// before it, and an insert or delete on object id 6 gives that
								// change itself.
								if (record.Operation == LogOperation.LOP_COMMIT_XACT ||
									record.Operation == LogOperation.LOP_ABORT_XACT)
								{
									purposeLsn = record.CurrentLSN.PrevRecord();
									break;
								}

								if ((record.Operation == LogOperation.LOP_INSERT_ROWS ||
									record.Operation == LogOperation.LOP_DELETE_ROWS)
									&& record.ObjectID == sysComments &&
									record.IsDataChangeOrRollback)
								{
									purposeLsn = record.CurrentLSN;
									break;
								}
							}

							break;

						case ObjectType.CheckConstaraint:
						case ObjectType.DefaultConstaraint:
							// INSERT on a check constraint, or on a default constraint whose
							// ParentId is not 0, skips the scan and takes the LSN from
							// getModifyRecordLsn.
							if (LOP_MARK_DDL_Command != MARK_DDLCommandType.INSERT ||
								(info.Type == ObjectType.DefaultConstaraint && info.ParentId == 0))
							{
								// sysComments reuses the variable declared in the case section
								// above, since all sections of a switch share one scope.
								sysComments = 6;

								for (long i = Index + 1; i < m_reader.Records.Count; i++)
								{
									LogRecord record = m_reader.Records[i];

									if (record.TransactionID != this.TransactionID)
										continue;

									if (record.Operation == LogOperation.LOP_COMMIT_XACT ||
										record.Operation == LogOperation.LOP_ABORT_XACT)
									{
										purposeLsn = record.CurrentLSN.PrevRecord();
										break;
									}

									if (record.Operation == LogOperation.LOP_DELETE_ROWS
										|| record.Operation == LogOperation.LOP_INSERT_ROWS)
									{
										if (record.ObjectID == sysComments && record.IsDataChangeOrRollback)
										{
											purposeLsn = record.CurrentLSN;
											break;
										}
									}
								}

								break;
							}

							purposeLsn = recordLsn;
							break;

						case ObjectType.PrimaryKey:
							purposeLsn = recordLsn;
							break;

						case ObjectType.ForeignKey:
							if (LOP_MARK_DDL_Command == MARK_DDLCommandType.INSERT)
							{
								// Starts from the getModifyRecordLsn result and moves it only if a
								// later MARK_DDL UPDATE for the same object id is found before the
								// transaction ends.
								purposeLsn = recordLsn;

								for (long i = Index + 1; i < m_reader.Records.Count; i++)
								{
									LogRecord record = m_reader.Records[i];

									if (record.TransactionID != this.TransactionID)
										continue;

									if (record.Operation == LogOperation.LOP_COMMIT_XACT ||
										record.Operation == LogOperation.LOP_ABORT_XACT)
										break;

									if (record.Operation == LogOperation.LOP_MARK_DDL &&
										record.LOP_MARK_DDL_ObjectID == LOP_MARK_DDL_ObjectID &&
										record.LOP_MARK_DDL_Command == MARK_DDLCommandType.UPDATE)
									{
										purposeLsn = record.CurrentLSN;
										break;
									}
								}
								break;
							}

							// A DELETE looks ahead for delete rows on object id 14; ForeignKey
							// commands other than INSERT and DELETE keep the record's own LSN.
							if (LOP_MARK_DDL_Command == MARK_DDLCommandType.DELETE)
							{
								int sysReferences = 14;

								for (long i = Index + 1; i < m_reader.Records.Count; i++)
								{
									LogRecord record = m_reader.Records[i];

									if (record.TransactionID != this.TransactionID)
										continue;

									if (record.Operation == LogOperation.LOP_COMMIT_XACT ||
										record.Operation == LogOperation.LOP_ABORT_XACT)
									{
										purposeLsn = record.CurrentLSN.PrevRecord();
										break;
									}

									if (record.Operation == LogOperation.LOP_DELETE_ROWS &&
										record.ObjectID == sysReferences && record.IsDataChangeOrRollback)
									{
										purposeLsn = record.CurrentLSN;
										break;
									}
								}
							}
							break;

						case ObjectType.UserTable:
							//For drop table consider purpose lsn as first record
							//that not compatible with record that modify Sysobjects for dropped table 

							//For create table purpose log is just record in SysObjects table
							if (LOP_MARK_DDL_Command == MARK_DDLCommandType.ALTERTAB)
							{
								LogRecord lastTableModify = this;
								LogOperation tableModifyType = LogOperation.LOP_NULL;

								for (long i = Index + 1; i < m_reader.Records.Count; i++)
								{
									LogRecord record = m_reader.Records[i];

									if (record.TransactionID != this.TransactionID)
										continue;
									if (record.Operation == LogOperation.LOP_ABORT_XACT ||
										record.Operation == LogOperation.LOP_COMMIT_XACT)
										break;
									// A later MARK_DDL on the same object with any command other
									// than UPDATE ends the walk, as does a data change flagged as
									// rollback.
									if (record.Operation == LogOperation.LOP_MARK_DDL &&
										record.LOP_MARK_DDL_Command != MARK_DDLCommandType.UPDATE &&
										record.LOP_MARK_DDL_ObjectID == LOP_MARK_DDL_ObjectID)
										break;

									if (record.IsDataChangeOrRollback)
									{
										if (record.FlagBits.HasFlag(FlagBits.LOGFLAG_ROLLBACK))
											break;

										if (record.ObjectID == 3)
										{
											// The first change on object id 3 fixes the mode:
											// insert or delete continue the walk, while a
											// modify-row or modify-columns is taken as the result
											// and stops it.
											if (tableModifyType == LogOperation.LOP_NULL)
											{
												if (record.Operation == LogOperation.LOP_INSERT_ROWS)
												{
													tableModifyType = LogOperation.LOP_INSERT_ROWS;
													lastTableModify = record;
													continue;
												} 
												if (record.Operation == LogOperation.LOP_DELETE_ROWS)
												{
													tableModifyType = LogOperation.LOP_DELETE_ROWS;
													lastTableModify = record;
													continue;
												} 
												if (record.Operation == LogOperation.LOP_MODIFY_ROW ||
													record.Operation == LogOperation.LOP_MODIFY_COLUMNS)
												{
													lastTableModify = record;
													break;
												}
											}
											else if (record.Operation != tableModifyType)
											{
												break;
											}
										}
									}

									// Every other record of the transaction that is passed over
									// becomes the current end candidate.
									lastTableModify = record;
								}

								purposeLsn = lastTableModify.CurrentLSN;
							}
							else
							{
								purposeLsn = recordLsn;
							}

							break;

						default:
							// Without a known transaction end, the last record held by the reader
							// is used.
							if (Transaction != null && Transaction.EndRecord != null)
								purposeLsn = Transaction.EndRecord.CurrentLSN.PrevRecord();
							else
								purposeLsn = m_reader.Records[m_reader.Records.Count - 1].CurrentLSN;
							break;
					}
				}
					
				return purposeLsn;
			}
			
			return purposeLsn;
		}

		/// <summary>
		/// Collects display name and string value for each public property whose attributes match
		/// this record's ServerVersion, Operation and Context.
		/// </summary>
		public NameValueCollection GetCustomProperties()
		{
			NameValueCollection ret = new NameValueCollection();
			
			PropertyInfo[] props = GetType().GetProperties();
			
			foreach (PropertyInfo prop in props)
			{
				LogPropertyVersionAttribute versionAttr = (LogPropertyVersionAttribute)Attribute.GetCustomAttribute(prop, 
					typeof(LogPropertyVersionAttribute));

				// A property without a version attribute is kept for every server version.
				if (versionAttr != null)
					if (versionAttr.Min > ServerVersion || versionAttr.Max < ServerVersion)
				    	continue;

				LogRecordPropertyAttribute attr = (LogRecordPropertyAttribute)Attribute.GetCustomAttribute(prop, 
					typeof(LogRecordPropertyAttribute));
					
				if (attr == null)
					continue;
					
				if (Array.IndexOf(attr.Operations, Operation) < 0)
					continue;
					
				if (attr.Contexts != null)
					if (Array.IndexOf(attr.Contexts, Context) < 0)
						continue;
					
				try
				{
					// If two matching properties share one display name, the later value
					// overwrites the earlier one; a getter that throws is logged and the property
					// omitted.
					ret[attr.Name] = DataReader.ValueToString(prop.GetValue(this, null));
				}
				catch (Exception ex)
				{
					Settings.WriteLog(ex, false);
				}
			}
			
			// Row and header modifications also list the element count and each element; expunge
			// rows, although it has a Rowset ID, gets no element entries.
			switch (Operation)
			{
				case LogOperation.LOP_INSERT_ROWS:
				case LogOperation.LOP_DELETE_ROWS:
				case LogOperation.LOP_MODIFY_ROW:
				case LogOperation.LOP_MODIFY_COLUMNS:
				case LogOperation.LOP_MODIFY_HEADER:

					int elementCount = LOP_MODIFY_ElementCount;
					ret["Element Count"] = elementCount.ToString();

					for (int i = 0; i < elementCount; i++)
					{
						try
						{
							ret["Element[" + i + "]"] = DataReader.ValueToString(LOP_MODIFY_GetElement(i));
						}
						catch (Exception ex)
						{
							Settings.WriteLog(ex, false);
						}
					}
					
					break;
			}

			return ret;
		}

		/// <summary>
		/// Applies the same version, operation and context tests as GetCustomProperties to a single
		/// property looked up by exact name; unknown names return false.
		/// </summary>
		public bool IsPropertyValid(string name)
		{
			PropertyInfo prop = this.GetType().GetProperty(name);
			if (prop != null)
			{
				LogPropertyVersionAttribute versionAttr = (LogPropertyVersionAttribute)Attribute.GetCustomAttribute(prop,
					typeof(LogPropertyVersionAttribute));

				if (versionAttr == null || (versionAttr.Min <= ServerVersion && versionAttr.Max >= ServerVersion))
				{
					LogRecordPropertyAttribute attr = (LogRecordPropertyAttribute)Attribute.GetCustomAttribute(prop,
						typeof(LogRecordPropertyAttribute));

					if (attr != null)
					{
						if (Array.IndexOf<LogOperation>(attr.Operations, Operation) >= 0)
						{
							if (attr.Contexts == null || Array.IndexOf<LogContext>(attr.Contexts, Context) >= 0)
							{
								return true;
							}
						}
					}
				}
			}

			return false;
		}
	}
}

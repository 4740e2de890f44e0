/*
 * Exposes typed fields of several log operation kinds by reading fixed byte offsets from the
 * record data at m_dataOffset, which m_reader.Memory.Read returns as a MemoryLink. The getters
 * that read the link directly wrap it in a using block. Each one first checks that the link is
 * long enough to cover the bytes it reads, and returns a default (0, null, empty,
 * DateTime.MinValue or Unknown) if it is not. Variable-length parts come from getElement instead.
 * ID-to-name getters resolve objects through m_reader.SysTables at an LSN. The MARK_DDL and
 * HOBT_DDL name getters cache their result in the shared fields m_objectName, m_owner and
 * m_objectID, then call fixChanged.
 */
using System;
using System.Text;
using Quest.LogReader.SqlServer.PL.Memory;
using Quest.DatabaseReader.SqlServer.PL;
using System.Runtime.CompilerServices;

namespace Quest.LogReader.SqlServer.PL
{
	public partial class LogRecord : LRObjectT<LogLSN>, ILRSerializable
	{
		#region Sql Server 2005

		#region LOP_CREATE_FILE(70)
		/// <summary>
		/// The value is element 2 of the variable part, fetched with getElement(28, 2). Any length
		/// other than exactly 10 bytes returns null, so a LogLSN is only built from a 10-byte
		/// buffer. The attribute ties this property to both the create-file and drop-file
		/// operations.
		/// </summary>
		[LogRecordProperty("Reference LSN", LogOperation.LOP_CREATE_FILE, LogOperation.LOP_CREATE_FILE_70, LogOperation.LOP_DROP_FILE, LogOperation.LOP_DROP_FILE_70)]
		public LogLSN LOP_CREATE_FILE_ReferenceLsn
		{
			get
			{
				byte[] data = this.getElement(28, 2);
				if (data.Length != 10)
					return null;
				return new LogLSN(data);
			}
		}
		#endregion

		#region LOP_MARK_DDL
		/// <summary>
		/// Reads 4 bytes at offset 24, so the data must be at least 28 bytes long. Shorter data
		/// gives 0, and the lookups below then pass 0 as the ID.
		/// </summary>
		[LogRecordProperty("Object ID", LogOperation.LOP_MARK_DDL)]
		public uint LOP_MARK_DDL_ObjectID
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 28)
						return 0;
					return DataReader.ReadInt32(mlink, 24);
				}
			}
		}
		/// <summary>
		/// Picks the lookup LSN by command: DELETE uses getModifyBegLsn and every other command
		/// uses getModifyEndLsn. On a miss the name becomes '#' followed by the decimal form of
		/// m_objectID, and the owner is set to empty so the name getter returns the bare name.
		/// fixChanged runs only after both fields are set.
		/// </summary>
		private void LOP_MARK_DDL_InitObject()
		{
			LogLSN lsn = null;
			if (LOP_MARK_DDL_Command == MARK_DDLCommandType.DELETE)
				lsn = this.getModifyBegLsn();
			else
				lsn = this.getModifyEndLsn();

			ObjectInfo info = this.m_reader.SysTables.GetObjectInfoById(lsn, (int)this.LOP_MARK_DDL_ObjectID, true);
			if (info != null)
			{
				m_objectName = info.Name;
				this.m_owner = info.Owner;
			}
			else
			{
				m_objectName = '#' + this.m_objectID.ToString("d");
				this.m_owner = String.Empty;
			}
			fixChanged();
		}



		/// <summary>
		/// m_objectName being null marks the fields as not loaded yet, so the lookup runs at most
		/// once while the name stays set. A non-empty owner is joined with a dot: owner "dbo" and
		/// name "T1" give "dbo.T1". An empty owner returns just the name.
		/// </summary>
		[LogRecordProperty("Object Name", LogOperation.LOP_MARK_DDL)]
		public string LOP_MARK_DDL_ObjectName
		{
			get
			{
				if (this.m_objectName == null)
					LOP_MARK_DDL_InitObject();

				if (this.m_owner != String.Empty)
					return this.m_owner + '.' + this.m_objectName;

				return this.m_objectName;
			}
		}
		/// <summary>
		/// Uses the same LSN choice as LOP_MARK_DDL_InitObject but does its own lookup on every
		/// call and caches nothing. It returns an empty string when no object is found.
		/// </summary>
		[LogRecordProperty("Object Type", LogOperation.LOP_MARK_DDL)]
		public string LOP_MARK_DDL_ObjectType
		{
			get
			{
				LogLSN lsn = null;
				if (LOP_MARK_DDL_Command == MARK_DDLCommandType.DELETE)
					lsn = this.getModifyBegLsn();
				else
					lsn = this.getModifyEndLsn();

				ObjectInfo info = this.m_reader.SysTables.GetObjectInfoById(lsn, (int)this.LOP_MARK_DDL_ObjectID, true);
				if (info != null)
					return ObjectTypeName.GetObjectTypeName(info.Type);

				return String.Empty;

			}
		}
		/// <summary>
		/// A single byte at offset 28 is cast straight to the enum, so it needs at least 29 bytes.
		/// Shorter data gives Unknown, and Unknown then steers LSN selection to the end-LSN branch.
		/// </summary>
		[LogRecordProperty("DDL Command", LogOperation.LOP_MARK_DDL)]
		public MARK_DDLCommandType LOP_MARK_DDL_Command
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 29)
						return MARK_DDLCommandType.Unknown;
					return (MARK_DDLCommandType)mlink.Data[mlink.Offset + 28];
				}
			}
		}
		#endregion

		#region LOP_HOBT_DDL
		/// <summary>
		/// The six bytes at offsets 24 to 29 are placed after two zero bytes in a new eight-byte
		/// array, and that array is read as a 64-bit value from index 0. The data must be at least
		/// 30 bytes long; otherwise the result is 0.
		/// </summary>
		[LogRecordProperty("Rowset ID", LogOperation.LOP_HOBT_DDL)]
		public long LOP_HOBT_DDL_RowsetID
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 30)
						return 0;
					return (long)DataReader.ReadInt64(new byte[] { 0, 0, mlink.Data[mlink.Offset + 24], mlink.Data[mlink.Offset + 25], mlink.Data[mlink.Offset + 26], mlink.Data[mlink.Offset + 27], mlink.Data[mlink.Offset + 28], mlink.Data[mlink.Offset + 29] }, 0);
				}
			}
		}

		/// <summary>
		/// Looks up by rowset ID at CurrentLSN rather than at a begin or end LSN. A miss stores ID
		/// 0 and empty name and owner. Those values are no longer the "not loaded" markers, so the
		/// ID and name getters do not repeat the lookup.
		/// </summary>
		private void LOP_HOBT_DDL_InitObject()
		{
			ObjectInfo info = this.m_reader.SysTables.GetObjectInfoByRowsetId(this.CurrentLSN, this.LOP_HOBT_DDL_RowsetID, true);
			if (info != null)
			{
				m_objectID = info.ID;
				m_objectName = info.Name;
				m_owner = info.Owner;
			}
			else
			{
				m_objectID = 0;
				m_objectName = String.Empty;
				m_owner = String.Empty;
			}
			fixChanged();
		}
		/// <summary>
		/// A negative m_objectID is treated as not loaded and triggers the lookup. After one lookup
		/// the value is either the found ID or 0.
		/// </summary>
		[LogRecordProperty("Object ID", LogOperation.LOP_HOBT_DDL)]
		public int LOP_HOBT_DDL_ObjectID
		{
			get
			{
				if (m_objectID < 0)
					LOP_HOBT_DDL_InitObject();
				return m_objectID;
			}
		}
		/// <summary>
		/// Lazy loading works as in the MARK_DDL name getter, keyed on m_objectName being null.
		/// Because the two InitObject methods write the same fields, whichever runs first decides
		/// the cached values.
		/// </summary>
		[LogRecordProperty("Object Name", LogOperation.LOP_HOBT_DDL)]
		public string LOP_HOBT_DDL_ObjectName
		{
			get
			{
				if (this.m_objectName == null)
					LOP_HOBT_DDL_InitObject();

				if (this.m_owner != String.Empty)
					return this.m_owner + '.' + this.m_objectName;

				return this.m_objectName;
			}
		}
		/// <summary>
		/// Repeats the rowset lookup on every call and does not use the cached fields. It returns
		/// an empty string when nothing is found.
		/// </summary>
		[LogRecordProperty("Object Type", LogOperation.LOP_HOBT_DDL)]
		public string LOP_HOBT_DDL_ObjectType
		{
			get
			{
				ObjectInfo info = this.m_reader.SysTables.GetObjectInfoByRowsetId(this.CurrentLSN, this.LOP_HOBT_DDL_RowsetID, true);
				if (info != null)
					return ObjectTypeName.GetObjectTypeName(info.Type);

				return String.Empty;
			}
		}
		/// <summary>
		/// Reads one byte at offset 32, so at least 33 bytes are needed. Bytes 30 and 31 are not
		/// read by any getter here.
		/// </summary>
		[LogRecordProperty("Action", LogOperation.LOP_HOBT_DDL)]
		public HOBT_DDLCommandType LOP_HOBT_DDL_Action
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 33)
						return HOBT_DDLCommandType.Unknown;
					return (HOBT_DDLCommandType)mlink.Data[mlink.Offset + 32];
				}
			}
		}
		#endregion

		#region LOP_BEGIN_CKPT
		/// <summary>
		/// Decodes 8 bytes at offset 24 with ReadSqlDateTime and takes its Value. Data shorter than
		/// 32 bytes gives DateTime.MinValue.
		/// </summary>
		[LogRecordProperty("Begin Time", LogOperation.LOP_BEGIN_CKPT)]
		public DateTime LOP_BEGIN_CKPT_BeginTime
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 32)
						return System.DateTime.MinValue;
					return DataReader.ReadSqlDateTime(mlink.Data, mlink.Offset + 24, 8).Value;
				}
			}
		}
		/// <summary>
		/// Reads a 2-byte value at offset 42 and widens it to Int32. Data shorter than 44 bytes
		/// gives 0.
		/// </summary>
		[LogRecordProperty("DB Version", LogOperation.LOP_BEGIN_CKPT)]
		public Int32 LOP_BEGIN_CKPT_DBVersion
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 44)
						return 0;
					return DataReader.ReadInt16(mlink, 42);
				}
			}
		}
		/// <summary>
		/// The text is built from two stored values in reverse order: the 2-byte value at 48 first,
		/// then a colon, then the 4-byte value at 44. IntToHex receives 2 and 4 as its second
		/// argument. The whole span needs 50 bytes.
		/// </summary>
		[LogRecordProperty("Max Trans ID", LogOperation.LOP_BEGIN_CKPT)]
		public String LOP_BEGIN_CKPT_MaxTransId
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 50)
						return String.Empty;
					return DataReader.IntToHex(DataReader.ReadInt16(mlink, 48), 2) + ":" + DataReader.IntToHex((int)DataReader.ReadInt32(mlink, 44), 4);
				}
			}
		}
		/// <summary>
		/// Builds the LSN from offset 52. The 62-byte minimum covers the same 10 bytes that the
		/// reference LSN check requires.
		/// </summary>
		[LogRecordProperty("Begin Recovery LSN", LogOperation.LOP_BEGIN_CKPT)]
		public LogLSN LOP_BEGIN_CKPT_BegRecoveryLsn
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 62)
						return null;
					return new LogLSN(mlink, 52);
				}
			}
		}
		#endregion

		#region LOP_XACT_CKPT
		/// <summary>
		/// Despite its BEGIN_CKPT name, the attribute registers this property only for
		/// LOP_XACT_CKPT records. It reads 2 bytes at offset 24 and needs 26 bytes.
		/// </summary>
		[LogRecordProperty("Active Trans Count", LogOperation.LOP_XACT_CKPT)]
		public UInt16 LOP_BEGIN_CKPT_ActiveTransCount
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 26)
						return 0;
					return DataReader.ReadInt16(mlink, 24);
				}
			} 
		}
		#endregion

		#region LOP_END_CKPT
		/// <summary>
		/// Uses the same layout as LOP_BEGIN_CKPT_BeginTime: 8 bytes at offset 24, with
		/// DateTime.MinValue below 32 bytes.
		/// </summary>
		[LogRecordProperty("End Time", LogOperation.LOP_END_CKPT)]
		public DateTime LOP_END_CKPT_EndTime
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 32)
						return System.DateTime.MinValue;
					return DataReader.ReadSqlDateTime(mlink.Data, mlink.Offset + 24, 8).Value;
				}
			}
		}
		/// <summary>
		/// The LSN at offset 32 takes 10 bytes, hence the 42-byte minimum.
		/// </summary>
		[LogRecordProperty("Min Recovery LSN", LogOperation.LOP_END_CKPT)]
		public LogLSN LOP_END_CKPT_MinRecoveryLsn
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 42)
						return null;
					return new LogLSN(mlink, 32);
				}
			}
		}
		/// <summary>
		/// Reads the same offset 42 as the begin-checkpoint DB version, but returns it as UInt16.
		/// </summary>
		[LogRecordProperty("DB Version", LogOperation.LOP_END_CKPT)]
		public UInt16 LOP_END_CKPT_DBVersion
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 44)
						return 0;
					return DataReader.ReadInt16(mlink, 42);
				}
			}

		}
		/// <summary>
		/// Reads 4 bytes at offset 44, right after the DB version, and needs 48 bytes.
		/// </summary>
		[LogRecordProperty("Dirty Count", LogOperation.LOP_END_CKPT)]
		public UInt32 LOP_END_CKPT_DirtyCount
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 48)
						return 0;
					return DataReader.ReadInt32(mlink, 44);
				}
			}
		}
		/// <summary>
		/// Reads 4 bytes at offset 48 and needs 52 bytes.
		/// </summary>
		[LogRecordProperty("Next Object ID", LogOperation.LOP_END_CKPT)]
		public UInt32 LOP_END_CKPT_NextObjectID
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 52)
						return 0;
					return DataReader.ReadInt32(mlink, 48);
				}
			}
		}
		/// <summary>
		/// The four replication and distribution LSNs start 12 bytes apart, at 52, 64, 76 and 88.
		/// Each minimum is its offset plus 10, so this one needs 62 bytes.
		/// </summary>
		[LogRecordProperty("Repl Begin LSN", LogOperation.LOP_END_CKPT)]
		public LogLSN LOP_END_CKPT_ReplBeginLsn
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 62)
						return null;
					return new LogLSN(mlink, 52);
				}
			}
		}
		/// <summary>
		/// Offset 64 plus 10 bytes gives the 74-byte minimum.
		/// </summary>
		[LogRecordProperty("Repl End LSN", LogOperation.LOP_END_CKPT)]
		public LogLSN LOP_END_CKPT_ReplEndLsn
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 74)
						return null;
					return new LogLSN(mlink, 64);
				}
			}
		}
		/// <summary>
		/// Offset 76 plus 10 bytes gives the 86-byte minimum.
		/// </summary>
		[LogRecordProperty("Distrib Begin LSN", LogOperation.LOP_END_CKPT)]
		public LogLSN LOP_END_CKPT_DistBeginLsn
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 86)
						return null;
					return new LogLSN(mlink, 76);
				}
			}
		}
		/// <summary>
		/// Offset 88 plus 10 bytes gives the 98-byte minimum.
		/// </summary>
		[LogRecordProperty("Distrib End LSN", LogOperation.LOP_END_CKPT)]
		public LogLSN LOP_END_CKPT_DistEndLsn
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 98)
						return null;
					return new LogLSN(mlink, 88);
				}
			}
		}
		/// <summary>
		/// Reads 4 bytes at offset 100, two bytes past the end of the last LSN, and needs 104
		/// bytes.
		/// </summary>
		[LogRecordProperty("Repl Trans Count", LogOperation.LOP_END_CKPT)]
		public UInt32 LOP_END_CKPT_ReplTransCount
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 104)
						return 0;
					return DataReader.ReadInt32(mlink, 100);
				}
			}
		}
		#endregion

		#region LOP_BUF_WRITE
		/// <summary>
		/// Builds the LSN at offset 24. The 34-byte minimum is that offset plus 10.
		/// </summary>
		[LogRecordProperty("End LSN", LogOperation.LOP_BUF_WRITE)]
		public LogLSN LOP_BUF_WRITE_EndLsn
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 34)
						return null;
					return new LogLSN(mlink, 24);
				}
			}
		}
		/// <summary>
		/// The page count follows the LSN directly, at offset 34, and needs 36 bytes.
		/// </summary>
		[LogRecordProperty("Page Count", LogOperation.LOP_BUF_WRITE)]
		public UInt16 LOP_BUF_WRITE_PageCount
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 36)
						return 0;
					return DataReader.ReadInt16(mlink, 34);
				}
			}
		}
		#endregion

		#region LOP_IDENTITY_TYPE
		/// <summary>
		/// Reads 4 bytes at offset 24 and casts them to int; 0 is returned when the data is shorter
		/// than 28 bytes.
		/// </summary>
		[LogRecordProperty("Table ID", LogOperation.LOP_IDENTITY_TYPE)]
		public int LOP_IDENTITY_TYPE_TableId
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 28)
						return 0;
					return (int)DataReader.ReadInt32(mlink, 24);
				}
			}
		}
		/// <summary>
		/// A table ID of 0 skips the catalog lookup. The lookup runs at CurrentLSN and returns the
		/// name without the owner; an empty string is returned when nothing is found.
		/// </summary>
		[LogRecordProperty("Table Name", LogOperation.LOP_IDENTITY_TYPE)]
		public string LOP_IDENTITY_TYPE_TableName
		{
			get
			{
				int tableId = this.LOP_IDENTITY_TYPE_TableId;
				if (tableId == 0)
					return String.Empty;

				ObjectInfo info = this.m_reader.SysTables.GetObjectInfoById(this.CurrentLSN, tableId, true);
				if (info == null)
					return String.Empty;

				return info.Name;
			}
		}
		/// <summary>
		/// Reads one byte at offset 28 and needs 29 bytes.
		/// </summary>
		[LogRecordProperty("Type", LogOperation.LOP_IDENTITY_TYPE)]
		public Byte LOP_IDENTITY_TYPE_Type
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 29)
						return 0;
					return mlink.Data[mlink.Offset + 28];
				}
			} 
		}
		/// <summary>
		/// Reads 2 bytes at offset 32; bytes 29 to 31 are not read by any getter.
		/// </summary>
		[LogRecordProperty("Length", LogOperation.LOP_IDENTITY_TYPE)]
		public UInt16 LOP_IDENTITY_TYPE_Length
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 34)
						return 0;
					return DataReader.ReadInt16(mlink, 32);
				}
			} 
		}
		/// <summary>
		/// Reads one byte at offset 34 and needs 35 bytes.
		/// </summary>
		[LogRecordProperty("Precision", LogOperation.LOP_IDENTITY_TYPE)]
		public Byte LOP_IDENTITY_TYPE_Precision
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 35)
						return 0;
					return mlink.Data[mlink.Offset + 34];
				}
			} 
		}
		/// <summary>
		/// Reads one byte at offset 35 and needs 36 bytes.
		/// </summary>
		[LogRecordProperty("Scale", LogOperation.LOP_IDENTITY_TYPE)]
		public Byte LOP_IDENTITY_TYPE_Scale
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 36)
						return 0;
					return mlink.Data[mlink.Offset + 35];
				}
			} 
		}
		/// <summary>
		/// Reads 4 bytes at offset 36 and needs 40 bytes.
		/// </summary>
		[LogRecordProperty("Collation", LogOperation.LOP_IDENTITY_TYPE)]
		public UInt32 LOP_IDENTITY_TYPE_Collation
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 40)
						return 0;
					return DataReader.ReadInt32(mlink, 36);
				}
			} 
		}
		/// <summary>
		/// Reads 2 bytes at offset 44; bytes 40 to 43 are skipped.
		/// </summary>
		[LogRecordProperty("Column ID", LogOperation.LOP_IDENTITY_TYPE)]
		public UInt16 LOP_IDENTITY_TYPE_ColumnId
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 46)
						return 0;
					return DataReader.ReadInt16(mlink, 44);
				}
			} 
		}
		/// <summary>
		/// Unlike the table-name lookup, this one passes false as the third argument. Both a
		/// missing object and a null Columns list give an empty string. Columns are scanned in
		/// order and the first one whose Id matches wins: column ID 3 returns the name of the first
		/// ColumnInfo with Id 3.
		/// </summary>
		[LogRecordProperty("Column Name", LogOperation.LOP_IDENTITY_TYPE)]
		public string LOP_IDENTITY_TYPE_ColumnName
		{
			get
			{
				int tableId = this.LOP_IDENTITY_TYPE_TableId;
				if (tableId == 0)
					return String.Empty;

				int columnId = this.LOP_IDENTITY_TYPE_ColumnId;

				ObjectInfo info = this.m_reader.SysTables.GetObjectInfoById(this.CurrentLSN, tableId, false);
				if (info == null || info.Columns == null)
					return String.Empty;

				foreach (ColumnInfo cinfo in info.Columns)
				{
					if (cinfo.Id == columnId)
						return cinfo.Name;
				}

				return String.Empty;
			}
		}
		/// <summary>
		/// Reads 2 bytes at offset 46 and needs 48 bytes.
		/// </summary>
		[LogRecordProperty("Offset", LogOperation.LOP_IDENTITY_TYPE)]
		public UInt16 LOP_IDENTITY_TYPE_Offset
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 48)
						return 0;
					return DataReader.ReadInt16(mlink, 46);
				}
			} 
		}
		/// <summary>
		/// Reads one byte at offset 48 and needs 49 bytes.
		/// </summary>
		[LogRecordProperty("BitPos", LogOperation.LOP_IDENTITY_TYPE)]
		public Byte LOP_IDENTITY_TYPE_BitPos
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 49)
						return 0;
					return mlink.Data[mlink.Offset + 48];
				}
			} 
		}
		/// <summary>
		/// Reads one byte at offset 49 and needs 50 bytes.
		/// </summary>
		[LogRecordProperty("Xtra", LogOperation.LOP_IDENTITY_TYPE)]
		public Byte LOP_IDENTITY_TYPE_Xtra
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 50)
						return 0;
					return mlink.Data[mlink.Offset + 49];
				}
			} 
		}
		/// <summary>
		/// Reads 2 bytes at offset 50 and needs 52 bytes.
		/// </summary>
		[LogRecordProperty("Status", LogOperation.LOP_IDENTITY_TYPE)]
		public UInt16 LOP_IDENTITY_TYPE_Status
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 52)
						return 0;
					return DataReader.ReadInt16(mlink, 50);
				}
			} 
		}
		/// <summary>
		/// Any non-zero byte at offset 52 counts as true. Data shorter than 53 bytes gives false.
		/// </summary>
		[LogRecordProperty("Positive Increment", LogOperation.LOP_IDENTITY_TYPE)]
		public Boolean LOP_IDENTITY_TYPE_PoitiveIncr
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 53)
						return false;
					return mlink.Data[mlink.Offset + 52] != 0;
				}
			} 
		}
		#endregion

		#region LOP_BEGIN_RECOVERY
		/// <summary>
		/// Reads 4 bytes at offset 24 and needs 28 bytes.
		/// </summary>
		[LogRecordProperty("DB Status", LogOperation.LOP_BEGIN_RECOVERY)]
		public UInt32 LOP_BEGIN_RECOVERY_DbStatus
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 28)
						return 0;
					return DataReader.ReadInt32(mlink, 24);
				}
			}

		}
		/// <summary>
		/// Element 0 must be exactly 16 bytes, because the Guid byte-array constructor accepts no
		/// other length. Any other size returns Guid.Empty instead.
		/// </summary>
		[LogRecordProperty("Undo File Guid", LogOperation.LOP_BEGIN_RECOVERY)]
		public Guid LOP_BEGIN_RECOVERY_UndoGuid
		{
			get
			{
				byte[] data = this.getElement(28, 0);
				if (data.Length != 16)
					return Guid.Empty;
				return new Guid(data);
			}
		}
		/// <summary>
		/// Element 1 is decoded as UTF-16 little-endian text, since ASCIIEncoding.Unicode resolves
		/// to Encoding.Unicode. An empty element returns an empty string.
		/// </summary>
		[LogRecordProperty("Undo File Name", LogOperation.LOP_BEGIN_RECOVERY)]
		public String LOP_BEGIN_RECOVERY_UndoFile
		{
			get
			{
				byte[] data = this.getElement(28, 1);
				if (data.Length == 0)
					return String.Empty;
				return ASCIIEncoding.Unicode.GetString(data);
			}
		}
		#endregion

		#region LOP_NONLOGGED_OP
		/// <summary>
		/// Reads 2 bytes at offset 24 and needs 26 bytes.
		/// </summary>
		[LogRecordProperty("File Group ID", LogOperation.LOP_NONLOGGED_OP)]
		public UInt16 LOP_NONLOGGED_OP_FileGroupId
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 26)
						return 0;
					return DataReader.ReadInt16(mlink, 24);
				}
			}
		}
		#endregion


		#endregion

		#region Sql Server 2008

		#region LOP_CREATE_INDEX
		/// <summary>
		/// The attribute applies this property to both create-index and drop-index records. It
		/// reads 4 bytes at offset 24.
		/// </summary>
		[LogRecordProperty("Table ID", LogOperation.LOP_CREATE_INDEX, LogOperation.LOP_DROP_INDEX)]
		public int LOP_CREATE_INDEX_TableId
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 28)
						return 0;
					return (int)DataReader.ReadInt32(mlink, 24);
				}
			}
		}
		/// <summary>
		/// The ID of 0 shortcut, the CurrentLSN lookup and the empty-string fallback all follow the
		/// identity table-name getter.
		/// </summary>
		[LogRecordProperty("Table Name", LogOperation.LOP_CREATE_INDEX, LogOperation.LOP_DROP_INDEX)]
		public string LOP_CREATE_INDEX_TableName
		{
			get
			{
				int tableId = this.LOP_CREATE_INDEX_TableId;
				if (tableId == 0)
					return String.Empty;

				ObjectInfo info = this.m_reader.SysTables.GetObjectInfoById(this.CurrentLSN, tableId, true);
				if (info == null)
					return String.Empty;

				return info.Name;
			}
		}
		/// <summary>
		/// Reads 2 bytes at offset 28 and needs 30 bytes.
		/// </summary>
		[LogRecordProperty("Index ID", LogOperation.LOP_CREATE_INDEX, LogOperation.LOP_DROP_INDEX)]
		public UInt16 LOP_CREATE_INDEX_IndexId
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 30)
						return 0;
					return DataReader.ReadInt16(mlink, 28);
				}
			} 
		}
		/// <summary>
		/// Joins the 4-byte value at offset 30 and the 2-byte value at offset 34 as hex with a
		/// colon between them, in stored order. The data must reach 36 bytes.
		/// </summary>
		[LogRecordProperty("First IAM", LogOperation.LOP_CREATE_INDEX, LogOperation.LOP_DROP_INDEX)]
		public string LOP_CREATE_INDEX_FirstIAM
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 36)
						return String.Empty;
					return DataReader.IntToHex((int)DataReader.ReadInt32(mlink, 30), 4) + ":" + DataReader.IntToHex(DataReader.ReadInt16(mlink, 34), 2);
				}
			} 
		}
		/// <summary>
		/// Reads 4 bytes at offset 36 and needs 40 bytes.
		/// </summary>
		[LogRecordProperty("Status", LogOperation.LOP_CREATE_INDEX, LogOperation.LOP_DROP_INDEX)]
		public UInt32 LOP_CREATE_INDEX_Status
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 40)
						return 0;
					return DataReader.ReadInt32(mlink, 36);
				}
			} 
		}
		/// <summary>
		/// Any non-zero byte at offset 40 gives true. Data shorter than 41 bytes gives false.
		/// </summary>
		[LogRecordProperty("Data Level", LogOperation.LOP_CREATE_INDEX, LogOperation.LOP_DROP_INDEX)]
		public Boolean LOP_CREATE_INDEX_DataLevel
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 41)
						return false;
					return mlink.Data[mlink.Offset + 40] != 0;
				}
			} 
		}

		#endregion

		#region LOP_BEGIN_UPDATE
		/// <summary>
		/// Builds a LogLSN from offset 24 once the data reaches 30 bytes; otherwise it returns
		/// null.
		/// </summary>
		[LogRecordProperty("Begin Trans LSN", LogOperation.LOP_BEGIN_UPDATE)]
		public LogLSN LOP_BEGIN_UPDATE_TransBegLsn
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 30)
						return null;
					return new LogLSN(mlink, 24);
				}
			}
		}
		#endregion

		#region LOP_END_UPDATE
		/// <summary>
		/// Uses the same layout and 30-byte minimum as the begin-update LSN.
		/// </summary>
		[LogRecordProperty("Begin Update LSN", LogOperation.LOP_END_UPDATE)]
		public LogLSN LOP_END_UPDATE_BegUpdateLsn
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 30)
						return null;
					return new LogLSN(mlink, 24);
				}
			}
		}
		#endregion

		#region LOP_TEXT_POINTER
		/// <summary>
		/// Reads 4 bytes at offset 24 and needs 28 bytes.
		/// </summary>
		[LogRecordProperty("Object ID", LogOperation.LOP_TEXT_POINTER)]
		public int LOP_TEXT_POINTER_ObjectId
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 28)
						return 0;
					return (int)DataReader.ReadInt32(mlink, 24);
				}
			}
		}
		/// <summary>
		/// Resolves the ID at CurrentLSN; an ID of 0 or an unknown object gives an empty string.
		/// </summary>
		[LogRecordProperty("Object Name", LogOperation.LOP_TEXT_POINTER)]
		public string LOP_TEXT_POINTER_ObjectName
		{
			get
			{
				int objectId = this.LOP_TEXT_POINTER_ObjectId;
				if (objectId == 0)
					return String.Empty;

				ObjectInfo info = this.m_reader.SysTables.GetObjectInfoById(this.CurrentLSN, objectId, true);
				if (info == null)
					return String.Empty;

				return info.Name;
			}
		}
		/// <summary>
		/// Returns element 0 exactly as getElement gives it, with no length check.
		/// </summary>
		[LogRecordProperty("Text Pointer", LogOperation.LOP_TEXT_POINTER)]
		public byte[] LOP_TEXT_POINTER_TextPointer
		{
			get
			{
				return this.getElement(28, 0);
			}
		}
		/// <summary>
		/// Returns element 1 exactly as getElement gives it, with no length check.
		/// </summary>
		[LogRecordProperty("Row Data", LogOperation.LOP_TEXT_POINTER)]
		public byte[] LOP_TEXT_POINTER_RowData
		{
			get
			{
				return this.getElement(28, 1);
			}
		}
		#endregion

		#region LOP_TEXT_INFO_BEGIN
		/// <summary>
		/// Reads 4 bytes at offset 24 and needs 28 bytes.
		/// </summary>
		[LogRecordProperty("Object ID", LogOperation.LOP_TEXT_INFO_BEGIN)]
		public int LOP_TEXT_INFO_BEGIN_ObjectId
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 28)
						return 0;
					return (int)DataReader.ReadInt32(mlink, 24);
				}
			}
		}
		/// <summary>
		/// Reads the ID through LOP_TEXT_POINTER_ObjectId, which uses the same offset 24 and the
		/// same 28-byte check. The value therefore matches LOP_TEXT_INFO_BEGIN_ObjectId.
		/// </summary>
		[LogRecordProperty("Object Name", LogOperation.LOP_TEXT_INFO_BEGIN)]
		public string LOP_TEXT_INFO_BEGIN_ObjectName
		{
			get
			{
				int objectId = this.LOP_TEXT_POINTER_ObjectId;
				if (objectId == 0)
					return String.Empty;

				ObjectInfo info = this.m_reader.SysTables.GetObjectInfoById(this.CurrentLSN, objectId, true);
				if (info == null)
					return String.Empty;

				return info.Name;
			}
		}
		/// <summary>
		/// Copies 16 bytes from offset 28 with ExtractBytes, so at least 44 bytes are needed.
		/// Shorter data gives an empty array, not null.
		/// </summary>
		[LogRecordProperty("Text Pointer", LogOperation.LOP_TEXT_INFO_BEGIN)]
		public byte[] LOP_TEXT_INFO_BEGIN_TextPointer
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 44)
						return new byte[0];
					return DataReader.ExtractBytes(mlink, 28, 16);
				}
			}
		}
		/// <summary>
		/// Reads 4 bytes at offset 44, right after the text pointer, and needs 48 bytes.
		/// </summary>
		[LogRecordProperty("Column Offset", LogOperation.LOP_TEXT_INFO_BEGIN)]
		public UInt32 LOP_TEXT_INFO_BEGIN_ColOffset
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 48)
						return 0;
					return DataReader.ReadInt32(mlink, 44);
				}
			}
		}
		/// <summary>
		/// Returns the 4 bytes at offset 48 as a raw array rather than a number. An empty array is
		/// returned below 52 bytes.
		/// </summary>
		[LogRecordProperty("Flags", LogOperation.LOP_TEXT_INFO_BEGIN)]
		public Byte[] LOP_TEXT_INFO_BEGIN_Flags
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 52)
						return new Byte[0];
					return DataReader.ExtractBytes(mlink, 48, 4);
				}
			}
		}
		/// <summary>
		/// Reads 8 bytes at offset 52 and needs 60 bytes.
		/// </summary>
		[LogRecordProperty("Text Size", LogOperation.LOP_TEXT_INFO_BEGIN)]
		public UInt64 LOP_TEXT_INFO_BEGIN_TextSize
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 60)
						return 0;
					return DataReader.ReadInt64(mlink, 52);
				}
			}
		}
		/// <summary>
		/// Reads 8 bytes at offset 60 and needs 68 bytes.
		/// </summary>
		[LogRecordProperty("Offset", LogOperation.LOP_TEXT_INFO_BEGIN)]
		public UInt64 LOP_TEXT_INFO_BEGIN_Offset
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 68)
						return 0;
					return DataReader.ReadInt64(mlink, 60);
				}
			}
		}
		/// <summary>
		/// Reads 8 bytes at offset 68 and needs 76 bytes, the largest span among the text-info
		/// getters.
		/// </summary>
		[LogRecordProperty("Old Size", LogOperation.LOP_TEXT_INFO_BEGIN)]
		public UInt64 LOP_TEXT_INFO_BEGIN_OldSize
		{
			get
			{
				using (MemoryLink mlink = this.m_reader.Memory.Read(this.m_dataOffset))
				{
					if (mlink.Length < 76)
						return 0;
					return DataReader.ReadInt64(mlink, 68);
				}
			}
		}
		#endregion

		#endregion
	}
}

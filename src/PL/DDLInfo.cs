/*
 * Holds what is known about one DDL log record: the command, the before and after system-table
 * rows of the changed object, object and parent descriptions, index details and the LSN range
 * around the change. A DDLInfo is built from a command alone, from system-table row versions, or
 * by reading back its own binary form, and serialize and deserialize must keep the same field
 * order. After a round trip only the row VersionIDs survive, so the row properties fetch the rows
 * again from the record's reader on first use. IndexInfo extends the database reader's index
 * description with a KeyId-sorted column list and its own tagged binary form.
 */
using System;
using Quest.DatabaseReader.SqlServer.PL;
using System.IO;
using Quest.LogReader.SqlServer.PL.SystemTables;

namespace Quest.LogReader.SqlServer.PL
{
	public class DDLInfo
	{
		/// <summary>
		/// Rows and their VersionIDs are kept in pairs; the row may be null while its ID is set,
		/// and then the row properties load it lazily.
		/// </summary>
		private TableRow m_oldSysRow;
		private VersionID m_oldSysRowId;
		private TableRow m_newSysRow;
		private VersionID m_newSysRowId;
		private int m_sysTableId;
		private LogRecord m_record;
		private LogCommandType m_commandType;
		private ObjectInfo m_oldObjectInfo;
		private ObjectInfo m_newObjectInfo;
		private ObjectInfo m_parentInfo;
		private IndexInfo m_indexInfo;
		/// <summary>
		/// Begin and end LSNs default to the widest range; OldComment reads object text as of
		/// m_begLsn and NewComment as of m_endLsn.
		/// </summary>
		private LogLSN m_begLsn = LogLSN.MinValue;
		private LogLSN m_endLsn = LogLSN.MaxValue;

		internal DDLInfo(LogRecord record, LogCommandType commandType)
		{
			m_record = record;
			m_commandType = commandType;
		}
		
		/// <summary>
		/// Either row version may be null; the matching row and VersionID then stay null and the
		/// row properties return null.
		/// </summary>
		internal DDLInfo(LogRecord record, int sysTableId, SystemTableRowVersion oldSysRow, SystemTableRowVersion newSysRow)
		{
			m_record = record;
			m_sysTableId = sysTableId;
			if (oldSysRow != null)
			{
				m_oldSysRow = oldSysRow.Row;
				m_oldSysRowId = oldSysRow.VersionID;
			}
			if (newSysRow != null)
			{
				m_newSysRow = newSysRow.Row;
				m_newSysRowId = newSysRow.VersionID;
			}
		}

		internal DDLInfo(LogRecord record, BinaryReader readerStream)
		{
			m_record = record;
			deserialize(readerStream);
		}

		public LogCommandType Command
		{
			get
			{
				return m_commandType;
			}
			set
			{
				m_commandType = value;
			}
		}

		public ObjectInfo OldObjectInfo
		{
			get
			{
				return m_oldObjectInfo;
			}
			set
			{
				m_oldObjectInfo = value;
			}
		}

		public ObjectInfo NewObjectInfo
		{
			get
			{
				return m_newObjectInfo;
			}
			set
			{
				m_newObjectInfo = value;
			}
		}

		public ObjectInfo ParentInfo
		{
			get
			{
				return m_parentInfo;
			}
			set
			{
				m_parentInfo = value;
			}
		}

		public IndexInfo IndexInfo
		{
			get
			{
				return m_indexInfo;
			}
			set
			{
				m_indexInfo = value;
			}
		}

		/// <summary>
		/// OldObjectInfo must be set before this is read; for an encrypted object the text is not
		/// fetched and ObjectEncryptedException is thrown instead.
		/// </summary>
		public string OldComment
		{
			get
			{
				if (m_oldObjectInfo.IsEncrypted)
					throw new ObjectEncryptedException();
				return m_record.Reader.SysTables.GetSyscomment(m_begLsn, m_oldObjectInfo.ID);
			}
		}

		public string NewComment
		{
			get
			{
				if (m_newObjectInfo.IsEncrypted)
					throw new ObjectEncryptedException();
				return m_record.Reader.SysTables.GetSyscomment(m_endLsn, m_newObjectInfo.ID);
			}
		}

		public LogLSN BegLsn
		{
			get
			{
				return m_begLsn;
			}
			set
			{
				m_begLsn = value;
			}
		}

		public LogLSN EndLsn
		{
			get
			{
				return m_endLsn;
			}
			set
			{
				m_endLsn = value;
			}
		}

		public int SystemTableID
		{
			get
			{
				return m_sysTableId;
			}
		}
		
		/// <summary>
		/// After deserialization only the VersionID is present, so the first read fetches the row
		/// from the reader's system tables and caches it; later reads return the cached row.
		/// </summary>
		public TableRow OldSystemTableRow
		{
			get
			{
				if ((m_oldSysRow == null) && (m_oldSysRowId != null))
				    m_oldSysRow = m_record.Reader.SysTables.GetRowByVersion(m_oldSysRowId);
				return m_oldSysRow;
			}
		}

		public TableRow NewSystemTableRow
		{
			get
			{
				if ((m_newSysRow == null) && (m_newSysRowId != null))
					m_newSysRow = m_record.Reader.SysTables.GetRowByVersion(m_newSysRowId);
				return m_newSysRow;
			}
		}

		#region Serialization
		/// <summary>
		/// Writes the command as Int16, the system table ID and both LSNs, then each optional part
		/// behind a Boolean presence flag. Rows themselves are not written, only their VersionIDs
		/// as an Int32 table ID and two Int64 values. deserialize reads the same sequence, so any
		/// change here must be mirrored there.
		/// </summary>
		internal void serialize(BinaryWriter writer)
		{
			writer.Write((short)m_commandType);
			writer.Write(m_sysTableId);
			m_begLsn.serialize(writer);
			m_endLsn.serialize(writer);
			if (m_oldSysRowId == null)
			{
				writer.Write(false);
			}
			else
			{
				writer.Write(true);
				writer.Write(m_oldSysRowId.TableID);
				writer.Write(m_oldSysRowId.Key);
				writer.Write(m_oldSysRowId.ID);
			}
			if (m_newSysRowId == null)
			{
				writer.Write(false);
			}
			else
			{
				writer.Write(true);
				writer.Write(m_newSysRowId.TableID);
				writer.Write(m_newSysRowId.Key);
				writer.Write(m_newSysRowId.ID);
			}
			if (m_oldObjectInfo == null)
			{
				writer.Write(false);
			}
			else
			{
				writer.Write(true);
				ObjectInfo.serialize(writer, m_oldObjectInfo);
			}
			if (m_newObjectInfo == null)
			{
				writer.Write(false);
			}
			else
			{
				writer.Write(true);
				ObjectInfo.serialize(writer, m_newObjectInfo);
			}
			if (m_parentInfo == null)
			{
				writer.Write(false);
			}
			else
			{
				writer.Write(true);
				ObjectInfo.serialize(writer, m_parentInfo);
			}
			if (m_indexInfo == null)
			{
				writer.Write(false);
			}
			else
			{
				writer.Write(true);
				IndexInfo.serialize(writer, m_indexInfo);
			}
		}

		private void deserialize(BinaryReader reader)
		{
			m_commandType = (LogCommandType)reader.ReadInt16();
			m_sysTableId = reader.ReadInt32();
			m_begLsn = new LogLSN(reader);
			m_endLsn = new LogLSN(reader);
			if (reader.ReadBoolean())
			{
				m_oldSysRowId = new VersionID(reader.ReadInt32(), reader.ReadInt64(), reader.ReadInt64());
			}
			if (reader.ReadBoolean())
			{
				m_newSysRowId = new VersionID(reader.ReadInt32(), reader.ReadInt64(), reader.ReadInt64());
			}
			if (reader.ReadBoolean())
			{
				m_oldObjectInfo = ObjectInfo.deserialize(reader);
			}
			if (reader.ReadBoolean())
			{
				m_newObjectInfo = ObjectInfo.deserialize(reader);
			}
			if (reader.ReadBoolean())
			{
				m_parentInfo = ObjectInfo.deserialize(reader);
			}
			if (reader.ReadBoolean())
			{
				m_indexInfo = IndexInfo.deserialize(reader);
			}
		}
		#endregion
	}
	
	public class IndexInfo : Quest.DatabaseReader.SqlServer.PL.IndexInfo
	{
		private ColumnInfo[] m_columns;
		
		protected internal IndexInfo()
		{
		}
		
		protected void Init_2000(TableRow row, ColumnInfo[] columns)
		{
			base.Init_2000(row);
			initColumns(columns);
		}
		
		protected void Init_2005(TableRow row, ColumnInfo[] columns)
		{
			base.Init_2005(row);
			initColumns(columns);
		}
		
		/// <summary>
		/// Sorts the caller's array in place by KeyId and keeps that same array, so later changes
		/// the caller makes to it show through Columns; a null array leaves m_columns null.
		/// </summary>
		private void initColumns(ColumnInfo[] columns)
		{
			if (columns == null)
			{
				return;
			}
			Array.Sort(columns, (ColumnInfo x, ColumnInfo y) => {return x.KeyId.CompareTo(y.KeyId);});
			m_columns = columns;
		}
		
		public ColumnInfo[] Columns
		{
			get
			{
				return m_columns;
			}
		}

		/// <summary>
		/// Matches on column Id, not on KeyId, by a linear scan; returns null when there are no
		/// columns or none matches.
		/// </summary>
		public ColumnInfo FindColumn(int colId)
		{
			if (m_columns == null)
				return null;
			foreach (ColumnInfo column in m_columns)
			{
				if (column.Id == colId)
					return column;
			}
			return null;
		}

		#region Serialization
		/// <summary>
		/// Writes a type tag of 8 for IndexInfo_2000 and 9 for any other subclass, then the base
		/// fields, then a column count where -1 marks a null array and 0 an empty one.
		/// </summary>
		internal static void serialize(BinaryWriter writer, IndexInfo info)
		{
			if (info is IndexInfo_2000)
				writer.Write((short)8);
			else
				writer.Write((short)9);
			info.Serialize(writer);
			if (info.m_columns == null)
			{
				writer.Write((short)-1);
			}
			else
			{
				writer.Write((short)info.m_columns.Length);
				foreach (ColumnInfo column in info.m_columns)
				{
					ColumnInfo.serialize(writer, column);
				}
			}
		}
		
		internal static IndexInfo deserialize(BinaryReader reader)
		{
			IndexInfo info;
			// Any tag other than 8 yields IndexInfo_2005. Columns are read back in written order,
			// which is already KeyId-sorted when they came through initColumns.
			if (reader.ReadInt16() == 8)
				info = new IndexInfo_2000();
			else
				info = new IndexInfo_2005();
			info.Deserialize(reader);
			short count = reader.ReadInt16();
			if (count >= 0)
			{
				info.m_columns = new ColumnInfo[count];
				for (int i = 0; i < count; i++)
				{
					info.m_columns[i] = ColumnInfo.deserialize(reader);
				}
			}
			return info;
		}
		#endregion
	}
		
	internal class IndexInfo_2000 : IndexInfo
	{
		protected internal IndexInfo_2000()
		{
		}
		
		public IndexInfo_2000(TableRow row, ColumnInfo[] columns)
		{
			this.Init_2000(row, columns);
		}
	}
	
	internal class IndexInfo_2005 : IndexInfo
	{
		protected internal IndexInfo_2005()
		{
		}
		
		public IndexInfo_2005(TableRow row, ColumnInfo[] columns)
		{
			this.Init_2005(row, columns);
		}
	}
}

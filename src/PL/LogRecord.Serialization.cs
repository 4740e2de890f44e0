/*
 * Holds the LogRecord members that check DDL log records against nearby records and catalog
 * snapshots, find variable-length elements in a record's raw bytes, define record identity by LSN
 * and index, and write and read a record through ILRSerializable. The validity checks walk
 * m_reader.Records by Index within the same TransactionID, or compare ObjectInfo taken from
 * m_reader.SysTables at two LSNs. Element lookup reads the record bytes from m_reader.Memory at
 * m_dataOffset. Serialize and Deserialize must keep the same field order and widths, because the
 * stream carries no field tags. A property attribute with operation and context filters is also
 * declared here.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Security.Cryptography;

using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.Memory;

namespace Quest.LogReader.SqlServer.PL 
{
	/// <summary>
	/// Class defines attribute which will be assigned to
	/// log record property for show in views.
	/// </summary>
	[global::System.AttributeUsage(global::System.AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public class LogRecordPropertyAttribute : Attribute
	{
		private LogOperation[] m_operations;
		private LogContext[] m_contexts;
		private string m_name = string.Empty;
		/// <summary>
		/// The name given here is stored as passed; only the Name setter trims. A call with no
		/// operations gets an empty array through params.
		/// </summary>
		public LogRecordPropertyAttribute(string name, params LogOperation[] operations)
		{
			m_name = name;
			m_operations = operations;
		}
		public string Name
		{
			get { return m_name; }
			set { m_name = value.Trim(); }
		}
		public LogOperation[] Operations
		{
			// A null array is replaced by an empty one on first read and then kept, so callers can
			// iterate without a null check; Contexts has no such default and may return null.
			get
			{
				if (m_operations == null)
					m_operations = new LogOperation[0];
				return m_operations;
			}
			set { m_operations = value; }
		}
		public LogContext[] Contexts
		{
			get { return m_contexts; }
			set { m_contexts = value; }
		}
	}
	/// <summary>
	/// Class represent log record info.
	/// </summary>
	public partial class LogRecord : LRObjectT<LogLSN>, ILRSerializable
	{
		/// <summary>
		/// Defines HOBL command type.
		/// </summary>
		public enum HOBT_DDLCommandType { Unknown, INSERT, UPDATE, DELETE }
		/// <summary>
		/// Defines MARK command type.
		/// </summary>
		public enum MARK_DDLCommandType { Unknown,
			INSERT = 195,
			DELETE = 196,
			UPDATE = 197,
			ALTERTAB = 216,
			TRUNCATETABLE = 234,
			UPDATESTATS = 241
		}
		/// <summary>
		/// Scans backwards from the record before this one, skipping records of other transactions,
		/// and stops at the transaction's LOP_BEGIN_XACT or at an earlier LOP_MARK_DDL on the same
		/// object whose command is not UPDATE. Returns true if a data-changing LOP_DELETE_ROWS on
		/// object id xSyscolumns comes first; reaching a stop record or the start of the list gives
		/// false.
		/// </summary>
		private bool testAlterObjectValid_2000()
		{
			// test removal of created temporary table immediately after its creation
			int xSyscolumns = 6;
			for (long i = Index - 1; i >= 0; i--)
			{
				LogRecord rec = m_reader.Records[i];
				if (rec.TransactionID != TransactionID)
					continue;
				if (rec.Operation == LogOperation.LOP_BEGIN_XACT ||
					rec.Operation == LogOperation.LOP_MARK_DDL && rec.LOP_MARK_DDL_ObjectID == this.LOP_MARK_DDL_ObjectID && rec.LOP_MARK_DDL_Command != MARK_DDLCommandType.UPDATE)
					break;
				if (rec.IsDataChange && rec.Operation == LogOperation.LOP_DELETE_ROWS && rec.ObjectID == xSyscolumns)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Compares the table's catalog snapshots at begLsn and endLsn, and returns false if either
		/// is missing. CrossColumns yields columns whose NewValue, when it is a DDLCommandType,
		/// tells how the column differs. Created, dropped and type- or nullability-changed columns
		/// are counted, and any count above zero means true.
		/// </summary>
		private bool testAlterTableValid_2000(int objectId, LogLSN begLsn, LogLSN endLsn)
		{			
			ObjectInfo begInfo = m_reader.SysTables.GetObjectInfoById(begLsn, objectId, false);
			ObjectInfo endInfo = m_reader.SysTables.GetObjectInfoById(endLsn, objectId, false);
			if (begInfo == null || endInfo == null)
				return false;
			ObjectInfo info = ObjectInfo.CrossColumns(begInfo, endInfo);
			int modifiedColumnsCount = 0;
			for (int i = 0; i < info.Columns.Length; i++)
			{
				ColumnInfo columnInfo = info.Columns[i];
				if (!(columnInfo.NewValue is DDLCommandType))
					continue;
				switch ((DDLCommandType)columnInfo.NewValue)
				{
						// column is created or dropped
					case DDLCommandType.Create:
					case DDLCommandType.Drop:
						modifiedColumnsCount++;
						break;
						// column is possibly modified
					case DDLCommandType.Alter:
						ColumnInfo ci = begInfo.FindColumn(columnInfo.Name);
						ColumnInfo ci_next = endInfo.FindColumn(columnInfo.Name);
						// column type or nullability is changed
						if (ColumnInfo.TestChanged(ci, ci_next))
						{
							modifiedColumnsCount++;
							break;
						}
						// column default is changed
						if (ci.DefaultId != ci_next.DefaultId)
						{
							// The first altered column whose default differs decides the whole
							// result and ends the scan. The new default id is used unless it is 0,
							// in which case the old id is used: old 5 and new 0 look up 5. The
							// result is true only when that object exists just after CurrentLSN
							// with ParentId 0.
							int objId = (ci_next.DefaultId != 0) ? ci_next.DefaultId : ci.DefaultId;
							// find the default object immediately after current log record
							ObjectInfo oi = m_reader.SysTables.GetObjectInfoById(CurrentLSN, objId, true);
							if (oi != null && oi.ParentId == 0)
								return true;
							return false;
						}
						// column constraint is changed
						if (ci.CheckId != ci_next.CheckId)
						{
							// Same rule as for defaults, applied to CheckId. It is reached only
							// when the column's default ids match.
							int objId = (ci_next.CheckId != 0) ? ci_next.CheckId : ci.CheckId;
							// find the constraint object immediately after current log record
							ObjectInfo oi = m_reader.SysTables.GetObjectInfoById(CurrentLSN, objId, true);
							if (oi != null && oi.ParentId == 0)
								return true;
							return false;
						}
						break;
				}
			}
			return modifiedColumnsCount > 0;
		}
		/// <summary>
		/// Looks only at the first later record of the same transaction. It returns true when that
		/// record is LOP_INSERT_ROWS on object id xSysObjects. A commit, an abort, any other
		/// operation or object, or no later record gives false.
		/// </summary>
		private bool testCreateTableValid_2000()
		{
			// test create temp table immediately after its deletion
			int xSysObjects = 1;
			for (long i = Index + 1; i < m_reader.Records.Count; i++)
			{
				LogRecord rec = m_reader.Records[i];
				if (rec.TransactionID != TransactionID)
					continue;
				if ((rec.Operation == LogOperation.LOP_COMMIT_XACT || rec.Operation == LogOperation.LOP_ABORT_XACT )
					|| rec.Operation != LogOperation.LOP_INSERT_ROWS || rec.ObjectID != xSysObjects)
					break;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Gets the bytes of the variable-length element with given index.
		/// </summary>
		private byte[] getElement(int varDataOffset, int index)
		{
			// An area that cannot be located comes back empty, so this returns an empty array and
			// a missing element looks the same as a zero-length one.
			DataArea area = getElementArea(varDataOffset, index);
			if (area.IsEmpty)
				return new byte[0];
			using (MemoryLink link = m_reader.Memory.Read(m_dataOffset))
			{
				return DataReader.ExtractBytes(link, area.Offset, area.Length);
			}
		}
		/// <summary>
		/// Locates the variable-length element with given index
		/// inside record data.
		/// </summary>
		private DataArea getElementArea(int varDataOffset, int index)
		{
			using (MemoryLink link = m_reader.Memory.Read(m_dataOffset))
			{
				if (link.Length < varDataOffset + 2)
					return new DataArea(0, 0);
				ushort count = DataReader.ReadInt16(link, varDataOffset);
				if (index >= count)
					return new DataArea(0, 0);
				int lengthOffset = varDataOffset;
				int elementOffset = DataReader.ShiftToWord(varDataOffset + 2 + count * 2);
				int elementLength = 0;
				// For index 1 with varDataOffset 10 and count 3, the lengths sit at 12, 14 and 16,
				// and data starts at ShiftToWord(18). Pass 0 reads L0 at 12. Pass 1 moves the
				// start to ShiftToWord(start + L0) and reads L1 at 14, giving that start and L1.
				for (int i = 0; i <= index; i++)
				{
					elementOffset = DataReader.ShiftToWord(elementOffset + elementLength);
					lengthOffset += 2;
					if (link.Length < lengthOffset + 2)
						return new DataArea(0, 0);
					elementLength = DataReader.ReadInt16(link, lengthOffset);
				}
				// Rejects an element whose end would run past the available bytes.
				if (link.Length < elementOffset + elementLength)
					return new DataArea(0, 0);
				return new DataArea(elementOffset, elementLength);
			}
		}
		/// <summary>
		/// Hashes the LSN only. Equals also needs a matching index, so records that are equal still
		/// hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return m_lsn.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return (obj is LogRecord) && ((this.m_lsn == ((LogRecord)obj).m_lsn) && (this.m_index == ((LogRecord)obj).m_index));
		}

		public static bool operator ==(LogRecord l, LogRecord r)
		{
			// Null checks go through object.Equals so they do not re-enter this overloaded
			// operator. Two nulls are equal; a single null is not.
			if (object.Equals(l, null) && object.Equals(r, null))
				return true;
			if (object.Equals(l, null) || object.Equals(r, null))
				return false;
			return l.m_lsn == r.m_lsn && l.m_index == r.m_index;
		}
		public static bool operator !=(LogRecord l, LogRecord r)
		{
			if (object.Equals(l, null) && object.Equals(r, null))
				return false;
			if (object.Equals(l, null) || object.Equals(r, null))
				return true;
			return l.m_lsn != r.m_lsn || l.m_index != r.m_index;
		}
		void ILRSerializable.Serialize(BinaryWriter writer)
		{
			// Field order and widths here must match Deserialize exactly, so a new field has to be
			// added at the same position in both.
			writer.Write(this.m_index);
			m_lsn.serialize(writer);
			writer.Write(this.m_operDate.Ticks);
			writer.Write((byte)this.ServerVersion);
			writer.Write(m_dataOffset);
			writer.Write(m_dataOldOffset);
			writer.Write(m_dataNewOffset);
			writer.Write((byte)m_operation);
			writer.Write((byte)m_context);
			writer.Write(m_pageId.PageNo);
			writer.Write(m_pageId.FileID);
			writer.Write(m_slotId);
			writer.Write((byte)m_flags);
			m_transactionId.Serialize(writer);
			writer.Write(m_compensRecordIndex);
			writer.Write(m_isSplit);
			writer.Write(this.m_objectID);
			writer.Write(this.m_allocUnitId);
			writer.Write(this.m_indexID);
			// Strings carry a presence flag first, so a null string is restored as null.
			serializeString(writer, this.m_objectName);
			serializeString(writer, this.m_owner);
			if (this.m_ddlInfo == null)
				writer.Write(false);
			else
			{
				writer.Write(true);
				m_ddlInfo.serialize(writer);
			}
			writer.Write((short)this.m_reconstructState);
			writer.Write((short)this.m_changeType);
			writer.Write((short)this.m_commandType);
			// A count of -1 marks a null warnings collection and 0 an empty one, so Deserialize
			// can restore either; the count is written as a short.
			if (m_warnings == null)
				writer.Write((short)-1);
			else
			{
				writer.Write((short)m_warnings.Count);
				foreach (string s in this.m_warnings)
					serializeString(writer, s);
			}
			writer.Write(this.m_prevPageRecord);
			writer.Write(this.m_nextPageRecord);
		}
		private void serializeString(BinaryWriter writer, string data)
		{
			if (data == null)
			{
				writer.Write(false);
				return;
			}
			writer.Write(true);
			writer.Write(data);
		}
		void ILRSerializable.Deserialize(LogReaderSQL owner, BinaryReader reader)
		{
			// Binds the record to the reader that later resolves its record indexes and memory
			// offsets.
			m_reader = owner;
			this.m_index = reader.ReadInt64();
			m_lsn = new LogLSN(reader);
			this.m_operDate = new DateTime(reader.ReadInt64());
			ServerVersion = reader.ReadByte();
			m_dataOffset = reader.ReadInt64();
			m_dataOldOffset = reader.ReadInt64();
			m_dataNewOffset = reader.ReadInt64();
			m_operation = (LogOperation)reader.ReadByte();
			m_context = (LogContext)reader.ReadByte();
			m_pageId = new PAGE_ID(reader.ReadInt32(), reader.ReadInt16());
			m_slotId = reader.ReadInt16();
			m_flags = (FlagBits)reader.ReadByte();
			m_transactionId = new SQLXDES(reader);
			m_compensRecordIndex = reader.ReadInt64();
			m_isSplit = reader.ReadBoolean();
			this.m_objectID = reader.ReadInt32();
			this.m_allocUnitId = reader.ReadInt64();
			this.m_indexID = reader.ReadInt32();
			this.m_objectName = deserializeString(reader);
			this.m_owner = deserializeString(reader);
			if (reader.ReadBoolean())
				this.m_ddlInfo = new DDLInfo(this, reader);
			this.m_reconstructState = (ReconstructState)reader.ReadInt16();
			this.m_changeType = (ChangeType)reader.ReadInt16();
			this.m_commandType = (LogCommandType)reader.ReadInt16();
			// A negative count leaves m_warnings unassigned, matching the -1 that Serialize writes
			// for null.
			short count = reader.ReadInt16();
			if (count >= 0)
			{
				m_warnings = new StringCollection();
				for (int i = 0; i < count; i++)
					this.m_warnings.Add(deserializeString(reader));
			}
			this.m_prevPageRecord = reader.ReadInt64();
			this.m_nextPageRecord = reader.ReadInt64();
		}
		private string deserializeString(BinaryReader reader)
		{
			if (!reader.ReadBoolean())
				return null;
			return reader.ReadString();
		}
	}
}

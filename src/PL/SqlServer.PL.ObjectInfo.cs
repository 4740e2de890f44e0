/*
 * Models one database object's metadata: its type, id, name, owner and flags, its columns, and the
 * range of log LSNs from CreateLsn to DeleteLsn during which the object exists. Subclasses supply
 * Clone, which relies on the protected copy constructor to copy the header fields and, unless
 * headOnly is set, give the copy its own cloned columns. CrossColumns compares an old and a new
 * version and tags each column with a DDL command. serialize and deserialize write and read a
 * binary layout whose leading version number chooses the subclass created on read. ForeignKeyInfo
 * adds the master and detail tables, their key columns and the update and delete actions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
	#region ObjectInfo
	public abstract class ObjectInfo
	{
		// From system data
		protected ObjectType m_type;
		protected int m_id;
		protected string m_name = String.Empty;
		protected string m_owner = String.Empty;
		protected DateTime m_created = DateTime.MinValue;
		protected int m_status;
		protected bool m_system;
		protected bool m_encrypted;
		protected bool m_notForRepl;
		protected int m_parentId;
		protected bool m_hasClusterKey;

		// From syscolumns in master or in current db
		protected ColumnInfo[] m_columns;

		// LSN meaning with MinValue as -Infinity and MaxValue as +Infinity Lsn
		private LogLSN m_createLsn = LogLSN.MinValue;
		private LogLSN m_deleteLsn = LogLSN.MaxValue;

		/// <summary>
		/// Clone ObjectInfo
		/// </summary>
		public abstract ObjectInfo Clone(bool headOnly);

		/// <summary>
		/// Clone ObjectInfo
		/// </summary>
		protected ObjectInfo(ObjectInfo source, bool headOnly)
		{
			// Clone
			m_type = source.m_type;
			m_id = source.m_id;
			m_name = source.m_name;
			m_owner = source.m_owner;
			m_created = source.m_created;
			m_status = source.m_status;
			m_system = source.m_system;
			m_encrypted = source.m_encrypted;
			m_parentId = source.m_parentId;
			m_hasClusterKey = source.m_hasClusterKey;
			m_notForRepl = source.m_notForRepl;
			m_createLsn = source.m_createLsn;
			m_deleteLsn = source.m_deleteLsn;

			// Copy columns
			m_columns = null;
			// With headOnly the copy has a null column array; otherwise it holds ColumnInfo
			// objects produced by Clone rather than the source's own objects.
			if (!headOnly)
			{
				if (source.m_columns != null)
				{
					m_columns = new ColumnInfo[source.m_columns.Length];
					for (int i = 0; i < source.m_columns.Length; i++)
						m_columns[i] = source.m_columns[i].Clone();
				}
			}
		}

		/// <summary>
		/// Parameterless constructor for serialization
		/// </summary>
		protected internal ObjectInfo()
		{
		}

		/// <summary>
		/// Construct object from Index
		/// </summary>
		protected ObjectInfo(IndexInfo index)
		{
			// Primary key
			if ((index.Status & IndexStatusFlags.IsPrimaryKey) != IndexStatusFlags.None)
				m_type = ObjectType.PrimaryKey;
			// Statistics
			else if ((index.Status & IndexStatusFlags.IsStatistics) != IndexStatusFlags.None)
				m_type = ObjectType.Statistics;
			// Simple index
			else
				m_type = ObjectType.Index;

			// Copy index information to object
			m_id = index.IndexID;
			// The type was chosen above with the primary key flag checked first, so an index
			// flagged as both primary key and statistics becomes PrimaryKey.
			m_name = index.Name;
			m_owner = String.Empty;
			m_created = DateTime.MinValue;
			m_system = false;
			m_encrypted = false;
			m_parentId = index.ParentID;
			// Clustered index
			m_hasClusterKey = ((index.Status & IndexStatusFlags.IsClustered) != IndexStatusFlags.None);
			// An object built from an index has no known creation or deletion point in the log, so
			// its LSN range is unbounded.
			m_createLsn = LogLSN.MinValue;
			m_deleteLsn = LogLSN.MaxValue;
			
			// Copy columns
			m_columns = null;
			// The index's columns are cloned one by one; if the index has no column list,
			// m_columns stays null.
			if (index.Columns != null)
			{
				m_columns = new ColumnInfo[index.Columns.Length];
				for (int i = 0; i < index.Columns.Length; i++)
					m_columns[i] = index.Columns[i].Clone();
			}
		}

		/// <summary>
		/// Construct object from Type
		/// </summary>
		protected ObjectInfo(TypeInfo type)
		{
			// Copy information to object
			m_type = ObjectType.Type;
			// Status, parent id and the clustered and replication flags keep their defaults. The
			// null column list makes HasIdentity, HasBlobs and Reconstructed report false.
			m_id = type.ID;
			m_name = type.Name;
			m_owner = type.Owner;
			m_created = DateTime.MinValue;
			m_system = false;
			m_createLsn = LogLSN.MinValue;
			m_deleteLsn = LogLSN.MaxValue;

			// Copy columns
			m_columns = null;
		}

		public ObjectType Type
		{
			get { return m_type; }
		}

		public int ID
		{
			get { return m_id; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public string Owner
		{
			get { return m_owner; }
		}

		public string FullName
		{
			// Owner and name are joined with a dot only when both are non-empty. Owner "sales"
			// with name "Orders" gives "sales.Orders", while an empty owner gives just "Orders".
			get { return (m_name != String.Empty && m_owner != String.Empty) ? m_owner + '.' + m_name : m_name; }
		}

		public DateTime Created
		{
			get { return m_created; }
		}

		public int Status
		{
			get { return m_status; }
		}

		public bool IsSystem
		{
			get { return m_system; }
		}

		public bool IsEncrypted
		{
			get { return m_encrypted; }
		}

		public bool IsNotForReplication
		{
			get { return m_notForRepl; }
		}

		public int ParentId
		{
			get { return m_parentId; }
		}

		public bool HasClusterKey
		{
			get { return m_hasClusterKey; }
		}

		public bool HasIdentity
		{
			get
			{
				// No column list means no identity column.
				if (m_columns == null)
					return false;
				foreach (ColumnInfo column in m_columns)
					if (column.IsIdentity)
						return true;
				return false;
			}
		}

		public ColumnInfo[] Columns
		{
			get { return m_columns; }
		}

		public LogLSN CreateLsn
		{
			get { return m_createLsn; }
			set { m_createLsn = value; }
		}

		public LogLSN DeleteLsn
		{
			get { return m_deleteLsn; }
			set { m_deleteLsn = value; }
		}

		/// <summary>
		/// Check, exists blob object
		/// </summary>
		public bool HasBlobs
		{
			get
			{
				// A column counts only when its Offset is non-zero and its old or new value is a
				// BlobPointer.
				if (m_columns == null || m_columns.Length == 0)
					return false;
				foreach (ColumnInfo column in m_columns)
					if (column.Offset != 0 && ((column.OldValue is BlobPointer) || (column.NewValue is BlobPointer)))
						return true;
				return false;
			}
		}

		/// <summary>
		/// Check, is reconstructed
		/// </summary>
		public bool Reconstructed
		{
			get
			{
				// The object counts as reconstructed only when every column has both values known.
				// A DBUnchanged value on either side fails, as does a DBUnknown new value, while a
				// DBUnknown old value is tolerated for computed columns. An empty or null column
				// list gives false.
				if (m_columns == null || m_columns.Length == 0)
					return false;
				foreach (ColumnInfo column in m_columns)
				{
					bool unknownColumn = (!column.IsComputed && (column.OldValue is DBUnknown)) || (column.NewValue is DBUnknown);
					bool unchangedColumn = (column.OldValue is DBUnchanged) || (column.NewValue is DBUnchanged);
					if (unknownColumn || unchangedColumn)
						return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Construct object with crossed columns by old object version and new version.
		/// </summary>
		public static ObjectInfo CrossColumns(ObjectInfo infoOld, ObjectInfo infoNew)
		{
			// The header is taken from the new version with no columns; if either version lacks a
			// column list, that column-less clone is returned as is.
			ObjectInfo crossed = infoNew.Clone(true);
			if (infoOld.Columns == null || infoNew.Columns == null)
				return crossed;
			List<ColumnInfo> columns = new List<ColumnInfo>();
			foreach (ColumnInfo column in infoNew.Columns)
			{
				ColumnInfo col = infoOld.FindColumn(column.Name);
				ColumnInfo copy = column.Clone();
				// OldValue and NewValue are reused to carry the DDL tag, so they are cleared
				// first, and an unchanged column ends with NewValue null.
				copy.OldValue = null;
				copy.NewValue = null;
				// Example: old columns A and B, new columns B and C, with B unchanged in type,
				// default and check. C is tagged Create, B keeps null, and A is added in the loop
				// below tagged Drop.
				if (col == null)
					copy.NewValue = DDLCommandType.Create;
				else if (ColumnInfo.TestChanged(col, column))
					copy.NewValue = DDLCommandType.Alter;
				else if (col.DefaultId != column.DefaultId)
					copy.NewValue = DDLCommandType.Alter;
				else if (col.CheckId != column.CheckId)
					copy.NewValue = DDLCommandType.Alter;
				columns.Add(copy);
			}
			foreach (ColumnInfo column in infoOld.Columns)
			{
				ColumnInfo col = infoNew.FindColumn(column.Name);
				if (col == null)
				{
					// A dropped column is a clone of the old column, so it keeps its OldValue and
					// only its NewValue is replaced with Drop.
					ColumnInfo copy = column.Clone();
					copy.NewValue = DDLCommandType.Drop;
					columns.Add(copy);
				}
			}
			// Sorting merges the dropped columns, which were appended last, into the ordering that
			// ColumnInfo defines.
			columns.Sort();
			crossed.m_columns = columns.ToArray();
			return crossed;
		}

		/// <summary>
		/// Get old value for column
		/// </summary>
		public object GetOldValue(string columnName)
		{
			// The match is exact and case-sensitive and takes the first column with the name. Null
			// is returned both for no match and for a stored null, so callers cannot tell the two
			// apart here.
			if (m_columns == null)
				return null;
			foreach (ColumnInfo column in m_columns)
				if (column.Name == columnName)
					return column.OldValue;
			return null;
		}

		/// <summary>
		/// Get new value for column
		/// </summary>
		public object GetNewValue(string columnName)
		{
			if (m_columns == null)
				return null;
			foreach (ColumnInfo column in m_columns)
				if (column.Name == columnName)
					return column.NewValue;
			return null;
		}

		/// <summary>
		/// Find columns
		/// </summary>
		public ColumnInfo FindColumn(string columnName)
		{
			if (m_columns == null)
				return null;
			foreach (ColumnInfo column in m_columns)
				if (column.Name == columnName)
					return column;
			return null;
		}

		/// <summary>
		/// Set index description to columns
		/// </summary>
		public void SetIndex(IndexInfo index)
		{
			// Only key ids change; each column keeps its key offset and bit position. A null index
			// resets every key id to 0; otherwise a column gets the key id of the index column
			// with the same Id, or 0 if the index does not contain it.
			if (m_columns == null)
				return;
			// Remove index
			if (index == null)
			{
				foreach (ColumnInfo column in m_columns)
					column.SetKeyInfo(0, column.KeyOffset, column.KeyBitpos);
			}
			// Set index
			else
			{
				foreach (ColumnInfo column in m_columns)
				{
					// Find column in the index
					ColumnInfo keyColumn = index.FindColumn(column.Id);
					if (keyColumn == null)
						column.SetKeyInfo(0, column.KeyOffset, column.KeyBitpos);
					else
						column.SetKeyInfo(keyColumn.KeyId, column.KeyOffset, column.KeyBitpos);
				}
			}
		}

		/// <summary>
		/// Serialize object to stream
		/// </summary>
		internal static void serialize(BinaryWriter writer, ObjectInfo info)
		{
			//
			// ATTENTION !!!
			// Do not modify previous version serializations, because serialized data
			// in project can be damaged. Add new version only. Take care about all readers!!!
			//
			// Version 8 = SQL Server 2000
			if (info is ObjectInfo_2000)
				writer.Write((short)8);
			// Version 9 = SQL Server 2005
			else
				writer.Write((short)9);

			// The write order must match deserialize field by field. The created time is stored as
			// ticks, and LogLSN writes the two LSNs itself.
			writer.Write((int)info.m_type);
			writer.Write(info.m_id);
			writer.Write(info.m_name);
			writer.Write(info.m_owner);
			writer.Write(info.m_created.Ticks);
			writer.Write(info.m_status);
			writer.Write(info.m_system);
			writer.Write(info.m_encrypted);
			writer.Write(info.m_notForRepl);
			writer.Write(info.m_parentId);
			writer.Write(info.m_hasClusterKey);
			info.m_createLsn.serialize(writer);
			info.m_deleteLsn.serialize(writer);
			// -1 marks a null column list so deserialize can tell it apart from an empty array;
			// the count is stored as an Int16.
			if (info.m_columns == null)
				writer.Write((Int16)(-1));
			else
			{
				writer.Write((Int16)info.m_columns.Length);
				foreach (ColumnInfo column in info.m_columns)
					ColumnInfo.serialize(writer, column);
			}
		}

		/// <summary>
		/// Deserialize object from stream
		/// </summary>
		internal static ObjectInfo deserialize(BinaryReader reader)
		{
			// Any version number other than 8 produces an ObjectInfo_2005, and the fields after
			// the version are read in exactly the order serialize writes them.
			ObjectInfo object_;

			// Version 8 = SQL Server 2000
			if (reader.ReadInt16() == 8)
				object_ = new ObjectInfo_2000();
			// Version 9 = SQL Server 2005
			else
				object_ = new ObjectInfo_2005();

			object_.m_type = (ObjectType)reader.ReadInt32();
			object_.m_id = reader.ReadInt32();
			object_.m_name = reader.ReadString();
			object_.m_owner = reader.ReadString();
			// Rebuilding from ticks restores the same instant, but the DateTime kind is not
			// stored.
			object_.m_created = new DateTime(reader.ReadInt64());
			object_.m_status = reader.ReadInt32();
			object_.m_system = reader.ReadBoolean();
			object_.m_encrypted = reader.ReadBoolean();
			object_.m_notForRepl = reader.ReadBoolean();
			object_.m_parentId = reader.ReadInt32();
			object_.m_hasClusterKey = reader.ReadBoolean();
			object_.m_createLsn = new LogLSN(reader);
			object_.m_deleteLsn = new LogLSN(reader);
			short columnsLength = reader.ReadInt16();
			// A negative count leaves m_columns null, matching the -1 written for a missing list.
			if (columnsLength >= 0)
			{
				object_.m_columns = new ColumnInfo[columnsLength];
				for (int i = 0; i < columnsLength; i++)
					object_.m_columns[i] = ColumnInfo.deserialize(reader);
			}
			return object_;
		}
	}
	#endregion

	#region ForeignKeyInfo
	public class ForeignKeyInfo : ObjectInfo
	{
		/// <summary>
		/// Members carry explicit values 0 to 3, so an integer in that range casts to the matching
		/// action.
		/// </summary>
		public enum ActionType
		{
			NO_ACTION = 0,
			CASCADE = 1,
			SET_NULL = 2,
			SET_DEFAULT = 3
		}

		// From references in current db
		private ObjectInfo m_masterTable;
		private ObjectInfo m_detailTable;
		private ColumnInfo[] m_masterColumns;
		private ColumnInfo[] m_detailColumns;

		// From foreignrefactiontype in current db
		private ActionType m_updateAction;
		private ActionType m_deleteAction;

		/// <summary>
		/// The base call copies only the header of objectInfo, so the foreign key's own Columns is
		/// null and its key columns live only in the master and detail arrays.
		/// </summary>
		public ForeignKeyInfo(
			ObjectInfo objectInfo, ObjectInfo masterTable,
			ObjectInfo detailTable, ColumnInfo[] masterColumns,
			ColumnInfo[] detailColumns, ActionType updateAction,
			ActionType deleteAction
			) : base(objectInfo, true)
		{
			m_masterTable = masterTable;
			m_detailTable = detailTable;
			m_masterColumns = masterColumns;
			m_detailColumns = detailColumns;
			m_updateAction = updateAction;
			m_deleteAction = deleteAction;
		}

		public ObjectInfo MasterTable
		{
			get { return m_masterTable; }
		}

		public ObjectInfo DetailTable
		{
			get { return m_detailTable; }
		}

		public ColumnInfo[] MasterColumns
		{
			get { return m_masterColumns; }
		}

		public ColumnInfo[] DetailColumns
		{
			get { return m_detailColumns; }
		}

		public ActionType UpdateAction
		{
			get { return m_updateAction; }
		}

		public ActionType DeleteAction
		{
			get { return m_deleteAction; }
		}

		/// <summary>
		/// Clone object
		/// </summary>
		public override ObjectInfo Clone(bool headOnly)
		{
			// The clone shares this instance's table objects and column arrays. Because the
			// constructor always copies the header only, the headOnly argument does not change the
			// result.
			return new ForeignKeyInfo(this, m_masterTable, m_detailTable, m_masterColumns, m_detailColumns, m_updateAction, m_deleteAction);
		}
	}
	#endregion
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Quest.LogReader.SqlServer.PL;
using LogColumnInfo = Quest.LogReader.SqlServer.PL.ColumnInfo;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// A table: its id, name, columns and (for catalog snapshots) the rows it holds.
	/// </summary>
	public class Table
	{
		private int m_id;
		private string m_name;
		private LogColumnInfo[] m_columns;
		private List<TableRow> m_rows = new List<TableRow>();

		public Table(int iD, string name, LogColumnInfo[] columns)
		{
			m_id = iD;
			m_name = name;
			m_columns = columns;
		}

		public int ObjectID
		{
			get { return m_id; }
		}

		public string Name
		{
			get { return m_name; }
		}

		public LogColumnInfo[] Columns
		{
			get { return m_columns; }
		}

		public List<TableRow> Rows
		{
			get { return m_rows; }
		}

		/// <summary>
		/// Rows whose column of the given name has the value (compared as numbers when both are).
		/// </summary>
		internal IEnumerable<TableRow> FindRows(string column, object value)
		{
			foreach (TableRow row in m_rows)
				if (DataReader.ValuesEqual(row[column], value))
					yield return row;
		}
	}

	/// <summary>
	/// A data record with the columns that describe it; values are read by column or column name.
	/// </summary>
	public class TableRow : PageRow
	{
		private LogColumnInfo[] m_columns;

		public TableRow(byte[] buf, int offset, int length, LogColumnInfo[] columns)
			: base(buf, offset, length)
		{
			m_columns = columns;
		}

		public TableRow(PageRow row, LogColumnInfo[] columns)
			: base(row)
		{
			m_columns = columns;
		}

		public LogColumnInfo[] Columns
		{
			get { return m_columns; }
		}

		/// <summary>
		/// The value of a column given by name (case-insensitive) or by ColumnInfo; DBNull for
		/// NULL. Throws for an unknown column name.
		/// </summary>
		public object this[object column]
		{
			get
			{
				ColumnInfo info = column as ColumnInfo;
				if (info == null)
					info = FindColumn(m_columns, column.ToString());
				if (info == null)
					throw new ArgumentException("Column not found: " + column);
				return DataReader.ReadColumnValue(Data, Offset, Length, info);
			}
		}

		internal static LogColumnInfo FindColumn(LogColumnInfo[] columns, string name)
		{
			foreach (LogColumnInfo c in columns)
				if (String.Compare(c.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
					return c;
			return null;
		}
	}

	/// <summary>
	/// A clustered key image (as log records carry it): a status byte, the fixed key columns at
	/// their key offsets, then the variable key columns after a count and their end offsets.
	/// </summary>
	public class KeyData
	{
		private byte[] m_data;
		private LogColumnInfo[] m_keys;

		public KeyData(byte[] keyBuf, int offset, LogColumnInfo[] clusterKeys)
		{
			m_data = offset == 0 ? keyBuf : DataReader.ExtractBytes(keyBuf, offset, keyBuf.Length - offset);
			m_keys = clusterKeys;
		}

		public object this[ColumnInfo keyColumn]
		{
			get
			{
				if (keyColumn.KeyOffset > 0)
				{
					int length = DataReader.StoredLength(keyColumn.Xtype, keyColumn.Length, keyColumn.Precision, keyColumn.Scale);
					if (keyColumn.KeyOffset + length > m_data.Length)
						return DBNull.Value;
					return DataReader.ReadSqlValue(m_data, keyColumn.KeyOffset, keyColumn.KeyBitpos, length,
						keyColumn.Xtype, keyColumn.Precision, keyColumn.Scale, keyColumn.CollationId);
				}
				if (keyColumn.KeyOffset == 0)
					return DBNull.Value;
				int fixedEnd = 1;
				foreach (LogColumnInfo c in m_keys)
					if (c.KeyOffset > 0)
						fixedEnd = Math.Max(fixedEnd, c.KeyOffset + DataReader.StoredLength(c.Xtype, c.Length, c.Precision, c.Scale));
				int pos = DataReader.ShiftToWord(fixedEnd);
				int index = -keyColumn.KeyOffset;
				if (pos + 2 > m_data.Length || index > DataReader.ReadInt16(m_data, pos))
					return DBNull.Value;
				int count = DataReader.ReadInt16(m_data, pos);
				int start = index == 1 ? pos + 2 + 2 * count : DataReader.ReadInt16(m_data, pos + 2 * (index - 1)) & 0x7FFF;
				int end = DataReader.ReadInt16(m_data, pos + 2 * index) & 0x7FFF;
				return DataReader.ReadSqlValue(m_data, start, 0, end - start, keyColumn.Xtype, keyColumn.Precision, keyColumn.Scale, keyColumn.CollationId);
			}
		}
	}

	/// <summary>
	/// One 32-byte key entry of the keys column of SQL Server 2000 sysindexes.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 32)]
	public class KEYINFO
	{
		[FieldOffset(0)] private byte m_xtype;
		[FieldOffset(1)] private byte m_status;
		[FieldOffset(16)] private short m_colid;
		[FieldOffset(18)] private short m_offset;

		public int Colid
		{
			get { return m_colid; }
		}

		public int KeyStatus
		{
			get { return m_status; }
		}

		/// <summary>
		/// Location in the key row: byte offset of a fixed column, -n for the n-th variable one.
		/// </summary>
		public int Offset
		{
			get { return m_offset; }
		}
	}

	/// <summary>
	/// The status of an index row as the catalog stores it (sysindexes up to version 8,
	/// sysidxstats later), tested bit by bit. The named bits are those of sysidxstats; Clustered
	/// is added by the reader from the index type.
	/// </summary>
	public struct IndexStatusFlag
	{
		public static readonly IndexStatusFlag None = new IndexStatusFlag(0);
		public static readonly IndexStatusFlag IgnoreDupKey = new IndexStatusFlag(0x2);
		public static readonly IndexStatusFlag Unique = new IndexStatusFlag(0x8);
		public static readonly IndexStatusFlag Padded = new IndexStatusFlag(0x10);
		public static readonly IndexStatusFlag PrimaryKey = new IndexStatusFlag(0x20);
		public static readonly IndexStatusFlag UniqueKey = new IndexStatusFlag(0x40);
		public static readonly IndexStatusFlag NoRowLock = new IndexStatusFlag(0x200);
		public static readonly IndexStatusFlag NoPageLock = new IndexStatusFlag(0x400);
		public static readonly IndexStatusFlag NoRecompute = new IndexStatusFlag(0x1000000);
		public static readonly IndexStatusFlag Statistics = new IndexStatusFlag(0x20000000);
		public static readonly IndexStatusFlag Clustered = new IndexStatusFlag(0x40000000);

		private int m_value;

		public IndexStatusFlag(int value)
		{
			m_value = value;
		}

		public static IndexStatusFlag operator &(IndexStatusFlag a, IndexStatusFlag b) { return new IndexStatusFlag(a.m_value & b.m_value); }
		public static IndexStatusFlag operator &(IndexStatusFlag a, int b) { return new IndexStatusFlag(a.m_value & b); }
		public static IndexStatusFlag operator |(IndexStatusFlag a, IndexStatusFlag b) { return new IndexStatusFlag(a.m_value | b.m_value); }
		public static bool operator ==(IndexStatusFlag a, IndexStatusFlag b) { return a.m_value == b.m_value; }
		public static bool operator !=(IndexStatusFlag a, IndexStatusFlag b) { return a.m_value != b.m_value; }
		public static bool operator ==(IndexStatusFlag a, int b) { return a.m_value == b; }
		public static bool operator !=(IndexStatusFlag a, int b) { return a.m_value != b; }

		public override bool Equals(object obj)
		{
			return obj is IndexStatusFlag && ((IndexStatusFlag)obj).m_value == m_value;
		}

		public override int GetHashCode()
		{
			return m_value;
		}

		public int ToInt32()
		{
			return m_value;
		}
	}

	/// <summary>
	/// Names of the index status bits the object code tests.
	/// </summary>
	public static class IndexStatusFlags
	{
		public static readonly IndexStatusFlag None = IndexStatusFlag.None;
		public static readonly IndexStatusFlag IsClustered = IndexStatusFlag.Clustered;
		public static readonly IndexStatusFlag IsPrimaryKey = IndexStatusFlag.PrimaryKey;
		public static readonly IndexStatusFlag IsStatistics = IndexStatusFlag.Statistics;
	}

	public enum IndexType
	{
		HEAP = 0,
		CLUSTERED = 1,
		NONCLUSTERED = 2,
		XMLIndex = 3,
		SPATIAL = 4
	}

	public enum XmlIndexType
	{
		Prime = 0,
		XmlPath = 'P',
		XmlValue = 'V',
		XmlProperty = 'R'
	}

	/// <summary>
	/// An index from sysindexes (version 8) or sysidxstats (later versions); status bits of both
	/// are mapped to IndexStatusFlag.
	/// </summary>
	public class IndexInfo
	{
		private int m_indexId;
		private int m_parentId;
		private string m_name = string.Empty;
		private IndexStatusFlag m_status;
		private IndexType m_type;
		private XmlIndexType m_xmlType;
		private int m_fillFactor;

		public int IndexID { get { return m_indexId; } }
		public int ParentID { get { return m_parentId; } }
		public string Name { get { return m_name; } }
		public IndexStatusFlag Status { get { return m_status; } }
		public IndexType Type { get { return m_type; } }
		public XmlIndexType XmlType { get { return m_xmlType; } }
		public int FillFactor { get { return m_fillFactor; } }

		protected void Init_2000(TableRow row)
		{
			m_parentId = Convert.ToInt32(row["id"]);
			m_indexId = Convert.ToInt32(row["indid"]);
			m_name = Convert.ToString(row["name"]).TrimEnd();
			m_type = m_indexId == 0 ? IndexType.HEAP : m_indexId == 1 ? IndexType.CLUSTERED : IndexType.NONCLUSTERED;
			m_status = new IndexStatusFlag(Convert.ToInt32(row["status"]));
			if (m_type == IndexType.CLUSTERED)
				m_status = m_status | IndexStatusFlag.Clustered;
			m_fillFactor = Convert.ToInt32(row["OrigFillFactor"]);
		}

		protected void Init_2005(TableRow row)
		{
			m_parentId = Convert.ToInt32(row["id"]);
			m_indexId = Convert.ToInt32(row["indid"]);
			m_name = row["name"] as string ?? string.Empty;
			m_type = (IndexType)Convert.ToInt32(row["type"]);
			m_status = new IndexStatusFlag(Convert.ToInt32(row["status"]));
			if (m_type == IndexType.CLUSTERED)
				m_status = m_status | IndexStatusFlag.Clustered;
			m_fillFactor = Convert.ToInt32(row["fillfact"]);
			int tinyprop = Convert.ToInt32(row["tinyprop"]);
			m_xmlType = m_type == IndexType.XMLIndex && Enum.IsDefined(typeof(XmlIndexType), tinyprop) ? (XmlIndexType)tinyprop : XmlIndexType.Prime;
		}

		public void Serialize(BinaryWriter writer)
		{
			writer.Write(m_indexId);
			writer.Write(m_parentId);
			writer.Write(m_name);
			writer.Write(m_status.ToInt32());
			writer.Write((int)m_type);
			writer.Write((int)m_xmlType);
			writer.Write(m_fillFactor);
		}

		public void Deserialize(BinaryReader reader)
		{
			m_indexId = reader.ReadInt32();
			m_parentId = reader.ReadInt32();
			m_name = reader.ReadString();
			m_status = new IndexStatusFlag(reader.ReadInt32());
			m_type = (IndexType)reader.ReadInt32();
			m_xmlType = (XmlIndexType)reader.ReadInt32();
			m_fillFactor = reader.ReadInt32();
		}
	}

	/// <summary>
	/// A user-defined type from systypes (version 8) or sysscalartypes (later), with the name of
	/// its owner from the user or schema row.
	/// </summary>
	public abstract class TypeInfo
	{
		private int m_id;
		private string m_name = string.Empty;
		private string m_owner = string.Empty;
		private ColumnType m_xtype;
		private int m_length;
		private int m_precision;
		private int m_scale;
		private bool m_nullable;

		protected TypeInfo()
		{
		}

		protected TypeInfo(TypeInfo source)
		{
			m_id = source.m_id;
			m_name = source.m_name;
			m_owner = source.m_owner;
			m_xtype = source.m_xtype;
			m_length = source.m_length;
			m_precision = source.m_precision;
			m_scale = source.m_scale;
			m_nullable = source.m_nullable;
		}

		public abstract TypeInfo Clone();

		public int ID { get { return m_id; } }
		public string Name { get { return m_name; } }
		public string Owner { get { return m_owner; } }
		public ColumnType XType { get { return m_xtype; } }
		public int Length { get { return m_length; } }
		public int Precision { get { return m_precision; } }
		public int Scale { get { return m_scale; } }
		public bool Nullable { get { return m_nullable; } }

		protected void Init_2000(TableRow row, TableRow usrrow)
		{
			m_id = Convert.ToInt32(row["xusertype"]);
			m_name = Convert.ToString(row["name"]);
			m_xtype = (ColumnType)Convert.ToInt32(row["xtype"]);
			m_length = Convert.ToInt32(row["length"]);
			m_precision = Convert.ToInt32(row["xprec"]);
			m_scale = Convert.ToInt32(row["xscale"]);
			m_nullable = (Convert.ToInt32(row["status"]) & 0x01) != 0;
			if (usrrow != null)
				m_owner = Convert.ToString(usrrow["name"]);
		}

		protected void Init_2005(TableRow row, TableRow usrrow)
		{
			m_id = Convert.ToInt32(row["id"]);
			m_name = Convert.ToString(row["name"]);
			m_xtype = (ColumnType)Convert.ToInt32(row["xtype"]);
			m_length = Convert.ToInt32(row["length"]);
			m_precision = Convert.ToInt32(row["prec"]);
			m_scale = Convert.ToInt32(row["scale"]);
			m_nullable = (Convert.ToInt32(row["status"]) & 0x01) == 0;
			if (usrrow != null)
				m_owner = Convert.ToString(usrrow["name"]);
		}
	}

	/// <summary>
	/// The system tables of a database at one point: tables by object id in the layout of a
	/// server version (8, 9 or 10 and later). This base reads them from a database reader once
	/// each; the log reader derives snapshots of its own.
	/// </summary>
	public class SystemTables
	{
		private IDatabaseReader m_reader;
		private Dictionary<int, Table> m_tables = new Dictionary<int, Table>();

		public SystemTables(IDatabaseReader reader)
		{
			m_reader = reader;
		}

		public virtual int Version
		{
			get { return m_reader.GetDatabaseInfo().ServerVersion; }
		}

		/// <summary>
		/// A system table with all its rows.
		/// </summary>
		public virtual Table GetInternalTable(int objectId)
		{
			Table table;
			if (!m_tables.TryGetValue(objectId, out table))
			{
				ITableDataReader reader = m_reader.OpenReader(objectId);
				try
				{
					table = new Table(objectId, reader.Table.Name, reader.Table.Columns);
					while (reader.Read())
						table.Rows.Add(reader.CurrentRow);
				}
				finally
				{
					reader.Close();
				}
				m_tables[objectId] = table;
			}
			return table;
		}

		/// <summary>
		/// A system table that describes schema (objects, columns, indexes, types).
		/// </summary>
		public virtual Table GetInternalTableSchema(int objectId)
		{
			return GetInternalTable(objectId);
		}
	}
}

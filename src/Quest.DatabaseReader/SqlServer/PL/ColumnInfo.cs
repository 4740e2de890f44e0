using System;
using System.IO;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// System type ids (xtype) of column values.
	/// </summary>
	public enum ColumnType
	{
		None = 0,
		img = 34,
		text = 35,
		UniqueIdentifier = 36,
		Date = 40,
		Time = 41,
		Datetime2 = 42,
		Datetimeoffset = 43,
		Tinyint = 48,
		Smallint = 52,
		Int = 56,
		Smalldatetime = 58,
		Real = 59,
		Money = 60,
		Datetime = 61,
		Float = 62,
		SqlVariant = 98,
		ntext = 99,
		Bit = 104,
		Decimal = 106,
		Numeric = 108,
		Smallmoney = 122,
		Bigint = 127,
		Varbinary = 165,
		Varchar = 167,
		Binary = 173,
		Char = 175,
		Timestamp = 189,
		Nvarchar = 231,
		Nchar = 239,
		UddtCLR = 240,
		Xml = 241
	}

	/// <summary>
	/// User type ids of the system CLR types.
	/// </summary>
	public enum ColumnCLRType
	{
		HierarchyId = 128,
		Geometry = 129,
		Geography = 130
	}

	[Flags]
	public enum ColumnStatus
	{
		None = 0,
		RowGuid = 0x08,
		IdentityNotForRepl = 0x80
	}

	[Flags]
	public enum ColumnKeyFlag
	{
		None = 0,
		Descending = 0x04,
		IncludedIntoNonClusteredIndex = 0x10
	}

	/// <summary>
	/// One column of a table: its definition from the catalog (syscolumns, or syscolpars with
	/// sysrowsetcolumns/syshobtcolumns or sysrscols) and where its value lies in a record.
	/// Offset is the byte offset of a fixed-length value, -n for the n-th variable-length value
	/// and 0 when unknown; Nullbit is the 1-based position in the null bitmap; Key* give the
	/// same for the index key row.
	/// </summary>
	public class ColumnInfo : IComparable
	{
		/// <summary>
		/// Type names used by the program's older code.
		/// </summary>
		protected static class XTYPE
		{
			public const ColumnType timestamp = ColumnType.Timestamp;
		}

		private int m_id;
		private string m_name = string.Empty;
		private ColumnType m_xtype;
		private int m_utype;
		private int m_length;
		private int m_lengthX;
		private int m_precision;
		private int m_scale;
		private int m_collationId;
		private ColumnStatus m_status;
		private bool m_nullable = true;
		private bool m_isComputed;
		private bool m_isIdentity;
		private bool m_isPersisted;
		private int m_defaultId;
		private int m_checkId;
		private object m_identitySeed = 1L;
		private int m_identityIncr = 1;
		private ushort m_nullbit;
		private int m_offset;
		private int m_bitpos;
		private int m_keyId;
		private int m_keyOffset;
		private int m_keyBitpos;
		private ColumnKeyFlag m_keyStatus;

		protected ColumnInfo()
		{
		}

		protected ColumnInfo(ColumnInfo source)
		{
			m_id = source.m_id;
			m_name = source.m_name;
			m_xtype = source.m_xtype;
			m_utype = source.m_utype;
			m_length = source.m_length;
			m_lengthX = source.m_lengthX;
			m_precision = source.m_precision;
			m_scale = source.m_scale;
			m_collationId = source.m_collationId;
			m_status = source.m_status;
			m_nullable = source.m_nullable;
			m_isComputed = source.m_isComputed;
			m_isIdentity = source.m_isIdentity;
			m_isPersisted = source.m_isPersisted;
			m_defaultId = source.m_defaultId;
			m_checkId = source.m_checkId;
			m_identitySeed = source.m_identitySeed;
			m_identityIncr = source.m_identityIncr;
			m_nullbit = source.m_nullbit;
			m_offset = source.m_offset;
			m_bitpos = source.m_bitpos;
			m_keyId = source.m_keyId;
			m_keyOffset = source.m_keyOffset;
			m_keyBitpos = source.m_keyBitpos;
			m_keyStatus = source.m_keyStatus;
		}

		public int Id { get { return m_id; } }
		public string Name { get { return m_name; } }
		public ColumnType Xtype { get { return m_xtype; } }
		public int Utype { get { return m_utype; } }
		/// <summary>
		/// Declared length in bytes (-1 for max types).
		/// </summary>
		public int Length { get { return m_length; } }
		/// <summary>
		/// Length of the stored fixed-length value.
		/// </summary>
		public int LengthX { get { return m_lengthX; } }
		public int Precision { get { return m_precision; } }
		public int Scale { get { return m_scale; } }
		public int CollationId { get { return m_collationId; } }
		public ColumnStatus Status { get { return m_status; } }
		public bool Nullable { get { return m_nullable; } }
		public bool IsComputed { get { return m_isComputed; } }
		public bool IsIdentity { get { return m_isIdentity; } }
		public bool IsPersisted { get { return m_isPersisted; } }
		public int DefaultId { get { return m_defaultId; } }
		public int CheckId { get { return m_checkId; } }
		public object IdentitySeed { get { return m_identitySeed; } }
		public int IdentityIncr { get { return m_identityIncr; } }
		public ushort Nullbit { get { return m_nullbit; } }
		public int Offset { get { return m_offset; } }
		public int Bitpos { get { return m_bitpos; } }
		public int KeyOffset { get { return m_keyOffset; } }
		public int KeyBitpos { get { return m_keyBitpos; } }
		public ColumnKeyFlag KeyStatus { get { return m_keyStatus; } }

		/// <summary>
		/// Position in the clustered key (1-based), 0 when not a key column.
		/// </summary>
		public int KeyId
		{
			get { return m_keyId; }
			set { m_keyId = value; }
		}

		public string TypeName
		{
			get { return GetTypeName(m_xtype, m_length, m_precision, m_scale); }
		}

		/// <summary>
		/// Name of a system CLR type (geography, geometry, hierarchyid), empty for other columns.
		/// </summary>
		public string CLRTypeName
		{
			get
			{
				if (m_xtype != ColumnType.UddtCLR || !Enum.IsDefined(typeof(ColumnCLRType), m_utype))
					return string.Empty;
				return ((ColumnCLRType)m_utype).ToString().ToLowerInvariant();
			}
		}

		/// <summary>
		/// Type of the values DataReader.ReadSqlValue gives for this column.
		/// </summary>
		public Type DataType
		{
			get { return DataReader.GetValueType(m_xtype); }
		}

		public static string GetTypeName(ColumnType xType, int length, int precision, int scale)
		{
			string name = xType == ColumnType.img ? "image" : xType.ToString().ToLowerInvariant();
			switch (xType)
			{
				case ColumnType.UniqueIdentifier: return "uniqueidentifier";
				case ColumnType.SqlVariant: return "sql_variant";
				case ColumnType.UddtCLR: return "varbinary(max)";
				case ColumnType.Varchar:
				case ColumnType.Char:
				case ColumnType.Varbinary:
				case ColumnType.Binary:
					return name + "(" + (length < 0 ? "max" : length.ToString()) + ")";
				case ColumnType.Nvarchar:
				case ColumnType.Nchar:
					return name + "(" + (length < 0 ? "max" : (length / 2).ToString()) + ")";
				case ColumnType.Decimal:
				case ColumnType.Numeric:
					return name + "(" + precision + "," + scale + ")";
				case ColumnType.Time:
				case ColumnType.Datetime2:
				case ColumnType.Datetimeoffset:
					return name + "(" + scale + ")";
			}
			return name;
		}

		/// <summary>
		/// Columns sort by column id.
		/// </summary>
		public int CompareTo(object obj)
		{
			return m_id.CompareTo(((ColumnInfo)obj).m_id);
		}

		/// <summary>
		/// A physical column of a system base table, whose layout the reader knows itself.
		/// </summary>
		internal void InitBase(int id, string name, ColumnType xtype, int length, int offset, int nullbit, int keyId, int keyOffset)
		{
			m_id = id;
			m_name = name;
			m_xtype = xtype;
			m_utype = (int)xtype;
			m_length = length;
			m_lengthX = offset > 0 ? length : 0;
			m_offset = offset;
			m_nullbit = (ushort)nullbit;
			m_keyId = keyId;
			m_keyOffset = keyOffset;
		}

		/// <summary>
		/// Definition from a SQL Server 2000 syscolumns row (which also holds the location).
		/// </summary>
		protected void Init_2000_Schema(TableRow row)
		{
			m_id = Convert.ToInt32(row["colid"]);
			m_name = Convert.ToString(row["name"]);
			m_xtype = (ColumnType)Convert.ToInt32(row["xtype"]);
			m_utype = Convert.ToInt32(row["xusertype"]);
			m_length = Convert.ToInt32(row["length"]);
			m_precision = Convert.ToInt32(row["xprec"]);
			m_scale = Convert.ToInt32(row["xscale"]);
			m_collationId = Convert.ToInt32(row["collationid"]);
			int status = Convert.ToInt32(row["status"]);
			int colstat = Convert.ToInt32(row["colstat"]);
			m_nullable = (status & 0x08) != 0;
			m_isIdentity = (status & 0x80) != 0;
			m_isComputed = (colstat & 0x04) != 0;
			m_status = ((colstat & 0x02) != 0 ? ColumnStatus.RowGuid : ColumnStatus.None)
				| ((colstat & 0x08) != 0 ? ColumnStatus.IdentityNotForRepl : ColumnStatus.None);
			m_defaultId = Convert.ToInt32(row["cdefault"]);
			m_checkId = Convert.ToInt32(row["domain"]);
			m_offset = Convert.ToInt32(row["xoffset"]);
			m_lengthX = m_offset > 0 ? m_length : 0;
			m_bitpos = Convert.ToInt32(row["bitpos"]);
			m_nullbit = (ushort)Convert.ToInt32(row["colid"]);
		}

		/// <summary>
		/// Key position from a SQL Server 2000 sysindexes.keys entry.
		/// </summary>
		protected void Init_2000_Key(int keyNo, KEYINFO keyInfo)
		{
			m_keyId = keyNo;
			m_keyStatus = (keyInfo.KeyStatus & 0x04) != 0 ? ColumnKeyFlag.Descending : ColumnKeyFlag.None;
			m_keyOffset = keyInfo.Offset;
		}

		/// <summary>
		/// Definition from a syscolpars row (SQL Server 2005 and later); the location comes later
		/// from Init_2005_Hobt or Init_2008_Rscol.
		/// </summary>
		protected void Init_2005_Schema(TableRow row)
		{
			m_id = Convert.ToInt32(row["colid"]);
			m_name = Convert.ToString(row["name"]);
			m_xtype = (ColumnType)Convert.ToInt32(row["xtype"]);
			m_utype = Convert.ToInt32(row["utype"]);
			m_length = Convert.ToInt32(row["length"]);
			m_precision = Convert.ToInt32(row["prec"]);
			m_scale = Convert.ToInt32(row["scale"]);
			m_collationId = Convert.ToInt32(row["collationid"]);
			int status = Convert.ToInt32(row["status"]);
			m_nullable = (status & 0x01) == 0;
			m_isIdentity = (status & 0x04) != 0;
			m_isComputed = (status & 0x10) != 0;
			m_isPersisted = (status & 0x200) != 0;
			m_status = (ColumnStatus)(status & (int)(ColumnStatus.RowGuid | ColumnStatus.IdentityNotForRepl));
			m_defaultId = Convert.ToInt32(row["dflt"]);
			m_checkId = Convert.ToInt32(row["chk"]);
			byte[] idtval = row["idtval"] as byte[];
			if (m_isIdentity && idtval != null)
				initIdentity(idtval);
		}

		/// <summary>
		/// idtval holds the last value, the increment and the seed, each stored as a value of
		/// the column type, then a flag byte.
		/// </summary>
		private void initIdentity(byte[] idtval)
		{
			int size = (idtval.Length - 1) / 3;
			if (size <= 0)
				return;
			m_identityIncr = Convert.ToInt32(DataReader.ReadSqlValue(idtval, size, 0, size, m_xtype, m_precision, m_scale, 0));
			m_identitySeed = DataReader.ReadSqlValue(idtval, 2 * size, 0, size, m_xtype, m_precision, m_scale, 0);
		}

		/// <summary>
		/// Location from a syshobtcolumns row (SQL Server 2005).
		/// </summary>
		protected void Init_2005_Hobt(TableRow row)
		{
			initLocation(Convert.ToInt32(row["offset"]), Convert.ToInt32(row["nullbit"]), Convert.ToInt32(row["bitpos"]));
		}

		/// <summary>
		/// Location from a sysrscols row (SQL Server 2008).
		/// </summary>
		protected void Init_2008_Rscol(TableRow row)
		{
			initLocation(Convert.ToInt32(row["offset"]), Convert.ToInt32(row["nullbit"]), Convert.ToInt32(row["bitpos"]));
		}

		/// <summary>
		/// Low halves give the leaf (data row) location, high halves the location in the rows of
		/// the index levels above it, which is the key row format.
		/// </summary>
		private void initLocation(int offset, int nullbit, int bitpos)
		{
			m_offset = (short)(offset & 0xFFFF);
			m_keyOffset = (short)(offset >> 16);
			m_nullbit = (ushort)(nullbit & 0xFFFF);
			m_bitpos = bitpos & 0xFF;
			m_keyBitpos = (bitpos >> 8) & 0xFF;
			m_lengthX = m_offset > 0 ? DataReader.StoredLength(m_xtype, m_length, m_precision, m_scale) : 0;
		}

		/// <summary>
		/// Key position from a sysiscols row (SQL Server 2005 and later).
		/// </summary>
		protected void Init_2005_Key(int keyNo, TableRow row)
		{
			m_keyId = keyNo;
			int status = Convert.ToInt32(row["status"]);
			m_keyStatus = ColumnKeyFlag.None;
			if ((status & 0x04) != 0)
				m_keyStatus |= ColumnKeyFlag.Descending;
			if ((status & 0x10) != 0)
				m_keyStatus |= ColumnKeyFlag.IncludedIntoNonClusteredIndex;
		}

		protected void Init_Key(int keyNo, int keyOffset, int keyBitpos)
		{
			m_keyId = keyNo;
			m_keyOffset = keyOffset;
			m_keyBitpos = keyBitpos;
		}

		public virtual void Serialize(BinaryWriter writer)
		{
			writer.Write(m_id);
			writer.Write(m_name);
			writer.Write((int)m_xtype);
			writer.Write(m_utype);
			writer.Write(m_length);
			writer.Write(m_lengthX);
			writer.Write(m_precision);
			writer.Write(m_scale);
			writer.Write(m_collationId);
			writer.Write((int)m_status);
			writer.Write(m_nullable);
			writer.Write(m_isComputed);
			writer.Write(m_isIdentity);
			writer.Write(m_isPersisted);
			writer.Write(m_defaultId);
			writer.Write(m_checkId);
			writer.Write(Convert.ToInt64(m_identitySeed));
			writer.Write(m_identityIncr);
			writer.Write(m_nullbit);
			writer.Write(m_offset);
			writer.Write(m_bitpos);
			writer.Write(m_keyId);
			writer.Write(m_keyOffset);
			writer.Write(m_keyBitpos);
			writer.Write((int)m_keyStatus);
		}

		public virtual void Deserialize(BinaryReader reader)
		{
			m_id = reader.ReadInt32();
			m_name = reader.ReadString();
			m_xtype = (ColumnType)reader.ReadInt32();
			m_utype = reader.ReadInt32();
			m_length = reader.ReadInt32();
			m_lengthX = reader.ReadInt32();
			m_precision = reader.ReadInt32();
			m_scale = reader.ReadInt32();
			m_collationId = reader.ReadInt32();
			m_status = (ColumnStatus)reader.ReadInt32();
			m_nullable = reader.ReadBoolean();
			m_isComputed = reader.ReadBoolean();
			m_isIdentity = reader.ReadBoolean();
			m_isPersisted = reader.ReadBoolean();
			m_defaultId = reader.ReadInt32();
			m_checkId = reader.ReadInt32();
			m_identitySeed = reader.ReadInt64();
			m_identityIncr = reader.ReadInt32();
			m_nullbit = reader.ReadUInt16();
			m_offset = reader.ReadInt32();
			m_bitpos = reader.ReadInt32();
			m_keyId = reader.ReadInt32();
			m_keyOffset = reader.ReadInt32();
			m_keyBitpos = reader.ReadInt32();
			m_keyStatus = (ColumnKeyFlag)reader.ReadInt32();
		}
	}
}

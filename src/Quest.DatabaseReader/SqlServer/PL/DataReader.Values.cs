using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// Decoding of stored SQL Server values and their text and SQL literal forms.
	/// </summary>
	public static partial class DataReader
	{
		/// <summary>
		/// The value of a column in a whole record (FixedVar format): DBNull when the null bitmap
		/// says so or the record predates the column; a BlobPointer for values stored elsewhere.
		/// </summary>
		internal static object ReadColumnValue(byte[] data, int row, int length, ColumnInfo column)
		{
			if (column.Offset == 0)
				return DBNull.Value;
			byte status = data[row];
			int fixedEnd = ReadInt16(data, row + 2);
			int pos = fixedEnd;
			int columnCount = 0;
			if ((status & PageRow.HasNullBitmap) != 0)
			{
				columnCount = ReadInt16(data, row + pos);
				if (column.Nullbit > 0)
				{
					if (column.Nullbit > columnCount)
						return DBNull.Value;
					if ((data[row + pos + 2 + (column.Nullbit - 1) / 8] & (1 << ((column.Nullbit - 1) % 8))) != 0)
						return DBNull.Value;
				}
				pos += 2 + (columnCount + 7) / 8;
			}
			if (column.Offset > 0)
			{
				if (column.Offset >= fixedEnd)
					return DBNull.Value;
				return ReadSqlValue(data, row + column.Offset, column.Bitpos, column.LengthX, column.Xtype,
					column.Precision, column.Scale, column.CollationId);
			}
			int index = -column.Offset;
			if ((status & PageRow.HasVariableColumns) == 0 || index > ReadInt16(data, row + pos))
				return ReadSqlValue(new byte[0], 0, 0, 0, column.Xtype, column.Precision, column.Scale, column.CollationId);
			int count = ReadInt16(data, row + pos);
			int start = index == 1 ? pos + 2 + 2 * count : ReadInt16(data, row + pos + 2 * (index - 1)) & 0x7FFF;
			int end = ReadInt16(data, row + pos + 2 * index);
			if ((end & 0x8000) != 0)
				return ReadSqlBlob(data, row + start, (end & 0x7FFF) - start, column.Xtype, column.CollationId);
			return ReadSqlValue(data, row + start, 0, end - start, column.Xtype, column.Precision, column.Scale, column.CollationId);
		}

		/// <summary>
		/// A stored value of the given type. Variable-length types take all length bytes (an empty
		/// string or array for none); text, ntext and image give the BlobPointer they store.
		/// </summary>
		public static object ReadSqlValue(byte[] data, int offset, int bitpos, int length, ColumnType xtype, int precision, int scale, int collationId)
		{
			switch (xtype)
			{
				case ColumnType.Bit: return ((data[offset] >> bitpos) & 1) != 0;
				case ColumnType.Tinyint: return data[offset];
				case ColumnType.Smallint: return BitConverter.ToInt16(data, offset);
				case ColumnType.Int: return BitConverter.ToInt32(data, offset);
				case ColumnType.Bigint: return BitConverter.ToInt64(data, offset);
				case ColumnType.Real: return BitConverter.ToSingle(data, offset);
				case ColumnType.Float: return BitConverter.ToDouble(data, offset);
				case ColumnType.Smallmoney: return BitConverter.ToInt32(data, offset) / 10000m;
				case ColumnType.Money: return BitConverter.ToInt64(data, offset) / 10000m;
				case ColumnType.Decimal:
				case ColumnType.Numeric:
					return readDecimal(data, offset, length, scale);
				case ColumnType.Datetime:
				case ColumnType.Smalldatetime:
					return ReadSqlDateTime(data, offset, length).Value;
				case ColumnType.Date: return new DBDate(readDate(data, offset));
				case ColumnType.Time: return new DBTime(readTime(data, offset, length, scale), scale);
				case ColumnType.Datetime2:
					return new DateTime2(readDate(data, offset + length - 3).Add(readTime(data, offset, length - 3, scale)), scale);
				case ColumnType.Datetimeoffset:
					{
						DateTime utc = readDate(data, offset + length - 5).Add(readTime(data, offset, length - 5, scale));
						TimeSpan zone = TimeSpan.FromMinutes(BitConverter.ToInt16(data, offset + length - 2));
						return new DBDateTimeOffset(new DateTimeOffset(utc.Add(zone), zone), scale);
					}
				case ColumnType.Char:
				case ColumnType.Varchar:
					return Collations.GetEncoding(collationId).GetString(data, offset, length);
				case ColumnType.Nchar:
				case ColumnType.Nvarchar:
					return Encoding.Unicode.GetString(data, offset, length);
				case ColumnType.UniqueIdentifier: return new Guid(ExtractBytes(data, offset, 16));
				case ColumnType.text:
				case ColumnType.ntext:
				case ColumnType.img:
					return length == 0 ? (object)DBNull.Value : BlobPointer.FromTextPointer(data, offset, xtype, collationId);
				case ColumnType.SqlVariant:
					return length == 0 ? DBNull.Value : readVariant(data, offset, length);
			}
			return ExtractBytes(data, offset, length);
		}

		/// <summary>
		/// A value kept out of the record (complex column): the pointer to where it is stored.
		/// </summary>
		public static object ReadSqlBlob(byte[] data, int offset, int length, ColumnType xtype, int collationId)
		{
			return BlobPointer.FromComplexColumn(data, offset, length, xtype, collationId);
		}

		/// <summary>
		/// A datetime (8 bytes) or smalldatetime (4 bytes); the time part is stored first.
		/// </summary>
		public static SqlDateTime ReadSqlDateTime(byte[] data, int offset, int length)
		{
			if (length == 4)
				return new SqlDateTime(BitConverter.ToUInt16(data, offset + 2), BitConverter.ToUInt16(data, offset) * 60 * 300);
			return new SqlDateTime(BitConverter.ToInt32(data, offset + 4), BitConverter.ToInt32(data, offset));
		}

		private static object readDecimal(byte[] data, int offset, int length, int scale)
		{
			int[] bits = new int[3];
			for (int i = 0; i < 3 && 1 + 4 * i < length; i++)
				bits[i] = BitConverter.ToInt32(data, offset + 1 + 4 * i);
			return new decimal(bits[0], bits[1], bits[2], data[offset] == 0, (byte)scale);
		}

		private static DateTime readDate(byte[] data, int offset)
		{
			return DateTime.MinValue.AddDays(data[offset] | (data[offset + 1] << 8) | (data[offset + 2] << 16));
		}

		private static TimeSpan readTime(byte[] data, int offset, int length, int scale)
		{
			long units = 0;
			for (int i = length - 1; i >= 0; i--)
				units = (units << 8) | data[offset + i];
			for (int i = scale; i < 7; i++)
				units *= 10;
			return new TimeSpan(units);
		}

		/// <summary>
		/// sql_variant: base type, version, type properties, then the value.
		/// </summary>
		private static object readVariant(byte[] data, int offset, int length)
		{
			ColumnType type = (ColumnType)data[offset];
			int precision = 0, scale = 0, properties = 0;
			switch (type)
			{
				case ColumnType.Decimal:
				case ColumnType.Numeric:
					precision = data[offset + 2];
					scale = data[offset + 3];
					properties = 2;
					break;
				case ColumnType.Time:
				case ColumnType.Datetime2:
				case ColumnType.Datetimeoffset:
					scale = data[offset + 2];
					properties = 1;
					break;
				case ColumnType.Binary:
				case ColumnType.Varbinary:
					properties = 2;
					break;
				case ColumnType.Char:
				case ColumnType.Varchar:
				case ColumnType.Nchar:
				case ColumnType.Nvarchar:
					properties = 7;
					break;
			}
			int start = offset + 2 + properties;
			return ReadSqlValue(data, start, 0, offset + length - start, type, precision, scale, 0);
		}

		/// <summary>
		/// Type of the values ReadSqlValue gives for a column type.
		/// </summary>
		public static Type GetValueType(ColumnType xtype)
		{
			switch (xtype)
			{
				case ColumnType.Bit: return typeof(bool);
				case ColumnType.Tinyint: return typeof(byte);
				case ColumnType.Smallint: return typeof(short);
				case ColumnType.Int: return typeof(int);
				case ColumnType.Bigint: return typeof(long);
				case ColumnType.Real: return typeof(float);
				case ColumnType.Float: return typeof(double);
				case ColumnType.Smallmoney:
				case ColumnType.Money:
				case ColumnType.Decimal:
				case ColumnType.Numeric:
					return typeof(decimal);
				case ColumnType.Datetime:
				case ColumnType.Smalldatetime:
					return typeof(DateTime);
				case ColumnType.Date: return typeof(DBDate);
				case ColumnType.Time: return typeof(DBTime);
				case ColumnType.Datetime2: return typeof(DateTime2);
				case ColumnType.Datetimeoffset: return typeof(DBDateTimeOffset);
				case ColumnType.Char:
				case ColumnType.Varchar:
				case ColumnType.Nchar:
				case ColumnType.Nvarchar:
				case ColumnType.text:
				case ColumnType.ntext:
					return typeof(string);
				case ColumnType.UniqueIdentifier: return typeof(Guid);
				case ColumnType.SqlVariant: return typeof(object);
			}
			return typeof(byte[]);
		}

		/// <summary>
		/// Bytes a fixed-length value of the type takes in a record.
		/// </summary>
		public static int StoredLength(ColumnType xtype, int length, int precision, int scale)
		{
			int time = scale < 3 ? 3 : scale < 5 ? 4 : 5;
			switch (xtype)
			{
				case ColumnType.Bit:
				case ColumnType.Tinyint:
					return 1;
				case ColumnType.Smallint: return 2;
				case ColumnType.Int:
				case ColumnType.Real:
				case ColumnType.Smallmoney:
				case ColumnType.Smalldatetime:
					return 4;
				case ColumnType.Bigint:
				case ColumnType.Float:
				case ColumnType.Money:
				case ColumnType.Datetime:
				case ColumnType.Timestamp:
					return 8;
				case ColumnType.Date: return 3;
				case ColumnType.Time: return time;
				case ColumnType.Datetime2: return time + 3;
				case ColumnType.Datetimeoffset: return time + 5;
				case ColumnType.UniqueIdentifier: return 16;
				case ColumnType.Decimal:
				case ColumnType.Numeric:
					return precision < 10 ? 5 : precision < 20 ? 9 : precision < 29 ? 13 : 17;
			}
			return length;
		}

		/// <summary>
		/// Equality of catalog values; numbers of different types compare by value.
		/// </summary>
		internal static bool ValuesEqual(object a, object b)
		{
			if (a is IConvertible && b is IConvertible && !(a is string) && !(b is string))
			{
				try
				{
					return Convert.ToDecimal(a) == Convert.ToDecimal(b);
				}
				catch (InvalidCastException)
				{
				}
			}
			return Equals(a, b);
		}

		/// <summary>
		/// A value as text for display: NULL, 0x-prefixed hex for binary, ISO-like dates.
		/// </summary>
		public static string ValueToString(object value)
		{
			if (value == null || value is DBNull)
				return "NULL";
			if (value is byte[])
				return "0x" + BitConverter.ToString((byte[])value).Replace("-", string.Empty);
			if (value is DateTime)
				return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
			if (value is bool)
				return (bool)value ? "1" : "0";
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// ValueToString cut to at most maxLength characters, ending in "..." when cut.
		/// </summary>
		public static string ValueToString(object value, int maxLength)
		{
			string text = ValueToString(value);
			return text.Length <= maxLength ? text : text.Substring(0, maxLength) + "...";
		}

		/// <summary>
		/// A value as a T-SQL literal.
		/// </summary>
		public static string ValueToSqlString(object value)
		{
			if (value == null || value is DBNull)
				return "NULL";
			if (value is string || value is char)
				return "N'" + value.ToString().Replace("'", "''") + "'";
			if (value is DateTime)
				return "'" + ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
			if (value is DBDateTimeValue || value is Guid)
				return "'" + value + "'";
			if (value is double)
				return ((double)value).ToString("R", CultureInfo.InvariantCulture);
			if (value is float)
				return ((float)value).ToString("R", CultureInfo.InvariantCulture);
			return ValueToString(value);
		}

		/// <summary>
		/// The plain .NET value of a decoded value (dates and times of the newer types unwrapped).
		/// </summary>
		public static object SqlValueToValue(object value)
		{
			DBDateTimeValue dateValue = value as DBDateTimeValue;
			return dateValue != null ? dateValue.Value : value;
		}
	}

	/// <summary>
	/// Base of the date and time values of the types added in SQL Server 2008; converts to
	/// DateTime (and DBTime to ticks) for data tables.
	/// </summary>
	public abstract class DBDateTimeValue : IConvertible
	{
		private readonly string m_format;

		/// <summary>
		/// format is the pattern up to the seconds; scale fraction digits follow a point.
		/// </summary>
		protected DBDateTimeValue(int scale, string format)
		{
			m_format = scale > 0 ? format + "\\." + new string('f', Math.Min(scale, 7)) : format;
		}

		public abstract object Value { get; }

		protected abstract IFormattable Formattable { get; }

		public override string ToString()
		{
			return Formattable.ToString(m_format, CultureInfo.InvariantCulture);
		}

		public override bool Equals(object obj)
		{
			DBDateTimeValue other = obj as DBDateTimeValue;
			return other != null && GetType() == other.GetType() && Value.Equals(other.Value);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public TypeCode GetTypeCode() { return TypeCode.Object; }
		public DateTime ToDateTime(IFormatProvider provider) { return Convert.ToDateTime(Value is DateTimeOffset ? ((DateTimeOffset)Value).DateTime : Value is TimeSpan ? DateTime.MinValue.Add((TimeSpan)Value) : Value); }
		public long ToInt64(IFormatProvider provider) { return Value is TimeSpan ? ((TimeSpan)Value).Ticks : ToDateTime(provider).Ticks; }
		public string ToString(IFormatProvider provider) { return ToString(); }
		public object ToType(Type conversionType, IFormatProvider provider)
		{
			if (conversionType == typeof(DateTime)) return ToDateTime(provider);
			if (conversionType == typeof(long)) return ToInt64(provider);
			if (conversionType == typeof(string)) return ToString();
			throw new InvalidCastException();
		}
		public bool ToBoolean(IFormatProvider provider) { throw new InvalidCastException(); }
		public byte ToByte(IFormatProvider provider) { throw new InvalidCastException(); }
		public char ToChar(IFormatProvider provider) { throw new InvalidCastException(); }
		public decimal ToDecimal(IFormatProvider provider) { throw new InvalidCastException(); }
		public double ToDouble(IFormatProvider provider) { throw new InvalidCastException(); }
		public short ToInt16(IFormatProvider provider) { throw new InvalidCastException(); }
		public int ToInt32(IFormatProvider provider) { throw new InvalidCastException(); }
		public sbyte ToSByte(IFormatProvider provider) { throw new InvalidCastException(); }
		public float ToSingle(IFormatProvider provider) { throw new InvalidCastException(); }
		public ushort ToUInt16(IFormatProvider provider) { throw new InvalidCastException(); }
		public uint ToUInt32(IFormatProvider provider) { throw new InvalidCastException(); }
		public ulong ToUInt64(IFormatProvider provider) { throw new InvalidCastException(); }
	}

	/// <summary>
	/// A date value.
	/// </summary>
	public class DBDate : DBDateTimeValue
	{
		private DateTime m_value;

		public DBDate(DateTime value)
			: base(0, "yyyy-MM-dd")
		{
			m_value = value;
		}

		public override object Value { get { return m_value; } }
		protected override IFormattable Formattable { get { return m_value; } }
	}

	/// <summary>
	/// A time value (time since midnight) with its fractional second digits.
	/// </summary>
	public class DBTime : DBDateTimeValue
	{
		private TimeSpan m_value;

		public DBTime(TimeSpan value, int scale)
			: base(scale, "hh\\:mm\\:ss")
		{
			m_value = value;
		}

		public override object Value { get { return m_value; } }
		protected override IFormattable Formattable { get { return m_value; } }
	}

	/// <summary>
	/// A datetime2 value with its fractional second digits.
	/// </summary>
	public class DateTime2 : DBDateTimeValue
	{
		private DateTime m_value;

		public DateTime2(DateTime value, int scale)
			: base(scale, "yyyy-MM-ddTHH:mm:ss")
		{
			m_value = value;
		}

		public override object Value { get { return m_value; } }
		protected override IFormattable Formattable { get { return m_value; } }
	}

	/// <summary>
	/// A datetimeoffset value with its fractional second digits.
	/// </summary>
	public class DBDateTimeOffset : DBDateTimeValue
	{
		private DateTimeOffset m_value;

		public DBDateTimeOffset(DateTimeOffset value, int scale)
			: base(scale, "yyyy-MM-ddTHH:mm:ss")
		{
			m_value = value;
		}

		public override object Value { get { return m_value; } }
		protected override IFormattable Formattable { get { return m_value; } }

		public override string ToString()
		{
			return base.ToString() + m_value.ToString("zzz", CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Catalog collation ids: a SQL collation keeps its sort order id in the high byte; the low
	/// bytes name a Windows collation family and its comparison flags.
	/// </summary>
	public static class Collations
	{
		private const int IgnoreCase = 0x10;
		private const int IgnoreAccent = 0x20;
		private const int IgnoreKana = 0x40;
		private const int IgnoreWidth = 0x80;

		/// <summary>
		/// Name of a collation id, empty when the id is not one this reader knows.
		/// </summary>
		public static string CollationNameFromID(int collationId)
		{
			int sortId = (collationId >> 24) & 0xFF;
			if (sortId != 0)
			{
				switch (sortId)
				{
					case 51: return "SQL_Latin1_General_CP1_CS_AS";
					case 52: return "SQL_Latin1_General_CP1_CI_AS";
					case 54: return "SQL_Latin1_General_CP1_CI_AI";
				}
				return string.Empty;
			}
			if ((collationId & 0xFF) != 8)
				return string.Empty;
			int flags = (collationId >> 8) & 0xFF;
			return "Latin1_General"
				+ ((flags & IgnoreCase) != 0 ? "_CI" : "_CS")
				+ ((flags & IgnoreAccent) != 0 ? "_AI" : "_AS")
				+ ((flags & IgnoreKana) != 0 ? string.Empty : "_KS")
				+ ((flags & IgnoreWidth) != 0 ? string.Empty : "_WS");
		}

		/// <summary>
		/// Encoding of char and varchar values: the code page of the SQL sort order, else 1252.
		/// </summary>
		public static Encoding GetEncoding(int collationId)
		{
			int sortId = (collationId >> 24) & 0xFF;
			int codePage = 1252;
			if (sortId >= 30 && sortId <= 34)
				codePage = 437;
			else if (sortId >= 40 && sortId <= 49)
				codePage = 850;
			try
			{
				return Encoding.GetEncoding(codePage);
			}
			catch (ArgumentException)
			{
				return Encoding.Default;
			}
		}
	}
}

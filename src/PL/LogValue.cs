/*
 * Defines marker values that stand in for column data: DBUnchanged, DBEmpty, and DBComputed, which
 * extends DBEmpty with the LSN, object and column of a computed column. Each implements
 * IConvertible by returning zero, false, '\0', a default DateTime, an empty string or null, so
 * code that converts values does not fail on them. DBUnchanged and DBEmpty are used through their
 * Value singletons and compare equal to any instance of their own type.
 */
using System;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
	public class DBUnchanged : IConvertible
	{
		/// <summary>
		/// Equals matches by type and the hash comes from the type name, so every DBUnchanged
		/// instance is interchangeable with this one.
		/// </summary>
		private static DBUnchanged m_value = new DBUnchanged();

		public static DBUnchanged Value
		{
			get
			{
				return m_value;
			}
		}

		public override string ToString()
		{
			return String.Empty;
		}

		public override bool Equals(object obj)
		{
			return (obj is DBUnchanged);
		}

		public override int GetHashCode()
		{
			return (this.GetType().FullName.GetHashCode());
		}

		#region IConvertible Members

		public ulong ToUInt64(IFormatProvider provider)
		{
			return 0;
		}

		public sbyte ToSByte(IFormatProvider provider)
		{
			return 0;
		}

		public double ToDouble(IFormatProvider provider)
		{
			return 0;
		}

		public DateTime ToDateTime(IFormatProvider provider)
		{
			return new DateTime();
		}

		public float ToSingle(IFormatProvider provider)
		{
			return 0;
		}

		public bool ToBoolean(IFormatProvider provider)
		{
			return false;
		}

		public int ToInt32(IFormatProvider provider)
		{
			return 0;
		}

		public ushort ToUInt16(IFormatProvider provider)
		{
			return 0;
		}

		public short ToInt16(IFormatProvider provider)
		{
			return 0;
		}

		string IConvertible.ToString(IFormatProvider provider)
		{
			return this.ToString();
		}

		public byte ToByte(IFormatProvider provider)
		{
			return 0;
		}

		public char ToChar(IFormatProvider provider)
		{
			return '\0';
		}

		public long ToInt64(IFormatProvider provider)
		{
			return 0;
		}

		public TypeCode GetTypeCode()
		{
			// Reports TypeCode.Empty, the code for a null reference.
			return TypeCode.Empty;
		}

		public decimal ToDecimal(IFormatProvider provider)
		{
			return 0;
		}

		public object ToType(Type conversionType, IFormatProvider provider)
		{
			// Returns null whatever type is asked for, so callers must handle null rather than a
			// converted object.
			return null;
		}

		public uint ToUInt32(IFormatProvider provider)
		{
			return 0;
		}

		#endregion
	}

	public class DBEmpty : IConvertible
	{
		private static DBEmpty m_value = new DBEmpty();

		public static DBEmpty Value
		{
			get
			{
				return m_value;
			}
		}

		public override string ToString()
		{
			return String.Empty;
		}

		public override bool Equals(object obj)
		{
			// Because DBComputed derives from DBEmpty, this test and any "is DBEmpty" check also
			// match computed values.
			return (obj is DBEmpty);
		}

		public override int GetHashCode()
		{
			return (this.GetType().FullName.GetHashCode());
		}

		#region IConvertible Members

		public ulong ToUInt64(IFormatProvider provider)
		{
			return 0;
		}

		public sbyte ToSByte(IFormatProvider provider)
		{
			return 0;
		}

		public double ToDouble(IFormatProvider provider)
		{
			return 0;
		}

		public DateTime ToDateTime(IFormatProvider provider)
		{
			return new DateTime();
		}

		public float ToSingle(IFormatProvider provider)
		{
			return 0;
		}

		public bool ToBoolean(IFormatProvider provider)
		{
			return false;
		}

		public int ToInt32(IFormatProvider provider)
		{
			return 0;
		}

		public ushort ToUInt16(IFormatProvider provider)
		{
			return 0;
		}

		public short ToInt16(IFormatProvider provider)
		{
			return 0;
		}

		string IConvertible.ToString(IFormatProvider provider)
		{
			return this.ToString();
		}

		public byte ToByte(IFormatProvider provider)
		{
			return 0;
		}

		public char ToChar(IFormatProvider provider)
		{
			return '\0';
		}

		public long ToInt64(IFormatProvider provider)
		{
			return 0;
		}

		public TypeCode GetTypeCode()
		{
			return TypeCode.Empty;
		}

		public decimal ToDecimal(IFormatProvider provider)
		{
			return 0;
		}

		public object ToType(Type conversionType, IFormatProvider provider)
		{
			return null;
		}

		public uint ToUInt32(IFormatProvider provider)
		{
			return 0;
		}

		public static bool operator ==(DBEmpty value1, object value2)
		{
			return false;
		}

		public static bool operator !=(DBEmpty value1, object value2)
		{
			return false;
		}

		#endregion
	}

	/// <summary>
	/// Carries no data value; it identifies a computed column by object ID, column ID and an LSN.
	/// </summary>
	public class DBComputed : DBEmpty
	{
		private LogLSN m_lsn;
		private int m_objectId;
		private int m_columnId;

		public DBComputed(LogLSN lsn, int objectId, int columnId)
		{
			m_lsn = lsn;
			m_objectId = objectId;
			m_columnId = columnId;
		}

		public LogLSN Lsn
		{
			get
			{
				return m_lsn;
			}
		}

		public int ObjectID
		{
			get
			{
				return m_objectId;
			}
		}

		public int ColumnID
		{
			get
			{
				return m_columnId;
			}
		}

		/// <summary>
		/// Displays a fixed placeholder instead of a value.
		/// </summary>
		public override string ToString()
		{
			return "< f(x) >";
		}

		/// <summary>
		/// Equal only to another DBComputed with the same object, column and LSN; the hash uses the
		/// object ID alone, which equal instances always share.
		/// </summary>
		public override bool Equals(object obj)
		{
			return ((obj is DBComputed) && ((obj as DBComputed).m_objectId == m_objectId) && ((obj as DBComputed).m_columnId == m_columnId) && ((obj as DBComputed).m_lsn == m_lsn));
		}

		public override int GetHashCode()
		{
			return (m_objectId);
		}
	}
}

/*
 * Stands for a value whose type could not be read. Every instance equals every other and hashes
 * alike, and each IConvertible conversion yields a fixed neutral result instead of throwing.
 * Numbers give zero, ToBoolean false, ToChar '\0', ToDateTime the default DateTime, ToType null,
 * and both string forms "(Unknown)".
 */
namespace Quest.LogReader.SqlServer.PL
{
    using System;

    public class DBUnknown : IConvertible
    {
        /// <summary>
        /// Shared instance handed out by Value; the implicit public constructor still allows
        /// others, which Equals treats as identical.
        /// </summary>
        private static DBUnknown m_value = new DBUnknown();

        public static DBUnknown Value
        {
            get { return m_value; }
        }

        public override string ToString()
        {
            return "(Unknown)";
        }

        public override bool Equals(object obj)
        {
            // Type test only, so any two DBUnknown objects compare equal and null compares
            // unequal.
            return (obj is DBUnknown);
        }

        public override int GetHashCode()
        {
            // Hashes the type's full name so that all instances get one hash code, which matches
            // Equals treating them all as equal.
            return GetType().FullName.GetHashCode();
        }

        #region IConvertible Members

        public ulong ToUInt64(IFormatProvider provider)
        {
            return 0UL;
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            return 0;
        }

        public double ToDouble(IFormatProvider provider)
        {
            return 0D;
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            return new DateTime();
        }

        public float ToSingle(IFormatProvider provider)
        {
            return 0.0F;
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
            // Explicit interface member, so Convert.ToString on this value also gives "(Unknown)".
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
            return 0L;
        }

        public TypeCode GetTypeCode()
        {
            // TypeCode.Empty reports that there is no underlying primitive value.
            return TypeCode.Empty;
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return new Decimal(0);
        }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            // Returns null whatever conversionType is asked for, so a caller must handle a null
            // result.
            return null;
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return 0U;
        }

        #endregion
    }
}

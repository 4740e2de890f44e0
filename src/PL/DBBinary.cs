/*
 * Wraps a raw byte array for display: ToString hands it to DataReader.ValueToString, and Value
 * returns the same array reference it holds.
 */
using Quest.DatabaseReader.SqlServer.PL;
namespace Quest.LogReader.SqlServer.PL
{
    public class DBBinary
    {
        private byte[] m_value;

        public DBBinary(byte[] value)
        {
            m_value = value;
        }

        public byte[] Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public override string ToString()
        {
            return DataReader.ValueToString(m_value);
        }
    }
}

/*
 * Wraps a row from a user catalog table and exposes its SID, numeric ID and name through one
 * abstract type, so callers can read user records without knowing which row layout they came from.
 * The two concrete classes differ only in the column that holds the numeric ID: "uid" for
 * SysUserRecord_2000 and "id" for SysUserRecord_2005.
 */
using System;

using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
    public abstract class SysUserRecord
    {
         private TableRow m_row;

         protected SysUserRecord(TableRow row)
         {
             m_row = row;
         }

         protected TableRow Row
         {
             get {return m_row;}
         }

         public abstract byte[] SID { get; }
         public abstract int UID { get; }
         public abstract string Name { get; }
    }

    public class SysUserRecord_2000 : SysUserRecord
    {
        public SysUserRecord_2000(TableRow row)
            : base(row)
        {
        }
        #region SysUserRecord Members

        public override byte[] SID
        {
            get 
            {
                // Any value that is not a byte array yields an empty array rather than null, so
                // callers can compare or measure the SID without a null check.
                object value = Row["sid"];
                if (value is byte[])
                    return (byte[])value;
                return new byte[0];
            }
        }

        public override int UID
        {
            get { return Convert.ToInt32(Row["uid"]); }
        }

        public override string Name
        {
            // Leading and trailing whitespace is removed from the string form of the column.
            get { return Row["name"].ToString().Trim(); }
        }

        #endregion
    }

    public class SysUserRecord_2005 : SysUserRecord
    {
        public SysUserRecord_2005(TableRow row)
            : base(row)
        {
        }
        #region SysUserRecord Members

        public override byte[] SID
        {
            get 
            {
                object value = Row["sid"];
                if (value is byte[])
                    return (byte[])value;
                return new byte[0];
            }
        }

        public override int UID
        {
            // Unlike SysUserRecord_2000, the numeric ID is read from the "id" column.
            get { return Convert.ToInt32(Row["id"]); }
        }

        public override string Name
        {
            get { return Row["name"].ToString().Trim(); }
        }

        #endregion
    }
}

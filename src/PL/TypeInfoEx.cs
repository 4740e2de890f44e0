/*
 * Two TypeInfo subclasses. Each one is built from a pair of table rows through its own
 * initializer, Init_2000 or Init_2005. Each Clone goes through a protected copy constructor.
 */
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
    public class TypeInfo_2000 : TypeInfo
    {
        public TypeInfo_2000(TableRow row, TableRow usrrow)
        {
            Init_2000(row, usrrow);
        }

        protected TypeInfo_2000(TypeInfo_2000 source)
            : base(source)
        {
        }

        /// <summary>
        /// Cloning through the copy constructor keeps the copy's runtime type as TypeInfo_2000, not
        /// the base TypeInfo.
        /// </summary>
        public override TypeInfo Clone()
        {
            return new TypeInfo_2000(this);
        }
    }

    public class TypeInfo_2005 : TypeInfo
    {
        public TypeInfo_2005(TableRow row, TableRow usrrow)
        {
            Init_2005(row, usrrow);
        }

        protected TypeInfo_2005(TypeInfo_2005 source)
            : base(source)
        {
        }

        public override TypeInfo Clone()
        {
            return new TypeInfo_2005(this);
        }
    }
}

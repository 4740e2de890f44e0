/*
 * Extends the base column metadata with log-specific state: the column's old and new values for a
 * change, and an LSN window recording when it was created and deleted. Instance Serialize writes
 * the base fields followed by both LSNs. The static serialize and deserialize helpers prefix a
 * short type tag so that the matching subclass can be rebuilt. Subclasses differ only in which
 * base Init method loads their schema from a TableRow, and Clone goes through each subclass's copy
 * constructor.
 */
using Quest.DatabaseReader.SqlServer.PL;
using System.IO;

namespace Quest.LogReader.SqlServer.PL
{
    public abstract class ColumnInfo : Quest.DatabaseReader.SqlServer.PL.ColumnInfo
    {
        /// <summary>
        /// Tags written ahead of each column by serialize; deserialize compares against the same
        /// values, so the two sides must stay in sync.
        /// </summary>
        private const short ColumnType2000 = 8;
        private const short ColumnType2005 = 9;

        /// <summary>
        /// Values before and after the change being decoded; both are null until set, and the copy
        /// constructor shares these references rather than cloning them.
        /// </summary>
        protected object m_oldValue;
        protected object m_newValue;
        public abstract ColumnInfo Clone();

        /// <summary>
        /// The default window runs from MinValue to MaxValue, meaning the column counts as existing
        /// at every LSN until it is narrowed.
        /// </summary>
        protected LogLSN m_createLsn = LogLSN.MinValue;
        protected LogLSN m_deleteLsn = LogLSN.MaxValue;

        /// <summary>
        /// The base constructor copies the schema first; this constructor then copies the values
        /// and the LSN window.
        /// </summary>
        protected ColumnInfo(ColumnInfo source)
            : base(source)
        {
            m_oldValue = source.m_oldValue;
            m_newValue = source.m_newValue;
            m_createLsn = source.m_createLsn;
            m_deleteLsn = source.m_deleteLsn;
        }

        /// <summary>
        /// Used by deserialize, which leaves the fields for Deserialize to fill.
        /// </summary>
        protected ColumnInfo()
        {
            m_oldValue = null;
            m_newValue = null;
        }

        public object OldValue
        {
            get { return m_oldValue; }
            set { m_oldValue = value; }
        }

        public object NewValue
        {
            get { return m_newValue; }
            set { m_newValue = value; }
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
        /// True for computed columns and for columns whose xtype is timestamp.
        /// </summary>
        public bool IsDmlIgnored
        {
            get { return IsComputed || Xtype == XTYPE.timestamp; }
        }

        /// <summary>
        /// Internal wrappers that expose the base key initializers to this assembly.
        /// </summary>
        internal void SetKeyInfo(int keyNo, int keyOffset, int keyBitpos)
        {
            Init_Key(keyNo, keyOffset, keyBitpos);
        }

        internal void SetKeyInfo_2005(int keyNo, TableRow row)
        {
            Init_2005_Key(keyNo, row);
        }

        /// <summary>
        /// Returns true if any of the seven schema attributes differ. Values and LSNs are not
        /// compared, and both arguments must be non-null.
        /// </summary>
        public static bool TestChanged(ColumnInfo column1, ColumnInfo column2)
        {
            return (
                 column1.Id != column2.Id
                     ||
                 column1.Status != column2.Status
                     ||
                 column1.Length != column2.Length
                     ||
                 column1.Name != column2.Name
                     ||
                 column1.Precision != column2.Precision
                     ||
                 column1.Scale != column2.Scale
                     ||
                 column1.Xtype != column2.Xtype
                );
        }

        /// <summary>
        /// The write order is base fields, then create LSN, then delete LSN; Deserialize reads back
        /// in that same order.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            m_createLsn.serialize(writer);
            m_deleteLsn.serialize(writer);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);

            m_createLsn = new LogLSN(reader);
            m_deleteLsn = new LogLSN(reader);
        }

        /// <summary>
        /// A ColumnInfo_2000 writes Int16 8 before its own fields; any other column writes 9.
        /// </summary>
        internal static void serialize(BinaryWriter writer, ColumnInfo column)
        {
            if (column is ColumnInfo_2000)
                writer.Write(ColumnType2000);
            else
                writer.Write(ColumnType2005);
            column.Serialize(writer);
        }

        /// <summary>
        /// The reader must be positioned at a tag written by serialize. Tag 8 yields
        /// ColumnInfo_2000 and any other value yields ColumnInfo_2005.
        /// </summary>
        internal static ColumnInfo deserialize(BinaryReader reader)
        {
            short type = reader.ReadInt16();

            ColumnInfo column;
            if (type == ColumnType2000)
                column = new ColumnInfo_2000();
            else
                column = new ColumnInfo_2005();

            column.Deserialize(reader);
            return column;
        }
    }

    /// <summary>
    /// Loads its schema through Init_2000_Schema and its key data from a KEYINFO.
    /// </summary>
    public class ColumnInfo_2000 : ColumnInfo
    {
        protected internal ColumnInfo_2000()
            : base()
        {
        }

        public ColumnInfo_2000(ColumnInfo_2000 source)
            : base(source)
        {
        }

        public ColumnInfo_2000(TableRow row)
        {
            Init_2000_Schema(row);
        }

        public override ColumnInfo Clone()
        {
            return new ColumnInfo_2000(this);
        }

        protected internal void SetKeyInfo(int keyNo, KEYINFO keyInfo)
        {
            Init_2000_Key(keyNo, keyInfo);
        }
    }

    /// <summary>
    /// Loads its schema through Init_2005_Schema and adds hobt data from a separate row.
    /// </summary>
    public class ColumnInfo_2005 : ColumnInfo
    {
         protected internal ColumnInfo_2005()
            : base()
        {
        }

        public ColumnInfo_2005(ColumnInfo_2005 source)
            : base(source)
        {
        }

        public ColumnInfo_2005(TableRow row)
        {
            Init_2005_Schema(row);
        }

        public override ColumnInfo Clone()
        {
            return new ColumnInfo_2005(this);
        }

        protected internal void SetHobtInfo(TableRow row)
        {
            Init_2005_Hobt(row);
        }
    }

    /// <summary>
    /// Shares the 2005 schema loader and adds rscol data through Init_2008_Rscol.
    /// </summary>
    public class ColumnInfo_2008 : ColumnInfo
    {
         protected internal ColumnInfo_2008()
            : base()
        {
        }

        public ColumnInfo_2008(ColumnInfo_2008 source)
            : base(source)
        {
        }

        public ColumnInfo_2008(TableRow row)
        {
            Init_2005_Schema(row);
        }

        public override ColumnInfo Clone()
        {
            return new ColumnInfo_2008(this);
        }

        protected internal void SetRscolInfo(TableRow row)
        {
            Init_2008_Rscol(row);
        }
    }
}

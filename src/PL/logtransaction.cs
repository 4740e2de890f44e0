using System;

using Quest.Windows.Utils.Logger;
using Quest.DatabaseReader.SqlServer.PL;

namespace Quest.LogReader.SqlServer.PL
{
	/// <summary>
	/// Represents transaction info<br>
	/// including referenced records and estimate time.
	/// </summary>
    public class LogTransaction : LRObjectT<SQLXDES>, ILRSerializable
    {
        private bool m_commited = false;
        private TransactionType m_type = TransactionType.UNKNOWN;
        private int m_spid = 0;
        private SPIDRecord m_spidInfo;
        private int m_recordCount;
        private int m_ddlCount;
        private long m_begRecordIndex = -1;
        private long m_endRecordIndex = -1;
        private DateTime m_begTime = DateTime.MinValue;
        private DateTime m_endTime = DateTime.MinValue;
        private string m_name = string.Empty;
        private SQLXDES m_id = new SQLXDES();
        private string m_dbuser = string.Empty;     // SQL Server user name through whitch a transaction was created
        /// <summary>
        /// Only a LOP_BEGIN_XACT record fills in the time, type, name, SPID and user. A transaction
        /// first seen through any other record keeps the defaults and a null SPIDInfo.
        /// </summary>
        public LogTransaction(LogRecord record)
            : base(record.Reader)
        {
            m_begRecordIndex = record.Index;
            m_id = record.TransactionID;
            if (record.Operation == LogOperation.LOP_BEGIN_XACT)
            {
                m_begTime = record.LOP_BEGIN_XACT_BeginTime;
                m_type = record.LOP_BEGIN_XACT_Type;
                m_name = record.LOP_BEGIN_XACT_Name;
                m_spid = record.LOP_BEGIN_XACT_SPID;
                m_dbuser = record.LOP_BEGIN_XACT_User;
                m_spidInfo = m_reader.FindSPID(m_spid, m_begTime);
            }
        }
        /// <summary>
        /// The parameterless constructor leaves the reader null, and Deserialize supplies the owner
        /// afterwards.
        /// </summary>
        public LogTransaction()
            : base(null)
        {
        }
        public override SQLXDES CurrentKey
        {
            get { return TransactionID; }
        }
        public override DateTime CurrentDate
        {
            get { return BeginTime; }
        }

        /// <summary>
        /// Gets the LOP_BEGIN_XACT record index associated with transaction.
        /// </summary>
        public long BegRecordIndex
        {
            get { return m_begRecordIndex; }
        }
        /// <summary>
        /// Gets the LOP_BEGIN_XACT record from <see cref="LogReader" /> collection.
        /// </summary>
        public LogRecord BegRecord
        {
            get
            {
				// A negative index means the record is not in the collection, and null is returned
				// instead of indexing with -1.
				if (m_begRecordIndex < 0)
					return null;
                return m_reader.Records[m_begRecordIndex];
            }
        }
        /// <summary>
        /// Gets the index of the record which ends the transaction.
        /// </summary>
        public long EndRecordIndex
        {
            get { return m_endRecordIndex; }
        }
        /// <summary>
        /// Gets the record which ends the transaction from <see cref="LogReader" /> collection.
        /// </summary>
        public LogRecord EndRecord
        {
            get
            {
				if (m_endRecordIndex < 0)
					return null;
                return m_reader.Records[m_endRecordIndex];
            }
        }
        /// <summary>
        /// Gets the record of the time when transaction was started.
        /// </summary>
        public DateTime BeginTime
        {
            get { return m_begTime; }
        }
        /// <summary>
        /// Gets the record of the time when transaction was ended.
        /// </summary>
        public DateTime EndTime
        {
            get { return m_endTime; }
        }
        /// <summary>
        /// Gets the flag which indicates is the current transaction
        /// completed normally or not.
        /// </summary>
        public bool Commited
        {
            get { return m_commited; }
        }
        /// <summary>
        /// Gets the transaction type.
        /// </summary>
        public TransactionType TransactionType
        {
            get { return m_type; }
        }
        /// <summary>
        /// Gets the value indicating whether both records
        /// are present in <see cref="LogReader.Records"/> collection.
        /// </summary>
        public bool Fixed
        {
            get
            {
                return ((m_begRecordIndex >= 0) && (m_endRecordIndex >= 0));
            }
        }

        /// <summary>
        /// Gets the name of transaction
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }
        /// <summary>
        /// Gets the SPID of the process which the transaction is associated with.
        /// </summary>
        public int SPID
        {
            get { return m_spid; }
        }
        /// <summary>
        /// Gets SQL Server user name through whitch a transaction was created.
        /// </summary>
        public string DbUser
        {
            get { return m_dbuser; }
        }
        /// <summary>
        /// Gets the additional SPID information.
        /// Set when the LOG file scanning is completed.
        /// </summary>
        public SPIDRecord SPIDInfo
        {
            get { return m_spidInfo; }
        }
        /// <summary>
        /// Gets the transaction Id.
        /// </summary>
        public SQLXDES TransactionID
        {
            get { return m_id; }
        }
        /// <summary>
        /// Gets count of all operations registered inside transaction.
        /// </summary>
        public int RecordCount
        {
            get { return m_recordCount; }
        }
        /// <summary>
        /// Gets count of all DML(insert/delete) and DDL(create/alter/drop)<br>
        /// Operations registered inside transaction.
        /// </summary>
        public int DmlDdlCount
        {
            get { return m_ddlCount; }
        }
        /// <summary>
        /// Defines string representation of the item.
        /// </summary>
        public override string ToString()
        {
            return m_id.ToString();
        }
        public override int GetHashCode()
        {
            return m_id.GetHashCode();
        }

        /// <summary>
        /// Notifies transaction that it has been ended.
        /// </summary>
        public void EndTransaction(LogRecord record)
        {
            m_endRecordIndex = record.Index;
            if (record.Operation == LogOperation.LOP_COMMIT_XACT)
            {
                m_commited = true;
                m_endTime = record.LOP_COMMIT_XACT_EndTime;
            }
            else if (record.Operation == LogOperation.LOP_ABORT_XACT)
            {
                m_commited = false;
                // The abort branch reads its time through the commit end-time accessor.
                m_endTime = record.LOP_COMMIT_XACT_EndTime;
            }
            // Every change is reported to the reader's transaction collection so that it can
            // record that this entry changed.
            m_reader.Transactions.FixChanged(Index);
        }
        /// <summary>
        /// Notifies transaction that new record has been added.
        /// </summary>
        public void AddRecord(LogRecord record)
        {
            m_recordCount++;
            if (record.IsDML || record.IsDDL)
                m_ddlCount++;
            m_reader.Transactions.FixChanged(Index);
        }



        /// <summary>
        /// Only the presence of SPIDInfo is stored. On load it is looked up again from the SPID and
        /// begin time. The field order must match Deserialize.
        /// </summary>
        void ILRSerializable.Serialize(global::System.IO.BinaryWriter writer)
        {
            writer.Write(m_begRecordIndex);
            writer.Write(m_endRecordIndex);
            writer.Write(m_begTime.Ticks);
            writer.Write(m_endTime.Ticks);
            writer.Write(m_commited);
            writer.Write((short)m_type);
            // Name and user are written without a null flag, so they must not be null here; the
            // defaults are empty strings.
            writer.Write(m_name);
            m_id.Serialize(writer);
            writer.Write(m_spid);
            writer.Write(m_dbuser);
            if (m_spidInfo == null)
                writer.Write(false);
            else
                writer.Write(true);
            writer.Write(m_recordCount);
            writer.Write(m_ddlCount);
        }

        void ILRSerializable.Deserialize(LogReaderSQL owner, global::System.IO.BinaryReader reader)
        {
            m_reader = owner;
            m_begRecordIndex = reader.ReadInt64();
            m_endRecordIndex = reader.ReadInt64();
            m_begTime = new DateTime(reader.ReadInt64());
            m_endTime = new DateTime(reader.ReadInt64());
            m_commited = reader.ReadBoolean();
            m_type = (TransactionType)reader.ReadInt16();
            m_name = reader.ReadString();
            m_id = new SQLXDES(reader);
            m_spid = reader.ReadInt32();
            m_dbuser = reader.ReadString();
            if (reader.ReadBoolean())
                m_spidInfo = m_reader.FindSPID(m_spid, m_begTime);
            m_recordCount = reader.ReadInt32();
            m_ddlCount = reader.ReadInt32();
        }
    }
}

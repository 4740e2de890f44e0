/*
 * Keeps a compact, serializable summary of one log record (LSN, date, command, transaction,
 * affected object and parent), so commands can sit in a paged collection keyed by LSN without
 * holding the full records. Values are copied from the LogRecord at construction. Record and
 * Transaction go back to the reader by record index and transaction ID, and Commited asks the
 * reader when the record is still cached. ILRSerializable writes and reads the copied fields in
 * one fixed order.
 */
using System;
using Quest.LogReader.SqlServer.PL.Memory;
using System.IO;
using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.SystemTables;
using static Quest.LogReader.SqlServer.PL.Memory.MemoryPool;

namespace Quest.LogReader.SqlServer.PL
{
	public class LogCommandCollection : LogPagedCollectionT<LogCommand,LogLSN>
	{
		public LogCommandCollection(LogReaderSQL reader) : base(reader)
		{
		}
	}

	public class LogCommand : LRObjectT<LogLSN>, ILRSerializable
	{
		private long m_recordIndex;
		private LogLSN m_lsn;
		private LogCommandType m_command;
		private DateTime m_date;
		private int m_objectId;
		private string m_objectName;
		private int m_parentId;
		private string m_parentName;
		private SQLXDES m_transId;
		private LogTransaction m_trans;
		private bool m_commited;

		/// <summary>
		/// For DDL records the object comes from OldObjectInfo, else from NewObjectInfo, else it is
		/// ID 0 with an empty name; other records use the record's object, prefixed with its owner
		/// and a dot when an owner is present.
		/// </summary>
		public LogCommand(LogRecord record) : base(record.Reader)
		{
			m_recordIndex = record.Index;
			m_lsn = record.CurrentLSN;
			m_date = record.CurrentDate;
			m_transId = record.TransactionID;
			m_command = record.CommandType;
			m_commited = record.Commited;

			if (record.IsDDL)
			{
				if (record.DDLInfo.OldObjectInfo != null)
				{
					m_objectId = record.DDLInfo.OldObjectInfo.ID;
					m_objectName = record.DDLInfo.OldObjectInfo.FullName;
				}
				else if (record.DDLInfo.NewObjectInfo != null)
				{
					m_objectId = record.DDLInfo.NewObjectInfo.ID;
					m_objectName = record.DDLInfo.NewObjectInfo.FullName;
				}
				else
				{
					m_objectId = 0;
					m_objectName = string.Empty;
				}
			}
			else
			{
				m_objectId = record.ObjectID;
				if (record.Owner != string.Empty)
					m_objectName = record.Owner + '.' + record.ObjectName;
				else
					m_objectName = record.ObjectName;
			}
			
			if (record.IsDDL)
			{
				// For a rename the parent fields hold the object as it is after the rename, so
				// NewObjectInfo must be set for Rename records; non-DDL commands never have a
				// parent.
				if (record.DDLInfo.Command == LogCommandType.Rename)
				{
					m_parentId = record.DDLInfo.NewObjectInfo.ID;
					m_parentName = record.DDLInfo.NewObjectInfo.FullName;
				}
				else if (record.DDLInfo.ParentInfo != null)
				{
					m_parentId = record.DDLInfo.ParentInfo.ID;
					m_parentName = record.DDLInfo.ParentInfo.FullName;
				}
				else
				{
					m_parentId = 0;
					m_parentName = string.Empty;
				}
			}
			else
			{
				m_parentId = 0;
				m_parentName = string.Empty;
			}
			
		}

		/// <summary>
		/// Leaves all fields unset for Deserialize, which also sets the reader.
		/// </summary>
		public LogCommand() : base(null)
		{
		}

		public LogRecord Record
		{
			get
			{
				return m_reader.Records[m_recordIndex];
			}
		}

		public long RecordIndex
		{
			get
			{
				return m_recordIndex;
			}
		}

		public override LogLSN CurrentKey
		{
			get
			{
				return m_lsn;
			}
		}

		public override DateTime CurrentDate
		{
			get
			{
				return m_date;
			}
		}

		public LogCommandType CommandType
		{
			get
			{
				return m_command;
			}
		}

		public string CommandName
		{
			get
			{
				return LogCommandName.GetCommandName(m_command);
			}
		}

		public int ObjectId
		{
			get
			{
				return m_objectId;
			}
		}

		public string ObjectName
		{
			get
			{
				return m_objectName;
			}
		}

		public int ParentId
		{
			get
			{
				return m_parentId;
			}
		}

		public string ParentName
		{
			get
			{
				return m_parentName;
			}
		}

		public SQLXDES TransactionID
		{
			get
			{
				return m_transId;
			}
		}

		/// <summary>
		/// Looked up once by transaction ID and cached; while the lookup returns null it is
		/// repeated on each access.
		/// </summary>
		public LogTransaction Transaction
		{
			get
			{
				if (m_trans == null)
					m_trans = m_reader.Transactions.FindByKey(m_transId);
				return m_trans;
			}
		}

		public SPIDRecord SPIDInfo
		{
			get
			{
				if (Transaction != null)
					return Transaction.SPIDInfo;
				return null;
			}
		}

		public bool IsDML
		{
			get
			{
				return
					m_command == LogCommandType.RowDelete ||
					m_command == LogCommandType.RowInsert ||
					m_command == LogCommandType.RowUpdate;
			}
		}

		/// <summary>
		/// Prefers the live record's state while the reader still caches it; otherwise it falls
		/// back to the value copied at construction.
		/// </summary>
		public bool Commited
		{
			get
			{
				if (Reader.testRecordInCache(m_recordIndex))
				{
					return Reader.Records[m_recordIndex].Commited;
				}
				else
				{
					return m_commited;
				}
			}
		}
		#region ILRSerializable Members

		/// <summary>
		/// The base m_index goes first and the command is written as Int32; Deserialize must read
		/// in exactly this order. Dates are stored as ticks, so DateTime.Kind is not preserved.
		/// </summary>
		void ILRSerializable.Serialize(System.IO.BinaryWriter writer)
		{
			writer.Write(m_index);
			writer.Write(m_recordIndex);
			m_lsn.serialize(writer);
			writer.Write((Int32)m_command);
			writer.Write(m_date.Ticks);
			m_transId.Serialize(writer);
			writer.Write(m_objectId);
			writer.Write(m_objectName);
			writer.Write(m_parentId);
			writer.Write(m_parentName);
			writer.Write(m_commited);
		}

		void ILRSerializable.Deserialize(LogReaderSQL owner, System.IO.BinaryReader reader)
		{
			m_reader = owner;
			m_index = reader.ReadInt64();
			m_recordIndex = reader.ReadInt64();
			m_lsn = new LogLSN(reader);
			m_command = (LogCommandType)reader.ReadInt32();
			m_date = new DateTime(reader.ReadInt64());
			m_transId = new SQLXDES(reader);
			m_objectId = reader.ReadInt32();
			m_objectName = reader.ReadString();
			m_parentId = reader.ReadInt32();
			m_parentName = reader.ReadString();
			m_commited = reader.ReadBoolean();
		}

		#endregion
	}
}
